// Replacement for DevExpress.XtraEditors.Controls and DevExpress.XtraEditors.Repository (not served by any registry) over Windows Forms: editor settings and the item lists they share with their controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Combo, SpinUp, SpinDown, SpinRight, SpinLeft, Plus, Minus, Delete, OK, Clear, Search, DropDown }
	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
	public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

	/// <summary>A button drawn at the side of a text editor (drop-down arrow, spin arrows, ellipsis...).</summary>
	public class EditorButton
	{
		public EditorButton() { }
		public EditorButton(ButtonPredefines kind) { Kind = kind; }
		public ButtonPredefines Kind { get; set; } = ButtonPredefines.Combo;
	}

	public class EditorButtonCollection : List<EditorButton>
	{
	}

	public class RadioGroupItem
	{
		public RadioGroupItem() { }
		public RadioGroupItem(object value, string description) { Value = value; Description = description; }
		public object Value { get; set; }
		public string Description { get; set; }
		public override string ToString() => Description;
	}

	/// <summary>A list that tells its owner control when it changes.</summary>
	public class NotifyingCollection<T> : Collection<T>
	{
		public event EventHandler Changed;
		public void AddRange(IEnumerable<T> items) { foreach (T i in items) Add(i); }
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
		protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
	}

	public class RadioGroupItemCollection : NotifyingCollection<RadioGroupItem>
	{
	}

	public class ComboBoxItemCollection : NotifyingCollection<object>
	{
	}

	public class ChangingEventArgs : CancelEventArgs
	{
		public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
		public object OldValue { get; }
		public object NewValue { get; set; }
	}

	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>
	/// The settings of an editor. A standalone editor owns one; editors made for bar items and
	/// grid cells share the item they were made from, and its EditValueChanged/EditValueChanging
	/// handlers receive the editor as sender.
	/// </summary>
	public class RepositoryItem : Component, ISupportInitialize
	{
		public string Name { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public BorderStyles BorderStyle { get; set; }
		public FormatInfo DisplayFormat { get; } = new FormatInfo();
		public FormatInfo EditFormat { get; } = new FormatInfo();
		public ShowNullValuePromptOptions ShowNullValuePrompt { get; set; }
		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		/// <summary>Raised when a setting that changes how the editor looks or limits its value is set.</summary>
		public event EventHandler PropertiesChanged;

		public RepositoryItem() { Appearance.Changed += (s, e) => OnPropertiesChanged(); }

		protected void OnPropertiesChanged() => PropertiesChanged?.Invoke(this, EventArgs.Empty);

		/// <summary>While above 0, values are being set from code and the events stay quiet.</summary>
		internal int EventLock;

		public void RaiseEditValueChanged(object editor) { if (EventLock == 0) EditValueChanged?.Invoke(editor, EventArgs.Empty); }

		/// <summary>Asks the handlers about a new value; returns false if one cancels it.</summary>
		public bool RaiseEditValueChanging(object editor, object oldValue, object newValue)
		{
			if (EditValueChanging == null || EventLock > 0)
				return true;
			var e = new ChangingEventArgs(oldValue, newValue);
			EditValueChanging(editor, e);
			return !e.Cancel;
		}

		/// <summary>Makes an editor control that uses these settings (for bar items and grid cells).</summary>
		public virtual Control CreateEditor() => new TextEdit(new RepositoryItemTextEdit());

		public void BeginInit() { }
		public void EndInit() { OnPropertiesChanged(); }
	}

	public class RepositoryItemCollection : List<RepositoryItem>
	{
	}

	public class MaskProperties
	{
		public string EditMask { get; set; } = "";
	}

	public class MaskSettings
	{
		readonly Dictionary<string, object> _Values = new Dictionary<string, object>();
		public void Set(string name, object value) => _Values[name] = value;
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		public MaskProperties Mask { get; } = new MaskProperties();
		public MaskSettings MaskSettings { get; } = new MaskSettings();
		public override Control CreateEditor() => new TextEdit(this);
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		TextEditStyles _TextEditStyle;
		public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
		public TextEditStyles TextEditStyle { get => _TextEditStyle; set { _TextEditStyle = value; OnPropertiesChanged(); } }
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		decimal _MinValue, _MaxValue, _Increment = 1;
		/// <summary>With MinValue and MaxValue both 0 the value is not limited.</summary>
		public decimal MinValue { get => _MinValue; set { _MinValue = value; OnPropertiesChanged(); } }
		public decimal MaxValue { get => _MaxValue; set { _MaxValue = value; OnPropertiesChanged(); } }
		public decimal Increment { get => _Increment; set { _Increment = value; OnPropertiesChanged(); } }
		public override Control CreateEditor() => new SpinEdit(this);
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit
	{
		public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
		public override Control CreateEditor() => new ComboBoxEdit(this);
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		string _Caption = "";
		public string Caption { get => _Caption; set { _Caption = value ?? ""; OnPropertiesChanged(); } }
		public override Control CreateEditor() => new CheckEdit(this);
	}

	public class RepositoryItemRadioGroup : RepositoryItem
	{
		int _Columns;
		public RepositoryItemRadioGroup() { Items.Changed += (s, e) => OnPropertiesChanged(); }
		public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
		/// <summary>Number of columns the items are laid out in; 0 puts them all in one row.</summary>
		public int Columns { get => _Columns; set { _Columns = value; OnPropertiesChanged(); } }
		public override Control CreateEditor() => new RadioGroup(this);
	}

	public class ColorDialogOptions
	{
		public bool AllowTransparency { get; set; } = true;
		public ShowTabs ShowTabs { get; set; }
	}

	public class RepositoryItemColorEdit : RepositoryItemButtonEdit
	{
		/// <summary>The colour the drop-down's default button picks.</summary>
		public Color AutomaticColor { get; set; } = Color.Black;
		public string AutomaticColorButtonCaption { get; set; } = "Automatic";
		public ColorDialogOptions ColorDialogOptions { get; } = new ColorDialogOptions();
		public override Control CreateEditor() => new ColorEdit(this);
	}

	public class RepositoryItemColorPickEdit : RepositoryItemColorEdit
	{
		public override Control CreateEditor() => new ColorPickEdit(this);
	}

	public class RepositoryItemTrackBar : RepositoryItem
	{
		public int Minimum { get; set; }
		public int Maximum { get; set; } = 10;
		public AppearanceObject LabelAppearance { get; } = new AppearanceObject();

		/// <summary>A track bar whose moves go through EditValueChanging (may be cancelled) and EditValueChanged.</summary>
		public override Control CreateEditor()
		{
			var tb = new TrackBar { Minimum = Minimum, Maximum = Maximum, TickStyle = TickStyle.None, AutoSize = false, Height = 24, Width = 100 };
			int last = tb.Value;
			tb.ValueChanged += (s, e) =>
			{
				if (tb.Value == last) return;
				if (!RaiseEditValueChanging(tb, last, tb.Value)) { tb.Value = last; return; }
				last = tb.Value;
				RaiseEditValueChanged(tb);
			};
			return tb;
		}
	}

	/// <summary>A drop-down whose list comes from DataSource: it shows DisplayMember and stores ValueMember.</summary>
	public class RepositoryItemLookUpEditBase : RepositoryItemButtonEdit
	{
		public object DataSource { get; set; }
		public string DisplayMember { get; set; } = "";
		public string ValueMember { get; set; } = "";

		public override Control CreateEditor()
		{
			var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = DisplayMember, ValueMember = ValueMember, DataSource = DataSource };
			cb.SelectedValueChanged += (s, e) => RaiseEditValueChanged(cb);
			return cb;
		}
	}

	public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
	{
	}
}
