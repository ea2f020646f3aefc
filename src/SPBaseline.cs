using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Printing;

using Galmevo.Utils;
using Adapa.Utils.IO;
using Galmevo.WinForms;
using Adapa.WinForms;
using Galmevo.RMLibrary;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;
using Galmevo.SPReporting.Classes;
using Galmevo.SPCommon.Forms;

namespace Galmevo.SPCommon
{
	[XSerializable]
	public class SPBaseline: BaseBaseline
	{
		#region properties
		private double _FirstRowOfs;	// offset distance from centre of first row 
											//   + ve is distance from line along the normal to Start->End, -ve is in opposite direction
		private string _LeftMarkerID;
		private string _RightMarkerID;
		private bool _ReferFromRight;
		private bool _StaggerRows = true;

		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public double FirstRowOfs
		{
			get { return _FirstRowOfs; }
			set { _FirstRowOfs = value; }
		}


		public string LeftMarkerID
		{
			get { return _LeftMarkerID; }
			set { _LeftMarkerID = value; }
		}

		public string RightMarkerID
		{
			get { return _RightMarkerID; }
			set { _RightMarkerID = value; }
		}


		public bool ReferFromRight
		{
			get { return _ReferFromRight; }
			set { _ReferFromRight = value; }
		}

		public bool StaggerRows
		{
			get { return _StaggerRows; }
			set { _StaggerRows = value; }
		}

		private bool _IgnoreBaselineStagger; // used when each row has its own stagger setting, this will ignore the baseline setting
		public bool IgnoreBaselineStagger
		{
			get {
				return _IgnoreBaselineStagger;
			}
			set {
				_IgnoreBaselineStagger = value;
			}
		}
		#endregion
	
		#region constructors
		public SPBaseline() : base()
		{
			_FirstRowOfs = 0.0;
			_LeftMarkerID = "LM";
			_RightMarkerID = "RM";
			_ReferFromRight = false;
			_StaggerRows = true;
			_IgnoreBaselineStagger = false;
		}

		//-------------------------------------------------------------
		//
		public SPBaseline(T3DVector point1, T3DVector point2, BaselineDesignData data) : base()
		{
			_StartCoords.AssignData(point1);
			_EndCoords.AssignData(point2);
			_FirstRowOfs = data.RowOffset;
			_ID = data.Name;
			_LeftMarkerID = data.LeftMarkerName;
			_RightMarkerID = data.RightMarkerName;
			_StaggerRows = data.Stagger;
			_ReferFromRight = data.RefRight;
			_IgnoreBaselineStagger = false;
		}
		#endregion

		#region methods
		// add a new row to the baseline at the position calculated from currently defined rows or row offset
		public SPRow AddRow(HoleDesignData holeData)
		{
			// Creates one new row on layer 14, registers it with the owner and its undo, then sets
			// its position, stagger, holes and labels. Burden is forced to zero for the first row,
			// and its row offset then replaces FirstRowOfs.
			SPRow row = new SPRow();
			// initialize some of the properties
			row.Layer = Owner.LayerManager.LayerByID(14);
			Owner.AddEntity(row, false);
			Owner.UndoManager.MarkForAddUndo(row);
			// add id automatically
			string nextLabel = (Owner as SPBlast).SPDesignData.NextHoleID;
			string indx, prefix, suffix;
			// Only the index part of the next hole ID becomes the row ID; the prefix and suffix
			// are dropped here and are left to RelabelHoles.
			BaseHole.SplitHoleID(nextLabel, out indx, out prefix, out suffix);
			row.ID = indx;
			row.RevLabelOrder = (Owner as SPBlast).SPDesignData.LabelFromRight;
			row.LabelStep = (Owner as SPBlast).SPDesignData.LabelStep;
			row.LeftOfs = 0;
			row.RightOfs = 0;
			// if it is the first row the burden must be zero, otherwise the specified value is used
			int cnt = Rows.Count;
			// rows can be either stagger between the left and right or they can be grid rows, staggering is set by the row -
			//   an override flag on the SPBaseline can be used to set all rows to use a given value
			if (! _IgnoreBaselineStagger)
				row.Staggered = StaggerRows && (cnt & 1) == 1;
			else
				row.Staggered = holeData.Staggered;
			// cnt is the row count before this row is added, so cnt == 0 means this is the first
			// row. With the baseline stagger in use, rows at odd positions (1, 3, 5...) are
			// staggered.
			if (cnt == 0)
			{
				row.Burden = 0;
				_FirstRowOfs = holeData.RowOffset;
			}
			else
			{
				row.Burden = holeData.Burden;
			}
			row.Spacing = holeData.Spacing;
			row.HoleOfs = holeData.HoleOffset;
			row.SquareOpts = holeData.SquareOpts;
			// The row must be in Rows before UpdateRowPositions(cnt, ...), which returns false for
			// an index at or beyond Rows.Count.
			AddRow(row);
			UpdateRowPositions(cnt, false, true); // don't make undo
			row.Invalidate(UndoOperation.UndoOperationType.uotEntityAdd);
			// The bearing is read after positioning, so it reflects where the row actually lies.
			holeData.Bearing = row.HorizontalAnglePlus90();
			// add holes along row if desired
			if (holeData.BaselineWidth)
				// custom number of holes per row  0, use the length of the baseline to work out how many holes per row
				row.AddHolesAlongRow(0, true, null, holeData);
			else
				row.AddHolesAlongRow(holeData.NHoles, true, null, holeData);
			// adjust label and increment design
			row.RelabelHoles(ref nextLabel, row.RevLabelOrder, row.LabelStep, false);
			(Owner as SPBlast).SPDesignData.NextHoleID = nextLabel;
			return row;
		}


