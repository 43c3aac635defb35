using System.Collections;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// A code module (.vcm): C# functions that a knowledge base's conditions and outputs call.
	/// </summary>
	public class CodeModule
	{
		public string Name = "";
		[XmlArrayItem(typeof(Function))]
		public ArrayList Functions = new ArrayList();
		[XmlIgnore]
		public bool Changed;
	}

	public class Function
	{
		public string Name = "";
		public string Parameters = "";
		public string ReturnType = "void";
		public string Code = "";
	}
}
