/*
 * Builds report rows from the blast's current state: hole proximity, resource consumption, deck
 * loading, design parameters and an environmental summary. Each Make method takes its target as a
 * plain object and casts it to one specific List of report rows, so the caller must pass a list of
 * the matching row type or the cast throws. Hole-based methods honour selectedOnly, while design
 * data and the environmental summary read blast-wide settings and ignore it. Consumption rows come
 * from filling a fresh RMConsumption, filtering its entries against the recorded outcome resources
 * and converting each one through MakeRPTConsumption. Most lengths, masses and volumes pass
 * through UnitsMgr.Convert on their way into a row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Galmevo.CommonDesign;
using Galmevo.Utils;
using Galmevo.EVLibrary;
using Galmevo.WinForms;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using C5;
using System.Xml.Serialization;
using System.Windows.Forms.VisualStyles;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using Galmevo.SPCommon.Classes;
using Galmevo.SPReporting;
using Galmevo.SPReporting.Classes;
using Adapa.WinForms;
using Adapa.Utils.IO;
using TypeConverterAttribute = System.ComponentModel.TypeConverterAttribute;

namespace Galmevo.SPCommon
{
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
    {
        /// <summary>
        /// Adds one RPTHoleProximity row per included hole, copying the minimum burden and left and
        /// right spacing values, with their depths, from the hole's AverageData.
        /// </summary>
        protected void MakeHoleProximity(object dataItems, bool selectedOnly)
        {
            // Runs first so that the AverageData minimums read below are worked out for the
            // current holes before any row copies them; the same selectedOnly flag is passed
            // through.
            GetMinSpacingAndBurden(true, selectedOnly);

            foreach (var node in Holes())
            {
                // A direct cast, so any element of Holes() that is not an SPHole throws here
                // instead of being skipped.
                SPHole hole = (SPHole)node;
                // When selectedOnly is false every hole gets a row; otherwise only selected holes
                // do.
                if (!selectedOnly || hole.Selected)
                {
                    // HoleIndex in the report is the hole's loading order, not its position in the
                    // hole list.
                    RPTHoleProximity item = new RPTHoleProximity
                    {
                        HoleID           = hole.HoleID,
                        HoleIndex        = hole.LoadingOrder,
                        MinBurden        = hole.AverageData.MinBurden, 
                        MinBurdenDepth   = hole.AverageData.MinBurdenDepth,
                        MinLSpacing      = hole.AverageData.MinLeftSpacing,
                        MinLSpacingDepth = hole.AverageData.MinLeftSpacingDepth,
                        MinRSpacing      = hole.AverageData.MinRightSpacing,
                        MinRSpacingDepth = hole.AverageData.MinRightSpacingDepth
                    };
                    ((List<RPTHoleProximity>)dataItems).Add(item);
                }
            }
        }

        /// <summary>
        /// Adds consumption rows for the blast, restricted to resources that appear among the
        /// recorded outcome resources when any are recorded.
        /// </summary>
        protected void MakeDataConsumption(object dataItems, bool selectedOnly)
        {
            RPTConsumption item = null;
            // A fresh RMConsumption on each call, so totals from earlier calls never carry over
            // into this report.
            RMConsumption consumption = new RMConsumption();
            // Fills the consumption totals, passing selectedOnly through so the totals can follow
            // the same hole selection as the report.
            UpdateConsumption(consumption, selectedOnly);
            foreach (var con in consumption.Consumption.Values)
            {
                // Passes every entry when no outcome resources are recorded, so an empty outcome
                // list means no filtering at all.
                if (OutcomeResourcesHasItem(con.Resource))
                {
                    // Passing the outcome resources lets a matching usage entry replace the design
                    // amount and supply the actual amount.
                    item = MakeRPTConsumption(con, _BlastOutcomes.Resources);
                    // A null result means the entry is deliberately left out, such as an air deck
                    // or a resource type with no report mapping.
                    if (item != null)
                        ((List<RPTConsumption>)dataItems).Add(item);
                }
            }
        }

        /// <summary>
        /// Maps one consumption entry to a report row by testing the resource's runtime type in a
        /// fixed order: explosive, initiation system, no resource (drilling), custom, extra; any
        /// other type returns null. After classification, a usage entry for the same resource can
        /// replace the design amount and set the actual amount.
        /// </summary>
        public static RPTConsumption MakeRPTConsumption(ConsumptionItem item, List<ResourceUsage> resourceUsage)
        {
            // All four tags start false so that exactly the tag set by the matching branch below
            // is true.
            RPTConsumption rptitem = new RPTConsumption { ExplTag = false, InitTag = false, DrillTag = false, StemmingTag = false };

            // The null-conditional keeps the drilling case, where Resource is null, from throwing;
            // UNClass is then null.
            rptitem.UNClass = item.Resource?.Group;

            // explosives
            ExplResource ass = item.Resource as ExplResource;
            if (ass != null)
            {
                rptitem.ItemType = StrResources.stExplosives;
                rptitem.AltUnit = "Kg";

                // if this is air deck then ignore it (air deck was added when auto-backfilling holes)
                if (ass.GetRID() == ExplResource.RID_AIR)
                    return null;
                
                rptitem.Name = ass.PackName;
                rptitem.ExplTag = true;
                rptitem.SAPCode = ass.ICICode;

                // The order of these tests matters: a packaged, decoupled stemming product is
                // counted as a stemming device by item count, and only otherwise does the plain
                // Stemming test treat it as bulk stemming measured by volume.
                if (ass.Packaged && ass.Stemming && ass.Decoupled)
                {
                    rptitem.ItemType = StrResources.stStemming;
                    rptitem.ItemSubType = "DEVICE";
                    rptitem.StemmingTag = true;
                    // A stemming device has no mass figure, so the alternate amount is zero and
                    // the design amount is a unitless count.
                    rptitem.AmountDesignAlt = 0.0;
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }
                else if (ass.Stemming)
                {
                    rptitem.ItemType = StrResources.stStemming;
                    rptitem.ItemSubType = "BULK";
                    rptitem.StemmingTag = true;
                    // Quantity is treated as a volume and turned into a mass through the density;
                    // for example a density of 1.6 and a quantity of 2 give 3200 before conversion
                    // to the mass display unit.
                    rptitem.AmountDesignAlt = UnitsMgr.Convert(ass.Density * item.Quantity * 1000, UnitType.MASS);
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.VOLUME);
                }
                else if (ass.Primer)
                {
                    // A primer is an explosive reported as an initiation item, so the explosive
                    // tag set above is switched back off and the initiation tag is set instead.
                    rptitem.ExplTag = false;
                    rptitem.InitTag = true;
                    rptitem.ItemType = StrResources.stIS;
                    rptitem.ItemSubType = "PRIMER";
                    // The alternate amount is the total mass of the packs; for example a pack
                    // weight of 0.4 and a quantity of 25 give 10 before mass conversion.
                    rptitem.AmountDesignAlt = UnitsMgr.Convert(item.PackWeight * item.Quantity, UnitType.MASS);
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }
                else if (ass.Packaged)
                {
                    // Packaged explosive is reported as an item count, with the packs' total mass
                    // as the alternate amount.
                    rptitem.ItemSubType = "PACKAGED";
                    rptitem.AmountDesignAlt = UnitsMgr.Convert(item.PackWeight * item.Quantity, UnitType.MASS);
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }
                else
                {
                    rptitem.ItemSubType = "BULK";
                    // Bulk explosive: Quantity goes into the alternate amount unconverted, while
                    // the design amount is the same quantity converted to the mass display unit.
                    rptitem.AmountDesignAlt = item.Quantity;
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.MASS);
                }
            }
            // initiation systems
            else if (item.Resource is ISResource is_)
            {
                // Tie type is tested before SurfaceOnly, so a surface-only resource that is also a
                // cord, wire or dual tie gets that tie type's subtype.
                rptitem.ItemType = StrResources.stIS;
                if (is_.TieType == ISResource.TIE_CORD)
                {
                    rptitem.Name = is_.Name;
                    rptitem.ItemSubType = "CORD";
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.LENGTH);
                }
                else if (is_.TieType == ISResource.TIE_WIRE)
                {
                    rptitem.Name = is_.Name;
                    rptitem.ItemSubType = "WIRE";
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.LENGTH);
                }
                else if (is_.TieType == ISResource.TIE_DUAL)
                {
                    // Dual-delay name shows both nominal delays; a pack name P with Nom1 of 17 and
                    // Nom2 of 42 reads "P 17/42ms".
                    rptitem.Name = string.Format("{0} {1}/{2}ms", is_.PackName, is_.Nom1, is_.Nom2);
                    rptitem.ItemSubType = "DELAY2";
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }
                else if (is_.SurfaceOnly)
                {
                    // Surface delay name shows only the first nominal delay, as in "P 17ms".
                    rptitem.Name = string.Format("{0} {1}ms", is_.PackName, is_.Nom1);
                    rptitem.ItemSubType = "SURF";
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }
                else
                {
                    // In-hole name adds the delay number, so pack P, delay 5, Nom1 of 100 reads "P
                    // #5 100ms".
                    rptitem.Name = string.Format("{0} #{1} {2}ms", is_.PackName, is_.DelayNum, is_.Nom1);
                    rptitem.ItemSubType = "INHOLE";
                    rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
                }

                // Set after every subtype branch, so each initiation system row carries the
                // initiation tag and its code.
                rptitem.InitTag = true;
                rptitem.SAPCode = is_.ICICode;
            }
            // drilling
            else if (item.Resource == null)
            {
                // An entry with no resource stands for drilling; its name includes the drill
                // diameter formatted with the "DIAMETER" decimal format, and its amount is a
                // length.
                rptitem.ItemType = StrResources.stDrilling;
                rptitem.ItemSubType = "DRILL";
                rptitem.Name = string.Format("{0} {1}", RMLibrary.Properties.StrResources.stDrill, UnitsMgr.DisplayStrWithUnits(item.DrillDiameter, UnitType.DIA, UIEditControlsMgr.DecimalFormatStr("DIAMETER")));
                rptitem.DrillTag = true;
                rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.LENGTH);
            }
            // custom resource
            else if (item.Resource is CustomResource customResource)
            {
                // Custom resources default to the custom type and subtype; only ResType "EXPL" or
                // "IS" moves the row into the explosives or initiation category.
                rptitem.Name = customResource.Name;
                rptitem.ItemType = StrResources.stCustom;
                rptitem.ItemSubType = StrResources.stCustom;
                if (customResource.ResType == "EXPL")
                {
                    rptitem.ItemType = StrResources.stExplosives;
                    rptitem.ExplTag = true;
                    // A subtype outside this list is not copied, so the row keeps the custom
                    // subtype even though its type is now explosives.
                    if (customResource.SubType == "DEVICE" || customResource.SubType == "BULK" || customResource.SubType == "PRIMER" || customResource.SubType == "PACKAGED")
                        rptitem.ItemSubType = customResource.SubType;
                }
                else if (customResource.ResType == "IS")
                {
                    rptitem.ItemType = StrResources.stIS;
                    rptitem.InitTag = true;
                    // Same rule for initiation systems: only the listed subtypes are copied,
                    // anything else stays custom.
                    if (customResource.SubType == "CORD" || customResource.SubType == "WIRE" || customResource.SubType == "SURF" || customResource.SubType == "INHOLE" || customResource.SubType == "DELAY2")
                        rptitem.ItemSubType = customResource.SubType;
                }
                rptitem.UNClass = customResource.Group;
                rptitem.SAPCode = customResource.ICICode;
                // Custom amounts are always converted as a unitless count, whatever their
                // category.
                rptitem.AmountDesign = UnitsMgr.Convert(item.Quantity, UnitType.NONE);
            }
            // extra resource
            else if (item.Resource is ExtraResource)
            {
                rptitem.ItemType = StrResources.stExtraResource;
                rptitem.ItemSubType = "EXTRA";
                rptitem.Name = item.Resource.Name;
                // Extra resource quantities go into the row as stored, with no unit conversion.
                rptitem.AmountDesign = item.Quantity;
            }
            else
            {
                return null;
            }

            // Actual amount stays zero unless a matching usage entry is found below.
            rptitem.AmountActual = 0.0;

            if (resourceUsage != null)
            {
                // The first usage whose Resource equals this entry's resource wins, and the break
                // stops the search; it replaces the converted design amount from the branches
                // above with the usage's own design quantity.
                foreach (var usage in resourceUsage)
                {
                    if (usage.Resource == item.Resource)
                    {
                        rptitem.AmountDesign = usage.DesignQuantity;
                        rptitem.AmountActual = usage.Quantity;
                        break;
                    }
                }
            }

            // Costs are not worked out here; both are always zero in the returned row.
            rptitem.CostActual = 0.0;
            rptitem.CostDesign = 0.0;

            // The unit text comes from the consumption entry's RawUnits for every branch, not from
            // the unit used in the conversions above.
            rptitem.Unit = item.RawUnits;

            return rptitem;
        }

        /// <summary>
        /// Decides whether a consumption entry may appear in the report.
        /// </summary>
        private bool OutcomeResourcesHasItem(BaseResource resource)
        {
            // A null or empty outcome list disables the filter, so every resource is accepted.
            if (_BlastOutcomes.Resources == null || _BlastOutcomes.Resources.Count == 0)
                return true;

            foreach (var usage in _BlastOutcomes.Resources)
            {
                // Compared with ==, so the entry must match the usage's Resource under that
                // comparison; a resource absent from a non-empty list is rejected.
                if (usage.Resource == resource)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Adds one RPTDeckLoading row for each deck of each included hole, walking _Nodes directly
        /// and skipping any node that is not an SPHole.
        /// </summary>
        protected void MakeDataDeckLoading(object dataItems, bool selectedOnly)
        {
            foreach (var node in _Nodes)
            {
                if (node is SPHole)
                {
                    if (!selectedOnly || node.Selected)
                    {
                        // Both indexes stay -1 when the hole has no row, or its row has no
                        // baseline; IndexOf also yields -1 when the item is not found in the list.
                        int baselineIndex = -1;

                        int rowIndex = -1;
                        if ( (node as SPHole).Row != null )
                        {
                            // Row index is the position of the hole's row in the owning blast's
                            // Rows list, reached through node.Owner.
                            rowIndex = (node.Owner as SPBlast).Rows.IndexOf((node as SPHole).Row as SPRow);
                        }

                        if ((node as SPHole).Row != null && (node as SPHole).Row.Baseline != null )
                        {
                            // Baseline index likewise comes from the owning blast's Baselines
                            // list.
                            baselineIndex = (node.Owner as SPBlast).Baselines.IndexOf((node as SPHole).Row.Baseline);
                        }

                        foreach (var deck in (node as SPHole).Loading.Decks)
                        {
                            RPTDeckLoading loadDeck = new RPTDeckLoading();
                            loadDeck.BaselineIndex = baselineIndex;
                            loadDeck.RowIndex = rowIndex;
                            loadDeck.RowID = (node as SPHole).RowID;
                            loadDeck.HoleID = (node as SPHole).HoleID;
                            
                            loadDeck.DeckNumber = deck.DeckInx;
                            loadDeck.ProductName = deck.Explosive.Abbrev;
                            // The amount and its unit follow the product kind: stemming by length,
                            // packaged product by rounded item count, anything else by mass.
                            if (deck.Explosive.Stemming)
                            {
                                loadDeck.AmountUnit = UnitsMgr.UnitStr(UnitType.LENGTH);
                                loadDeck.Amount = UnitsMgr.Convert(deck.Length, UnitType.LENGTH);
                            }
                            else if (deck.Explosive.Packaged)
                            {
                                loadDeck.AmountUnit = UnitsMgr.UnitStr(UnitType.NONE);
                                loadDeck.Amount = deck.RoundedNItems;
                            }
                            else
                            {
                                loadDeck.AmountUnit = UnitsMgr.UnitStr(UnitType.MASS);
                                loadDeck.Amount = UnitsMgr.Convert(deck.Weight, UnitType.MASS); ;
                            }
                            loadDeck.SAPCode = deck.Explosive.ICICode;
                            loadDeck.UNClass = deck.Explosive.Group;
                            loadDeck.DeckStart = UnitsMgr.Convert(deck.DeckStart, UnitType.LENGTH);
                            loadDeck.DeckEnd = UnitsMgr.Convert(deck.DeckEnd, UnitType.LENGTH);
                            loadDeck.RWEE = deck.Explosive.EffEnergy;
                            loadDeck.Length = UnitsMgr.Convert(deck.Length, UnitType.LENGTH);
                            // Bulk is derived as neither packaged nor stemming, matching the mass
                            // branch used for the amount above.
                            loadDeck.Bulk = !deck.Explosive.Packaged && !deck.Explosive.Stemming;
                            loadDeck.Packaged = deck.Explosive.Packaged;
                            loadDeck.Stemming = deck.Explosive.Stemming;
                            // Air decks are kept here and flagged, unlike consumption rows, where
                            // they are dropped.
                            loadDeck.AirDeck = deck.Explosive.GetRID() == ExplResource.RID_AIR;
                            ((List<RPTDeckLoading>)dataItems).Add(loadDeck);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds exactly one RPTDesignData row, whatever selectedOnly says: first the primary design
        /// data set, then the first entry of the hole defaults, each with nominal, maximum and
        /// minimum values, followed by the loading tolerance from user settings and the new-deck
        /// tolerance from the blast context.
        /// </summary>
        protected void MakeDataDesignData(object dataItems, bool selectedOnly)
        {
            // Indexing element 0 requires at least one hole-default entry; an empty collection
            // throws here.
            var designData = _DesignData.HoleDefaults[0];
            var primaryData = _DesignData.HoleDefaults.PrimaryDesignData();
            var list = (List<RPTDesignData>)dataItems;

            // A null bench height is reported as 20 before conversion, and null backfill or
            // redrill tolerances as 0.
            list.Add(new RPTDesignData(
                UnitsMgr.Convert(primaryData.Burden, UnitType.LENGTH), UnitsMgr.Convert(primaryData.Spacing, UnitType.LENGTH), 
                UnitsMgr.Convert(primaryData.Angle, UnitType.ANGLE), UnitsMgr.Convert(primaryData.Subdrill, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.BenchHeight ?? 20d, UnitType.LENGTH), UnitsMgr.Convert(primaryData.TargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(primaryData.Stemming, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.MaxBurden, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MaxSpacing, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.MaxAngle, UnitType.ANGLE), UnitsMgr.Convert(primaryData.MaxSubdrill, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.MaxBenchHeight, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MaxTargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(primaryData.MaxStemming, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MaxSideAngle, UnitType.ROTATION),
                UnitsMgr.Convert(primaryData.MinBurden, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MinSpacing, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.MinAngle, UnitType.ANGLE), UnitsMgr.Convert(primaryData.MinSubdrill, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.MinBenchHeight, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MinTargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(primaryData.MinStemming, UnitType.LENGTH), UnitsMgr.Convert(primaryData.MinSideAngle, UnitType.ROTATION),
                UnitsMgr.Convert(primaryData.BackfillTolerance ?? 0.0, UnitType.LENGTH),
                UnitsMgr.Convert(primaryData.RedrillTolerance ?? 0.0, UnitType.LENGTH),
                RMLibrary.Properties.StrResources.stDrill, UnitsMgr.Convert(primaryData.DrillDiameter, UnitType.DIA),
                UnitsMgr.Convert(designData.Burden, UnitType.LENGTH), UnitsMgr.Convert(designData.Spacing, UnitType.LENGTH),
                UnitsMgr.Convert(designData.Angle, UnitType.ANGLE), UnitsMgr.Convert(designData.Subdrill, UnitType.LENGTH),
                UnitsMgr.Convert(designData.BenchHeight ?? 20d, UnitType.LENGTH), UnitsMgr.Convert(designData.TargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(designData.Stemming, UnitType.LENGTH),
                UnitsMgr.Convert(designData.MaxBurden, UnitType.LENGTH), UnitsMgr.Convert(designData.MaxSpacing, UnitType.LENGTH),
                UnitsMgr.Convert(designData.MaxAngle, UnitType.ANGLE), UnitsMgr.Convert(designData.MaxSubdrill, UnitType.LENGTH),
                UnitsMgr.Convert(designData.MaxBenchHeight, UnitType.LENGTH), UnitsMgr.Convert(designData.MaxTargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(designData.MaxStemming, UnitType.LENGTH), UnitsMgr.Convert(designData.MaxSideAngle, UnitType.ROTATION),
                UnitsMgr.Convert(designData.MinBurden, UnitType.LENGTH), UnitsMgr.Convert(designData.MinSpacing, UnitType.LENGTH),
                UnitsMgr.Convert(designData.MinAngle, UnitType.ANGLE), UnitsMgr.Convert(designData.MinSubdrill, UnitType.LENGTH),
                UnitsMgr.Convert(designData.MinBenchHeight, UnitType.LENGTH), UnitsMgr.Convert(designData.MinTargetPF, UnitType.POWDERFACTOR),
                UnitsMgr.Convert(designData.MinStemming, UnitType.LENGTH), UnitsMgr.Convert(designData.MinSideAngle, UnitType.ROTATION),
                UnitsMgr.Convert(designData.BackfillTolerance ?? 0.0, UnitType.LENGTH),
                UnitsMgr.Convert(designData.RedrillTolerance ?? 0.0, UnitType.LENGTH),
                RMLibrary.Properties.StrResources.stDrill, UnitsMgr.Convert(primaryData.DrillDiameter, UnitType.DIA), 
                _UserSettings.ExceptionLoadingTolerancePc, BlastContext.Context.BaseDesignData.NewDeckTolerance));
        }

        /// <summary>
        /// Adds one RPTEnvSummary row built from the recorded blast outcomes, covering conditions,
        /// dimensions, profile, KPI ratings and comments, and design against actual figures, plus
        /// one monitor row per environment reading.
        /// </summary>
        protected void MakeEnvSummaryData(object dataItems, bool selectedOnly)
        {
            var designData = _DesignData.HoleDefaults[0];
            var primaryData = _DesignData.HoleDefaults.PrimaryDesignData();
            var rptEnv = new RPTEnvSummary(_BlastOutcomes.CloudCover, UnitsMgr.Convert(_BlastOutcomes.WindSpeed,UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.MIC, UnitType.ENERGY), _BlastOutcomes.Direction, 
                                           UnitsMgr.Convert(_BlastOutcomes.MaxDimLT, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.MaxDimBetween, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.MaxDimGT, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.MaxDimLTConstraint, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.MaxDimGTConstraint, UnitType.LENGTH), _BlastOutcomes.CustomerComment, 
                                           _BlastOutcomes.IntComment, UnitsMgr.Convert(_BlastOutcomes.Throw, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.RockPileHeight, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.PowerTroughWidth, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.PowerTroughHeight, UnitType.LENGTH), _BlastOutcomes.ProfileComment,
                                           UnitsMgr.Convert(_BlastOutcomes.SideBreak, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.BackBreak, UnitType.LENGTH), _BlastOutcomes.OverBreakComment,
                                           _BlastOutcomes.KPIThrow, _BlastOutcomes.KPIFragmentation, _BlastOutcomes.KPIDigability, _BlastOutcomes.KPIEnviromentals, _BlastOutcomes.KPIScheduleFiring,
                                           _BlastOutcomes.KPIThrowComment, _BlastOutcomes.KPIFragmentationComment, _BlastOutcomes.KPIDigabilityComment, _BlastOutcomes.KPIEnviromentalsComment, _BlastOutcomes.KPIScheduleFiringComment,
                                           _BlastOutcomes.NoBlastholes, UnitsMgr.Convert(_BlastOutcomes.Diameter, UnitType.DIA), UnitsMgr.Convert(_BlastOutcomes.BenchHeight, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.Burden, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.Spacing, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.Stemming, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.Subdrill, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.PowderFactor, UnitType.POWDERFACTOR), UnitsMgr.Convert(_BlastOutcomes.BlastVolume, UnitType.VOLUME),
                                           UnitsMgr.Convert(_BlastOutcomes.DrillMetres, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.HoleAngle, UnitType.ROTATION), _BlastOutcomes.NoBlastholesAct, UnitsMgr.Convert(_BlastOutcomes.DiameterAct, UnitType.DIA), UnitsMgr.Convert(_BlastOutcomes.BenchHeightAct, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.BurdenAct, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.SpacingAct, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.StemmingAct, UnitType.LENGTH),
                                           UnitsMgr.Convert(_BlastOutcomes.SubdrillAct, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.PowderFactorAct, UnitType.POWDERFACTOR), UnitsMgr.Convert(_BlastOutcomes.BlastVolumeAct, UnitType.VOLUME),
                                           UnitsMgr.Convert(_BlastOutcomes.MICAct, UnitType.ENERGY), UnitsMgr.Convert(_BlastOutcomes.DrillMetresAct, UnitType.LENGTH), UnitsMgr.Convert(_BlastOutcomes.HoleAngleAct, UnitType.ROTATION),
                                           _BlastOutcomes.BlastClass, _BlastOutcomes.FumeLevel, _BlastOutcomes.FumeExtent, _BlastOutcomes.EvaluationComment, _BlastOutcomes.CustomerEvaluationComment, _BlastOutcomes.ProductNotReconcile, _BlastOutcomes.ProductNotReconcileReason);

            // Each environment reading becomes one RPTMonitorPointActual on the summary, holding
            // its location, PPV, airblast, distance and no-trigger values.
            foreach (var vib in _BlastOutcomes.EnvironmentReadings)
            {
                rptEnv.Monitors.Add(new RPTMonitorPointActual(vib.Location, vib.PPV, vib.Airblast, vib.Distance, vib.NoTrigger));
            }
            ((List<RPTEnvSummary>)dataItems).Add(rptEnv);
        }
    }
}