		// drape a point onto the bench surface
		// used by the draping method but also should be used to drape rows
		public T3DVector GetDrapeCoords(T3DVector point)
		{
			T3DVector returnValue = new T3DVector(point);
			// Without an SPBlast owner the point is returned undraped, as a copy of the input, so
			// the caller's vector is never altered.
			if (Owner != null && Owner is SPBlast)
				// drape the row on the surface
				(Owner as SPBlast).SurfaceMgr.DrapePointOnBench(returnValue);
			return returnValue;
		}


		// used when drilling a line to get the starting drill point for ML bottom view
		public T3DVector GetStartDrapeCoords()
		{
			return GetDrapeCoords(StartCoords);
		}


		// used when drilling a line to get the ending drill point for ML top view
		public T3DVector GetEndDrapeCoords()
		{
			return GetDrapeCoords(EndCoords);
		}


		public List<T3DVector> GetDrapedLine()
		{
			// first the line
			List<T3DVector> list = new List<T3DVector>();
			// The start and end vectors themselves are added, not copies. With no bench surface
			// the caller gets the live baseline coordinates.
			list.Add(_StartCoords);
			list.Add(_EndCoords);
			if (Owner != null && Owner is SPBlast && (Owner as SPBlast).SurfaceMgr.BenchSurfaceAvailable)
			{
				// drape the line on the surface
				return (Owner as SPBlast).DrapeLineOnBench(list);
			}
			return list;
		}


		/// <summary>
		/// Repositions rows irow onward. Each row sits at FirstRowOfs plus the cumulative burden of
		/// all rows up to and including it. With offset 2, row 0 burden 0 and later burdens 4, rows
		/// 0, 1 and 2 sit at 2, 6 and 10. Returns false for an out-of-range irow.
		/// </summary>
		public override bool UpdateRowPositions(int irow, bool provUndo, bool allowAdjust)
		{
			if (irow < 0 || irow >= Rows.Count)
				return false;
			T3DVector xuv = new T3DVector(T3DVector.XUnitVector);
			// A unit vector at right angles to the baseline in plan. Scaling it by a row distance
			// gives the perpendicular offset from the baseline.
			xuv.Rotate(T3DVector.ZUnitVector, Math.PI - HorizontalAngle);
			double d = FirstRowOfs;
			// Accumulates burdens only for rows before irow. Each row's own burden is added inside
			// the loop below.
			for (int i = 0; i < irow; i++)
				d += (Rows[i] as SPRow).Burden;
			if (provUndo)
			{
				// When undo is requested, every row and hole is marked, not just those from irow
				// onward.
				foreach (SPRow row in Rows)
				{
					BlastContext.Context.UndoManager.MarkForEditUndo(row);
					foreach (BaseNode ip in row.Holes)
						BlastContext.Context.UndoManager.MarkForEditUndo(ip);
				}
			}
			for (int i = irow; i < Rows.Count; i++)
			{
				SPRow row = Rows[i] as SPRow;
				// The local transform is taken before the row moves, so RecalcHoles can carry the
				// holes from the old frame to the new one.
				T3DTransform lcsTrans = row.MakeLCSTransform();
				// Stagger setting can be from baseline (default) or row
				if (! _IgnoreBaselineStagger)
					row.Staggered = i % 2 == 1 && StaggerRows;
				d += row.Burden;
				double d1, d2;
				d1 = d + row.LeftOfs;
				d2 = d + row.RightOfs;
				// When referring from the right, the row's start is placed off the baseline end
				// and its end off the baseline start. The row runs reversed, and the left and
				// right offsets swap ends.
				if (ReferFromRight)
				{
					row.StartCoords.AssignData(xuv);
					row.StartCoords.Scale(d2);
					row.StartCoords.AddVector(EndCoords);
					row.EndCoords.AssignData(xuv);
					row.EndCoords.Scale(d1);
					row.EndCoords.AddVector(StartCoords);
				}
				else
				{
					row.StartCoords.AssignData(xuv);
					row.StartCoords.Scale(d1);
					row.StartCoords.AddVector(StartCoords);
					row.EndCoords.AssignData(xuv);
					row.EndCoords.Scale(d2);
					row.EndCoords.AddVector(EndCoords);
				}
				row.RecalcHoles(false, allowAdjust, false,0, lcsTrans, false);
			}
			return true;
		}


