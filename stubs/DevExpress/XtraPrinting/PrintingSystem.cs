// Replacement for DevExpress.XtraPrinting (not served by any registry): the printing system that
// collects bricks, breaks them into pages, and the links (component and composite) that fill it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraPrinting.Preview;

namespace DevExpress.XtraPrinting
{
	public interface IBrickGraphics
	{
	}

	public interface IPrintingSystem
	{
		/// <summary>Ends the current page at pos (in the units of the brick graphics' PageUnit).</summary>
		void InsertPageBreak(float pos);
	}

	public interface ILink
	{
		void CreateDocument();
	}

	/// <summary>A component that fills the areas of a document ("MarginalHeader", "MarginalFooter", "Detail").</summary>
	public interface IPrintable
	{
		UserControl PropertyEditorControl { get; }
		bool CreatesIntersectedBricks { get; }
		void AcceptChanges();
		void RejectChanges();
		void ShowHelp();
		bool SupportsHelp();
		bool HasPropertyEditor();
		void Initialize(IPrintingSystem ps, ILink link);
		void Finalize(IPrintingSystem ps, ILink link);
		void CreateArea(string areaName, IBrickGraphics graph);
	}

	public delegate void AfterBrickPaint(Graphics gr, RectangleF rect, object data);
	public delegate void BeforeBrickPaint(Graphics gr, RectangleF rect, object data);

	public enum MarginSide { Left, Top, Right, Bottom }

	public class MarginsChangeEventArgs : EventArgs
	{
		public MarginSide Side { get; }
		/// <summary>The new margin in hundredths of an inch.</summary>
		public float Value { get; }

		public MarginsChangeEventArgs(MarginSide side, float value)
		{
			Side = side;
			Value = value;
		}
	}

	public delegate void MarginsChangeEventHandler(object sender, MarginsChangeEventArgs e);

	public class PdfDocumentOptions
	{
		public string Author { get; set; } = "";
		public string Application { get; set; } = "";
		public string Subject { get; set; } = "";
		public string Title { get; set; } = "";
	}

	public class PdfExportOptions
	{
		public PdfDocumentOptions DocumentOptions { get; } = new PdfDocumentOptions();
		public bool Compressed { get; set; } = true;
		public bool ConvertImagesToJpeg { get; set; }
		public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;
	}

	public class ExportOptions
	{
		public PdfExportOptions Pdf { get; } = new PdfExportOptions();
	}

	/// <summary>Paper, orientation and margins (hundredths of an inch) of a printing system.</summary>
	public class XtraPageSettings
	{
		private readonly PrintingSystem _Owner;
		private PaperKind _PaperKind = PaperKind.A4;
		private bool _Landscape;
		private readonly int[] _Margins = { 100, 100, 100, 100 };
		private PageSettings _PageSettings;

		internal XtraPageSettings(PrintingSystem owner) { _Owner = owner; }

		public PaperKind PaperKind
		{
			get => _PaperKind;
			set { if (_PaperKind != value) { _PaperKind = value; _Owner.OnPageSettingsChanged(); } }
		}

		public bool Landscape
		{
			get => _Landscape;
			set { if (_Landscape != value) { _Landscape = value; _Owner.OnPageSettingsChanged(); } }
		}

		public int LeftMargin { get => _Margins[0]; set => SetMargin(MarginSide.Left, value); }
		public int TopMargin { get => _Margins[1]; set => SetMargin(MarginSide.Top, value); }
		public int RightMargin { get => _Margins[2]; set => SetMargin(MarginSide.Right, value); }
		public int BottomMargin { get => _Margins[3]; set => SetMargin(MarginSide.Bottom, value); }

		/// <summary>The smallest margins the paper allows (the printer's unprintable edge).</summary>
		public Margins MinMargins { get; } = new Margins(20, 20, 20, 20);

		/// <summary>The framework page settings; its PaperSize gives the size of custom paper.</summary>
		public PageSettings PageSettings => _PageSettings ?? (_PageSettings = new PageSettings());

		internal Margins Margins => new Margins(_Margins[0], _Margins[2], _Margins[1], _Margins[3]);

		private void SetMargin(MarginSide side, int value)
		{
			if (_Margins[(int)side] == value)
				return;
			_Margins[(int)side] = value;
			_Owner.OnMarginsChanged(side, value);
		}

		internal void SetMargins(Margins m)
		{
			LeftMargin = m.Left;
			TopMargin = m.Top;
			RightMargin = m.Right;
			BottomMargin = m.Bottom;
		}

		/// <summary>
		/// Takes orientation, margins and paper from the framework page settings; a value the
		/// settings cannot give (no printer installed) is left as it is.
		/// </summary>
		public void Assign(PageSettings pageSettings)
		{
			Landscape = Try(() => pageSettings.Landscape, Landscape);
			Margins m = Try(() => pageSettings.Margins, null);
			if (m != null)
				SetMargins(m);
			PaperSize size = Try(() => pageSettings.PaperSize, null);
			if (size != null)
			{
				PageSettings.PaperSize = size;
				PaperKind = size.Kind;
			}
		}

