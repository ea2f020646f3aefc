/*
 * Builds the report data collections a blast supplies to the reporting layer, turns holes into
 * IREDES drill-plan records, and computes summary metrics such as redrill, backfill, loading
 * variance, powder factor and energy factor. GetReportDataSources is the entry point: it
 * dispatches on a source name to a builder for that source. Header, baseline, row and hole lists
 * are rebuilt on every call, while sources at indexes 4 through 20 are cached in per-source fields
 * and reused while those fields stay non-null. Before any list is built, it stores a hole count in
 * the shared Reporting instance under NumHoles. Two editing commands, for slice direction and
 * surface geometry, wrap their changes in one undo transaction and refresh the views after
 * committing it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Adapa.Utils;
using Adapa.Utils.IO;
using Adapa.WinForms;
using C5;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.EVLibrary.Classes;
using Galmevo.IREDES;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Forms;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPReporting;
using Galmevo.SPReporting.Classes;
using Galmevo.Utils;
using DialogResult = System.Windows.Forms.DialogResult;
using Font = System.Drawing.Font;

namespace Galmevo.SPCommon
{
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings,
    IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
    {
        #region Reporting Functions
        /// <summary>
        /// Gets all the data for the requested data source
        /// </summary>
        /// <param name="sourceReq">Source of the data to be collected</param>
        /// <param name="dataList">List to which the data should be added</param>
        public void GetReportDataSources(string sourceReq, List<ReportDataCollection> dataList, bool selectedOnly, object extraData)
        {
            // A null source name means every source: the method calls itself once per name in
            // REPORT_SOURCE_NAMES, each call adding its own collection to dataList, then returns
            // before any counting is done at this level.
            if (sourceReq == null)
            {
                foreach (string srcName in REPORT_SOURCE_NAMES)
                {
                    GetReportDataSources(srcName, dataList, selectedOnly, extraData);
                }
                return;
            }

            // Each of these locals is only used inside its own branch below; data holds the single
            // collection appended at the end, and stays null when no branch produces one.
            List<RPTHeader> headerData = null;
            List<RPTBaseline> baselineData = null;
            List<RPTRow> rowData = null;
            List<RPTHole> holeData = null;
            List<RPTDeckLoading> deckLoadingData = null;
            List<RPTConsumption> consumptionData = null;
            List<RPTDesignData> designData = null;
            List<RPTEnvSummary> envSummaryData = null;
            List<RPTBlastSummary> blastSummaryData = null;
            List<RPTIntercept> interceptData = null;
            List<RPTBoreTrack> boretrackData = null;
            List<RPTBoreTrackSummary> boretrackSummaryData = null;
            List<RPTSurveyStation> surveySummaryData = null;
            List<RPTDipHistory> dipHistoryData = null;
            List<RPTDipHistogram> dipHistogramData = null;
            List<RPTAsLoadedData> asLoadedData;
            List<RPTImages> imageData;
            List<RPTHoleProximity> holeProximityData;
            List<RPTHoleMeasurements> holeMeasurementsData;
            List<RPTActualInitiator> actualInitiatorsData;
            List<RPTBlastFragmentation> blastFragmentation;
            ReportDataCollection data = null;

            // Get the report data for the selected sources
            int numHoles = 0;
            // A hole is counted when selectedOnly is false, or when the hole, its row, or that
            // row's baseline is selected. For example, with selectedOnly true, an unselected hole
            // in a selected row is counted, but an unselected hole with no row is not.
            foreach (SPHole h in Nodes.OfType<SPHole>())                
            {
                bool addHole = h.Selected;
                if (h.Row != null)
                {
                    if (h.Row.Selected)
                        addHole = true;
                    else if ((h.Row.Baseline != null) && h.Row.Baseline.Selected)
                        addHole = true;
                }

                if (!selectedOnly || addHole)
                {
                    numHoles++;
                }
            }
            // SetHolesLoadingOrder runs on every call before the branch for the requested source,
            // and the count is written to the shared Reporting instance under NumHoles whatever
            // source was asked for.
            SetHolesLoadingOrder();
            SPReporting.Reporting.Instance["NumHoles"] = numHoles;

            // Sources are matched by exact string equality against fixed positions in
            // REPORT_SOURCE_NAMES, so the order of that array decides which builder runs for each
            // name. Index 0 yields a one-item list holding this blast's ReportData, rebuilt on
            // each call.
            if (sourceReq == REPORT_SOURCE_NAMES[0])
            {
                //Header Data		
                //Populates a list containing all the data required to generate the standard report header
                //Includes Company, Title, Operator.
                headerData = new List<RPTHeader>();                
                headerData.Add( ReportData );

                data = new ReportDataCollection(sourceReq, headerData);
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[1])
            {
                //Baseline Data
                baselineData = new List<RPTBaseline>();

                // 01/07/2019 changed logic to add when selectedOnly=false
                if (selectedOnly)
                {
                    // SPBaseline.MakeReportItem() assumes selected (reportoptions) baselines are to be reported
                    // this is true in calls from the screen, but not true in interface to print/report/excel export
                    // BUT MakeReportItem() exits if no selected rows to prevent add of selected item when no rows are for export
                    foreach (SPBaseline b in _Baselines)
                    {
                        // With selectedOnly, a baseline is included when it is selected or
                        // HasSelected returns true, and MakeReportItem is called before ReportData
                        // is read so the item reflects that selection. Without selectedOnly, every
                        // baseline's existing ReportData is added as it stands, with no
                        // MakeReportItem call.
                        if (b.Selected || b.HasSelected())
                        {
                            b.MakeReportItem(selectedOnly);
                            baselineData.Add((RPTBaseline)b.ReportData);
                        }
                    }
                }
                else
                {
                    foreach (SPBaseline b in _Baselines)
                    {
                        baselineData.Add((RPTBaseline)b.ReportData);
                    }
                }

                data = new ReportDataCollection(sourceReq, baselineData);
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[2])
            {
                //Row Data
                rowData = new List<RPTRow>();

                // 01/07/2019 changed logic to add when selectedOnly=false
                if (selectedOnly)
                {
                    // SPRow.MakeReportItem() assumes selected (reportoptions) baselines are to be reported
                    // this is true in calls from the screen, but not true in interface to print/report/excel export
                    // BUT MakeReportItem() exits if no selected rows to prevent add of selected item when no rows are for export
                    foreach (SPRow r in _Rows)
                    {
                        // Rows follow the same rule as baselines: with selectedOnly, only selected
                        // rows or rows where HasSelected is true are rebuilt and added; otherwise
                        // every row's current ReportData is added unchanged.
                        if (r.Selected || r.HasSelected())
                        {
                            r.MakeReportItem(selectedOnly);
                            rowData.Add((RPTRow)r.ReportData);
                        }
                    }
                }
                else
                {
                    foreach (SPRow r in _Rows)
                    {
                        rowData.Add((RPTRow)r.ReportData);
                    }
                }

                // Holes with no row are grouped into one extra pseudo-row appended after the real
                // rows; it is left out when MakeIndependentRowData returns null because no such
                // holes exist.
                var independentRowData = MakeIndependentRowData( selectedOnly );
                if ( independentRowData != null )
                    rowData.Add( independentRowData );

                data = new ReportDataCollection(sourceReq, rowData);
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[3])
            {
                //Hole Data
                holeData = new List<RPTHole>();

                /*
                  Order the holes by the HoleID. Consider the sort first by the row containing the hole. This allows sorting based on hole letters
                Do not sort by the stored row id of the holes. This would prevent any changes made to holes by modules such as split holes.
                */
                List<SPHole> tempHoleList = new List<SPHole>();
                // Only SPHole nodes are gathered here. With selectedOnly, a hole is included only
                // if it is selected itself, unlike the count above, which also accepts a selected
                // row or baseline.
                foreach (BaseNode n in Nodes)
                {
                    if (n is SPHole)
                    {
                        //if it is selected only add this hole if it is selected
                        if (!selectedOnly || n.Selected)
                        {
                            tempHoleList.Add(n as SPHole);
                        }
                    }
                }

                // Sorting with SPHole.HoleIDComparison decides the report order, independent of
                // the order holes sit in Nodes.
                tempHoleList.Sort(SPHole.HoleIDComparison);
                //Build the report data
                foreach (SPHole h in tempHoleList)
                {
                    // Each hole's ReportData is appended in sorted order. After each hole, the
                    // Windows Forms message loop gets a turn through DoEvents so the window can
                    // repaint during a long build, which also lets other queued UI events run
                    // partway through this loop.
                    holeData.Add( (RPTHole)h.ReportData );

                    //we need to allow the UI to update here if this is taking a while
                    //I can see that this method won't be performed on the main thread
                    //under normal circumstances but since it's an XtraReport we'll assume
                    //it can be...
                    Application.DoEvents();
                }

                data = new ReportDataCollection(sourceReq, holeData);
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[4])
            {
                //Deck Loading Data
                if(_DeckLoadingData == null)
                {
                    // From index 4 on, each source is built once and stored in a field such as
                    // _DeckLoadingData. Later calls return the stored collection while that field
                    // is non-null, whatever selectedOnly value is passed then. The same pattern
                    // repeats in each branch through index 20.
                    deckLoadingData = new List<RPTDeckLoading>();
                    MakeDataDeckLoading(deckLoadingData, selectedOnly);
                    
                    data = new ReportDataCollection(sourceReq, deckLoadingData);
                    _DeckLoadingData = data;
                }
                else
                {
                    data = _DeckLoadingData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[5])
            {
                //Consumption Data
                if(_ConsumptionData == null)
                {
                    consumptionData = new List<RPTConsumption>();
                    MakeDataConsumption(consumptionData, selectedOnly);
                    
                    data = new ReportDataCollection(sourceReq, consumptionData);
                    _ConsumptionData = data;
                }
                else
                {
                    data = _ConsumptionData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[6])
            {
                //Design Data
                if(_DesignDataData == null)
                {
                    designData = new List<RPTDesignData>();
                    MakeDataDesignData(designData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, designData);
                    _DesignDataData = data;
                }
                else
                {
                    data = _DesignDataData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[7])
            {
                //Environmental Summary
                if (_EnvSummaryData == null)
                {
                    envSummaryData = new List<RPTEnvSummary>();
                    MakeEnvSummaryData( envSummaryData, selectedOnly );

                    data = new ReportDataCollection(sourceReq, envSummaryData);
                    _EnvSummaryData = data;
                }
                else
                {
                    data = _EnvSummaryData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[8])
            {
                //Blast Summary
                if (_BlastSummaryData == null)
                {
                    blastSummaryData = new List<RPTBlastSummary>();
                    MakeBlastSummaryData(blastSummaryData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, blastSummaryData);
                    _BlastSummaryData = data;
                }
                else
                {
                    data = _BlastSummaryData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[9])
            {
                //Intercept Data
                if (_InterceptData == null)
                {
                    interceptData = new List<RPTIntercept>();
                    MakeInterceptData(interceptData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, interceptData);
                    _InterceptData = data;
                }
                else
                {
                    data = _InterceptData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[10])
            {
                //Boretrack dipAndAzimuth
                if (_BoretrackData == null)
                {
                    boretrackData = new List<RPTBoreTrack>();
                    MakeBoreTrackData(boretrackData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, boretrackData);
                    _BoretrackData = data;
                }
                else
                {
                    data = _BoretrackData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[11])
            {
                //Boretrack Summary data
                if (_BoretrackSummaryData == null)
                {
                    boretrackSummaryData = new List<RPTBoreTrackSummary>();
                    MakeBoreTrackDataSummary(boretrackSummaryData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, boretrackSummaryData);
                    _BoretrackSummaryData = data;
                }
                else
                {
                    data = _BoretrackSummaryData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[12])
            {
                //Survey Data
                if (_SurveySummaryData == null)
                {
                    surveySummaryData = new List<RPTSurveyStation>();
                    MakeSurveyData( surveySummaryData, selectedOnly );

                    data = new ReportDataCollection(sourceReq, surveySummaryData );
                    _SurveySummaryData = data;
                }
                else
                {
                    data = _SurveySummaryData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[13])
            {
                //Dip History
                if (_DipHistoryData == null)
                {
                    dipHistoryData = new List<RPTDipHistory>();
                    MakeDipHistoryData(dipHistoryData,selectedOnly);

                    data = new ReportDataCollection(sourceReq, dipHistoryData );
                    _DipHistoryData = data;
                }
                else
                {
                    data = _DipHistoryData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[14])
            {
                //Dip Histogram
                if (_DipHistogramData == null)
                {
                    dipHistogramData = new List<RPTDipHistogram>();
                    MakeDipHistogramData(dipHistogramData,selectedOnly);

                    data = new ReportDataCollection(sourceReq, dipHistogramData);
                    _DipHistogramData = data;
                }
                else
                {
                    data = _DipHistogramData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[15])
            {
                //As Loaded Data
                if (_AsLoadedData == null)
                {
                    // Unlike the other cached sources, the as-loaded list is returned by
                    // MakeAsLoadedData rather than filled into a list passed in.
                    asLoadedData = MakeAsLoadedData(selectedOnly);

                    data = new ReportDataCollection(sourceReq, asLoadedData);
                    _AsLoadedData = data;
                }
                else
                {
                    data = _AsLoadedData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[16])
            {
                if (_ReportImages == null)
                {
                    imageData = new List<RPTImages>();
                    MakeReportImages(imageData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, imageData);
                    _ReportImages = data;
                }
                else
                {
                    data = _ReportImages;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[17])
            {
                // Hole Proximity
                if (_HoleProximity == null)
                {
                    holeProximityData = new List<RPTHoleProximity>();
                    MakeHoleProximity(holeProximityData,selectedOnly);

                    data = new ReportDataCollection(sourceReq, holeProximityData);
                    _HoleProximity = data;
                }
                else
                {
                    data = _HoleProximity;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[18])
            {
                // Hole Measurements History
                if (_HoleMeasurementsData == null)
                {
                    holeMeasurementsData = new List<RPTHoleMeasurements>();
                    MakeHoleMeasurementsHistory(holeMeasurementsData,selectedOnly);

                    data = new ReportDataCollection(sourceReq, holeMeasurementsData);
                    _HoleMeasurementsData = data;
                }
                else
                {
                    data = _HoleMeasurementsData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[19])
            {
                // Actual initiators data
                if (_ActualInitiatorsData == null)
                {
                    actualInitiatorsData = new List<RPTActualInitiator>();
                    MakeActualInitiatorsData(actualInitiatorsData, selectedOnly);

                    data = new ReportDataCollection(sourceReq, actualInitiatorsData);
                    _ActualInitiatorsData = data;
                }
                else
                {
                    data = _ActualInitiatorsData;
                }
            }
            else if (sourceReq == REPORT_SOURCE_NAMES[20])
            {
                // Blast fragmentation data
                if (_BlastFragmentation == null)
                {
                    blastFragmentation = new List<RPTBlastFragmentation>();
                    MakeBlastFragmentationData(blastFragmentation, selectedOnly);

                    data = new ReportDataCollection(sourceReq, blastFragmentation);
                    _BlastFragmentation = data;
                }
                else
                {
                    data = _BlastFragmentation;
                }
            }
            else
            {
                // Any name not matched above goes to a new ReportSampleDataGenerator, which
                // receives dataList directly. Because data stays null here, the code below adds
                // nothing more for this name.
                ReportSampleDataGenerator rsdg = new ReportSampleDataGenerator();
                rsdg.GetReportDataSources(sourceReq, dataList, selectedOnly, extraData);
            }

            // At most one collection is appended per call. A cached source is appended as the same
            // object each time it is requested, so callers share it.
            if(data != null)
            {
                dataList.Add(data);
            }
        }

        /// <summary>
        /// Create Row object in ReportData collection
        /// </summary>
        /// <param name="selectedOnly"></param>
        private RPTRow MakeIndependentRowData( bool selectedOnly )
        {
            // Collects holes that have no Row, applying selectedOnly through each hole's own
            // Selected flag, and wraps them in one RPTRow labelled with StrResources.stIndep.
            var independentHoles = new List<SPHole>();
            foreach (BaseNode n in this.Nodes)
            {
                if (n is SPHole)
                {
                    //if it is selected only include this hole if it is selected
                    if (!selectedOnly || n.Selected)
                    {
                        if( ( n as SPHole ).Row == null )
                            independentHoles.Add( (SPHole)n );
                    }
                }
            }
            
            // Returning null when no such hole exists lets the caller skip the pseudo-row
            // entirely.
            if( independentHoles.Count == 0 )
                return null;

            // The pseudo-row has no geometry of its own. Its id is -1, its hole list string is
            // empty, and every distance, spacing, offset, dip limit, damage ratio and seismic bias
            // value passed to the constructor is zero.
            string holeList = "";
            int rowId = -1;

            //compute the desired values
            double distance = 0;
            double spacing = 0;
            double offsetMetric1 = 0;
            double offsetMetric2 = 0;
            double designMaximumDipDegsOppRowDip = 0;
            double instrumentLimitsMaximumDipDegsOppRowDip = 0;
            double designMaximumDipDegsCorrectionThreshold = 0;
            double instrumentLimitsMaximumDipDegsCorrectionThreshold = 0;
            double damageRatio = 0;
            double damageRatioDiameter = 0;
            double seismicBias = 0;
            
            var rptIndependentRow = new RPTRow(StrResources.stIndep, distance, spacing, offsetMetric1, offsetMetric2,
                                                designMaximumDipDegsOppRowDip,
                                                instrumentLimitsMaximumDipDegsOppRowDip,
                                                designMaximumDipDegsCorrectionThreshold,
                                                instrumentLimitsMaximumDipDegsCorrectionThreshold, damageRatio,
                                                damageRatioDiameter, seismicBias, rowId, holeList, true);

            foreach (SPHole sHole in independentHoles)
            {
                // Each hole's ReportData is cast with as, so an entry that is not an RPTHole is
                // added to Holes as null.
                rptIndependentRow.Holes.Add( sHole.ReportData as RPTHole );
            }

            return rptIndependentRow;
        }

        /// <summary>
        /// Both outputs stay 0.0 when the blast has no baseline. Otherwise only _Baselines[0] is
        /// used, and its GetLocalMeasures fills the row distance and row offset of coords relative
        /// to that baseline.
        /// </summary>
        public void GetHoleMarkoutOffsets(T3DVector coords, out double rowDistance, out double rowOffset)
        {
            rowDistance = 0.0;
            rowOffset = 0.0;

            if (_Baselines.Count == 0)
            {
                return;
            }

            //Currently we only support one baseline so just take the first one
            BaseBaseline baseline = _Baselines[0];
            baseline.GetLocalMeasures(coords, out rowDistance, out rowOffset);
        }
        #endregion
        #region IREDES Functions
        /// <summary>
        /// Converts a hole to its representation in IREDES
        /// </summary>
        /// <param name="aHole">Hole to convert</param>
        /// <param name="version">IREDES Version</param>
        /// <param name="exportCoordinateSystem">
        ///     The Cooridinate system that the x,y information should be returned as.
        /// </param>
        /// <returns>IREDES Hole</returns>
        public override DRHoleType HoleToIredesHole(BaseHole aHole, DocumentVersion version, ExportCoordinateSystem exportCoordinateSystem = ExportCoordinateSystem.YXZ)
        {
            // Builds one IREDES hole record. The version decides how the name and id are formed.
            // Coordinates, bit diameter from the hole's Diameter, and the Others codes for hole
            // and bit type are set the same way in both branches.
            DRHoleType iredesHole = new DRHoleType();

            // For version 1.2, both the hole name and the id are the hole's index in its owner's
            // Nodes list, as text, so a hole at index 7 gets name and id "7". That index counts
            // every node in the list, not only holes.
            if (version == Galmevo.IREDES.Versions.Version_1_2)
            {
                //For IREDES 1.2: Create a unique and numeric HoleName attrib    
                int holeCount = (aHole.Owner as SPBaseBlast).Nodes.IndexOf(aHole);
                iredesHole._HoleName = new IRTextShort(holeCount.ToString());
                iredesHole._HoleID = new DRHoleID(holeCount.ToString());

                // With YXZ, the default, X and Y are swapped for both collar and toe, so a collar
                // at X 100, Y 200 is written as 200, 100. Any other coordinate system keeps X, Y,
                // Z order.
                if (exportCoordinateSystem == ExportCoordinateSystem.YXZ)
                {
                    iredesHole._StartPoint.AssignValues(aHole.Coords.Y, aHole.Coords.X, aHole.Coords.Z);
                    iredesHole._EndPoint.AssignValues(aHole.ToePt.Y, aHole.ToePt.X, aHole.ToePt.Z);
                }
                else
                {
                    iredesHole._StartPoint.AssignValues(aHole.Coords.X, aHole.Coords.Y, aHole.Coords.Z);
                    iredesHole._EndPoint.AssignValues(aHole.ToePt.X, aHole.ToePt.Y, aHole.ToePt.Z);
                }
                iredesHole._DrillBitDia = new DrillBitDia(aHole.Diameter);
                iredesHole._TypeOfHole = TypeOfHole.Others;
                iredesHole._DrillBitType = DrBitType.Others;
            }
            else
            {
                //For IREDES 2.0, create some more formatted names & extra fields 
                int row, hole;
                // An empty HoleID gives row 0 and uses the node index as the hole number.
                if (aHole.HoleID == "")
                {
                    //0:0 -- Hole without Row:Hole designation
                    row = 0;
                    hole = (aHole.Owner as SPBaseBlast).Nodes.IndexOf(aHole);
                }
                else
                {
                    String strHole, strRow, strHPosn;
                    // SplitHoleID breaks the ID into parts: strHole feeds the letter fallback for
                    // the row, and strHPosn feeds the hole number.
                    BaseHole.SplitHoleID(aHole.HoleID, out strHole, out strRow, out strHPosn);

                    //while we have a Row use that 
                    if (aHole.Row != null)
                    {
                        // A hole attached to a row takes that row's 1-based position in Rows.
                        // IndexOf returns -1 when the row is not in Rows, which gives 0.
                        row = Rows.IndexOf(aHole.Row as SPRow) + 1;

                    }
                    //try to convert from the string format of "A" - "Z" to 1 - 26
                    else if (strHole.Length == 1 && Char.IsLetter(strHole.ToUpper(), 0))
                    {
                        // A single-letter first part maps A to 1 through Z to 26 by subtracting
                        // character code 65 and adding 1, so "c" becomes "C", and 67 - 65 + 1 = 3.
                        row = (int)strHole.ToUpper()[0] - 65 + 1;
                    }
                    else
                    {
                        //no row
                        row = 0;
                    }

                    //try & parse the hole number
                    int iHole;
                    // The hole position is taken as an integer when it parses, so "12" gives 12.
                    // Otherwise a single letter maps the same way as the row, with "B" giving 2,
                    // and anything else falls back to the node index.
                    if (Int32.TryParse(strHPosn, out iHole))
                    {
                        hole = iHole;
                    }
                    //try to convert from the string format of "A" - "Z" to 1 - 26
                    else if (strHPosn.Length == 1 && Char.IsLetter(strHPosn.ToUpper(), 0))
                    {
                        hole = (int)strHPosn.ToUpper()[0] - 65 + 1;
                    }
                    else
                    {
                        //Bad Hole ID -- use the iterator
                        hole = (aHole.Owner as SPBaseBlast).Nodes.IndexOf(aHole);
                    }
                }

                // The name keeps the HoleID text unchanged, while the id is formatted hole first,
                // then row. Hole 12 in row 3 gives "12:3", and a hole with an empty HoleID at node
                // index 5 gives "5:0".
                iredesHole._HoleName = new IRTextShort(aHole.HoleID);
                iredesHole._HoleID = new DRHoleID(string.Format("{0:d}:{1:d}", hole, row));

                if (exportCoordinateSystem == ExportCoordinateSystem.YXZ)
                {
                    iredesHole._StartPoint.AssignValues(aHole.Coords.Y, aHole.Coords.X, aHole.Coords.Z);
                    iredesHole._EndPoint.AssignValues(aHole.ToePt.Y, aHole.ToePt.X, aHole.ToePt.Z);
                }
                else
                {
                    iredesHole._StartPoint.AssignValues(aHole.Coords.X, aHole.Coords.Y, aHole.Coords.Z);
                    iredesHole._EndPoint.AssignValues(aHole.ToePt.X, aHole.ToePt.Y, aHole.ToePt.Z);
                }
                iredesHole._DrillBitDia = new DrillBitDia(aHole.Diameter);
                iredesHole._TypeOfHole = TypeOfHole.Others;
                iredesHole._DrillBitType = DrBitType.Others;
            }

            return iredesHole;
        }
        #endregion
        #region Printing Functions
        public override BaseScalePrintManager GetPrintManager(PrintingSystem ps, IScalePrint dataOwner, IScalePrintViewport viewport, AfterBrickPaint afterBrickPaint, string reportTitle)
        {
            // Printing is handed to a new BlastPrintManager, given this blast along with the
            // caller's data owner, viewport, paint callback and title.
            return new BlastPrintManager(ps, this, dataOwner, viewport, afterBrickPaint, reportTitle);
        }
        #endregion
        #region Misc Helpers

        /// <summary>
        /// Creates a new instance of the design object harness
        /// </summary>
        /// <returns>New Harness</returns>
        public override SPHarness NewHarness()
        {
            return new SPHarness();
        }
        //----------------------------------------------------------------
        public void CorrectSliceDirectionOfSelected()
        {
            // Only selected holes are changed. With none selected, a message is shown and nothing
            // else happens; cancelling the dialog also leaves every hole untouched.
            List<SPHole> holesToChange = this.Selected().OfType<SPHole>().ToList();
            if(holesToChange.Count == 0)
            {
                XtraMessageBox.Show(StrResources.stNoHolesSelected);
                return;
            }

            int sliceMethod;
            double manualValue;
            bool changeSlice = frmChangeSliceDirection.Execute(AppUtils.MainForm, out sliceMethod, out manualValue);
            if(!changeSlice)
            {
                return;
            }

            // All edits go into one undo transaction. MarkForEditUndo is called on each hole
            // before its SliceDir changes, so its prior state can be restored.
            UndoManager.BeginTransaction(StrResources.stUndoCorrectSliceDirection);
            foreach(SPHole hole in holesToChange)
            {
                UndoManager.MarkForEditUndo(hole);
                // A sliceMethod other than 0, 1 or 2 matches no case and changes nothing, but the
                // hole is still invalidated below.
                switch(sliceMethod)
                {
                    case 0:     //manual
                        hole.SliceDir = manualValue;
                        break;
                    case 1:     //floor
                        // The floor method sets the bearing from the hole's midpoint, halfway
                        // between collar and toe, to the closest point of the floor surface's
                        // triangulation. When there is no floor surface, the hole keeps its slice
                        // direction.
                        SPSurfaceClass surf = _SurfaceMgr.SurfaceByID(SPSurfaceType.FLOOR) as SPSurfaceClass;
                        if(surf != null)
                        {
                            T3DVector midpoint = T3DVector.FindIntermediate(hole.Coords, hole.ToePt, 0.5);
                            hole.SliceDir = surf.Delaunay.BearingToClosestPoint(midpoint);
                        }
                        break;
                    case 2:     //design
                        // The design method prefers the measured bearing and falls back to the
                        // design bearing; when both are null, SliceDir is left as it is.
                        double? bearing = hole.MeasuredBearing ?? hole.DesignBearing;
                        if(bearing != null)
                        {
                            hole.SliceDir = hole.MeasuredBearing ?? (double)hole.DesignBearing;
                        }
                        break;
                }

                hole.Invalidate(UndoOperation.UndoOperationType.Edit);
            }

            // The transaction is committed after the loop, so one undo reverts every hole, and the
            // views are refreshed once at the end.
            UndoManager.CommitTransaction();
            RefreshViews(false);
        }
        //----------------------------------------------------------------
        public void ImproveSurfaceGeometry()
        {
            // Works on the first selected surface only. A surface whose triangulation is an
            // EVRotatedDelaunay is refused with a message before any undo transaction starts.
            SPSurfaceClass surface = Selected().OfType<SPSurfaceClass>().FirstOrDefault();
            if(surface == null)
            {
                XtraMessageBox.Show(StrResources.stDecimateSurfaceNoneSelected);
            }
            else if(surface.Delaunay is EVRotatedDelaunay)
            {
                XtraMessageBox.Show(StrResources.stSimplifySurfaceNotRotated);
            }
            else
            {
                UndoManager.BeginTransaction(StrResources.stDecimateSurfaceUndo);
                UndoManager.MarkForEditUndo(surface);

                int numDeleted, numInserted;
                // The operation is limited to UserBlastBounds. The numDeleted and numInserted
                // counts it reports are shown to the user after the commit and view refresh.
                surface.Delaunay.ImproveSurfaceGeometry(UserBlastBounds(), out numDeleted, out numInserted);
                surface.InvalidateDisplay();
                UndoManager.CommitTransaction();

                RefreshViews(false);
                XtraMessageBox.Show(string.Format(StrResources.stImproveSurfaceGeometry, numDeleted, numInserted));
            }
        }
        //----------------------------------------------------------------
        public void GetRedrillMetrics(out int numRedrill, out double lengthRedrill)
        {
            // Counts each hole whose GetRedrillMetric returns true and sums the metric it yields;
            // holes returning false add nothing. Two redrill holes with metrics 1.5 and 0.5 give
            // numRedrill 2 and lengthRedrill 2.0, and with no holes both outputs stay zero.
            numRedrill = 0;
            lengthRedrill = 0.0;

            double metric;
            foreach(BaseHole h in Holes())
            {
                if(h.GetRedrillMetric(out metric))
                {
                    numRedrill++;
                    lengthRedrill += metric;
                }
            }
        }
        //----------------------------------------------------------------
        public void GetBackfillMetrics(out int numBackfill, out double lengthBackfill)
        {
            // Same pattern as the redrill metrics, using GetBackfillMetric: only holes that return
            // true are counted, and their metrics are summed into lengthBackfill.
            numBackfill = 0;
            lengthBackfill = 0.0;

            double metric;
            foreach(BaseHole h in Holes())
            {
                if(h.GetBackfillMetric(out metric))
                {
                    numBackfill++;
                    lengthBackfill += metric;
                }
            }
        }
        //----------------------------------------------------------------
        public void GetActualLoadingMetrics(out int numOutOfTol, out double deckLengthVar, out double deckWeightVar)
        {
            // Compares each hole's actual loading with its final loading deck by deck, matching by
            // index. This happens only when both have the same number of decks; holes whose deck
            // counts differ add nothing to any output.
            numOutOfTol = 0;
            deckLengthVar = 0.0;
            deckWeightVar = 0.0;
            foreach(SPHole hole in Holes().OfType<SPHole>())
            {
                HoleLoading actual = hole.ActualLoading;
                HoleLoading final = hole.FinalLoading;
                if(actual.Decks.Count == final.Decks.Count)
                {
                    // Weight tolerances come from the defaults for the hole's type and may be
                    // null, which turns off that direction of the weight check.
                    double? underwtPCTol = SPDesignData.HoleDefaults[hole.HoleType].UnderweightPCTolerance;
                    double? overwtPCTol = SPDesignData.HoleDefaults[hole.HoleType].OverweightPCTolerance;
                    for(int i = 0; i < final.Decks.Count; i++)
                    {
                        HoleLoadingDeck newDeck = actual.Decks[i];
                        HoleLoadingDeck oldDeck = final.Decks[i];
                        bool fromLength = false;
                        // A deck whose length differs from the final one by more than that deck's
                        // Tolerance is counted, and the absolute difference is added. For example,
                        // final 4.0, actual 4.6 and tolerance 0.5 add 0.6 to deckLengthVar.
                        if(Math.Abs(oldDeck.Length - newDeck.Length) > oldDeck.Tolerance)
                        {
                            numOutOfTol++;
                            fromLength = true;
                            deckLengthVar += Math.Abs(oldDeck.Length - newDeck.Length);
                        }

                        double weightVar = Math.Abs(newDeck.Weight - oldDeck.Weight);
                        // Over- and underweight are checked against the final weight scaled by the
                        // tolerance. Final 100, actual 112 and an overweight tolerance of 0.1
                        // exceed the limit of 10, so 12 is added to deckWeightVar. fromLength
                        // stops a deck that fails both checks from being counted twice, though
                        // both variances still accumulate.
                        if((overwtPCTol.HasValue && newDeck.Weight - oldDeck.Weight > overwtPCTol * oldDeck.Weight) ||
                            (underwtPCTol.HasValue && oldDeck.Weight - newDeck.Weight > underwtPCTol * oldDeck.Weight))
                        {
                            if(!fromLength)
                            {
                                numOutOfTol++;
                            }

                            deckWeightVar += weightVar;
                        }
                    }
                }
            }
        }

        // Power Factor: weight / St. Volume of Whole blast
        // PF = (Explosives in kg) / (Volume in cu.m.)
        // holes transparent to explosive type
        public double GetDesignPowderFactor()
        {
            // Only holes whose design volume exceeds 0.0001 contribute, so holes with zero or
            // negligible volume add neither volume nor weight.
            double totalVol = 0;
            double totalWt = 0;
            double factor = 0;
            foreach(SPHole h in Holes().OfType<SPHole>())
            {
                double holeVol = h.DesignHoleVolume();
                if (holeVol > 0.0001)
                {
                    totalVol += holeVol;
                    totalWt += h.Loading.ExplosiveWeight;
                }
            }

            // In manual volume mode, the summed weight is divided by ManualBlastVolume, and the
            // factor stays 0 when that volume is not positive. Otherwise the summed hole volume is
            // the divisor: three holes of volume 10, each carrying 25, give 75 / 30 = 2.5. With no
            // qualifying holes, the computed mode returns 0.
            if (UserSettings.SummaryBlockVolumeManualEntry)
            {
                if (_UserSettings.ManualBlastVolume > 0.0)
                {
                    factor = totalWt / _UserSettings.ManualBlastVolume;
                }
            }
            else
            {
                if (totalVol > 0.0) factor = totalWt / totalVol;
            }

            return factor; 
        }

        // Energy Factor: MJ / St. Volume of Whole blast
        // EF = (theoretical energy in MJ) / (Volume in cu.m.)
        // holes transparent to explosive type
        public double GetEnergyFactor()
        {
            // Uses the same volume filter and divisor rules as GetDesignPowderFactor, but totalWt
            // accumulates each hole's ExplosiveEnergy instead of weight. In computed mode, holes
            // of volume 10 with energy 40 each give 40 / 10 = 4.
            double totalVol = 0;
            double totalWt = 0;
            double factor = 0;
            foreach (SPHole h in Holes().OfType<SPHole>())
            {
                double holeVol = h.DesignHoleVolume();
                if (holeVol > 0.0001)
                {
                    totalVol += holeVol;
                    // supports blast summary display and submission (SMMain -> RecordProductConsumption -> confirmDerivedVolBlastParameters
                    totalWt += h.Loading.ExplosiveEnergy;
                }
            }

            if (UserSettings.SummaryBlockVolumeManualEntry)
            {
                if (_UserSettings.ManualBlastVolume > 0.0)
                {
                    factor = totalWt / _UserSettings.ManualBlastVolume;
                }
            }
            else
            {
                if (totalVol > 0.0) factor = totalWt / totalVol;
            }

            return factor;
        }

        #endregion
    }
}
