/*
 * Renders an encoder link between two holes in an OpenGL view as a bent, dashed wire with a
 * midpoint arrow, and supports picking, selection grips and extents for it. Draw and
 * DrawForPicking apply similar blaster-model, null-node, horizon and charge filters, then project
 * each hole to screen space. When no encoder filter is set and charges are shown, they use the
 * hole's encoder path position instead of its coordinates. DrawTie computes the screen delta, unit
 * direction and perpendicular and stores them in fields. DrawForPicking and ShowSelection read the
 * perpendicular from those fields, so their bend offsets follow the geometry of the most recent
 * DrawTie call.
 */
using Galmevo.EVLibrary;
using Adapa.Utils;
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Galmevo.CommonDesign;
using Galmevo.Utils;



namespace Galmevo.SPCommon
{
    public class SPEncoderPathViewObj : EVBaseViewObject, IViewObject
    {
        /// <summary>
        /// Line width in pixels used only for the picking strip, so the pickable band is wider than
        /// the 1-pixel drawn wire; the width is reset to 1 afterwards.
        /// </summary>
        const float LINK_THICKNESS = 5.0f;

        /// <summary>
        /// Casts the base Entity on each access; the constructor stores an SPEncoderLink there, so
        /// the cast holds for instances built through it.
        /// </summary>
        private SPEncoderLink _Link { get { return (SPEncoderLink)Entity; } }

        /// <summary>
        /// Null when the link has no owner or when the owner is not an SPBlast.
        /// </summary>
        private SPBlast Blast
        {
            get
            {
                if (Entity.Owner == null)
                    return null;
                return Entity.Owner as SPBlast;
            }
        }

        public SPEncoderPathViewObj(SPEncoderLink entity, IDataView viewer)
        {
            Entity = entity;
            Viewer = viewer;
        }

