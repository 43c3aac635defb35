using System.Collections;
using System.Reflection;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// A knowledge base made ready to answer (.ckb): its rules, the replacements of its profiles
	/// and the C# code of its conditions and code modules.
	/// </summary>
	public class CompiledKnowledgeBase
	{
		public KnowledgeBaseItem KnowledgeBaseItem = new KnowledgeBaseItem();
		public int Build;
		public bool ContainsCode;
		public string Code = "";
		[XmlArrayItem(typeof(Rule))]
		public ArrayList Rules = new ArrayList();
		[XmlArrayItem(typeof(Replacement))]
		public ArrayList Replacements = new ArrayList();
		[XmlArrayItem(typeof(InputReplacement))]
		public ArrayList InputReplacements = new ArrayList();
		/// <summary>
		/// The condition texts; the one at index i is the method "Condition" + i of the code.
		/// </summary>
		[XmlArrayItem(typeof(string))]
		public ArrayList Conditions = new ArrayList();
		[XmlIgnore]
		public Assembly CompiledAssembly;
	}
}
