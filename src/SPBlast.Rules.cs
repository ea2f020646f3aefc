/*
 * Runs loading and initiation rules over sets of blast holes and reports how many holes were
 * visited and how many succeeded. Each rule method filters holes by its own test, such as drilled
 * state, manual edits, empty loading, logged EBS data or actual charging data. It can mark a hole
 * for undo, then hands it to LoadingRules.ApplyRules, and on success restores initiator times and
 * refreshes the hole's timing and display. Blast-wide invalidation and IsDirty happen only after
 * the loop, once a count is above zero. The last method wraps the string timing list in a UTF-8
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.ServiceModel;
using System.IO;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPReporting;
using Adapa.Utils;
using Adapa.Utils.IO;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.RMLibrary;

namespace Galmevo.SPCommon
{
    /// <summary>
    /// Blast object
    /// </summary>
    public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, IMSWVibrationProvider
	{
		/// <summary>
		/// Empties each chosen hole and reloads it from the rules, all inside one undo transaction.
		/// inclManualHoles both lets manually edited holes through and is passed on to EmptyHole.
		/// </summary>
		public void ReapplyRules(IEnumerable<SPHole> holes, bool inclManualHoles, out int holeCount, out int successCount,
			out int initCount, out int unprogrammedEBSInitCount)
		{
			holeCount = 0;
			successCount = 0;
			unprogrammedEBSInitCount = 0;
			initCount = 0;

			// Check if holes have EBS data - if they do, we can't reapply loading and have things match
			if (!SPHole.ContinueAfterEBSLoggingCheck(holes.Cast<BaseNode>())) return;

			// The transaction opens only after the EBS logging check passes, so an early return
			// leaves every count at zero and no transaction open.
			UndoManager.BeginTransaction(StrResources.stReapplyLoadingRules);

			foreach (SPHole hole in holes)
			{
				// Manually edited holes are skipped unless inclManualHoles is true.
				if (inclManualHoles || !hole.Loading.ManuallyEditted)
				{
					if (!hole.NotDrilled)
					{
						// Marked before EmptyHole so undo captures the hole as it was before being
						// emptied.
						UndoManager.MarkForEditUndo(hole);

						// Empty hole
						hole.EmptyHole(true, inclManualHoles);

						// Apply loading rules
						bool successfulLoading, successfulInit;
                        // The same two true arguments are used by ApplyRules and
                        // ApplyLoadingRules, while ApplyInitRules passes false as the third.
                        if (LoadingRules.ApplyRules(hole.Loading, hole, true, true, out successfulLoading, out successfulInit))
						{
							hole.LoadingTemplate.EmptyHole(); // EmptyHole saves template and then reloads template if it had a valid product selection.
							hole.CheckForValidLoadingElseClear(true);								

							// re-apply the max backfill
							if (hole.UseBackfill)
								hole.Loading.RemoveExcessBackfill(BlastContext.Context.SPDesignData.GetBackfillTolerance(hole.HoleType));

							// restore initiation times
							hole.RestoreInitiatorTimes();

							// update hole data
							hole.SetUnassignedTimes();
							hole.MakeSnapshot(HoleUpdateSource.ApplyRules);

							// The two flags are counted separately, so a hole can add to both
							// totals, or to neither even when ApplyRules returned true.
							if (successfulLoading) 
								successCount++;
							if (successfulInit)
								initCount++;

                            // Counts EBS init points still at EBS_UNDEF_TIME after the restore;
                            // for example, a hole with three EBS points of which one is undefined
                            // adds 1.
                            if (hole.HasSavedInitatorTimes)
                                unprogrammedEBSInitCount += (from x in hole.InitPoints where x.EBS where x.InitPt.ProgramTime == ISResource.EBS_UNDEF_TIME select x).Count<InitPointInfo>();
						}

						// Counts every drilled hole that was emptied, whether or not the rules
						// succeeded.
						holeCount++;

						// These steps run even when ApplyRules returned false, so an emptied hole
						// still gets its timing recalculated and its display refreshed.
						hole.UpdateGolddetsAfterEdit(true);
						hole.CalcInholeTiming();
						hole.Invalidate(SPInvalidationSet.INVLD_TIMING);
						hole.Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
						hole.InvalidateDisplay();
					}
				}
			}

			// Commit depends on holeCount, not successCount, so a pass where every rule
			// application failed still commits the emptied holes.
			if (holeCount > 0)
			{
				UndoManager.CommitTransaction();
				Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
				Invalidate(SPInvalidationSet.INVLD_TIMING);
				IsDirty = true;
			}
			else
				UndoManager.AbortTransaction();
		}

        /// <summary>
        /// Reruns the rules for initiation only, with false as the third argument. Holes with
        /// logged EBS data are skipped and not counted. There is no transaction, and undo is marked
        /// per hole only when provUndo is true.
        /// </summary>
        public override void ApplyInitRules(ItemSelection itemSelection, out int holeCount, out int successCount, out int unprogrammedEBSInitCount, bool provUndo)
        {
			holeCount = 0;
			successCount = 0;
			unprogrammedEBSInitCount = 0;
            IEnumerable<SPHole> holes = NodesOfType<SPHole>(itemSelection);

			foreach (SPHole hole in holes)
			{
				if (!hole.HasEBSLogged())
				{
					if (provUndo)
						UndoManager.MarkForEditUndo(hole);
					// Times are cleared before the rules run and are restored only inside the
					// success branch below.
					hole.ClearInitiatorTimes();
					bool s_loading, s_init;
                    if (LoadingRules.ApplyRules(hole.Loading, hole, false, true, out s_loading, out s_init))
					{
						hole.RestoreInitiatorTimes();
						hole.SetUnassignedTimes();
						hole.CalcInholeTiming();
                        hole.Invalidate(SPInvalidationSet.INVLD_TIMING);
                        hole.Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
                        hole.InvalidateDisplay();
						// save snapshot
						hole.MakeSnapshot(HoleUpdateSource.ApplyRules);
                        hole.UpdateGolddetsAfterEdit(provUndo);
                        // Counts every hole where ApplyRules returned true; s_loading and s_init
                        // are not consulted.
                        successCount++;
                        if (hole.HasSavedInitatorTimes)
                            unprogrammedEBSInitCount += (from x in hole.InitPoints where x.EBS where x.InitPt.ProgramTime == ISResource.EBS_UNDEF_TIME select x).Count<InitPointInfo>();
					}
					holeCount++;
				}
			}

            // Adds INVLD_LAYERS to the hole data and timing invalidation that ReapplyRules does.
            if (successCount > 0)
            {
                IsDirty = true;
                Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
                Invalidate(SPInvalidationSet.INVLD_TIMING);
                Invalidate(SPInvalidationSet.INVLD_LAYERS);
            }
	    }
		#region IBlast member
        /// <summary>
        /// Loads only holes that are empty, not manually edited and drilled, so existing loading is
        /// left alone and nothing is emptied first.
        /// </summary>
        public override void ApplyRules(ItemSelection itemSelection, out int holeCount, out int successLoading, out int successInitiating, out int unprogrammedEBSInitCount, bool provUndo )
        {
            holeCount = 0;
            successLoading = 0;
            successInitiating = 0;
            unprogrammedEBSInitCount = 0;
            IEnumerable<SPHole> holes = NodesOfType<SPHole>(itemSelection);

            foreach (SPHole hole in holes)
            {
                if (hole.Loading.IsEmpty && !hole.Loading.ManuallyEditted && !hole.NotDrilled)
                {
                    if (provUndo)
                        UndoManager.MarkForEditUndo(hole);
                    bool successfulLoading, successfulInit;
                    // The two out flags are counted separately below, so successLoading and
                    // successInitiating can differ for the same run.
                    if (LoadingRules.ApplyRules(hole.Loading, hole, true, true, out successfulLoading, out successfulInit))
                    {
                        hole.LoadingTemplate.EmptyHole(); // Save template before applying rules.
                        // check for valid loading
                        hole.CheckForValidLoadingElseClear(provUndo);
                        hole.UpdateGolddetsAfterEdit(provUndo);

                        // backfill
                        if (hole.UseBackfill)
                            hole.Loading.RemoveExcessBackfill(BlastContext.Context.SPDesignData.GetBackfillTolerance(hole.HoleType));

                        // restore initiation times
                        hole.RestoreInitiatorTimes();
                        hole.SetUnassignedTimes();
                        hole.CalcInholeTiming();
                        hole.Invalidate(SPInvalidationSet.INVLD_TIMING);
                        // Only timing is invalidated per hole here; hole data is invalidated for
                        // the whole blast after the loop.
                        hole.InvalidateDisplay();

                        // save snapshot
                        hole.MakeSnapshot(HoleUpdateSource.ApplyRules);

                        if (successfulLoading)
                            successLoading++;
                        if (successfulInit)
                            successInitiating++;
                        if (hole.HasSavedInitatorTimes)
                            unprogrammedEBSInitCount += (from x in hole.InitPoints where x.EBS where x.InitPt.ProgramTime == ISResource.EBS_UNDEF_TIME select x).Count<InitPointInfo>();
                    }
                }
                // Sits outside the filter, so holeCount is the number of SPHole nodes in the
                // selection, including ones that were skipped.
                holeCount++;
            }

            // Either counter being non-zero is enough, and quantities are invalidated as well as
            // hole data, timing and layers.
            if (successLoading + successInitiating > 0)
            {
                IsDirty = true;
                Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
                Invalidate(SPInvalidationSet.INVLD_TIMING);
                Invalidate(SPInvalidationSet.INVLD_LAYERS);
                Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
            }
        }

        #endregion

        /// <summary>
        /// Null input, or input holding no SPHole, returns with zero counts and no invalidation.
        /// Undrilled holes are neither processed nor counted, and holes with actual charging data
        /// are counted but not loaded. No snapshot or CalcInholeTiming is done here.
        /// </summary>
        public override void ApplyLoadingRules(IEnumerable<BaseHole> holes, out int holeCount, out int successCount, out int unprogrammedEBSInitCount, bool provUndo)
        {
            holeCount = 0;
            successCount = 0;
            unprogrammedEBSInitCount = 0;
            // OfType drops any BaseHole that is not an SPHole before counting or processing.
            var spHoles = holes != null ? holes.OfType<SPHole>() : null;
            if (spHoles != null && spHoles.Any())
            {
                foreach (SPHole hole in spHoles)
                {
                    if (!hole.NotDrilled)
                    {
                        if (!hole.HasActualChargingData(null))
                        {
                            bool successfulLoading, successfulInit;
                            // The undo mark is set before ApplyRules when provUndo is true;
                            // provUndo is also passed on to the calls below.
                            if (provUndo)
                                UndoManager.MarkForEditUndo(hole);
                            if (LoadingRules.ApplyRules(hole.Loading, hole, true, true, out successfulLoading, out successfulInit))
                            {
                                hole.LoadingTemplate.EmptyHole(); // Save template before applying rules.
                                                                  // check for valid loading
                                hole.CheckForValidLoadingElseClear(provUndo);

                                // backfill
                                if (hole.UseBackfill)
                                    hole.Loading.RemoveExcessBackfill(BlastContext.Context.SPDesignData.GetBackfillTolerance(hole.HoleType));

                                // restore initiation times
                                hole.RestoreInitiatorTimes();
                                hole.UpdateGolddetsAfterEdit(provUndo);
                                hole.SetUnassignedTimes();
                                hole.Invalidate(SPInvalidationSet.INVLD_TIMING);
                                hole.InvalidateDisplay();
                                successCount++;
                                if (hole.HasSavedInitatorTimes)
                                    unprogrammedEBSInitCount += (from x in hole.InitPoints where x.EBS where x.InitPt.ProgramTime == ISResource.EBS_UNDEF_TIME select x).Count<InitPointInfo>();
                            }
                        }
                        // Counts every drilled hole, including those left alone because they hold
                        // actual charging data.
                        holeCount++;
                    }
                }

                // Only timing and hole data are invalidated for the blast; layers and quantities
                // are not.
                if (successCount > 0)
                {
                    IsDirty = true;
                    Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
                    Invalidate(SPInvalidationSet.INVLD_TIMING);
                }
            }
        }

        /// <summary>
        /// Builds the timing list through the string overload with the same arguments, then returns
        /// its UTF-8 bytes in a new MemoryStream that the caller receives through aStream.
        /// </summary>
        public void WriteTimingLinkedList(out MemoryStream aStream, out int totalNodes, out int totalCharges, bool useScales, int aFormat, bool errorIfMissingAFiringEvent = true)
        {
            string timingList = WriteTimingLinkedList(out totalNodes, out totalCharges, useScales, aFormat, errorIfMissingAFiringEvent);
            aStream = new MemoryStream(Encoding.UTF8.GetBytes(timingList));
            aStream.Position = 0;
        }
    }
}
