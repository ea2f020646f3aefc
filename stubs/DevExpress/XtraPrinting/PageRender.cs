// Replacement for DevExpress.XtraPrinting (not served by any registry): draws laid-out pages, to
// PDF through PDFsharp (with a font resolver over the TTF files in /usr/share/fonts) and to bitmaps
// for the preview form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraPrinting
{
	internal interface ITextMeasurer
	{
		/// <summary>Width of one line of text, in document units.</summary>
		float Width(string text, Font font);
		/// <summary>Line spacing of the font, in document units.</summary>
		float LineHeight(Font font);
	}

	/// <summary>A drawing surface whose coordinates are document units from the page's top left.</summary>
	internal interface IPageCanvas : ITextMeasurer
	{
		void Fill(RectangleF r, Color c);
		void Line(float x1, float y1, float x2, float y2, Color c, float width);
		void Text(string line, Font font, Color c, float x, float y);
		void Image(Image img, RectangleF dest);
		void Custom(VisualBrick brick, RectangleF r);
		/// <summary>Saves the state and narrows the clip to r.</summary>
		void PushClip(RectangleF r);
		/// <summary>Saves the state and turns the axes a quarter clockwise about (x, y).</summary>
		void PushRotation(float x, float y);
		/// <summary>Returns to the state saved by the last push.</summary>
		void Pop();
	}

	internal static class TextLayout
	{
		/// <summary>Splits text into lines, wrapping words at width (no wrapping when width is 0 or noWrap).</summary>
		public static List<string> Lines(ITextMeasurer m, string text, Font font, float width, bool noWrap)
		{
			var lines = new List<string>();
			foreach (string para in text.Replace("\r\n", "\n").Split('\n'))
			{
				if (noWrap || width <= 0 || m.Width(para, font) <= width)
				{
					lines.Add(para);
					continue;
				}
				string line = "";
				foreach (string word in para.Split(' '))
				{
					string trial = line.Length == 0 ? word : line + " " + word;
					if (m.Width(trial, font) <= width)
					{
						line = trial;
						continue;
					}
					if (line.Length > 0)
						lines.Add(line);
					line = word;
					// A word wider than the line is broken between characters.
					while (line.Length > 1 && m.Width(line, font) > width)
					{
						int n = line.Length - 1;
						while (n > 1 && m.Width(line.Substring(0, n), font) > width)
							n--;
						lines.Add(line.Substring(0, n));
						line = line.Substring(n);
					}
				}
				lines.Add(line);
			}
			return lines;
		}

		public static SizeF Measure(ITextMeasurer m, string text, Font font, float width)
		{
			var lines = Lines(m, text, font, width, false);
			return new SizeF(lines.Count == 0 ? 0 : lines.Max(l => m.Width(l, font)), lines.Count * m.LineHeight(font));
		}

		public static void Draw(IPageCanvas c, TextBrick b, string text, RectangleF r)
		{
			Font font = b.Font ?? new Font("Tahoma", 9f);
			StringFormatFlags flags = b.StringFormat.FormatFlags;
			bool vertical = (flags & StringFormatFlags.DirectionVertical) != 0;
			if (vertical)
			{
				// Vertical text runs down the page: it is laid out in the turned rectangle.
				c.PushRotation(r.Right, r.Top);
				r = new RectangleF(0, 0, r.Height, r.Width);
			}
			var lines = Lines(c, text, font, r.Width, (flags & StringFormatFlags.NoWrap) != 0);
			float lh = c.LineHeight(font);
			if ((flags & StringFormatFlags.LineLimit) != 0)
				lines = lines.Take(Math.Max(0, (int)Math.Floor(r.Height / lh + 0.001f))).ToList();
			float h = lines.Count * lh;
			float y = b.VAlign == StringAlignment.Center ? r.Top + (r.Height - h) / 2 : b.VAlign == StringAlignment.Far ? r.Bottom - h : r.Top;
			foreach (string line in lines)
			{
				float w = c.Width(line, font);
				float x = b.HAlign == StringAlignment.Center ? r.Left + (r.Width - w) / 2 : b.HAlign == StringAlignment.Far ? r.Right - w : r.Left;
				c.Text(line, font, b.ForeColor, x, y);
				y += lh;
			}
			if (vertical)
				c.Pop();
		}
	}

	internal static class PageRenderer
	{
		/// <summary>Draws every brick of the page; number is 1-based, total the document's page count.</summary>
		public static void Render(IPageCanvas c, Page page, int number, int total)
		{
			foreach (var pair in page.Bricks)
			{
				if (!(pair.Key is VisualBrick b))
					continue;
				RectangleF r = pair.Value;
				string text = (b as TextBrick)?.PageText(number, total);
				if (b is PageInfoBrick pi)
				{
					if (pi.AutoWidth)
						r.Width = c.Width(text, pi.Font ?? new Font("Tahoma", 9f)) + (pi.Padding.Left + pi.Padding.Right) * 300f / 96f + 2f;
					if (pi.Alignment == BrickAlignment.Center)
						r.X = page.Left + (page.Width - r.Width) / 2;
					else if (pi.Alignment == BrickAlignment.Far)
						r.X = page.Left + page.Width - r.Width;
				}
				if (b.BackColor.A > 0)
					c.Fill(r, b.BackColor);
				RectangleF content = b.Padding.Deflate(r);
				c.PushClip(r);
				if (b is TextBrick tb)
					TextLayout.Draw(c, tb, text, content);
				else if (b is ImageBrick ib)
				{
					if (ib.Image != null)
						c.Image(ib.Image, ib.ImageRect(content));
				}
				else
					c.Custom(b, r);
				c.Pop();
				if (b.BorderColor.A == 0 || b.BorderWidth <= 0)
					continue;
				float w = b.BorderWidth * 300f / 96f;
				if ((b.Sides & BorderSide.Left) != 0) c.Line(r.Left, r.Top, r.Left, r.Bottom, b.BorderColor, w);
				if ((b.Sides & BorderSide.Top) != 0) c.Line(r.Left, r.Top, r.Right, r.Top, b.BorderColor, w);
				if ((b.Sides & BorderSide.Right) != 0) c.Line(r.Right, r.Top, r.Right, r.Bottom, b.BorderColor, w);
				if ((b.Sides & BorderSide.Bottom) != 0) c.Line(r.Left, r.Bottom, r.Right, r.Bottom, b.BorderColor, w);
			}
		}

		/// <summary>
		/// Paints a custom brick into a bitmap in which one pixel is one document unit (300 dpi), the
		/// graphics in pixel units and rect the brick's area from (0, 0).
		/// </summary>
		public static Bitmap Rasterize(VisualBrick b, SizeF sizeDoc)
		{
			var bmp = new Bitmap(Math.Max(1, (int)Math.Ceiling(sizeDoc.Width)), Math.Max(1, (int)Math.Ceiling(sizeDoc.Height)));
			bmp.SetResolution(300f, 300f);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(b.BackColor.A == 255 ? b.BackColor : Color.White);
				g.SmoothingMode = SmoothingMode.AntiAlias;
				b.Draw(g, new RectangleF(PointF.Empty, sizeDoc));
			}
			return bmp;
		}
	}

	/// <summary>
	/// GDI+ drawing, used for text measuring and for the preview's page bitmaps. World units are
	/// document units; text uses fonts sized in those units, so no platform dpi enters.
	/// </summary>
	internal class GdiCanvas : IPageCanvas
	{
		private static readonly Graphics _Measure = Graphics.FromImage(new Bitmap(1, 1));
		private static readonly StringFormat _Format = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap };
		private static readonly Dictionary<Font, Font> _DocFonts = new Dictionary<Font, Font>();
		private readonly Graphics _G;
		private readonly Stack<GraphicsState> _States = new Stack<GraphicsState>();

		/// <summary>The same face with its size given in document units (as pixels).</summary>
		private static Font DocFont(Font f)
		{
			lock (_DocFonts)
			{
				if (!_DocFonts.TryGetValue(f, out Font d))
					_DocFonts[f] = d = new Font(f.FontFamily, f.SizeInPoints * 300f / 72f, f.Style, GraphicsUnit.Pixel);
				return d;
			}
		}

		internal class Measurer : ITextMeasurer
		{
			public float Width(string text, Font font)
			{
				lock (_Measure)
					return _Measure.MeasureString(text, DocFont(font), PointF.Empty, _Format).Width;
			}

			public float LineHeight(Font font)
			{
				lock (_Measure)
					return DocFont(font).GetHeight(_Measure);
			}
		}

		private readonly Measurer _M = new Measurer();

		/// <summary>The graphics must be in pixel units, scaled so that one world unit is one document unit.</summary>
		public GdiCanvas(Graphics g) { _G = g; }

		public float Width(string text, Font font) => _M.Width(text, font);
		public float LineHeight(Font font) => _M.LineHeight(font);
		public void Fill(RectangleF r, Color c) { using (var br = new SolidBrush(c)) _G.FillRectangle(br, r); }
		public void Line(float x1, float y1, float x2, float y2, Color c, float width) { using (var p = new Pen(c, width)) _G.DrawLine(p, x1, y1, x2, y2); }
		public void Text(string line, Font font, Color c, float x, float y) { using (var br = new SolidBrush(c)) _G.DrawString(line, DocFont(font), br, x, y, _Format); }
		public void Image(Image img, RectangleF dest) => _G.DrawImage(img, dest);

		public void Custom(VisualBrick brick, RectangleF r)
		{
			using (Bitmap bmp = PageRenderer.Rasterize(brick, r.Size))
				_G.DrawImage(bmp, r);
		}

		public void PushClip(RectangleF r)
		{
			_States.Push(_G.Save());
			_G.IntersectClip(r);
		}

		public void PushRotation(float x, float y)
		{
			_States.Push(_G.Save());
			_G.TranslateTransform(x, y);
			_G.RotateTransform(90);
		}

		public void Pop() => _G.Restore(_States.Pop());
	}

	/// <summary>PDFsharp drawing: document units are turned into points (72 per inch).</summary>
	internal class PdfCanvas : IPageCanvas
	{
		private const double PT = 72.0 / 300.0;
		private readonly XGraphics _G;
		private readonly PdfExportOptions _Options;
		private readonly Stack<XGraphicsState> _States = new Stack<XGraphicsState>();
		private readonly Dictionary<string, XFont> _Fonts = new Dictionary<string, XFont>();

		public PdfCanvas(XGraphics g, PdfExportOptions options)
		{
			_G = g;
			_Options = options;
		}

		private XFont XFontOf(Font f)
		{
			string key = f.Name + "|" + f.SizeInPoints + "|" + (int)f.Style;
			if (!_Fonts.TryGetValue(key, out XFont xf))
				_Fonts[key] = xf = new XFont(f.OriginalFontName ?? f.Name, f.SizeInPoints, (XFontStyleEx)(int)f.Style);
			return xf;
		}

		private static XColor XC(Color c) => XColor.FromArgb(c.A, c.R, c.G, c.B);
		private static XRect XR(RectangleF r) => new XRect(r.X * PT, r.Y * PT, r.Width * PT, r.Height * PT);

		public float Width(string text, Font font) => text.Length == 0 ? 0f : (float)(_G.MeasureString(text, XFontOf(font)).Width / PT);
		public float LineHeight(Font font) => (float)(XFontOf(font).GetHeight() / PT);
		public void Fill(RectangleF r, Color c) => _G.DrawRectangle(new XSolidBrush(XC(c)), XR(r));
		public void Line(float x1, float y1, float x2, float y2, Color c, float width) => _G.DrawLine(new XPen(XC(c), width * PT), x1 * PT, y1 * PT, x2 * PT, y2 * PT);

		public void Text(string line, Font font, Color c, float x, float y)
		{
			if (line.Length > 0)
				_G.DrawString(line, XFontOf(font), new XSolidBrush(XC(c)), new XPoint(x * PT, y * PT), XStringFormats.TopLeft);
		}

		public void Image(Image img, RectangleF dest)
		{
			// Metafiles and other vector images are turned into bitmaps at 200 dpi of their place.
			Image bmp = img is Bitmap ? img : Rasterize(img, dest);
			using (var ms = new MemoryStream())
			{
				if (_Options.ConvertImagesToJpeg)
				{
					long quality = new[] { 30L, 50L, 70L, 85L, 100L }[(int)_Options.ImageQuality];
					var enc = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
					var prms = new EncoderParameters(1);
					prms.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
					bmp.Save(ms, enc, prms);
				}
				else
					bmp.Save(ms, ImageFormat.Png);
				ms.Position = 0;
				using (XImage xi = XImage.FromStream(ms))
					_G.DrawImage(xi, XR(dest));
			}
			if (bmp != img)
				bmp.Dispose();
		}

		private static Bitmap Rasterize(Image img, RectangleF dest)
		{
			var bmp = new Bitmap(Math.Max(1, (int)(dest.Width * 200f / 300f)), Math.Max(1, (int)(dest.Height * 200f / 300f)));
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				g.DrawImage(img, new Rectangle(0, 0, bmp.Width, bmp.Height));
			}
			return bmp;
		}

		public void Custom(VisualBrick brick, RectangleF r)
		{
			using (Bitmap bmp = PageRenderer.Rasterize(brick, r.Size))
				Image(bmp, r);
		}

		public void PushClip(RectangleF r)
		{
			_States.Push(_G.Save());
			_G.IntersectClip(XR(r));
		}

		public void PushRotation(float x, float y)
		{
			_States.Push(_G.Save());
			_G.TranslateTransform(x * PT, y * PT);
			_G.RotateTransform(90);
		}

		public void Pop() => _G.Restore(_States.Pop());
	}

	internal static class PdfExporter
	{
		public static void Export(PrintingSystem ps, string path, Stream stream)
		{
			SystemFontResolver.Install();
			PdfExportOptions o = ps.ExportOptions.Pdf;
			using (var doc = new PdfDocument())
			{
				doc.Info.Author = o.DocumentOptions.Author ?? "";
				doc.Info.Creator = o.DocumentOptions.Application ?? "";
				doc.Info.Subject = o.DocumentOptions.Subject ?? "";
				doc.Info.Title = o.DocumentOptions.Title ?? "";
				doc.Options.CompressContentStreams = o.Compressed;
				doc.Options.NoCompression = !o.Compressed;
				if (o.Compressed)
					doc.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
				int n = 0;
				foreach (Page page in ps.Pages)
				{
					PdfPage p = doc.AddPage();
					p.Width = XUnit.FromPoint(page.Size.Width * 72.0 / 300.0);
					p.Height = XUnit.FromPoint(page.Size.Height * 72.0 / 300.0);
					using (XGraphics g = XGraphics.FromPdfPage(p))
						PageRenderer.Render(new PdfCanvas(g, o), page, ++n, ps.Pages.Count);
				}
				if (path != null)
					doc.Save(path);
				else
					doc.Save(stream, false);
			}
		}
	}

	/// <summary>
	/// Gives PDFsharp the TrueType files under /usr/share/fonts (or the Windows font folder): a
	/// family found by file name is used as is; other families fall back to a sans, serif or mono
	/// face of DejaVu or Liberation.
	/// </summary>
	internal class SystemFontResolver : IFontResolver
	{
		private static readonly object _Lock = new object();
		private static Dictionary<string, string> _Files;

		public static void Install()
		{
			lock (_Lock)
			{
				if (GlobalFontSettings.FontResolver != null)
					return;
				_Files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) })
					if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
						Scan(dir, 0);
				GlobalFontSettings.FontResolver = new SystemFontResolver();
			}
		}

		/// <summary>Adds the folder's TrueType files and its subfolders' (a few levels, as links may loop); unreadable folders are skipped.</summary>
		private static void Scan(string dir, int depth)
		{
			try
			{
				foreach (string f in Directory.GetFiles(dir, "*.ttf"))
					if (!_Files.ContainsKey(Path.GetFileNameWithoutExtension(f)))
						_Files[Path.GetFileNameWithoutExtension(f)] = f;
				if (depth < 6)
					foreach (string d in Directory.GetDirectories(dir))
						Scan(d, depth + 1);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
			}
		}

		private static string Find(string baseName, bool bold, bool italic)
		{
			string[] suffixes = bold && italic ? new[] { "-BoldItalic", "-BoldOblique", "bi", "z" }
				: bold ? new[] { "-Bold", "bd", "b" } : italic ? new[] { "-Italic", "-Oblique", "i" } : new[] { "", "-Regular" };
			foreach (string s in suffixes)
				if (_Files.ContainsKey(baseName + s))
					return baseName + s;
			return null;
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			string name = familyName.Replace(" ", "");
			string lower = name.ToLowerInvariant();
			string[] fallbacks = lower.Contains("mono") || lower.Contains("courier") || lower.Contains("consolas") ? new[] { "DejaVuSansMono", "LiberationMono" }
				: lower.Contains("serif") && !lower.Contains("sans") || lower.Contains("times") || lower.Contains("georgia") ? new[] { "DejaVuSerif", "LiberationSerif" }
				: new[] { "DejaVuSans", "LiberationSans" };
			foreach (string b in new[] { name }.Concat(fallbacks))
			{
				string face = Find(b, isBold, isItalic);
				if (face != null)
					return new FontResolverInfo(face);
				face = Find(b, false, false);
				if (face != null)
					return new FontResolverInfo(face, isBold, isItalic);
			}
			string any = _Files.Keys.FirstOrDefault();
			return any == null ? null : new FontResolverInfo(any, isBold, isItalic);
		}

		public byte[] GetFont(string faceName) => _Files.TryGetValue(faceName, out string f) ? File.ReadAllBytes(f) : null;
	}
}

