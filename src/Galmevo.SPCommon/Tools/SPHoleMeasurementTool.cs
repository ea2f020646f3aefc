// Galmevo.SPCommon: the hole measurement tool: click two holes and its workbox shows the distances between them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using OpenTK.Graphics.OpenGL;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The first click picks the "from" hole, the second the "to" hole; a third click starts
	/// again. The workbox lists plan, slope and vertical distances and the bearing between their
	/// collars and the distance between their toes; the view draws the measured line.
	/// </summary>
	public class SPHoleMeasurementTool : EVTool
	{
		private readonly SPHoleMeasurementWorkbox _Workbox = new SPHoleMeasurementWorkbox();
		private SPHole _From, _To;

		public SPHoleMeasurementTool()
		{
			_ToolType = ToolMode.Point;
			_ToolName = "Hole measurement";
			_ToolHint = "Click two holes to measure between them";
			_Workbox.FormClosing += (s, e) =>
			{
				// Closing the workbox ends the tool; the workbox is kept for the next use.
				if (e.CloseReason != CloseReason.UserClosing)
					return;
				e.Cancel = true;
				if (_Manager != null && _Manager.CurrentTool == this)
					_Manager.CurrentTool = null;
				else
					_Workbox.Hide();
			};
		}

		public SPHoleMeasurementWorkbox Workbox => _Workbox;

		public override Cursor Cursor => Cursors.Cross;

		public override void OnClick()
		{
			_From = _To = null;
			_Workbox.ShowMeasurement(null, null);
			if (!_Workbox.Visible)
				_Workbox.Show(_Manager?._ParentForm);
		}

		public override void Closing()
		{
			_From = _To = null;
			_Workbox.Hide();
			base.Closing();
		}

		public override void ClearProject()
		{
			base.ClearProject();
			_From = _To = null;
			_Workbox.ShowMeasurement(null, null);
		}

		protected override void Click(EVOpenGLControl view, MouseEventArgs e)
		{
			view.TestPickObject(e.X, e.Y, out object picked, out BaseGrip _, false);
			if (!((picked as IViewObject)?.Entity is SPHole hole))
				return;
			if (_From == null || _To != null)
			{
				_From = hole;
				_To = null;
			}
			else
				_To = hole;
			_Workbox.ShowMeasurement(_From, _To);
		}

		/// <summary>The line between the measured collars.</summary>
		public override void DrawFeedback(EVOpenGLControl view)
		{
			if (_From == null || _To == null)
				return;
			if (!view.WorldToGLScreen(_From.Coords, out Point a) | !view.WorldToGLScreen(_To.Coords, out Point b))
				return;
			view.Prepare2DGraphics();
			GL.Color3(view.GetColor(Color.Red));
			GL.LineWidth(2f);
			GL.Begin(PrimitiveType.Lines);
			GL.Vertex2(a.X, a.Y);
			GL.Vertex2(b.X, b.Y);
			GL.End();
			GL.LineWidth(1f);
			view.End2DGraphics();
		}
	}

	/// <summary>The floating window of the hole measurement tool.</summary>
	public class SPHoleMeasurementWorkbox : XtraForm
	{
		private readonly MemoEdit _Text = new MemoEdit { Dock = DockStyle.Fill, ReadOnly = true };

		public SPHoleMeasurementWorkbox()
		{
			Text = "Hole measurement";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.WindowsDefaultLocation;
			ClientSize = new Size(300, 170);
			Controls.Add(_Text);
		}

		/// <summary>The lines shown for a pair of holes (a prompt while one is missing).</summary>
		public static List<string> MeasurementLines(SPHole from, SPHole to)
		{
			var lines = new List<string>();
			if (from == null)
			{
				lines.Add("Click the first hole.");
				return lines;
			}
			lines.Add("From hole: " + from.HoleID);
			if (to == null)
			{
				lines.Add("Click the second hole.");
				return lines;
			}
			lines.Add("To hole: " + to.HoleID);
			T3DVector d = to.Coords - from.Coords;
			lines.Add("Plan distance: " + UnitsMgr.DisplayStrWithUnits(T3DVector.Distance2D(from.Coords, to.Coords), UnitType.Distance, "f2"));
			lines.Add("Slope distance: " + UnitsMgr.DisplayStrWithUnits(T3DVector.Distance3D(from.Coords, to.Coords), UnitType.Distance, "f2"));
			lines.Add("Height difference: " + UnitsMgr.DisplayStrWithUnits(d.Z, UnitType.Distance, "f2"));
			lines.Add("Bearing: " + UnitsMgr.DisplayStrWithUnits(d.HorzAngle() * 180.0 / Math.PI, UnitType.Bearing, "f1"));
			lines.Add("Toe distance: " + UnitsMgr.DisplayStrWithUnits(T3DVector.Distance3D(from.ToePt, to.ToePt), UnitType.Distance, "f2"));
			return lines;
		}

		public void ShowMeasurement(SPHole from, SPHole to)
		{
			_Text.Text = string.Join(Environment.NewLine, MeasurementLines(from, to));
		}
	}
}
