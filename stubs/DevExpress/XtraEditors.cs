// Replacement for DevExpress.XtraEditors (not served by any registry) over Windows Forms: forms, message box, labels, buttons, panels and value editors built on the matching Windows Forms controls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	[Flags]
	public enum ShowNullValuePromptOptions { Default = 0, NoPrompt = 1, EditorFocused = 2, EditorReadOnly = 4, EmptyValue = 8 }
	public enum ShowTabs { All, RGBModel, HSBModel }

	/// <summary>An editor whose value can be read and written as an object (used by bar items and grids).</summary>
	internal interface IEditValue
	{
		object EditValue { get; set; }
	}

	public class FormIconOptions
	{
		readonly Form _Form;
		public FormIconOptions(Form form) { _Form = form; }
		public Icon Icon { get => _Form.Icon; set { if (value != null) _Form.Icon = value; } }
	}

	public class XtraForm : Form
	{
		public XtraForm() { IconOptions = new FormIconOptions(this); }
		public FormIconOptions IconOptions { get; }
	}

	/// <summary>
	/// Every overload goes straight to the Windows Forms MessageBox, so the box looks like a plain
	/// system dialog rather than a DevExpress skinned one.
	/// </summary>
	public static class XtraMessageBox
	{
		public static DialogResult Show(string text) => MessageBox.Show(text);
		public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);
		public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, text, caption, buttons, icon);
	}

	public class LabelControl : Label
	{
		public LabelControl() { AutoSize = true; }
	}

	public class SimpleButtonImageOptions
	{
		readonly ButtonBase _Button;
		public SimpleButtonImageOptions(ButtonBase button) { _Button = button; }
		public Image Image { get => _Button.Image; set { _Button.Image = value; _Button.ImageAlign = ContentAlignment.MiddleLeft; _Button.TextImageRelation = TextImageRelation.ImageBeforeText; } }
	}

	public class SimpleButton : Button
	{
		public SimpleButton() { ImageOptions = new SimpleButtonImageOptions(this); }
		public SimpleButtonImageOptions ImageOptions { get; }
	}

	/// <summary>A button whose arrow part on the right opens its DropDownControl (a PopupMenu); the rest raises Click.</summary>
	public class DropDownButton : SimpleButton
	{
		const int ArrowWidth = 16;
		public DropDownButton() { Padding = new Padding(0, 0, ArrowWidth, 0); }
		public object DropDownControl { get; set; }
		public object MenuManager { get; set; }

		protected override void OnClick(EventArgs e)
		{
			Point p = PointToClient(Cursor.Position);
			if (DropDownControl is XtraBars.PopupMenu menu && p.X >= Width - ArrowWidth)
				menu.ShowPopup(PointToScreen(new Point(0, Height)));
			else
				base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int x = Width - ArrowWidth / 2 - 4, y = Height / 2 - 2;
			using (var b = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
				e.Graphics.FillPolygon(b, new[] { new Point(x, y), new Point(x + 8, y), new Point(x + 4, y + 4) });
		}
	}

	public class PanelControl : Panel, ISupportInitialize
	{
		public PanelControl() { BorderStyle = BorderStyle.FixedSingle; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class GroupControl : GroupBox, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class ListBoxControl : ListBox, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>A one-line text editor; its EditValue is the text.</summary>
	public class TextEdit : TextBox, IEditValue
	{
		public TextEdit() : this(new RepositoryItemTextEdit()) { }
		public TextEdit(RepositoryItemTextEdit properties)
		{
			Properties = properties;
			properties.PropertiesChanged += (s, e) => ApplyProperties();
		}
		public RepositoryItemTextEdit Properties { get; }
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }
		/// <summary>
		/// Setting EditValue stores the value's text, so reading it back always gives a string, or
		/// "" for null. For example, setting 5 reads back as "5". DevExpress keeps the assigned
		/// object until the user edits the text.
		/// </summary>
		public object EditValue { get => Text; set => Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture); }
		void ApplyProperties() => Properties.Appearance.ApplyTo(this);
		/// <summary>
		/// Only EditValueChanged is raised. None of the editors here raises the cancelable
		/// EditValueChanging, so handlers attached to it through Properties never run for these
		/// editors, unlike DevExpress editors, which ask it before each change.
		/// </summary>
		protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Properties.RaiseEditValueChanged(this); }
	}

	/// <summary>A multi-line text editor.</summary>
	public class MemoEdit : TextEdit
	{
		public MemoEdit() { Multiline = true; ScrollBars = ScrollBars.Vertical; WordWrap = true; }
	}

	/// <summary>A number editor with spin buttons; Value is limited to MinValue..MaxValue unless both are 0 and shown with DisplayFormat.</summary>
	public class SpinEdit : NumericUpDown, IEditValue
	{
		public SpinEdit() : this(new RepositoryItemSpinEdit()) { }
		public SpinEdit(RepositoryItemSpinEdit properties)
		{
			Properties = properties;
			Minimum = decimal.MinValue;
			Maximum = decimal.MaxValue;
			DecimalPlaces = 2;
			TextAlign = HorizontalAlignment.Right;
			// Mono docks the text box (Fill) before the buttons (Right), so they cover its right end; docked after them, it ends where they start.
			Controls[0].SendToBack();
			properties.PropertiesChanged += (s, e) => ApplyProperties();
		}
		public RepositoryItemSpinEdit Properties { get; }
		public object MenuManager { get; set; }
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }

		public new decimal Value { get => base.Value; set => base.Value = Math.Min(Math.Max(value, Minimum), Maximum); }
		public object EditValue { get => Value; set => Value = value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value); }

		void ApplyProperties()
		{
			bool limited = Properties.MinValue != 0 || Properties.MaxValue != 0;
			decimal v = base.Value;
			Minimum = limited ? Properties.MinValue : decimal.MinValue;
			Maximum = limited ? Properties.MaxValue : decimal.MaxValue;
			Increment = Properties.Increment;
			DecimalPlaces = Math.Max(2, (decimal.GetBits(Properties.Increment)[3] >> 16) & 0xFF);
			Value = v;
			Properties.Appearance.ApplyTo(this);
			UpdateEditText();
		}

		/// <summary>Shows the value through DisplayFormat (e.g. "p0" shows 0.25 as 25 %).</summary>
		protected override void UpdateEditText()
		{
			string fmt = Properties?.DisplayFormat.FormatString;
			if (string.IsNullOrEmpty(fmt))
				base.UpdateEditText();
			else
				Text = base.Value.ToString(fmt, CultureInfo.CurrentCulture);
		}

		/// <summary>Reads typed text back, undoing a percent format.</summary>
		protected override void ValidateEditText()
		{
			string fmt = Properties?.DisplayFormat.FormatString ?? "";
			string t = Text.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "").Trim();
			if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal v))
			{
				if (fmt.StartsWith("p", StringComparison.OrdinalIgnoreCase))
					v /= 100;
				Value = v;
			}
			UserEdit = false;
			UpdateEditText();
		}

		protected override void OnValueChanged(EventArgs e) { base.OnValueChanged(e); Properties.RaiseEditValueChanged(this); }
	}

	/// <summary>A check box; its EditValue is the checked state (null when indeterminate).</summary>
	public class CheckEdit : CheckBox, IEditValue
	{
		public CheckEdit() : this(new RepositoryItemCheckEdit()) { }
		public CheckEdit(RepositoryItemCheckEdit properties)
		{
			Properties = properties;
			AutoSize = true;
			properties.PropertiesChanged += (s, e) => { if (Properties.Caption != "") Text = Properties.Caption; Properties.Appearance.ApplyTo(this); };
		}
		public RepositoryItemCheckEdit Properties { get; }
		public object MenuManager { get; set; }
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }
		public object EditValue
		{
			get => CheckState == CheckState.Indeterminate ? null : (object)Checked;
			set => CheckState = value == null || value == DBNull.Value ? CheckState.Indeterminate : Convert.ToBoolean(value) ? CheckState.Checked : CheckState.Unchecked;
		}
		object _LastValue = false;

		/// <summary>Raises EditValueChanged once per change (some runtimes report Checked and CheckState separately).</summary>
		void ValueMayHaveChanged()
		{
			if (Equals(EditValue, _LastValue)) return;
			_LastValue = EditValue;
			Properties.RaiseEditValueChanged(this);
		}

		protected override void OnCheckedChanged(EventArgs e) { base.OnCheckedChanged(e); ValueMayHaveChanged(); }
		protected override void OnCheckStateChanged(EventArgs e) { base.OnCheckStateChanged(e); ValueMayHaveChanged(); }
	}

	/// <summary>A drop-down list over Properties.Items; DisableTextEditor makes it pick-only.</summary>
	public class ComboBoxEdit : ComboBox, IEditValue
	{
		public ComboBoxEdit() : this(new RepositoryItemComboBox()) { }
		public ComboBoxEdit(RepositoryItemComboBox properties)
		{
			Properties = properties;
			properties.Items.Changed += (s, e) => SyncItems();
			properties.PropertiesChanged += (s, e) => { DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; Properties.Appearance.ApplyTo(this); };
			SyncItems();
		}
		public RepositoryItemComboBox Properties { get; }
		public object MenuManager { get; set; }
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }

		public object EditValue
		{
			get => SelectedItem ?? (string.IsNullOrEmpty(Text) ? null : Text);
			set
			{
				int i = value == null ? -1 : Items.IndexOf(value);
				SelectedIndex = i;
				if (i < 0 && DropDownStyle != ComboBoxStyle.DropDownList)
					Text = value?.ToString() ?? "";
			}
		}

		void SyncItems()
		{
			object sel = SelectedItem;
			BeginUpdate();
			Items.Clear();
			foreach (object o in Properties.Items)
				Items.Add(o ?? "");
			EndUpdate();
			if (sel != null && Items.Contains(sel))
				SelectedItem = sel;
		}

		protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); Properties.RaiseEditValueChanged(this); }
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (DropDownStyle != ComboBoxStyle.DropDownList && SelectedIndex < 0)
				Properties.RaiseEditValueChanged(this);
		}
	}

	/// <summary>Radio buttons for Properties.Items laid out in Properties.Columns columns; EditValue is the chosen item's Value.</summary>
	public class RadioGroup : Panel, IEditValue
	{
		int _SelectedIndex = -1;
		bool _Building;
		/// <summary>An EditValue no item holds yet (set before the items are added); it is selected once an item holds it.</summary>
		object _PendingValue;

		public RadioGroup() : this(new RepositoryItemRadioGroup()) { }
		public RadioGroup(RepositoryItemRadioGroup properties)
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			Properties = properties;
			properties.PropertiesChanged += (s, e) => Build();
		}
		public RepositoryItemRadioGroup Properties { get; }
		public object MenuManager { get; set; }
		public event EventHandler SelectedIndexChanged;
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }

		public int SelectedIndex
		{
			get => _SelectedIndex;
			set
			{
				if (value < -1 || value >= Properties.Items.Count) value = -1;
				_PendingValue = null;
				if (value == _SelectedIndex) return;
				_SelectedIndex = value;
				_Building = true;
				for (int i = 0; i < Controls.Count; i++)
					((RadioButton)Controls[i]).Checked = i == value;
				_Building = false;
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
				Properties.RaiseEditValueChanged(this);
			}
		}

		public object EditValue
		{
			get => _SelectedIndex >= 0 ? Properties.Items[_SelectedIndex].Value : null;
			set
			{
				int idx = -1;
				for (int i = 0; i < Properties.Items.Count; i++)
					if (Equals(Properties.Items[i].Value, value)) { idx = i; break; }
				SelectedIndex = idx;
				if (idx < 0) _PendingValue = value;
			}
		}

		void Build()
		{
			Properties.Appearance.ApplyTo(this);
			if (_SelectedIndex < 0 && _PendingValue != null)
				EditValue = _PendingValue;
			if (Controls.Count == Properties.Items.Count)
			{
				for (int i = 0; i < Controls.Count; i++)
					Controls[i].Text = Properties.Items[i].Description;
				LayoutButtons();
				return;
			}
			_Building = true;
			SuspendLayout();
			Controls.Clear();
			for (int i = 0; i < Properties.Items.Count; i++)
			{
				int index = i;
				var rb = new RadioButton { Text = Properties.Items[i].Description, Checked = i == _SelectedIndex, AutoSize = false, BackColor = Color.Transparent };
				rb.CheckedChanged += (s, e) => { if (!_Building && rb.Checked) SelectedIndex = index; };
				Controls.Add(rb);
			}
			if (_SelectedIndex >= Properties.Items.Count)
				_SelectedIndex = -1;
			LayoutButtons();
			ResumeLayout();
			_Building = false;
		}

		void LayoutButtons()
		{
			int n = Controls.Count;
			if (n == 0) return;
			int cols = Properties.Columns <= 0 ? n : Math.Min(Properties.Columns, n);
			int rows = (n + cols - 1) / cols;
			Rectangle r = ClientRectangle;
			int w = Math.Max(1, r.Width / cols), h = Math.Max(1, r.Height / rows);
			for (int i = 0; i < n; i++)
				Controls[i].Bounds = new Rectangle(r.Left + (i % cols) * w + 2, r.Top + (i / cols) * h, w - 2, h);
		}

		protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutButtons(); }
	}

	/// <summary>
	/// A colour editor: a swatch button whose drop-down offers the automatic (default) colour and
	/// the colour dialog. Its EditValue is the colour.
	/// </summary>
	public class ColorEdit : Button, IEditValue
	{
		Color _Color = Color.Empty;

		public ColorEdit() : this(new RepositoryItemColorEdit()) { }
		public ColorEdit(RepositoryItemColorEdit properties)
		{
			Properties = properties;
			UseVisualStyleBackColor = false;
			FlatStyle = FlatStyle.Flat;
		}
		public RepositoryItemColorEdit Properties { get; }
		public event EventHandler EditValueChanged { add => Properties.EditValueChanged += value; remove => Properties.EditValueChanged -= value; }

		public Color Color
		{
			get => _Color;
			set
			{
				if (value == _Color) return;
				_Color = value;
				BackColor = value.IsEmpty ? SystemColors.Window : Color.FromArgb(255, value);
				Properties.RaiseEditValueChanged(this);
			}
		}

		public object EditValue { get => _Color; set => Color = value is Color c ? c : Color.Empty; }

		/// <summary>
		/// The drop-down is a context menu with only two entries: the automatic colour and the
		/// Windows colour dialog. DevExpress shows a popup with colour palettes instead.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			var menu = new ContextMenuStrip();
			menu.Items.Add(Properties.AutomaticColorButtonCaption, null, (s, a) => Color = Properties.AutomaticColor);
			menu.Items.Add("...", null, (s, a) =>
			{
				using (var dlg = new ColorDialog { Color = _Color, FullOpen = true })
					if (dlg.ShowDialog(FindForm()) == DialogResult.OK)
						Color = Properties.ColorDialogOptions.AllowTransparency ? dlg.Color : Color.FromArgb(255, dlg.Color);
			});
			menu.Closed += (s, a) => BeginInvoke(new Action(menu.Dispose));
			menu.Show(this, new Point(0, Height));
		}
	}

	public class ColorPickEdit : ColorEdit
	{
		public ColorPickEdit() : this(new RepositoryItemColorPickEdit()) { }
		public ColorPickEdit(RepositoryItemColorPickEdit properties) : base(properties) { }
		public new RepositoryItemColorPickEdit Properties => (RepositoryItemColorPickEdit)base.Properties;
	}
}
