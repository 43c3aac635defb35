// Stand-in for the SWFToImage ActiveX converter (a Flash renderer, not rebuilt here).
// It reads the SWF header for the movie's frame size and gives a plain white PNG of the
// asked size, or of the movie's own size where none was asked.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using SharpCompress.Compressors.LZMA;

namespace SWFToImage
{
	public class SWFToImageObjectClass
	{
		public string InputSWFFileName = "";
		public int ImageWidth;
		public int ImageHeight;
		public object BinaryImage;
		public int BinaryImageSize;

		public void InitLibrary(string licenseName, string licenseKey)
		{
		}

		public void Execute()
		{
			Size frame = ReadFrameSize(File.ReadAllBytes(InputSWFFileName));
			int width = ImageWidth > 0 ? ImageWidth : frame.Width;
			int height = ImageHeight > 0 ? ImageHeight : frame.Height;
			using (Bitmap bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)))
			using (MemoryStream stream = new MemoryStream())
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
				}
				bitmap.Save(stream, ImageFormat.Png);
				byte[] bytes = stream.ToArray();
				BinaryImage = bytes;
				BinaryImageSize = bytes.Length;
			}
		}

		/// <summary>
		/// The frame rectangle (in twips) that follows the 8-byte header, read after undoing the
		/// zlib (CWS) or LZMA (ZWS) compression of the body.
		/// </summary>
		public static Size ReadFrameSize(byte[] swf)
		{
			if (swf.Length < 9 || swf[1] != 'W' || swf[2] != 'S')
			{
				throw new InvalidDataException("Not an SWF file.");
			}
			int fileLength = BitConverter.ToInt32(swf, 4);
			Stream body;
			switch ((char)swf[0])
			{
				case 'F':
					body = new MemoryStream(swf, 8, swf.Length - 8);
					break;
				case 'C':
					body = new DeflateStream(new MemoryStream(swf, 10, swf.Length - 10), CompressionMode.Decompress);
					break;
				case 'Z':
					byte[] properties = new byte[5];
					Array.Copy(swf, 12, properties, 0, 5);
					body = new LzmaStream(properties, new MemoryStream(swf, 17, swf.Length - 17), swf.Length - 17, fileLength - 8);
					break;
				default:
					throw new InvalidDataException("Not an SWF file.");
			}
			byte[] rect = new byte[17];
			int read = 0, n;
			while (read < rect.Length && (n = body.Read(rect, read, rect.Length - read)) > 0)
			{
				read += n;
			}
			int bits = rect[0] >> 3;
			int position = 5;
			int[] values = new int[4];
			for (int v = 0; v < 4; v++)
			{
				int value = 0;
				for (int b = 0; b < bits; b++, position++)
				{
					value = (value << 1) | ((rect[position / 8] >> (7 - position % 8)) & 1);
				}
				if (bits > 0 && (value & (1 << (bits - 1))) != 0)
				{
					value -= 1 << bits;
				}
				values[v] = value;
			}
			return new Size((values[1] - values[0]) / 20, (values[3] - values[2]) / 20);
		}
	}
}
