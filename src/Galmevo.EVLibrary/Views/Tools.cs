// Galmevo.EVLibrary: the mouse tools of a view and the manager that switches between them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.WinForms;
using DevExpress.XtraBars;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.EVLibrary
{
	/// <summary>The selection of the data owner changed.</summary>
	public class NotificationSelectionChanged : NotificationMessage
	{
	}

	/// <summary>A view's camera changed; _glControl is the view.</summary>
	public class NotificationOpenGLChangeProjection : NotificationMessage
	{
		public EVOpenGLControl _glControl;

		public NotificationOpenGLChangeProjection(EVOpenGLControl glControl)
		{
			_glControl = glControl;
		}
	}

	/// <summary>
	/// A mouse tool: gets the mouse events of the view while it is the current tool.
	/// </summary>
	public abstract class EVTool
	{
		protected ToolMode _ToolType = ToolMode.None;
		protected string _ToolName = "";
		protected string _ToolHint = "";
		protected BarButtonItem _Button;
		protected internal ToolManager _Manager;

		protected Point _DownPoint;
		protected Point _LastPoint;
		protected bool _MouseDown;

		protected EVTool()
		{
		}

		protected EVTool(BarButtonItem button)
		{
			_Button = button;
		}

		public ToolMode ToolType => _ToolType;
		public string ToolName => _ToolName;
		public string ToolHint => _ToolHint;
		public BarButtonItem Button => _Button;

		/// <summary>A momentary tool acts once when chosen and leaves the current tool in place.</summary>
		public virtual bool Momentary => false;

		public virtual Cursor Cursor => Cursors.Default;

		/// <summary>Called when the tool is chosen (a momentary tool does its work here).</summary>
		public virtual void OnClick()
		{
		}

		/// <summary>Called when another tool takes over; drops any drag in progress.</summary>
		public virtual void Closing()
		{
			_MouseDown = false;
			_Manager?.EditView?.InvalidateView();
		}

		/// <summary>Called when the project is cleared; drops any drag in progress.</summary>
		public virtual void ClearProject()
		{
			_MouseDown = false;
		}

		/// <summary>Called on the current tool after the selection changed.</summary>
		protected virtual void SelectionChanged()
		{
		}

		internal void OnSelectionChanged()
		{
			SelectionChanged();
		}

		/// <summary>Called before the context menu shows, to set up its items.</summary>
		public virtual void BeforePopup(PopupMenu menu)
		{
		}

		protected bool Dragged => Math.Abs(_LastPoint.X - _DownPoint.X) > 3 || Math.Abs(_LastPoint.Y - _DownPoint.Y) > 3;

		public virtual void MouseDown(EVOpenGLControl view, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;
			_MouseDown = true;
			_DownPoint = _LastPoint = e.Location;
		}

		public virtual void MouseMove(EVOpenGLControl view, MouseEventArgs e)
		{
			if (!_MouseDown)
				return;
			Point last = _LastPoint;
			_LastPoint = e.Location;
			Drag(view, last, e.Location);
		}

		public virtual void MouseUp(EVOpenGLControl view, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				_Manager?.ShowContextMenu();
				return;
			}
			if (!_MouseDown || e.Button != MouseButtons.Left)
				return;
			_MouseDown = false;
			_LastPoint = e.Location;
			if (Dragged)
				EndDrag(view, _DownPoint, e.Location);
			else
				Click(view, e);
			view.InvalidateView();
		}

		/// <summary>The mouse moved with the left button down, from one client point to another.</summary>
		protected virtual void Drag(EVOpenGLControl view, Point from, Point to)
		{
		}

		/// <summary>A drag ended: the button went up at end after going down at start.</summary>
		protected virtual void EndDrag(EVOpenGLControl view, Point start, Point end)
		{
		}

		/// <summary>The left button was clicked without a drag.</summary>
		protected virtual void Click(EVOpenGLControl view, MouseEventArgs e)
		{
		}

		/// <summary>Draws the tool's feedback (a rubber band and so on) over the view.</summary>
		public virtual void DrawFeedback(EVOpenGLControl view)
		{
		}

		/// <summary>Draws the rectangle between the drag start and the mouse, in client points.</summary>
		protected void DrawRubberBand(EVOpenGLControl view)
		{
			if (!_MouseDown || !Dragged)
				return;
			int h = view.ClientSize.Height;
			view.Prepare2DGraphics();
			GL.Color3(view.GetColor(Color.Black));
			GL.LineStipple(1, unchecked((short)0xF0F0));
			GL.Enable(EnableCap.LineStipple);
			GL.Begin(PrimitiveType.LineLoop);
			GL.Vertex2(_DownPoint.X, h - _DownPoint.Y);
			GL.Vertex2(_LastPoint.X, h - _DownPoint.Y);
			GL.Vertex2(_LastPoint.X, h - _LastPoint.Y);
			GL.Vertex2(_DownPoint.X, h - _LastPoint.Y);
			GL.End();
			GL.Disable(EnableCap.LineStipple);
			view.End2DGraphics();
		}

		protected static Rectangle ClientRect(Point a, Point b)
		{
			return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
		}
	}

	/// <summary>
	/// Holds the tools of a view, wires their bar buttons and passes the view's mouse to the
	/// current tool.
	/// </summary>
	public class ToolManager : INotifyObserver
	{
		private readonly List<EVTool> _Tools = new List<EVTool>();
		private EVTool _CurrentTool;

		public BarManager _BarManager;
		public Form _ParentForm;
		/// <summary>Set when the owner form is closing for good rather than hiding.</summary>
		public bool OwnerForceClose;

		public BaseEntityOwner EntityOwner { get; set; }
		public EVOpenGLControl EditView { get; set; }
		public PopupMenu ContextMenu { get; set; }
		public EVTool DefaultTool { get; set; }
		public IEnumerable<EVTool> Tools => _Tools;

		public EVTool CurrentTool
		{
			get => _CurrentTool;
			set
			{
				if (value != null && value.Momentary)
				{
					value.OnClick();
					return;
				}
				if (value == _CurrentTool)
					return;
				_CurrentTool?.Closing();
				_CurrentTool = value ?? DefaultTool;
				foreach (EVTool t in _Tools.Where(t => t.Button != null && !t.Momentary))
					t.Button.Down = t == _CurrentTool;
				if (EditView != null)
					EditView.Cursor = _CurrentTool?.Cursor ?? Cursors.Default;
				_CurrentTool?.OnClick();
			}
		}

		public void AddTool(EVTool tool)
		{
			tool._Manager = this;
			_Tools.Add(tool);
			if (tool.Button != null)
				tool.Button.ItemClick += (s, e) => CurrentTool = tool;
		}

		public EVTool ToolFromButton(BarButtonItem button)
		{
			return _Tools.FirstOrDefault(t => t.Button == button);
		}

		/// <summary>Sets up the context menu through the current tool and shows it at the mouse.</summary>
		public void ShowContextMenu()
		{
			if (ContextMenu == null || _CurrentTool == null)
				return;
			_CurrentTool.BeforePopup(ContextMenu);
			ContextMenu.ShowPopup(Control.MousePosition);
		}

		public void ClearProject()
		{
			foreach (EVTool t in _Tools)
				t.ClearProject();
		}

		public void Notification(NotificationMessage anObject)
		{
			if (anObject is NotificationSelectionChanged)
				_CurrentTool?.OnSelectionChanged();
			else if (anObject is NotificationSelectTool select && select._Tool != null)
			{
				EVTool tool = _Tools.FirstOrDefault(t => select._Tool.IsInstanceOfType(t));
				if (tool != null)
					CurrentTool = tool;
			}
		}
	}

	/// <summary>
	/// Picks entities under the mouse: a click selects one (Shift adds, Ctrl toggles), a drag over
	/// empty space selects everything in the box, and a drag from a selected entity moves the
	/// selection.
	/// </summary>
	public class EVBaseSelectTool : EVTool
	{
		protected bool _AllowMultipleSelect = true;
		private bool _Moving;

		public EVBaseSelectTool()
		{
			_ToolType = ToolMode.Select;
			_ToolName = "Select";
			_ToolHint = "Select entities";
		}

		public EVBaseSelectTool(BarButtonItem button) : this()
		{
			_Button = button;
		}

		protected BaseEntityOwner Owner => _Manager?.EntityOwner;

		protected static BaseEntity EntityOf(object picked)
		{
			return (picked as IViewObject)?.Entity;
		}

		protected void AfterSelection()
		{
			NotificationMgr.PostNotification(new NotificationSelectionChanged());
			Owner?.RefreshViews(false);
		}

		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e)
		{
			base.MouseDown(view, e);
			_Moving = false;
			if (e.Button == MouseButtons.Left && view.TestPickObject(e.X, e.Y, out object picked, out BaseGrip _, true))
			{
				BaseEntity entity = EntityOf(picked);
				_Moving = entity != null && entity.Selected;
			}
		}

		protected override void Drag(EVOpenGLControl view, Point from, Point to)
		{
			view.InvalidateView();
		}

		protected override void Click(EVOpenGLControl view, MouseEventArgs e)
		{
			if (Owner == null)
				return;
			view.TestPickObject(e.X, e.Y, out object picked, out BaseGrip _, false);
			BaseEntity entity = EntityOf(picked);
			Keys mods = Control.ModifierKeys;
			if (entity == null)
			{
				if (mods == Keys.None)
					Owner.SelectNone(false);
			}
			else if (_AllowMultipleSelect && (mods & Keys.Control) != 0)
				entity.Selected = !entity.Selected;
			else
				Owner.Select(entity, !_AllowMultipleSelect || (mods & Keys.Shift) == 0, false);
			AfterSelection();
		}

		protected override void EndDrag(EVOpenGLControl view, Point start, Point end)
		{
			if (Owner == null)
				return;
			if (_Moving)
			{
				MoveSelected(view.ScreenToWorld(end) - view.ScreenToWorld(start));
				return;
			}
			Rectangle r = ClientRect(start, end);
			int h = view.ClientSize.Height;
			var hits = view.Pick(new Rectangle(r.X, h - r.Bottom, Math.Max(1, r.Width), Math.Max(1, r.Height)), false);
			if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0 || !_AllowMultipleSelect)
				Owner.SelectNone(false);
			foreach (BaseEntity entity in hits.Select(t => EntityOf(t.Item1)).Where(x => x != null).Distinct())
			{
				Owner.Select(entity, false, false);
				if (!_AllowMultipleSelect)
					break;
			}
			AfterSelection();
		}

		/// <summary>Moves the selected entities on unlocked layers, except immobile ones, by offset, as one undo step.</summary>
		protected void MoveSelected(T3DVector offset)
		{
			var moving = Owner.Selected().Where(x => !x.Immobile && (x.Layer == null || !x.Layer.Locked)).ToList();
			if (moving.Count == 0)
				return;
			Owner.UndoManager.BeginTransaction("Move");
			foreach (BaseEntity entity in moving)
			{
				Owner.UndoManager.MarkForEditUndo(entity);
				entity.Move(offset, -1);
				entity.AfterMove();
			}
			Owner.UndoManager.CommitTransaction();
			Owner.RefreshViews(false);
		}

		public override void DrawFeedback(EVOpenGLControl view)
		{
			if (!_MouseDown || !Dragged)
				return;
			if (!_Moving)
			{
				DrawRubberBand(view);
				return;
			}
			T3DVector offset = view.ScreenToWorld(_LastPoint) - view.ScreenToWorld(_DownPoint);
			foreach (IViewObject vo in Owner.Selected().Select(x => x.GetViewObject(view)).Where(x => x != null))
				vo.DrawDragOutline(offset);
		}
	}

	/// <summary>
	/// The select tool with the context menu commands on the selection: edit, delete, lock and
	/// the selection commands.
	/// </summary>
	public class SelectTool : EVBaseSelectTool
	{
		protected BarButtonItem _biEdit, _biDelete, _biLock, _biUnLock, _biSelectAll, _biSelectInvert, _biSelectNone, _biSelectExact, _biSelectLike;
		private readonly BarManager _MenuBarManager;
		private PopupMenu _MenuFilled;

		public SelectTool()
		{
			CreateItems();
		}

		/// <summary>
		/// The tool on a bar button; the menu items go into the given bar manager and menu, or into
		/// the tool manager's when these are null.
		/// </summary>
		public SelectTool(BarButtonItem button, BarManager barManager, PopupMenu menu) : base(button)
		{
			_MenuBarManager = barManager;
			CreateItems();
			if (menu != null)
				FillMenu(menu);
		}

		private BarButtonItem Item(string caption, Action action)
		{
			var item = new BarButtonItem { Caption = caption };
			item.ItemClick += (s, e) => { if (Owner != null) action(); };
			return item;
		}

		private void CreateItems()
		{
			_biEdit = Item("Edit...", EditSelected);
			_biDelete = Item("Delete", DeleteSelected);
			_biLock = Item("Lock layer", () => LockSelected(true));
			_biUnLock = Item("Unlock layer", () => LockSelected(false));
			_biSelectAll = Item("Select all", () => SelectWhere(e => true, true));
			_biSelectInvert = Item("Invert selection", () => { var sel = Owner.Selected().ToList(); SelectWhere(e => !sel.Contains(e), true); });
			_biSelectNone = Item("Select none", () => { Owner.SelectNone(false); AfterSelection(); });
			_biSelectExact = Item("Select exact", () => { var sel = Owner.Selected().ToList(); SelectWhere(e => sel.Any(s => s == e || s.IsExact(e)), true); });
			_biSelectLike = Item("Select like", () => { var types = Owner.Selected().Select(s => s.GetType()).ToList(); SelectWhere(e => types.Contains(e.GetType()), true); });
		}

		private void FillMenu(PopupMenu menu)
		{
			if (_MenuFilled == menu)
				return;
			_MenuFilled = menu;
			BarManager bm = _MenuBarManager ?? _Manager?._BarManager;
			foreach (BarButtonItem item in new[] { _biEdit, _biDelete, _biLock, _biUnLock, _biSelectAll, _biSelectInvert, _biSelectNone, _biSelectExact, _biSelectLike })
			{
				if (bm != null)
					bm.Items.Add(item);
				menu.AddItem(item);
			}
		}

		public override void BeforePopup(PopupMenu menu)
		{
			FillMenu(menu);
			bool any = Owner != null && Owner.Selected().Any();
			_biEdit.Enabled = _biDelete.Enabled = _biLock.Enabled = _biUnLock.Enabled = any;
			_biSelectAll.Enabled = _biSelectInvert.Enabled = _biSelectNone.Enabled = Owner != null;
			_biSelectExact.Enabled = _biSelectLike.Enabled = any;
		}

		private void SelectWhere(Func<BaseEntity, bool> test, bool clear)
		{
			var list = Owner.Entities().Where(test).ToList();
			if (clear)
				Owner.SelectNone(false);
			foreach (BaseEntity e in list)
				Owner.Select(e, false, false);
			AfterSelection();
		}

		private void EditSelected()
		{
			var group = Owner.Selected().ToList();
			if (group.Count == 0)
				return;
			EVOpenGLControl view = _Manager.EditView;
			if (group[0].Edit(_Manager, group, view == null ? null : group[0].GetViewObject(view), -1))
				Owner.RefreshViews(false);
		}

		private void DeleteSelected()
		{
			var group = Owner.Selected().Where(x => x.Layer == null || !x.Layer.Locked).ToList();
			if (group.Count == 0)
				return;
			Owner.UndoManager.BeginTransaction("Delete");
			foreach (BaseEntity e in group)
				e.Delete(true, true);
			Owner.UndoManager.CommitTransaction();
			Owner.Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
			AfterSelection();
		}

		protected virtual void LockSelected(bool locked)
		{
			foreach (ILayer layer in Owner.Selected().Select(x => x.Layer).Where(x => x != null).Distinct())
				layer.Locked = locked;
			Owner.RefreshViews(false);
		}
	}

	/// <summary>Marks world points with clicks; derived tools say what a point makes.</summary>
	public abstract class PointTool : EVTool
	{
		protected PointTool()
		{
			_ToolType = ToolMode.Point;
		}

		protected PointTool(BarButtonItem button) : this()
		{
			_Button = button;
		}

		public override Cursor Cursor => Cursors.Cross;

		public abstract void MarkPoint(T3DVector coords);

		protected override void Click(EVOpenGLControl view, MouseEventArgs e)
		{
			MarkPoint(view.ScreenToWorld(e.Location));
		}
	}

	/// <summary>Drag a box to zoom into it; a click zooms in twice about the point.</summary>
	public class EVZoomTool : EVTool
	{
		public EVZoomTool(BarButtonItem button) : base(button)
		{
			_ToolType = ToolMode.Zoom;
			_ToolName = "Zoom";
			_ToolHint = "Drag a box to zoom into";
		}

		protected override void Drag(EVOpenGLControl view, Point from, Point to)
		{
			view.InvalidateView();
		}

		protected override void Click(EVOpenGLControl view, MouseEventArgs e)
		{
			if (view.Zoomable == ZoomMode.NoZoom)
				return;
			view.PushTransformer();
			view.ZoomAbout(new Point(e.X, view.ClientSize.Height - e.Y), 2);
		}

		protected override void EndDrag(EVOpenGLControl view, Point start, Point end)
		{
			if (view.Zoomable == ZoomMode.NoZoom)
				return;
			Rectangle r = ClientRect(start, end);
			view.PushTransformer();
			view.Viewport.WorldCentre = view.ScreenToWorld(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
			view.Viewport.OrthoScale *= Math.Max((double)r.Width / Math.Max(1, view.ClientSize.Width), (double)r.Height / Math.Max(1, view.ClientSize.Height));
			view.ProjectionChanged();
		}

		public override void DrawFeedback(EVOpenGLControl view)
		{
			DrawRubberBand(view);
		}
	}

	/// <summary>A one-shot view change, applied to the tool manager's view when chosen.</summary>
	public abstract class EVViewActionTool : EVTool
	{
		protected EVViewActionTool(BarButtonItem button, string name) : base(button)
		{
			_ToolType = ToolMode.Action;
			_ToolName = name;
			_ToolHint = name;
		}

		public override bool Momentary => true;

		public override void OnClick()
		{
			if (_Manager?.EditView != null)
				Apply(_Manager.EditView);
		}

		protected abstract void Apply(EVOpenGLControl view);
	}

	public class EVZoomInTool : EVViewActionTool
	{
		public EVZoomInTool(BarButtonItem button) : base(button, "Zoom in") { }

		protected override void Apply(EVOpenGLControl view)
		{
			if (view.Zoomable == ZoomMode.NoZoom)
				return;
			view.PushTransformer();
			view.ZoomAbout(new Point(view.ClientSize.Width / 2, view.ClientSize.Height / 2), 2);
		}
	}

	public class EVZoomOutTool : EVViewActionTool
	{
		public EVZoomOutTool(BarButtonItem button) : base(button, "Zoom out") { }

		protected override void Apply(EVOpenGLControl view)
		{
			if (view.Zoomable == ZoomMode.NoZoom)
				return;
			view.PushTransformer();
			view.ZoomAbout(new Point(view.ClientSize.Width / 2, view.ClientSize.Height / 2), 0.5);
		}
	}

	/// <summary>Returns to the view before the last zoom, pan or turn.</summary>
	public class EVUndoZoomTool : EVViewActionTool
	{
		public EVUndoZoomTool(BarButtonItem button) : base(button, "Undo zoom") { }

		protected override void Apply(EVOpenGLControl view)
		{
			view.PopTransformer();
		}
	}

	public class EVZoomAllTool : EVViewActionTool
	{
		public EVZoomAllTool(BarButtonItem button) : base(button, "Zoom all") { }

		protected override void Apply(EVOpenGLControl view)
		{
			view.PushTransformer();
			view.ZoomAll();
		}
	}

	/// <summary>Turns the view so north is up, keeping its tilt.</summary>
	public class EVNorthTool : EVViewActionTool
	{
		public EVNorthTool(BarButtonItem button) : base(button, "North up") { }

		protected override void Apply(EVOpenGLControl view)
		{
			view.PushTransformer();
			view.RotateView(-view.Viewport.Bearing, 0);
		}
	}

	/// <summary>Drag to move the view.</summary>
	public class EVPanTool : EVTool
	{
		public EVPanTool(BarButtonItem button) : base(button)
		{
			_ToolType = ToolMode.Pan;
			_ToolName = "Pan";
			_ToolHint = "Drag to move the view";
		}

		public override Cursor Cursor => Cursors.Hand;

		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e)
		{
			base.MouseDown(view, e);
			if (_MouseDown)
				view.PushTransformer();
		}

		protected override void Drag(EVOpenGLControl view, Point from, Point to)
		{
			view.Pan(from, to);
		}
	}

	/// <summary>Drag sideways to turn the plan view about the vertical.</summary>
	public class EVRotateViewsTool : EVTool
	{
		public EVRotateViewsTool(BarButtonItem button) : base(button)
		{
			_ToolType = ToolMode.Rotate;
			_ToolName = "Rotate";
			_ToolHint = "Drag sideways to turn the view";
		}

		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e)
		{
			base.MouseDown(view, e);
			if (_MouseDown)
				view.PushTransformer();
		}

		protected override void Drag(EVOpenGLControl view, Point from, Point to)
		{
			view.RotateView((to.X - from.X) * Math.PI / Math.Max(1, view.ClientSize.Width), 0);
		}
	}

	/// <summary>Drag to turn the view about the vertical (sideways) and tilt it (up and down).</summary>
	public class EVRotate3DTool : EVTool
	{
		public EVRotate3DTool(BarButtonItem button) : base(button)
		{
			_ToolType = ToolMode.Rotate;
			_ToolName = "3D rotate";
			_ToolHint = "Drag to turn and tilt the view";
		}

		public override void MouseDown(EVOpenGLControl view, MouseEventArgs e)
		{
			base.MouseDown(view, e);
			if (_MouseDown)
				view.PushTransformer();
		}

		protected override void Drag(EVOpenGLControl view, Point from, Point to)
		{
			view.RotateView((to.X - from.X) * Math.PI / Math.Max(1, view.ClientSize.Width),
				(from.Y - to.Y) * Math.PI / Math.Max(1, view.ClientSize.Height));
		}
	}
}