namespace DevExpress.XtraPrinting.Preview
{
	/// <summary>A plain window showing the pages of a printing system one under another.</summary>
	public class PrintPreviewFormEx : Form
	{
		private readonly PrintingSystem _PrintingSystem;
		private readonly FlowLayoutPanel _Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.DimGray };

		public PrintPreviewFormEx(PrintingSystem ps)
		{
			_PrintingSystem = ps;
			Text = "Print Preview";
			Size = new Size(900, 1000);
			StartPosition = FormStartPosition.CenterParent;
			Controls.Add(_Panel);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (Control c in _Panel.Controls.Cast<Control>().ToList())
			{
				(c as PictureBox)?.Image?.Dispose();
				c.Dispose();
			}
			int n = 0, total = _PrintingSystem.Pages.Count;
			foreach (Page page in _PrintingSystem.Pages)
			{
				var bmp = new Bitmap((int)(page.Size.Width * 96f / 300f), (int)(page.Size.Height * 96f / 300f));
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.ScaleTransform(96f / 300f, 96f / 300f);
					g.SmoothingMode = SmoothingMode.AntiAlias;
					PageRenderer.Render(new GdiCanvas(g), page, ++n, total);
				}
				_Panel.Controls.Add(new PictureBox { Image = bmp, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(12) });
			}
		}
	}
}
