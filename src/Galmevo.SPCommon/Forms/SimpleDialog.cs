// Galmevo.SPCommon: the plain dialog layout the small input dialogs share (labelled fields in rows, OK and Cancel).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>
	/// A fixed dialog of labelled rows with OK and Cancel at the bottom. Numbers are edited in
	/// display units and read back in internal units through UnitsMgr.
	/// </summary>
	public class SimpleDialog : XtraForm
	{
		private readonly TableLayoutPanel _Table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
		protected readonly SimpleButton _OK = new SimpleButton { Text = "OK" };
		protected readonly SimpleButton _Cancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
		private readonly FlowLayoutPanel _Buttons;

		public SimpleDialog() : this("") { }

		public SimpleDialog(string caption)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			_Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			_Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			_Buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(8) };
			_Buttons.Controls.Add(_Cancel);
			_Buttons.Controls.Add(_OK);
			Controls.Add(_Table);
			Controls.Add(_Buttons);
			AcceptButton = _OK;
			CancelButton = _Cancel;
			_OK.Click += (s, e) =>
			{
				// The dialog closes only on accepted entries: under Mono a DialogResult once set closes it.
				string message = Check();
				if (message == null)
					DialogResult = DialogResult.OK;
				else
					XtraMessageBox.Show(this, message, Text);
			};
		}

		/// <summary>Sizes the window to its rows and buttons.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Size rows = _Table.PreferredSize, buttons = _Buttons.PreferredSize;
			ClientSize = new Size(Math.Max(rows.Width, buttons.Width), rows.Height + buttons.Height);
		}

		/// <summary>Null when the entries may be accepted, else the message to show (the dialog then stays open).</summary>
		protected virtual string Check()
		{
			return null;
		}

		/// <summary>Adds a row: the label (none when null) and the control.</summary>
		protected T AddRow<T>(string label, T control) where T : Control
		{
			int row = _Table.RowCount++;
			_Table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			if (label == null)
			{
				_Table.Controls.Add(control, 0, row);
				_Table.SetColumnSpan(control, 2);
			}
			else
			{
				_Table.Controls.Add(new LabelControl { Text = label, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) }, 0, row);
				_Table.Controls.Add(control, 1, row);
			}
			if (control.Width < 160 && !(control is CheckBox))
				control.Width = 160;
			return control;
		}

		/// <summary>A number field holding an internal value shown in the display units of the type.</summary>
		protected SpinEdit AddNumber(string label, double value, UnitType type, int decimals)
		{
			string unit = UnitsMgr.UnitStr(type);
			SpinEdit edit = AddRow(unit.Length > 0 ? label + " (" + unit + ")" : label, new SpinEdit());
			edit.DecimalPlaces = decimals;
			edit.Value = (decimal)UnitsMgr.Convert(value, type);
			edit.Tag = type;
			return edit;
		}

		/// <summary>The internal value of a field made by AddNumber.</summary>
		protected static double ValueOf(SpinEdit edit)
		{
			return UnitsMgr.ConvertExternal((double)edit.Value, edit.Tag is UnitType ? (UnitType)edit.Tag : UnitType.NONE);
		}

		protected CheckEdit AddCheck(string text, bool value)
		{
			return AddRow(null, new CheckEdit { Text = text, Checked = value });
		}

		protected ComboBoxEdit AddCombo(string label, object[] items, int selected)
		{
			ComboBoxEdit combo = AddRow(label, new ComboBoxEdit { DropDownStyle = ComboBoxStyle.DropDownList });
			combo.Items.AddRange(items);
			if (items.Length > 0)
				combo.SelectedIndex = Math.Max(0, Math.Min(selected, items.Length - 1));
			return combo;
		}

		/// <summary>A choice of a layer of the manager (of one group when given), with the default selected.</summary>
		protected ComboBoxEdit AddLayerCombo(string label, BaseLayerManager manager, ILayerGroup group, ILayer defaultLayer)
		{
			ComboBoxEdit combo = AddRow(label, new ComboBoxEdit { DropDownStyle = ComboBoxStyle.DropDownList });
			foreach (ILayer layer in group != null ? group.Layers : manager.Layers())
				combo.Items.Add(layer);
			if (defaultLayer != null && !combo.Items.Contains(defaultLayer))
				combo.Items.Insert(0, defaultLayer);
			combo.SelectedItem = defaultLayer;
			if (combo.SelectedIndex < 0 && combo.Items.Count > 0)
				combo.SelectedIndex = 0;
			return combo;
		}

		/// <summary>Shows the dialog modally; true when closed with OK.</summary>
		public bool ShowOK(IWin32Window owner)
		{
			return ShowDialog(owner) == DialogResult.OK;
		}
	}
}
