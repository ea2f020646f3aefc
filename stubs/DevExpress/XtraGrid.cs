// Replacement for DevExpress.XtraGrid (not served by any registry) over the Windows Forms DataGridView: a grid control showing its DataSource through a GridView's columns, with the display-text and row-style events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
	/// <summary>
	/// Shows DataSource in a DataGridView with the columns of its MainView (or, when the view has
	/// none, one column per public property of the listed objects).
	/// </summary>
	public class GridControl : DataGridView
	{
		GridView _MainView;
		bool _Building;

		public GridControl()
		{
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		}

		public GridView MainView
		{
			get => _MainView;
			set { _MainView = value; if (value != null) value.GridControl = this; BuildColumns(); }
		}

		public List<BaseView> ViewCollection { get; } = new List<BaseView>();

		public new object DataSource
		{
			get => base.DataSource;
			set { base.DataSource = value; BuildColumns(); }
		}

		/// <summary>Re-reads the data source (after items were added to or removed from a plain list).</summary>
		public void RefreshDataSource()
		{
			object ds = base.DataSource;
			base.DataSource = null;
			base.DataSource = ds;
			Invalidate();
		}

		/// <summary>The list behind DataSource (a DataTable gives its default view).</summary>
		internal IList BoundList => base.DataSource == null ? null : ListBindingHelper.GetList(base.DataSource, DataMember) as IList;

		/// <summary>Makes the grid's columns from the view's visible columns, in VisibleIndex order.</summary>
		internal void BuildColumns()
		{
			if (_Building || _MainView == null) return;
			_Building = true;
			try
			{
				if (_MainView.Columns.Count == 0 && base.DataSource != null)
				{
					int i = 0;
					foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(base.DataSource, DataMember, null))
						if (pd.IsBrowsable)
							_MainView.Columns.Add(new GridColumn { FieldName = pd.Name, Caption = pd.DisplayName, VisibleIndex = i++ });
				}
				Columns.Clear();
				foreach (GridColumn gc in _MainView.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
				{
					DataGridViewColumn col;
					switch (gc.ColumnEdit)
					{
						case RepositoryItemCheckEdit _:
							col = new DataGridViewCheckBoxColumn();
							break;
						case RepositoryItemLookUpEditBase lu:
							col = new DataGridViewComboBoxColumn { DataSource = lu.DataSource, DisplayMember = lu.DisplayMember, ValueMember = lu.ValueMember, DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
							break;
						case RepositoryItemComboBox cb:
							var cc = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
							foreach (object o in cb.Items) cc.Items.Add(o);
							col = cc;
							break;
						default:
							col = new DataGridViewTextBoxColumn();
							break;
					}
					col.DataPropertyName = gc.FieldName;
					col.HeaderText = string.IsNullOrEmpty(gc.Caption) ? gc.FieldName : gc.Caption;
					col.Name = string.IsNullOrEmpty(gc.Name) ? gc.FieldName : gc.Name;
					col.Tag = gc;
					if (gc.Width > 0) col.FillWeight = gc.Width;
					Columns.Add(col);
				}
			}
			finally { _Building = false; }
		}

		/// <summary>Runs the view's RowStyle and CustomColumnDisplayText for each cell shown.</summary>
		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			base.OnCellFormatting(e);
			if (_MainView == null || e.RowIndex < 0 || e.ColumnIndex < 0) return;
			var rs = new RowStyleEventArgs(e.RowIndex);
			_MainView.RaiseRowStyle(rs);
			if (rs.Appearance.Options.UseBackColor) e.CellStyle.BackColor = rs.Appearance.BackColor;
			if (rs.Appearance.Options.UseForeColor) e.CellStyle.ForeColor = rs.Appearance.ForeColor;
			if (rs.Appearance.Options.UseFont && rs.Appearance.Font != null) e.CellStyle.Font = rs.Appearance.Font;
			if (!(Columns[e.ColumnIndex].Tag is GridColumn gc) || Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn || Columns[e.ColumnIndex] is DataGridViewComboBoxColumn) return;
			string text = gc.DisplayFormat.GetDisplayText(e.Value);
			var dt = new CustomColumnDisplayTextEventArgs(gc, e.Value, text, _MainView.GetDataSourceRowIndex(e.RowIndex));
			_MainView.RaiseCustomColumnDisplayText(dt);
			e.Value = dt.DisplayText;
			e.FormattingApplied = true;
		}

		protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
		{
			e.ThrowException = false;
			base.OnDataError(false, e);
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	/// <summary>A view of a GridControl's data.</summary>
	public class BaseView : Component, ISupportInitialize
	{
		public GridControl GridControl { get; set; }
		public string Name { get; set; }
		public void BeginInit() { }
		public void EndInit() { GridControl?.BuildColumns(); }
	}

	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText, int listSourceRowIndex)
		{
			Column = column; Value = value; DisplayText = displayText; ListSourceRowIndex = listSourceRowIndex;
		}
		public GridColumn Column { get; }
		public object Value { get; }
		public string DisplayText { get; set; }
		/// <summary>Index of the row's object in the data source.</summary>
		public int ListSourceRowIndex { get; }
	}

	public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
	public class RowStyleEventArgs : EventArgs
	{
		public RowStyleEventArgs(int rowHandle) { RowHandle = rowHandle; }
		/// <summary>The row's position in the grid.</summary>
		public int RowHandle { get; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

	/// <summary>The columns and events through which a GridControl shows its rows.</summary>
	public class GridView : BaseView
	{
		public GridView() { Columns = new GridColumnCollection(this); }
		public GridView(IContainer container) : this() { container?.Add(this); }
		public GridColumnCollection Columns { get; }
		public event RowStyleEventHandler RowStyle;
		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

		internal void RaiseRowStyle(RowStyleEventArgs e) => RowStyle?.Invoke(this, e);
		internal void RaiseCustomColumnDisplayText(CustomColumnDisplayTextEventArgs e) => CustomColumnDisplayText?.Invoke(this, e);

		/// <summary>Index in the data source of the object shown in grid row rowHandle (-1 if none).</summary>
		public int GetDataSourceRowIndex(int rowHandle)
		{
			if (GridControl == null || rowHandle < 0 || rowHandle >= GridControl.Rows.Count) return -1;
			object item = GridControl.Rows[rowHandle].DataBoundItem;
			IList list = GridControl.BoundList;
			return item == null || list == null ? -1 : list.IndexOf(item);
		}
	}
}

namespace DevExpress.XtraGrid.Columns
{
	/// <summary>A column of a GridView: the field shown, its caption, position and editor.</summary>
	public class GridColumn : Component
	{
		string _FieldName = "", _Caption = "";
		int _VisibleIndex = -1, _Width;
		RepositoryItem _ColumnEdit;

		public GridView View { get; internal set; }
		public string Name { get; set; }
		public FormatInfo DisplayFormat { get; } = new FormatInfo();
		public string FieldName { get => _FieldName; set { _FieldName = value ?? ""; Changed(); } }
		public string Caption { get => _Caption; set { _Caption = value ?? ""; Changed(); } }
		public int Width { get => _Width; set { _Width = value; Changed(); } }
		public RepositoryItem ColumnEdit { get => _ColumnEdit; set { _ColumnEdit = value; Changed(); } }
		/// <summary>Position among the shown columns; -1 hides the column.</summary>
		public int VisibleIndex { get => _VisibleIndex; set { _VisibleIndex = value < 0 ? -1 : value; Changed(); } }
		public bool Visible
		{
			get => _VisibleIndex >= 0;
			set { if (value != Visible) VisibleIndex = value ? (View?.Columns.Count(c => c.Visible) ?? 0) : -1; }
		}

		void Changed() => View?.GridControl?.BuildColumns();
	}

	public class GridColumnCollection : Collection<GridColumn>
	{
		readonly GridView _View;
		public GridColumnCollection(GridView view) { _View = view; }
		public void AddRange(GridColumn[] columns) { foreach (var c in columns) Add(c); }
		public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
		protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); item.View = _View; _View.GridControl?.BuildColumns(); }
		protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); _View.GridControl?.BuildColumns(); }
	}
}
