/*
 * Draws the front page of a blast summary report as DevExpress printing bricks. The printing
 * system first calls Initialize, which stores the IPrintingSystem needed for page breaks, and then
 * CreateArea, which draws only the "Detail" area through CreateDetail. CreateDetail works from top
 * to bottom with a running y coordinate in document units: two logos, a title with today's
 * site-local date, a two-column block of site, region, plan and fire date, and then tag and KPI
 * tables chosen by the report element flags. Before each table row is drawn, CheckIncrementY
 * inserts a page break if the row would not fit. The timezone helpers convert UTC to site time
 * using the site's configured time zone id, or the machine's local zone when that id is missing or
 * cannot be found.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing;

using DevExpress.XtraPrinting;
using DevExpress.Utils;

using System.ComponentModel;
using Cosmos.PlanMetadata.Contracts.Get;
using Cosmos.SiteConfig.Contracts.Get;
using Galmevo.RMLibrary;
using System.Windows.Forms;

namespace Galmevo.SPCommon.Reporting
{
	using static BlastIqBlastReportManager;

	/// <summary>
	/// The constructor sets every report input once as a read-only field. Drawing only reads these
	/// fields, so one instance can render the same front page again.
	/// </summary>
	public class FrontPageViewComponentLink : IPrintable
	{
		/// <summary>
		/// Stays null until Initialize runs. CheckIncrementY dereferences it, so CreateArea must
		/// not be called before Initialize.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private IPrintingSystem _PrintingSystem = null;

		private readonly SPBlast _Blast;
		private readonly PlanTags _BlastTags;
		private readonly KpiArray _BlastKpis;
		private readonly KpiSiteConfig _KpiSiteConfig;
		private readonly PlanTagSiteConfig _TagSiteConfig;
		/// <summary>
		/// Null means the blast has not been fired, and the page then prints the unfired text in
		/// place of a date.
		/// </summary>
		private readonly DateTime? _DateFired;
		/// <summary>
		/// Flags that decide whether the tag table, the KPI table or both are drawn.
		/// </summary>
		private readonly BlastIqBlastReportManager.ReportElements _ReportElements;

		public FrontPageViewComponentLink
		(
			SPBlast blast,
			KpiArray blastKpis,
			PlanTags blastTags,
			KpiSiteConfig kpiSiteConfig,
			PlanTagSiteConfig tagSiteConfig,
			DateTime? dateFired,
			BlastIqBlastReportManager.ReportElements reportElements
		)
		{
			this._Blast = blast;
			this._BlastKpis = blastKpis;
			this._BlastTags = blastTags;
			this._KpiSiteConfig = kpiSiteConfig;
			this._TagSiteConfig = tagSiteConfig;
			this._DateFired = dateFired;
			this._ReportElements = reportElements;
		}

		#region IPrintable Members
		/// <summary>
		/// A new empty control is returned on each call. HasPropertyEditor returns false, so no
		/// editor is offered.
		/// </summary>
		public UserControl PropertyEditorControl { get { return new UserControl(); } }

		public bool CreatesIntersectedBricks { get { return false; } }

		public void AcceptChanges()
		{ }

		/// <summary>
		/// The string comparison is ordinal and case-sensitive. Any area other than "Detail" gets
		/// no bricks, and a null name throws.
		/// </summary>
		public void CreateArea(string areaName, IBrickGraphics graph)
		{
			if (areaName.Equals("Detail"))
				CreateDetail(graph);
		}

		/// <summary>
		/// Keeps the printing system so that CheckIncrementY can insert page breaks while the
		/// detail area is drawn.
		/// </summary>
		public void Initialize(IPrintingSystem ps, ILink link)
		{
			_PrintingSystem = ps;
		}

		public void Finalize(IPrintingSystem ps, ILink link) { }

		public bool HasPropertyEditor()
		{ return false; }

		public void RejectChanges()
		{ }

		public void ShowHelp()
		{ }

		public bool SupportsHelp()
		{ return false; }
		#endregion

		private void CreateDetail(IBrickGraphics graph)
		{
			// The cast uses as, so any graphics object that is not a BrickGraphics becomes null
			// and the next line throws.
			BrickGraphics gr = graph as BrickGraphics;
			// Document units are 1/300 inch, and every coordinate below is in these units.
			gr.PageUnit = System.Drawing.GraphicsUnit.Document;
			SizeF pageSize = gr.ClientPageSize;
			RectangleF drawRect = new RectangleF(new PointF(), pageSize);
			// Half the page, rounded down. A width of 2001 gives 1000, so body rows draw their
			// second cell with drawRect.Width - cellWidth (1001) to reach the right edge.
			float cellWidth = (float)Math.Floor(drawRect.Width/2);

			float frontColumn1x = drawRect.Left;
			// The text in each column is inset 10 pixels from the column's left edge.
			float columnTextOffsetX = frontColumn1x + GraphicsUnitConverter.Convert(10, GraphicsUnit.Pixel, GraphicsUnit.Document);

			float frontColumn2x = frontColumn1x + cellWidth;
			float columnTextOffsetX2 = frontColumn2x + GraphicsUnitConverter.Convert(10, GraphicsUnit.Pixel, GraphicsUnit.Document);

			float headingWidth = GraphicsUnitConverter.Convert(60, GraphicsUnit.Millimeter, GraphicsUnit.Document);
			// The logo's aspect ratio is kept. A 400x100 logo gives a height of 60 mm * 100 / 400,
			// which is 15 mm.
			float headingHeight = headingWidth * Properties.Resources.Blast_IQ_LOGO.Height / Properties.Resources.Blast_IQ_LOGO.Width;

			gr.BorderColor = COLOR_SUB_HEADING;
			// The first logo goes at the top-left corner of the page. Both coordinates come from
			// the origin of drawRect.
			ImageBrick blipic = gr.DrawImage(Properties.Resources.Blast_IQ_LOGO, new RectangleF(drawRect.Top, drawRect.Left, headingWidth, headingHeight), BorderSide.None, Color.Transparent);
			blipic.SizeMode = ImageSizeMode.ZoomImage;

			float frontRightIconX = columnTextOffsetX2;
			// The second logo has the same size and top as the first and starts at the second
			// column's text inset.
			ImageBrick shotplusPic = gr.DrawImage(Properties.Resources.Shot_Plus_LOGO, new RectangleF(frontRightIconX, drawRect.Left, headingWidth, headingHeight), BorderSide.None, Color.Transparent);
			shotplusPic.SizeMode = ImageSizeMode.ZoomImage;

			// The title starts 65 pixels below the logos.
			float curY = drawRect.Top + headingHeight + GraphicsUnitConverter.Convert(65, GraphicsUnit.Pixel, GraphicsUnit.Document);
			// Measuring "X" gives the height of one line in the large heading font.
			SizeF hs = gr.MeasureString("X", _LargeHeadingFont);
			TextBrick tb = gr.DrawString(Properties.StrResources.stBlastIqReportBlastSummaryReport, COLOR_GALMEVO_NAVY, new RectangleF(columnTextOffsetX, curY, pageSize.Width / 2, hs.Height), BorderSide.None);
			tb.VertAlignment = VertAlignment.Center;
			tb.Font = _LargeHeadingFont;

			SizeF small = gr.MeasureString("X", _SmallHeadingFont);
			// Lowers curY so that the smaller date line is centred on the title line. A large
			// height of 100 and a small height of 60 move it down by 20.
			curY += (hs.Height - small.Height) / 2;
			// The date goes in the right column, on the same line as the title. DrawDoubleHeading
			// advances curY by one small line.
			DrawDoubleHeading(gr, Properties.StrResources.stBlastIqReportSiteName4+":", ConvertUtcToSiteLocal(DateTime.UtcNow).ToString("d MMMM yyyy"), frontRightIconX, ref curY);
			curY += gr.MeasureString("X",_LargeHeadingFont).Height + GraphicsUnitConverter.Convert(35, GraphicsUnit.Pixel, GraphicsUnit.Document);

			// Saved so that the second column starts at the same height as the first.
			float topY = curY;
			//column one
			DrawDoubleHeading(gr, Properties.StrResources.stBlastIqReportSiteName+":", _Blast.BlastHeader.CosmosSettings.SiteName, columnTextOffsetX, ref curY);
			// A null settings object, site or country code becomes an empty string before the
			// region is translated.
			DrawDoubleHeading(gr, Properties.StrResources.stBlastIqReportSiteName1+":", RMLibraryMgr.TranslateRegion((_Blast.BlastHeader.CosmosSettings?.Site?.CountryCode ?? "")), columnTextOffsetX, ref curY);

			//column two
			curY = topY;
			// Column two restarts at topY. Both columns have two rows, so curY ends at the same
			// height whichever column is drawn last.
			DrawDoubleHeading(gr, Properties.StrResources.stBlastIqReportSiteName2+":", _Blast.BlastHeader.CosmosSettings.PlanName, columnTextOffsetX2, ref curY);
			// A null fire date shows the unfired text.
			DrawDoubleHeading(gr, Properties.StrResources.stBlastIqReportSiteName3+":", _DateFired?.ToString("d MMMM yyyy") ?? Properties.StrResources.stBlastIqReportUnfired, columnTextOffsetX2, ref curY);

			curY += GraphicsUnitConverter.Convert(35, GraphicsUnit.Pixel, GraphicsUnit.Document);

			float tableRowHeight = GraphicsUnitConverter.Convert(25, GraphicsUnit.Pixel, GraphicsUnit.Document);
			// Cell padding of 10 on the left and 3 on the right, with no top or bottom padding.
			PaddingInfo paddings = new PaddingInfo(10, 3, 0, 0);
			gr.Font = _FrontPageTableFont;

			// ReportElements is tested as a bit flag, so the tag and KPI tables can be turned on
			// separately.
			if(_ReportElements.HasFlag(BlastIqBlastReportManager.ReportElements.BlastTags))
			{
				CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
				// A full-width banner row with white text on navy.
				tb = gr.DrawString(Properties.StrResources.stBlastIqReportHeading1, new RectangleF(frontColumn1x, curY, drawRect.Width, tableRowHeight));
				tb.Font = _FrontPageTableHeadingFont;
				tb.ForeColor = Color.White;
				tb.BackColor = COLOR_GALMEVO_NAVY;
				tb.HorzAlignment = HorzAlignment.Center;
				tb.VertAlignment = VertAlignment.Center;
				tb.BorderColor = COLOR_GALMEVO_NAVY;
				curY += tableRowHeight;

				CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
				// Both header cells use cellWidth, while body rows widen the second cell to the
				// page edge.
				tb = gr.DrawString(Properties.StrResources.stBlastIqReportTagHeading1, new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
				tb.Font = _FrontPageTableFont;
				tb.BackColor = COLOR_SUB_HEADING;
				tb.Padding = paddings;
				tb.VertAlignment = VertAlignment.Center;

				tb = gr.DrawString(Properties.StrResources.stBlastIqReportTagHeading2, new RectangleF(frontColumn2x, curY, cellWidth, tableRowHeight));
				tb.Font = _FrontPageTableFont;
				tb.BackColor = COLOR_SUB_HEADING;
				tb.Padding = paddings;
				tb.VertAlignment = VertAlignment.Center;
				curY += tableRowHeight;

				// When every category is deleted, or there are none, a single row of dashes stands
				// in for the table body.
				if(_TagSiteConfig.Categories.Where(x => !x.IsDeleted).Count() == 0)
				{
					CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
					tb = gr.DrawString("--", new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;

					tb = gr.DrawString("--", new RectangleF(frontColumn2x, curY, drawRect.Width - cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;
				}
				else
				{
					// Counts the rows drawn so far. Odd values (the 2nd, 4th and later rows) get
					// the light gray stripe.
					int i = 0;
					foreach(var cat in _TagSiteConfig.Categories.Where(x => !x.IsDeleted))
					{
						CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
						tb = gr.DrawString(cat.Name, new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
						tb.Padding = paddings;
						tb.VertAlignment = VertAlignment.Center;

						if(i % 2 == 1)
							tb.BackColor = COLOR_VERY_LIGHT_GRAY;

						// The category's non-deleted tags as (display name, tag code) pairs.
						Tuple<string, string>[] availableTags = cat.Tags.Where(x => !x.IsDeleted).Select(x => new Tuple<string, string>(x.Name, x.Tag)).ToArray();
						string str = Properties.StrResources.stBlastIqReportNoTags;
						// Names are listed only when the category has tags and the blast has at
						// least one tag. Otherwise the cell shows dashes.
						if(availableTags.Length > 0 && (this._BlastTags?.Tags.Count ?? 0) > 0)
						{
							const string SPLIT = ", ";
							// Each blast tag code is mapped to its display name within this
							// category, and codes from other categories map to null and are
							// dropped. With blast tags "a" and "b" and only ("Alpha","a") in the
							// category, the cell reads "Alpha". If nothing matches, the cell is
							// blank.
							str = string.Join(SPLIT, this._BlastTags?.Tags.Select(x => availableTags.FirstOrDefault(z => z.Item2 == x)?.Item1).Where(x => x != null));
							tb = gr.DrawString(str, new RectangleF(frontColumn2x, curY, drawRect.Width - cellWidth, tableRowHeight));
							tb.Padding = paddings;
							tb.VertAlignment = VertAlignment.Center;
							if(i % 2 == 1)
								tb.BackColor = COLOR_VERY_LIGHT_GRAY;

						}
						else
						{
							tb = gr.DrawString("--", new RectangleF(frontColumn2x, curY, drawRect.Width - cellWidth, tableRowHeight));
							tb.Padding = paddings;
							tb.VertAlignment = VertAlignment.Center;
							if(i % 2 == 1)
								tb.BackColor = COLOR_VERY_LIGHT_GRAY;
						}
						curY += tableRowHeight;
						i++;
					}

				}
				// Leaves a 35-pixel gap after the tag table.
				curY += GraphicsUnitConverter.Convert(35, GraphicsUnit.Pixel, GraphicsUnit.Document);
			}


			if(_ReportElements.HasFlag(BlastIqBlastReportManager.ReportElements.BlastKpis))
			{
				CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
				tb = gr.DrawString(Properties.StrResources.stBlastIqReportHeading2, new RectangleF(frontColumn1x, curY, drawRect.Width, tableRowHeight));
				tb.Font = _FrontPageTableHeadingFont;
				tb.ForeColor = Color.White;
				tb.BackColor = COLOR_GALMEVO_NAVY;
				tb.HorzAlignment = HorzAlignment.Center;
				tb.VertAlignment = VertAlignment.Center;
				tb.BorderColor = COLOR_GALMEVO_NAVY;
				curY += tableRowHeight;

				CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
				tb = gr.DrawString(Properties.StrResources.stBlastIqReportKpiHeading1, new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
				tb.BackColor = COLOR_SUB_HEADING;
				tb.Padding = paddings;
				tb.VertAlignment = VertAlignment.Center;

				tb = gr.DrawString(Properties.StrResources.stBlastIqReportKpiHeading2, new RectangleF(frontColumn2x, curY, cellWidth, tableRowHeight));
				tb.BackColor = COLOR_SUB_HEADING;
				tb.Padding = paddings;
				tb.VertAlignment = VertAlignment.Center;

				curY += tableRowHeight;

				// With no active KPI config, or no KPI values for the blast, one row of dashes is
				// drawn and the method returns. This is safe because the KPI table is the last
				// content on the page.
				if((_KpiSiteConfig?.Kpis?.Count(x => !x.IsDeleted) ?? 0) == 0 || _BlastKpis ==null)
				{ 
					CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
					tb = gr.DrawString("--", new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;

					tb = gr.DrawString("--", new RectangleF(frontColumn1x + cellWidth, curY, drawRect.Width - cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;
					curY += tableRowHeight;

					return;
				}

				int i = 0;
				// Rows follow the site's KPI configuration order, not the order of the blast's
				// values.
				foreach(var kpiConfig in _KpiSiteConfig.Kpis.Where(x => !x.IsDeleted))
				{
					CheckIncrementY(ref curY, tableRowHeight, pageSize, ref drawRect);
					// The label reads "Name (Units)".
					tb = gr.DrawString(kpiConfig.Name + " (" + kpiConfig.Units + ")", new RectangleF(frontColumn1x, curY, cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;

					if(i % 2 == 1)
						tb.BackColor = COLOR_VERY_LIGHT_GRAY;

					// The first value whose KpiId matches is used. A configured KPI with no value
					// shows dashes.
					var kpi = _BlastKpis.Kpis.FirstOrDefault(x => x.KpiId == kpiConfig.Id);
					// The configured decimal places choose the fixed-point format. DecimalPlaces 2
					// turns 3.14159 into "3.14".
					tb = gr.DrawString((kpi == null) ? "--" : kpi.Value.ToString("F" + kpiConfig.DecimalPlaces), new RectangleF(frontColumn2x, curY, drawRect.Width - cellWidth, tableRowHeight));
					tb.Padding = paddings;
					tb.VertAlignment = VertAlignment.Center;

					if(i % 2 == 1)
						tb.BackColor = COLOR_VERY_LIGHT_GRAY;

					curY += tableRowHeight;
					i++;
				}
			}
		}

		/// <summary>
		/// Draws a navy label and, straight after it on the same line, a black value. Both cells
		/// take their height from the label, and y advances by that one line.
		/// </summary>
		private void DrawDoubleHeading(BrickGraphics gr, string heading1, string heading2, float x, ref float y)
		{
			var size = gr.MeasureString(heading1, _SmallHeadingFont);
			var tb = gr.DrawString(heading1, COLOR_GALMEVO_NAVY, new RectangleF(x, y, size.Width, size.Height), BorderSide.None);
			tb.Font = _SmallHeadingFont;
			tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;

			var size2 = gr.MeasureString(heading2, _SmallHeadingFont);
			tb = gr.DrawString(heading2,Color.Black, new RectangleF(x + size.Width, y, size2.Width, size.Height), BorderSide.None);
			tb.Font = _SmallHeadingValueFont;
			tb.VertAlignment = DevExpress.Utils.VertAlignment.Center;
			y += size.Height;
		}

		/// <summary>
		/// If the next row would pass the bottom of the current page, a page break is inserted at
		/// that bottom, drawRect moves down one page height and y jumps to the new top. With a page
		/// height of 3000, y at 2990 and a row of 25, the break goes at 3000 and y becomes 3000.
		/// drawRect is passed by ref so that later checks test the new page. Callers ignore the
		/// returned flag.
		/// </summary>
		private bool CheckIncrementY(ref float y, float inc, SizeF pageSize, ref RectangleF drawRect)
		{
			if((y + inc) > drawRect.Bottom)
			{
				this._PrintingSystem.InsertPageBreak(drawRect.Bottom);
				drawRect.Offset(0, (float)pageSize.Height);
				y = drawRect.Top;
				return true;
			}
			return false;
		}

		#region TIMEZONE
		/// <summary>
		/// The offset is looked up for this same instant, so the site's daylight saving state at
		/// that moment is included.
		/// </summary>
		private System.DateTime ConvertUtcToSiteLocal(System.DateTime utc)
		{
			return this.ConvertUtcToSiteLocal(utc, this.GetSiteTimeZoneOffset(utc));
		}

		private System.DateTime ConvertUtcToSiteLocal(System.DateTime utc, double offset)
		{
			// Truncation goes toward zero, so both parts keep the offset's sign. 5.5 gives 5 h 30
			// min, and -3.5 gives -3 h -30 min, which is -3:30.
			int hours = (int)System.Math.Truncate(offset);
			int minutes = (int)((offset - System.Math.Truncate(offset)) * 60d);
			System.TimeSpan ts = new System.TimeSpan(hours, minutes, 0);
			// A fixed-offset zone with no adjustment rules. This works because any daylight saving
			// is already in the offset.
			System.TimeZoneInfo tz = System.TimeZoneInfo.CreateCustomTimeZone("id", ts, "localTimeZone", "localTimeZone");
			return System.TimeZoneInfo.ConvertTimeFromUtc(utc, tz);
		}

		/// <summary>
		/// Gives the local time followed by the offset in hours and minutes. An offset of 10 gives
		/// "(UTC+10.0)", and -3.5 gives "(UTC-3.30)" because the minutes are made positive.
		/// </summary>
		private string ConvertUtcToSiteLocalString(System.DateTime utc)
		{
			double offset = this.GetSiteTimeZoneOffset(utc);
			int hours = (int)System.Math.Truncate(offset);
			int minutes = (int)((System.Math.Abs(offset - System.Math.Truncate(offset))) * 60d);
			System.TimeSpan ts = new System.TimeSpan(hours, minutes, 0);
			System.TimeZoneInfo tz = System.TimeZoneInfo.CreateCustomTimeZone("id", ts, "localTimeZone", "localTimeZone");
			System.DateTime localDate = this.ConvertUtcToSiteLocal(utc);
			return localDate.ToString("yyyy-MM-dd HH:mm") + string.Format("(UTC{0:+#;-#;0}.{1})", hours, minutes);
		}

		/// <summary>
		/// Returns the offset in hours at the given instant.
		/// </summary>
		private double GetSiteTimeZoneOffset(System.DateTime utc)
		{
			// The machine's local zone is the default. If the site's time zone id is set but
			// cannot be found or read, the exception is swallowed and the local zone is kept.
			System.TimeZoneInfo tz = System.TimeZoneInfo.Local;

			//First try to get the Timezone offset for the site
			if(!String.IsNullOrEmpty(_Blast?.BlastHeader?.CosmosSettings?.Site?.TimeZone))
			{ try { tz = System.TimeZoneInfo.FindSystemTimeZoneById(_Blast?.BlastHeader?.CosmosSettings?.Site?.TimeZone); } catch(System.Exception) { } }
			// The offset in force at the given UTC time, so daylight saving is applied.
			return tz.GetUtcOffset(System.DateTime.SpecifyKind(utc, System.DateTimeKind.Utc)).TotalHours;
		}
		#endregion
	}
}
