namespace Ixlerex.Verbot4
{
	/// <summary>
	/// Used to add an Input to the List box.
	/// </summary>
	internal class InputItem
	{
		public string text;
		public string cond;
		public string id;
		/// <summary>
		/// A list box displays ToString, so only the text is shown.
		/// </summary>
		public override string ToString()
		{
			return text;
		}
	}
}
