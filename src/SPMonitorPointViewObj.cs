/*
 * Shows a monitoring point as a screen-space crosshair, an optional ID label and a two-colour flag
 * symbol beside it. The symbol is sized from pixels, so it keeps the same screen size at any zoom.
 * The constructor creates a GL texture and uploads a bitmap resource into it; DrawBitmap draws
 * that texture and FreeGlResources deletes it. Construction therefore needs a current GL context.
 * Picking uses a single GL point at the coordinates, and joining always snaps to the point itself.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics.OpenGL;
using Galmevo.EVLibrary;
using Adapa.Utils;

namespace Galmevo.SPCommon
{
   public class SPMonitorPointViewObj: EVBaseViewObject, IViewObject, IDisposable
   {
      private SPMonitorPointClass _Point => (SPMonitorPointClass) Entity;

      /// <summary>
      /// Texture name from GL.GenTexture, filled by InitialiseTexture and deleted in
      /// FreeGlResources.
      /// </summary>
      private int _Texture;
      /// <summary>
      /// Pixel size of the bitmap resource; DrawBitmap uses it to size its quad so one texel maps
      /// to one screen pixel.
      /// </summary>
      private Size _BitmapSize;

      public SPMonitorPointViewObj(SPMonitorPointClass point, IDataView viewer)
      {
         Entity = point;
         Viewer = viewer;
     
         _Texture = GL.GenTexture();
         InitialiseTexture();
      }

      /// <summary>
      /// Zigzag across the symbol, as fractions of SYMBOL_HEIGHT. xloc runs against RightVector
      /// from the anchor side (0) to the far side (1), and yloc gives the height; for example, the
      /// third point sits a third of the way across at 0.8 of the height. The loops index yloc by
      /// xloc.Length, so both arrays must keep the same length.
      /// </summary>
      private readonly float[] xloc = { 0, 0.167f, 0.333f, 0.5f, 0.666f, 1};
      private readonly float[] yloc = { 0.5f, 0.5f, 0.8f, 0.3f, 0.5f, 0.5f };

      public override void DrawForPicking()
      {
         if (!_Point.Layer.Frozen)
         {
            glControl.AddSelectName(this, null);
            GL.Begin(PrimitiveType.Points);
            GL.Vertex3(glControl.WorldToVector3(_Point.Coords));
            GL.End();
         }
      }

      public override void Draw(Set<ViewObjectMode> mode)
      {
         // The crosshair and flag are drawn in every mode, Picking included; only the label
         // depends on the mode and on the layer's ShowLabels.
         GL.Color3 (glControl.GetColor(_Point.Layer.LayerColor));
         GL.LineWidth(1.0f);

         DrawPoint(_Point.Coords);

         if (_Point.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Picking))
         {
            // The label holds just the ID at the point's GL screen position, and is skipped when
            // that position cannot be computed.
            TextBlock tb = TextBlock.CreateLeftBlock();
            Color color = glControl.GetColor(_Point.Layer.LayerColor);
            tb.Add(_Point.ID, color, glControl.BackColor);
            if (glControl.WorldToGLScreen(_Point.Coords, out Point rectPoint))
            {
               tb.Draw(glControl, rectPoint);
            }
         }

         DrawMonitorSymbolFlat();
      }

      public override void ShowSelection()
      {
         // A single grip at the point, drawn with the layer's Locked state.
         glControl.DrawGrip(_Point.Coords, Entity.Layer.Locked);
      }

      public override void DrawStretchOutline(int gripIndex, T3DVector offset)
      {
         GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
         GL.LineWidth(1.0f);

         // Stretching draws the same crosshair as dragging, moved by the offset, because the point
         // has only one grip.
         DrawPoint(T3DVector.Add(_Point.Coords, offset));
      }

      public override void DrawDragOutline(T3DVector offset)
      {
         GL.Color3(glControl.GetColor(_Point.Layer.LayerColor));
         GL.LineWidth(1.0f);

         DrawPoint(T3DVector.Add(_Point.Coords, offset));
      }

      public override void GetExtents(T3DRectPrism rect)
      {
         rect.Include(_Point.Coords);
      }

      public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
      {
         // Snaps to the point's own coordinates whatever the mouse position or target grip.
         coords.AssignData(_Point.Coords);
         return true;
      }

      public override bool CanJoin(int grip)
      {
         return true;
      }

      private void DrawPoint(T3DVector p)
      {
         // Each crosshair arm extends this many pixels either side of the centre.
         const int POINT_SIZE = 3;

         glControl.Prepare2DGraphics();
         if (glControl.WorldToGLScreen(p.X, p.Y, p.Z, out float rectX, out float rectY))
         {
            // Rounding and then adding 0.5 puts the cross on a pixel centre, so the 1-pixel lines
            // cover single pixel rows and columns. For example, 100.4 becomes 100.5 and the
            // horizontal arm runs from 97.5 to 103.5.
            float pointX = Convert.ToInt32(rectX) + 0.5f;
            float pointY = Convert.ToInt32(rectY) + 0.5f;

            GL.Begin(PrimitiveType.Lines);

            GL.Vertex2(pointX - POINT_SIZE, pointY);
            GL.Vertex2(pointX + POINT_SIZE, pointY);
            GL.Vertex2(pointX, pointY - POINT_SIZE);
            GL.Vertex2(pointX, pointY + POINT_SIZE);

            GL.End();
         }
         // Runs even when the projection fails, so every Prepare2DGraphics call is paired.
         glControl.End2DGraphics();
      }

      private void InitialiseTexture()
      {
         Bitmap MonitorPointBitmap = global::Galmevo.SPCommon.Properties.Resources.MonitorPoint;
         _BitmapSize = MonitorPointBitmap.Size;

         GL.BindTexture(TextureTarget.Texture2D, _Texture);

         // Linear filtering without mipmaps; a mipmapped minification filter would leave this
         // single-level texture incomplete.
         GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);
         GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);

         // Format32bppArgb stores each pixel in memory as blue, green, red, alpha, which is why
         // the upload below declares Bgra.
         System.Drawing.Imaging.BitmapData data = MonitorPointBitmap.LockBits(
             new System.Drawing.Rectangle(0, 0, MonitorPointBitmap.Width, MonitorPointBitmap.Height),
             System.Drawing.Imaging.ImageLockMode.ReadOnly,
             System.Drawing.Imaging.PixelFormat.Format32bppArgb
         );

         GL.TexImage2D(
             TextureTarget.Texture2D,
             0,
             PixelInternalFormat.Rgba,
             MonitorPointBitmap.Width,
             MonitorPointBitmap.Height,
             0,
             OpenTK.Graphics.OpenGL.PixelFormat.Bgra,
             PixelType.UnsignedByte,
             data.Scan0
         );

         // TexImage2D has already copied the pixels, so the bitmap can be unlocked right after the
         // upload.
         MonitorPointBitmap.UnlockBits(data);
      }


      private void DrawMonitorSymbol()
      {
         // Dividing pixels by PixelsPerMetre gives world lengths that appear 16 and 6 pixels long
         // on screen. For example, at 4 pixels per metre the symbol is 4 m high and set 1.5 m from
         // the point.
         double SYMBOL_HEIGHT = 16 / glControl.PixelsPerMetre();
         double SYMBOL_WIDTH = 6 / glControl.PixelsPerMetre();

         T3DVector upVector = glControl.UpVector;
         // Eye crossed with Up, then normalised, gives the screen-right direction used to lay the
         // symbol flat to the view.
         T3DVector RightVector = T3DVector.CrossProduct(glControl.EyeVector, glControl.UpVector).Normalized();
         T3DVector monitorPointLocation = _Point.Coords;
         // The anchor sits one SYMBOL_WIDTH along the up vector and back along RightVector; the
         // square extends from it a further SYMBOL_HEIGHT against RightVector and along up.
         T3DVector LA_textLocation = monitorPointLocation + SYMBOL_WIDTH * (upVector - RightVector);
         T3DVector LA_upOffset = SYMBOL_HEIGHT * upVector;
         T3DVector LA_rightOffset = SYMBOL_HEIGHT * RightVector;

         // The fill is pushed back in depth and the outline pulled forward, so the edges and
         // markings are not hidden by the fill they lie on.
         GL.Enable(EnableCap.PolygonOffsetFill);
         GL.PolygonOffset(1.0f, 1.0f);
         // red part of symbol
         GL.Color3(glControl.GetColor(Color.Red));
         GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
         GL.Begin(PrimitiveType.Polygon);
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset + LA_upOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation + LA_upOffset));
         GL.End();

         // edges
         GL.Disable(EnableCap.PolygonOffsetFill);
         GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
         GL.Enable(EnableCap.PolygonOffsetLine);

         GL.PolygonOffset(-1.0f, -1.0f);
         GL.Color3(glControl.GetColor(Color.Black));
         GL.LineWidth(1f);
         GL.Begin(PrimitiveType.LineLoop);
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset + LA_upOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation + LA_upOffset));
         GL.End();
         GL.LineWidth(1f);

         // white markings on LA symbol
         GL.Color3(glControl.GetColor(Color.White));
         GL.Begin(PrimitiveType.LineStrip);
         for (int i = 0; i < xloc.Length; i++)
         {
            GL.Vertex3(glControl.WorldToVector3(LA_textLocation - (SYMBOL_HEIGHT * xloc[i] * RightVector) + (SYMBOL_HEIGHT * yloc[i] * upVector)));
         }
         GL.End();
         GL.Disable(EnableCap.PolygonOffsetLine);
     
         

         // point location line from symbol to meterpoint
         GL.Color3(glControl.GetColor(Color.Black));
         GL.Begin(PrimitiveType.Lines);
         // Leader line joining the monitoring point to the anchor corner of the symbol.
         GL.Vertex3(glControl.WorldToVector3(monitorPointLocation));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation));
         GL.End();

      }

      private void DrawMonitorSymbolFlat()
      {
         
         double SYMBOL_HEIGHT = 16 / glControl.PixelsPerMetre();
         double SYMBOL_WIDTH = 6 / glControl.PixelsPerMetre();

         T3DVector upVector = glControl.UpVector;
         T3DVector RightVector = T3DVector.CrossProduct(glControl.EyeVector, glControl.UpVector).Normalized();
         T3DVector monitorPointLocation = _Point.Coords;
         T3DVector LA_textLocation = monitorPointLocation + SYMBOL_WIDTH * (upVector - RightVector);
         T3DVector LA_upOffset = SYMBOL_HEIGHT * upVector;
         T3DVector LA_rightOffset = SYMBOL_HEIGHT * RightVector;


         GL.Enable(EnableCap.PolygonOffsetFill);
         GL.PolygonOffset(1.0f, 1.0f);
         // The two polygons below split the square along the zigzag. Each one starts with the six
         // zigzag points, from the anchor side to the far side, then closes through the far and
         // near corners of its own edge, top or bottom.
         GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

         // top area - rectangle top section
         GL.Color3(glControl.GetColor(Color.FromArgb(0xFF, 237, 57, 47)));
         GL.Begin(PrimitiveType.Polygon);
         for (int i = 0; i < xloc.Length; i++)
         {
            GL.Vertex3(glControl.WorldToVector3(LA_textLocation - (SYMBOL_HEIGHT * xloc[i] * RightVector) + (SYMBOL_HEIGHT * yloc[i] * upVector)));
         }

         // continue with rectangle portion of symbol
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset + LA_upOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation + LA_upOffset));

         GL.End();

         // bottom area
         GL.Color3(glControl.GetColor(Color.FromArgb(0xFF, 99, 99, 99)));
         GL.Begin(PrimitiveType.Polygon);
         for (int i = 0; i < xloc.Length; i++)
         {
            GL.Vertex3(glControl.WorldToVector3(LA_textLocation - (SYMBOL_HEIGHT * xloc[i] * RightVector) + (SYMBOL_HEIGHT * yloc[i] * upVector))); 
         }

         // continue with rectangle portion of symbol
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation - LA_rightOffset));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation));

         GL.End();

         GL.Disable(EnableCap.PolygonOffsetFill);

         // white markings on LA symbol
         GL.Color3(glControl.GetColor(Color.White));
         // The zigzag is drawn again as a white line over the join between the two halves.
         GL.Begin(PrimitiveType.LineStrip);
         for (int i = 0; i < xloc.Length; i++)
         {
            GL.Vertex3(glControl.WorldToVector3(LA_textLocation - (SYMBOL_HEIGHT * xloc[i] * RightVector) + (SYMBOL_HEIGHT * yloc[i] * upVector)));
         }
         GL.End();

         // point location line
         GL.Disable(EnableCap.PolygonOffsetLine);
         GL.Color3(glControl.GetColor(Color.FromArgb(0xFF, 99, 99, 99)));
         GL.Begin(PrimitiveType.Lines);
         GL.Vertex3(glControl.WorldToVector3(monitorPointLocation));
         GL.Vertex3(glControl.WorldToVector3(LA_textLocation));
         GL.End();
      }


      private void DrawBitmap()
      {
         if (glControl.WorldToGLScreen(_Point.Coords.X, _Point.Coords.Y, _Point.Coords.Z, out float rectX, out float rectY))
         {
            int pointX = Convert.ToInt32(rectX);
            int pointY = Convert.ToInt32(rectY);

            // White vertex colour leaves the texture colours unchanged under the default modulate
            // environment.
            GL.Color3(Color.White);

            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Enable(EnableCap.Texture2D);
            GL.BindTexture(TextureTarget.Texture2D, _Texture);

            glControl.Prepare2DGraphics();

            // Depth testing is off so world geometry cannot hide the screen-space quad, and it is
            // turned back on before leaving.
            GL.Disable(EnableCap.DepthTest);
            GL.Begin(PrimitiveType.Quads);

            // Texture rows are flipped because Scan0 is the bitmap's top row: t=1 goes at pointY
            // and t=0 at pointY plus the height.
            GL.TexCoord2(0f, 1);
            GL.Vertex2(pointX, pointY);
            GL.TexCoord2(1f, 1);
            GL.Vertex2(pointX + _BitmapSize.Width, pointY);
            GL.TexCoord2(1f, 0);
            GL.Vertex2(pointX + _BitmapSize.Width, pointY + _BitmapSize.Height);
            GL.TexCoord2(0f, 0);
            GL.Vertex2(pointX, pointY + _BitmapSize.Height);

            GL.End();

            GL.Enable(EnableCap.DepthTest);
            glControl.End2DGraphics();

            GL.Disable(EnableCap.Texture2D);
         }
      }

      public override void FreeGlResources()
      {
         // Releases the texture made in the constructor; DrawBitmap must not run after this.
         GL.DeleteTexture(_Texture);
      }
   }
}
