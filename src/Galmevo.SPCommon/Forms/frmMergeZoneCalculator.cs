// Galmevo.SPCommon: the merge zone calculator window: relaxes the merge zone's unlocked holes and reports their cell areas.
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.EVLibrary;
using Galmevo.SPCommon.Forms;
using Galmevo.Utils;

namespace Galmevo.SPCommon.MergeZone
{
	/// <summary>
	/// Runs SPMergeZoneCalculator over the holes of a merge zone owner: the unlocked holes move
	/// toward their neighbours inside the blast bounds, then each shown hole's cell area is
	/// measured and coloured, cells outside the accepted area range are marked, and the area
	/// range and histogram are listed.
	/// </summary>
	public class frmMergeZoneCalculator : SimpleDialog
	{
		/// <summary>When set, the hole cells are drawn as outlines of the triangulation's cells rather than filled.</summary>
		public static bool SHOW_DELAUNAY = false;

		private readonly MergeZoneEntityOwner _Owner;
		private readonly ComboBoxEdit _Mode;
		private readonly SpinEdit _MinArea, _MaxArea;
		private readonly CheckEdit _Outlines, _Sound;
		private readonly TextEdit _Results;

		public frmMergeZoneCalculator(MergeZoneEntityOwner owner) : base("Merge zone")
		{
			_Owner = owner;
			_Mode = AddCombo("Holes shown", Enum.GetNames(typeof(CalculatorDisplayMode)), 0);
			_MinArea = AddNumber("Smallest accepted area", 0.0, UnitType.Area, 2);
			_MaxArea = AddNumber("Largest accepted area", 1000.0, UnitType.Area, 2);
			_Outlines = AddCheck("Draw cells as outlines", SHOW_DELAUNAY);
			_Sound = AddCheck("Beep while calculating", false);
			_Results = AddRow(null, new TextEdit { Multiline = true, ReadOnly = true, Height = 160, Width = 320, ScrollBars = ScrollBars.Vertical });
			_OK.Text = "Calculate";
			_Cancel.Text = "Close";
			_Outlines.CheckedChanged += (s, e) => { SHOW_DELAUNAY = _Outlines.Checked; _Owner.InvalidateViews(); };
		}

		/// <summary>Calculates instead of closing, so the window stays open for another run.</summary>
		protected override string Check()
		{
			DialogResult = DialogResult.None;
			_Results.Text = Calculate();
			return null;
		}

		private string Calculate()
		{
			var holes = _Owner.Entities().OfType<SPMergeZoneHole>().ToList();
			PolylineClass poly = _Owner.Selected().OfType<PolylineClass>().FirstOrDefault(p => p.PolylineType != PolylineClassType.Line);
			PolylineClass bounds = _Owner.Entities().OfType<PolylineClass>().FirstOrDefault(p => p.Layer != null && p.Layer.ID == MergeZoneEntityOwner.LAYER_BLAST_BOUNDS);
			SPMergeZoneCalculator calc = new SPMergeZoneCalculator(holes, poly, bounds);
			string error;
			if (!calc.Validate(out error))
				return error;
			Cursor = Cursors.WaitCursor;
			try
			{
				bool ok = calc.Calculate(_Owner, _Sound.Checked, out error);
				if (calc.Delaunay == null)
					return error;
				calc.Metrics((CalculatorDisplayMode)_Mode.SelectedIndex, ValueOf(_MinArea), ValueOf(_MaxArea));
				_Owner.Invalidate(SPInvalidationSet.INVLD_ALL);
				_Owner.RefreshViews(false);
				StringBuilder sb = new StringBuilder();
				if (!ok)
					sb.AppendLine(error);
				if (calc.AreaBins == null || calc.AreaBins.Length == 0)
					return sb.Append(Properties.StrResources.stMergeZoneNoMetrics).ToString();
				sb.AppendLine(string.Format(Properties.StrResources.stMergeZoneAverageArea, UnitsMgr.DisplayStrWithUnits(calc.AveArea, UnitType.Area, "f3")));
				sb.AppendLine(string.Format(Properties.StrResources.stMergeZoneMinimumArea, UnitsMgr.DisplayStrWithUnits(calc.MinArea, UnitType.Area, "f3")));
				sb.AppendLine(string.Format(Properties.StrResources.stMergeZoneMaximumArea, UnitsMgr.DisplayStrWithUnits(calc.MaxArea, UnitType.Area, "f3")));
				double width = (calc.MaxArea - calc.MinArea) / calc.AreaBins.Length;
				for (int i = 0; i < calc.AreaBins.Length; i++)
					sb.AppendLine(string.Format("{0} - {1}: {2}", UnitsMgr.DisplayStr(calc.MinArea + i * width, UnitType.Area, "f2"),
						UnitsMgr.DisplayStr(calc.MinArea + (i + 1) * width, UnitType.Area, "f2"), calc.AreaBins[i]));
				return sb.ToString();
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
