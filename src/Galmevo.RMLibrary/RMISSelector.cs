// Galmevo.RMLibrary: selectors, the initiation products grouped by product (one item per lead length).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Galmevo.RMLibrary
{
	/// <summary>What a selector is used for.</summary>
	public enum SelectorType
	{
		/// <summary>An ordinary initiation product.</summary>
		Product = 0,
		/// <summary>Explosive cord used as a tie.</summary>
		Exp,
		/// <summary>Electronic stop (firing ends at this tie).</summary>
		eStop,
		/// <summary>Electronic stop the blaster may skip.</summary>
		eOptionalStop,
		/// <summary>A surface tie made with another system.</summary>
		OTHER_SURFACE,
		/// <summary>A tie of a shot grid.</summary>
		SHOTGRID,
		/// <summary>A signal line tie.</summary>
		SL_TIE,
		/// <summary>Time adjustment added to a detonator's delay.</summary>
		ProductDetonatorTimeAdjust,
		/// <summary>Time adjustment added to a connector's delay.</summary>
		ProductConnectorTimeAdjust
	}

	/// <summary>
	/// The items of one initiation product (same RID without pack), sorted by lead length; ties and
	/// initiation points refer to a selector and pick the length they need from it.
	/// </summary>
	public class RMISSelector
	{
		private readonly List<ISResource> _Items = new List<ISResource>();

		public RMISSelector(string xrid)
		{
			XRID = xrid;
		}

		/// <summary>The RID (without pack) shared by the items.</summary>
		public string XRID { get; }

		public int Count => _Items.Count;

		public ISResource this[int index] => index >= 0 && index < _Items.Count ? _Items[index] : null;

		public IEnumerable<ISResource> Items => _Items;

		public void Add(ISResource res)
		{
			_Items.RemoveAll(x => x.GetRID() == res.GetRID());
			_Items.Add(res);
			_Items.Sort((a, b) => a.UnitLength.CompareTo(b.UnitLength));
		}

		internal void Clear() => _Items.Clear();

		public bool IsEmpty() => _Items.Count == 0;

		public string Name => _Items.Count > 0 ? _Items[0].Name : XRID;

		public SelectorType ItemType => _Items.Count > 0 ? _Items[0].ItemType : SelectorType.Product;

		public bool IsEBS() => _Items.Count > 0 && _Items[0].IsEBS();

		/// <summary>Nominal delay of the product (ms).</summary>
		public double NomDelay => _Items.Count > 0 ? _Items[0].Nom1 : 0.0;

		/// <summary>Variance of the delay (ms²), from the product's scatter.</summary>
		public double Variance => _Items.Count > 0 ? _Items[0].Scatter * _Items[0].Scatter : 0.0;

		public Color DeviceColor => _Items.Count > 0 ? _Items[0].DeviceColor : Color.Black;

		/// <summary>The product a cord or connector tie consumes.</summary>
		public ISResource CordResource => _Items.Count > 0 ? _Items[0] : null;

		/// <summary>Index of the longest lead length.</summary>
		public int LongestAvailable() => _Items.Count - 1;

		/// <summary>Index of the shortest item whose lead reaches the given length, or -1 when none does.</summary>
		public int ShortestToReach(double length) => _Items.FindIndex(x => x.UnitLength >= length - 1e-6);

		public override string ToString() => Name;
	}
}
