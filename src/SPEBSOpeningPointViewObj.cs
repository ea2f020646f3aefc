/*
 * Draws an opening point of a blast as two screen-space arrows from its coordinates, one to the
 * spacing end and one to the burden end. Each arrow carries a delay label in milliseconds and a
 * distance label with units at its midpoint. Draw converts world points to screen pixels for the
 * arrows inside a 2D graphics section, then draws the labels in world space. Picking, drag and
 * stretch previews all read the entity without changing it, and the previews share
 * DrawOpeningPoint, which rebuilds both arrow ends from spacing, burden, a bearing and an offset.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using Galmevo.EVLibrary;
using static Galmevo.EVLibrary.BaseLayer;
using static Galmevo.EVLibrary.TextPrinter;
using Galmevo.SPCommon.Properties;
using Adapa.Utils;
using Adapa.WinForms;
using Galmevo.Utils;

using System;
using System.Text;



namespace Galmevo.SPCommon
{
    public class SPEBSOpeningPointViewObj : EVBaseViewObject, IViewObject
    {
        #region Private Properties

        /// <summary>
        /// The cast relies on Entity being an SPEBSOpeningPoint, which the constructor assigns.
        /// </summary>
        private SPEBSOpeningPoint _OpeningPoint
        {
            get { return (SPEBSOpeningPoint)Entity; }
        }

        /// <summary>
        /// The as cast yields null when the owner is not an SPBlast.
        /// </summary>
        private SPBlast Blast
        {
            get { return Entity.Owner as SPBlast; }
        }

        #endregion
        #region Constructors

        public SPEBSOpeningPointViewObj(SPEBSOpeningPoint entity, IDataView viewer) : base()
        {
            base.Entity = entity;
            base.Viewer = viewer;
        }

        #endregion

        #region Export

        public override void DrawForPicking()
        {
            // Points on frozen layers skip registration for picking entirely.
            if (!_OpeningPoint.Layer.Frozen)
            {
                glControl.AddSelectName(this, null);
                GL.Begin(PrimitiveType.LineStrip);
                T3DVector tip;
                // When selected, the picked strip reaches grip 2, matching the dashed extension
                // that ShowSelection3D draws past the burden end.
                if (Entity.Selected)
                    tip = Entity.GetGrip(2);
                else
                    tip = _OpeningPoint.GetBurdenEnd();

                GL.Vertex3(glControl.WorldToVector3(tip));
                GL.Vertex3(glControl.WorldToVector3(_OpeningPoint.Coords));
                GL.Vertex3(glControl.WorldToVector3(_OpeningPoint.GetSpacingEnd()));

                GL.End();
            }
        }

        #endregion


        #region Draw

        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.LineWidth(3.0f);
            glControl.SetLineStyle(LayerLineStyle.EvLineSolid);
            Color ptColor = _OpeningPoint.DisplayColor;
            GL.Color3(ptColor);
            // Arrows are drawn in screen pixels, so the arrowhead size from DrawArrow stays fixed
            // whatever the zoom.
            glControl.Prepare2DGraphics();

            Point spacingEnd;
            glControl.WorldToGLScreen(_OpeningPoint.GetSpacingEnd(), out spacingEnd);
            Point spacingCenter;
            glControl.WorldToGLScreen(_OpeningPoint.Coords, out spacingCenter);
            Point burdenEnd;
            glControl.WorldToGLScreen(_OpeningPoint.GetBurdenEnd(), out burdenEnd);
            DrawArrow(spacingCenter, spacingEnd);
            DrawArrow(spacingCenter, burdenEnd);
            glControl.End2DGraphics();

            // Labels anchor at the midpoint of coords and arrow end, for example coords (10,0,0)
            // and spacing end (14,0,0) sum to (24,0,0) and halve to (12,0,0).
            GL.LineWidth(1.0f);
            T3DVector text_coord = _OpeningPoint.Coords + _OpeningPoint.GetSpacingEnd();
            text_coord.Scale(0.5);
            string input = _OpeningPoint.SpacingDelay.ToString("f0") + "ms";
            // Both labels on an arrow share one anchor and are pushed to opposite sides by
            // opposite alignments, rotated with Bearing.
            glControl.DrawString(input, text_coord, ptColor, null, _OpeningPoint.Bearing, TextAlignment.Center, TextAlignment.Left);
            input = UnitsMgr.DisplayStrWithUnits(_OpeningPoint.Spacing, UnitType.Distance, "f1");
            glControl.DrawString(input, text_coord, ptColor, null, _OpeningPoint.Bearing, TextAlignment.Center, TextAlignment.Right);

            text_coord = _OpeningPoint.Coords + _OpeningPoint.GetBurdenEnd();
            text_coord.Scale(0.5);
            input = _OpeningPoint.BurdenDelay.ToString("f0") + "ms";
            glControl.DrawString(input, text_coord, ptColor, null, _OpeningPoint.Bearing, TextAlignment.Right, TextAlignment.Center);
            input = UnitsMgr.DisplayStrWithUnits(_OpeningPoint.Burden, UnitType.Distance, "f1");
            glControl.DrawString(input, text_coord, ptColor, null, _OpeningPoint.Bearing, TextAlignment.Left, TextAlignment.Center);

            if (Entity.Selected)
                ShowSelection3D();
        }

        public override void ShowSelection()
        {
            // Grips sit at the coords and at grips 1 and 2, drawn in locked style when the layer
            // is locked.
            glControl.DrawGrip(_OpeningPoint.Coords, Entity.Layer.Locked);
            glControl.DrawGrip(Entity.GetGrip(1), Entity.Layer.Locked);
            glControl.DrawGrip(Entity.GetGrip(2), Entity.Layer.Locked);
        }

        private void ShowSelection3D()
        {
            glControl.SetLineStyle(LayerLineStyle.EvLineDashed);
            GL.LineWidth(1.0f);
            GL.Color3(_OpeningPoint.DisplayColor);
            GL.Begin(PrimitiveType.LineStrip);

            GL.Vertex3(glControl.WorldToVector3(_OpeningPoint.GetBurdenEnd()));
            GL.Vertex3(glControl.WorldToVector3(Entity.GetGrip(2)));
            GL.End();
            // Restores the solid style that Draw set before the dashed segment.
            glControl.SetLineStyle(LayerLineStyle.EvLineSolid);
        }
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            // Grip 2 only changes direction: the mouse offset is added to a point 3×Burden away
            // along the bearing, then the point is scaled back to that length. For example, Burden
            // 4 gives length 12. Its horizontal angle becomes the preview bearing, drawn with a
            // zero offset, and it is posted as a status message in eighth degrees.
            if (gripIndex == 2)
            {
                PolarVector vec = new PolarVector();
                vec.AssignFromAngles(_OpeningPoint.Bearing, Math.PI / 2, (_OpeningPoint.Burden) * 3);
                T3DVector endPt = new T3DVector();
                vec.GetEndPoint(endPt);
                endPt.AddVector(offset);
                endPt.Normalize();
                endPt.Scale((_OpeningPoint.Burden) * 3);
                vec.AssignEnd(endPt);

                DrawOpeningPoint(new T3DVector(), vec.HorzAngle());
                NotificationMgr.PostNotification(new NotificationStatusProgress(-1, string.Format(StrResources.stBearingEquals, UnitsMgr.Convert(vec.HorzAngle(), UnitType.EighthDegrees).ToString("f0"))));

            }
            else
            {
                // Other grips move the whole outline by the offset and keep the current bearing.
                DrawOpeningPoint(offset, _OpeningPoint.Bearing);
            }

        }

        public override void DrawDragOutline(T3DVector offset)
        {
            DrawOpeningPoint(offset, _OpeningPoint.Bearing);
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            // Only the coords count toward the extents, not the arrow ends.
            rect.Include(_OpeningPoint.Coords);
        }

        /// <summary>
        /// Barbs run back from p2 by pointLength along the shaft and spread sideways by
        /// pointAngle×pointLength. For a shaft with dx=10 and dy=0, they end at (p2.X−7, p2.Y±4.9).
        /// </summary>
        private void DrawArrow(Point p1, Point p2)
        {
            float pointLength = 7.0f;
            float pointAngle = 0.7f;

            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;
            var mag = (float)Math.Sqrt(dx * dx + dy * dy);

            // A zero-length arrow returns before GL.Begin, which also avoids dividing by mag.
            if (mag == 0)
                return;

            GL.Begin(PrimitiveType.Lines);
            GL.Vertex2(p1.X, p1.Y);
            GL.Vertex2(p2.X, p2.Y);

            GL.Vertex2(p2.X - pointLength * (dx + dy * pointAngle) / mag, p2.Y + pointLength * (dx * pointAngle - dy) / mag);
            GL.Vertex2(p2.X, p2.Y);
            GL.Vertex2(p2.X - pointLength * (dx - dy * pointAngle) / mag, p2.Y - pointLength * (dx * pointAngle + dy) / mag);
            GL.Vertex2(p2.X, p2.Y);
            GL.End();
        }
        /// <summary>
        /// Spacing lies along x and burden along y before rotation about Z by −newBearing, and the
        /// offset shifts all three points. For example, with bearing 0, spacing 5, burden 3 and
        /// coords (100,200), the ends are (105,200) and (100,203).
        /// </summary>
        private void DrawOpeningPoint(T3DVector offset, double newBearing)
        {

            glControl.Prepare2DGraphics();
            T3DVector spacingEnd = new T3DVector(_OpeningPoint.Spacing, 0, 0);
            spacingEnd.Rotate(T3DVector.ZUnitVector, -newBearing);
            spacingEnd.AddVector(_OpeningPoint.Coords);
            spacingEnd.AddVector(offset);

            T3DVector burdenEnd = new T3DVector(0, _OpeningPoint.Burden, 0);
            burdenEnd.Rotate(T3DVector.ZUnitVector, -newBearing);
            burdenEnd.AddVector(_OpeningPoint.Coords);
            burdenEnd.AddVector(offset);

            Point point2;
            glControl.WorldToGLScreen(spacingEnd, out point2);
            Point point1;
            glControl.WorldToGLScreen(_OpeningPoint.Coords + offset, out point1);
            Point point3;
            glControl.WorldToGLScreen(burdenEnd, out point3);

            DrawArrow(point1, point2);
            DrawArrow(point1, point3);
            glControl.End2DGraphics();
        }

        #endregion
    }
}
