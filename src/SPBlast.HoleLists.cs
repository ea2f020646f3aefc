/*
 * Provides the hole and entity lists of a blast, applies bulk hole edits as undoable transactions,
 * and checks whether a blast fits a vibration domain or template and stays within the vibration
 * server's limits. Node queries filter the shared `_Nodes` collection by type and by selection or
 * visibility. Each bulk edit marks holes for undo inside one `UndoManager` transaction,
 * recalculates in-hole timing, then invalidates the related data sets and sets the blast dirty.
 * The validation methods report only the first failure they meet, as a resource message in an out
 * string, and return true with an empty string when nothing fails.
 */
using Adapa.Utils.IO;
using Adapa.WinForms;
using C5;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.CommonDesign.Classes;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Properties;
using Galmevo.SPCommon.Vibration;
using Galmevo.SPReporting;
using Galmevo.Utils;
using static Galmevo.Utils.UndoOperation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Galmevo.SPCommon
{
	public partial class SPBlast : SPBaseBlast, ITieOwner, IBlastContext, IModuleAppSettings, IReportDataGenerator, ITimingCalculation, IHoleVisibilityOwner, Vibration.IMSWVibrationProvider
	{
		/// <summary>
		/// Returns a lazy query, so the filter runs again each time the result is enumerated.
		/// `Visible` keeps visible nodes and `Selected` keeps selected nodes; any other value
		/// returns every node of type T.
		/// </summary>
		public IEnumerable<T> NodesOfType<T>(ItemSelection itemSelection) where T : BaseNode
		{
			IEnumerable<T> nodes = from n in _Nodes.OfType<T>()
			select n;
			if (itemSelection != ItemSelection.Visible)
			{
				if (itemSelection == ItemSelection.Selected)
				{
					nodes = from n in nodes
					where n.Selected
					select n;
				}
			}
			else
			{
				nodes = from n in nodes
				where n.IsVisible()
				select n;
			}
			return nodes;
		}

		/// <summary>
		/// Same filtering as NodesOfType, but over all entities and not just nodes; values other
		/// than `Selected` and `Visible` return the full entity list.
		/// </summary>
		public IEnumerable<BaseEntity> EntitiesOfType(ItemSelection itemSelection)
		{
			if (itemSelection == ItemSelection.Selected)
			{
				return from n in Entities()
				where n.Selected
				select n;
			}

			if (itemSelection == ItemSelection.Visible)
			{
				return from n in Entities()
				where n.IsVisible()
				select n;
			}

			return Entities();
		}

		public void EmptyHoles(ItemSelection itemSelection, bool force)
		{
			// The query is lazy, so it is enumerated twice: once by the logging check and again by
			// the loop below.
			IEnumerable<BaseHole> holes = NodesOfType<BaseHole>(itemSelection);
			// If this check returns false, the method returns before any transaction opens, so
			// nothing is changed.
			if (!SPHole.ContinueAfterEBSLoggingCheck(holes))
			{
				return;
			}
			UndoManager.BeginTransaction(StrResources.stEmptyHoles);
			foreach (BaseHole hole in holes)
			{
				// Each hole is marked for a snapshot before it is emptied, and the user snapshot
				// is added after its timing is recalculated.
				hole.MarkForSnapshot();
				UndoManager.MarkForEditUndo(hole);
				hole.EmptyHole(recordCustIds: true, force);
				hole.CalcInholeTiming();
				hole.InvalidateDisplay();
				hole.AddUserSnapShot(StrResources.stEmptyHoles);
			}
			UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
			Invalidate(SPInvalidationSet.INVLD_TIMING);
			Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
			base.IsDirty = true;
		}

		public List<SPHole> GetHoleList(bool selectedOnly = false)
		{
			// Copies the result into a new list, so callers can change the list without touching
			// the blast's node collection.
			return NodesOfType<SPHole>(selectedOnly).ToList();
		}

		public List<SPHole> GetActiveHoleList(bool selectedOnly = false)
		{
			// Abandoned and not-drilled holes are left out.
			return (from x in NodesOfType<SPHole>(selectedOnly)
			where !x.IsAbandoned && !x.NotDrilled
			select x).ToList();
		}

		/// <summary>
		/// Holes come in layout order: rows of each baseline in baseline order, then rows with no
		/// baseline, then holes that belong to no row. For example, with one baseline of two rows,
		/// a free row and one loose hole, the loose hole comes last.
		/// </summary>
		public List<SPHole> GetOrderedHoleList()
		{
			List<SPHole> list = new List<SPHole>();
			foreach (SPBaseline baseline in _Baselines)
			{
				foreach (BaseRow row in baseline.Rows)
				{
					foreach (BaseNode hole in row.Holes)
					{
						if (hole is SPHole)
						{
							list.Add(hole as SPHole);
						}
					}
				}
			}
			foreach (SPRow row in _Rows)
			{
				// Rows that have a baseline were already listed in the baseline pass, so they are
				// skipped here to avoid duplicates.
				if (row.Baseline != null)
				{
					continue;
				}
				foreach (BaseNode hole in row.Holes)
				{
					if (hole is SPHole)
					{
						list.Add(hole as SPHole);
					}
				}
			}
			foreach (BaseNode node in _Nodes)
			{
				if (node is SPHole && node.Row == null)
				{
					list.Add(node as SPHole);
				}
			}
			return list;
		}

		public void ResetDesign(bool allHoles)
		{
			UndoManager.BeginTransaction(StrResources.stResetDesign);
			// Affects every hole when `allHoles` is true, otherwise only the selected holes.
			foreach (BaseNode node in _Nodes)
			{
				if (node is SPHole && (allHoles || node.Selected))
				{
					SPHole hole = node as SPHole;
					UndoManager.MarkForEditUndo(node);
					hole.ResetDesignTrack();
					hole.Invalidate(UndoOperationType.EDIT);
					hole.CalcInholeTiming();
				}
			}
			UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
			base.IsDirty = true;
		}

		public void ConcatenateHoles(bool allHoles)
		{
			UndoManager.BeginTransaction(StrResources.stUndoConcatenate);
			foreach (BaseNode node in _Nodes)
			{
				if (node is SPHole && (allHoles || node.Selected))
				{
					SPHole hole = node as SPHole;
					UndoManager.MarkForEditUndo(node);
					// Decks are joined on the hole's current loading, so in-hole timing is
					// recalculated straight after.
					hole.Loading.ConcatenateDecks(TransitionPressAdjust: true);
					hole.CalcInholeTiming();
				}
			}
			UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_HOLEDATA);
			Invalidate(SPInvalidationSet.INVLD_TIMING);
			base.IsDirty = true;
		}

		/// <summary>
		/// Linear scan that returns the first hole with a matching Guid, or null when none matches.
		/// </summary>
		public SPHole FindHoleByGUID(Guid guid)
		{
			foreach (SPHole item in _Nodes.OfType<SPHole>())
			{
				if (item.Guid.Equals(guid))
				{
					return item;
				}
			}
			return null;
		}

		public SPMonitorPointClass FindMonitorPtByGUID(Guid guid)
		{
			foreach (SPMonitorPointClass monitorPoint in _MonitorPoints)
			{
				if (monitorPoint.GUID == guid)
				{
					return monitorPoint;
				}
			}
			return null;
		}

		/// <summary>
		/// Edits the loading of one hole through a dialog, then copies the result to every other
		/// chosen hole. When any chosen hole has logged EBS detonators, only a single-hole edit is
		/// allowed and a multi-hole edit is refused.
		/// </summary>
		public void EditLoading(bool all)
		{
			bool hasLoggedDets = false;
			List<BaseEntity> list = new List<BaseEntity>();
			foreach (BaseNode node in _Nodes)
			{
				if (node is SPHole && (all || node.Selected))
				{
					list.Add(node);
					hasLoggedDets |= (node as SPHole).HasEBSLogged();
				}
			}
			if (list.Count == 0)
			{
				return;
			}
			if (hasLoggedDets && list.Count > 1)
			{
				XtraMessageBox.Show(AppUtils.MainForm, StrResources.stCantEditLoggedDets, StrResources.stError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			UndoManager.BeginTransaction(StrResources.stUndoAddLoading);
			SPHole firstHole = (SPHole)list[0];
			firstHole.MarkForSnapshot();
			UndoManager.MarkForEditUndo(firstHole);
			// Option bits for the dialog; the feature flags OR in more bits. 0x182 already
			// contains the 0x100 bit.
			int options = 96;
			if (SPFeatures.AdvLoadingRules)
			{
				options |= 0x100;
			}
			if (SPFeatures.UseHorizons)
			{
				options |= 0x182;
			}
			// If the dialog is cancelled, the open transaction is aborted, so the first hole's
			// undo marks are dropped as well.
			if (!frmEditExplLoadingDlg.Execute(AppUtils.MainForm, firstHole, options))
			{
				UndoManager.AbortTransaction();
				return;
			}
			firstHole.Invalidate(UndoOperationType.EDIT);
			firstHole.AddUserSnapShot(StrResources.stUndoAddLoading);
			// Starts at 1 because list[0] is the hole that was edited in the dialog and serves as
			// the template.
			for (int i = 1; i < list.Count; i++)
			{
				SPHole hole = (SPHole)list[i];
				UndoManager.MarkForEditUndo(hole);
				// Initiator times are saved before the template is assigned and restored
				// afterwards, so the template copy does not overwrite them; times that are still
				// unassigned are then filled.
				hole.SaveInitiatorTimes();
				hole.MarkForSnapshot();
				hole.Loading.AssignTemplate(firstHole.Loading, hole, 0.001);
				hole.AddUserSnapShot(StrResources.stUndoAddLoading);
				hole.Loading.SetManualLoading();
				hole.LoadingTemplate = hole.Loading;
				hole.RestoreInitiatorTimes();
				hole.SetUnassignedTimes();
				hole.Invalidate(UndoOperationType.EDIT);
			}
			UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
			RefreshViews(refreshViewTimings: false);
			VerifyLoading();
		}

		/// <summary>
		/// Centre of the bounding box that holds all hole collars, not the mean of their positions.
		/// </summary>
		public EVLibrary.T3DVector BlastCentre()
		{
			T3DRectPrism tRect = new T3DRectPrism();
			foreach (SPHole hole in GetHoleList())
			{
				tRect.Include(hole.Coords);
			}
			return tRect.Centre();
		}

		/// <summary>
		/// Replaces everything on layers 28 and 29 with the domain's boundary polygon and one
		/// monitor point per point of interest. The boundary and points are undoable; the template
		/// Guid is written to the header after the commit.
		/// </summary>
		public void AddVibrationDomain(SPAvmDomain domain)
		{
			UndoManager.BeginTransaction(StrResources.stBlisAddDomain);
			ILayer boundaryLayer = base.LayerManager.LayerByID(28);
			boundaryLayer.DeleteEntities(all: true, dispOnly: false);
			ILayer monitorLayer = base.LayerManager.LayerByID(29);
			monitorLayer.DeleteEntities(all: true, dispOnly: false);
			VibrationBoundaryPoly vibrationBoundaryPoly = new VibrationBoundaryPoly(PolylineClassType.POLY, boundaryLayer);
			vibrationBoundaryPoly.CoordsList.AddRange(domain.Polygon);
			AddEntity(vibrationBoundaryPoly);
			UndoManager.MarkForAddUndo(vibrationBoundaryPoly);
			foreach (SPVibPointOfInterest poi in domain.POIData)
			{
				SPMonitorPointClass monitorPoint = new SPMonitorPointClass(new T3DVector(poi.Coords), monitorLayer);
				poi.SetMonitorPtData(monitorPoint);
				AddEntity(monitorPoint);
				UndoManager.MarkForAddUndo(monitorPoint);
			}
			UndoManager.CommitTransaction();
			base.BlastHeader.VibTemplateGuid = new Guid(domain.GlobalID);
			vibrationBoundaryPoly.InvalidateDisplay();
			RefreshViews(refreshViewTimings: false);
		}

		/// <summary>
		/// Same layer rebuild as the other overload, but it also stores the domain in `_AvmDomain`,
		/// which CheckAvmValidity reads later.
		/// </summary>
		public void AddVibrationDomain(AvmDomain domain)
		{
			UndoManager.BeginTransaction(StrResources.stBlisAddDomain);
			_AvmDomain = domain;
			ILayer boundaryLayer = base.LayerManager.LayerByID(28);
			boundaryLayer.DeleteEntities(all: true, dispOnly: false);
			ILayer monitorLayer = base.LayerManager.LayerByID(29);
			monitorLayer.DeleteEntities(all: true, dispOnly: false);
			VibrationBoundaryPoly vibrationBoundaryPoly = new VibrationBoundaryPoly(PolylineClassType.POLY, boundaryLayer);
			vibrationBoundaryPoly.CoordsList.AddRange(domain.Boundary);
			AddEntity(vibrationBoundaryPoly);
			UndoManager.MarkForAddUndo(vibrationBoundaryPoly);
			foreach (AvmModellingLocation modellingLocation in domain.ModellingLocations)
			{
				SPMonitorPointClass monitorPoint = new SPMonitorPointClass(new T3DVector(modellingLocation.Coordinates), monitorLayer);
				monitorPoint.SetFromAvmModellingLocation(modellingLocation);
				AddEntity(monitorPoint);
				UndoManager.MarkForAddUndo(monitorPoint);
			}
			UndoManager.CommitTransaction();
			// The settings object is created on first use, so the domain ID always has a place to
			// go.
			if (base.BlastHeader.CosmosSettings == null)
			{
				base.BlastHeader.CosmosSettings = new BlastCosmosSettings();
			}
			base.BlastHeader.CosmosSettings.AvmDomainID = domain.Id;
			vibrationBoundaryPoly.InvalidateDisplay();
			RefreshViews(refreshViewTimings: false);
		}

		/// <summary>
		/// Fails when no domain is stored, when any collar is above the upper elevation limit, when
		/// any toe is below the lower limit, or when any collar falls outside the boundary in plan.
		/// The checks run in that order over all holes.
		/// </summary>
		public bool CheckAvmValidity(out string error)
		{
			if (_AvmDomain == null)
			{
				error = StrResources.stBlastIqAvmNoDomainSelected;
				return false;
			}
			if (_Nodes.OfType<SPHole>().Any((SPHole x) => x.Coords.Z > _AvmDomain.ElevLimitMax))
			{
				error = StrResources.stBlastIqAvmCollarAboveMaxElevation;
				return false;
			}
			if (_Nodes.OfType<SPHole>().Any((SPHole x) => x.ToePt.Z < _AvmDomain.ElevLimitMin))
			{
				error = StrResources.stBlastIqAvmToeBelowMinElevation;
				return false;
			}
			if (_Nodes.OfType<SPHole>().Any((SPHole x) => !EVGeometricAlgor.Is2DPtInside(_AvmDomain.Boundary, x.Coords)))
			{
				error = StrResources.stBlastIqAvmPointOutsideDomain;
				return false;
			}
			error = "";
			return true;
		}

		public bool CheckBlastTemplate(SPAvmDomain domain, out string errorMsg)
		{
			return CheckBlastTemplate(domain.ElevLimitMin, domain.ElevLimitMax, domain.Polygon, out errorMsg);
		}

		public bool CheckBlastTemplate(SPVibrationTemplate template, out string errorMsg)
		{
			return CheckBlastTemplate(template.MinElevation, template.MaxElevation, template.Bounds, out errorMsg);
		}

		/// <summary>
		/// Both collar and toe are tested against both limits, while only the collar is tested
		/// against the boundary. Example: with a maximum of 100, a hole with collar 99 and toe 101
		/// fails with message 9, which names the hole and shows "100.0".
		/// </summary>
		public bool CheckBlastTemplate(double minElevation, double maxElevation, List<T3DVector> bounds, out string errorMsg)
		{
			foreach (BaseNode node in _Nodes)
			{
				if (!(node is SPHole))
				{
					continue;
				}
				SPHole hole = node as SPHole;
				if (hole.Coords.Z > maxElevation || hole.ToePt.Z > maxElevation)
				{
					errorMsg = string.Format(StrResources.stVibComplexity9, hole.HoleID, maxElevation.ToString("f1"));
					return false;
				}
				if (hole.Coords.Z < minElevation || hole.ToePt.Z < minElevation)
				{
					errorMsg = string.Format(StrResources.stVibComplexity10, hole.HoleID, minElevation.ToString("f1"));
					return false;
				}
				if (!EVGeometricAlgor.Is2DPtInside(bounds, hole.Coords))
				{
					errorMsg = string.Format(StrResources.stVibComplexity11, hole.HoleID);
					return false;
				}
			}
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// A monitor station is required only when `needsMonStation` is set; the surface checks run
		/// before the in-hole checks, and the first error stops the run.
		/// </summary>
		public bool CheckBlastComplexity(bool needsMonStation, out string errorMsg, DesignStateType? designState = null)
		{
			if (needsMonStation && _MonitorPoints.Count == 0)
			{
				errorMsg = StrResources.stVibComplexity1;
				return false;
			}
			if (!CheckBlastComplexitySurface(out errorMsg))
			{
				return false;
			}
			return CheckBlastComplexityInhole(out errorMsg, designState);
		}

		/// <summary>
		/// Holes that are not drilled are skipped. An empty blast passes this check.
		/// </summary>
		public bool CheckBlastComplexityInhole(out string errorMsg, DesignStateType? designState = null)
		{
			bool hasEBS = false;
			bool hasNonEBS = false;
			foreach (SPHole hole in from x in _Nodes.OfType<SPHole>()
			where !x.NotDrilled
			select x)
			{
				HoleLoading holeLoading;
				ChargeInfo[] charges;
				// Without a design state the hole's current loading and charges are used; with
				// one, the charges are recalculated from that state's loading.
				if (!designState.HasValue)
				{
					holeLoading = hole.Loading;
					charges = hole.Charges;
				}
				else
				{
					holeLoading = hole.GetDesignStateLoading(designState.Value);
					// The hole's timing values are copied into locals so that the by-ref
					// recalculation leaves the hole itself unchanged.
					double meanTime = hole.MeanTime;
					double nominalTime = hole.NominalTime;
					double variance = hole.Variance;
					InitPointInfo[] sectionInitInfo;
					double firstInitTime;
					double lastInitTime;
					double ebsDelayTime;
					double maxInholeDelay;
					int count;
					BaseHole.CalcInholeTiming(holeLoading, hole.HasIntercepts(), hole.HorizonProgramState, ref meanTime, ref nominalTime, ref variance, out charges, out sectionInitInfo, out firstInitTime, out lastInitTime, out ebsDelayTime, out maxInholeDelay, out count);
				}
				if (charges.Length > SPVibServerMgr.MAX_DECKS)
				{
					errorMsg = string.Format(StrResources.stVibComplexity4, hole.HoleID, SPVibServerMgr.MAX_DECKS);
					return false;
				}
				// Tracks whether EBS and non-EBS holes both exist; the mix is rejected only after
				// the loop, once every hole has been seen.
				if (designState.HasValue ? holeLoading.ContainsEBS() : hole.ContainsEBS())
				{
					hasEBS = true;
				}
				else
				{
					hasNonEBS = true;
				}
				// Fails when the hole has no firing event at all, or when a hole that is neither
				// abandoned nor undrilled has no in-hole firing event.
				if ((designState.HasValue ? (!hole.HasFiringEvent(designState.Value)) : (!hole.HasFiringEvent())) || (!hole.IsAbandoned && !hole.NotDrilled && (designState.HasValue ? (!hole.HasInHoleFiringEvent(designState.Value)) : (!hole.HasInHoleFiringEvent()))))
				{
					errorMsg = StrResources.stVibComplexity5;
					return false;
				}
				// An explosive deck lighter than 0.001 counts as having no weight and fails the
				// check.
				if ((from x in holeLoading.Decks
				where !x.IsNonExplosive && x.Weight < 0.001
				select x).Any())
				{
					errorMsg = string.Format(StrResources.stVibComplexity12, hole.HoleID);
					return false;
				}
				if (!designState.HasValue ? hole.HasAnyNonFiringCharges() : hole.HasAnyNonFiringCharges(charges))
				{
					errorMsg = string.Format(StrResources.stVibComplexity13, hole.HoleID);
					return false;
				}
			}
			if (hasEBS && hasNonEBS)
			{
				errorMsg = StrResources.stVibComplexity6;
				return false;
			}
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// Counts every node, not only holes, against the hole limit; an empty node list is also
		/// rejected.
		/// </summary>
		public bool CheckBlastComplexitySurface(out string errorMsg)
		{
			if (_Nodes.Count > SPVibServerMgr.MAX_NUM_HOLES)
			{
				errorMsg = string.Format(StrResources.stVibComplexity2, SPVibServerMgr.MAX_NUM_HOLES);
				return false;
			}
			if (_Nodes.Count == 0)
			{
				errorMsg = StrResources.stVibComplexity8;
				return false;
			}
			bool hasSLTies = false;
			bool hasOtherTies = false;
			foreach (BaseNode node in _Nodes)
			{
				if (node.ForwardTies.Count > SPVibServerMgr.MAX_LINK_PERHOLE)
				{
					// For a node that is not a hole, the cast gives null and the hole ID in the
					// message is left blank.
					errorMsg = string.Format(StrResources.stVibComplexity3, (node as BaseHole)?.HoleID, SPVibServerMgr.MAX_LINK_PERHOLE);
					return false;
				}
				foreach (SPTie tie in node.ForwardTies.OfType<SPTie>())
				{
					// Ties to another surface or to a shot grid are left out of the tie-type mix
					// check.
					if (tie.Selector.ItemType != SelectorType.OTHER_SURFACE && tie.Selector.ItemType != SelectorType.SHOTGRID)
					{
						if (tie.Selector.ItemType == SelectorType.SL_TIE)
                        {
							hasSLTies = true;
                        }
						else
                        {
							hasOtherTies = true;
						}
					}
				}
				// A node that is not a hole must either tie to another surface or shot grid, or
				// have a firing event of its own.
				if (!(node is BaseHole))
				{
					bool hasOtherSurfaceTie = node.ForwardTies.OfType<SPTie>().Any((SPTie x) => x.Selector.ItemType == SelectorType.OTHER_SURFACE || x.Selector.ItemType == SelectorType.SHOTGRID);
					if (!hasOtherSurfaceTie && !node.HasFiringEvent())
					{
						errorMsg = StrResources.stVibComplexity14;
						return false;
					}
				}
			}
			// SL ties mixed with other tie types give the same message as the EBS/non-EBS mix.
			if (hasSLTies && hasOtherTies)
			{
				errorMsg = StrResources.stVibComplexity6;
				return false;
			}
			if (_Leadins.OfType<SPLeadin>().Count() > SPVibServerMgr.MAX_LEADINS)
			{
				errorMsg = string.Format(StrResources.stVibComplexity7, SPVibServerMgr.MAX_LEADINS);
				return false;
			}
			errorMsg = "";
			return true;
		}

		/// <summary>
		/// Raises the default blaster model to match the highest EBS lead-in ID, and never lowers
		/// it. On Unitronic it goes straight to mid energy above 12 and high energy above 16.
		/// </summary>
		public void UpLiftEBSBlaster()
		{
			int lastEBSLeadinID = GetLastEBSLeadinID();
			if (SPDefaultValues.IsUnitronic())
			{
				if (lastEBSLeadinID > 16)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.HIGH_ENERGY;
				}
				else if (lastEBSLeadinID > 12)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.MID_ENERGY;
				}
			}
			else
			{
				// The steps are applied one after another, so one call can climb several levels.
				// Example: SURFACE with ID 14 becomes ENHANCED (over 2), then QUANTUM (over 8),
				// then MID_ENERGY (over 12), and stays there because 14 is not over 16.
				if (SPDefaultValues.EBSBlasterModel == CDDefinitions.EBSBlasterType.SURFACE && lastEBSLeadinID > 2)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.ENHANCED;
				}
				if (SPDefaultValues.EBSBlasterModel == CDDefinitions.EBSBlasterType.ENHANCED && lastEBSLeadinID > 8)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.QUANTUM;
				}
				if (SPDefaultValues.EBSBlasterModel == CDDefinitions.EBSBlasterType.QUANTUM && lastEBSLeadinID > 12)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.MID_ENERGY;
				}
				if (SPDefaultValues.EBSBlasterModel == CDDefinitions.EBSBlasterType.MID_ENERGY && lastEBSLeadinID > 16)
				{
					SPDefaultValues.EBSBlasterModel = CDDefinitions.EBSBlasterType.HIGH_ENERGY;
				}
			}
		}

		/// <summary>
		/// Returns how many section entities exist now, so a blast with no sections gives 0 and one
		/// with three gives 3.
		/// </summary>
		public int NextSectionNumber()
		{
			return Entities().OfType<SPSectionClass>().Count();
		}

		/// <summary>
		/// The other blast's selectors and resources are merged first, then the base merge runs;
		/// mergeOwner is cast to SPBlast with `as`.
		/// </summary>
		public override void Merge(BaseEntityOwner mergeOwner)
		{
			_RMSelectorMgr.MergeSelectorsAndResources((mergeOwner as SPBlast)._RMSelectorMgr);
			base.Merge(mergeOwner);
		}
	}
}
