using System.IO;
using System.Collections;
using System.Drawing;
using SWFToImage;

namespace SWFToImageLibrary
{
	//
	// This is a testing program no real error and exceptions capturing is performed.
	//
	public class SWFToImageIndex
	{
		public static void InitLibrary()
		{
			// Create instance of SWFToImage ActiveX.
			if (swfToImage == null)
			{
				swfToImage = new SWFToImageObjectClass();
				swfToImage.InitLibrary("WebLicenseA","YOUR-LICENSE-KEY");
			}
		
		}

		/// <summary>
		/// The cache is keyed by path only, so a later call with another size returns the first
		/// picture. InitLibrary must run first, since the converter stays null until then.
		/// </summary>
		public static System.Drawing.Image GetImageFromSWF( string stFullSWFFilePath, int imageWidth, int imageHeight)
		{
			// Image index: check whether SWF file is already converted.
			if (!swfFileImageIndex.ContainsKey(stFullSWFFilePath))
			{
				swfToImage.InputSWFFileName = stFullSWFFilePath;

				// Ugly code to manage conversion of zero height.
				if (imageWidth >0)
				{
					// A zero or negative size leaves the value from the previous conversion in
					// place, because the converter object is shared.
					swfToImage.ImageWidth = imageWidth;
				}

				if (imageHeight >0)
				{
					swfToImage.ImageHeight = imageHeight;
				}

				swfToImage.Execute();

				// Return as a true color bitmap.
				byte[] swfBytes = new byte[swfToImage.BinaryImageSize];
				((System.Array)swfToImage.BinaryImage).CopyTo(swfBytes, 0);
				System.IO.MemoryStream m = new System.IO.MemoryStream(swfBytes);

				// The stream stays open for the bitmap's lifetime, as GDI+ requires.
				System.Drawing.Bitmap swfImage = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(m);

				// Make white color transparent
				swfImage.MakeTransparent(Color.White);

				// Each path is converted only once.
				swfFileImageIndex[stFullSWFFilePath] = swfImage;
			}
			return (System.Drawing.Image)swfFileImageIndex[stFullSWFFilePath];
		}

		private static SWFToImageObjectClass swfToImage = null;
		
		private static Hashtable swfFileImageIndex = new Hashtable();
	}
}
