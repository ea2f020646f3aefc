// Galmevo.CommonDesign: the loading chart (a hole's decks, initiation points and strata drawn down the hole) and its options.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	/// <summary>What the loading chart shows.</summary>
	public class LoadingChartPrefs
	{
		public bool ShowProductNames { get; set; } = true;
		public bool ShowDeckLengths { get; set; } = true;
		public bool ShowMass { get; set; } = true;
		public bool ShowInitPoints { get; set; } = true;
		public bool ShowStrata { get; set; } = true;
		public Color BackColor { get; set; } = Color.White;
		public float FontSize { get; set; } = 8f;
	}
}

namespace Galmevo.CommonDesign.Controls
{
	/// <summary>Where the loading chart draws the strata intercepts: not at all, over the left of the hole column, or over its right (label) side.</summary>
	public enum LoadDiaShowPosition
	{
		None,
		Left,
		Right
	}

	/// <summary>Draws a loading down the hole: decks in their products' colours, labels, initiation points and strata lines.</summary>
	public class LoadingChart : Control
	{
		private HoleLoading _Loading;
		private LoadingChartPrefs _Prefs = new LoadingChartPrefs();

		public LoadingChart()
		{
			DoubleBuffered = true;
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public HoleLoading Loading
		{
			get { return _Loading; }
			set { _Loading = value; Invalidate(); }
		}

		/// <summary>Colours of the strata lines, by stratum.</summary>
		public Color[] StrataColors { get; set; } = new Color[0];

		/// <summary>Strata intercept depths drawn over the loading (the hole's when not set).</summary>
		public double[] Intercepts { get; set; }

		/// <summary>The hole the loading belongs to: its water level, grade, strata and actual loading are drawn from it.</summary>
		public BaseHole Hole
		{
			get { return _Hole; }
			set { _Hole = value; Invalidate(); }
		}
		private BaseHole _Hole;

		public LoadDiaShowPosition InterceptPosition
		{
			get { return _InterceptPosition; }
			set { _InterceptPosition = value; Invalidate(); }
		}
		private LoadDiaShowPosition _InterceptPosition = LoadDiaShowPosition.Left;

		/// <summary>Draws the hole's water level and the wet part of the hole below it.</summary>
		public bool ShowWater
		{
			get { return _ShowWater; }
			set { _ShowWater = value; Invalidate(); }
		}
		private bool _ShowWater = true;

		/// <summary>Draws the grade (the hole's length less its subdrill).</summary>
		public bool ShowGrade
		{
			get { return _ShowGrade; }
			set { _ShowGrade = value; Invalidate(); }
		}
		private bool _ShowGrade = true;

		/// <summary>Draws the hole's actual (as charged) loading instead of Loading.</summary>
		public bool ShowActual
		{
			get { return _ShowActual; }
			set { _ShowActual = value; Invalidate(); }
		}
		private bool _ShowActual;

		public void SetOptions(LoadingChartPrefs prefs)
		{
			_Prefs = prefs ?? new LoadingChartPrefs();
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			HoleLoading loading = _ShowActual && _Hole?.ActualLoading != null ? _Hole.ActualLoading : _Loading;
			double[] intercepts = _InterceptPosition == LoadDiaShowPosition.None ? null : Intercepts ?? (_Hole as ILoadingRulesHoleData)?.Intercepts;
			double? water = _ShowWater ? _Hole?.DepthToWater : null;
			double? grade = _ShowGrade && _Hole != null && _Hole.SubDrill > 0 ? _Hole.Length - _Hole.SubDrill : (double?)null;
			Draw(e.Graphics, ClientRectangle, loading, intercepts, null, StrataColors, _Prefs, null, water, grade, _InterceptPosition);
		}

		/// <summary>The chart of a hole's design loading as a bitmap.</summary>
		public static Bitmap GetImage(IHoleLoading hole, LoadingChartPrefs prefs, int width, int height, bool[] cosmosIntercepts)
		{
			var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			using (Graphics g = Graphics.FromImage(bmp))
				DrawHole(g, new Rectangle(0, 0, bmp.Width, bmp.Height), hole, prefs, cosmosIntercepts);
			return bmp;
		}

		/// <summary>The chart as an EMF metafile; as PNG where metafiles cannot be recorded.</summary>
		public static byte[] GetMetafileArray(IHoleLoading hole, LoadingChartPrefs prefs, int width, int height, bool[] cosmosIntercepts)
		{
			try
			{
				using (var ms = new MemoryStream())
				{
					using (var refBmp = new Bitmap(1, 1))
					using (Graphics refG = Graphics.FromImage(refBmp))
					{
						IntPtr hdc = refG.GetHdc();
						try
						{
							using (var mf = new Metafile(ms, hdc, new Rectangle(0, 0, width, height), MetafileFrameUnit.Pixel, EmfType.EmfPlusDual))
							using (Graphics g = Graphics.FromImage(mf))
								DrawHole(g, new Rectangle(0, 0, width, height), hole, prefs, cosmosIntercepts);
						}
						finally
						{
							refG.ReleaseHdc(hdc);
						}
					}
					if (ms.Length > 0)
						return ms.ToArray();
				}
			}
			catch (Exception ex) when (ex is ArgumentException || ex is NotImplementedException || ex is ExternalException || ex is NotSupportedException)
			{
			}
			using (Bitmap bmp = GetImage(hole, prefs, width, height, cosmosIntercepts))
			using (var ms = new MemoryStream())
			{
				bmp.Save(ms, ImageFormat.Png);
				return ms.ToArray();
			}
		}

		private static void DrawHole(Graphics g, Rectangle r, IHoleLoading hole, LoadingChartPrefs prefs, bool[] cosmosIntercepts)
		{
			double[] intercepts = (hole as ILoadingRulesHoleData)?.Intercepts;
			Draw(g, r, hole?.Loading, intercepts, cosmosIntercepts, null, prefs, (hole as IBlastHoleData)?.HoleID);
		}

		/// <summary>
		/// Draws a loading in a rectangle: the hole as a column scaled to its length, with labels to
		/// its right; optionally the water level (depth) and the grade (depth) across it.
		/// </summary>
		public static void Draw(Graphics g, Rectangle r, HoleLoading loading, double[] intercepts, bool[] cosmosIntercepts, Color[] strataColors, LoadingChartPrefs prefs, string title,
			double? waterDepth = null, double? gradeDepth = null, LoadDiaShowPosition interceptPosition = LoadDiaShowPosition.Left)
		{
			prefs = prefs ?? new LoadingChartPrefs();
			g.SmoothingMode = SmoothingMode.AntiAlias;
			using (var back = new SolidBrush(prefs.BackColor))
				g.FillRectangle(back, r);
			using (var font = new Font(FontFamily.GenericSansSerif, prefs.FontSize))
			{
				float top = r.Top + 4, lineH = font.GetHeight(g);
				if (!string.IsNullOrEmpty(title))
				{
					g.DrawString(title, font, Brushes.Black, r.Left + 4, top);
					top += lineH + 2;
				}
				if (loading == null || loading.Length <= 0)
					return;
				loading.UpdatePositions();
				float bottom = r.Bottom - 4, colLeft = r.Left + 8, colWidth = Math.Max(8f, r.Width * 0.2f);
				float scale = (float)((bottom - top) / loading.Length);
				float labelX = colLeft + colWidth + 6;
				foreach (HoleLoadingDeck deck in loading.Decks.Where(x => x.Length > 0))
				{
					float y0 = top + (float)deck.DeckStart * scale, h = Math.Max(1f, (float)deck.Length * scale);
					using (var b = new SolidBrush(LoadingColourLookup.GetDeckColor(deck)))
						g.FillRectangle(b, colLeft, y0, colWidth, h);
					g.DrawRectangle(Pens.Black, colLeft, y0, colWidth, h);
					string label = "";
					if (prefs.ShowProductNames)
						label = deck.Explosive?.Abbrev ?? "";
					if (prefs.ShowDeckLengths)
						label += " " + UnitsMgr.DisplayStrWithUnits(deck.Length, UnitType.HOLE_DEPTH, "f1");
					if (prefs.ShowMass && !deck.IsNonExplosive)
						label += " " + UnitsMgr.DisplayStrWithUnits(deck.Weight, UnitType.HOLE_MASS, "f1");
					if (label.Trim() != "" && h >= lineH * 0.8f)
						g.DrawString(label.Trim(), font, Brushes.Black, labelX, y0 + (h - lineH) / 2);
				}
				if (prefs.ShowStrata && intercepts != null)
					for (int i = 0; i < intercepts.Length; i++)
					{
						if (intercepts[i] <= 0 || intercepts[i] >= loading.Length)
							continue;
						Color c = strataColors != null && i < strataColors.Length ? strataColors[i] : Color.SaddleBrown;
						using (var pen = new Pen(c, 2f))
						{
							if (cosmosIntercepts != null && i < cosmosIntercepts.Length && cosmosIntercepts[i])
								pen.DashStyle = DashStyle.Dash;
							float y = top + (float)intercepts[i] * scale;
							if (interceptPosition == LoadDiaShowPosition.Right)
								g.DrawLine(pen, colLeft - 4, y, r.Right - 2, y);
							else
								g.DrawLine(pen, r.Left + 2, y, colLeft + colWidth + 4, y);
						}
					}
				if (waterDepth.HasValue && waterDepth.Value >= 0 && waterDepth.Value < loading.Length)
				{
					float y = top + (float)waterDepth.Value * scale, cx = colLeft + colWidth + 10;
					using (var wet = new SolidBrush(Color.FromArgb(70, Color.DodgerBlue)))
						g.FillRectangle(wet, colLeft, y, colWidth, bottom - y);
					using (var pen = new Pen(Color.Blue, 2f))
						g.DrawLine(pen, colLeft - 4, y, colLeft + colWidth + 4, y);
					var mark = new[] { new PointF(cx - 4, y - 7), new PointF(cx + 4, y - 7), new PointF(cx, y - 1) };
					g.FillPolygon(Brushes.Blue, mark);
				}
				if (gradeDepth.HasValue && gradeDepth.Value > 0 && gradeDepth.Value < loading.Length)
				{
					float y = top + (float)gradeDepth.Value * scale;
					using (var pen = new Pen(Color.DarkGreen, 1.5f) { DashStyle = DashStyle.DashDot })
						g.DrawLine(pen, r.Left + 2, y, r.Right - 2, y);
					g.DrawString("Grade", font, Brushes.DarkGreen, r.Right - g.MeasureString("Grade", font).Width - 2, y - lineH);
				}
				if (prefs.ShowInitPoints)
					foreach (InitiationPoint ip in loading.InitPoints)
					{
						float y = top + (float)ip.Depth * scale, cx = colLeft + colWidth / 2;
						var tri = new[] { new PointF(cx - 5, y - 5), new PointF(cx + 5, y - 5), new PointF(cx, y + 3) };
						g.FillPolygon(ip.IsEBS ? Brushes.DodgerBlue : Brushes.Yellow, tri);
						g.DrawPolygon(Pens.Black, tri);
						string name = ip.Selector?.Name ?? "";
						if (ip.Primer != null)
							name += (name == "" ? "" : " + ") + ip.Primer.Abbrev;
						g.DrawString(name, font, Brushes.Blue, labelX, y - lineH);
					}
			}
		}
	}
}
