/*
 * Holds the entities of a profile workbox and prints them to scale. MakeDefaultLayers rebuilds one
 * layer group with fixed IDs, colours and lock states. AddEntity, RemoveEntity and ClearEntities
 * maintain SurveyEntities, the list that counting, extents, printing and profile updates all walk.
 * UpdateProfiles pushes edits from selected profile polylines back into their profiles and then
 * fires _UpdateScreenDataCallback. PrintRender draws an optional light grey grid around
 * _GridOrigin, then every entity, then an optional centred title; the static PrintGrid can also be
 * called with any origin.
 */
using System.Collections.Generic;
using System.Drawing;

using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Printing
{
    public class ProfileWorkboxEntityOwner : BaseEntityOwner, IScalePrint
    {
        /// <summary>
        /// Group and layer IDs used by MakeDefaultLayers. The first three hide base-class statics
        /// of the same name with new, so code reading them through this type gets these values.
        /// </summary>
        public new static int MAIN_LAYER_GROUP = 1;
        public new static int LAYER_FIXED_DATA = 2;
        public new static int LAYER_MOVABLE_DATA = 3;
        public static int LAYER_STEMMING = 4;
        public static int LAYER_MAXMIN_BURDEN = 5;
        public static int LAYER_GRADE = 6;
        public static int LAYER_EDIT_DESIGN_PROFILE = 7;
        public static int LAYER_EDIT_DEV_PROFILE = 8;
        public static int LAYER_FIX_DESIGN_PROFILE = 9;
        public static int LAYER_FIX_DEV_PROFILE = 10;
        public static int LAYER_FACE_TRIANGLES = 11;
        public static int LAYER_BURDEN_MARKERS = 12;
        public static int LAYER_PROFILE_LIMITS = 13;
        public static int LAYER_HORIZ_PROFILE = 14;
        public static int LAYER_DESIGN_TRACK = 15;
        public static int LAYER_DEVIATION_TRACK = 16;
        public static int LAYER_LIGHT_BURDENS = 17;
        public static int LAYER_STEMMING_CHARGE = 18;
        public static int LAYER_EXPLOSIVE_CHARGE = 19;
        /// <summary>
        /// Title drawn top-centre by PrintRender; null or empty means no title is drawn.
        /// </summary>
        public string _PrintTitle;
        /// <summary>
        /// World point the print grid is centred on; null turns the grid off.
        /// </summary>
        public T3DVector _GridOrigin;
        public BurdenValRec.BurdenType _BurdenDisplayMode;
        /// <summary>
        /// Invoked once at the end of UpdateProfiles when set, after every selected profile has
        /// been pushed.
        /// </summary>
        public UpdateScreenDataCallback _UpdateScreenDataCallback;
        
        public ProfileWorkboxEntityOwner()
        {
        }

        /// <summary>
        /// Clears every existing group first, so repeat calls rebuild the same set instead of
        /// adding to it. The fixed-data layer becomes the default layer. Only the movable layer and
        /// the two edit-profile layers are left unfrozen and unlocked; all others are frozen and
        /// locked.
        /// </summary>
        protected override void MakeDefaultLayers()
        {
            LayerManager.Groups.Clear();
            this.LayerManager.EnsureGroupExists(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, Properties.StrResources.stProfileLayerGroup, 0);
            this.LayerManager.DefaultLayer = CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_FIXED_DATA, Properties.StrResources.stProfileLayerFixedEntities, Color.Red, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_MOVABLE_DATA, Properties.StrResources.stProfileLayerMovableEntities, Color.Blue, false, false, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_STEMMING, Properties.StrResources.stProfileLayerStemming, Color.Red, true, true, BaseLayer.LayerLineStyle.Dashed);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_MAXMIN_BURDEN, Properties.StrResources.stProfileLayerMaxMinBurden, Color.Blue, true, true, BaseLayer.LayerLineStyle.Dashed);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_GRADE, Properties.StrResources.stProfileLayerGrade, Color.Red, true, true, BaseLayer.LayerLineStyle.Dashed);
            var layer = CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_EDIT_DESIGN_PROFILE, Properties.StrResources.stProfileLayerEditDesignProfile, Color.Black, false, false, BaseLayer.LayerLineStyle.Solid);
            // Labels are hidden only on the editable design profile layer.
            layer.ShowLabels = false;
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_EDIT_DEV_PROFILE, Properties.StrResources.stProfileLayerEditDeviationProfile, Color.Black, false, false, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_FIX_DESIGN_PROFILE, Properties.StrResources.stProfileLayerFixedDesignProfile, Color.Blue, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_FIX_DEV_PROFILE, Properties.StrResources.stProfileLayerFixedDeviationProfile, Color.Blue, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_FACE_TRIANGLES, Properties.StrResources.stProfileLayerFaceTriangles, Color.Blue, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_BURDEN_MARKERS, Properties.StrResources.stProfileLayerBurdenMarkers, Color.Red, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_PROFILE_LIMITS, Properties.StrResources.stProfileLayerProfileLimits, Color.Red, true, true, BaseLayer.LayerLineStyle.Dashed);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_HORIZ_PROFILE, Properties.StrResources.stProfileLayerHorizontalProfile, Color.Red, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_DESIGN_TRACK, Properties.StrResources.stProfileLayerDesignTrack, Color.Black, true, true, BaseLayer.LayerLineStyle.DashDot);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_DEVIATION_TRACK, Properties.StrResources.stProfileLayerDeviationTrack, Color.Blue, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_LIGHT_BURDENS, Properties.StrResources.stProfileLayerLightBurdens, Color.Red, true, true, BaseLayer.LayerLineStyle.Dashed);
            // The stemming and explosive charge layers get line weight 8; the other layers keep
            // whatever weight EnsureLayerExists gives them.
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_STEMMING_CHARGE, Properties.StrResources.stProfileLayerStemmingCharge, Color.Gray, true, true, BaseLayer.LayerLineStyle.Solid).LineWeight = 8;
            CreateOneLayer(ProfileWorkboxEntityOwner.MAIN_LAYER_GROUP, ProfileWorkboxEntityOwner.LAYER_EXPLOSIVE_CHARGE, Properties.StrResources.stProfileLayerExplosiveCharge, Color.Red, true, true, BaseLayer.LayerLineStyle.Solid).LineWeight = 8;
        }

        /// <summary>
        /// Creates or fetches the layer with rhombus points and a solid brush, then applies frozen
        /// and locked afterwards, so a layer that already existed also has these flags overwritten.
        /// </summary>
        private ILayer CreateOneLayer(int groupID, int layerID, string layerName, Color color, bool frozen, bool locked, BaseLayer.LayerLineStyle style)
        {
            var result = this.LayerManager.EnsureLayerExists(groupID, layerID, layerName, color, style, BaseLayer.LayerPointStyle.Rhombus, BaseLayer.LayerBrushStyle.Solid, false);
            result.Frozen = frozen;
            result.Locked = locked;
            return result;
        }

        /// <summary>
        /// Counts only SurveyEntities, the same list that printing and extents walk.
        /// </summary>
        public override int GetCount()
        {
            return SurveyEntities.Count;
        }

        public override void AddEntity(BaseEntity entity, bool silent = false)
        {
            // The base call registers the entity first; it is then also appended to SurveyEntities
            // so it is counted, printed and included in extents.
            base.AddEntity(entity, silent);
            SurveyEntities.Add(entity);
        }

        /// <summary>
        /// Only drops the entity from SurveyEntities; the massive flag is not read.
        /// </summary>
        public override void RemoveEntity(BaseEntity entity, bool massive)
        {
            SurveyEntities.Remove(entity);
        }

        public override bool Select(BaseEntity entity, bool clearPreviousSelection = true, bool? redraw = null)
        {
            // The caller's clearPreviousSelection is ignored and true is always passed, so
            // selecting one entity deselects the rest.
            return base.Select(entity, true, redraw);
        }

        /// <summary>
        /// Each entity is unlinked before the list is cleared, and the selection is reset last so
        /// no removed entity stays selected.
        /// </summary>
        public void ClearEntities()
        {
            foreach (var entity in SurveyEntities)
            {
                entity.Unlink();
            }
            SurveyEntities.Clear();
            SelectNone(null);
        }

        /// <summary>
        /// Only selected profile polylines are pushed; each is deselected first and then writes its
        /// vertices into its profile, and entities of other types are skipped. The callback runs
        /// once after the loop, even when nothing was pushed.
        /// </summary>
        public void UpdateProfiles()
        {
            foreach (var entity in SurveyEntities)
            {
                if (entity is SPProfilePolylineClass profPolyline
                    && profPolyline.Selected)
                {
                    profPolyline.Selected = false;
                    profPolyline.PropagateChangesToProfile();
                }
            }

            if (_UpdateScreenDataCallback != null)
            {
                _UpdateScreenDataCallback.Invoke();
            }
        }

        #region IScalePrint Members

        public void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
            // The grid goes first so entities and the title draw on top of it.
            PrintGrid(gr, rect, viewport);
            foreach (BaseEntity entity in SurveyEntities)
            {
                entity.PrintRender(gr, rect, viewport, screenPrint);
            }

            // print top-center title, if one was set
            if (!string.IsNullOrEmpty(_PrintTitle))
            {
                // The title starts at the midpoint minus half its width: with rect from 0 to 1000
                // and a title 200 wide, x = (0 + 1000 - 200) / 2 = 400.
                using (var titleFont = new Font("Tahoma", 8f))
                {
                    SizeF titleSize = gr.MeasureString(_PrintTitle, titleFont);
                    gr.DrawString(_PrintTitle, titleFont, Brushes.Black,
                        new PointF((rect.Left + rect.Right - titleSize.Width) / 2, rect.Top));
                }
            }
        }

        /// <summary>
        /// No data is handed on after rendering.
        /// </summary>
        public object GetAfterPrintRenderData()
        {
            return null;
        }

        /// <summary>
        /// Each entity widens the same prism; with no entities the freshly constructed prism is
        /// returned unchanged.
        /// </summary>
        public T3DRectPrism GetExtents()
        {
            var extents = new T3DRectPrism();
            foreach (BaseEntity entity in SurveyEntities)
            {
                entity.GetExtents(extents);
            }
            return extents;
        }

        private void PrintGrid(Graphics gr, Rectangle rect, IScalePrintViewport viewport)
        {
            PrintGrid(gr, rect, viewport, _GridOrigin);
        }

        /// <summary>
        /// Draws light grey grid lines through gridOrigin every 2 units in metric mode or 5
        /// otherwise, labelled with their offset from the origin and bounded by rect. The scale
        /// comes from projecting a point 100 units above the origin: if it lands 200 points higher,
        /// ptPerM = (Y0 - Y100) / 100 = 2.
        /// </summary>
        public static void PrintGrid(Graphics gr, Rectangle rect, IScalePrintViewport viewport, T3DVector gridOrigin)
        {
            if (gridOrigin == null)
                return;
            Rectangle iRect = Rectangle.Truncate(rect);
            float gridSpacing = Utils.UnitsMgr.IsMetric ? 2f : 5f; // metres or feet
            Point ptOrigin = viewport.WorldToRect(gridOrigin, iRect);
            Point ptY = viewport.WorldToRect(gridOrigin.Add(0, 0, 100), iRect);
            float ptPerM = (ptOrigin.Y - ptY.Y) / 100f;
            float ptPerGS = (float)Utils.UnitsMgr.ConvertExternal(ptPerM, Utils.UnitType.Metres);
            // Stops when the projected scale is zero, since every line position is derived from
            // it.
            if (ptPerM == 0)
                return;
            using (var tahoma8 = new Font("Tahoma", 8f))
            {
                const string mSign = "X";
                // The height of one character places the X-axis labels one text line above the
                // bottom edge.
                SizeF sizeM = gr.MeasureString(mSign, tahoma8);
                float yAxisTextY = rect.Bottom - sizeM.Height;
                gr.DrawLine(Pens.LightGray, ptOrigin.X, iRect.Top, ptOrigin.X, iRect.Bottom);
                gr.DrawString((0).ToString("f0"), tahoma8, Brushes.LightGray, new PointF(ptOrigin.X, yAxisTextY));
                // Walks left from the origin in steps of -gridSpacing until a line would pass
                // rect.Left, then the next loop walks right; with spacing 2 and ptPerGS 10, lines
                // fall at origin X ±20, ±40 and are labelled -2.0, 2.0 and so on.
                for (float K = -gridSpacing; ptOrigin.X + K * ptPerGS > rect.Left; K += -gridSpacing)
                {
                    float px = ptOrigin.X + K * ptPerGS;
                    gr.DrawLine(Pens.LightGray, px, rect.Top, px, rect.Bottom);
                    gr.DrawString(K.ToString("f1"), tahoma8, Brushes.LightGray, new PointF(px, yAxisTextY));
                }
                for (float K = gridSpacing; ptOrigin.X + K * ptPerGS < rect.Right; K += gridSpacing)
                {
                    float px = ptOrigin.X + K * ptPerGS;
                    gr.DrawLine(Pens.LightGray, px, rect.Top, px, rect.Bottom);
                    gr.DrawString(K.ToString("f1"), tahoma8, Brushes.LightGray, new PointF(px, yAxisTextY));
                }
                // Same pattern vertically; because screen Y grows downward, lines above the origin
                // get negative labels and lines below get positive ones.
                gr.DrawLine(Pens.LightGray, iRect.Left, ptOrigin.Y, iRect.Right, ptOrigin.Y);
                gr.DrawString((0).ToString("f0"), tahoma8, Brushes.LightGray, new PointF(rect.Left, ptOrigin.Y));
                for (float K = -gridSpacing; ptOrigin.Y + K * ptPerGS > rect.Top; K += -gridSpacing)
                {
                    float py = ptOrigin.Y + K * ptPerGS;
                    gr.DrawLine(Pens.LightGray, rect.Left, py, rect.Right, py);
                    gr.DrawString(K.ToString("f1"), tahoma8, Brushes.LightGray, new PointF(rect.Left, py));
                }
                for (float K = gridSpacing; ptOrigin.Y + K * ptPerGS < rect.Bottom; K += gridSpacing)
                {
                    float py = ptOrigin.Y + K * ptPerGS;
                    gr.DrawLine(Pens.LightGray, rect.Left, py, rect.Right, py);
                    gr.DrawString(K.ToString("f1"), tahoma8, Brushes.LightGray, new PointF(rect.Left, py));
                }
            }
        }

        #endregion
    }
}
