/*
 * Draws a grade peg as a screen-space glyph in its layer colour: a crosshair with a small mark
 * below it, plus the peg ID when the layer shows labels. Drag and stretch previews draw the same
 * glyph at the coordinates plus the offset. Picking emits a single point under this object's
 * select name. Join snaps to the peg's coordinates, and CanJoin accepts any grip.
 */
using System;
using Galmevo.EVLibrary;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using Adapa.Utils;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    public class SPGradePegViewObj : EVBaseViewObject
    {
        #region ────────[ Properties ]────────
        /// <summary>
        /// A hard cast, so an entity of another type throws InvalidCastException instead of
        /// returning null.
        /// </summary>
        SPGradePegClass _Point
        {
            get
            {
                return (SPGradePegClass)Entity;
            }
        }
        #endregion

        #region ────────[ Constructors ]────────
        public SPGradePegViewObj(SPGradePegClass point, IDataView viewer)
        {
            Entity = point;
            Viewer = viewer;
        }
        #endregion

        #region ────────[ IViewObject methods ]────────
        #region ────────[ DrawForPicking ]────────
        /// <summary>
        /// Frozen pegs are not pickable. The vertex is shifted by glControl.Origin, the same frame
        /// that drawn geometry uses.
        /// </summary>
        public override void DrawForPicking()
        {
            if (_Point.Layer.Frozen)
                return;

            glControl.AddSelectName(this, null);
            GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Points);
            GL.Vertex3(_Point.Coords.X - glControl.Origin.X,
                       _Point.Coords.Y - glControl.Origin.Y,
                       _Point.Coords.Z - glControl.Origin.Z);
            GL.End();
        }
        #endregion

        #region ────────[ Draw ]────────
        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1f);
            DrawPoint(_Point.Coords);
            // The label is skipped when the layer hides labels or when drawing for export.
            if (_Point.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Export))
            {
                glControl.DrawString(_Point.ID, _Point.Coords.X, _Point.Coords.Y, _Point.Coords.Z, glControl.GetColor(_Point.Layer.LayerColor));
            }
        }
        #endregion

        #region ────────[ ShowSelection ]────────
        public override void ShowSelection()
        {
            glControl.DrawGrip(_Point.Coords, Entity.Layer.Locked);
        }
        #endregion

        #region ────────[ DrawStretchOutline ]────────
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawPoint(T3DVector.Add(_Point.Coords, offset));
        }
        #endregion

        #region ────────[ DrawDragOutline ]────────
        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawPoint(T3DVector.Add(_Point.Coords, offset));
        }
        #endregion

        #region ────────[ GetExtents ]────────
        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Point.Coords);
        }
        #endregion

        #region ────────[ Join ]────────
        /// <summary>
        /// Copies the peg's coordinates into coords whatever the mouse position or grip, and always
        /// reports success.
        /// </summary>
        public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
        {
            coords.AssignData(_Point.Coords);
            return true;
        }
        #endregion

        #region ────────[ CanJoin ]────────
        public override bool CanJoin(int grip)
        {
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Rounds the projected point and adds 0.5 to centre it on a pixel, so x = 10.3 becomes
        /// 10.5. It draws a cross with 3 px arms, then two strokes from y+4 to y+10 at x-3 and x+2
        /// joined by a slanted stroke from (x-4, y+6) to (x+4, y+8). The 2D begin and end pair runs
        /// even when projection fails.
        /// </summary>
        void DrawPoint(T3DVector p)
        {
            glControl.Prepare2DGraphics();

            float x, y;

            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out x, out y))
            {
                x = Convert.ToInt32(x) + 0.5f;
                y = Convert.ToInt32(y) + 0.5f;

                GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
                GL.Vertex2(x - 3f, y);
                GL.Vertex2(x + 3f, y);
                GL.Vertex2(x, y - 3f);
                GL.Vertex2(x, y + 3f);

                GL.Vertex2(x - 3f, y + 4f);
                GL.Vertex2(x - 3f, y + 10f);

                GL.Vertex2(x + 2f, y + 4f);
                GL.Vertex2(x + 2f, y + 10f);

                GL.Vertex2(x - 4f, y + 6f);
                GL.Vertex2(x + 4f, y + 8f);
                GL.End();
            }

            glControl.End2DGraphics();
        }
    }
}
