/*
 * Editing commands on the blast model. Most of them gather the current selection, or every node,
 * filter it by entity type and sometimes ask for settings in a dialog. They then change or add
 * entities inside one undo transaction and usually refresh the views at the end. Edits follow a
 * fixed order: BeginTransaction, then MarkForEditUndo before an entity changes or MarkForAddUndo
 * after a new one is added, then CommitTransaction. Surface commands rebuild or derive Delaunay
 * triangulations, and several of them reject rotated triangulations. Hole commands act on SPHole
 * nodes found by selection or by hole ID.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraEditors;

using Adapa.WinForms;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign;

using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Imports;
using Galmevo.SPCommon.Properties;
using Adapa.Utils.IO;
using static Galmevo.Utils.UndoOperation;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors.Controls;
using Galmevo.Utils;
using Galmevo.EVLibrary.Classes;
#pragma warning disable CS1591

namespace Galmevo.SPCommon
{
    public partial class SPBlast
    {
        #region CreateSegmentPoints
        public void CreateSegmentPoints()
        {
            // The dialog gets this default by ref and may replace it with the spacing the user
            // chooses.
            double interval = 2.0D;  // meters
            ILayer pointLayer;

            // If the dialog is cancelled it returns false, and nothing is created and no undo
            // transaction is opened.
            if (!frmSelectSegmentIntervals.Execute(Adapa.WinForms.AppUtils.MainForm, this.LayerManager, this.LayerManager.DefaultLayer, out pointLayer, ref interval))
            {
                return;
            }
            List<T3DVector> points = new List<T3DVector>();

            // This is passed by ref and never reset, so whatever one segment leaves in it carries
            // into the next segment and into the next selected polyline.
            double remainingDist = 0;

            foreach (var basePoly in Selected())
            {
                if (basePoly is PolylineClass)
                {
                    PolylineClass poly = basePoly as PolylineClass;
                    // Polylines of type Line are skipped here; only the other polyline types get
                    // points.
                    if (poly.PolylineType != PolylineClassType.Line)
                    {
                        // This records where this polyline's points begin in the shared list, so
                        // the closing check below compares against this polygon's own first point.
                        int first = points.Count;
                        // A polyline with N vertices gives N-1 segments; 4 vertices give 3 calls
                        // here, and a polygon adds a fourth closing segment below.
                        for (int I = 0; I < poly.CoordsList.Count - 1; I++)
                        {
                            CreatePointsAlongLine(poly.CoordsList[I], poly.CoordsList[I + 1], points, interval, ref remainingDist);
                        }
                        if (poly.PolylineType == PolylineClassType.Polygon)
                        {
                            CreatePointsAlongLine(poly.CoordsList[poly.CoordsList.Count - 1], poly.CoordsList[0], points, interval, ref remainingDist);
                            // A point that closes the ring onto the polygon's first point is dropped.
                            if (points.Count > first + 1 && T3DVector.Distance3D(points[first], points[points.Count - 1]) < 1e-6)
                                points.RemoveAt(points.Count - 1);
                        }
                    }
                }
            }
            // Returning here when no points were made means no empty undo transaction is recorded.
            if (points.Count == 0)
            {
                return;
            }
            UndoManager.BeginTransaction(StrResources.stCreateSegmentPointsUndo);

            foreach (var point in points)
            {
                PointClass newPt = new PointClass(point, pointLayer);
                this.AddEntity(newPt, false);
                // The point is marked for undo after AddEntity, so undoing the transaction removes
                // it again.
                UndoManager.MarkForAddUndo(newPt);
                newPt.InvalidateDisplay();
            }

            UndoManager.CommitTransaction();
            this.RefreshViews();
        }
        #endregion
        #region ClearActuals
        /// <summary>
        /// When selectedOnly is false, every node is processed. Either way, only SPHole nodes are
        /// changed and other node types are ignored.
        /// </summary>
        public void ClearActuals(ClearActualsOptions options, bool selectedOnly)
        {
            UndoManager.BeginTransaction(StrResources.stClearActuals);
            foreach (BaseNode node in Nodes)
            {
                if ((!selectedOnly) || (node.Selected))
                {
                    if (node is SPHole)
                    {
                        SPHole hole = node as SPHole;
                        // The undo snapshot is taken before ClearActuals so that undo restores the
                        // hole's earlier actuals.
                        UndoManager.MarkForEditUndo(node);
                        hole.ClearActuals(options);
                        node.Invalidate();
                    }
                }
            }
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }
        #endregion
        #region ClearIntercepts
        /// <summary>
        /// When all is true, every hole is processed whatever the selection. Each hole always has
        /// UseManualIntercepts switched off, and only when manualOnly is false are its intercepts
        /// also cleared.
        /// </summary>
        public void ClearIntercepts(bool manualOnly, bool all)
        {
            UndoManager.BeginTransaction(StrResources.stClearManualIntercepts);
            foreach (BaseNode node in Nodes)
            {
                if ((all) || (node.Selected))
                {
                    if (node is SPHole)
                    {
                        SPHole hole = node as SPHole;
                        UndoManager.MarkForEditUndo(node);
                        hole.UseManualIntercepts = false;
                        if (!manualOnly)
                        {
                            hole.ClearIntercepts(true);
                        }
                        node.Invalidate();
                    }
                }
            }
            UndoManager.CommitTransaction();
        }
        #endregion

        #region ImportDeviShotSurpacBoretrakStrings
        /// <summary>
        /// Each string is matched to a hole by _HoleID, and strings with no matching hole are
        /// skipped silently. Its _Points are stored as absolute coordinates.
        /// </summary>
        public void ImportDeviShotSurpacBoretrakStrings(List<DeviShotSurpacString> strings)
        {
            UndoManager.BeginTransaction(StrResources.stImportBoretrak);
            foreach (var str in strings)
            {
                SPHole hole = FindHoleByID(str._HoleID) as SPHole;
                if (hole != null)
                {
                    UndoManager.MarkForEditUndo(hole);
                    // The hole's collar is moved to the first point of the string, so each matched
                    // string needs at least one point; an empty list throws here.
                    hole.Coords = str._Points[0];
                    hole.AddBoreTrakData(new SPBoreTrack()
                    {
                        DataDate = DateTime.Now.ToShortDateString(),
                        DeviceName = "DeviShot",
                        ID = str._Code,
                        TrakPolyline = str._Points
                    });
                    hole.InvalidateDisplay();
                }
            }
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }
        #endregion
        #region ImportDeviDeviceBoretrakStrings
        /// <summary>
        /// Unlike the DeviShot import, the hole's collar is not moved, and each polyline point is
        /// treated as an offset from the collar.
        /// </summary>
        public void ImportDeviDeviceBoretrakStrings(List<DeviDeviceString> strings, string device)
        {
            UndoManager.BeginTransaction(StrResources.stImportBoretrak);
            foreach (var str in strings)
            {
                SPHole hole = FindHoleByID(str._HoleID) as SPHole;
                if (hole != null)
                {
                    UndoManager.MarkForEditUndo(hole);
                    hole.AddBoreTrakData(new SPBoreTrack()
                    {
                        DataDate = DateTime.Now.ToShortDateString(),
                        DeviceName = device,
                        ID = str._Code,
                        TrakPolyline = str._Polyline.Select(x => hole.Coords + x).ToList()
                    });
                    hole.InvalidateDisplay();
                }
            }
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }
        #endregion

        #region ClearSpecificEnergy
        /// <summary>
        /// When all is true, every SPHole is cleared; otherwise only selected ones are. Setting the
        /// value to null removes any stored specific energy.
        /// </summary>
        public void ClearSpecificEnergy(bool all)
        {
            UndoManager.BeginTransaction(StrResources.stClearSpecificEnergy);
            foreach (BaseNode node in Nodes)
            {
                if ((all) || (node.Selected))
                {
                    if (node is SPHole)
                    {
                        SPHole hole = node as SPHole;
                        UndoManager.MarkForEditUndo(node);
                        hole.SpecificEnergy = null;
                        node.Invalidate();
                    }
                }
            }
            UndoManager.CommitTransaction();
        }

        #endregion

        #region ExpandSurface
        /// <summary>
        /// The dialog does the work on every selected surface. The views are refreshed whatever the
        /// dialog returns.
        /// </summary>
        public void ExpandSurface()
        {
            var surfaces = this.Selected().OfType<SPSurfaceClass>();
            if (!surfaces.Any())
            {
                XtraMessageBox.Show(StrResources.stExpandSurfaceNothingSelected);
                return;
            }
            frmDelaunayExtrapolate.Execute(Adapa.WinForms.AppUtils.MainForm, this, surfaces);
            this.RefreshViews();
        }


        #endregion
        #region ExpandSurfaceToPolygon

        /// <summary>
        /// This needs at least one selected surface and exactly one selected polygon. Each
        /// surface's triangulation is then rebuilt from its existing world points plus the new
        /// points grown out to that polygon.
        /// </summary>
        public void ExpandSurfaceToPolygon()
        {
            var surfaces = this.Selected().OfType<SPSurfaceClass>();
            if (surfaces.Count() == 0)
            {
                XtraMessageBox.Show(StrResources.stExpandSurfaceNothingSelected);
                return;
            }
            var polygons = this.Selected().OfType<PolylineClass>().Where(x => x.PolylineType == PolylineClassType.Polygon);
            // Two selected polygons are rejected just as zero are, because the target boundary
            // would be ambiguous.
            if (polygons.Count() != 1)
            {
                XtraMessageBox.Show(StrResources.stExpandSurfaceNoPolygon);
                return;
            }
            UndoManager.BeginTransaction(StrResources.stExpandSurfaceUndo);

            EVPolyline poly = new EVPolyline(true, polygons.First().CoordsList);

            foreach (SPSurfaceClass surf in surfaces)
            {
                UndoManager.MarkForEditUndo(surf);
                // GrowToPolygon returns only the new points; the surface's existing points are
                // added to them below.
                List<T3DVector> newPoints = surf.Delaunay.GrowToPolygon(poly);
                if (surf.Delaunay is EVRotatedDelaunay)
                {
                    // For a rotated triangulation, each new point goes through the transformer's
                    // ApplyInversion before the points are merged.
                    foreach (var point in newPoints)
                    {
                        (surf.Delaunay as EVRotatedDelaunay).Transformer.ApplyInversion(point);
                    }
                }
                foreach (var point in surf.Delaunay.WorldPoints())
                {
                    newPoints.Add(point);
                }
                // The rebuilt triangulation keeps the original kind, and a rotated one reuses the
                // same transformer.
                if (surf.Delaunay is EVRotatedDelaunay)
                {
                    surf.Delaunay = new EVRotatedDelaunay((surf.Delaunay as EVRotatedDelaunay).Transformer, newPoints);
                }
                else
                {
                    surf.Delaunay = new EVDelaunay(newPoints, true);
                }
                surf.Invalidate();
            }
            UndoManager.CommitTransaction();
            // This command marks the model dirty explicitly, in addition to recording undo.
            this.IsDirty = true;
            this.RefreshViews();
        }

        #endregion
        #region SimplifySurface
        /// <summary>
        /// This builds a new surface by resampling the selected surface on a regular grid, clipped
        /// to an optional selected polygon or non-line polyline. It optionally deletes the original
        /// surface.
        /// </summary>
        public void SimplifySurface(bool deleteOld, bool useFitLocal)
        {
            SPSurfaceClass surface = null;
            PolylineClass poly = null;

            // If several surfaces or polylines are selected, the last one met in the selection is
            // used.
            foreach (var basePoly in this.Selected())
            {
                if (basePoly is SPSurfaceClass)
                {
                    surface = basePoly as SPSurfaceClass;
                }

                if ((basePoly is PolylineClass) && ((basePoly as PolylineClass).PolylineType != PolylineClassType.Line))
                {
                    poly = basePoly as PolylineClass;
                }
            }
            if (surface == null)
            {
                XtraMessageBox.Show(StrResources.stSimplifySurfaceNoneSelected);
                return;
            }
            if (surface.Delaunay is EVRotatedDelaunay)
            {
                XtraMessageBox.Show(StrResources.stSimplifySurfaceNotRotated);
                return;
            }
            double spacing;
            if (!frmSimplifySurfaceOptions.Execute(Adapa.WinForms.AppUtils.MainForm, out spacing))
            {
                return;
            }

            List<T3DVector> points = new List<T3DVector>();
            // With a boundary polyline, the surface is first sampled along that polyline through
            // CreatePolySegment, so the new surface keeps the boundary's shape. The polyline is
            // treated as closed only when it is a polygon.
            if (poly != null)
            {
                List<T3DVector> pointPoly;
                surface.Delaunay.CreatePolySegment(poly.CoordsList, out pointPoly, poly.PolylineType == PolylineClassType.Polygon);
                foreach (var pt in pointPoly)
                {
                    points.Add(pt);
                }
            }
            // The grid extent is the bounding box of the polyline's vertices if there is one;
            // otherwise it is the bounding box of the surface's data points.
            T3DRectPrism boundary = new T3DRectPrism();
            if (poly != null)
            {
                foreach (var pt in poly.CoordsList)
                {
                    boundary.Include(pt);
                }
            }
            else
            {
                foreach (var pt in surface.Delaunay.DataPoints())
                {
                    boundary.Include(pt);
                }
            }

            // The spacing must be positive for the loops to advance. With MinX 0, MaxX 10 and
            // spacing 3, x takes the values 0, 3, 6 and 9, and MaxX itself is never sampled.
            for (double x = boundary.MinX; x < boundary.MaxX; x += spacing)
            {
                for (double y = boundary.MinY; y < boundary.MaxY; y += spacing)
                {
                    T3DVector pt = new T3DVector(x, y, 0);
                    // Without a polyline, every grid node is tested against the surface. With one,
                    // only nodes inside it are tested, using a tolerance of 0.00001.
                    if ((poly == null) || (EVGeometricAlgor.Is2DPtInside(poly.CoordsList, pt, 0.00001)))
                    {
                        if (useFitLocal)
                        {
                            try
                            {
                                // The search radius is five grid spacings; a spacing of 2 gives a
                                // radius of 10. Only a result of 0 keeps the point.
                                int res = surface.Delaunay.FitLocalElevationWorld(pt, spacing * 5.0, 1);
                                if (res == 0)
                                {
                                    points.Add(pt);
                                }
                            }
                            catch (EDelaunay)
                            {
                            }
                        }
                        else
                        {
                            int index = -1;
                            // The index starts at -1, and the point is kept only when
                            // CalcElevation reports that it lies on the surface.
                            if (surface.Delaunay.CalcElevation(pt, ref index))
                            {
                                points.Add(pt);
                            }
                        }
                    }
                }
            }
            // With four or fewer points, no surface is made and no message is shown.
            if (points.Count > 4)
            {
                UndoManager.BeginTransaction(StrResources.stSimplifySurfaceUndo);
                SPSurfaceClass newSurface = new SPSurfaceClass();
                newSurface.Delaunay = new EVDelaunay(points, true) as EVDelaunay;
                newSurface.ActualData = surface.ActualData;
                newSurface.Layer = surface.Layer;

                this.AddEntity(newSurface, false);
                UndoManager.MarkForAddUndo(newSurface);
                newSurface.InvalidateDisplay();

                if (deleteOld)
                {
                    // The old surface is deleted inside the same transaction, so one undo brings
                    // back the original and removes the new surface.
                    surface.Delete(true, false);
                }
                UndoManager.CommitTransaction();
                this.RefreshViews();
            }

        }
        #endregion

        #region DecimateSurface
        /// <summary>
        /// This uses the last selected surface. It asks for a target layer, a spacing and whether
        /// to delete the original, and adds the decimated copy.
        /// </summary>
        public void DecimateSurface()
        {
            SPSurfaceClass surface = null;
            foreach (var basePoly in this.Selected())
            {
                if (basePoly is SPSurfaceClass)
                {
                    surface = basePoly as SPSurfaceClass;
                }
            }
            if (surface == null)
            {
                XtraMessageBox.Show(StrResources.stDecimateSurfaceNoneSelected);
                return;
            }
            if (surface.Delaunay is EVRotatedDelaunay)
            {
                XtraMessageBox.Show(StrResources.stSimplifySurfaceNotRotated);
                return;
            }

            ILayer layer;
            double spacing;
            bool deleteOld;

            if (!frmDecimateSurfaceOptions.Execute(Adapa.WinForms.AppUtils.MainForm, this.LayerManager, this.LayerManager.DefaultLayer, out layer, out spacing, out deleteOld))
            {
                return;
            }
            UndoManager.BeginTransaction(StrResources.stDecimateSurfaceUndo);
            // The original is marked before any change so that deleting it below can be undone.
            UndoManager.MarkForEditUndo(surface);

            SPSurfaceClass newSurface = new SPSurfaceClass();
            newSurface.Delaunay = surface.Delaunay.Decimate(spacing);
            newSurface.ActualData = surface.ActualData;
            // Decimate can return null. In that case no new surface is added, but the original is
            // still deleted if deleteOld is set.
            if (newSurface.Delaunay != null)
            {
                newSurface.Layer = layer;
                // If the dialog returned no layer, the new surface goes on the original surface's
                // layer.
                if (newSurface.Layer == null)
                {
                    newSurface.Layer = surface.Layer;
                }
                this.AddEntity(newSurface, false);
                UndoManager.MarkForAddUndo(newSurface);
                newSurface.InvalidateDisplay();
            }
            if (deleteOld)
            {
                surface.Delete(true, false);
            }
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }

        #endregion

        #region DrapePointOnSurface

        /// <summary>
        /// This drapes the selected points, polylines, baselines and texts onto one selected
        /// surface or grade peg. The last such surface met in the selection is used.
        /// </summary>
        public void DrapeObjectOnSurface()
        {
            ISurface surface = null;
            List<BasePoint> points = new List<BasePoint>();
            List<PolylineClass> polies = new List<PolylineClass>();
            List<SPBaseline> lines = new List<SPBaseline>();
            List<TextClass> texts = new List<TextClass>();

            foreach (var it in this.Selected())
            {
                // These branches are tried in order, so an entity that matches an earlier type is
                // never collected by a later one.
                if ((it is SPSurfaceClass) || (it is SPGradePegClass))
                {
                    surface = it as ISurface;
                }
                else if (it is BasePoint)
                {
                    points.Add(it as BasePoint);
                }
                else if (it is PolylineClass)
                {
                    polies.Add(it as PolylineClass);
                }
                else if (it is SPBaseline)
                {
                    lines.Add(it as SPBaseline);
                }
                else if (it is TextClass)
                {
                    texts.Add(it as TextClass);
                }
            }
            if ((surface == null) || (points.Count + polies.Count + lines.Count + texts.Count == 0))
            {
                XtraMessageBox.Show(StrResources.stDrapePointNoneSelected);
                return;
            }
            UndoManager.BeginTransaction(StrResources.stDrapePointUndo);
            if (points.Count > 0)
            {
                DrapePointOnSurface(points, surface);
            }
            foreach (PolylineClass poly in polies)
            {
                // For Line polylines, each vertex is handed to the surface in place, the vertex
                // count is kept, and the surface call's result is not checked.
                if (poly.PolylineType == PolylineClassType.Line)
                {
                    UndoManager.MarkForEditUndo(poly);
                    foreach (T3DVector pt in poly.CoordsList)
                    {
                        surface.DrapePointOnSurface(pt);
                    }
                }
                else
                {
                    List<T3DVector> res;
                    // Other polylines are resampled along the surface. Their vertex list is
                    // replaced only when the result is non-empty, so a polyline that misses the
                    // surface is left unchanged.
                    surface.CreatePolySegment(poly.CoordsList, out res, (poly.PolylineType == PolylineClassType.Polygon));
                    if (res.Count > 0)
                    {
                        UndoManager.MarkForEditUndo(poly);
                        poly.CoordsList.Clear();
                        foreach (T3DVector pt in res)
                        {
                            poly.CoordsList.Add(pt);
                        }
                    }
                }
                poly.InvalidateDisplay();
            }
            foreach (SPBaseline line in lines)
            {
                UndoManager.MarkForEditUndo(line);
                // Only the baseline's first two coordinates are draped.
                surface.DrapePointOnSurface(line.CoordsList[0]);
                surface.DrapePointOnSurface(line.CoordsList[1]);
                line.InvalidateDisplay();
            }
            foreach (TextClass text in texts)
            {
                UndoManager.MarkForEditUndo(text);
                surface.DrapePointOnSurface(text.Coords);
                text.InvalidateDisplay();
            }

            UndoManager.CommitTransaction();
            this.RefreshViews();
        }


        /// <summary>
        /// Each point's coordinates are copied and draped, and written back only when draping
        /// succeeds. A point outside the surface is left untouched and not recorded for undo.
        /// </summary>
        private void DrapePointOnSurface(List<BasePoint> points, ISurface surface)
        {
            foreach (BasePoint basePoint in points)
            {
                T3DVector pt = new T3DVector(basePoint.Coords);
                if (surface.DrapePointOnSurface(pt))
                {
                    UndoManager.MarkForEditUndo(basePoint);
                    basePoint.Coords.AssignData(pt);
                    basePoint.InvalidateDisplay();
                }
            }
        }


        #endregion
        #region CreateNewSurfaceInsidePolygon (TIN Clip)

        /// <summary>
        /// This uses the first selected surface and the first selected polygon. The new clipped
        /// surface goes on the given layer, which is made visible, so layer must not be null.
        /// </summary>
        public void CreateNewSurfaceInsidePolygon(bool extrapolate, ILayer layer, bool keepOriginals)
        {

            SPSurfaceClass surface = this.Selected().OfType<SPSurfaceClass>().FirstOrDefault();
            PolylineClass poly = this.Selected().OfType<PolylineClass>().Where(x => x.PolylineType == PolylineClassType.Polygon).FirstOrDefault();

            if (surface == null || poly == null)
            {
                XtraMessageBox.Show(StrResources.stClipSurfaceNoneSelected);
                return;
            }
            if (surface.Delaunay is EVRotatedDelaunay)
            {
                XtraMessageBox.Show(StrResources.stSimplifySurfaceNotRotated);
                return;
            }

            // The clip works on a clone, so the original triangulation stays unchanged whether or
            // not it is kept.
            EVDelaunay clippedDelaunay = surface.Delaunay.Clone() as EVDelaunay;
            List<T3DVector> points = clippedDelaunay.ClipToPolygon_NoExtrapolate(poly.CoordsList);

            // At least four clipped points are needed; a null result or three points gives a
            // message and no change.
            if (points == null || points.Count <= 3)
            {
                XtraMessageBox.Show(StrResources.stClipSurfaceNotEnoughPoints);
                return;
            }
            UndoManager.BeginTransaction(StrResources.stClipSurfaceUndo);

            SPSurfaceClass newSurface = new SPSurfaceClass();
            newSurface.Delaunay = new EVDelaunay(points, true);
            newSurface.Layer = layer;
            // Triangles are hidden against the same polygon that was used for the clip.
            newSurface.Delaunay.HideTriangles(poly.CoordsList);
            layer.Visible = true;

            this.AddEntity(newSurface, false);
            UndoManager.MarkForAddUndo(newSurface);
            newSurface.InvalidateDisplay();

            if (!keepOriginals)
            {
                surface.Delete(true, false);
            }

            UndoManager.CommitTransaction();
            this.RefreshViews();
        }
        #endregion
        #region Surface Min & Max
        /// <summary>
        /// This needs exactly two selected surfaces, taken in selection order. It adds a new
        /// surface built by DelaunayMaths.Min on their triangulations, on a layer chosen in the
        /// dialog.
        /// </summary>
        public void FindSurfaceMinimum()
        {
            if (this.Selected().OfType<SPSurfaceClass>().Count() != 2)
            {
                XtraMessageBox.Show(StrResources.stSelectTwoSurfaces);
                return;
            }
            SPSurfaceClass surface1 = this.Selected().OfType<SPSurfaceClass>().ElementAt(0);
            SPSurfaceClass surface2 = this.Selected().OfType<SPSurfaceClass>().ElementAt(1);

            ILayer layer;

            // The dialog starts with the first surface's layer selected. If it is cancelled,
            // nothing is created.
            if (!frmSelectLayerDlg.Execute(Adapa.WinForms.AppUtils.MainForm, StrResources.stCreateDelaunaySelectLayer, this.LayerManager as BaseLayerManager, (this.LayerManager as BaseLayerManager).GroupByID(3), surface1.Layer, true, out layer))
            {
                return;
            }
            
            // The operation name is appended to the shared undo caption, which tells min and max
            // apart in the undo history.
            UndoManager.BeginTransaction(StrResources.stTwoSurfaceOperation + " min");
            SPSurfaceClass newSurface = new SPSurfaceClass();

            newSurface.Delaunay = DelaunayMaths.Min(surface1.Delaunay, surface2.Delaunay);
            newSurface.Layer = layer;
            // The chosen layer is made visible, so the new surface can be seen right after it is
            // created.
            newSurface.Layer.Visible = true;

            this.AddEntity(newSurface, false);
            UndoManager.MarkForAddUndo(newSurface);
            newSurface.InvalidateDisplay();
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }

        /// <summary>
        /// This matches FindSurfaceMinimum step for step, except that the two triangulations are
        /// combined with DelaunayMaths.Max.
        /// </summary>
        public void FindSurfaceMaximum()
        {
            if (this.Selected().OfType<SPSurfaceClass>().Count() != 2)
            {
                XtraMessageBox.Show(StrResources.stSelectTwoSurfaces);
                return;
            }
            SPSurfaceClass surface1 = this.Selected().OfType<SPSurfaceClass>().ElementAt(0);
            SPSurfaceClass surface2 = this.Selected().OfType<SPSurfaceClass>().ElementAt(1);

            ILayer layer;

            if (!frmSelectLayerDlg.Execute(Adapa.WinForms.AppUtils.MainForm, StrResources.stCreateDelaunaySelectLayer, this.LayerManager as BaseLayerManager, (this.LayerManager as BaseLayerManager).GroupByID(3), surface1.Layer, true, out layer))
            {
                return;
            }

            UndoManager.BeginTransaction(StrResources.stTwoSurfaceOperation + " max");
            SPSurfaceClass newSurface = new SPSurfaceClass();

            newSurface.Delaunay = DelaunayMaths.Max(surface1.Delaunay, surface2.Delaunay);
            newSurface.Layer = layer;
            newSurface.Layer.Visible = true;

            this.AddEntity(newSurface, false);
            UndoManager.MarkForAddUndo(newSurface);
            newSurface.InvalidateDisplay();
            UndoManager.CommitTransaction();
            this.RefreshViews();
        }

        #endregion



    }
}
