using Adapa.Utils;
using OpenTK.Graphics.OpenGL;
using System;

using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{

    //	Defines how a survey station is drawn on the Graphics Control
    public class SPSurveyStationViewObj : EVBaseViewObject
    {
        //  Access the associated model with a single private property
        private SPSurveyStationClass _Point { get { return (SPSurveyStationClass)Entity; } }


        //  Constructor

        public SPSurveyStationViewObj(SPSurveyStationClass point, IDataView viewer)
        {
            this.Entity = point;
            this.Viewer = viewer;
        }

        //  Implementation of base methods.

        //  DrawForPicking will be called when the point must be drawn for picking operations - such as when the mouse is
        //  being tested to see if it hovers over anything in the drawing
        public override void DrawForPicking()
        {
            // Stations on frozen layers still draw but cannot be picked.
            if (_Point.Layer.Frozen)
            {
                return;
            }

            // The select name must be registered before the vertex so a hit maps back to this
            // object.
            glControl.AddSelectName(this, null);

            GL.Begin(PrimitiveType.Points);
            // Picking draws a single vertex at the station, offset by the control's origin so it
            // lines up with the view's origin-relative geometry.
            GL.Vertex3(_Point.Coords.X - glControl.Origin.X, _Point.Coords.Y - glControl.Origin.Y, _Point.Coords.Z - glControl.Origin.Z);
            GL.End();

        }

        //  Draw the point

        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1);

            DrawPoint(_Point.Coords);

            // Labels are left out when the station is drawn as a group child.
            if (_Point.Layer.ShowLabels && !mode.Contains(ViewObjectMode.GroupChildren))
            {
                glControl.DrawString(_Point.Name, _Point.Coords.X, _Point.Coords.Y, _Point.Coords.Z, glControl.GetColor(_Point.Layer.LayerColor));
            }
        }


        //  Draw the grip shown around the model when the model is selected
        public override void ShowSelection()
        {
            glControl.DrawGrip(_Point.Coords, Entity.Layer.Locked);
        }

        //  If the user is changing the position of the point, you draw what the point will look like after
        //  the new position is identified, so you know where it's going to be when you release.
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1);

            // The preview adds the offset to a new vector and leaves the model's coordinates
            // unchanged.
            DrawPoint(T3DVector.Add(_Point.Coords, offset));
        }

        public override void DrawDragOutline(T3DVector offset)            // "Draw an outline which shows the user where the point will be when they are done dragging"
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1);

            DrawPoint(T3DVector.Add(_Point.Coords, offset));
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Point.Coords);
        }

        public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
        {
            // Joining always snaps to the station's own position, whatever the mouse position or
            // grip.
            coords.AssignData(_Point.Coords);
            return true;
        }

        public override bool CanJoin(int grip)
        {
            return true;
        }

        //  Private method to focus on code that is just about drawing the graphical point with a triangle and a dot.

        void DrawPoint(T3DVector p)
        {
            glControl.Prepare2DGraphics();

            float glx, gly;

            // Convert the drawing position to GL position
            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out glx, out gly))
            {

                // Snapping the position on pixel position
                glx = Convert.ToInt32(glx) + 0.5f;
                // Rounding then adding 0.5 puts the marker on a pixel centre, e.g. 120.3 becomes
                // 120.5, so the one-pixel lines draw crisp.
                gly = Convert.ToInt32(gly) + 0.5f;

                // Draw a triangle that stands around the actual position

                GL.Begin(PrimitiveType.LineLoop);
                // The triangle spans 10 pixels at its base, 4 below the point, with its apex 5
                // above, so it stays the same screen size at any zoom.
                GL.Vertex2(glx - 5, gly - 4);
                GL.Vertex2(glx, gly + 5);
                GL.Vertex2(glx + 5, gly - 4);
                GL.End();

                // Draw a larger dot on the center of the triangle
                GL.PointSize(1.5f);

                GL.Begin(PrimitiveType.Points);
                GL.Vertex2(glx - 0.5, gly);
                GL.End();
            }
            // This sits outside the if so it always pairs with Prepare2DGraphics, even when the
            // point cannot be projected.
            glControl.End2DGraphics();
        }

    }

}
