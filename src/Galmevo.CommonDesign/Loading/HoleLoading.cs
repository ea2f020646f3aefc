// Galmevo.CommonDesign: a hole's loading (decks from collar to toe, initiation points, and what is derived from them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.CommonDesign
{
	/// <summary>
	/// The loading of a hole: decks listed from the collar down, each with a product and a length
	/// (m), and the initiation points. Diameter is the hole diameter (mm).
	/// </summary>
	[XSerializable]
	public class HoleLoading : IXmlSerializable, ICloneable, IUndoEntity
	{
		private List<HoleLoadingDeck> _Decks = new List<HoleLoadingDeck>();
		private List<InitiationPoint> _InitPoints = new List<InitiationPoint>();
		private double _LoadingFactor = 1.0;
		private double _Length;

		public List<HoleLoadingDeck> Decks => _Decks;
		public List<InitiationPoint> InitPoints => _InitPoints;
		public int NumDecks => _Decks.Count;
		public double Diameter { get; set; }
		public HoleLoadingType LoadingType { get; set; }
		public string TemplateName { get; set; } = "";
		public bool ManuallyEditted { get; private set; }
		/// <summary>Number of strata (horizons) the rules loaded this hole by.</summary>
		public int StrataCount { get; set; }
		public bool SdobRulesApplied { get; set; }
		public bool NonCosmosRuleApplied { get; set; }
		public bool MwdRulesApplied { get; set; }
		public bool NonCosmosInitiatorRuleApplied { get; set; }
		/// <summary>An actual loading whose measurements do not cover the whole hole.</summary>
		public bool IncompleteLoading { get; set; }

		/// <summary>Multiplier on bulk product mass; setting it sets it on every deck.</summary>
		public double LoadingFactor
		{
			get { return _LoadingFactor; }
			set
			{
				_LoadingFactor = value;
				foreach (HoleLoadingDeck d in _Decks)
					d.LoadingFactor = value;
			}
		}

		/// <summary>
		/// Loaded length (m). Setting it lengthens or shortens the main charge to fit, cutting from the
		/// toe when that is not enough; a loading edited by hand is only shortened (the rest of a longer
		/// hole stays unloaded, for backfill).
		/// </summary>
		public double Length
		{
			get { return _Decks.Count > 0 ? _Decks.Sum(x => x.Length) : _Length; }
			set { FitLength(value); }
		}

		public bool IsEmpty => _Decks.All(x => x.IsEmpty) && _InitPoints.Count == 0;

		/// <summary>No explosive in the hole.</summary>
		public bool IsHoleEmpty() => !_Decks.Any(x => !x.IsNonExplosive && x.Length > 0);

		public double ExplosiveWeight => _Decks.Sum(x => x.ExplWeight());

		/// <summary>Explosive energy (MJ).</summary>
		public double ExplosiveEnergy => _Decks.Sum(x => x.ExplWeight() * (x.Explosive?.EffEnergy ?? 0.0));

		#region Editing

		public void SetManualLoading()
		{
			ManuallyEditted = true;
			LoadingType = HoleLoadingType.ltManual;
		}

		/// <summary>Marks the loading as edited by hand without changing how it was made.</summary>
		public void ForceManualEditted() => ManuallyEditted = true;

		/// <summary>Removes every deck and initiation point and forgets the template and rules.</summary>
		public void EmptyHole()
		{
			_Decks.Clear();
			_InitPoints.Clear();
			_Length = 0;
			TemplateName = "";
			ManuallyEditted = false;
			LoadingType = HoleLoadingType.ltRules;
			StrataCount = 0;
			SdobRulesApplied = NonCosmosRuleApplied = MwdRulesApplied = NonCosmosInitiatorRuleApplied = IncompleteLoading = false;
		}

		/// <summary>Inserts a deck at index (0 is the top) and returns it. Stemming decks get the first stemming product.</summary>
		public HoleLoadingDeck AddDeck(int index, HoleDeckType deckType)
		{
			var deck = new HoleLoadingDeck(this, deckType) { Tolerance = BlastContext.Context?.SPDesignData?.NewDeckTolerance ?? 0.0 };
			if (deckType == HoleDeckType.Stemming)
				deck.Explosive = LoadingResources.Current.Explosives.FirstOrDefault(x => x.Stemming && !x.Packaged);
			_Decks.Insert(Math.Max(0, Math.Min(index, _Decks.Count)), deck);
			TemplateName = "";
			UpdatePositions();
			return deck;
		}

		public void AddInitPt(InitiationPoint point)
		{
			point.Owner = this;
			_InitPoints.Add(point);
			point.Depth = point.Depth;
		}

		public void DeleteInitPt(InitiationPoint point)
		{
			if (_InitPoints.Remove(point))
				point.Owner = null;
		}

		/// <summary>Sets the deck start depths and indexes, the loaded length and each point's deck.</summary>
		public void UpdatePositions()
		{
			foreach (HoleLoadingDeck d in _Decks)
				d.Owner = this;
			if (_Decks.Count > 0)
				_Length = _Decks.Sum(x => x.Length);
			foreach (InitiationPoint ip in _InitPoints)
			{
				ip.Owner = this;
				ip.DeckInx = DeckIndexAt(ip.Depth);
			}
		}

		/// <summary>Index of the deck at a depth (the deeper deck at a boundary), -1 when there are no decks.</summary>
		public int DeckIndexAt(double depth)
		{
			double start = Length;
			for (int i = _Decks.Count - 1; i >= 0; i--)
			{
				start -= _Decks[i].Length;
				if (depth >= start - 1e-9 && _Decks[i].Length > 0)
					return i;
			}
			return _Decks.Count > 0 ? 0 : -1;
		}

		/// <summary>The deck that takes up a change of hole length: the deepest bulk explosive deck, else the deepest deck.</summary>
		private int FillDeckIndex()
		{
			int inx = _Decks.FindLastIndex(x => !x.IsNonExplosive && !x.Explosive.Packaged);
			if (inx < 0)
				inx = _Decks.FindLastIndex(x => !x.IsNonExplosive);
			return inx < 0 ? _Decks.Count - 1 : inx;
		}

		private void FitLength(double length)
		{
			if (_Decks.Count == 0)
			{
				_Length = Math.Max(0.0, length);
				return;
			}
			UpdatePositions();
			double diff = length - _Length;
			if (Math.Abs(diff) < 1e-9 || (diff > 0 && ManuallyEditted))
				return;
			// Points keep their place in their deck, measured up from the deck's bottom.
			var offsets = _InitPoints.Select(x => x.DeckInx >= 0 ? _Decks[x.DeckInx].DeckEnd - x.Depth : 0.0).ToList();
			var decks = _InitPoints.Select(x => x.DeckInx).ToList();
			HoleLoadingDeck fill = _Decks[FillDeckIndex()];
			double change = Math.Max(diff, -fill.Length);
			fill.Length += change;
			UpdatePositions();
			if (diff - change < -1e-9)
				TruncateWithoutDelete(length);
			for (int i = 0; i < _InitPoints.Count; i++)
				if (decks[i] >= 0 && decks[i] < _Decks.Count)
				{
					HoleLoadingDeck d = _Decks[decks[i]];
					_InitPoints[i].Depth = Math.Max(d.DeckStart, d.DeckEnd - offsets[i]);
				}
		}

		/// <summary>Cuts the loading at a depth: decks below it keep their place with no length, points below it move up to it.</summary>
		public void TruncateWithoutDelete(double length)
		{
			UpdatePositions();
			foreach (HoleLoadingDeck d in _Decks)
				d.Length = Math.Max(0.0, Math.Min(d.DeckEnd, length) - d.DeckStart);
			UpdatePositions();
			foreach (InitiationPoint ip in _InitPoints)
				if (ip.Depth > length)
					ip.Depth = length;
		}

		/// <summary>Removes decks shorter than the tolerance.</summary>
		public void DeleteZeroDecks(double tolerance)
		{
			if (_Decks.RemoveAll(x => x.Length < tolerance) > 0)
				UpdatePositions();
		}

		/// <summary>Removes a backfill deck (stemming at the toe) shorter than the tolerance; the deck above takes its length.</summary>
		public void RemoveExcessBackfill(double tolerance)
		{
			if (_Decks.Count < 2)
				return;
			HoleLoadingDeck last = _Decks[_Decks.Count - 1];
			if (last.DeckType != HoleDeckType.Stemming || !last.IsStemming || last.Length >= tolerance)
				return;
			_Decks[_Decks.Count - 2].Length += last.Length;
			_Decks.RemoveAt(_Decks.Count - 1);
			UpdatePositions();
		}

		/// <summary>
		/// Joins adjacent decks of the same product into one. With transitionPressAdjust an entered
		/// mass is kept as the sum of the joined decks' masses; otherwise the mass is derived again.
		/// </summary>
		public void ConcatenateDecks(bool TransitionPressAdjust)
		{
			for (int i = _Decks.Count - 1; i > 0; i--)
			{
				HoleLoadingDeck upper = _Decks[i - 1], lower = _Decks[i];
				if (upper.ExplosiveRID != lower.ExplosiveRID || upper.DeckType != lower.DeckType)
					continue;
				bool entered = upper.HasEnteredWeight || lower.HasEnteredWeight;
				double mass = upper.Weight + lower.Weight;
				var merged = new HoleLoadingDeck(this, upper.DeckType)
				{
					Explosive = upper.Explosive, Length = upper.Length + lower.Length, LoadingFactor = upper.LoadingFactor,
					Tolerance = Math.Max(upper.Tolerance, lower.Tolerance),
					ActualsEnteredForProperties = (upper.ActualsEnteredForProperties | lower.ActualsEnteredForProperties) & ~DeckProperties.Mass
				};
				if (entered && TransitionPressAdjust)
					merged.Weight = mass;
				_Decks[i - 1] = merged;
				_Decks.RemoveAt(i);
			}
			UpdatePositions();
		}

		/// <summary>Copies a template loading and fits it to the hole (length, diameter), dropping decks shorter than the tolerance.</summary>
		public void AssignTemplate(HoleLoading template, ILoadingRulesHoleData hole, double tolerance)
		{
			if (template == null)
				return;
			AssignData(template);
			ManuallyEditted = false;
			if (hole != null)
			{
				Diameter = hole.Diameter;
				if (_Decks.Count > 0)
					Length = hole.Length;
				else
					_Length = hole.Length;
			}
			DeleteZeroDecks(tolerance);
		}

		#endregion

		#region Initiation

		/// <summary>
		/// Programs the electronic detonators from the hole's time: the bottom charge's first point fires at
		/// programTime, further points of a deck follow by intraDeck and each deck up by interDeck (ms).
		/// With onlyUnprogrammed, points that have a time keep it.
		/// </summary>
		public void SetEBSTimes(double programTime, bool onlyUnprogrammed, double intraDeck, double interDeck)
		{
			UpdatePositions();
			double time = programTime;
			int lastDeck = int.MinValue;
			bool first = true;
			foreach (InitiationPoint ip in _InitPoints.Where(x => x.IsEBS).OrderByDescending(x => x.Depth))
			{
				if (!first)
					time += ip.DeckInx == lastDeck ? intraDeck : interDeck;
				first = false;
				lastDeck = ip.DeckInx;
				if (onlyUnprogrammed && ip.ProgramTime != ISResource.EBS_UNDEF_TIME)
					continue;
				ip.ProgramTime = time;
				ip.AutoTime = true;
			}
		}

		public void UnProgramEBS()
		{
			foreach (InitiationPoint ip in _InitPoints.Where(x => x.IsEBS))
				ip.ProgramTime = ISResource.EBS_UNDEF_TIME;
		}

		public bool ContainsEBS() => _InitPoints.Any(x => x.IsEBS);

		/// <summary>A non-electronic (pyrotechnic) detonator is in the hole.</summary>
		public bool HasPyroDet() => _InitPoints.Any(x => x.Selector != null && !x.IsEBS);

		/// <summary>Electronic detonators that have been logged (have an ID).</summary>
		public bool ContainsLoggedDets() => _InitPoints.Any(x => x.IsEBS && x.IkonID != ISResource.EBS_UNDEF_ID);

		/// <summary>A charge that nothing initiates, or a point with no detonator.</summary>
		public bool ContainsMisfire() =>
			_InitPoints.Any(x => x.Selector == null) || GetCharges(null).Any(x => x.FiringPoint == null);

		#endregion

		#region Derived values

		/// <summary>
		/// The charges: runs of adjacent explosive decks, split where a stratum intercept (depth from the
		/// collar) falls inside one. Each gets the in-hole delay of the point that fires it first.
		/// </summary>
		public ChargeInfo[] GetCharges(double[] intercepts)
		{
			UpdatePositions();
			var cuts = (intercepts ?? new double[0]).Where(x => x > 0 && x < _Length).OrderBy(x => x).ToList();
			var list = new List<ChargeInfo>();
			ChargeInfo cur = null;
			for (int i = 0; i < _Decks.Count; i++)
			{
				HoleLoadingDeck d = _Decks[i];
				if (d.IsNonExplosive || d.Length <= 0)
				{
					cur = null;
					continue;
				}
				double start = d.DeckStart;
				foreach (double end in cuts.Where(x => x > d.DeckStart && x < d.DeckEnd).Concat(new[] { d.DeckEnd }))
				{
					if (cur == null || cuts.Any(x => Math.Abs(x - start) < 1e-9))
						list.Add(cur = new ChargeInfo { StartDepth = start, FirstDeck = i });
					cur.EndDepth = end;
					cur.LastDeck = i;
					cur.ExplWeight += d.ExplWeight() * (end - start) / d.Length;
					start = end;
				}
			}
			foreach (ChargeInfo c in list)
				c.FiringPoint = _InitPoints.Where(x => x.Depth >= c.StartDepth - 1e-6 && x.Depth <= c.EndDepth + 1e-6 && x.Selector != null)
					.OrderBy(x => x.InholeDelay).FirstOrDefault();
			// A part of a column split off at an intercept is fired by the point of the part it touches.
			for (int pass = 0; pass < 2; pass++)
				for (int i = 0; i < list.Count; i++)
					if (list[i].FiringPoint == null)
					{
						ChargeInfo n = i > 0 && Math.Abs(list[i - 1].EndDepth - list[i].StartDepth) < 1e-9 ? list[i - 1]
							: i + 1 < list.Count && Math.Abs(list[i + 1].StartDepth - list[i].EndDepth) < 1e-9 ? list[i + 1] : null;
						list[i].FiringPoint = n?.FiringPoint;
					}
			double length = Length;
			foreach (ChargeInfo c in list)
			{
				InitiationPoint ip = c.FiringPoint;
				c.MeanInholeTime = ip?.InholeDelay ?? 0.0;
				c.MeanTime = c.NominalTime = c.MeanInholeTime;
				c.VarianceInholeTime = ip?.Selector.Variance ?? 0.0;
				c.DelayNum = ip?.Selector?[0]?.DelayNum ?? 0;
				double mid = (c.StartDepth + c.EndDepth) / 2.0;
				c.MidLocation = length > 0 ? mid / length : 0.0;
				c.Horizon = (intercepts ?? new double[0]).Take(CDDefinitions.MAX_INTERCEPTS).Count(x => x > -999.0 && x < 999.0 && mid >= x);
			}
			int seq = 1;
			foreach (ChargeInfo c in list.Where(x => x.FiringPoint != null && !(x.FiringPoint.IsEBS && x.FiringPoint.ProgramTime == ISResource.EBS_UNDEF_TIME))
				.OrderBy(x => x.MeanInholeTime).ThenByDescending(x => x.EndDepth))
				c.Sequence = seq++;
			return list.ToArray();
		}

		/// <summary>The measured depth of the top of deck `horizon` (m), or null when it was not measured.</summary>
		public double? GetActualHorizon(int horizon)
		{
			UpdatePositions();
			if (horizon < 0 || horizon >= _Decks.Count || !_Decks[horizon].ActualsEnteredForProperties.HasFlag(DeckProperties.Depth))
				return null;
			return _Decks[horizon].DeckStart;
		}

		/// <summary>Length of the top stemming (m), or null when the loading does not start with stemming.</summary>
		public double? GetAmountStemming() => _Decks.Count > 0 && _Decks[0].IsStemming ? _Decks[0].Length : (double?)null;

		private IEnumerable<HoleLoadingDeck> TopCharge() =>
			_Decks.SkipWhile(x => x.IsNonExplosive || x.Length <= 0).TakeWhile(x => !x.IsNonExplosive);

		/// <summary>Length (m) of the uppermost charge.</summary>
		public double LengthTopCharge() => TopCharge().Sum(x => x.Length);

		/// <summary>Explosive mass (kg) of the uppermost charge.</summary>
		public double WeightTopCharge() => TopCharge().Sum(x => x.ExplWeight());

		/// <summary>Whole items for a count of packaged items: to the nearest item, and at least one when there is any.</summary>
		public static int ItemCountBIQRound(double count)
		{
			if (count <= 1e-6)
				return 0;
			return Math.Max(1, (int)Math.Round(count, MidpointRounding.AwayFromZero));
		}

		/// <summary>
		/// Adds the loading's products to a consumption: stemming by volume, packaged products by
		/// items, reel-off products by length, bulk by mass; primers by items; detonators one each
		/// of the lead length that reaches the collar (marked in error when none is long enough).
		/// </summary>
		public void UpdateConsumption(RMConsumption consumption)
		{
			UpdatePositions();
			foreach (HoleLoadingDeck d in _Decks.Where(x => x.Explosive != null && !x.Explosive.IsAir() && x.Length > 0))
			{
				ExplResource e = d.Explosive;
				if (e.Packaged)
					consumption.Add(e, d.RoundedNItems, RMConsumptionType.RMCONS_PACK);
				else if (e.Stemming)
					consumption.Add(e, Math.PI * Diameter * Diameter / 4.0e6 * d.Length, RMConsumptionType.RMCONS_VOLUME);   // mm -> m
				else if (e.ReelOff)
					consumption.Add(e, d.Length, RMConsumptionType.RMCONS_REELOFF);
				else
					consumption.Add(e, d.Weight, RMConsumptionType.RMCONS_DENSITY);
			}
			foreach (InitiationPoint ip in _InitPoints)
			{
				if (ip.Primer != null && ip.PrimerCount > 0)
					consumption.Add(ip.Primer, ip.PrimerCount, RMConsumptionType.RMCONS_PACK);
				ISResource res = ip.GetISResource(out bool tooShort);
				if (res == null)
					continue;
				if (res.SoldByLength())
					consumption.Add(res, ip.Depth, RMConsumptionType.RMCONS_LENGTH);
				else
					consumption.Add(res, 1, RMConsumptionType.RMCONS_NONE, tooShort);
			}
		}

		#endregion

		#region Copy and compare

		public void AssignData(HoleLoading src)
		{
			if (src == null || ReferenceEquals(src, this))
				return;
			_Decks = src._Decks.Select(x => x.CloneFor(this)).ToList();
			_InitPoints = src._InitPoints.Select(x => x.CloneFor(this)).ToList();
			_LoadingFactor = src._LoadingFactor;
			Diameter = src.Diameter;
			LoadingType = src.LoadingType;
			TemplateName = src.TemplateName;
			ManuallyEditted = src.ManuallyEditted;
			StrataCount = src.StrataCount;
			SdobRulesApplied = src.SdobRulesApplied;
			NonCosmosRuleApplied = src.NonCosmosRuleApplied;
			MwdRulesApplied = src.MwdRulesApplied;
			NonCosmosInitiatorRuleApplied = src.NonCosmosInitiatorRuleApplied;
			IncompleteLoading = src.IncompleteLoading;
			_Length = src._Length;
			UpdatePositions();
		}

		/// <summary>Undo of an edit: takes back the saved state.</summary>
		public void AssignData(object anObj, UndoManager.AssignDataType assignType) => AssignData(anObj as HoleLoading);

		// A loading belongs to its hole and is never added or deleted on its own, so undo has only edits to take back.
		public void UndoRemove() { }

		public void UndoRestore() { }

		public object Clone()
		{
			var res = new HoleLoading();
			res.AssignData(this);
			return res;
		}

		/// <summary>Same decks (product, length) and initiation points.</summary>
		public bool IsSame(HoleLoading other) =>
			other != null && other.NumDecks == NumDecks && other._InitPoints.Count == _InitPoints.Count
			&& _Decks.Zip(other._Decks, (a, b) => a.IsSame(b)).All(x => x)
			&& _InitPoints.Zip(other._InitPoints, (a, b) => a.IsSame(b)).All(x => x);

		#endregion

		#region IXmlSerializable

		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			string text = (reader as XmlExtendedReader).ReadString("Loading");
			if (string.IsNullOrEmpty(text))
				EmptyHole();
			else
				ReadElement(XElement.Parse(text));
		}

		public void WriteXml(XmlWriter writer)
		{
			(writer as XmlExtendedWriter).WriteValue("Loading", ToElement().ToString(SaveOptions.DisableFormatting));
		}

		/// <summary>Reads the loading from the element ToElement makes.</summary>
		public void ReadElement(XElement e)
		{
			_Decks.Clear();
			_InitPoints.Clear();
			Diameter = LoadingResources.Num(e, "Diameter");
			_LoadingFactor = LoadingResources.Num(e, "LoadingFactor", 1.0);
			LoadingType = (HoleLoadingType)(int)LoadingResources.Num(e, "Type");
			TemplateName = (string)e.Attribute("Template") ?? "";
			ManuallyEditted = (string)e.Attribute("Manual") == "true";
			StrataCount = (int)LoadingResources.Num(e, "StrataCount");
			int flags = (int)LoadingResources.Num(e, "Flags");
			SdobRulesApplied = (flags & 1) != 0;
			NonCosmosRuleApplied = (flags & 2) != 0;
			MwdRulesApplied = (flags & 4) != 0;
			NonCosmosInitiatorRuleApplied = (flags & 8) != 0;
			IncompleteLoading = (flags & 16) != 0;
			_Decks.AddRange(e.Elements("Deck").Select(x => HoleLoadingDeck.FromXml(this, x)));
			_InitPoints.AddRange(e.Elements("Init").Select(x => InitiationPoint.FromXml(this, x)));
			UpdatePositions();
			if (_Decks.Count == 0)
				_Length = LoadingResources.Num(e, "Length");
		}

		public XElement ToElement()
		{
			int flags = (SdobRulesApplied ? 1 : 0) | (NonCosmosRuleApplied ? 2 : 0) | (MwdRulesApplied ? 4 : 0)
				| (NonCosmosInitiatorRuleApplied ? 8 : 0) | (IncompleteLoading ? 16 : 0);
			var e = new XElement("Loading", new XAttribute("Diameter", LoadingResources.Num(Diameter)),
				new XAttribute("Length", LoadingResources.Num(Length)), new XAttribute("LoadingFactor", LoadingResources.Num(_LoadingFactor)),
				new XAttribute("Type", (int)LoadingType), new XAttribute("Template", TemplateName ?? ""),
				new XAttribute("Manual", ManuallyEditted ? "true" : "false"), new XAttribute("StrataCount", StrataCount), new XAttribute("Flags", flags),
				_Decks.Select(x => x.ToXml()), _InitPoints.Select(x => x.ToXml()));
			return e;
		}

		#endregion
	}
}