		private static T Try<T>(Func<T> get, T fallback)
		{
			try { return get(); }
			catch (InvalidPrinterException) { return fallback; }
		}

		/// <summary>Portrait paper size in hundredths of an inch.</summary>
		private Size PaperSizePortrait()
		{
			switch (_PaperKind)
			{
				case PaperKind.A4: return new Size(827, 1169);
				case PaperKind.A3: return new Size(1169, 1654);
				case PaperKind.A5: return new Size(583, 827);
				case PaperKind.Letter: return new Size(850, 1100);
				case PaperKind.Legal: return new Size(850, 1400);
				case PaperKind.Tabloid: return new Size(1100, 1700);
				case PaperKind.Executive: return new Size(725, 1050);
			}
			PaperSize custom = _PageSettings == null ? null : Try(() => _PageSettings.PaperSize, null);
			if (custom != null && custom.Width > 0 && custom.Height > 0)
				return new Size(Math.Min(custom.Width, custom.Height), Math.Max(custom.Width, custom.Height));
			return new Size(827, 1169);
		}

		/// <summary>The page size in document units, turned for landscape.</summary>
		internal SizeF PageSizeDoc
		{
			get
			{
				Size s = PaperSizePortrait();
				return _Landscape ? new SizeF(s.Height * 3f, s.Width * 3f) : new SizeF(s.Width * 3f, s.Height * 3f);
			}
		}

		internal SizeF ClientSizeDoc
		{
			get
			{
				SizeF p = PageSizeDoc;
				return new SizeF(p.Width - (LeftMargin + RightMargin) * 3f, p.Height - (TopMargin + BottomMargin) * 3f);
			}
		}
	}

	/// <summary>One laid-out page: its size and its bricks placed in document units from the page's top left.</summary>
	public class Page
	{
		internal readonly SizeF Size;
		/// <summary>Left edge and width of the area inside the margins.</summary>
		internal readonly float Left, Width;
		internal readonly List<KeyValuePair<Brick, RectangleF>> Bricks = new List<KeyValuePair<Brick, RectangleF>>();

		internal Page(SizeF size, float left, float width)
		{
			Size = size;
			Left = left;
			Width = width;
		}
	}

	public class PageList : List<Page>
	{
	}

	public class PrintingSystem : Component, IPrintingSystem, ISupportInitialize
	{
		// Designer code brackets its set-up with these; the pages are built on demand, so nothing waits for EndInit.
		public void BeginInit() { }

		public void EndInit() { }

		private readonly List<Brick> _Bricks = new List<Brick>();
		private readonly List<float> _Breaks = new List<float>();
		private PrintPreviewFormEx _PreviewForm;

		public PrintingSystem(IContainer container) : this()
		{
			container.Add(this);
		}

		public PrintingSystem()
		{
			PageSettings = new XtraPageSettings(this);
			Graph = new BrickGraphics(this);
		}

		public BrickGraphics Graph { get; }
		public XtraPageSettings PageSettings { get; }
		public PageList Pages { get; } = new PageList();
		public ExportOptions ExportOptions { get; } = new ExportOptions();
		/// <summary>The current margins in hundredths of an inch.</summary>
		public Margins PageMargins => PageSettings.Margins;

		public event MarginsChangeEventHandler AfterMarginsChange;
		public event EventHandler PageSettingsChanged;

		public PrintPreviewFormEx PreviewFormEx => _PreviewForm == null || _PreviewForm.IsDisposed ? (_PreviewForm = new PrintPreviewFormEx(this)) : _PreviewForm;

		internal void OnPageSettingsChanged() => PageSettingsChanged?.Invoke(this, EventArgs.Empty);
		internal void OnMarginsChanged(MarginSide side, float value) => AfterMarginsChange?.Invoke(this, new MarginsChangeEventArgs(side, value));

		/// <summary>Starts a new document: bricks, page breaks and pages are cleared.</summary>
		public void Begin()
		{
			_Bricks.Clear();
			_Breaks.Clear();
			Pages.Clear();
		}

		/// <summary>Lays the bricks drawn since Begin out on pages.</summary>
		public void End()
		{
			Pages.Clear();
			Pages.AddRange(BuildPages());
			_Bricks.Clear();
			_Breaks.Clear();
		}

		public void InsertPageBreak(float pos)
		{
			_Breaks.Add(GraphicsUnitConverter.Convert(pos, Graph.PageUnit, GraphicsUnit.Document));
		}

		internal void AddBrick(Brick brick) => _Bricks.Add(brick);