        public override void DrawForPicking()
        {
            // Frozen layers emit nothing for the selection pass, so their links cannot be picked.
            if (!Layer.Frozen)
            {
                // Proceeds only when the blast's own model is MODEL1 or the context-wide model is
                // CGMS; any other combination skips the link.
                if (Blast.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.EBS_MODEL1 &&
                    BlastContext.Context.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.EBS_CGMS)
                    return;
                if (_Link.Node1 == null || _Link.Node2 == null) 
                    return;

                // Default filter mask, replaced by the blast's horizon calculation mask only when
                // strata timing is on in the design data and the strata blasting feature is
                // enabled; a link whose horizon mask shares no bit with it is skipped.
                int horizonFilterMask = 33554431;
                if (Blast is SPBlast blast && blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting)
                    horizonFilterMask = Blast.HorizonCalculationMask;
                if ((SPBlast.GetHorizonMask(_Link.Horizon) & horizonFilterMask) == 0) return;

                // An ActiveChargeNum of 0 or less lets every charge through; otherwise only links
                // of that charge are pickable.
                if (Blast.ActiveChargeNum > 0 && Blast.ActiveChargeNum != _Link.ChargeNum) 
                    return;

                T3DVector worldPoint1 = new T3DVector(_Link.Node1.Coords);
                T3DVector worldPoint2 = new T3DVector(_Link.Node2.Coords);
                // With no encoder filter (-1) and charges visible, the endpoints move from the
                // hole coordinates to each hole's encoder path position for this link's horizon
                // and charge.
                if (Blast.EncoderFilter == -1 && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
                {
                    SPHole hole1 = _Link.Node1;
                    worldPoint1 = hole1.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
                    SPHole hole2 = _Link.Node2;
                    worldPoint2 = hole2.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
                }
                Point p1, p2;
                // Both ends must project to the screen; if either fails, the link is not
                // registered for picking.
                if (glControl.WorldToGLScreen(worldPoint1, out p1) &&
                    glControl.WorldToGLScreen(worldPoint2, out p2))
                {
                    // These locals hide the dx and dy fields, but perpx and perpy are still the
                    // fields from the last DrawTie, so the pick strip bends like the drawn wire
                    // only after a draw.
                    float dx = p2.X - p1.X;
                    float dy = p2.Y - p1.Y;
                    // Names this object for the selection pass before the strip vertices are sent.
                    glControl.AddSelectName(this, null);
                    GL.LineWidth(LINK_THICKNESS);
                    GL.Begin(PrimitiveType.LineStrip);
                    {
                        // Samples t = 0, 1/6, ..., 5/6; each point is the straight-line point plus
                        // the bend offset along the perpendicular, rounded to whole pixels and
                        // converted back to clip coordinates.
                        int nsteps = 6;
                        for (int i = 0; i < nsteps; i++)
                        {
                            float t = (float)i / (float)nsteps;
                            float bendOffset = _Link.GetBendDisp(t);
                            Vector3 vec;
                            glControl.GLScreenToClipPlane((int)(p1.X + Convert.ToInt32((t * dx) + (bendOffset * perpx))), (int)(p1.Y + Convert.ToInt32((t * dy) + (bendOffset * perpy))), out vec);
                            GL.Vertex3(vec);
                        }
                    }
                    GL.End();
                    GL.LineWidth(1.0f);
                }
            }
        }

        /// <summary>
        /// Screen-space geometry from the last DrawTie call, kept as fields so picking and
        /// selection can reuse the perpendicular.
        /// </summary>
        private float dx = 0.0f;
        private float dy = 0.0f;
        private float dirx = 0.0f;
        private float diry = 0.0f;
        private float perpx = 0.0f;
        private float perpy = 0.0f;
        private float dist = 0.0f;

        public override void Draw(Set<ViewObjectMode> mode)
        {
            if (Blast.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.EBS_MODEL1 &&
                BlastContext.Context.SPDefaultValues.EBSBlasterModel != CDDefinitions.EBSBlasterType.EBS_CGMS)
                return;
            if (_Link.Node1 == null || _Link.Node2 == null)
                return;
            // Drawing, unlike picking, also requires both holes to be visible.
            if (!_Link.Node1.IsVisible() || !_Link.Node2.IsVisible()) 
                return;
            // Without an encoder filter, the link must pass the horizon mask, the active charge
            // and the GID visibility check for its encoder. With a filter, only links on the
            // blast's filtered horizon and charge are drawn, and DrawTie greys out those of other
            // encoders.
            if (Blast.EncoderFilter == -1)
            {
                int horizonFilterMask = 33554431;
                if (Blast is SPBlast blast && blast.SPDesignData.EBSStrataTiming && SPFeatures.StrataBlasting)
                    horizonFilterMask = Blast.HorizonCalculationMask;

                if ((SPBlast.GetHorizonMask(_Link.Horizon) & horizonFilterMask) == 0) return;
                if (Blast.ActiveChargeNum > 0 && Blast.ActiveChargeNum != _Link.ChargeNum) return;
                if (!Blast.HoleVisibilityMgr.IsGIDVisible(_Link.Encoder))
                    return;
            }
            else
            {
                if (Blast.HorizonFilter != _Link.Horizon || 
                    Blast.ChargeFilter != _Link.ChargeNum) 
                    return;
            }

            T3DVector worldPoint1 = new T3DVector(_Link.Node1.Coords);
            T3DVector worldPoint2 = new T3DVector(_Link.Node2.Coords);
            if (Blast.EncoderFilter == -1 && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
            {
                SPHole hole1 = _Link.Node1;
                worldPoint1 = hole1.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
                SPHole hole2 = _Link.Node2;
                worldPoint2 = hole2.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
            }
            if (glControl.WorldToGLScreen(worldPoint1, out Point p1) && 
                glControl.WorldToGLScreen(worldPoint2, out Point p2))
                DrawTie(mode, p1, p2);
        }

        public void DrawTie(Set<ViewObjectMode> mode, Point node1, Point node2)
        {
            glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);

            dx = node2.X - node1.X;
            dy = node2.Y - node1.Y;
            // Example: node1 (0,0) and node2 (30,40) give dx 30, dy 40, dist 50 and unit direction
            // (0.6, 0.8).
            dist = (float)Math.Sqrt(Convert.ToDouble(dx * dx) + (double)(dy * dy));
            if (dist != 0)
            {
                dirx = dx / dist;
                diry = dy / dist;
            }
            else
            {
                // Coincident endpoints leave a zero direction, and the dist check below skips all
                // drawing.
                dirx = 0.0f;
                diry = 0.0f;
            }

            // The perpendicular is not normalised: for the example above it is (-40, 30), length
            // 50, so a bend offset acts as a fraction of the link's screen length, e.g. 0.1 moves
            // a point 5 pixels sideways.
            perpx = -dy;
            perpy = dx;

            int bendpoints = 6;
            if (dist != 0)
            {
                // With ispace at 0 the spacing loop does not run and lastCorr stays 1.0, so the
                // wire reaches node2; ishadow of 1 draws one arrow.
                int ispace = 0;
                int ishadow = 1;
                SPTie._LineStyle ls = SPTie._LineStyle.Wire;
                bool arrowStart = false;
                float overlap = 10;
                glControl.Prepare2DGraphics();
                Color col = Color.Black;
                // When an encoder filter is active, links of other encoders are drawn light grey;
                // all others are drawn black.
                if (Blast.EncoderFilter != -1 && _Link.Encoder != Blast.EncoderFilter)
                {
                    col = Color.LightGray;
                }
                GL.Color3(glControl.GetColor(col));
                float lastCorr = 1.0f;
                for (int i = 0; i < ispace; i++)
                {
                    PointF start = new PointF(node2.X - overlap * i * dirx, node2.Y - overlap * i * diry);
                    PointF end = new PointF(node2.X - overlap * (i + 1) * dirx, node2.Y - overlap * (i + 1) * diry);
                    // lastCorr shortens the wire so it stops where the spaced segments near node2
                    // begin.
                    lastCorr = 1 - (overlap * (i + 1) / dist);
                    PointF lastDir = new PointF(end.X - start.X, end.Y - start.Y);
                    PointF lastPerp = new PointF(lastDir.Y / 2.0f, -lastDir.X / 2.0f);
                    GL.Begin(PrimitiveType.LineStrip);
                    GL.Vertex2(start.X, start.Y);
                    GL.Vertex2(end.X + lastPerp.X, end.Y + lastPerp.Y);
                    GL.Vertex2(end.X - lastPerp.X, end.Y - lastPerp.Y);
                    GL.Vertex2(start.X, start.Y);
                    GL.End();
                }
                // ls is set to Wire above, so the wire body is dashed.
                if (ls == SPTie._LineStyle.Wire)
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
                else
                    glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
                float lineWidth = 1;
                GL.LineWidth(lineWidth);
                GL.Begin(PrimitiveType.LineStrip);
                GL.Vertex2(node1.X, node1.Y);
                // Starts at node1 and adds bendpoints vertices at fractions i/6 of the length,
                // each displaced by GetBendDisp along the perpendicular; the last lands on node2
                // plus its bend offset when lastCorr is 1.
                for (int i = 1; i <= bendpoints; i++)
                {
                    float scale = i * lastCorr / bendpoints;

                    float bendOffset = _Link.GetBendDisp(scale);
                    GL.Vertex2((node1.X) + (scale * dx + (bendOffset * perpx)), (node1.Y) + (scale * dy + (bendOffset * perpy)));
                }
                GL.End();
                glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);

                // The arrow anchor sits on the straight midpoint, pulled back toward node1 by
                // overlap/4 = 2.5 pixels per shadow, then shifted by the bend at 0.5 so it rides
                // on the wire.
                PointF start_arrow = new PointF((node1.X + node2.X) / 2.0f - ishadow * overlap * dirx / 4, (node1.Y + node2.Y) / 2.0f - ishadow * overlap * diry / 4);
                for (int i = 0; i < ishadow; i++)
                {
                    PointF p = new PointF(start_arrow.X + i * overlap * dirx / 2, start_arrow.Y + i * overlap * diry / 2);
                    // Half-sizes of the arrowhead: for direction (1,0) the width is 5 and long is
                    // 0, giving (p.X-5, p.Y-5), p, (p.X-5, p.Y+5) and back, a closed head whose
                    // tip at p points toward node2.
                    float arrowWidth = overlap * dirx / 2;
                    float arrowLong = overlap * diry / 2;
                    float bendOffset = _Link.GetBendDisp(0.5f);
                    p.X += Convert.ToInt32(bendOffset * perpx);
                    p.Y += Convert.ToInt32(bendOffset * perpy);

                    GL.Begin(PrimitiveType.LineStrip);
                    if (!arrowStart)
                    {
                        GL.Vertex2(p.X - arrowWidth + arrowLong, p.Y - arrowWidth - arrowLong);
                        GL.Vertex2(p.X, p.Y);
                        GL.Vertex2(p.X - arrowWidth - arrowLong, p.Y + arrowWidth - arrowLong);
                        GL.Vertex2(p.X - arrowWidth + arrowLong, p.Y - arrowWidth - arrowLong);
                    }
                    else
                    {
                        GL.Vertex2(p.X + arrowWidth - arrowLong, p.Y + arrowWidth + arrowLong);
                        GL.Vertex2(p.X - arrowWidth + arrowLong, p.Y - arrowWidth - arrowLong);
                    }
                    GL.End();
                }
                // Closes the 2D state opened by Prepare2DGraphics and restores the default line
                // width.
                glControl.End2DGraphics();
                GL.LineWidth(1.0f);
            }
        }

