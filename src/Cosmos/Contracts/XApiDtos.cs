// Cosmos.XApi: hole tags of the cloud service, and the builders of the hole design and actual-deck posts.
using System;
using System.Collections.Generic;
using System.Linq;
using Cosmos.Holes.Contracts.Post;
using Galmevo.CommonDesign;
using Galmevo.SPCommon;
using Galmevo.Utils;

namespace Cosmos.XApi
{
	/// <summary>Tags the service sets on a hole (sent as these names).</summary>
	public enum HoleTagsEnum
	{
		drilling_designed,
		not_drilled,
		dipped,
		wet,
		redrill,
		abandoned,
		backfill,
		backfill_loaded,
		stemmed,
		explosives_loading_partial,
		explosives_loading_complete,
	}

	public static class HoleTags
	{
		/// <summary>Whether the tag list holds the tag (names compared ignoring case); a null list holds none.</summary>
		public static bool Contains(string[] tags, HoleTagsEnum tag)
		{
			string name = tag.ToString();
			return tags != null && tags.Any(x => string.Equals(x?.Trim(), name, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>Builds the design part of a hole post from the hole's design values.</summary>
	public static class HoleDesignPostDto
	{
		/// <summary>
		/// Geometry in metres and degrees, diameter in metres (the hole holds millimetres). Design
		/// values win over the current ones. Decks come from the design loading; initiators only
		/// when asked for.
		/// </summary>
		internal static HoleDesignPost FromSPHole(SPHole x, bool includeInitiators)
		{
			var collar = x.DesignCoords ?? x.Coords;
			var loading = x.DesignLoading;
			var post = new HoleDesignPost
			{
				CollarX = (decimal)collar.X,
				CollarY = (decimal)collar.Y,
				CollarZ = (decimal)collar.Z,
				Length = (decimal)(x.DesignLength ?? x.Length),
				Angle = (decimal)UnitsMgr.Convert(x.DesignAngle ?? x.Angle, UnitType.Angle, true),
				Bearing = (decimal)UnitsMgr.Convert(x.DesignBearing ?? x.Bearing, UnitType.Angle, true),
				Diameter = (decimal)((x.DesignDiameter ?? x.Diameter) / 1000.0),
				Subdrill = (decimal?)x.DesignSubDrill,
			};
			if (loading != null)
			{
				for (int i = 0; i < loading.Decks.Count; i++)
				{
					HoleLoadingDeck deck = loading.Decks[i];
					if (deck.IsEmpty)
						continue;
					post.Decks.Add(new DeckDesignPost
					{
						Number = i + 1,
						Top = (decimal)deck.DeckStart,
						Length = (decimal)deck.Length,
						ProductId = deck.Explosive?.CosmosID,
						VariantId = deck.Explosive?.CosmosVariantID,
					});
				}
				if (includeInitiators)
				{
					post.Initiators = loading.InitPoints.Select(p => new InitiatorDesignPost
					{
						Depth = (decimal)p.Depth,
						ProductId = p.Selector?.CosmosResource()?.CosmosID,
						PrimerProductId = p.Primer?.CosmosID,
					}).ToList();
				}
			}
			return post;
		}

		/// <summary>
		/// A design can be sent when the hole has a length and a diameter and every loaded deck's
		/// product is known to the service (has its id).
		/// </summary>
		public static bool IsValidToSend(SPHole x)
		{
			double length = x.DesignLength ?? x.Length;
			double diameter = x.DesignDiameter ?? x.Diameter;
			if (length <= 0 || diameter <= 0)
				return false;
			var loading = x.DesignLoading;
			return loading == null || loading.Decks.Where(d => !d.IsEmpty).All(d => d.Explosive.CosmosID.HasValue);
		}

		/// <summary>The first product of an initiator selector that the service knows.</summary>
		private static Galmevo.RMLibrary.ISResource CosmosResource(this Galmevo.RMLibrary.RMISSelector selector)
		{
			return selector.Items.FirstOrDefault(r => r.CosmosID.HasValue);
		}
	}

	public static class ActualDeckArrayPostDto
	{
		/// <summary>One post holding the given deck records (one batch).</summary>
		public static ActualDeckArrayPost FromRecords(List<ActualDeckPost> records)
		{
			return new ActualDeckArrayPost { ActualDecks = records };
		}
	}
}
