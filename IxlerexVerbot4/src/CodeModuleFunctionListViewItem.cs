using Verbot4Library;

namespace Ixlerex.Verbot4
{
	/// <summary>
	/// An item of the functions list: it holds the Function and shows its name.
	/// </summary>
	internal class CodeModuleFunctionListViewItem
	{
		public Function FunctionObject;

		public CodeModuleFunctionListViewItem(Function function)
		{
			FunctionObject = function;
		}

		public override string ToString()
		{
			return FunctionObject.Name;
		}
	}
}
