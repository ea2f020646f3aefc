/*
 * Adds surface-geometry commands and report-data builders to the blast document class. Each user
 * command reads the current selection and shows a message box if the selection does not fit. It
 * then asks for a target layer, and sometimes an angle, and computes points against a surface's
 * triangulation or a surface from the surface manager. Any result is added as a new point or
 * polyline inside an undo transaction, and the views are refreshed. ProjectPolyOntoSurface is a
 * helper shared with the bench layout command, and AdjustHoleIncrements edits hole loading times
 * in place under one transaction. The report methods fill the report header field and append
 * rendered plan images to a list supplied by the caller.
 */
using System;
using System.Collections.Generic;

using C5;
using Galmevo.EVLibrary;
using EV = Galmevo.EVLibrary;
using Galmevo.WinForms;
using Adapa.WinForms;
using Galmevo.SPCommon.Forms;
using Galmevo.SPReporting.Classes;
using Galmevo.SPReporting;
using Galmevo.Utils;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using Adapa.Utils;
using Adapa.Utils.IO;
using System.Drawing;
using System.IO;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Classes;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using DevExpress.XtraGrid.Views.Grid;
using OpenTK.Audio.OpenAL;
using Galmevo.SPCommon.Vibration;
using System.Linq;

namespace Galmevo.SPCommon
{
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
    {
        #region User Interactions

        /// <summary>
        /// Intersects a selected single-segment line with a selected surface and places a point at
        /// the hit on a layer the user picks. If several surfaces or polylines are selected, the
        /// last of each in selection order is used.
        /// </summary>
        public void CreateLineSurfaceIntercept()
        {
            SPSurfaceClass surface = null;
            EV.PolylineClass polyline = null;

            foreach (BaseEntity entity in base.Selected())
            {
                if (entity is SPSurfaceClass)
                {
                    surface = (entity as SPSurfaceClass);
                }
                else if (entity is EV.PolylineClass)
                {
                    polyline = (entity as EV.PolylineClass);
                }
            }

            // Both a surface and a polyline must be in the selection; otherwise nothing is
            // created.
            if (surface == null || polyline == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stLineSurfaceInterceptNoneSelected);
                return;
            }

            // Only a one-segment line is accepted, since only the first two vertices define the
            // ray; a polyline with three or more vertices is rejected here.
            if (polyline.CoordsList.Count > 2)
            {
                XtraMessageBox.Show(Properties.StrResources.stLineSurfaceInterceptSingleSegmentLine);
                return;
            }

            // The vector runs from vertex 0 toward vertex 1, which gives the direction along which
            // the surface intercept is searched.
            EV.PolarVector vector = new EV.PolarVector();
            vector.AssignStart(polyline.CoordsList[0]);
            vector.AssignEnd(polyline.CoordsList[1]);

            EV.T3DVector intersection;
            int index = 0;
            // Success is judged by whether intersection is non-null, not by a return value; index
            // is a working value passed by reference and starts at zero.
            surface.Delaunay.FindLineIntercept(vector, false, out intersection, ref index);
            if (intersection != null)
            {
                EV.ILayer newLayer;
                // The layer dialog runs only after a hit is found, so cancelling it leaves the
                // document untouched. Layer group 1 is the group offered.
                if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stLineSurfaceInterceptNewLayer, LayerManager as EV.BaseLayerManager,
                    (LayerManager as EV.BaseLayerManager).GroupByID(1), LayerManager.DefaultLayer, true, out newLayer))
                    return;