        public override void ShowSelection()
        {
            if (_Link.Node1 == null || _Link.Node2 == null) 
                return;
            T3DVector worldPoint1 = new T3DVector(_Link.Node1.Coords);
            T3DVector worldPoint2 = new T3DVector(_Link.Node2.Coords);
            // Uses the same endpoint choice as Draw, so the grip follows the charge-level path
            // when charges are shown.
            if (Blast.EncoderFilter == -1 && Blast.HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Charges))
            {
                SPHole hole1 = _Link.Node1;
                worldPoint1 = hole1.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
                SPHole hole2 = _Link.Node2;
                worldPoint2 = hole2.GetEncoderPathPosition(_Link.Horizon, _Link.ChargeNum);
            }
            // The grip goes at the projected world midpoint, moved by the bend at 0.5 along the
            // perpendicular left by the last DrawTie, close to where the arrow sits on the curve.
            T3DVector pos = worldPoint1.Add(worldPoint2);
            pos.Scale(0.5);
            if (glControl.WorldToGLScreen(pos.X, pos.Y, pos.Z, out Point p))
            {
                float bendOffset = _Link.GetBendDisp(0.5f);
                p.X += Convert.ToInt32(bendOffset * perpx);
                p.Y += Convert.ToInt32(bendOffset * perpy);
                glControl.DrawGrip(p, true);
            }
        }

        /// <summary>
        /// Both outline overrides draw nothing for links.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
        }

        public override void DrawDragOutline(T3DVector offset)
        {
        }

        /// <summary>
        /// The extents cover Node1 and, when present, Node2; the bend displacement is not included.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            rect.Include(_Link.Node1.Coords);
            if (_Link.Node2 != null) 
                rect.Include(_Link.Node2.Coords);
        }
    }
}
