// Galmevo.EVLibrary: the owner of a set of entities (layers, selection, undo, invalidation, calculations, views).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Adapa.WinForms;
using Galmevo.Utils;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// What an entity needs from whatever it is added to.
	/// </summary>
	public interface IEntityOwner
	{
		BaseLayerManager LayerManager { get; }
		UndoManager UndoManager { get; }
		void AddEntity(BaseEntity entity, bool silent = false);
		/// <summary>The view objects a view draws for this owner.</summary>
		IEnumerable<EVBaseViewObject> ViewObjects(IDataView view);
	}

	/// <summary>
	/// Holds entities on layers, the selection, the undo manager, the calculations that follow
	/// invalidations and the views that show the entities.
	/// </summary>
	[XSerializable()]
	public class BaseEntityOwner : IEntityOwner, INotifyObserver
	{
		public static int MAIN_LAYER_GROUP = 1;
		public static int LAYER_FIXED_DATA = 1;
		public static int LAYER_MOVABLE_DATA = 2;

		BaseLayerManager _LayerManager;
		UndoManager _UndoManager;
		List<BaseEntity> _SurveyEntities = new List<BaseEntity>();
		List<BaseCalculation> _Calculations = new List<BaseCalculation>();
		List<IDataView> _Views = new List<IDataView>();
		SPInvalidationSet _Invalid = new SPInvalidationSet();
		List<string> _Problems = new List<string>();
		bool _IsDirty;
		bool _Calculating;

		public BaseEntityOwner()
		{
			_LayerManager = new BaseLayerManager(this);
			_UndoManager = new UndoManager();
			MakeDefaultLayers();
		}

		#region Properties

		public BaseLayerManager LayerManager
		{
			get { return _LayerManager; }
		}

		public UndoManager UndoManager
		{
			get { return _UndoManager; }
		}

		/// <summary>Entities with no typed list of their own (lines, points, text...).</summary>
		public List<BaseEntity> SurveyEntities
		{
			get { return _SurveyEntities; }
		}

		/// <summary>True when the data changed since it was last saved.</summary>
		public bool IsDirty
		{
			get { return _IsDirty; }
			set { _IsDirty = value; }
		}

		/// <summary>The surfaces manager of the owner; plain owners have none.</summary>
		public virtual ISurfaceMgr SurfaceMgr
		{
			get { return null; }
		}

		/// <summary>Problems the last calculation pass reported.</summary>
		public List<string> CalculationProblems
		{
			get { return _Problems; }
		}

		#endregion

		#region Layers and entities

		/// <summary>Makes the owner's groups and layers; the base makes one group with one layer.</summary>
		protected virtual void MakeDefaultLayers()
		{
			_LayerManager.EnsureGroupExists(MAIN_LAYER_GROUP, "Main");
			_LayerManager.DefaultLayer = _LayerManager.EnsureLayerExists(MAIN_LAYER_GROUP, LAYER_FIXED_DATA, "Default", System.Drawing.Color.Black);
		}

		public virtual int GetCount()
		{
			return _SurveyEntities.Count;
		}

		/// <summary>
		/// Links the entity to this owner and puts it on the default layer if it has none. Derived
		/// owners file the entity in their own lists after calling this.
		/// </summary>
		public virtual void AddEntity(BaseEntity entity, bool silent = false)
		{
			entity.Owner = this;
			if (entity.Layer == null)
				entity.Layer = _LayerManager.DefaultLayer;
			_IsDirty = true;
			if (!silent)
				entity.InvalidateDisplay();
		}

		/// <summary>Drops the entity's selection; derived owners take it out of their lists.</summary>
		public virtual void RemoveEntity(BaseEntity entity, bool massive)
		{
			entity.Selected = false;
			_IsDirty = true;
		}

		public virtual IEnumerable<BaseEntity> Entities()
		{
			return _SurveyEntities;
		}

		public virtual bool Contains(BaseEntity entity)
		{
			return _SurveyEntities.Contains(entity);
		}

		/// <summary>
		/// Brings copies of another owner's entities (and the layers they use) into this one.
		/// </summary>
		public virtual void Merge(BaseEntityOwner mergeOwner)
		{
			_LayerManager.MergeLayers(mergeOwner.LayerManager);
			_UndoManager.BeginTransaction("Merge");
			var copies = new List<BaseEntity>();
			foreach (BaseEntity entity in mergeOwner.Entities().ToList())
			{
				BaseEntity copy = (BaseEntity)entity.Clone();
				ILayer layer = entity.Layer == null ? null : _LayerManager.LayerByID(entity.Layer.ID);
				copy.Layer = layer ?? _LayerManager.DefaultLayer;
				AddEntity(copy, true);
				copy.Selected = false;
				_UndoManager.MarkForAddUndo(copy);
				copies.Add(copy);
			}
			// As after reading a file, copies that refer to others (ties, lead-ins) find theirs here by Guid.
			foreach (BaseEntity copy in copies)
				copy.AfterLoad();
			_UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_ALL);
		}

		/// <summary>Checks the owner's data; derived owners add their own checks.</summary>
		public virtual bool Verify(List<string> messages)
		{
			bool ok = true;
			foreach (BaseEntity e in _SurveyEntities)
				if (e.Layer != null && !_LayerManager.LayerValid(e.Layer))
				{
					messages.Add(string.Format("{0} is on a layer that does not exist", e.GetID()));
					ok = false;
				}
			return ok;
		}

		#endregion

		#region Selection

		public IEnumerable<BaseEntity> Selected()
		{
			return Entities().Where(e => e.Selected).ToList();
		}

		public int SelectionCount
		{
			get { return Entities().Count(e => e.Selected); }
		}

		/// <summary>
		/// Selects the entity (clearing the old selection first when asked). Entities on frozen or
		/// hidden layers cannot be selected.
		/// </summary>
		public virtual bool Select(BaseEntity entity, bool clearPreviousSelection = true, bool? redraw = null)
		{
			if (clearPreviousSelection)
				foreach (BaseEntity e in Selected())
					e.Selected = false;
			bool ok = entity != null && (entity.Layer == null || (!entity.Layer.Frozen && entity.Layer.Visible));
			if (ok)
				entity.Selected = true;
			if (redraw ?? true)
				RefreshViews(false);
			return ok;
		}

		public virtual void SelectNone(bool? redraw = null)
		{
			foreach (BaseEntity e in Selected())
				e.Selected = false;
			if (redraw ?? false)
				RefreshViews(false);
		}

		#endregion

		#region Invalidation and calculations

		public void AttachCalculation(BaseCalculation calc)
		{
			if (calc == null || _Calculations.Contains(calc))
				return;
			calc.Owner = this;
			_Calculations.Add(calc);
		}

		public void DetachCalculation(BaseCalculation calc)
		{
			_Calculations.Remove(calc);
		}

		/// <summary>Marks data as out of date; the calculations catch up on the next refresh.</summary>
		public virtual void Invalidate(int invalidation)
		{
			_Invalid.Add(invalidation);
		}

		/// <summary>
		/// Runs the attached calculations for everything invalidated since the last pass. A
		/// calculation may invalidate more; the pass repeats (a few times at most) until nothing is
		/// left.
		/// </summary>
		public void UpdateCalculations()
		{
			if (_Calculating)
				return;
			_Calculating = true;
			try
			{
				_Problems.Clear();
				for (int pass = 0; pass < 5 && !_Invalid.IsEmpty; pass++)
				{
					SPInvalidationSet mask = _Invalid;
					_Invalid = new SPInvalidationSet();
					foreach (BaseCalculation calc in _Calculations.ToList())
						if (calc.Enabled)
							calc.Update(mask, _Problems);
				}
			}
			finally
			{
				_Calculating = false;
			}
		}

		/// <summary>Brings the calculations up to date and redraws every attached view.</summary>
		public virtual void RefreshViews(bool refreshViewTimings = false)
		{
			UpdateCalculations();
			InvalidateViews();
		}

		/// <summary>Asks every attached view to redraw (the calculations are left as they are).</summary>
		public void InvalidateViews()
		{
			foreach (IDataView view in _Views.ToList())
				view.InvalidateView();
		}

		#endregion

		#region Views

		public void AttachView(IDataView view)
		{
			if (!_Views.Contains(view))
				_Views.Add(view);
			if (view is EVOpenGLControl)
				(view as EVOpenGLControl).DataOwner = this;
		}

		public void ReleaseView(IDataView view)
		{
			_Views.Remove(view);
			if (view is EVOpenGLControl && (view as EVOpenGLControl).DataOwner == this)
				(view as EVOpenGLControl).DataOwner = null;
		}

		public IEnumerable<IDataView> Views
		{
			get { return _Views; }
		}

		/// <summary>The view objects that draw the entities of the visible layers in the view.</summary>
		public virtual IEnumerable<EVBaseViewObject> ViewObjects(IDataView view)
		{
			foreach (BaseEntity e in _LayerManager.EnumerateVisibleEntities())
			{
				EVBaseViewObject vo = e.GetViewObject(view) as EVBaseViewObject;
				if (vo != null)
					yield return vo;
			}
		}

		#endregion

		#region Notifications and serialisation

		public virtual void Notification(NotificationMessage anObject)
		{
		}

		/// <summary>Which assemblies the XML reader may take classes from.</summary>
		public virtual bool CheckAssemblyForLoad(System.Reflection.Assembly asm)
		{
			return true;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			if (rdr.Context == null)
				rdr.Context = this;
			BaseLayerManager lm = rdr.ReadObjectValue("LayerManager") as BaseLayerManager;
			if (lm != null)
			{
				_LayerManager = lm;
				_LayerManager.Owner = this;
				_LayerManager.LinkLayers();
			}
			_SurveyEntities.Clear();
			rdr.ReadList("SurveyEntities", _SurveyEntities);
			foreach (BaseEntity e in _SurveyEntities)
				e.Owner = this;
			_IsDirty = false;
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("LayerManager", _LayerManager);
			wrt.WriteList("SurveyEntities", _SurveyEntities);
		}

		/// <summary>Writes the selected entities (for the clipboard).</summary>
		public virtual void CopyXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteList("Entities", Selected().ToList());
		}

		/// <summary>
		/// Reads entities written by CopyXml and adds them, selected, as one undo step. Entities
		/// whose layer is not in this owner go to the default layer.
		/// </summary>
		public virtual void PasteXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			object context = rdr.Context;
			rdr.Context = this;
			List<BaseEntity> list = new List<BaseEntity>();
			rdr.ReadList("Entities", list);
			rdr.Context = context;
			SelectNone(false);
			_UndoManager.BeginTransaction("Paste");
			foreach (BaseEntity e in list)
			{
				e.Owner = this;
				if (e.Layer == null || !_LayerManager.LayerValid(e.Layer))
					e.Layer = _LayerManager.DefaultLayer;
				e.BeforePaste();
				AddEntity(e, true);
				e.AfterPaste();
				e.Selected = true;
				_UndoManager.MarkForAddUndo(e);
			}
			_UndoManager.CommitTransaction();
			Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
		}

		#endregion
	}
}
