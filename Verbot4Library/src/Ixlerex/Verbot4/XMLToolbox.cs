using System;
using System.IO;
using System.Xml.Serialization;

namespace Ixlerex.Verbot4
{
	/// <summary>
	/// Reads and writes the XML data files (.vkb, .ckb, .vcm, .vrp, .vsk, .ccs, ttsmodes.xml,
	/// v4prefs.xml) of one type, telling the listeners of any failure.
	/// </summary>
	public class XMLToolbox
	{
		public delegate void XmlLoadError(Exception e, string stPath);
		public delegate void XmlSaveError(Exception e, string stPath);
		public event XmlLoadError OnXmlLoadError;
		public event XmlSaveError OnXmlSaveError;

		private XmlSerializer serializer;

		public XMLToolbox(Type type)
		{
			serializer = new XmlSerializer(type);
		}

		public XMLToolbox(Type type, Type[] extraTypes)
		{
			serializer = new XmlSerializer(type, extraTypes);
		}

		/// <summary>
		/// The object read from the file, or null after OnXmlLoadError.
		/// </summary>
		public object LoadXML(string stPath)
		{
			try
			{
				using (FileStream stream = new FileStream(stPath, FileMode.Open, FileAccess.Read))
				{
					return serializer.Deserialize(stream);
				}
			}
			catch (Exception e)
			{
				if (OnXmlLoadError != null)
				{
					OnXmlLoadError(e, stPath);
				}
				return null;
			}
		}

		public bool SaveXML(object obj, string stPath)
		{
			try
			{
				using (FileStream stream = new FileStream(stPath, FileMode.Create, FileAccess.Write))
				{
					serializer.Serialize(stream, obj);
				}
				return true;
			}
			catch (Exception e)
			{
				if (OnXmlSaveError != null)
				{
					OnXmlSaveError(e, stPath);
				}
				return false;
			}
		}
	}
}
