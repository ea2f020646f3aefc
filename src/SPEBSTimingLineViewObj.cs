/*
 * Renders an EBS timing line entity in an OpenGL view. It draws the polyline, distance labels (a
 * tag outline plus text), selection grips, and dashed previews while the line is dragged or one
 * grip is stretched. Lines of style EBS_AdvBurn are handled separately: a stippled red polyline
 * with a circle at the first point, and two arms from that point, each labelled with BurdenRelief
 * divided by the cosine of Angle1 or Angle2. Other styles get one relief label per segment, and
 * EBS_BurnLine adds a mirrored second label and an arrowhead per segment. World points are shifted
 * by glControl.Origin before reaching GL, while tags and arrowheads are laid out in GL screen
 * pixels between Prepare2DGraphics and End2DGraphics.
 */
using Galmevo.EVLibrary;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using Adapa.Utils;
using Galmevo.Utils;
using TimingLine=Galmevo.SPCommon.SPEBSTimingLine;

namespace Galmevo.SPCommon
{


    /// <summary>
    /// Keeps no geometry of its own: every method re-reads the entity's points, style and angles
    /// through base.Entity, so edits to the entity show on the next draw.
    /// </summary>
    public class SPEBSTimingLineViewObj : Galmevo.EVLibrary.EVBaseViewObject, IViewObject
    {
        /// <summary>
        /// Typed access to base.Entity. The cast succeeds because the constructor only accepts a
        /// TimingLine.
        /// </summary>
        private TimingLine _TimingLine
        {
            get
            {
                return (TimingLine)base.Entity;
            }
        }

        /// <summary>
        /// Gives the owning SPBlast, or null when the entity has no owner or its owner is of
        /// another type.
        /// </summary>
        private SPBlast Blast
        {
            get
            {
                if (base.Entity.Owner == null)
                {
                    return null;
                }
                return base.Entity.Owner as SPBlast;
            }
        }

        /// <summary>
        /// Binds this view object to its entity and to the viewer hosting it. All drawing methods
        /// read the entity through base.Entity afterwards.
        /// </summary>
        public SPEBSTimingLineViewObj(TimingLine entity, IDataView viewer)
        {
            base.Entity = entity;
            base.Viewer = viewer;
        }

