using System;
using System.Drawing;
using System.Linq;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using System.Drawing.Drawing2D;
using Adapa.Utils;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// Class handles shotplusEntities (Holes, Lines, Texts,...)
    /// </summary>
    public class FrontRowViewEntityOwner : BaseEntityOwner, IScalePrint
    {
		/// <summary>
		/// List of visible properties
		/// </summary>
		private readonly Set<SPHoleVisibilityType> _HoleVisibility = new Set<SPHoleVisibilityType>();

		/// <summary>
		/// Design view
		/// </summary>
		private bool _DesignTrack = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public FrontRowViewEntityOwner()
        {
		}

		/// <summary>
		/// Set hole & visibility of the hole
		/// </summary>
		/// <param name="designTrack"></param>
		public void SetVisibilities(bool designTrack)
		{
			// Rebuilds the set from scratch, so nothing from the other mode is left behind.
			// Collar, grade point and depth always show. Design track, or charges with the actual
			// track and deviation, is added depending on the mode. _DesignTrack also picks the
			// track drawn in PrintRenderHole.
			_DesignTrack = designTrack;
			_HoleVisibility.Clear();
			_HoleVisibility.Add(SPHoleVisibilityType.HoleCollar);
			_HoleVisibility.Add(SPHoleVisibilityType.GradePoint);
			_HoleVisibility.Add(SPHoleVisibilityType.Depth);

			if (designTrack)
			{
				_HoleVisibility.Add(SPHoleVisibilityType.HoleDesignTrack);
			}
			else
			{
				_HoleVisibility.Add(SPHoleVisibilityType.Charges);
				_HoleVisibility.Add(SPHoleVisibilityType.ActualChargeTrack);
				_HoleVisibility.Add(SPHoleVisibilityType.HoleDeviation);
			}
		}

		/// <summary>
		/// Create default layer
		/// </summary>
		protected override void MakeDefaultLayers()
		{
			// Groups are cleared first, so rebuilding the defaults does not keep groups from an
			// earlier setup.
			LayerManager.Groups.Clear();
            LayerManager.EnsureGroupExists(MAIN_LAYER_GROUP, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerGroup);

            // The row layer becomes the default layer. Row, lines, hole and front-face layers are
            // created frozen and locked. Text, polyline and default layers stay editable.
            LayerManager.DefaultLayer = CreateOneLayer(MAIN_LAYER_GROUP, LAYER_ROW, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerRow, Color.DeepSkyBlue, true, true, BaseLayer.LayerLineStyle.Solid);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_LINES_DATA, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerLines, Color.Blue, true, true, BaseLayer.LayerLineStyle.Dot);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_HOLETRACK_DATA, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerHoles, Color.Maroon, true, true, BaseLayer.LayerLineStyle.Dot);
			CreateOneLayer(MAIN_LAYER_GROUP, LAYER_FRONT_FACE, Galmevo.SPCommon.Properties.StrResources.stFrontRowFace, Color.Blue, true, true, BaseLayer.LayerLineStyle.Dot);
			CreateOneLayer(MAIN_LAYER_GROUP, LAYER_TEXT_DATA, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerText, Color.Red, false, false, BaseLayer.LayerLineStyle.Dot);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_POLYLINE_DATA, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerPolylines, Color.Green, false, false, BaseLayer.LayerLineStyle.Dot);
            CreateOneLayer(MAIN_LAYER_GROUP, LAYER_DEFAULT, Galmevo.SPCommon.Properties.StrResources.stFrontRowLayerDefault, Color.Black, false, false, BaseLayer.LayerLineStyle.Dot);
        }

        private ILayer CreateOneLayer(int groupID, int layerID, string layerName, Color color, bool frozen, bool locked, BaseLayer.LayerLineStyle style)
        {

			// Every layer is created with a circle point style and no brush, and always shows
			// labels.
			ILayer layer = LayerManager.EnsureLayerExists(groupID, layerID, layerName, color, style, BaseLayer.LayerPointStyle.Circle, BaseLayer.LayerBrushStyle.None, false);
            layer.Frozen = frozen;
            layer.Locked = locked;
            layer.ShowLabels = true;
            return layer;
        }

		/// <summary>
		/// Main layer group ID
		/// </summary>
		private static readonly int MAIN_LAYER_GROUP = 1;
		/// <summary>
		/// Layer ID for lines data
		/// </summary>
		public static int LAYER_LINES_DATA = 1;
		/// <summary>
		/// Layer ID for holetracks data
		/// </summary>
		public static int LAYER_HOLETRACK_DATA = 2;
		/// <summary>
		/// Layer ID for text data
		/// </summary>
		public static int LAYER_TEXT_DATA = 3;
        /// <summary>
        /// Layer ID for polyline data
        /// </summary>
        public static int LAYER_POLYLINE_DATA = 4;
        /// <summary>
        /// Layer ID for default data
        /// </summary>
        public static int LAYER_DEFAULT = 5;

        /// <summary>
        /// Layer ID for row data
        /// </summary>
        public static int LAYER_ROW = 6;

        /// <summary>
        /// Layer ID for Front face
        /// </summary>
        public static int LAYER_FRONT_FACE = 7;

        /// <summary>
        /// Get number of shotplusEntities
        /// </summary>
        /// <returns></returns>
        public override int GetCount()
        {
			return SurveyEntities.Count;
        }

		/// <summary>
		/// Add entity to list & layers
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="silent"></param>
		public override void AddEntity(BaseEntity entity, bool silent = false)
		{
			// A layer already set on the entity is kept. Only unassigned entities are placed by
			// type, and anything not text or polyline goes to the default layer.
			if (entity.Layer == null)
			{
                if (entity is TextClass)
                    entity.Layer = LayerManager.LayerByID(LAYER_TEXT_DATA);
                else if (entity is PolylineClass)
                    entity.Layer = LayerManager.LayerByID(LAYER_POLYLINE_DATA);
                else
					entity.Layer = LayerManager.LayerByID(LAYER_DEFAULT);
			}

            // The base class sees the entity before it enters SurveyEntities. The entity then
            // always starts unselected.
            base.AddEntity(entity, silent);

            SurveyEntities.Add(entity);
            entity.Selected = false;
        }

		/// <summary>
		/// Remove entity from list & layer
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="massive"></param>
		public override void RemoveEntity(BaseEntity entity, bool massive)
        {
            // Only SurveyEntities is updated here, and the entity is not unlinked.
            SurveyEntities.Remove(entity);
        }

		/// <summary>
		/// Remove all entities
		/// </summary>
		public void ClearEntities()
        {
            // Each entity is unlinked before the list is emptied. The list is cleared after the
            // loop, because clearing it while enumerating would throw.
            foreach (BaseEntity entity in SurveyEntities)
                entity.Unlink();
            SurveyEntities.Clear();
            SelectNone();
        }

        /// <summary>
        /// Gets all visible data enumeration
        /// </summary>
        /// <param name="view">View</param>
        /// <returns>Enumeration of view objects</returns>
        public override IEnumerable<EVBaseViewObject> ViewObjects(IDataView view)
        {
            // Only entities on visible layers are yielded. Holes get a view object built with the
            // current visibility set, and other entities supply their own.
            foreach (BaseEntity entity in (LayerManager as BaseLayerManager).EnumerateVisibleEntities())
            {
                if (entity is SPHole)
                    yield return new SPSimpleHoleViewObj(entity as SPHole, view, _HoleVisibility);
                else
                    yield return entity.GetViewObject(view) as EVBaseViewObject;
            }
        }

		#region Print&Render
		/// <summary>
		/// Print & render a single hole
		/// </summary>
		/// <param name="hole">Hole</param>
		/// <param name="gr">Graphics device</param>
		/// <param name="rect">Printing rectangle</param>
		/// <param name="viewport">Viewport</param>
		private void PrintRenderHole(SPHole hole, Graphics gr, Rectangle rect, IScalePrintViewport viewport)
		{
			const int CROSS_SIZE = 10;

            using (var p = new Pen(hole.Layer.LayerColor))
            {
                Point point = viewport.WorldToRect(hole.Coords, rect);
				// CROSS_SIZE / 2 is integer division, giving a 5 px circle spanning X-2..X+3. This
				// roughly centres it on the collar.
				gr.DrawEllipse(p, point.X - 2, point.Y - 2, CROSS_SIZE / 2, CROSS_SIZE / 2);

				// Grade point
				point = viewport.WorldToRect(hole.GradePt, rect);
                // Grade point cross: arms reach 5 px each side of the point, 10 px in all.
                gr.DrawLine(p, point.X - CROSS_SIZE / 2, point.Y, point.X + CROSS_SIZE / 2, point.Y);
                gr.DrawLine(p, point.X, point.Y - CROSS_SIZE / 2, point.X, point.Y + CROSS_SIZE / 2);

                if (_DesignTrack)
				{
					// Only the design branch dashes the pen. The actual-track branch keeps the
					// pen's default style until charges switch it to solid.
					p.DashStyle = DashStyle.Dash;
					// Falls back to the collar and toe when no design collar or toe is set. A hole
					// without design data still gets a track.
					gr.DrawLine(p, viewport.WorldToRect(hole.DesignCoords ?? hole.Coords, rect),
								   viewport.WorldToRect(hole.DesignToe ?? hole.ToePt, rect));
				}
				else
				{
					// Uses the surveyed boretrack polyline when present, else a straight
					// collar-to-toe line.
					if (hole.HasBoretrakData())
						gr.DrawLines(p, hole.Boretrack.TrakPolyline.Select(x => viewport.WorldToRect(x, rect)).ToArray());
					else
						gr.DrawLine(p, viewport.WorldToRect(hole.Coords, rect), viewport.WorldToRect(hole.ToePt, rect));

					// Draw charges
					if (hole.Charges.Length > 0)
					{
						// Charges reuse the same pen, so the track must be drawn before this. From
						// here the pen is red, solid and 2 px wide for every remaining charge.
						p.Color = Color.Red;
						p.DashStyle = DashStyle.Solid;
						p.Width = 2f;
						for (int j = 0; j < hole.Charges.Length; j++)
						{
							// Each charge's start and end depths are turned into points along the
							// hole, so charges follow the drawn track.
							T3DVector start = hole.GetPointDownHole(hole.Charges[j].StartDepth, true);
							T3DVector end = hole.GetPointDownHole(hole.Charges[j].EndDepth, true);
							gr.DrawLine(p, viewport.WorldToRect(start, rect), viewport.WorldToRect(end, rect));
						}
					}
				}
			}

			// Render text emulation data
            var blue = Color.Blue;
			// The label is drawn after the pen is disposed and uses its own blue-on-white colours.
			// It does not depend on the layer colour.
			var text = TextBlock.CreateRightBlock();
			text.Add(hole.HoleID, blue, Color.White);
			// Length is converted from metres to the current display unit, and the unit string is
			// added to the label.
			text.Add(string.Format(Galmevo.SPCommon.Properties.StrResources.stFrontRowDepthFormat, UnitsMgr.Convert(hole.Length, UnitType.Meter), UnitsMgr.UnitStr(UnitType.Meter)), blue, Color.White);
			// The label is anchored at the collar, not at the grade point.
			Point pnt = viewport.WorldToRect(hole.Coords, rect);
			text.PrintRender(gr, viewport, pnt, 0, 0);
		}

		/// <summary>
		/// Print entity & render entity
		/// </summary>
		/// <param name="gr">Graphics device</param>
		/// <param name="rect">Printing rectangle</param>
		/// <param name="viewport">Viewport</param>
		/// <param name="screenPrint">Screen print?</param>
		public void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
        {
			// Holes take the custom hole drawing, and every other entity prints itself.
			foreach (BaseEntity entity in this.SurveyEntities)
			{
				if (entity is SPHole)
					PrintRenderHole(entity as SPHole, gr, rect, viewport);
				else
					entity.PrintRender(gr, rect, viewport, screenPrint);
			}
		}
		/// <summary>
		/// Called after print pass
		/// </summary>
		/// <returns></returns>
		public object GetAfterPrintRenderData()
        {
            // No data is passed on after printing.
            return null;
        }
		#endregion
	}
}
