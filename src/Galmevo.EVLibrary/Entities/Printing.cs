// Galmevo.EVLibrary: printing entity owners to scale (viewports, the panel brick, the print manager, logo options).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DevExpress.XtraPrinting;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Something that prints itself into a rectangle through a viewport.
	/// </summary>
	public interface IScalePrint
	{
		void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint);
		/// <summary>Data handed to the after-paint callback of the brick that printed this.</summary>
		object GetAfterPrintRenderData();
	}

	/// <summary>
	/// Maps world coordinates into a printed rectangle and says how to colour and letter it.
	/// </summary>
	public interface IScalePrintViewport
	{
		Point WorldToRect(T3DVector coords, Rectangle rect);
		/// <summary>The colour to print for color (black for everything but white in black and white).</summary>
		Color CheckPrintColor(Color color);
		Font TextPrintFont { get; }
		bool BlackAndWhite { get; }
		/// <summary>Tells the viewport the printed area, its clip area and the document units per millimetre.</summary>
		void SetPrintRegion(Rectangle printRect, Rectangle clipRect, float unitsPerMM);
	}

	/// <summary>
	/// A viewport that maps world X and Y straight onto the page (legends and other page drawing).
	/// </summary>
	public class IdentityViewport : IScalePrintViewport, IDisposable
	{
		Font _TextPrintFont = new Font("Tahoma", 8f);

		public Font TextPrintFont
		{
			get { return _TextPrintFont; }
			set { _TextPrintFont = value; }
		}

		public bool BlackAndWhite { get; set; }

		public Point WorldToRect(T3DVector coords, Rectangle rect)
		{
			return new Point((int)Math.Round(coords.X), (int)Math.Round(coords.Y));
		}

		public Color CheckPrintColor(Color color)
		{
			return PrintColors.Check(color, BlackAndWhite);
		}

		public void SetPrintRegion(Rectangle printRect, Rectangle clipRect, float unitsPerMM)
		{
		}

		public void Dispose()
		{
			if (_TextPrintFont != null)
				_TextPrintFont.Dispose();
			_TextPrintFont = null;
		}
	}

	internal static class PrintColors
	{
		public static Color Check(Color color, bool blackAndWhite)
		{
			if (!blackAndWhite || color.IsEmpty)
				return color;
			return color.ToArgb() == Color.White.ToArgb() ? Color.White : Color.Black;
		}
	}

	/// <summary>
	/// The viewport of report pictures: world points go through a transform, are scaled by the
	/// print scale (page units per world unit) and centred in the target rectangle, Y up.
	/// </summary>
	public class DefaultReportViewport : IScalePrintViewport
	{
		protected int _Width;
		protected int _Height;
		protected T3DTransform _Transform;
		protected double _PrintScale;
		protected double _TextSize;
		protected bool _BlackAndWhite;
		protected Font _PrintFont;
		protected Rectangle _DrawRect;

		protected DefaultReportViewport() { }

		public DefaultReportViewport(int width, int height, T3DTransform transform, double printScale, double textSize, bool blackAndWhite)
		{
			_Width = width;
			_Height = height;
			_Transform = transform;
			_PrintScale = printScale;
			_TextSize = textSize;
			_BlackAndWhite = blackAndWhite;
			// The text size is in millimetres.
			_PrintFont = new Font("Tahoma", textSize > 0 ? MMToPoint((float)textSize) : 8f);
			_DrawRect = new Rectangle(0, 0, width, height);
		}

		/// <summary>Millimetres in document units (1/300 inch).</summary>
		public static float MMToDocument(float mm)
		{
			return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);
		}

		/// <summary>Millimetres in points (1/72 inch).</summary>
		public static float MMToPoint(float mm)
		{
			return mm * 72f / 25.4f;
		}

		public Font TextPrintFont
		{
			get { return _PrintFont; }
		}

		public bool BlackAndWhite
		{
			get { return _BlackAndWhite; }
		}

		public virtual Point WorldToRect(T3DVector coords, Rectangle rect)
		{
			T3DVector v = new T3DVector(coords);
			if (_Transform != null)
				_Transform.ApplyTransform(v);
			double dX = v.X * _PrintScale;
			double dY = v.Y * _PrintScale;
			return new Point(Convert.ToInt32(dX + (rect.Left + rect.Right) / 2),
				Convert.ToInt32(-dY + (rect.Top + rect.Bottom) / 2));
		}

		public Color CheckPrintColor(Color color)
		{
			return PrintColors.Check(color, _BlackAndWhite);
		}

		public void SetPrintRegion(Rectangle printRect, Rectangle clipRect, float unitsPerMM)
		{
			_DrawRect = printRect;
		}
	}

	/// <summary>
	/// A brick that prints an IScalePrint through a viewport, with optional paint callbacks before
	/// and after it.
	/// </summary>
	public class PrintablePanelBrick : VisualBrick
	{
		readonly IScalePrint _Owner;
		readonly IScalePrintViewport _Viewport;
		readonly BeforeBrickPaint _BeforePaint;
		readonly AfterBrickPaint _AfterPaint;
		readonly object _Data;

		public PrintablePanelBrick(IScalePrint owner, IScalePrintViewport viewport, BeforeBrickPaint beforePaint, AfterBrickPaint afterPaint, object data)
		{
			_Owner = owner;
			_Viewport = viewport;
			_BeforePaint = beforePaint;
			_AfterPaint = afterPaint;
			_Data = data;
			Sides = BorderSide.None;
			BackColor = Color.White;
		}

		public override void Draw(Graphics gr, RectangleF rect)
		{
			Region clip = gr.Clip;
			gr.SetClip(rect);
			try
			{
				object data = _Data ?? (_Owner == null ? null : _Owner.GetAfterPrintRenderData());
				if (_BeforePaint != null)
					_BeforePaint(gr, rect, data);
				if (_Owner != null)
					_Owner.PrintRender(gr, Rectangle.Round(rect), _Viewport, 0f);
				if (_AfterPaint != null)
					_AfterPaint(gr, rect, data);
			}
			finally
			{
				gr.Clip = clip;
			}
		}
	}

	/// <summary>
	/// Prints a data owner to scale on a page of a printing system: a title line, then the owner
	/// drawn through the viewport in the rest of the page.
	/// </summary>
	public class BaseScalePrintManager
	{
		protected PrintingSystem _PrintingSystem;
		protected IScalePrint _DataOwner;
		protected IScalePrintViewport _Viewport;
		protected AfterBrickPaint _AfterBrickPaint;
		protected string _ReportTitle;

		public BaseScalePrintManager(PrintingSystem ps, IScalePrint dataOwner, IScalePrintViewport viewport, AfterBrickPaint afterBrickPaint, string reportTitle)
		{
			_PrintingSystem = ps;
			_DataOwner = dataOwner;
			_Viewport = viewport;
			_AfterBrickPaint = afterBrickPaint;
			_ReportTitle = reportTitle ?? "";
			TextSize = 8;
		}

		public PrintingSystem PrintingSystem
		{
			get { return _PrintingSystem; }
		}

		public string ReportTitle
		{
			get { return _ReportTitle; }
			set { _ReportTitle = value ?? ""; }
		}

		public bool BlackAndWhite { get; set; }

		/// <summary>Text size in points.</summary>
		public int TextSize { get; set; }

		/// <summary>Builds the document: title, then the owner's picture in the rest of the page.</summary>
		public virtual void CreateDocument()
		{
			_PrintingSystem.Begin();
			BrickGraphics gr = _PrintingSystem.Graph;
			gr.PageUnit = GraphicsUnit.Document;
			SizeF page = gr.ClientPageSize;
			float titleHeight = 0;
			if (_ReportTitle.Length > 0)
			{
				gr.Font = new Font("Tahoma", Math.Max(6, TextSize + 4), FontStyle.Bold);
				titleHeight = gr.MeasureString(_ReportTitle).Height + DefaultReportViewport.MMToDocument(2);
				gr.DrawString(_ReportTitle, Color.Black, new RectangleF(0, 0, page.Width, titleHeight), BorderSide.None);
			}
			RectangleF area = new RectangleF(0, titleHeight, page.Width, page.Height - titleHeight);
			_Viewport.SetPrintRegion(Rectangle.Truncate(area), Rectangle.Truncate(area), DefaultReportViewport.MMToDocument(1));
			gr.DrawBrick(new PrintablePanelBrick(_DataOwner, _Viewport, null, _AfterBrickPaint, null), area);
			_PrintingSystem.End();
		}

		/// <summary>A grey-scale copy of the image (luminance weights 0.3, 0.59, 0.11).</summary>
		public static Bitmap ConvertToGreyScale(Bitmap original)
		{
			Bitmap result = new Bitmap(original.Width, original.Height);
			ColorMatrix matrix = new ColorMatrix(new float[][]
			{
				new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
				new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
				new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
				new float[] { 0, 0, 0, 1, 0 },
				new float[] { 0, 0, 0, 0, 1 }
			});
			using (Graphics g = Graphics.FromImage(result))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix);
				g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
			}
			return result;
		}
	}

	/// <summary>
	/// The logo images printed on reports (file locations, set by the user).
	/// </summary>
	public static class PrintOptions
	{
		public static string Image1Location { get; set; } = "";
		public static string Image2Location { get; set; } = "";

		/// <summary>The first logo, or null when none is set or the file is missing or unreadable.</summary>
		public static Bitmap Image1()
		{
			if (string.IsNullOrEmpty(Image1Location) || !File.Exists(Image1Location))
				return null;
			try
			{
				return new Bitmap(Image1Location);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
