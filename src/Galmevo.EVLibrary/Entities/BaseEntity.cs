// Galmevo.EVLibrary: the base of every drawable, selectable, serialisable entity of an owner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.Utils;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// The few members every entity shows to other entities.
	/// </summary>
	public interface IEntity
	{
		ILayer Layer { get; set; }
		BaseEntityOwner Owner { get; set; }
		bool Selected { get; set; }
		T3DVector GetOrigin();
	}

	/// <summary>
	/// An entity that holds a single working location.
	/// </summary>
	public interface ICoordinate
	{
		T3DVector Coords { get; }
	}

	/// <summary>
	/// An entity made of a list of locations.
	/// </summary>
	public interface ICoordinateList
	{
		List<T3DVector> CoordsList { get; }
	}

	[XSerializable()]
	public abstract class BaseEntity : IEntity, IUndoEntity
	{
		protected BaseLayer _Layer;
		protected BaseEntityOwner _Owner;
		protected bool _Selected;
		protected bool _MovedFlag;
		/// <summary>Layer ID read from a file, resolved against the owner's layers once the owner is known.</summary>
		protected int _LayerID = -1;

		protected BaseEntity() { }

		protected BaseEntity(ILayer layer)
		{
			_Layer = layer as BaseLayer;
		}

		#region Properties

		public virtual ILayer Layer
		{
			get
			{
				if (_Layer == null && _LayerID >= 0 && _Owner != null && _Owner.LayerManager != null)
					_Layer = _Owner.LayerManager.LayerByID(_LayerID) as BaseLayer;
				return _Layer;
			}
			set
			{
				_Layer = value as BaseLayer;
				_LayerID = _Layer == null ? -1 : _Layer.ID;
			}
		}

		public virtual BaseEntityOwner Owner
		{
			get { return _Owner; }
			set { _Owner = value; }
		}

		public virtual bool Selected
		{
			get { return _Selected; }
			set { _Selected = value; }
		}

		/// <summary>When set, the select tool's drag-move leaves the entity where it is.</summary>
		public bool Immobile { get; set; }

		/// <summary>Set by moves, so the owner can tell an entity changed position.</summary>
		public bool MovedFlag
		{
			get { return _MovedFlag; }
			set { _MovedFlag = value; }
		}

		#endregion

		#region Geometry

		public virtual T3DVector GetOrigin()
		{
			foreach (T3DVector p in GetExtentPoints())
				return new T3DVector(p);
			return new T3DVector();
		}

		/// <summary>The points that bound the entity; the extents are built from them.</summary>
		public virtual IEnumerable<T3DVector> GetExtentPoints()
		{
			yield break;
		}

		public virtual void GetExtents(T3DRectPrism rect)
		{
			foreach (T3DVector p in GetExtentPoints())
				if (p != null)
					rect.Include(p);
		}

		public virtual int GripCount()
		{
			return 0;
		}

		public virtual IEnumerable<T3DVector> Grips()
		{
			for (int i = 0; i < GripCount(); i++)
				yield return GetGrip(i);
		}

		public virtual T3DVector GetGrip(int grip)
		{
			return GetOrigin();
		}

		/// <summary>
		/// Moves by offset; grip -1 means the whole entity. The base records the move and marks
		/// the entity for undo.
		/// </summary>
		public virtual void Move(T3DVector offset, int grip)
		{
			_MovedFlag = true;
		}

		public virtual void AfterMove()
		{
			InvalidateCalculations();
			InvalidateDisplay();
		}

		public virtual void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			if (provUndo && _Owner != null)
				_Owner.UndoManager.MarkForEditUndo(this);
			_MovedFlag = true;
		}

		#endregion

		#region Display

		public abstract IViewObject GetViewObject(IDataView viewer);

		public virtual Color GetColor(bool blackAndWhite, bool useLayerColor)
		{
			if (blackAndWhite)
				return Color.Black;
			return Layer == null ? Color.Black : Layer.LayerColor;
		}

		/// <summary>An entity is shown when its layer is visible (entities with no layer are always shown).</summary>
		public virtual bool IsVisible()
		{
			return Layer == null || Layer.Visible;
		}

		public virtual void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
		}

		/// <summary>Entities printed first lie under the others (surfaces and other backgrounds).</summary>
		public virtual bool PrintFirst()
		{
			return false;
		}

		/// <summary>Asks the owner's views to redraw this entity.</summary>
		public virtual void InvalidateDisplay()
		{
			if (_Owner != null)
				_Owner.InvalidateViews();
		}

		#endregion

		#region Information

		public virtual string GetID()
		{
			return GetType().Name;
		}

		public virtual void AddInformation(List<string> info, int grip)
		{
			if (Layer != null)
				info.Add(Layer.Name);
		}

		public virtual string GetStatusString()
		{
			return GetID();
		}

		/// <summary>Text put on the clipboard for this entity: its origin, tab separated.</summary>
		public virtual string CopyText()
		{
			T3DVector p = GetOrigin();
			return string.Format("{0:f3}\t{1:f3}\t{2:f3}", p.X, p.Y, p.Z);
		}

		/// <summary>True when testEntity is this same entity or a copy in the same place.</summary>
		public virtual bool IsExact(IEntity testEntity)
		{
			if (ReferenceEquals(testEntity, this))
				return true;
			if (testEntity == null || testEntity.GetType() != GetType())
				return false;
			return T3DVector.Distance3D(GetOrigin(), testEntity.GetOrigin()) < 1e-6;
		}

		public virtual bool Verify(List<string> messages)
		{
			return true;
		}

		/// <summary>Opens the entity's editor; the base has none.</summary>
		public virtual bool Edit(ToolManager manager, List<BaseEntity> group, IViewObject editViewObj, int grip)
		{
			return false;
		}

		#endregion

		#region Owner links, invalidation

		/// <summary>The owner's collection holding this entity (null when it is a survey entity).</summary>
		protected virtual IList GetCollection()
		{
			return null;
		}

		/// <summary>Removes the entity from its owner, optionally recording it for undo.</summary>
		public virtual bool Delete(bool withUndo, bool massive = false)
		{
			if (_Owner == null)
				return false;
			BaseEntityOwner owner = _Owner;
			if (withUndo)
				owner.UndoManager.MarkForDeleteUndo(this);
			IList coll = GetCollection();
			if (coll != null)
				coll.Remove(this);
			owner.RemoveEntity(this, massive);
			_Selected = false;
			if (!massive)
				owner.Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
			return true;
		}

		/// <summary>Drops the links to other objects before the entity is discarded.</summary>
		public virtual void Unlink()
		{
			_Selected = false;
		}

		/// <summary>Undo of an add: the entity leaves its owner (which it remembers for a redo).</summary>
		public virtual void UndoRemove()
		{
			if (_Owner == null)
				return;
			BaseEntityOwner owner = _Owner;
			_Selected = false;
			owner.RemoveEntity(this, false);
			_Owner = owner;
			InvalidateDisplay();
		}

		/// <summary>Undo of a delete: the entity goes back into its owner.</summary>
		public virtual void UndoRestore()
		{
			if (_Owner == null || _Owner.Contains(this))
				return;
			_Owner.AddEntity(this, true);
			InvalidateCalculations();
			InvalidateDisplay();
		}

		/// <summary>After reading: links the entity to its layer, or to the default layer when its layer is gone.</summary>
		public virtual void AfterLoad()
		{
			if (Layer == null && _Owner != null)
				Layer = _Owner.LayerManager.DefaultLayer;
		}

		public virtual void Invalidate()
		{
			InvalidateCalculations();
			InvalidateDisplay();
		}

		/// <summary>Invalidates after a change of the given kind; adds and deletes also change the owner's contents.</summary>
		public virtual void Invalidate(UndoOperation.UndoOperationType operation)
		{
			if (_Owner != null && operation != UndoOperation.UndoOperationType.Edit && operation != UndoOperation.UndoOperationType.USER_UNDOABLE)
				_Owner.Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
			Invalidate();
		}

		public virtual void Invalidate(int invalidation)
		{
			if (_Owner != null)
				_Owner.Invalidate(invalidation);
		}

		/// <summary>Marks the owner's calculations that depend on this entity as out of date.</summary>
		public virtual void InvalidateCalculations()
		{
			if (_Owner != null)
				_Owner.Invalidate(SPInvalidationSet.INVLD_ALL);
		}

		public virtual void BeforePaste()
		{
		}

		public virtual void AfterPaste()
		{
		}

		#endregion

		#region Copy and serialisation

		public abstract object Clone();

		public void AssignData(object anObj)
		{
			AssignData(anObj, UndoManager.AssignDataType.Normal);
		}

		public virtual void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			BaseEntity src = anObj as BaseEntity;
			if (src == null)
				throw new ArgumentException("AssignData from a non entity object");
			_Layer = src._Layer;
			_LayerID = src._LayerID;
			_Owner = src._Owner;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_LayerID = rdr.ReadInt("Layer");
			_Layer = null;
			if (rdr.Context is BaseEntityOwner)
				_Owner = rdr.Context as BaseEntityOwner;
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("Layer", Layer == null ? -1 : Layer.ID);
		}

		#endregion
	}
}
