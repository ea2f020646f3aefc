// Replacement for DevExpress.XtraSplashScreen (not served by any registry) over Windows Forms: a wait form shown over a parent form while work runs on another thread.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
	/// <summary>
	/// Shows a small "please wait" form over its parent. CloseWaitForm may be called from any
	/// thread; WaitForSplashFormClose keeps the UI thread's messages flowing until it is called.
	/// </summary>
	public class SplashScreenManager : Component
	{
		readonly Form _Parent;
		readonly Type _WaitFormType;
		Form _WaitForm;
		Label _Description;
		volatile bool _CloseRequested;

		public SplashScreenManager(Form parentForm, Type waitFormType, bool useFadeIn, bool useFadeOut)
		{
			_Parent = parentForm;
			_WaitFormType = waitFormType;
		}

		bool IsSplashFormVisible => _WaitForm != null && !_WaitForm.IsDisposed && _WaitForm.Visible;

		public void ShowWaitForm()
		{
			_CloseRequested = false;
			if (IsSplashFormVisible) return;
			_WaitForm = _WaitFormType != null && typeof(Form).IsAssignableFrom(_WaitFormType) ? (Form)Activator.CreateInstance(_WaitFormType) : null;
			if (_WaitForm == null)
			{
				_WaitForm = new Form { FormBorderStyle = FormBorderStyle.FixedSingle, ControlBox = false, ShowInTaskbar = false, Size = new Size(260, 90), Text = "" };
				_Description = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Please wait..." };
				_WaitForm.Controls.Add(_Description);
			}
			_WaitForm.StartPosition = _Parent != null ? FormStartPosition.Manual : FormStartPosition.CenterScreen;
			if (_Parent != null)
				_WaitForm.Location = new Point(_Parent.Left + (_Parent.Width - _WaitForm.Width) / 2, _Parent.Top + (_Parent.Height - _WaitForm.Height) / 2);
			_WaitForm.TopMost = true;
			_WaitForm.Show(_Parent);
			_WaitForm.Refresh();
		}

		public void SetWaitFormDescription(string description)
		{
			if (_Description != null)
				_Description.Text = description;
			else if (_WaitForm != null)
				_WaitForm.Text = description;
		}

		public void Invalidate() => _WaitForm?.Refresh();

		/// <summary>Closes the wait form; from another thread the close is passed to the form's thread.</summary>
		public void CloseWaitForm()
		{
			_CloseRequested = true;
			Form f = _WaitForm;
			if (f == null || f.IsDisposed) return;
			if (!f.InvokeRequired)
				CloseNow();
			else
				try { f.BeginInvoke(new Action(CloseNow)); }
				catch (InvalidOperationException) { } // the form closed meanwhile
		}

		void CloseNow()
		{
			if (_WaitForm == null) return;
			_WaitForm.Close();
			_WaitForm.Dispose();
			_WaitForm = null;
			_Description = null;
		}

		/// <summary>Blocks (while still handling window messages) until CloseWaitForm has been called.</summary>
		public void WaitForSplashFormClose()
		{
			while (!_CloseRequested && _WaitForm != null)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			CloseNow();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) CloseNow();
			base.Dispose(disposing);
		}
	}
}
