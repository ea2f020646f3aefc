// Galmevo.SPCommon: a quantities page of the blast report for one group of products (bulk, packaged, inert, initiating, accessories, wireless).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon.Reporting
{
	/// <summary>
	/// Prints, in its Detail area, the blast's consumption of one group of products as a table:
	/// product, quantity, unit, explosive mass and number of holes, with a total mass line for the
	/// explosive groups.
	/// </summary>
	public class QuantitiesTabComponentLink : IPrintable
	{
		/// <summary>
		/// The order of these values is the order of TITLES, because CreateDetail picks the page
		/// title by the value's integer, so a new value needs a title at the same position.
		/// </summary>
		public enum QuantitiesTabViewType
		{
			BulkExplosives,
			PackagedExplosives,
			InertProducts,
			Initiating,
			Accessories,
			WebGen
		}

		/// <summary>
		/// There are six titles for six view types, so an added view type without a title makes
		/// CreateDetail throw an index error.
		/// </summary>
		private static readonly string[] TITLES = { "Bulk explosives", "Packaged explosives", "Inert products", "Initiating systems", "Accessories", "Wireless initiation" };

		/// <summary>
		/// Initialize sets this field before any area is created. The row drawer in CreateDetail
		/// uses it to insert page breaks.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private IPrintingSystem _PrintingSystem;
		private readonly SPBlast _Blast;
		private readonly QuantitiesTabViewType _ViewType;

		public QuantitiesTabComponentLink(SPBlast blast, QuantitiesTabViewType viewType)
		{
			_Blast = blast;
			_ViewType = viewType;
		}

		/// <summary>
		/// Looks for "WebGen", ignoring case, in the name and the group joined by a space. The
		/// space keeps a name ending "Web" and a group starting "Gen" from matching.
		/// </summary>
		private static bool IsWireless(BaseResource r)
		{
			return (r.Name + " " + r.Group).IndexOf("WebGen", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>True when the product belongs to the group.</summary>
		public static bool InGroup(BaseResource r, QuantitiesTabViewType type)
		{
			// An explosive product goes to inert products when it is stemming, otherwise to
			// packaged or bulk by its Packaged flag, so it falls in just one of those three
			// groups. Initiating products are split by IsWireless between Initiating and WebGen.
			// Any other type, or an unknown view type, gives false.
			ExplResource e = r as ExplResource;
			switch (type)
			{
				case QuantitiesTabViewType.BulkExplosives: return e != null && !e.Stemming && !e.Packaged;
				case QuantitiesTabViewType.PackagedExplosives: return e != null && !e.Stemming && e.Packaged;
				case QuantitiesTabViewType.InertProducts: return e != null && e.Stemming;
				case QuantitiesTabViewType.Initiating: return r is ISResource && !IsWireless(r);
				case QuantitiesTabViewType.Accessories: return r is CustomResource || r is ExtraResource;
				case QuantitiesTabViewType.WebGen: return r is ISResource && IsWireless(r);
			}
			return false;
		}

		/// <summary>The quantity in display units and its unit.</summary>
		private static Tuple<string, string> Quantity(ConsumptionItem item)
		{
			// Density consumption is a mass, volume consumption is a hole volume, and reel-off,
			// length and drill consumption are distances. Every other type is shown as a whole
			// count with the unit "No.".
			switch (item.Type)
			{
				case RMConsumptionType.RMCONS_DENSITY:
					return Tuple.Create(UnitsMgr.DisplayStr(item.Quantity, UnitType.Mass, "f1"), UnitsMgr.UnitStr(UnitType.Mass));
				case RMConsumptionType.RMCONS_VOLUME:
					return Tuple.Create(UnitsMgr.DisplayStr(item.Quantity, UnitType.HOLE_VOLUME, "f2"), UnitsMgr.UnitStr(UnitType.HOLE_VOLUME));
				case RMConsumptionType.RMCONS_REELOFF:
				case RMConsumptionType.RMCONS_LENGTH:
				case RMConsumptionType.RMCONS_DRILL:
					return Tuple.Create(UnitsMgr.DisplayStr(item.Quantity, UnitType.Distance, "f1"), UnitsMgr.UnitStr(UnitType.Distance));
				default:
					return Tuple.Create(item.IntQuantity.ToString(), "No.");
			}
		}

		/// <summary>Explosive mass (kg) of the item: bulk mass, or pack weight times packs.</summary>
		private static double Mass(ConsumptionItem item)
		{
			// Stemming products and products that are not explosives give 0. For example, 12 packs
			// at 2.5 kg each give 30 kg. Consumption types other than density and pack also give
			// 0.
			if (!(item.Resource is ExplResource) || (item.Resource as ExplResource).Stemming)
				return 0.0;
			return item.Type == RMConsumptionType.RMCONS_DENSITY ? item.Quantity : item.Type == RMConsumptionType.RMCONS_PACK ? item.PackWeight * item.Quantity : 0.0;
		}

		/// <summary>
		/// The link has no property editor and no help, and it makes no changes that could be
		/// accepted or rejected.
		/// </summary>
		public UserControl PropertyEditorControl => new UserControl();
		public bool CreatesIntersectedBricks => false;
		public void AcceptChanges() { }
		public void RejectChanges() { }
		public void ShowHelp() { }
		public bool SupportsHelp() => false;
		public bool HasPropertyEditor() => false;
		public void Finalize(IPrintingSystem ps, ILink link) { }

		public void Initialize(IPrintingSystem ps, ILink link)
		{
			_PrintingSystem = ps;
		}

		public void CreateArea(string areaName, IBrickGraphics graph)
		{
			// Only the Detail area is drawn. Headers, footers and other areas stay empty.
			if (areaName == "Detail")
				CreateDetail(graph as BrickGraphics);
		}

		private void CreateDetail(BrickGraphics gr)
		{
			gr.PageUnit = GraphicsUnit.Document;
			SizeF page = gr.ClientPageSize;
			RectangleF drawRect = new RectangleF(PointF.Empty, page);
			// Each table row is 25 pixels high, given in document units.
			float line = GraphicsUnitConverter.Convert(25f, GraphicsUnit.Pixel, GraphicsUnit.Document);
			PaddingInfo pad = new PaddingInfo(5, 3, 0, 0);
			float y = 0;
			TextBrick tb = gr.DrawString(TITLES[(int)_ViewType], BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, new RectangleF(0, y, page.Width, BlastIqBlastReportManager.MM(13f)), BorderSide.None);
			tb.Font = BlastIqBlastReportManager._ViewHeadingFont;
			tb.HorzAlignment = HorzAlignment.Center;
			tb.VertAlignment = VertAlignment.Center;
			y += BlastIqBlastReportManager.MM(13f);

			// Only bulk and packaged explosives get a total mass line.
			bool explosives = _ViewType == QuantitiesTabViewType.BulkExplosives || _ViewType == QuantitiesTabViewType.PackagedExplosives;
			// The widths are fractions of the page width. In the row drawer the last column takes
			// what is left: on a 2000-unit page it gets 2000 - 800 - 300 - 300 - 300 = 300, so
			// rounding down leaves no gap.
			float[] widths = { 0.4f, 0.15f, 0.15f, 0.15f, 0.15f };
			string[] heads = { Properties.StrResources.stBlastIqReportHeadingName, "Quantity", "Unit",
				Properties.StrResources.stBlastIqReportHeadingWeight + " (" + UnitsMgr.UnitStr(UnitType.Mass) + ")", Properties.StrResources.stBlastIqReportHeadingNoHoles };
			Action<string[], Color, Font> row = (cells, back, font) =>
			{
				// When the next row would pass the bottom of the current page, a page break is
				// inserted there, and drawRect and y move down one page height. Rows keep using
				// one continuous vertical coordinate.
				if (y + line > drawRect.Bottom)
				{
					_PrintingSystem.InsertPageBreak(drawRect.Bottom);
					drawRect.Offset(0, page.Height);
					y = drawRect.Top;
				}
				float x = 0;
				for (int i = 0; i < cells.Length; i++)
				{
					float w = i == cells.Length - 1 ? page.Width - x : (float)Math.Floor(page.Width * widths[i]);
					TextBrick cell = gr.DrawString(cells[i], new RectangleF(x, y, w, line));
					cell.Font = font;
					cell.BackColor = back;
					cell.VertAlignment = VertAlignment.Center;
					cell.HorzAlignment = i == 0 ? HorzAlignment.Near : HorzAlignment.Center;
					cell.Padding = pad;
					x += w;
				}
				y += line;
			};
			// The heading row is drawn once and is not repeated after a page break.
			row(heads, BlastIqBlastReportManager.COLOR_SUB_HEADING, BlastIqBlastReportManager._FrontPageTableHeadingFont);

			RMConsumption consumption = _Blast.Consumption;
			// A blast with no consumption gives an empty table. Items with no resource are
			// skipped, and the rest are sorted by ResourceString.
			List<ConsumptionItem> items = consumption == null ? new List<ConsumptionItem>() : consumption.Consumption.Values
				.Where(i => i.Resource != null && InGroup(i.Resource, _ViewType)).OrderBy(i => i.ResourceString).ToList();
			foreach (ConsumptionItem item in items)
			{
				var q = Quantity(item);
				double mass = Mass(item);
				// The mass cell is left blank when the item's mass is zero, as it is for stemming
				// and for products that are not explosives.
				row(new[] { item.Resource.Name, q.Item1, q.Item2, mass > 0 ? UnitsMgr.DisplayStr(mass, UnitType.Mass, "f1") : "", item.NumHoles.ToString() },
					Color.Transparent, BlastIqBlastReportManager._FrontPageTableFont);
			}
			// An empty group prints one dash row instead. For the explosive groups, the total is
			// the sum of Mass over the listed items.
			if (items.Count == 0)
				row(new[] { "-", "", "", "", "" }, Color.Transparent, BlastIqBlastReportManager._FrontPageTableFont);
			else if (explosives)
				row(new[] { "Total", "", "", UnitsMgr.DisplayStr(items.Sum(Mass), UnitType.Mass, "f1"), "" }, BlastIqBlastReportManager.COLOR_VERY_LIGHT_GRAY, BlastIqBlastReportManager._FrontPageTableHeadingFont);
		}
	}
}
