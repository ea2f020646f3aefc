// Replacement for DevExpress.XtraVerticalGrid (not served by any registry) over the Windows Forms DataGridView: a transposed grid with one row per field and one column per record of its DataSource.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraVerticalGrid.Events;
using DevExpress.XtraVerticalGrid.Rows;

namespace DevExpress.XtraVerticalGrid
{
	/// <summary>
	/// Shows each object of DataSource as a column and each of its Rows (field and caption) as a
	/// row; category rows show as caption-only rows above their child rows.
	/// </summary>
	public class VGridControl : DataGridView
	{
		object _DataSource;
		readonly List<BaseRow> _Shown = new List<BaseRow>();

		public VGridControl()
		{
			Rows = new VGridRows(this);
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			ReadOnly = true;
			ColumnHeadersVisible = false;
			RowHeadersWidth = 160;
			RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
		}

		public new VGridRows Rows { get; }
		public event GetCustomRowCellStyleEventHandler RecordCellStyle;

		public new object DataSource
		{
			get => _DataSource;
			set { _DataSource = value; Build(); }
		}

		/// <summary>The records shown (a DataTable gives its default view).</summary>
		internal IList Records => _DataSource == null ? null : ListBindingHelper.GetList(_DataSource) as IList;

		/// <summary>Rebuilds the display from the rows and the data source.</summary>
		public void RefreshDataSource() => Build();

		internal void Build()
		{
			base.Rows.Clear();
			Columns.Clear();
			_Shown.Clear();
			IList records = Records;
			int n = records?.Count ?? 0;
			for (int c = 0; c < n; c++)
				Columns.Add(new DataGridViewTextBoxColumn { Width = 100, SortMode = DataGridViewColumnSortMode.NotSortable });
			if (Columns.Count == 0) return;
			AddRows(Rows, records);
		}

		void AddRows(VGridRows rows, IList records)
		{
			foreach (BaseRow r in rows)
			{
				if (!r.Visible) continue;
				int i = base.Rows.Add();
				DataGridViewRow gr = base.Rows[i];
				gr.HeaderCell.Value = string.IsNullOrEmpty(r.Properties.Caption) ? r.Properties.FieldName : r.Properties.Caption;
				_Shown.Add(r);
				if (!(r is CategoryRow))
					for (int c = 0; c < records.Count; c++)
						gr.Cells[c].Value = r.Properties.Format.GetDisplayText(FieldValue(records[c], r.Properties.FieldName));
				else
					gr.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
				AddRows(r.ChildRows, records);
			}
		}

		/// <summary>Reads a field (dotted names go through nested objects) of a record.</summary>
		static object FieldValue(object record, string fieldName)
		{
			object o = record;
			foreach (string part in (fieldName ?? "").Split('.'))
			{
				if (o == null || part == "") return null;
				PropertyDescriptor pd = TypeDescriptor.GetProperties(o).Find(part, false);
				if (pd == null) return null;
				o = pd.GetValue(o);
			}
			return o;
		}

		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			base.OnCellFormatting(e);
			if (RecordCellStyle == null || e.RowIndex < 0 || e.RowIndex >= _Shown.Count || e.ColumnIndex < 0) return;
			var args = new GetCustomRowCellStyleEventArgs(_Shown[e.RowIndex], e.ColumnIndex);
			RecordCellStyle(this, args);
			if (args.Appearance.Options.UseBackColor) e.CellStyle.BackColor = args.Appearance.BackColor;
			if (args.Appearance.Options.UseForeColor) e.CellStyle.ForeColor = args.Appearance.ForeColor;
			if (args.Appearance.Options.UseFont && args.Appearance.Font != null) e.CellStyle.Font = args.Appearance.Font;
		}
	}
}

namespace DevExpress.XtraVerticalGrid.Rows
{
	public class RowProperties
	{
		public string FieldName { get; set; } = "";
		public string Caption { get; set; } = "";
		public FormatInfo Format { get; } = new FormatInfo();
	}

	/// <summary>A row of a vertical grid; Index is its position among its parent's rows.</summary>
	public class BaseRow : Component
	{
		public BaseRow() { ChildRows = new VGridRows(null); }
		public string Name { get; set; }
		public RowProperties Properties { get; } = new RowProperties();
		public VGridRows ChildRows { get; }
		public bool Visible { get; set; } = true;
		public VGridRows Owner { get; internal set; }
		public int Index => Owner?.IndexOf(this) ?? -1;
	}

	public class EditorRow : BaseRow
	{
		public EditorRow() { }
		public EditorRow(string fieldName) { Properties.FieldName = fieldName; }
	}

	public class CategoryRow : BaseRow
	{
		public CategoryRow() { }
		public CategoryRow(string caption) { Properties.Caption = caption; }
	}

	public class VGridRows : Collection<BaseRow>
	{
		readonly VGridControl _Grid;
		public VGridRows(VGridControl grid) { _Grid = grid; }
		public void AddRange(BaseRow[] rows) { foreach (var r in rows) Add(r); }
		protected override void InsertItem(int index, BaseRow item) { base.InsertItem(index, item); item.Owner = this; if (_Grid?.DataSource != null) _Grid.Build(); }
		protected override void RemoveItem(int index) { this[index].Owner = null; base.RemoveItem(index); }
	}
}

namespace DevExpress.XtraVerticalGrid.Events
{
	public class GetCustomRowCellStyleEventArgs : EventArgs
	{
		public GetCustomRowCellStyleEventArgs(BaseRow row, int recordIndex) { Row = row; RecordIndex = recordIndex; }
		public BaseRow Row { get; }
		/// <summary>Index of the record (column) in the data source.</summary>
		public int RecordIndex { get; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public delegate void GetCustomRowCellStyleEventHandler(object sender, GetCustomRowCellStyleEventArgs e);
}
