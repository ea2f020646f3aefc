// Galmevo.SPCommon: SPBaseBlast piece: the node, tie and lead-in lists, the design settings a blast holds, and the members its blasts override.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using C5;
using DevExpress.XtraPrinting;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.IREDES;
using Galmevo.RMLibrary;
using Adapa.Utils.IO;

namespace Galmevo.SPCommon
{
	public abstract partial class SPBaseBlast
	{
		#region Fields

		protected HashedArrayList<BaseNode> _Nodes = new HashedArrayList<BaseNode>();
		protected HashedArrayList<BaseTie> _Ties = new HashedArrayList<BaseTie>();
		protected HashedArrayList<BaseLeadin> _Leadins = new HashedArrayList<BaseLeadin>();
		protected RMSelectorMgr _RMSelectorMgr = new RMSelectorMgr();
		protected RMPickListMgr _PickListMgr;
		protected DesignData _DesignData = new DesignData();
		protected DefaultValues _Defaults = new DefaultValues();
		protected UIDefaultValues _UIDefaults = new UIDefaultValues();
		protected BlastHeader _BlastHeader = new BlastHeader();
		protected FileHeader _FileHeader = new FileHeader();
		protected SPHoleVisibility _HoleVisibilityMgr = new SPHoleVisibility();
		protected int _HorizonCalculationMask = CDDefinitions.ALL_HORIZONS_MASK;

		#endregion

		#region Properties

		/// <summary>Holes and connection points, in firing-list order.</summary>
		public HashedArrayList<BaseNode> Nodes => _Nodes;

		public HashedArrayList<BaseLeadin> Leadins => _Leadins;

		/// <summary>The products and selectors of the blast.</summary>
		public RMResourceMgr Resources => _RMSelectorMgr;

		public RMPickListMgr PickLists => _PickListMgr ?? (_PickListMgr = new RMPickListMgr(_RMSelectorMgr));

		public DesignData SPDesignData => _DesignData;

		public DesignData BaseDesignData => _DesignData;

		public DefaultValues SPDefaultValues => _Defaults;

		public UIDefaultValues UIDefaults => _UIDefaults;

		public LoadingRules LoadingRules => _DesignData.LoadingRules;

		public BlastHeader BlastHeader => _BlastHeader;

		public FileHeader FileHeader => _FileHeader;

		public SPHoleVisibility HoleVisibilityMgr => _HoleVisibilityMgr;

		/// <summary>Bit mask of the horizons (bit n-1 for horizon n) the calculations and views take in.</summary>
		public int HorizonCalculationMask
		{
			get { return _HorizonCalculationMask; }
			set { _HorizonCalculationMask = value; }
		}

		/// <summary>The names of the hole types, indexed by hole type.</summary>
		public string[] HoleTypeNames => _DesignData.HoleDefaults.Select(x => x.Name).ToArray();

		/// <summary>Average drill diameter (mm) of the blast; the base takes the holes' mean, 0 without holes.</summary>
		public virtual double AverageDiameter
		{
			get
			{
				List<BaseHole> holes = Holes().ToList();
				return holes.Count == 0 ? 0.0 : holes.Average(x => x.Diameter);
			}
		}

		#endregion

		#region Nodes and holes

		public IEnumerable<BaseHole> Holes()
		{
			return _Nodes.OfType<BaseHole>();
		}

		public IEnumerable<BaseHole> HolesOfSelection(ItemSelection itemSelection)
		{
			switch (itemSelection)
			{
				case ItemSelection.Selected:
					return Holes().Where(x => x.Selected);
				case ItemSelection.Visible:
					return Holes().Where(x => x.IsVisible());
				default:
					return Holes();
			}
		}

		/// <summary>The first hole with the ID (case sensitive), or null.</summary>
		public BaseHole FindHoleByID(string holeID)
		{
			return Holes().FirstOrDefault(x => x.HoleID == holeID);
		}

		/// <summary>Box around the hole collars and toes (empty without holes).</summary>
		public T3DRectPrism BlastExtents()
		{
			T3DRectPrism rect = new T3DRectPrism();
			foreach (BaseHole hole in Holes())
			{
				rect.Include(hole.Coords);
				rect.Include(hole.ToePt);
			}
			return rect;
		}

