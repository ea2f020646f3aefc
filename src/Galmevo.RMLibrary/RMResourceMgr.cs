// Galmevo.RMLibrary: the product managers (the library, a blast's products and selectors, pick lists).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Adapa.WinForms;

namespace Galmevo.RMLibrary
{
	/// <summary>
	/// The product library shipped with the program (Products.xml, an embedded resource), or a
	/// library file the user points to.
	/// </summary>
	public static class RMLibraryMgr
	{
		private const string ProductsResource = "Galmevo.RMLibrary.Products.xml";
		private const string RocksResource = "Galmevo.RMLibrary.Rocks.xml";

		/// <summary>A product list file used instead of the shipped one; empty for the shipped list.</summary>
		public static string LibraryFile { get; set; } = "";

		/// <summary>The rock list file the user's rock edits are saved to (and read from once it exists).</summary>
		public static string RockLibraryFile { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RMLibrary", "Rocks.xml");

		/// <summary>Reads the products of the library, each a new object.</summary>
		public static List<BaseResource> LoadProducts()
		{
			XDocument doc = !string.IsNullOrEmpty(LibraryFile) && File.Exists(LibraryFile) ? XDocument.Load(LibraryFile) : LoadEmbedded(ProductsResource);
			return ReadProducts(doc?.Root);
		}

		public static List<BaseResource> ReadProducts(XElement root)
		{
			var list = new List<BaseResource>();
			if (root != null)
				foreach (XElement e in root.Elements())
				{
					BaseResource res = BaseResource.FromXml(e);
					if (res != null)
						list.Add(res);
				}
			return list;
		}

		public static XElement WriteProducts(IEnumerable<BaseResource> products) =>
			new XElement("Products", products.Select(x => x.ToXml()));

		/// <summary>Reads the rock classes: the user's rock file when there is one, else the shipped list.</summary>
		public static List<RMRockClass> LoadRocks()
		{
			XDocument doc = !string.IsNullOrEmpty(RockLibraryFile) && File.Exists(RockLibraryFile) ? XDocument.Load(RockLibraryFile) : LoadEmbedded(RocksResource);
			return doc?.Root?.Elements("Rock").Select(RMRockClass.FromXml).ToList() ?? new List<RMRockClass>();
		}

		private static XDocument LoadEmbedded(string name)
		{
			Assembly asm = typeof(RMLibraryMgr).Assembly;
			string found = asm.GetManifestResourceNames().FirstOrDefault(x => x == name || x.EndsWith("." + name.Substring(name.IndexOf(".RMLibrary.") + 11)));
			if (found != null)
				using (Stream s = asm.GetManifestResourceStream(found))
					return XDocument.Load(s);
			// Not embedded: the file beside the assembly.
			string path = Path.Combine(Path.GetDirectoryName(asm.Location) ?? "", name.Substring(name.IndexOf(".RMLibrary.") + 11));
			return File.Exists(path) ? XDocument.Load(path) : null;
		}

		/// <summary>The English name of the region a two-letter country code names ("AU" gives "Australia"); the code itself when unknown.</summary>
		public static string TranslateRegion(string countryCode)
		{
			if (string.IsNullOrWhiteSpace(countryCode))
				return "";
			try
			{
				return new RegionInfo(countryCode.Trim()).EnglishName;
			}
			catch (ArgumentException)
			{
				return countryCode;
			}
		}
	}

	/// <summary>
	/// A set of products (by default the library's), with their selectors and the lookup by the
	/// cloud service's product and variant ids.
	/// </summary>
	[XSerializable]
	public class RMResourceMgr : IXmlSerializable
	{
		protected List<BaseResource> _Resources = new List<BaseResource>();
		private Dictionary<string, RMISSelector> _Selectors;
		private Dictionary<string, RMISSelector> _OldSelectors;
		private Dictionary<Guid, BaseResource> _CosmosLookup;

		public RMResourceMgr()
		{
			_Resources.AddRange(RMLibraryMgr.LoadProducts());
		}

		public IEnumerable<BaseResource> Resources => _Resources;

