// A local stand-in for the map tile services that the core's layers request, written for this project's tests and examples.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TileServer
{
	/// <summary>
	/// Draws the tiles and map images as PNG, each per request.
	/// </summary>
	internal static class Images
	{
		private static readonly object drawing = new object();

		/// <summary>
		/// A 256×256 tile. Its fill is RGB(100 + 30·z mod 156, 100 + 50·x mod 156, 100 + 70·y mod 156), e.g. tile 0/0/0 is
		/// RGB(100, 100, 100) and tile 2/1/3 is RGB(160, 150, 154). Dark grid lines lie on pixel rows and columns 0, 64, 128
		/// and 192, and the label stays within rows 0..31, so a pixel such as (100, 100) shows the fill.
		/// </summary>
		public static byte[] Tile(int z, int x, int y, string label)
		{
			var fill = Color.FromArgb((int)(100 + 30L * z % 156), (int)(100 + 50L * x % 156), (int)(100 + 70L * y % 156));
			return Draw(256, 256, g =>
			{
				g.Clear(fill);
				using var pen = new Pen(Color.FromArgb(64, 64, 64));
				for (var i = 0; i < 256; i += 64)
				{
					g.DrawLine(pen, i, 0, i, 255);
					g.DrawLine(pen, 0, i, 255, i);
				}
				using var font = new Font(FontFamily.GenericSansSerif, 9);
				g.DrawString(label, font, Brushes.Black, 4, 6);
			});
		}

		/// <summary>
		/// A map image (WMS GetMap, Google static map): background RGB(245, 245, 235), light grey grid lines every 50 pixels,
		/// the text lines from (8, 8) down, and a solid frame of the given colour over the 4 outermost pixels on each side,
		/// so pixel (1, 1) shows the frame colour.
		/// </summary>
		public static byte[] Map(int width, int height, Color frame, params string[] lines)
		{
			return Draw(width, height, g =>
			{
				g.Clear(Color.FromArgb(245, 245, 235));
				using var pen = new Pen(Color.FromArgb(200, 200, 200));
				for (var x = 50; x < width; x += 50)
				{
					g.DrawLine(pen, x, 0, x, height);
				}
				for (var y = 50; y < height; y += 50)
				{
					g.DrawLine(pen, 0, y, width, y);
				}
				using var font = new Font(FontFamily.GenericSansSerif, 9);
				for (var i = 0; i < lines.Length; i++)
				{
					g.DrawString(lines[i], font, Brushes.Black, 8, 8 + 16 * i);
				}
				using var brush = new SolidBrush(frame);
				g.FillRectangle(brush, 0, 0, width, 4);
				g.FillRectangle(brush, 0, height - 4, width, 4);
				g.FillRectangle(brush, 0, 0, 4, height);
				g.FillRectangle(brush, width - 4, 0, 4, height);
			});
		}

		/// <summary>
		/// The frame colour of a WMS map, by its first layer: countries green RGB(0, 128, 0), roads red RGB(200, 0, 0), any
		/// other blue RGB(0, 0, 200).
		/// </summary>
		public static Color LayerColor(string layer)
		{
			switch (layer.ToLowerInvariant())
			{
				case "countries":
					return Color.FromArgb(0, 128, 0);
				case "roads":
					return Color.FromArgb(200, 0, 0);
				default:
					return Color.FromArgb(0, 0, 200);
			}
		}

		private static byte[] Draw(int width, int height, Action<Graphics> paint)
		{
			// One drawing at a time: the tile sources ask for many tiles at once, and libgdiplus is not relied on to draw
			// text on several threads together.
			lock (drawing)
			{
				using var bitmap = new Bitmap(width, height);
				using (var graphics = Graphics.FromImage(bitmap))
				{
					paint(graphics);
				}
				using var stream = new MemoryStream();
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}
}
