// Galmevo.EVLibrary: the drawing helpers of the GL view: colours, line styles, 2D overlay, text, circles and grips.
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	public partial class EVOpenGLControl
	{
		private TextPrinter _TextPrinter;
		private Font _PrintFont = new Font("Tahoma", 8.25f);
		private readonly Stack<Font> _SavedFonts = new Stack<Font>();
		private int _2DDepth;
		private const int CIRCLE_SEGMENTS = 36;

		/// <summary>How strings are laid out (for example top to bottom).</summary>
		public TextPrinter.TextPrinterOptions _TextPrinterOptions = TextPrinter.TextPrinterOptions.Default;

		private TextPrinter Printer
		{
			get
			{
				MakeCurrent();
				if (_TextPrinter == null)
					_TextPrinter = new TextPrinter();
				_TextPrinter.Options = _TextPrinterOptions;
				return _TextPrinter;
			}
		}

		#region Colours

		private Color Contrast => BackColor.GetBrightness() < 0.5f ? Color.White : Color.Black;

		/// <summary>
		/// The colour to draw with: the contrast colour in black and white, or when the colour
		/// would vanish into the background; otherwise the colour itself.
		/// </summary>
		/// <summary>The layer's colour as drawn in this view (black without a layer).</summary>
		public Color GetColor(ILayer layer)
		{
			return GetColor(layer == null ? Color.Black : layer.LayerColor);
		}

		public Color GetColor(Color color)
		{
			if (BlackAndWhite)
				return Color.FromArgb(color.A, Contrast);
			if (Math.Abs(color.R - BackColor.R) + Math.Abs(color.G - BackColor.G) + Math.Abs(color.B - BackColor.B) < 24)
				return Color.FromArgb(color.A, Contrast);
			return color;
		}

		/// <summary>A fill colour: the background colour in black and white, else the colour.</summary>
		public Color GetBackgroundColor(Color color)
		{
			return BlackAndWhite ? BackColor : color;
		}

		public Color GetBackgroundColor()
		{
			return BackColor;
		}

		public void SetBlendOn()
		{
			GL.Enable(EnableCap.Blend);
			GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
		}

		public void SetBlendOff()
		{
			GL.Disable(EnableCap.Blend);
		}

		/// <summary>
		/// Sets the GL line stipple of a layer line style, by the pattern its name describes.
		/// </summary>
		public void SetLineStyle(BaseLayer.LayerLineStyle style)
		{
			string name = style.ToString().ToLowerInvariant();
			short pattern;
			if (name.Contains("dashdot") || name.Contains("dash_dot"))
				pattern = unchecked((short)0xF18F);
			else if (name.Contains("dash"))
				pattern = unchecked((short)0xFF00);
			else if (name.Contains("dot") || name.Contains("spot"))
				pattern = unchecked((short)0xAAAA);
			else
			{
				ResetLineStyle();
				return;
			}
			GL.LineStipple(name.Contains("spot") ? 2 : 1, pattern);
			GL.Enable(EnableCap.LineStipple);
		}

		private void ResetLineStyle()
		{
			GL.Disable(EnableCap.LineStipple);
		}

		#endregion

		#region 2D overlay

		/// <summary>
		/// Switches drawing to GL window pixels (origin bottom left) with no depth test; calls
		/// nest, and each needs its End2DGraphics.
		/// </summary>
		public void Prepare2DGraphics()
		{
			if (_2DDepth++ > 0)
				return;
			GL.MatrixMode(MatrixMode.Projection);
			GL.PushMatrix();
			LoadProjection(Matrix4d.CreateOrthographicOffCenter(0, ViewWidth, 0, ViewHeight, -1, 1));
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PushMatrix();
			GL.LoadIdentity();
			GL.PushAttrib(AttribMask.EnableBit);
			GL.Disable(EnableCap.DepthTest);
			GL.Disable(EnableCap.Lighting);
		}

		public void End2DGraphics()
		{
			if (_2DDepth == 0 || --_2DDepth > 0)
				return;
			GL.PopAttrib();
			GL.MatrixMode(MatrixMode.Projection);
			GL.PopMatrix();
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PopMatrix();
		}

		/// <summary>Fills a GL window rectangle, as pick geometry for the current select name.</summary>
		public void DrawSelectionRectangle(Rectangle rect)
		{
			Prepare2DGraphics();
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);
			End2DGraphics();
		}

		/// <summary>A circle of radius r pixels at a GL window point, in the current colour.</summary>
		public void DrawCircle2D(float x, float y, float r, bool filled = false)
		{
			Prepare2DGraphics();
			GL.Begin(filled ? PrimitiveType.Polygon : PrimitiveType.LineLoop);
			for (int i = 0; i < CIRCLE_SEGMENTS; i++)
			{
				double a = 2 * Math.PI * i / CIRCLE_SEGMENTS;
				GL.Vertex2(x + r * Math.Cos(a), y + r * Math.Sin(a));
			}
			GL.End();
			End2DGraphics();
		}

		/// <summary>A circle outline around a client point (origin top left).</summary>
		public void DrawCircle(Point client, float radius, Color color, int width)
		{
			GL.PushAttrib(AttribMask.LineBit | AttribMask.CurrentBit);
			GL.LineWidth(width);
			GL.Color4(color);
			DrawCircle2D(client.X, ViewHeight - client.Y, radius, false);
			GL.PopAttrib();
		}

		/// <summary>Fills a polygon given in client coordinates (origin top left).</summary>
		public void Fill2DPolygon(List<Point> points, Color color)
		{
			Prepare2DGraphics();
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			GL.Color4(color);
			GL.Begin(PrimitiveType.Polygon);
			foreach (Point p in points)
				GL.Vertex2(p.X, ViewHeight - p.Y);
			GL.End();
			GL.PopAttrib();
			End2DGraphics();
		}

		/// <summary>A closed outline through client points, in a width and line style.</summary>
		public void DrawPolyline(List<Point> points, int width, Color color, BaseLayer.LayerLineStyle style)
		{
			Prepare2DGraphics();
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.LineBit | AttribMask.EnableBit);
			GL.LineWidth(width);
			GL.Color4(color);
			SetLineStyle(style);
			GL.Begin(PrimitiveType.LineLoop);
			foreach (Point p in points)
				GL.Vertex2(p.X, ViewHeight - p.Y);
			GL.End();
			GL.PopAttrib();
			End2DGraphics();
		}

		/// <summary>A grip square at a world point: red when the layer is locked.</summary>
		public void DrawGrip(T3DVector p, bool locked)
		{
			if (p != null && WorldToGLScreen(p, out Point pt))
				DrawGrip(pt, locked);
		}

		/// <summary>A grip square at a GL window point: red when locked.</summary>
		public void DrawGrip(Point pt, bool locked)
		{
			Prepare2DGraphics();
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			int h = GRIP_SIZE / 2;
			GL.Color3(GetColor(locked ? GRIP_LOCKED_COLOR : GRIP_COLOR));
			GL.Rect(pt.X - h, pt.Y - h, pt.X + h + 1, pt.Y + h + 1);
			GL.PopAttrib();
			End2DGraphics();
		}

		#endregion

		#region Grid and axes

		/// <summary>
		/// Draws the grid of the grid mode through the view centre (horizontal, or upright and
		/// facing the eye), its spacing a round number giving about ten lines across the view.
		/// </summary>
		private void DrawGrid()
		{
			if (GridMode == EVGridMode.GridModeNone)
				return;
			double size = Viewport.OrthoScale * Math.Max(ViewWidth, ViewHeight) / Math.Min(ViewWidth, ViewHeight);
			double step = Math.Pow(10, Math.Floor(Math.Log10(size / 10)));
			if (size / step > 25) step *= 5;
			else if (size / step > 12) step *= 2;
			Vector3d c = new Vector3d(Viewport.WorldCentre.X, Viewport.WorldCentre.Y, Viewport.WorldCentre.Z);
			Vector3d u = Vector3d.UnitX, v = Vector3d.UnitY;
			if (GridMode == EVGridMode.GridMode3DVertical)
			{
				u = new Vector3d(Math.Cos(Viewport.Bearing), -Math.Sin(Viewport.Bearing), 0);
				v = Vector3d.UnitZ;
			}
			double cu = Math.Round(Vector3d.Dot(c, u) / step) * step, cv = Math.Round(Vector3d.Dot(c, v) / step) * step;
			Vector3d basePt = c + u * (cu - Vector3d.Dot(c, u)) + v * (cv - Vector3d.Dot(c, v));
			int n = (int)Math.Ceiling(size / step / 2) + 1;
			Vector3d o = new Vector3d(Origin.X, Origin.Y, Origin.Z);
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.EnableBit);
			GL.Disable(EnableCap.LineStipple);
			Color back = BackColor;
			GL.Color3(Color.FromArgb((back.R * 3 + Contrast.R) / 4, (back.G * 3 + Contrast.G) / 4, (back.B * 3 + Contrast.B) / 4));
			GL.Begin(PrimitiveType.Lines);
			for (int i = -n; i <= n; i++)
			{
				GL.Vertex3(basePt + u * (i * step) - v * (n * step) - o);
				GL.Vertex3(basePt + u * (i * step) + v * (n * step) - o);
				GL.Vertex3(basePt + v * (i * step) - u * (n * step) - o);
				GL.Vertex3(basePt + v * (i * step) + u * (n * step) - o);
			}
			GL.End();
			GL.PopAttrib();
		}

		/// <summary>Draws the world axes (X red, Y green, Z blue) as a small triad in the lower left corner.</summary>
		private void DrawAxes()
		{
			if (!ShowAxes)
				return;
			Vector3 up = Viewport.EyeUpVector, right = Vector3.Cross(Viewport.EyeLine, up);
			Prepare2DGraphics();
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.LineBit);
			GL.LineWidth(2);
			GL.Begin(PrimitiveType.Lines);
			foreach (var axis in new[] { Tuple.Create(Vector3.UnitX, Color.Red), Tuple.Create(Vector3.UnitY, Color.Green), Tuple.Create(Vector3.UnitZ, Color.Blue) })
			{
				GL.Color3(axis.Item2);
				GL.Vertex2(30, 30);
				GL.Vertex2(30 + 20 * Vector3.Dot(axis.Item1, right), 30 + 20 * Vector3.Dot(axis.Item1, up));
			}
			GL.End();
			GL.PopAttrib();
			End2DGraphics();
		}

		#endregion

		#region World shapes

		private static IEnumerable<Vector3> CirclePoints(Vector3 c, double r, int n, double start = 0, double end = 2 * Math.PI)
		{
			for (int i = 0; i <= n; i++)
			{
				double a = start + (end - start) * i / n;
				yield return new Vector3((float)(c.X + r * Math.Sin(a)), (float)(c.Y + r * Math.Cos(a)), c.Z);
			}
		}

		/// <summary>
		/// A horizontal circle at a GL point, in the current colour and polygon mode.
		/// </summary>
		public void DrawWorldCircle(Vector3 centre, float r)
		{
			GL.Begin(PrimitiveType.Polygon);
			foreach (Vector3 v in CirclePoints(centre, r, CIRCLE_SEGMENTS))
				GL.Vertex3(v);
			GL.End();
		}

		/// <summary>A filled horizontal disc at a GL point, in the current colour.</summary>
		public void DrawWorldCircleFill(Vector3 centre, float r)
		{
			GL.PushAttrib(AttribMask.PolygonBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			DrawWorldCircle(centre, r);
			GL.PopAttrib();
		}

		private void FillFan(Vector3 centre, IEnumerable<Vector3> rim, Color color, byte[] stipple)
		{
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.EnableBit | AttribMask.PolygonStippleBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			if (stipple != null)
			{
				GL.Enable(EnableCap.PolygonStipple);
				GL.PolygonStipple(stipple);
			}
			if (color.A < 255)
				SetBlendOn();
			GL.Color4(GetColor(color));
			GL.Begin(PrimitiveType.TriangleFan);
			GL.Vertex3(centre);
			foreach (Vector3 v in rim)
				GL.Vertex3(v);
			GL.End();
			GL.PopAttrib();
		}

		/// <summary>A finely divided horizontal disc in a colour, stippled when a pattern is given.</summary>
		public void DrawSmoothWorldCircleFill(Vector3 centre, double r, Color color, byte[] stipple)
		{
			FillFan(centre, CirclePoints(centre, r, 72), color, stipple);
		}

		/// <summary>A horizontal disc filled in one colour (blended by its alpha) and outlined in another.</summary>
		public void DrawSmoothWorldCircleFillBound(Vector3 centre, double r, Color border, Color fill)
		{
			FillFan(centre, CirclePoints(centre, r, 72), fill, null);
			GL.PushAttrib(AttribMask.CurrentBit);
			GL.Color4(GetColor(border));
			GL.Begin(PrimitiveType.LineLoop);
			foreach (Vector3 v in CirclePoints(centre, r, 72))
				GL.Vertex3(v);
			GL.End();
			GL.PopAttrib();
		}

		/// <summary>
		/// A horizontal sector of a disc at a world point, between two bearings (radians clockwise
		/// from north).
		/// </summary>
		public void DrawPie(T3DVector centre, double r, double start, double end, Color color, byte[] stipple)
		{
			Vector3 c = WorldToVector3(centre);
			FillFan(c, CirclePoints(c, r, Math.Max(2, (int)(72 * Math.Abs(end - start) / (2 * Math.PI))), start, end), color, stipple);
		}

		/// <summary>
		/// A disc at a world point cut into n equal sectors, each filled in its colour, with the
		/// sector edges and rim in the border colour.
		/// </summary>
		public void DrawPie(T3DVector centre, double r, int n, Color[] colors, Color border)
		{
			if (n <= 0)
				return;
			Vector3 c = WorldToVector3(centre);
			for (int i = 0; i < n; i++)
				FillFan(c, CirclePoints(c, r, Math.Max(2, 72 / n), 2 * Math.PI * i / n, 2 * Math.PI * (i + 1) / n), colors[i % colors.Length], null);
			GL.PushAttrib(AttribMask.CurrentBit);
			GL.Color4(GetColor(border));
			GL.Begin(PrimitiveType.LineLoop);
			foreach (Vector3 v in CirclePoints(c, r, 72))
				GL.Vertex3(v);
			GL.End();
			if (n > 1)
			{
				GL.Begin(PrimitiveType.Lines);
				for (int i = 0; i < n; i++)
					foreach (Vector3 v in CirclePoints(c, r, 1, 2 * Math.PI * i / n, 2 * Math.PI * i / n))
					{
						GL.Vertex3(c);
						GL.Vertex3(v);
						break;
					}
				GL.End();
			}
			GL.PopAttrib();
		}

		/// <summary>
		/// A horizontal equilateral triangle around a GL point, its tip turned angle degrees
		/// clockwise from north.
		/// </summary>
		public void DrawWorldTriangleFill(Vector3 centre, double r, Color color, byte[] stipple, float angle)
		{
			double a = angle * Math.PI / 180;
			var rim = new List<Vector3>();
			for (int i = 0; i <= 3; i++)
				rim.Add(new Vector3((float)(centre.X + r * Math.Sin(a + i * 2 * Math.PI / 3)), (float)(centre.Y + r * Math.Cos(a + i * 2 * Math.PI / 3)), centre.Z));
			FillFan(centre, rim, color, stipple);
		}

		/// <summary>
		/// A disc at a world point facing the eye, radius in world units: filled in the inner
		/// colour (unless empty) and outlined in the hole colour.
		/// </summary>
		public void DrawPerpendicularCircle(T3DVector p, double r, Color holeColor, Color innerColor)
		{
			Vector3 c = WorldToVector3(p), up = Viewport.EyeUpVector, right = Vector3.Cross(Viewport.EyeLine, up);
			var rim = new List<Vector3>();
			for (int i = 0; i <= CIRCLE_SEGMENTS; i++)
			{
				double a = 2 * Math.PI * i / CIRCLE_SEGMENTS;
				rim.Add(c + right * (float)(r * Math.Cos(a)) + up * (float)(r * Math.Sin(a)));
			}
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			if (innerColor != Color.Empty)
			{
				GL.Color4(innerColor);
				GL.Begin(PrimitiveType.TriangleFan);
				GL.Vertex3(c);
				foreach (Vector3 v in rim)
					GL.Vertex3(v);
				GL.End();
			}
			GL.Color4(holeColor);
			GL.Begin(PrimitiveType.LineLoop);
			foreach (Vector3 v in rim)
				GL.Vertex3(v);
			GL.End();
			GL.PopAttrib();
		}

		/// <summary>A polygon through world points, filled (blended by alpha) and outlined.</summary>
		public void DrawFilledConvexPolygon(List<T3DVector> points, Color border, Color fill)
		{
			if (points == null || points.Count < 3)
				return;
			GL.PushAttrib(AttribMask.CurrentBit | AttribMask.PolygonBit | AttribMask.EnableBit);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
			if (fill.A < 255)
				SetBlendOn();
			GL.Color4(fill);
			GL.Begin(PrimitiveType.Polygon);
			foreach (T3DVector p in points)
				GL.Vertex3(WorldToVector3(p));
			GL.End();
			GL.PopAttrib();
			DrawUnfilledPolygon(points, border);
		}

		/// <summary>A closed outline through world points.</summary>
		public void DrawUnfilledPolygon(List<T3DVector> points, Color color)
		{
			if (points == null || points.Count < 2)
				return;
			GL.PushAttrib(AttribMask.CurrentBit);
			GL.Color4(color);
			GL.Begin(PrimitiveType.LineLoop);
			foreach (T3DVector p in points)
				GL.Vertex3(WorldToVector3(p));
			GL.End();
			GL.PopAttrib();
		}

		#endregion

		#region Text

		[System.ComponentModel.Browsable(false)]
		public float PrintFontSize
		{
			get => _PrintFont.Size;
			set => SetTextPrintFont(value, _PrintFont.Style);
		}

		public void SetTextPrintFont(float size, FontStyle style)
		{
			_PrintFont = new Font(_PrintFont.FontFamily, Math.Max(1f, size), style);
			InvalidateView();
		}

		public void SaveTextPrintFont()
		{
			_SavedFonts.Push(_PrintFont);
		}

		public void RestoreTextPrintFont()
		{
			if (_SavedFonts.Count > 0)
				_PrintFont = _SavedFonts.Pop();
			InvalidateView();
		}

		public void IncreaseFontSize()
		{
			SetTextPrintFont(_PrintFont.Size + 1, _PrintFont.Style);
		}

		public void DecreaseFontSize()
		{
			SetTextPrintFont(Math.Max(4, _PrintFont.Size - 1), _PrintFont.Style);
		}

		/// <summary>The pixel box of a string in the current font.</summary>
		public RectangleF MeasureString(string text)
		{
			return new RectangleF(PointF.Empty, Printer.Measure(text, _PrintFont));
		}

		private void Print(string text, Font font, float x, float y, Color color, Color? background, double angle,
			TextPrinter.TextAlignment horz, TextPrinter.TextAlignment vert, bool border = false)
		{
			if (_Picking)
				return;
			Prepare2DGraphics();
			Printer.Print(text, font, x, y, color, background, angle, horz, vert, border);
			End2DGraphics();
		}

		/// <summary>Text with its top left corner at a GL window point.</summary>
		public void DrawString(string text, Point p, Color color)
		{
			Print(text, _PrintFont, p.X, p.Y, color, null, 0, TextPrinter.TextAlignment.Near, TextPrinter.TextAlignment.Near);
		}

		/// <summary>Text with its top left corner at a world point.</summary>
		public void DrawString(string text, T3DVector p, Color color)
		{
			DrawString(text, p.X, p.Y, p.Z, color);
		}

		public void DrawString(string text, double x, double y, double z, Color color)
		{
			if (WorldToGLScreen(x, y, z, out float sx, out float sy))
				Print(text, _PrintFont, sx, sy, color, null, 0, TextPrinter.TextAlignment.Near, TextPrinter.TextAlignment.Near);
		}

		/// <summary>
		/// Text at a world point, turned by angle (radians, anticlockwise on the screen), placed by
		/// the alignments and over a background colour when one is given.
		/// </summary>
		public void DrawString(string text, T3DVector p, Color color, Color? background, double angle,
			TextPrinter.TextAlignment horz, TextPrinter.TextAlignment vert)
		{
			if (WorldToGLScreen(p, out float sx, out float sy))
				Print(text, _PrintFont, sx, sy, color, background, angle, horz, vert);
		}

		/// <summary>Text centred on a world point over a background box.</summary>
		public void DrawStringCentred(string text, double x, double y, double z, Color color, Color background)
		{
			if (WorldToGLScreen(x, y, z, out float sx, out float sy))
				Print(text, _PrintFont, sx, sy, color, background, 0, TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Center);
		}

		/// <summary>
		/// Text in its own point size at a GL window point over a background box, outlined when
		/// boxed, centred on the point or else with its top left corner there. The glyph
		/// textures are kept between frames.
		/// </summary>
		public void DrawStringCached(string text, PointF p, Color color, Color background, float size, bool boxed, bool centred)
		{
			using (var font = new Font(_PrintFont.FontFamily, size))
			{
				var align = centred ? TextPrinter.TextAlignment.Center : TextPrinter.TextAlignment.Near;
				Print(text, font, p.X, p.Y, color, background, 0, align, align, boxed);
			}
		}

		#endregion
	}
}
