/*
 * Tests the blast's hole design commands: adding holes from design data, baselines, circles, lines
 * and points; moving and copying holes; editing lines and polygons; and undoing each. DesignBlast
 * answers the hole design request with its own Data field, so commands that would ask the user run
 * unattended. Dismissing runs a command while a timer closes or fills in the dialogs it opens, and
 * returns how many appeared. Tests then check hole positions, bearings, IDs and the undo stack,
 * mostly comparing positions to three decimals and angles to six.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>A blast whose hole design dialog answers with the test's design data (the dialog itself can't be clicked).</summary>
	public class DesignBlast : SPBlast
	{
		/// <summary>
		/// Default design: 10 m long with 1 m subdrill, vertical, diameter 115. Tests change its
		/// fields before running a command.
		/// </summary>
		public HoleDesignData Data = new HoleDesignData { Length = 10, Angle = 0, DrillDiameter = 115, Subdrill = 1 };
		/// <summary>
		/// Returns Data, whatever useRules is, and true, as an accepted dialog would.
		/// </summary>
		public override bool GetHoleDesignData(out IHoleDesignData holeDataObject, bool useRules) { holeDataObject = Data; return true; }
		/// <summary>
		/// Exposes AddHolesAlongCircle with Data as the design.
		/// </summary>
		public void AddCircle(CircleClass circle, int numHoles, double startAngle) => AddHolesAlongCircle(Data, circle, numHoles, startAngle);
	}

	public class DesignTests
	{
		/// <summary>
		/// Runs a command, closing (cancelling) every message box or dialog it opens; returns how many it opened.
		/// When given, answer fills in the first input dialog instead (a failure closes it and is thrown after).
		/// </summary>
		static int Dismissing(Action command, Action<Form> answer = null)
		{
			// Counts each form seen on a tick, the answered dialog included.
			int shown = 0;
			Form answered = null;
			Exception failure = null;
			// A Windows Forms timer ticks on the UI thread only while messages are pumped, which
			// the modal dialogs opened by the command do, so it can close them while the command
			// is still running.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				// The answered dialog is left out, so it is neither counted again nor closed while
				// the answer works on it. The list is copied first because closing forms changes
				// OpenForms.
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x != answered).ToList())
				{
					shown++;
					// Only the first SimpleDialog is answered. The answer runs through BeginInvoke
					// after the tick returns; a failure is kept and the dialog closed, so the
					// command can return.
					if (answer != null && answered == null && f is Forms.SimpleDialog)
						(answered = f).BeginInvoke((Action)(() => { try { answer(f); } catch (Exception x) { failure = x; f.Close(); } }));
					else
						f.Close();
				}
			};
			timer.Start();
			// The timer is stopped and disposed even when the command throws, so no tick outlives
			// the call.
			try { command(); }
			finally { timer.Stop(); timer.Dispose(); }
			if (failure != null)
				throw new Exception("The dialog's answer failed", failure);
			return shown;
		}

		/// <summary>
		/// Every control under c, depth first, nested ones included.
		/// </summary>
		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

		/// <summary>
		/// Clicks the first button labelled OK anywhere in the dialog.
		/// </summary>
		static void PressOK(Form dialog) => All(dialog).OfType<Button>().First(b => b.Text == "OK").PerformClick();

		/// <summary>
		/// xyz holds x, y, z triples, one per vertex; the line is added to the blast.
		/// </summary>
		static PolylineClass Line(SPBlast blast, PolylineClassType type, params double[] xyz)
		{
			var line = new PolylineClass(type);
			for (int i = 0; i < xyz.Length; i += 3)
				line.CoordsList.Add(new T3DVector(xyz[i], xyz[i + 1], xyz[i + 2]));
			blast.AddEntity(line);
			return line;
		}

		static List<SPHole> Holes(SPBlast blast) => blast.Holes().OfType<SPHole>().ToList();

		static void AssertAt(BaseHole hole, double x, double y, double z)
		{
			Assert.Equal(x, hole.Coords.X, 3);
			Assert.Equal(y, hole.Coords.Y, 3);
			Assert.Equal(z, hole.Coords.Z, 3);
		}

		[Fact]
		public void AddHoleTakesIdCollarAndTrackFromTheDesignData()
		{
			var blast = new SPBlast();
			// 30 degrees from vertical with bearing π/2: the toe is 10 sin 30 = 5 m east, at x
			// 105, and 10 cos 30 = √75 below the collar.
			var data = new HoleDesignData { Length = 10, Angle = Math.PI / 6, Bearing = Math.PI / 2, DrillDiameter = 115, Subdrill = 1 };
			SPHole hole = SPHole.AddHole(blast, new T3DVector(100, 200, 50), data, Guid.NewGuid());
			// Collar to toe: 10 m at 30 degrees from vertical, toward the south.
			SPHole surveyed = SPHole.AddHole(blast, new T3DVector(0, 0, 50), new T3DVector(0, -5, 50 - Math.Sqrt(75)), data, Guid.NewGuid());

			Assert.Equal(new[] { "1", "2" }, Holes(blast).Select(h => h.HoleID));
			Assert.Equal("3", blast.SPDesignData.NextHoleID);
			AssertAt(hole, 100, 200, 50);
			Assert.Equal(10, hole.Length, 6);
			Assert.Equal(Math.PI / 6, hole.DesignAngle.Value, 6);
			Assert.Equal(115, hole.DesignDiameter.Value, 6);
			Assert.Equal(105, hole.ToePt.X, 3);
			Assert.Equal(50 - Math.Sqrt(75), hole.ToePt.Z, 3);
			// Grade is 9 m along the track (10 less the 1 m subdrill): 50 - 9 cos 30 ≈ 42.206.
			Assert.Equal(50 - Math.Cos(Math.PI / 6) * 9, hole.DesignGradeRL.Value, 3);
			Assert.Equal(10, surveyed.Length, 6);
			Assert.Equal(Math.PI / 6, surveyed.DesignAngle.Value, 6);
			// The surveyed toe, 5 m toward -y, gives bearing π; 5 across and √75 down give 30
			// degrees and 10 m.
			Assert.Equal(Math.PI, surveyed.DesignBearing.Value, 6);
			Assert.Equal(-5, surveyed.ToePt.Y, 3);

			// A toe on the collar gives no direction: no hole, and the ID counter stays.
			Assert.Null(SPHole.AddHole(blast, new T3DVector(1, 1, 1), new T3DVector(1, 1, 1.05), data, Guid.NewGuid()));
			Assert.Equal(2, Holes(blast).Count);
			Assert.Equal("3", blast.SPDesignData.NextHoleID);
		}

		[Fact]
		public void BaselineRowsArePlacedMovedRelabelledAndUndone()
		{
			var blast = new SPBlast();
			var baseline = new SPBaseline(new T3DVector(0, 0, 10), new T3DVector(20, 0, 10), new BaselineDesignData());
			blast.AddEntity(baseline);
			// Burden 3, spacing 4, five holes per row, first row 2 m off the baseline.
			var data = new HoleDesignData { Length = 10, Burden = 3, Spacing = 4, NHoles = 5, RowOffset = 2 };
			baseline.AddRow(data);
			baseline.AddRow(data);

			// Row 1 at the offset, row 2 one burden further and staggered by half a spacing.
			List<SPHole> holes = Holes(blast);
			// Row 1 holds holes 0 to 4 at x 0 to 16, y 2; row 2 holds holes 5 to 9 at x 2 to 18, y
			// 5.
			Assert.Equal(10, holes.Count);
			AssertAt(holes[0], 0, 2, 10);
			AssertAt(holes[4], 16, 2, 10);
			AssertAt(holes[5], 2, 5, 10);
			Assert.Equal(Math.PI, holes[0].DesignBearing.Value, 6);
			// The ten holes took IDs 1 to 10.
			Assert.Equal("11", blast.SPDesignData.NextHoleID);

			blast.UndoManager.BeginTransaction("rows");
			// Moving the first row to offset 5 carries row 2 with it, to y 8, and the transaction
			// makes both moves one undo step.
			baseline.FirstRowOfs = 5;
			Assert.True(baseline.UpdateRowPositions(0, true, true));
			blast.UndoManager.CommitTransaction();
			AssertAt(holes[0], 0, 5, 10);
			AssertAt(holes[9], 18, 8, 10);
			// Called with 2 on this two-row baseline, it returns false.
			Assert.False(baseline.UpdateRowPositions(2, false, true));
			Assert.True(blast.UndoManager.Undo());
			AssertAt(holes[0], 0, 2, 10);
			AssertAt(holes[9], 18, 5, 10);

			// With these arguments, all ten holes are numbered in order, A1 to A10.
			baseline.RelabelRows("A1", false, 1, true);
			Assert.Equal(Enumerable.Range(1, 10).Select(i => "A" + i), holes.Select(h => h.HoleID));
			// With these arguments, numbers step by 2 and run reversed within each row: row 1 goes
			// from B9 down to B1, and row 2 starts at B19 on its first hole.
			baseline.RelabelRows("B1", true, 2, false);
			Assert.Equal(new[] { "B9", "B7", "B5", "B3", "B1" }, holes.Take(5).Select(h => h.HoleID));
			Assert.Equal("B19", holes[5].HoleID);

			// Undoing an added row takes it and its holes out of the baseline and the blast.
			blast.UndoManager.BeginTransaction("row");
			// The new row's holes are added in the same transaction, so one undo removes both the
			// row and its holes.
			baseline.AddRow(data);
			blast.UndoManager.CommitTransaction();
			Assert.Equal(3, baseline.Rows.Count);
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(2, baseline.Rows.Count);
			Assert.Equal(10, Holes(blast).Count);
		}

		[Fact]
		public void HolesAreAddedAlongCirclesLinesAndAtPoints()
		{
			var blast = new DesignBlast();
			// Radius 4 about (10, 10), at z 5.
			var circle = new CircleClass(new T3DVector(10, 10, 5), 4, null);
			blast.AddEntity(circle);
			// One message or dialog appears during the command and is dismissed.
			Assert.Equal(1, Dismissing(() => blast.AddCircle(circle, 4, 0)));
			List<SPHole> holes = Holes(blast);
			AssertAt(holes[1], 10, 14, 5);
			// The hole 4 m north of the centre has bearing 0, so it faces away from the centre, as
			// the other bearings π/2, -π/2 and -π do for theirs.
			Assert.Equal(new[] { 0.5, 0, -0.5, -1 }.Select(b => Math.Round(b * Math.PI, 6)), holes.Select(h => Math.Round(h.DesignBearing.Value, 6)));
			Assert.All(holes, h => Assert.Equal(115, h.DesignDiameter.Value, 6));

			// Spacing carries round the corner of the polyline; holes face right of the line.
			blast = new DesignBlast();
			// Corner at (10, 0): spacing 4 places holes 0, 4 and 8 m along, then 12 and 16, which
			// land at (10, 2) and (10, 6) on the northward leg.
			Line(blast, PolylineClassType.Open, 0, 0, 0, 10, 0, 0, 10, 7, 0).Selected = true;
			Dismissing(() => blast.AddHolesAlongSelectedLines(blast.Data, 4));
			holes = Holes(blast);
			Assert.Equal(5, holes.Count);
			AssertAt(holes[3], 10, 2, 0);
			AssertAt(holes[4], 10, 6, 0);
			// Right of the eastward first leg is south, bearing π; right of the northward leg is
			// east, π/2.
			Assert.Equal(Math.PI, holes[0].DesignBearing.Value, 6);
			Assert.Equal(Math.PI / 2, holes[4].DesignBearing.Value, 6);
			// One undo removes every hole the command added.
			Assert.True(blast.UndoManager.Undo());
			Assert.Empty(Holes(blast));

			// Offset 1, spacing 3 and the line's end; drilling right of an eastward line faces south.
			blast = new DesignBlast();
			PolylineClass line = Line(blast, PolylineClassType.Open, 0, 0, 0, 10, 0, 0);
			// Offset 1 and spacing 3 give 1, 4 and 7, and a last hole on the end at 10.
			Dismissing(() => blast.AddHolesAlongSelectedLines(blast.Data, line, 3, 1, true, false, true, false));
			Assert.Equal(new[] { 1.0, 4, 7, 10 }, Holes(blast).Select(h => Math.Round(h.Coords.X, 3)));
			// The bearing comes out as 3π, the same direction as π, and is compared as that value.
			Assert.Equal(3 * Math.PI, Holes(blast)[0].DesignBearing.Value, 6);

			// Selected points and the vertices of selected lines each get a hole, left selected.
			blast.SelectNone();
			line.Selected = true;
			var point = new PointClass(new T3DVector(5, 5, 1), null);
			blast.AddEntity(point);
			point.Selected = true;
			// The line's two vertices and the point give three holes, with IDs continuing from 5.
			Dismissing(() => blast.AddHolesAtSelectedPoints());
			holes = Holes(blast).Skip(4).ToList();
			Assert.Equal(new[] { "5", "6", "7" }, holes.Select(h => h.HoleID));
			AssertAt(holes[2], 5, 5, 1);
			// Vertical 10 m hole: collar at 1, toe at -9.
			Assert.Equal(-9, holes[2].ToePt.Z, 3);
			// The new holes make up the selection, three in all.
			Assert.Equal(3, blast.SelectionCount);

			// The line dialog shows what the command does: the closed 8-6-10 triangle is 24 m round,
			// 5 m spacing past its corners gives 3 holes, and "right" leans them south of the east side.
			blast = new DesignBlast();
			Line(blast, PolylineClassType.Polygon, 0, 0, 30, 8, 0, 30, 0, 6, 30).Selected = true;
			string figures = null;
			// The answer sets the first numeric box to 5, ticks the right-of-line box, records
			// every label's text and presses OK.
			Dismissing(() => blast.AddHolesAlongSelectedLines(), f =>
			{
				All(f).OfType<NumericUpDown>().First().Value = 5;
				All(f).OfType<CheckBox>().Single(c => c.Text.Contains("right of the line")).Checked = true;
				figures = string.Join(" ", All(f).OfType<Label>().Select(l => l.Text));
				PressOK(f);
			});
			Assert.EndsWith("24.00 m Holes 3", figures);
			Assert.Equal(3, Holes(blast).Count);
			// The first hole is at the first vertex, and the bearing again reads 3π.
			AssertAt(Holes(blast)[0], 0, 0, 30);
			Assert.Equal(3 * Math.PI, Holes(blast)[0].DesignBearing.Value, 6);

			// A refused entry in the hole values dialog leaves it open: length 0, then 12, is one hole.
			var plain = new SPBlast();
			plain.AddEntity(point = new PointClass(new T3DVector(5, 5, 1), null));
			point.Selected = true;
			Dismissing(() => plain.AddHolesAtSelectedPoints(), f =>
			{
				NumericUpDown length = All(f).OfType<NumericUpDown>().First();
				length.Value = 0;
				// Length 0 is refused and the dialog stays open.
				PressOK(f);
				// A second timer, after 200 ms, enters 12 and presses OK again if the dialog is
				// still showing; it disposes itself on its first tick.
				var later = new Timer { Interval = 200, Enabled = true };
				later.Tick += (s, e) => { later.Dispose(); if (f.Visible) { length.Value = 12; PressOK(f); } };
			});
			Assert.Equal(12, Assert.Single(Holes(plain)).Length, 6);
		}

		[Fact]
		public void LineHolesAtGradeAndPastTheLineEnd()
		{
			// Designed at grade: the hole crosses the line's grade 9 m (length less subdrill) down its track.
			var blast = new DesignBlast();
			blast.Data.GradeRL = 0;
			blast.Data.Angle = Math.PI / 6;
			PolylineClass line = Line(blast, PolylineClassType.Open, 0, 0, 20, 10, 0, 20);
			// Spacing 5 on a 10 m line gives holes at 0, 5 and 10.
			Dismissing(() => blast.AddHolesAlongSelectedLines(blast.Data, line, 5, 0, false, false, true, true));
			Assert.Equal(3, Holes(blast).Count);
			// The collar is set back so that 9 m down the 30 degree track reaches grade 0 under
			// the line: 9 sin 30 = 4.5 m off it and 9 cos 30 ≈ 7.794 up.
			AssertAt(Holes(blast)[1], 5, 4.5, 9 * Math.Cos(Math.PI / 6));

			// An offset past the end of the line still puts a hole on its end.
			blast = new DesignBlast();
			line = Line(blast, PolylineClassType.Open, 0, 0, 20, 10, 0, 20);
			// Offset 12 lies past the end of the 10 m line.
			Dismissing(() => blast.AddHolesAlongSelectedLines(blast.Data, line, 5, 12, true, false, false, false));
			AssertAt(Assert.Single(Holes(blast)), 10, 0, 20);
			// No undo transaction is left open after the command.
			Assert.False(blast.UndoManager.InTransaction());
		}

		[Fact]
		public void MoveAndCopyChangeOnlyTheSelectionAndUndoRestoresIt()
		{
			var blast = new DesignBlast();
			SPHole first = SPHole.AddHole(blast, new T3DVector(0, 0, 10), blast.Data, Guid.NewGuid());
			SPHole second = SPHole.AddHole(blast, new T3DVector(5, 0, 10), blast.Data, Guid.NewGuid());
			first.Selected = true;
			// Only the selected first hole moves, by (1, 2, 0).
			blast.MoveCopyEntities(new T3DVector(1, 2, 0), false);
			AssertAt(first, 1, 2, 10);
			AssertAt(second, 5, 0, 10);
			Assert.True(blast.UndoManager.Undo());
			AssertAt(first, 0, 0, 10);

			Guid guid = first.Guid;
			// Copy mode leaves the original in place and adds an unselected copy at the offset
			// with a new Guid.
			blast.MoveCopyEntities(new T3DVector(1, 2, 0), true);
			SPHole copy = Holes(blast)[2];
			AssertAt(first, 0, 0, 10);
			AssertAt(copy, 1, 2, 10);
			Assert.Equal(guid, first.Guid);
			Assert.NotEqual(guid, copy.Guid);
			Assert.False(copy.Selected);
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(2, Holes(blast).Count);
		}

		[Fact]
		public void LineAndPolygonEditsAreUndone()
		{
			var blast = new DesignBlast();
			PolylineClass a = Line(blast, PolylineClassType.Open, 0, 20, 0, 10, 20, 0);
			PolylineClass b = Line(blast, PolylineClassType.Open, 15, 30, 0, 15, 25, 0);
			a.Selected = b.Selected = true;
			// b, running from y 30 to 25, is extended to meet a at y 20, and a's end stays at y
			// 20.
			blast.ExtendLineToIntersection();
			Assert.Equal(20, b.CoordsList[1].Y, 6);
			Assert.Equal(20, a.CoordsList[1].Y, 6);
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(25, b.CoordsList[1].Y, 6);

			// Grown by 1 m, new vertices on the plane fitted to the old ones (z = x / 10).
			blast.SelectNone();
			// A 10 m square whose z is x / 10 at each vertex.
			PolylineClass poly = Line(blast, PolylineClassType.Polygon, 0, 0, 0, 10, 0, 1, 10, 10, 1, 0, 10, 0);
			poly.Selected = true;
			// Grown by 1 m, the square spans -1 to 11, and every vertex keeps z = x / 10.
			blast.ExpandPolygon(1, 1, false);
			Assert.Equal(4, poly.CoordsList.Count);
			Assert.All(poly.CoordsList, v => Assert.Equal(v.X / 10, v.Z, 6));
			Assert.Equal(-1, poly.CoordsList.Min(v => v.X), 6);
			Assert.Equal(11, poly.CoordsList.Max(v => v.Y), 6);
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(10, poly.CoordsList.Max(v => v.Y), 6);

			// Shrunk to nothing: refused, no copy left and no transaction left open.
			blast.ExpandPolygon(-20, 0, true);
			// Still only a, b and the square.
			Assert.Equal(3, blast.Entities().OfType<PolylineClass>().Count());
			Assert.False(blast.UndoManager.InTransaction());

			SPHole inside = SPHole.AddHole(blast, new T3DVector(5, 5, 10), blast.Data, Guid.NewGuid());
			SPHole outside = SPHole.AddHole(blast, new T3DVector(50, 5, 10), blast.Data, Guid.NewGuid());
			// The square is still selected, so the hole at (50, 5) outside it is removed and the
			// one at (5, 5) is kept.
			blast.DeleteHolesOutsidePolygon();
			Assert.Equal(new[] { inside }, Holes(blast));
			Assert.True(blast.UndoManager.Undo());
			Assert.Contains(outside, Holes(blast));
		}

		[Fact]
		public void BlastHoleCommandsChangeTheHolesAndUndoRestoresThem()
		{
			var blast = new DesignBlast();
			SPHole hole = SPHole.AddHole(blast, new T3DVector(0, 0, 10), blast.Data, Guid.NewGuid());
			// Each deck is inserted at index 0, so from the collar the decks read stemming 2,
			// charge 4, charge 3.
			hole.Loading.AddDeck(0, HoleDeckType.Charge).Length = 3;
			hole.Loading.AddDeck(0, HoleDeckType.Charge).Length = 4;
			hole.Loading.AddDeck(0, HoleDeckType.Stemming).Length = 2;
			hole.Selected = true;
			// Joining the two adjacent charges leaves 2 and 4 + 3 = 7.
			blast.ConcatenateHoles(false);
			Assert.Equal(new[] { 2.0, 7 }, hole.Loading.Decks.Select(d => d.Length));
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(3, hole.Loading.NumDecks);

			// A two-point line becomes a hole collared at its higher end.
			blast.SelectNone();
			Line(blast, PolylineClassType.Open, 30, 30, 5, 33, 34, 10).Selected = true;
			blast.CreateHolesFromLines();
			SPHole fromLine = Holes(blast)[1];
			AssertAt(fromLine, 33, 34, 10);
			// From (33, 34, 10) to (30, 30, 5), the 3 and 4 across make 5 horizontal with 5 down,
			// so the length is √50 and the angle 45 degrees. The bearing toward -x, -y is π +
			// atan2(3, 4).
			Assert.Equal(Math.Sqrt(50), fromLine.Length, 6);
			Assert.Equal(Math.PI / 4, fromLine.DesignAngle.Value, 6);
			Assert.Equal(Math.PI + Math.Atan2(3, 4), fromLine.DesignBearing.Value, 6);
			Assert.True(blast.UndoManager.Undo());
			Assert.Single(Holes(blast));

			// A closed harness of 3 points has 3 cord ties; a new cord goes only to that harness's ties.
			var cord = (ISResource)blast.Resources.GetResource("CORD10");
			var wire = (ISResource)blast.Resources.GetResource("EBSWIRE");
			// Three closed points give three ties; H2's two open points give one.
			blast.AddHarness(new List<T3DVector> { new T3DVector(0, 0, 0), new T3DVector(5, 0, 0), new T3DVector(5, 5, 0) }, new HarnessDesignData { HarnessName = "H1", CordResource = cord, ClosedPath = true });
			blast.AddHarness(new List<T3DVector> { new T3DVector(20, 0, 0), new T3DVector(25, 0, 0) }, new HarnessDesignData { HarnessName = "H2", CordResource = cord });
			Assert.Equal(2, blast.HarnessCount());
			// Only H1's three ties change; H2's stays CORD10.
			blast.SetHarnessCordResource(blast.Entities().OfType<SPHarness>().First(h => h.HarnessName == "H1"), wire);
			Assert.Equal(new[] { "EBSWIRE", "EBSWIRE", "EBSWIRE", "CORD10" }, blast.Entities().OfType<SPTie>().Select(t => t.Selector.XRID));
			Assert.True(blast.UndoManager.Undo());
			// Two undos leave no harness and no tie.
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(0, blast.HarnessCount());
			Assert.Empty(blast.Entities().OfType<SPTie>());

			// Merged rows and ties join the merged holes and baseline, not the other blast's.
			var other = new SPBlast();
			var baseline = new SPBaseline(new T3DVector(70, 70, 10), new T3DVector(80, 70, 10), new BaselineDesignData());
			other.AddEntity(baseline);
			// Spacing 5 from (70, 70) puts the second hole at (75, 70).
			SPRow row = baseline.AddRow(new HoleDesignData { Spacing = 5, NHoles = 2 });
			SPHole a = (SPHole)row.Holes[0], b = (SPHole)row.Holes[1];
			other.AddEntity(new SPTie(a, b, other.Resources.GetSelector("SURF17"), null));
			BlastContext.Context = blast;
			blast.Merge(other);
			List<SPHole> merged = Holes(blast).Skip(1).ToList();
			// The merged holes keep their positions and follow the hole already in blast.
			AssertAt(merged[1], 75, 70, 10);
			SPTie tie = blast.Entities().OfType<SPTie>().Single();
			Assert.Same(merged[0], tie.Node1);
			Assert.Same(merged[1], tie.Node2);
			// The other blast's hole still has only its own tie.
			Assert.Single(a.ForwardTies);
			SPRow mergedRow = blast.Entities().OfType<SPRow>().Single();
			Assert.Equal(merged, mergedRow.Holes);
			Assert.Same(mergedRow, merged[0].Row);
			Assert.Same(blast.Entities().OfType<SPBaseline>().Single().Rows.Single(), mergedRow);
			// One undo removes the merged holes and the tie.
			Assert.True(blast.UndoManager.Undo());
			Assert.Single(Holes(blast));
			Assert.Empty(blast.Entities().OfType<SPTie>());
		}

		[Fact]
		public void CommandsWithoutTheirSelectionRefuseAndChangeNothing()
		{
			var blast = new DesignBlast();
			SPHole hole = SPHole.AddHole(blast, new T3DVector(0, 0, 10), blast.Data, Guid.NewGuid());
			Line(blast, PolylineClassType.Open, 0, 0, 0, 10, 0, 0, 10, 5, 0).Selected = true;
			// Counted so the end can show that no entity was added or removed.
			int entities = blast.Entities().Count();

			// With only an open three-vertex line selected and no hole, each of these commands
			// shows one message and returns.
			Assert.Equal(1, Dismissing(() => blast.CorrectSliceDirectionOfSelected()));
			Assert.Equal(1, Dismissing(() => blast.ExtendLineToIntersection()));
			Assert.Equal(1, Dismissing(() => blast.ExpandPolygon(1, 0, true)));
			Assert.Equal(1, Dismissing(() => blast.DeleteHolesOutsidePolygon()));
			Assert.Equal(1, Dismissing(() => blast.AddHolesAlongSelectedLines()));
			Assert.Equal(1, Dismissing(() => blast.CreateHolesFromLines()));
			Assert.Equal(1, Dismissing(() => blast.ConvertToHole()));
			Assert.Equal(1, Dismissing(() => blast.EditBulkCoordinates(null)));
			// Setting the loading factor opens nothing and leaves the factor at 1.
			Assert.Equal(0, Dismissing(() => blast.SetLoadingFactor(false)));

			Assert.Equal(entities, blast.Entities().Count());
			Assert.Equal(1.0, hole.Loading.LoadingFactor);
			AssertAt(hole, 0, 0, 10);
			// No command left an undo step or an open transaction.
			Assert.False(blast.UndoManager.CanUndo);
			Assert.False(blast.UndoManager.InTransaction());
		}
	}
}
