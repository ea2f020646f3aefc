// Cloud service contracts: hole and deck measurements, plan notes and the hole and actual-deck posts, as JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cosmos.Holes.Contracts
{
	/// <summary>Hole properties measured in the field (sent as their names through a StringEnumConverter).</summary>
	public enum HoleMeasurementProperty
	{
		/// <summary>
		/// Json.NET writes enums as numbers by default, so member order matters wherever no
		/// StringEnumConverter is used; with the converter, as in the ToJson methods, renaming a
		/// member changes the text sent instead.
		/// </summary>
		Length,
		LengthAbandoned,
		Water,
		WaterReduction,
		Diameter,
		Temperature,
		Abandoned,
	}

	/// <summary>Deck properties measured while loading (sent as their names).</summary>
	public enum DeckMeasurementProperty
	{
		/// <summary>
		/// Length here is a different type's member from HoleMeasurementProperty.Length, so the two
		/// enums can change independently without clashing.
		/// </summary>
		ProductID,
		VariantID,
		Weight,
		Stemming,
		Horizon,
		Length,
		Initiator,
		Explosive,
	}
}

namespace Cosmos.Holes.Contracts.Get
{
	/// <summary>
	/// Value is text for every property, so what it means depends on Property; for example a Water
	/// reading and a Diameter reading both arrive as strings.
	/// </summary>
	public class HoleMeasurement
	{
		[JsonProperty("id")] public Guid Id { get; set; }
		[JsonProperty("holeId")] public Guid HoleId { get; set; }
		[JsonProperty("holeName")] public string HoleName { get; set; }
		[JsonProperty("property")] public HoleMeasurementProperty Property { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
		/// <summary>
		/// Json.NET writes DateTime as ISO 8601 and follows its Kind: Utc values end in Z, Local
		/// values carry an offset, and Unspecified values carry neither.
		/// </summary>
		[JsonProperty("timeOccurred")] public DateTime TimeOccurred { get; set; }
		[JsonProperty("deviceName")] public string DeviceName { get; set; }
		[JsonProperty("equipmentName")] public string EquipmentName { get; set; }
		[JsonProperty("userName")] public string UserName { get; set; }
	}

	public class HoleMeasurementArray
	{
		/// <summary>
		/// Starting with an empty list means a new array is written as "measurements": [] rather
		/// than null, and deserializing by default adds items into this list.
		/// </summary>
		[JsonProperty("measurements")] public List<HoleMeasurement> Measurements { get; set; } = new List<HoleMeasurement>();
	}

	public class DeckMeasurement
	{
		[JsonProperty("id")] public Guid Id { get; set; }
		[JsonProperty("holeId")] public Guid HoleId { get; set; }
		[JsonProperty("holeName")] public string HoleName { get; set; }
		[JsonProperty("deckNumber")] public int DeckNumber { get; set; }
		[JsonProperty("property")] public DeckMeasurementProperty Property { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
		[JsonProperty("timeOccurred")] public DateTime TimeOccurred { get; set; }
		[JsonProperty("deviceName")] public string DeviceName { get; set; }
		[JsonProperty("equipmentName")] public string EquipmentName { get; set; }
		[JsonProperty("userName")] public string UserName { get; set; }
	}

	public class DeckMeasurementArray
	{
		[JsonProperty("measurements")] public List<DeckMeasurement> Measurements { get; set; } = new List<DeckMeasurement>();

		/// <summary>
		/// Writes indented JSON under the JsonProperty names, with enum values as names; for
		/// example a Weight measurement of deck 2 gives "deckNumber": 2 and "property": "Weight".
		/// </summary>
		public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
	}

	/// <summary>An initiator, booster or accessory fitted in a hole.</summary>
	public class HoleAccessory
	{
		[JsonProperty("productId")] public Guid ProductId { get; set; }
		/// <summary>
		/// Null optional values are still written, as "variantId": null, because the serializer
		/// settings here keep nulls.
		/// </summary>
		[JsonProperty("variantId")] public Guid? VariantId { get; set; }
		[JsonProperty("depth")] public double? Depth { get; set; }
	}

	public class PlanNote
	{
		[JsonProperty("note")] public string Note { get; set; }
		[JsonProperty("userName")] public string UserName { get; set; }
		[JsonProperty("deviceName")] public string DeviceName { get; set; }
		[JsonProperty("equipmentName")] public string EquipmentName { get; set; }
		[JsonProperty("timeOccurred")] public DateTime TimeOccurred { get; set; }
	}

