// Galmevo.SPCommon: a row of holes laid out behind a baseline at its burden, with the holes spaced along it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.SPReporting.Classes;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	[XSerializable()]
	public class SPRow : BaseRow
	{
		private double _Burden;
		private double _Spacing = 3.5;
		private double _HoleOfs;
		private double _LeftOfs;
		private double _RightOfs;
		private bool _Staggered;
		private int _SquareOpts;
		private bool _RevLabelOrder;
		private int _LabelStep = 1;

		public SPRow()
		{
		}

		#region Properties

		/// <summary>Distance of the row behind the previous row (0 for the first row).</summary>
		public double Burden
		{
			get { return _Burden; }
			set { _Burden = value; }
		}

		/// <summary>Distance between holes along the row.</summary>
		public double Spacing
		{
			get { return _Spacing; }
			set { _Spacing = value; }
		}

		/// <summary>Distance from the row's start to its first hole.</summary>
		public double HoleOfs
		{
			get { return _HoleOfs; }
			set { _HoleOfs = value; }
		}

		/// <summary>Extra distance of the row's start behind its place (burden offset at the left end).</summary>
		public double LeftOfs
		{
			get { return _LeftOfs; }
			set { _LeftOfs = value; }
		}

		/// <summary>Extra distance of the row's end behind its place (burden offset at the right end).</summary>
		public double RightOfs
		{
			get { return _RightOfs; }
			set { _RightOfs = value; }
		}

		/// <summary>Staggered rows start half a spacing further along.</summary>
		public bool Staggered
		{
			get { return _Staggered; }
			set { _Staggered = value; }
		}

		/// <summary>Options for squaring the row's ends to the pattern (as set in the design data).</summary>
		public int SquareOpts
		{
			get { return _SquareOpts; }
			set { _SquareOpts = value; }
		}

		/// <summary>Holes are labelled from the row's end back to its start.</summary>
		public bool RevLabelOrder
		{
			get { return _RevLabelOrder; }
			set { _RevLabelOrder = value; }
		}

		/// <summary>Step of the hole number from one hole to the next.</summary>
		public int LabelStep
		{
			get { return _LabelStep; }
			set { _LabelStep = value; }
		}

		private SPBlast Blast => Owner as SPBlast;

		#endregion

		#region Holes

		/// <summary>
		/// The row's frame: world points go to x along the row from its start, y square to it
		/// (positive to the left) and z above the start.
		/// </summary>
		public T3DTransform MakeLCSTransform()
		{
			T3DTransform t = new T3DTransform();
			t.Translate(-_StartCoords.X, -_StartCoords.Y, -_StartCoords.Z);
			t.RotateAboutZ(HorizontalAngle - Math.PI / 2);
			return t;
		}

		/// <summary>Distance along the row of the hole with the given index.</summary>
		private double HoleDistance(int i)
		{
			return _HoleOfs + (_Staggered ? _Spacing / 2 : 0.0) + i * _Spacing;
		}

		/// <summary>
		/// Adds holes along the row at the row's spacing, from the hole offset on (half a spacing
		/// further on a staggered row). nholes 0 fills the row's length. The holes are collared on
		/// the bench when there is one, take the design data (and its RL when useRL) and join the
		/// row; each new hole goes into added when it is given.
		/// </summary>
		public void AddHolesAlongRow(int nholes, bool useRL, List<SPHole> added, HoleDesignData holeData)
		{
			if (Owner == null || _Spacing <= 0)
				return;
			double len = Length;
			if (nholes <= 0)
				nholes = Math.Max(0, (int)Math.Floor((len - HoleDistance(0)) / _Spacing + 1e-6) + 1);
			T3DTransform lcs = MakeLCSTransform();
			for (int i = 0; i < nholes; i++)
			{
				T3DVector loc = lcs.Invert(new T3DVector(HoleDistance(i), 0, 0));
				// The collar lies on the row line, between the row's start and end heights.
				loc.Z = len > 0 ? _StartCoords.Z + (_EndCoords.Z - _StartCoords.Z) * HoleDistance(i) / len : _StartCoords.Z;
				Blast?.SurfaceMgr?.DrapePointOnBench(loc);
				SPHole hole = SPHole.AddHole(Owner, loc, holeData, Guid.NewGuid(), useRL);
				AddHole(hole);
				added?.Add(hole);
			}
			Owner.Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
		}

		/// <summary>
		/// Gives the holes labels from label on (from the row's end when fromRight), stepping the
		/// number by labelStep; label comes back as the label after the last hole. The row takes
		/// the row part of its first label as its ID.
		/// </summary>
		public void RelabelHoles(ref string label, bool fromRight, int labelStep, bool makeUndo)
		{
			BaseHole.SplitHoleID(label, out string rowPart, out _, out _);
			if (rowPart.Length > 0)
				_ID = rowPart;
			IEnumerable<BaseHole> holes = _Holes.OfType<BaseHole>();
			if (fromRight)
				holes = holes.Reverse();
			foreach (BaseHole hole in holes.ToList())
			{
				if (makeUndo && Owner != null)
					Owner.UndoManager.MarkForEditUndo(hole);
				hole.HoleID = label;
				label = BaseHole.ChangeHoleIDHole(label, labelStep == 0 ? 1 : labelStep);
				hole.InvalidateDisplay();
			}
		}

		/// <summary>
		/// Carries the holes with the row after it moved: each hole keeps its place in the row's
		/// frame (taken from oldLcs, the frame before the move). With allowAdjust holes that would
		/// fall beyond the row's ends are kept on the row's ends; with respace the holes from
		/// firstIndex on are set at the row's spacing again; with drape the collars are put on the
		/// bench surface.
		/// </summary>
		public void RecalcHoles(bool provUndo, bool allowAdjust, bool respace, int firstIndex, T3DTransform oldLcs, bool drape)
		{
			T3DTransform newLcs = MakeLCSTransform();
			double len = Length;
			for (int i = 0; i < _Holes.Count; i++)
			{
				BaseNode hole = _Holes[i];
				T3DVector local = (oldLcs ?? newLcs).Transform(hole.Coords);
				if (respace && i >= firstIndex)
				{
					local.X = HoleDistance(i);
					local.Y = 0;
				}
				if (allowAdjust)
					local.X = Math.Max(0.0, Math.Min(len, local.X));
				T3DVector world = newLcs.Invert(local);
				world.Z = hole.Coords.Z;
				if (drape)
					Blast?.SurfaceMgr?.DrapePointOnBench(world);
				T3DVector offset = world.Sub(hole.Coords);
				if (offset.Magnitude() < 1e-9)
					continue;
				if (provUndo && Owner != null)
					Owner.UndoManager.MarkForEditUndo(hole);
				hole.Move(offset, -1);
				hole.AfterMove();
			}
		}

		#endregion

		#region Report

		protected override void MakeReportItem()
		{
			MakeReportItem(false);
		}

		/// <summary>Makes the row's report item; with selectedOnly only the selected holes are listed.</summary>
		public void MakeReportItem(bool selectedOnly)
		{
			// The row's distance is its start's offset square to the baseline.
			double along = 0, distance = 0;
			if (_Baseline != null)
				_Baseline.GetLocalMeasures(_StartCoords, out along, out distance);
			List<SPHole> holes = _Holes.OfType<SPHole>().Where(h => !selectedOnly || h.Selected).ToList();
			int rowId = Blast == null ? -1 : Blast.Rows.IndexOf(this);
			RPTRow rpt = new RPTRow(_ID, UnitsMgr.Convert(Math.Abs(distance), UnitType.utLength), UnitsMgr.Convert(_Spacing, UnitType.utLength),
				UnitsMgr.Convert(_LeftOfs, UnitType.utLength), UnitsMgr.Convert(_RightOfs, UnitType.utLength),
				0, 0, 0, 0, 0, 0, 0, rowId, string.Join(",", holes.Select(h => h.HoleID)), false);
			foreach (SPHole hole in holes)
				rpt.Holes.Add(hole.ReportData as RPTHole);
			ReportData = rpt;
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return "SPRow " + _ID;
		}

		public override string GetID()
		{
			return "Row " + _ID;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add("Holes " + _Holes.Count);
			info.Add("Burden " + UnitsMgr.Convert(_Burden, UnitType.utLength).ToString("f2"));
			info.Add("Spacing " + UnitsMgr.Convert(_Spacing, UnitType.utLength).ToString("f2"));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPRow row = new SPRow();
			row.AssignData(this);
			return row;
		}

		protected override IList GetCollection()
		{
			return null;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPRow src = anObj as SPRow;
			if (src == null)
				throw new Exception("SPRow.AssignData anObj is not a SPRow");
			_Burden = src._Burden;
			_Spacing = src._Spacing;
			_HoleOfs = src._HoleOfs;
			_LeftOfs = src._LeftOfs;
			_RightOfs = src._RightOfs;
			_Staggered = src._Staggered;
			_SquareOpts = src._SquareOpts;
			_RevLabelOrder = src._RevLabelOrder;
			_LabelStep = src._LabelStep;
			// The holes and baseline are links, shared by the copy (undo restores them as they were).
			if (!ReferenceEquals(_Holes, src._Holes))
			{
				_Holes.Clear();
				_Holes.AddRange(src._Holes);
			}
			_Baseline = src._Baseline;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_Burden = rdr.ReadDouble("Burden");
			_Spacing = rdr.ReadDouble("Spacing", 3.5);
			_HoleOfs = rdr.ReadDouble("HoleOfs");
			_LeftOfs = rdr.ReadDouble("LeftOfs");
			_RightOfs = rdr.ReadDouble("RightOfs");
			_Staggered = rdr.ReadBool("Staggered");
			_SquareOpts = rdr.ReadInt("SquareOpts");
			_RevLabelOrder = rdr.ReadBool("RevLabelOrder");
			_LabelStep = rdr.ReadInt("LabelStep", 1);
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Burden", _Burden);
			wrt.WriteValue("Spacing", _Spacing);
			wrt.WriteValue("HoleOfs", _HoleOfs);
			wrt.WriteValue("LeftOfs", _LeftOfs);
			wrt.WriteValue("RightOfs", _RightOfs);
			wrt.WriteValue("Staggered", _Staggered);
			wrt.WriteValue("SquareOpts", _SquareOpts);
			wrt.WriteValue("RevLabelOrder", _RevLabelOrder);
			wrt.WriteValue("LabelStep", _LabelStep);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPRowViewObj(this, viewer);
			return null;
		}

		#endregion
	}
}