                // Adding the entity and marking it for add-undo inside one transaction makes the
                // new point a single undoable step; the transaction is committed before the views
                // refresh.
                base.UndoManager.BeginTransaction(Properties.StrResources.stLineSurfaceInterceptUndo);
                EV.PointClass point = new EV.PointClass();
                point.Coords.AssignData(intersection);
                point.Layer = newLayer;
                AddEntity(point, false);
                base.UndoManager.MarkForAddUndo(point);
                point.InvalidateDisplay();
                base.UndoManager.CommitTransaction();
            }
            else
            {
                XtraMessageBox.Show(Properties.StrResources.stLineSurfaceInterceptNoIntersection);
            }
            // Views are refreshed on both the success path and the no-intersection path.
            RefreshViews(false);
        }

        /// <summary>
        /// Finds where a plane through a selected grade peg cuts a selected surface and stores the
        /// cut as an open polyline. As in the line command, the last selected surface and the last
        /// selected grade peg are used.
        /// </summary>
        public void FindIntersectionGradePegWithSurface()
        {
            SPSurfaceClass surface = null;
            SPGradePegClass gradePeg = null;

            foreach (BaseEntity entity in base.Selected())
            {
                if (entity is SPSurfaceClass)
                {
                    surface = (entity as SPSurfaceClass);
                }
                else if (entity is SPGradePegClass)
                {
                    gradePeg = (entity as SPGradePegClass);
                }
            }

            if (surface == null || gradePeg == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stGradePegSurfaceInterceptNoneSelected);
                return;
            }

            EV.ILayer newLayer;
            // Here the layer is chosen before any geometry is computed, so a cancel exits with no
            // work done.
            if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stGradePegSurfaceInterceptNewLayer, LayerManager as EV.BaseLayerManager,
                (LayerManager as EV.BaseLayerManager).GroupByID(1), LayerManager.DefaultLayer, true, out newLayer))
                return;

            EV.PolarVector vector = new EV.PolarVector();
            vector.AssignStart(gradePeg.Coords);
            // A peg with zero dip ignores its bearing and uses the angles (0, 0) instead;
            // otherwise the peg's own bearing and dip orient the vector, which starts at the peg
            // coordinates.
            if (gradePeg.Dip == 0.0)
                vector.AssignFromAngles(0.0, 0.0, 1.0);
            else
                vector.AssignFromAngles(gradePeg.Bearing, gradePeg.Dip, 1.0);

            List<EV.T3DVector> intersectionList;
            // The call must return 0 and yield at least one point; either failure shows the same
            // no-intersection message. The points are added in the order they are returned.
            if (surface.Delaunay.FindPlaneIntercept(vector, out intersectionList) == 0 && intersectionList.Count > 0)
            {
                base.UndoManager.BeginTransaction(Properties.StrResources.stIntersectionSurfaceGradePoint);
                EV.PolylineClass polylineIntersection = new EV.PolylineClass(EV.PolylineClassType.OPEN);
                polylineIntersection.CoordsList.AddRange(intersectionList);
                polylineIntersection.Layer = newLayer;
                AddEntity(polylineIntersection, false);
                base.UndoManager.MarkForAddUndo(polylineIntersection);
                polylineIntersection.InvalidateDisplay();
                base.UndoManager.CommitTransaction();
            }
            else
            {
                XtraMessageBox.Show(Properties.StrResources.stGradePegSurfaceInterceptNoIntersection);
            }
            RefreshViews(false);
        }

        /// <summary>
        /// Intersects two selected surfaces and stores the intersection as an open polyline;
        /// newAlgorithm is passed straight to CreateIntersection. The first selected surface
        /// becomes surface1 and every later one overwrites surface2, so with three selected the
        /// first and the last are used.
        /// </summary>
        public void FindInterceptTwoSurfaces(bool newAlgorithm)
        {
            SPSurfaceClass surface1 = null;
            SPSurfaceClass surface2 = null;

            foreach (BaseEntity entity in base.Selected())
            {
                if (entity is SPSurfaceClass)
                {
                    if (surface1 == null)
                    {
                        surface1 = (entity as SPSurfaceClass);
                    }
                    else
                    {
                        surface2 = (entity as SPSurfaceClass);
                    }
                }
            }

            if (surface1 == null || surface2 == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stInterceptTwoSurfacesNoneSelected);
                return;
            }

            // A surface whose triangulation is the rotated kind is refused, whichever operand it
            // is.
            if (surface1.Delaunay is EV.EVRotatedDelaunay || surface2.Delaunay is EV.EVRotatedDelaunay)
            {
                XtraMessageBox.Show(Properties.StrResources.stInterceptTwoSurfacesRotatedSurfaces);
                return;
            }

            EV.ILayer newLayer;
            if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stInterceptTwoSurfacesNewLayer, LayerManager as EV.BaseLayerManager,
                (LayerManager as EV.BaseLayerManager).GroupByID(1), LayerManager.DefaultLayer, true, out newLayer))
                return;

            int result;
            List<EV.T3DVector> intersectionList;
            // A marquee progress form with no cancel button is shown while CreateIntersection runs
            // synchronously; the using block closes the form as soon as the call returns, before
            // any message box appears.
            using (frmProgressBar form1 = new frmProgressBar())
            {
                form1.IsMarquee = true;
                form1.CanCancel = false;
                form1.Show(AppUtils.MainForm);
                result = surface1.Delaunay.CreateIntersection(surface2.Delaunay, out intersectionList, newAlgorithm);
            }

            // Success needs a zero result and a non-empty list; a null list is treated as failure
            // even when result is 0.
            if (result == 0 && intersectionList != null && intersectionList.Count > 0)
            {
                base.UndoManager.BeginTransaction(Properties.StrResources.stInterceptTwoSurfacesUndo);
                EV.PolylineClass polylineIntersection = new EV.PolylineClass(EV.PolylineClassType.OPEN);
                polylineIntersection.CoordsList.AddRange(intersectionList);
                polylineIntersection.Layer = newLayer;
                AddEntity(polylineIntersection, false);
                base.UndoManager.MarkForAddUndo(polylineIntersection);
                polylineIntersection.InvalidateDisplay();
                base.UndoManager.CommitTransaction();
            }
            else
            {
                string error;
                // An empty list is checked first, so it wins over any result code: result -2 with
                // an empty list shows Error1. Codes -1 to -4 each have their own message, and
                // anything else, such as 0 with a null list or -5, falls through to Error6.
                if (intersectionList != null && intersectionList.Count == 0)
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError1;
                }
                else if (result == -1)
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError2;
                }
                else if (result == -2)
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError3;
                }
                else if (result == -3)
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError4;
                }
                else if (result == -4)
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError5;
                }
                else
                {
                    error = Properties.StrResources.stInterceptTwoSurfacesError6;
                }

                XtraMessageBox.Show(error);
            }
            RefreshViews(false);
        }

        /// <summary>
        /// Intersects one user-chosen base surface with every other selected surface and creates
        /// one polyline per successful pair. The list keeps the selection order, and that order is
        /// what the picker shows.
        /// </summary>
        public void FindInterceptMultipleSurfaces()
        {
            var surfaces = Selected().OfType<SPSurfaceClass>().ToList();
            // At least two surfaces are needed; the messages of the two-surface command are reused
            // for these checks.
            if (surfaces.Count < 2)
            {
                XtraMessageBox.Show(Properties.StrResources.stInterceptTwoSurfacesNoneSelected);
                return;
            }

            if (surfaces.Any(x => x.Delaunay is EV.EVRotatedDelaunay))
            {
                XtraMessageBox.Show(Properties.StrResources.stInterceptTwoSurfacesRotatedSurfaces);
                return;
            }

            EV.ILayer newLayer;
            if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stInterceptTwoSurfacesNewLayer, LayerManager as EV.BaseLayerManager,
                (LayerManager as EV.BaseLayerManager).GroupByID(1), LayerManager.DefaultLayer, true, out newLayer))
            {
                return;
            }

            // The list picker returns indices into the surfaces array; only the first index is
            // used, and it selects the base surface.
            if (!frmListBoxInput.Execute(AppUtils.MainForm, Properties.StrResources.stInterceptTwoSurfacesCaption, surfaces.ToArray(), true, false, out var indices, Properties.StrResources.stInterceptTwoSurfacesPrompt))
            {
                return;
            }  

            using (frmProgressBar progress = new frmProgressBar())
            {
                progress.IsMarquee = true;
                progress.CanCancel = false;
                progress.Show(AppUtils.MainForm);

                var currentSurface = surfaces[indices[0]];

                // With n surfaces selected, n-1 intersections are attempted, always with the new
                // algorithm. Each success is its own undo transaction, so undo removes one
                // polyline at a time. A failing pair shows its message while the progress form
                // stays open, and the loop then continues with the next surface.
                foreach (var sur in surfaces)
                {
                    // Reference comparison skips only the base surface itself.
                    if (sur != currentSurface)
                    {
                        var result = currentSurface.Delaunay.CreateIntersection(sur.Delaunay, out var intersectionList, true);
                        // The null-conditional count makes a null list compare false, so that case
                        // lands in the error branch, which uses the same message mapping as the
                        // two-surface command.
                        if (result == 0 && intersectionList?.Count > 0)
                        {
                            base.UndoManager.BeginTransaction(Properties.StrResources.stInterceptTwoSurfacesUndo);
                            var polylineIntersection = new EV.PolylineClass(EV.PolylineClassType.OPEN);
                            polylineIntersection.CoordsList.AddRange(intersectionList);
                            polylineIntersection.Layer = newLayer;
                            AddEntity(polylineIntersection, false);
                            base.UndoManager.MarkForAddUndo(polylineIntersection);
                            polylineIntersection.InvalidateDisplay();
                            base.UndoManager.CommitTransaction();
                        }
                        else
                        {
                            string error;
                            if (intersectionList != null && intersectionList.Count == 0)
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError1;
                            }
                            else if (result == -1)
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError2;
                            }
                            else if (result == -2)
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError3;
                            }
                            else if (result == -3)
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError4;
                            }
                            else if (result == -4)
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError5;
                            }
                            else
                            {
                                error = Properties.StrResources.stInterceptTwoSurfacesError6;
                            }

                            XtraMessageBox.Show(error);
                        }
                    }
                }
            }

            RefreshViews(false);
        }

        /// <summary>
        /// Shifts the in-hole timing of loaded decks for all holes or only the selected ones, using
        /// increments the user confirms in a dialog. The dialog seeds its two values from design
        /// data and may change both, and it also returns the all-holes choice.
        /// </summary>
        public void AdjustHoleIncrements()
        {
            double intraDeckIncrement = SPDesignData.EBSInterDeckDelay;
            double interDeckIncrement = SPDesignData.EBSIntraDeckDelay;
            bool allHoles = false;

            if (frmAdjustEBSIncrements.Execute(AppUtils.MainForm, out allHoles, ref intraDeckIncrement, ref interDeckIncrement))
            {
                // The sign of each adjustment follows the configured firing method: the VOD method
                // adds the increment, the industrial method subtracts it, and any other method
                // applies zero. For example, an increment of 5 gives +5, -5 or 0 respectively.
                double intraAdjustment = 0.0;
                if (BlastContext.Context.SPDesignData.EBSInterDeckMethod == DelayFiringMethod.DELAY_EBS_VOD)
                    intraAdjustment = intraDeckIncrement;
                else if (BlastContext.Context.SPDesignData.EBSInterDeckMethod == DelayFiringMethod.DELAY_EBS_INDUSTRIAL)
                    intraAdjustment = -intraDeckIncrement;

                double interAdjustment = 0.0;
                if (BlastContext.Context.SPDesignData.EBSIntraDeckMethod == DelayFiringMethod.DELAY_EBS_VOD)
                    interAdjustment = interDeckIncrement;
                else if (BlastContext.Context.SPDesignData.EBSIntraDeckMethod == DelayFiringMethod.DELAY_EBS_INDUSTRIAL)
                    interAdjustment = -interDeckIncrement;

                base.UndoManager.BeginTransaction(Properties.StrResources.stAdjustIncrements);

                // Only SPHole nodes are touched; other node types in _Nodes are skipped.
                foreach (BaseNode node in _Nodes)
                {
                    if (node is SPHole)
                    {
                        if (allHoles || node.Selected)
                        {
                            SPHole hole = (node as SPHole);
                            // The node is marked for edit undo before its loading is changed, so
                            // undo can restore the earlier times.
                            base.UndoManager.MarkForEditUndo(node);
                            // SetEBSTimes works from the hole's programmed time plus the two
                            // signed adjustments; the in-hole timing is then recalculated from the
                            // updated loading.
                            hole.Loading.SetEBSTimes(hole.ProgramTime, false, intraAdjustment, interAdjustment);
                            hole.Invalidate(UndoOperation.UndoOperationType.Edit);
                            hole.CalcInholeTiming();
                        }
                    }
                }

                base.UndoManager.CommitTransaction();
                // After the loop the timing of the whole blast is invalidated and the document is
                // marked dirty, so dependent timing is recomputed once rather than once per hole.
                base.Invalidate(SPInvalidationSet.INVLD_TIMING);
                base.IsDirty = true;
                RefreshViews(false);
            }
        }

        /// <summary>
        /// Casts a ray from every vertex of poly onto the main surface, then follows the surface
        /// between consecutive hits to build an open polyline. The ray direction comes from the
        /// first segment of line, and the result takes line's layer. Null is returned when the
        /// surface is missing, when the angle prompt is cancelled or when the result is unusable.
        /// </summary>
        private EV.PolylineClass ProjectPolyOntoSurface(EV.PolylineClass line, EV.PolylineClass poly)
        {
            EV.ISurface surface = SurfaceMgr.SurfaceByID(SPSurfaceType.SURFACE);
            if (surface == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stBenchLayoutPolylineNoBenchSurface);
                return null;
            }

            double holeAngle = 0.0;
            // holeAngle starts at zero on each call and is entered in external units; it is
            // converted to internal angle units before use.
            if (!frmDoubleInput.Execute(AppUtils.MainForm, Properties.StrResources.stBenchLayoutPolylineEnterHoleAngle, "HOLE_ANGLE", ref holeAngle))
                return null;

            EV.PolarVector vector = new EV.PolarVector();
            vector.AssignStart(line.CoordsList[0]);
            vector.AssignEnd(line.CoordsList[1]);
            // Adding 270 degrees to the horizontal angle of the line's first segment turns the ray
            // sideways from the line. The same direction is reused for every vertex; only the
            // start point changes.
            double angle = vector.HorzAngle() + FastMath._270_DEG;
            vector.AssignFromAngles(angle, UnitsMgr.ConvertExternal(holeAngle, UnitType.ANGLE), 1.0);

            List<EV.T3DVector> listIntersections = new List<EV.T3DVector>();
            List<EV.T3DVector> listLineSegments = new List<EV.T3DVector>();
            // index is shared by reference across all intercept calls, so whatever the surface
            // leaves in it after one vertex is the value the next vertex starts with.
            int index = 0;
            foreach (EV.T3DVector vertex in poly.CoordsList)
            {
                vector.AssignStart(vertex);
                // A vertex whose intercept throws or returns non-zero adds no point, so the result
                // can have fewer hits than poly has vertices.
                try
                {
                    EV.T3DVector intersection;
                    if (surface.FindLineIntercept(vector, false, out intersection, ref index) == 0)
                    {
                        listIntersections.Add(intersection);
                    }
                }
                catch (Exception) { }
            }

            // Each pair of consecutive hits is joined along the surface, so k hits give k-1
            // segments; fewer than two hits give no segments and therefore null.
            for (int i = 0; i < listIntersections.Count - 1; i++)
            {
                EV.T3DVector start = listIntersections[i];
                EV.T3DVector end = listIntersections[i + 1];
                List<EV.T3DVector> lineSegment;
                surface.CreateSegment(start, end, out lineSegment);
                listLineSegments.AddRange(lineSegment);
            }

            // The result is used only when it has between 1 and 15999 points; 16000 or more points
            // gives null.
            if (listLineSegments.Count > 0 && listLineSegments.Count < 16000)
            {
                EV.PolylineClass polyline = new EV.PolylineClass(EV.PolylineClassType.OPEN);
                polyline.CoordsList.AddRange(listLineSegments);
                polyline.Layer = line.Layer;
                return polyline;
            }

            return null;
        }

        /// <summary>
        /// Builds a bench layout in two steps. It first lays the first segment of the selected
        /// polyline over the bench surface, then projects that line onto the main surface as a hole
        /// polyline. Both new polylines are added in one undo transaction.
        /// </summary>
        public void CreateSurfaceBenchLayoutPolyline()
        {
            EV.PolylineClass polyline = null;
            foreach (BaseEntity entity in base.Selected())
            {
                if (entity is EV.PolylineClass)
                {
                    polyline = (entity as EV.PolylineClass);
                }
            }

            // The bench surface and the main surface are looked up separately; only the bench
            // surface is checked here, and the helper checks the main one.
            EV.ISurface surface = SurfaceMgr.SurfaceByID(SPSurfaceType.BENCH);
            if (surface == null || polyline == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stBenchLayoutPolylineNoneSelected);
                return;
            }

            EV.ILayer newLayer;
            // Layer group 3 is offered here, whereas the intercept commands offer group 1.
            if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stInterceptTwoSurfacesNewLayer, LayerManager as EV.BaseLayerManager, (LayerManager as EV.BaseLayerManager).GroupByID(3), LayerManager.DefaultLayer, true, out newLayer))
                return;

            List<EV.T3DVector> intersections;
            // Only vertices 0 and 1 of the selected polyline are used.
            surface.CreateSegment(polyline.CoordsList[0], polyline.CoordsList[1], out intersections);
            if (intersections.Count == 0)
            {
                XtraMessageBox.Show(Properties.StrResources.stBenchLayoutPolylineNoIntersection);
                return;
            }

            // The projection line keeps the source polyline's layer and is built with the default
            // polyline constructor.
            EV.PolylineClass projectionLine = new EV.PolylineClass();
            projectionLine.CoordsList.AddRange(intersections);
            projectionLine.Layer = polyline.Layer;

            // A null here covers several cases: a missing main surface (whose message was already
            // shown), a cancelled angle prompt, no hits, or a point count outside the accepted
            // range. Each is reported as no intersection.
            EV.PolylineClass holePolyline = ProjectPolyOntoSurface(polyline, projectionLine);
            if (holePolyline == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stBenchLayoutPolylineNoIntersection);
                return;
            }

            base.UndoManager.BeginTransaction(Properties.StrResources.stBenchLayoutPolylineUndo);

            AddEntity(projectionLine, false);
            base.UndoManager.MarkForAddUndo(projectionLine);
            projectionLine.InvalidateDisplay();

            // The hole polyline was given the source layer in the helper; it is moved to the
            // chosen layer here, after being added.
            AddEntity(holePolyline, false);
            holePolyline.Layer = newLayer;
            base.UndoManager.MarkForAddUndo(holePolyline);
            holePolyline.InvalidateDisplay();

            base.UndoManager.CommitTransaction();
            RefreshViews(false);
        }

        /// <summary>
        /// Projects an open polyline sideways onto the main surface, casting one ray from each end
        /// of each segment, and stores the hits as a new open polyline. Closed polylines are
        /// ignored when the selection is scanned, and the last open one is used.
        /// </summary>
        public void ProjectPolylineToSurface()
        {
            EV.PolylineClass polyline = null;
            foreach (BaseEntity entity in base.Selected())
            {
                if (entity is EV.PolylineClass && (entity as EV.PolylineClass).PolylineType == EV.PolylineClassType.OPEN)
                {
                    polyline = (entity as EV.PolylineClass);
                }
            }

            EV.ISurface surface = SurfaceMgr.SurfaceByID(SPSurfaceType.SURFACE);
            if (surface == null || polyline == null)
            {
                XtraMessageBox.Show(Properties.StrResources.stProjectPolylineNoneSelected);
                return;
            }

            EV.ILayer newLayer;
            if (!frmSelectLayerDlg.Execute(AppUtils.MainForm, Properties.StrResources.stInterceptTwoSurfacesNewLayer, LayerManager as EV.BaseLayerManager, (LayerManager as EV.BaseLayerManager).GroupByID(3), LayerManager.DefaultLayer, true, out newLayer))
                return;

            double holeAngle = 0.0;
            bool directionVertical = false;
            // The dialog supplies the hole angle and a flag that chooses the side the rays point
            // to.
            if (!frmProjectLineToSurfaceInput.Execute(AppUtils.MainForm, ref holeAngle, out directionVertical))
                return;

            int index = 0;
            List<EV.T3DVector> intersectionList = new List<EV.T3DVector>();
            // Each segment's own horizontal angle sets its ray direction, so the rays follow the
            // bends of the line. A line with 3 vertices gives 2 segments and up to 4 hits, and the
            // middle vertex is cast once for each segment.
            for (int i = 0; i < polyline.CoordsList.Count - 1; i++)
            {
                EV.PolarVector vector = new EV.PolarVector(polyline.CoordsList[i], polyline.CoordsList[i + 1]);

                double angle;
                // The flag picks +270 or +90 degrees from the segment bearing, so the two settings
                // point the rays to opposite sides of the line.
                if (directionVertical)
                    angle = vector.HorzAngle() + FastMath._270_DEG;
                else
                    angle = vector.HorzAngle() + FastMath._90_DEG;

                vector.AssignFromAngles(angle, holeAngle, 1.0);

                EV.T3DVector intersection;
                try
                {
                    if (surface.FindLineIntercept(vector, false, out intersection, ref index) == 0)
                    {
                        intersectionList.Add(intersection);
                    }
                }
                catch (Exception) { }

                // The same vector, with its direction unchanged, is restarted at the segment end;
                // a failure at either end is swallowed and simply adds no point.
                try
                {
                    vector.AssignStart(polyline.CoordsList[i + 1]);
                    if (surface.FindLineIntercept(vector, false, out intersection, ref index) == 0)
                    {
                        intersectionList.Add(intersection);
                    }
                }
                catch (Exception) { }
            }

            // RemoveLoops runs over all hits before the polyline is built.
            intersectionList = EV.EVGeometricAlgor.RemoveLoops(intersectionList.ToArray());

            // Unlike the other commands, this one sets the new polyline's layer before AddEntity.
            base.UndoManager.BeginTransaction(Properties.StrResources.stProjectPolylineToSurface);
            EV.PolylineClass polylineIntersection = new EV.PolylineClass(EV.PolylineClassType.OPEN);
            polylineIntersection.Layer = newLayer;
            polylineIntersection.CoordsList.AddRange(intersectionList);
            AddEntity(polylineIntersection, false);
            base.UndoManager.MarkForAddUndo(polylineIntersection);
            base.UndoManager.CommitTransaction();
            RefreshViews(false);
        }

        #endregion

        #region Report Generation

        /// <summary>
        /// Gathers file, blast and unit metadata into a new RPTHeader stored in _ReportData,
        /// replacing any earlier one.
        /// </summary>
        protected void MakeReportItem()
        {
            string firingDate = "";
            string firingTime = "";
            // With no firing time both strings stay empty; otherwise the "d" and "t" formats give
            // the short date and short time in the current culture.
            if (BlastHeader.FiringTime.HasValue)
            {
                firingDate = BlastHeader.FiringTime.Value.ToString("d");
                firingTime = BlastHeader.FiringTime.Value.ToString("t");
            }

            Image image1 = null;
            Image image2 = null;
            // Each optional image is loaded only when its path is set and the file exists;
            // otherwise null is passed.
            if (!string.IsNullOrEmpty(PrintOptions.Image1Location) && File.Exists(PrintOptions.Image1Location))
            {
                image1 = new Bitmap(PrintOptions.Image1Location);
            }
            if (!string.IsNullOrEmpty(PrintOptions.Image2Location) && File.Exists(PrintOptions.Image2Location))
            {
                image2 = new Bitmap(PrintOptions.Image2Location);
            }
            Image blastlogo = Properties.Resources.ProgramLogo;

            // The arguments are positional, so their order must match the RPTHeader constructor;
            // the unit strings reflect the display units in effect when the report is made.
            _ReportData = new RPTHeader
                  (
                  FileHeader.Title,
                  FileHeader.Author,
                  FileHeader.Description,
                  Path.GetFileName(DataFileMgr.Filename),
                  Application.ProductVersion,
                  SPFeatures.AppDisplayName,
                  FileHeader.Revision,
                  BlastHeader.Mine,
                  BlastHeader.Location,
                  BlastHeader.Customer,
                  BlastHeader.Comment,
                  BlastHeader.ProfileComment,
                  BlastHeader.ShotFirer,
                  BlastHeader.Surveyer,
                  BlastHeader.Boretracker,
                  BlastHeader.BlastType,
                  BlastHeader.RockType,
                  BlastHeader.OrderNo,
                  UnitsMgr.UnitStr(UnitType.ENGINEERING),
                  UnitsMgr.UnitStr(UnitType.LENGTH),
                  UnitsMgr.UnitStr(UnitType.VELOCITY),
                  UnitsMgr.UnitStr(UnitType.DENSITY),
                  UnitsMgr.UnitStr(UnitType.MASS),
                  UnitsMgr.UnitStr(UnitType.POWER),
                  UnitsMgr.UnitStr(UnitType.VOLUME),
                  UnitsMgr.UnitStr(UnitType.AREA),
                  UnitsMgr.UnitStr(UnitType.ROCKHARDNESS),
                  UnitsMgr.UnitStr(UnitType.BURDEN),
                  UnitsMgr.UnitStr(UnitType.SPACING),
                  BlastHeader.FiringTime,
                  firingDate,
                  firingTime,
                  image1,
                  image2,
                   UserSettings.RockDensity,
                    blastlogo,
                    BlastHeader.SurveyTime,
                    BlastHeader.BoretrackTime,
                    BlastHeader.Descriptor1,
                    BlastHeader.Descriptor2  
                  );
        }

        /// <summary>
        /// Renders plan tiles of the blast and appends them as one RPTImages item to dataItems,
        /// which must be a List&lt;RPTImages&gt; or the final cast throws.
        /// </summary>
        protected void MakeReportImages(object dataItems, bool selectedOnly)
        {
            RPTImages dataItem = new RPTImages();
            // One generator renders all three tiles with the same fonts and size settings, so the
            // tiles differ only in the layer sets passed in.
            ImageGenerator generator = new ImageGenerator(this, new Font("Arial", 10), new Font("Arial", 8), 2000, 1000);

            // Each tile is copied into a new Bitmap. All three tiles include hole collars and hole
            // IDs; the second adds surface ties and the third adds water depth.
            dataItem.MainWindow = new Bitmap(generator.GenerateTile(new Set<ImageGenerator.LayerType> { 
                ImageGenerator.LayerType.HoleCollars, 
                ImageGenerator.LayerType.HoleID }).Image);

            dataItem.InitSysWindow = new Bitmap(generator.GenerateTile(new Set<ImageGenerator.LayerType> { 
                ImageGenerator.LayerType.HoleCollars,             
                ImageGenerator.LayerType.HoleID,
                ImageGenerator.LayerType.SurfaceTie}).Image);

            dataItem.WaterWindow = new Bitmap(generator.GenerateTile(new Set<ImageGenerator.LayerType> { 
                ImageGenerator.LayerType.HoleCollars, 
                ImageGenerator.LayerType.HoleID,
                ImageGenerator.LayerType.WaterDepth}).Image);

            // The current window image is read from file only when a filename is set; otherwise
            // CurrentWindow is left unassigned.
            if (!string.IsNullOrEmpty(MainWindowBitmapFilename))
            {
                dataItem.CurrentWindow = System.Drawing.Image.FromFile(MainWindowBitmapFilename);
            }

            ((List<RPTImages>)dataItems).Add(dataItem);
        }

#endregion

    }
}
