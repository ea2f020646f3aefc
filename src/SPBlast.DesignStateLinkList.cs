/*
 * Turns the blast's nodes, ties, leadins and charges into a comma-separated timing "linked list"
 * text. The text has a header giving the start node, node count and, in the design-state variant,
 * average vibration spacing. Each node then gets a record line, one line per outgoing connection
 * and one line per charge, and a footer gives hole and deck totals. Both methods first give every
 * node a 1-based IndexValue and chain EBS-bearing nodes through NextValue. Those node fields are
 * mutated here, and every later line that prints a node reference depends on that numbering pass
 * running first. One variant returns a string; the other scales by divisors and returns a UTF-8
 * MemoryStream.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galmevo.Utils;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.SPReporting;
using Galmevo.SPCommon.Vibration;
using Adapa.WinForms;

namespace Galmevo.SPCommon
{
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
    {
        /// <summary>
        /// Only the selected Strata/horizon shoud be included in the link list
        /// Strata 0 = include everything
        /// </summary>
        public string WriteTimingLinkedList(out int totalNodes, out int totalCharges, bool useScales, DesignStateType designState, bool errorIfMissingAFiringEvent = true)
        {
            // Invariant culture keeps '.' as the decimal separator, so numbers cannot introduce
            // extra commas into the comma-separated fields under locales that use ',' for
            // decimals.
            CultureInfo cu = CultureInfo.InvariantCulture;
            StringBuilder stb1;
            stb1 = new StringBuilder();
            // Computed before the early exit because even the empty list carries the spacing in
            // its header line.
            var averageVibSpacing = VibrationCalculateAverageSpacing();

            // Both out values are assigned here so the early-return path below can still leave the
            // method.
            totalCharges = 0;
            totalNodes = 0;
            //return empty link list if missing a firing event instead
            if (!errorIfMissingAFiringEvent)
            {
                //check if missing a firing event
                if (_Nodes.Any(n => !n.HasFiringEvent(designState)) || _Nodes.OfType<SPHole>().Any(n => !n.HasInHoleFiringEvent(designState)))
                {
                    // The empty list is header "0,0,spacing", two blank lines and zero totals.
                    // totalNodes stays 0 here rather than the node count.
                    stb1.AppendLine(string.Format("{0:d},{1:d},{2}", 0, 0, averageVibSpacing.ToString("f3", cu)));
                    stb1.AppendLine();
                    stb1.AppendLine();
                    stb1.AppendLine($"{Properties.StrResources.stNumHolesIs} {totalNodes:d}");
                    stb1.AppendLine($"{Properties.StrResources.stNumDecksIs} {totalCharges:d}");
                    return stb1.ToString();
                }
            }
            // first_tie and last_detonant hold 1-based node positions, with 0 meaning none found
            // yet.
            int first_tie = 0;
            int last_detonant = 0;
            int numLeadins;
            int iLeadin;

            // Numbering pass that every later line relies on. For example, if only the nodes at
            // 0-based positions 1 and 4 contain EBS, first_tie becomes 2, node 1 gets NextValue 5,
            // and node 4 keeps NextValue 0 as the chain end.
            for (int iNode = 0; iNode < _Nodes.Count; iNode++)
            {
                var lNode = _Nodes[iNode];
                // Set yp linked list variables
                if (lNode.ContainsEBS(designState))
                {
                    if (first_tie == 0)
                    {
                        first_tie = iNode + 1;
                    }
                    if (last_detonant != 0)
                    {
                        // The previous EBS node's NextValue was already reset to 0 when it was
                        // visited, so this later write survives; the reset below only touches the
                        // current node.
                        _Nodes[last_detonant - 1].NextValue = iNode + 1;
                    }
                    last_detonant = iNode + 1;
                }
                lNode.IndexValue = iNode + 1;
                // Every node, EBS or not, starts with NextValue 0, so stale links from an earlier
                // call cannot leak into the list.
                lNode.NextValue = 0;
            }

            // numLeadins counts only SPLeadin entries; other BaseLeadin kinds are neither counted
            // nor written below.
            numLeadins = _Leadins.Count(x => x is SPLeadin);

            iLeadin = -1;
            // Leaves iLeadin at the last SPLeadin position, or -1 if there is none. It is only
            // read when there is no EBS node, and the checks below then guarantee exactly one
            // SPLeadin.
            for (int iLLeadin = 0; iLLeadin < _Leadins.Count; iLLeadin++)
            {
                var lLeadin = _Leadins[iLLeadin];
                if (lLeadin is SPLeadin)
                {
                    iLeadin = iLLeadin;
                }
            }
            // Without any EBS node the list must start from a leadin's node, so exactly one
            // SPLeadin is required; with EBS nodes any number is allowed.
            if (first_tie == 0 && numLeadins > 1)
            {
                throw new Exception(Properties.StrResources.stTooManyLeadins);
            }
            if (first_tie == 0 && numLeadins == 0)
            {
                throw new Exception(Properties.StrResources.stNoLeadinDefined);
            }
            if (first_tie > 0)
            {
                // The header starts the list at the first EBS node when one exists.
                stb1.AppendLine(string.Format("{0:d},{1:d},{2}", first_tie, _Nodes.Count, averageVibSpacing.ToString("f3", cu)));
            }
            else
            {
                // Starts from the leadin's node, which takes its IndexValue from the numbering
                // pass above when that node is in _Nodes.
                stb1.AppendLine(string.Format("{0:d},{1:d},{2}", _Leadins[iLeadin].Node.IndexValue, Nodes.Count, averageVibSpacing.ToString("f3", cu)));
            }

            for (int iNode = 0; iNode < _Nodes.Count; iNode++)
            {
                int numTies;
                int numCharges;
                var lNode = _Nodes[iNode];

                var hole = lNode as SPHole;
                var holeDesignStateLength = hole?.GetDesignStateLength(designState) ?? 0;

                // Any node without a firing event fails the whole list. Holes that are not
                // abandoned and not undrilled also need an in-hole firing event, whereas the early
                // check above looked at every SPHole.
                if (!lNode.HasFiringEvent(designState) || ((lNode is SPHole) && !hole.IsAbandoned && !hole.NotDrilled && !lNode.HasInHoleFiringEvent(designState)))
                {
                    throw new Exception(Properties.StrResources.stHolesNotFiring);
                }
                // Count the Ties
                numTies = 0;
                // numTies must equal the number of connection lines written after the record line,
                // so these filters mirror the writing loops below. Time-adjust selector ties are
                // excluded from both.
                foreach (SPTie lTie in lNode.ForwardTies.OfType<SPTie>())
                {
                    if (lTie.Selector.ItemType != SelectorType.ProductDetonatorTimeAdjust && lTie.Selector.ItemType != SelectorType.ProductConnectorTimeAdjust)
                    {
                        numTies++;
                    }

                }
                // One extra connection for the link to the next EBS node in the chain.
                if (lNode.ContainsEBS(designState) && (lNode.NextValue != 0))
                {
                    numTies++;
                }
                // Only the first EBS node carries the leadin and EBS-tie connections. When
                // first_tie is 0 no node matches, so those lines are never written.
                if ((iNode + 1) == first_tie)
                {
                    if (numLeadins > 0)
                    {
                        numTies = numTies + numLeadins;
                    }
                    foreach (BaseTie lTie in _Ties)
                    {
                        if (lTie.IsEBS())
                        {
                            numTies++;
                        }
                    }
                }
                // For holes, CalcInholeTiming fills stub1 with the per-charge info for this design
                // state. stub1 then drives both the charge count and the charge lines; it stays
                // null for other nodes, which never read it.
                HoleLoading stubRef = hole?.GetDesignStateLoading(designState);
                ChargeInfo[] stub1 = null;
                InitPointInfo[] stub2 = null;
                if (hole != null)
                {
                    double stTime1 = hole.MeanTime;
                    double stTime2 = hole.NominalTime;
                    double stVal = hole.Variance;
                    double stub3;
                    double stub4;
                    double stEbsDelayTime;
                    double stub5;
                    int stub6;
                    BaseHole.CalcInholeTiming(stubRef, hole.HasIntercepts(), hole.HorizonProgramState, ref stTime1, ref stTime2, ref stVal,
                    out stub1, out stub2, out stub3, out stub4, out stEbsDelayTime, out stub5, out stub6);
                }

                // Count the Charges
                if ((lNode is SPHole) && !hole.IsAbandoned && !hole.NotDrilled)
                {
                    // fromH and toH are the selected horizon's bounds as fractions of hole length,
                    // defaulting to the whole hole when _LinkListHorizon is 0 or strata blasting
                    // is off.
                    double fromH = 0;
                    double toH = 1;
                    if ((_LinkListHorizon != 0) && SPFeatures.StrataBlasting)
                    {
                        if (_LinkListHorizon == 1)
                        {
                            fromH = 0;
                        }
                        else
                        {
                            // Example: intercepts [.., 4, 9, ..] and length 10 with horizon 2 give
                            // fromH 0.4 and toH 0.9.
                            fromH = hole.Intercepts[_LinkListHorizon - 1] / holeDesignStateLength; // Length;
                        }
                        // The last horizon runs to the toe, so it has no closing intercept.
                        if (_LinkListHorizon == (CDDefinitions.MAX_STRATA + 1))
                        {
                            toH = 1;
                        }
                        else
                        {
                            toH = hole.Intercepts[_LinkListHorizon] / holeDesignStateLength; // Length;
                        }
                        // Clamped to the 0..1 range of the hole.
                        if (fromH < 0) { fromH = 0; }
                        if (toH > 1) { toH = 1; }
                    }
                    // The count must match how many charges ChargeInHorizonLoc accepts in the
                    // writing loop, because readers use it to know how many charge lines follow.
                    numCharges = hole.NumChargesHorizonLoc(stub1, fromH, toH);
                }
                else
                {
                    // Non-hole nodes, and abandoned or undrilled holes, get exactly one
                    // placeholder charge line below.
                    numCharges = 1;
                }
                // Fill out the entry in the linked lists array;
                double t = 0;

                // Record line: index, tie count, charge count, then HoleID when it is not empty,
                // otherwise the index repeated as the identifier.
                if ((lNode is BaseHole blink) && (blink.HoleID != ""))
                {
                    stb1.AppendLine(string.Join(",", new string[] { (iNode + 1).ToString(), numTies.ToString(), numCharges.ToString(), blink.HoleID }));
                }
                else
                {
                    stb1.AppendLine(string.Join(",", new string[] { (iNode + 1).ToString(), numTies.ToString(), numCharges.ToString(), (iNode + 1).ToString() }));
                }
                foreach (SPTie lTie in lNode.ForwardTies.OfType<SPTie>())
                {
                    if (lTie.Selector.ItemType != SelectorType.ProductDetonatorTimeAdjust && lTie.Selector.ItemType != SelectorType.ProductConnectorTimeAdjust)
                    {
                        // Connection line: target IndexValue, mean delay and standard deviation
                        // (square root of variance), each with two decimals.
                        stb1.AppendLine(string.Join(",", new string[] { lTie.Node2.IndexValue.ToString(cu), lTie.MeanDelay().ToString("f", cu), Math.Sqrt(lTie.Variance()).ToString("f", cu) }));
                    }
                }
                if ((iNode + 1) == first_tie)
                {
                    foreach (BaseLeadin lLeadin in _Leadins)
                    {
                        if (lLeadin is SPLeadin)
                        {
                            // Leadin line: the leadin's node index, its delay and a zero spread.
                            stb1.AppendLine(string.Join(",", new string[] { lLeadin.Node.IndexValue.ToString(cu), (lLeadin as SPLeadin).Delay.ToString("f", cu), t.ToString("f", cu) }));
                        }
                    }
                    foreach (BaseTie lTie in _Ties)
                    {
                        if (lTie.IsEBS())
                        {
                            // EBS tie line points back to the tie's Node1 with zero delay and zero
                            // spread.
                            stb1.AppendLine(string.Join(",", new string[] { lTie.Node1.IndexValue.ToString(cu), t.ToString("f", cu), t.ToString("f", cu) }));
                        }
                    }
                }
                if (lNode.ContainsEBS(designState) && (lNode.NextValue != 0))
                {
                    // Chain line to the next EBS node, again with zero delay and spread.
                    stb1.AppendLine(string.Join(",", new string[] { lNode.NextValue.ToString(cu), t.ToString("f", cu), t.ToString("f", cu) }));
                }
                if ((lNode is SPHole) && !hole.IsAbandoned && !hole.NotDrilled)
                {
                    // Walks all charges but writes only those inside the horizon, so totalCharges
                    // counts written charge lines, not charges held by the hole.
                    for (int iCharge = 0; iCharge < stub1.Length; iCharge++)
                    {
                        var lCharge = stub1[iCharge];
                        double fromH = 0;
                        double toH = 1;
                        if ((_LinkListHorizon != 0) && SPFeatures.StrataBlasting)
                        {
                            if (_LinkListHorizon == 1)
                            {
                                fromH = 0;
                            }
                            else
                            {
                                // Same horizon bounds as in the counting step, recomputed per
                                // charge.
                                fromH = (lNode as SPHole).Intercepts[_LinkListHorizon - 1] / holeDesignStateLength;
                            }
                            if (_LinkListHorizon == (CDDefinitions.MAX_STRATA + 1))
                            {
                                toH = 1;
                            }
                            else
                            {
                                toH = (lNode as SPHole).Intercepts[_LinkListHorizon] / holeDesignStateLength;
                            }
                            if (fromH < 0) { fromH = 0; }
                            if (toH > 1) { toH = 1; }
                        }
                        if ((lNode as SPHole).ChargeInHorizonLoc(stub1, iCharge, fromH, toH))
                        { // we are in the correct horizon
                            double x, y, z;
                            double eW;
                            (lNode as SPHole).CalcNotionalChargeCoord(designState, stub1, iCharge, out x, out y, out z, out eW);
                            double m = lCharge.ExplWeight;
                            // Without useScales, coordinates and mass are written as stored; with
                            // it, length and mass go through UnitsMgr.
                            if (useScales)
                            {
                                x = UnitsMgr.Convert(x, UnitType.Length);
                                y = UnitsMgr.Convert(y, UnitType.Length);
                                z = UnitsMgr.Convert(z, UnitType.Length);
                                eW = UnitsMgr.Convert(eW, UnitType.Length);
                                m = UnitsMgr.Convert(m, UnitType.Mass);
                            }
                            // Charge line: x, y, z, eW, mass, absolute mean in-hole time, then
                            // in-hole time standard deviation.
                            stb1.AppendLine(string.Join(",", new string[] { x.ToString("f3", cu), y.ToString("f3", cu), z.ToString("f3", cu), eW.ToString("f3", cu), m.ToString("f4", cu), Math.Abs(lCharge.MeanInholeTime).ToString("f2", cu), Math.Sqrt(lCharge.VarianceInholeTime).ToString("f2", cu) }));
                            totalCharges += 1;

                        }
                    }
                }

                else
                {
                    // Placeholder charge line at the node's own coordinates with eW 0, mass 0.001
                    // and zero times; it separates fields with a comma and a space.
                    double x = lNode.Coords.X;
                    double y = lNode.Coords.Y;
                    double z = lNode.Coords.Z;
                    if (useScales)
                    {
                        x = UnitsMgr.Convert(x, UnitType.Length);
                        y = UnitsMgr.Convert(y, UnitType.Length);
                        z = UnitsMgr.Convert(z, UnitType.Length);
                    }
                    stb1.AppendLine($"{x.ToString("f3", cu)}, {y.ToString("f3", cu)}, {z.ToString("f3", cu)}, {t.ToString("f1", cu)}, {(0.001).ToString("f3", cu)}, {t.ToString("f1", cu)}, {t.ToString("f1", cu)}");
                    totalCharges += 1;
                }
            }

            // totalNodes counts every node, including ones that wrote only a placeholder charge.
            totalNodes = _Nodes.Count;

            // The footer follows two blank lines: localized hole and deck totals.
            stb1.AppendLine();
            stb1.AppendLine();
            stb1.AppendLine($"{Properties.StrResources.stNumHolesIs} {totalNodes:d}");

            stb1.AppendLine($"{Properties.StrResources.stNumDecksIs} {totalCharges:d}");
            return stb1.ToString();
        }

        /// <summary>
        /// Only the selected Strata/horizon shoud be included in the link list
        /// Strata 0 = include everything
        /// </summary>
        public void WriteMSWTimingLinkedList(out MemoryStream aStream, out int totalNodes, out int totalCharges, double lscale, double wscale, int aFormat, bool errorIfMissingAFiringEvent = true)
        {
            // Same layout as the string variant, with three differences. It uses the node methods
            // without a design state. It divides lengths by lscale and mass by wscale. It writes a
            // UTF-8 stream whose header has no vibration spacing.
            CultureInfo cu = CultureInfo.InvariantCulture;
            StringBuilder stb1;
            stb1 = new StringBuilder();
            // totalNodes is assigned on each exit path separately, since it is an out parameter.
            totalCharges = 0;
            //return empty link list if missing a firing event instead
            if (!errorIfMissingAFiringEvent)
            {
                //check if missing a firing event
                if (_Nodes.Any(n => !n.HasFiringEvent()) || _Nodes.OfType<SPHole>().Any(n => !n.HasInHoleFiringEvent()))
                {
                    totalNodes = 0;
                    // The empty list is header "0,0", blank lines and zero totals.
                    stb1.AppendLine(string.Format("{0:d},{1:d}", 0, 0));
                    stb1.AppendLine();
                    stb1.AppendLine();
                    stb1.AppendLine($"{Properties.StrResources.stNumHolesIs} {totalNodes:d}");
                    stb1.AppendLine($"{Properties.StrResources.stNumDecksIs} {totalCharges:d}");
                    byte[] buffer = Encoding.UTF8.GetBytes(stb1.ToString());
                    aStream = new MemoryStream(buffer);
                    aStream.Position = 0;
                    return;
                }
            }
            int numTies;
            int numCharges;
            int first_tie = 0;
            int last_detonant = 0;
            int numLeadins;
            int iLeadin;

            // Same 1-based numbering and EBS chaining as the string variant, which later lines
            // rely on.
            for (int iNode = 0; iNode < _Nodes.Count; iNode++)
            {
                var lNode = _Nodes[iNode];
                // Set yp linked list variables
                if (lNode.ContainsEBS())
                {
                    if (first_tie == 0)
                    {
                        first_tie = iNode + 1;
                    }
                    if (last_detonant != 0)
                    {
                        _Nodes[last_detonant - 1].NextValue = iNode + 1;
                    }
                    last_detonant = iNode + 1;
                }
                lNode.IndexValue = iNode + 1;
                lNode.NextValue = 0;
            }

            // Counts SPLeadins explicitly and remembers the last one's position, with -1 meaning
            // none.
            numLeadins = 0;
            iLeadin = -1;
            for (int iLLeadin = 0; iLLeadin < _Leadins.Count; iLLeadin++)
            {
                var lLeadin = _Leadins[iLLeadin];
                if (lLeadin is SPLeadin)
                {
                    iLeadin = iLLeadin;
                    numLeadins = numLeadins + 1;
                }
            }
            // With no EBS node, exactly one SPLeadin must exist to start the list.
            if (first_tie == 0 && numLeadins > 1)
            {
                throw new Exception(Properties.StrResources.stTooManyLeadins);
            }
            if (first_tie == 0 && numLeadins == 0)
            {
                throw new Exception(Properties.StrResources.stNoLeadinDefined);
            }
            if (first_tie > 0)
            {
                stb1.AppendLine(string.Format("{0:d},{1:d}", first_tie, _Nodes.Count));
            }
            else
            {
                // The list starts from the leadin's node index.
                stb1.AppendLine(string.Format("{0:d},{1:d}", _Leadins[iLeadin].Node.IndexValue, Nodes.Count));
            }
            totalCharges = 0;
            for (int iNode = 0; iNode < _Nodes.Count; iNode++)
            {
                var lNode = _Nodes[iNode];
                // Here every SPHole needs an in-hole firing event; abandoned or undrilled holes
                // are not exempt.
                if (!lNode.HasFiringEvent() || (lNode is SPHole && !lNode.HasInHoleFiringEvent()))
                {
                    throw new Exception(Properties.StrResources.stHolesNotFiring);
                }
                // The identifier falls back to the 1-based index when HoleID is empty.
                string id = (iNode + 1).ToString();
                if (lNode is BaseHole && (lNode as BaseHole).HoleID != "")
                {
                    // Commas in the HoleID become spaces, so the ID stays one comma-separated
                    // field.
                    id = (lNode as BaseHole).HoleID.Replace(',', ' ');
                }
                // Count the Ties
                numTies = 0;
                // Counted with the same filter as the connection lines written below, so numTies
                // matches them.
                foreach (SPTie lTie in lNode.ForwardTies.OfType<SPTie>())
                {
                    if (lTie.Selector.ItemType != SelectorType.ProductDetonatorTimeAdjust && lTie.Selector.ItemType != SelectorType.ProductConnectorTimeAdjust)
                    {
                        numTies++;
                    }
                }
                if (lNode.ContainsEBS() && (lNode.NextValue != 0))
                {
                    numTies++;
                }
                // Leadins and EBS ties are attached only to the first EBS node.
                if ((iNode + 1) == first_tie)
                {
                    if (numLeadins > 0)
                    {
                        numTies = numTies + numLeadins;
                    }
                    foreach (BaseTie lTie in _Ties)
                    {
                        if (lTie.IsEBS())
                        {
                            numTies++;
                        }
                    }
                }
                // Count the Charges
                if (lNode is SPHole)
                {
                    double fromH = 0;
                    double toH = 1;
                    if ((_LinkListHorizon != 0) && SPFeatures.StrataBlasting)
                    {
                        if (_LinkListHorizon == 1)
                        {
                            fromH = 0;
                        }
                        else
                        {
                            // Start of the selected horizon as a fraction of Length; for example,
                            // intercept 3 on a 12 length gives 0.25.
                            fromH = (lNode as SPHole).Intercepts[_LinkListHorizon - 1] / (lNode as SPHole).Length;
                        }
                        // The last horizon extends to the toe.
                        if (_LinkListHorizon == (CDDefinitions.MAX_STRATA + 1))
                        {
                            toH = 1;
                        }
                        else
                        {
                            toH = (lNode as SPHole).Intercepts[_LinkListHorizon] / (lNode as SPHole).Length;
                        }
                        // Clamped to the 0..1 range.
                        if (fromH < 0) { fromH = 0; }
                        if (toH > 1) { toH = 1; }
                    }
                    // Must agree with ChargeInHorizonLoc in the charge loop, so the declared count
                    // matches the lines written.
                    numCharges = (lNode as SPHole).NumChargesHorizonLoc(fromH, toH);
                }
                else
                {
                    // Non-hole nodes write a single placeholder charge line.
                    numCharges = 1;
                }
                // Fill out the entry in the linked lists array;
                double t = 0;
                // Format 1 extends the record line with the hole's direction cosines and stemming
                // depth; other nodes get zeros there so the field count stays fixed.
                if (aFormat == 1)
                {
                    if (lNode is SPHole)
                    {
                        var lHole = lNode as SPHole;
                        // Stemming depth is divided by lscale like the other lengths and written
                        // with one decimal.
                        double de = lHole.StemmingDepth() / lscale;
                        stb1.AppendLine($"{(iNode + 1):d},{numTies:d},{numCharges:d},{id},{lHole.GetCosX().ToString("f5", cu)},{lHole.GetCosY().ToString("f5", cu)},{lHole.GetCosZ().ToString("f5", cu)},{de.ToString("f1", cu)}");
                    }
                    else
                    {
                        stb1.AppendLine($"{(iNode + 1):d},{numTies:d},{numCharges:d},{id},{t.ToString("f5", cu)},{t.ToString("f5", cu)},{t.ToString("f5", cu)},{t.ToString("f5", cu)}");
                    }
                }
                else
                {
                    // Plain format: index, tie count, charge count and identifier only.
                    stb1.AppendLine($"{(iNode + 1):D},{numTies:d},{numCharges:d},{id}");
                }
                foreach (SPTie lTie in lNode.ForwardTies.OfType<SPTie>())
                {
                    if (lTie.Selector.ItemType != SelectorType.ProductDetonatorTimeAdjust && lTie.Selector.ItemType != SelectorType.ProductConnectorTimeAdjust)
                    {
                        // Connection line: target index, mean delay, delay standard deviation.
                        stb1.AppendLine($"{lTie.Node2.IndexValue:d},{lTie.MeanDelay().ToString("f", cu)},{Math.Sqrt(lTie.Variance()).ToString("f", cu)}");
                    }
                }
                if ((iNode + 1) == first_tie)
                {
                    foreach (BaseLeadin lLeadin in _Leadins)
                    {
                        if (lLeadin is SPLeadin)
                        {
                            // Leadin line: node index, delay, zero spread.
                            stb1.AppendLine($"{lLeadin.Node.IndexValue:d},{(lLeadin as SPLeadin).Delay.ToString("f", cu)},{t.ToString("f", cu)}");
                        }
                    }
                    foreach (BaseTie lTie in _Ties)
                    {
                        if (lTie.IsEBS())
                        {
                            // EBS tie line referencing the tie's Node1 with zero delay and spread.
                            stb1.AppendLine($"{lTie.Node1.IndexValue:d},{t.ToString("f", cu)},{t.ToString("f", cu)}");
                        }
                    }
                }
                if (lNode.ContainsEBS() && (lNode.NextValue != 0))
                {
                    // Link to the next EBS node in the chain.
                    stb1.AppendLine($"{lNode.NextValue:d},{t.ToString("f", cu)},{t.ToString("f", cu)}");
                }
                if (lNode is SPHole)
                {
                    // Walks the hole's Charges, writing only those inside the selected horizon.
                    for (int iCharge = 0; iCharge < (lNode as SPHole).Charges.Length; iCharge++)
                    {
                        var lCharge = (lNode as SPHole).Charges[iCharge];
                        double fromH = 0;
                        double toH = 1;
                        if ((_LinkListHorizon != 0) && SPFeatures.StrataBlasting)
                        {
                            if (_LinkListHorizon == 1)
                            {
                                fromH = 0;
                            }
                            else
                            {
                                fromH = (lNode as SPHole).Intercepts[_LinkListHorizon - 1] / (lNode as SPHole).Length;
                            }
                            if (_LinkListHorizon == (CDDefinitions.MAX_STRATA + 1))
                            {
                                toH = 1;
                            }
                            else
                            {
                                toH = (lNode as SPHole).Intercepts[_LinkListHorizon] / (lNode as SPHole).Length;
                            }
                            if (fromH < 0) { fromH = 0; }
                            if (toH > 1) { toH = 1; }
                        }
                        if ((lNode as SPHole).ChargeInHorizonLoc(iCharge, fromH, toH))
                        { // we are in the correct horizon
                            double x, y, z;
                            double eW;
                            (lNode as SPHole).CalcNotionalChargeCoord(iCharge, out x, out y, out z, out eW);
                            double m = lCharge.ExplWeight;
                            // Lengths and mass are divided by the scales, so a zero lscale or
                            // wscale would yield infinite or NaN fields.
                            x /= lscale;
                            y /= lscale;
                            z /= lscale;
                            eW /= lscale;
                            m /= wscale;
                            // Charge line: x, y, z, eW, mass, absolute mean in-hole time, in-hole
                            // time standard deviation.
                            stb1.AppendLine($"{x.ToString("f3", cu)},{y.ToString("f3", cu)},{z.ToString("f3", cu)},{eW.ToString("f3", cu)},{m.ToString("f4", cu)},{Math.Abs(lCharge.MeanInholeTime).ToString("f2", cu)},{Math.Sqrt(lCharge.VarianceInholeTime).ToString("f2", cu)}");
                            // totalCharges counts only the charge lines actually written.
                            totalCharges = totalCharges + 1;

                        }
                    }

                }
                else
                {
                    // Placeholder charge at the node's coordinates, scaled by lscale, with mass
                    // 0.001 and zero times.
                    double x = lNode.Coords.X;
                    double y = lNode.Coords.Y;
                    double z = lNode.Coords.Z;
                    x /= lscale;
                    y /= lscale;
                    z /= lscale;
                    stb1.AppendLine($"{x.ToString("f3", cu)},{y.ToString("f3", cu)},{z.ToString("f3", cu)},{t.ToString("f1", cu)},{(0.001).ToString("f3", cu)},{t.ToString("f1", cu)},{t.ToString("f1", cu)}");
                    totalCharges = totalCharges + 1;
                }
            }

            // totalNodes counts all nodes.
            totalNodes = _Nodes.Count;
            stb1.AppendLine();
            stb1.AppendLine();
            stb1.AppendLine($"{Properties.StrResources.stNumHolesIs} {totalNodes:d}");

            stb1.AppendLine($"{Properties.StrResources.stNumDecksIs} {totalCharges:d}");
            // The text is encoded as UTF-8 into a new stream. Position is set to 0 so readers
            // start from the first byte.
            byte[] buffer1 = Encoding.UTF8.GetBytes(stb1.ToString());
            aStream = new MemoryStream(buffer1);
            aStream.Position = 0;

        }
    }
}
