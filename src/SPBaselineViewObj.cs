/*
 * Draws a baseline entity, a straight line from StartCoords to EndCoords, in an OpenGL view, and
 * labels each end with its marker ID. Draw sets the layer colour and line style, then calls
 * DrawRow, which projects both ends to screen pixels and draws the line in 2D mode. A star in the
 * labels marks the reference side. Picking, stretch outlines and drag outlines draw the same
 * segment in world space through WorldToVector3. Stretching and dragging reset the line style to
 * Continuous afterwards. Join snaps to an end for grips 0 and 1, or to the nearest point on the
 * segment for any other grip.
 */
using Adapa.Utils;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Galmevo.EVLibrary;
using System.Drawing;
using Point = System.Drawing.Point;

namespace Galmevo.SPCommon
{
    public class SPBaselineViewObj : EVBaseViewObject, IViewObject
    {
        #region Internals

        /// <summary>
        /// Casts Entity on each access; the constructor stores an SPBaseline, so the cast holds
        /// unless Entity is replaced with another type.
        /// </summary>
        private SPBaseline _Baseline
        {
            get { return (SPBaseline)Entity; }
        }

        #endregion
        #region Static Methods

        #endregion
        #region Construction/Destruction

        public SPBaselineViewObj(SPBaseline baseline, IDataView viewer)
        {
            Entity = baseline;
            Viewer = viewer;
        }
        #endregion
        #region IViewObject Methods

        public override void DrawForPicking()
        {
            // A frozen layer adds nothing to the pick pass, so its baselines can't be selected.
            if (!_Baseline.Layer.Frozen)
            {
                glControl.AddSelectName(this, null);
                GL.Begin(PrimitiveType.Lines);
                {
                    GL.Vertex3(glControl.WorldToVector3(_Baseline.StartCoords));
                    GL.Vertex3(glControl.WorldToVector3(_Baseline.EndCoords));
                }
                GL.End();
            }
        }

        public override void Draw(Set<ViewObjectMode> mode)
        {
            GL.Color3(glControl.GetColor(_Baseline.Layer.LayerColor));
            GL.LineWidth(1.0f);
            glControl.SetLineStyle(Entity.Layer.LineStyle);
            DrawRow();
            // Labels are skipped when printing, even if the layer shows labels.
            if (_Baseline.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Printing))
            {
                string leftStar = "*";
                string rightStar = "";
                // The star goes on the left label by default and moves to the right label when
                // ReferFromRight is set.
                if(_Baseline.ReferFromRight)
                {
                    leftStar = "";
                    rightStar = "*";
                }

                var textcolor = glControl.GetColor(Color.Black);
                // The right label is drawn only when the end point projects onto the screen;
                // otherwise it is skipped.
                if (glControl.WorldToGLScreen(_Baseline.EndCoords.X, _Baseline.EndCoords.Y, _Baseline.EndCoords.Z, out Point end))
                {
                    glControl.DrawString(_Baseline.RightMarkerID + rightStar, end, textcolor);
                }

                // The left label is right-aligned to the start point: its measured width is
                // subtracted from the x position. For a width of 24 px and a start at x = 100, the
                // text begins at x = 76 and ends at the line.
                RectangleF r = glControl.MeasureString(_Baseline.LeftMarkerID + leftStar);
                int width = System.Convert.ToInt32(r.Width);
                if (glControl.WorldToGLScreen(_Baseline.StartCoords.X, _Baseline.StartCoords.Y, _Baseline.StartCoords.Z, out Point start))
                {
                    start.X = start.X - width;
                    glControl.DrawString(_Baseline.LeftMarkerID + leftStar, start, textcolor);
                }

            }
        }

        public override void ShowSelection()
        {
            glControl.DrawGrip(_Baseline.StartCoords, Entity.Layer.Locked);
            glControl.DrawGrip(_Baseline.EndCoords, Entity.Layer.Locked);
        }


        /// <summary>
        /// Grip 0 moves the start and grip 1 moves the end. Any other index draws the line
        /// unchanged. Copies are offset, so the entity's coordinates are untouched.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Baseline.Layer.LayerColor));
            GL.LineWidth(1.0f);

            T3DVector start = new T3DVector(_Baseline.StartCoords);
            if (gripIndex == 0)
            {
                start.AddVector(offset);
            }

