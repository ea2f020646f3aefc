// Galmevo.CommonDesign: small editors of the loading views: a deck (or charge) picker and a tolerance range editor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace Galmevo.CommonDesign.Controls
{
	/// <summary>Picks one deck (or charge) of a hole, counted from 0; raises OnUpdate when the user picks another.</summary>
	public class ucDeckSelector : UserControl
	{
		private readonly FlowLayoutPanel _Panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
		private readonly List<RadioButton> _Buttons = new List<RadioButton>();
		private int _DeckCount;
		private int _SelectedDeck = -1;
		private bool _ChargesOnly;
		private bool _Updating;

		public ucDeckSelector()
		{
			Controls.Add(_Panel);
			Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
		}

		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public event EventHandler OnUpdate;

		/// <summary>Label the entries as charges rather than decks.</summary>
		public bool ChargesOnly
		{
			get { return _ChargesOnly; }
			set { _ChargesOnly = value; Rebuild(); }
		}

		public int DeckCount
		{
			get { return _DeckCount; }
			set { _DeckCount = Math.Max(0, value); Rebuild(); }
		}

		/// <summary>The picked entry, -1 for none.</summary>
		public int SelectedDeck
		{
			get { return _SelectedDeck; }
			set
			{
				_SelectedDeck = value >= 0 && value < _DeckCount ? value : -1;
				_Updating = true;
				for (int i = 0; i < _Buttons.Count; i++)
					_Buttons[i].Checked = i == _SelectedDeck;
				_Updating = false;
			}
		}

		private void Rebuild()
		{
			_Panel.SuspendLayout();
			_Panel.Controls.Clear();
			_Buttons.Clear();
			for (int i = 0; i < _DeckCount; i++)
			{
				int inx = i;
				var rb = new RadioButton { AutoSize = true, Text = (_ChargesOnly ? "Charge " : "Deck ") + (i + 1) };
				rb.CheckedChanged += (s, e) =>
				{
					if (_Updating || !rb.Checked)
						return;
					_SelectedDeck = inx;
					OnUpdate?.Invoke(this, EventArgs.Empty);
				};
				_Buttons.Add(rb);
				_Panel.Controls.Add(rb);
			}
			_Panel.ResumeLayout();
			SelectedDeck = _SelectedDeck;
		}
	}

	/// <summary>Edits a tolerance range (minimum and maximum, in m); raises OnUpdate when the user changes it.</summary>
	public class ucToleranceRangeEditor : UserControl
	{
		public delegate void ToleranceRangeUpdateEventHandler(object sender, EventArgs e);

		private readonly NumericUpDown _Min = new NumericUpDown { DecimalPlaces = 2, Increment = 0.1M, Minimum = -1000, Maximum = 1000, Width = 70 };
		private readonly NumericUpDown _Max = new NumericUpDown { DecimalPlaces = 2, Increment = 0.1M, Minimum = -1000, Maximum = 1000, Width = 70 };
		private bool _Updating;

		public ucToleranceRangeEditor()
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
			panel.Controls.Add(new Label { Text = "Min", AutoSize = true, Anchor = AnchorStyles.Left });
			panel.Controls.Add(_Min);
			panel.Controls.Add(new Label { Text = "Max", AutoSize = true, Anchor = AnchorStyles.Left });
			panel.Controls.Add(_Max);
			Controls.Add(panel);
			_Min.ValueChanged += Changed;
			_Max.ValueChanged += Changed;
			Appearance.Changed += (s, e) => Appearance.ApplyTo(this);
		}

		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public event ToleranceRangeUpdateEventHandler OnUpdate;

		public double MinTolerance
		{
			get { return (double)_Min.Value; }
			set { Set(_Min, value); }
		}

		public double MaxTolerance
		{
			get { return (double)_Max.Value; }
			set { Set(_Max, value); }
		}

		private void Set(NumericUpDown box, double value)
		{
			_Updating = true;
			box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)value));
			_Updating = false;
		}

		private void Changed(object sender, EventArgs e)
		{
			if (_Updating)
				return;
			// The range stays ordered: moving one end past the other moves the other with it.
			if (sender == _Min && _Min.Value > _Max.Value)
				Set(_Max, (double)_Min.Value);
			else if (sender == _Max && _Max.Value < _Min.Value)
				Set(_Min, (double)_Max.Value);
			OnUpdate?.Invoke(this, EventArgs.Empty);
		}
	}
}
