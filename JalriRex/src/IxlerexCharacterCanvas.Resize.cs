using System.Drawing;

namespace JalriRex
{
	public partial class IxlerexCharacterCanvas
	{
		/// <summary>
		/// Takes the size of the character's base (index 0) image and asks the owner for it.
		/// </summary>
		private void resizeCanvas(Bitmap baseImage)
		{
			if (baseImage == null)
			{
				return;
			}
			characterBounds = new Rectangle(0, 0, baseImage.Width, baseImage.Height);
			if (OnClientResizeNeeded != null)
			{
				OnClientResizeNeeded(baseImage.Width, baseImage.Height);
			}
		}
	}
}