		public void RelabelRows(string newLabel, bool fromRight, int labelStep, bool makeUndo)
		{
			// One label is threaded through all rows in order, so hole labels run on continuously
			// from row to row.
			string label = newLabel;
			foreach (SPRow row in Rows)
				row.RelabelHoles(ref label, fromRight, labelStep, makeUndo);
		}


		public void ResetStagger(bool stagger, bool makeUndo)
		{
			foreach (SPRow row in Rows)
			{
				if (makeUndo)
					BlastContext.Context.UndoManager.MarkForEditUndo(row);
				row.Staggered = stagger;
			}
		}
		#endregion

		#region Overrides
		public override string ToString()
		{
			// The placeholders are used out of order: {6} is the row count, and the offset,
			// refer-right and stagger values are {3} to {5}.
			return string.Format("SPBaseline ID {0}, Start {1}, End {2}, Rows {6}, Offset {3}, ReferRight {4}, Stagger {5}", _ID,
				_StartCoords.asCoordsText(), _EndCoords.asCoordsText(), _FirstRowOfs, _ReferFromRight, _StaggerRows, Count);
		}


		public override object Clone()
		{
			SPBaseline returnValue = new SPBaseline();
			returnValue.AssignData(this, UndoManager.AssignDataType.adFull);
			return returnValue;
		}


		/// <summary>
		/// Copy the data in anObj
		/// </summary>
		/// <param name="anObj">a SPBaseline object</param>
		/// <param name="assignType">make new guids or copy the guids as is</param>
		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			// The base data is copied before the type check, so a wrong type throws only after the
			// base fields have already been overwritten.
			base.AssignData(anObj, assignType);
			SPBaseline aBaseLine = anObj as SPBaseline;
			if (null == aBaseLine)
				throw new System.ArgumentException("SPBaseline.AssignData anObj is not a SPBaseline");
			_ID = aBaseLine._ID;
			_FirstRowOfs = aBaseLine._FirstRowOfs;
			_LeftMarkerID = aBaseLine._LeftMarkerID;
			_RightMarkerID = aBaseLine._RightMarkerID;
			_ReferFromRight = aBaseLine._ReferFromRight;
			_StaggerRows = aBaseLine._StaggerRows;
			_IgnoreBaselineStagger = aBaseLine._IgnoreBaselineStagger;
		}


		protected override IList GetCollection()
		{
			if (Owner != null && Owner is SPBlast)
				return (Owner as SPBlast).Baselines;
			return null;
		}

