// Galmevo.SPCommon: the time envelope page of the blast report (explosive mass firing within each 8 ms window, over the firing time).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Reporting
{
	/// <summary>
	/// Plots the time envelope of the blast: for every charge firing time t, the explosive mass of
	/// the charges firing from t to t + 8 ms, as a curve over the firing time with the largest
	/// value marked. The page is built as a composite link in the printing system given.
	/// </summary>
	public class TimeEnvelopeComponentLink : IPrintable
	{
		public const double WINDOW_MS = 8.0;

		private readonly PrintingSystem _PrintingSystem;
		private readonly ReportPageSettings _PageSettings;
		private readonly SPBlast _Blast;
		private Size _PlotSize;

		public TimeEnvelopeComponentLink(PrintingSystem ps, ReportPageSettings pageSettings, SPBlast blast)
		{
			_PrintingSystem = ps;
			_PageSettings = pageSettings;
			_Blast = blast;
		}

		/// <summary>A landscape composite link holding the time envelope page, with the plot drawn at plotSizePx pixels.</summary>
		public CompositeLink CreateDetail(Size plotSizePx, PaperKind paperKind)
		{
			_PlotSize = new Size(Math.Max(100, plotSizePx.Width), Math.Max(100, plotSizePx.Height));
			PrintingSystem pagePs = new PrintingSystem();
			pagePs.PageSettings.Assign(_PageSettings);
			PrintableComponentLink page = new PrintableComponentLink(pagePs) { Component = this, Landscape = true, PaperKind = paperKind };
			Margins m = _PageSettings.Margins;
			page.Margins = new Margins(m.Left, m.Right, m.Top, m.Bottom);
			CompositeLink composite = new CompositeLink(_PrintingSystem) { Landscape = true, PaperKind = paperKind, Margins = page.Margins };
			composite.Links.Add(page);
			return composite;
		}

		/// <summary>The charges' firing times (ms) and explosive masses (kg), by time.</summary>
		private List<Tuple<double, double>> Charges()
		{
			_Blast.UpdateCalculations();
			return _Blast.Entities().OfType<BaseHole>().Where(h => h.Charges != null)
				.SelectMany(h => h.Charges)
				.Where(c => c.ExplWeight > 0 && c.NominalTime >= 0 && c.NominalTime < BaseNode.MAX_FIRING_TIME)
				.Select(c => Tuple.Create(c.NominalTime, c.ExplWeight)).OrderBy(c => c.Item1).ToList();
		}

		/// <summary>For each charge time, the mass firing in the window starting then.</summary>
		public static List<Tuple<double, double>> Envelope(List<Tuple<double, double>> charges)
		{
			var result = new List<Tuple<double, double>>();
			int j = 0;
			double sum = 0;
			for (int i = 0; i < charges.Count; i++)
			{
				if (i > 0 && charges[i].Item1 == charges[i - 1].Item1)
					continue;
				while (j < charges.Count && charges[j].Item1 < charges[i].Item1 + WINDOW_MS)
					sum += charges[j++].Item2;
				result.Add(Tuple.Create(charges[i].Item1, sum));
				for (int k = i; k < charges.Count && charges[k].Item1 == charges[i].Item1; k++)
					sum -= charges[k].Item2;
			}
			return result;
		}

		private Bitmap DrawPlot(List<Tuple<double, double>> envelope)
		{
			Bitmap bmp = new Bitmap(_PlotSize.Width, _PlotSize.Height);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font("Tahoma", 9f))
			{
				g.Clear(Color.White);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				float left = 70, bottom = _PlotSize.Height - 40, top = 20, right = _PlotSize.Width - 20;
				string massUnit = UnitsMgr.UnitStr(UnitType.Mass);
				double maxT = envelope.Count == 0 ? 100 : Math.Max(envelope.Last().Item1 + WINDOW_MS, 1);
				double maxM = envelope.Count == 0 ? 1 : Math.Max(UnitsMgr.Convert(envelope.Max(e => e.Item2), UnitType.Mass), 1e-6) * 1.1;
				Func<double, float> X = t => left + (float)(t / maxT) * (right - left);
				Func<double, float> Y = m => bottom - (float)(m / maxM) * (bottom - top);
				g.DrawLine(Pens.Black, left, top, left, bottom);
				g.DrawLine(Pens.Black, left, bottom, right, bottom);
				for (int i = 0; i <= 5; i++)
				{
					double t = maxT * i / 5, m = maxM * i / 5;
					g.DrawString(t.ToString("f0"), font, Brushes.Black, X(t) - 10, bottom + 4);
					g.DrawString(m.ToString("f1"), font, Brushes.Black, 4, Y(m) - 7);
					g.DrawLine(Pens.LightGray, left, Y(m), right, Y(m));
				}
				g.DrawString("Firing time (ms)", font, Brushes.Black, (left + right) / 2 - 40, bottom + 20);
				g.DrawString(string.Format("Mass per {0} ms ({1})", WINDOW_MS, massUnit), font, Brushes.Black, left + 4, 2);
				if (envelope.Count == 0)
					return bmp;
				// The mass stays at its value until the next firing time: a step curve.
				List<PointF> pts = new List<PointF>();
				for (int i = 0; i < envelope.Count; i++)
				{
					float y = Y(UnitsMgr.Convert(envelope[i].Item2, UnitType.Mass));
					pts.Add(new PointF(X(envelope[i].Item1), y));
					pts.Add(new PointF(X(i + 1 < envelope.Count ? envelope[i + 1].Item1 : envelope[i].Item1 + WINDOW_MS), y));
				}
				using (Pen pen = new Pen(BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, 2f))
					g.DrawLines(pen, pts.ToArray());
				var peak = envelope.OrderByDescending(e => e.Item2).First();
				PointF pp = new PointF(X(peak.Item1), Y(UnitsMgr.Convert(peak.Item2, UnitType.Mass)));
				g.FillEllipse(Brushes.Red, pp.X - 4, pp.Y - 4, 8, 8);
				g.DrawString(string.Format("Max {0} at {1:f0} ms", UnitsMgr.DisplayStrWithUnits(peak.Item2, UnitType.Mass, "f1"), peak.Item1), font, Brushes.Red, pp.X + 6, Math.Max(top, pp.Y - 16));
			}
			return bmp;
		}

		#region IPrintable
		public UserControl PropertyEditorControl => new UserControl();
		public bool CreatesIntersectedBricks => false;
		public void AcceptChanges() { }
		public void RejectChanges() { }
		public void ShowHelp() { }
		public bool SupportsHelp() => false;
		public bool HasPropertyEditor() => false;
		public void Initialize(IPrintingSystem ps, ILink link) { }
		public void Finalize(IPrintingSystem ps, ILink link) { }

		public void CreateArea(string areaName, IBrickGraphics graph)
		{
			if (areaName != "Detail")
				return;
			BrickGraphics gr = graph as BrickGraphics;
			gr.PageUnit = GraphicsUnit.Document;
			SizeF page = gr.ClientPageSize;
			float heading = BlastIqBlastReportManager.MM(13f);
			TextBrick tb = gr.DrawString("Time envelope", BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, new RectangleF(0, 0, page.Width, heading), BorderSide.None);
			tb.Font = BlastIqBlastReportManager._ViewHeadingFont;
			tb.HorzAlignment = HorzAlignment.Center;
			tb.VertAlignment = VertAlignment.Center;
			ImageBrick image = gr.DrawImage(DrawPlot(Envelope(Charges())), new RectangleF(0, heading, page.Width, page.Height - heading), BorderSide.None, Color.White);
			image.SizeMode = ImageSizeMode.ZoomImage;
		}
		#endregion
	}
}
