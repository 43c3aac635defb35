/*
 * Runs code that opens modal dialogs on the calling thread. Meanwhile a background thread finds
 * each visible modal form, records its controls' texts and title, and answers it on the form's own
 * thread. The assembly attribute runs tests one at a time, since Application.OpenForms, the
 * console and the registry are shared by the whole process.
 */
using System;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Verbot4Tests
{
	/// <summary>
	/// Answers the modal dialogs that the code under test shows, keeping their texts.
	/// </summary>
	public static class Dialogs
	{
		public static string RunAnswering(Action action, Action<Form> answer)
		{
			string texts = "";
			bool done = false;
			Thread answerer = new Thread(() => {
				while (!done)
				{
					Thread.Sleep(50);
					try
					{
						foreach (Form form in Application.OpenForms)
						{
							if (form.Modal && form.Visible)
							{
								form.BeginInvoke((MethodInvoker)delegate {
									foreach (Control control in form.Controls)
									{
										texts += control.Text + "\n";
									}
									texts += form.Text + "\n";
									answer(form);
								});
								// This pause gives the answered form time to close before the next
								// scan would find it again.
								Thread.Sleep(300);
								break;
							}
						}
					}
					catch (InvalidOperationException)
					{
					}
				}
			});
			answerer.IsBackground = true;
			answerer.Start();
			try
			{
				action();
			}
			finally
			{
				done = true;
				answerer.Join();
			}
			return texts;
		}

		public static string RunClosingMessageBoxes(Action action)
		{
			return RunAnswering(action, form => form.Close());
		}
	}
}
