namespace Ixlerex.Verbot4
{
	/// <summary>
	/// Used to add a Output to the List box.
	/// </summary>
	internal class OutputItem
	{
		public string text;
		public string cmd;
		public string cond;
		public string id;
		/// <summary>
		/// Only text is listed; cmd, cond and id are not shown.
		/// </summary>
		public override string ToString()
		{
			return text;
		}
	}
}
