// Galmevo.CommonDesign: a deck of a hole's loading, its initiation points, and the charges and timing built from them.
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using Galmevo.RMLibrary;

namespace Galmevo.CommonDesign
{
	/// <summary>Finds products by RID in the blast's products (or the library when there is no blast).</summary>
	internal static class LoadingResources
	{
		private static RMResourceMgr _Library;

		public static RMResourceMgr Current => BlastContext.Context?.Resources ?? (_Library ?? (_Library = new RMResourceMgr()));

		public static ExplResource Explosive(string rid) => string.IsNullOrEmpty(rid) ? null : Current.GetResource(rid) as ExplResource;

		public static RMISSelector Selector(string rid) => string.IsNullOrEmpty(rid) ? null : Current.GetSelector(rid);

		public static string Num(double v) => v.ToString("R", CultureInfo.InvariantCulture);

		public static double Num(XElement e, string name, double dflt = 0.0) =>
			double.TryParse((string)e.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : dflt;
	}

	/// <summary>
	/// A length of the hole filled with one product. Depths are measured from the collar (m); the
	/// mass comes from the product's density, the deck length and the hole diameter, unless an
	/// actual mass was entered.
	/// </summary>
	public class HoleLoadingDeck
	{
		private ExplResource _Explosive;
		private string _ExplosiveRID = "";
		private double? _EnteredWeight;

		public HoleLoadingDeck(HoleLoading owner, HoleDeckType deckType)
		{
			Owner = owner;
			DeckType = deckType;
			LoadingFactor = owner?.LoadingFactor ?? 1.0;
		}

		public HoleLoading Owner { get; internal set; }
		public HoleDeckType DeckType { get; set; }
		public int DeckInx => Owner?.Decks.IndexOf(this) ?? 0;

		/// <summary>Depth of the top of the deck: the length of the decks above it.</summary>
		public double DeckStart
		{
			get
			{
				double start = 0.0;
				if (Owner != null)
					foreach (HoleLoadingDeck d in Owner.Decks)
					{
						if (d == this)
							break;
						start += d.Length;
					}
				return start;
			}
		}

		public double Length { get; set; }
		public double DeckEnd => DeckStart + Length;
		public double DeckCentre => DeckStart + Length / 2.0;
		/// <summary>Multiplier on the mass of bulk explosive (e.g. for hole wall breakout).</summary>
		public double LoadingFactor { get; set; } = 1.0;
		/// <summary>How far the deck length may differ from the design (m).</summary>
		public double Tolerance { get; set; }
		public DeckProperties ActualsEnteredForProperties { get; set; }

		public ExplResource Explosive
		{
			get { return _Explosive ?? (_Explosive = LoadingResources.Explosive(_ExplosiveRID)); }
			set { _Explosive = value; _ExplosiveRID = value?.GetRID() ?? ""; }
		}

		public string ExplosiveRID => _Explosive?.GetRID() ?? _ExplosiveRID;

		public bool IsStemming => Explosive?.Stemming ?? false;

		/// <summary>Stemming, air, or no product.</summary>
		public bool IsNonExplosive => Explosive == null || Explosive.Stemming || Explosive.IsAir();

		/// <summary>No product in it (air, none, or no length).</summary>
		public bool IsEmpty => Explosive == null || Explosive.IsAir() || Length <= 0;

		/// <summary>Mass of product in the deck (kg). Setting it records an entered (actual) mass.</summary>
		public double Weight
		{
			get
			{
				if (_EnteredWeight.HasValue)
					return _EnteredWeight.Value;
				ExplResource e = Explosive;
				if (e == null)
					return 0.0;
				double w = e.DeckWeight(Length, (Owner?.Diameter ?? 0.0) / 1000.0);   // hole diameter mm -> m, as the pack sizes
				return e.Packaged || IsNonExplosive ? w : w * LoadingFactor;
			}
			set
			{
				_EnteredWeight = value;
				ActualsEnteredForProperties |= DeckProperties.Mass;
			}
		}

		public bool HasEnteredWeight => _EnteredWeight.HasValue;

		/// <summary>Mass of explosive (kg): 0 for stemming and air.</summary>
		public double ExplWeight() => IsNonExplosive ? 0.0 : Weight;

		/// <summary>Number of packaged items the deck holds.</summary>
		public double NItems => Explosive != null && Explosive.Packaged && Explosive.PackLen > 0 ? Length / Explosive.PackLen : 0.0;

		public int RoundedNItems => HoleLoading.ItemCountBIQRound(NItems);

