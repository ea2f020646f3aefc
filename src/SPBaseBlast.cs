/*
 * Editing and hole-design commands for a blast, each working on the current selection. They
 * include moving or copying entities, editing polyline coordinates in bulk, extending a line to
 * meet another, and growing or shrinking a polygon. Others place holes at points, around a circle
 * or along a line, and delete holes outside a polygon. Most commands follow one order: read
 * Selected(), open an UndoManager transaction and mark each entity for add or edit undo before it
 * changes. They then commit, or abort when nothing was done, and finish by refreshing views or
 * invalidating markout and setting IsDirty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Adapa.WinForms;
using DevExpress.XtraPrinting;
using Newtonsoft.Json.Linq;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraVerticalGrid.Rows;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// Provides the core implementation of a blast.
    /// </summary>
    public abstract partial class SPBaseBlast : BaseEntityOwner, INodeOwner, IHoleOwner, IScalePrint, IResourceOwner
    {
        #region Editing

        /// <summary>
        /// Move or copy entities (key to duplicate surfaces and operate on duplicates - otherwise move/edit stored surfaces)
        /// </summary>
        /// <param name="offset">Vector offset</param>
        public void MoveCopyEntities(T3DVector offset, bool keepOriginals)
        {
            // Selected() is copied into a list before any entity is added, so the loop below works
            // over a fixed set even as clones join the blast.
            List<BaseEntity> selected = new List<BaseEntity>();
            foreach (BaseEntity entity in Selected())
                selected.Add(entity);

            // When true, copies of registered surfaces are made without moving the registration.
            // When false, the registration moves from each original to its copy in the loop below.
            bool allowNewRegSurfVers = true;
            if (keepOriginals)
            {
                // The choice is asked only when copying and at least one selected surface holds a
                // registered SurfaceID.
                if (selected.OfType<SPSurfaceClass>().Any(x => x.SurfaceID != SPSurfaceType.SURFACE_NOT_REGISTERED))
                {
                    // Button ids 0, 1 and 2 map to the cases below. Cancel returns before any undo
                    // transaction is opened, so nothing needs rolling back.
                    switch (MessageBoxEnh.Show(Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaces, Galmevo.SPCommon.Properties.StrResources.stConfirmation, null, MessageBoxIcon.Exclamation, new MessageBoxEnhButton(Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceOriginal, 0, Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceOriginal, true, false), new MessageBoxEnhButton(Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceNew, 1, Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceNew, false, false), new MessageBoxEnhButton(Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceCancel, 2, Galmevo.SPCommon.Properties.StrResources.stCopyRegisteredSurfaceCancel, false, true)))
                    {
                        case 0:
                            allowNewRegSurfVers = true;
                            break;
                        case 1:
                            allowNewRegSurfVers = false;
                            break;
                        case 2:
                            return;
                    }
                }
            }

            // Every move, clone and registration change below is grouped into this one undoable
            // step.
            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stMoveCopyEntities);

            foreach (BaseEntity entity in selected)
            {
                if (keepOriginals)
                {
                    // Holds the registration taken from the original so it can be given to the
                    // copy after the clone is added.
                    SPSurfaceType origRegSurf = SPSurfaceType.SURFACE_NOT_REGISTERED;
                    // This branch runs only for a registered surface when the user chose to move
                    // the registration to the copy.
                    if (entity is SPSurfaceClass surf && surf.SurfaceID != SPSurfaceType.SURFACE_NOT_REGISTERED && !allowNewRegSurfVers)
                    {
                        // An actual surface keeps its registration and is not copied at all in
                        // this mode.
                        if (surf.IsActual())
                            continue;

                        origRegSurf = surf.SurfaceID;
                        // The original is unregistered through the undo manager before cloning, so
                        // undo can restore its ID.
                        SurfaceMgr.RegisterSurface(SPSurfaceType.SURFACE_NOT_REGISTERED, surf, UndoManager);
                    }

                    // A hole whose DesignMode is not DesignModeNormal is cloned but then skipped
                    // before AddEntity, so its clone never enters the blast.
                    BaseEntity dupEntity = (BaseEntity)entity.Clone();
                    if (entity is SPHole hole)
                    {
                        if (hole.DesignMode != DesignModeType.DesignModeNormal)
                            continue;

                        // The copy is a new hole: it takes a new Guid and no CosmosGuid.
                        ((SPHole)dupEntity).Guid = Guid.NewGuid();
                        ((SPHole)dupEntity).CosmosGuid = null;
                    }
                    // The clone is added first, then moved by the offset, and then marked as an
                    // add so that undo removes it.
                    AddEntity(dupEntity, false);
                    // The second argument -1 is passed as the code gives it.
                    dupEntity.Move(offset, -1);
                    UndoManager.MarkForAddUndo(dupEntity);

                    // The registration taken from the original is handed to the clone, so the same
                    // surface type now points at the moved copy.
                    if (entity is SPSurfaceClass && origRegSurf != SPSurfaceType.SURFACE_NOT_REGISTERED && !allowNewRegSurfVers)
                    {
                        SurfaceMgr.RegisterSurface(origRegSurf, dupEntity as SPSurfaceClass, UndoManager);
                    }

                    // Clones are deselected, so the selection stays on the originals.
                    dupEntity.Selected = false;
                    dupEntity.InvalidateDisplay();
                }
                else
                {
                    // In move mode, actual surfaces and holes in a non-normal design mode stay
                    // where they are.
                    if (entity is SPSurfaceClass surf && surf.IsActual())
                        continue;

                    if (entity is SPHole hole && hole.DesignMode != DesignModeType.DesignModeNormal)
                        continue;

                    // The edit undo is marked before Move so undo can bring back the position from
                    // before the move.
                    UndoManager.MarkForEditUndo(entity);
                    entity.Move(offset, -1);
                    entity.InvalidateDisplay();
                    // Moving the proposed face DXF surface also invalidates the derived face
                    // surface.
                    if (entity is SPSurfaceClass psurf && psurf.SurfaceID == SPSurfaceType.SURFACE_PROPOSED_FACE_DXF)
                        InvalidateFaceSurface();
                }
            }

            // Views refresh and the blast is marked dirty only after the transaction commits.
            UndoManager.CommitTransaction();
            RefreshViews(false);
            IsDirty = true;
        }

        /// <summary>
        /// Edit the coordinates of selected polylines in bulk mode.
        /// </summary>
        public void EditBulkCoordinates(IWin32Window parent)
        {
            // An exact type test is used, so only PolylineClass and PointClass themselves qualify
            // and subclasses of them are left out.
            List<BaseEntity> polys = Selected().Where(x => x.GetType() == typeof(PolylineClass) || x.GetType() == typeof(PointClass)).ToList();
            if (polys.Count == 0)
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stNoPolylinesPolygonsSelected);
                return;
            }

            // The dialog carries out the edits. Views refresh and IsDirty is set only when it
            // returns true.
            if (frmEditBulkCoordinateDlg.Execute(parent, this, polys))
            {
                RefreshViews(false);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Extend 'last' line segment of the 1st line to intersect with the 2nd line
        /// If there are no line segments then exit
        /// </summary>
        public void ExtendLineToIntersection()
        {
            // Exactly two polylines must be selected. Other entity types in the selection are
            // ignored by the count.
            if (Selected().OfType<PolylineClass>().Count() != 2)
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stSelectTwoLines);
                return;
            }

            // Which line is first follows the order of Selected(). The first line supplies the
            // target segment and the second line is the one whose endpoint moves.
            PolylineClass srcLine = Selected().OfType<PolylineClass>().ElementAt(0);
            PolylineClass destLine = Selected().OfType<PolylineClass>().ElementAt(1);

            // Each line needs at least one segment. Otherwise the method returns quietly without a
            // message.
            if (srcLine.Count < 2 || destLine.Count < 2) return;

            // Only the last segment of each line is used: c1-c2 from the first line and c3-c4 from
            // the second.
            T3DVector c1 = srcLine.CoordsList[srcLine.Count - 2];
            T3DVector c2 = srcLine.CoordsList[srcLine.Count - 1];
            T3DVector c3 = destLine.CoordsList[destLine.Count - 2];
            T3DVector c4 = destLine.CoordsList[destLine.Count - 1];

            // The out value is a parameter along c1-c2 that FindIntermediateFull turns into the
            // crossing point. A false result means the lines do not meet.
            if (!EVGeometricAlgor.FullLineIntercept(c1, c2, c3, c4, out double gradient))
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stExtendLineNoSolution);
                return;
            }

            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stExtendLineToIntersection);
            // Only destLine is marked, because only its coordinates change.
            UndoManager.MarkForEditUndo(destLine);

            // The crossing point lies on the full line through c1 and c2, so it can fall beyond
            // the segment's ends.
            T3DVector pointOfIntercept = T3DVector.FindIntermediateFull(c1, c2, gradient);
            // Whichever end of the second line's last segment lies nearer the first line's segment
            // is moved onto the crossing point. Because c3 and c4 are the list's own vectors,
            // AssignValues changes the polyline directly.
            if (EVGeometricAlgor.DistancePointToLine(c3, c1, c2) < EVGeometricAlgor.DistancePointToLine(c4, c1, c2))
                c3.AssignValues(pointOfIntercept);
            else
                c4.AssignValues(pointOfIntercept);

            ((BaseEntity)destLine).InvalidateDisplay();
            UndoManager.CommitTransaction();

            RefreshViews(false);
            IsDirty = true;
        }

        // Linear algebra required for polygon expansion
        private void ExpandPolygon_FixElevations(List<T3DVector> oldPolygon, List<T3DVector> points, bool isHorizontal)
        {
            // oldPolygon must hold at least one point, because index 0 seeds the nearest-point
            // search.
            if (isHorizontal)
            // Set point elevation to that of the nearest old point
            {
                // For each new point, the Z of the nearest old vertex in plan view is taken. On a
                // tie, the earlier vertex wins because the test is a strict less-than.
                for (int i = 0; i < points.Count; i++)
                {
                    // For example, an old square with Z 10, 11, 12, 13 and a new point nearest the
                    // third corner gets Z 12.
                    double dist = EVGeometricAlgor.Distance2D(points[i], oldPolygon[0]);
                    T3DVector pointWithZ = oldPolygon[0];
                    for (int j = 1; j < oldPolygon.Count; j++)
                    {
                        if (EVGeometricAlgor.Distance2D(points[i], oldPolygon[j]) < dist)
                        {
                            dist = EVGeometricAlgor.Distance2D(points[i], oldPolygon[j]);
                            pointWithZ = oldPolygon[j];
                        }
                    }
                    points[i].Z = pointWithZ.Z;
                }
            }
            else
            // Set Z of each point from its X and Y using the least squares plane formula
            {
                // The plane Z = a + bX + cY is fitted to the old vertices, and each new point
                // takes the plane's height at its X and Y.
                double a, b, c;
                EVGeometricAlgor.CalcLeastSquaresPlane(oldPolygon, out a, out b, out c);
                for (int i = 0; i < points.Count; i++)
                {
                    // For example, with a = 100, b = 0.01 and c = 0, a point at X = 200 gets Z =
                    // 102.
                    points[i].Z = a + b * points[i].X + c * points[i].Y;
                }
            }

        }

        /// <summary>
        /// Expands or shrinks the polygon.
        /// </summary>
        public void ExpandPolygon(double distance, int expansionType, bool keepOriginal)
        {
            // Only the first selected polygon is used. Open polylines are passed over.
            PolylineClass line = Selected().OfType<PolylineClass>().FirstOrDefault(x => x.PolylineType == PolylineClassType.Polygon);
            if (line == null)
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stSelectOnePolygon1);
                return;
            }

            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stUndoExpandPolygon);

            // newLine is either a fresh clone that is added and marked as an add, or the original
            // marked for edit, so the shared code below fills either one.
            PolylineClass newLine;
            if (keepOriginal)
            {
                newLine = (PolylineClass)line.Clone();
                AddEntity(newLine, false);
                UndoManager.MarkForAddUndo(newLine);
            }
            else
            {
                newLine = line;
                UndoManager.MarkForEditUndo(newLine);
            }

            //Expands polygon using polygon clipper offset function
            List<List<T3DVector>> outerPolys = Galmevo.EVLibrary.Clipper.ClipperInterface.Offset(newLine.CoordsList, true, distance, false);
            //There should only be an Outer Polygon; otherwise nothing changes
            if (outerPolys.Count != 1) { UndoManager.AbortTransaction(); return; }
            // The offset returns a list of rings. The code goes on only when exactly one ring is
            // returned and aborts the transaction otherwise.
            List<T3DVector> newPoly = outerPolys[0];
            //Sets the elevations of the new points
            ExpandPolygon_FixElevations(newLine.CoordsList, newPoly, expansionType == 0);
            //Swaps the points of the polygon for the new polygons points 
            newLine.CoordsList.Clear();
            // Elevations are fixed from the old points before this clear, because
            // ExpandPolygon_FixElevations reads newLine.CoordsList. expansionType 0 selects
            // nearest-vertex heights and any other value selects the fitted plane.
            newLine.CoordsList.AddRange(newPoly);
            ((BaseEntity)newLine).InvalidateDisplay();

            UndoManager.CommitTransaction();

            RefreshViews(false);
            IsDirty = true;
        }

        #endregion

        #region Design

        /// <summary>
        /// Add holes at specified locations
        /// </summary>
        public void AddHolesAtSelectedPoints()
        {
            // The hole design prompt is skipped when nothing is selected.
            if (SelectionCount == 0)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stNoneSelected);
                return;
            }

            // Obtain hole design data
            if (!GetHoleDesignData(out IHoleDesignData holeData, false))
                return;

            // numAdded decides whether the transaction is committed or aborted, so a selection
            // with no point-like entities leaves no undo step.
            int numAdded = 0;
            BaseHole newHole;
            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stAddAtPoints);

            // The selection is copied before SelectNone so it can still be walked after it is
            // cleared. The new holes then become the selection.
            List<BaseEntity> selected = new List<BaseEntity>();
            foreach (BaseEntity entity in Selected())
                selected.Add(entity);

            SelectNone();
            foreach (BaseEntity entity in selected)
            {
                // A single-coordinate entity gets one hole. The ICoordinate test comes first, so
                // an entity with both interfaces takes this branch.
                if ((entity) is ICoordinate aPoint)
                {
                    newHole = MakeHoleAtPoint(aPoint.Coords, holeData);
                    AddEntity(newHole, false);
                    newHole.DrillHole();
                    newHole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
                    UndoManager.MarkForAddUndo(newHole);
                    newHole.Invalidate(Galmevo.Utils.UndoOperation.UndoOperationType.UPLOP_ADDDELETE);
                    newHole.Selected = true;
                    numAdded++;
                }
                else if ((entity) is ICoordinateList aPoly)
                {
                    // A polyline or polygon gets one hole at each of its vertices.
                    foreach (T3DVector v in aPoly.CoordsList)
                    {

                        newHole = MakeHoleAtPoint(v, holeData);

                        AddEntity(newHole, false);
                        newHole.DrillHole();
                        UndoManager.MarkForAddUndo(newHole);
                        newHole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
                        newHole.Invalidate(Galmevo.Utils.UndoOperation.UndoOperationType.UPLOP_ADDDELETE);
                        newHole.Selected = true;
                        numAdded++;
                    }
                }
            }

            // On success the hole layer is made visible so the new holes can be seen, and the
            // count is reported.
            if (numAdded > 0)
            {
                UndoManager.CommitTransaction();
                LayerManager.LayerByID((int)CProductLayer.HOLE_LAYER).Visible = true;
                XtraMessageBox.Show(string.Format(Galmevo.SPCommon.Properties.StrResources.stHolesAddedAtPoints, numAdded));
                Invalidate(Galmevo.EVLibrary.SPInvalidationSet.INVLD_MARKOUT);
            }
            else
                UndoManager.AbortTransaction();
        }

        /// <summary>
        /// Add holes at the specified circle
        /// </summary>
        /// <param name="holeData">
        /// Contains records of radios and edited properties
        /// </param>
        /// <param name="circle">
        /// circle of where the holes are going to be placed
        /// </param>
        /// <param name="numHoles">
        /// number of holes to be drawn along the circle
        /// </param>
        protected void AddHolesAlongCircle(object holeData, CircleClass circle, int numHoles, double startAngle)
        {
            // The angle starts at startAngle and steps by 2π/numHoles, so the holes are evenly
            // spaced and cover the full circle once.
            int numAdded = 0;
            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stAddHolesToCircle);

            double angle = startAngle;
            T3DVector point = new T3DVector();
            // For example, with numHoles 4 and startAngle 0, the holes sit east, north, west and
            // south of the centre at the circle's Z. If numHoles is 0 or negative, the loop is
            // skipped and the transaction aborted.
            for (int i = 0; i < numHoles; i++)
            {
                point.AssignValues(circle.Coords.X + circle.Radius * Math.Cos(angle),
                    circle.Coords.Y + circle.Radius * Math.Sin(angle),
                    circle.Coords.Z);
                BaseHole hole = MakeHoleAtPoint(point, holeData);
                // π/2 − angle gives each hole the bearing of its own radial direction, so the east
                // point (angle 0) gets π/2 and the north point (angle π/2) gets 0.
                hole.DesignBearing = (Math.PI / 2) - angle;
                //The slice direction and the design bearing are the same. 
                hole.SliceDir = hole.DesignBearing.Value;

                AddEntity(hole, false);
                hole.DrillHole();
                hole.UpdateBestAvailableData(false, false);
                hole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
                UndoManager.MarkForAddUndo(hole);
                hole.Invalidate(Galmevo.Utils.UndoOperation.UndoOperationType.UPLOP_ADDDELETE);
                hole.Selected = true;
                numAdded++;
                angle += 2 * Math.PI / numHoles;
            }

            // Views are refreshed here as well as invalidated, unlike in the point-based adder.
            if (numAdded > 0)
            {
                UndoManager.CommitTransaction();
                LayerManager.LayerByID((int)CProductLayer.HOLE_LAYER).Visible = true;
                XtraMessageBox.Show(string.Format(Galmevo.SPCommon.Properties.StrResources.stHolesAdded, numAdded));
                Invalidate(SPInvalidationSet.INVLD_MARKOUT);
                RefreshViews(false);
            }
            else
                UndoManager.AbortTransaction();
        }

        /// <summary>
        /// Add holes along selected lines at specified intervals.
        /// </summary>
        public abstract void AddHolesAlongSelectedLines();
        #endregion

        #region Delete

        /// <summary>
        /// Delete holes outside the selected polygon
        /// </summary>
        public void DeleteHolesOutsidePolygon()
        {
            // The first selected polygon is used, as in ExpandPolygon.
            PolylineClass polyline = Selected().OfType<PolylineClass>().Where(x => x.PolylineType == PolylineClassType.Polygon).FirstOrDefault();
            if (polyline == null)
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stSelectOnePolygon1);
                return;
            }

            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stDeleteHoles);
            // The selection is cleared so that Delete(true) acts only on the holes chosen below.
            SelectNone();
            // Only visible, selectable holes are tested. Hidden or unselectable holes are kept
            // whatever their position.
            foreach (BaseHole hole in Holes().Where(x => x.IsVisible() && !x.UnSelectable))
            {
                // A hole counts as outside only when the 2D inside test fails within the
                // tolerance, so holes lying on the boundary are kept.
                if (!EVGeometricAlgor.Is2DPtInside(polyline.CoordsList, hole.Coords, EVDelStruct.ISPOINTINSIDE_TOLERANCE))
                {
                    hole.Selected = true;
                }
            }

            // If no hole lies outside, the empty transaction is aborted and the user is told.
            if (SelectionCount == 0)
            {
                XtraMessageBox.Show(Galmevo.SPCommon.Properties.StrResources.stNoHolesWithinPolygon);
                UndoManager.AbortTransaction();
                return;
            }

            Delete(true);
            UndoManager.CommitTransaction();
            Invalidate(Galmevo.EVLibrary.SPInvalidationSet.INVLD_ADDDELETE);
        }

        #endregion

        #region Auto generate
        /// <summary>
        /// Add holes along a line at a spacing / offset.
        /// </summary>
        /// <param name="holeData"></param>
        /// <param name="line"></param>
        /// <param name="spacing"></param>
        /// <param name="offset"></param>
        /// <param name="useEntire"></param> 
        /// <param name="drillRight"></param>
        /// <param name="reverseLine"></param>
        /// <param name="designAtGrade"></param>
        public void AddHolesAlongSelectedLines(object holeData, PolylineClass line, double spacing, double offset, bool useEntire, bool reverseLine, bool drillRight, bool designAtGrade)
        {
            // Holes are placed from offset onward every spacing along the line. spacing must be
            // positive, or disAlong never advances.
            int numAdded = 0;
            EVPolyline tmpLine = new EVPolyline();
            // A working copy of the line is built so that closing and reversing do not change the
            // stored polyline.
            foreach (T3DVector v in line.CoordsList) { tmpLine.CoordsList.Add(v); }
            // For a polygon, the first vertex is appended so the walk includes the closing edge.
            if (line.PolylineType == PolylineClassType.Polygon) { tmpLine.CoordsList.Add(line.CoordsList[0]); }
            if (reverseLine) { tmpLine.CoordsList.Reverse(); }
            UndoManager.BeginTransaction(Galmevo.SPCommon.Properties.StrResources.stAddAlongLine);

            // bearing is filled by FindPointAlong with the line direction at each placed point.
            double disAlong = offset, bearing;
            T3DVector lastPoint = null;
            // The test runs against the full length, so a point landing exactly at the end is
            // still placed.
            for (; disAlong <= tmpLine.LineLength(); disAlong += spacing)
            {
                T3DVector newPoint = tmpLine.FindPointAlong(disAlong, out bearing);
                // if distance is less than spacing, look along for enough to move away and do not create hole.  
                if (lastPoint != null)
                {
                    // At a bend, a point one spacing along the line can sit closer than spacing to
                    // the last hole in plan view. For example, with spacing 5 on an L with a
                    // corner at 3, the point at 5 is only 3.6 from the start, so it is nudged to
                    // 7, where the distance is 5. The nudged disAlong carries forward, so the next
                    // point is tried at 12.
                    while (newPoint != null && T3DVector.Distance2D(newPoint, lastPoint) < spacing)
                    {
                        // The search stops when the point is far enough away or FindPointAlong
                        // returns null past the end.
                        disAlong = disAlong + 0.01;
                        newPoint = tmpLine.FindPointAlong(disAlong, out bearing);
                    }
                }
                if (newPoint != null)
                {
                    BaseHole newHole = MakeHoleAtPoint(newPoint, holeData);
                    // The bearing is mirrored as 2π − bearing. drillRight adds π on top, turning
                    // the hole to face the other side of the line.
                    newHole.DesignBearing = 2 * Math.PI - bearing;
                    if(drillRight)
                    {
                        newHole.DesignBearing = newHole.DesignBearing + Math.PI;
                    }
                    newHole.SliceDir = newHole.DesignBearing.Value;
                    // The hole's MaintainTrack is saved so it can be put back after DrillHole. The
                    // at-grade and shoot-elevation settings below apply only while the hole is
                    // being drilled.
                    var maintainTrack = newHole.MaintainTrack;
                    // Design at grade moves DesignCoords from the collar toward the hole's bottom,
                    // along the hole direction set below.
                    if (designAtGrade)
                    {
                        newHole.MaintainTrack = true; // Design at grade
                        // A unit Z vector is tilted by DesignAngle about X, then turned by
                        // −DesignBearing about Z, giving the hole's direction.
                        T3DVector difference = T3DVector.ZUnitVector;
                        difference.Rotate(T3DVector.XUnitVector, newHole.DesignAngle.Value);
                        difference.Rotate(T3DVector.ZUnitVector, -newHole.DesignBearing.Value);
                        // When designAtGrade is true, holeData must be a HoleDesignData, or this
                        // cast throws.
                        HoleDesignData holeDesigndata = (HoleDesignData)holeData;
                        // The sub-drill length, when set, is taken off the hole length before
                        // scaling.
                        double deduct = 0;
                        if (newHole.DesignSubDrill != null)
                        {
                            deduct = (double)newHole.DesignSubDrill;
                        }
                        // For a vertical method, the start Z is set to GradeRL, or to -20 when
                        // GradeRL is null, before the offset is added.
                        if (newHole.DrillMethod == DrillingMethodType.DMT_VERT)
                        {
                            newHole.DesignCoords.Z = holeDesigndata.GradeRL ?? -20;
                            difference.Scale(newHole.DesignLength.Value - deduct);
                            newHole.DesignCoords.AddVector(difference);
                        }
                        else if (holeDesigndata.DrillMethod == DrillingMethodType.DMT_SURFACE)
                        {
                            T3DVector pt;
                            // The design point is draped onto the chosen drill surface's floor
                            // when that succeeds. Otherwise the unchanged DesignCoords is used.
                            if (BlastContext.Context.SurfaceMgr.DrapePointOnFloor(newHole.DesignCoords, 0, 0, out pt, holeDesigndata.DrillSurface))
                            {
                                newHole.DesignCoords.AssignData(pt);
                            }
                                
                            difference.Scale(newHole.DesignLength.Value - deduct);
                            newHole.DesignCoords.AddVector(difference);
                        }
                        else if(newHole.DrillMethod == DrillingMethodType.DMT_FORWARD)
                        {
                            // For the forward method, the slanted length that spans one bench
                            // height is used. For example, a bench of 10 at an angle of 0.2
                            // radians gives 10 / 0.980 ≈ 10.2.
                            if(newHole.DesignAngle != 0)
                                { difference.Scale(holeDesigndata.BenchHeight.Value / Math.Cos(newHole.DesignAngle.Value)); }
                            else
                                { difference.Scale(holeDesigndata.BenchHeight.Value); }
                            newHole.DesignCoords.AddVector(difference);
                        }
                        else
                        {
                            // Any other method offsets by the design length less the sub-drill.
                            difference.Scale(newHole.DesignLength.Value - deduct);
                            newHole.DesignCoords.AddVector(difference);
                        }
                    }
                    else
                    {
                        newHole.MaintainTrack = false; // Design at shoot elevation
                    }
                    // Best-available data is updated before the hole joins the blast and is
                    // drilled.
                    newHole.UpdateBestAvailableData(false, false);
                    AddEntity(newHole, false);
                    newHole.DrillHole();
                    // The saved MaintainTrack value is restored once drilling is done.
                    newHole.MaintainTrack = maintainTrack;
                    newHole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
                    UndoManager.MarkForAddUndo(newHole);
                    newHole.Invalidate(Galmevo.Utils.UndoOperation.UndoOperationType.UPLOP_ADDDELETE);
                    newHole.Selected = true;
                    numAdded++;
                    // A new vector is built from the hole's position, and the spacing check
                    // measures from that point.
                    lastPoint = new T3DVector(newHole.Coords);
                }
            }
            // The end hole takes the same bearing and drillRight rules as the loop holes. No
            // at-grade move or MaintainTrack change is applied to it.
            if (useEntire)
            {
                // This only applies to open lines; the end gets a hole too when no hole was placed
                // in the loop. The 0.1 gap test stops a second hole being stacked on the end point
                // when the spacing already landed on it.
                if (line.PolylineType == PolylineClassType.Line && (lastPoint == null || EVGeometricAlgor.Distance3D(lastPoint, tmpLine.CoordsList[tmpLine.CoordsList.Count - 1]) > 0.1))
                {
                    // The hole is placed at the full line length, which is the working line's last
                    // point (after any reversal).
                    BaseHole newHole = MakeHoleAtPoint(tmpLine.FindPointAlong(tmpLine.LineLength(), out bearing), holeData);
                    newHole.DesignBearing = 2 * Math.PI - bearing;
                    if(drillRight)
                    {
                        newHole.DesignBearing = newHole.DesignBearing + Math.PI;
                    }
                    newHole.SliceDir = newHole.DesignBearing.Value;
                    AddEntity(newHole, false);
                    newHole.DrillHole();
                    newHole.UpdateBestAvailableData(false, false);
                    newHole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
                    UndoManager.MarkForAddUndo(newHole);
                    newHole.Invalidate(Galmevo.Utils.UndoOperation.UndoOperationType.UPLOP_ADDDELETE);
                    newHole.Selected = true;
                    numAdded++;
                }
            }
            // The transaction commits only when at least one hole was placed, including the end
            // hole. Otherwise it is aborted.
            if (numAdded > 0)
            {
                UndoManager.CommitTransaction();
                LayerManager.LayerByID((int)CProductLayer.HOLE_LAYER).Visible = true;
                XtraMessageBox.Show(string.Format(Galmevo.SPCommon.Properties.StrResources.stHolesAddedAlongLines, numAdded));
                Invalidate(Galmevo.EVLibrary.SPInvalidationSet.INVLD_MARKOUT);
            }
            else
                UndoManager.AbortTransaction();
        }

        #endregion

    }
}