	public class PlanNoteArray
	{
		[JsonProperty("notes")] public List<PlanNote> Notes { get; set; } = new List<PlanNote>();
	}
}

namespace Cosmos.Holes.Contracts.Post
{
	/// <summary>
	/// Unlike the Get contract, there is no id or holeId; the hole is named only by HoleName.
	/// </summary>
	public class HoleMeasurementPost
	{
		[JsonProperty("holeName")] public string HoleName { get; set; }
		[JsonProperty("property")] public HoleMeasurementProperty Property { get; set; }
		[JsonProperty("value")] public string Value { get; set; }
		[JsonProperty("timeOccurred")] public DateTime TimeOccurred { get; set; }
		[JsonProperty("deviceName")] public string DeviceName { get; set; }
		[JsonProperty("userName")] public string UserName { get; set; }
	}

	/// <summary>One designed deck: its top depth and length from the collar, and its product.</summary>
	public class DeckDesignPost
	{
		[JsonProperty("number")] public int Number { get; set; }
		/// <summary>
		/// Decimal keeps depths such as 1.25 exactly as given when written to JSON, with no binary
		/// rounding.
		/// </summary>
		[JsonProperty("top")] public decimal Top { get; set; }
		[JsonProperty("length")] public decimal Length { get; set; }
		[JsonProperty("productId")] public Guid? ProductId { get; set; }
		[JsonProperty("variantId")] public Guid? VariantId { get; set; }
	}

	/// <summary>One designed initiator: its depth from the collar and its product.</summary>
	public class InitiatorDesignPost
	{
		[JsonProperty("depth")] public decimal Depth { get; set; }
		[JsonProperty("productId")] public Guid? ProductId { get; set; }
		[JsonProperty("primerProductId")] public Guid? PrimerProductId { get; set; }
	}

	/// <summary>The designed geometry (metres, degrees) and loading of a hole.</summary>
	public class HoleDesignPost
	{
		[JsonProperty("collarX")] public decimal CollarX { get; set; }
		[JsonProperty("collarY")] public decimal CollarY { get; set; }
		[JsonProperty("collarZ")] public decimal CollarZ { get; set; }
		[JsonProperty("length")] public decimal Length { get; set; }
		[JsonProperty("angle")] public decimal Angle { get; set; }
		[JsonProperty("bearing")] public decimal Bearing { get; set; }
		[JsonProperty("diameter")] public decimal Diameter { get; set; }
		[JsonProperty("subdrill")] public decimal? Subdrill { get; set; }
		[JsonProperty("decks")] public List<DeckDesignPost> Decks { get; set; } = new List<DeckDesignPost>();
		/// <summary>
		/// Unlike Decks, this list starts null, so a design with no initiators set is written as
		/// "initiators": null rather than an empty array.
		/// </summary>
		[JsonProperty("initiators")] public List<InitiatorDesignPost> Initiators { get; set; }
	}

	public class HolePost
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("holeType")] public string HoleType { get; set; }
		[JsonProperty("materialType")] public string MaterialType { get; set; }
		[JsonProperty("design")] public HoleDesignPost Design { get; set; }
		[JsonProperty("gradeZ")] public decimal? GradeZ { get; set; }
		/// <summary>
		/// A dictionary is written as a JSON object whose int keys become strings, in ascending key
		/// order; for example keys 2 and 1 give {"1": ..., "2": ...}.
		/// </summary>
		[JsonProperty("strataIntercepts")] public SortedList<int, decimal> StrataIntercepts { get; set; }
		/// <summary>
		/// These flags are always written, false included, because default values are not skipped.
		/// </summary>
		[JsonProperty("disableChangeDesignRules")] public bool DisableChangeDesignRules { get; set; }
		[JsonProperty("disableChangeInitiatorDesignRules")] public bool DisableChangeInitiatorDesignRules { get; set; }
		[JsonProperty("allowTruncatedDesign")] public bool AllowTruncatedDesign { get; set; }
		[JsonProperty("hasProfileTrace")] public bool HasProfileTrace { get; set; }
	}

	/// <summary>The loaded values of one deck; deck 0 is the backfill.</summary>
	public class ActualDeckPost
	{
		[JsonProperty("holeName")] public string HoleName { get; set; }
		[JsonProperty("number")] public int Number { get; set; }
		/// <summary>
		/// Unlike VariantId, ProductId is not nullable, so an unset ProductId is still written as a
		/// Guid value rather than null.
		/// </summary>
		[JsonProperty("productId")] public Guid ProductId { get; set; }
		[JsonProperty("variantId")] public Guid? VariantId { get; set; }
		[JsonProperty("weight")] public decimal? Weight { get; set; }
		[JsonProperty("horizon")] public decimal? Horizon { get; set; }
		[JsonProperty("itemCount")] public int? ItemCount { get; set; }
	}

	public class ActualDeckArrayPost
	{
		[JsonProperty("actualDecks")] public List<ActualDeckPost> ActualDecks { get; set; } = new List<ActualDeckPost>();

		/// <summary>
		/// Produces the same format as DeckMeasurementArray.ToJson, with nullable fields such as
		/// weight and itemCount written as null when unset.
		/// </summary>
		public string ToJson() => JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter());
	}
}
