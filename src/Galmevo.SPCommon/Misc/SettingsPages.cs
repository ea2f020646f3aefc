// Galmevo.SPCommon: the blast's two pages of the options dialog: the project header and the site coordinate system.
using System;
using System.Windows.Forms;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>A page of labelled rows editing the current blast; edits apply at once.</summary>
	public abstract class SPSettingsPage : UserControl, IModuleAppSettingsPage
	{
		private readonly TableLayoutPanel _Table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
		protected readonly SPBlast _Blast = BlastContext.Context as SPBlast;

		protected SPSettingsPage()
		{
			_Table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			_Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Controls.Add(_Table);
		}

		protected T AddRow<T>(string label, T control) where T : Control
		{
			int row = _Table.RowCount++;
			_Table.Controls.Add(new LabelControl { Text = label, Anchor = AnchorStyles.Left, AutoSize = true }, 0, row);
			control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			_Table.Controls.Add(control, 1, row);
			return control;
		}

		protected void AddText(string label, string value, Action<string> store)
		{
			TextEdit edit = AddRow(label, new TextEdit { Text = value ?? "" });
			edit.TextChanged += (s, e) => { store(edit.Text); SetDirty(); };
		}

		protected void AddNumber(string label, double value, UnitType type, int decimals, double min, double max, Action<double> store)
		{
			string unit = UnitsMgr.UnitStr(type);
			SpinEdit edit = AddRow(unit.Length > 0 ? label + " (" + unit + ")" : label, new SpinEdit());
			edit.DecimalPlaces = decimals;
			edit.Minimum = (decimal)min;
			edit.Maximum = (decimal)max;
			edit.Value = (decimal)Math.Max(min, Math.Min(max, UnitsMgr.Convert(value, type)));
			edit.ValueChanged += (s, e) => { store(UnitsMgr.ConvertExternal((double)edit.Value, type)); SetDirty(); };
		}

		private void SetDirty()
		{
			if (_Blast != null)
				_Blast.IsDirty = true;
		}
	}

	/// <summary>The header texts of the current blast.</summary>
	public class ucProjectHeader : SPSettingsPage
	{
		public ucProjectHeader()
		{
			BlastHeader h = _Blast?.BlastHeader;
			if (h == null)
				return;
			AddText("Mine", h.Mine, v => h.Mine = v);
			AddText("Location", h.Location, v => h.Location = v);
			AddText("Customer", h.Customer, v => h.Customer = v);
			AddText("Comment", h.Comment, v => h.Comment = v);
			AddText("Shot firer", h.ShotFirer, v => h.ShotFirer = v);
			AddText("Surveyor", h.Surveyer, v => h.Surveyer = v);
			AddText("Boretracker", h.Boretracker, v => h.Boretracker = v);
			AddText("Blast type", h.BlastType, v => h.BlastType = v);
			AddText("Rock type", h.RockType, v => h.RockType = v);
			AddText("Order number", h.OrderNo, v => h.OrderNo = v);
			AddText("Descriptor 1", h.Descriptor1, v => h.Descriptor1 = v);
			AddText("Descriptor 2", h.Descriptor2, v => h.Descriptor2 = v);
		}
	}

	/// <summary>
	/// The blast's site transform as a rotation about the vertical (degrees, anticlockwise) and
	/// an offset: site point = rotation applied to the blast point, then the offset added.
	/// </summary>
	public class ucSiteCoordinateSystem : SPSettingsPage
	{
		private double _Rotation, _DX, _DY, _DZ;

		public ucSiteCoordinateSystem()
		{
			EVSpatialTransform t = _Blast?.SpatialTransform;
			if (t == null)
				return;
			T3DVector origin = t.Transform(new T3DVector(0, 0, 0));
			T3DVector axis = t.Transform(new T3DVector(1, 0, 0)) - origin;
			_Rotation = Math.Atan2(axis.Y, axis.X) * 180 / Math.PI;
			_DX = origin.X;
			_DY = origin.Y;
			_DZ = origin.Z;
			AddNumber("Rotation", _Rotation, UnitType.Angle, 4, -360, 360, v => { _Rotation = v; Store(t); });
			AddNumber("Easting offset", _DX, UnitType.Distance, 3, -1e9, 1e9, v => { _DX = v; Store(t); });
			AddNumber("Northing offset", _DY, UnitType.Distance, 3, -1e9, 1e9, v => { _DY = v; Store(t); });
			AddNumber("Elevation offset", _DZ, UnitType.Distance, 3, -1e6, 1e6, v => { _DZ = v; Store(t); });
		}

		/// <summary>Takes the transform back to identity (it holds only a Z rotation and an offset), then applies the page's values.</summary>
		private void Store(EVSpatialTransform t)
		{
			T3DVector origin = t.Transform(new T3DVector(0, 0, 0));
			T3DVector axis = t.Transform(new T3DVector(1, 0, 0)) - origin;
			t.Translate(-origin.X, -origin.Y, -origin.Z);
			t.RotateAboutZ(-Math.Atan2(axis.Y, axis.X));
			t.RotateAboutZ(_Rotation * Math.PI / 180);
			t.Translate(_DX, _DY, _DZ);
		}
	}
}
