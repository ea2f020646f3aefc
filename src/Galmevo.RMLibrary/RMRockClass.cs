// Galmevo.RMLibrary: rock classes (the rock properties fragmentation and design work from).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Galmevo.RMLibrary
{
	/// <summary>A rock type: density (t/m3), strength (UCS, MPa), Young's modulus (GPa) and rock factor.</summary>
	public class RMRockClass
	{
		/// <summary>Identifies the rock class in saved maps; the name for shipped rocks without one.</summary>
		public string GlobalId { get; set; } = System.Guid.NewGuid().ToString();
		public string Name { get; set; } = "";
		public double Density { get; set; } = 2.6;
		public double UCS { get; set; } = 100.0;
		public double YoungsModulus { get; set; } = 50.0;
		public double RockFactor { get; set; } = 7.0;

		public override string ToString() => Name;

		private static double Num(XElement e, string name, double dflt) =>
			double.TryParse((string)e.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : dflt;

		public static RMRockClass FromXml(XElement e) => new RMRockClass
		{
			GlobalId = (string)e.Attribute("GlobalId") ?? (string)e.Attribute("Name") ?? "",
			Name = (string)e.Attribute("Name") ?? "",
			Density = Num(e, "Density", 2.6),
			UCS = Num(e, "UCS", 100.0),
			YoungsModulus = Num(e, "YoungsModulus", 50.0),
			RockFactor = Num(e, "RockFactor", 7.0)
		};

		public XElement ToXml() => new XElement("Rock", new XAttribute("GlobalId", GlobalId ?? ""), new XAttribute("Name", Name),
			new XAttribute("Density", Density.ToString("R", CultureInfo.InvariantCulture)),
			new XAttribute("UCS", UCS.ToString("R", CultureInfo.InvariantCulture)),
			new XAttribute("YoungsModulus", YoungsModulus.ToString("R", CultureInfo.InvariantCulture)),
			new XAttribute("RockFactor", RockFactor.ToString("R", CultureInfo.InvariantCulture)));
	}

	/// <summary>The rock classes of the library; edits are kept by UpdateLibrary.</summary>
	public class RMRockClassMgr
	{
		public List<RMRockClass> Rocks { get; } = RMLibraryMgr.LoadRocks();

		/// <summary>Saves the rock classes to the user's rock file.</summary>
		public void UpdateLibrary()
		{
			string dir = Path.GetDirectoryName(RMLibraryMgr.RockLibraryFile);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			new XDocument(new XElement("Rocks", Rocks.Select(x => x.ToXml()))).Save(RMLibraryMgr.RockLibraryFile);
		}
	}
}
