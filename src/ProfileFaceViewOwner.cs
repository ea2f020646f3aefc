/*
 * Builds and prints a vertical face view of a single hole. The constructor fills the owner with a
 * polyline of the hole's path and one labelled point per burden exceedance record, each placed on
 * a layer from MakeDefaultLayers. AddEntity keeps SurveyEntities, the list that GetExtents,
 * GetCount and PrintRender walk. GetTransform gives a transform built from the hole collar and
 * SliceDir, which FaceViewPrintScaleViewport applies before mapping points onto the page.
 * SetExtents must be called on the viewport before WorldToRect, because its midpoint starts null
 * and every point is placed relative to it.
 */
using System;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
    class ProfileFaceViewOwner : BaseEntityOwner, IScalePrint
    {
        /// <summary>
        /// Group ID under which MakeDefaultLayers puts all three layers.
        /// </summary>
        static int MAIN_LAYER_GROUP = 1;

        /// <summary>
        /// Layer IDs are used both to create layers in MakeDefaultLayers and to look them up with
        /// LayerByID when entities are added, so each must stay distinct.
        /// </summary>
        public static int LAYER_HOLETRACK_DATA = 1;
        public static int LAYER_POINTS_DATA = 2;
        public static int LAYER_GRID_DATA = 3;

        public string _PrintTitle;
        public T3DVector _Origin;

        /// <summary>
        /// Hole whose track and burden exceedance points the constructor loads.
        /// </summary>
        private SPHole _CurrentHole { get; set; }


        string strGroup = "group";
        string strLAYER_HOLETRACK_DATA = "holes";
        string strLAYER_POINTS_DATA = "points";
        string strLAYER_GRID_DATA = "grid";

        public ProfileFaceViewOwner(SPHole currentHole)
        {
            _CurrentHole = currentHole;

            PolylineClass trak = new PolylineClass(PolylineClassType.Polyline);
            // The boretrack polyline is used when the hole has boretrack data; otherwise the
            // hole's own coordinate list draws the track.
            if (_CurrentHole.HasBoretrakData())
            {
                trak.CoordsList.AddRange(_CurrentHole.Boretrack.TrakPolyline);
            } else
            {
                trak.CoordsList.AddRange(_CurrentHole.CoordsList);
            }
            trak.Layer = LayerManager.LayerByID(LAYER_HOLETRACK_DATA);
            AddEntity(trak, false);

            // Burden records come from DevProfile when it is set, else from BaseProfile.
            SPProfile profile = _CurrentHole.DevProfile ?? _CurrentHole.BaseProfile;
            foreach (BurdenExceedanceRec rec in profile.BurdenExceedance)
            {
                PointClass p = new PointClass(rec.BurdenPoint, LayerManager.LayerByID(LAYER_POINTS_DATA));
                p.DisplayText = string.Format("{0:f1}@{1:f1}", rec.BurdenX, rec.DepthX);
                AddEntity(p, false);
            }

        }

        /// <summary>
        /// Rounds x to the nearest multiple of round. Math.Round uses banker's rounding by default,
        /// so NiceNum(125, 10) gives 120 while NiceNum(126, 10) gives 130.
        /// </summary>
        private double NiceNum(double x, double round)
        {
            return Math.Round(x / round) * round;
        }

        protected override void MakeDefaultLayers()
        {
            // Groups are cleared first, so repeated calls rebuild one group holding exactly these
            // three layers.
            LayerManager.Groups.Clear();
            LayerManager.EnsureGroupExists(MAIN_LAYER_GROUP, strGroup, 0);
            // The hole track layer becomes the default layer for entities that are given no layer.
            LayerManager.DefaultLayer = CreateOneLayer(MAIN_LAYER_GROUP, LAYER_HOLETRACK_DATA, strLAYER_HOLETRACK_DATA, System.Drawing.Color.Black, false, false, BaseLayer.LayerLineStyle.Tiny);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_POINTS_DATA, strLAYER_POINTS_DATA, System.Drawing.Color.Black, false, false, BaseLayer.LayerLineStyle.Wide).ShowLabels = true;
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

        /// <summary>
        /// Grows one bounding box over every entity in SurveyEntities.
        /// </summary>
        public T3DRectPrism GetExtents()
        {
            T3DRectPrism extents = new T3DRectPrism();
            foreach (BaseEntity e in SurveyEntities)
            {
                // SPHole is tested before ICoordinate and ICoordinateList. Because the branches
                // are else-if, an entity that matches several is handled only by the first, so
                // hole profiles are included.
                if (e is SPHole)
                {
                    extents.Include((e as SPHole).Coords);

                    // A hole with no base profile, or no vertical profile, adds only its collar to
                    // the box.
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
                    extents.Include((e as ICoordinateList));
                }
            }
            return extents;

        }

        /// <summary>
        /// Shifts by the negated collar position and rotates about Z by the hole's SliceDir.
        /// ReadyToUse is called once all steps are added, before the transform is returned.
        /// </summary>
        public T3DTransform GetTransform(SPHole currentHole)
        {
            T3DTransform t = new T3DTransform();
            t.Translate(-currentHole.Coords.X, -currentHole.Coords.Y, -currentHole.Coords.Z);
            t.RotateAboutZ(currentHole.SliceDir);

            t.ReadyToUse();
            return t;
        }

        #region《IPrint interface》
        public void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
            // The grid is drawn first so the entities paint on top of it.
            Printing.ProfileWorkboxEntityOwner.PrintGrid(gr, rect, viewport, _Origin);
            foreach (BaseEntity e in SurveyEntities)
            {
                // Holes go through the hole renderer below; every other entity renders itself.
                if (e is BaseHole)
                {
                    PrintRender(gr, rect, viewport, e as BaseHole, true);
                }
                else
                {
                    e.PrintRender(gr, rect, viewport, screenPrint);
                }
            }

            if (!string.IsNullOrEmpty(_PrintTitle))
            {
                using (System.Drawing.Font printFont = new System.Drawing.Font("Tahoma", 8))
                {
                    System.Drawing.SizeF size = gr.MeasureString(_PrintTitle, printFont);
                    // The title is centred on the rect's top edge. For Left 0, Right 400 and a
                    // measured width of 100, it starts at x 150.
                    gr.DrawString(_PrintTitle, printFont, System.Drawing.Brushes.Black, new System.Drawing.PointF((rect.Left + rect.Right - size.Width) / 2f, rect.Top));
                }
            }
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
            // Adds to the base collection first, then to SurveyEntities, which this class's
            // extents, count and rendering read.
            base.AddEntity(entity, silent);

            this.SurveyEntities.Add(entity);

        }

        /// <summary>
        /// 从数据库中去掉图形
        /// </summary>
        /// <param name="entity">图形对象</param>
        public override void RemoveEntity(BaseEntity entity, bool massive)
        {
            // Only SurveyEntities is updated here, and that is the list GetExtents, GetCount and
            // PrintRender walk.
            this.SurveyEntities.Remove(entity);
        }

        /// <summary>
        /// Draws a hole as a collar circle plus, for an SPHole with a base profile, its track.
        /// </summary>
        public void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, BaseHole hole, bool showLabels)
        {
            int iSize = 5;
            System.Drawing.Color c1 = System.Drawing.Color.Black;
            System.Drawing.Color c2 = System.Drawing.Color.Blue;

            System.Drawing.Point sp = viewport.WorldToRect(hole.Coords, rect);

            using (System.Drawing.Pen p = new System.Drawing.Pen(c1))
            {
                using (System.Drawing.Pen p1 = new System.Drawing.Pen(c1))
                {
                    p1.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    // iSize / 2 is integer division, so the 5-pixel circle's box starts 2 pixels
                    // left of and above the collar point.
                    gr.DrawEllipse(p, sp.X - iSize / 2, sp.Y - iSize / 2, iSize, iSize);


                    // Only an SPHole with a base profile gets a track; any other hole shows just
                    // the collar circle.
                    if (hole is SPHole && ((SPHole)hole).BaseProfile != null)
                    {
                        SPProfile prof = ((SPHole)hole).BaseProfile;
                        List<System.Drawing.Point> pts = new List<System.Drawing.Point>();
                        if (prof.VertProfile != null)
                        {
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
        }

        public object GetAfterPrintRenderData()
        {
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Page viewport for the face view. Points are transformed, then placed by their X across the
    /// page and Z up the page, about a midpoint fixed by SetExtents.
    /// </summary>
    public class FaceViewPrintScaleViewport : DefaultReportViewport
    {
        /// <summary>
        /// Transformed centre of the extents. It is null until SetExtents runs, and WorldToRect
        /// reads it for every point.
        /// </summary>
        private T3DVector _MidPt = null;
        public FaceViewPrintScaleViewport(int width, int height, T3DTransform transform, double printScale, double textSize, bool blackAndWhite)
            : base(width, height, transform, printScale, textSize, blackAndWhite)
        {
            _PrintFont = new System.Drawing.Font("Tahoma", 8);
        }

        public void SetExtents(T3DRectPrism extents)
        {
            // Both corners are transformed and their midpoint (fraction 0.5) becomes the page
            // centre.
            T3DVector v = new T3DVector(extents.MinPt);
            _Transform.ApplyTransform(v);
            T3DVector v2 = new T3DVector(extents.MaxPt);
            _Transform.ApplyTransform(v2);
            _MidPt = T3DVector.FindIntermediate(v, v2, 0.5);
        }
        public override System.Drawing.Point WorldToRect(T3DVector coords, System.Drawing.Rectangle rect)
        {
            T3DVector v = new T3DVector(coords);
            _Transform.ApplyTransform(v);
            // X is negated (mirrored) about the midpoint.
            double dX = -(v.X - _MidPt.X) * _PrintScale;
            // Example: midpoint X 10 and Z 5, point X 12 and Z 8, scale 2. This gives dX = -4 and
            // dY = 6, so in a rect spanning 0..400 by 0..300 the pixel is (196, 144).
            double dY = (v.Z - _MidPt.Z) * _PrintScale;

            // Screen Y grows downward, so dY is subtracted. The rect centre uses integer division
            // of the summed bounds.
            return new System.Drawing.Point(Convert.ToInt32(dX + (rect.Left + rect.Right) / 2),
                                            Convert.ToInt32(-dY + (rect.Top + rect.Bottom) / 2));

        }

    }
}