		public IEnumerable<ExplResource> Explosives => _Resources.OfType<ExplResource>();

		public IEnumerable<RMISSelector> Selectors
		{
			get { UpdateIndex(); return _Selectors.Values; }
		}

		protected void Changed()
		{
			_Selectors = null;
			_CosmosLookup = null;
		}

		/// <summary>
		/// Groups the initiation products into selectors. A selector keeps its object across rebuilds,
		/// so ties and initiation points that refer to it stay valid.
		/// </summary>
		private void UpdateIndex()
		{
			if (_Selectors != null)
				return;
			Dictionary<string, RMISSelector> old = _OldSelectors ?? new Dictionary<string, RMISSelector>();
			_Selectors = new Dictionary<string, RMISSelector>();
			foreach (ISResource res in _Resources.OfType<ISResource>())
			{
				string xrid = res.GetRIDNoPack();
				if (!_Selectors.TryGetValue(xrid, out RMISSelector sel))
				{
					if (old.TryGetValue(xrid, out sel))
						sel.Clear();
					else
						sel = new RMISSelector(xrid);
					_Selectors.Add(xrid, sel);
				}
				sel.Add(res);
			}
			_OldSelectors = _Selectors;
		}

		/// <summary>Rebuilds the selectors from the products (after products were added or changed).</summary>
		public void UpdateTieIndex()
		{
			Changed();
			UpdateIndex();
		}

		/// <summary>The product with this RID; a RID without pack gives its first pack.</summary>
		public BaseResource GetResource(string rid)
		{
			if (string.IsNullOrEmpty(rid))
				return null;
			return _Resources.FirstOrDefault(x => x.GetRID() == rid) ?? _Resources.FirstOrDefault(x => x.GetRIDNoPack() == rid);
		}

		public bool CheckResource(string rid) => GetResource(rid) != null;

		/// <summary>The selector of an initiation product, by selector RID or by the RID of one of its items.</summary>
		public RMISSelector GetSelector(string rid)
		{
			if (string.IsNullOrEmpty(rid))
				return null;
			UpdateIndex();
			if (_Selectors.TryGetValue(rid, out RMISSelector sel))
				return sel;
			BaseResource res = GetResource(rid);
			return res is ISResource && _Selectors.TryGetValue(res.GetRIDNoPack(), out sel) ? sel : null;
		}

		/// <summary>Products by the cloud service's product id and variant id.</summary>
		public Dictionary<Guid, BaseResource> CosmosLookup
		{
			get
			{
				if (_CosmosLookup == null)
				{
					_CosmosLookup = new Dictionary<Guid, BaseResource>();
					foreach (BaseResource res in _Resources)
					{
						if (res.CosmosVariantID.HasValue && !_CosmosLookup.ContainsKey(res.CosmosVariantID.Value))
							_CosmosLookup.Add(res.CosmosVariantID.Value, res);
						if (res.CosmosID.HasValue && !_CosmosLookup.ContainsKey(res.CosmosID.Value))
							_CosmosLookup.Add(res.CosmosID.Value, res);
					}
				}
				return _CosmosLookup;
			}
		}

		public BaseResource GetResourceFromId(Guid id) => _Resources.FirstOrDefault(x => x.CosmosID == id);

		public BaseResource GetResourceFromVariantId(Guid id) => _Resources.FirstOrDefault(x => x.CosmosVariantID == id);

		#region IXmlSerializable

		public XmlSchema GetSchema() => null;

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			string text = rdr.ReadString("Products");
			_Resources = string.IsNullOrEmpty(text) ? RMLibraryMgr.LoadProducts() : RMLibraryMgr.ReadProducts(XElement.Parse(text));
			Changed();
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("Products", RMLibraryMgr.WriteProducts(_Resources).ToString(SaveOptions.DisableFormatting));
		}

		#endregion
	}

	/// <summary>The products and selectors a blast uses; saved with the blast.</summary>
	[XSerializable]
	public class RMSelectorMgr : RMResourceMgr
	{
		/// <summary>Adds the products of another set that this one lacks (pasted or merged blasts).</summary>
		public void MergeResources(RMResourceMgr other)
		{
			if (other == null)
				return;
			foreach (BaseResource res in other.Resources)
				if (!CheckExact(res.GetRID()))
					_Resources.Add(res);
			Changed();
		}

