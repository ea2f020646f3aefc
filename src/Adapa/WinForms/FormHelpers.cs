// Adapa.WinForms: form helpers: translation-check interface, remembered window placement, input and choice boxes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Adapa.WinForms
{
	/// <summary>What a translation check needs of a window: show, hide and place it.</summary>
	public interface IFormTranslationCheck
	{
		void Hide();
		void Close();
		Point Location { get; set; }
	}

	/// <summary>Whether a remembered form also keeps its size.</summary>
	public enum UIPrefsFormResize
	{
		ResizeNone,
		sizeable,
	}

	/// <summary>
	/// Remembers a form's position (and size when sizeable) and chosen fields or properties of an
	/// object in the user settings, under the form's name: stored values are applied when the item
	/// is remembered, and Save stores the current ones.
	/// </summary>
	public class UserInterfacePrefsMgr
	{
		private readonly Form _Form;
		private bool _RememberForm;
		private UIPrefsFormResize _Resize;
		private readonly List<Tuple<object, MemberInfo>> _Members = new List<Tuple<object, MemberInfo>>();

		public UserInterfacePrefsMgr(Form form)
		{
			_Form = form;
		}

		private string Key => "Forms/" + (string.IsNullOrEmpty(_Form.Name) ? _Form.GetType().Name : _Form.Name);

		public void RememberForm(UIPrefsFormResize resize)
		{
			_RememberForm = true;
			_Resize = resize;
			string[] parts = AppUtils.UserData.asString(Key, "").Split(',');
			int[] v = parts.Length == 4 && parts.All(p => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
				? parts.Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray() : null;
			if (v == null)
				return;
			var rect = new Rectangle(v[0], v[1], resize == UIPrefsFormResize.sizeable ? v[2] : _Form.Width, resize == UIPrefsFormResize.sizeable ? v[3] : _Form.Height);
			// Only a placement still visible on a screen is applied.
			if (Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(rect)))
			{
				_Form.StartPosition = FormStartPosition.Manual;
				_Form.Bounds = rect;
			}
		}

		/// <summary>Remembers a field or property (public or not) of the object; its stored value is applied now.</summary>
		public void RememberProperty(object owner, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			MemberInfo member = (MemberInfo)owner.GetType().GetField(name, flags) ?? owner.GetType().GetProperty(name, flags);
			if (member == null)
				throw new ArgumentException("No member " + name + " in " + owner.GetType().Name);
			_Members.Add(Tuple.Create(owner, member));
			string stored = AppUtils.UserData.asString(Key + "/" + name, null);
			if (stored == null)
				return;
			Type type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
			object value;
			try
			{
				value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(stored);
			}
			catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException)
			{
				return;
			}
			if (member is FieldInfo field)
				field.SetValue(owner, value);
			else
				((PropertyInfo)member).SetValue(owner, value);
		}

		/// <summary>Stores the form's placement and the remembered members' values.</summary>
		public void Save()
		{
			if (_RememberForm)
			{
				Rectangle r = _Form.WindowState == FormWindowState.Normal ? _Form.Bounds : _Form.RestoreBounds;
				AppUtils.UserData.SetValue(Key, string.Join(",", new[] { r.X, r.Y, r.Width, r.Height }.Select(x => x.ToString(CultureInfo.InvariantCulture))));
			}
			foreach (var m in _Members)
			{
				object value = m.Item2 is FieldInfo f ? f.GetValue(m.Item1) : ((PropertyInfo)m.Item2).GetValue(m.Item1);
				if (value != null)
					AppUtils.UserData.SetValue(Key + "/" + m.Item2.Name, TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value));
			}
		}
	}

	/// <summary>A button of MessageBoxEnh: its text, the id returned when it is clicked, its tooltip.</summary>
	public class MessageBoxEnhButton
	{
		public string Text { get; }
		public int ID { get; }
		public string ToolTip { get; }
		public bool IsDefault { get; }
		public bool IsCancel { get; }

		public MessageBoxEnhButton(string text, int id, string toolTip, bool isDefault, bool isCancel)
		{
			Text = text;
			ID = id;
			ToolTip = toolTip;
			IsDefault = isDefault;
			IsCancel = isCancel;
		}
	}

	/// <summary>A message box whose buttons are given by the caller.</summary>
	public static class MessageBoxEnh
	{
		/// <summary>Shows the message and returns the id of the button clicked (the cancel button's id when closed).</summary>
		public static int Show(string text, string caption, IWin32Window owner, MessageBoxIcon icon, params MessageBoxEnhButton[] buttons)
		{
			using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ShowInTaskbar = false })
			using (var tips = new ToolTip())
			{
				var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(10), Dock = DockStyle.Fill };
				Icon sysIcon = IconOf(icon);
				if (sysIcon != null)
					layout.Controls.Add(new PictureBox { Image = sysIcon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 10, 0) }, 0, 0);
				layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(480, 0) }, 1, 0);
				var flow = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
				int result = buttons.FirstOrDefault(b => b.IsCancel)?.ID ?? -1;
				foreach (MessageBoxEnhButton b in Enumerable.Reverse(buttons))
				{
					var btn = new Button { Text = b.Text, AutoSize = true, DialogResult = DialogResult.OK };
					int id = b.ID;
					btn.Click += (s, e) => result = id;
					if (!string.IsNullOrEmpty(b.ToolTip))
						tips.SetToolTip(btn, b.ToolTip);
					if (b.IsDefault)
						form.AcceptButton = btn;
					if (b.IsCancel)
					{
						btn.DialogResult = DialogResult.Cancel;
						form.CancelButton = btn;
					}
					flow.Controls.Add(btn);
				}
				layout.Controls.Add(flow, 1, 1);
				form.Controls.Add(layout);
				form.ShowDialog(owner ?? AppUtils.MainForm);
				return result;
			}
		}

		internal static Icon IconOf(MessageBoxIcon icon)
		{
			switch (icon)
			{
				case MessageBoxIcon.Error: return SystemIcons.Error;
				case MessageBoxIcon.Warning: return SystemIcons.Warning;
				case MessageBoxIcon.Information: return SystemIcons.Information;
				case MessageBoxIcon.Question: return SystemIcons.Question;
				default: return null;
			}
		}
	}

	/// <summary>A box asking for one line of text.</summary>
	public static class InputBoxEnh
	{
		/// <summary>Shows the prompt with the default text; result is the text entered (the default when cancelled).</summary>
		public static DialogResult Show(string prompt, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, out string result, string defaultValue)
		{
			using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ShowInTaskbar = false })
			{
				var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(10), Dock = DockStyle.Fill };
				Icon sysIcon = MessageBoxEnh.IconOf(icon);
				if (sysIcon != null)
					layout.Controls.Add(new PictureBox { Image = sysIcon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 10, 0) }, 0, 0);
				layout.Controls.Add(new Label { Text = prompt, AutoSize = true, MaximumSize = new Size(400, 0) }, 1, 0);
				var edit = new TextBox { Text = defaultValue ?? "", Width = 300 };
				layout.Controls.Add(edit, 1, 1);
				var flow = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
				DialogResult[] results;
				switch (buttons)
				{
					case MessageBoxButtons.OK: results = new[] { DialogResult.OK }; break;
					case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
					case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
					case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
					case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
					default: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
				}
				foreach (DialogResult r in Enumerable.Reverse(results))
				{
					var btn = new Button { Text = r.ToString(), DialogResult = r, AutoSize = true };
					flow.Controls.Add(btn);
					if (r == results[0])
						form.AcceptButton = btn;
					if (r == DialogResult.Cancel || r == DialogResult.No)
						form.CancelButton = btn;
				}
				layout.Controls.Add(flow, 1, 2);
				form.Controls.Add(layout);
				DialogResult answer = form.ShowDialog(AppUtils.MainForm);
				result = answer == DialogResult.Cancel ? defaultValue : edit.Text;
				return answer;
			}
		}
	}
}
