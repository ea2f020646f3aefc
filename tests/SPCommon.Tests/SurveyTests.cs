/*
 * Exercises the survey commands of SPBlast against small synthetic blasts: draping, midpoints,
 * centroids, segment points, clipping and expanding surfaces, TIN export, strata surfaces,
 * clearing hole data, boretrak imports, hole analysis metrics, markouts and profiles, hole history
 * through the data file, and hole log ranges. Helpers build holes on a 5 m grid, a sloped test
 * plane and polylines from flat coordinate lists, and set the selection the commands act on.
 * MessagesOf and the OK timer let commands that open modal windows run unattended by acting on
 * open forms from a WinForms timer. Many checks follow a command with UndoManager.Undo to show
 * that the command was one reversible step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	/// <summary>Surfaces, strata and intersections; hole data commands; hole analysis.</summary>
	public class SurveyTests
	{
		// Holes 5 m apart in rows of three, collars at z 50, 10 m vertical.
		private static SPBlast Blast(int holes, out List<SPHole> list)
		{
			var blast = new SPBlast();
			var data = new HoleDesignData { Burden = 3, Spacing = 3.5, Length = 10, DrillDiameter = 102 };
			list = new List<SPHole>();
			for (int i = 0; i < holes; i++)
				list.Add(SPHole.AddHole(blast, new T3DVector(100 + 5 * (i % 3), 200 + 5 * (i / 3), 50), data, Guid.NewGuid()));
			return blast;
		}

		// The plane z = z0 + 0.1 x sampled over 0..20 x 0..20.
		private static SPSurfaceClass Plane(SPBlast blast, double z0 = 10)
		{
			var pts = new List<T3DVector>();
			// Five by five samples give 25 points, and the TIN export test counts 32 triangles. At
			// x = 20 the height is z0 + 2, which is 12 for the default z0.
			for (int x = 0; x <= 20; x += 5)
				for (int y = 0; y <= 20; y += 5)
					pts.Add(new T3DVector(x, y, z0 + 0.1 * x));
			var surf = new SPSurfaceClass(blast.LayerManager.DefaultLayer) { Delaunay = new EVDelaunay(pts, true) };
			// Every helper adds with false, and SurfaceCommandsRefuseAWrongSelection shows such
			// adds leave CanUndo false.
			blast.AddEntity(surf, false);
			return surf;
		}

		private static PolylineClass Poly(SPBlast blast, PolylineClassType type, params double[] xy)
		{
			var p = new PolylineClass(type, blast.LayerManager.DefaultLayer);
			// Coordinates come in x, y pairs at z 0, and the i + 1 bound drops an odd trailing
			// value.
			for (int i = 0; i + 1 < xy.Length; i += 2)
				p.CoordsList.Add(new T3DVector(xy[i], xy[i + 1], 0));
			blast.AddEntity(p, false);
			return p;
		}

		/// <summary>
		/// Each axis is rounded to six places before formatting, so computed toes such as 108, 204,
		/// 40 compare as text.
		/// </summary>
		private static string Round(T3DVector v) => new T3DVector(Math.Round(v.X, 6), Math.Round(v.Y, 6), Math.Round(v.Z, 6)).ToString();

		private static void Select(SPBlast blast, params BaseEntity[] entities)
		{
			// The selection is cleared first, so a command sees only the entities named here.
			blast.SelectNone();
			foreach (var e in entities)
				e.Selected = true;
		}

		// Runs a command, closing each window it opens; returns how many message boxes it showed.
		private static int MessagesOf(Action command)
		{
			int shown = 0;
			// The timer is disposed as soon as the command returns, so it cannot close windows
			// opened by later steps.
			using (var timer = new Timer { Interval = 50 })
			{
				// A WinForms timer ticks only while a message loop runs, and a modal dialog or
				// message box supplies one. Each tick counts windows whose type name contains
				// MessageBox and closes every open form, so the command returns instead of waiting
				// on a user.
				timer.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => { shown += f.GetType().Name.Contains("MessageBox") ? 1 : 0; f.Close(); });
				timer.Start();
				command();
			}
			return shown;
		}

		[Fact]
		public void SurfaceCommandsWorkFromTheSelection()
		{
			// No holes are needed; the blast only hosts the plane z = 10 + 0.1 x, a point, a line
			// and later polygons.
			var blast = Blast(0, out _);
			var surf = Plane(blast);
			var pt = new PointClass(new T3DVector(8, 7, 99), blast.LayerManager.DefaultLayer);
			blast.AddEntity(pt, false);
			var line = Poly(blast, PolylineClassType.Line, 1, 1, 11, 3);
			Select(blast, surf, pt, line);
			// Draping sets each vertex to the plane height. The point at x 8 gets 10 + 0.8 = 10.8,
			// and the line ends at x 1 and x 11 get 10.1 and 11.1.
			blast.DrapeObjectOnSurface();
			Assert.Equal(10.8, pt.Coords.Z, 6);
			Assert.Equal(new[] { 10.1, 11.1 }, line.CoordsList.Select(p => Math.Round(p.Z, 6)));
			// One undo restores the point's z of 99, so draping all selected objects is a single
			// step.
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(99, pt.Coords.Z);

			// Midpoint of a two-vertex line and centroid of a polygon.
			var seg = Poly(blast, PolylineClassType.ptNormal, 0, 0, 10, 4);
			var square = Poly(blast, PolylineClassType.Polygon, 2, 2, 12, 2, 12, 12, 2, 12);
			Select(blast, seg);
			blast.CreateMidpoints();
			Select(blast, square);
			blast.AddCentreOfGravity(false);
			// The list leaves out the draped point and comes back in creation order: first the
			// midpoint (5, 2) of (0,0)-(10,4), then the square's centroid (7, 7).
			var made = blast.Entities().OfType<PointClass>().Where(p => p != pt).Select(p => (p.Coords.X, p.Coords.Y)).ToList();
			Assert.Equal(new[] { (5.0, 2.0), (7.0, 7.0) }, made);

			// Points every 2 m (the dialog's interval) round a 4-3-5 m triangle: six, its first vertex's once.
			int points = blast.Entities().OfType<PointClass>().Count();
			// The triangle's perimeter is 4 + 3 + 5 = 12 m, so a 2 m interval gives six points,
			// with the closing vertex not counted again.
			Select(blast, Poly(blast, PolylineClassType.Polygon, 0, 0, 4, 0, 4, 3));
			using (var ok = new Timer { Interval = 50 })
			{
				// Each window shown is accepted with OK, so the dialog's default interval is used.
				ok.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.DialogResult = DialogResult.OK);
				ok.Start();
				blast.CreateSegmentPoints();
			}
			Assert.Equal(points + 6, blast.Entities().OfType<PointClass>().Count());

			// Clip inside the square: the new surface keeps the plane's heights within it; the source goes.
			Select(blast, surf, square);
			// With the plane and square selected, the new surface's points lie within x 2..12 and
			// keep the plane's slope, and the source surface is taken out.
			blast.CreateNewSurfaceInsidePolygon(false, blast.LayerManager.DefaultLayer, false);
			var clipped = blast.Entities().OfType<SPSurfaceClass>().Single();
			Assert.NotSame(surf, clipped);
			var cp = clipped.Delaunay.DataPoints();
			Assert.True(cp.Count > 4);
			Assert.All(cp, p => Assert.InRange(p.X, 2 - 1e-6, 12 + 1e-6));
			Assert.All(cp, p => Assert.Equal(10 + 0.1 * p.X, p.Z, 6));
			// Undo removes the clipped surface and restores the source as the only surface.
			Assert.True(blast.UndoManager.Undo());
			Assert.Same(surf, blast.Entities().OfType<SPSurfaceClass>().Single());

			// Expanding to a larger polygon extends the plane out to it.
			var big = Poly(blast, PolylineClassType.Polygon, -10, -10, 30, -10, 30, 30, -10, 30);
			Select(blast, surf, big);
			// Expanding over the 40 m square makes the plane answer heights outside its 0..20
			// sample range.
			blast.ExpandSurfaceToPolygon();
			var far = new T3DVector(-5, 25, 0);
			int tri = -1;
			// CalcElevation writes the height into far.Z. At x -5 it is 10 - 0.5 = 9.5, so the
			// added area continues the plane's slope.
			Assert.True(surf.Delaunay.CalcElevation(far, ref tri));
			Assert.Equal(9.5, far.Z, 6);
		}

		[Fact]
		public void SurfaceCommandsRefuseAWrongSelection()
		{
			var blast = Blast(0, out _);
			var surf = Plane(blast);
			var square = Poly(blast, PolylineClassType.Polygon, 2, 2, 12, 2, 12, 12);
			var square2 = Poly(blast, PolylineClassType.Polygon, 3, 3, 13, 3, 13, 13);
			var three = Poly(blast, PolylineClassType.ptNormal, 0, 0, 1, 1, 2, 0);
			// The counts are taken after the three polylines, so the final check allows only for
			// the two entities added below.
			int points = surf.Delaunay.NumPoints, entities = blast.Entities().Count();

			Select(blast, surf);
			// Each refused command shows exactly one message box; here the clip has no polygon.
			Assert.Equal(1, MessagesOf(() => blast.CreateNewSurfaceInsidePolygon(false, blast.LayerManager.DefaultLayer, false)));
			Assert.Equal(1, MessagesOf(() => blast.FindSurfaceMinimum()));
			Select(blast, surf, square, square2);
			// Two polygons are one more than expanding accepts.
			Assert.Equal(1, MessagesOf(() => blast.ExpandSurfaceToPolygon()));
			Select(blast, three);
			// A three-vertex line has no single midpoint, and draping finds no surface in this
			// selection.
			Assert.Equal(1, MessagesOf(() => blast.CreateMidpoints()));
			Assert.Equal(1, MessagesOf(() => blast.DrapeObjectOnSurface()));
			Select(blast, surf, three);
			// The intercept refuses a line of three vertices.
			Assert.Equal(1, MessagesOf(() => blast.CreateLineSurfaceIntercept()));
			// A vertical line at (50, 50) from z 0 to -10 lies outside the plane's 0..20 extent,
			// so there is no intercept.
			var miss = Poly(blast, PolylineClassType.ptNormal, 50, 50, 50, 50);
			miss.CoordsList[1].Z = -10;
			Select(blast, surf, miss);
			Assert.Equal(1, MessagesOf(() => blast.CreateLineSurfaceIntercept()));
			foreach (var p in miss.CoordsList) { p.X = 8; p.Y = 7; }      // now through the surface: the layer dialog comes up (closed)
			// Inside the extent the command shows its layer dialog instead of a message.
			// MessagesOf closes that dialog and does not count it, and the final entity count
			// shows that nothing was created.
			Assert.Equal(0, MessagesOf(() => blast.CreateLineSurfaceIntercept()));
			// With only one surface selected, the two-surface intercept and the grade peg
			// intersection each refuse.
			Assert.Equal(1, MessagesOf(() => blast.FindInterceptTwoSurfaces(true)));
			Assert.Equal(1, MessagesOf(() => blast.FindIntersectionGradePegWithSurface()));
			Select(blast, square);
			// Decimating refuses when no surface is selected.
			Assert.Equal(1, MessagesOf(() => blast.DecimateSurface()));

			// This is a rotated Delaunay built from the same points. Simplify refuses it, and so
			// does the clip with its last argument true.
			var rotated = new SPSurfaceClass(blast.LayerManager.DefaultLayer) { Delaunay = new EVRotatedDelaunay(new T3DTransform(), surf.Delaunay.DataPoints()) };
			blast.AddEntity(rotated, false);
			Select(blast, rotated, square);
			Assert.Equal(1, MessagesOf(() => blast.SimplifySurface(false, false)));
			Assert.Equal(1, MessagesOf(() => blast.CreateNewSurfaceInsidePolygon(false, blast.LayerManager.DefaultLayer, true)));

			// The refusals leave the plane's point count unchanged, add only miss and rotated to
			// the entities, and record no undo step.
			Assert.Equal(points, surf.Delaunay.NumPoints);
			Assert.Equal(entities + 2, blast.Entities().Count());
			Assert.False(blast.UndoManager.CanUndo);
		}

		[Fact]
		public void TinExportWritesEachSelectedSurface()
		{
			var blast = Blast(0, out _);
			var a = Plane(blast);
			var b = Plane(blast, 20);
			Select(blast, a, b);
			string file = Path.GetTempFileName();
			// Both selected surfaces are exported into one temporary file, which is read back and
			// deleted before any assertion.
			blast.ExportTINSurface(null, file);
			var lines = File.ReadAllLines(file);
			File.Delete(file);

			// TIN, then per surface: BEGT, TNAM, TCOL, VERT n and the points, TRI m and 1-based corners, ENDT.
			Assert.Equal(new[] { "TIN", "BEGT", "TNAM " + blast.LayerManager.DefaultLayer.Name }, lines.Take(3));
			Assert.StartsWith("TCOL ", lines[3]);
			// The line offsets follow from the format: 0 TIN, 1 BEGT, 2 TNAM, 3 TCOL, 4 VERT 25, 5
			// to 29 points, 30 TRI 32, 31 to 62 triangles and 63 ENDT. The second surface then
			// runs from 64 to the last line.
			Assert.Equal(("VERT 25", "TRI 32", "ENDT", "BEGT", "ENDT"), (lines[4], lines[30], lines[63], lines[64], lines.Last()));
			// The corner (20, 20) carries 10 + 2 = 12 on the first plane and 22 on the second.
			Assert.Contains("20.00  20.00 12.00", lines.Skip(5).Take(25));
			Assert.Contains("20.00  20.00 22.00", lines.Skip(69));
			// Every triangle line holds only indices in 1..25, so corners are one-based and
			// counted within each surface.
			Assert.All(lines.Skip(31).Take(32), l => Assert.All(l.Split(' ').Select(int.Parse), i => Assert.InRange(i, 1, 25)));
		}

		[Fact]
		public void StrataSurfacesComeFromTheManualIntercepts()
		{
			var blast = Blast(6, out var holes);
			// Marks one strata intercept as manual and actual, and sets its depth below the
			// collar.
			void Set(SPHole h, int strata, double depth) { h.UseManualIntercepts = h.ActualIntercepts[strata] = true; h.Intercepts[strata] = depth; }
			for (int i = 0; i < holes.Count; i++)
			{
				// Depths 2, 2.5 .. 4.5 under the 50 m collars give strata 1 heights from 48 down
				// to 45.5.
				Set(holes[i], 0, 2 + 0.5 * i);
				Set(holes[i], 1, -1);                   // above the collar
				Set(holes[i], 7, 4);                    // strata 8 needs the 12-intercept licence
				if (i < 3)
					Set(holes[i], 2, 5);                // three holes only: too few for a surface
			}
			// Strata index 2 has only three holes, and index 7 is strata 8. Neither yields a
			// surface, while strata 1 and 2 do.
			blast.CreateStrataSurfaces();

			var s1 = blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA1) as SPSurfaceClass;
			Assert.Equal(50, s1.Layer.ID);
			var pts = s1.Delaunay.DataPoints().OrderBy(p => p.Y).ThenBy(p => p.X);
			// Sorting by Y then X restores hole order, so the heights must run 48, 47.5 .. 45.5.
			Assert.Equal(holes.Select((h, i) => 48 - 0.5 * i), pts.Select(p => Math.Round(p.Z, 6)));
			// A depth of -1 puts strata 2 one metre above the collars, at 51.
			Assert.All((blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA2) as SPSurfaceClass).Delaunay.DataPoints(), p => Assert.Equal(51, p.Z, 6));
			Assert.Null(blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA3));
			Assert.Null(blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA8));

			// Made again, a strata surface replaces the old one; undo brings the old one back.
			holes.ForEach(h => h.Intercepts[0] = 3);
			blast.CreateStrataSurfaces();
			var again = blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA1) as SPSurfaceClass;
			// Two surfaces remain, so the new strata 1 replaced the old one instead of adding a
			// third.
			Assert.Equal(2, blast.Entities().OfType<SPSurfaceClass>().Count());
			Assert.All(again.Delaunay.DataPoints(), p => Assert.Equal(47, p.Z, 6));
			// The first undo restores the original strata 1 object. The second removes both
			// surfaces, so the first CreateStrataSurfaces was a single step.
			Assert.True(blast.UndoManager.Undo());
			Assert.Same(s1, blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA1));
			Assert.Equal(2, blast.Entities().OfType<SPSurfaceClass>().Count());
			Assert.True(blast.UndoManager.Undo());
			Assert.Null(blast.SurfaceMgr.SurfaceByID(SPSurfaceType.SURF_STRATA1));
			Assert.Empty(blast.Entities().OfType<SPSurfaceClass>());

			// Top intercept and horizon, the parts after their dialogs.
			holes[3].SetTopIntercept(2);
			Assert.Equal(new[] { 0.0, 0.0 }, holes[3].Intercepts.Take(2));
			Assert.Equal(new[] { true, true, false }, holes[3].ActualIntercepts.Take(3));
			holes[1].SetHorizon(1);
			Assert.Equal((0.0, true, 1), (holes[1].Intercepts[0], holes[1].Intercepts[1] >= 999, holes[1].DepthToHorizon(5)));
		}

		[Fact]
		public void HoleDataCommandsClearAndUndo()
		{
			var blast = Blast(2, out var holes);
			holes[0].SpecificEnergy = 5;
			holes[1].SpecificEnergy = 6;
			Select(blast, holes[0]);
			// Only the selected holes[0] is cleared; holes[1] keeps its 6.
			blast.ClearSpecificEnergy(false);
			Assert.Null(holes[0].SpecificEnergy);
			Assert.Equal(6, holes[1].SpecificEnergy);
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal(5, holes[0].SpecificEnergy);

			foreach (var h in holes)
			{
				h.UseManualIntercepts = h.ActualIntercepts[0] = true;
				h.Intercepts[0] = 3;
			}
			// This call clears the manual flag even on the unselected holes[1], but it leaves that
			// hole's depth of 3.
			blast.ClearIntercepts(true, true);
			Assert.False(holes[1].UseManualIntercepts);
			Assert.Equal(3, holes[1].Intercepts[0]);
			// With both flags false, the selected holes[0] goes back to MIN_INTERCEPT with its
			// actual flag cleared, and holes[1] keeps 3.
			blast.ClearIntercepts(false, false);
			Assert.Equal((SPHole.MIN_INTERCEPT, false, 3.0), (holes[0].Intercepts[0], holes[0].ActualIntercepts[0], holes[1].Intercepts[0]));

			holes[0].Temperature = 70;
			holes[1].Temperature = 71;
			holes[0].MeasuredLength = holes[1].MeasuredLength = 9;
			// With true, only the selected holes[0] loses its length and temperature, and holes[1]
			// keeps its length.
			blast.ClearActuals(ClearActualsOptions.MeasuredData, true);
			Assert.Equal((null, null, 9.0), (holes[0].MeasuredLength, holes[0].Temperature, holes[1].MeasuredLength));
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal((9.0, 70.0), (holes[0].MeasuredLength, holes[0].Temperature));

			// Loading data only: the actual loading goes, the measurements stay.
			holes[1].ActualLoading.AddDeck(0, HoleDeckType.Stemming).Length = 2;
			// With false, the unselected holes[1] is reached too: its actual decks drop to zero
			// while MeasuredLength stays 9.
			blast.ClearActuals(ClearActualsOptions.LoadingData, false);
			Assert.Equal(0, holes[1].ActualLoading.NumDecks);
			Assert.Equal(9, holes[1].MeasuredLength);
		}

		[Fact]
		public void BoretrakStringsSetTheMeasuredHole()
		{
			var blast = Blast(2, out var holes);
			var dev = new DeviDeviceString { _HoleID = holes[1].HoleID, _Code = "7" };
			// Device tracks are offsets from the collar: 3 east, 4 north and 10 down.
			dev._Polyline.AddRange(new[] { new T3DVector(0, 0, 0), new T3DVector(3, 4, -10) });
			blast.ImportDeviDeviceBoretrakStrings(new List<DeviDeviceString> { dev }, "Dev");
			var h = holes[1];
			Assert.Equal("Dev", h.Boretrack.DeviceName);
			// The measured length is the straight span of the track, √(9 + 16 + 100) = √125 ≈
			// 11.18 m.
			Assert.Equal(Math.Sqrt(125), h.MeasuredLength.Value, 6);
			// The angle comes from the 5 m horizontal offset, asin(5/√125), and the bearing is
			// measured from north, π/2 - atan2(4, 3).
			Assert.Equal(Math.Asin(5 / Math.Sqrt(125)), h.MeasuredAngle.Value, 6);
			Assert.Equal(Math.PI / 2 - Math.Atan2(4, 3), h.MeasuredBearing.Value, 6);
			// The collar stays at (105, 200, 50), and the toe moves by the offset to (108, 204,
			// 40).
			Assert.Equal("105, 200, 50 > 108, 204, 40", h.Coords + " > " + Round(h.ToePt));
			Assert.True(blast.UndoManager.Undo());
			Assert.False(h.HasBoretrakData());
			Assert.Null(h.MeasuredLength);
			// Undo clears the track and the measured length, and returns the toe to the design
			// position 10 m straight down.
			Assert.Equal("105, 200, 40", Round(h.ToePt));

			// Surpac strings are world points: the first becomes the collar; unknown holes are passed over.
			var sur = new DeviShotSurpacString { _HoleID = holes[0].HoleID, _Code = "3" };
			// The collar moves to the first point, and 51 - 43 = 8 m straight down gives length 8
			// and angle 0. The device name becomes DeviShot, since no name is passed.
			sur._Points.AddRange(new[] { new T3DVector(101, 201, 51), new T3DVector(101, 201, 43) });
			var stray = new DeviShotSurpacString { _HoleID = "none" };
			stray._Points.Add(new T3DVector(0, 0, 0));
			blast.ImportDeviShotSurpacBoretrakStrings(new List<DeviShotSurpacString> { sur, stray });
			Assert.Equal("101, 201, 51", holes[0].Coords.ToString());
			Assert.Equal((8.0, 0.0, "DeviShot"), (Math.Round(holes[0].MeasuredLength.Value, 6), holes[0].MeasuredAngle.Value, holes[0].Boretrack.DeviceName));
			Assert.True(blast.UndoManager.Undo());
			Assert.Equal("100, 200, 50", holes[0].Coords.ToString());
			// The string with an unknown ID added no hole.
			Assert.Equal(2, blast.Holes().Count());
		}

		// Three rows of five along a baseline; each hole gets 3 m stemming over 9 m ANFO.
		private static SPBlast LoadedBlast(out List<SPHole> holes)
		{
			var blast = new SPBlast();
			// The baseline runs 36 m along x at z 100, and each AddRow adds a row of five holes,
			// giving 15.
			var baseline = new SPBaseline(new T3DVector(1000, 2000, 100), new T3DVector(1036, 2000, 100), new BaselineDesignData { RowOffset = 3 });
			baseline.Layer = blast.LayerManager.DefaultLayer;
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 5, Length = 12, DrillDiameter = 102 };
			for (int row = 0; row < 3; row++)
				baseline.AddRow(holeData);
			var anfo = blast.Resources.GetResource("ANFO") as ExplResource;
			holes = blast.Holes().OfType<SPHole>().ToList();
			foreach (var h in holes)
			{
				// The loading diameter is taken from the hole, so the charge weight uses 102 mm.
				h.Loading.Diameter = h.Diameter;
				h.Loading.AddDeck(0, HoleDeckType.Stemming).Length = 3;
				var d = h.Loading.AddDeck(1, HoleDeckType.Charge);
				d.Explosive = anfo;
				d.Length = 9;
				h.CalcInholeTiming();
			}
			return blast;
		}

		[Fact]
		public void HoleAnalysisComesFromTheHoles()
		{
			var blast = LoadedBlast(out var holes);
			Assert.Equal(15, holes.Count);
			var h0 = holes[0];
			// The expected weight is 820 × π × 0.051² × 9 ≈ 60.3 kg. vol sums each hole's design
			// volume.
			double weight = 820 * Math.PI * 0.051 * 0.051 * 9, vol = holes.Sum(h => h.DesignHoleVolume());
			Assert.Equal(weight, h0.Loading.ExplosiveWeight, 6);
			// Powder and energy factors (ANFO 3.7 MJ/kg) of a hole and of the blast.
			Assert.Equal(weight / h0.DesignHoleVolume(), h0.DesignPowderFactor(), 9);
			Assert.Equal(weight * 3.7 / h0.DesignHoleVolume(), h0.DesignEnergyFactor(), 9);
			// The blast factors sum the same charge weight over all 15 holes against the summed
			// volume.
			Assert.Equal(15 * weight / vol, blast.GetDesignPowderFactor(), 9);
			Assert.Equal(15 * weight * 3.7 / vol, blast.GetEnergyFactor(), 9);

			// Scaled distance to the nearest charge centre (7.5 m down the first hole).
			Assert.True(blast.CalculateMSD(new T3DVector(1000, 1980, 92.5), out string id, out double msd, out double dist, out double charge));
			Assert.Equal((h0.HoleID, 20.0, weight, 20 / Math.Sqrt(weight)), (id, Math.Round(dist, 9), charge, msd));

			// Actual loading against the final design: both decks 1 m off.
			var actual = holes[2].ActualLoading;
			actual.Diameter = 102;
			actual.AddDeck(0, HoleDeckType.Stemming).Length = 4;
			var ad = actual.AddDeck(1, HoleDeckType.Charge);
			ad.Explosive = blast.Resources.GetResource("ANFO") as ExplResource;
			ad.Length = 8;
			blast.GetActualLoadingMetrics(out int outOfTolerance, out double lengthVariance, out _);
			// The 4 m stemming and 8 m charge each differ from the 3 m and 9 m design by 1 m. That
			// makes two decks out and a variance of 1 + 1 = 2.
			Assert.Equal((2, 2.0), (outOfTolerance, Math.Round(lengthVariance, 6)));
			// Decks loaded as designed are within a 10 % weight tolerance.
			blast.SPDesignData.HoleDefaults[holes[2].HoleType].UnderweightPCTolerance = 0.1;
			actual.Decks[0].Length = 3;
			ad.Length = 9;
			blast.GetActualLoadingMetrics(out outOfTolerance, out _, out double weightVariance);
			// Back at design lengths, no deck is out and the weight variance is zero.
			Assert.Equal((0, 0.0), (outOfTolerance, weightVariance));

			// Drilling accuracy of the dipped length: in band 1, short 2, long 3, no dip 4.
			blast.SPDesignData.HoleDefaults[h0.HoleType].UnderdrillTolerance = 0.3;
			blast.SPDesignData.HoleDefaults[h0.HoleType].OverdrillTolerance = 0.5;
			h0.MeasuredLength = 12.2;
			holes[1].MeasuredLength = 11;
			holes[2].MeasuredLength = 13;
			// With design length 12, 0.3 m under and 0.5 m over, 12.2 is in band, 11 is short, 13
			// is long, and holes[3] has no dip.
			blast.SetHoleExceptions(SPHoleException.DrillingAccuracy, 0, 2);
			Assert.Equal(new[] { 1, 2, 3, 4 }, holes.Take(4).Select(h => h.HoleException));

			// Exclusion zone: every collar inside, at the collars' mean height, reaching the radius.
			var zone = blast.GetExclusionZone(10, ItemSelection.All);
			Assert.All(holes, h => Assert.True(EVGeometricAlgor.Is2DPtInside(zone.Single().CoordsList, h.Coords, 1e-6)));
			// The zone sits at the collars' common height of 100, and its leftmost x is 990, 10 m
			// beyond the collar at x 1000.
			Assert.Equal((100.0, 990.0), (zone[0].CoordsList[0].Z, Math.Round(zone[0].CoordsList.Min(p => p.X))));

			// Clearance zone: closed polylines on layer 70, one undo step.
			blast.MakeClearanceZone(20, true);
			var cz = blast.Entities().OfType<PolylineClass>().Single();
			Assert.Equal((70, PolylineClassType.Closed), (cz.Layer.ID, cz.PolylineType));
			// One undo removes the whole zone, so MakeClearanceZone is one step.
			Assert.True(blast.UndoManager.Undo());
			Assert.Empty(blast.Entities().OfType<PolylineClass>());
		}

		[Fact]
		public void MarkoutProfilesInterceptsAndDrillingMetrics()
		{
			var blast = LoadedBlast(out var holes);
			var mid = holes[7];
			// GetBlastBounds(true) returns one polygon that holds every collar.
			var bounds = blast.GetBlastBounds(true).Single().CoordsList;
			Assert.All(holes, h => Assert.True(EVGeometricAlgor.Is2DPtInside(bounds, h.Coords, 1e-6)));

			// Markout of the middle hole of the staggered pattern, down the hole.
			var others = new List<SPHole> { mid };
			// The hole being measured goes first in the list it is compared against.
			others.AddRange(holes.Where(h => h != mid));
			var markout = new SPMarkoutCollection();
			mid.CalculateMarkoutDataset(others, 0, markout);
			// The markout has one row per StepDownHole over 11 m, plus one.
			Assert.Equal(11 / blast.UserSettings.StepDownHole + 1, markout.Data.Count, 6);
			var r = markout.Data[2];
			// At this row the cell is 3 × 3.5 = 10.5 m². The nearest hole is in the next row,
			// staggered by half a spacing, at √(3² + 1.75²) ≈ 3.47 m.
			Assert.Equal(new[] { 99, 10.5, 3.0, 3.0, 3.5, 3.5, Math.Round(Math.Sqrt(3 * 3 + 1.75 * 1.75), 6) },
				new[] { r.Z, r.Area, r.FBurden, r.BBurden, r.LSpace, r.RSpace, r.NearestHoleDistance }.Select(v => Math.Round(v, 6)));

			// Burdens down the front hole to a face 4 m in front at the collar, leaning out 0.1 m per metre down.
			var face = new List<T3DVector>();
			for (int x = 990; x <= 1050; x += 10)
				for (int z = 80; z <= 110; z += 10)
					face.Add(new T3DVector(x, 1997 - (110 - z) * 0.1, z));
			var front = holes[0];
			front.CalculateProfile(new EVDelaunay(face, true), false, true);
			// Six metres down (z 94) the face is at y 1995.4, which gives a burden of 4.6.
			Assert.Equal(4.6, front.BaseProfile.EditVertBurdenArray.Single(b => b.Dist == 6).Burden, 6);
			front.BaseProfile.SetMaxMinValues(out double maxBurden, out double maxDepth, out double minBurden, out double minDepth, 2, 10);
			// Between depths 2 and 10 the burden grows from 4.2 to 5.
			Assert.Equal(new[] { 5, 10, 4.2, 2 }, new[] { maxBurden, maxDepth, minBurden, minDepth }.Select(v => Math.Round(v, 6)));

			// A survey of a front-row hole with a design face gives a profile along the surveyed track.
			var design = new SPSurfaceClass(blast.LayerManager.DefaultLayer) { Delaunay = new EVDelaunay(face, true) };
			blast.AddEntity(design, false);
			blast.SurfaceMgr.RegisterSurface(SPSurfaceType.stDesign, design, blast.UndoManager);
			var trace = new DeviDeviceString { _HoleID = front.HoleID };
			// The survey drifts 1 m north over 12 m, away from the face. That adds about 0.5 m at
			// 6 m depth, so the burden is 4.6 + 0.5 ≈ 5.1.
			trace._Polyline.AddRange(new[] { new T3DVector(0, 0, 0), new T3DVector(0, 1, -12) });
			blast.ImportDeviDeviceBoretrakStrings(new List<DeviDeviceString> { trace }, "Dev");
			Assert.InRange(front.DevProfile.EditVertBurdenArray.First(b => b.Dist >= 6).Burden, 5.0, 5.2);

			// Intercepts from a strata surface 5 m below the collars.
			var pts = new List<T3DVector>();
			for (int x = 990; x <= 1050; x += 10)
				for (int y = 1980; y <= 2030; y += 10)
					pts.Add(new T3DVector(x, y, 95));
			// The strata surface goes on layer 50, the layer CreateStrataSurfaces used for strata
			// 1.
			var strata = new SPSurfaceClass(blast.LayerManager.LayerByID(50)) { Delaunay = new EVDelaunay(pts, true) };
			blast.AddEntity(strata, false);
			blast.SurfaceMgr.RegisterSurface(SPSurfaceType.SURF_STRATA1, strata, blast.UndoManager);
			Assert.True(mid.CalcIntercepts());
			// A collar at 100 over the surface at 95 gives intercept 5, and DepthToHorizon(6)
			// reports 1.
			Assert.Equal((5.0, 1), (Math.Round(mid.Intercepts[0], 6), mid.DepthToHorizon(6)));

			// A dip 4 m short is a redrill once a redrill tolerance is set; 1 m long needs backfill.
			blast.SPDesignData.HoleDefaults[mid.HoleType].RedrillTolerance = 0.5;
			blast.SPDesignData.HoleDefaults[mid.HoleType].BackfillTolerance = 0.5;
			mid.MeasuredLength = 8;
			holes[0].MeasuredLength = 13;
			blast.GetRedrillMetrics(out int redrills, out double redrillLength);
			blast.GetBackfillMetrics(out int backfills, out double backfillLength);
			// The middle hole dipped at 8 of 12 m is 4 m short, and holes[0] at 13 m is 1 m long.
			Assert.Equal((1, 4.0), (redrills, redrillLength));
			Assert.Equal((1, 1.0), (backfills, backfillLength));
		}

		[Fact]
		public void HoleHistoryRecordsChangesAndIsSavedWithTheBlast()
		{
			var blast = Blast(2, out var holes);
			var h = holes[0];
			h.MeasuredLength = 8;
			h.SpecificEnergy = 3;
			h.DepthToWaterEx = 8;
			h.Temperature = 55;
			// The first snapshot records. An identical second one is refused, and a changed
			// temperature records again.
			Assert.True(h.MakeSnapshot(HoleUpdateSource.Edited, "surveyor", null, null));
			Assert.False(h.MakeSnapshot(HoleUpdateSource.Edited, "surveyor", null, null));
			h.Temperature = 60;
			Assert.True(h.MakeSnapshot(HoleUpdateSource.Edited, "surveyor", null, null));

			string spf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".spf");
			// The blast is saved to a temporary .spf file, read into a new blast and deleted, so
			// the history must survive the file format.
			Assert.True(blast.DataFileMgr.Save(spf));
			var read = new SPBlast();
			read.DataFileMgr.Filename = spf;
			read.ReadFile(true);
			File.Delete(spf);
			// The snapshots come back in recording order: 55 first, then 60.
			var history = read.Holes().OfType<SPHole>().First().AvailableDesignLoadings().Cast<HoleParamsSnapshot>().ToList();
			Assert.Equal(2, history.Count);
			var last = history[1];
			Assert.Equal(("surveyor", 60.0, 8.0, 3.0, 2.0), (last.Username, last.Temperature.Value, last.MeasuredLength.Value, last.SpecificEnergy.Value, last.AmtWater.Value));
			// The mask flags only the temperature as changed since the earlier snapshot, plus
			// UserAssigned.
			Assert.Equal(HoleParamChangeMask.Temperature | HoleParamChangeMask.UserAssigned, last.ChangeMask);
			Assert.Equal(55, history[0].Temperature);
		}

		[Fact]
		public void HoleLogDataRangesAndDepthLookups()
		{
			var log = new HoleLogData("gamma");
			foreach (var (depth, value) in new[] { (1.0, 5.0), (2.0, 10.0), (3.0, 20.0), (4.0, -10000.0) })
				log.Data.Add(new HoleLogDataItem { Depth = depth, Value = value });
			// Percent places a reading within the range: (10 - 5)/(20 - 5) ≈ 33.33.
			log.SetRanges();
			// The -10000 reading is a sentinel: left out of the range.
			Assert.Equal((5.0, 20.0, 33.333333), (log.MinValue, log.MaxValue, Math.Round(log.Data[1].Percent, 6)));
			// GetValue interpolates: 2.25 is a quarter of the way from 10 to 20, giving 12.5.
			// Depth 0.5 comes before the first reading and gives -1, and the sentinel row at depth
			// 4 does not count toward MaxDepth 3.
			Assert.Equal((12.5, -1.0, 3.0), (log.GetValue(2.25), log.GetValue(0.5), log.MaxDepth()));
			Assert.Throws<ArgumentException>(() => log.AssignData(new object(), Galmevo.Utils.UndoManager.AssignDataType.All));
		}
	}
}
