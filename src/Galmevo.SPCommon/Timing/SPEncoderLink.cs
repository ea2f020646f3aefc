// Galmevo.SPCommon: the encoder path (the order an electronic encoder programs its charges) as links between holes, and named groups of holes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>A step of an encoder's path: from a charge of one hole to a charge of the next.</summary>
	[XSerializable()]
	public class SPEncoderLink : BaseEntity
	{
		private SPHole _Node1;
		private SPHole _Node2;
		private int _Encoder;
		private int _Horizon;
		private int _ChargeNum;
		/// <summary>Sideways bow of the link at its middle, as a share of its length (0 is straight).</summary>
		private float _Bend;

		public SPEncoderLink()
		{
		}

		public SPHole Node1 => _Node1;

		public SPHole Node2 => _Node2;

		/// <summary>Encoder number (0 based).</summary>
		public int Encoder
		{
			get { return _Encoder; }
			set { _Encoder = value; }
		}

		/// <summary>Strata horizon of the charges linked.</summary>
		public int Horizon
		{
			get { return _Horizon; }
			set { _Horizon = value; }
		}

		/// <summary>Charge number (1 based) in the holes.</summary>
		public int ChargeNum
		{
			get { return _ChargeNum; }
			set { _ChargeNum = value; }
		}

		public float Bend
		{
			get { return _Bend; }
			set { _Bend = value; }
		}

		/// <summary>Sideways offset at a share t (0..1) of the link, as a share of its length.</summary>
		public float GetBendDisp(float t)
		{
			return 4.0f * _Bend * t * (1.0f - t);
		}

		/// <summary>Links the step from one hole to the next, keeping the holes' link lists in step.</summary>
		public void Connect(SPHole from, SPHole to)
		{
			_Node1?.NextEncoderLinks.Remove(this);
			_Node2?.PrevEncoderLinks.Remove(this);
			_Node1 = from;
			_Node2 = to;
			if (_Node1 != null && !_Node1.NextEncoderLinks.Contains(this))
				_Node1.NextEncoderLinks.Add(this);
			if (_Node2 != null && !_Node2.PrevEncoderLinks.Contains(this))
				_Node2.PrevEncoderLinks.Add(this);
		}

		/// <summary>Removes the link from its owner and its holes (and nothing else).</summary>
		public bool DeleteOnly(bool withUndo, bool massive)
		{
			bool res = base.Delete(withUndo, massive);
			_Node1?.NextEncoderLinks.Remove(this);
			_Node2?.PrevEncoderLinks.Remove(this);
			return res;
		}

		#region Overrides

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			if (_Node1 != null)
				yield return _Node1.Coords;
			if (_Node2 != null)
				yield return _Node2.Coords;
		}

		public override bool Delete(bool withUndo, bool massive = false)
		{
			return DeleteOnly(withUndo, massive);
		}

		public override void UndoRestore()
		{
			base.UndoRestore();
			Connect(_Node1, _Node2);
		}

		public override void Unlink()
		{
			Connect(null, null);
			base.Unlink();
		}

		public override string GetID()
		{
			return "Encoder " + (_Encoder + 1);
		}

		public override object Clone()
		{
			SPEncoderLink link = new SPEncoderLink();
			link.AssignData(this);
			return link;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPEncoderLink src = anObj as SPEncoderLink;
			if (src == null)
				throw new Exception("SPEncoderLink.AssignData anObj is not a SPEncoderLink");
			_Node1 = src._Node1;
			_Node2 = src._Node2;
			_Encoder = src._Encoder;
			_Horizon = src._Horizon;
			_ChargeNum = src._ChargeNum;
			_Bend = src._Bend;
		}

		/// <summary>The holes are read before the links, so the link finds its holes by Guid here.</summary>
		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_Encoder = rdr.ReadInt("Encoder");
			_Horizon = rdr.ReadInt("Horizon");
			_ChargeNum = rdr.ReadInt("ChargeNum");
			_Bend = (float)rdr.ReadDouble("Bend");
			Guid g1 = rdr.ReadGuid("Node1"), g2 = rdr.ReadGuid("Node2");
			List<SPHole> holes = _Owner?.Entities().OfType<SPHole>().ToList() ?? new List<SPHole>();
			Connect(holes.FirstOrDefault(h => h.Guid == g1), holes.FirstOrDefault(h => h.Guid == g2));
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Encoder", _Encoder);
			wrt.WriteValue("Horizon", _Horizon);
			wrt.WriteValue("ChargeNum", _ChargeNum);
			wrt.WriteValue("Bend", (double)_Bend);
			wrt.WriteValue("Node1", _Node1?.Guid ?? Guid.Empty);
			wrt.WriteValue("Node2", _Node2?.Guid ?? Guid.Empty);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPEncoderPathViewObj(this, viewer);
			return null;
		}

		#endregion
	}

	/// <summary>A named group of holes (a hole belongs to one group at most).</summary>
	[XSerializable()]
	public class SPHoleGroup : BaseEntity
	{
		private string _Name = "";
		private readonly List<SPHole> _Holes = new List<SPHole>();

		public SPHoleGroup()
		{
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value ?? ""; }
		}

		public List<SPHole> Holes => _Holes;

		/// <summary>Puts the hole in this group (taking it out of its previous group).</summary>
		public void AddHole(SPHole hole)
		{
			if (hole._HoleGroup != null && hole._HoleGroup != this)
				hole._HoleGroup.RemoveHole(hole);
			if (!_Holes.Contains(hole))
				_Holes.Add(hole);
			hole._HoleGroup = this;
		}

		public void RemoveHole(SPHole hole)
		{
			_Holes.Remove(hole);
			if (hole._HoleGroup == this)
				hole._HoleGroup = null;
		}

		#region Overrides

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			return _Holes.Select(h => h.Coords);
		}

		public override bool Delete(bool withUndo, bool massive = false)
		{
			bool res = base.Delete(withUndo, massive);
			foreach (SPHole h in _Holes)
				if (h._HoleGroup == this)
					h._HoleGroup = null;
			return res;
		}

		public override void UndoRestore()
		{
			base.UndoRestore();
			foreach (SPHole h in _Holes)
				h._HoleGroup = this;
		}

		public override string GetID()
		{
			return _Name;
		}

		public override object Clone()
		{
			SPHoleGroup g = new SPHoleGroup();
			g.AssignData(this);
			return g;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPHoleGroup src = anObj as SPHoleGroup;
			if (src == null)
				throw new Exception("SPHoleGroup.AssignData anObj is not a SPHoleGroup");
			_Name = src._Name;
			if (!ReferenceEquals(_Holes, src._Holes))
			{
				_Holes.Clear();
				_Holes.AddRange(src._Holes);
			}
		}

		/// <summary>The holes are read before the groups, so the group finds its holes by Guid here.</summary>
		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_Name = rdr.ReadString("Name", "");
			var guids = new List<Guid>();
			rdr.ReadList("Holes", guids);
			_Holes.Clear();
			if (_Owner != null)
				foreach (SPHole h in _Owner.Entities().OfType<SPHole>().Where(x => guids.Contains(x.Guid)))
					AddHole(h);
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Name", _Name);
			wrt.WriteList("Holes", _Holes.Select(h => h.Guid).ToList());
		}

		/// <summary>A group has no drawing of its own: its holes draw themselves.</summary>
		public override IViewObject GetViewObject(IDataView viewer)
		{
			return null;
		}

		#endregion
	}
}