            T3DVector end = new T3DVector(_Baseline.EndCoords);
            if (gripIndex == 1)
            {
                end.AddVector(offset);
            }

            glControl.SetLineStyle(Entity.Layer.LineStyle);

            GL.Begin(PrimitiveType.Lines);
            {
                GL.Vertex3(glControl.WorldToVector3(start));
                GL.Vertex3(glControl.WorldToVector3(end));
            }
            GL.End();
            // Restores the continuous style so later drawing does not inherit the layer's dash
            // pattern.
            glControl.SetLineStyle(BaseLayer.LayerLineStyle.Continuous);
        }

        /// <summary>
        /// Both ends get the same offset, so the outline is the whole baseline translated.
        /// </summary>
        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_Baseline.Layer.LayerColor));
            glControl.SetLineStyle(Entity.Layer.LineStyle);
            GL.LineWidth(1.0f);
            T3DVector start = new T3DVector(_Baseline.StartCoords);
            start.AddVector(offset);
            T3DVector end = new T3DVector(_Baseline.EndCoords);
            end.AddVector(offset);
            GL.Begin(PrimitiveType.Lines);
            {
                GL.Vertex3(glControl.WorldToVector3(start));
                GL.Vertex3(glControl.WorldToVector3(end));
            }
            GL.End();
            glControl.SetLineStyle(BaseLayer.LayerLineStyle.Continuous);
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Baseline.StartCoords);
            rect.Include(_Baseline.EndCoords);
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Always returns true. For grips other than 0 and 1, the mouse is projected onto the
        /// screen-space segment. The proportion along it is then applied to the world segment. For
        /// prop = 0.25, start (0,0,0) and end (8,4,0), coords becomes (2,1,0).
        /// </summary>
        public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
        {
            if (targetGrip == 0)
            {
                coords.AssignData(_Baseline.StartCoords);
            }
            else if (targetGrip == 1)
            {
                coords.AssignData(_Baseline.EndCoords);
            }
            else
            {
                //middle grip
                glControl.WorldToScreen(_Baseline.StartCoords.X, _Baseline.StartCoords.Y, _Baseline.StartCoords.Z, out Point sPt);
                glControl.WorldToScreen(_Baseline.EndCoords.X, _Baseline.EndCoords.Y, _Baseline.EndCoords.Z, out Point ePt);

                T3DVector p1 = new T3DVector(sPt.X, sPt.Y, 0.0);
                T3DVector p2 = new T3DVector(ePt.X, ePt.Y, 0.0);
                T3DVector refPt = new T3DVector(mouseX, mouseY, 0.0);
                T3DVector resultPt = new T3DVector(0.0, 0.0, 0.0);
                double prop;
                EVGeometricAlgor.FindClosestApproachSegment(refPt, p1, p2, resultPt, out prop);
                //now copy that point
                coords.X = _Baseline.StartCoords.X + prop * (_Baseline.EndCoords.X - _Baseline.StartCoords.X);
                coords.Y = _Baseline.StartCoords.Y + prop * (_Baseline.EndCoords.Y - _Baseline.StartCoords.Y);
                coords.Z = _Baseline.StartCoords.Z + prop * (_Baseline.EndCoords.Z - _Baseline.StartCoords.Z);
            }
            return true;
        }

        /// <summary>
        /// Every grip, including the middle one handled by Join, can be joined to.
        /// </summary>
        public override bool CanJoin(int grip)
        {
            return true;
        }

        /// <summary>
        /// Draws in screen pixels between Prepare2DGraphics and End2DGraphics, then resets the line
        /// style to continuous.
        /// </summary>
        private void DrawRow()
        {
            glControl.Prepare2DGraphics();

            T3DVector coords = new T3DVector(_Baseline.StartCoords);
            glControl.WorldToGLScreen(coords.X, coords.Y, coords.Z, out Point p1);
            coords = new T3DVector(_Baseline.EndCoords);
            glControl.WorldToGLScreen(coords.X, coords.Y, coords.Z, out Point p2);

            glControl.SetLineStyle(Entity.Layer.LineStyle);

            GL.Begin(BeginMode.Lines);
            {
                GL.Vertex2(p1.X, p1.Y);
                GL.Vertex2(p2.X, p2.Y);
            }
            GL.End();
            glControl.End2DGraphics();
            glControl.SetLineStyle(BaseLayer.LayerLineStyle.Continuous);
        }
        #endregion
    }
}
