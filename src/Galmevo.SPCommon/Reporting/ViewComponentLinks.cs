// Galmevo.SPCommon: the plan pages of the blast report: holes coloured by an analytics check, and the timing pictures (contours, first movement, burden relief).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;

namespace Galmevo.SPCommon.Reporting
{
	/// <summary>
	/// A report page that prints only its Detail area: a heading, then the blast drawn through the
	/// report viewport in the rest of the page, with a legend and the north arrow painted over it.
	/// </summary>
	public abstract class BlastViewComponentLink : IPrintable, IScalePrint
	{
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected IPrintingSystem _PrintingSystem;
		protected readonly IScalePrintViewport _Viewport;
		protected readonly SPBlast _Blast;
		protected readonly string _Title;
		protected readonly bool _ShowNorth;

		protected BlastViewComponentLink(IScalePrintViewport viewport, SPBlast blast, string title, bool showNorth)
		{
			_Viewport = viewport;
			_Blast = blast;
			_Title = title ?? "";
			_ShowNorth = showNorth;
		}

		public UserControl PropertyEditorControl => new UserControl();
		public bool CreatesIntersectedBricks => false;
		public void AcceptChanges() { }
		public void RejectChanges() { }
		public void ShowHelp() { }
		public bool SupportsHelp() => false;
		public bool HasPropertyEditor() => false;
		public void Finalize(IPrintingSystem ps, ILink link) { }

		public void Initialize(IPrintingSystem ps, ILink link)
		{
			_PrintingSystem = ps;
		}

		public void CreateArea(string areaName, IBrickGraphics graph)
		{
			if (areaName == "Detail")
				CreateDetail(graph as BrickGraphics);
		}

		/// <summary>The visible holes of the blast.</summary>
		protected IEnumerable<SPHole> Holes => _Blast.Entities().OfType<SPHole>().Where(h => h.IsVisible());

		private void CreateDetail(BrickGraphics gr)
		{
			// Timing and exception values are brought up to date before anything is drawn.
			_Blast.UpdateCalculations();
			gr.PageUnit = GraphicsUnit.Document;
			SizeF page = gr.ClientPageSize;
			float headingHeight = BlastIqBlastReportManager.MM(13f);
			TextBrick tb = gr.DrawString(_Title, BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, new RectangleF(0, 0, page.Width, headingHeight), BorderSide.None);
			tb.Font = BlastIqBlastReportManager._ViewHeadingFont;
			tb.HorzAlignment = HorzAlignment.Center;
			tb.VertAlignment = VertAlignment.Center;
			RectangleF area = new RectangleF(0, headingHeight, page.Width, page.Height - headingHeight);
			_Viewport.SetPrintRegion(Rectangle.Truncate(area), Rectangle.Truncate(area), BlastIqBlastReportManager.MM(1f));
			gr.DrawBrick(new PrintablePanelBrick(this, _Viewport, null, AfterPaint, null), area);
		}

		private void AfterPaint(Graphics gr, RectangleF rect, object data)
		{
			PaintLegend(gr, rect);
			List<SPHole> holes = Holes.ToList();
			if (_ShowNorth && holes.Count > 0)
				BlastPrintManager.DrawNorthArrow(gr, rect, _Viewport, new T3DVector(holes.Average(h => h.Coords.X), holes.Average(h => h.Coords.Y), holes.Average(h => h.Coords.Z)));
		}

		public abstract void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint);

		protected abstract void PaintLegend(Graphics gr, RectangleF rect);

