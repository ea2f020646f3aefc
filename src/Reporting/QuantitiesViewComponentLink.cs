/*
 * Lays out a printed quantities report for one blast as DevExpress printing bricks, through the
 * IPrintable interface a printing link calls. Initialize stores the printing system, and
 * CreateArea then builds only the Detail area in one of two layouts, chosen by the flag passed to
 * the constructor. One layout is a matrix with a label column and one column per hole type present
 * in the blast. The other is a set of consumption tables for explosives, initiating systems,
 * drilling and hole counts. Both layouts move a running y position down the page and call
 * CheckIncrementY, which inserts page breaks through the stored printing system. Cell text comes
 * from the row helper methods and from summary dictionaries built by walking the blast's holes.
 */
namespace Galmevo.SPCommon.Reporting
{
    using DevExpress.Utils;
    using DevExpress.XtraPrinting;
    using global::Galmevo.CommonDesign;
    using global::Galmevo.RMLibrary;
    using global::Galmevo.SPCommon.Classes;
    using global::Galmevo.SPCommon.Properties;
    using global::Galmevo.Utils;
    using global::Galmevo.WinForms;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Implements the DevExpress IPrintable contract with empty or constant bodies for the property
    /// editor, help and change-tracking members, so the only real output is the Detail area built
    /// by CreateArea.
    /// </summary>
    public class QuantitiesViewComponentLink : IPrintable
    {
        /// <summary>
        /// Set by Initialize and used by CheckIncrementY to insert page breaks, so Initialize must
        /// run before CreateArea. The attribute keeps this field out of designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private IPrintingSystem _PrintingSystem;
        /// <summary>
        /// Blast whose holes, hole type names, hole counts and consumption records feed every table
        /// in both layouts.
        /// </summary>
        private readonly SPBlast _Blast;
        /// <summary>
        /// True selects the hole-type matrix layout and false the consumption table layout. It is
        /// readonly, so one instance always produces the same layout.
        /// </summary>
        private readonly bool _QuantitiesByHoleType;

        public QuantitiesViewComponentLink(SPBlast blast, bool quantitiesByHoleType)
        {
            // Neither argument is checked here; a null blast only fails later, when a layout first
            // reads from it.
            this._Blast = blast;
            this._QuantitiesByHoleType = quantitiesByHoleType;
        }

        /// <summary>
        /// A new empty control is built on every read of this property.
        /// </summary>
        public UserControl PropertyEditorControl =>
            new UserControl();

        public bool CreatesIntersectedBricks =>
            false;

        public void AcceptChanges()
        {
        }

        public void CreateArea(string areaName, IBrickGraphics graph)
        {
            // Equals compares the area name case-sensitively, so only an area called exactly
            // Detail gets content and every other area stays empty. A null areaName throws on this
            // call.
            if (areaName.Equals("Detail"))
            {
                this.CreateDetail(graph);
            }
        }

        public void Initialize(IPrintingSystem ps, ILink link)
        {
            // Keeps the printing system for later page breaks; the link argument is not stored.
            this._PrintingSystem = ps;
        }

        public void Finalize(IPrintingSystem ps, ILink link)
        {
        }

        public bool HasPropertyEditor() =>
            false;

        public void RejectChanges()
        {
        }

        public void ShowHelp()
        {
        }

        public bool SupportsHelp() =>
            false;

        /// <summary>
        /// Both branches draw into the same graphics. Each saves the current string format,
        /// switches to a centered format, and restores the saved one before returning.
        /// </summary>
        private void CreateDetail(IBrickGraphics graph)
        {
            if (this._QuantitiesByHoleType)
            {
                this.CreateDetailByHoleType(graph);
            }
            else
            {
                this.CreateDetailQuantities(graph);
            }
        }

