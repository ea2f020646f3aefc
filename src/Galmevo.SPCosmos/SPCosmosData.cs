// Galmevo.SPCommon: the cloud service's data kept on holes and blasts (measurements, initiators, hole states, product lookup).
using System;
using System.Collections.Generic;
using System.Linq;
using Cosmos.Holes.Contracts;
using Cosmos.Holes.Contracts.Get;
using Cosmos.Products.Contracts;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>How an initiator or accessory reported by the service counts in the hole.</summary>
	public enum ActualInitiatorType
	{
		Unknown,
		Actual,
		Booster,
		Generic_Booster,
		Cast_Booster,
		Stemming,
		Accessory,
		Debris_Guard,
		Gas_Tube,
		USR_AddedPar,
		USR_AddedMinDelay,
		USR_AddedMaxDelay,
		USR_DiscountedActual,
	}
}

namespace Galmevo.SPCommon.Classes
{
	/// <summary>The states of a hole that the service's tags tell.</summary>
	[Flags]
	public enum CosmosHoleStateFlags
	{
		None = 0,
		Designed = 1 << 0,
		Drilled = 1 << 1,
		NotDrilled = 1 << 2,
		Abandoned = 1 << 3,
		Dipped = 1 << 4,
		PartiallyLoaded = 1 << 5,
		FullyLoaded = 1 << 6,
		Redrilled = 1 << 7,
		RedrillRequired = 1 << 8,
		BackfillRequired = 1 << 9,
		Backfilled = 1 << 10,
		Stemmed = 1 << 11,
		Wet = 1 << 12,
		All = (1 << 13) - 1,
	}

	/// <summary>An initiator fitted in the hole, as the service reported it.</summary>
	public interface IActualInitiatorClass
	{
		ActualInitiatorType InitiatorType { get; }
		string ProductName { get; }
		double? Depth { get; }
	}

	/// <summary>One hole measurement kept on the hole (times in UTC).</summary>
	public class SPCosmosHoleMeasurement : ICloneable
	{
		public enum PropertyEnum
		{
			Length,
			NotDrilled,
			DepthToWater,
			DepthToWetSides,
			Diameter,
			Temperature,
			Abandoned,
		}

		public Guid Id { get; set; }
		public string HoleName { get; set; }
		public PropertyEnum Property { get; set; }
		public string Value { get; set; }
		public DateTime? TimeOccurred { get; set; }
		public string DeviceName { get; set; }
		public string EquipmentName { get; set; }
		public string UserName { get; set; }

		public DateTime? TimeOccurredLocal => TimeOccurred?.ToLocalTime();

		public SPCosmosHoleMeasurement()
		{
		}

		/// <summary>
		/// From the service's record. LengthAbandoned is the not-drilled flag, Water the depth to
		/// water and WaterReduction the depth to the wet sides.
		/// </summary>
		public SPCosmosHoleMeasurement(HoleMeasurement meas)
		{
			Id = meas.Id;
			HoleName = meas.HoleName;
			Property = ToProperty(meas.Property);
			Value = meas.Value;
			TimeOccurred = DateTime.SpecifyKind(meas.TimeOccurred.Kind == DateTimeKind.Local ? meas.TimeOccurred.ToUniversalTime() : meas.TimeOccurred, DateTimeKind.Utc);
			DeviceName = meas.DeviceName;
			EquipmentName = meas.EquipmentName;
			UserName = meas.UserName;
		}

		private static PropertyEnum ToProperty(HoleMeasurementProperty property)
		{
			switch (property)
			{
				case HoleMeasurementProperty.LengthAbandoned: return PropertyEnum.NotDrilled;
				case HoleMeasurementProperty.Water: return PropertyEnum.DepthToWater;
				case HoleMeasurementProperty.WaterReduction: return PropertyEnum.DepthToWetSides;
				case HoleMeasurementProperty.Diameter: return PropertyEnum.Diameter;
				case HoleMeasurementProperty.Temperature: return PropertyEnum.Temperature;
				case HoleMeasurementProperty.Abandoned: return PropertyEnum.Abandoned;
				default: return PropertyEnum.Length;
			}
		}

		public object Clone() => MemberwiseClone();
	}

	/// <summary>One deck measurement kept on the hole; AugmentedValue is the readable form (a product name).</summary>
	public class SPCosmosDeckMeasurement : ICloneable
	{
		public enum DeckPropertyEnum
		{
			ProductID,
			VariantID,
			Weight,
			Stemming,
			Horizon,
			Length,
			Initiator,
			Explosive,
		}

		public Guid Id { get; set; }
		public string HoleName { get; set; }
		public int DeckNumber { get; set; }
		public DeckPropertyEnum Property { get; set; }
		public string Value { get; set; }
		public string AugmentedValue { get; set; }
		public DateTime? TimeOccurred { get; set; }
		public string DeviceName { get; set; }
		public string EquipmentName { get; set; }
		public string UserName { get; set; }

