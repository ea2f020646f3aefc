// Galmevo.WinForms: list items carrying a value, a text writer into a text box, and the progress window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Galmevo.WinForms
{
	/// <summary>A list or combo item: shows Data, carries Payload.</summary>
	public class ListItemHelperBase<TText, TPayload>
	{
		/// <summary>What the item shows.</summary>
		public TText Data { get; set; }
		public TPayload Payload { get; set; }

		public ListItemHelperBase(TText data, TPayload payload)
		{
			Data = data;
			Payload = payload;
		}

		public override string ToString()
		{
			return Convert.ToString(Data);
		}

		/// <summary>The first item of the list carrying the payload, or null.</summary>
		public static ListItemHelperBase<TText, TPayload> FindHelperInList(IEnumerable items, TPayload payload)
		{
			foreach (object item in items)
				if (item is ListItemHelperBase<TText, TPayload> helper && EqualityComparer<TPayload>.Default.Equals(helper.Payload, payload))
					return helper;
			return null;
		}
	}

	public class ListItemHelper<TPayload> : ListItemHelperBase<string, TPayload>
	{
		public ListItemHelper(string text, TPayload payload) : base(text, payload)
		{
		}
	}

	/// <summary>A text writer whose output is appended to a text box (from any thread).</summary>
	public class TextBoxStreamWriter : TextWriter
	{
		private readonly TextBoxBase _Output;

		public TextBoxStreamWriter(TextBoxBase output)
		{
			_Output = output;
		}

		public override Encoding Encoding => Encoding.Unicode;

		public override void Write(char value)
		{
			Write(value.ToString());
		}

		public override void Write(string value)
		{
			if (string.IsNullOrEmpty(value) || _Output.IsDisposed)
				return;
			if (_Output.InvokeRequired)
				_Output.BeginInvoke(new Action<string>(_Output.AppendText), value);
			else
				_Output.AppendText(value);
		}
	}

	/// <summary>A small window showing progress (a bar, or a running marquee) with an optional Cancel button.</summary>
	public class frmProgressBar : Form
	{
		private readonly ProgressBar _Bar;
		private readonly Button _Cancel;

		public frmProgressBar()
		{
			Text = "";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(320, 64);
			_Bar = new ProgressBar { Left = 10, Top = 10, Width = 300, Height = 20 };
			_Cancel = new Button { Text = "Cancel", Left = 235, Top = 36, Width = 75, Visible = false };
			_Cancel.Click += (s, e) => Cancelled = true;
			Controls.Add(_Bar);
			Controls.Add(_Cancel);
		}

		public bool IsMarquee
		{
			get { return _Bar.Style == ProgressBarStyle.Marquee; }
			set { _Bar.Style = value ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous; }
		}

		public bool CanCancel
		{
			get { return _Cancel.Visible; }
			set { _Cancel.Visible = value; }
		}

		/// <summary>Set when the user pressed Cancel.</summary>
		public bool Cancelled { get; private set; }

		/// <summary>Progress in percent (0..100).</summary>
		public int Progress
		{
			get { return _Bar.Value; }
			set
			{
				_Bar.Value = Math.Max(_Bar.Minimum, Math.Min(_Bar.Maximum, value));
				Application.DoEvents();
			}
		}
	}
}