		/// <summary>
		/// Detail bricks run on down one long column; a page ends at an inserted break or when the
		/// client height is full, and holds the bricks whose top lies on it. Marginal header and
		/// footer bricks repeat on every page inside the top and bottom margins.
		/// </summary>
		private List<Page> BuildPages()
		{
			const float EPS = 0.5f;
			SizeF pageSize = PageSettings.PageSizeDoc, client = PageSettings.ClientSizeDoc;
			Margins m = PageMargins;
			float left = m.Left * 3f, top = m.Top * 3f;
			var detail = _Bricks.Where(b => b.Modifier != BrickModifier.MarginalHeader && b.Modifier != BrickModifier.MarginalFooter).ToList();
			var breaks = _Breaks.OrderBy(b => b).ToList();
			var pages = new List<Page>();
			float start = 0f;
			do
			{
				float end = start + Math.Max(client.Height, 1f);
				foreach (float b in breaks)
					if (b > start + EPS && b < end) { end = b; break; }
				// A brick that would cross the page bottom starts the next page (unless it is the
				// first thing on the page and taller than it); the earlier end may cut others too.
				Brick cut;
				while ((cut = detail.FirstOrDefault(b => b.Rect.Top > start + EPS && b.Rect.Top < end - EPS && b.Rect.Bottom > end + EPS)) != null)
					end = cut.Rect.Top;
				Page page = new Page(pageSize, left, client.Width);
				foreach (Brick b in _Bricks)
				{
					RectangleF r = b.Rect;
					if (b.Modifier == BrickModifier.MarginalHeader)
						r.Offset(left, PageSettings.MinMargins.Top * 3f);
					else if (b.Modifier == BrickModifier.MarginalFooter)
						r.Offset(left, pageSize.Height - m.Bottom * 3f);
					else if (r.Top >= start - EPS && r.Top < end - EPS)
						r.Offset(left, top - start);
					else
						continue;
					page.Bricks.Add(new KeyValuePair<Brick, RectangleF>(b, r));
				}
				pages.Add(page);
				start = end;
			}
			while (detail.Any(b => b.Rect.Top >= start - EPS));
			return pages;
		}

		public void ExportToPdf(string path) => PdfExporter.Export(this, path, null);

		public void ExportToPdf(System.IO.Stream stream) => PdfExporter.Export(this, null, stream);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_PreviewForm?.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>Draws bricks into its printing system; positions and sizes are in PageUnit.</summary>
	public class BrickGraphics : IBrickGraphics
	{
		private readonly Stack<List<Brick>> _Unions = new Stack<List<Brick>>();

		internal BrickGraphics(PrintingSystem ps) { PrintingSystem = ps; }

		public PrintingSystem PrintingSystem { get; }
		public GraphicsUnit PageUnit { get; set; } = GraphicsUnit.Pixel;
		public BrickModifier Modifier { get; set; } = BrickModifier.Detail;
		public Font Font { get; set; } = new Font("Tahoma", 9f);
		public Color ForeColor { get; set; } = Color.Black;
		public Color BackColor { get; set; } = Color.Transparent;
		public Color BorderColor { get; set; } = Color.Black;
		public BrickStringFormat StringFormat { get; set; } = new BrickStringFormat(StringAlignment.Near, StringAlignment.Near);

		/// <summary>The page size inside the margins.</summary>
		public SizeF ClientPageSize
		{
			get
			{
				SizeF s = PrintingSystem.PageSettings.ClientSizeDoc;
				return new SizeF(ToUnit(s.Width), ToUnit(s.Height));
			}
		}

		private float ToUnit(float doc) => GraphicsUnitConverter.Convert(doc, GraphicsUnit.Document, PageUnit);
		private float FromUnit(float v) => GraphicsUnitConverter.Convert(v, PageUnit, GraphicsUnit.Document);

		public Brick DrawBrick(Brick brick, RectangleF rect)
		{
			brick.Rect = GraphicsUnitConverter.Convert(rect, PageUnit, GraphicsUnit.Document);
			brick.Modifier = Modifier;
			PrintingSystem.AddBrick(brick);
			foreach (var u in _Unions)
				u.Add(brick);
			return brick;
		}

		private T Styled<T>(T brick, Color fore, Color back, BorderSide sides) where T : VisualBrick
		{
			brick.Style.ForeColor = fore;
			brick.Style.BackColor = back;
			brick.Style.BorderColor = BorderColor;
			brick.Style.Sides = sides;
			brick.Style.Font = Font;
			return brick;
		}

		public TextBrick DrawString(string text, RectangleF rect) => DrawString(text, ForeColor, rect, BorderSide.All);

		public TextBrick DrawString(string text, Color foreColor, RectangleF rect, BorderSide sides)
		{
			TextBrick tb = Styled(new TextBrick { Text = text ?? "", StringFormat = StringFormat }, foreColor, BackColor, sides);
			return (TextBrick)DrawBrick(tb, rect);
		}

