/*
 * Renders blasts offscreen through EVOpenGLControl and checks, for each entity kind and view
 * object variant, three things: it is drawn in its colour near its position, a pick there finds
 * it, and its extents cover its points. MakeBlast builds one blast holding each entity kind, and
 * MakeView hosts a shown control on a form. AssertShown maps a world probe to pixels with
 * WorldToScreen after ZoomAll. Further tests drive the merge zone calculator's form, view and
 * context menu, and the volume tools through a ToolManager. Dispose closes the windows each test
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.Utils;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.ViewObjects;
using OpenTK;
using Xunit;

namespace Galmevo.SPCommon.Tests
{
	public class ViewTests : IDisposable
	{
		private readonly List<Form> _Forms = new List<Form>();
		/// <summary>
		/// This list is captured when xUnit constructs the class for a test, so Dispose leaves
		/// windows that were already open.
		/// </summary>
		private readonly List<Form> _OpenBefore = Application.OpenForms.OfType<Form>().ToList();

		/// <summary>Closes the windows the test opened (the views free their GL buffers).</summary>
		public void Dispose()
		{
			// Takes the forms the test made plus any opened since, less those open before, and
			// disposes each once.
			foreach (Form f in _Forms.Concat(Application.OpenForms.OfType<Form>()).Except(_OpenBefore).Distinct().ToList())
				f.Dispose();
		}

		/// <summary>
		/// Looks up a layer by the integer value of the product layer enum.
		/// </summary>
		static ILayer L(SPBlast b, CProductLayer id) => b.LayerManager.LayerByID((int)id);
		/// <summary>
		/// Points default to z 100, the height of the baseline.
		/// </summary>
		static T3DVector P(double x, double y, double z = 100) => new T3DVector(x, y, z);

		/// <summary>A blast of two rows of five holes behind a baseline, with one of every other entity kind around them.</summary>
		static SPBlast MakeBlast(out List<SPHole> holes)
		{
			var blast = new SPBlast();
			blast.SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.EBS_MODEL1;
			var baseline = new SPBaseline(P(1000, 2000), P(1036, 2000), new BaselineDesignData()) { Layer = blast.LayerManager.DefaultLayer };
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 5, Length = 12, DrillDiameter = 102, RowOffset = 3 };
			baseline.AddRow(holeData);
			baseline.AddRow(holeData);
			holes = blast.Holes().Cast<SPHole>().ToList();
			SPTie.AddTie(holes[0], holes[6], new RMISSelector("T"), SPTie.BendType.None);
			var leadin = new SPLeadin { Delay = 25, Layer = L(blast, CProductLayer.LEADIN_LAYER) };
			leadin.Link(holes[4]);
			blast.AddEntity(leadin);
			var ebs = new SPEBSLeadin { Layer = L(blast, CProductLayer.LEADIN_LAYER) };
			var logged = new SPConnectionPoint(P(1032, 2022), L(blast, CProductLayer.TIE_LAYER));
			blast.AddEntity(logged);
			ebs.Link(logged);
			blast.AddEntity(ebs);
			var link = new SPEncoderLink();
			link.Connect(holes[2], holes[8]);
			blast.AddEntity(link);
			var open = new SPEBSOpeningPoint();
			open.Coords.AssignData(P(1020, 2012));
			blast.AddEntity(open);
			var line = new SPEBSTimingLine();
			line.CoordsList.AddRange(new[] { P(1000, 2016), P(1010, 2016) });
			blast.AddEntity(line);
			blast.AddEntity(new SPSurfaceClass(L(blast, CProductLayer.SURFACE_LAYER)) { Delaunay = new EVDelaunay(new List<T3DVector> { P(1025, 1985, 95), P(1035, 1985, 95), P(1030, 1993, 96), P(1025, 1993, 95) }, false) });
			blast.AddEntity(new SPSectionClass { StartCoords = P(1000, 1990), EndCoords = P(1012, 1990), ID = "A" });
			blast.AddEntity(new SPGradePegClass(P(1015, 1985), L(blast, CProductLayer.POINT_LAYER)));
			blast.AddEntity(new SPMonitorPointClass(P(1040, 2010), L(blast, CProductLayer.MONITOR_POINT_LAYER)));
			blast.AddEntity(new SPSurveyStationClass(P(1040, 1990), L(blast, CProductLayer.POINT_LAYER)));
			blast.AddEntity(new ReferencePointClass(P(1005, 1980), L(blast, CProductLayer.POINT_LAYER)));
			// This second connection point is told apart by its y of 2010, since the EBS lead-in's
			// point at y 2022 is also an SPConnectionPoint.
			blast.AddEntity(new SPConnectionPoint(P(1030, 2010), L(blast, CProductLayer.TIE_LAYER)));
			var mesh = new EVObjectMesh { Origin = P(1040, 1975) };
			// Vertices are relative to Origin, forming a 6 m square from (1040, 1975) as two
			// triangles; the probe at (1043, 1978) falls inside it.
			mesh.Vertices = new[] { V(0, 0), V(6, 0), V(6, 6), V(0, 6) };
			mesh.Triangles = new[] { new ObjTriangle(0, 1, 2), new ObjTriangle(0, 2, 3) };
			blast.AddEntity(new EVObjectMeshClass(mesh, L(blast, CProductLayer.SURFACE_LAYER)));
			return blast;
		}

		/// <summary>
		/// Mesh vertices lie flat, with normals pointing up the z axis.
		/// </summary>
		static ObjVertex V(float x, float y) => new ObjVertex { Vertex = new Vector3(x, y, 0), Normal = Vector3.UnitZ };

		EVOpenGLControl MakeView()
		{
			var form = new Form { ClientSize = new Size(400, 300) };
			_Forms.Add(form);
			var view = new EVOpenGLControl { Size = new Size(400, 300) };
			form.Controls.Add(view);
			// The form is shown so the control has a live window before views attach and render.
			form.Show();
			return view;
		}

		/// <summary>Whether a pixel near the point (within r) has the colour.</summary>
		static bool ColourNear(Bitmap bmp, Point p, Color c, int r = 4)
		{
			// Searches a square of side 2r + 1 around the point, clipped to the bitmap. A pixel
			// matches when its red, green and blue differences sum below 60, so near colours
			// count.
			for (int x = Math.Max(0, p.X - r); x <= Math.Min(bmp.Width - 1, p.X + r); x++)
				for (int y = Math.Max(0, p.Y - r); y <= Math.Min(bmp.Height - 1, p.Y + r); y++)
				{
					Color q = bmp.GetPixel(x, y);
					if (Math.Abs(q.R - c.R) + Math.Abs(q.G - c.G) + Math.Abs(q.B - c.B) < 60)
						return true;
				}
			return false;
		}

		/// <summary>
		/// The view object's colour shows at the probe (a world point, shifted by screen pixels),
		/// a pick there finds the view object's entity, and its extents hold the entity's points.
		/// </summary>
		static void AssertShown(EVOpenGLControl view, Bitmap bmp, IViewObject vo, T3DVector probe, Color colour, int dy = 0)
		{
			string name = vo.GetType().Name;
			Point p = view.WorldToScreen(probe);
			// dy moves the probe down the screen; the lead-in checks use 12 pixels.
			p.Y += dy;
			Assert.True(ColourNear(bmp, p, colour), name + " not drawn in " + colour.Name + " at " + p);
			// The pick runs at the same pixel and must return a view object for the same entity.
			Assert.True(view.TestPickObject(p.X, p.Y, out object picked, out BaseGrip grip, false), name + " not picked");
			Assert.Same(vo.Entity, (picked as IViewObject)?.Entity);
			var ext = new T3DRectPrism();
			vo.GetExtents(ext);
			// Extents are checked in x and y only, with 1e-6 slack.
			foreach (T3DVector v in vo.Entity.GetExtentPoints())
				Assert.True(ext.MinX <= v.X + 1e-6 && ext.MaxX >= v.X - 1e-6 && ext.MinY <= v.Y + 1e-6 && ext.MaxY >= v.Y - 1e-6, name + " extents miss " + v);
		}

		[Fact]
		public void EveryBlastEntityDrawsPicksAndReportsExtents()
		{
			SPBlast blast = MakeBlast(out List<SPHole> holes);
			EVOpenGLControl view = MakeView();
			blast.AttachView(view);
			// ZoomAll fits every entity into the 400 × 300 view before rendering, so each probe
			// lands on screen.
			view.ZoomAll();
			var objects = blast.ViewObjects(view).ToList();
			// Of returns the first view object whose entity is of type T and passes the filter.
			IViewObject Of<T>(Func<T, bool> which = null) => objects.First(o => o.Entity is T t && (which == null || which(t)));
			using (Bitmap bmp = view.RenderToBitmap())
			{
				var holeVo = Of<SPHole>(h => h == holes[0]);
				Assert.IsType<SPHoleViewObj>(holeVo);
				AssertShown(view, bmp, holeVo, holes[0].Coords, Color.Black);
				// The row is probed at y 2003, the 3 m RowOffset from the baseline at y 2000.
				AssertShown(view, bmp, Of<SPRow>(r => r.Holes.Contains(holes[0])), P(1025, 2003), Color.DeepSkyBlue);
				AssertShown(view, bmp, Of<SPBaseline>(), P(1025, 2000), Color.Black);
				// Ties and encoder links are probed at the midpoint between the holes they join.
				AssertShown(view, bmp, Of<SPTie>(), T3DVector.FindIntermediate(holes[0].Coords, holes[6].Coords, 0.5), Color.Black);
				AssertShown(view, bmp, Of<SPEncoderLink>(), T3DVector.FindIntermediate(holes[2].Coords, holes[8].Coords, 0.5), Color.Black);
				AssertShown(view, bmp, Of<SPLeadin>(), holes[4].Coords, Color.DarkOrange, 12);
				AssertShown(view, bmp, Of<SPEBSLeadin>(), P(1032, 2022), Color.Blue, 12);
				AssertShown(view, bmp, Of<SPEBSOpeningPoint>(), P(1021, 2012), Color.Magenta);
				AssertShown(view, bmp, Of<SPEBSTimingLine>(), P(1003, 2016), Color.DarkOrange);
				AssertShown(view, bmp, Of<SPSurfaceClass>(), P(1030, 1985, 95), Color.Gray);
				AssertShown(view, bmp, Of<SPSectionClass>(), P(1006, 1990), Color.Black);
				AssertShown(view, bmp, Of<SPGradePegClass>(), P(1015, 1985), Color.Navy);
				AssertShown(view, bmp, Of<SPMonitorPointClass>(), P(1040, 2010), Color.Teal);
				AssertShown(view, bmp, Of<SPSurveyStationClass>(), P(1040, 1990), Color.Navy);
				AssertShown(view, bmp, Of<ReferencePointClass>(), P(1005, 1980), Color.Navy);
				AssertShown(view, bmp, Of<SPConnectionPoint>(c => c.Coords.Y == 2010), P(1030, 2010), Color.Red);
				AssertShown(view, bmp, Of<EVObjectMeshClass>(), P(1043, 1978), Color.Gray);
			}
		}

		[Fact]
		public void HoleViewVariantsHeatmapMeshAndSummaryBlockDraw()
		{
			SPBlast blast = MakeBlast(out List<SPHole> holes);
			// Position 1 puts the summary block at top centre, checked at (200, 12) in the
			// 400-pixel-wide view.
			blast.UserSettings.SummaryBlockPosition = 1;
			EVOpenGLControl view = MakeView();
			blast.AttachView(view);
			view.ZoomAll();
			SPHole hole = holes[0];
			var collar = new Set<SPHoleVisibilityType> { SPHoleVisibilityType.HoleCollar };
			var surface = blast.Entities().OfType<SPSurfaceClass>().First();
			surface.DisplayMode = SPSurfaceDisplayMode.ElevationHeatmap;
			var mesh = blast.Entities().OfType<EVObjectMeshClass>().First();
			var cases = new List<Tuple<IViewObject, T3DVector, Color>>
			{
				Tuple.Create<IViewObject, T3DVector, Color>(new SPSimpleHoleViewObj(hole, view, collar), hole.Coords, Color.Black),
				Tuple.Create<IViewObject, T3DVector, Color>(new SPTimingHoleViewObj(hole, view, collar), hole.Coords, Color.Black),
				Tuple.Create<IViewObject, T3DVector, Color>(new SPFragmentationHoleViewObj(hole, view, false, true, true, SPFragmentationHoleViewObj.DrawElements.All, Color.Red), hole.Coords, Color.Black),
				// The heatmap is red at the highest corner of the surface.
				Tuple.Create<IViewObject, T3DVector, Color>(new SPSurfaceViewObject(surface, view), P(1030, 1992, 96), Color.Red),
				Tuple.Create<IViewObject, T3DVector, Color>(new SPObjectMeshViewObject(mesh, view), P(1043, 1978), Color.Gray),
			};
			var block = new SPSummaryBlock(blast);
			// AfterRender draws the block on top of every render in the loop below.
			view.AfterRender += v => block.Draw(v);
			foreach (var c in cases)
			{
				// Each case renders alone because the delegate that lists view objects is
				// replaced.
				view.GetViewObjectsDelegate = v => new[] { c.Item1 };
				using (Bitmap bmp = view.RenderToBitmap())
				{
					AssertShown(view, bmp, c.Item1, c.Item2, c.Item3);
					// The summary block sits at the top centre on its cornsilk panel.
					Assert.True(ColourNear(bmp, new Point(200, 12), Color.Cornsilk));
				}
			}

			// In a section looking north the section hole view draws the hole down to its toe.
			view.GetViewObjectsDelegate = v => new[] { new SPSectionHoleViewObj(hole, v, blast.Entities().OfType<SPSectionClass>().First(), true, true) };
			view.RotateView(0, Math.PI / 2);
			view.ZoomAll();
			using (Bitmap bmp = view.RenderToBitmap())
			{
				// The probe is halfway between collar and toe, so the hole must be drawn along its
				// length in the section.
				AssertShown(view, bmp, view.GetViewObjectsDelegate(view).First(), T3DVector.FindIntermediate(hole.Coords, hole.ToePt, 0.5), Color.DarkGray);
			}
		}

		[Fact]
		public void MergeZoneRelaxesTheFreeHoleAndColoursTheCells()
		{
			var owner = new Galmevo.SPCommon.MergeZone.MergeZoneEntityOwner();
			ILayer layer = owner.LayerManager.LayerByID(Galmevo.SPCommon.MergeZone.MergeZoneEntityOwner.LAYER_HOLETRACK_DATA);
			var form = new Galmevo.SPCommon.MergeZone.frmMergeZoneCalculator(owner);
			form.Show();
			// Searches the control tree depth first for the first control that matches f.
			Control Find(Control c, Func<Control, bool> f) => f(c) ? c : c.Controls.Cast<Control>().Select(x => Find(x, f)).FirstOrDefault(x => x != null);
			// Without holes the calculator refuses.
			((Button)Find(form, c => c is Button && c.Text == "Calculate")).PerformClick();
			// The results box is found as the only read-only multiline text box in the search.
			Assert.Equal(Properties.StrResources.stMergeZoneNoHoles, Find(form, c => c is TextBoxBase tb && tb.ReadOnly && tb.Multiline).Text);

			// A free hole inside a hexagon of locked holes, inside a second locked hexagon.
			var holes = new List<Galmevo.SPCommon.MergeZone.SPMergeZoneHole>();
			void Add(double x, double y, bool locked)
			{
				var h = new Galmevo.SPCommon.MergeZone.SPMergeZoneHole(P(x, y, 0), layer);
				h.SetLock(locked);
				owner.AddEntity(h);
				holes.Add(h);
			}
			// holes[0] is the free hole at (1.5, 1). Holes then alternate between inner (radius 4,
			// at 0°, 60° and so on) and outer (radius 8, turned 30°), so holes[1] is at (4, 0) and
			// holes[2] is the first outer hole.
			Add(1.5, 1, false);
			for (int k = 0; k < 6; k++)
			{
				Add(4 * Math.Cos(k * Math.PI / 3), 4 * Math.Sin(k * Math.PI / 3), true);
				Add(8 * Math.Cos((k + 0.5) * Math.PI / 3), 8 * Math.Sin((k + 0.5) * Math.PI / 3), true);
			}
			((Button)Find(form, c => c is Button && c.Text == "Calculate")).PerformClick();
			string results = Find(form, c => c is TextBoxBase tb && tb.ReadOnly && tb.Multiline).Text;

			// The free hole settles at the middle of its neighbours; the locked ones stay put.
			var free = holes[0];
			// Relaxation brings the free hole within 0.2 m of the origin, the centre of its six
			// locked neighbours.
			Assert.True(T3DVector.Distance3D(free.Coords, P(0, 0, 0)) < 0.2, "free hole at " + free.Coords);
			Assert.Equal(P(4, 0, 0).ToString(), holes[1].Coords.ToString());
			// The inner cells are closed: the free hole's is the hexagon of apothem 2 (13.86 m2), the
			// smallest (red); the outer hexagon's cells are open and get no area or colour.
			var inner = holes.Where(h => h.VoronoiArea > 0).ToList();
			// Seven cells have an area: the free hole's and those of the six inner holes, which
			// the outer ring closes.
			Assert.Equal(7, inner.Count);
			Assert.InRange(free.VoronoiArea, 13.4, 14.3);
			Assert.Equal(0, holes[2].VoronoiArea);
			Assert.Equal(Color.Empty, holes[2].VoronoiColor);
			// Colours run from red at the smallest area to blue at the largest.
			Assert.Equal(Color.Red.ToArgb(), free.VoronoiColor.ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), inner.OrderBy(h => h.VoronoiArea).Last().VoronoiColor.ToArgb());
			Assert.Contains(free.VoronoiArea.ToString("f3"), results);

			// The view draws each cell half see-through in its colour, and the hole picks.
			EVOpenGLControl view = MakeView();
			owner.AttachView(view);
			view.ZoomAll();
			using (Bitmap bmp = view.RenderToBitmap())
			{
				// Red drawn at half opacity gives (255, 128, 128) within one pixel of (1.2, 0).
				Assert.True(ColourNear(bmp, view.WorldToScreen(P(1.2, 0, 0)), Color.FromArgb(255, 128, 128), 1));
				AssertShown(view, bmp, owner.ViewObjects(view).First(v => v.Entity == free), free.Coords, Color.Green);
			}

			// The menu's lock item locks the selected hole, not its layer.
			var manager = new ToolManager { EntityOwner = owner, ContextMenu = new DevExpress.XtraBars.PopupMenu() };
			// The select tool's type is not public, so it is created by reflection with its
			// non-public constructor allowed.
			var tool = (EVTool)Activator.CreateInstance(typeof(SPBlast).Assembly.GetType("Galmevo.SPCommon.MergeZone.SPMergeZoneSelectTool"), true);
			manager.AddTool(tool);
			manager.CurrentTool = tool;
			owner.SelectNone(false);
			free.Selected = true;
			manager.ShowContextMenu();
			var item = manager.ContextMenu.LinksPersistInfo.Select(l => l.Item).Single(i => i.Caption.StartsWith("Lock"));
			((List<ToolStripItem>)typeof(DevExpress.XtraBars.BarItem).GetField("_Links", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(item)).First().PerformClick();
			Assert.True(free.IsLocked);
			Assert.False(layer.Locked);
			form.Close();
		}

		[Fact]
		public void VolumeToolsOpenTheirWindowOnTheSelection()
		{
			var blast = new SPBlast();
			var baseline = new SPBaseline(P(1000, 2000), P(1036, 2000), new BaselineDesignData()) { Layer = blast.LayerManager.DefaultLayer };
			blast.AddEntity(baseline, false);
			var holeData = new HoleDesignData { Burden = 3, Spacing = 3.5, NHoles = 5, Length = 12, DrillDiameter = 102, RowOffset = 3 };
			for (int r = 0; r < 3; r++)
				baseline.AddRow(holeData);
			List<SPHole> holes = blast.Holes().Cast<SPHole>().ToList();
			EVOpenGLControl view = MakeView();
			blast.AttachView(view);
			view.ZoomAll();
			// The manager ties the tools to the blast and view. It is registered with the shared
			// notification manager, and the finally block always unregisters it.
			var manager = new ToolManager { EntityOwner = blast, EditView = view };
			view.ToolManager = manager;
			Adapa.WinForms.NotificationMgr.RegisterObserver(manager);
			try
			{
				var tool = new SPVolumeTool();
				manager.AddTool(tool);
				manager.CurrentTool = tool;
				// Making the volume tool current opened exactly one wizard window.
				var window = Application.OpenForms.OfType<Galmevo.SPCommon.Forms.frmVolumeWizard>().Single();
				string Row(Form f, int i) => string.Join(" ", f.Controls.OfType<ListView>().Single().Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));
				Assert.True(window.Visible);
				// With nothing selected the window counts every hole; a click on a hole narrows it to that one.
				Assert.Equal("Holes 15", Row(window, 0));
				// A left press and release at the hole's screen position, with no movement,
				// selects that hole.
				Point p = view.WorldToScreen(holes[7].Coords);
				tool.MouseDown(view, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
				tool.MouseUp(view, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
				Assert.True(holes[7].Selected);
				// Its cell is burden x spacing (10.5 m2), 11 m to grade and 12 m to the toe.
				Assert.Equal("Holes 1", Row(window, 0));
				// The cell of 3 × 3.5 = 10.5 m² gives 10.5 × 11 = 115.5 m³ to grade and 10.5 × 12
				// = 126 m³ to the toe.
				Assert.Equal("Design volume to grade 115.5 m³", Row(window, 1));
				Assert.Equal("Design volume to toe 126.0 m³", Row(window, 2));
				// The overview tool hides that window and opens its own on the whole blast.
#pragma warning disable CS0612 // the overview tool is marked obsolete but still offered
				var overview = new SPVolumeOverviewTool();
#pragma warning restore CS0612
				manager.AddTool(overview);
				manager.CurrentTool = overview;
				// Switching tools hides the wizard instead of closing it, while the overview opens
				// a window that lists all 15 holes.
				Assert.False(window.Visible);
				var all = Application.OpenForms.OfType<Galmevo.SPCommon.Forms.frmVolumeOverview>().Single();
				Assert.True(all.Visible);
				Assert.Equal("Holes 15", Row(all, 0));
				// Leaving the overview tool closes its window.
				manager.CurrentTool = tool;
				Assert.Empty(Application.OpenForms.OfType<Galmevo.SPCommon.Forms.frmVolumeOverview>());
			}
			finally
			{
				Adapa.WinForms.NotificationMgr.UnRegisterObserver(manager);
			}
		}
	}
}
