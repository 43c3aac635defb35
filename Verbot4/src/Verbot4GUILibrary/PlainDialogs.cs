/*
 * Builds small modal dialogs by hand, with no designer. One is a Yes/No prompt that shows a
 * knowledge base's command or code and reports whether to remember the answer. The other is a
 * fixed-size message box with one OK button, which two subclasses fill with set texts. Callers
 * call Init or InitForCode before showing the prompt and read RememberSelection after it closes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Verbot4GUILibrary
{
	/// <summary>
	/// Asks whether a knowledge base may run a program, or load with code in it.
	/// </summary>
	public class RunProgramSecurityPopup : Form
	{
		private Label messageLabel = new Label();
		private TextBox detailsTextBox = new TextBox();
		private CheckBox rememberCheckBox = new CheckBox();
		private Button yesButton = new Button();
		private Button noButton = new Button();

		public RunProgramSecurityPopup() {
			Text = "Security Warning";
			ClientSize = new Size(420, 260);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			messageLabel.SetBounds(8, 8, 404, 40);
			detailsTextBox.SetBounds(8, 52, 404, 140);
			detailsTextBox.Multiline = true;
			detailsTextBox.ReadOnly = true;
			detailsTextBox.ScrollBars = ScrollBars.Both;
			rememberCheckBox.SetBounds(8, 198, 404, 20);
			rememberCheckBox.Text = "Remember my answer for this KnowledgeBase";
			yesButton.SetBounds(256, 226, 75, 25);
			yesButton.Text = "Yes";
			// Each button's DialogResult closes the dialog and becomes ShowDialog's result, so no
			// click handlers are needed.
			yesButton.DialogResult = DialogResult.Yes;
			noButton.SetBounds(337, 226, 75, 25);
			noButton.Text = "No";
			noButton.DialogResult = DialogResult.No;
			Controls.AddRange(new Control[] { messageLabel, detailsTextBox, rememberCheckBox, yesButton, noButton });
			// Enter and Escape both answer No, so the prompt allows only when Yes is clicked.
			AcceptButton = noButton;
			CancelButton = noButton;
		}

		public bool RememberSelection {
			get { return rememberCheckBox.Checked; }
		}

		/// <summary>
		/// Clears the checkbox each time, so a reused dialog never carries over an earlier remember
		/// choice.
		/// </summary>
		public void Init(string kbName, string command) {
			messageLabel.Text = "The KnowledgeBase \"" + kbName + "\" wants to run this program. Do you want to allow it?";
			detailsTextBox.Text = command;
			rememberCheckBox.Checked = false;
		}

		public void InitForCode(string kbName, string code) {
			messageLabel.Text = "The KnowledgeBase \"" + kbName + "\" contains code that will run on this computer. Do you want to load it?";
			// Null code shows as empty, and line breaks are normalized to CRLF so the multiline
			// box splits them.
			detailsTextBox.Text = (code ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
			rememberCheckBox.Checked = false;
		}
	}

	/// <summary>
	/// A dialog with a message and an OK button.
	/// </summary>
	public class MessagePopup : Form
	{
		public MessagePopup(string title, string message) {
			Text = title;
			ClientSize = new Size(320, 120);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Label messageLabel = new Label();
			messageLabel.SetBounds(8, 8, 304, 72);
			messageLabel.Text = message;
			Button okButton = new Button();
			okButton.SetBounds(237, 88, 75, 25);
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			Controls.AddRange(new Control[] { messageLabel, okButton });
			AcceptButton = okButton;
			// Enter and Escape both close the box with OK.
			CancelButton = okButton;
		}
	}

	public class AboutPopupPlayer : MessagePopup
	{
		/// <summary>
		/// The version shown is read from the executing assembly when the dialog is built.
		/// </summary>
		public AboutPopupPlayer() : base("About Verbot 4 Player", "Verbot 4 Player\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version + "\r\n\r\nIxlerex, Inc.\r\nwww.botsite.example") {
		}
	}

	public class NewVersionPlayerPopup : MessagePopup
	{
		public NewVersionPlayerPopup() : base("New Version", "A new version of the Verbot 4 Player is available.\r\nVisit www.botsite.example to download it.") {
		}
	}
}