        /// <summary>
        /// Emits the pickable geometry under the select name registered for this object, with no
        /// colour or line style set. A line on a frozen layer emits nothing. For EBS_AdvBurn lines,
        /// the arms and both label tags are emitted as well, so a hit on any of them counts as a
        /// hit on this line.
        /// </summary>
        public override void DrawForPicking()
        {
            if (!_TimingLine.Layer.Frozen)
            {
                base.glControl.AddSelectName(this, null);
                GL.Begin(PrimitiveType.LineStrip);
                foreach (T3DVector item in _TimingLine.CoordsList)
                {
                    GL.Vertex3(base.glControl.WorldToVector3(item));
                }
                GL.End();
                // The arms take their direction from the first segment, so a line with fewer than
                // two points has no arms.
                if (_TimingLine.Style == EBSTimingLineStyle.EBS_AdvBurn && _TimingLine.CoordsList.Count > 1)
                {
                    GL.Begin(PrimitiveType.LineStrip);
                    // The base arm is the first segment's direction scaled to 20 world units. Arm
                    // 1 is turned about Z by a right angle plus Angle1 degrees; arm 2 by the
                    // negative of a right angle plus Angle2. Both are then moved to start at the
                    // first point, so they open on opposite sides of the line. With both angles 0,
                    // the two arms form one straight bar perpendicular to the first segment.
                    T3DVector tAngleVec = _TimingLine.CoordsList[1] - _TimingLine.CoordsList[0];
                    tAngleVec.Normalize();
                    tAngleVec.Scale(20.0);
                    T3DVector angle1Vec = new T3DVector(tAngleVec);
                    angle1Vec.Rotate(T3DVector.ZUnitVector, 1.570796326794897 + _TimingLine.Angle1 * 3.1415926535897931 / 180.0);
                    angle1Vec.AddVector(_TimingLine.CoordsList[0]);
                    // The strip runs arm-1 end, first point, arm-2 end, so both arms are drawn as
                    // one connected line.
                    GL.Vertex3(angle1Vec.X - base.glControl.Origin.X, angle1Vec.Y - base.glControl.Origin.Y, angle1Vec.Z - base.glControl.Origin.Z);
                    GL.Vertex3(_TimingLine.CoordsList[0].X - base.glControl.Origin.X, _TimingLine.CoordsList[0].Y - base.glControl.Origin.Y, _TimingLine.CoordsList[0].Z - base.glControl.Origin.Z);
                    T3DVector angle2Vec = new T3DVector(tAngleVec);
                    angle2Vec.Rotate(T3DVector.ZUnitVector, -(1.570796326794897 + _TimingLine.Angle2 * 3.1415926535897931 / 180.0));
                    angle2Vec.AddVector(_TimingLine.CoordsList[0]);
                    GL.Vertex3(angle2Vec.X - base.glControl.Origin.X, angle2Vec.Y - base.glControl.Origin.Y, angle2Vec.Z - base.glControl.Origin.Z);
                    GL.End();
                    // The label tag is laid out in GL screen pixels, so the arm's two ends are
                    // projected to the screen first.
                    Point tPt1GL;
                    base.glControl.WorldToGLScreen(angle1Vec, out tPt1GL);
                    Point tPt2GL;
                    base.glControl.WorldToGLScreen(_TimingLine.CoordsList[0], out tPt2GL);
                    double tX = (0.0 - angle1Vec.X) + (double)_TimingLine.CoordsList[0].X;
                    double tY = (0.0 - angle1Vec.Y) + (double)_TimingLine.CoordsList[0].Y;
                    float tSX = tPt2GL.X - tPt1GL.X;
                    float ySY = tPt2GL.Y - tPt1GL.Y;
                    float tLen = (float)Math.Sqrt(tSX * tSX + ySY * ySY);
                    // If both arm ends land on the same pixel there is no direction to lay the tag
                    // along. The tag is skipped rather than dividing by a zero length.
                    if (tLen != 0.0)
                    {
                        tSX /= (float)tLen;
                        ySY /= (float)tLen;
                        double tCos = Math.Cos((_TimingLine.Angle1 * 0.017453292519943295));
                        // The label value is BurdenRelief divided by the cosine of the arm angle,
                        // passed through UnitsMgr with UnitType.Distance_cm. For example, a relief
                        // of 3 at Angle1 = 60 gives 3 / 0.5 = 6 before conversion. The padded text
                        // is measured only to size the tag.
                        string strLength = Galmevo.Utils.UnitsMgr.Convert(_TimingLine.BurdenRelief / tCos, UnitType.Distance_cm).ToString("f1") + " ";
                        strLength = " " + strLength + " ";
                        RectangleF rf = base.glControl.MeasureString(strLength);
                        float midX = (tPt1GL.X + tPt2GL.X) / 2;
                        float midY = (tPt1GL.Y + tPt2GL.Y) / 2;
                        // dx,dy run along the arm for half the text width; dx2,dy2 run across it
                        // for the full text height. The five points trace an open tag: both far
                        // corners, then an apex 1.5 heights out from the midpoint. Example: screen
                        // arm along +X, text 40 by 12 pixels, midpoint (50,0) gives (70,0),
                        // (70,-12), (50,-18), (30,-12), (30,0).
                        float dx = tSX * (float)((double)rf.Width / 2.0);
                        float dy = ySY * (float)((double)rf.Width / 2.0);
                        float dx2 = (0f - ySY) * (float)((double)rf.Height / 1.0);
                        float dy2 = tSX * (float)((double)rf.Height / 1.0);
                        T3DVector tempv = new T3DVector();
                        GL.Begin(PrimitiveType.LineStrip);
                        // Picking geometry is sent in world space, so each screen point of the tag
                        // is mapped back to world coordinates (into the reused tempv) before it is
                        // emitted.
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX + dx), Convert.ToInt32(midY + dy), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX + dx - dx2), Convert.ToInt32(midY + dy - dy2), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32((float)midX - dx2 * 3f / 2f), Convert.ToInt32((float)midY - dy2 * 3f / 2f), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX - dx - dx2), Convert.ToInt32(midY - dy - dy2), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX - dx), Convert.ToInt32(midY - dy), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        GL.End();
                    }
                    // Same tag for the second arm. Its screen direction runs from the first point
                    // out to the arm end, the reverse of the first arm's.
                    base.glControl.WorldToGLScreen(angle2Vec, out tPt2GL);
                    base.glControl.WorldToGLScreen(_TimingLine.CoordsList[0], out tPt1GL);
                    tX = (0.0 - _TimingLine.CoordsList[0].X) + (double)angle2Vec.X;
                    tY = (0.0 - _TimingLine.CoordsList[0].Y) + (double)angle2Vec.Y;
                    tSX = tPt2GL.X - tPt1GL.X;
                    ySY = tPt2GL.Y - tPt1GL.Y;
                    tLen = (float)Math.Sqrt(tSX * tSX + ySY * ySY);
                    if (tLen != 0.0)
                    {
                        tSX /= (float)tLen;
                        ySY /= (float)tLen;
                        double tCos2 = Math.Cos((_TimingLine.Angle2 * 0.017453292519943295));
                        string strLength = Galmevo.Utils.UnitsMgr.Convert(_TimingLine.BurdenRelief / tCos2, UnitType.Distance_cm).ToString("f1") + " ";
                        strLength = " " + strLength + " ";
                        RectangleF rf = base.glControl.MeasureString(strLength);
                        float midX = (tPt1GL.X + tPt2GL.X) / 2;
                        float midY = (tPt1GL.Y + tPt2GL.Y) / 2;
                        float dx = tSX * (float)((double)rf.Width / 2.0);
                        float dy = ySY * (float)((double)rf.Width / 2.0);
                        float dx2 = (0f - ySY) * (float)((double)rf.Height / 1.0);
                        float dy2 = tSX * (float)((double)rf.Height / 1.0);
                        T3DVector tempv = new T3DVector();
                        GL.Begin(PrimitiveType.LineStrip);
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX + dx), Convert.ToInt32(midY + dy), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX + dx - dx2), Convert.ToInt32(midY + dy - dy2), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32((float)midX - dx2 * 3f / 2f), Convert.ToInt32((float)midY - dy2 * 3f / 2f), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX - dx - dx2), Convert.ToInt32(midY - dy - dy2), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        base.glControl.ScreenToWorld(Convert.ToInt32(midX - dx), Convert.ToInt32(midY - dy), tempv);
                        GL.Vertex3(base.glControl.WorldToVector3(tempv));
                        GL.End();
                    }
                }
            }
        }
        /// <summary>
        /// Draws the visible line at width 3 in the entity's display colour. EBS_AdvBurn lines take
        /// their own path and return early; every other style continues to the per-segment
        /// labelling below. Both paths set the line width back to 1.
        /// </summary>
        public override void Draw(Set<ViewObjectMode> mode)
        {
            Color tDisplayColor = _TimingLine.DisplayColor;
            GL.LineWidth(3f);
            base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
            GL.Color3(tDisplayColor);
            if (_TimingLine.Style == EBSTimingLineStyle.EBS_AdvBurn)
            {
                // For this style the polyline and a 5-pixel circle at the first point are red. The
                // stipple is switched off again before the arms are drawn, so only the polyline is
                // broken.
                GL.Color3(Color.Red);
                base.glControl.DrawCircle(base.glControl.WorldToScreen(_TimingLine.CoordsList[0]), 5f, Color.Red, 2);
                GL.LineStipple(1, (ushort)61680);
                GL.Enable(EnableCap.LineStipple);
                GL.Begin(PrimitiveType.LineStrip);
                foreach (T3DVector item in _TimingLine.CoordsList)
                {
                    GL.Vertex3(item.X - base.glControl.Origin.X, item.Y - base.glControl.Origin.Y, item.Z - base.glControl.Origin.Z);
                }
                GL.End();
                GL.Disable(EnableCap.LineStipple);
                // Arms and their labels go back to the display colour.
                GL.Color3(tDisplayColor);
                if (_TimingLine.CoordsList.Count > 1)
                {
                    GL.Begin(PrimitiveType.LineStrip);
                    // Here the arm ends come from the entity's AngleEnd1 and AngleEnd2, not from
                    // the angle-based construction that DrawForPicking and ShowSelection use.
                    T3DVector tEndAngle1Vec = new T3DVector(_TimingLine.AngleEnd1);
                    T3DVector tEndAngle2Vec = new T3DVector(_TimingLine.AngleEnd2);
                    GL.Vertex3(tEndAngle1Vec.X - base.glControl.Origin.X, tEndAngle1Vec.Y - base.glControl.Origin.Y, tEndAngle1Vec.Z - base.glControl.Origin.Z);
                    GL.Vertex3(_TimingLine.CoordsList[0].X - base.glControl.Origin.X, _TimingLine.CoordsList[0].Y - base.glControl.Origin.Y, _TimingLine.CoordsList[0].Z - base.glControl.Origin.Z);
                    GL.Vertex3(tEndAngle2Vec.X - base.glControl.Origin.X, tEndAngle2Vec.Y - base.glControl.Origin.Y, tEndAngle2Vec.Z - base.glControl.Origin.Z);
                    GL.End();
                    // From here on the tags are drawn directly in screen pixels. This
                    // Prepare2DGraphics is matched by the End2DGraphics after both labels, and
                    // both calls happen only when the arms are drawn.
                    base.glControl.Prepare2DGraphics();
                    Point tPt1GL;
                    base.glControl.WorldToGLScreen(tEndAngle1Vec, out tPt1GL);
                    Point tPt2GL;
                    base.glControl.WorldToGLScreen(_TimingLine.CoordsList[0], out tPt2GL);
                    // World direction from the arm end to the first point. Its negated atan2
                    // becomes the text rotation, so the label runs along the arm.
                    double tX = (0.0 - tEndAngle1Vec.X) + (double)_TimingLine.CoordsList[0].X;
                    double tY = (0.0 - tEndAngle1Vec.Y) + (double)_TimingLine.CoordsList[0].Y;
                    float tSX = tPt2GL.X - tPt1GL.X;
                    float ySY = tPt2GL.Y - tPt1GL.Y;
                    float tLen = (float)Math.Sqrt(tSX * tSX + ySY * ySY);
                    if (tLen != 0.0)
                    {
                        tSX /= (float)tLen;
                        ySY /= (float)tLen;
                        double tCos = Math.Cos((_TimingLine.Angle1 * 0.017453292519943295));
                        // Same value as the picking label, but shown with no decimals here.
                        string strLength = UnitsMgr.Convert(_TimingLine.BurdenRelief / tCos, UnitType.Distance_cm).ToString("f0") + " ";
                        strLength = " " + strLength + " ";
                        RectangleF rf = base.glControl.MeasureString(strLength);
                        float midX = (tPt1GL.X + tPt2GL.X) / 2;
                        float midY = (tPt1GL.Y + tPt2GL.Y) / 2;
                        float dx = tSX * (float)((double)rf.Width / 2.0);
                        float dy = ySY * (float)((double)rf.Width / 2.0);
                        float dx2 = (0f - ySY) * (float)((double)rf.Height / 1.0);
                        float dy2 = tSX * (float)((double)rf.Height / 1.0);
                        GL.Begin(PrimitiveType.LineStrip);
                        GL.Vertex2(midX + dx, midY + dy);
                        GL.Vertex2(midX + dx - dx2, midY + dy - dy2);
                        GL.Vertex2(midX - dx2 * 3f / 2f, midY - dy2 * 3f / 2f);
                        GL.Vertex2(midX - dx - dx2, midY - dy - dy2);
                        GL.Vertex2(midX - dx, midY - dy);
                        GL.End();
                        // The text is anchored at the arm's world midpoint, centred along the arm
                        // and aligned Near across it.
                        T3DVector tMid = T3DVector.FindIntermediate(tEndAngle1Vec, _TimingLine.CoordsList[0], 0.5);
                        base.glControl.DrawString(strLength, tMid, tDisplayColor, null, (0.0 - Math.Atan2(tY, tX)), TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Near);
                    }
                    base.glControl.WorldToGLScreen(tEndAngle2Vec, out tPt2GL);
                    base.glControl.WorldToGLScreen(_TimingLine.CoordsList[0], out tPt1GL);
                    // For the second arm the world direction runs from the first point to the arm
                    // end, matching its screen direction.
                    tX = (0.0 - _TimingLine.CoordsList[0].X) + (double)tEndAngle2Vec.X;
                    tY = (0.0 - _TimingLine.CoordsList[0].Y) + (double)tEndAngle2Vec.Y;
                    tSX = tPt2GL.X - tPt1GL.X;
                    ySY = tPt2GL.Y - tPt1GL.Y;
                    tLen = (float)Math.Sqrt(tSX * tSX + ySY * ySY);
                    if (tLen != 0.0)
                    {
                        tSX /= (float)tLen;
                        ySY /= (float)tLen;
                        double tCos2 = Math.Cos((_TimingLine.Angle2 * 0.017453292519943295));
                        string strLength = UnitsMgr.Convert(_TimingLine.BurdenRelief / tCos2, UnitType.Distance_cm).ToString("f0") + " ";
                        strLength = " " + strLength + " ";
                        RectangleF rf = base.glControl.MeasureString(strLength);
                        float midX = (tPt1GL.X + tPt2GL.X) / 2;
                        float midY = (tPt1GL.Y + tPt2GL.Y) / 2;
                        float dx = tSX * (float)((double)rf.Width / 2.0);
                        float dy = ySY * (float)((double)rf.Width / 2.0);
                        float dx2 = (0f - ySY) * (float)((double)rf.Height / 1.0);
                        float dy2 = tSX * (float)((double)rf.Height / 1.0);
                        GL.Begin(PrimitiveType.LineStrip);
                        GL.Vertex2(midX + dx, midY + dy);
                        GL.Vertex2(midX + dx - dx2, midY + dy - dy2);
                        GL.Vertex2(midX - dx2 * 3f / 2f, midY - dy2 * 3f / 2f);
                        GL.Vertex2(midX - dx - dx2, midY - dy - dy2);
                        GL.Vertex2(midX - dx, midY - dy);
                        GL.End();
                        T3DVector tMid = T3DVector.FindIntermediate(tEndAngle2Vec, _TimingLine.CoordsList[0], 0.5);
                        base.glControl.DrawString(strLength, tMid, tDisplayColor, null, (0.0 - Math.Atan2(tY, tX)), TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Near);
                    }
                    base.glControl.End2DGraphics();
                }
                // Resets the width before the early return, so later drawing does not inherit
                // width 3.
                GL.LineWidth(1f);
                return;
            }
            // Works on a copy, so ReverseOrder flips the drawing and labelling order without
            // touching the entity's own list.
            List<T3DVector> tCopyList = new List<T3DVector>();
            tCopyList.AddRange(_TimingLine.CoordsList);
            if (_TimingLine.ReverseOrder)
            {
                tCopyList.Reverse();
            }
            GL.Begin(PrimitiveType.LineStrip);
            foreach (T3DVector pt in tCopyList)
            {
                GL.Vertex3(pt.X - base.glControl.Origin.X, pt.Y - base.glControl.Origin.Y, pt.Z - base.glControl.Origin.Z);
            }
            GL.End();
            base.glControl.Prepare2DGraphics();
            // One label per segment. A line with fewer than two points draws only its strip and no
            // labels.
            for (int i = 0; i < tCopyList.Count - 1; i++)
            {
                Point tPt1GL2;
                base.glControl.WorldToGLScreen(tCopyList[i], out tPt1GL2);
                Point tPt2GL2;
                base.glControl.WorldToGLScreen(tCopyList[i + 1], out tPt2GL2);
                // World direction of the segment, used only for the text rotation. The screen
                // direction computed next lays out the tag.
                double tX2 = tCopyList[i + 1].X - tCopyList[i].X;
                double tY2 = tCopyList[i + 1].Y - tCopyList[i].Y;
                float tSX2 = tPt2GL2.X - tPt1GL2.X;
                float ySY2 = tPt2GL2.Y - tPt1GL2.Y;
                float tLen2 = (float)Math.Sqrt(tSX2 * tSX2 + ySY2 * ySY2);
                if (tLen2 != 0.0)
                {
                    tSX2 /= (float)tLen2;
                    ySY2 /= (float)tLen2;
                    // GetRelief receives the index within the copy. Under ReverseOrder, index 0 is
                    // therefore the segment between the entity's last two points.
                    string strLength2 = UnitsMgr.Convert(_TimingLine.GetRelief(i), UnitType.Distance_cm).ToString("f1");
                    strLength2 = " " + strLength2 + " ";
                    RectangleF rf = base.glControl.MeasureString(strLength2);
                    // Tag layout as for the arms. For a screen segment from (0,0) to (100,0) with
                    // text 40 by 12 pixels, the midpoint is (50,0), dx = 20, dy = 0, dx2 = 0 and
                    // dy2 = 12.
                    float midX = (tPt1GL2.X + tPt2GL2.X) / 2;
                    float midY = (tPt1GL2.Y + tPt2GL2.Y) / 2;
                    float dx = tSX2 * (float)((double)rf.Width / 2.0);
                    float dy = ySY2 * (float)((double)rf.Width / 2.0);
                    float dx2 = (0f - ySY2) * (float)((double)rf.Height / 1.0);
                    float dy2 = tSX2 * (float)((double)rf.Height / 1.0);
                    GL.Begin(PrimitiveType.LineStrip);
                    GL.Vertex2(midX + dx, midY + dy);
                    GL.Vertex2(midX + dx - dx2, midY + dy - dy2);
                    GL.Vertex2(midX - dx2 * 3f / 2f, midY - dy2 * 3f / 2f);
                    GL.Vertex2(midX - dx - dx2, midY - dy - dy2);
                    GL.Vertex2(midX - dx, midY - dy);
                    GL.End();
                    T3DVector tMid2 = T3DVector.FindIntermediate(tCopyList[i], tCopyList[i + 1], 0.5);
                    base.glControl.DrawString(strLength2, tMid2, tDisplayColor, null, (0.0 - Math.Atan2(tY2, tX2)), TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Near);
                    // Burn lines add a mirrored tag on the other side of the segment, carrying the
                    // same text aligned Far. They also get a small closed arrowhead at the
                    // segment's screen end point, so the arrow direction follows ReverseOrder.
                    if (_TimingLine.Style == EBSTimingLineStyle.EBS_BurnLine)
                    {
                        GL.Begin(PrimitiveType.LineStrip);
                        GL.Vertex2(midX + dx, midY + dy);
                        GL.Vertex2(midX + dx + dx2, midY + dy + dy2);
                        GL.Vertex2(midX + dx2 * 3f / 2f, midY + dy2 * 3f / 2f);
                        GL.Vertex2(midX - dx + dx2, midY - dy + dy2);
                        GL.Vertex2(midX - dx, midY - dy);
                        GL.End();
                        base.glControl.DrawString(strLength2, tMid2, tDisplayColor, null, (0.0 - Math.Atan2(tY2, tX2)), TextPrinter.TextAlignment.Center, TextPrinter.TextAlignment.Far);
                        GL.Begin(PrimitiveType.LineLoop);
                        GL.Vertex2(tPt2GL2.X, tPt2GL2.Y);
                        // The arrowhead reaches back half the text width, with its half-width cut
                        // to a third of the text height. In the example above it spans (100,0),
                        // (80,4), (80,-4).
                        dx2 /= 3f;
                        dy2 /= 3f;
                        GL.Vertex2(tPt2GL2.X - dx + dx2, tPt2GL2.Y - dy + dy2);
                        GL.Vertex2(tPt2GL2.X - dx - dx2, tPt2GL2.Y - dy - dy2);
                        GL.End();
                    }
                }
            }
            GL.LineWidth(1f);
            // Matches the Prepare2DGraphics before the segment loop.
            base.glControl.End2DGraphics();
        }

        /// <summary>
        /// Draws a grip on every point, passing the layer's Locked flag to each. EBS_AdvBurn lines
        /// with at least two points also get grips at both arm ends, built the same way as in
        /// DrawForPicking. Grips are drawn in this order: points first, then arm 1, then arm 2. The
        /// focus highlight below is drawn only inside that EBS_AdvBurn branch.
        /// </summary>
        public override void ShowSelection()
        {
            foreach (T3DVector coord in _TimingLine.CoordsList)
            {
                base.glControl.DrawGrip(coord, base.Entity.Layer.Locked);
            }
            if (_TimingLine.CoordsList.Count > 1 && _TimingLine.Style == EBSTimingLineStyle.EBS_AdvBurn)
            {
                T3DVector tAngleVec = _TimingLine.CoordsList[1] - _TimingLine.CoordsList[0];
                tAngleVec.Normalize();
                tAngleVec.Scale(20.0);
                T3DVector angle1Vec = new T3DVector(tAngleVec);
                angle1Vec.Rotate(T3DVector.ZUnitVector, 1.570796326794897 + _TimingLine.Angle1 * 3.1415926535897931 / 180.0);
                angle1Vec.AddVector(_TimingLine.CoordsList[0]);
                base.glControl.DrawGrip(angle1Vec, base.Entity.Layer.Locked);
                T3DVector angle2Vec = new T3DVector(tAngleVec);
                angle2Vec.Rotate(T3DVector.ZUnitVector, -(1.570796326794897 + _TimingLine.Angle2 * 3.1415926535897931 / 180.0));
                angle2Vec.AddVector(_TimingLine.CoordsList[0]);
                GL.Vertex3(angle2Vec.X - base.glControl.Origin.X, angle2Vec.Y - base.glControl.Origin.Y, angle2Vec.Z - base.glControl.Origin.Z);
                base.glControl.DrawGrip(angle2Vec, base.Entity.Layer.Locked);
                // FocusedGrip indexes CoordsList directly; a focused arm grip (index Count or
                // above) gets no highlight here.
                if (_TimingLine.FocusedGrip > -1 && _TimingLine.FocusedGrip < _TimingLine.CoordsList.Count)
                {
                    // The focused point gets a blue 24-pixel square. If it is not the last point,
                    // a 2-pixel line to the next point marks the segment it starts.
                    GL.Color3(Color.Blue);
                    GL.LineWidth(1f);
                    Point tElementPt;
                    if (base.glControl.WorldToGLScreen(_TimingLine.CoordsList[_TimingLine.FocusedGrip].X, _TimingLine.CoordsList[_TimingLine.FocusedGrip].Y, _TimingLine.CoordsList[_TimingLine.FocusedGrip].Z, out tElementPt))
                    {
                        GL.Begin(PrimitiveType.LineLoop);
                        GL.Vertex2(tElementPt.X - 12, tElementPt.Y - 12);
                        GL.Vertex2(tElementPt.X + 12, tElementPt.Y - 12);
                        GL.Vertex2(tElementPt.X + 12, tElementPt.Y + 12);
                        GL.Vertex2(tElementPt.X - 12, tElementPt.Y + 12);
                        GL.End();
                        GL.LineWidth(2f);
                        if (_TimingLine.FocusedGrip < _TimingLine.CoordsList.Count - 1)
                        {
                            // Narrowing the depth range to 0..0.9 places the segment highlight
                            // nearer the viewer, so the line drawn at normal depth does not hide
                            // it. The full range is restored right after.
                            GL.DepthRange(0.0, 0.9);
                            T3DVector pt4 = _TimingLine.CoordsList[(_TimingLine.FocusedGrip + 1) % _TimingLine.CoordsList.Count];
                            Point tNextPtGL;
                            base.glControl.WorldToGLScreen(pt4.X, pt4.Y, pt4.Z, out tNextPtGL);
                            GL.Begin(PrimitiveType.Lines);
                            GL.Vertex2(tElementPt.X, tElementPt.Y);
                            GL.Vertex2(tNextPtGL.X, tNextPtGL.Y);
                            GL.End();
                            GL.DepthRange(0.0, 1.0);
                        }
                        GL.LineWidth(1f);
                    }
                }
            }
        }

        /// <summary>
        /// Previews one grip moved by offset, as a dashed outline in the layer colour. Indices
        /// follow the order ShowSelection draws grips in. Below Count, that point moves within the
        /// whole polyline. Count moves the AngleEnd1 arm end and Count+1 the AngleEnd2 arm end,
        /// each shown as one line from the first point. Any other index draws nothing, and the
        /// style is reset to solid in every case.
        /// </summary>
        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
        {
            GL.Color3(base.glControl.GetColor(_TimingLine.Layer.LayerColor));
            GL.LineWidth(1f);
            if (gripIndex < _TimingLine.CoordsList.Count)
            {
                base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
                GL.Begin(PrimitiveType.LineStrip);
                for (int i = 0; i < _TimingLine.CoordsList.Count; i++)
                {
                    T3DVector coord = _TimingLine.CoordsList[i];
                    if (i == gripIndex)
                    {
                        GL.Vertex3(coord.X + offset.X - base.glControl.Origin.X, coord.Y + offset.Y - base.glControl.Origin.Y, coord.Z + offset.Z - base.glControl.Origin.Z);
                    }
                    else
                    {
                        GL.Vertex3(coord.X - base.glControl.Origin.X, coord.Y - base.glControl.Origin.Y, coord.Z - base.glControl.Origin.Z);
                    }
                }
                GL.End();
            }
            else if (gripIndex == _TimingLine.CoordsList.Count)
            {
                base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
                GL.Begin(PrimitiveType.LineStrip);
                T3DVector coord = _TimingLine.CoordsList[0];
                GL.Vertex3(coord.X - base.glControl.Origin.X, coord.Y - base.glControl.Origin.Y, coord.Z - base.glControl.Origin.Z);
                coord = _TimingLine.AngleEnd1;
                GL.Vertex3(coord.X + offset.X - base.glControl.Origin.X, coord.Y + offset.Y - base.glControl.Origin.Y, coord.Z + offset.Z - base.glControl.Origin.Z);
                GL.End();
            }
            else if (gripIndex == _TimingLine.CoordsList.Count + 1)
            {
                base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
                GL.Begin(PrimitiveType.LineStrip);
                T3DVector coord = _TimingLine.CoordsList[0];
                GL.Vertex3(coord.X - base.glControl.Origin.X, coord.Y - base.glControl.Origin.Y, coord.Z - base.glControl.Origin.Z);
                coord = _TimingLine.AngleEnd2;
                GL.Vertex3(coord.X + offset.X - base.glControl.Origin.X, coord.Y + offset.Y - base.glControl.Origin.Y, coord.Z + offset.Z - base.glControl.Origin.Z);
                GL.End();
            }
            base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
        }

        /// <summary>
        /// Previews moving the whole line by offset. Only the polyline is outlined; the arms and
        /// labels are not.
        /// </summary>
        public override void DrawDragOutline(T3DVector offset)
        {
            GL.Color3(base.glControl.GetColor(_TimingLine.Layer.LayerColor));
            GL.LineWidth(1f);
            base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Dashed);
            GL.Begin(PrimitiveType.LineStrip);
            foreach (T3DVector coord in _TimingLine.CoordsList)
            {
                GL.Vertex3(coord.X + offset.X - base.glControl.Origin.X, coord.Y + offset.Y - base.glControl.Origin.Y, coord.Z + offset.Z - base.glControl.Origin.Z);
            }
            GL.End();
            base.glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
        }

        /// <summary>
        /// Grows rect to hold every point of the line. Arm ends and labels are not added, so the
        /// extents cover the polyline only.
        /// </summary>
        public override void GetExtents(T3DRectPrism rect)
        {
            foreach (T3DVector coord in _TimingLine.CoordsList)
            {
                rect.Include(coord);
            }
        }
    }


}
