/*
 * Renders a front-page table of plan notes into a DevExpress printing system by implementing
 * IPrintable. The printing link calls Initialize, which stores the printing system, and then
 * CreateArea, where only the "Detail" area is drawn. CreateDetail draws a heading bar, then either
 * a single no-notes line or, for each note from newest to oldest, a four-cell sub-heading row and
 * a wrapped note body, inserting page breaks where a note would overflow. Note times are shown in
 * the blast site's time zone, or in the machine's local zone when no usable site zone is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using Cosmos.Holes.Contracts.Get;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.Reporting
{
    public class FrontPageNotesComponentLink : IPrintable
    {
        /// <summary>
        /// Hidden from designer serialization and set only by Initialize; CreateDetail uses it to
        /// insert page breaks, so Initialize must run before CreateArea.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        IPrintingSystem _PrintingSystem;

        readonly SPBlast _Blast;
        readonly global::Cosmos.Holes.Contracts.Get.PlanNoteArray _PlanNotes;

        public FrontPageNotesComponentLink(SPBlast blast,
            global::Cosmos.Holes.Contracts.Get.PlanNoteArray planNotes)
        {
            _Blast = blast;
            _PlanNotes = planNotes;
        }

        public UserControl PropertyEditorControl
        {
            get { return new UserControl(); }
        }

        public bool CreatesIntersectedBricks
        {
            get { return false; }
        }

        public void AcceptChanges()
        {
        }

        /// <summary>
        /// Area names other than "Detail" draw nothing.
        /// </summary>
        public void CreateArea(string areaName, IBrickGraphics graph)
        {
            switch (areaName)
            {
                case "Detail":
                    CreateDetail(graph);
                    break;
            }
        }

        public void Initialize(IPrintingSystem ps, ILink link)
        {
            _PrintingSystem = ps;
        }

        public void Finalize(IPrintingSystem ps, ILink link)
        {
        }

        public bool HasPropertyEditor()
        {
            return false;
        }

        public void RejectChanges()
        {
        }

        public void ShowHelp()
        {
        }

        public bool SupportsHelp()
        {
            return false;
        }

        private void CreateDetail(IBrickGraphics graph)
        {
            //draw planNotes here
            var bg = graph as BrickGraphics;
            bg.PageUnit = GraphicsUnit.Document;
            var pageSize = bg.ClientPageSize;
            var drawRect = new RectangleF(new PointF(), pageSize);
            // Each fixed column takes the smaller of a millimetre cap and a share of the page
            // width, and the note column gets the rest. For example, on a page 2400 document units
            // wide, MM(65) is about 768 and MM(80) about 945, giving widths of 480, 480, 720 and
            // 720 for the note column.
            var userWidth = Math.Min(MM(65), drawRect.Width*0.2f);
            var timeWidth = Math.Min(MM(65), drawRect.Width*0.2f);
            var receivedWidth = Math.Min(MM(80), drawRect.Width*0.3f);
            var noteWidth = drawRect.Width - userWidth - timeWidth - receivedWidth;
            var x = drawRect.Left;
            var y = drawRect.Top;
            var paddingInfo = new PaddingInfo(10, 3, 0, 0);
            var lineHeight = GraphicsUnitConverter.Convert(35, GraphicsUnit.Pixel, GraphicsUnit.Document);

            bg.Font = BlastIqBlastReportManager._FrontPageTableFont;
            var textBrick = bg.DrawString(StrResources.stBlastIqReportHeading3, new RectangleF(x, y, drawRect.Width, lineHeight));
            textBrick.Font = BlastIqBlastReportManager._FrontPageTableHeadingFont;
            textBrick.ForeColor = Color.White;
            textBrick.BackColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;
            textBrick.HorzAlignment = HorzAlignment.Center;
            textBrick.VertAlignment = VertAlignment.Center;
            textBrick.BorderColor = BlastIqBlastReportManager.COLOR_GALMEVO_NAVY;

            // Moves below the heading bar so the first row starts one line lower.
            y += lineHeight;

            // A null note array, a null Notes list and an empty list all take this branch and draw
            // only the no-notes line.
            if ((_PlanNotes?.Notes?.Count ?? 0) == 0)
            {
                textBrick = bg.DrawString(StrResources.stBlastIqReportNoNotes, new RectangleF(x, y, drawRect.Width, lineHeight));
                textBrick.Padding = paddingInfo;
                textBrick.VertAlignment = VertAlignment.Center;
                return;
            }
            //Draw personnel notes entries in a descending order according to which the table begins with the most recent entry
            foreach (var planNote in _PlanNotes.Notes.OrderByDescending(note => note.TimeOccurred))
            {
                var noteSize = bg.MeasureString(planNote.Note, (int)drawRect.Width - paddingInfo.Left - paddingInfo.Right) ;
                // Rounds the measured body height up to whole rows; for example, a height of 250
                // with a lineHeight of 100 gives 3 rows.
                int noteHeight = (int) Math.Ceiling(noteSize.Height / lineHeight);
                // The extra row reserves space for the sub-heading, so a heading and its body
                // start on the same page. After a break the draw rectangle shifts down by one page
                // height, so page coordinates keep growing downward. A body taller than a page
                // still overruns it.
                if (y + (noteHeight + 1) * lineHeight > drawRect.Bottom)
                {
                    _PrintingSystem.InsertPageBreak(drawRect.Bottom);
                    drawRect.Offset(0, pageSize.Height);
                    y = drawRect.Top;
                }

                // The four sub-heading cells start at 0, noteWidth, noteWidth+userWidth and
                // noteWidth+userWidth+timeWidth, so together they span the full page width.
                textBrick = bg.DrawString(StrResources.stBlastIqReportHeadingUser + ": " + planNote.UserName, new RectangleF(x, y, noteWidth, lineHeight));
                textBrick.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                textBrick.Padding = paddingInfo;
                textBrick.VertAlignment = VertAlignment.Center;

                textBrick = bg.DrawString(StrResources.stBlastIqReportHeadingDeviceName + ": " + planNote.DeviceName, new RectangleF(noteWidth, y, userWidth, lineHeight));
                textBrick.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                textBrick.Padding = paddingInfo;
                textBrick.VertAlignment = VertAlignment.Center;

                textBrick = bg.DrawString(StrResources.stBlastIqReportHeadingEquipmentName + ": " + planNote.EquipmentName, new RectangleF(noteWidth + userWidth, y, timeWidth, lineHeight));
                textBrick.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                textBrick.Padding = paddingInfo;
                textBrick.VertAlignment = VertAlignment.Center;

                textBrick = bg.DrawString(StrResources.stBlastIqReportHeadingReceived + ": " + ConvertUtcToSiteLocalString(planNote.TimeOccurred), new RectangleF(noteWidth + userWidth + timeWidth, y, receivedWidth, lineHeight)); 
                textBrick.BackColor = BlastIqBlastReportManager.COLOR_SUB_HEADING;
                textBrick.Padding = paddingInfo;
                textBrick.VertAlignment = VertAlignment.Center;
                y += lineHeight;
                
                // The body spans the full width, and its height is a whole number of rows to match
                // the space that was checked above.
                textBrick = bg.DrawString(planNote.Note, new RectangleF(x, y, drawRect.Width, (noteHeight * lineHeight)));
                textBrick.Padding = paddingInfo;
                y += (noteHeight * lineHeight);
            }
        }

        /// <summary>
        /// Converts millimetres to document units of 1/300 inch, so 25.4 mm gives 300.
        /// </summary>
        public static float MM(float mm)
        {
            return GraphicsUnitConverter.Convert(mm, GraphicsUnit.Millimeter, GraphicsUnit.Document);
        }

        /// <summary>
        /// Performs the same page-break step as CreateDetail for any height increment: it breaks at
        /// the page bottom, shifts the rectangle by one page and returns true, or returns false
        /// when the increment fits.
        /// </summary>
        private bool CheckIncrementY(ref float y, float inc, SizeF pageSize, ref RectangleF drawRect)
        {
            if (y + inc > drawRect.Bottom)
            {
                _PrintingSystem.InsertPageBreak(drawRect.Bottom);
                drawRect.Offset(0, pageSize.Height);
                y = drawRect.Top;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns local time for the site which the blast belongs to.
        /// It uses CM field 'Site . TimeZone' for the time zone ID or the user's local setting if the TimeZont field is empty. 
        /// </summary>
        private double GetSiteTimeZoneOffset(DateTime utc)
        {
            var sTimeZone = TimeZoneInfo.Local;
            // An empty or null site zone, or any null link in the chain, keeps the machine's local
            // zone.
            if (!string.IsNullOrEmpty(_Blast?.BlastHeader?.CosmosSettings?.Site?.TimeZone))
            {
                try
                {
                    // If the ID is not found, the exception is swallowed and the local zone stays
                    // in use.
                    sTimeZone = TimeZoneInfo.FindSystemTimeZoneById(_Blast?.BlastHeader?.CosmosSettings?.Site?.TimeZone); //use blast header site information to adjust time
                }
                catch (Exception) { }

            }
            // The offset in force at the given UTC time is returned, so daylight saving is applied.
            // For example, a zone at +10 with +11 in summer gives 11 for a summer time.
            return sTimeZone.GetUtcOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).TotalHours;
        }

        /// <summary>
        /// Returns local time using site's current time zone based on an UTC time
        /// </summary>
        private DateTime ConvertUtcToSiteLocal(DateTime utc)
        {
            // The offset is computed for this UTC instant, so daylight saving in force at that
            // time is applied.
            return ConvertUtcToSiteLocal(utc, GetSiteTimeZoneOffset(utc));
        }

        /// <summary>
        /// Returns local time using a custom time zone applying to a given offset based on an UTC time
        /// </summary>
        private DateTime ConvertUtcToSiteLocal(DateTime utc, double offset)
        {
            // Splits fractional hours into hours and minutes: 5.5 gives 5 h 30 min, and -3.5 gives
            // -3 h -30 min. Both parts share a sign, so the TimeSpan is -3:30. The custom zone has
            // no daylight rules, so the result is utc plus this fixed offset.
            int offsetHours = (int)Math.Truncate(offset);
            int offsetMins = (int)((offset - Math.Truncate(offset)) * 60);
            var customTimeZone = TimeZoneInfo.CreateCustomTimeZone("id", new TimeSpan(offsetHours, offsetMins, 0), "localTimeZone", "localTimeZone"); //Create a custom time zone with the given offset
            return TimeZoneInfo.ConvertTimeFromUtc(utc, customTimeZone);
        }

        private string ConvertUtcToSiteLocalString(DateTime utc)
        {
            double offset = GetSiteTimeZoneOffset(utc);
            int offsetHours = (int)Math.Truncate(offset);
            // Abs keeps the minutes unsigned for display, so only the hours part carries the sign.
            int offsetMins = (int)Math.Abs((offset - Math.Truncate(offset)) * 60);
            var customTimeZone = TimeZoneInfo.CreateCustomTimeZone("id", new TimeSpan(offsetHours, offsetMins, 0), "localTimeZone", "localTimeZone"); //Create a custom time zone with the given offset
            // Example suffixes: an offset of 5.5 gives "(UTC+5.30)", -3.5 gives "(UTC-3.30)", and
            // 0 gives "(UTC0.0)". Minutes are not zero-padded.
            return ConvertUtcToSiteLocal(utc).ToString("yyyy-MM-dd HH:mm") + string.Format("(UTC{0:+#;-#;0}.{1})", offsetHours, offsetMins);
        }
    }
}
