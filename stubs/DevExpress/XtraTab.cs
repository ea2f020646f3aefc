// Replacement for DevExpress.XtraTab (not served by any registry) over the Windows Forms TabControl: pages that can be hidden, a page-changed event and a hideable tab header.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
	public class TabPageChangedEventArgs : EventArgs
	{
		public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
		public XtraTabPage PrevPage { get; }
		public XtraTabPage Page { get; }
	}

	public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

	/// <summary>A tab page; PageVisible false takes its header out of the control while keeping it in TabPages.</summary>
	public class XtraTabPage : TabPage
	{
		bool _PageVisible = true;
		internal XtraTabControl _Owner;

		public bool PageVisible
		{
			get => _PageVisible;
			set { if (_PageVisible == value) return; _PageVisible = value; _Owner?.SyncPages(); }
		}
	}

	/// <summary>All pages of an XtraTabControl, shown or hidden, in order.</summary>
	public class XtraTabPageCollection : CollectionBase
	{
		readonly XtraTabControl _Owner;
		public XtraTabPageCollection(XtraTabControl owner) { _Owner = owner; }
		public XtraTabPage this[int index] => (XtraTabPage)List[index];
		public void Add(XtraTabPage page) => List.Add(page);
		public void AddRange(XtraTabPage[] pages) { foreach (var p in pages) List.Add(p); }
		public int IndexOf(XtraTabPage page) => List.IndexOf(page);
		public void Remove(XtraTabPage page) => List.Remove(page);
		protected override void OnInsertComplete(int index, object value) { ((XtraTabPage)value)._Owner = _Owner; _Owner.SyncPages(); }
		protected override void OnRemoveComplete(int index, object value) { ((XtraTabPage)value)._Owner = null; _Owner.SyncPages(); }
		protected override void OnClearComplete() => _Owner.SyncPages();
	}

	public class XtraTabControl : TabControl, ISupportInitialize
	{
		XtraTabPage _LastPage, _PendingPage;
		DefaultBoolean _ShowTabHeader = DefaultBoolean.Default;
		bool _Syncing;

		public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }

		public new XtraTabPageCollection TabPages { get; }
		public event TabPageChangedEventHandler SelectedPageChanged;

		public XtraTabPage SelectedTabPage
		{
			get => SelectedTab as XtraTabPage;
			set
			{
				if (value != null && value.PageVisible && value.Parent == this) SelectedTab = value;
				else _PendingPage = value; // selected once it is added and shown
			}
		}

		/// <summary>Index of the selected page in TabPages (hidden pages counted).</summary>
		public int SelectedTabPageIndex
		{
			get => SelectedTabPage == null ? -1 : TabPages.IndexOf(SelectedTabPage);
			set { if (value >= 0 && value < TabPages.Count) SelectedTabPage = TabPages[value]; }
		}

		/// <summary>False hides the headers: the pages then fill the whole control.</summary>
		public DefaultBoolean ShowTabHeader
		{
			get => _ShowTabHeader;
			set
			{
				_ShowTabHeader = value;
				foreach (TabPage p in base.TabPages)
					p.Bounds = DisplayRectangle;
				Invalidate();
			}
		}

		public override Rectangle DisplayRectangle => _ShowTabHeader == DefaultBoolean.False ? ClientRectangle : base.DisplayRectangle;

		/// <summary>Brings a page's header into view. The Windows Forms tab strip scrolls to the selected header by itself, so only a shown, selected page needs nothing more.</summary>
		public void MakePageVisible(XtraTabPage page)
		{
			if (page != null && page.PageVisible && page.Parent == this && SelectedTabPage == null)
				SelectedTabPage = page;
		}

		/// <summary>Puts the shown pages into the Windows Forms page list in TabPages order.</summary>
		internal void SyncPages()
		{
			if (_Syncing) return;
			_Syncing = true;
			XtraTabPage selected = SelectedTabPage;
			SuspendLayout();
			int pos = 0;
			foreach (XtraTabPage p in TabPages)
			{
				int cur = base.TabPages.IndexOf(p);
				if (!p.PageVisible)
				{
					if (cur >= 0) base.TabPages.Remove(p);
					continue;
				}
				if (cur != pos)
				{
					if (cur >= 0) base.TabPages.Remove(p);
					base.TabPages.Insert(pos, p);
				}
				pos++;
			}
			for (int i = base.TabPages.Count - 1; i >= 0; i--)
				if (!(base.TabPages[i] is XtraTabPage x) || TabPages.IndexOf(x) < 0)
					base.TabPages.RemoveAt(i);
			ResumeLayout();
			_Syncing = false;
			if (_PendingPage != null && _PendingPage.PageVisible && _PendingPage.Parent == this)
			{
				selected = _PendingPage;
				_PendingPage = null;
			}
			if (selected != null && selected.PageVisible)
				SelectedTab = selected;
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			if (_Syncing) return;
			base.OnSelectedIndexChanged(e);
			XtraTabPage page = SelectedTabPage;
			if (page == _LastPage) return;
			XtraTabPage prev = _LastPage;
			_LastPage = page;
			SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prev, page));
		}

		public void BeginInit() { }
		public void EndInit() { }
	}
}
