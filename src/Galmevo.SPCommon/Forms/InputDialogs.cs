// Galmevo.SPCommon: the small input dialogs of the blast commands (a number, a pick from a list, a layer, surface and timing options).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.WinForms;

namespace Galmevo.SPCommon.Forms
{
	/// <summary>Asks for one number, shown with the decimals of a UI format key (value in display units).</summary>
	public class frmDoubleInput : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, string prompt, string formatKey, ref double value)
		{
			using (frmDoubleInput dlg = new frmDoubleInput { Text = prompt })
			{
				string format = UIEditControlsMgr.DecimalFormatStr(formatKey);
				int decimals;
				SpinEdit edit = dlg.AddRow(prompt, new SpinEdit());
				edit.DecimalPlaces = int.TryParse(format.Substring(1), out decimals) ? decimals : 2;
				edit.Value = (decimal)value;
				if (!dlg.ShowOK(owner))
					return false;
				value = (double)edit.Value;
				return true;
			}
		}
	}

	/// <summary>Asks to pick items of a list; indices are the positions of the picked items.</summary>
	public class frmListBoxInput : SimpleDialog
	{
		private ListBoxControl _List;
		private bool _AllowEmpty;

		protected override string Check()
		{
			return _List.SelectedIndices.Count == 0 && !_AllowEmpty ? "Nothing is selected." : null;
		}

		public static bool Execute(IWin32Window owner, string caption, object[] items, bool singleSelection, bool allowEmpty, out int[] indices, string prompt)
		{
			indices = new int[0];
			using (frmListBoxInput dlg = new frmListBoxInput { Text = caption, _AllowEmpty = allowEmpty })
			{
				dlg.AddRow(null, new LabelControl { Text = prompt });
				dlg._List = dlg.AddRow(null, new ListBoxControl { SelectionMode = singleSelection ? SelectionMode.One : SelectionMode.MultiExtended, Height = 160, Width = 300 });
				dlg._List.Items.AddRange(items);
				if (items.Length > 0 && !allowEmpty)
					dlg._List.SelectedIndex = 0;
				if (!dlg.ShowOK(owner))
					return false;
				indices = dlg._List.SelectedIndices.Cast<int>().ToArray();
				return true;
			}
		}
	}

	/// <summary>Picks a layer (of one group when given), or names a new layer made in that group.</summary>
	public class frmSelectLayerDlg : SimpleDialog
	{
		private ComboBoxEdit _Layer;
		private TextEdit _NewName;

		public static bool Execute(IWin32Window owner, string caption, BaseLayerManager manager, ILayerGroup group, ILayer defaultLayer, bool allowNew, out ILayer layer)
		{
			layer = null;
			using (frmSelectLayerDlg dlg = new frmSelectLayerDlg { Text = caption })
			{
				dlg._Layer = dlg.AddLayerCombo("Layer", manager, group, defaultLayer);
				if (allowNew)
					dlg._NewName = dlg.AddRow("or a new layer", new TextEdit());
				if (!dlg.ShowOK(owner))
					return false;
				string name = dlg._NewName == null ? "" : dlg._NewName.Text.Trim();
				if (name.Length > 0)
				{
					int id = manager.Layers().Select(l => l.ID).DefaultIfEmpty(0).Max() + 1;
					Color color = defaultLayer != null ? defaultLayer.LayerColor : Color.Black;
					layer = manager.EnsureLayerExists(group != null ? group.ID : BaseEntityOwner.MAIN_LAYER_GROUP, id, name, color);
				}
				else
					layer = dlg._Layer.SelectedItem as ILayer;
				return layer != null;
			}
		}
	}

	/// <summary>The grid spacing a surface is rebuilt on when it is simplified.</summary>
	public class frmSimplifySurfaceOptions : SimpleDialog
	{
		private static double _LastSpacing = 5.0;

		public static bool Execute(IWin32Window owner, out double spacing)
		{
			spacing = _LastSpacing;
			using (frmSimplifySurfaceOptions dlg = new frmSimplifySurfaceOptions { Text = "Simplify surface" })
			{
				SpinEdit edit = dlg.AddNumber("Point spacing", _LastSpacing, UnitType.Distance, 2);
				if (!dlg.ShowOK(owner) || ValueOf(edit) <= 0)
					return false;
				spacing = _LastSpacing = ValueOf(edit);
				return true;
			}
		}
	}

	/// <summary>Decimation of a surface: the point spacing, the layer of the new surface, and whether the old one goes.</summary>
	public class frmDecimateSurfaceOptions : SimpleDialog
	{
		private static double _LastSpacing = 5.0;

		public static bool Execute(IWin32Window owner, BaseLayerManager manager, ILayer defaultLayer, out ILayer layer, out double spacing, out bool deleteOld)
		{
			layer = defaultLayer;
			spacing = _LastSpacing;
			deleteOld = false;
			using (frmDecimateSurfaceOptions dlg = new frmDecimateSurfaceOptions { Text = "Decimate surface" })
			{
				SpinEdit edit = dlg.AddNumber("Point spacing", _LastSpacing, UnitType.Distance, 2);
				ComboBoxEdit layers = dlg.AddLayerCombo("Layer", manager, null, defaultLayer);
				CheckEdit delete = dlg.AddCheck("Delete the original surface", false);
				if (!dlg.ShowOK(owner) || ValueOf(edit) <= 0)
					return false;
				spacing = _LastSpacing = ValueOf(edit);
				layer = layers.SelectedItem as ILayer;
				deleteOld = delete.Checked;
				return true;
			}
		}
	}

	/// <summary>The distance between points made along lines, and their layer.</summary>
	public class frmSelectSegmentIntervals : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, BaseLayerManager manager, ILayer defaultLayer, out ILayer layer, ref double interval)
		{
			layer = defaultLayer;
			using (frmSelectSegmentIntervals dlg = new frmSelectSegmentIntervals { Text = "Points along lines" })
			{
				SpinEdit edit = dlg.AddNumber("Interval", interval, UnitType.Distance, 2);
				ComboBoxEdit layers = dlg.AddLayerCombo("Layer", manager, null, defaultLayer);
				if (!dlg.ShowOK(owner) || ValueOf(edit) <= 0)
					return false;
				interval = ValueOf(edit);
				layer = layers.SelectedItem as ILayer ?? defaultLayer;
				return true;
			}
		}
	}

	/// <summary>The angle (internal units) a line is projected onto a surface at, and to which side.</summary>
	public class frmProjectLineToSurfaceInput : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, ref double holeAngle, out bool directionVertical)
		{
			directionVertical = false;
			using (frmProjectLineToSurfaceInput dlg = new frmProjectLineToSurfaceInput { Text = "Project line to surface" })
			{
				SpinEdit edit = dlg.AddNumber("Hole angle", holeAngle, UnitType.Angle, 1);
				CheckEdit side = dlg.AddCheck("Project to the left of the line (270° from its bearing)", false);
				if (!dlg.ShowOK(owner))
					return false;
				holeAngle = ValueOf(edit);
				directionVertical = side.Checked;
				return true;
			}
		}
	}

	/// <summary>How the slice direction of the selected holes is set: 0 a bearing entered here, 1 from the floor, 2 from the design.</summary>
	public class frmChangeSliceDirection : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, out int sliceMethod, out double manualValue)
		{
			sliceMethod = 0;
			manualValue = 0.0;
			using (frmChangeSliceDirection dlg = new frmChangeSliceDirection { Text = "Slice direction" })
			{
				ComboBoxEdit method = dlg.AddCombo("Method", new object[] { "Manual bearing", "Bearing to the floor", "Hole bearing" }, 0);
				SpinEdit edit = dlg.AddNumber("Bearing", 0.0, UnitType.Angle, 1);
				method.SelectedIndexChanged += (s, e) => edit.Enabled = method.SelectedIndex == 0;
				if (!dlg.ShowOK(owner))
					return false;
				sliceMethod = method.SelectedIndex;
				manualValue = ValueOf(edit);
				return true;
			}
		}
	}

	/// <summary>The electronic delay increments (ms) within and between decks, for all or the selected holes.</summary>
	public class frmAdjustEBSIncrements : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, out bool allHoles, ref double intraDeckIncrement, ref double interDeckIncrement)
		{
			allHoles = false;
			using (frmAdjustEBSIncrements dlg = new frmAdjustEBSIncrements { Text = Properties.StrResources.stAdjustIncrements })
			{
				SpinEdit intra = dlg.AddNumber("Increment within a deck (ms)", intraDeckIncrement, UnitType.NONE, 1);
				SpinEdit inter = dlg.AddNumber("Increment between decks (ms)", interDeckIncrement, UnitType.NONE, 1);
				CheckEdit all = dlg.AddCheck("All holes (else the selected holes)", false);
				if (!dlg.ShowOK(owner))
					return false;
				intraDeckIncrement = ValueOf(intra);
				interDeckIncrement = ValueOf(inter);
				allHoles = all.Checked;
				return true;
			}
		}
	}

	/// <summary>The intercept (strata index) taken as the top of the selected holes.</summary>
	public class frmSetTopIntercept : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, out int interceptval)
		{
			interceptval = 0;
			List<string> names = BlastContext.Context?.SPDefaultValues?.InterceptNames
				?? Enumerable.Range(1, CDDefinitions.MAX_INTERCEPTS).Select(i => "Strata " + i).ToList();
			using (frmSetTopIntercept dlg = new frmSetTopIntercept { Text = "Top intercept" })
			{
				ComboBoxEdit combo = dlg.AddCombo("Intercept", names.Cast<object>().ToArray(), 0);
				if (!dlg.ShowOK(owner) || combo.SelectedIndex < 0)
					return false;
				interceptval = combo.SelectedIndex;
				return true;
			}
		}
	}

	/// <summary>The horizon of the selected holes: 0 all horizons, n horizon n.</summary>
	public class frmSetHorizon : SimpleDialog
	{
		public static bool Execute(IWin32Window owner, out int horizonval)
		{
			horizonval = 0;
			using (frmSetHorizon dlg = new frmSetHorizon { Text = "Horizon" })
			{
				object[] items = new object[] { "All horizons" }.Concat(Enumerable.Range(1, CDDefinitions.MAX_HORIZONS).Select(i => (object)("Horizon " + i))).ToArray();
				ComboBoxEdit combo = dlg.AddCombo("Horizon", items, 0);
				if (!dlg.ShowOK(owner) || combo.SelectedIndex < 0)
					return false;
				horizonval = combo.SelectedIndex;
				return true;
			}
		}
	}
}