		/// <summary>Merges products, then rebuilds the selectors so merged ties find theirs.</summary>
		public void MergeSelectorsAndResources(RMResourceMgr other)
		{
			MergeResources(other);
			UpdateTieIndex();
			NotificationMgr.PostNotification(new Notify_SelectorChg());
		}

		private bool CheckExact(string rid) => _Resources.Any(x => x.GetRID() == rid);

		/// <summary>Adds the library's products the blast does not hold yet; the blast's own definitions are kept.</summary>
		public void RefreshResources()
		{
			foreach (BaseResource res in RMLibraryMgr.LoadProducts())
				if (!CheckExact(res.GetRID()))
					_Resources.Add(res);
			Changed();
			NotificationMgr.PostNotification(new Notify_SelectorChg());
		}

		/// <summary>Drops repeated products (same RID, the first is kept) and products with no RID.</summary>
		public void Pack()
		{
			var seen = new HashSet<string>();
			_Resources.RemoveAll(x => string.IsNullOrEmpty(x.RID) || !seen.Add(x.GetRID()));
			Changed();
		}

		/// <summary>Checks that each product can be used; adds a message per fault and returns false when any.</summary>
		public bool Verify(List<string> messages)
		{
			int before = messages.Count;
			foreach (BaseResource res in _Resources)
			{
				if (res is ExplResource e && !e.IsAir())
				{
					if (!e.Stemming && e.Density <= 0)
						messages.Add(string.Format("Product '{0}' has no density.", e.PackName));
					if (e.Packaged && (e.PackLen <= 0 || e.PackDiam <= 0))
						messages.Add(string.Format("Packaged product '{0}' has no pack size.", e.PackName));
				}
				else if (res is ISResource i && i.TieType <= 0)
					messages.Add(string.Format("Initiation product '{0}' has no type.", i.PackName));
			}
			return messages.Count == before;
		}
	}

	/// <summary>Posted when the products or selectors of a blast change, so users of selectors can refresh.</summary>
	public class Notify_SelectorChg : NotificationMessage
	{
	}

	/// <summary>An entry of a pick list: the name shown and the RID of the selector it stands for.</summary>
	public class PickListItem
	{
		public PickListItem(string name, string xrid)
		{
			Name = name;
			XRID = xrid;
		}

		public string Name { get; }
		public string XRID { get; }

		public override string ToString() => Name;
	}

	public class PickList
	{
		public List<PickListItem> Items { get; } = new List<PickListItem>();
	}

	/// <summary>Builds the lists of initiation products the user picks from, filtered by GetXXX flags.</summary>
	public class RMPickListMgr
	{
		/// <summary>Electronic detonators.</summary>
		public const int GetEBS = 1;
		/// <summary>One entry per product rather than one per lead length.</summary>
		public const int GetNoPackages = 2;
		/// <summary>Wires.</summary>
		public const int GetWires = 4;

		private readonly RMResourceMgr _Resources;

		public RMPickListMgr(RMResourceMgr resources)
		{
			_Resources = resources;
		}

		public PickList GetPickList(int flags)
		{
			var list = new PickList();
			int kinds = flags & ~GetNoPackages;
			foreach (RMISSelector sel in _Resources.Selectors.OrderBy(x => x.Name))
			{
				ISResource first = sel[0];
				bool match = kinds == 0
					|| ((flags & GetEBS) != 0 && first.IsEBS())
					|| ((flags & GetWires) != 0 && first.TieType == ISResource.TIE_WIRE);
				if (!match)
					continue;
				if ((flags & GetNoPackages) != 0 || sel.Count == 1)
					list.Items.Add(new PickListItem(sel.Name, sel.XRID));
				else
					foreach (ISResource res in sel.Items)
						list.Items.Add(new PickListItem(res.PackName, res.GetRID()));
			}
			return list;
		}
	}
}
