/*
 * Draws an EBS lead-in as a filled blue tag above its node's screen position. The tag has a
 * pointed tip at the node and holds a logger abbreviation with a detonator count below it. Box
 * sizes come from the sample strings "L1" and "L10B7", so most tags share one size. Picking uses a
 * selection rectangle built from the same measurements. Nothing is drawn or picked when the owner
 * is not an SPBaseBlast or the node is missing or hidden. Drawing is also skipped when printing,
 * and stretch and drag show no outline.
 */
using System.Drawing;
using Adapa.Utils;
using Galmevo.CommonDesign;
using static Galmevo.CommonDesign.BlastContext;
using static Galmevo.CommonDesign.CDDefinitions;
using Galmevo.EVLibrary;
using OpenTK.Graphics.OpenGL;
using Point = System.Drawing.Point;

namespace Galmevo.SPCommon
{
    public class SPEBSLeadinViewObj : EVBaseViewObject, IViewObject
    {
        #region Internals
        
        private SPEBSLeadin _Leadin => (SPEBSLeadin) Entity;
        private SPBaseBlast Blast => Entity.Owner as SPBaseBlast;

        #endregion
        #region Static Methods

        #endregion
        #region Construction/Destruction

        public SPEBSLeadinViewObj(SPEBSLeadin entity, IDataView viewer)
        {
            Entity = entity;
            Viewer = viewer;
        }
        #endregion
        #region IViewObject Methods

        public override void DrawForPicking()
        {
            // Guards every Node and Blast access below; a lead-in without a visible node can't be
            // picked.
            if (Blast == null || _Leadin.Node == null || !_Leadin.Node.IsVisible()) return;

            if (!_Leadin.Layer.Frozen)
            {
                var result = glControl.WorldToGLScreen(
                    _Leadin.Node.Coords.X,
                    _Leadin.Node.Coords.Y,
                    _Leadin.Node.Coords.Z,
                    out Point p);

                if (result)
                {
                    RectangleF r1 = glControl.MeasureString("L1");
                    // These mirror the sizes in Draw. With "L1" 16×12 px and "L10B7" 40 px wide,
                    // w1 = 4, w2 = 20, hw2 = 24, htext1 = 6 and hrect1 = 24. That gives a 48×24
                    // rectangle whose bottom sits 6 px from the node.
                    int w1 = System.Convert.ToInt32(r1.Width) / 4;
                    int h1 = System.Convert.ToInt32(r1.Height);
                    //half the height for logger id
                    int htext1 = h1 / 2;
                    int hrect1 = 2 * h1;
                    RectangleF r2 = glControl.MeasureString("L10B7");
                    int w2 = System.Convert.ToInt32(r2.Width) / 2;
                    int hw2 = w1 + w2;

                    glControl.AddSelectName(this, null);

                    var r1rect = new Rectangle(p.X - hw2, p.Y - htext1 - hrect1, hw2 * 2, hrect1);


                    glControl.DrawSelectionRectangle(r1rect);

                }
            }

        }


