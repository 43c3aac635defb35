namespace Ixlerex.Verbot4
{
	/// <summary>
	/// A link of a reply, from the argument of &lt;link text#definition&gt;, to be put into the
	/// output box at Position. Without a '#' the text is its own definition.
	/// </summary>
	public class LinkToAddItem
	{
		public string Text;
		public string LinkDefinition;
		public int Position;

		public LinkToAddItem(string args, int position) {
			int hashPos = args.IndexOf('#');
			Text = (hashPos == -1 ? args : args.Substring(0, hashPos)).Trim();
			LinkDefinition = (hashPos == -1 ? args : args.Substring(hashPos + 1)).Trim();
			Position = position;
		}
	}
}
