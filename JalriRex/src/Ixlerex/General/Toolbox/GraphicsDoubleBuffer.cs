using System.Drawing;

namespace Ixlerex.General.Toolbox
{
	/// <summary>
	/// An off-screen bitmap to draw into (g) and then render in one go.
	/// </summary>
	public class GraphicsDoubleBuffer
	{
		public Graphics g;
		private Bitmap buffer;

		public void CreateDoubleBuffer(Graphics target, int width, int height)
		{
			if (g != null)
			{
				g.Dispose();
				buffer.Dispose();
				g = null;
			}
			if (width > 0 && height > 0)
			{
				buffer = new Bitmap(width, height, target);
				g = Graphics.FromImage(buffer);
			}
		}

		public bool CanDoubleBuffer()
		{
			return g != null;
		}

		public void Render(Graphics target)
		{
			target.DrawImageUnscaled(buffer, 0, 0);
		}
	}
}
