/*
 * Builds the text file for a firetimer upload. The file describes the blast's timing network as a
 * linked list: a header line, then for each node a record line, its outgoing delay links, and its
 * charge, detonation-source or coordinate lines, then a footer with node and charge counts. Nodes
 * are first renumbered from 1 and the firing-event nodes are chained through NextValue. Every
 * later line refers to those numbers, so the numbering pass must run before any writing. aFormat
 * chooses the record layout: 0 is minimal, 1 adds direction cosines and stemming, and any other
 * value writes diameters and detonation sources. All measures go through UnitsMgr, and decimals
 * are formatted with the invariant culture.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Adapa.Utils;
using Galmevo.Utils;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using Galmevo.EVLibrary;
using Galmevo.CommonDesign.Classes;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// Shotpoint blast partial class
    /// </summary>
    public partial class SPBlast : SPBaseBlast, ITieOwner, Galmevo.CommonDesign.IBlastContext, Adapa.WinForms.IModuleAppSettings,
        Galmevo.SPReporting.IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, Vibration.IMSWVibrationProvider
    {
        /// <summary>
        /// Writes the timing linked list used for the firetimer upload.
        /// </summary>
        /// <param name="totalNodes"></param>
        /// <param name="totalCharges"></param>
        /// <param name="useScales"></param>
        /// <param name="aFormat"></param>
        /// <param name="errorIfMissingAFiringEvent"></param>
        /// <returns></returns>
        public string WriteTimingLinkedList(out int totalNodes, out int totalCharges, bool useScales, int aFormat, bool errorIfMissingAFiringEvent = true)
        {
            System.Globalization.CultureInfo CIC = System.Globalization.CultureInfo.InvariantCulture; // always use Invariant for csv files
            StringBuilder txs = new StringBuilder();
            int decks;
            // The average spacing is written as the third header field, converted from metres.
            double ave = VibrationCalculateAverageSpacing();
            // This flag is passed to every UnitsMgr.Convert call below, so useScales false forces
            // metric output whatever the user's unit setting.
            bool metric = UnitsMgr.IsMetric || !useScales; // xml is always metric

            // initialise totalCharges in case of error.
            totalCharges = 0;

            // When the caller opts out of errors, a blast with any node lacking a firing event, or
            // any SPHole lacking an in-hole firing event, returns a stub instead. The stub is a
            // header of 0,0,spacing, two blank lines and zero counts. When
            // errorIfMissingAFiringEvent is true this check is skipped, and the node loop below
            // throws stHolesNotFiring instead.
            if (!errorIfMissingAFiringEvent)
            {
                // we give up trying to make a firetimer upload file for a blast that has no firing events.
                if (_Nodes.Any(n => !n.HasFiringEvent()) || _Nodes.OfType<SPHole>().Any(n => !n.HasInHoleFiringEvent()))
                {
                    // Both out parameters must be set before this early return; totalCharges was
                    // already zeroed above.
                    totalNodes = 0;
                    txs.AppendLine(String.Format("{0:d},{1:d},{2}", 0, 0, UnitsMgr.Convert(ave, UnitType.Metre, metric).ToString("f3", CIC)));
                    txs.AppendLine();
                    txs.AppendLine();
                    txs.AppendLine(String.Format("{0} {1:d}", Properties.StrResources.stNumHolesIs, totalNodes));
                    txs.AppendLine(String.Format("{0} {1:d}", Properties.StrResources.stNumDecksIs, totalCharges));
                    return txs.ToString();
                }
            }


            // the linked list always starts with a firing event.
            int lMaxFiringEvent = 0;
            // Both values hold 1-based node indices, with 0 meaning none yet. lMaxFiringEvent ends
            // as the index of the first node whose ContainsEBS is true, and lastfiringevent tracks
            // the previous such node while chaining.
            int lastfiringevent = 0;
            // This loop numbers every node and links EBS nodes in list order. For example, with
            // EBS nodes at positions 2, 5 and 9, lMaxFiringEvent becomes 3, node 3 gets NextValue
            // 6, node 6 gets NextValue 10, and node 10 keeps 0.
            for (int i = 0; i < _Nodes.Count; i++)
            {
                BaseNode bn = _Nodes[i];
                if (bn.ContainsEBS())          
                {
                    if (lMaxFiringEvent == 0)
                    {
                        lMaxFiringEvent = i + 1;
                    }
                    if (lastfiringevent != 0)
                    {
                        _Nodes[lastfiringevent - 1].NextValue = i + 1;
                    }
                    lastfiringevent = i + 1;
                }
                bn.IndexValue = i + 1;
                // The reset happens before later iterations can link this node forward, so it
                // never erases a link already set; the last EBS node is left at 0.
                bn.NextValue = 0;
            }

            // Leadins can have the same LinkListHorizon value, but they must be defined within different strata blasting horizons.
            // If both of them have LinkListHorizon of zero, then there'll be lMaxFiringEvent > 1 condition for error.
            // However, to get this error we need to assume that both of these Leadins have LinkListHorizon of zero, so there's
            // no need to update the _LinkListHorizon global value. The below lMaxFiringEvent will be used for both horizons.
            int leadincount = _Leadins.Count(x => x is SPLeadin);
            // Because the loop overwrites it, selleadin ends as the position of the last SPLeadin
            // in _Leadins, or -1 when there is none.
            int selleadin = -1; // pick this leadin if lMaxFiringEvent is 0
            for (int i = 0; i < _Leadins.Count; i++)
            {
                BaseLeadin leadin = _Leadins[i];
                if (leadin is SPLeadin)
                {
                    selleadin = i;
                }
            }
            if (lMaxFiringEvent == 0 && leadincount > 1)
            {
                throw new Exception(Properties.StrResources.stTooManyLeadins);
            }
            if (lMaxFiringEvent == 0 && leadincount == 0)
            {
                throw new Exception(Properties.StrResources.stNoLeadinDefined);
            }

            // Header fields are the start index, the node count and the average spacing to three
            // decimals.
            if (lMaxFiringEvent > 0)
            {
                txs.AppendLine(String.Format("{0:d},{1:d},{2}", lMaxFiringEvent, _Nodes.Count, UnitsMgr.Convert(ave, UnitType.Metre, metric).ToString("f3", CIC)));
            }
            else
            {
                // The leadin's node IndexValue was assigned by the numbering loop above, so it
                // names a row of this same list.
                txs.AppendLine(String.Format("{0:d},{1:d},{2}", _Leadins[selleadin].Node.IndexValue, Nodes.Count, UnitsMgr.Convert(ave, UnitType.Metre, metric).ToString("f3", CIC)));
            }

            // One block is written per node, in index order, so a block's position matches the
            // IndexValue that other lines point to.
            for (int i = 0; i < _Nodes.Count; i++)
            {
                BaseNode bn = _Nodes[i];
                SPHole bh = bn as SPHole;
                // A node that is not a hole must have a firing event unless one of its forward
                // SPTies has a stop or optional-stop selector.
                if (bh == null)
                {
                    bool stopped = bn.ForwardTies.OfType<SPTie>().Any(x => x.Selector.ItemType == SelectorType.eStop || x.Selector.ItemType == SelectorType.eOptionalStop);
                    if (!stopped)
                    {
                        if (!bn.HasFiringEvent())
                        {
                            throw new Exception(Properties.StrResources.stHolesNotFiring);
                        }
                    }
                }
                else
                {
                    // Abandoned and undrilled holes are exempt from the firing check; they are
                    // written later as plain coordinate rows.
                    if (!bh.IsAbandoned && !bh.NotDrilled)
                    {
                        if (!bn.HasFiringEvent() || ! bn.HasInHoleFiringEvent())
                        {
                            throw new Exception(Properties.StrResources.stHolesNotFiring);
                        }
                        //  these two cannot both be false for an SPHole because of the way that firing events are enforced.
                    }
                }
                // predcount is how many link lines follow this node's record line. It counts each
                // non-stop forward SPTie, plus one for the EBS chain link, plus, on the starting
                // node, every SPLeadin and every EBS tie. It must stay equal to the lines written
                // after the record, or the reader will misparse the list.
                int predcount = 0;
                foreach (SPTie tie in bn.ForwardTies.OfType<SPTie>())
                {
                    if (tie.Selector.ItemType != SelectorType.eStop && tie.Selector.ItemType != SelectorType.eOptionalStop)
                    {
                        predcount++;
                    }
                }
                if (bn.ContainsEBS() && bn.NextValue != 0)
                    predcount++;
                // This branch runs only for the first EBS node. When no node contains EBS,
                // lMaxFiringEvent is 0 and i + 1 can never equal it.
                if (i + 1 == lMaxFiringEvent)
                {   // special case for Injun designs
                    if (leadincount > 0)
                    {
                        predcount += leadincount; // treat it as one firing event with multiple point list.
                    }
                    // This tally covers every tie in _Ties for which IsEBS is true, matching the
                    // lines written in the loop after the record line.
                    foreach (BaseTie tie in _Ties)
                    {
                        if (tie.IsEBS())
                            predcount++;
                    }
                }
                // A drilled, live hole reports the number of its charges that fall inside the
                // chosen horizon window; any other node reports one deck.
                if (bn is SPHole && !bh.IsAbandoned && !bh.NotDrilled) // format is sx, sy, sz, ndecks for every deck in node interval, resorting to x,y,z coordinates instead.
                {
                    // left and right are fractions of hole length that bound the selected stratum.
                    // If _LinkListHorizon is 0 or strata blasting is off, they span the whole
                    // hole.
                    double left = 0.0;
                    double right = 1.0; // default if we don't have a valid strata - the whole hole.

                    // check LinkListHorizon 
                    if (_LinkListHorizon != 0 && SPFeatures.StrataBlasting)
                    {
                        if (_LinkListHorizon == 1)
                        {
                            left = 0.0;
                        }
                        else
                        {
                            // Horizon h lies between Intercepts[h-1] and Intercepts[h]; horizon 1
                            // starts at 0 and horizon MAX_STRATA+1 ends at 1. For example, with a
                            // length of 10, Intercepts[1]=3 and Intercepts[2]=7, horizon 2 gives
                            // left 0.3 and right 0.7.
                            left = (bn as SPHole).Intercepts[_LinkListHorizon - 1] / bh.Length;
                        }
                        if (_LinkListHorizon == CDDefinitions.MAX_STRATA + 1)
                        {
                            right = 1.0;
                        }
                        else
                        {
                            right = (bn as SPHole).Intercepts[_LinkListHorizon] / bh.Length;
                        }

                        // Clamping keeps the window inside 0..1 when an intercept lies beyond the
                        // collar or the toe.
                        if (left < 0)
                            left = 0;
                        if (right > 1.0)
                            right = 1.0;
                    }
                    decks = bh.NumChargesHorizonLoc(left, right);
                }
                else
                {
                    decks = 1;
                }
                // ni is a zero used for every placeholder field in the records below.
                double ni = 0.0;

                // Format 0 writes the index, the link count, the deck count and a label, which is
                // the HoleID or the index when HoleID is empty.
                if (aFormat == 0)
                {
                    BaseHole bh2 = bn as BaseHole;
                    if (bh2 != null && bh2.HoleID != "") // the ID name doesn't have the hole number appended
                        txs.AppendLine(string.Join(",", new string[] { (i + 1).ToString(), predcount.ToString(), decks.ToString(), bh2.HoleID }));
                    else
                        txs.AppendLine(string.Join(",", new string[] { (i + 1).ToString(), predcount.ToString(), decks.ToString(), (i + 1).ToString() }));
                }
                else if (aFormat == 1)
                {
                    // Format 1 adds three direction cosines to five decimals and the stemming
                    // depth to one decimal. Nodes that are not live holes get zeros in those four
                    // fields.
                    if (bn is SPHole && !bh.IsAbandoned && !bh.NotDrilled) // this causes an exception with swapped abandoned holes
                    {
                        double stem = UnitsMgr.Convert(bh.StemmingDepth(), UnitType.Metre, metric);
                        if (bh.HoleID != "")
                            txs.AppendLine(string.Join(",",
                                new string[] {
                                (i + 1).ToString(),
                                predcount.ToString(),
                                decks.ToString(),
                                bh.HoleID,
                                bh.GetCosX().ToString("f5", CIC),
                                bh.GetCosY().ToString("f5", CIC),
                                bh.GetCosZ().ToString("f5", CIC),
                                stem.ToString("f1", CIC)
                        }));
                        else
                            txs.AppendLine(string.Join(",",
                                new string[] {
                                (i + 1).ToString(),
                                predcount.ToString(),
                                decks.ToString(),
                                (i + 1).ToString(),
                                bh.GetCosX().ToString("f5", CIC),
                                bh.GetCosY().ToString("f5", CIC),
                                bh.GetCosZ().ToString("f5", CIC),
                                stem.ToString("f1", CIC)
                        }));
                    }
                    else
                        txs.AppendLine(string.Join(",",
                            new string[] {
                            (i + 1).ToString(),
                            predcount.ToString(),
                            decks.ToString(),
                            (i + 1).ToString(),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC)
                    }));
                }
                else
                {
                    // In this layout the deck field counts the hole's non-stemming decks in
                    // Loading rather than the horizon-filtered count, and the hole diameter is
                    // appended.
                    if (bn is SPHole && !bh.IsAbandoned && !bh.NotDrilled) // this causes an exception with swapped abandoned holes
                    {
                        double stem = UnitsMgr.Convert(bh.StemmingDepth(), UnitType.Metre, metric);
                        string id = (bh.HoleID != "") ? bh.HoleID : (i + 1).ToString();
                        txs.AppendLine(string.Join(",",
                            new string[] {
                            (i + 1).ToString(),
                            predcount.ToString(),
                            bh.Loading.Decks.Where(x => !x.IsStemming).Count().ToString(),
                            id,
                            bh.GetCosX().ToString("f5", CIC),
                            bh.GetCosY().ToString("f5", CIC),
                            bh.GetCosZ().ToString("f5", CIC),
                            stem.ToString("f1", CIC),
                            UnitsMgr.Convert(bh.Diameter, UnitType.Millimetre, metric).ToString("f2", CIC)
                        }));
                    }
                    else
                        txs.AppendLine(string.Join(",",
                            new string[] {
                            (i + 1).ToString(),
                            predcount.ToString(),
                            decks.ToString(),
                            (i + 1).ToString(),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC),
                            ni.ToString("f5", CIC)
                    }));
                }
                // One link line is written per forward SPTie, skipping stops and optional stops
                // exactly as predcount did. Each line holds the target node's index, the mean
                // delay, and the standard deviation taken as the square root of the variance.
                foreach (SPTie tie in bn.ForwardTies.OfType<SPTie>())
                {
                    if (tie.Selector.ItemType != SelectorType.eStop && tie.Selector.ItemType != SelectorType.eOptionalStop)
                    {
                        txs.AppendLine(string.Join(",",
                            new string[] {
                            tie.Node2.IndexValue.ToString(CIC),
                            tie.MeanDelay().ToString("f", CIC),
                            Math.Sqrt(tie.Variance()).ToString("f", CIC)
                        }));
                    }
                }
                // Each leadin line gives the leadin node's index, its delay and a zero spread.
                // Each EBS tie line gives the tie's Node1 index with zero delay and zero spread.
                if (i + 1 == lMaxFiringEvent)
                {   // special case for injun style ties. Only required when the whole block fires at once.
                    if (leadincount > 0)
                    {
                        foreach (BaseLeadin leadin in _Leadins)
                        {
                            if (leadin is SPLeadin)
                            {
                                txs.AppendLine(string.Join(",",
                                    new string[] {
                                    leadin.Node.IndexValue.ToString(CIC),
                                    (leadin as SPLeadin).Delay.ToString("f", CIC),
                                    ni.ToString("f", CIC)
                                }));
                            }
                        }
                    }
                    foreach (BaseTie tie in _Ties)
                    {
                        if (tie.IsEBS())
                        {
                            txs.AppendLine(string.Join(",",
                                new string[] {
                                tie.Node1.IndexValue.ToString(CIC),
                                ni.ToString("f", CIC),
                                ni.ToString("f",CIC)
                            }));
                        }
                    }
                }
                // This line continues the EBS chain from the numbering loop: it points to the next
                // EBS node with zero delay and zero spread.
                if (bn.ContainsEBS() && bn.NextValue != 0)
                {
                    txs.AppendLine(string.Join(",",
                        new string[] {
                        bn.NextValue.ToString(CIC),
                        ni.ToString("f", CIC),
                        ni.ToString("f",CIC)
                    }));
                }
                // outputs the length table, in cody units left to right
                if (bn is SPHole && !bh.IsAbandoned && !bh.NotDrilled)
                {
                    // For formats other than 2, the length table has one line per charge inside
                    // the horizon window. Each line holds the start and end lengths, the edges,
                    // the explosive weight, the absolute mean in-hole time and its standard
                    // deviation.
                    if (aFormat != 2)
                    {
                        for (int j = 0; j < bh.Charges.Length; j++)
                        {
                            ChargeInfo ci = bh.Charges[j];
                            // determine strata line
                            double left = 0.0;
                            // The window is worked out again per charge by the same rule as for
                            // the deck count, so both use the same bounds.
                            double right = 1.0; // default if we don't have a valid strata - the whole hole.

                            // check LinkListHorizon 
                            if (_LinkListHorizon != 0 && SPFeatures.StrataBlasting)
                            {
                                if (_LinkListHorizon == 1)
                                {
                                    left = 0.0;
                                }
                                else
                                {
                                    left = (bn as SPHole).Intercepts[_LinkListHorizon - 1] / bh.Length;
                                }
                                if (_LinkListHorizon == CDDefinitions.MAX_STRATA + 1)
                                {
                                    right = 1.0;
                                }
                                else
                                {
                                    right = (bn as SPHole).Intercepts[_LinkListHorizon] / bh.Length;
                                }

                                if (left < 0)
                                    left = 0;
                                if (right > 1.0)
                                    right = 1.0;
                            }
                            // Charges outside the window are neither written nor added to
                            // totalCharges.
                            if (bh.ChargeInHorizonLoc(j, left, right))
                            {
                                double startChargeLength, endChargeLength, leftChargeEdge, rightChargeEdge;
                                bh.CalcNotionalChargeCoord(j, out startChargeLength, out endChargeLength, out leftChargeEdge, out rightChargeEdge);
                                
                                // The explosive weight is converted as kilograms, while the four
                                // lengths are converted as metres.
                                double deck = ci.ExplWeight;

                                startChargeLength = UnitsMgr.Convert(startChargeLength, UnitType.Metre, metric);    // length to left of deck
                                endChargeLength = UnitsMgr.Convert(endChargeLength, UnitType.Metre, metric);    // length to right of deck
                                leftChargeEdge = UnitsMgr.Convert(leftChargeEdge, UnitType.Metre, metric);    // length to left of deck
                                rightChargeEdge = UnitsMgr.Convert(rightChargeEdge, UnitType.Metre, metric);    // length to right of deck
                                deck = UnitsMgr.Convert(deck, UnitType.Kilogram, metric); // weight

                                txs.AppendLine(
                                    string.Join(",",
                                    new string[] {
                                            startChargeLength.ToString("f3", CIC), 
                                            endChargeLength.ToString("f3", CIC),
                                            leftChargeEdge.ToString("f3", CIC),       // code units left to right - a bit of a hack?
                                            rightChargeEdge.ToString("f3", CIC),
                                            deck.ToString("f4", CIC),
                                            // The MIC and VIT variances are not correctly calculated for micro-delays, detonator delays and in-hole timings 
                                            // until after the inhole times are calculated in SetDetonationTimes etc
                                            Math.Abs(ci.MeanInholeTime).ToString("f2", CIC),
                                            Math.Sqrt(ci.VarianceInholeTime).ToString("f2", CIC)
                                    }));
                                totalCharges++;
                            }
                        }
                    }
                    else
                    {
                        // Detonation source coordinates output:
                        foreach (var deck in bh.Loading.Decks)
                        {
                            // For format 2, each non-stemming deck gets a source line ending with
                            // the count of its init points, followed by that many init-point
                            // lines.
                            if (!deck.IsStemming)
                            {
                                ExplResource expl = deck.Explosive;
                                // vodgradient is always written as 0.0 in the source line.
                                double vodgradient = 0.0;
                                if (expl != null)
                                {
                                    if (expl.HasIdexRecords() || expl.HasCpexRecords())
                                    {
                                        expl.InterpolateCpexData(50.0, 200.0, 0.0);
                                    }
                                }

                                // The source point is the position down the hole at the deck's
                                // centre depth.
                                T3DVector p = bh.GetPointDownHole(deck.DeckCentre, false);
                                int initCount = bh.Loading.InitPoints.Where(x => x.DeckInx == deck.DeckInx).Count();

                                txs.AppendLine(string.Join(",",
                                    new string[] {
                                    UnitsMgr.Convert(p.X, UnitType.Metre, metric).ToString("f3", CIC), 
                                    UnitsMgr.Convert(p.Y, UnitType.Metre, metric).ToString("f3", CIC),
                                    UnitsMgr.Convert(p.Z, UnitType.Metre, metric).ToString("f3", CIC),
                                    UnitsMgr.Convert(deck.Length, UnitType.Metre, metric).ToString("f3", CIC),
                                    UnitsMgr.Convert(deck.Weight, UnitType.Kilogram, metric).ToString("f4", CIC),
                                    UnitsMgr.Convert(bh.Diameter, UnitType.Millimetre, metric).ToString("f2", CIC),
                                    (expl?.Density ?? 1.0).ToString("f2", CIC),
                                    (expl?.EffEnergy ?? 0.0).ToString("f1", CIC),
                                    vodgradient.ToString("f1", CIC),
                                    initCount.ToString(CIC),
                                }));

                                foreach (var init in bh.Loading.InitPoints.Where(x => x.DeckInx == deck.DeckInx))
                                {
                                    T3DVector loc = bh.GetPointDownHole(init.Depth, false);

                                    // An EBS selector starts at its programmed time; any other
                                    // selector starts at the hole's nominal time plus its nominal
                                    // delay. For example, NominalTime 100 and NomDelay 25 give
                                    // 125.
                                    double startTime = (init.Selector.IsEBS()) ? init.ProgramTime :
                                        bh.NominalTime + init.Selector.NomDelay;
                                    // A negative variance is written as zero spread rather than
                                    // passed to Math.Sqrt, which would give NaN.
                                    double loc_variance = (init.Selector.Variance >= 0.0) ? Math.Sqrt(init.Selector.Variance) : 0.0;
                                    txs.AppendLine(string.Join(",",
                                        new string[] {
                                    UnitsMgr.Convert(loc.X, UnitType.Metre, metric).ToString("f3", CIC),
                                    UnitsMgr.Convert(loc.Y, UnitType.Metre, metric).ToString("f3", CIC),
                                    UnitsMgr.Convert(loc.Z, UnitType.Metre, metric).ToString("f3", CIC),
                                    startTime.ToString("f1", CIC),
                                    loc_variance.ToString("f1", CIC)                             
                                        }));
                                }
                                // Each non-stemming deck adds one to totalCharges, however many
                                // init points it has.
                                totalCharges++;
                            }
                        }
                    }
                }
                else
                {   // node
                    // Non-hole nodes and abandoned or undrilled holes get a single coordinate row
                    // with placeholder values, counted as one charge. This row is joined with ", "
                    // rather than ",".
                    double x = UnitsMgr.Convert(bn.Coords.X, UnitType.Metre, metric);
                    double y = UnitsMgr.Convert(bn.Coords.Y, UnitType.Metre, metric);
                    double z = UnitsMgr.Convert(bn.Coords.Z, UnitType.Metre, metric);

                    txs.AppendLine(String.Format("{0}, {1}, {2}, {3}, {4}, {5}, {6}",
                            x.ToString("f3", CIC),
                            y.ToString("f3", CIC),
                            z.ToString("f3", CIC),
                            ni.ToString("f1", CIC),
                            0.001.ToString("f3", CIC),  // fake stemming to zero depth, diameter = 1 micron, density 1.0
                            ni.ToString("f1", CIC),
                            ni.ToString("f1", CIC)));

                    totalCharges++;
                }
            }
            // The footer follows two blank lines and repeats the node count and the number of
            // charge rows written.
            totalNodes = _Nodes.Count;
            txs.AppendLine();
            txs.AppendLine();
            txs.AppendLine(String.Format("{0} {1:d}", Properties.StrResources.stNumHolesIs, totalNodes));
            txs.AppendLine(String.Format("{0} {1:d}", Properties.StrResources.stNumDecksIs, totalCharges));
            return txs.ToString();
        }
      
    }
}
