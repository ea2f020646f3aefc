// Galmevo.SPCommon: one hole's row of the actual-loading grid (decks as the cloud service counts them), sent to and read from the service.
using System;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;

namespace Galmevo.SPCommon.Classes
{
	/// <summary>
	/// Deck 0 is the backfill at the toe; decks 1 to MAX_DECKS are the decks above it from the
	/// bottom up (the collar stemming is not a deck). Horizon is the depth of a deck's top (m),
	/// Weight its mass (kg) and Quantity its item count (packaged products).
	/// </summary>
	public class LoadingGridRecord
	{
		public const int MAX_DECKS = 10;

		private class DeckValues
		{
			public string RID;
			public double? Weight;
			public double? Horizon;
			public double? Quantity;
			public bool Edited;
			public bool FromCosmos;
		}

		private readonly DeckValues[] _Decks = Enumerable.Range(0, MAX_DECKS + 1).Select(x => new DeckValues()).ToArray();

		public SPHole Hole { get; }

		public string HoleId => Hole.HoleID;

		/// <summary>A row showing the hole's actual loading.</summary>
		public LoadingGridRecord(SPHole hole)
		{
			Hole = hole;
			HoleLoading loading = hole.ActualLoading;
			if (loading == null)
				return;
			var decks = loading.Decks.ToList();
			// The collar stemming is not a grid deck.
			if (decks.Count > 1 && decks[0].IsStemming)
				decks.RemoveAt(0);
			decks.Reverse();
			int number = decks.Count > 0 && decks[0].IsStemming ? 0 : 1;
			foreach (HoleLoadingDeck deck in decks)
			{
				if (number > MAX_DECKS)
					break;
				if (deck.Explosive != null && !deck.IsEmpty)
				{
					DeckValues v = _Decks[number];
					v.RID = deck.Explosive.GetRID();
					v.Horizon = deck.DeckStart;
					if (deck.Explosive.Packaged)
						v.Quantity = deck.RoundedNItems;
					else if (!deck.Explosive.Stemming)
						v.Weight = deck.Weight;
				}
				number++;
			}
		}

		private static RMResourceMgr _Library;

		/// <summary>The product of a RID, from the current blast's products (the library's without a blast).</summary>
		private static ExplResource Product(string rid)
		{
			if (string.IsNullOrEmpty(rid))
				return null;
			RMResourceMgr resources = BlastContext.Context?.Resources ?? (_Library ?? (_Library = new RMResourceMgr()));
			return resources.GetResource(rid) as ExplResource;
		}

		public bool HasDeck(int deck) => deck >= 0 && deck <= MAX_DECKS && !string.IsNullOrEmpty(_Decks[deck].RID);

		/// <summary>Whether the user changed any deck since the row was made or read.</summary>
		public bool HasUpdatedData() => _Decks.Any(x => x.Edited);

		/// <summary>Whether any deck holds values read from the service.</summary>
		public bool HasCosmosData() => _Decks.Any(x => x.FromCosmos);

		public void GetDeckValues(int deck, out string productAbbrev, out double? weight, out double? horizon, out double? quantity, out ExplResource product)
		{
			DeckValues v = _Decks[deck];
			product = Product(v.RID);
			productAbbrev = product?.Abbrev;
			weight = v.Weight;
			horizon = v.Horizon;
			quantity = v.Quantity;
		}

		/// <summary>Values entered by the user; they are sent with the next send.</summary>
		public void SetDeckValues(int deck, string rid, double? horizon, double? quantity, double? weight)
		{
			DeckValues v = _Decks[deck];
			v.RID = rid;
			v.Horizon = horizon;
			v.Quantity = quantity;
			v.Weight = weight;
			v.Edited = true;
		}

		/// <summary>
		/// Values read from the service; they replace the deck's and are not sent back. amount is the
		/// service's Weight measurement (the item count of a packaged product, else the mass) and
		/// stemming its Stemming measurement (the mass of a stemming deck).
		/// </summary>
		public void SetDeckCosmosValues(int deck, string rid, double? horizon, double? amount, double? stemming)
		{
			DeckValues v = _Decks[deck];
			bool packaged = Product(rid)?.Packaged ?? false;
			v.RID = rid;
			v.Horizon = horizon;
			v.Quantity = packaged ? amount : null;
			v.Weight = packaged ? null : amount ?? stemming;
			v.Edited = false;
			v.FromCosmos = true;
		}

		/// <summary>Empties every deck.</summary>
		public void ClearActuals()
		{
			for (int i = 0; i <= MAX_DECKS; i++)
				_Decks[i] = new DeckValues();
		}

		/// <summary>
		/// Rebuilds the hole's actual loading from the decks, bottom up. A deck reaches from its
		/// horizon down to the deck below (or the toe); without a horizon its length comes from its
		/// item count or weight. What is left above the top deck becomes collar stemming.
		/// </summary>
		public void UpdateActualLoading()
		{
			HoleLoading loading = Hole.ActualLoading;
			if (loading == null || !_Decks.Any(x => !string.IsNullOrEmpty(x.RID)))
				return;
			loading.EmptyHole();
			loading.LoadingType = HoleLoadingType.ltManual;
			double diameter = Hole.Diameter / 1000.0;
			double bottom = Hole.Length;
			for (int i = 0; i <= MAX_DECKS; i++)
			{
				DeckValues v = _Decks[i];
				ExplResource product = Product(v.RID);
				if (product == null)
					continue;
				double length;
				if (v.Horizon.HasValue)
					length = bottom - v.Horizon.Value;
				else if (product.Packaged && product.PackLen > 0 && v.Quantity.HasValue)
					length = v.Quantity.Value * product.PackLen;
				else if (v.Weight.HasValue && product.DeckWeight(1.0, diameter) > 0)
					length = v.Weight.Value / product.DeckWeight(1.0, diameter);
				else
					length = 0.0;
				length = Math.Max(0.0, Math.Min(length, bottom));
				HoleLoadingDeck deck = loading.AddDeck(0, product.Stemming ? HoleDeckType.Stemming : HoleDeckType.Charge);
				deck.Explosive = product;
				deck.Length = length;
				if (v.Horizon.HasValue)
					deck.ActualsEnteredForProperties |= DeckProperties.Depth;
				if (v.Weight.HasValue && !product.Packaged && !product.Stemming)
					deck.Weight = v.Weight.Value;
				bottom -= length;
			}
			if (bottom > 0.001)
				loading.AddDeck(0, HoleDeckType.Stemming).Length = bottom;
			loading.UpdatePositions();
		}
	}
}
