/*
 * Builds and prints a plan overview of a blast around one current hole. The constructor clones
 * each front-row hole and copies each contour onto owner layers. It picks a baseline: the current
 * hole's row baseline, else the blast's first baseline, else none. SetGrid can then add grid lines
 * and labels as ordinary entities. GetTransform centres and turns the view on the baseline
 * midpoint, or on the extents centre when there is no baseline. OverviewPrintScaleViewport applies
 * the inverse of that transform to put points on the page, where PrintRender draws every entity
 * and highlights the current hole.
 */
using System;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    class ProfileOverviewOwner : BaseEntityOwner, IScalePrint
    {
        static int MAIN_LAYER_GROUP = 1;

        public static int LAYER_HOLETRACK_DATA = 1;
        public static int LAYER_POLYLINE_DATA = 2;
        public static int LAYER_GRID_DATA = 3;

        /// <summary>
        /// Used in PrintRender to highlight the matching hole; it may be null.
        /// </summary>
        private SPHole CurrentHole { get; set; }
        /// <summary>
        /// Sets the view centre and angle in GetTransform; when null, the extents are used instead.
        /// </summary>
        public BaseBaseline Baseline { get; set; }

        string strGroup = "group";
        string strLAYER_HOLETRACK_DATA = "holes";
        string strLAYER_POLYLINE_DATA = "contours";
        string strLAYER_GRID_DATA = "grid";

        public ProfileOverviewOwner(SPBlast blast, List<EVPolyline> contours, SPHole currentHole)
        {
            CurrentHole = currentHole;

            // add in the front row holes
            foreach (BaseHole h in blast.Holes())
            {
                // Only SPHoles flagged as front row are shown; other holes are skipped.
                if (h is SPHole && (h as SPHole).IsFrontRow())
                {
                    // Clones are added, so assigning the overview layer leaves the blast's own
                    // hole objects on their layers.
                    BaseHole h2 = ((BaseHole)h.Clone());
                    h2.Layer = null;
                    h2.Layer = this.LayerManager.LayerByID(LAYER_HOLETRACK_DATA);
                    AddEntity(h2, false);
                }
            }

            // pick up the Baseline
            if (currentHole != null && currentHole.Row != null && currentHole.Row.Baseline != null)
            {
                Baseline = currentHole.Row.Baseline;
            }
            else
            {
                // When there is no row baseline, the blast's first baseline is used, or null when
                // the blast has none.
                Baseline = blast.Baselines.Count == 0 ? null : blast.Baselines[0];
            }

            // add in the contours
            foreach (EVPolyline p in contours)
            {
                PolylineClass p1 = new PolylineClass(PolylineClassType.Polyline);
                // Contour points are copied into a new polyline placed on the contours layer.
                p1.CoordsList.AddRange(p.CoordsList);
                p1.Layer = LayerManager.LayerByID(LAYER_POLYLINE_DATA);
                AddEntity(p1, false);

            }
        }

        /// <summary>
        /// Rounds x to the nearest multiple of round with banker's rounding. For example, 123 with
        /// 10 gives 120, and 125 with 10 gives 120.
        /// </summary>
        private double NiceNum(double x, double round)
        {
            return Math.Round(x / round) * round;
        }
        /// <summary>
        /// Adds grid lines and their labels as entities. After this call they also count in
        /// GetExtents, GetCount and the extents fallback of GetTransform.
        /// </summary>
        public void SetGrid(T3DRectPrism extents)
        {
            // The spacing is 10 when metric; otherwise it is 20 passed through ConvertExternal.
            double gridspacing = UnitsMgr.IsMetric ? 10 : UnitsMgr.ConvertExternal(20, UnitType.Default);

            // The minima are snapped to the nearest grid multiple in converted units, converted
            // back, then pushed out 5 spacings. The maxima are only pushed out 5 spacings. Example
            // with identity conversion: min X 123 and spacing 10 give 120 - 50 = 70.
            double mnx = UnitsMgr.ConvertExternal(NiceNum(UnitsMgr.Convert(extents.MinX, UnitType.Default), UnitsMgr.Convert(gridspacing, UnitType.Default)), UnitType.Default) - 5 * gridspacing;
            double mxx = extents.MaxX + 5 * gridspacing;
            double mny = UnitsMgr.ConvertExternal(NiceNum(UnitsMgr.Convert(extents.MinY, UnitType.Default), UnitsMgr.Convert(gridspacing, UnitType.Default)), UnitType.Default) - 5 * gridspacing;
            double mxy = extents.MaxY + 5 * gridspacing;


            // One vertical line at each X from mnx up to mxx, each spanning mny to mxy.
            for (double d = mnx; d <= mxx; d += gridspacing)
            {
                PolylineClass p = new PolylineClass(PolylineClassType.Polyline);
                p.Layer = LayerManager.LayerByID(LAYER_GRID_DATA);
                p.CoordsList.Add(new T3DVector(d, mny, 0));
                p.CoordsList.Add(new T3DVector(d, mxy, 0));
                AddEntity(p, false);

                // The label sits 6 spacings above mny, one spacing past the snapped minimum Y. It
                // shows the converted X with no decimals.
                SimpleText t = new SimpleText(new T3DVector(d, mny + 6 * gridspacing, 0), LayerManager.LayerByID(LAYER_GRID_DATA), UnitsMgr.Convert(d, UnitType.Default).ToString("f0"));
                t.TextSize = 8;
                AddEntity(t, false);
            }

            // One horizontal line at each Y from mny up to mxy, each spanning mnx to mxx.
            for (double d = mny; d <= mxy; d += gridspacing)
            {
                PolylineClass p = new PolylineClass(PolylineClassType.Polyline);
                p.Layer = LayerManager.LayerByID(LAYER_GRID_DATA);
                p.CoordsList.Add(new T3DVector(mnx, d, 0));
                p.CoordsList.Add(new T3DVector(mxx, d, 0));
                AddEntity(p, false);


                // The label sits one spacing right of the snapped minimum X and shows the
                // converted Y.
                SimpleText t = new SimpleText(new T3DVector(mnx + 6 * gridspacing, d, 0), LayerManager.LayerByID(LAYER_GRID_DATA), UnitsMgr.Convert(d, UnitType.Default).ToString("f0"));
                t.TextSize = 8;
                AddEntity(t, false);
            }
        }

        protected override void MakeDefaultLayers()
        {
            // Groups are cleared first, so repeated calls rebuild one group holding exactly these
            // three layers.
            LayerManager.Groups.Clear();
            LayerManager.EnsureGroupExists(MAIN_LAYER_GROUP, strGroup, 0);
            // The hole layer becomes the default layer; contours are drawn wide in navy, and the
            // grid tiny in gray.
            LayerManager.DefaultLayer = CreateOneLayer(MAIN_LAYER_GROUP, LAYER_HOLETRACK_DATA, strLAYER_HOLETRACK_DATA, System.Drawing.Color.Black, false, false, BaseLayer.LayerLineStyle.Default);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_POLYLINE_DATA, strLAYER_POLYLINE_DATA, System.Drawing.Color.Navy, false, false, BaseLayer.LayerLineStyle.Wide);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_GRID_DATA, strLAYER_GRID_DATA, System.Drawing.Color.Gray, false, false, BaseLayer.LayerLineStyle.Tiny);
        }

        private ILayer CreateOneLayer(int groupID, int layerID, string layerName, System.Drawing.Color color, bool frozen, bool locked, BaseLayer.LayerLineStyle style)
        {
            // Frozen and locked flags are applied as passed, and labels are switched on for every
            // layer made here.
            ILayer layer = LayerManager.EnsureLayerExists(groupID, layerID, layerName, color, style, BaseLayer.LayerPointStyle.E_Nothing, BaseLayer.LayerBrushStyle.Default, false);
            layer.Frozen = frozen;
            layer.Locked = locked;
            layer.ShowLabels = true;

            return layer;
        } // CreateOneLayer()


        public T3DRectPrism GetExtents()
        {
            T3DRectPrism extents = new T3DRectPrism();
            foreach (BaseEntity e in SurveyEntities)
            {
                // SPHole is tested before the coordinate interfaces, so an entity that matches
                // several is handled only by the first branch and hole profiles are included.
                if (e is SPHole)
                {
                    extents.Include((e as SPHole).Coords);

                    if ((e as SPHole).BaseProfile != null && (e as SPHole).BaseProfile.VertProfile != null)
                    {
                        foreach (T3DVector v in (e as SPHole).BaseProfile.VertProfile)
                            extents.Include(v);
                    }
                }
                else if (e is ICoordinate)
                {
                    extents.Include((e as ICoordinate).Coords);
                }
                else if (e is ICoordinateList)
                {
                    // Every vertex of a coordinate list is added one by one.
                    foreach (T3DVector v in (e as ICoordinateList).CoordsList)
                        extents.Include(v);
                }
            }
            return extents;

        }

        /// <summary>
        /// Builds the view frame that OverviewPrintScaleViewport inverts to bring world points into
        /// page coordinates.
        /// </summary>
        public T3DTransform GetTransform()
        {
            T3DTransform t = new T3DTransform();
            if (Baseline == null)
            {
                // Extents come from SurveyEntities, so grid entities added by SetGrid widen them
                // and shift the centre.
                T3DRectPrism extents = GetExtents();

                // Without a baseline, the frame is turned a quarter turn (PI/2) and centred on the
                // extents.
                t.RotateAboutZ(Math.PI / 2);
                t.Translate(extents.Centre());
            }
            else
            {
                double dX, dY, dZ;
                Baseline.GetAngles(out dX, out dY, out dZ);
                // With a baseline, the frame is turned by PI/2 minus the first angle from
                // GetAngles and centred on the baseline's midpoint, halfway between start and end.
                t.RotateAboutZ((Math.PI / 2) - dX);
                t.Translate(T3DVector.FindIntermediate(Baseline.StartCoords, Baseline.EndCoords, 0.5));
            }

            // ReadyToUse is called after all steps and before the transform is returned.
            t.ReadyToUse();
            return t;
        }

        #region《IPrint interface》
        /// <summary>
        /// Draws entities in SurveyEntities order, so later ones, such as a grid added by SetGrid
        /// after construction, are drawn over earlier ones. Unlike the face view, no separate grid
        /// routine or title is drawn.
        /// </summary>
        public void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
            foreach (BaseEntity e in SurveyEntities)
            {
                if (e is BaseHole)
                {
                    PrintRender(gr, rect, viewport, e as BaseHole, true);
                }
                else
                {
                    e.PrintRender(gr, rect, viewport, screenPrint);
                }
            }
        }

        public object GetAfterPrintRenderData()
        {
            return null;
        }
        #endregion

        #region《Properties\Indexers》

        /// <summary>
        /// Get number of items in Survey Points collection
        /// </summary>
        /// <returns></returns>
        public override int GetCount()
        {
            return this.SurveyEntities.Count;
        }

        #endregion//<Properties\Indexers>

        #region《Methods\Operators》

        /// <summary>
        /// 添加图型到数据库
        /// </summary>
        /// <param name="entity">图形对象</param>
        public override void AddEntity(BaseEntity entity, Boolean silent = false)
        {
            base.AddEntity(entity, silent);
            
            this.SurveyEntities.Add(entity);

        }

        /// <summary>
        /// 从数据库中去掉图形
        /// </summary>
        /// <param name="entity">图形对象</param>
        public override void RemoveEntity(BaseEntity entity, bool massive)
        {
            this.SurveyEntities.Remove(entity);
        }

        /// <summary>
        /// Draws a hole as a collar circle, its track when it is an SPHole with a base profile, and
        /// optionally its ID.
        /// </summary>
        public void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, BaseHole hole, bool showLabels)
        {
            int iSize = 5;
            System.Drawing.Color c1 = System.Drawing.Color.Black;
            System.Drawing.Color c2 = System.Drawing.Color.Blue;
            // Holes are matched by Guid because the owner holds clones, not the blast's own hole
            // objects. The current hole is drawn red at twice the usual size.
            if (this.CurrentHole != null && hole.Guid == this.CurrentHole.Guid)
            {
                iSize = 10;
                c1 = System.Drawing.Color.Red;
                c2 = System.Drawing.Color.Red;
            }

            System.Drawing.Point sp = viewport.WorldToRect(hole.Coords, rect);

            using (System.Drawing.Pen p = new System.Drawing.Pen(c1))
            {
                using (System.Drawing.Pen p1 = new System.Drawing.Pen(c1))
                {
                    p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    // iSize / 2 is integer division, so a 5-pixel circle's box starts 2 pixels
                    // from the collar point and a 10-pixel one starts 5 pixels away.
                    gr.DrawEllipse(p, sp.X - iSize / 2, sp.Y - iSize / 2, iSize, iSize);
                    

                    // Only an SPHole with a base profile gets a track; any other hole shows just
                    // the circle and label.
                    if (hole is SPHole && ((SPHole)hole).BaseProfile != null)
                    {
                        SPProfile prof = ((SPHole)hole).BaseProfile;
                        List<System.Drawing.Point> pts = new List<System.Drawing.Point>();
                        if (prof.VertProfile != null) { 
                            foreach (T3DVector v in prof.VertProfile)
                            {
                                pts.Add(viewport.WorldToRect(v, rect));
                            }

                            // DrawLines throws when fewer than two points are given, so a vertical
                            // profile with zero or one point draws no track.
                            if (pts.Count >= 2)
                                gr.DrawLines(p, pts.ToArray());
                        }
                        else
                        {
                            // Without a vertical profile, a dotted straight segment is drawn from
                            // collar to toe.
                            pts.Add(viewport.WorldToRect(hole.Coords, rect));
                            pts.Add(viewport.WorldToRect(hole.ToePt, rect));
                            gr.DrawLines(p1, pts.ToArray());
                        }

                    }
                }
            }

            // The HoleID is drawn in a block from CreateRightBlock, anchored at the collar pixel,
            // in c2 on white. The current hole's ID therefore shows in red.
            if (showLabels)
            {
                TextBlock textBlock = TextBlock.CreateRightBlock();
                textBlock.Add(hole.HoleID, c2, System.Drawing.Color.White);
                textBlock.PrintRender(gr, viewport, sp, 0, 0, 0, 0);
            }
        }
        #endregion
    }

    /// <summary>
    /// Page viewport for the overview. World points are taken through the inverse of the owner's
    /// transform, then view X points up the page and view Y points left.
    /// </summary>
    public class OverviewPrintScaleViewport : DefaultReportViewport
    {
        public OverviewPrintScaleViewport(int width, int height, T3DTransform transform, double printScale, double textSize, bool blackAndWhite)
            : base(width, height, transform, printScale, textSize, blackAndWhite)
        {
            // The font size is taken from textSize through MMToPoint.
            _PrintFont = new System.Drawing.Font("Tahoma", DefaultReportViewport.MMToPoint((float)textSize));
        }

        public override System.Drawing.Point WorldToRect(T3DVector coords, System.Drawing.Rectangle rect)
        {
            T3DVector v = new T3DVector(coords);
            // Without a transform, world coordinates are used as they are.
            if (_Transform != null)
                _Transform.ApplyInversion(v);
            // Example: after inversion v = (3, 4) with scale 2, so dX = -8 and dY = 6. In a rect
            // spanning 0..400 by 0..300 the pixel is (192, 144).
            double dX = -v.Y * _PrintScale;
            double dY = v.X * _PrintScale;

            return new System.Drawing.Point(Convert.ToInt32(dX + (rect.Left + rect.Right) / 2),
                                            Convert.ToInt32(-dY + (rect.Top + rect.Bottom) / 2));

        }

    }
}
