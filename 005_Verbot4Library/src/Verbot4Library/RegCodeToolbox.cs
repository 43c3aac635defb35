using System;
using System.Windows.Forms;
using Ixlerex.Verbot4;
using Microsoft.Win32;

namespace Verbot4Library
{
	/// <summary>
	/// The licence check. The registration code ("AAAAA-BBBBB-CCCCC-SSSSS", SSSSS the checksum of
	/// the rest) is kept under HKCU\Software\Ixlerex\Verbot. Unregistered copies save no files.
	/// </summary>
	public class RegCodeToolbox
	{
		private XMLToolbox xmlToolbox;
		private bool refusedByServer = false;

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

		public bool RegistrationCodeChecksumPassed()
		{
			string code = registrationCode().Trim().ToUpper();
			if (refusedByServer || code.Length != 23)
			{
				return false;
			}
			int sum = 0;
			for (int i = 0; i < 17; i++)
			{
				sum = (sum * 31 + code[i] * (i + 7)) % 100000;
			}
			return code.Substring(17, 1) == "-" && code.Substring(18) == sum.ToString("D5");
		}

		/// <summary>
		/// Asks the licence server about the stored code; a refused code counts as no code.
		/// </summary>
		public bool ValidateRegistrationCodeAgainstServer()
		{
			string code = registrationCode();
			if (code != "" && !Ixlerex.Licensing.RegistrationServer.Validate(code))
			{
				refusedByServer = true;
			}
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
