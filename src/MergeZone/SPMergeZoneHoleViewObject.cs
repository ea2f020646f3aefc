/*
 * Draws an SPMergeZoneHole in OpenGL. The drawing includes its half-transparent Voronoi cell in
 * the area colour, circles at the original and working locations, a line joining them and an
 * optional ID label. It then draws either a lime selection outline or a black border for cells
 * outside the area range. DrawHole draws the markers in 2D screen space, then draws the connecting
 * line in world coordinates. Depth testing is turned off while drawing and turned back on
 * afterwards.
 */
using System;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Adapa.Utils;
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace Galmevo.SPCommon.MergeZone
{
    class SPMergeZoneHoleViewObject : EVBaseViewObject, IViewObject
    {
        /// <summary>
        /// Casts Entity on each access; the constructor always sets Entity to a SPMergeZoneHole.
        /// </summary>
        protected SPMergeZoneHole _Hole
        {
            get { return (SPMergeZoneHole)Entity; }
        }

        /// <summary>
        /// Measured in screen pixels; the field is static, so changing it affects every hole marker
        /// and pick square.
        /// </summary>
        public static int HOLE_RADIUS = 3;

        public SPMergeZoneHoleViewObject(SPMergeZoneHole entity, IDataView viewer)
            : base()
        {
            Entity = entity;
            Viewer = viewer;
        }

        #region IViewObject

        /// <summary>
        /// Holes on frozen layers cannot be picked. The pick square is 2·HOLE_RADIUS wide, centred
        /// on the screen point, and is skipped when the point does not map to the screen.
        /// </summary>
        public override void DrawForPicking()
        {
            if (!Layer.Frozen)
            {
                glControl.AddSelectName(this, null);
                Point ptSc;
                if (glControl.WorldToGLScreen(_Hole.Coords, out ptSc))
                {
                    Rectangle rect = new Rectangle(ptSc.X - HOLE_RADIUS, ptSc.Y - HOLE_RADIUS, HOLE_RADIUS * 2, HOLE_RADIUS * 2);
                    glControl.DrawSelectionRectangle(rect);
                }
            }
        }

        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, true)));
            GL.LineWidth((float)Layer.LineWeight);
            // The cell is drawn only after Metrics has filled the polygon, at alpha 128.
            // SHOW_DELAUNAY switches it from a filled polygon to an outline.
            if (_Hole.Voronoi.Count != 0)
            {
                glControl.SetBlendOn();
                GL.Color4(Color.FromArgb(128, _Hole.VoronoiColor));
				if (frmMergeZoneCalculator.SHOW_DELAUNAY)
					GL.Begin(PrimitiveType.LineLoop);
				else
					GL.Begin(PrimitiveType.Polygon);
				for (int i = 0; i < _Hole.Voronoi.Count; i++)
                    GL.Vertex3(glControl.WorldToVector3(_Hole.Voronoi[i]));
                GL.End();
                glControl.SetBlendOff();
            }

            #region --- Draw Hole ---

            DrawHole();

            #region --- Draw Label ---

            if (_Hole.Layer.ShowLabels)
            {
                Color foreColor = glControl.GetColor(Color.Blue);
                Color backColor = glControl.BackColor;

                TextBlock tb = _Hole.GetLeftTextBlock(foreColor, backColor);
                if (tb != null)
                {
                    Point ptSc;
                    bool onScreen = glControl.WorldToGLScreen(_Hole.Coords, out ptSc);

                    // A label whose point is off screen is still drawn in printer mode.
                    if (onScreen || mode.Contains(ViewObjectMode.Printer))
                    {
                        RectangleF textSize = glControl.MeasureString("A");
                        tb.Draw(glControl, ptSc, 0, 0, 0.0);
                    }
                }
            }

            #endregion

            #endregion

            // The selection outline and the out-of-range border are exclusive, so a selected cell
            // shows lime instead of black.
            if (_Hole.Selected)
                ShowSelection3D();
            else
                ShowBorder();
        }

        public override void ShowSelection()
        {
            glControl.DrawGrip(_Hole.Coords, Entity.Layer.Locked);
        }

        private void ShowSelection3D()
        {
            // A zero area means Metrics left no polygon, so there is nothing to outline.
            if (_Hole.VoronoiArea != 0.0)
            {
                GL.Disable(EnableCap.DepthTest);
                GL.LineWidth(2);
                GL.Color4(Color.FromArgb(128, Color.Lime));
                GL.Begin(PrimitiveType.LineLoop);
                for (int i = 0; i < _Hole.Voronoi.Count; i++)
                    GL.Vertex3(glControl.WorldToVector3(_Hole.Voronoi[i]));
                GL.End();
                GL.LineWidth(1);
                GL.Enable(EnableCap.DepthTest);
            }
        }

        private void ShowBorder()
        {
            if (_Hole.VoronoiBorder)
            {
                GL.Disable(EnableCap.DepthTest);
                GL.LineWidth(2);
                GL.Color4(Color.Black);
                GL.Begin(PrimitiveType.LineLoop);
                for (int i = 0; i < _Hole.Voronoi.Count; i++)
                    GL.Vertex3(glControl.WorldToVector3(_Hole.Voronoi[i]));
                GL.End();
                GL.LineWidth(1);
                GL.Enable(EnableCap.DepthTest);
            }
        }

        /// <summary>
        /// Draws the working marker at the grip offset, while the original marker stays at its
        /// place.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            OpenTK.Graphics.OpenGL.GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, glControl.UseLayerColor)));
            OpenTK.Graphics.OpenGL.GL.LineWidth(1f);
            DrawHole(offset);
        }

        public override void DrawDragOutline(T3DVector offset)
        {
            OpenTK.Graphics.OpenGL.GL.Color3(glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, glControl.UseLayerColor)));
            OpenTK.Graphics.OpenGL.GL.LineWidth(1f);
            DrawHole(offset);
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Hole.Coords);
            // Extents include the original location so that the connecting line stays in view.
            rect.Include(_Hole.OriginalCoords);
        }

        public override bool CanJoin(int grip)
        {
            return true;
        }
        #endregion

        #region Drawing Functions

        private void DrawHole()
        {
            DrawHole(_Hole.Coords, _Hole.OriginalCoords);
        }

        private void DrawHole(T3DVector offset)
        {
            DrawHole(_Hole.Coords.Add(offset), _Hole.OriginalCoords);
        }

        /// <summary>
        /// When the working point does not map to the screen, the early return still ends the 2D
        /// mode through finally and restores the depth test, and no connecting line is drawn.
        /// </summary>
        private void DrawHole(T3DVector coords, T3DVector originalCoords)
        {
            GL.Disable(EnableCap.DepthTest);
            glControl.Prepare2DGraphics();
            try
            {
                Point ptSc;

                #region --- Draw Dashed Circle at original point ---

                if (originalCoords != null)	// This is not set when it is created
                {
                    if (glControl.WorldToGLScreen(originalCoords, out ptSc))
                    {
                        OpenTK.Graphics.OpenGL.GL.Color3(glControl.GetColor(Color.Gray));
                        glControl.DrawCircle2D(ptSc.X, ptSc.Y, HOLE_RADIUS, false);
                    }
                }

                #endregion

                #region --- Draw Filled Circle at working point ---

                if (glControl.WorldToGLScreen(coords, out ptSc))
                {
                    OpenTK.Graphics.OpenGL.GL.Color3(glControl.GetColor(Color.Black));
                    glControl.DrawCircle2D(ptSc.X, ptSc.Y, HOLE_RADIUS, false);

                    Color color = _Hole.IsLocked ? Color.Red : Color.Green;
                    OpenTK.Graphics.OpenGL.GL.Color3(color);
                    // The point is one pixel narrower than the ring's diameter, so the fill sits
                    // inside the circle; the half-pixel offset places it on the pixel centre.
                    OpenTK.Graphics.OpenGL.GL.PointSize(2 * HOLE_RADIUS - 1);
                    OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Points);
                    OpenTK.Graphics.OpenGL.GL.Vertex2(ptSc.X + 0.5, ptSc.Y + 0.5);
                    OpenTK.Graphics.OpenGL.GL.End();
                    OpenTK.Graphics.OpenGL.GL.PointSize(1);
                }
                else
                {
                    GL.Enable(EnableCap.DepthTest);
                    return;
                }

                #endregion
            }
            finally
            {
                glControl.End2DGraphics();
            }

            #region --- draw line connecting them ---

            // Drawn after End2DGraphics, so both ends are in world coordinates rather than screen
            // pixels.
            if ( originalCoords != null )	// This is not set when it is created
            {
                OpenTK.Graphics.OpenGL.GL.Color3(glControl.GetColor(Color.Gray));
                OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
                OpenTK.Graphics.OpenGL.GL.Vertex3(glControl.WorldToVector3(coords));
                OpenTK.Graphics.OpenGL.GL.Vertex3(glControl.WorldToVector3(originalCoords));
                OpenTK.Graphics.OpenGL.GL.End();
            }

            #endregion

            GL.Enable(EnableCap.DepthTest);
        }

        #endregion
    }
}