		public object GetAfterPrintRenderData()
		{
			return null;
		}
	}

	/// <summary>A plan of the blast with its holes coloured by one analytics check (and its sub-mode), with the check's legend.</summary>
	public class AnalyticsViewComponentLink : BlastViewComponentLink
	{
		private readonly SPHoleException _Exception;
		private readonly int _SubMode;

		public AnalyticsViewComponentLink(IScalePrintViewport viewport, SPBlast blast, string title, SPHoleException exception, int subMode, bool showNorth)
			: base(viewport, blast, title, showNorth)
		{
			_Exception = exception;
			_SubMode = subMode;
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			// Each hole is sorted by this page's check, printed, and given back the category the view set.
			foreach (SPHole hole in Holes)
			{
				int found = hole.HoleException;
				hole.SetHoleException((int)_Exception, _SubMode);
				SPExceptionViewObj.PrintRender(gr, rect, viewport, hole, _Exception, _SubMode, true, SPExceptionViewObj.DrawElements.All,
					BlastIqBlastReportManager.SHOW_ZONE_OF_INFLUENCE, BlastIqBlastReportManager.SHOW_ABANDONED, BlastIqBlastReportManager.SHOW_NOTDRILLED, null);
				hole.HoleException = found;
			}
		}

		protected override void PaintLegend(Graphics gr, RectangleF rect)
		{
			frmAnalyticsView.AfterPrintRender(gr, rect, _Exception, _SubMode, _Blast.UserSettings, BlastIqBlastReportManager.SHOW_ZONE_OF_INFLUENCE,
				BlastIqBlastReportManager.SHOW_NOTDRILLED, BlastIqBlastReportManager.SHOW_ABANDONED, _Viewport.BlackAndWhite, (int)Math.Round(_Viewport.TextPrintFont.SizeInPoints));
		}
	}

	/// <summary>
	/// A plan of the blast's holes with a timing picture: contours of the firing times (angle of
	/// initiation), the first movement direction of each hole (away from its earlier-firing
	/// neighbours), or each hole's burden relief (the least delay per metre to an earlier-firing
	/// neighbour, in ms/m). Neighbours are the holes the hole shares a triangle with.
	/// </summary>
	public class TimingViewComponentLink : BlastViewComponentLink
	{
		private readonly EVOpenGLControl _View;
		private readonly frmTimingCalculation.TimingCalculationMode _Mode;

		public TimingViewComponentLink(IScalePrintViewport viewport, SPBlast blast, string title, EVOpenGLControl view, frmTimingCalculation.TimingCalculationMode mode, bool showNorth)
			: base(viewport, blast, title, showNorth)
		{
			_View = view;
			_Mode = mode;
		}

		private static bool Fired(BaseNode n) => n.NominalTime < BaseNode.MAX_FIRING_TIME;

		/// <summary>Each timed hole with the timed holes it shares a triangle with.</summary>
		private Dictionary<SPHole, List<SPHole>> Neighbours(List<SPHole> holes)
		{
			var result = holes.ToDictionary(h => h, h => new List<SPHole>());
			if (holes.Count < 3)
				return result;
			EVDelaunay d;
			try { d = new EVDelaunay(holes.Cast<ICoordinate>(), new List<EVPolyline>(), 0.01); }
			catch (EDelaunay) { return result; }
			for (int i = 0; i < d.NumPoints; i++)
			{
				SPHole hole = (d.GetPt(i) as Tagged3DVectorPayload)?._Payload as SPHole;
				List<T3DVector> around;
				if (hole == null || !d.GetTriangleListX(i, out around))
					continue;
				foreach (SPHole n in around.OfType<Tagged3DVectorPayload>().Select(p => p._Payload as SPHole))
					if (n != null && n != hole && !result[hole].Contains(n))
						result[hole].Add(n);
			}
			return result;
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			List<SPHole> holes = Holes.ToList();
			Color black = viewport.CheckPrintColor(Color.Black);
			Font font = viewport.TextPrintFont;
			float radius = Math.Max(4f, font.SizeInPoints * 300f / 72f / 3f);
			using (Pen pen = new Pen(black, radius / 6f))
			using (Brush text = new SolidBrush(black))
			{
				foreach (SPHole h in holes)
				{
					Point p = viewport.WorldToRect(h.Coords, rect);
					gr.DrawEllipse(pen, p.X - radius, p.Y - radius, 2 * radius, 2 * radius);
				}
				List<SPHole> timed = holes.Where(Fired).ToList();
				if (_Mode == frmTimingCalculation.TimingCalculationMode.TimingContours)
					PrintContours(gr, rect, viewport, timed, font);
				else
					PrintNeighbourValues(gr, rect, viewport, timed, pen, text, font, radius);
			}
		}

		private void PrintContours(Graphics gr, Rectangle rect, IScalePrintViewport viewport, List<SPHole> timed, Font font)
		{
			if (timed.Count < 3)
				return;
			double z = timed.Average(h => h.Coords.Z);
			EVDelaunay d;
			try { d = new EVDelaunay(timed.Select(h => new T3DVector(h.Coords.X, h.Coords.Y, h.NominalTime)).ToList(), true); }
			catch (EDelaunay) { return; }
			d.CalcDefaultContours();
			List<ContourLevel> levels = d.GetDefaultContours() ?? new List<ContourLevel>();
			double min = timed.Min(h => h.NominalTime), max = Math.Max(min + 1e-9, timed.Max(h => h.NominalTime));
			foreach (ContourLevel level in levels)
			{
				Color c = viewport.CheckPrintColor(ColorScale((level._Level - min) / (max - min)));
				using (Pen pen = new Pen(c, font.SizeInPoints * 300f / 72f / 8f))
				using (Brush br = new SolidBrush(c))
					foreach (ContourLine line in level._Lines.Where(l => l.Line.Count > 1))
					{
						Point[] pts = line.Line.Select(p => viewport.WorldToRect(new T3DVector(p.X, p.Y, z), rect)).ToArray();
						gr.DrawLines(pen, pts);
						gr.DrawString(level._Level.ToString("f0"), font, br, pts[pts.Length / 2]);
					}
			}
		}

		private void PrintNeighbourValues(Graphics gr, Rectangle rect, IScalePrintViewport viewport, List<SPHole> timed, Pen pen, Brush text, Font font, float radius)
		{
			foreach (var pair in Neighbours(timed))
			{
				SPHole h = pair.Key;
				List<SPHole> earlier = pair.Value.Where(n => n.NominalTime < h.NominalTime).ToList();
				if (earlier.Count == 0)
					continue;
				Point p = viewport.WorldToRect(h.Coords, rect);
				if (_Mode == frmTimingCalculation.TimingCalculationMode.BurdenRelief)
				{
					double relief = earlier.Min(n => (h.NominalTime - n.NominalTime) / Math.Max(T3DVector.Distance2D(h.Coords, n.Coords), 1e-6));
					gr.DrawString(relief.ToString("f1"), font, text, p.X + radius, p.Y + radius);
					continue;
				}
				// First movement: away from the earlier neighbours, the sooner-fired ones weighing more.
				double dx = 0, dy = 0;
				foreach (SPHole n in earlier)
				{
					double dist = Math.Max(T3DVector.Distance2D(h.Coords, n.Coords), 1e-6), w = 1.0 / (1.0 + h.NominalTime - n.NominalTime);
					dx += (h.Coords.X - n.Coords.X) / dist * w;
					dy += (h.Coords.Y - n.Coords.Y) / dist * w;
				}
				double len = Math.Sqrt(dx * dx + dy * dy);
				if (len < 1e-9)
					continue;
				double spacing = earlier.Min(n => T3DVector.Distance2D(h.Coords, n.Coords)) * 0.6;
				Point q = viewport.WorldToRect(new T3DVector(h.Coords.X + dx / len * spacing, h.Coords.Y + dy / len * spacing, h.Coords.Z), rect);
				using (Pen arrow = new Pen(pen.Color, pen.Width) { CustomEndCap = new System.Drawing.Drawing2D.AdjustableArrowCap(4, 4) })
					gr.DrawLine(arrow, p, q);
			}
		}

		/// <summary>Blue (earliest) through green to red (latest); black in the view's black and white mode.</summary>
		private Color ColorScale(double f)
		{
			if (_View != null && _View.BlackAndWhite)
				return Color.Black;
			f = Math.Max(0, Math.Min(1, f));
			return f < 0.5 ? Color.FromArgb(0, (int)(510 * f), (int)(255 * (1 - 2 * f))) : Color.FromArgb((int)(510 * (f - 0.5)), (int)(255 * (2 - 2 * f)), 0);
		}

		protected override void PaintLegend(Graphics gr, RectangleF rect)
		{
			string[] text =
			{
				"Firing time contours (ms)",
				"First movement: direction away from the earlier-firing neighbours",
				"Burden relief: least delay per metre to an earlier-firing neighbour (ms/m)"
			};
			Font font = _Viewport.TextPrintFont;
			using (Brush br = new SolidBrush(_Viewport.CheckPrintColor(Color.Black)))
				gr.DrawString(text[(int)_Mode], font, br, rect.Left + BlastIqBlastReportManager.MM(3f), rect.Bottom - BlastIqBlastReportManager.MM(3f) - gr.MeasureString(text[0], font).Height);
		}
	}
}