		public PageInfoBrick DrawPageInfo(PageInfo pageInfo, string format, Color foreColor, RectangleF rect, BorderSide sides)
		{
			PageInfoBrick pb = Styled(new PageInfoBrick { PageInfo = pageInfo, Format = format, StringFormat = StringFormat }, foreColor, BackColor, sides);
			return (PageInfoBrick)DrawBrick(pb, rect);
		}

		public ImageBrick DrawImage(Image image, RectangleF rect) => DrawImage(image, rect, BorderSide.All, BackColor);

		public ImageBrick DrawImage(Image image, RectangleF rect, BorderSide sides, Color backColor)
		{
			ImageBrick ib = Styled(new ImageBrick { Image = image }, ForeColor, backColor, sides);
			return (ImageBrick)DrawBrick(ib, rect);
		}

		public SizeF MeasureString(string text) => MeasureString(text, Font);

		public SizeF MeasureString(string text, Font font) => Measure(text, font, 0f);

		/// <summary>The size of the text wrapped at the given width (in PageUnit).</summary>
		public SizeF MeasureString(string text, int width) => Measure(text, Font, FromUnit(width));

		private SizeF Measure(string text, Font font, float widthDoc)
		{
			SizeF s = TextLayout.Measure(new GdiCanvas.Measurer(), text ?? "", font, widthDoc);
			return new SizeF(ToUnit(s.Width), ToUnit(s.Height));
		}

		/// <summary>Starts collecting the bricks drawn until EndUnionRect.</summary>
		public void BeginUnionRect() => _Unions.Push(new List<Brick>());

		/// <summary>The rectangle (in PageUnit) enclosing the bricks drawn since BeginUnionRect.</summary>
		public RectangleF EndUnionRect()
		{
			List<Brick> bricks = _Unions.Pop();
			if (bricks.Count == 0)
				return RectangleF.Empty;
			RectangleF u = bricks[0].Rect;
			foreach (Brick b in bricks)
				u = RectangleF.Union(u, b.Rect);
			return GraphicsUnitConverter.Convert(u, GraphicsUnit.Document, PageUnit);
		}
	}

	/// <summary>Common part of the links: page set-up handed to the printing system on CreateDocument.</summary>
	public abstract class LinkBase : Component, ILink
	{
		protected LinkBase(PrintingSystem ps)
		{
			PrintingSystem = ps ?? new PrintingSystem();
			Margins m = PrintingSystem.PageMargins;
			Margins = new Margins(m.Left, m.Right, m.Top, m.Bottom);
			Landscape = PrintingSystem.PageSettings.Landscape;
			PaperKind = PrintingSystem.PageSettings.PaperKind;
		}

		public PrintingSystem PrintingSystem { get; }
		public bool Landscape { get; set; }
		public PaperKind PaperKind { get; set; }
		/// <summary>Margins in hundredths of an inch.</summary>
		public Margins Margins { get; set; }

		protected void ApplyPageSettings()
		{
			PrintingSystem.PageSettings.PaperKind = PaperKind;
			PrintingSystem.PageSettings.Landscape = Landscape;
			PrintingSystem.PageSettings.SetMargins(Margins);
		}

		public abstract void CreateDocument();
	}

	/// <summary>Builds a document from an IPrintable component.</summary>
	public class PrintableComponentLink : LinkBase
	{
		public PrintableComponentLink(PrintingSystem ps) : base(ps) { }

		public IPrintable Component { get; set; }

		public override void CreateDocument()
		{
			ApplyPageSettings();
			PrintingSystem ps = PrintingSystem;
			ps.Begin();
			if (Component != null)
			{
				Component.Initialize(ps, this);
				foreach (var area in new[] { BrickModifier.MarginalHeader, BrickModifier.MarginalFooter, BrickModifier.Detail })
				{
					ps.Graph.Modifier = area;
					Component.CreateArea(area.ToString(), ps.Graph);
				}
				ps.Graph.Modifier = BrickModifier.Detail;
				Component.Finalize(ps, this);
			}
			ps.End();
		}
	}

	/// <summary>Joins the documents of several links, one after the other, in its printing system.</summary>
	public class CompositeLink : LinkBase
	{
		public CompositeLink(PrintingSystem ps) : base(ps) { }

		public List<LinkBase> Links { get; } = new List<LinkBase>();

		public override void CreateDocument()
		{
			ApplyPageSettings();
			var pages = new List<Page>();
			foreach (LinkBase link in Links)
			{
				link.Landscape = Landscape;
				link.PaperKind = PaperKind;
				link.CreateDocument();
				pages.AddRange(link.PrintingSystem.Pages);
			}
			PrintingSystem.Pages.Clear();
			PrintingSystem.Pages.AddRange(pages);
		}
	}
}
