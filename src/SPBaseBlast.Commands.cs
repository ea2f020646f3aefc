/*
 * Adds drill holes at a fixed spacing along selected polylines, sets loading factors, manages
 * harnesses, finds the smallest scaled distance from a point to any charge, and builds boundary,
 * clearance and exclusion polygons around holes. Editing methods share one pattern: begin an
 * UndoManager transaction, mark each added or edited entity, then commit, or abort when nothing
 * was made. Boundary methods turn hole collars, and optionally toes, into polygons by one of three
 * routes: a Voronoi boundary, a concave hull, or small squares around each point that Clipper
 * offsets and merges. The shared state is the _Nodes, _Ties and _Leadins collections and the
 * layers that LayerManager resolves by numeric ID.
 */
using C5;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.EVLibrary.Clipper;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Properties;
using static Galmevo.Utils.UndoOperation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Galmevo.SPCommon
{
    public abstract partial class SPBaseBlast : BaseEntityOwner,
        INodeOwner,
        IHoleOwner,
        IScalePrint,
        IResourceOwner
    {
        #region Abstract functions

        #endregion

        #region Public functions

        #region Adding Holes
        /// <summary>
        /// Puts one hole on the first vertex of each selected Open or Closed polyline with two or
        /// more points, then walks its segments and adds a hole each time the distance travelled
        /// reaches spacing, carrying the leftover across vertices. Example with spacing 5 and
        /// segments 3 and 4 long: the first segment carries 3, and the second gets a hole 2 along
        /// it, leaving a carry of 2.
        /// </summary>
        public void AddHolesAlongSelectedLines(object holeData, double spacing)
        {
            int recs = 0;
            BaseHole newHole;

            UndoManager.BeginTransaction(StrResources.stAddAlongLine);
            T3DVector p1 = new T3DVector();
            T3DVector p2 = new T3DVector();
            T3DVector pa = new T3DVector();

            // The selection is copied before SelectNone clears it, so the loop runs over the
            // original polylines and only the new holes end up selected.
            List<BaseEntity> polys = new List<BaseEntity>();
            foreach (BaseEntity ent in Selected())
            {
                polys.Add(ent);
            }

            SelectNone();

            foreach (BaseEntity ent in polys)
            {
                if (ent is PolylineClass)
                {
                    PolylineClass poly = ent as PolylineClass;
                    if (poly.PolylineType == PolylineClassType.Open || poly.PolylineType == PolylineClassType.Closed)
                    {
                        //++just make a hole on first point
                        if (poly.CoordsList.Count >= 2)
                        {
                            p1.AssignData(poly.CoordsList[0]);
                            p2.AssignData(poly.CoordsList[1]);
                            // p2 becomes the direction of the first segment, and only its
                            // horizontal angle is used, so the hole bearing is square to the line.
                            p2.SubVector(poly.CoordsList[0]);
                            newHole = MakeHoleAtPoint(p1, holeData);
                            newHole.DesignBearing = p2.HorzAngle() + Math.PI / 2;
                            newHole.SliceDir = newHole.DesignBearing.Value;
                            AddEntity(newHole, false);

                            newHole.DrillHole();
                            newHole.UpdateBestAvailableData();
                            newHole.MakeSnapshot(HoleUpdateSource.AddPattern);

                            UndoManager.MarkForAddUndo(newHole);
                            newHole.Invalidate(UndoOperationType.AddData);
                            newHole.Selected = true;

                            recs++;

                            //++now successive hole on the line
                            double distFromLastHole = 0;
                            // Segment i runs from vertex i to vertex i+1. On a closed polyline the
                            // last vertex joins back to vertex 0, and on an open one the loop
                            // stops there.
                            for (int i = 0; i < poly.CoordsList.Count; i++)
                            {
                                if (i < poly.CoordsList.Count - 1)
                                    p2.AssignData(poly.CoordsList[i + 1]);
                                else
                                {
                                    if (poly.PolylineType != PolylineClassType.Closed)
                                        break;
                                    p2.AssignData(poly.CoordsList[0]);
                                }
                                p2.SubVector(poly.CoordsList[i]);

                                double len = p2.Magnitude();
                                p2.Normalize();

                                pa.AssignData(poly.CoordsList[i]);
                                // pa is the last hole, or the segment start, so each new hole is
                                // measured from it. The strict comparison means a hole that would
                                // fall exactly on the segment end is placed at the start of the
                                // next segment instead.
                                while (len > (spacing - distFromLastHole))
                                {
                                    p1.AssignData(p2);
                                    p1.Scale(spacing - distFromLastHole);
                                    p1.AddVector(pa);

                                    len -= (spacing - distFromLastHole);
                                    distFromLastHole = 0;

                                    newHole = MakeHoleAtPoint(p1, holeData);
                                    newHole.DesignBearing = p2.HorzAngle() + Math.PI / 2;
                                    newHole.SliceDir = newHole.DesignBearing.Value;
                                    AddEntity(newHole, false);

                                    newHole.DrillHole();
                                    newHole.UpdateBestAvailableData();
                                    newHole.MakeSnapshot(HoleUpdateSource.AddPattern);

                                    UndoManager.MarkForAddUndo(newHole);
                                    newHole.Invalidate(UndoOperationType.AddData);
                                    newHole.Selected = true;

                                    recs++;
                                    pa.AssignData(p1);
                                }

                                // Whatever length is left after the last hole on this segment
                                // counts toward the next spacing.
                                distFromLastHole += len;
                            }

                        }
                    }
                }
            }

            // The transaction is committed only if at least one hole was made, so an empty add
            // leaves no undo step.
            if (recs > 0)
            {
                UndoManager.CommitTransaction();

                LayerManager.LayerByID(2).Visible = true;
                XtraMessageBox.Show(string.Format(Galmevo.SPCommon.Properties.StrResources.stHolesAddedAlongLines, recs));

                Invalidate(SPInvalidationSet.INVLD_MARKOUT);
            }
            else
                UndoManager.AbortTransaction();
        }
        #endregion

        #region Node Functions

        /// <summary>
        /// Returns the hole nodes in their _Nodes order and skips any node that is not a BaseHole.
        /// </summary>
        public List<BaseHole> GetOrderedBaseHoleList()
        {
            List<BaseHole> result = new List<BaseHole>();
            foreach (var node in _Nodes)
            {
                if (node is BaseHole)
                    result.Add(node as BaseHole);
            }

            return result;
        }
        #endregion

        #region Hole Functions
        /// <summary>
        /// When all is true every hole is changed, otherwise only the selected holes are. The
        /// prompt's default is the first deck factor of the first hole. A value is accepted only
        /// when it is strictly between 0.1 and 10, so "0.1" is rejected and "0.15" is applied.
        /// </summary>
        public virtual void SetLoadingFactor(bool all)
        {
            List<BaseHole> holes = _Nodes.OfType<BaseHole>().Where(x => all | x.Selected).ToList();
            if (holes.Count == 0)
                return;

            double sum = holes[0].Loading.Decks[0].LoadingFactor;

            string str;
            if (InputBoxEnh.Show(StrResources.stEnterLoadingFactor, StrResources.stLoading, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, out str, sum.ToString("f2")) != DialogResult.OK)
                return;

            // TryParse uses the current culture, and sum is reused to hold the entered value.
            if (!Double.TryParse(str, out sum) || sum <= 0.1 || sum >= 10)
            {
                XtraMessageBox.Show(string.Format(StrResources.stInvalidLoadingFactor, str));
                return;
            }

            UndoManager.BeginTransaction(StrResources.stUndoSetLoadingFactor);
            foreach (BaseHole hole in holes)
            {
                UndoManager.MarkForEditUndo(hole);
                hole.Loading.LoadingFactor = sum;
            }

            UndoManager.CommitTransaction();
            RefreshViews(false);
        }


        #endregion

        #region Harness Functions

        /// <summary>
        /// Counts the SPHarness instances among all entities.
        /// </summary>
        public virtual int HarnessCount()
        {
            int n = 0;
            foreach (BaseEntity ent in Entities())
            {
                if (ent is SPHarness)
                    n++;
            }
            return n;
        }

        /// <summary>
        /// Creates the harness on layer 32 with the name, cord resource and closed-path flag from
        /// harnessData, and builds its objects from points. The entity is added inside one undo
        /// transaction, then the timing is invalidated and the views are refreshed.
        /// </summary>
        public virtual void AddHarness(List<T3DVector> points, HarnessDesignData harnessData)
        {
            UndoManager.BeginTransaction(StrResources.stAddHarness);

            SPHarness harness = NewHarness();
            harness.Layer = LayerManager.LayerByID(32);
            harness.HarnessName = harnessData.HarnessName;
            harness.CordResource = harnessData.CordResource;
            harness.ClosedPath = harnessData.ClosedPath;

            harness.CreateObjects(points, true);

            AddEntity(harness, false);

            UndoManager.MarkForAddUndo(harness);

            UndoManager.CommitTransaction();

            Invalidate(SPInvalidationSet.INVLD_TIMING);
            RefreshViews(false);
        }

        /// <summary>
        /// Swaps the selector only on SPTie ties whose current cord resource is of TIE_CORD type,
        /// whose two ends are both harness connection points, and whose first node belongs to
        /// harness. No undo step is recorded and the views are not refreshed here.
        /// </summary>
        public void SetHarnessCordResource(SPHarness harness, ISResource cordRes)
        {
            foreach (BaseTie tie in _Ties)
            {
                if (tie is SPTie && (tie as SPTie).Selector != null && (tie as SPTie).Selector.CordResource != null && (tie as SPTie).Selector.CordResource.TieType == ISResource.TIE_CORD && tie.Node1 is SPHarnessConnectionPoint && tie.Node2 is SPHarnessConnectionPoint && tie.Node1.Group == harness)
                {
                    (tie as SPTie).Selector = Resources.GetSelector(cordRes.GetRID());
                }
            }
        }

        #endregion

        #region Blast Model Functions

        /// <summary>
        /// The scaled distance for each charge is the 3D distance to its notional point divided by
        /// the square root of its explosive weight. For example, 20 away from 16 of charge gives
        /// 20/4 = 5. The lowest value wins and also sets dist, charge and holeID. Charges with no
        /// weight are skipped, so with none found the method returns false and leaves holeID as "?"
        /// and msd as 1e32.
        /// </summary>
        public virtual bool CalculateMSD(T3DVector coords, out string holeID, out double msd, out double dist, out double charge)
        {
            holeID = "?";
            msd = 1e32;
            charge = 0;
            dist = 0;

            foreach (BaseNode node in _Nodes)
            {
                if (node is BaseHole)
                {
                    BaseHole hole = node as BaseHole;
                    for (int q1 = 0; q1 < hole.Charges.Length; q1++)
                    {
                        if (hole.Charges[q1].ExplWeight > 0)
                        {
                            double weight;
                            T3DVector cpoint = hole.CalcNotionalChargeCoord(q1, out weight);

                            double tmsd = Math.Sqrt(Math.Pow(coords.X - cpoint.X, 2) + Math.Pow(coords.Y - cpoint.Y, 2) + Math.Pow(coords.Z - cpoint.Z, 2)) / Math.Sqrt(hole.Charges[q1].ExplWeight);
                            if (tmsd < msd)
                            {
                                msd = tmsd;
                                charge = hole.Charges[q1].ExplWeight;
                                dist = Math.Sqrt(Math.Pow(coords.X - cpoint.X, 2) + Math.Pow(coords.Y - cpoint.Y, 2) + Math.Pow(coords.Z - cpoint.Z, 2));
                                holeID = hole.HoleID;
                            }
                        }
                    }
                }
            }

            return msd < 1e32;
        }

        #endregion

        #region Leadin Functions

        /// <summary>
        /// Virtual, so a derived blast can return a different layer than ID 8.
        /// </summary>
        protected virtual ILayer GetHarnessInitSysLayer()
        {
            return LayerManager.LayerByID(8);
        }

        /// <summary>
        /// Returns a new list holding only the SPEBSLeadin entries of _Leadins.
        /// </summary>
        public List<SPEBSLeadin> GetEBSLeadins()
        {
            return _Leadins.OfType<SPEBSLeadin>().ToList();
        }

        #endregion

        /// <summary>
        /// The base class has no after-print data; derived classes may override this.
        /// </summary>
        public virtual object GetAfterPrintRenderData()
        {
            return null;
        }

        #region Blast Bounds

        /// <summary>
        /// Closed polylines drawn on layer 5 take priority. collarOnly matters only when there are
        /// none and the bounds are computed.
        /// </summary>
        public List<EVPolyline> GetBlastBounds(bool collarOnly = false)
        {
            var bounds = UserBlastBounds();
            return bounds == null || bounds.Count == 0 ? MakeBlastBounds(collarOnly) : bounds;
        }

        /// <summary>
        /// Returns null when layer 5 is not a BaseLayer, and an empty list when it holds no closed
        /// polylines.
        /// </summary>
        public List<EVPolyline> UserBlastBounds()
        {
            BaseLayer layer = LayerManager.LayerByID(5) as BaseLayer;
            if (layer == null)
                return null;

            return layer.Entities.OfType<PolylineClass>()
                .Where(x => x.PolylineType == PolylineClassType.Closed)
                .Select(x => new EVPolyline(true, x.CoordsList)).ToList();
        }

        /// <summary>
        /// Builds a Voronoi-based boundary from the collars, adding the toes unless collarOnly is
        /// set. The resolution is 30 × diameter / 1000 of the first hole, so a diameter of 100
        /// gives 3.0. With no holes the library default minimum extent is used.
        /// </summary>
        public virtual List<EVPolyline> MakeBlastBounds(bool collarOnly)
        {
            IEnumerable<T3DVector> pointList = Holes().Select(x => x.Coords);
            if (!collarOnly)
            {
                pointList = pointList.Concat(Holes().Select(x => x.ToePt));
            }
            BaseHole firstHole = Holes().FirstOrDefault();
            double res = firstHole == null ? EVVoronoiArea.DEF_MIN_EXTENT : firstHole.Diameter * 30/1000;
            var bounds = EVVoronoiArea.GetBlastBoundary(pointList, res);
            if (bounds == null)
                return null;

            return bounds.Select(x => new EVPolyline(true, x)).ToList();
        }

        /// <summary>
        /// Takes a concave hull of points, then offsets it by polygonOffset with Clipper. Returns
        /// null if the hull cannot be formed.
        /// </summary>
        public List<EVPolyline> MakeBlastBoundsConcaveHull(IEnumerable<T3DVector> points, double polygonOffset)
        {
            double maxEdgeLength = -1;
            List<T3DVector> concaveHullPoints = EVDelaunay.GetConcaveHull_LongestEdge(points, maxEdgeLength);
            if (concaveHullPoints == null)
                return null;

            List<List<T3DVector>> boundPoints = ClipperInterface.Offset(concaveHullPoints, true, polygonOffset, false);
            return boundPoints.Select(x => new EVPolyline(true, x)).ToList();
        }

        /// <summary> Make a list of polylines to indicate the perimeter of the blast
        /// 
        /// Perimeter is created from combined buffer shapes around each hole and using the outer
        /// perimeter to capture all of the holes with a radius offset
        /// </summary>
        /// <param name="collarOnly">Indicates if only the collars should be used, otherwise the toes are added</param>
        /// <param name="polygonOffset">Size of the polygon offset</param>
        /// <returns></returns>
        public List<EVPolyline> MakeBlastBoundsByOffset(bool collarOnly, double polygonOffset)
        {
            // Returns null when there are no nodes, and again below when no hole points remain.
            if (_Nodes.Count == 0)
                return null;

            List<T3DVector> pointList = new List<T3DVector>(Holes().Select(x => x.Coords));
            // A toe is skipped unless it differs from the collar by more than 0.001 in X or Y, so
            // vertical holes add no duplicate plan point.
            if (!collarOnly)
            {
                //only add the toe point if it is different from the collar position
                pointList.AddRange(Holes().Where(x => Math.Abs(x.Coords.X - x.ToePt.X) > 0.001 || Math.Abs(x.Coords.Y - x.ToePt.Y) > 0.001
                  ).Select(x => x.ToePt));
            }

            if (pointList.Count == 0)
                return null;

            return MakeBlastBoundsByOffset(pointList, polygonOffset);
        }

        /// <summary>
        /// Each point becomes a square with corners 0.1 from it so Clipper has a polygon to offset.
        /// For small offsets the buffers are grown by polygonOffset plus 30 × mean diameter / 1000
        /// and then shrunk by the extra, which merges nearby buffers while the net growth stays
        /// polygonOffset. For example, a mean diameter of 100 and an offset of 2 grow by 5 and
        /// shrink by 3.
        /// </summary>
        public List<EVPolyline> MakeBlastBoundsByOffset(IEnumerable<T3DVector> points, double polygonOffset)
        {
            List<List<T3DVector>> pointLists = new List<List<T3DVector>>();
            foreach (T3DVector v in points)
                pointLists.Add(new List<T3DVector>() { v.Add(0.1, 0, 0),v.Add(0,0.1,0),
                   v.Add(-0.1, 0, 0), v.Add(0, -0.1, 0) });

            if (pointLists.Count < 1)
                return null;

            // The mean is taken over all holes of the blast, not over points, and Average throws
            // when there are no holes.
            double meanHoleSize = Holes().Average(x => x.Diameter)/1000;
            List<List<T3DVector>> boundPoints;
            if(polygonOffset > (30 * meanHoleSize))
                boundPoints = ClipperInterface.Offset(pointLists, true, polygonOffset, true);
            else
            {
                boundPoints = ClipperInterface.Offset(pointLists, true, polygonOffset + (30 * meanHoleSize), true);
                boundPoints = ClipperInterface.Offset(boundPoints, true, (-30 * meanHoleSize), true);
            }

            return boundPoints.Select(x => new EVPolyline(true, x)).ToList();
        }

        public void MakeClearanceZone(double radius, bool allHoles)
        {
            bool useConcaveHull = false;
            if (_Nodes.Count == 0)
                return;

            List<List<T3DVector>> boundPoints;
            if (useConcaveHull)
            {
                List<T3DVector> holePoints = new List<T3DVector>();
                foreach (BaseHole hole in Holes())
                {
                    if (allHoles || hole.Selected)
                        holePoints.Add(hole.Coords);
                }

                if (holePoints.Count < 3)
                    return;

                double maxEdgeLength = -1;
                List<T3DVector> concaveHullPoints = EVDelaunay.GetConcaveHull_LongestEdge(holePoints, maxEdgeLength);
                if (concaveHullPoints == null)
                    return;

                boundPoints = ClipperInterface.Offset(concaveHullPoints, true, radius, true);
            }
            else
            {
                // Each hole chosen by allHoles or its selection state gets a small square,
                // buffered by radius; overlapping buffers join into fewer polygons.
                List<List<T3DVector>> pointLists = new List<List<T3DVector>>();
                foreach (BaseHole hole in Holes())
                {
                    if (allHoles || hole.Selected)
                        pointLists.Add(new List<T3DVector>() { hole.Coords.Add(0.1,0, 0), hole.Coords.Add(0, 0.1, 0),
                    hole.Coords.Add(-0.1, 0, 0), hole.Coords.Add(0, -0.1, 0) });
                }

                if (pointLists.Count < 1)
                    return;

                boundPoints = ClipperInterface.Offset(pointLists, true, radius, true);

            }
            if (boundPoints.Count == 0)
                return;

            // Each polygon becomes a closed polyline on layer 70, which is made visible, all
            // inside one undo transaction. The selection is then cleared and the blast is marked
            // dirty.
            UndoManager.BeginTransaction(StrResources.stMakeClearanceZone);

            ILayer layer = LayerManager.LayerByID(70);
            layer.Visible = true;

            foreach (List<T3DVector> pts in boundPoints)
            {
                PolylineClass pl = new PolylineClass(PolylineClassType.Closed);

                pl.Layer = layer;
                pl.CoordsList.AddRange(pts);

                AddEntity(pl, false);
                UndoManager.MarkForAddUndo(pl);
            }

            UndoManager.CommitTransaction();

            SelectNone();
            IsDirty = true;
            RefreshViews(false);
        }

        /// <summary>
        /// Resolves the hole set from holeSelection and delegates to the overload that takes a list
        /// of holes.
        /// </summary>
        public List<EVPolyline> GetExclusionZone(double radius, ItemSelection holeSelection)
        {
            return GetExclusionZone(HolesOfSelection(holeSelection),
                               radius);
        }

        /// <summary>
        /// Builds the same radius buffer as a clearance zone but returns polylines without adding
        /// entities. Every vertex takes the mean collar Z of the holes, and an empty hole set
        /// returns null.
        /// </summary>
        public List<EVPolyline> GetExclusionZone(IEnumerable<BaseHole> holes, double radius)
        {
            List<List<T3DVector>> pointLists = holes.Select(x =>
            new List<T3DVector>() {x.Coords.Add(0.1, 0, 0), x.Coords.Add(0, 0.1, 0),
                    x.Coords.Add(-0.1, 0, 0), x.Coords.Add(0, -0.1, 0) }).ToList();
            if (pointLists.Count == 0)
                return null;

            List<List<T3DVector>> boundPoints = ClipperInterface.Offset(pointLists, true, radius, true);
            if (boundPoints.Count == 0)
                return null;

            double aveZ = holes.Average(x => x.Coords.Z);
            return boundPoints.Select(x => EVPolyline.UseAverageZ(true, x, aveZ)).ToList();
        }

        /// <summary>
        /// Each hole gets a circle of about 51 vertices, stepping 0.1256 radians, and the circles
        /// are unioned. When drapeOnSurface is set and surface is given, each vertex is draped onto
        /// the surface, vertices that fail to drape are dropped, and rings left with three or fewer
        /// points are discarded. Otherwise each vertex takes the mean collar Z.
        /// </summary>
        public List<EVPolyline> GetExclusionZoneFaster(IEnumerable<BaseHole> holes, double radius, bool drapeOnSurface = false, ISurface surface = null)
        {
            List<T3DVector> circle = new List<T3DVector>();
            for (double d = 0; d < Math.PI * 2; d += 0.1256)
                circle.Add(new T3DVector(radius * Math.Cos(d), radius * Math.Sin(d), 0));

            List<EVPolyline> lista = holes.Select(x =>
            new EVPolyline(true, circle.Select(y => x.Coords + y))).ToList();
            if (lista.Count == 0)
                return null;

            List<List<T3DVector>> boundPoints = ClipperInterface.UnionMany(lista);
            if (boundPoints.Count == 0)
                return null;

            var aveZ = holes.Average(x => x.Coords.Z);
            if (drapeOnSurface && surface != null)
            {
                List<EVPolyline> drapedList = new List<EVPolyline>();
                foreach (List<T3DVector> t3Ds in boundPoints)
                {
                    List<T3DVector> drapedPoints = new List<T3DVector>();
                    foreach (T3DVector x in t3Ds)
                        if (surface.DrapePointOnSurface(x))
                            drapedPoints.Add(x);

                    if (drapedPoints.Count > 2)
                        drapedList.Add(new EVPolyline(true, drapedPoints));
                }

                return drapedList;
            }

            return boundPoints.Select(x => EVPolyline.UseAverageZ(true, x, aveZ)).ToList();
        }

        #endregion
        #endregion
    }
}
