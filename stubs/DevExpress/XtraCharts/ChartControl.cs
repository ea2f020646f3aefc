// Replacement for DevExpress.XtraCharts (not served by any registry): a Windows Forms chart that
// draws its series (points taken from a data source) as scatter lines on an XY diagram with titles,
// axes, labels and legend; DrawToBitmap paints it through OnPaint.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
	public enum ScaleType { Auto, Qualitative, Numerical, DateTime }

	public enum DateTimeMeasureUnit { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year }

	public enum DateTimeGridAlignment { Millisecond, Second, Minute, Hour, Day, Week, Month, Quarter, Year }

	/// <summary>Chart parts take part in designer initialisation; nothing is deferred between BeginInit and EndInit.</summary>
	public abstract class ChartElement : ISupportInitialize
	{
		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }
	}

	public class ChartTitle : ChartElement { public string Text { get; set; } = ""; }
	public class AxisTitle : ChartElement { public string Text { get; set; } = ""; }
	public class Legend : ChartElement
	{
		public string Name { get; set; }
		public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
	}
	public class CrosshairOptions : ChartElement { public string GroupHeaderPattern { get; set; } }
	/// <summary>
	/// AllowHide is never read. Every axis label is drawn even where labels overlap, whereas
	/// DevExpress hides overlapping axis labels when AllowHide is true.
	/// </summary>
	public class ResolveOverlappingOptions : ChartElement { public bool AllowHide { get; set; } = true; }
	public class AxisLabel : ChartElement
	{
		/// <summary>Label text with {V} or {V:format} standing for the axis value.</summary>
		public string TextPattern { get; set; } = "";
		public ResolveOverlappingOptions ResolveOverlappingOptions { get; } = new ResolveOverlappingOptions();
	}

	public class SeriesLabelBase : ChartElement
	{
		/// <summary>Point label text: {A} is the argument, {V} the value, each with an optional :format.</summary>
		public string TextPattern { get; set; } = "{V}";
	}
	public class PointSeriesLabel : SeriesLabelBase { }

	public abstract class SeriesViewBase : ChartElement { }
	/// <summary>
	/// Each series is drawn as a scatter line whatever its View holds, because OnPaint never reads
	/// the view type; DevExpress draws each series with the view type assigned to it. Of the view's
	/// own settings, only MarkerVisibility is read here, and anything but False shows markers.
	/// </summary>
	public class ScatterLineSeriesView : SeriesViewBase { public DefaultBoolean MarkerVisibility { get; set; } = DefaultBoolean.Default; }

	public class DateTimeScaleOptions : ChartElement
	{
		/// <summary>
		/// AutoGrid and GridAlignment are never read. Grid lines on a date axis are spaced by
		/// MeasureUnit times MeasureUnitMultiplier, and that step is doubled until the axis spans
		/// at most 8 steps. In DevExpress, AutoGrid lets the chart choose the spacing, and
		/// GridAlignment takes effect when AutoGrid is off.
		/// </summary>
		public bool AutoGrid { get; set; } = true;
		public DateTimeGridAlignment GridAlignment { get; set; } = DateTimeGridAlignment.Day;
		public DateTimeMeasureUnit MeasureUnit { get; set; } = DateTimeMeasureUnit.Day;
		public int MeasureUnitMultiplier { get; set; } = 1;
	}

	public class DateTimeSummaryOptions : ChartElement
	{
		public DateTimeMeasureUnit MeasureUnit { get; set; } = DateTimeMeasureUnit.Millisecond;
		public int MeasureUnitMultiplier { get; set; } = 1;
	}

	public class WholeRange : ChartElement
	{
		/// <summary>Space added at each end of the axis, in axis units (days for dates); NaN lets the chart choose.</summary>
		public double SideMarginsValue { get; set; } = double.NaN;
	}

	public abstract class AxisBase : ChartElement
	{
		public WholeRange WholeRange { get; } = new WholeRange();
		public DateTimeScaleOptions DateTimeScaleOptions { get; } = new DateTimeScaleOptions();
		public AxisLabel Label { get; } = new AxisLabel();
		public string VisibleInPanesSerializable { get; set; }
	}
	public abstract class Axis2D : AxisBase { public AxisTitle Title { get; } = new AxisTitle(); }
	public abstract class Axis : Axis2D { }
	public class AxisX : Axis { }
	public class AxisY : Axis { }

	public abstract class Diagram : ChartElement { }
	public class XYDiagram : Diagram
	{
		public AxisX AxisX { get; } = new AxisX();
		public AxisY AxisY { get; } = new AxisY();
	}

	public class ValueDataMemberCollection : List<string> { }

	public class SeriesBase : ChartElement
	{
		public string Name { get; set; } = "";
		public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;
		/// <summary>Field or property of each data item giving the argument.</summary>
		public string ArgumentDataMember { get; set; }
		/// <summary>The first entry names the field or property giving the value.</summary>
		public ValueDataMemberCollection ValueDataMembers { get; } = new ValueDataMemberCollection();
		public DateTimeSummaryOptions DateTimeSummaryOptions { get; } = new DateTimeSummaryOptions();
		public SeriesLabelBase Label { get; set; } = new PointSeriesLabel();
		public DefaultBoolean LabelsVisibility { get; set; } = DefaultBoolean.Default;
		public SeriesViewBase View { get; set; } = new ScatterLineSeriesView();
		public string CrosshairLabelPattern { get; set; }
	}

	public class Series : SeriesBase
	{
		public object DataSource { get; set; }
	}

	public class SeriesPoint
	{
		public object Argument { get; }
		public double[] Values { get; }

		public SeriesPoint(object argument, params double[] values)
		{
			Argument = argument;
			Values = values;
		}
	}

	public class SeriesDrawOptions { public Color Color { get; set; } }

	public class CustomDrawSeriesPointEventArgs : EventArgs
	{
		public Series Series { get; internal set; }
		public SeriesPoint SeriesPoint { get; internal set; }
		public SeriesDrawOptions SeriesDrawOptions { get; internal set; }
		public string LabelText { get; set; }
	}

	public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

	public class ChartControl : Control, ISupportInitialize
	{
		private static readonly Color[] _Palette = { Color.FromArgb(68, 114, 196), Color.FromArgb(237, 125, 49), Color.FromArgb(112, 173, 71), Color.FromArgb(255, 192, 0), Color.FromArgb(91, 155, 213), Color.FromArgb(165, 165, 165) };

		public ChartControl()
		{
			BackColor = Color.White;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public List<Series> Series { get; } = new List<Series>();
		public List<ChartTitle> Titles { get; } = new List<ChartTitle>();
		public Diagram Diagram { get; set; } = new XYDiagram();
		public Legend Legend { get; } = new Legend();
		/// <summary>
		/// No crosshair is drawn. CrosshairOptions and each series' CrosshairLabelPattern are only
		/// stored; DevExpress shows a crosshair over an XY diagram by default.
		/// </summary>
		public CrosshairOptions CrosshairOptions { get; } = new CrosshairOptions();

		/// <summary>Designer form of the series list: setting it replaces the series.</summary>
		public Series[] SeriesSerializable
		{
			get => Series.ToArray();
			set { Series.Clear(); Series.AddRange(value); }
		}

		public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;

		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() => Invalidate();

		private static object Member(object item, string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			PropertyDescriptor pd = TypeDescriptor.GetProperties(item)[name];
			if (pd != null)
				return pd.GetValue(item);
			const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			return item.GetType().GetField(name, F)?.GetValue(item) ?? item.GetType().GetProperty(name, F)?.GetValue(item);
		}

		private static double UnitDays(DateTimeMeasureUnit u)
		{
			double[] days = { 1 / 86400000.0, 1 / 86400.0, 1 / 1440.0, 1 / 24.0, 1, 7, 30.4375, 91.3125, 365.25 };
			return days[(int)u];
		}

		/// <summary>The start of the measure-unit interval holding the time.</summary>
		private static DateTime Truncate(DateTime t, DateTimeMeasureUnit u, int mult)
		{
			mult = Math.Max(1, mult);
			switch (u)
			{
				case DateTimeMeasureUnit.Year: return new DateTime(t.Year - t.Year % mult, 1, 1);
				case DateTimeMeasureUnit.Quarter:
				case DateTimeMeasureUnit.Month:
					int step = u == DateTimeMeasureUnit.Quarter ? 3 * mult : mult, m = (t.Year * 12 + t.Month - 1) / step * step;
					return new DateTime(m / 12, m % 12 + 1, 1);
				default:
					long ticks = (long)(UnitDays(u) * mult * TimeSpan.TicksPerDay);
					return new DateTime(t.Ticks / ticks * ticks);
			}
		}

		/// <summary>The points of a series: arguments as numbers (OLE dates for times), values averaged over
		/// each date-time measure unit of the series and the axis.</summary>
		private List<Tuple<double, double, object>> Points(Series s, out bool isDate, out List<string> categories)
		{
			isDate = false;
			categories = new List<string>();
			var raw = new List<Tuple<object, double>>();
			if (s.DataSource is IEnumerable items)
				foreach (object item in items)
				{
					object a = Member(item, s.ArgumentDataMember), v = Member(item, s.ValueDataMembers.FirstOrDefault());
					if (a != null && v != null && !(v is string))
						raw.Add(Tuple.Create(a, Convert.ToDouble(v)));
				}
			isDate = s.ArgumentScaleType == ScaleType.DateTime || s.ArgumentScaleType == ScaleType.Auto && raw.Count > 0 && raw[0].Item1 is DateTime;
			var pts = new List<Tuple<double, double, object>>();
			if (isDate)
			{
				var axis = (Diagram as XYDiagram)?.AxisX.DateTimeScaleOptions;
				DateTimeMeasureUnit unit = s.DateTimeSummaryOptions.MeasureUnit;
				int mult = s.DateTimeSummaryOptions.MeasureUnitMultiplier;
				if (axis != null && UnitDays(axis.MeasureUnit) * axis.MeasureUnitMultiplier > UnitDays(unit) * mult)
				{
					unit = axis.MeasureUnit;
					mult = axis.MeasureUnitMultiplier;
				}
				foreach (var grp in raw.GroupBy(p => Truncate(Convert.ToDateTime(p.Item1), unit, mult)).OrderBy(gp => gp.Key))
					pts.Add(Tuple.Create(grp.Key.ToOADate(), grp.Average(p => p.Item2), (object)grp.Key));
			}
			else if (s.ArgumentScaleType == ScaleType.Qualitative || raw.Any(p => p.Item1 is string))
			{
				foreach (var p in raw)
				{
					string c = Convert.ToString(p.Item1);
					if (!categories.Contains(c))
						categories.Add(c);
					pts.Add(Tuple.Create((double)categories.IndexOf(c), p.Item2, p.Item1));
				}
			}
			else
				foreach (var p in raw)
					pts.Add(Tuple.Create(Convert.ToDouble(p.Item1), p.Item2, p.Item1));
			return pts;
		}

		/// <summary>Replaces {A}, {V} (each with an optional :format) in a pattern.</summary>
		private static string Format(string pattern, object argument, double value)
		{
			return Regex.Replace(string.IsNullOrEmpty(pattern) ? "{V}" : pattern, @"\{([AV])(?::([^}]*))?\}", m =>
			{
				object o = m.Groups[1].Value == "A" ? argument : value;
				string f = m.Groups[2].Success ? m.Groups[2].Value : null;
				return f == null ? Convert.ToString(o) : o is IFormattable fo ? fo.ToString(f, null) : Convert.ToString(o);
			});
		}

		private static double NiceStep(double range, int maxTicks)
		{
			if (range <= 0)
				return 1;
			double raw = range / maxTicks, mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			foreach (double k in new[] { 1, 2, 2.5, 5, 10 })
				if (k * mag >= raw)
					return k * mag;
			return 10 * mag;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(BackColor);
			Rectangle area = ClientRectangle;
			float top = area.Top + 4;
			using (Font titleFont = new Font(Font.FontFamily, Font.Size + 3, FontStyle.Bold))
				foreach (ChartTitle t in Titles.Where(t => !string.IsNullOrEmpty(t.Text)))
				{
					SizeF ts = g.MeasureString(t.Text, titleFont, area.Width);
					g.DrawString(t.Text, titleFont, Brushes.Black, new RectangleF(area.Left, top, area.Width, ts.Height), new StringFormat { Alignment = StringAlignment.Center });
					top += ts.Height + 2;
				}
			XYDiagram dg = Diagram as XYDiagram ?? new XYDiagram();
			var data = new List<Tuple<Series, List<Tuple<double, double, object>>>>();
			bool isDate = false;
			List<string> categories = new List<string>();
			foreach (Series s in Series)
			{
				var pts = Points(s, out bool d, out List<string> cats);
				isDate |= d;
				if (cats.Count > categories.Count)
					categories = cats;
				data.Add(Tuple.Create(s, pts));
			}
			var all = data.SelectMany(d => d.Item2).ToList();
			// The legend appears only when Visibility is DefaultBoolean.True. With the Default
			// value it stays hidden here, whereas a DevExpress chart shows its legend by default.
			// Legend.Name is not used.
			bool legend = Legend.Visibility == DefaultBoolean.True;
			float legendWidth = legend ? Series.Max(s => g.MeasureString(s.Name ?? "", Font).Width) + 30 : 0;
			float yTitle = string.IsNullOrEmpty(dg.AxisY.Title.Text) ? 0 : Font.Height + 4;
			float xTitle = string.IsNullOrEmpty(dg.AxisX.Title.Text) ? 0 : Font.Height + 4;
			RectangleF plot = RectangleF.FromLTRB(area.Left + 50 + yTitle, top + 8, area.Right - 15 - legendWidth, area.Bottom - 8 - 2 * Font.Height - xTitle);
			if (plot.Width < 10 || plot.Height < 10)
				return;
			// Ranges, with side margins on the argument axis.
			double x0 = all.Count > 0 ? all.Min(p => p.Item1) : 0, x1 = all.Count > 0 ? all.Max(p => p.Item1) : 1;
			double y0 = all.Count > 0 ? all.Min(p => p.Item2) : 0, y1 = all.Count > 0 ? all.Max(p => p.Item2) : 1;
			double unitDays = UnitDays(dg.AxisX.DateTimeScaleOptions.MeasureUnit) * Math.Max(1, dg.AxisX.DateTimeScaleOptions.MeasureUnitMultiplier);
			double side = !double.IsNaN(dg.AxisX.WholeRange.SideMarginsValue) ? dg.AxisX.WholeRange.SideMarginsValue * (isDate ? unitDays : 1)
				: x1 > x0 ? (x1 - x0) * 0.05 : isDate ? unitDays / 2 : 0.5;
			x0 -= side; x1 += side;
			if (x1 <= x0) { x0 -= 0.5; x1 += 0.5; }
			double ys = NiceStep(y1 - y0, 5);
			y0 = Math.Floor(y0 / ys) * ys - (y1 == y0 ? ys : 0);
			y1 = Math.Ceiling(y1 / ys) * ys + (y1 == y0 ? ys : 0);
			if (y1 <= y0) y1 = y0 + ys;
			Func<double, float> X = v => plot.Left + (float)((v - x0) / (x1 - x0) * plot.Width);
			Func<double, float> Y = v => plot.Bottom - (float)((v - y0) / (y1 - y0) * plot.Height);
			var center = new StringFormat { Alignment = StringAlignment.Center };
			var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
			using (var grid = new Pen(Color.FromArgb(225, 225, 225)))
			{
				for (double v = y0; v <= y1 + ys / 1000; v += ys)
				{
					g.DrawLine(grid, plot.Left, Y(v), plot.Right, Y(v));
					g.DrawString(Format(dg.AxisY.Label.TextPattern, null, Math.Round(v, 10)), Font, Brushes.Black, plot.Left - 4, Y(v), right);
				}
				double xs = isDate ? unitDays : categories.Count > 0 ? 1 : NiceStep(x1 - x0, 6);
				while ((x1 - x0) / xs > 8)
					xs *= 2;
				DateTimeMeasureUnit u = dg.AxisX.DateTimeScaleOptions.MeasureUnit;
				string datePattern = "{V:" + (u >= DateTimeMeasureUnit.Day ? "d" : u >= DateTimeMeasureUnit.Minute ? "HH:mm" : "HH:mm:ss") + "}";
				for (double v = Math.Ceiling(x0 / xs) * xs; v <= x1; v += xs)
				{
					g.DrawLine(grid, X(v), plot.Top, X(v), plot.Bottom);
					string text = isDate ? Format((string.IsNullOrEmpty(dg.AxisX.Label.TextPattern) ? datePattern : dg.AxisX.Label.TextPattern).Replace("{V", "{A"), DateTime.FromOADate(v), v)
						: categories.Count > 0 ? (v >= 0 && v < categories.Count && v == Math.Floor(v) ? categories[(int)v] : "")
						: Format(dg.AxisX.Label.TextPattern, null, Math.Round(v, 10));
					g.DrawString(text, Font, Brushes.Black, X(v), plot.Bottom + 3, center);
				}
			}
			g.DrawRectangle(Pens.Gray, plot.X, plot.Y, plot.Width, plot.Height);
			if (xTitle > 0)
				g.DrawString(dg.AxisX.Title.Text, Font, Brushes.Black, plot.Left + plot.Width / 2, area.Bottom - 4 - Font.Height, center);
			if (yTitle > 0)
			{
				GraphicsState st = g.Save();
				g.TranslateTransform(area.Left + 2, plot.Top + plot.Height / 2);
				g.RotateTransform(-90);
				g.DrawString(dg.AxisY.Title.Text, Font, Brushes.Black, 0, 0, center);
				g.Restore(st);
			}
			// Series lines, markers and labels.
			GraphicsState clip = g.Save();
			g.SetClip(RectangleF.Inflate(plot, 2, 2));
			for (int i = 0; i < data.Count; i++)
			{
				Series s = data[i].Item1;
				var pts = data[i].Item2;
				Color color = _Palette[i % _Palette.Length];
				if (pts.Count > 1)
					using (var pen = new Pen(color, 2f))
						g.DrawLines(pen, pts.Select(p => new PointF(X(p.Item1), Y(p.Item2))).ToArray());
				bool markers = (s.View as ScatterLineSeriesView)?.MarkerVisibility != DefaultBoolean.False;
				foreach (var p in pts)
				{
					var args = new CustomDrawSeriesPointEventArgs { Series = s, SeriesPoint = new SeriesPoint(p.Item3, p.Item2), SeriesDrawOptions = new SeriesDrawOptions { Color = color }, LabelText = Format(s.Label?.TextPattern, p.Item3, p.Item2) };
					CustomDrawSeriesPoint?.Invoke(this, args);
					float px = X(p.Item1), py = Y(p.Item2);
					if (markers)
						using (var br = new SolidBrush(args.SeriesDrawOptions.Color))
							g.FillEllipse(br, px - 4, py - 4, 8, 8);
					if (s.LabelsVisibility == DefaultBoolean.True && !string.IsNullOrEmpty(args.LabelText))
						g.DrawString(args.LabelText, Font, Brushes.Black, px, py - 6 - Font.Height, center);
				}
			}
			g.Restore(clip);
			if (legend)
				for (int i = 0; i < Series.Count; i++)
				{
					float ly = plot.Top + i * (Font.Height + 4);
					using (var br = new SolidBrush(_Palette[i % _Palette.Length]))
						g.FillRectangle(br, plot.Right + 10, ly + 2, 10, Font.Height - 4);
					g.DrawString(Series[i].Name ?? "", Font, Brushes.Black, plot.Right + 24, ly);
				}
		}
	}
}
