// Galmevo.EVLibrary: layers, layer groups and the layer manager of an entity owner.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.Utils;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Display and editing settings of one layer. BaseLayer is the only implementation that the
	/// manager creates, copies and writes out.
	/// </summary>
	public interface ILayer
	{
		int ID { get; }
		string Name { get; set; }
		Color LayerColor { get; set; }
		bool Visible { get; set; }
		bool Frozen { get; set; }
		bool Locked { get; set; }
		bool ShowLabels { get; set; }
		int LineWeight { get; set; }
		BaseLayer.LayerLineStyle LineStyle { get; set; }
		IEnumerable<BaseEntity> Entities { get; }
		void DeleteEntities(bool all, bool dispOnly);
	}

	/// <summary>
	/// A named list of layers. The manager searches groups, then each group's layers, in list
	/// order, so the first layer with a given ID wins.
	/// </summary>
	public interface ILayerGroup
	{
		int ID { get; }
		string Name { get; set; }
		List<ILayer> Layers { get; }
	}

	[XSerializable()]
	public class BaseLayer : ILayer
	{
		public enum LayerLineStyle
		{
			/// <summary>
			/// Several names share each value, and only the integer is written to XML, so a style
			/// read back compares equal to every alias of its value.
			/// </summary>
			Solid = 0, Continuous = 0, Normal = 0, lsSolid = 0, EvLineSolid = 0, LineStyleContinuous = 0, SG_Solid = 0, Default = 0,
			Dashed = 1, Dash = 1, EvLineDashed = 1, LineStyleDash = 1,
			Dot = 2, Dotted = 2, Spot = 2,
			DashDot = 3, Dashdot = 3,
			Tiny = 4,
			Wide = 5
		}

		public enum LayerPointStyle { E_Nothing, Circle, Rhombus }

		/// <summary>
		/// Default and Solid are both 0, which is also the value a new layer starts with.
		/// </summary>
		public enum LayerBrushStyle { Default = 0, Solid = 0, None = 1 }

		int _ID;
		string _Name = "";
		Color _LayerColor = Color.Black;
		bool _Visible = true;
		bool _Frozen;
		bool _Locked;
		bool _ShowLabels = true;
		int _LineWeight = 1;
		int _Opacity = 100;
		LayerLineStyle _LineStyle;
		LayerPointStyle _PointStyle;
		LayerBrushStyle _BrushStyle;
		/// <summary>
		/// Set by the manager when it creates, merges or relinks the layer. While it is null,
		/// Entities yields nothing and DeleteEntities deletes nothing.
		/// </summary>
		internal BaseLayerManager _Manager;

		public BaseLayer() { }

		public BaseLayer(int id, string name, Color color)
		{
			_ID = id;
			_Name = name;
			_LayerColor = color;
		}

		public int ID { get { return _ID; } }
		public string Name { get { return _Name; } set { _Name = value; } }
		public Color LayerColor { get { return _LayerColor; } set { _LayerColor = value; } }
		public bool Visible { get { return _Visible; } set { _Visible = value; } }
		/// <summary>Frozen layers cannot be selected.</summary>
		public bool Frozen { get { return _Frozen; } set { _Frozen = value; } }
		/// <summary>Locked layers cannot be edited.</summary>
		public bool Locked { get { return _Locked; } set { _Locked = value; } }
		public bool ShowLabels { get { return _ShowLabels; } set { _ShowLabels = value; } }
		public int LineWeight { get { return _LineWeight; } set { _LineWeight = value; } }
		public LayerLineStyle LineStyle { get { return _LineStyle; } set { _LineStyle = value; } }
		public LayerPointStyle PointStyle { get { return _PointStyle; } set { _PointStyle = value; } }
		public LayerBrushStyle BrushStyle { get { return _BrushStyle; } set { _BrushStyle = value; } }

		/// <summary>Opacity in percent, 0 (clear) to 100 (solid).</summary>
		public int Opacity
		{
			get { return _Opacity; }
			// The value is clamped to 0–100, so 150 becomes 100 and -5 becomes 0.
			set { _Opacity = Math.Max(0, Math.Min(100, value)); }
		}

		/// <summary>The opacity as an alpha byte.</summary>
		public byte DisplayAlpha
		{
			// 50% gives 127.5, which Math.Round takes to the even 128. 100% gives 255.
			get { return (byte)Math.Round(_Opacity * 255.0 / 100.0); }
		}

		/// <summary>The owner's entities on this layer.</summary>
		public IEnumerable<BaseEntity> Entities
		{
			get
			{
				// The entities are found lazily: each enumeration walks all of the owner's
				// entities and compares each entity's layer to this layer by reference.
				if (_Manager == null || _Manager.Owner == null)
					yield break;
				foreach (BaseEntity e in _Manager.Owner.Entities())
					if (e.Layer == this)
						yield return e;
			}
		}

		/// <summary>
		/// Deletes the layer's entities (only the selected ones unless all), with undo. With
		/// dispOnly only the entities currently shown (visible) are deleted.
		/// </summary>
		public void DeleteEntities(bool all, bool dispOnly)
		{
			// The whole list is built before any deletion, so no entity is deleted while the
			// owner's entities are still being enumerated.
			List<BaseEntity> list = Entities.Where(e => (all || e.Selected) && (!dispOnly || e.IsVisible())).ToList();
			foreach (BaseEntity e in list)
				e.Delete(true, true);
			// The owner is invalidated once for the whole batch, and only when something was
			// deleted.
			if (list.Count > 0 && _Manager != null && _Manager.Owner != null)
				_Manager.Owner.Invalidate(SPInvalidationSet.INVLD_ADDDELETE);
		}

		/// <summary>
		/// Copies every setting except the ID and the manager link, so the target keeps its own
		/// identity and owner.
		/// </summary>
		public void AssignProperties(BaseLayer src)
		{
			_Name = src._Name; _LayerColor = src._LayerColor; _Visible = src._Visible; _Frozen = src._Frozen;
			_Locked = src._Locked; _ShowLabels = src._ShowLabels; _LineWeight = src._LineWeight; _Opacity = src._Opacity;
			_LineStyle = src._LineStyle; _PointStyle = src._PointStyle; _BrushStyle = src._BrushStyle;
		}

		public override string ToString()
		{
			return _Name;
		}

		/// <summary>
		/// Must read the fields in the same order that WriteXml writes them. The manager link is
		/// not restored here; the manager's LinkLayers sets it after the groups are read.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ID = rdr.ReadInt("ID");
			_Name = rdr.ReadString("Name");
			_LayerColor = Color.FromArgb(rdr.ReadInt("Color"));
			_Visible = rdr.ReadBool("Visible");
			_Frozen = rdr.ReadBool("Frozen");
			_Locked = rdr.ReadBool("Locked");
			_ShowLabels = rdr.ReadBool("ShowLabels");
			_LineWeight = rdr.ReadInt("LineWeight");
			_LineStyle = (LayerLineStyle)rdr.ReadInt("LineStyle");
			_PointStyle = (LayerPointStyle)rdr.ReadInt("PointStyle");
			_BrushStyle = (LayerBrushStyle)rdr.ReadInt("BrushStyle");
			_Opacity = rdr.ReadInt("Opacity");
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("Name", _Name);
			// The colour is stored as an ARGB integer. Color.FromArgb in ReadXml restores the same
			// channels, but never a named colour.
			wrt.WriteValue("Color", _LayerColor.ToArgb());
			wrt.WriteValue("Visible", _Visible);
			wrt.WriteValue("Frozen", _Frozen);
			wrt.WriteValue("Locked", _Locked);
			wrt.WriteValue("ShowLabels", _ShowLabels);
			wrt.WriteValue("LineWeight", _LineWeight);
			wrt.WriteValue("LineStyle", (int)_LineStyle);
			wrt.WriteValue("PointStyle", (int)_PointStyle);
			wrt.WriteValue("BrushStyle", (int)_BrushStyle);
			wrt.WriteValue("Opacity", _Opacity);
		}
	}

	[XSerializable()]
	public class BaseLayerGroup : ILayerGroup
	{
		int _ID;
		string _Name = "";
		/// <summary>
		/// Stored and serialized, but nothing in this manager sorts groups by it.
		/// </summary>
		int _SortOrder;
		List<ILayer> _Layers = new List<ILayer>();

		public BaseLayerGroup() { }

		public BaseLayerGroup(int id, string name, int sortOrder)
		{
			_ID = id;
			_Name = name;
			_SortOrder = sortOrder;
		}

		public int ID { get { return _ID; } }
		public string Name { get { return _Name; } set { _Name = value; } }
		public int SortOrder { get { return _SortOrder; } set { _SortOrder = value; } }
		public List<ILayer> Layers { get { return _Layers; } }

		public override string ToString()
		{
			return _Name;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_ID = rdr.ReadInt("ID");
			_Name = rdr.ReadString("Name");
			_SortOrder = rdr.ReadInt("SortOrder");
			// Layers are read as BaseLayer only, to match WriteXml, which writes only the
			// BaseLayer entries of the group.
			List<BaseLayer> layers = new List<BaseLayer>();
			rdr.ReadList("Layers", layers);
			_Layers = layers.Cast<ILayer>().ToList();
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("Name", _Name);
			wrt.WriteValue("SortOrder", _SortOrder);
			wrt.WriteList("Layers", _Layers.OfType<BaseLayer>().ToList());
		}
	}

	/// <summary>
	/// The groups and layers of one entity owner: lookup by ID, creation on demand, the default
	/// layer for new entities and the entities of the visible layers.
	/// </summary>
	[XSerializable()]
	public class BaseLayerManager
	{
		/// <summary>
		/// The order of this list sets the order of Layers() and so which layer an ID lookup finds
		/// first.
		/// </summary>
		List<ILayerGroup> _Groups = new List<ILayerGroup>();
		ILayer _DefaultLayer;
		BaseEntityOwner _Owner;

		public BaseLayerManager() { }

		public BaseLayerManager(BaseEntityOwner owner)
		{
			_Owner = owner;
		}

		public BaseEntityOwner Owner
		{
			get { return _Owner; }
			set { _Owner = value; }
		}

		public List<ILayerGroup> Groups { get { return _Groups; } }

		/// <summary>
		/// Flattens the groups lazily, in group order. LayerByID and LayerValid walk it from the
		/// start on each call.
		/// </summary>
		public IEnumerable<ILayer> Layers()
		{
			foreach (ILayerGroup g in _Groups)
				foreach (ILayer l in g.Layers)
					yield return l;
		}

		public ILayer DefaultLayer
		{
			get { return _DefaultLayer; }
			set { _DefaultLayer = value; }
		}

		public ILayerGroup GroupByID(int id)
		{
			// Returns null when no group has the ID.
			return _Groups.FirstOrDefault(g => g.ID == id);
		}

		public ILayer LayerByID(int id)
		{
			return Layers().FirstOrDefault(l => l.ID == id);
		}

		/// <summary>True when the layer belongs to this manager.</summary>
		public bool LayerValid(ILayer layer)
		{
			// Contains compares layers through Equals, which BaseLayer does not override, so this
			// tests for the same object, not for an equal ID.
			return layer != null && Layers().Contains(layer);
		}

		/// <summary>True when the layer with that ID exists and is visible.</summary>
		public bool IsLayerVisible(int id)
		{
			ILayer l = LayerByID(id);
			return l != null && l.Visible;
		}

		/// <summary>
		/// An existing group is returned unchanged. The name and sort order are used only when a
		/// new group is made.
		/// </summary>
		public ILayerGroup EnsureGroupExists(int id, string name, int sortOrder = 0)
		{
			ILayerGroup g = GroupByID(id);
			if (g == null)
			{
				g = new BaseLayerGroup(id, name, sortOrder);
				_Groups.Add(g);
			}
			return g;
		}

		/// <summary>
		/// Returns the layer with layerID, made in the group (made too if missing) with the name,
		/// colour and styles given. An existing layer keeps its own properties unless
		/// updateExisting.
		/// </summary>
		public ILayer EnsureLayerExists(int groupID, int layerID, string name, Color color,
			BaseLayer.LayerLineStyle style = BaseLayer.LayerLineStyle.Solid,
			BaseLayer.LayerPointStyle pointStyle = BaseLayer.LayerPointStyle.E_Nothing,
			BaseLayer.LayerBrushStyle brushStyle = BaseLayer.LayerBrushStyle.Default, bool updateExisting = false)
		{
			// A layer with this ID that is not a BaseLayer gives null here and is handled as
			// missing.
			BaseLayer layer = LayerByID(layerID) as BaseLayer;
			if (layer != null && !updateExisting)
				return layer;
			if (layer == null)
			{
				// A missing group is created with the layer's name and sort order 0. For example,
				// layer 12 "Holes" asked for in group 5 creates group 5 named "Holes".
				ILayerGroup g = GroupByID(groupID) ?? EnsureGroupExists(groupID, name);
				layer = new BaseLayer(layerID, name, color);
				layer._Manager = this;
				g.Layers.Add(layer);
			}
			// Only the name, colour and three styles are overwritten. Visibility, locking, line
			// weight and opacity of an existing layer stay as they were.
			layer.Name = name;
			layer.LayerColor = color;
			layer.LineStyle = style;
			layer.PointStyle = pointStyle;
			layer.BrushStyle = brushStyle;
			// The first layer that passes through here after the default is cleared becomes the
			// default for new entities.
			if (_DefaultLayer == null)
				_DefaultLayer = layer;
			return layer;
		}

		/// <summary>The owner's entities whose layer is visible (entities with no layer included).</summary>
		public IEnumerable<BaseEntity> EnumerateVisibleEntities()
		{
			// With no owner there is nothing to enumerate.
			if (_Owner == null)
				yield break;
			foreach (BaseEntity e in _Owner.Entities())
				if (e.Layer == null || e.Layer.Visible)
					yield return e;
		}

		/// <summary>Re-links every layer to this manager (after reading).</summary>
		internal void LinkLayers()
		{
			// Layers that are not BaseLayer have no manager link, so they are skipped.
			foreach (ILayer l in Layers())
				if (l is BaseLayer)
					(l as BaseLayer)._Manager = this;
		}

		/// <summary>Adds the groups and layers of another manager that this one lacks.</summary>
		public void MergeLayers(BaseLayerManager other)
		{
			// Groups are matched by ID and keep this manager's name. A layer whose ID exists
			// anywhere here is skipped, even if it sits in a different group.
			foreach (ILayerGroup g in other.Groups)
			{
				ILayerGroup mine = EnsureGroupExists(g.ID, g.Name);
				foreach (ILayer l in g.Layers)
				{
					if (LayerByID(l.ID) != null)
						continue;
					// A copy is added rather than the other manager's object, so that layer keeps
					// its own _Manager.
					BaseLayer copy = new BaseLayer(l.ID, l.Name, l.LayerColor);
					if (l is BaseLayer)
						copy.AssignProperties(l as BaseLayer);
					copy._Manager = this;
					mine.Layers.Add(copy);
				}
			}
		}

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			List<BaseLayerGroup> groups = new List<BaseLayerGroup>();
			// The groups are replaced as a whole, and the layers are relinked before the default
			// layer is looked up among them.
			rdr.ReadList("Groups", groups);
			_Groups = groups.Cast<ILayerGroup>().ToList();
			LinkLayers();
			// This must be read after Groups, matching the order of WriteXml. An ID that matches
			// no layer, such as the -1 written when there was no default, leaves the default null.
			int defID = rdr.ReadInt("DefaultLayer");
			_DefaultLayer = LayerByID(defID);
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteList("Groups", _Groups.OfType<BaseLayerGroup>().ToList());
			// -1 is written when there is no default layer, and ReadXml restores a null default
			// when no layer carries that ID.
			wrt.WriteValue("DefaultLayer", _DefaultLayer == null ? -1 : _DefaultLayer.ID);
		}
	}
}
