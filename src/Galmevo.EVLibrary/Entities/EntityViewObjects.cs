// Galmevo.EVLibrary: the view objects drawing the plain drawing entities (points, polylines, circles, text) and meshes.
using System.Drawing;
using Adapa.Utils;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Draws a PointClass, PolylineClass (and TaggedLineClass), CircleClass or TextClass in a GL
	/// view, in the entity's colour and its layer's line style.
	/// </summary>
	public class EVEntityViewObject : EVBaseViewObject
	{
		public EVEntityViewObject(BaseEntity entity, IDataView viewer)
		{
			Entity = entity;
			Viewer = viewer;
		}

		/// <summary>
		/// The order of the type tests matters: TaggedLineClass takes the PolylineClass branch, and
		/// CircleClass and TextClass derive from BasePoint, so they must be tested before it or
		/// they would be drawn as dots.
		/// </summary>
		public override void Draw(Set<ViewObjectMode> mode)
		{
			if (glControl == null)
				return;
			// In select and picking passes no colour is set here and no labels are drawn.
			bool select = mode.Contains(ViewObjectMode.Select) || mode.Contains(ViewObjectMode.Picking);
			Color color = glControl.GetColor(Entity.GetColor(glControl.BlackAndWhite, glControl.UseLayerColor));
			if (!select)
				GL.Color3(color);
			bool labels = !select && (Entity.Layer == null || Entity.Layer.ShowLabels);
			glControl.SetLineStyle(Entity.Layer == null ? BaseLayer.LayerLineStyle.Solid : Entity.Layer.LineStyle);
			// The layer weight is clamped to at least 1 pixel, and a null layer gives 1.
			GL.LineWidth(Entity.Layer == null ? 1f : System.Math.Max(1, Entity.Layer.LineWeight));

			if (Entity is PolylineClass)
			{
				PolylineClass line = Entity as PolylineClass;
				GL.Begin(line.IsClosed ? PrimitiveType.LineLoop : PrimitiveType.LineStrip);
				foreach (T3DVector v in line.CoordsList)
					GL.Vertex3(glControl.WorldToVector3(v));
				GL.End();
				TaggedLineClass tagged = Entity as TaggedLineClass;
				if (labels && tagged != null && tagged.DisplayText.Length > 0 && line.CoordsList.Count >= 2)
				{
					T3DVector mid = T3DVector.FindIntermediate(line.CoordsList[0], line.CoordsList[line.CoordsList.Count - 1], 0.5);
					// The label is centred halfway between the first and last vertices, using the
					// view's background colour.
					glControl.DrawStringCentred(tagged.DisplayText, mid.X, mid.Y, mid.Z, color, glControl.GetBackgroundColor());
				}
			}
			else if (Entity is CircleClass)
			{
				CircleClass circle = Entity as CircleClass;
				// The polygon state is saved so the outline-only mode does not leak into later
				// drawing.
				GL.PushAttrib(AttribMask.PolygonBit);
				GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
				glControl.DrawWorldCircle(glControl.WorldToVector3(circle.Coords), (float)circle.Radius);
				GL.PopAttrib();
			}
			else if (Entity is TextClass)
			{
				TextClass text = Entity as TextClass;
				if (select)
				{
					// When picking, text is represented by a single pick-size point at its anchor,
					// not by its glyphs.
					GL.PointSize(EVOpenGLControl.PICK_SIZE);
					GL.Begin(PrimitiveType.Points);
					GL.Vertex3(glControl.WorldToVector3(text.Coords));
					GL.End();
				}
				else if (text.Text.Length > 0)
					glControl.DrawString(text.Text, text.Coords, color, null, text.Angle, TextPrinter.TextAlignment.Near, TextPrinter.TextAlignment.Far);
			}
			else if (Entity is BasePoint)
			{
				BasePoint point = Entity as BasePoint;
				GL.PointSize(select ? EVOpenGLControl.PICK_SIZE : 4f);
				GL.Begin(PrimitiveType.Points);
				GL.Vertex3(glControl.WorldToVector3(point.Coords));
				GL.End();
				PointClass pc = Entity as PointClass;
				if (labels && pc != null && pc.DisplayText.Length > 0)
					glControl.DrawString(pc.DisplayText, point.Coords, color);
			}
			// Line width and style are reset so the next object starts from the defaults.
			GL.LineWidth(1f);
			glControl.SetLineStyle(BaseLayer.LayerLineStyle.Solid);
		}

		public override void GetExtents(T3DRectPrism rect)
		{
			Entity.GetExtents(rect);
		}
	}
}
