using System.Drawing;
using SWFToImageLibrary;

namespace IxlerexCharacterStudioLibrary
{
	public class Toolbox
	{
		/// <summary>
		/// The image of the file, at the given size where both sides are above zero; a .swf file
		/// is converted to an image.
		/// </summary>
		public static Image GetImage(string path, int width, int height)
		{
			if (path.ToLower().EndsWith(".swf"))
			{
				SWFToImageIndex.InitLibrary();
				return SWFToImageIndex.GetImageFromSWF(path, width, height);
			}
			using (Image image = Image.FromFile(path))
			{
				return (width > 0 && height > 0) ? new Bitmap(image, width, height) : new Bitmap(image);
			}
		}
	}
}
