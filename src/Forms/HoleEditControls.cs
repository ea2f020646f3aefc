// Galmevo.SPCommon: the value editors of the hole dialog: unit-aware number boxes that may be empty or "mixed" across several holes, a coordinate triple, a mixed check box and a mixed drop-down.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.Utils;
using Galmevo.WinForms;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>
	/// A number box showing an internal (metric) value in display units. The value may be empty
	/// (null); Mixed shows a blank box because the selected holes differ. Only the user's typing
	/// clears Mixed, so values set from code while writing several holes don't end it.
	/// </summary>
	public class ucUnitEdit : TextEdit
	{
		private double? _Value;
		private bool _Mixed;
		private bool _Showing;

		public ucUnitEdit()
		{
			TextAlign = HorizontalAlignment.Right;
		}

		/// <summary>The kind of value, for the conversion to display units.</summary>
		public UnitType Unit { get; set; } = UnitType.NONE;

		/// <summary>The UIEditControlsMgr format key (COORD, HOLE_LENGTH...).</summary>
		public string FormatKey { get; set; } = "MEASURE";

		public double? NullableValue
		{
			get { return _Value; }
			set { _Value = value; ShowValue(); }
		}

		public double Value
		{
			get { return _Value ?? 0; }
			set { NullableValue = value; }
		}

		/// <summary>True when no value is entered (a mixed box is not empty: each hole keeps its own).</summary>
		public bool IsNull => !_Mixed && _Value == null;

		public bool Mixed
		{
			get { return _Mixed; }
			set { _Mixed = value; ShowValue(); }
		}

		public double? NullableDrillAngleValue { get { return NullableValue; } set { NullableValue = value; } }
		public double? NullableBearingValue { get { return NullableValue; } set { NullableValue = value; } }
		public double? NullableDiaValue { get { return NullableValue; } set { NullableValue = value; } }
		public double DiaValue { get { return Value; } set { Value = value; } }
		public double? NullableTempValue { get { return NullableValue; } set { NullableValue = value; } }
		public double? NullableEnergyValue { get { return NullableValue; } set { NullableValue = value; } }

		private void ShowValue()
		{
			_Showing = true;
			Text = _Mixed || !_Value.HasValue ? "" : UnitsMgr.DisplayStr(_Value.Value, Unit, UIEditControlsMgr.DecimalFormatStr(FormatKey));
			_Showing = false;
		}

		/// <summary>Typed text becomes the value (empty text clears it); text that is not a number leaves the value as it was.</summary>
		protected override void OnTextChanged(EventArgs e)
		{
			if (!_Showing)
			{
				double v;
				string t = Text.Trim();
				if (t.Length == 0)
				{
					_Value = null;
					_Mixed = false;
				}
				else if (double.TryParse(t, NumberStyles.Float, CultureInfo.CurrentCulture, out v))
				{
					_Value = UnitsMgr.ConvertExternal(v, Unit);
					_Mixed = false;
				}
			}
			base.OnTextChanged(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			ShowValue();
		}
	}

	/// <summary>X, Y and Z editors of a point in display units.</summary>
	public class ucCoordsEdit : UserControl
	{
		public ucUnitEdit editX = new ucUnitEdit();
		public ucUnitEdit editY = new ucUnitEdit();
		public ucUnitEdit editZ = new ucUnitEdit();

		public ucCoordsEdit()
		{
			int x = 0;
			foreach (var pair in new[] { Tuple.Create("X", editX), Tuple.Create("Y", editY), Tuple.Create("Z", editZ) })
			{
				Controls.Add(new LabelControl { Text = pair.Item1, Location = new Point(x, 3) });
				pair.Item2.Unit = UnitType.Distance;
				pair.Item2.FormatKey = "COORD";
				pair.Item2.Bounds = new Rectangle(x + 14, 0, 86, 20);
				Controls.Add(pair.Item2);
				x += 106;
			}
			Size = new Size(x, 22);
		}

		public double X { get { return editX.Value; } set { editX.Value = value; } }
		public double Y { get { return editY.Value; } set { editY.Value = value; } }
		public double Z { get { return editZ.Value; } set { editZ.Value = value; } }
	}

	/// <summary>A check box whose indeterminate state means the selected holes differ.</summary>
	public class ucMixedCheckEdit : CheckEdit
	{
		public ucMixedCheckEdit()
		{
			ThreeState = false;
		}

		public bool Mixed
		{
			get { return CheckState == CheckState.Indeterminate; }
			set
			{
				if (value)
					CheckState = CheckState.Indeterminate;
				else if (CheckState == CheckState.Indeterminate)
					CheckState = CheckState.Unchecked;
			}
		}

		public bool Value
		{
			get { return CheckState == CheckState.Checked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}
	}

	/// <summary>A drop-down that shows nothing chosen while the selected holes differ (Mixed).</summary>
	public class ucMixedComboEdit : UserControl
	{
		private bool _Mixed;
		public ComboBoxEdit comboBoxEdit = new ComboBoxEdit();

		public ucMixedComboEdit()
		{
			comboBoxEdit.Dock = DockStyle.Fill;
			comboBoxEdit.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxEdit.SelectedIndexChanged += (s, e) => { if (comboBoxEdit.SelectedIndex >= 0) _Mixed = false; };
			Controls.Add(comboBoxEdit);
			Size = new Size(150, 21);
		}

		public bool Mixed
		{
			get { return _Mixed; }
			set { _Mixed = value; if (value) comboBoxEdit.SelectedIndex = -1; }
		}
	}
}
