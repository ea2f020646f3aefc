// Galmevo.EVLibrary: base of the view objects, the per-view drawing object of an entity.
using Adapa.Utils;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Draws one entity in one view. Derived classes draw with GL calls through glControl, which
	/// has its context current while they run.
	/// </summary>
	public abstract class EVBaseViewObject : IViewObject
	{
		/// <summary>Set when the object is drawn in the background pass, before the others.</summary>
		protected bool _BackgroundDraw;

		public BaseEntity Entity { get; set; }

		public IDataView Viewer { get; set; }

		public bool BackgroundDraw => _BackgroundDraw;

		/// <summary>The layer of the entity.</summary>
		protected ILayer Layer => Entity.Layer;

		/// <summary>The view as a GL control; null when the viewer is something else.</summary>
		protected EVOpenGLControl glControl => Viewer as EVOpenGLControl;

		/// <summary>Whether the grips of the object may be stretched.</summary>
		public virtual bool Stretchable => true;

		public abstract void Draw(Set<ViewObjectMode> mode);

		/// <summary>
		/// Emits the pick geometry under this object's select name; by default the normal drawing.
		/// </summary>
		public virtual void DrawForPicking()
		{
			glControl.AddSelectName(this, null);
			Draw(new Set<ViewObjectMode> { ViewObjectMode.Picking });
		}

		/// <summary>
		/// Marks the object as selected by drawing the grips of its entity.
		/// </summary>
		public virtual void ShowSelection()
		{
			if (Entity == null || glControl == null)
				return;
			bool locked = Entity.Layer != null && Entity.Layer.Locked;
			foreach (T3DVector grip in Entity.Grips())
				glControl.DrawGrip(grip, locked);
		}

		/// <summary>
		/// Shows where the object goes while one grip is dragged by offset; by default the whole
		/// object moved.
		/// </summary>
		public virtual void DrawStretchOutline(int gripIndex, T3DVector offset)
		{
			DrawDragOutline(offset);
		}

		/// <summary>
		/// Shows where the object goes while it is dragged by offset.
		/// </summary>
		public virtual void DrawDragOutline(T3DVector offset)
		{
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PushMatrix();
			GL.Translate(offset.X, offset.Y, offset.Z);
			Draw(new Set<ViewObjectMode> { ViewObjectMode.Select });
			GL.PopMatrix();
		}

		/// <summary>
		/// Widens rect to what the object draws; by default its entity's extents (nothing when it
		/// has no entity).
		/// </summary>
		public virtual void GetExtents(T3DRectPrism rect)
		{
			Entity?.GetExtents(rect);
		}

		/// <summary>
		/// Snaps coords onto the target grip of this object; false when nothing can join to it.
		/// </summary>
		public virtual bool Join(int mouseX, int mouseY, int targetGrip, ref T3DVector coords)
		{
			return false;
		}

		public virtual bool CanJoin(int grip)
		{
			return false;
		}

		/// <summary>
		/// Frees the GL objects (lists, buffers, textures) made by the object; the base makes none.
		/// </summary>
		public virtual void FreeGlResources()
		{
		}

		/// <summary>Frees the object's GL objects (for view objects used as IDisposable).</summary>
		public void Dispose()
		{
			FreeGlResources();
		}
	}
}
