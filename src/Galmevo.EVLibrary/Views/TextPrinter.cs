// Galmevo.EVLibrary: draws text into a GL view from GDI+ glyph bitmaps uploaded as textures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Renders strings with a GDI+ font into white alpha textures (cached per string and font) and
	/// draws them as quads in GL window coordinates, tinted with the text colour.
	/// </summary>
	public class TextPrinter : IDisposable
	{
		/// <summary>Where the text lies against its point, along and across the line.</summary>
		public enum TextAlignment
		{
			Near = 0,
			Leading = 0,
			Left = 0,
			Center = 1,
			Far = 2,
			Trailing = 2,
			Right = 2
		}

		public enum TextPrinterOptions
		{
			Default,
			/// <summary>Asked for by views that want upright text; text is always drawn across (as Default).</summary>
			Vertical
		}

		private const int MAX_CACHE = 2000;
		private readonly Dictionary<string, Tuple<int, int, int>> _Cache = new Dictionary<string, Tuple<int, int, int>>();
		private static readonly Bitmap _Scratch = new Bitmap(1, 1);

		public TextPrinterOptions Options = TextPrinterOptions.Default;

		private StringFormat Format()
		{
			return new StringFormat(StringFormat.GenericDefault);
		}

		public SizeF Measure(string text, Font font)
		{
			using (Graphics g = Graphics.FromImage(_Scratch))
			using (StringFormat f = Format())
				return g.MeasureString(string.IsNullOrEmpty(text) ? " " : text, font, new PointF(0, 0), f);
		}

		/// <summary>
		/// The texture of a string (white, with the glyphs in the alpha) and its pixel size.
		/// </summary>
		private Tuple<int, int, int> GetTexture(string text, Font font)
		{
			string key = font.Name + "|" + font.Size + "|" + font.Style + "|" + Options + "|" + text;
			if (_Cache.TryGetValue(key, out var entry))
				return entry;
			if (_Cache.Count >= MAX_CACHE)
				Clear();
			SizeF size = Measure(text, font);
			int w = Math.Max(1, (int)Math.Ceiling(size.Width)), h = Math.Max(1, (int)Math.Ceiling(size.Height));
			int tex;
			using (var bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				using (StringFormat f = Format())
				{
					g.Clear(Color.FromArgb(0, 255, 255, 255));
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
					g.DrawString(text, font, Brushes.White, 0, 0, f);
				}
				BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				tex = GL.GenTexture();
				GL.BindTexture(TextureTarget.Texture2D, tex);
				GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, w, h, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
				bmp.UnlockBits(data);
			}
			entry = Tuple.Create(tex, w, h);
			_Cache[key] = entry;
			return entry;
		}

		/// <summary>
		/// Draws text at a GL window point, turned by angle (radians, anticlockwise). The
		/// alignments place the point: horizontally Near is the left edge, vertically Near the top
		/// edge and Far the bottom edge. A background colour fills the text box first, and a
		/// border outlines it in the text colour.
		/// </summary>
		public void Print(string text, Font font, float x, float y, Color color, Color? background, double angle,
			TextAlignment horz, TextAlignment vert, bool border = false)
		{
			if (string.IsNullOrEmpty(text))
				return;
			var entry = GetTexture(text, font);
			float w = entry.Item2, h = entry.Item3;
			float dx = horz == TextAlignment.Near ? 0 : horz == TextAlignment.Center ? -w / 2 : -w;
			float dy = vert == TextAlignment.Near ? -h : vert == TextAlignment.Center ? -h / 2 : 0;

			GL.PushAttrib(AttribMask.EnableBit | AttribMask.ColorBufferBit | AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.TextureBit);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PushMatrix();
			GL.Translate(Math.Round(x), Math.Round(y), 0);
			GL.Rotate(angle * 180 / Math.PI, 0, 0, 1);
			GL.Disable(EnableCap.DepthTest);
			GL.Disable(EnableCap.PolygonStipple);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
			if (background.HasValue)
			{
				GL.Color4(background.Value);
				GL.Rect(dx - 1, dy - 1, dx + w + 1, dy + h + 1);
			}
			if (border)
			{
				GL.Color4(color);
				GL.Begin(PrimitiveType.LineLoop);
				GL.Vertex2(dx - 1, dy - 1);
				GL.Vertex2(dx + w + 1, dy - 1);
				GL.Vertex2(dx + w + 1, dy + h + 1);
				GL.Vertex2(dx - 1, dy + h + 1);
				GL.End();
			}
			GL.Enable(EnableCap.Texture2D);
			GL.BindTexture(TextureTarget.Texture2D, entry.Item1);
			GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate);
			GL.Color4(color);
			GL.Begin(PrimitiveType.Quads);
			GL.TexCoord2(0, 1); GL.Vertex2(dx, dy);
			GL.TexCoord2(1, 1); GL.Vertex2(dx + w, dy);
			GL.TexCoord2(1, 0); GL.Vertex2(dx + w, dy + h);
			GL.TexCoord2(0, 0); GL.Vertex2(dx, dy + h);
			GL.End();
			GL.PopMatrix();
			GL.PopAttrib();
		}

		/// <summary>Deletes every cached texture.</summary>
		public void Clear()
		{
			foreach (var e in _Cache.Values)
				GL.DeleteTexture(e.Item1);
			_Cache.Clear();
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
