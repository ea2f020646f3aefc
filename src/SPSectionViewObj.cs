/*
 * Draws a straight section line between the section's start and end coordinates, labelling the two
 * ends with the ID and the ID followed by a prime. The same class supplies what interactive
 * editing needs: a picking pass, grips at both ends, and previews for stretching one end or
 * dragging the whole line. It also gives the line's extents and snapping through Join. Every
 * method reads its geometry from the entity's StartCoords and EndCoords through _Section. No other
 * state is kept.
 */
using OpenTK;
using Galmevo.EVLibrary;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using Galmevo.Utils;
using Adapa.Utils;

namespace Galmevo.SPCommon
{
	public class SPSectionViewObj : EVBaseViewObject
	{
		/// <summary>
		/// The cast throws if Entity is not an SPSectionClass.
		/// </summary>
		private SPSectionClass _Section
		{
			get { return (SPSectionClass) Entity; }
		}

		public SPSectionViewObj(SPSectionClass section, IDataView viewer)
		{
			Entity = section;
			Viewer = viewer;
		}

		public override void DrawForPicking()
		{
			// A frozen layer draws nothing in the picking pass, so the line cannot be selected.
			if (!_Section.Layer.Frozen)
			{
				glControl.AddSelectName(this);
				GL.Begin(PrimitiveType.Lines);
				GL.Vertex3(glControl.WorldToVector3(_Section.StartCoords));
				GL.Vertex3(glControl.WorldToVector3(_Section.EndCoords));
				GL.End();
			}
		}

		public override void Draw(Set<ViewObjectMode> mode)
		{
			GL.Color3(glControl.GetColor(_Section.Layer.LayerColor));
			GL.LineWidth(1.0f);
			glControl.SetLineStyle(Entity.Layer.LineStyle);
			DrawSection();
		}

		public override void ShowSelection()
		{
			glControl.DrawGrip(_Section.StartCoords, Entity.Layer.Locked);
			glControl.DrawGrip(_Section.EndCoords, Entity.Layer.Locked);
		}

		public override void DrawStretchOutline(int gripIndex, Galmevo.EVLibrary.T3DVector offset)
		{
			GL.Color3(glControl.GetColor(_Section.Layer.LayerColor));
			GL.LineWidth(1.0f);

			// Grip 0 moves the start and grip 1 moves the end by offset. Any other index previews
			// the line unchanged.
			T3DVector p = new T3DVector(_Section.StartCoords);
			if (gripIndex == 0) p.AddVector(offset);
			T3DVector e = new T3DVector(_Section.EndCoords);
			if (gripIndex == 1) e.AddVector(offset);

			GL.Begin(PrimitiveType.Lines);
			GL.Vertex3(glControl.WorldToVector3(p));
			GL.Vertex3(glControl.WorldToVector3(e));
			GL.End();
		}

		public override void DrawDragOutline(T3DVector offset)
		{
			GL.Color3(glControl.GetColor(_Section.Layer.LayerColor));
			GL.LineWidth(1.0f);

			// A drag shifts both ends by the same offset, so the preview is the whole line moved.
			T3DVector p = new T3DVector(_Section.StartCoords);
			p.AddVector(offset);
			T3DVector e = new T3DVector(_Section.EndCoords);
			e.AddVector(offset);

			GL.Begin(PrimitiveType.Lines);
			GL.Vertex3(glControl.WorldToVector3(p));
			GL.Vertex3(glControl.WorldToVector3(e));
			GL.End();
		}

		public override void GetExtents(T3DRectPrism rect)
		{
			rect.Include(_Section.StartCoords);
			rect.Include(_Section.EndCoords);
		}

		public override bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
		{
			// Grips 0 and 1 snap to the matching end. Any other value snaps to the point on the
			// line closest to the mouse.
			if (targetGrip == 0)
			{
				coords.AssignData(_Section.StartCoords);
			}
			else if (targetGrip == 1)
			{
				coords.AssignData(_Section.EndCoords);
			}
			else
			{
				// The closest point is found in screen space. Its parameter t is then applied to
				// the world endpoints. For example, t = 0.25 with a start of (0,0,0) and an end of
				// (100,40,8) gives (25,10,2).
				Point wp1 = new Point();
				glControl.WorldToScreen(_Section.StartCoords.X, _Section.StartCoords.Y, _Section.StartCoords.Z, out wp1);
				Point wp2 = new Point();
				glControl.WorldToScreen(_Section.EndCoords.X, _Section.EndCoords.Y, _Section.EndCoords.Z, out wp2);
				T3DVector p1 = new T3DVector(wp1.X, wp1.Y, 0);
				T3DVector p2 = new T3DVector(wp2.X, wp2.Y, 0);
				T3DVector p3 = new T3DVector(mouseX, mouseY, 0);
				double t;
				// Whatever this call writes into coords is replaced by the three lines that
				// follow. Only t is used.
				EVGeometricAlgor.FindClosestApproachSegment(p3, p1, p2, coords, out t);
				coords.X = _Section.StartCoords.X + (t * (_Section.EndCoords.X - _Section.StartCoords.X));
				coords.Y = _Section.StartCoords.Y + (t * (_Section.EndCoords.Y - _Section.StartCoords.Y));
				coords.Z = _Section.StartCoords.Z + (t * (_Section.EndCoords.Z - _Section.StartCoords.Z));
			}

			// Join reports success in every branch.
			return true;
		}

		public override bool CanJoin(int grip)
		{
			// Every grip index is accepted for joining.
			return true;
		}

		private void DrawSection()
		{

			// The line is drawn 2 wide in the layer's style. Style and width are then reset to
			// Normal and 1 so the labels and any later drawing are not dashed or thickened.
			glControl.SetLineStyle(_Section.Layer.LineStyle);
			GL.LineWidth(2.0f);

			GL.Begin(PrimitiveType.Lines);
			GL.Vertex3(glControl.WorldToVector3(_Section.StartCoords));
			GL.Vertex3(glControl.WorldToVector3(_Section.EndCoords));
			GL.End();

			glControl.SetLineStyle(Galmevo.EVLibrary.BaseLayer.LayerLineStyle.Normal);
			GL.LineWidth(1.0f);

			// The start is labelled with the ID and the end with the ID plus a prime, both in the
			// layer colour.
			if (_Section.Layer.ShowLabels)
			{
				glControl.DrawString(_Section.ID, _Section.StartCoords.X, _Section.StartCoords.Y, _Section.StartCoords.Z, glControl.GetColor(_Section.Layer.LayerColor));
				glControl.DrawString(_Section.ID + "'", _Section.EndCoords.X, _Section.EndCoords.Y, _Section.EndCoords.Z, glControl.GetColor(_Section.Layer.LayerColor));
			}
		}
	}
}
