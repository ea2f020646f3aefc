// Replacement for DevExpress.XtraBars (not served by any registry) over Windows Forms: a BarManager that builds ToolStrips, StatusStrips and context menus from its bars, items and popup menus.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
	public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }
	public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
	public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
	[Flags]
	public enum BarCanDockStyle { Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item) { Item = item; }
		public BarItem Item { get; }
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	/// <summary>A named group of bar items (kept in the form's resources).</summary>
	[Serializable]
	public class BarManagerCategory
	{
		public BarManagerCategory() { }
		public BarManagerCategory(string name, Guid guid) { Name = name; Guid = guid; }
		public string Name { get; set; }
		public Guid Guid { get; set; }
	}

	public class BarItemImageOptions
	{
		readonly BarItem _Owner;
		int _ImageIndex = -1, _DisabledImageIndex = -1;
		Image _Image;
		public BarItemImageOptions(BarItem owner) { _Owner = owner; }
		/// <summary>Index into the manager's Images.</summary>
		public int ImageIndex { get => _ImageIndex; set { _ImageIndex = value; _Owner.UpdateLinks(); } }
		public int DisabledImageIndex { get => _DisabledImageIndex; set { _DisabledImageIndex = value; _Owner.UpdateLinks(); } }
		public Image Image { get => _Image; set { _Image = value; _Owner.UpdateLinks(); } }
	}

	/// <summary>One entry of a bar or menu: the item shown, after a separator when BeginGroup.</summary>
	public class LinkPersistInfo
	{
		public LinkPersistInfo(BarItem item) { Item = item; }
		public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
		public BarItem Item { get; }
		public bool BeginGroup { get; set; }
	}

	public class LinksInfo : Collection<LinkPersistInfo>
	{
		internal event EventHandler Changed;
		public void AddRange(LinkPersistInfo[] links) { foreach (var l in links) Items.Add(l); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void InsertItem(int index, LinkPersistInfo item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }

		/// <summary>Fills a tool strip item list with the links' items (separators for groups), freeing the old ones.</summary>
		internal void FillItems(ToolStripItemCollection target, bool inMenu)
		{
			foreach (ToolStripItem t in BarManager.ToList(target))
				t.Dispose();
			target.Clear();
			foreach (var l in this)
			{
				if (l.Item == null) continue;
				if (l.BeginGroup && target.Count > 0)
					target.Add(new ToolStripSeparator());
				target.Add(l.Item.CreateLink(inMenu));
			}
		}
	}

	/// <summary>A command shown as a button in bars and an entry in menus; every shown copy follows its state.</summary>
	public class BarItem : Component
	{
		string _Caption = "";
		bool _Enabled = true;
		BarItemVisibility _Visibility;
		BarItemPaintStyle _PaintStyle;
		internal readonly List<ToolStripItem> _Links = new List<ToolStripItem>();

		public BarItem() { ImageOptions = new BarItemImageOptions(this); }
		public BarManager Manager { get; set; }
		public string Name { get; set; }
		public int Id { get; set; }
		public Guid CategoryGuid { get; set; }
		public BarItemImageOptions ImageOptions { get; }
		public event ItemClickEventHandler ItemClick;

		public string Caption { get => _Caption; set { _Caption = value ?? ""; UpdateLinks(); } }
		public bool Enabled { get => _Enabled; set { _Enabled = value; UpdateLinks(); } }
		public BarItemVisibility Visibility { get => _Visibility; set { _Visibility = value; UpdateLinks(); } }
		public BarItemPaintStyle PaintStyle { get => _PaintStyle; set { _PaintStyle = value; UpdateLinks(); } }

		/// <summary>Runs when a shown copy is clicked: state changes first, then ItemClick.</summary>
		protected virtual void OnClick(ToolStripItem link) => ItemClick?.Invoke(this, new ItemClickEventArgs(this));

		internal virtual ToolStripItem CreateLinkItem(bool inMenu) => inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();

		internal ToolStripItem CreateLink(bool inMenu)
		{
			ToolStripItem t = CreateLinkItem(inMenu);
			t.Tag = inMenu;
			if (!(t is ToolStripControlHost) && !(t is ToolStripDropDownItem dd && dd.HasDropDownItems))
				t.Click += (s, e) => OnClick(t);
			t.Disposed += (s, e) => _Links.Remove(t);
			_Links.Add(t);
			UpdateLink(t);
			return t;
		}

		internal void UpdateLinks()
		{
			foreach (var t in _Links.ToArray())
				UpdateLink(t);
		}

		Image CurrentImage()
		{
			ImageCollection images = Manager?.Images as ImageCollection;
			if (!_Enabled && ImageOptions.DisabledImageIndex >= 0 && images?.GetImage(ImageOptions.DisabledImageIndex) is Image d)
				return d;
			return ImageOptions.Image ?? images?.GetImage(ImageOptions.ImageIndex);
		}

		protected virtual void UpdateLink(ToolStripItem t)
		{
			t.Text = _Caption;
			t.ToolTipText = _Caption;
			t.Enabled = _Enabled;
			t.Visible = _Visibility != BarItemVisibility.Never && _Visibility != BarItemVisibility.OnlyInCustomizing;
			t.Image = CurrentImage();
			bool inMenu = t.Tag is bool b && b;
			if (!(t is ToolStripControlHost))
				t.DisplayStyle = inMenu || _PaintStyle == BarItemPaintStyle.CaptionGlyph || t.Image == null ? (t.Image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText)
					: _PaintStyle == BarItemPaintStyle.Caption ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
		}

		/// <summary>Screen point under the first shown copy (where drop-downs open).</summary>
		internal Point DropDownPoint()
		{
			foreach (var t in _Links)
				if (t.Owner != null && t.Visible)
					return t.Owner.PointToScreen(new Point(t.Bounds.Left, t.Bounds.Bottom));
			return Cursor.Position;
		}
	}

	/// <summary>A push button; with ButtonStyle Check it stays Down, and Down items with the same GroupIndex act as radio buttons.</summary>
	public class BarButtonItem : BarItem
	{
		bool _Down;
		public BarButtonStyle ButtonStyle { get; set; }
		public bool AllowAllUp { get; set; }
		public int GroupIndex { get; set; }
		/// <summary>A PopupMenu or PopupControlContainer opened under the button when it is clicked.</summary>
		public object DropDownControl { get; set; }

		public bool Down
		{
			get => _Down;
			set
			{
				if (_Down == value) return;
				_Down = value;
				if (value && GroupIndex != 0 && Manager != null)
					foreach (BarItem i in Manager.Items)
						if (i != this && i is BarButtonItem b && b.GroupIndex == GroupIndex)
							b.Down = false;
				UpdateLinks();
			}
		}

		protected override void OnClick(ToolStripItem link)
		{
			if (ButtonStyle == BarButtonStyle.Check || ButtonStyle == BarButtonStyle.CheckDropDown)
				Down = GroupIndex == 0 || AllowAllUp ? !Down : true;
			if (DropDownControl is PopupMenu pm)
				pm.ShowPopup(DropDownPoint());
			else if (DropDownControl is PopupControlContainer pc)
				pc.ShowPopup(DropDownPoint());
			base.OnClick(link);
		}

		protected override void UpdateLink(ToolStripItem t)
		{
			base.UpdateLink(t);
			if (t is ToolStripButton b) b.Checked = _Down;
			else if (t is ToolStripMenuItem m) m.Checked = _Down;
		}
	}

	/// <summary>An item with a check mark; checked items with the same GroupIndex exclude each other.</summary>
	public class BarCheckItem : BarItem
	{
		bool _Checked;
		public int GroupIndex { get; set; }

		public bool Checked
		{
			get => _Checked;
			set
			{
				if (_Checked == value) return;
				_Checked = value;
				if (value && GroupIndex != 0 && Manager != null)
					foreach (BarItem i in Manager.Items)
						if (i != this && i is BarCheckItem c && c.GroupIndex == GroupIndex)
							c.Checked = false;
				UpdateLinks();
			}
		}

		protected override void OnClick(ToolStripItem link)
		{
			Checked = GroupIndex == 0 ? !Checked : true;
			base.OnClick(link);
		}

		protected override void UpdateLink(ToolStripItem t)
		{
			base.UpdateLink(t);
			if (t is ToolStripButton b) b.Checked = _Checked;
			else if (t is ToolStripMenuItem m) m.Checked = _Checked;
		}
	}

	/// <summary>Text shown in a bar (status text).</summary>
	public class BarStaticItem : BarItem
	{
		internal override ToolStripItem CreateLinkItem(bool inMenu) => new ToolStripStatusLabel { TextAlign = ContentAlignment.MiddleLeft };
	}

	/// <summary>A sub-menu holding its own links.</summary>
	public class BarSubItem : BarItem
	{
		public BarSubItem() { LinksPersistInfo.Changed += (s, e) => { foreach (var t in _Links) if (t is ToolStripDropDownItem d) LinksPersistInfo.FillItems(d.DropDownItems, true); }; }
		public LinksInfo LinksPersistInfo { get; } = new LinksInfo();

		internal override ToolStripItem CreateLinkItem(bool inMenu)
		{
			ToolStripDropDownItem d = inMenu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
			LinksPersistInfo.FillItems(d.DropDownItems, true);
			return d;
		}
	}

	/// <summary>An editor (check box, track bar, colour...) from its Edit repository item, hosted in the bar.</summary>
	public class BarEditItem : BarItem
	{
		object _EditValue;
		public RepositoryItem Edit { get; set; }

		/// <summary>The value shown; set it to update every shown editor.</summary>
		public object EditValue
		{
			get
			{
				foreach (var t in _Links)
					if (t is ToolStripControlHost h)
						return GetValue(h.Control);
				return _EditValue;
			}
			set
			{
				_EditValue = value;
				foreach (var t in _Links.ToArray())
					if (t is ToolStripControlHost h)
						SetValue(Edit, h.Control, value);
			}
		}

		static object GetValue(Control c) => c is IEditValue ev ? ev.EditValue : c is TrackBar tb ? (object)tb.Value : c is ComboBox cb ? cb.SelectedValue : null;

		/// <summary>Shows a value set from code; like a value set in code, it raises no editor events.</summary>
		static void SetValue(RepositoryItem edit, Control c, object value)
		{
			if (Equals(GetValue(c), value)) return;
			edit.EventLock++;
			try
			{
				if (c is IEditValue ev) ev.EditValue = value;
				else if (c is TrackBar tb && value != null) tb.Value = Math.Min(Math.Max(Convert.ToInt32(value), tb.Minimum), tb.Maximum);
				else if (c is ComboBox cb) cb.SelectedValue = value;
			}
			finally { edit.EventLock--; }
		}

		internal override ToolStripItem CreateLinkItem(bool inMenu)
		{
			if (Edit == null)
				return base.CreateLinkItem(inMenu);
			Control c = Edit.CreateEditor();
			// A tool strip leaves a hosted check box the size it had before taking the strip's font; sized again, it shows its
			// caption whole. It is not transparent: Mono paints the strip's buttons, misplaced, as its background.
			if (c is CheckEdit)
				c.FontChanged += (s, e) => c.Size = c.PreferredSize;
			else
				c.Width = 100;
			if (_EditValue != null)
				SetValue(Edit, c, _EditValue);
			Edit.EditValueChanged += (s, e) =>
			{
				if (s != c) return;
				_EditValue = GetValue(c);
				foreach (var t in _Links.ToArray())
					if (t is ToolStripControlHost h && h.Control != c)
						SetValue(Edit, h.Control, _EditValue);
			};
			return new ToolStripControlHost(c);
		}

		protected override void UpdateLink(ToolStripItem t)
		{
			base.UpdateLink(t);
			if (t is ToolStripControlHost h && h.Control is CheckEdit ce)
				ce.Text = Caption;
		}
	}

	public class BarOptions
	{
		public bool AllowQuickCustomization { get; set; } = true;
		public bool DisableClose { get; set; }
		public bool DisableCustomization { get; set; }
		public bool MultiLine { get; set; }
		public bool UseWholeRow { get; set; }
		public bool DrawDragBorder { get; set; } = true;
	}

	/// <summary>A tool bar (or the status bar) docked in one of the manager's dock controls.</summary>
	public class Bar : Component
	{
		public Bar() { LinksPersistInfo.Changed += (s, e) => Manager?.Build(); }
		public BarManager Manager { get; internal set; }
		public string BarName { get; set; } = "";
		public string Text { get; set; } = "";
		public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
		public int DockCol { get; set; }
		public int DockRow { get; set; }
		public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
		public StandaloneBarDockControl StandaloneBarDockControl { get; set; }
		public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
		public BarOptions OptionsBar { get; } = new BarOptions();
		internal ToolStrip _Strip;
	}

	public class BarCollection : Collection<Bar>
	{
		readonly BarManager _Manager;
		public BarCollection(BarManager manager) { _Manager = manager; }
		public void AddRange(Bar[] bars) { foreach (var b in bars) Add(b); }
		protected override void InsertItem(int index, Bar item) { base.InsertItem(index, item); item.Manager = _Manager; }
	}

	public class BarItemCollection : Collection<BarItem>
	{
		readonly BarManager _Manager;
		public BarItemCollection(BarManager manager) { _Manager = manager; }
		public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
		protected override void InsertItem(int index, BarItem item) { base.InsertItem(index, item); item.Manager = _Manager; item.UpdateLinks(); }
	}

	public class BarManagerCategoryCollection : List<BarManagerCategory>
	{
	}

	public class BarDockControlCollection : Collection<BarDockControl>
	{
		static readonly DockStyle[] _Order = { DockStyle.Top, DockStyle.Bottom, DockStyle.Left, DockStyle.Right };
		readonly BarManager _Manager;
		public BarDockControlCollection(BarManager manager) { _Manager = manager; }
		/// <summary>Dock controls added in the usual order (top, bottom, left, right) take that side unless already docked.</summary>
		protected override void InsertItem(int index, BarDockControl item)
		{
			base.InsertItem(index, item);
			item.Manager = _Manager;
			if (item.Dock == DockStyle.None && !(item is StandaloneBarDockControl) && Count <= _Order.Length)
				item.Dock = _Order[Count - 1];
		}
	}

	public class BarAndDockingControllerPropertiesBar
	{
		public bool AllowLinkLighting { get; set; } = true;
	}

	/// <summary>Shared look settings of bars and docking.</summary>
	public class BarAndDockingController : Component, ISupportInitialize
	{
		public BarAndDockingController() { }
		public BarAndDockingController(IContainer container) { container?.Add(this); }
		public BarAndDockingControllerPropertiesBar PropertiesBar { get; } = new BarAndDockingControllerPropertiesBar();
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>
	/// Holds the bars, items and repository items of a form and builds them into Windows Forms
	/// strips placed in its dock controls (or a bar's StandaloneBarDockControl).
	/// </summary>
	public class BarManager : Component, ISupportInitialize
	{
		bool _Initialising;

		public BarManager() { Bars = new BarCollection(this); Items = new BarItemCollection(this); DockControls = new BarDockControlCollection(this); }
		public BarManager(IContainer container) : this() { container?.Add(this); }

		public BarCollection Bars { get; }
		public BarItemCollection Items { get; }
		public BarDockControlCollection DockControls { get; }
		public BarManagerCategoryCollection Categories { get; } = new BarManagerCategoryCollection();
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public BarAndDockingController Controller { get; set; }
		public Control Form { get; set; }
		/// <summary>An ImageCollection the items' ImageIndex values refer to.</summary>
		public object Images { get; set; }
		public int MaxItemId { get; set; }
		public Bar StatusBar { get; set; }

		/// <summary>Right-clicking the control opens the popup menu (unless the click already opened it).</summary>
		public void SetPopupContextMenu(Control control, PopupMenu menu)
		{
			if (menu == null) return;
			menu.Manager = this;
			control.MouseUp += (s, e) =>
			{
				if (e.Button == MouseButtons.Right && control.IsHandleCreated)
					control.BeginInvoke(new Action(() => { if (!menu.Strip.Visible) menu.ShowPopup(Cursor.Position); }));
			};
		}

		public void BeginInit() { _Initialising = true; }
		public void EndInit() { _Initialising = false; Build(); }

		/// <summary>(Re)builds each bar's strip and places it in its dock control.</summary>
		internal void Build()
		{
			if (_Initialising) return;
			foreach (BarItem i in Items)
				i.UpdateLinks();
			foreach (Bar bar in Bars)
			{
				if (bar._Strip == null)
					bar._Strip = bar == StatusBar ? new StatusStrip { SizingGrip = false } : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
				ToolStrip strip = bar._Strip;
				strip.SuspendLayout();
				bar.LinksPersistInfo.FillItems(strip.Items, false);
				if (bar.OptionsBar.MultiLine && !(strip is StatusStrip))
					strip.LayoutStyle = ToolStripLayoutStyle.Flow;
				strip.ResumeLayout();
				BarDockControl host = bar.StandaloneBarDockControl;
				if (host == null)
				{
					DockStyle want = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : bar.DockStyle == BarDockStyle.Left ? DockStyle.Left : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right : DockStyle.Top;
					foreach (BarDockControl d in DockControls)
						if (d.Dock == want) { host = d; break; }
				}
				if (host == null && Form != null)
				{
					host = new BarDockControl { Manager = this, Dock = bar.DockStyle == BarDockStyle.Bottom ? DockStyle.Bottom : DockStyle.Top };
					Form.Controls.Add(host);
				}
				if (host != null && strip.Parent != host)
					host.Controls.Add(strip);
				host?.FitStrips();
			}
		}

		internal static List<ToolStripItem> ToList(ToolStripItemCollection c) { var l = new List<ToolStripItem>(); foreach (ToolStripItem t in c) l.Add(t); return l; }
	}

	/// <summary>The strip holder at one side of the form; it sizes itself to the strips it holds.</summary>
	public class BarDockControl : Panel
	{
		public BarDockControl() { Size = Size.Empty; }
		public BarManager Manager { get; set; }

		internal void FitStrips()
		{
			bool vertical = Dock == DockStyle.Left || Dock == DockStyle.Right;
			int size = 0;
			foreach (Control c in Controls)
				if (c is ToolStrip s)
				{
					s.Dock = vertical ? DockStyle.Left : DockStyle.Top;
					if (vertical) s.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
					Size p = s.GetPreferredSize(new Size(vertical ? 0 : Math.Max(Width, 1), vertical ? Math.Max(Height, 1) : 0));
					size += vertical ? p.Width : p.Height;
				}
			if (vertical && Width != size) Width = size;
			else if (!vertical && Height != size) Height = size;
		}

		/// <summary>A multi-line bar wraps differently at a new width, so the height is fitted again.</summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (Controls.Count > 0) FitStrips();
		}
	}

	/// <summary>A dock control placed anywhere on the form, holding the bars that name it.</summary>
	public class StandaloneBarDockControl : BarDockControl
	{
	}

	/// <summary>A context menu built from its links each time it opens.</summary>
	public class PopupMenu : Component, ISupportInitialize
	{
		ContextMenuStrip _Strip;
		public PopupMenu() { }
		public PopupMenu(IContainer container) { container?.Add(this); }
		public BarManager Manager { get; set; }
		public string Name { get; set; }
		public LinksInfo LinksPersistInfo { get; } = new LinksInfo();

		public void AddItem(BarItem item) => LinksPersistInfo.Add(new LinkPersistInfo(item));

		internal ContextMenuStrip Strip
		{
			get
			{
				if (_Strip == null)
				{
					_Strip = new ContextMenuStrip();
					_Strip.Opening += (s, e) =>
					{
						LinksPersistInfo.FillItems(_Strip.Items, true);
						e.Cancel = _Strip.Items.Count == 0;
					};
				}
				return _Strip;
			}
		}

		/// <summary>Opens the menu at a screen point.</summary>
		public void ShowPopup(Point screenPoint) => Strip.Show(screenPoint);

		public void BeginInit() { }
		public void EndInit() { }

		protected override void Dispose(bool disposing)
		{
			if (disposing) _Strip?.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>A panel of controls shown as a drop-down (e.g. under a bar button).</summary>
	public class PopupControlContainer : Panel, ISupportInitialize
	{
		ToolStripDropDown _DropDown;
		public PopupControlContainer() { Visible = false; }
		public BarManager Manager { get; set; }

		public void ShowPopup(Point screenPoint)
		{
			if (_DropDown == null)
			{
				Parent?.Controls.Remove(this);
				Visible = true;
				_DropDown = new ToolStripDropDown { Padding = Padding.Empty };
				_DropDown.Items.Add(new ToolStripControlHost(this) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = Size });
			}
			_DropDown.Show(screenPoint);
		}

		public void BeginInit() { }
		public void EndInit() { }
	}
}
