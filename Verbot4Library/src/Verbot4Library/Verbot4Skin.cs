using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Verbot4Library
{
	/// <summary>
	/// A skin (.vsk): the agent or Ixlerex character and its voice, the window's size, fonts,
	/// colours (as "#RRGGBB") and background image.
	/// </summary>
	public class Verbot4Skin
	{
		public string AgentFileName = "";
		public string AgentTTSMode = "";
		public int AgentSpeed = -1;
		public int AgentPitch = -1;
		public bool UseIxlerexCharacter = true;
		public string CharacterFile = "";
		public int CharacterTTSMode;
		public int WindowHeight;
		public int WindowWidth;
		public bool AllowWindowResize = true;
		public Verbot4Font InputFont = new Verbot4Font();
		public Verbot4Font OutputFont = new Verbot4Font();
		public string InputTextColor = "";
		public string InputBackgroundColor = "";
		public string OutputTextColor = "";
		public string OutputBackgroundColor = "";
		public string AppBackgroundColor = "";
		public string AgentPanelBackgroundColor = "";
		public string BackgroundImageFileName = "";
		[XmlIgnore]
		public bool Changed;

		public string RGBToHex(int argb)
		{
			return "#" + (argb & 0xFFFFFF).ToString("X6");
		}

		/// <summary>
		/// The opaque colour that "#RRGGBB" names, or defaultArgb for any other string.
		/// </summary>
		public int HexToRGB(string hex, int defaultArgb)
		{
			int rgb;
			if (hex == null || hex.Length != 7 || hex[0] != '#' || !Int32.TryParse(hex.Substring(1), NumberStyles.HexNumber, null, out rgb))
			{
				return defaultArgb;
			}
			return unchecked((int)0xFF000000) | rgb;
		}
	}

	public class Verbot4Font
	{
		public string FontName = "Microsoft Sans Serif";
		public float FontSize = 8.25F;
		public FontStyle FontStyle = FontStyle.Regular;
	}
}