        /// <summary>
        /// Draws the matrix layout. A label column one third of the width comes first, followed by
        /// one 30 mm column for each hole type present in the blast. Explosives, boosters,
        /// initiating systems and drilling sections each have a navy heading bar, a row of hole
        /// type names, and one two-line row per summary entry; a hole count block follows. Columns
        /// line up because every row skips exactly the hole types that usedHoleType marks as
        /// absent.
        /// </summary>
        private void CreateDetailByHoleType(IBrickGraphics graph)
        {
            // Shared x cursor, also captured by the local OutputHoleCountLine. Each header row and
            // data row therefore resets it to tab0 + largeCellWidth before drawing its first hole
            // type cell.
            float xx;
            BrickGraphics gr = graph as BrickGraphics;
            // Document units are 1/300 inch. Every position and size below, including the MM
            // results and the converted line height, is in this unit.
            gr.PageUnit = GraphicsUnit.Document;
            SizeF clientPageSize = gr.ClientPageSize;
            // drawRect starts as one page of client area at the origin. CheckIncrementY shifts it
            // down by one page height per break, so y stays a continuous coordinate across pages.
            RectangleF drawRect = new RectangleF(new PointF(), clientPageSize);
            gr.Font = BlastIqBlastReportManager._FrontPageTableFont;
            // Padding for left-aligned name cells; this layout never applies it.
            PaddingInfo pi = new PaddingInfo(5, 3, 0, 0);
            RMConsumption consumption = this._Blast.Consumption;
            // Width of each hole type column: 30 mm is about 354.3 document units (30 / 25.4 *
            // 300).
            float cellWidth = MM(30f);
            // The label column takes a third of the client width, rounded down. For example, a
            // width of 2250 gives 750.
            float largeCellWidth = (float) Math.Floor((double) (drawRect.Width / 3f));
            float tab0 = drawRect.Left;
            // A 25-pixel row height converted to document units. Single-line rows use this height
            // and summary data rows use twice it.
            float lineHeightDoc = GraphicsUnitConverter.Convert(25f, GraphicsUnit.Pixel, GraphicsUnit.Document);
            float y = drawRect.Top;
            // Saved here and restored as the last step of the method, so the centered format set
            // next does not leak into later drawing.
            BrickStringFormat strFmt = gr.StringFormat;
            BrickStringFormat format = new BrickStringFormat(StringAlignment.Center, StringAlignment.Center);
            gr.StringFormat = format;
            // The title bar spans the full width and is 13 mm tall; y advances by the same 13 mm
            // below it.
            TextBrick tb = gr.DrawString(StrResources.stBlastIqReportHeading5, BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, new RectangleF(tab0, y, drawRect.Width, MM(13f)), BorderSide.None);
            tb.Font = BlastIqBlastReportManager._ViewHeadingFont;
            tb.HorzAlignment = HorzAlignment.Center;
            tb.VertAlignment = VertAlignment.Center;
            y += MM(13f);
            // One count dictionary and one presence flag per hole type index, sized by
            // MAX_HOLE_TYPES. Both are filled before any table is drawn, because the local
            // function and every section read them.
            Dictionary<CountHoleTypes, int>[] countHoles = new Dictionary<CountHoleTypes, int>[CDDefinitions.MAX_HOLE_TYPES];
            bool[] usedHoleType = new bool[CDDefinitions.MAX_HOLE_TYPES];

            // Draws one label cell and one count cell per used hole type at the current y, but
            // leaves y unchanged, so each caller adds lineHeightDoc afterwards. The indexer needs
            // every per-type dictionary from CountHoles to hold the key ev; a missing key throws
            // KeyNotFoundException.
            void OutputHoleCountLine(string heading, CountHoleTypes ev)
            {
                tb = gr.DrawString(heading, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
                tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                xx = tab0 + largeCellWidth;
                for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                {
                    if (usedHoleType[j])
                    {
                        tb = gr.DrawString(countHoles[j][ev].ToString(), new RectangleF(xx, y, cellWidth, lineHeightDoc));
                        tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                        xx += cellWidth;
                    }
                }
            }

            // Counts are taken from the SPHole instances of each type, while usedHoleType looks at
            // all holes. A hole type becomes a column as soon as any hole has it.
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                countHoles[i] = this._Blast.CountHoles(this._Blast.Holes().OfType<SPHole>().Where(x => x.HoleType == i));
                usedHoleType[i] = this._Blast.Holes().Any(x => x.HoleType == i);
            }

            // Starts a new page before the heading if the heading line would cross the bottom of
            // the current page.
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingExplosives, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            // Section heading bars are followed by an extra 5-unit gap before the hole type name
            // row.
            y += lineHeightDoc + 5f;
            // Hole type name header row, drawn at the same x positions the data cells below will
            // use.
            xx = tab0 + largeCellWidth;
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                if (usedHoleType[i])
                {
                    tb = gr.DrawString(this._Blast.HoleTypeNames[i], new RectangleF(xx, y, cellWidth, lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx += cellWidth;
                }
            }
            y += lineHeightDoc;
            // Keyed by explosive RID. Each value holds MAX_HOLE_TYPES records created in hole type
            // order, so records[j] is the cell for hole type column j.
            Dictionary<string, List<HoleTypeSummaryRecord>> summary = this.MakeHoleTypeExplosivesSummary();
            // Rows follow the dictionary's enumeration order; no sorting is applied here.
            foreach (List<HoleTypeSummaryRecord> records in summary.Values)
            {
                // Every record in a list gets the same itemName when the list is created, so the
                // first non-null record supplies the row label.
                HoleTypeSummaryRecord first = records.FirstOrDefault(x => x != null);
                if (first != null)
                {
                    tb = gr.DrawString(first.itemName, new RectangleF(tab0, y, largeCellWidth, 2f * lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx = tab0 + largeCellWidth;
                    for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                    {
                        if (usedHoleType[j])
                        {
                            // Explosive quantities are summed deck weights, shown in weight units
                            // with no decimals.
                            string str = UnitsMgr.DisplayStrWithUnits(records[j].quantity, UnitType.WEIGHT, "N0");
                            string text = (records[j].numHoles <= 0) ? "" : (records[j].numHoles.ToString() + Environment.NewLine + str);
                            tb = gr.DrawString(text, new RectangleF(xx, y, cellWidth, 2f * lineHeightDoc));
                            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                            xx += cellWidth;
                        }
                    }
                    // Data rows are two lines tall so the count and the quantity both fit.
                    y += 2f * lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingBoosters, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            xx = tab0 + largeCellWidth;
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                if (usedHoleType[i])
                {
                    tb = gr.DrawString(this._Blast.HoleTypeNames[i], new RectangleF(xx, y, cellWidth, lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx += cellWidth;
                }
            }
            y += lineHeightDoc;
            // Booster records are keyed by primer RID. Their quantity is the summed primer count,
            // formatted here with the LENGTH unit type and no decimals.
            summary = this.MakeHoleTypeBoostersSummary();
            foreach (List<HoleTypeSummaryRecord> records in summary.Values)
            {
                HoleTypeSummaryRecord first = records.FirstOrDefault(x => x != null);
                if (first != null)
                {
                    tb = gr.DrawString(first.itemName, new RectangleF(tab0, y, largeCellWidth, 2f * lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx = tab0 + largeCellWidth;
                    for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                    {
                        if (usedHoleType[j])
                        {
                            string str = UnitsMgr.DisplayStrWithUnits(records[j].quantity, UnitType.LENGTH, "N0");
                            string text = (records[j].numHoles <= 0) ? "" : (records[j].numHoles.ToString() + Environment.NewLine + str);
                            tb = gr.DrawString(text, new RectangleF(xx, y, cellWidth, 2f * lineHeightDoc));
                            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                            xx += cellWidth;
                        }
                    }
                    y += 2f * lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingInitSys, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            xx = tab0 + largeCellWidth;
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                if (usedHoleType[i])
                {
                    tb = gr.DrawString(this._Blast.HoleTypeNames[i], new RectangleF(xx, y, cellWidth, lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx += cellWidth;
                }
            }
            y += lineHeightDoc;
            // Initiator records are keyed by the RID of the selector entry chosen for each
            // initiation point. Their quantity is the number of initiation points.
            summary = this.MakeHoleTypeInitiatorSummary();
            foreach (List<HoleTypeSummaryRecord> records in summary.Values)
            {
                HoleTypeSummaryRecord first = records.FirstOrDefault(x => x != null);
                if (first != null)
                {
                    tb = gr.DrawString(first.itemName, new RectangleF(tab0, y, largeCellWidth, 2f * lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx = tab0 + largeCellWidth;
                    for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                    {
                        if (usedHoleType[j])
                        {
                            string str = UnitsMgr.DisplayStrWithUnits(records[j].quantity, UnitType.LENGTH, "N0");
                            string text = (records[j].numHoles <= 0) ? "" : (records[j].numHoles.ToString() + Environment.NewLine + str);
                            tb = gr.DrawString(text, new RectangleF(xx, y, cellWidth, 2f * lineHeightDoc));
                            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                            xx += cellWidth;
                        }
                    }
                    y += 2f * lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDrilling, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            xx = tab0 + largeCellWidth;
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                if (usedHoleType[i])
                {
                    tb = gr.DrawString(this._Blast.HoleTypeNames[i], new RectangleF(xx, y, cellWidth, lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx += cellWidth;
                }
            }
            y += lineHeightDoc;
            // Drilling records are keyed by the displayed diameter text, and their quantity is
            // summed hole length.
            summary = this.MakeHoleTypeDrillingSummary();
            foreach (List<HoleTypeSummaryRecord> records in summary.Values)
            {
                HoleTypeSummaryRecord first = records.FirstOrDefault(x => x != null);
                if (first != null)
                {
                    // Drilling rows are labelled by the diameter stored in sortable, not by an
                    // item name, formatted with the user's DIAMETER number format.
                    tb = gr.DrawString(UnitsMgr.DisplayStrWithUnits(first.sortable, UnitType.HOLE_DIAMETER, UIEditControlsMgr.UINumberFormat("DIAMETER")), new RectangleF(tab0, y, largeCellWidth, 2f * lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx = tab0 + largeCellWidth;
                    for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                    {
                        if (usedHoleType[j])
                        {
                            string str = UnitsMgr.DisplayStrWithUnits(records[j].quantity, UnitType.HOLE_DEPTH, "N0");
                            string text = (records[j].numHoles <= 0) ? "" : (records[j].numHoles.ToString() + Environment.NewLine + str);
                            tb = gr.DrawString(text, new RectangleF(xx, y, cellWidth, 2f * lineHeightDoc));
                            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                            xx += cellWidth;
                        }
                    }
                    y += 2f * lineHeightDoc;
                }
            }
            // Page check before the union starts, so the hole count block begins on a page with
            // room for at least its heading line.
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            // Bricks drawn between BeginUnionRect and EndUnionRect form one union in the brick
            // graphics.
            gr.BeginUnionRect();
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingHoleSummary, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.HorzAlignment = HorzAlignment.Center;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            xx = tab0 + largeCellWidth;
            for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
            {
                if (usedHoleType[i])
                {
                    tb = gr.DrawString(this._Blast.HoleTypeNames[i], new RectangleF(xx, y, cellWidth, lineHeightDoc));
                    tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                    tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                    xx += cellWidth;
                }
            }
            y += lineHeightDoc;
            // Eight count rows follow, each a label plus one count per used hole type. y is
            // advanced after each call because OutputHoleCountLine does not move it.
            OutputHoleCountLine(StrResources.stEBSFullTitle, CountHoleTypes.EBS);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stOther, CountHoleTypes.NONEBS);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stMisfire, CountHoleTypes.MISFIRE);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stNotConnected, CountHoleTypes.NOTCONNECTED);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stRedrillOf, CountHoleTypes.REDRILL);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stAbandoned, CountHoleTypes.ABANDONED);
            y += lineHeightDoc;
            // This is the one page check inside the count block; it can move the not-drilled and
            // total rows onto a new page.
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            OutputHoleCountLine(StrResources.stNotDrilled, CountHoleTypes.NOTDRILLED);
            y += lineHeightDoc;
            OutputHoleCountLine(StrResources.stTotalHoles, CountHoleTypes.TOTAL);
            y += lineHeightDoc;
            gr.EndUnionRect();
            // Restores the string format saved at the start, so later drawing on the same graphics
            // uses it again.
            gr.StringFormat = strFmt;
        }

        /// <summary>
        /// Draws the table layout in five parts. First an explosives table of seven equal columns,
        /// then an initiating systems table of four columns that groups items sold in lengths. Next
        /// come a table of initiating systems sold by length, a drilling table of diameter, hole
        /// count and length, and finally a two-column hole count summary. cellWidth is reassigned
        /// before the explosives table and again before the initiating systems tables, so each
        /// table takes its geometry from the most recent assignment.
        /// </summary>
        private void CreateDetailQuantities(IBrickGraphics graph)
        {
            BrickGraphics gr = graph as BrickGraphics;
            gr.PageUnit = GraphicsUnit.Document;
            SizeF clientPageSize = gr.ClientPageSize;
            RectangleF drawRect = new RectangleF(new PointF(), clientPageSize);
            gr.Font = BlastIqBlastReportManager._FrontPageTableFont;
            // PaddingInfo(5, 3, 0, 0) gives left and right padding to the left-aligned name cells
            // in every table below.
            PaddingInfo pi = new PaddingInfo(5, 3, 0, 0);
            RMConsumption consumption = this._Blast.Consumption;
            float cellWidth = MM(30f);
            float largeCellWidth = (float) Math.Floor((double) (drawRect.Width / 3f));
            float tab0 = drawRect.Left;
            // Second column of the hole summary, one label-column width to the right of tab0.
            float tab1 = tab0 + largeCellWidth;
            float lineHeightDoc = GraphicsUnitConverter.Convert(25f, GraphicsUnit.Pixel, GraphicsUnit.Document);
            float y = drawRect.Top;
            BrickStringFormat strFmt = gr.StringFormat;
            BrickStringFormat format = new BrickStringFormat(StringAlignment.Center, StringAlignment.Center);
            gr.StringFormat = format;
            TextBrick tb = gr.DrawString(StrResources.stBlastIqReportHeading4, BlastIqBlastReportManager.COLOR_GALMEVO_NAVY, new RectangleF(tab0, y, drawRect.Width, MM(13f)), BorderSide.None);
            tb.Font = BlastIqBlastReportManager._ViewHeadingFont;
            tb.HorzAlignment = HorzAlignment.Center;
            tb.VertAlignment = VertAlignment.Center;
            y += MM(13f);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingExplosives, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            // Seven columns of floor(width / 7). For example, a width of 2250 gives 321 per
            // column, and the last column is stretched to 324 to absorb the remainder.
            cellWidth = (float) Math.Floor((double) (drawRect.Width / 7f));
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingName, new RectangleF(tab0 + (0f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingType, new RectangleF(tab0 + (1f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            // Unit suffixes in headings come from UnitsMgr, so the headings follow the current
            // unit system, like the values in the rows.
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDimensions + " (" + UnitsMgr.UnitStr(UnitType.HOLE_DIAMETER) + ")", new RectangleF(tab0 + (2f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            // Density is labelled in fixed g/cm³, not through UnitsMgr, and the rows print the raw
            // Density value.
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDensity + " (g/cm³)", new RectangleF(tab0 + (3f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingWeight + " (" + UnitsMgr.UnitStr(UnitType.WEIGHT) + ")", new RectangleF(tab0 + (4f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingItemCount + " (No.)", new RectangleF(tab0 + (5f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            // The last header cell is sized to the remaining page width, so the header row reaches
            // the right edge.
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingVolume + " (" + UnitsMgr.UnitStr(UnitType.HOLE_VOLUME) + ")", new RectangleF(tab0 + (6f * cellWidth), y, clientPageSize.Width - (6f * cellWidth), lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc;
            // Explosive consumption items are sorted by resource string. Each item produces a
            // seven-cell row, or nothing if its explosive type has no row shape.
            foreach (ConsumptionItem item in consumption.Consumption.Values
                .Where(x => (x.Resource != null) && (x.Resource is ExplResource))
                .OrderBy(x => x.ResourceString))
            {
                string[] strArray = this.ExplosivesQuantitiesRowFromType(item);
                if (strArray.Length != 0)
                {
                    int index = 0;
                    while (index < strArray.Length)
                    {
                        // The last cell of a row takes the remaining width to match the header;
                        // every other cell is one cellWidth wide.
                        tb = gr.DrawString(strArray[index], new RectangleF(tab0 + (index * cellWidth), y, (index == (strArray.Length - 1)) ? (drawRect.Width - ((strArray.Length - 1) * cellWidth)) : cellWidth, lineHeightDoc));
                        tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                        // The name cell overrides the centered format with near alignment and
                        // padding.
                        if (index == 0)
                        {
                            tb.HorzAlignment = HorzAlignment.Near;
                            tb.Padding = pi;
                        }
                        index++;
                    }
                    y += lineHeightDoc;
                }
            }
            // Starts a new page before the initiating systems heading if it would not fit.
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingInitSys, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            // Four columns of floor(width / 4). This width stays in effect for the next heading
            // row, the sold-by-length table and the drilling table.
            cellWidth = (float) Math.Floor((double) (drawRect.Width / 4f));
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingName, new RectangleF(tab0 + (0f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDelay, new RectangleF(tab0 + (1f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingLeadLength + " (" + UnitsMgr.UnitStr(UnitType.HOLE_DEPTH) + ")", new RectangleF(tab0 + (2f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingItemCount + " (no.)", new RectangleF(tab0 + (3f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc;
            // Grouping state. lastRid is the RID without pack of the last printed group row,
            // groupRow holds that row's cells, and groupPrinted tells detail rows to skip the name
            // and delay columns the group row already shows.
            string lastRid = "";
            bool groupPrinted = false;
            string[] groupRow = null;
            // Only initiating system items not sold by length appear here, sorted by name, then
            // Nom1, then unit length. A new group row prints whenever an item's RID without pack
            // differs from the last printed group's.
            foreach (ConsumptionItem con in consumption.Consumption.Values
                .Where(x => (x.Resource != null) && (x.Resource is ISResource) && !(x.Resource as ISResource).SoldByLength())
                .OrderBy(x => x.Resource.Name)
                .ThenBy(x => (x.Resource as ISResource).Nom1)
                .ThenBy(x => (x.Resource as ISResource).UnitLength))
            {
                ISResource resource = con.Resource as ISResource;
                // Items sold in lengths are grouped. For any other item, the group state is
                // cleared so its row prints in full.
                if (resource.SoldInLengths())
                {
                    string rIDNoPack = resource.GetRIDNoPack();
                    if (rIDNoPack != lastRid)
                    {
                        // The two-argument overload totals the quantity over every initiating
                        // system item sharing this RID without pack and puts the All label in the
                        // length column.
                        groupRow = this.InitSysQuantitiesRowFromType(consumption, con);
                        if (groupRow.Length != 0)
                        {
                            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
                            int index = 0;
                            while (index < groupRow.Length)
                            {
                                tb = gr.DrawString(groupRow[index], new RectangleF(tab0 + (index * cellWidth), y, cellWidth, lineHeightDoc));
                                tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                                if (index == 0)
                                {
                                    tb.HorzAlignment = HorzAlignment.Near;
                                    tb.Padding = pi;
                                }
                                index++;
                            }
                            y += lineHeightDoc;
                            lastRid = rIDNoPack;
                            groupPrinted = true;
                        }
                    }
                }
                else
                {
                    groupRow = null;
                    groupPrinted = false;
                }
                // Per-item row from the single-argument overload. An empty array, returned for a
                // tie type it does not handle, draws nothing and does not advance y.
                string[] row = this.InitSysQuantitiesRowFromType(con);
                if (row.Length != 0)
                {
                    // When a page break comes before a detail row of an active group, the group's
                    // name and delay are redrawn at the top of the new page, so continued rows
                    // keep their context. This reads groupRow[0] and groupRow[1], which the
                    // two-argument overload always supplies.
                    if (this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect) && (groupRow != null) && (groupRow.Length != 0))
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            tb = gr.DrawString(groupRow[i], new RectangleF(tab0 + (i * cellWidth), y, cellWidth, lineHeightDoc));
                            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                            if (i == 0)
                            {
                                tb.HorzAlignment = HorzAlignment.Near;
                                tb.Padding = pi;
                            }
                        }
                    }
                    // Under a printed group row the detail starts at column 2, showing only length
                    // and count; otherwise every cell of the row is drawn.
                    for (int j = groupPrinted ? 2 : 0; j < row.Length; j++)
                    {
                        tb = gr.DrawString(row[j], new RectangleF(tab0 + (j * cellWidth), y, cellWidth, lineHeightDoc));
                        if (j == 0)
                        {
                            tb.HorzAlignment = HorzAlignment.Near;
                            tb.Padding = pi;
                        }
                    }
                    y += lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingInitSysByLength, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            cellWidth = (float) Math.Floor((double) (drawRect.Width / 4f));
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingName, new RectangleF(tab0 + (0f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingTotalLength + " (" + UnitsMgr.UnitStr(UnitType.HOLE_DEPTH) + ")", new RectangleF(tab0 + (1f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc;
            // Initiating system items sold by length, sorted by name. Each row has as many cells
            // as its tie type produces in the single-argument overload.
            foreach (ConsumptionItem con in consumption.Consumption.Values
                .Where(x => (x.Resource != null) && (x.Resource is ISResource) && (x.Resource as ISResource).SoldByLength())
                .OrderBy(x => x.Resource.Name))
            {
                string[] row = this.InitSysQuantitiesRowFromType(con);
                if (row.Length != 0)
                {
                    // Checked once per row, before any of the row's cells are drawn.
                    this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
                    int index = 0;
                    while (index < row.Length)
                    {
                        tb = gr.DrawString(row[index], new RectangleF(tab0 + (index * cellWidth), y, cellWidth, lineHeightDoc));
                        tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                        if (index == 0)
                        {
                            tb.HorzAlignment = HorzAlignment.Near;
                            tb.Padding = pi;
                        }
                        index++;
                    }
                    y += lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDrilling, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            // This header reuses the four-column width set for the initiating systems tables.
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingDiameter + "(" + UnitsMgr.UnitStr(UnitType.HOLE_DIAMETER) + ")", new RectangleF(tab0 + (0f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            // If the heading resource is null, the cell gets empty text.
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingNoHoles ?? "", new RectangleF(tab0 + (1f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingLength + " (" + UnitsMgr.UnitStr(UnitType.HOLE_DEPTH) + ")", new RectangleF(tab0 + (2f * cellWidth), y, cellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc;
            // Consumption items with no resource are the drilling entries; they are ordered by
            // drill diameter.
            foreach (ConsumptionItem con in consumption.Consumption.Values
                .Where(x => x.Resource == null)
                .OrderBy(x => x.DrillDiameter))
            {
                string[] row = this.DrillingQuantitiesRowFromType(con);
                if (row.Length != 0)
                {
                    for (int k = 0; k < row.Length; k++)
                    {
                        // Checked before each cell. After a break y sits at the new page top, so
                        // when a line fits on a page only the first cell of a row can trigger a
                        // break.
                        this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
                        tb = gr.DrawString(row[k], new RectangleF(tab0 + (k * cellWidth), y, cellWidth, lineHeightDoc));
                        tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
                        tb.HorzAlignment = HorzAlignment.Center;
                    }
                    y += lineHeightDoc;
                }
            }
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            // Bricks of the whole hole count block are drawn inside one union, which begins after
            // the page check above.
            gr.BeginUnionRect();
            this.CheckIncrementY(ref y, lineHeightDoc, clientPageSize, ref drawRect);
            tb = gr.DrawString(StrResources.stBlastIqReportHeadingHoleSummary, new RectangleF(tab0, y, drawRect.Width, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            tb.ForeColor = Color.White;
            tb.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            tb.HorzAlignment = HorzAlignment.Center;
            tb.VertAlignment = VertAlignment.Center;
            y += lineHeightDoc + 5f;
            // Whole-blast counts keyed by category. Every category indexed below must be present,
            // or the indexer throws KeyNotFoundException.
            Dictionary<CountHoleTypes, int> dictionary = this._Blast.CountHoles();
            // Nine label and count pairs in two label-width columns at tab0 and tab1, including a
            // dummy-hole row that the per-hole-type layout does not have.
            tb = gr.DrawString(StrResources.stEBSFullTitle, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.EBS].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stOther, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.NONEBS].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stDummy, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.DUMMY].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stMisfire, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.MISFIRE].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stNotConnected, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.NOTCONNECTED].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stRedrillOf, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.REDRILL].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stAbandoned, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.ABANDONED].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stNotDrilled, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.NOTDRILLED].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            tb = gr.DrawString(StrResources.stTotalHoles, new RectangleF(tab0, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            tb = gr.DrawString(dictionary[CountHoleTypes.TOTAL].ToString(), new RectangleF(tab1, y, largeCellWidth, lineHeightDoc));
            tb.Font = BlastIqBlastReportManager._FrontPageTableFont;
            y += lineHeightDoc;
            gr.EndUnionRect();
            gr.StringFormat = strFmt;
        }

        /// <summary>
        /// Converts millimetres to document units of 1/300 inch; for example, MM(13) is about
        /// 153.5.
        /// </summary>
        public static float MM(float mm) => 
            GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);

        /// <summary>
        /// Returns false and changes nothing while a line of height inc still ends at or above
        /// drawRect.Bottom. Otherwise it inserts a page break at the current bottom, slides
        /// drawRect down one page height, moves y to its top and returns true, so callers can
        /// repeat context. Example: page height 3000, drawRect 0–3000, y 2950 and inc 78 give 3028
        /// &gt; 3000, so the break goes at 3000, drawRect becomes 3000–6000 and y becomes 3000.
        /// </summary>
        private bool CheckIncrementY(ref float y, float inc, SizeF pageSize, ref RectangleF drawRect)
        {
            if ((y + inc) <= drawRect.Bottom)
            {
                return false;
            }
            this._PrintingSystem.InsertPageBreak(drawRect.Bottom);
            drawRect.Offset(0f, pageSize.Height);
            y = drawRect.Top;
            return true;
        }

        /// <summary>
        /// Label for a consumption item: PackName for explosive and initiating system resources,
        /// Name for custom and extra resources, and empty text for any other resource type. With no
        /// resource it returns Drill plus the formatted diameter. The is tests are false on null,
        /// so a null resource passes them all and reaches the last line.
        /// </summary>
        private string QuantitiesNameFromType(ConsumptionItem con)
        {
            BaseResource resource = con.Resource;
            if (resource is ExplResource)
            {
                ExplResource explResource = resource as ExplResource;
                return explResource.PackName;
            }
            if (resource is ISResource)
            {
                ISResource isResource = resource as ISResource;
                return isResource.PackName;
            }
            if (resource != null)
            {
                if (resource is CustomResource)
                {
                    CustomResource customResource = resource as CustomResource;
                    return customResource.Name;
                }
                if (resource is ExtraResource)
                {
                    ExtraResource extraResource = resource as ExtraResource;
                    return extraResource.Name;
                }
                return "";
            }
            return (global::Galmevo.RMLibrary.Properties.StrResources.stDrill + " " + UnitsMgr.DisplayStrWithUnits(con.DrillDiameter, UnitType.HOLE_DIAMETER, UIEditControlsMgr.UINumberFormat("DIAMETER")));
        }

        /// <summary>
        /// Builds a group row for items sold in lengths. A non-initiating-system resource gives an
        /// empty array, which the caller treats as no group row.
        /// </summary>
        private string[] InitSysQuantitiesRowFromType(RMConsumption consumption, ConsumptionItem con)
        {
            if (!(con.Resource is ISResource))
            {
                return new string[0];
            }
            ISResource iSResource = con.Resource as ISResource;
            string selectorRid = iSResource.GetRIDNoPack();
            // Sums Quantity over every consumption item with a non-null initiating system resource
            // of the same RID without pack. The sum is cast to int, which drops any fraction; for
            // example, quantities 10, 20 and 5 give 35.
            int count = (int) consumption.Consumption.Values.Where<ConsumptionItem>(x => (x.Resource != null) && ((x.Resource is ISResource) && (x.Resource.GetRIDNoPack() == selectorRid))).Sum<ConsumptionItem>(x => x.Quantity);
            // Four cells matching the table header: name, Nom1/DelayNum (25 and 3 give 25/3), the
            // All label in the length column, and the total.
            return new string[] { iSResource.Name, string.Format("{0}/{1}", iSResource.Nom1, iSResource.DelayNum), StrResources.stAll, count.ToString() };
        }

        /// <summary>
        /// Builds a per-item row whose shape depends on the resource's tie type. Its callers skip a
        /// row when the array is empty.
        /// </summary>
        private string[] InitSysQuantitiesRowFromType(ConsumptionItem con)
        {
            if (!(con.Resource is ISResource))
            {
                return new string[0];
            }
            ISResource resource = con.Resource as ISResource;
            // Tie types are grouped by the row shape they produce, matched against the stored
            // numeric values.
            switch (resource.TieType)
            {
                case 1:
                case 3:
                case 4:
                case 9:
                {
                    // Four cells: name, Nom1/DelayNum, UnitLength converted to hole depth units
                    // with one decimal, and the item quantity.
                    return new string[] { resource.Name, string.Format("{0}/{1}", resource.Nom1, resource.DelayNum), UnitsMgr.Convert(resource.UnitLength, UnitType.HOLE_DEPTH).ToString("F1"), con.Quantity.ToString() };
                }
                case 2:
                {
                    // Same shape as above, but the second cell pairs Nom1 with Nom2 instead of
                    // DelayNum.
                    return new string[] { resource.Name, string.Format("{0}/{1}", resource.Nom1, resource.Nom2), UnitsMgr.Convert(resource.UnitLength, UnitType.HOLE_DEPTH).ToString("F1"), con.Quantity.ToString() };
                }
                case 13:
                    // Same four-cell shape with an empty second cell.
                    return new string[] { resource.Name, "", UnitsMgr.Convert(resource.UnitLength, UnitType.HOLE_DEPTH).ToString("F1"), con.Quantity.ToString() };

                case 5:
                case 8:
                case 10:
                    // Two cells only: the name, and the quantity shown as a hole depth with units
                    // and one decimal. These fill the name and total length columns of the
                    // sold-by-length table.
                    return new string[] { resource.Name, UnitsMgr.DisplayStr(con.Quantity, UnitType.HOLE_DEPTH, "F1") };

                case 11:
                case 12:
                case 14:
                case 15:
                    // Name and quantity only, with the second and third cells left blank.
                    return new string[] { resource.Name, "", "", con.Quantity.ToString() };
            }
            // Unlisted tie types give an empty array, so no row is drawn for them.
            return new string[0];
        }

        /// <summary>
        /// Three cells for the drilling table: diameter with no decimals in metric and one
        /// otherwise, hole count, and total length in hole depth units with one decimal.
        /// </summary>
        private string[] DrillingQuantitiesRowFromType(ConsumptionItem con) => 
            new string[] { UnitsMgr.Convert(con.DrillDiameter, UnitType.HOLE_DIAMETER).ToString(UnitsMgr.IsMetric ? "F0" : "F1"), con.NumHoles.ToString(), UnitsMgr.Convert(con.Quantity, UnitType.HOLE_DEPTH).ToString("F1") };

        private string[] ExplosivesQuantitiesRowFromType(ConsumptionItem con)
        {
            if (!(con.Resource is ExplResource))
            {
                return new string[0];
            }
            // Pack dimensions show no decimals in metric units and one decimal otherwise.
            string format = UnitsMgr.IsMetric ? "F0" : "F1";
            ExplResource resource = con.Resource as ExplResource;
            // Every non-empty row has seven cells in header order: name, type, dimensions,
            // density, weight, count and volume. Blanks fill the columns a type does not use, and
            // types not listed below return an empty array.
            switch (HoleLoadingDeck.ExplosiveType(resource))
            {
                case DeckExplosiveType.STEMMING:
                    // Stemming reports only its volume, with two decimals, in the last column.
                    return new string[] { resource.Name, StrResources.stStemming, "", "", "", "", UnitsMgr.DisplayStr(con.Quantity, UnitType.HOLE_VOLUME, "f2") };

                case DeckExplosiveType.OTHER:
                    // Only the pack name, the airbag label and a count are shown.
                    return new string[] { resource.PackName, StrResources.stQuantitiesAirbag, "", "", "", con.Quantity.ToString(), "" };

                case DeckExplosiveType.PACKAGED_EXPLOSIVE:
                    // Dimensions are pack length x pack diameter, both converted with the hole
                    // diameter unit; for example, converted values 200 and 32 in metric give
                    // 200x32.
                    return new string[] { resource.Name, StrResources.stPackaged, UnitsMgr.Convert(resource.PackLen, UnitType.HOLE_DIAMETER).ToString(format) + "x" + UnitsMgr.Convert(resource.PackDiam, UnitType.HOLE_DIAMETER).ToString(format), resource.Density.ToString("F2"), "", con.Quantity.ToString(), "" };

                case DeckExplosiveType.POWDER:
                    return new string[] { resource.Name, StrResources.stPackaged, UnitsMgr.Convert(resource.PackLen, UnitType.HOLE_DIAMETER).ToString(format) + "x" + UnitsMgr.Convert(resource.PackDiam, UnitType.HOLE_DIAMETER).ToString(format), resource.Density.ToString("F2"), "", con.Quantity.ToString(), "" };

                case DeckExplosiveType.GENERIC_BULK:
                    // Bulk products show density and converted weight with one decimal, and no
                    // count.
                    return new string[] { resource.PackName, StrResources.stBulk, "", resource.Density.ToString("F2"), UnitsMgr.Convert(con.Quantity, UnitType.WEIGHT).ToString("F1"), "", "" };

                case DeckExplosiveType.SPECIFIC_BULK:
                    return new string[] { resource.Name, StrResources.stBulk, "", resource.Density.ToString("F2"), UnitsMgr.Convert(con.Quantity, UnitType.WEIGHT).ToString("F1"), "", "" };

                case DeckExplosiveType.BOOSTER:
                    // Boosters and primers share the booster label and packaged-style columns;
                    // primers use PackName and boosters use Name.
                    return new string[] { resource.Name, StrResources.stQuantitiesBooster, UnitsMgr.Convert(resource.PackLen, UnitType.HOLE_DIAMETER).ToString(format) + "x" + UnitsMgr.Convert(resource.PackDiam, UnitType.HOLE_DIAMETER).ToString(format), resource.Density.ToString("F2"), "", con.Quantity.ToString(), "" };

                case DeckExplosiveType.PRIMER:
                    return new string[] { resource.PackName, StrResources.stQuantitiesBooster, UnitsMgr.Convert(resource.PackLen, UnitType.HOLE_DIAMETER).ToString(format) + "x" + UnitsMgr.Convert(resource.PackDiam, UnitType.HOLE_DIAMETER).ToString(format), resource.Density.ToString("F2"), "", con.Quantity.ToString(), "" };

                case DeckExplosiveType.STEMMING_DEVICE:
                    // Stemming devices show only the pack name, their label and a count.
                    return new string[] { resource.PackName, StrResources.stQuantitiesStemmingDevice, "", "", "", con.Quantity.ToString(), "" };
            }
            return new string[0];
        }

        /// <summary>
        /// Builds a three-cell name, description and amount row from the resource type and
        /// consumption type. A combination not matched in one block falls through to the later
        /// checks, so an explosive or initiating system item with an unmatched consumption type
        /// ends at the three-blank row.
        /// </summary>
        private string[] QuantitiesRowFromType(ConsumptionItem con)
        {
            BaseResource resource = con.Resource;
            if (resource is ExplResource)
            {
                ExplResource expl = resource as ExplResource;
                if (con.Type == RMConsumptionType.RMCONS_PACK)
                {
                    // Packed explosives show the item count and the pack weight with two decimals.
                    return new string[] { expl.PackName, con.Quantity.ToString() + " " + StrResources.stItems, UnitsMgr.DisplayStrWithUnits(con.PackWeight, UnitType.HOLE_MASS, "f2") };
                }
                if (con.Type == RMConsumptionType.RMCONS_DENSITY)
                {
                    // Density-based explosives show density in g/cc and weight with one decimal.
                    return new string[] { expl.PackName, expl.Density.ToString("f2") + " g/cc", UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.WEIGHT, "f1") };
                }
                if (con.Type == RMConsumptionType.RMCONS_REELOFF)
                {
                    return new string[] { expl.PackName, StrResources.stReelOff, UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1") };
                }
                if (con.Type == RMConsumptionType.RMCONS_VOLUME)
                {
                    return new string[] { expl.PackName, StrResources.stBulk, UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_VOLUME, "f1") };
                }
            }
            if (resource is ISResource)
            {
                // Delay text built from Nom1 and DelayNum, for example 25 ms #3; tie type 14 uses
                // Abbrev in place of DelayNum.
                string delay = (resource as ISResource).Nom1.ToString("f0") + " ms #" + (resource as ISResource).DelayNum;
                if ((resource as ISResource).TieType == 14)
                {
                    delay = (resource as ISResource).Nom1.ToString("f0") + " ms #" + resource.Abbrev;
                }
                ISResource isResource = resource as ISResource;
                if (con.Type == RMConsumptionType.RMCONS_LENGTH)
                {
                    return new string[] { isResource.Name, UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1"), "" };
                }
                if (con.Type == RMConsumptionType.RMCONS_NONE)
                {
                    // For these tie types the amount is the integer count followed by the
                    // formatted unit length in brackets.
                    if (((((isResource.TieType == ISResource.TIE_INHOLE) || (isResource.TieType == ISResource.TIE_DUAL)) || (isResource.TieType == 3)) || ((isResource.TieType == ISResource.TIE_PYRO_DET) || (isResource.TieType == ISResource.TIE_EBS))) || (isResource.TieType == 14))
                    {
                        string quantity = con.IntQuantity.ToString() + " (" + UnitsMgr.DisplayStrWithUnits(isResource.UnitLength, UnitType.HOLE_DEPTH, "f1") + ")";
                        if (isResource.TieType == 14)
                        {
                            // Tie type 14 drops the bracketed length and shows the count alone.
                            quantity = con.IntQuantity.ToString();
                        }
                        // A flagged error appends a trailing plus sign to the amount.
                        if (con.Error)
                        {
                            quantity = quantity + " +";
                        }
                        // The EBS tie type leaves the delay cell empty.
                        return new string[] { isResource.Name, (isResource.TieType == ISResource.TIE_EBS) ? "" : delay, quantity };
                    }
                    // Other tie types show Nom1 in ms and the quantity with the items label.
                    return new string[] { isResource.Name, isResource.Nom1.ToString("f0") + " ms", con.Quantity.ToString() + " " + StrResources.stItems };
                }
            }
            if (resource != null)
            {
                if (resource is CustomResource)
                {
                    CustomResource customResource = resource as CustomResource;
                    return new string[] { customResource.Name, con.Quantity.ToString(), StrResources.stItems };
                }
                if (resource is ExtraResource)
                {
                    ExtraResource extraResource = resource as ExtraResource;
                    return new string[] { extraResource.Name, con.Quantity.ToString(), StrResources.stItems };
                }
                // Any other non-null resource yields three blank cells.
                return new string[] { "", "", "" };
            }
            // With no resource the row is drilling: label, formatted diameter, and length in hole
            // depth units with one decimal.
            return new string[] { global::Galmevo.RMLibrary.Properties.StrResources.stDrill, UnitsMgr.DisplayStrWithUnits(con.DrillDiameter, UnitType.HOLE_DIAMETER, UIEditControlsMgr.UINumberFormat("DIAMETER")), UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1") };
        }

        /// <summary>
        /// Returns only an amount string, branching on resource and consumption type in the same
        /// order as QuantitiesRowFromType. Explosive or initiating system items with an unmatched
        /// consumption type fall through the later checks and return the final empty string.
        /// </summary>
        private string QuantitiesAmountFromType(ConsumptionItem con)
        {
            BaseResource resource = con.Resource;
            if (resource is ExplResource)
            {
                if (con.Type == RMConsumptionType.RMCONS_PACK)
                {
                    return (con.Quantity.ToString() + " " + StrResources.stItems);
                }
                if (con.Type == RMConsumptionType.RMCONS_DENSITY)
                {
                    return UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.WEIGHT, "f1");
                }
                if (con.Type == RMConsumptionType.RMCONS_REELOFF)
                {
                    return UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1");
                }
                if (con.Type == RMConsumptionType.RMCONS_VOLUME)
                {
                    return UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_VOLUME, "f1");
                }
            }
            if (resource is ISResource)
            {
                ISResource isResource = resource as ISResource;
                if (con.Type == RMConsumptionType.RMCONS_LENGTH)
                {
                    return UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1");
                }
                if (con.Type == RMConsumptionType.RMCONS_NONE)
                {
                    if (((((isResource.TieType == ISResource.TIE_INHOLE) || (isResource.TieType == ISResource.TIE_DUAL)) || (isResource.TieType == 3)) || ((isResource.TieType == ISResource.TIE_PYRO_DET) || (isResource.TieType == ISResource.TIE_EBS))) || (isResource.TieType == 14))
                    {
                        string quantity = con.IntQuantity.ToString() + " (" + UnitsMgr.DisplayStrWithUnits(isResource.UnitLength, UnitType.HOLE_DEPTH, "f1") + ")";
                        if (isResource.TieType == 14)
                        {
                            quantity = con.IntQuantity.ToString();
                        }
                        if (con.Error)
                        {
                            quantity = quantity + " +";
                        }
                        return quantity;
                    }
                    return (con.Quantity.ToString() + " " + StrResources.stItems);
                }
            }
            // Checked after the type tests because is is false on null; a null resource means
            // drilling and returns a length.
            if (resource == null)
            {
                return UnitsMgr.DisplayStrWithUnits(con.Quantity, UnitType.HOLE_DEPTH, "f1");
            }
            if (resource is CustomResource)
            {
                return (con.Quantity.ToString() + " " + StrResources.stItems);
            }
            if (!(resource is ExtraResource))
            {
                return "";
            }
            return (con.Quantity.ToString() + " " + StrResources.stItems);
        }

        /// <summary>
        /// Groups holes by displayed diameter text, so diameters that format the same merge into
        /// one row. Each row holds one record per hole type with a hole count and summed length,
        /// and the first hole seen for a key sets sortable, which becomes the row label.
        /// </summary>
        private Dictionary<string, List<HoleTypeSummaryRecord>> MakeHoleTypeDrillingSummary()
        {
            Dictionary<string, List<HoleTypeSummaryRecord>> dictionary = new Dictionary<string, List<HoleTypeSummaryRecord>>();
            using (IEnumerator<BaseHole> enumerator = this._Blast.Holes().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BaseHole hole = enumerator.Current;
                    // The key depends on the current unit system and DIAMETER number format, so
                    // grouping can change with those settings.
                    string key = UnitsMgr.DisplayStrWithUnits(hole.Diameter, UnitType.HOLE_DIAMETER, UIEditControlsMgr.UINumberFormat("DIAMETER"));
                    if (!dictionary.ContainsKey(key))
                    {
                        List<HoleTypeSummaryRecord> list = new List<HoleTypeSummaryRecord>();
                        for (int j = 0; j < CDDefinitions.MAX_HOLE_TYPES; j++)
                        {
                            list.Add(new HoleTypeSummaryRecord {
                                holeTypeId = j,
                                holeTypeName = this._Blast.HoleTypeNames[j],
                                sortable = hole.Diameter,
                                unitType = UnitType.HOLE_DEPTH
                            });
                        }
                        dictionary.Add(key, list);
                    }
                    // Find returns the record for this hole's type. A HoleType outside 0 to
                    // MAX_HOLE_TYPES − 1 finds nothing, and the next line then throws
                    // NullReferenceException.
                    HoleTypeSummaryRecord record = dictionary[key].Find(x => x.holeTypeId == hole.HoleType);
                    record.section = StrResources.stDrilling;
                    // Every hole counts once in exactly one diameter row, so the counts across a
                    // row's records add up to the holes of that diameter.
                    record.numHoles++;
                    record.quantity += hole.Length;
                }
            }
            return dictionary;
        }

        /// <summary>
        /// For each explosive RID, each hole type's record counts the holes that use it and sums
        /// the deck weights. Decks with the air RID are skipped entirely.
        /// </summary>
        private Dictionary<string, List<HoleTypeSummaryRecord>> MakeHoleTypeExplosivesSummary()
        {
            Dictionary<string, List<HoleTypeSummaryRecord>> dictionary = new Dictionary<string, List<HoleTypeSummaryRecord>>();
            using (IEnumerator<BaseHole> enumerator = this._Blast.Holes().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BaseHole hole = enumerator.Current;
                    // A new set per hole, so a hole with several decks of one explosive counts
                    // once. For example, two decks weighing 40 and 60 add one hole and 100 to the
                    // quantity.
                    HashSet<string> set = new HashSet<string>();
                    foreach (HoleLoadingDeck deck in hole.Loading.Decks)
                    {
                        // The deck's explosive RID is the dictionary key, so explosives with the
                        // same name but different RIDs get separate rows.
                        string explosiveRID = deck.ExplosiveRID;
                        if (!string.Equals(explosiveRID, ExplResource.RID_AIR))
                        {
                            double weight = deck.ExplWeight();
                            if (!dictionary.ContainsKey(explosiveRID))
                            {
                                List<HoleTypeSummaryRecord> list = new List<HoleTypeSummaryRecord>();
                                for (int m = 0; m < CDDefinitions.MAX_HOLE_TYPES; m++)
                                {
                                    // itemName comes from the first deck that introduces this RID
                                    // and is shared by all records in the list.
                                    list.Add(new HoleTypeSummaryRecord {
                                        holeTypeId = m,
                                        holeTypeName = this._Blast.HoleTypeNames[m],
                                        itemName = deck.Explosive.Name,
                                        unitType = UnitType.WEIGHT
                                    });
                                }
                                dictionary.Add(explosiveRID, list);
                            }
                            HoleTypeSummaryRecord record = dictionary[explosiveRID].Find(x => x.holeTypeId == hole.HoleType);
                            record.section = StrResources.stExplosives;
                            if (!set.Contains(explosiveRID))
                            {
                                record.numHoles++;
                                set.Add(explosiveRID);
                            }
                            record.quantity += weight;
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// For each primer RID, each hole type's record counts the holes that have the primer and
        /// sums PrimerCount over their initiation points.
        /// </summary>
        private Dictionary<string, List<HoleTypeSummaryRecord>> MakeHoleTypeBoostersSummary()
        {
            Dictionary<string, List<HoleTypeSummaryRecord>> dictionary = new Dictionary<string, List<HoleTypeSummaryRecord>>();
            using (IEnumerator<BaseHole> enumerator = this._Blast.Holes().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BaseHole hole = enumerator.Current;
                    HashSet<string> set = new HashSet<string>();
                    foreach (InitiationPoint initPoint in hole.Loading.InitPoints)
                    {
                        // Initiation points without a primer are ignored.
                        if (initPoint.Primer != null)
                        {
                            string rid = initPoint.Primer.GetRID();
                            string packName = initPoint.Primer.PackName;
                            if (!dictionary.ContainsKey(rid))
                            {
                                List<HoleTypeSummaryRecord> list = new List<HoleTypeSummaryRecord>();
                                for (int m = 0; m < CDDefinitions.MAX_HOLE_TYPES; m++)
                                {
                                    list.Add(new HoleTypeSummaryRecord {
                                        holeTypeId = m,
                                        holeTypeName = this._Blast.HoleTypeNames[m],
                                        itemName = packName,
                                        unitType = UnitType.LENGTH
                                    });
                                }
                                dictionary.Add(rid, list);
                            }
                            HoleTypeSummaryRecord record = dictionary[rid].Find(x => x.holeTypeId == hole.HoleType);
                            record.section = StrResources.stBoosters;
                            // The per-hole set counts each hole once per primer RID, however many
                            // of its initiation points use it.
                            if (!set.Contains(rid))
                            {
                                record.numHoles++;
                                set.Add(rid);
                            }
                            // For example, two initiation points in one hole with 2 and 1 primers
                            // of the same RID add one hole and 3.
                            record.quantity += initPoint.PrimerCount;
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// For each chosen initiating system entry, each hole type's record counts the holes that
        /// use it and the number of initiation points.
        /// </summary>
        private Dictionary<string, List<HoleTypeSummaryRecord>> MakeHoleTypeInitiatorSummary()
        {
            Dictionary<string, List<HoleTypeSummaryRecord>> dictionary = new Dictionary<string, List<HoleTypeSummaryRecord>>();
            using (IEnumerator<BaseHole> enumerator = this._Blast.Holes().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BaseHole hole = enumerator.Current;
                    HashSet<string> set = new HashSet<string>();
                    foreach (InitiationPoint initPoint in hole.Loading.InitPoints)
                    {
                        // Initiation points without a selector are ignored.
                        if (initPoint.Selector != null)
                        {
                            // Uses the selector entry at ISLengthInx when that index is zero or
                            // more, and otherwise the entry at LongestAvailable(). The key is the
                            // RID of the entry chosen.
                            ISResource resource = (initPoint.ISLengthInx >= 0) ? initPoint.Selector[initPoint.ISLengthInx] : initPoint.Selector[initPoint.Selector.LongestAvailable()];
                            string rID = resource.GetRID();
                            // Row label of pack name plus the formatted unit length in brackets,
                            // taken from the first entry that introduces this RID.
                            string displayName = resource.PackName + " (" + UnitsMgr.DisplayStrWithUnits(resource.UnitLength, UnitType.HOLE_DEPTH, "f1") + ")";
                            if (!dictionary.ContainsKey(rID))
                            {
                                List<HoleTypeSummaryRecord> list = new List<HoleTypeSummaryRecord>();
                                for (int m = 0; m < CDDefinitions.MAX_HOLE_TYPES; m++)
                                {
                                    list.Add(new HoleTypeSummaryRecord {
                                        holeTypeId = m,
                                        holeTypeName = this._Blast.HoleTypeNames[m],
                                        itemName = displayName,
                                        unitType = UnitType.LENGTH
                                    });
                                }
                                dictionary.Add(rID, list);
                            }
                            HoleTypeSummaryRecord record = dictionary[rID].Find(x => x.holeTypeId == hole.HoleType);
                            record.section = StrResources.stInitiatingSystems;
                            if (!set.Contains(rID))
                            {
                                record.numHoles++;
                                set.Add(rID);
                            }
                            // Quantity counts initiation points, so a hole with two points of the
                            // same RID adds one hole but 2 to the quantity.
                            record.quantity++;
                        }
                    }
                }
            }
            return dictionary;
        }
    }
}