		/// <summary>Total length of the drilled holes (not abandoned, not "not drilled").</summary>
		public double DrilledLength()
		{
			return Holes().OfType<SPHole>().Where(x => !x.NotDrilled && !x.IsAbandoned).Sum(x => x.Length);
		}

		public void DeselectRange(IEnumerable<BaseEntity> entities)
		{
			foreach (BaseEntity entity in entities.ToList())
				entity.Selected = false;
		}

		/// <summary>Deletes the selected entities (with their ties and lead-ins) as part of the open undo step.</summary>
		public virtual void Delete(bool withUndo)
		{
			List<BaseEntity> selected = Selected().ToList();
			foreach (BaseEntity entity in selected)
				if (Contains(entity))
					entity.Delete(withUndo, true);
			if (selected.Count > 0)
			{
				Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
				Invalidate(SPInvalidationSet.INVLD_MARKOUT);
				IsDirty = true;
			}
		}

		/// <summary>The face surface changed: the distances measured against it are recomputed.</summary>
		public void InvalidateFaceSurface()
		{
			Invalidate(SPInvalidationSet.INVLD_PROFILEDIST_CALC);
			Invalidate(SPInvalidationSet.INVLD_PROFILE);
		}

		/// <summary>Sorts every hole into a category of the check (the hole's HoleException) and redraws them.</summary>
		public virtual void SetHoleExceptions(SPHoleException exceptionType, int selectedDeck, int submode)
		{
			foreach (BaseHole hole in Holes())
			{
				hole.SetHoleException((int)exceptionType, submode);
				hole.InvalidateDisplay();
			}
		}

		/// <summary>Number of visible holes in each exception category of the last check (category 0 first).</summary>
		public List<HoleExceptionCount> HoleExceptionHoleCount
		{
			get
			{
				return Holes().Where(x => x.IsVisible()).GroupBy(x => x.HoleException).OrderBy(x => x.Key)
					.Select(x => new HoleExceptionCount(x.Key.ToString(), x.Count())).ToList();
			}
		}

		#endregion

		#region Overridden by the blasts

		protected abstract BaseHole MakeHoleAtPoint(T3DVector p, object holeData);

		public abstract BaseHole CreateHole(T3DVector p, IHoleDesignData holeData);

		public abstract bool GetHoleDesignData(out IHoleDesignData holeDataObject, bool useRules);

		public abstract int ConvertToHole();

		public abstract SPHarness NewHarness();

		public abstract void ReadFile(bool attach, bool checkForOldVersions = false);

		public abstract void AfterLoading(bool attach);

		protected abstract bool DataFileSave(DataFileMgr mgr, bool recovery);

		public abstract void ApplyRules(ItemSelection itemSelection, out int holeCount, out int successLoading, out int successInitiating, out int unprogrammedEBSInitCount, bool provUndo);

		public abstract void ApplyInitRules(ItemSelection itemSelection, out int holeCount, out int successCount, out int unprogrammedEBSInitCount, bool provUndo);

		public abstract void ApplyLoadingRules(IEnumerable<BaseHole> holes, out int holeCount, out int successCount, out int unprogrammedEBSInitCount, bool provUndo);

		/// <summary>Prints the entities of the visible layers.</summary>
		public virtual void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			foreach (BaseEntity entity in Entities().Where(x => x.Layer == null || x.Layer.Visible))
				entity.PrintRender(gr, rect, viewport, screenPrint);
		}

		public virtual BaseScalePrintManager GetPrintManager(PrintingSystem ps, IScalePrint dataOwner, IScalePrintViewport viewport, AfterBrickPaint afterBrickPaint, string reportTitle)
		{
			return new BaseScalePrintManager(ps, dataOwner, viewport, afterBrickPaint, reportTitle);
		}

		/// <summary>The hole as an IREDES drill-plan hole, collar and toe in the asked order.</summary>
		public abstract DRHoleType HoleToIredesHole(BaseHole aHole, DocumentVersion version, ExportCoordinateSystem exportCoordinateSystem = ExportCoordinateSystem.YXZ);

		#endregion
	}
}
