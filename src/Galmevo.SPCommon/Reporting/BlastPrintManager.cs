// Galmevo.SPCommon: printing a blast to scale (the print manager, the viewport over a 3D view, and the north arrow of printed plans).
using System;
using System.Drawing;
using DevExpress.XtraPrinting;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Prints a blast to a page: a title line, the blast's file name and the print date, then the
	/// data owner drawn through the viewport, with the after-paint callback (legends) on top.
	/// </summary>
	public class BlastPrintManager : BaseScalePrintManager
	{
		private readonly SPBlast _Blast;

		public BlastPrintManager(PrintingSystem ps, SPBlast blast, IScalePrint dataOwner, IScalePrintViewport viewport, AfterBrickPaint afterBrickPaint, string reportTitle)
			: base(ps, dataOwner, viewport, afterBrickPaint, reportTitle)
		{
			_Blast = blast;
		}

		/// <summary>Prints what the 3D view shows, at the view's orientation.</summary>
		public BlastPrintManager(PrintingSystem ps, SPBlast blast, IScalePrint dataOwner, EVOpenGLControl view, AfterBrickPaint afterBrickPaint, string reportTitle)
			: this(ps, blast, dataOwner, new ViewPrintViewport(view), afterBrickPaint, reportTitle)
		{
		}

		public SPBlast Blast => _Blast;

		/// <summary>True when a 3D view is printed (the print scale then applies).</summary>
		public bool PrintsView => _Viewport is ViewPrintViewport;

		/// <summary>The print scale as 1:PrintScale; 0 fits the view's picture to the page. Used when printing a 3D view.</summary>
		public double PrintScale
		{
			get { return (_Viewport as ViewPrintViewport)?.PrintScale ?? 0.0; }
			set { if (_Viewport is ViewPrintViewport) (_Viewport as ViewPrintViewport).PrintScale = value; }
		}

		public override void CreateDocument()
		{
			ViewPrintViewport vp = _Viewport as ViewPrintViewport;
			if (vp != null)
			{
				vp.BlackAndWhite = BlackAndWhite;
				vp.TextSize = TextSize;
			}
			_PrintingSystem.Begin();
			BrickGraphics gr = _PrintingSystem.Graph;
			gr.PageUnit = GraphicsUnit.Document;
			SizeF page = gr.ClientPageSize;
			float y = 0;
			gr.Font = new Font("Tahoma", Math.Max(6, TextSize + 4), FontStyle.Bold);
			if (_ReportTitle.Length > 0)
				y = DrawLine(gr, _ReportTitle, y, page.Width);
			gr.Font = new Font("Tahoma", Math.Max(6, TextSize));
			string name = (_Blast as Galmevo.CommonDesign.IBlastContext)?.FileName;
			string file = string.IsNullOrEmpty(name) ? "" : System.IO.Path.GetFileName(name) + "    ";
			y = DrawLine(gr, file + DateTime.Now.ToString("g"), y, page.Width);
			RectangleF area = new RectangleF(0, y, page.Width, page.Height - y);
			_Viewport.SetPrintRegion(Rectangle.Truncate(area), Rectangle.Truncate(area), DefaultReportViewport.MMToDocument(1));
			gr.DrawBrick(new PrintablePanelBrick(_DataOwner, _Viewport, null, _AfterBrickPaint, null), area);
			_PrintingSystem.End();
		}

		private static float DrawLine(BrickGraphics gr, string text, float y, float width)
		{
			float h = gr.MeasureString(text).Height + DefaultReportViewport.MMToDocument(1);
			gr.DrawString(text, Color.Black, new RectangleF(0, y, width, h), BorderSide.None);
			return y + h;
		}

		/// <summary>
		/// Draws a north arrow in the top right corner of rect, pointing the way world north runs
		/// through the viewport.
		/// </summary>
		public static void DrawNorthArrow(Graphics gr, RectangleF rect, IScalePrintViewport viewport, T3DVector at)
		{
			Rectangle r = Rectangle.Round(rect);
			Point a = viewport.WorldToRect(at, r);
			Point b = viewport.WorldToRect(new T3DVector(at.X, at.Y + 1000.0, at.Z), r);
			double dx = b.X - a.X, dy = b.Y - a.Y, len = Math.Sqrt(dx * dx + dy * dy);
			if (len < 1e-9)
				return;
			dx /= len;
			dy /= len;
			float size = Math.Min(rect.Width, rect.Height) / 20f;
			PointF c = new PointF(rect.Right - 1.5f * size, rect.Top + 1.5f * size);
			PointF tip = new PointF(c.X + (float)dx * size, c.Y + (float)dy * size);
			PointF tail = new PointF(c.X - (float)dx * size, c.Y - (float)dy * size);
			PointF left = new PointF(c.X - (float)dy * size / 3f, c.Y + (float)dx * size / 3f);
			PointF right = new PointF(c.X + (float)dy * size / 3f, c.Y - (float)dx * size / 3f);
			Color color = viewport.CheckPrintColor(Color.Black);
			using (Brush br = new SolidBrush(color))
			using (Pen pen = new Pen(color, size / 20f))
			using (Font font = new Font("Tahoma", size / 2f, FontStyle.Bold, GraphicsUnit.Pixel))
			{
				gr.FillPolygon(br, new[] { tip, left, c });
				gr.DrawPolygon(pen, new[] { tip, left, tail, right });
				SizeF s = gr.MeasureString("N", font);
				gr.DrawString("N", font, br, tip.X + (float)dx * s.Height * 0.7f - s.Width / 2, tip.Y + (float)dy * s.Height * 0.7f - s.Height / 2);
			}
		}
	}

	/// <summary>
	/// Maps world points to a printed rectangle the way a 3D view shows them: through the view's
	/// projection, then scaled about the view centre, to fit the rectangle or at a scale of
	/// 1:PrintScale (document units of 1/300 inch).
	/// </summary>
	public class ViewPrintViewport : IScalePrintViewport
	{
		private readonly EVOpenGLControl _View;
		private Font _Font;
		private int _TextSize = 8;

		public ViewPrintViewport(EVOpenGLControl view)
		{
			_View = view;
			BlackAndWhite = view.BlackAndWhite;
		}

		public double PrintScale { get; set; }

		public bool BlackAndWhite { get; set; }

		/// <summary>Text size in points.</summary>
		public int TextSize
		{
			get { return _TextSize; }
			set { _TextSize = Math.Max(4, value); _Font = null; }
		}

		public Font TextPrintFont => _Font ?? (_Font = new Font("Tahoma", _TextSize));

		public Point WorldToRect(T3DVector coords, Rectangle rect)
		{
			Point s = _View.WorldToScreen(coords);
			double w = Math.Max(1, _View.ClientSize.Width), h = Math.Max(1, _View.ClientSize.Height);
			double k = PrintScale > 0
				? 1000.0 / PrintScale * 300.0 / 25.4 / Math.Max(_View.PixelsPerMetre(), 1e-9)
				: Math.Min(rect.Width / w, rect.Height / h);
			return new Point((int)Math.Round(rect.Left + rect.Width / 2.0 + (s.X - w / 2) * k),
				(int)Math.Round(rect.Top + rect.Height / 2.0 + (s.Y - h / 2) * k));
		}

		public Color CheckPrintColor(Color color)
		{
			if (!BlackAndWhite || color.IsEmpty)
				return color;
			return color.ToArgb() == Color.White.ToArgb() ? Color.White : Color.Black;
		}

		public void SetPrintRegion(Rectangle printRect, Rectangle clipRect, float unitsPerMM)
		{
		}
	}
}
