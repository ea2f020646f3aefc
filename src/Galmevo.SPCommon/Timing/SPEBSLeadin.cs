// Galmevo.SPCommon: an electronic (EBS) logger lead-in, the holes on its logger chain and the detonator data logged for them.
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
	/// <summary>One detonator as logged or programmed on an electronic logger.</summary>
	[XSerializable()]
	public class IkonDetUpData
	{
		/// <summary>Detonator number on the logger (1-based, in logging order).</summary>
		public int DetNum { get; set; }
		/// <summary>Programmed delay (ms).</summary>
		public double Delay { get; set; }
		/// <summary>Guid of the hole the detonator is in (none when it is not matched to a hole).</summary>
		public Guid? HoleGuid { get; set; }
	}

	/// <summary>The detonator data of one encoder/logger: the nodes it fires and its detonators.</summary>
	public interface IEBSDataHolder
	{
		bool IsSubMSMode { get; }
		List<IkonDetUpData> DetData { get; }
		IEnumerable<BaseNode> HarnessNodes();
	}

	[XSerializable()]
	public class SPEBSLeadin : BaseLeadin, IEBSDataHolder
	{
		private int _ID = 1;
		private CDDefinitions.EBSLoggerType _LoggerType = CDDefinitions.EBSLoggerType.eBSLogger;
		private string _SerialNo = "";
		private string _Name = "";
		private bool _IsSubMSMode;
		private List<IkonDetUpData> _DetData = new List<IkonDetUpData>();
		private List<BaseNode> _ChainNodes;
		private int _Count;

		public SPEBSLeadin()
		{
		}

		#region Properties

		/// <summary>Logger (line) number on the blaster, 1-based.</summary>
		public int ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public CDDefinitions.EBSLoggerType LoggerType
		{
			get { return _LoggerType; }
			set { _LoggerType = value; }
		}

		public string SerialNo
		{
			get { return _SerialNo; }
			set { _SerialNo = value ?? ""; }
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value ?? ""; }
		}

		/// <summary>True when the logger programs delays finer than a millisecond.</summary>
		public bool IsSubMSMode
		{
			get { return _IsSubMSMode; }
			set { _IsSubMSMode = value; }
		}

		/// <summary>The detonators logged (or uploaded) for this logger.</summary>
		public List<IkonDetUpData> DetData => _DetData;

		/// <summary>Electronic detonators in the holes on the logger chain.</summary>
		public int Count
		{
			get
			{
				if (_ChainNodes == null)
					UpdateLogger();
				return _Count;
			}
		}

		/// <summary>Detonators logged on a harness logger.</summary>
		public int HarnessLogCount => _LoggerType == CDDefinitions.EBSLoggerType.Harness ? _DetData.Count : 0;

		#endregion

		#region Logger chain

		/// <summary>
		/// The nodes the logger fires: its node and every node reached from it along ties, in the
		/// order the wire runs.
		/// </summary>
		public IEnumerable<BaseNode> HarnessNodes()
		{
			if (_ChainNodes == null)
				UpdateLogger();
			return _ChainNodes;
		}

		/// <summary>Walks the logger chain again and counts its electronic detonators.</summary>
		public void UpdateLogger()
		{
			var nodes = new List<BaseNode>();
			var seen = new HashSet<BaseNode>();
			var queue = new Queue<BaseNode>();
			if (_Node != null)
			{
				queue.Enqueue(_Node);
				seen.Add(_Node);
			}
			while (queue.Count > 0)
			{
				BaseNode n = queue.Dequeue();
				nodes.Add(n);
				foreach (BaseTie t in n.ForwardTies)
					if (t.Node2 != null && seen.Add(t.Node2))
						queue.Enqueue(t.Node2);
			}
			_ChainNodes = nodes;
			_Count = nodes.OfType<BaseHole>().Sum(h => h.Loading.InitPoints.Count(ip => ip.Selector != null && ip.Selector.IsEBS()));
		}

		/// <summary>
		/// Puts a new logger lead-in on a node (replacing the node's lead-in), with undo, and
		/// returns it.
		/// </summary>
		public static SPEBSLeadin AddToNode(SPBlast blast, BaseNode node, int id, string serialNo, string name,
			CDDefinitions.EBSLoggerType loggerType, bool subMSMode)
		{
			if (node.Leadin != null)
				node.Leadin.Delete(true);
			SPEBSLeadin leadin = new SPEBSLeadin
			{
				ID = id,
				SerialNo = serialNo,
				Name = name,
				LoggerType = loggerType,
				IsSubMSMode = subMSMode
			};
			leadin.Layer = blast.LayerManager.LayerByID(SPTie.TIE_LAYER);
			leadin.StartCoords = node.Coords;
			leadin.Link(node);
			blast.AddEntity(leadin, false);
			blast.UndoManager.MarkForAddUndo(leadin);
			blast.Invalidate(SPInvalidationSet.INVLD_TIMING);
			return leadin;
		}

		public override void Link(BaseNode node)
		{
			base.Link(node);
			_ChainNodes = null;
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return "SPEBSLeadin";
		}

		public override string GetID()
		{
			return "Logger " + _ID;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(_LoggerType.ToString());
			info.Add("Detonators " + Count);
			base.AddInformation(info, grip);
		}

		public override void Invalidate()
		{
			_ChainNodes = null;
			base.Invalidate();
		}

		public override object Clone()
		{
			SPEBSLeadin leadin = new SPEBSLeadin();
			leadin.AssignData(this);
			return leadin;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPEBSLeadin src = anObj as SPEBSLeadin;
			if (src == null)
				throw new Exception("SPEBSLeadin.AssignData anObj is not a SPEBSLeadin");
			_ID = src._ID;
			_LoggerType = src._LoggerType;
			_SerialNo = src._SerialNo;
			_Name = src._Name;
			_IsSubMSMode = src._IsSubMSMode;
			_DetData = src._DetData.Select(d => new IkonDetUpData { DetNum = d.DetNum, Delay = d.Delay, HoleGuid = d.HoleGuid }).ToList();
			_ChainNodes = null;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_ID = rdr.ReadInt("ID", 1);
			_LoggerType = (CDDefinitions.EBSLoggerType)rdr.ReadInt("LoggerType");
			_SerialNo = rdr.ReadString("SerialNo", "");
			_Name = rdr.ReadString("Name", "");
			_IsSubMSMode = rdr.ReadBool("SubMS");
			rdr.ReadList("DetData", _DetData);
			_ChainNodes = null;
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("LoggerType", (int)_LoggerType);
			wrt.WriteValue("SerialNo", _SerialNo);
			wrt.WriteValue("Name", _Name);
			wrt.WriteValue("SubMS", _IsSubMSMode);
			wrt.WriteList("DetData", _DetData);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPEBSLeadinViewObj(this, viewer);
			return null;
		}

		#endregion
	}

	/// <summary>Finds the detonator data of an encoder (the electronic lead-in with that logger number).</summary>
	[XSerializable()]
	public class EncoderDataMgr
	{
		public EncoderDataMgr()
		{
		}

		public EncoderDataMgr(SPBlast owner)
		{
			Owner = owner;
		}

		public SPBlast Owner { get; set; }

		/// <summary>The electronic lead-in with the given logger number, or null.</summary>
		public IEBSDataHolder GetEncoderData(int encoderId)
		{
			return Owner?.GetEBSLeadins().FirstOrDefault(l => l.ID == encoderId);
		}

		// The data lives on the lead-ins; the manager itself stores nothing.
		public void ReadXml(XmlReader reader)
		{
		}

		public void WriteXml(XmlWriter writer)
		{
		}
	}
}
