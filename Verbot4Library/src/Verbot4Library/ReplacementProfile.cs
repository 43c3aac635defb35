using System.Collections;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// A replacement profile (.vrp): text replaced in replies, one way for the spoken text and
	/// another for the shown text, and text replaced in the user's input before matching.
	/// </summary>
	public class ReplacementProfile
	{
		[XmlArrayItem(typeof(Replacement))]
		public ArrayList Replacements = new ArrayList();
		[XmlArrayItem(typeof(InputReplacement))]
		public ArrayList InputReplacements = new ArrayList();
		[XmlIgnore]
		public bool Changed;
	}

	public class Replacement
	{
		public string TextToFind = "";
		public string TextForAgent = "";
		public string TextForOutput = "";
	}

	public class InputReplacement
	{
		public string TextToFind = "";
		public string TextToInput = "";

		public InputReplacement()
		{
		}

		public InputReplacement(string textToFind, string textToInput)
		{
			TextToFind = textToFind;
			TextToInput = textToInput;
		}
	}
}
