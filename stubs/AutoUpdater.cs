// Stand-in for the product's auto-updater, whose update server can't be had. TryUpdate asks
// ConfigURL in the background for an XML answer with a <Version> element; finding nothing newer,
// or no answer, it does nothing, and for a newer version it shows RestartForm.
using System;
using System.ComponentModel;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Ixlerex.AutoUpdater
{
	public class AutoUpdater : Component
	{
		public bool AutoDownload;
		public string ConfigURL;
		public Form DownloadForm;
		public string LoginUserName;
		public string LoginUserPass;
		public string ProxyURL;
		public Form RestartForm;

		public void TryUpdate()
		{
			Thread check = new Thread(delegate() {
				try
				{
					WebClient client = new WebClient();
					client.Credentials = new NetworkCredential(LoginUserName, LoginUserPass);
					XmlDocument answer = new XmlDocument();
					answer.LoadXml(client.DownloadString(ConfigURL));
					Version latest = new Version(answer.SelectSingleNode("//Version").InnerText);
					if (latest > Assembly.GetEntryAssembly().GetName().Version && RestartForm != null)
					{
						RestartForm.Invoke((MethodInvoker)delegate { RestartForm.ShowDialog(); });
					}
				}
				catch
				{
				}
			});
			check.IsBackground = true;
			check.Start();
		}
	}
}
