// Galmevo.SPCommon: the blast's timing calculations: surface firing times from the lead-ins along the ties, and the electronic loggers' chains.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Times the firing network. A node fires at the delay of its lead-in, or at its programmed
	/// electronic time; the firing then runs along the ties, each adding its delay (nominal, mean
	/// and variance), and every node takes the earliest time that reaches it. Stop ties end the
	/// firing. The holes' charges are then timed from their surface times.
	/// </summary>
	public class SPTimingCalc : BaseCalculation
	{
		public const int INVALIDATIONS = SPInvalidationSet.INVLD_TIMING | SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA;

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(INVALIDATIONS))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			BaseEntityOwner owner = Owner as BaseEntityOwner;
			if (owner == null)
				return;
			List<BaseNode> nodes = owner.Entities().OfType<BaseNode>().ToList();
			CalculateTimes(nodes, owner.Entities().OfType<SPLeadin>());
		}

		/// <summary>Sets the firing times of the nodes from the lead-ins along the ties.</summary>
		public static void CalculateTimes(IList<BaseNode> nodes, IEnumerable<SPLeadin> leadins)
		{
			foreach (BaseNode n in nodes)
				n.ClearTimes();
			// Holes fired only by programmed electronics take their time from their detonators.
			foreach (BaseHole h in nodes.OfType<BaseHole>())
				h.CalcInholeTiming();
			foreach (SPLeadin l in leadins)
			{
				if (l.Node == null || l.Delay >= l.Node.NominalTime)
					continue;
				l.Node.NominalTime = l.Delay;
				l.Node.MeanTime = l.Delay;
				l.Node.Variance = 0.0;
			}

			// Earliest-first walk along the ties (every delay is at least zero).
			var index = new Dictionary<BaseNode, int>();
			for (int i = 0; i < nodes.Count; i++)
				index[nodes[i]] = i;
			var queue = new SortedSet<Tuple<double, int>>();
			foreach (BaseNode n in nodes)
				if (n.NominalTime < BaseNode.MAX_FIRING_TIME)
					queue.Add(Tuple.Create(n.NominalTime, index[n]));
			var done = new HashSet<BaseNode>();
			while (queue.Count > 0)
			{
				Tuple<double, int> first = queue.Min;
				queue.Remove(first);
				BaseNode n = nodes[first.Item2];
				if (!done.Add(n))
					continue;
				foreach (BaseTie tie in n.ForwardTies)
				{
					BaseNode to = tie.Node2;
					if (to == null || done.Contains(to) || !index.ContainsKey(to) || IsStop(tie))
						continue;
					double nominal = n.NominalTime + (tie.IsEBS() ? tie.ProgramDelay : tie.Selector?.NomDelay ?? 0.0);
					if (nominal >= to.NominalTime)
						continue;
					queue.Remove(Tuple.Create(to.NominalTime, index[to]));
					to.NominalTime = nominal;
					to.MeanTime = n.MeanTime + tie.MeanDelay();
					to.Variance = n.Variance + tie.Variance();
					queue.Add(Tuple.Create(nominal, index[to]));
				}
			}
			// The charges fire at their holes' surface times plus the in-hole delays.
			foreach (BaseHole h in nodes.OfType<BaseHole>())
				h.CalcInholeTiming();
		}

		private static bool IsStop(BaseTie tie)
		{
			SelectorType t = tie.Selector?.ItemType ?? SelectorType.Product;
			return t == SelectorType.eStop || t == SelectorType.eOptionalStop;
		}
	}

	/// <summary>Walks each electronic logger's chain again (its nodes and detonator count) when the network changes.</summary>
	public class SPEBSTimingCalc : BaseCalculation
	{
		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(SPTimingCalc.INVALIDATIONS))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			BaseEntityOwner owner = Owner as BaseEntityOwner;
			if (owner == null)
				return;
			foreach (SPEBSLeadin l in owner.Entities().OfType<SPEBSLeadin>())
			{
				l.UpdateLogger();
				int max = BlastContext.Context?.SPDefaultValues?.EBSMaxDetsPerLogger(l.LoggerType) ?? int.MaxValue;
				if (l.Count > max)
					problems?.Add(string.Format("{0}: {1} detonators, more than the {2} it can fire", l.GetID(), l.Count, max));
			}
		}
	}
}
