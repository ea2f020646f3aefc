// Galmevo.RMLibrary: the products (resources) a blast is loaded and initiated with.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Galmevo.RMLibrary
{
	/// <summary>
	/// A product of the library. Its RID names the product; products sold in several packs or
	/// lead lengths add the pack to the RID (GetRID), and share the RID without it (GetRIDNoPack).
	/// </summary>
	public abstract class BaseResource
	{
		public string RID { get; set; } = "";
		public string Pack { get; set; } = "";
		public string Name { get; set; } = "";
		public string Abbrev { get; set; } = "";
		/// <summary>Dangerous goods class (UN class).</summary>
		public string Group { get; set; } = "";
		/// <summary>The supplier's item code.</summary>
		public string ICICode { get; set; } = "";
		public Guid? CosmosID { get; set; }
		public Guid? CosmosVariantID { get; set; }
		/// <summary>Price of one unit of consumption (item, kg, m or m3).</summary>
		public double Cost { get; set; }

		public string GetRID() => string.IsNullOrEmpty(Pack) ? RID : RID + "/" + Pack;

		public string GetRIDNoPack() => RID;

		/// <summary>Name with the pack, as shown in quantity lists.</summary>
		public virtual string PackName => string.IsNullOrEmpty(Pack) ? Name : Name + " " + Pack;

		public override string ToString() => PackName;

		protected static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";
		protected static double Num(XElement e, string name, double dflt = 0.0) =>
			double.TryParse((string)e.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : dflt;
		protected static bool Flag(XElement e, string name) => string.Equals((string)e.Attribute(name), "true", StringComparison.OrdinalIgnoreCase);
		protected static string Str(double v) => v.ToString("R", CultureInfo.InvariantCulture);

		/// <summary>The element that describes this product in a product list.</summary>
		public virtual XElement ToXml()
		{
			var e = new XElement(ElementName, new XAttribute("RID", RID), new XAttribute("Name", Name));
			Put(e, "Pack", Pack); Put(e, "Abbrev", Abbrev); Put(e, "Group", Group); Put(e, "ICICode", ICICode);
			if (CosmosID.HasValue) e.SetAttributeValue("CosmosID", CosmosID.Value);
			if (CosmosVariantID.HasValue) e.SetAttributeValue("CosmosVariantID", CosmosVariantID.Value);
			if (Cost != 0) e.SetAttributeValue("Cost", Str(Cost));
			return e;
		}

		protected static void Put(XElement e, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
				e.SetAttributeValue(name, value);
		}

		protected static void Put(XElement e, string name, bool value)
		{
			if (value)
				e.SetAttributeValue(name, "true");
		}

		protected static void Put(XElement e, string name, double value)
		{
			if (value != 0)
				e.SetAttributeValue(name, Str(value));
		}

		protected abstract string ElementName { get; }

		protected virtual void ReadFrom(XElement e)
		{
			RID = Attr(e, "RID"); Pack = Attr(e, "Pack"); Name = Attr(e, "Name"); Abbrev = Attr(e, "Abbrev");
			if (Abbrev == "") Abbrev = Name;
			Group = Attr(e, "Group"); ICICode = Attr(e, "ICICode"); Cost = Num(e, "Cost");
			CosmosID = Guid.TryParse(Attr(e, "CosmosID"), out Guid g) ? g : (Guid?)null;
			CosmosVariantID = Guid.TryParse(Attr(e, "CosmosVariantID"), out Guid v) ? v : (Guid?)null;
		}

		/// <summary>Makes the product an element of a product list describes, or null for an unknown element.</summary>
		public static BaseResource FromXml(XElement e)
		{
			BaseResource res;
			switch (e.Name.LocalName)
			{
				case "Explosive": res = new ExplResource(); break;
				case "Initiator": res = new ISResource(); break;
				case "Custom": res = new CustomResource(); break;
				case "Extra": res = new ExtraResource(); break;
				default: return null;
			}
			res.ReadFrom(e);
			return res;
		}
	}

	/// <summary>One row of an explosive's performance table: at a charge diameter (mm) and confinement (MPa), its density and energy.</summary>
	public class CpexRecord
	{
		public double Diameter;
		public double Confinement;
		public double Density;
		public double EffEnergy;
	}

	/// <summary>
	/// An explosive, a primer (booster), or a stemming product. Density is in g/cc (t/m3), pack
	/// length and diameter in m, effective energy in MJ/kg.
	/// </summary>
	public class ExplResource : BaseResource
	{
		/// <summary>RID of the air deck product (an empty deck).</summary>
		public const string RID_AIR = "AIR";

		public double Density { get; set; }
		public double EffEnergy { get; set; }
		public bool Packaged { get; set; }
		public double PackDiam { get; set; }
		public double PackLen { get; set; }
		public bool Stemming { get; set; }
		public bool Decoupled { get; set; }
		public bool Primer { get; set; }
		/// <summary>Sold by the metre (reel-off product, e.g. a tube of explosive).</summary>
		public bool ReelOff { get; set; }
		public Color DeckColor { get; set; } = Color.Red;
		public List<CpexRecord> IdexRecords { get; } = new List<CpexRecord>();
		public List<CpexRecord> CpexRecords { get; } = new List<CpexRecord>();

		protected override string ElementName => "Explosive";

		public bool IsAir() => RID == RID_AIR;

		/// <summary>Weight of one item (kg) of a packaged product: its cartridge volume times density.</summary>
		public double PackWeight => Packaged ? Density * 1000.0 * Math.PI * PackDiam * PackDiam / 4.0 * PackLen : 0.0;

		public override string PackName => Packaged && PackDiam > 0 && PackLen > 0 && string.IsNullOrEmpty(Pack)
			? string.Format(CultureInfo.InvariantCulture, "{0} {1:0.#}x{2:0.#}", Name, PackDiam * 1000.0, PackLen * 1000.0) : base.PackName;

		/// <summary>Mass of product (kg) in a deck of the given length (m) in a hole of the given diameter (m).</summary>
		public double DeckWeight(double length, double holeDiameter)
		{
			if (IsAir() || length <= 0)
				return 0.0;
			if (Packaged && PackLen > 0)
				return Math.Round(length / PackLen, 6) * PackWeight;
			double d = (Decoupled && PackDiam > 0) ? Math.Min(PackDiam, holeDiameter) : holeDiameter;
			return Density * 1000.0 * Math.PI * d * d / 4.0 * length;
		}

		public bool HasIdexRecords() => IdexRecords.Count > 0;

		public bool HasCpexRecords() => CpexRecords.Count > 0;

		/// <summary>
		/// Sets Density and EffEnergy from the performance table at the given confinement (MPa) and charge
		/// diameter (mm): the records of the nearest confinement are interpolated linearly on diameter.
		/// A density below minDensity is raised to it.
		/// </summary>
		public void InterpolateCpexData(double confinement, double diameter, double minDensity)
		{
			List<CpexRecord> table = HasCpexRecords() ? CpexRecords : IdexRecords;
			if (table.Count == 0)
				return;
			double conf = table.OrderBy(x => Math.Abs(x.Confinement - confinement)).First().Confinement;
			var rows = table.Where(x => x.Confinement == conf).OrderBy(x => x.Diameter).ToList();
			CpexRecord lo = rows.LastOrDefault(x => x.Diameter <= diameter) ?? rows[0];
			CpexRecord hi = rows.FirstOrDefault(x => x.Diameter >= diameter) ?? rows[rows.Count - 1];
			double t = hi.Diameter > lo.Diameter ? (diameter - lo.Diameter) / (hi.Diameter - lo.Diameter) : 0.0;
			Density = Math.Max(minDensity, lo.Density + t * (hi.Density - lo.Density));
			EffEnergy = lo.EffEnergy + t * (hi.EffEnergy - lo.EffEnergy);
		}

		public override XElement ToXml()
		{
			XElement e = base.ToXml();
			Put(e, "Density", Density); Put(e, "EffEnergy", EffEnergy); Put(e, "Packaged", Packaged);
			Put(e, "PackDiam", PackDiam); Put(e, "PackLen", PackLen); Put(e, "Stemming", Stemming);
			Put(e, "Decoupled", Decoupled); Put(e, "Primer", Primer); Put(e, "ReelOff", ReelOff);
			e.SetAttributeValue("Color", ColorTranslator.ToHtml(DeckColor));
			foreach (var r in IdexRecords) e.Add(RecordXml("Idex", r));
			foreach (var r in CpexRecords) e.Add(RecordXml("Cpex", r));
			return e;
		}

		private static XElement RecordXml(string name, CpexRecord r) => new XElement(name,
			new XAttribute("Diameter", Str(r.Diameter)), new XAttribute("Confinement", Str(r.Confinement)),
			new XAttribute("Density", Str(r.Density)), new XAttribute("EffEnergy", Str(r.EffEnergy)));

		protected override void ReadFrom(XElement e)
		{
			base.ReadFrom(e);
			Density = Num(e, "Density"); EffEnergy = Num(e, "EffEnergy"); Packaged = Flag(e, "Packaged");
			PackDiam = Num(e, "PackDiam"); PackLen = Num(e, "PackLen"); Stemming = Flag(e, "Stemming");
			Decoupled = Flag(e, "Decoupled"); Primer = Flag(e, "Primer"); ReelOff = Flag(e, "ReelOff");
			string c = Attr(e, "Color");
			DeckColor = c == "" ? (Stemming ? Color.Gray : IsAir() ? Color.White : Color.Red) : ColorTranslator.FromHtml(c);
			foreach (var r in e.Elements())
			{
				var rec = new CpexRecord { Diameter = Num(r, "Diameter"), Confinement = Num(r, "Confinement"), Density = Num(r, "Density"), EffEnergy = Num(r, "EffEnergy") };
				if (r.Name.LocalName == "Idex") IdexRecords.Add(rec);
				else if (r.Name.LocalName == "Cpex") CpexRecords.Add(rec);
			}
		}
	}

	/// <summary>
	/// An initiation system product: detonator, connector, cord or wire. TieType codes the kind
	/// (TIE_* constants); Nom1 and Nom2 are the nominal delays (ms), UnitLength the lead length (m).
	/// </summary>
	public class ISResource : BaseResource
	{
		/// <summary>Time of an electronic detonator that has not been programmed yet.</summary>
		public const double EBS_UNDEF_TIME = -99999.0;
		/// <summary>ID of an electronic detonator that has not been logged.</summary>
		public const uint EBS_UNDEF_ID = 0;

		public const int TIE_INHOLE = 1;
		public const int TIE_DUAL = 2;
		public const int TIE_PYRO_DET = 4;
		public const int TIE_WIRE = 5;
		public const int TIE_CORD = 8;
		public const int TIE_EBS = 13;

		public int TieType { get; set; }
		public double Nom1 { get; set; }
		public double Nom2 { get; set; }
		public int DelayNum { get; set; }
		public double UnitLength { get; set; }
		/// <summary>Standard deviation of the delay (ms).</summary>
		public double Scatter { get; set; }
		public bool SurfaceOnly { get; set; }
		public SelectorType ItemType { get; set; }
		public Color DeviceColor { get; set; } = Color.Black;

		protected override string ElementName => "Initiator";

		/// <summary>Cord and wire are bought by the metre.</summary>
		public bool SoldByLength() => TieType == TIE_CORD || TieType == TIE_WIRE;

		/// <summary>Devices made in several lead lengths (one pack per length).</summary>
		public bool SoldInLengths() => !SoldByLength() && UnitLength > 0;

		public bool IsEBS() => TieType == TIE_EBS;

		public override XElement ToXml()
		{
			XElement e = base.ToXml();
			e.SetAttributeValue("TieType", TieType);
			Put(e, "Nom1", Nom1); Put(e, "Nom2", Nom2); Put(e, "UnitLength", UnitLength); Put(e, "Scatter", Scatter);
			if (DelayNum != 0) e.SetAttributeValue("DelayNum", DelayNum);
			Put(e, "SurfaceOnly", SurfaceOnly);
			if (ItemType != SelectorType.Product) e.SetAttributeValue("ItemType", ItemType);
			e.SetAttributeValue("Color", ColorTranslator.ToHtml(DeviceColor));
			return e;
		}

		protected override void ReadFrom(XElement e)
		{
			base.ReadFrom(e);
			TieType = (int)Num(e, "TieType"); Nom1 = Num(e, "Nom1"); Nom2 = Num(e, "Nom2"); DelayNum = (int)Num(e, "DelayNum");
			UnitLength = Num(e, "UnitLength"); Scatter = Num(e, "Scatter"); SurfaceOnly = Flag(e, "SurfaceOnly");
			ItemType = Enum.TryParse(Attr(e, "ItemType"), out SelectorType st) ? st : SelectorType.Product;
			string c = Attr(e, "Color");
			DeviceColor = c == "" ? Color.Black : ColorTranslator.FromHtml(c);
		}
	}

	/// <summary>A product the user adds by hand: ResType is "EXPL" or "IS", SubType the kind within it.</summary>
	public class CustomResource : BaseResource
	{
		public string ResType { get; set; } = "";
		public string SubType { get; set; } = "";

		protected override string ElementName => "Custom";

		public override XElement ToXml()
		{
			XElement e = base.ToXml();
			Put(e, "ResType", ResType); Put(e, "SubType", SubType);
			return e;
		}

		protected override void ReadFrom(XElement e)
		{
			base.ReadFrom(e);
			ResType = Attr(e, "ResType"); SubType = Attr(e, "SubType");
		}
	}

	/// <summary>Any other item used on the blast (counted by items).</summary>
	public class ExtraResource : BaseResource
	{
		protected override string ElementName => "Extra";
	}
}
