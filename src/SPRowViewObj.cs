/*
 * Draws an SPRow as a single world-space line from StartCoords to EndCoords, in the layer's colour
 * and line style, with an optional ID label near the end point. Grips sit at both ends. Stretching
 * moves only the grip whose index matches, and dragging moves both. Joining snaps to an end grip,
 * or to the point along the row nearest the mouse. Each path that sets the layer's line style
 * restores Solid afterwards, so later drawing is not affected.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Galmevo.EVLibrary;
using Adapa.Utils;

namespace Galmevo.SPCommon
{
   public class SPRowViewObj: EVBaseViewObject, IViewObject
   {
      private SPRow _Row => (SPRow) Entity;

      public SPRowViewObj(SPRow row, IDataView viewer)
      {
         Entity = row;
         Viewer = viewer;
      }

      public override void DrawForPicking()
      {
         if (!_Row.Layer.Frozen)
         {
            glControl.AddSelectName(this, null);
            GL.Begin(PrimitiveType.Lines);
            GL.Vertex3(glControl.WorldToVector3(_Row.StartCoords));
            GL.Vertex3(glControl.WorldToVector3(_Row.EndCoords));
            GL.End();
         }
      }

      public override void Draw(Set<ViewObjectMode> mode)
      {
         GL.Color3(glControl.GetColor(_Row.Layer.LayerColor));
         GL.LineWidth(1.0f);
         glControl.SetLineStyle(Entity.Layer.LineStyle);
         DrawRow();

         if (_Row.Layer.ShowLabels && !mode.Contains(ViewObjectMode.Picking))
         {
            // The label is always black rather than the layer colour. It sits one text height
            // further along Y than the end point's GL screen position.
            Color color = glControl.GetColor(Color.Black);
            Point point;
            RectangleF Size = glControl.MeasureString(_Row.ID);
            var height = Convert.ToInt32(Size.Height);

            if (glControl.WorldToGLScreen(_Row.EndCoords.X, _Row.EndCoords.Y, _Row.EndCoords.Z, out point))
            {
               point.Y = point.Y + height;
               glControl.DrawString(_Row.ID, point, color);
            }
         }
      }

      public override void ShowSelection()
      {
         glControl.DrawGrip(_Row.StartCoords, Entity.Layer.Locked);
         glControl.DrawGrip(_Row.EndCoords, Entity.Layer.Locked);
      }

      public override void DrawStretchOutline(int gripIndex, T3DVector offset)
      {
         GL.Color3(glControl.GetColor(_Row.Layer.LayerColor));
         GL.LineWidth(1.0f);

         // Copies keep the offset from changing the row's stored coordinates; only the end whose
         // index matches gripIndex moves.
         T3DVector start = new T3DVector(_Row.StartCoords);
         if (gripIndex == (int) BaseLineObj.GripIndex.Start)
            start.AddVector(offset);

         T3DVector end = new T3DVector(_Row.EndCoords);
         if (gripIndex == (int)BaseLineObj.GripIndex.End)
            end.AddVector(offset);

         glControl.SetLineStyle(Entity.Layer.LineStyle);

         GL.Begin(PrimitiveType.Lines);
         GL.Vertex3(glControl.WorldToVector3(start));
         GL.Vertex3(glControl.WorldToVector3(end));
         GL.End();

         glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
      }

      public override void DrawDragOutline(T3DVector offset)
      {
         GL.Color3(glControl.GetColor(_Row.Layer.LayerColor));
         glControl.SetLineStyle(Entity.Layer.LineStyle);
         GL.LineWidth(1.0f);

         T3DVector start = new T3DVector(_Row.StartCoords);
         // Both ends move by the same offset, so the row is shown translated without any change of
         // length.
         start.AddVector(offset);

         T3DVector end = new T3DVector(_Row.EndCoords);
         end.AddVector(offset);

         GL.Begin(PrimitiveType.Lines);
         GL.Vertex3(glControl.WorldToVector3(start));
         GL.Vertex3(glControl.WorldToVector3(end));
         GL.End();

         glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
      }

      public override void GetExtents(T3DRectPrism rect)
      {
         rect.Include(_Row.StartCoords);
         rect.Include(_Row.EndCoords);
      }

      // snap behaviour
      public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
      {
         if (targetGrip == (int) BaseLineObj.GripIndex.Start)
         {
            coords.AssignData(_Row.StartCoords);
         }
         else if (targetGrip == (int) BaseLineObj.GripIndex.End)
         {
            coords.AssignData(_Row.EndCoords);
         }
         else
         {
            // get mouse coord and row coord in GLControl frame
            glControl.WorldToScreen(_Row.StartCoords.X, _Row.StartCoords.Y, _Row.StartCoords.Z, out Point rowStart);
            glControl.WorldToScreen(_Row.EndCoords.X, _Row.EndCoords.Y, _Row.EndCoords.Z, out Point rowEnd);
            // Both ends are projected to control screen coordinates with Z set to 0, so the
            // closest approach is measured in 2D against the mouse. The resulting t is then
            // applied to the world segment; for example, t of 0.25 between (0,0,0) and (40,8,4)
            // gives (10,2,1).
            var p1 = new T3DVector(rowStart.X, rowStart.Y, 0);
            var p2 = new T3DVector(rowEnd.X, rowEnd.Y, 0);
            var p3 = new T3DVector(mouseX, mouseY, 0);

            // get t where row is closest
            EVGeometricAlgor.FindClosestApproachSegment(p3, p1, p2, coords, out var t);

            // lerp from row start to end to get joined point
            coords.X = _Row.StartCoords.X + (t * (_Row.EndCoords.X - _Row.StartCoords.X));
            coords.Y = _Row.StartCoords.Y + (t * (_Row.EndCoords.Y - _Row.StartCoords.Y));
            coords.Z = _Row.StartCoords.Z + (t * (_Row.EndCoords.Z - _Row.StartCoords.Z));
         }

         // Always true: a grip index other than Start or End joins to the nearest point along the
         // row.
         return true;
      }

      public override bool CanJoin(int grip)
      {
         return true;
      }

      private void DrawRow()
      {
         glControl.SetLineStyle(Entity.Layer.LineStyle);
         GL.Begin(PrimitiveType.Lines);
         GL.Vertex3(glControl.WorldToVector3(_Row.StartCoords));
         GL.Vertex3(glControl.WorldToVector3(_Row.EndCoords));
         GL.End();
         // The control keeps the last line style set, so resetting to Solid here stops it
         // spreading to later drawing.
         glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
      }
   }
}
