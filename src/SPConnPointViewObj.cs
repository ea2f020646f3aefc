/*
 * Draws a blast connection point as a small filled circle at its screen position, with optional
 * nominal-time and elevation labels on either side. Draw does nothing unless the entity's owner is
 * an SPBaseBlast and the point reports itself visible. Label content, offsets and angle all come
 * from the blast's HoleVisibilityMgr. Picking uses a single GL point relative to the view origin.
 * Stretch and drag outlines redraw the circle at the offset position.
 */
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.WinForms;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using ModeSet = Adapa.Utils.Set<Galmevo.EVLibrary.ViewObjectMode>;
using Rectangle = System.Drawing.Rectangle;

namespace Galmevo.SPCommon
{
    public class SPConnPointViewObj : EVBaseViewObject, IViewObject
    {
        #region Internals

        /// <summary>
        /// Radius in screen pixels, passed to DrawCircle2D, so the marker keeps its size at any
        /// zoom.
        /// </summary>
        private const int HOLE_RADIUS = 3;


        /// <summary>
        /// Null when the owner is not an SPBaseBlast; Draw then draws nothing.
        /// </summary>
        private SPBaseBlast Blast => Entity.Owner as SPBaseBlast;

        private SPConnectionPoint _ConnPt => (SPConnectionPoint)Entity;

        #endregion
        #region Static Methods

        #endregion
        #region Construction/Destruction

        public SPConnPointViewObj(SPConnectionPoint entity, IDataView viewer)
        {
            Entity = entity;
            Viewer = viewer;
        }
        #endregion
        #region IViewObject Methods

        public override void DrawForPicking()
        {
            if (!_ConnPt.Layer.Frozen)
            {
                glControl.AddSelectName(this, null);
                GL.Begin(PrimitiveType.Points);
                {
                    // Coordinates are made relative to glControl.Origin before being sent to GL.
                    GL.Vertex3(_ConnPt.Coords.X - glControl.Origin.X,
                            _ConnPt.Coords.Y - glControl.Origin.Y,
                            _ConnPt.Coords.Z - glControl.Origin.Z);
                }
                GL.End();
            }
        }

        public override void Draw(ModeSet mode)
        {
            if (Blast != null && _ConnPt.IsVisible())
            {
                // True draw connection point based on hole visibility
                GL.Color3(glControl.GetColor(_ConnPt.Layer.LayerColor));
                GL.LineWidth(1.0f);
                // Disabling stipple keeps the circle solid whatever line style was set before.
                GL.Disable(EnableCap.LineStipple);
                DrawConnPt(_ConnPt.Coords);

                if (_ConnPt.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Printing))
                {
                    // Set up
                    TextBlock leftText = TextBlock.CreateLeftBlock();
                    TextBlock rightText = TextBlock.CreateRightBlock();
                    // Despite its name, this holds the layer colour, which the elevation text
                    // uses.
                    var black = glControl.GetColor(_ConnPt.Layer.LayerColor);
                    // Add (chS) Left top: 
                    if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.SurfaceNominal))
                    {
                        // A nominal time at or above MAX_FIRING_TIME is shown as " - " instead of
                        // a number; otherwise "F0" rounds it to a whole number.
                        if (_ConnPt.NominalTime < BaseNode.MAX_FIRING_TIME)
                        {
                            leftText.Add(_ConnPt.NominalTime.ToString("F0"), Color.Red, glControl.BackColor);
                        }
                        else
                        {
                            leftText.Add(" - ", Color.Red, glControl.BackColor);
                        }
                    }

                    // Add (tL) Right top
                    if (Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Elevation))
                    {
                        rightText.Add(UIEditControlsMgr.DecimalFormatStr("COORD", _ConnPt.Coords.Z, UnitType.Metric), black, glControl.BackColor);
                    }

                    // Draw
                    glControl.WorldToGLScreen(_ConnPt.Coords.X, _ConnPt.Coords.Y, _ConnPt.Coords.Z, out Point p);
                    RectangleF rect = glControl.MeasureString("A");
                    // Offsets are half the size of an "A" scaled by the manager's text offsets.
                    // With "A" 8 px wide and TextXOffset 2, xOffset is 8 × 2 / 2 = 8 px. The left
                    // block gets +xOffset and the right block −xOffset.
                    int xOffset = System.Convert.ToInt32(rect.Width * System.Convert.ToSingle(Blast.HoleVisibilityMgr.TextXOffset) / 2);
                    int yOffset = System.Convert.ToInt32(rect.Height * System.Convert.ToSingle(Blast.HoleVisibilityMgr.TextYOffset) / 2);
                    leftText.Draw(glControl, p, xOffset, yOffset, Blast.HoleVisibilityMgr.TextAngle);
                    rightText.Draw(glControl, p, -xOffset, yOffset, Blast.HoleVisibilityMgr.TextAngle);
                }
            }
        }

        public override void ShowSelection()
        {
            glControl.DrawGrip(_ConnPt.Coords, Entity.Layer.Locked);
        }
 
        /// <summary>
        /// The grip index is ignored, since a point has one grip; stretching draws the same as
        /// dragging.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_ConnPt.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawConnPt(T3DVector.Add(_ConnPt.Coords, offset));
        }

        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(glControl.GetColor(_ConnPt.Layer.LayerColor));
            GL.LineWidth(1.0f);
            DrawConnPt(T3DVector.Add(_ConnPt.Coords, offset));
        }

        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_ConnPt.Coords);
        }
        #endregion
        #region Internal Methods

        /// <summary>
        /// If the point does not project onto the screen, no circle is drawn, but the 2D mode is
        /// still ended.
        /// </summary>
        private void DrawConnPt(T3DVector p)
        {
            glControl.Prepare2DGraphics();
            if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out Point pt))
            {

                glControl.DrawCircle2D(pt.X, pt.Y, HOLE_RADIUS, true);
            }
            glControl.End2DGraphics();
        }


        #endregion
    }
}
