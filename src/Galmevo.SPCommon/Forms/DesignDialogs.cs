// Galmevo.SPCommon: the design dialogs (new hole values, holes along a line, baseline, connection point and bulk coordinate edits).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>
	/// Values of new holes: a hole type of the blast's design data, with its length, angles,
	/// diameter, pattern and collar elevation, and whether the loading rules apply.
	/// </summary>
	public class frmDefaultHoleProps : SimpleDialog
	{
		private readonly List<HoleDesignData> _Types;
		private readonly ComboBoxEdit _Type;
		private readonly SpinEdit _Length, _Angle, _Bearing, _Diameter, _Burden, _Spacing, _Subdrill, _RL;
		private readonly CheckEdit _UseRules;

		public frmDefaultHoleProps(bool useRules) : base("Hole properties")
		{
			HoleDefaultsCollection defaults = BlastContext.Context?.SPDesignData?.HoleDefaults;
			_Types = defaults == null ? new List<HoleDesignData>() : defaults.ToList();
			if (_Types.Count == 0)
				_Types.Add(new HoleDesignData());
			int primary = Math.Max(0, _Types.FindIndex(t => t.HoleType == (defaults?.PrimaryIndex ?? 0)));
			HoleDesignData d = _Types[primary];
			_Type = AddCombo("Hole type", _Types.Select(t => (object)t.Name).ToArray(), primary);
			_Length = AddNumber("Length", d.Length, UnitType.Distance, 2);
			_Angle = AddNumber("Angle", d.Angle, UnitType.Angle, 1);
			_Bearing = AddNumber("Bearing", d.Bearing, UnitType.Angle, 1);
			_Diameter = AddNumber("Diameter", d.DrillDiameter, UnitType.DIA, 1);
			_Burden = AddNumber("Burden", d.Burden, UnitType.Distance, 2);
			_Spacing = AddNumber("Spacing", d.Spacing, UnitType.Distance, 2);
			_Subdrill = AddNumber("Subdrill", d.Subdrill, UnitType.Distance, 2);
			_RL = AddNumber("Collar RL", d.RL, UnitType.Distance, 2);
			_UseRules = AddCheck("Apply the loading rules", useRules);
			_Type.SelectedIndexChanged += (s, e) => ShowType(_Types[_Type.SelectedIndex]);
		}

		private void ShowType(HoleDesignData d)
		{
			_Length.Value = (decimal)UnitsMgr.Convert(d.Length, UnitType.Distance);
			_Angle.Value = (decimal)UnitsMgr.Convert(d.Angle, UnitType.Angle);
			_Bearing.Value = (decimal)UnitsMgr.Convert(d.Bearing, UnitType.Angle);
			_Diameter.Value = (decimal)UnitsMgr.Convert(d.DrillDiameter, UnitType.DIA);
			_Burden.Value = (decimal)UnitsMgr.Convert(d.Burden, UnitType.Distance);
			_Spacing.Value = (decimal)UnitsMgr.Convert(d.Spacing, UnitType.Distance);
			_Subdrill.Value = (decimal)UnitsMgr.Convert(d.Subdrill, UnitType.Distance);
			_RL.Value = (decimal)UnitsMgr.Convert(d.RL, UnitType.Distance);
		}

		protected override string Check()
		{
			if (ValueOf(_Length) <= 0 || ValueOf(_Diameter) <= 0)
				return "The length and the diameter must be more than zero.";
			return null;
		}

		/// <summary>A copy of the chosen hole type with the entered values.</summary>
		public HoleDesignData HoleData
		{
			get
			{
				HoleDesignData d = (HoleDesignData)_Types[Math.Max(0, _Type.SelectedIndex)].Clone();
				d.Length = ValueOf(_Length);
				d.Angle = ValueOf(_Angle);
				d.Bearing = ValueOf(_Bearing);
				d.DrillDiameter = ValueOf(_Diameter);
				d.Burden = ValueOf(_Burden);
				d.Spacing = ValueOf(_Spacing);
				d.Subdrill = ValueOf(_Subdrill);
				d.RL = ValueOf(_RL);
				d.UseRules = _UseRules.Checked;
				return d;
			}
		}

		/// <summary>
		/// Asks for the new holes' values. holeData is always set: to the entries on OK, else to
		/// the blast's primary hole type as it stands.
		/// </summary>
		public static bool Execute(IWin32Window owner, out HoleDesignData holeData, bool useRules = true)
		{
			using (frmDefaultHoleProps dlg = new frmDefaultHoleProps(useRules))
			{
				if (dlg.ShowOK(owner))
				{
					holeData = dlg.HoleData;
					return true;
				}
				holeData = (HoleDesignData)dlg._Types[Math.Max(0, dlg._Types.FindIndex(t => t.HoleType == (BlastContext.Context?.SPDesignData?.HoleDefaults.PrimaryIndex ?? 0)))].Clone();
				return false;
			}
		}
	}

	/// <summary>Options for placing holes along a polyline: spacing, end distance, order and which ends get holes.</summary>
	public class frmAddHolesToLine : SimpleDialog
	{
		private readonly double _LineLength;
		private readonly SpinEdit _Spacing, _EndDist;
		private readonly CheckEdit _Angled, _Flip, _SkipFirst, _SkipLast;
		private readonly LabelControl _Count;

		public frmAddHolesToLine(PolylineClass line, double spacing, double endDist, bool angled, bool flip, bool skipFirst, bool skipLast, bool enableAngled) : base("Add holes along line")
		{
			List<T3DVector> pts = line.CoordsList;
			for (int i = 1; i < pts.Count; i++)
				_LineLength += T3DVector.Distance2D(pts[i - 1], pts[i]);
			AddRow("Line length", new LabelControl { Text = UnitsMgr.DisplayStrWithUnits(_LineLength, UnitType.Distance, "F2") });
			_Spacing = AddNumber("Hole spacing", spacing, UnitType.Distance, 2);
			_EndDist = AddNumber("Minimum distance from the ends", endDist, UnitType.Distance, 2);
			_Angled = AddCheck("Holes follow the slope of the line", angled);
			_Angled.Enabled = enableAngled;
			_Flip = AddCheck("Reverse the direction of the line", flip);
			_SkipFirst = AddCheck("No hole at the first position", skipFirst);
			_SkipLast = AddCheck("No hole at the last position", skipLast);
			_Count = AddRow("Holes", new LabelControl());
			EventHandler update = (s, e) => _Count.Text = HoleCount().ToString();
			_Spacing.ValueChanged += update;
			_EndDist.ValueChanged += update;
			_SkipFirst.CheckedChanged += update;
			_SkipLast.CheckedChanged += update;
			update(null, EventArgs.Empty);
		}

		/// <summary>Holes the entries give: one per spacing over the usable length, less the skipped ends.</summary>
		private int HoleCount()
		{
			double spacing = ValueOf(_Spacing), usable = _LineLength - 2 * ValueOf(_EndDist);
			if (spacing <= 0 || usable < 0)
				return 0;
			int n = (int)Math.Floor(usable / spacing + 1e-9) + 1;
			if (_SkipFirst.Checked) n--;
			if (_SkipLast.Checked && n > 0) n--;
			return Math.Max(0, n);
		}

		protected override string Check()
		{
			return ValueOf(_Spacing) <= 0 ? "The hole spacing must be more than zero." : null;
		}

		public static bool Execute(IWin32Window owner, PolylineClass line, ref double holeSpacing, ref double minDistFromEnd, ref bool angledPolyline,
			ref bool flipDirectionOrder, ref bool skipFirstHole, ref bool skipLastHole, bool enableCheckBox)
		{
			using (frmAddHolesToLine dlg = new frmAddHolesToLine(line, holeSpacing, minDistFromEnd, angledPolyline, flipDirectionOrder, skipFirstHole, skipLastHole, enableCheckBox))
			{
				if (!dlg.ShowOK(owner))
					return false;
				holeSpacing = ValueOf(dlg._Spacing);
				minDistFromEnd = ValueOf(dlg._EndDist);
				angledPolyline = dlg._Angled.Enabled && dlg._Angled.Checked;
				flipDirectionOrder = dlg._Flip.Checked;
				skipFirstHole = dlg._SkipFirst.Checked;
				skipLastHole = dlg._SkipLast.Checked;
				return true;
			}
		}
	}

	/// <summary>Edits the selected baselines: ID (one baseline only), first row offset, marker IDs, reference side and staggering.</summary>
	public class frmEditBaselineDlg : SimpleDialog
	{
		private readonly TextEdit _ID, _Left, _Right;
		private readonly SpinEdit _Offset;
		private readonly CheckEdit _FromRight, _Stagger;

		public frmEditBaselineDlg(List<SPBaseline> lines) : base(Properties.StrResources.stBaseline)
		{
			SPBaseline b = lines[0];
			_ID = AddRow("ID", new TextEdit { Text = b.ID ?? "", Enabled = lines.Count == 1 });
			_Offset = AddNumber("First row offset", b.FirstRowOfs, UnitType.Distance, 2);
			_Left = AddRow("Left marker ID", new TextEdit { Text = b.LeftMarkerID ?? "" });
			_Right = AddRow("Right marker ID", new TextEdit { Text = b.RightMarkerID ?? "" });
			_FromRight = AddCheck("Refer from the right", b.ReferFromRight);
			_Stagger = AddCheck("Stagger rows", b.StaggerRows);
		}

		/// <summary>Applies the entries to the baselines of the group in one undo step and moves their rows.</summary>
		public static bool Execute(IWin32Window owner, BaseEntityOwner blast, List<BaseEntity> group)
		{
			List<SPBaseline> lines = group.OfType<SPBaseline>().ToList();
			if (lines.Count == 0)
				return false;
			using (frmEditBaselineDlg dlg = new frmEditBaselineDlg(lines))
			{
				if (!dlg.ShowOK(owner))
					return false;
				blast.UndoManager.BeginTransaction(Properties.StrResources.stBaseline);
				foreach (SPBaseline b in lines)
				{
					blast.UndoManager.MarkForEditUndo(b);
					if (lines.Count == 1)
						b.ID = dlg._ID.Text;
					b.FirstRowOfs = ValueOf(dlg._Offset);
					b.LeftMarkerID = dlg._Left.Text;
					b.RightMarkerID = dlg._Right.Text;
					b.ReferFromRight = dlg._FromRight.Checked;
					b.StaggerRows = dlg._Stagger.Checked;
					b.UpdateRowPositions(0, true, false);
					b.Invalidate();
				}
				blast.UndoManager.CommitTransaction();
				blast.IsDirty = true;
				blast.RefreshViews();
				return true;
			}
		}
	}

	/// <summary>Edits the selected connection points: position of a single point, elevation of all.</summary>
	public class frmEditConnectionPointDlg : SimpleDialog
	{
		private readonly SpinEdit _X, _Y, _Z;

		public frmEditConnectionPointDlg(List<SPConnectionPoint> points) : base(Properties.StrResources.stConnPoint)
		{
			T3DVector c = points[0].Coords;
			_X = AddNumber("X", c.X, UnitType.Distance, 3);
			_Y = AddNumber("Y", c.Y, UnitType.Distance, 3);
			_Z = AddNumber("Z", c.Z, UnitType.Distance, 3);
			_X.Enabled = _Y.Enabled = points.Count == 1;
		}

		public static bool Execute(IWin32Window owner, BaseEntityOwner blast, List<BaseEntity> group)
		{
			List<SPConnectionPoint> points = group.OfType<SPConnectionPoint>().ToList();
			if (points.Count == 0)
				return false;
			using (frmEditConnectionPointDlg dlg = new frmEditConnectionPointDlg(points))
			{
				if (!dlg.ShowOK(owner))
					return false;
				blast.UndoManager.BeginTransaction(Properties.StrResources.stConnPoint);
				foreach (SPConnectionPoint p in points)
				{
					blast.UndoManager.MarkForEditUndo(p);
					if (points.Count == 1)
					{
						p.Coords.X = ValueOf(dlg._X);
						p.Coords.Y = ValueOf(dlg._Y);
					}
					p.Coords.Z = ValueOf(dlg._Z);
					p.AfterMove();
					p.UpdateTies();
					p.Invalidate();
				}
				blast.UndoManager.CommitTransaction();
				blast.IsDirty = true;
				blast.RefreshViews();
				return true;
			}
		}
	}
}

