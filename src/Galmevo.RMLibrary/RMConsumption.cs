// Galmevo.RMLibrary: consumption (quantities of products and drilling a design uses), costs and export exclusions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;

namespace Galmevo.RMLibrary
{
	/// <summary>How a consumption quantity is counted. The ctm* names are the measured-loading spellings.</summary>
	public enum RMConsumptionType
	{
		/// <summary>Items (initiation devices, custom and extra products).</summary>
		RMCONS_NONE = 0, ctmBoostersCheckCoat = RMCONS_NONE,
		/// <summary>Packaged items (cartridges, primers, stemming devices).</summary>
		RMCONS_PACK = 1, ctmExplosives = RMCONS_PACK,
		/// <summary>Bulk explosive mass (kg).</summary>
		RMCONS_DENSITY = 2,
		/// <summary>Explosive sold by the metre (m).</summary>
		RMCONS_REELOFF = 3,
		/// <summary>Stemming volume (m3).</summary>
		RMCONS_VOLUME = 4,
		/// <summary>Initiation product sold by the metre (m).</summary>
		RMCONS_LENGTH = 5, ctmDetonators = RMCONS_LENGTH,
		/// <summary>Drilled length (m).</summary>
		RMCONS_DRILL = 6
	}

	/// <summary>The total of one product (or of drilling at one diameter) counted one way.</summary>
	public class ConsumptionItem
	{
		/// <summary>The product; null for drilling.</summary>
		public BaseResource Resource { get; set; }
		public RMConsumptionType Type { get; set; }
		public double Quantity { get; set; }
		/// <summary>Whole items (a part item counts as one).</summary>
		public int IntQuantity => (int)Math.Ceiling(Quantity - 1e-6);
		/// <summary>Weight of one item (kg) for packaged products.</summary>
		public double PackWeight => (Resource as ExplResource)?.PackWeight ?? 0.0;
		/// <summary>Hole diameter (m) of a drilling item.</summary>
		public double DrillDiameter { get; set; }
		/// <summary>Number of holes (or loadings) that added to this item.</summary>
		public int NumHoles { get; set; }
		/// <summary>Set when a quantity could not be met exactly (e.g. a lead longer than any made).</summary>
		public bool Error { get; set; }

		/// <summary>Unit of Quantity.</summary>
		public string RawUnits
		{
			get
			{
				switch (Type)
				{
					case RMConsumptionType.RMCONS_DENSITY: return "kg";
					case RMConsumptionType.RMCONS_VOLUME: return "m3";
					case RMConsumptionType.RMCONS_REELOFF:
					case RMConsumptionType.RMCONS_LENGTH:
					case RMConsumptionType.RMCONS_DRILL: return "m";
					default: return "items";
				}
			}
		}

		/// <summary>Sort key of the item: its product's pack name, or the drilling diameter.</summary>
		public string ResourceString => Resource?.PackName ?? DrillDiameter.ToString("0000.0000", CultureInfo.InvariantCulture);
	}

	/// <summary>Totals of products and drilling, keyed by product RID (and counting type).</summary>
	public class RMConsumption
	{
		public Dictionary<string, ConsumptionItem> Consumption { get; } = new Dictionary<string, ConsumptionItem>();

		public ConsumptionItem Add(BaseResource res, double quantity, RMConsumptionType type, bool error = false)
		{
			if (res == null)
				return null;
			string key = res.GetRID() + "|" + (int)type;
			if (!Consumption.TryGetValue(key, out ConsumptionItem item))
				Consumption.Add(key, item = new ConsumptionItem { Resource = res, Type = type });
			item.Quantity += quantity;
			item.NumHoles++;
			item.Error |= error;
			return item;
		}

		/// <summary>Adds drilled length (m) at a hole diameter (mm).</summary>
		public ConsumptionItem AddDrilling(double diameter, double length)
		{
			string key = "DRILL|" + diameter.ToString("R", CultureInfo.InvariantCulture);
			if (!Consumption.TryGetValue(key, out ConsumptionItem item))
				Consumption.Add(key, item = new ConsumptionItem { Type = RMConsumptionType.RMCONS_DRILL, DrillDiameter = diameter });
			item.Quantity += length;
			item.NumHoles++;
			return item;
		}

		/// <summary>The hole diameters drilled (mm, rounded to whole mm), smallest first.</summary>
		public List<double> GetSortedHoleDiameters()
		{
			return Consumption.Values.Where(x => x.Type == RMConsumptionType.RMCONS_DRILL).Select(x => Math.Round(x.DrillDiameter)).Distinct().OrderBy(x => x).ToList();
		}
	}

	/// <summary>A product's recorded use on a blast: what was designed and what was used.</summary>
	public class ResourceUsage
	{
		public BaseResource Resource { get; set; }
		public double DesignQuantity { get; set; }
		public double Quantity { get; set; }
	}

	/// <summary>Unit costs of the products of a blast, by RID; saved with the blast.</summary>
	[XSerializable]
	public class RMResourceCostMgr : IXmlSerializable
	{
		public Dictionary<string, double> Costs { get; } = new Dictionary<string, double>();

		/// <summary>Takes the cost of each product the list lacks from the product itself.</summary>
		public void LoadFromResources(IEnumerable<BaseResource> resources)
		{
			foreach (BaseResource res in resources.Where(x => x != null))
				if (!Costs.ContainsKey(res.GetRID()))
					Costs.Add(res.GetRID(), res.Cost);
		}

		public void LoadFromResources(RMResourceMgr resources) => LoadFromResources(resources.Resources);

		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			Costs.Clear();
			string text = (reader as XmlExtendedReader).ReadString("Costs");
			if (!string.IsNullOrEmpty(text))
				foreach (XElement e in XElement.Parse(text).Elements())
					Costs[(string)e.Attribute("RID")] = double.Parse((string)e.Attribute("Cost"), CultureInfo.InvariantCulture);
		}

		public void WriteXml(XmlWriter writer)
		{
			var root = new XElement("Costs", Costs.Select(x => new XElement("Cost", new XAttribute("RID", x.Key), new XAttribute("Cost", x.Value.ToString("R", CultureInfo.InvariantCulture)))));
			(writer as XmlExtendedWriter).WriteValue("Costs", root.ToString(SaveOptions.DisableFormatting));
		}
	}

	/// <summary>RIDs of products left out of an export; saved with the blast.</summary>
	[XSerializable]
	public class RMExclusionList : IXmlSerializable
	{
		public List<string> RIDs { get; } = new List<string>();

		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			RIDs.Clear();
			string text = (reader as XmlExtendedReader).ReadString("RIDs");
			if (!string.IsNullOrEmpty(text))
				RIDs.AddRange(text.Split('\n').Where(x => x != ""));
		}

		public void WriteXml(XmlWriter writer)
		{
			(writer as XmlExtendedWriter).WriteValue("RIDs", string.Join("\n", RIDs));
		}
	}
}
