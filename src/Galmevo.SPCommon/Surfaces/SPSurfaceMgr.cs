// Galmevo.SPCommon: keeps which surface of a blast is its surface, bench, floor, design face, strata...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The registry of a blast's surfaces by kind. The surfaces themselves are stored with the
	/// blast's entities (each remembers its kind); RegisterSurfaces rebuilds the registry from
	/// them after reading. Registrations are undoable through the undo manager.
	/// </summary>
	[XSerializable()]
	public class SPSurfaceMgr : ISurfaceMgr, IUndoEntity
	{
		/// <summary>Number of strata surfaces (SURF_STRATA1 to SURF_STRATA24).</summary>
		public const int MAX_STRATA = 24;

		private Dictionary<SPSurfaceType, BaseSurface> _Surfaces = new Dictionary<SPSurfaceType, BaseSurface>();
		// Kinds registered when the blast was saved; checked by Verify after RegisterSurfaces.
		private List<int> _SavedIDs = new List<int>();

		public SPSurfaceMgr() { }

		#region Registration

		/// <summary>The surface registered as id, or null when none (or it has been deleted).</summary>
		public BaseSurface SurfaceByID(SPSurfaceType id)
		{
			BaseSurface s;
			if (!_Surfaces.TryGetValue(id, out s) || s == null)
				return null;
			if (s.Owner != null && !s.Owner.Contains(s))
				return null;
			return s;
		}

		/// <summary>The kind the surface is registered as, or SURFACE_NOT_REGISTERED.</summary>
		public SPSurfaceType IdOf(BaseSurface surface)
		{
			foreach (KeyValuePair<SPSurfaceType, BaseSurface> kv in _Surfaces)
				if (ReferenceEquals(kv.Value, surface))
					return kv.Key;
			return SPSurfaceType.SURFACE_NOT_REGISTERED;
		}

		/// <summary>
		/// Registers the surface as id, replacing the surface registered as id before; a surface
		/// holds one registration only. id SURFACE_NOT_REGISTERED removes the surface's registration.
		/// </summary>
		public void RegisterSurface(SPSurfaceType id, BaseSurface surface, UndoManager undoManager)
		{
			undoManager?.MarkForEditUndo(this);
			if (surface != null)
			{
				SPSurfaceType old = IdOf(surface);
				if (old != SPSurfaceType.SURFACE_NOT_REGISTERED)
					_Surfaces.Remove(old);
				SetStored(surface, SPSurfaceType.SURFACE_NOT_REGISTERED);
			}
			if (id != SPSurfaceType.SURFACE_NOT_REGISTERED)
			{
				BaseSurface previous;
				if (_Surfaces.TryGetValue(id, out previous))
					SetStored(previous, SPSurfaceType.SURFACE_NOT_REGISTERED);
				if (surface == null)
					_Surfaces.Remove(id);
				else
				{
					_Surfaces[id] = surface;
					SetStored(surface, id);
				}
			}
			surface?.Invalidate();
		}

		private static void SetStored(BaseSurface surface, SPSurfaceType id)
		{
			SPSurfaceClass sp = surface as SPSurfaceClass;
			if (sp != null)
				sp.SurfaceID = id;
		}

		/// <summary>Rebuilds the registry from the kinds stored on the blast's surfaces (after reading).</summary>
		public void RegisterSurfaces(SPBlast blast)
		{
			_Surfaces.Clear();
			foreach (SPSurfaceClass s in blast.Entities().OfType<SPSurfaceClass>())
			{
				SPSurfaceType id = s.StoredSurfaceID;
				if (id != SPSurfaceType.SURFACE_NOT_REGISTERED && !_Surfaces.ContainsKey(id))
					_Surfaces[id] = s;
			}
		}

		/// <summary>Reports the kinds registered when the blast was saved that no surface now holds.</summary>
		public bool Verify(List<string> messages, SPBlast blast)
		{
			bool ok = true;
			foreach (int id in _SavedIDs)
			{
				if (SurfaceByID((SPSurfaceType)id) == null)
				{
					messages.Add(string.Format("The {0} surface is missing", SurfaceName((SPSurfaceType)id)));
					ok = false;
				}
			}
			foreach (KeyValuePair<SPSurfaceType, BaseSurface> kv in _Surfaces)
			{
				if (kv.Value.Owner != null && kv.Value.Owner != blast)
				{
					messages.Add(string.Format("The {0} surface belongs to another blast", SurfaceName(kv.Key)));
					ok = false;
				}
			}
			return ok;
		}

		#endregion

		#region Questions

		public bool BenchSurfaceAvailable => SurfaceByID(SPSurfaceType.BENCH) != null;

		/// <summary>True when a face for profiles is registered: the design face or the proposed face.</summary>
		public bool FaceSurfaceAvailable => SurfaceByID(SPSurfaceType.stDesign) != null || SurfaceByID(SPSurfaceType.SURFACE_PROPOSED_FACE_DXF) != null;

		/// <summary>Strata index 0 to 23 to its surface kind (the two runs of twelve are not adjacent).</summary>
		public SPSurfaceType GetStrataSurfaceID(int strata)
		{
			return StrataID(strata);
		}

		private static SPSurfaceType StrataID(int strata)
		{
			if (strata < 12)
				return SPSurfaceType.SURF_STRATA1 + strata;
			return SPSurfaceType.SURF_STRATA13 + (strata - 12);
		}

		/// <summary>A hole's drill surface index to the kind: 0 is the floor, 1 to 24 the strata surfaces.</summary>
		public static SPSurfaceType DrillSurfIndexToID(int index)
		{
			if (index <= 0)
				return SPSurfaceType.FLOOR;
			if (index > MAX_STRATA)
				return SPSurfaceType.SURFACE_NOT_REGISTERED;
			return StrataID(index - 1);
		}

		public static string SurfaceName(SPSurfaceType id)
		{
			switch (id)
			{
				case SPSurfaceType.SURFACE: return "Surface";
				case SPSurfaceType.BENCH: return "Bench";
				case SPSurfaceType.FLOOR: return "Floor";
				case SPSurfaceType.DrillPlatform: return "Drill platform";
				case SPSurfaceType.stDesign: return "Design face";
				case SPSurfaceType.SLOPE_GUESS: return "Slope guess";
				case SPSurfaceType.SURFACE_PROPOSED_FACE_DXF: return "Proposed face";
				case SPSurfaceType.SURFACE_NOT_REGISTERED: return "Not registered";
			}
			return "Strata " + (StrataIndex(id) + 1);
		}

		public static string SurfaceNameShort(SPSurfaceType id)
		{
			switch (id)
			{
				case SPSurfaceType.SURFACE: return "Srf";
				case SPSurfaceType.BENCH: return "Bch";
				case SPSurfaceType.FLOOR: return "Flr";
				case SPSurfaceType.DrillPlatform: return "DP";
				case SPSurfaceType.stDesign: return "Des";
				case SPSurfaceType.SLOPE_GUESS: return "Slp";
				case SPSurfaceType.SURFACE_PROPOSED_FACE_DXF: return "PF";
				case SPSurfaceType.SURFACE_NOT_REGISTERED: return "";
			}
			return "S" + (StrataIndex(id) + 1);
		}

		private static int StrataIndex(SPSurfaceType id)
		{
			return id >= SPSurfaceType.SURF_STRATA13 ? 12 + (id - SPSurfaceType.SURF_STRATA13) : id - SPSurfaceType.SURF_STRATA1;
		}

		/// <summary>The point, offset by dx and dy, on the hole's drill surface; false when there is none or it misses.</summary>
		public bool DrapePointOnFloor(T3DVector point, double dx, double dy, out T3DVector result, int drillSurface)
		{
			result = null;
			BaseSurface floor = SurfaceByID(DrillSurfIndexToID(drillSurface));
			if (floor == null)
				return false;
			T3DVector p = point.Add(dx, dy, 0);
			if (!floor.DrapePointOnSurface(p))
				return false;
			result = p;
			return true;
		}

		/// <summary>Sets the point's elevation to the bench's; false (point unchanged) when there is no bench or it misses.</summary>
		public bool DrapePointOnBench(T3DVector point)
		{
			BaseSurface bench = SurfaceByID(SPSurfaceType.BENCH);
			if (bench == null)
				return false;
			T3DVector p = new T3DVector(point);
			if (!bench.DrapePointOnSurface(p))
				return false;
			point.Z = p.Z;
			return true;
		}

		#endregion

		#region Undo and serialisation

		public object Clone()
		{
			SPSurfaceMgr m = new SPSurfaceMgr();
			m.AssignData(this, UndoManager.AssignDataType.Normal);
			return m;
		}

		public void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			SPSurfaceMgr m = anObj as SPSurfaceMgr;
			if (m == null)
				throw new ArgumentException("SPSurfaceMgr.AssignData from a non surface manager");
			_Surfaces = new Dictionary<SPSurfaceType, BaseSurface>(m._Surfaces);
			_SavedIDs = new List<int>(m._SavedIDs);
			foreach (KeyValuePair<SPSurfaceType, BaseSurface> kv in _Surfaces)
				kv.Value.InvalidateDisplay();
		}

		public void UndoRemove() { }

		public void UndoRestore() { }

		public void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_SavedIDs = new List<int>();
			rdr.ReadList("Registered", _SavedIDs);
		}

		public void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteList("Registered", _Surfaces.Where(kv => SurfaceByID(kv.Key) != null).Select(kv => (int)kv.Key).ToList());
		}

		#endregion
	}
}
