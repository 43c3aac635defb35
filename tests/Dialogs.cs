using System;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Verbot4Tests
{
	/// <summary>
	/// Closes the message boxes that the code under test shows, keeping their texts.
	/// </summary>
	public static class Dialogs
	{
		public static string RunClosingMessageBoxes(Action action)
		{
			string texts = "";
			bool done = false;
			Thread closer = new Thread(() => {
				while (!done)
				{
					Thread.Sleep(50);
					try
					{
						foreach (Form form in Application.OpenForms)
						{
							if (form.GetType().Name.Contains("MessageBox"))
							{
								form.BeginInvoke((MethodInvoker)delegate {
									foreach (Control control in form.Controls)
									{
										texts += control.Text + "\n";
									}
									texts += form.Text + "\n";
									form.Close();
								});
								Thread.Sleep(200);
								break;
							}
						}
					}
					catch (InvalidOperationException)
					{
					}
				}
			});
			closer.IsBackground = true;
			closer.Start();
			try
			{
				action();
			}
			finally
			{
				done = true;
				closer.Join();
			}
			return texts;
		}
	}
}