		public static DeckExplosiveType ExplosiveType(ExplResource res)
		{
			if (res == null || res.IsAir())
				return DeckExplosiveType.OTHER;
			if (res.Stemming)
				return !res.Packaged ? DeckExplosiveType.STEMMING : res.Decoupled ? DeckExplosiveType.OTHER : DeckExplosiveType.STEMMING_DEVICE;
			if (res.Primer)
				return res.Packaged ? DeckExplosiveType.BOOSTER : DeckExplosiveType.PRIMER;
			if (res.Packaged)
				return res.Density < 1.0 ? DeckExplosiveType.POWDER : DeckExplosiveType.PACKAGED_EXPLOSIVE;
			return res.CosmosID.HasValue ? DeckExplosiveType.SPECIFIC_BULK : DeckExplosiveType.GENERIC_BULK;
		}

		public HoleLoadingDeck CloneFor(HoleLoading owner)
		{
			var d = (HoleLoadingDeck)MemberwiseClone();
			d.Owner = owner;
			return d;
		}

		/// <summary>Same product and length (within 1 mm).</summary>
		public bool IsSame(HoleLoadingDeck other) =>
			other != null && ExplosiveRID == other.ExplosiveRID && DeckType == other.DeckType && Math.Abs(Length - other.Length) < 0.001;

		internal XElement ToXml()
		{
			var e = new XElement("Deck", new XAttribute("Type", (int)DeckType), new XAttribute("RID", ExplosiveRID),
				new XAttribute("Length", LoadingResources.Num(Length)), new XAttribute("LF", LoadingResources.Num(LoadingFactor)),
				new XAttribute("Tol", LoadingResources.Num(Tolerance)), new XAttribute("Actuals", (int)ActualsEnteredForProperties));
			if (_EnteredWeight.HasValue)
				e.SetAttributeValue("Weight", LoadingResources.Num(_EnteredWeight.Value));
			return e;
		}

		internal static HoleLoadingDeck FromXml(HoleLoading owner, XElement e)
		{
			var d = new HoleLoadingDeck(owner, (HoleDeckType)(int)LoadingResources.Num(e, "Type"))
			{
				_ExplosiveRID = (string)e.Attribute("RID") ?? "",
				Length = LoadingResources.Num(e, "Length"),
				LoadingFactor = LoadingResources.Num(e, "LF", 1.0),
				Tolerance = LoadingResources.Num(e, "Tol")
			};
			if (e.Attribute("Weight") != null)
				d._EnteredWeight = LoadingResources.Num(e, "Weight");
			d.ActualsEnteredForProperties = (DeckProperties)(int)LoadingResources.Num(e, "Actuals");
			return d;
		}

		public override string ToString() =>
			string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00}-{2:0.00}", Explosive?.PackName ?? "", DeckStart, DeckEnd);
	}

	/// <summary>The colour a deck is drawn in: its product's colour.</summary>
	public static class LoadingColourLookup
	{
		public static Color GetDeckColor(HoleLoadingDeck deck) =>
			deck?.Explosive?.DeckColor ?? Color.LightGray;
	}

	/// <summary>
	/// A point in the hole where a detonator (selector, with the lead length it needs) and usually a
	/// primer set off the charge. Depth is from the collar (m); ProgramTime is the programmed delay
	/// of an electronic detonator (ms).
	/// </summary>
	public class InitiationPoint
	{
		private RMISSelector _Selector;
		private string _SelectorRID = "";
		private ExplResource _Primer;
		private string _PrimerRID = "";
		private double _Depth;

		public InitiationPoint() { }

		public InitiationPoint(RMISSelector selector, double depth, double programTime)
		{
			Selector = selector;
			_Depth = depth;
			ProgramTime = programTime;
			AutoTime = false;
		}

		public HoleLoading Owner { get; internal set; }

		public RMISSelector Selector
		{
			get { return _Selector ?? (_Selector = LoadingResources.Selector(_SelectorRID)); }
			set { _Selector = value; _SelectorRID = value?.XRID ?? ""; }
		}

		/// <summary>Index of the lead length used in the selector; -1 picks the shortest that reaches the collar.</summary>
		public int ISLengthInx { get; set; } = -1;

		public ExplResource Primer
		{
			get { return _Primer ?? (_Primer = LoadingResources.Explosive(_PrimerRID)); }
			set { _Primer = value; _PrimerRID = value?.GetRID() ?? ""; }
		}

		public int PrimerCount { get; set; } = 1;

		/// <summary>Depth below the collar, not above it once the point belongs to a loading; it may lie below the loaded decks.</summary>
		public double Depth
		{
			get { return _Depth; }
			set
			{
				_Depth = Owner != null ? Math.Max(0.0, value) : value;
				if (Owner != null)
					DeckInx = Owner.DeckIndexAt(_Depth);
			}
		}

		public int DeckInx { get; internal set; } = -1;

		public double ProgramTime { get; set; } = ISResource.EBS_UNDEF_TIME;

		/// <summary>Logged ID of an electronic detonator.</summary>
		public uint IkonID { get; set; } = ISResource.EBS_UNDEF_ID;

		/// <summary>The time was assigned automatically (not typed in).</summary>
		public bool AutoTime { get; set; } = true;

		/// <summary>A backup (safety) initiation.</summary>
		public bool Safety { get; set; }