        public override void Draw(Set<ViewObjectMode> mode)
        {
            if (Blast == null ||_Leadin.Node == null || mode.Contains(ViewObjectMode.Printing) || !_Leadin.Node.IsVisible()) return;

            var blue = glControl.GetColor(Color.Blue);
            // A selected lead-in is filled with the grip-locked colour instead of blue.
            if (_Leadin.Selected)
            {
                blue = glControl.GetColor(glControl.GRIP_LOCKED_COLOR);
            }

            var white = glControl.GetColor(Color.White);
            var id = Blast.SPDefaultValues.EBSLoggerAbbrev(_Leadin.ID);
            string tmpstr1 = "L1";
            RectangleF r1 = glControl.MeasureString(tmpstr1);

            int w1 = System.Convert.ToInt32(r1.Width) / 4;
            int h1 = System.Convert.ToInt32(r1.Height);
            //half the height for logger id
            int htext1 = h1 / 2;
            int hrect1 = 2 * h1;
            string tmpstr2 = "L10B7";
            RectangleF r2 = glControl.MeasureString(tmpstr2);
            int w2 = System.Convert.ToInt32(r2.Width) / 2;
            int wrect1 = w2 + w1;

            RectangleF r3 = glControl.MeasureString(id);
            int w3 = System.Convert.ToInt32(r3.Width) / 2;

            int count = _Leadin.Count;
            int harnessCount = _Leadin.HarnessLogCount;
            string label = null;
            // When the harness log count is positive, the capacity allowing for missing detonators
            // is used instead of the plain per-logger maximum.
            int capacityLogger = harnessCount > 0 
                ? Context.SPDefaultValues.EBSMaxDetsPerLoggerWithMissing(_Leadin.LoggerType)
                : Context.SPDefaultValues.EBSMaxDetsPerLogger(_Leadin.LoggerType);

            // A count over capacity is shown as "####" rather than a number.
            if (count > capacityLogger)
            {
                // draw ##### in the drawing
                label = "####";
            }
            else
            {
                // Harness loggers show count and harness log count, for example "12/3"; other
                // types show the count alone.
                label = _Leadin.LoggerType == EBSLoggerType.Harness
                    ? $"{count}/{harnessCount}"
                    : $"{count}";
            }

            r1 = glControl.MeasureString(label);
            int w4 = System.Convert.ToInt32(r1.Width) / 2;
            int wrect2 = w4 + w1;

            r1 = glControl.MeasureString(label);
            // w5 is half the label width, used to centre the count text under the ID.
            int w5 = System.Convert.ToInt32(r1.Width) / 2;

            bool result = glControl.WorldToGLScreen(_Leadin.Node.Coords.X, _Leadin.Node.Coords.Y, _Leadin.Node.Coords.Z, out Point p);
            if (result)
            {
                GL.Color3(blue);
                GL.LineWidth(1.0f);

                glControl.Prepare2DGraphics();


                //fill rect
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

                // The fan starts at the node, so the filled shape is the box plus a triangle
                // pointing back to the node.
                GL.Begin(PrimitiveType.TriangleFan);
                {
                    GL.Vertex2(p.X, p.Y);
                    // For harness loggers, the box widens when the label's half-width exceeds half
                    // the "L10B7" width, so "12/3"-style text fits.
                    wrect1 = (_Leadin.LoggerType == EBSLoggerType.Harness) && w4 > w2 
                        ? wrect2 
                        : wrect1;
                    GL.Vertex2(p.X + wrect1, p.Y - htext1);
                    GL.Vertex2(p.X + wrect1, p.Y - htext1 - hrect1 - 1);
                    GL.Vertex2(p.X - wrect1, p.Y - htext1 - hrect1 - 1);
                    GL.Vertex2(p.X - wrect1, p.Y - htext1);
                }
                GL.End();

                //outline
                GL.Begin(PrimitiveType.LineStrip);
                {
                    GL.Vertex2(p.X, p.Y);
                    GL.Vertex2(p.X + wrect1, p.Y - htext1);
                    GL.Vertex2(p.X + wrect1, p.Y - htext1 - hrect1 - 1);
                    GL.Vertex2(p.X - wrect1, p.Y - htext1 - hrect1 - 1);
                    GL.Vertex2(p.X - wrect1, p.Y - htext1);
                }
                GL.End();

                //text
                glControl.DrawString(id, new Point(p.X - w3 - 1, p.Y - htext1), white);
                glControl.DrawString(label, new Point(p.X - w5 - 1, p.Y - htext1 - h1), white);

                glControl.End2DGraphics();
            }

        }

        /// <summary>
        /// Empty: a lead-in shows no outline while being stretched or dragged.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
        }

        public override void DrawDragOutline(T3DVector offset)
        {
        }

        /// <summary>
        /// Like the drawing methods, a lead-in without a node adds nothing to the extents.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            if (_Leadin.Node == null) return;
            rect.Include(_Leadin.Node.Coords);
        }

        #endregion

    }
}
