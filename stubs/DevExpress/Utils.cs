// Replacement for DevExpress.Utils (not served by any registry) over Windows Forms: alignment and format enums, appearance holders, image collection, tooltips and the flyout panel.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum DefaultBoolean { True, False, Default }
	public enum HorzAlignment { Default, Near, Center, Far }
	public enum VertAlignment { Default, Top, Center, Bottom }
	public enum FormatType { None, Numeric, DateTime, Custom }
	public enum ToolTipType { Default, Standard, SuperTip, Flyout }
	public enum ToolTipLocation { Default, BottomLeft, BottomCenter, BottomRight, TopLeft, TopCenter, TopRight, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom }

	/// <summary>How a value is turned into display text: a .NET format string applied to numbers and dates.</summary>
	public class FormatInfo
	{
		public FormatType FormatType { get; set; }
		public string FormatString { get; set; } = "";

		public string GetDisplayText(object value)
		{
			if (value == null || value == DBNull.Value)
				return "";
			if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable f)
				return f.ToString(FormatString, null);
			return value.ToString();
		}
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseForeColor { get; set; }
		public bool UseFont { get; set; }
		public bool UseTextOptions { get; set; }
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
	}

	/// <summary>Colours, font and text layout of a control part; setting a value switches on its Use flag.</summary>
	public class AppearanceObject
	{
		Color _BackColor = Color.Empty, _ForeColor = Color.Empty;
		Font _Font;
		public AppearanceOptions Options { get; } = new AppearanceOptions();
		public TextOptions TextOptions { get; } = new TextOptions();
		public event EventHandler Changed;

		public Color BackColor { get => _BackColor; set { _BackColor = value; Options.UseBackColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); } }
		public Color ForeColor { get => _ForeColor; set { _ForeColor = value; Options.UseForeColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); } }
		public Font Font { get => _Font; set { _Font = value; Options.UseFont = value != null; Changed?.Invoke(this, EventArgs.Empty); } }

		/// <summary>Copies the set colours and font onto a Windows Forms control.</summary>
		public void ApplyTo(Control c)
		{
			if (Options.UseBackColor && !_BackColor.IsEmpty)
				try { c.BackColor = _BackColor; }
				catch (ArgumentException) { } // a transparent colour on a control that cannot show one
			if (Options.UseForeColor && !_ForeColor.IsEmpty) c.ForeColor = _ForeColor;
			if (Options.UseFont && _Font != null) c.Font = _Font;
		}
	}

	/// <summary>The images of an ImageCollection kept as they were saved, for the resource file.</summary>
	[Serializable]
	public class ImageCollectionStreamer
	{
		public List<Image> Images { get; } = new List<Image>();
	}

	public class ImageCollectionImages : List<Image>
	{
		readonly Dictionary<int, string> _Keys = new Dictionary<int, string>();
		public void SetKeyName(int index, string name) => _Keys[index] = name;
	}

	/// <summary>An indexed list of images that bar items and buttons pick their glyphs from.</summary>
	public class ImageCollection : Component, ISupportInitialize
	{
		public ImageCollection() { }
		public ImageCollection(IContainer container) { container?.Add(this); }
		public ImageCollectionImages Images { get; } = new ImageCollectionImages();

		public ImageCollectionStreamer ImageStream
		{
			get { var s = new ImageCollectionStreamer(); s.Images.AddRange(Images); return s; }
			set { Images.Clear(); if (value != null) Images.AddRange(value.Images); }
		}

		public Image GetImage(int index) => index >= 0 && index < Images.Count ? Images[index] : null;

		public void BeginInit() { }
		public void EndInit() { }
	}

	public class ToolTipItem
	{
		public string Text { get; set; }
		public Image Image { get; set; }
	}

	public class SuperToolTip
	{
		public List<ToolTipItem> Items { get; } = new List<ToolTipItem>();
	}

	public class ToolTipControllerShowEventArgs : EventArgs
	{
		public bool AutoHide { get; set; } = true;
		public SuperToolTip SuperTip { get; set; }
		public ToolTipType ToolTipType { get; set; }
		public bool ShowBeak { get; set; }
		public bool Rounded { get; set; }
		public ToolTipLocation ToolTipLocation { get; set; }
	}

	/// <summary>Shows hints (text and images) in a small popup next to a screen point.</summary>
	public class ToolTipController : Component
	{
		ToolStripDropDown _Popup;
		Timer _HideTimer;

		public ToolTipController() { }
		public ToolTipController(IContainer container) { container?.Add(this); }

		const int AutoPopDelay = 5000;
		public bool ShowBeak { get; set; }

		public void ShowHint(ToolTipControllerShowEventArgs args, Point screenPoint)
		{
			HideHint();
			_Popup = new ToolStripDropDown { AutoClose = false, BackColor = SystemColors.Info, Padding = new Padding(3) };
			if (args.SuperTip != null)
				foreach (var item in args.SuperTip.Items)
				{
					if (item.Image != null)
						_Popup.Items.Add(new ToolStripLabel(item.Image) { ImageScaling = ToolStripItemImageScaling.None, AutoSize = true });
					if (!string.IsNullOrEmpty(item.Text))
						_Popup.Items.Add(new ToolStripLabel(item.Text) { TextAlign = ContentAlignment.MiddleLeft });
				}
			if (_Popup.Items.Count == 0)
				return;
			Size sz = _Popup.GetPreferredSize(Size.Empty);
			Point p = screenPoint;
			switch (args.ToolTipLocation)
			{
				case ToolTipLocation.TopLeft: p.Offset(-sz.Width, -sz.Height); break;
				case ToolTipLocation.TopRight: case ToolTipLocation.TopCenter: p.Offset(0, -sz.Height); break;
				case ToolTipLocation.BottomLeft: p.Offset(-sz.Width, 16); break;
				default: p.Offset(0, 16); break;
			}
			_Popup.Show(p);
			if (args.AutoHide)
			{
				_HideTimer = new Timer { Interval = AutoPopDelay };
				_HideTimer.Tick += (s, e) => HideHint();
				_HideTimer.Start();
			}
		}

		public void HideHint()
		{
			_HideTimer?.Dispose();
			_HideTimer = null;
			if (_Popup != null)
			{
				_Popup.Close();
				_Popup.Dispose();
				_Popup = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) HideHint();
			base.Dispose(disposing);
		}
	}

	/// <summary>A panel that stays hidden over its form until it is shown; its content sits in a FlyoutPanelControl.</summary>
	public class FlyoutPanel : Panel, ISupportInitialize
	{
		public FlyoutPanel() { Visible = false; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	/// <summary>The content area of a FlyoutPanel.</summary>
	public class FlyoutPanelControl : Panel, ISupportInitialize
	{
		FlyoutPanel _FlyoutPanel;
		public FlyoutPanelControl() { Dock = DockStyle.Fill; }
		public FlyoutPanel FlyoutPanel
		{
			get => _FlyoutPanel;
			set { _FlyoutPanel = value; if (value != null && Parent != value) value.Controls.Add(this); }
		}
		public void BeginInit() { }
		public void EndInit() { }
	}
}
