using System;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Microsoft.Win32;

namespace Verbot4Library
{
	/// <summary>
	/// The licence check. The registration code is kept under HKCU\Software\Ixlerex\Verbot and
	/// counts only when the licence server accepts it. Unregistered copies save no files.
	/// </summary>
	public class RegCodeToolbox
	{
		private XMLToolbox xmlToolbox;
		private string askedCode;
		private bool accepted;

		public RegCodeToolbox(XMLToolbox xmlToolbox)
		{
			this.xmlToolbox = xmlToolbox;
		}

		private string registrationCode()
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Ixlerex\Verbot"))
				{
					return key == null ? "" : ((key.GetValue("RegistrationCode") as string) ?? "");
				}
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Whether the licence server accepts the stored code; it is asked once for each code.
		/// </summary>
		public bool RegistrationCodeChecksumPassed()
		{
			string code = registrationCode().Trim();
			if (code != askedCode)
			{
				askedCode = code;
				accepted = code != "" && Ixlerex.Licensing.RegistrationServer.Validate(code);
			}
			return accepted;
		}

		public bool ValidateRegistrationCodeAgainstServer()
		{
			return RegistrationCodeChecksumPassed();
		}

		public bool SaveXMLWithRegCodeCheck(object obj, string stPath)
		{
			if (!RegistrationCodeChecksumPassed())
			{
				MessageBox.Show("This copy is not registered, so the file was not saved: " + stPath + "\r\nRegister this product to save your work.", "Not Registered", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return xmlToolbox.SaveXML(obj, stPath);
		}
	}
}
