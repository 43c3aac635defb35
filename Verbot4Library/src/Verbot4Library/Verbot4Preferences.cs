/*
 * Plain data classes whose public fields and ArrayLists are read and written as XML. The
 * XmlArrayItem attributes tell the XML serializer which element type each untyped ArrayList holds.
 */
using System.Collections;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// The Player's preferences (v4prefs.xml in ApplicationData/Verbot4/).
	/// </summary>
	public class Verbot4Preferences
	{
		/// <summary>
		/// Without this attribute the serializer cannot know that the untyped list holds
		/// KnowledgeBaseItem elements.
		/// </summary>
		[XmlArrayItem(typeof(KnowledgeBaseItem))]
		public ArrayList KnowledgeBases = new ArrayList();
		public bool UseIxlerexCharacter = true;
		public string CharacterFile = "";
		public int CharacterTTSMode;
		public string AgentFile = "";
		public string AgentTTSMode = "";
		public int AgentSpeed = -1;
		public int AgentPitch = -1;
		public string SkinPath = "";
		public int BoredomResponseTime = 5;
		public int AutoenterTime;
		public string ScheduleFilePath = "";
	}

	/// <summary>
	/// The text-to-speech modes listed in ttsmodes.xml.
	/// </summary>
	public class TTSModes
	{
		/// <summary>
		/// This names TTSMode as the element type, as KnowledgeBases does above.
		/// </summary>
		[XmlArrayItem(typeof(TTSMode))]
		public ArrayList TTSModesList = new ArrayList();
	}

	public class TTSMode
	{
		public string Name = "";
		public string Id = "";
	}
}