		/// <summary>
		/// Read the object data from the xml document - not a serialization!
		/// </summary>
		/// <param name="reader">xml text reader</param>
		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader reader1 = reader as XmlExtendedReader;
			// The base fields must be read first, and the fields after them in the same order as
			// WriteXml, so that saved files round-trip.
			base.ReadXml(reader);
			_ID = reader1.ReadString("ID");
			_FirstRowOfs = reader1.ReadDouble("RowOffset");
			_LeftMarkerID = reader1.ReadString("LeftID");
			_RightMarkerID = reader1.ReadString("RightID");
			_ReferFromRight = reader1.ReadBool("ReferRight");
			_StaggerRows = reader1.ReadBool("Stagger");
			// Files read here must carry IgnoreBaselineStagger, because WriteXml always writes it.
			_IgnoreBaselineStagger = reader1.ReadBool("IgnoreBaselineStagger");
		}


		/// <summary>
		/// Write the object data to the XmlWriter - not as a serialization
		/// </summary>
		/// <param name="writer">xml text writer</param>
		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter writer1 = writer as XmlExtendedWriter;
			// The field order here must match ReadXml.
			base.WriteXml(writer);
			writer1.WriteValue("ID", _ID);
			writer1.WriteValue("RowOffset", _FirstRowOfs);
			writer1.WriteValue("LeftID", _LeftMarkerID);
			writer1.WriteValue("RightID", _RightMarkerID);
			writer1.WriteValue("ReferRight", _ReferFromRight);
			writer1.WriteValue("Stagger", _StaggerRows);
			writer1.WriteValue("IgnoreBaselineStagger", _IgnoreBaselineStagger);
		}
		#endregion


		#region Design Object Overrides
		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			AfterMove();
		}


		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPBaselineViewObj(this, viewer);
			return null;
		}


		public override string GetStatusString()
		{
			return string.Format(Properties.StrResources.stBaselineStatus, _ID, UnitsMgr.Convert(Length, UnitType.utLength), 
				UnitsMgr.UnitStr(UnitType.utLength), UnitsMgr.Convert(HorizontalAnglePlus90(), 
				UnitType.utHorzAngle), UnitsMgr.Convert(FirstRowOfs, UnitType.utLength), Count);
		}


		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(Properties.StrResources.stBaseline + " " + _ID);
			info.Add(_LeftMarkerID + " " + UIEditControlsMgr.ShowCoords(null, StartCoords.X, StartCoords.Y, StartCoords.Z));
			info.Add(_RightMarkerID + " " + UIEditControlsMgr.ShowCoords(null, EndCoords.X, EndCoords.Y, EndCoords.Z));
			info.Add(string.Format(Properties.StrResources.stBaselineInfo1, UIEditControlsMgr.DisplayLengthValue(Length, 
				"MEASURE"), UnitsMgr.UnitStr(UnitType.utLength), 
				UIEditControlsMgr.DisplayAngleValue(HorizontalAnglePlus90(), "BEARING")));
			info.Add(string.Format(Properties.StrResources.stBaselineInfo2, UIEditControlsMgr.DisplayLengthValue(FirstRowOfs, 
				"HOLE_MEASURE"), UnitsMgr.UnitStr(UnitType.utLength), Count));
			info.Add(string.Format(Properties.StrResources.stBaselineInfo3, ReferFromRight, StaggerRows));
			base.AddInformation(info, grip);
		}


		public override string CopyText()
		{
			return string.Format("{0:f3}\t{1:f3}\t{2:f3}\t{3:f3}\t{4:f3}\t{5:f3}\t{6}\t{7}", StartCoords.X, StartCoords.Y, StartCoords.Z,
				EndCoords.X, EndCoords.Y, EndCoords.Z, Galmevo.SPCommon.Properties.StrResources.stBaseline, _ID);
		}


		public override bool IsExact(IEntity testEntity)
		{
			return false;
		}


		public override bool Edit(ToolManager manager, List<BaseEntity> group, IViewObject editViewObj, int grip)
		{
			return frmEditBaselineDlg.Execute(AppUtils.MainForm, Owner, group);
		}


		public override bool Verify(List<string> messages)
		{
			bool returnValue = base.Verify(messages);
			// The first row offset is valid in either direction up to MAX_ROW_OFFSET, and the
			// limits themselves are allowed.
			if (_FirstRowOfs < -CDDefinitions.MAX_ROW_OFFSET || _FirstRowOfs > CDDefinitions.MAX_ROW_OFFSET)
			{
				messages.Add(string.Format("Baseline {0} invalid design first row offset {1}", GetID(), _FirstRowOfs));
				returnValue = false;
			}
			return returnValue;
		}


		/// <summary>
		/// Render the entity onto the graphics in rect using viewport as the scaling information
		/// </summary>
		/// <param name="gr"></param>
		/// <param name="rect"></param>
		/// <param name="viewport"></param>
		/// <returns></returns>
		public override void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			if (Owner == null)
				return;
			SPBlast blast = Owner as SPBlast;

			//set illustration pen & brush
			System.Drawing.Color LineColour = (viewport.BlackAndWhite) ? System.Drawing.Color.Black : Layer.LayerColor;

			using (System.Drawing.Pen defaultPen = new System.Drawing.Pen(LineColour))
			{
				defaultPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				gr.DrawLine(defaultPen, viewport.WorldToRect(StartCoords, rect), viewport.WorldToRect(EndCoords, rect));
			}
			//  end Pens & Color

			if (!Layer.ShowLabels)
				return;

			System.Drawing.Point p1, p2;
			p1 = viewport.WorldToRect(StartCoords, rect);
			p2 = viewport.WorldToRect(EndCoords, rect);

			using (System.Drawing.Brush defaultBrush = new System.Drawing.SolidBrush(LineColour))
			{
				System.Drawing.SizeF ts = gr.MeasureString(LeftMarkerID, viewport.TextPrintFont);

				// The left marker is right-aligned to end at the start point, and the right marker
				// begins at the end point, so the labels sit outside the line.
				gr.DrawString(LeftMarkerID, viewport.TextPrintFont, defaultBrush, p1.X - ts.Width, p1.Y);
				gr.DrawString(RightMarkerID, viewport.TextPrintFont, defaultBrush, p2.X, p2.Y);
			}
		}


		/// <summary>
		/// Make the report item for baseline (and rows inside it)
		/// </summary>
		protected override void MakeReportItem()
		{
			MakeReportItem(false);
		}

		/// <summary>
		/// Make a report item for baselines and rows within them, can use a selected only to just make report items for 
		///    elements that have selected objects in them
		/// </summary>
		/// <param name="selectedOnly"></param>
		public void MakeReportItem(bool selectedOnly)
		{
			double startDistance, startOffset, endDistance, endOffset;
			// work out the distances along and offsets from the first baseline, if there are any other baselines
			BaseBaseline base0 = this;
			// Measures are taken relative to the first baseline of the blast, so every baseline in
			// a report shares one reference. This baseline is used only when the list is empty.
			if ((Owner as SPBlast).Baselines.Count > 0)
				base0 = (Owner as SPBlast).Baselines[0];
			base0.GetLocalMeasures(StartCoords, out startDistance, out startOffset);
			base0.GetLocalMeasures(EndCoords, out endDistance, out endOffset);
			double l3d = EVGeometricAlgor.Get3DLength(GetDrapedLine());

			// make the rows
			RPTBaseline rpt = new RPTBaseline((Owner as SPBlast).Baselines.IndexOf(this), ID, 
				UnitsMgr.Convert(StartCoords.X, UnitType.utLength),
				UnitsMgr.Convert(StartCoords.Y, UnitType.utLength),
				UnitsMgr.Convert(StartCoords.Z, UnitType.utLength),
				UnitsMgr.Convert(EndCoords.X, UnitType.utLength),
				UnitsMgr.Convert(EndCoords.Y, UnitType.utLength),
				UnitsMgr.Convert(EndCoords.Z, UnitType.utLength),
				UnitsMgr.Convert(startOffset, UnitType.utLength),
				UnitsMgr.Convert(startDistance, UnitType.utLength),
				UnitsMgr.Convert(endOffset, UnitType.utLength),
				UnitsMgr.Convert(endDistance, UnitType.utLength),
				(base0 as SPBaseline).ID, UnitsMgr.Convert(l3d, UnitType.utLength));

			// rows
			if (selectedOnly)
			{
				foreach (BaseRow row in Rows)
				{
					if (row.Selected || row.HasSelected())
					{
						// create the reportdata but ignore rows (allow us to recalculate )
						if (row is SPRow)
							(row as SPRow).MakeReportItem(selectedOnly);
						rpt.Rows.Add(row.ReportData as RPTRow);
					}
				}
			}
			else
			{
				foreach (BaseRow row in Rows)
					rpt.Rows.Add(row.ReportData as RPTRow);
			}

			ReportData = rpt;
		}


		/// <summary>
		/// true if any of the rows contained in this or the rows indirectly are selected
		/// </summary>
		/// <returns></returns>
		public bool HasSelected()
		{
			// True if any row is selected directly or holds a selected item.
			foreach (BaseRow row in Rows)
			{
				if (row.Selected || row.HasSelected())
					return true;
			}
			return false;
		}
		#endregion
	}
}
