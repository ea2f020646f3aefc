// Galmevo.SPCommon: a harness, a line of connection points joined by cord ties, laid out along picked points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	[XSerializable()]
	public class SPHarness : BaseEntity
	{
		private Guid _Guid = Guid.NewGuid();
		private string _HarnessName = "";
		private ISResource _CordResource;
		private string _CordRID = "";
		private bool _ClosedPath;
		private readonly List<SPHarnessConnectionPoint> _Points = new List<SPHarnessConnectionPoint>();
		private readonly List<BaseEntity> _Unowned = new List<BaseEntity>();
		private bool _UndoUnowned;

		public SPHarness()
		{
		}

		#region Properties

		public Guid Guid => _Guid;

		public string HarnessName
		{
			get { return _HarnessName; }
			set { _HarnessName = value ?? ""; }
		}

		/// <summary>The cord (or wire) the harness ties are made of.</summary>
		public ISResource CordResource
		{
			get { return _CordResource; }
			set
			{
				_CordResource = value;
				_CordRID = value?.GetRID() ?? "";
			}
		}

		/// <summary>The last point is tied back to the first.</summary>
		public bool ClosedPath
		{
			get { return _ClosedPath; }
			set { _ClosedPath = value; }
		}

		/// <summary>The connection points of the harness, in order along it.</summary>
		public List<SPHarnessConnectionPoint> Points => _Points;

		/// <summary>Adding the harness to an owner adds the points and ties made before it had one.</summary>
		public override BaseEntityOwner Owner
		{
			get { return base.Owner; }
			set
			{
				base.Owner = value;
				AddUnowned();
			}
		}

		#endregion

		/// <summary>
		/// Makes a connection point at each location and ties each to the next (and the last to
		/// the first on a closed path) with the harness cord. With provUndo their adding is
		/// recorded for undo.
		/// </summary>
		public void CreateObjects(List<T3DVector> points, bool provUndo)
		{
			RMResourceMgr res = (_Owner as IBlastContext)?.Resources ?? BlastContext.Context?.Resources;
			RMISSelector cord = res?.GetSelector(_CordRID) ?? new RMISSelector(_CordRID);
			ILayer layer = Layer;
			var made = new List<SPHarnessConnectionPoint>();
			foreach (T3DVector p in points)
			{
				var cp = new SPHarnessConnectionPoint(p, layer, this);
				made.Add(cp);
				_Points.Add(cp);
				_Unowned.Add(cp);
			}
			int n = made.Count;
			int ties = _ClosedPath && n > 2 ? n : n - 1;
			for (int i = 0; i < ties; i++)
				_Unowned.Add(new SPTie(made[i], made[(i + 1) % n], cord, layer));
			_UndoUnowned = provUndo;
			AddUnowned();
		}

		private void AddUnowned()
		{
			if (_Owner == null || _Unowned.Count == 0)
				return;
			List<BaseEntity> list = _Unowned.ToList();
			_Unowned.Clear();
			foreach (BaseEntity e in list)
			{
				if (_Owner.Contains(e))
					continue;
				_Owner.AddEntity(e, true);
				if (_UndoUnowned)
					_Owner.UndoManager.MarkForAddUndo(e);
			}
			_Owner.Invalidate(SPInvalidationSet.INVLD_TIMING);
		}

		#region Overrides

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			return _Points.Select(p => p.Coords);
		}

		public override bool Delete(bool withUndo, bool massive = false)
		{
			// The points go with the harness (and their ties with them).
			foreach (SPHarnessConnectionPoint cp in _Points.ToList())
				cp.Delete(withUndo, massive);
			return base.Delete(withUndo, massive);
		}

		public override string GetID()
		{
			return _HarnessName;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(_HarnessName);
			info.Add(_CordResource?.Name ?? _CordRID);
			info.Add("Points " + _Points.Count);
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPHarness h = new SPHarness();
			h.AssignData(this);
			return h;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPHarness src = anObj as SPHarness;
			if (src == null)
				throw new Exception("SPHarness.AssignData anObj is not a SPHarness");
			_Guid = src._Guid;
			_HarnessName = src._HarnessName;
			_CordResource = src._CordResource;
			_CordRID = src._CordRID;
			_ClosedPath = src._ClosedPath;
			if (!ReferenceEquals(_Points, src._Points))
			{
				_Points.Clear();
				_Points.AddRange(src._Points);
			}
		}

		/// <summary>The points find their harness by its Guid after loading.</summary>
		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			Guid g = rdr.ReadGuid("Guid");
			if (g != Guid.Empty)
				_Guid = g;
			_HarnessName = rdr.ReadString("Name", "");
			_CordRID = rdr.ReadString("Cord", "");
			_ClosedPath = rdr.ReadBool("Closed");
			RMResourceMgr res = (_Owner as IBlastContext)?.Resources ?? BlastContext.Context?.Resources;
			_CordResource = res?.GetResource(_CordRID) as ISResource;
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Guid", _Guid);
			wrt.WriteValue("Name", _HarnessName);
			wrt.WriteValue("Cord", _CordRID);
			wrt.WriteValue("Closed", _ClosedPath);
		}

		/// <summary>A harness has no drawing of its own: its points and ties draw themselves.</summary>
		public override IViewObject GetViewObject(IDataView viewer)
		{
			return null;
		}

		#endregion
	}

	/// <summary>A connection point that is part of a harness (its Group is the harness).</summary>
	[XSerializable()]
	public class SPHarnessConnectionPoint : SPConnectionPoint
	{
		private Guid _HarnessGuid;

		public SPHarnessConnectionPoint()
		{
		}

		public SPHarnessConnectionPoint(T3DVector coords, ILayer layer, SPHarness harness) : base(coords, layer)
		{
			Group = harness;
		}

		public SPHarness Harness => Group as SPHarness;

		public override string GetID()
		{
			return "Harness point";
		}

		public override bool Delete(bool withUndo, bool massive = false)
		{
			bool res = base.Delete(withUndo, massive);
			Harness?.Points.Remove(this);
			return res;
		}

		public override void UndoRestore()
		{
			base.UndoRestore();
			if (Harness != null && !Harness.Points.Contains(this))
				Harness.Points.Add(this);
		}

		public override object Clone()
		{
			SPHarnessConnectionPoint cp = new SPHarnessConnectionPoint();
			cp.AssignData(this);
			return cp;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			if (anObj is SPHarnessConnectionPoint src)
			{
				Group = src.Group;
				_HarnessGuid = src._HarnessGuid;
			}
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_HarnessGuid = rdr.ReadGuid("Harness");
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Harness", Harness?.Guid ?? Guid.Empty);
		}

		/// <summary>Joins the harness read from the file (found by its Guid).</summary>
		public override void AfterLoad()
		{
			base.AfterLoad();
			if (Group != null || _HarnessGuid == Guid.Empty || _Owner == null)
				return;
			SPHarness h = _Owner.Entities().OfType<SPHarness>().FirstOrDefault(x => x.Guid == _HarnessGuid);
			if (h == null)
				return;
			Group = h;
			if (!h.Points.Contains(this))
				h.Points.Add(this);
		}
	}
}
