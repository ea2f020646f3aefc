// Galmevo.SPCommon: a hole's MWD (gamma) logs, their readings, and the rock strata read from them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.SPCommon.Classes;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Classes
{
	/// <summary>One reading of a hole log: the value at a depth, and where it lies in the log's range (percent).</summary>
	public class HoleLogDataItem : ICloneable
	{
		public double Depth { get; set; }
		public double Value { get; set; }
		/// <summary>0 at the log's lowest value, 100 at its highest (set by HoleLogData.SetRanges).</summary>
		public double Percent { get; set; }

		public bool IsSame(HoleLogDataItem other)
		{
			return other != null && Depth == other.Depth && Value == other.Value;
		}

		public object Clone()
		{
			return new HoleLogDataItem { Depth = Depth, Value = Value, Percent = Percent };
		}
	}
}

namespace Galmevo.SPCommon
{
	/// <summary>The MWD logs (traces) measured down a hole, one HoleLogData per trace.</summary>
	[XSerializable()]
	public class SPGammaLog : BaseGammaLog, ICloneable
	{
		private List<HoleLogData> _LogData = new List<HoleLogData>();

		public List<HoleLogData> LogData
		{
			get { return _LogData; }
			set { _LogData = value ?? new List<HoleLogData>(); }
		}

		/// <summary>Number of traces.</summary>
		public int Count => _LogData.Count;

		/// <summary>The trace of that name, or null.</summary>
		public HoleLogData Trace(string name)
		{
			return _LogData.FirstOrDefault(x => x.DataName == name);
		}

		public override void AssignData(object anObj)
		{
			SPGammaLog g = anObj as SPGammaLog;
			if (g == null)
				throw new ArgumentException("SPGammaLog.AssignData from a non gamma log");
			_LogData = g._LogData.Select(x => (HoleLogData)x.Clone()).ToList();
			foreach (HoleLogData d in _LogData)
				d.SetRanges();
		}

		public object Clone()
		{
			SPGammaLog g = new SPGammaLog();
			g.AssignData(this);
			return g;
		}

		public void ReadXml(XmlReader reader)
		{
			_LogData = new List<HoleLogData>();
			(reader as XmlExtendedReader).ReadList("LogData", _LogData);
		}

		public void WriteXml(XmlWriter writer)
		{
			(writer as XmlExtendedWriter).WriteList("LogData", _LogData);
		}
	}

	/// <summary>
	/// How a hole's MWD trace is read as rock strata: each rule takes the readings whose place in
	/// the trace's range (0 to 100 percent) lies from MinPercent up to MaxPercent.
	/// </summary>
	[XSerializable()]
	public class MwdRockStrataDefinition
	{
		/// <summary>A stretch of a hole (depths from the collar) in one stratum; an empty colour is not drawn.</summary>
		public class MwdSection
		{
			public double _Start;
			public double _End;
			public Color _Color;
			public string _Name = "";
		}

		/// <summary>A stratum and the part of the trace range it takes.</summary>
		public class MwdStrataRule
		{
			public string Name { get; set; } = "";
			public double MinPercent { get; set; }
			public double MaxPercent { get; set; }
			public int Color { get; set; }
		}

		private List<MwdStrataRule> _Rules = new List<MwdStrataRule>
		{
			new MwdStrataRule { Name = "Low", MinPercent = 0, MaxPercent = 100.0 / 3, Color = System.Drawing.Color.Blue.ToArgb() },
			new MwdStrataRule { Name = "Medium", MinPercent = 100.0 / 3, MaxPercent = 200.0 / 3, Color = System.Drawing.Color.Green.ToArgb() },
			new MwdStrataRule { Name = "High", MinPercent = 200.0 / 3, MaxPercent = 100, Color = System.Drawing.Color.Red.ToArgb() },
		};

		public List<MwdStrataRule> Rules
		{
			get { return _Rules; }
			set { _Rules = value ?? new List<MwdStrataRule>(); }
		}

		/// <summary>
		/// The hole's trace of that name (its first trace when no name is given) cut into strata
		/// sections, in depth order; empty when the hole has no such trace.
		/// </summary>
		public List<MwdSection> GetMWDSections(SPHole hole, string traceName)
		{
			List<MwdSection> result = new List<MwdSection>();
			SPGammaLog log = hole?.SPGammaLog;
			if (log == null || log.Count == 0)
				return result;
			HoleLogData trace = string.IsNullOrEmpty(traceName) ? log.LogData[0] : log.Trace(traceName);
			if (trace == null || trace.Data.Count == 0)
				return result;
			List<HoleLogDataItem> items = trace.Data.OrderBy(x => x.Depth).ToList();
			// Readings below minus the largest magnitude are missing-value markers.
			double limit = -Math.Abs(items.Max(x => x.Value));
			List<double> valid = items.Where(x => !(x.Value < limit)).Select(x => x.Value).ToList();
			if (valid.Count == 0)
				return result;
			double min = valid.Min(), range = valid.Max() - min;
			MwdSection current = null;
			for (int i = 0; i < items.Count; i++)
			{
				double end = i + 1 < items.Count ? items[i + 1].Depth : items[i].Depth;
				MwdStrataRule rule = null;
				if (!(items[i].Value < limit))
				{
					double pc = range > 0 ? (items[i].Value - min) / range * 100 : 100;
					rule = _Rules.FirstOrDefault(r => pc >= r.MinPercent && pc <= r.MaxPercent);
				}
				string name = rule?.Name ?? "";
				if (current != null && current._Name == name)
				{
					current._End = end;
					continue;
				}
				current = new MwdSection { _Start = items[i].Depth, _End = end, _Name = name, _Color = rule == null ? Color.Empty : Color.FromArgb(rule.Color) };
				result.Add(current);
			}
			return result;
		}

		public void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			List<MwdStrataRule> rules = new List<MwdStrataRule>();
			rdr.ReadList("Rules", rules);
			if (rdr.Found)
				_Rules = rules;
		}

		public void WriteXml(XmlWriter writer)
		{
			(writer as XmlExtendedWriter).WriteList("Rules", _Rules);
		}
	}
}