namespace Galmevo.SPCommon
{
	using Galmevo.SPCommon.Forms;

	/// <summary>
	/// Changes the X, Y and Z of every vertex of the selected polylines and points at once: each
	/// coordinate is left, set to a value, or shifted by a value.
	/// </summary>
	public class frmEditBulkCoordinateDlg : SimpleDialog
	{
		private static readonly object[] MODES = { "Unchanged", "Set to", "Add" };
		private readonly ComboBoxEdit[] _Modes = new ComboBoxEdit[3];
		private readonly SpinEdit[] _Values = new SpinEdit[3];

		public frmEditBulkCoordinateDlg() : base("Edit coordinates")
		{
			string[] names = { "X", "Y", "Z" };
			for (int i = 0; i < 3; i++)
			{
				_Modes[i] = AddCombo(names[i], MODES, 0);
				_Values[i] = AddNumber(names[i] + " value", 0.0, UnitType.Distance, 3);
			}
		}

		private static double Apply(double v, int mode, double value)
		{
			return mode == 1 ? value : mode == 2 ? v + value : v;
		}

		/// <summary>Changes the coordinates in one undo step; false when cancelled or nothing would change.</summary>
		public static bool Execute(IWin32Window parent, BaseEntityOwner blast, List<BaseEntity> entities)
		{
			using (frmEditBulkCoordinateDlg dlg = new frmEditBulkCoordinateDlg())
			{
				if (!dlg.ShowOK(parent))
					return false;
				int[] mode = dlg._Modes.Select(m => m.SelectedIndex).ToArray();
				double[] value = dlg._Values.Select(ValueOf).ToArray();
				if (mode.All(m => m <= 0))
					return false;
				blast.UndoManager.BeginTransaction("Edit coordinates");
				foreach (BaseEntity e in entities)
				{
					IEnumerable<T3DVector> pts = e is ICoordinateList ? (e as ICoordinateList).CoordsList
						: e is ICoordinate ? new[] { (e as ICoordinate).Coords } : new T3DVector[0];
					blast.UndoManager.MarkForEditUndo(e);
					foreach (T3DVector p in pts)
					{
						p.X = Apply(p.X, mode[0], value[0]);
						p.Y = Apply(p.Y, mode[1], value[1]);
						p.Z = Apply(p.Z, mode[2], value[2]);
					}
					e.AfterMove();
					e.Invalidate();
				}
				blast.UndoManager.CommitTransaction();
				return true;
			}
		}
	}
}
