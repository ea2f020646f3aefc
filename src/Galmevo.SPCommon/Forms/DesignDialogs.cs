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

	/// <summary>Options for placing holes along a polyline: spacing, distance to the first hole, end hole, direction, side and grade.</summary>
	public class frmAddHolesToLine : SimpleDialog
	{
		private readonly PolylineClass _Line;
		private readonly SpinEdit _Spacing, _Offset;
		private readonly CheckEdit _EndHole, _Reverse, _DrillRight, _AtGrade;
		private readonly LabelControl _Count;

		public frmAddHolesToLine(PolylineClass line, double spacing, double offset, bool endHole, bool reverse, bool drillRight, bool atGrade, bool enableAtGrade) : base("Add holes along line")
		{
			_Line = line;
			_Spacing = AddNumber("Hole spacing", spacing, UnitType.Distance, 2);
			_Offset = AddNumber("Distance along the line to the first hole", offset, UnitType.Distance, 2);
			_EndHole = AddCheck("Also a hole at the end of an open line", endHole);
			_Reverse = AddCheck("Start from the last point (this swaps left and right)", reverse);
			_DrillRight = AddCheck("Holes lean to the right of the line (else to the left)", drillRight);
			_AtGrade = AddCheck("Design at grade: collars move up the hole track from the grade", atGrade);
			_AtGrade.Enabled = enableAtGrade;
			AddRow("Line length", new LabelControl { Text = UnitsMgr.DisplayStrWithUnits(Path().LineLength(), UnitType.Distance, "F2") });
			_Count = AddRow("Holes", new LabelControl());
			EventHandler update = (s, e) => _Count.Text = HoleCount().ToString();
			_Spacing.ValueChanged += update;
			_Offset.ValueChanged += update;
			_Reverse.CheckedChanged += update;
			update(null, EventArgs.Empty);
		}

		/// <summary>The path the holes follow: the line, back to its first point for a polygon, reversed when asked.</summary>
		private EVPolyline Path()
		{
			EVPolyline path = new EVPolyline(false, _Line.CoordsList);
			if (_Line.PolylineType == PolylineClassType.Polygon)
				path.CoordsList.Add(_Line.CoordsList[0]);
			if (_Reverse.Checked)
				path.CoordsList.Reverse();
			return path;
		}

		/// <summary>
		/// Holes the command places: one each spacing from the first hole's distance on, moved on
		/// past any point closer than a spacing in plan to the hole before. (The command takes
		/// closed lines only, so the end hole of an open line never adds one.)
		/// </summary>
		private int HoleCount()
		{
			double spacing = ValueOf(_Spacing), bearing;
			if (spacing <= 0)
				return 0;
			EVPolyline path = Path();
			T3DVector last = null;
			int n = 0;
			for (double d = ValueOf(_Offset); d <= path.LineLength(); d += spacing)
			{
				T3DVector p = path.FindPointAlong(d, out bearing);
				while (last != null && p != null && T3DVector.Distance2D(p, last) < spacing)
					p = path.FindPointAlong(d += 0.01, out bearing);
				if (p != null)
				{
					last = p;
					n++;
				}
			}
			return n;
		}

		protected override string Check()
		{
			return ValueOf(_Spacing) <= 0 ? "The hole spacing must be more than zero." : null;
		}

		public static bool Execute(IWin32Window owner, PolylineClass line, ref double holeSpacing, ref double minDistFromEnd, ref bool angledPolyline,
			ref bool flipDirectionOrder, ref bool skipFirstHole, ref bool skipLastHole, bool enableCheckBox)
		{
			// The values go, in order, to AddHolesAlongSelectedLines as spacing, offset, useEntire,
			// reverseLine, drillRight and designAtGrade.
			using (frmAddHolesToLine dlg = new frmAddHolesToLine(line, holeSpacing, minDistFromEnd, angledPolyline, flipDirectionOrder, skipFirstHole, skipLastHole, enableCheckBox))
			{
				if (!dlg.ShowOK(owner))
					return false;
				holeSpacing = ValueOf(dlg._Spacing);
				minDistFromEnd = ValueOf(dlg._Offset);
				angledPolyline = dlg._EndHole.Checked;
				flipDirectionOrder = dlg._Reverse.Checked;
				skipFirstHole = dlg._DrillRight.Checked;
				skipLastHole = dlg._AtGrade.Enabled && dlg._AtGrade.Checked;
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
