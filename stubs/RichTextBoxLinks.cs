// Stand-in for the RichTextBoxLinks control: a RichTextBox whose inserted links show as
// underlined blue text and raise LinkClicked with "text#definition" when clicked.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace RichTextBoxLinks
{
	public class RichTextBoxEx : RichTextBox
	{
		private class Link
		{
			public int Start;
			public string Text;
			public string Definition;
		}

		private ArrayList links = new ArrayList();

		public override string Text
		{
			get { return base.Text; }
			set
			{
				links.Clear();
				base.Text = value;
			}
		}

		public void InsertLink(string text, string definition, int position)
		{
			foreach (Link later in links)
			{
				if (later.Start >= position)
				{
					later.Start += text.Length;
				}
			}
			bool readOnly = ReadOnly;
			ReadOnly = false;
			Select(position, 0);
			SelectedText = text;
			Select(position, text.Length);
			SelectionColor = Color.Blue;
			SelectionFont = new Font(Font, FontStyle.Underline);
			Select(0, 0);
			ReadOnly = readOnly;
			Link link = new Link();
			link.Start = position;
			link.Text = text;
			link.Definition = definition;
			links.Add(link);
		}

		/// <summary>
		/// The "text#definition" of the link at the character position, or null.
		/// </summary>
		public string LinkAt(int charIndex)
		{
			foreach (Link link in links)
			{
				if (charIndex >= link.Start && charIndex < link.Start + link.Text.Length)
				{
					return link.Text + "#" + link.Definition;
				}
			}
			return null;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			string linkText = LinkAt(GetCharIndexFromPosition(new Point(e.X, e.Y)));
			if (linkText != null)
			{
				OnLinkClicked(new LinkClickedEventArgs(linkText));
			}
		}
	}
}