		public SPCosmosDeckMeasurement()
		{
		}

		public SPCosmosDeckMeasurement(DeckMeasurement meas)
		{
			Id = meas.Id;
			HoleName = meas.HoleName;
			DeckNumber = meas.DeckNumber;
			Property = (DeckPropertyEnum)Enum.Parse(typeof(DeckPropertyEnum), meas.Property.ToString());
			Value = meas.Value;
			AugmentedValue = meas.Value;
			TimeOccurred = DateTime.SpecifyKind(meas.TimeOccurred.Kind == DateTimeKind.Local ? meas.TimeOccurred.ToUniversalTime() : meas.TimeOccurred, DateTimeKind.Utc);
			DeviceName = meas.DeviceName;
			EquipmentName = meas.EquipmentName;
			UserName = meas.UserName;
		}

		public object Clone() => MemberwiseClone();
	}

	/// <summary>An initiator, booster or accessory the service reported in the hole, with its library names.</summary>
	public class SPCosmosInitiator : IActualInitiatorClass, ICloneable
	{
		public Guid? ProductId { get; set; }
		public Guid? VariantId { get; set; }
		public double? Depth { get; set; }
		public ActualInitiatorType InitiatorType { get; set; }
		public string ProductName { get; set; }
		public string PackName { get; set; }
		public string Abbreviation { get; set; }

		public SPCosmosInitiator()
		{
		}

		public SPCosmosInitiator(HoleAccessory accessory)
		{
			ProductId = accessory.ProductId;
			VariantId = accessory.VariantId;
			Depth = accessory.Depth;
		}

		public override bool Equals(object obj)
		{
			return obj is SPCosmosInitiator o && o.ProductId == ProductId && o.VariantId == VariantId && o.Depth == Depth
				&& o.InitiatorType == InitiatorType && o.ProductName == ProductName && o.PackName == PackName && o.Abbreviation == Abbreviation;
		}

		public override int GetHashCode() => (ProductId?.GetHashCode() ?? 0) ^ (VariantId?.GetHashCode() ?? 0) ^ (Depth?.GetHashCode() ?? 0) ^ (int)InitiatorType;

		public object Clone() => MemberwiseClone();
	}

	/// <summary>Links the library's products to the service's product ids, and lists the ids it did not know.</summary>
	public static class CosmosProductLookup
	{
		private static readonly List<MissingProduct> _MissingProducts = new List<MissingProduct>();

		/// <summary>Service products met that the library has no product for (each once).</summary>
		public static IReadOnlyList<MissingProduct> MissingProducts
		{
			get { lock (_MissingProducts) return _MissingProducts.ToList(); }
		}

		/// <summary>A service product id (and variant) that the library does not know; creating one records it.</summary>
		public class MissingProduct
		{
			public Guid? ProductId { get; }
			public Guid? VariantId { get; }
			public string Name { get; }

			public MissingProduct(Guid? productId, Guid? variantId, string name)
			{
				ProductId = productId;
				VariantId = variantId;
				Name = name;
				lock (_MissingProducts)
				{
					if (!_MissingProducts.Any(x => x.ProductId == productId && x.VariantId == variantId))
						_MissingProducts.Add(this);
				}
			}
		}

		/// <summary>
		/// Gives each library product the id of the service product with the same abbreviation or
		/// name (ignoring case), and the id of the variant named like its pack. Resources default to
		/// the current blast's. Returns how many library products got an id.
		/// </summary>
		public static int SetCosmosId(List<Product> products, RMResourceMgr resources)
		{
			resources = resources ?? BlastContext.Context?.Resources;
			if (products == null || resources == null)
				return 0;
			int count = 0;
			foreach (BaseResource res in resources.Resources)
			{
				Product product = products.FirstOrDefault(p => Same(p.Abbreviation, res.Abbrev)) ?? products.FirstOrDefault(p => Same(p.Name, res.Name));
				if (product == null)
					continue;
				res.CosmosID = product.Id;
				ProductVariant variant = product.Variants?.FirstOrDefault(v => !string.IsNullOrEmpty(res.Pack) && Same(v.Name, res.Pack));
				if (variant != null)
					res.CosmosVariantID = variant.Id;
				count++;
			}
			// The id lookup is rebuilt from the new ids.
			resources.UpdateTieIndex();
			return count;
		}

		private static bool Same(string a, string b) => !string.IsNullOrWhiteSpace(a) && string.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>The plan's notes as last read from the service (saved with the blast).</summary>
	public class CosmosPlanNoteMgr
	{
		public List<PlanNote> Notes { get; set; } = new List<PlanNote>();
	}

	/// <summary>Accessories the service records for the plan as a whole rather than for a hole (saved with the blast).</summary>
	public class CosmosPlanLevelAccessories
	{
		public List<HoleAccessory> Accessories { get; set; } = new List<HoleAccessory>();
	}
}
