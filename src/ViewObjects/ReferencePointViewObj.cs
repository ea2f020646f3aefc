/*
 * Draws a reference point in an OpenGL view as a circle of RADIUS crossed by a marker rotated to
 * the point's bearing. The same drawing routine serves normal drawing, picking, drag previews and
 * stretch previews, with only the offset or bearing changing. Selection shows two grips:
 * stretching the first moves the whole symbol, and stretching the second previews a new bearing
 * and reports it as a status message. Extents are a square of RADIUS around the point.
 */
using System;
using OpenTK.Graphics.OpenGL;
using Adapa.Utils;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Properties;
using Adapa.WinForms;

namespace Galmevo.SPCommon.ViewObjects
{
    public class ReferencePointViewObj : EVBaseViewObject, IViewObject
    {
        /// <summary>
        /// Copied once per view object from ReferencePointClass.RADIUS and used for the circle, the
        /// marker scale and the extents.
        /// </summary>
        private readonly float RADIUS = (float)ReferencePointClass.RADIUS;
        /// <summary>
        /// Relies on Entity being the ReferencePointClass set by the constructor, since the cast
        /// fails for any other entity.
        /// </summary>
        private ReferencePointClass _Point { get { return (ReferencePointClass)Entity; } }

        public ReferencePointViewObj(ReferencePointClass point, IDataView viewer)
        {
            Entity = point;
            Viewer = viewer;
        }

        /// <summary>
        /// Points on a frozen layer draw nothing here, so they cannot be picked. The select name is
        /// registered before drawing so that the drawn lines are tied to this object.
        /// </summary>
        public override void DrawForPicking()
        {
            if (!Layer.Frozen)
            {
                glControl.AddSelectName(this);
                DrawReferencePoint(new T3DVector(), this._Point.Bearing);
            }
        }
        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.Color3(glControl.GetColor(Layer.LayerColor));
            DrawReferencePoint(new T3DVector(), this._Point.Bearing);
        }
        /// <summary>
        /// The Coords grip is drawn first and the EndPoint grip second, matching grip index 0 in
        /// DrawStretchOutline.
        /// </summary>
        public override void ShowSelection()
        {
            glControl.DrawGrip(this._Point.Coords, Layer.Locked);
            glControl.DrawGrip(this._Point.EndPoint(), Layer.Locked);
        }
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(Layer.LayerColor));
            if (gripIndex == 0)
            {
                DrawReferencePoint(offset, this._Point.Bearing);
            }
            else
            {
                // Rebuilds the current bearing arm as a horizontal polar vector of length RADIUS,
                // then moves its end by the mouse offset. Normalising and scaling back to RADIUS
                // keeps the length fixed, so only the new direction counts. HorzAngle of that
                // direction becomes the preview bearing.
                PolarVector vector = new PolarVector();
                vector.AssignFromAngles(this._Point.Bearing, Math.PI / 2.0, RADIUS);
                T3DVector endPt = new T3DVector();
                vector.GetEndPoint(endPt);
                endPt.AddVector(offset);
                endPt.Normalize();
                endPt.Scale(RADIUS);
                vector.AssignEnd(endPt);
                DrawReferencePoint(new T3DVector(), vector.HorzAngle());
                // Reports the preview bearing in degrees with no decimals through the status
                // notification.
                NotificationMgr.PostNotification(new NotificationStatusProgress(0, string.Format(StrResources.stBearingEquals, UnitsMgr.Convert(vector.HorzAngle(), UnitType.Degrees).ToString("f0"))));
            }
        }
        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(glControl.GetColor(Layer.LayerColor));
            DrawReferencePoint(offset, this._Point.Bearing);
        }
        /// <summary>
        /// Covers Coords plus and minus RADIUS in x and y only. The z offset is 0, so the height is
        /// not widened.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            T3DVector add = new T3DVector(RADIUS, RADIUS, 0);
            rect.Include(this._Point.Coords.Add(add));
            rect.Include(this._Point.Coords.Sub(add));
        }
        /// <summary>
        /// The local functions rotate a unit-scaled point by minus newBearing and then scale it by
        /// RADIUS. For example, with newBearing equal to pi/2, the point (0, 1.4) becomes (1.4 *
        /// RADIUS, 0), so the long arm points along +x. Bearing therefore turns the marker
        /// clockwise from +y.
        /// </summary>
        private void DrawReferencePoint(T3DVector offset, double newBearing)
        {
            double transX(double x, double y) { return x * System.Math.Cos(-newBearing) - y * System.Math.Sin(-newBearing); }
            double transY(double x, double y) { return x * System.Math.Sin(-newBearing) + y * System.Math.Cos(-newBearing); }
            T3DVector transPt(double x, double y) { return new T3DVector(RADIUS * transX(x, y), RADIUS * transY(x, y), 0); }

            GL.LineWidth(2);
            glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            // Every vertex below is placed relative to this shifted centre.
            T3DVector center = _Point.Coords + offset;
            glControl.DrawWorldCircle(glControl.WorldToVector3(center), RADIUS);

            // Coordinates are in units of RADIUS. The first line runs from 1.4 beyond the circle's
            // top to 1.2 below it. The other two are short ticks from 1.0 to 1.2 on each side,
            // lying just outside the circle.
            var line1 = new { x1 = 0.0, y1 = 1.4, x2 = 0.0, y2 = -1.2 };
            var line2 = new { x1 = -1.2, y1 = 0.0, x2 = -1.0, y2 = 0.0 };
            var line3 = new { x1 = 1.0, y1 = 0.0, x2 = 1.2, y2 = 0.0 };

            GL.Begin(PrimitiveType.Lines);
            {
                // Drag and grip-0 stretch draw at the stored position moved by the passed offset.
                GL.Vertex3(glControl.WorldToVector3(center + transPt(line1.x1, line1.y1)));
                GL.Vertex3(glControl.WorldToVector3(center + transPt(line1.x2, line1.y2)));

                GL.Vertex3(glControl.WorldToVector3(center + transPt(line2.x1, line2.y1)));
                GL.Vertex3(glControl.WorldToVector3(center + transPt(line2.x2, line2.y2)));

                GL.Vertex3(glControl.WorldToVector3(center + transPt(line3.x1, line3.y1)));
                GL.Vertex3(glControl.WorldToVector3(center + transPt(line3.x2, line3.y2)));
            }
            GL.End();

        }
    }
}
