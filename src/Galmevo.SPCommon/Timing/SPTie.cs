// Galmevo.SPCommon: a surface tie between two nodes, carrying the delay of its product (or a programmed electronic delay).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	[XSerializable()]
	public class SPTie : BaseTie
	{
		/// <summary>Layer of the initiation system (ties and lead-ins).</summary>
		public const int TIE_LAYER = 8;
		/// <summary>Largest sideways offset of a bent tie, as a share of its length (at its middle).</summary>
		private const float BEND_FACTOR = 0.15f;

		/// <summary>Which side a tie bows to (used when adding ties).</summary>
		public enum BendType { None, Left, Right }
		/// <summary>Which side a tie bows to (as drawn).</summary>
		public enum _Bend { None, Left, Right }
		/// <summary>How the line of a tie is drawn: shock tube, wire or cord.</summary>
		public enum _LineStyle { Tube, Wire, Cord }
		/// <summary>How the delay label of a tie is drawn.</summary>
		public enum _LabelStyle { Normal, Boxed, Solid }

		private _Bend _Bent = _Bend.None;
		private string _SelectorRID = "";

		public SPTie()
		{
		}

		public SPTie(BaseNode node1, BaseNode node2, RMISSelector selector, ILayer layer) : base()
		{
			Layer = layer;
			Selector = selector;
			Connect(node1, node2);
		}

		/// <summary>Side the tie bows to.</summary>
		public _Bend Bent
		{
			get { return _Bent; }
			set { _Bent = value; }
		}

		/// <summary>
		/// Sideways offset of the bent tie at a share t (0..1) of its length, as a share of its
		/// length: a parabola that is 0 at both ends and largest at the middle.
		/// </summary>
		public float GetBendDisp(float t)
		{
			if (_Bent == _Bend.None)
				return 0.0f;
			float d = 4.0f * BEND_FACTOR * t * (1.0f - t);
			return _Bent == _Bend.Left ? d : -d;
		}

		/// <summary>Links the tie into its nodes' tie lists (after its nodes were set).</summary>
		public void Link()
		{
			Connect(_Node1, _Node2);
		}

		/// <summary>Follows the nodes after one of them changed: the tie is redrawn and retimed.</summary>
		public void UpdatePosition()
		{
			if (_Owner != null)
				_Owner.Invalidate(SPInvalidationSet.INVLD_TIMING);
		}

		/// <summary>
		/// Adds a tie from one node to another, on the initiation layer of the nodes' owner, with
		/// undo. Returns null when the nodes are the same or already tied that way.
		/// </summary>
		public static SPTie AddTie(BaseNode from, BaseNode to, RMISSelector selector, BendType bend)
		{
			if (from == null || to == null || from == to)
				return null;
			foreach (BaseTie t in from.ForwardTies)
				if (t.Node2 == to)
					return null;
			BaseEntityOwner owner = from.Owner ?? to.Owner;
			SPTie tie = new SPTie(from, to, selector, owner?.LayerManager.LayerByID(TIE_LAYER));
			tie.Bent = (_Bend)bend;
			if (owner != null)
			{
				owner.AddEntity(tie, false);
				owner.UndoManager.MarkForAddUndo(tie);
				owner.Invalidate(SPInvalidationSet.INVLD_TIMING);
			}
			return tie;
		}

		/// <summary>
		/// How a tie of a product is drawn: the number of arrow heads and of marks on the line, the
		/// delay label and its style, filled heads, the line style and whether the marks are barbs.
		/// </summary>
		public static void GetTieDisplayProperties(RMISSelector selector, double programDelay, out int heads, out int labels, out string val,
			out _LabelStyle labelstyle, out bool filled, out _LineStyle linestyle, out bool barbs)
		{
			heads = 1;
			labels = 0;
			val = "";
			labelstyle = _LabelStyle.Normal;
			filled = false;
			linestyle = _LineStyle.Tube;
			barbs = false;
			if (selector == null || selector.IsEmpty())
				return;
			ISResource res = selector.CordResource;
			if (selector.IsEBS())
			{
				// Electronic ties carry the programmed delay, boxed.
				linestyle = _LineStyle.Wire;
				filled = true;
				labelstyle = _LabelStyle.Boxed;
				if (programDelay != ISResource.EBS_UNDEF_TIME)
					val = programDelay.ToString("f0");
				return;
			}
			switch (selector.ItemType)
			{
				case SelectorType.eStop:
				case SelectorType.eOptionalStop:
					// A stop ends the firing: a barb across the line, no head.
					heads = 0;
					labels = selector.ItemType == SelectorType.eStop ? 2 : 1;
					barbs = true;
					linestyle = _LineStyle.Wire;
					return;
				case SelectorType.Exp:
					// Detonating cord fires without delay: chevrons along the line.
					heads = 0;
					labels = 2;
					linestyle = _LineStyle.Cord;
					return;
			}
			if (res != null && res.TieType == ISResource.TIE_CORD)
			{
				heads = 0;
				labels = 2;
				linestyle = _LineStyle.Cord;
				return;
			}
			if (res != null && res.TieType == ISResource.TIE_WIRE)
			{
				heads = 0;
				linestyle = _LineStyle.Wire;
				return;
			}
			// A delay connector: heads count the delay class, the label is the delay.
			double delay = selector.NomDelay;
			heads = delay >= 100.0 ? 3 : delay >= 25.0 ? 2 : 1;
			filled = delay > 0.0;
			val = delay.ToString("f0");
			if (selector.ItemType == SelectorType.ProductDetonatorTimeAdjust || selector.ItemType == SelectorType.ProductConnectorTimeAdjust)
				labelstyle = _LabelStyle.Solid;
		}

		#region Overrides

		public override string ToString()
		{
			return "SPTie";
		}

		public override string GetID()
		{
			return Selector?.Name ?? "Tie";
		}

		public override string GetStatusString()
		{
			return GetID();
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add("Delay " + MeanDelay().ToString("f1"));
			base.AddInformation(info, grip);
		}

		public override object Clone()
		{
			SPTie tie = new SPTie();
			tie.AssignData(this);
			return tie;
		}

		protected override IList GetCollection()
		{
			return null;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			base.AssignData(anObj, assignType);
			SPTie src = anObj as SPTie;
			if (src == null)
				throw new Exception("SPTie.AssignData anObj is not a SPTie");
			_Bent = src._Bent;
			_SelectorRID = src._SelectorRID;
		}

		public override void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			base.ReadXml(reader);
			_SelectorRID = rdr.ReadString("Selector", "");
			_Bent = (_Bend)rdr.ReadInt("Bend", 0);
			// A product the blast no longer holds gives an empty selector; the blast drops such ties after loading.
			RMResourceMgr res = (_Owner as IBlastContext)?.Resources ?? BlastContext.Context?.Resources;
			_Selector = res?.GetSelector(_SelectorRID) ?? new RMISSelector(_SelectorRID);
		}

		public override void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			wrt.WriteValue("Selector", _Selector?.XRID ?? _SelectorRID);
			wrt.WriteValue("Bend", (int)_Bent);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPTieViewObj(this, viewer);
			return null;
		}

		#endregion
	}
}
