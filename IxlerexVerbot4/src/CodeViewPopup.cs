/*
 * Shows a string of code in a scrolling, unwrapped, monospaced text box that fills the window and
 * cannot be edited.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ixlerex.Verbot4
{
	/// <summary>
	/// A window showing code text, read only.
	/// </summary>
	public class CodeViewPopup : System.Windows.Forms.Form
	{
		private TextBox codeTextBox = new TextBox();

		public CodeViewPopup(string code)
		{
			Text = "Code";
			ClientSize = new Size(600, 440);
			codeTextBox.Dock = DockStyle.Fill;
			codeTextBox.Multiline = true;
			codeTextBox.ReadOnly = true;
			codeTextBox.ScrollBars = ScrollBars.Both;
			codeTextBox.WordWrap = false;
			codeTextBox.Font = new Font(FontFamily.GenericMonospace, 9);
			// Collapsing CRLF to LF first keeps existing pairs from doubling, so every line break
			// reaches the multiline box as CRLF.
			codeTextBox.Text = code.Replace("\r\n", "\n").Replace("\n", "\r\n");
			Controls.Add(codeTextBox);
		}
	}
}