		public bool IsEBS => Selector?.IsEBS() ?? false;

		/// <summary>Delay of the point from the time the hole is fired (ms).</summary>
		public double InholeDelay => IsEBS ? ProgramTime : (Selector?.NomDelay ?? 0.0);

		/// <summary>The item of the selector used: the chosen length, else the shortest lead that reaches the collar, else the longest.</summary>
		public ISResource GetISResource(out bool tooShort)
		{
			tooShort = false;
			RMISSelector sel = Selector;
			if (sel == null || sel.IsEmpty())
				return null;
			if (ISLengthInx >= 0 && ISLengthInx < sel.Count)
				return sel[ISLengthInx];
			if (!sel[0].SoldInLengths())
				return sel[0];
			int inx = sel.ShortestToReach(Depth);
			tooShort = inx < 0;
			return sel[tooShort ? sel.LongestAvailable() : inx];
		}

		public InitiationPoint CloneFor(HoleLoading owner)
		{
			var ip = (InitiationPoint)MemberwiseClone();
			ip.Owner = owner;
			return ip;
		}

		public bool IsSame(InitiationPoint other) =>
			other != null && _SelectorRID == other._SelectorRID && ExplRID == other.ExplRID && PrimerCount == other.PrimerCount
			&& Math.Abs(Depth - other.Depth) < 0.001 && ISLengthInx == other.ISLengthInx;

		private string ExplRID => _Primer?.GetRID() ?? _PrimerRID;

		internal XElement ToXml()
		{
			var e = new XElement("Init", new XAttribute("Sel", _Selector?.XRID ?? _SelectorRID), new XAttribute("Len", ISLengthInx),
				new XAttribute("Depth", LoadingResources.Num(_Depth)), new XAttribute("Primer", ExplRID), new XAttribute("Count", PrimerCount),
				new XAttribute("Time", LoadingResources.Num(ProgramTime)), new XAttribute("Id", IkonID),
				new XAttribute("Auto", AutoTime), new XAttribute("Safety", Safety));
			return e;
		}

		internal static InitiationPoint FromXml(HoleLoading owner, XElement e) => new InitiationPoint
		{
			Owner = owner,
			_SelectorRID = (string)e.Attribute("Sel") ?? "",
			ISLengthInx = (int)LoadingResources.Num(e, "Len", -1),
			_Depth = LoadingResources.Num(e, "Depth"),
			_PrimerRID = (string)e.Attribute("Primer") ?? "",
			PrimerCount = (int)LoadingResources.Num(e, "Count", 1),
			ProgramTime = LoadingResources.Num(e, "Time", ISResource.EBS_UNDEF_TIME),
			IkonID = (uint)LoadingResources.Num(e, "Id"),
			AutoTime = (string)e.Attribute("Auto") != "false",
			Safety = (string)e.Attribute("Safety") == "true"
		};
	}

	/// <summary>
	/// A charge: adjacent explosive decks fired together, with the in-hole timing of the point that
	/// fires it first. Depths from the collar (m), mass in kg, times in ms.
	/// </summary>
	public class ChargeInfo
	{
		public double StartDepth { get; set; }
		public double EndDepth { get; set; }
		public int FirstDeck { get; set; }
		public int LastDeck { get; set; }
		public double ExplWeight { get; set; }
		/// <summary>Middle of the charge as a fraction of the loaded length.</summary>
		public double MidLocation { get; set; }
		/// <summary>Horizon the charge is in: 0 above the first intercept, n below the n-th.</summary>
		public int Horizon { get; set; }
		/// <summary>Firing order of the charge in the hole (1 first); -1 when it has no defined time.</summary>
		public int Sequence { get; set; } = -1;
		/// <summary>Delay number of the detonator that fires the charge.</summary>
		public int DelayNum { get; set; }
		/// <summary>Time the charge fires (hole time plus in-hole delay, when the hole time is known).</summary>
		public double MeanTime { get; set; }
		public double NominalTime { get; set; }
		public double MeanInholeTime { get; set; }
		public double VarianceInholeTime { get; set; }
		/// <summary>The initiation point that fires the charge; null when nothing does.</summary>
		public InitiationPoint FiringPoint { get; set; }
	}

	/// <summary>An initiation point of a hole with its computed firing time.</summary>
	public class InitPointInfo
	{
		public InitiationPoint InitPt { get; set; }
		/// <summary>Firing time (ms); for points fired by cord, the delay after the hole's time.</summary>
		public double MeanTime { get; set; }
		public bool EBS { get; set; }
		/// <summary>Initiated by detonating cord from the surface.</summary>
		public bool CordInit { get; set; }
		public bool AutoTime => InitPt?.AutoTime ?? true;
		public bool Safety => InitPt?.Safety ?? false;
		public uint IkonID => InitPt?.IkonID ?? ISResource.EBS_UNDEF_ID;
	}
}
