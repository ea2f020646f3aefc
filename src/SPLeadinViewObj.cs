/*
 * Draws an SPLeadin's delay value as a screen-space legend pinned to its node, and supplies its
 * picking rectangle and world extents. Draw and DrawForPicking size the legend the same way, from
 * the measured text "fg" and the delay string, so the shape follows the current font. Draw renders
 * only when the entity's owner is an SPBaseBlast and the node is visible. Dragging and stretching
 * draw nothing.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Galmevo.EVLibrary;
using Adapa.Utils;

namespace Galmevo.SPCommon
{
   public class SPLeadinViewObj: EVBaseViewObject, IViewObject
   {
      private SPLeadin _Leadin => (SPLeadin) Entity;

      /// <summary>
      /// Null when the entity has no owner or the owner is not an SPBaseBlast; Draw skips the
      /// object in either case.
      /// </summary>
      private SPBaseBlast Blast
      {
          get { return Entity.Owner == null ? null : Entity.Owner as SPBaseBlast; }
      }
      public SPLeadinViewObj(SPLeadin entity, IDataView viewer)
      {
         Entity = entity;
         Viewer = viewer;
      }

        public override  void DrawForPicking()
        {
            // Frozen layers, a missing node, or a node with no GL screen position leave nothing to
            // click.
            if (_Leadin.Node != null && !_Leadin.Layer.Frozen && glControl.WorldToGLScreen(_Leadin.Node.Coords.X, _Leadin.Node.Coords.Y, _Leadin.Node.Coords.Z, out Point rectPoint))
            {
                // Worked example: if "fg" measures 12 by 14 and the delay text is 14 wide, then
                // the triangle term is 3, the legend is 14 high, its half is 7, the delay half
                // width is 7 and the legend half width is 10.
                RectangleF Size = glControl.MeasureString("fg");
                int nTriangleHeight = Convert.ToInt32(Size.Width) / 4;
                int nLegendHeight = Convert.ToInt32(Size.Height);
                int nHalfLegendHeight = nLegendHeight / 2;

                Size = glControl.MeasureString(_Leadin.Delay.ToString());
                int nDelayHalfWidth = Convert.ToInt32(Size.Width) / 2;
                int nLegendHalfWidth = nTriangleHeight + nDelayHalfWidth;
                
                glControl.AddSelectName(this, null);
                // Covers only the box part of the legend: with the example numbers it is 20 wide,
                // centred on the node, and spans Y-21 to Y-7.
                Rectangle rect = new Rectangle(rectPoint.X - nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight - nLegendHeight, nLegendHalfWidth * 2, nLegendHeight);
                glControl.DrawSelectionRectangle(rect);
            }
        }

      public override void Draw(Set<ViewObjectMode> mode)
      {
         if (Blast == null || _Leadin.Node == null || mode.Contains(ViewObjectMode.Picking) || !_Leadin.Node.IsVisible())
            return;

         Color color = glControl.GetColor(_Leadin.Layer.LayerColor);
         if (_Leadin.Selected)
            color = glControl.GetColor(glControl.GRIP_LOCKED_COLOR);

         // The delay text keeps the layer colour even when the shape switches to the selection
         // colour.
         Color textColor = glControl.GetColor(_Leadin.Layer.LayerColor);

         RectangleF Size = glControl.MeasureString("fg");
         int nTriangleHeight = Convert.ToInt32(Size.Width) / 4;
         int nLegendHeight = Convert.ToInt32(Size.Height);
         int nHalfLegendHeight = nLegendHeight / 2;
                
         Size  = glControl.MeasureString(_Leadin.Delay.ToString());
         int nDelayHalfWidth = Convert.ToInt32(Size.Width) / 2;
         int nLegendHalfWidth = nTriangleHeight + nDelayHalfWidth;


         if (glControl.WorldToGLScreen(_Leadin.Node.Coords.X, _Leadin.Node.Coords.Y, _Leadin.Node.Coords.Z, out Point rectPoint))
         {

             
             GL.Color3(color);
             GL.LineWidth(1.0f);
             glControl.Prepare2DGraphics();
             if (_Leadin.Selected)
             {
                 // A selected SPLeadin gets a filled pentagon with its tip at the node and its box
                 // one legend height deep. With the example numbers the points are (X,Y),
                 // (X+10,Y-7), (X+10,Y-21), (X-10,Y-21) and (X-10,Y-7).
                 GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                 GL.Begin(PrimitiveType.Polygon);
             
                 GL.Vertex2(rectPoint.X, rectPoint.Y);
                 GL.Vertex2(rectPoint.X + nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight);
                 GL.Vertex2(rectPoint.X + nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight - nLegendHeight);
                 GL.Vertex2(rectPoint.X - nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight - nLegendHeight);
                 GL.Vertex2(rectPoint.X - nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight);

                 GL.End();
             }

                
             // The outline reuses the same five vertices and is drawn whether or not the SPLeadin
             // is selected.
             GL.Begin(PrimitiveType.LineLoop);
             
             GL.Vertex2(rectPoint.X, rectPoint.Y);
             GL.Vertex2(rectPoint.X + nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight);
             GL.Vertex2(rectPoint.X + nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight - nLegendHeight);
             GL.Vertex2(rectPoint.X - nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight - nLegendHeight);
             GL.Vertex2(rectPoint.X - nLegendHalfWidth, rectPoint.Y - nHalfLegendHeight);
                
             
             GL.End();

             // Shifting left by the delay half width centres the text horizontally on the node, at
             // the box edge nearest the tip.
             glControl.DrawString(_Leadin.Delay.ToString(), new Point(rectPoint.X - nDelayHalfWidth, rectPoint.Y - nHalfLegendHeight), textColor);

             glControl.End2DGraphics();

         }
      }

        public override void DrawStretchOutline(int gripIndex, T3DVector offset)
      {
      }

        public override void DrawDragOutline( T3DVector offset)
      {
      }

        public override void GetExtents(T3DRectPrism rect)
      {
         // Only the node position counts; the pixel-sized legend adds nothing to the extents.
         rect.Include(_Leadin.Node.Coords);
      }
   }
}
