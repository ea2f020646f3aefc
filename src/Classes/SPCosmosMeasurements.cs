/*
 * Two classes live here. SPCosmosMeasurements keeps one hole's measurement lists, its initiators
 * and its tag array, and derives a set of state flags from that tag array. Its merge methods add
 * incoming hole and deck measurements by Id and turn resource ids into readable names. Its
 * initiator methods look products up in the blast context's resource table, and UpdateConsumption
 * turns the resolved initiators into consumption entries. DistanceCalculator does all of its work
 * in its constructor: it walks consecutive hole pairs, samples the separation between them along
 * the shallower hole, and stores the results in Distances.
 */
using Adapa.Utils;
using Adapa.Utils.IO;

using Cosmos.Holes.Contracts;
using Cosmos.Holes.Contracts.Get;

using Cosmos.XApi;

using C5;


using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using Galmevo.Utils;
using static Galmevo.Utils.UndoManager;


using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Galmevo.SPCommon.Classes
{
  /// <summary>
  /// Holds one hole's incoming measurement data. The hole state is never serialized and is always
  /// derived from the tag array, so any path that changes tags must go through SetHoleTags.
  /// </summary>
  [XSerializable]
  public class SPCosmosMeasurements : IXmlSerializable, ICloneable
  {
    /// <summary>
    /// Merges only append to this list, matching on Id, and never replace an existing entry.
    /// </summary>
    private List<SPCosmosHoleMeasurement> _HoleMeasurements = new List<SPCosmosHoleMeasurement>();
    private List<SPCosmosDeckMeasurement> _DeckMeasurements = new List<SPCosmosDeckMeasurement>();
    /// <summary>
    /// Null or empty means the tag states are unknown, and the Is* properties then return null.
    /// </summary>
    private string[] _HoleTags = null;
    /// <summary>
    /// Starts as All, and SetHoleTags puts it back to All whenever the tag array is null or empty.
    /// </summary>
    private CosmosHoleStateFlags _HoleState = CosmosHoleStateFlags.All;
    private bool _AddedByCosmos = false;

    public List<SPCosmosHoleMeasurement> HoleMeasurements
    {
      get { return _HoleMeasurements; }
    }

    public List<SPCosmosDeckMeasurement> DeckMeasurements
    {
      get { return _DeckMeasurements; }
    }

    /// <summary>
    /// AddInitiators replaces the whole list, and only when the new contents differ from the
    /// current ones.
    /// </summary>
    public List<SPCosmosInitiator> Initiators { get; } = new();

    public string[] HoleTags
    {
      get { return _HoleTags; }
      set { SetHoleTags(value); }
    }

    /// <summary>
    /// Read-only on purpose: it changes only through the tag setter, AssignData or ReadXml.
    /// </summary>
    public CosmosHoleStateFlags HoleState
    {
      get { return _HoleState; }
    }

    public bool AddedByCosmos
    {
      get { return _AddedByCosmos; }
      set { _AddedByCosmos = value; }
    }

    /// <summary>
    /// True only when the tag array is non-null and has at least one element.
    /// </summary>
    public bool HasStates => _HoleTags != null && _HoleTags.Length != 0;

    /// <summary>
    /// Each Is* property returns null rather than false when no tags are known. Callers can
    /// therefore tell "unknown" apart from "flag not set".
    /// </summary>
    public bool? IsDesigned => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Designed) : null;

    public bool? IsDrilled => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Drilled) : null;

    public bool? IsNotDrilled => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.NotDrilled) : null;

    public bool? IsAbandoned => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Abandoned) : null;

    public bool? IsDipped => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Dipped) : null;

    public bool? IsPartiallyLoaded => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.PartiallyLoaded) : null;

    public bool? IsFullyLoaded => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.FullyLoaded) : null;

    public bool? IsRedrilled => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Redrilled) : null;

    public bool? IsRedrillRequired => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.RedrillRequired) : null;

    public bool? IsBackfillRequired => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.BackfillRequired) : null;

    public bool? IsBackfilled => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Backfilled) : null;

    public bool? IsStemmed => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Stemmed) : null;

    public bool? IsWet => HasStates ? _HoleState.HasFlag(CosmosHoleStateFlags.Wet) : null;

    public SPCosmosMeasurements()
    {
    }

    /// <summary>
    /// Rebuilds the state from scratch: it starts at None and ORs in one flag for each recognised
    /// tag. For example, tags holding stemmed and wet but not not_drilled give Stemmed | Wet |
    /// Drilled.
    /// </summary>
    private void SetHoleTags(string[] holeTags)
    {
      _HoleTags = holeTags;

      // Null and empty are treated the same way, and both reset to All before the early return.
      if ((_HoleTags?.Length ?? 0) == 0)
      {
        _HoleState = CosmosHoleStateFlags.All;
        return;
      }

      _HoleState = CosmosHoleStateFlags.None;

      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.not_drilled))
        _HoleState |= CosmosHoleStateFlags.NotDrilled;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.stemmed))
        _HoleState |= CosmosHoleStateFlags.Stemmed;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.explosives_loading_complete))
        _HoleState |= CosmosHoleStateFlags.FullyLoaded;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.explosives_loading_partial))
        _HoleState |= CosmosHoleStateFlags.PartiallyLoaded;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.redrill))
        _HoleState |= CosmosHoleStateFlags.RedrillRequired;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.backfill_loaded))
        _HoleState |= CosmosHoleStateFlags.Backfilled;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.backfill))
        _HoleState |= CosmosHoleStateFlags.BackfillRequired;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.dipped))
        _HoleState |= CosmosHoleStateFlags.Dipped;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.drilling_designed))
        _HoleState |= CosmosHoleStateFlags.Designed;
      // Drilled is set whenever not_drilled is absent, so once tags exist exactly one of Drilled
      // and NotDrilled is set.
      if (!global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.not_drilled))
        _HoleState |= CosmosHoleStateFlags.Drilled;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.wet))
        _HoleState |= CosmosHoleStateFlags.Wet;
      if (global::Cosmos.XApi.HoleTags.Contains(_HoleTags, HoleTagsEnum.abandoned))
        _HoleState |= CosmosHoleStateFlags.Abandoned;
    }

    /// <summary>
    /// Each initiator is resolved in the resource lookup, by product id first and then by variant
    /// id. Initiators that resolve to nothing add no consumption.
    /// </summary>
    public void UpdateConsumption(RMConsumption consumption)
    {
      var resources = BlastContext.Context.Resources.CosmosLookup;

      foreach (var initiator in Initiators)
      {
        BaseResource res = null;

        // A product id that is missing from the lookup falls through to the variant id, the same
        // as a null product id.
        if (initiator.ProductId.HasValue && resources.ContainsKey(initiator.ProductId.Value))
        {
          res = resources[initiator.ProductId.Value];
        }
        else if (initiator.VariantId.HasValue)
        {
          if (resources.ContainsKey(initiator.VariantId.Value))
          {
            res = resources[initiator.VariantId.Value];
          }
        }

        if (res is ISResource isRes)
        {
          // A length-sold resource adds the initiator's depth as its quantity, and adds nothing
          // when the depth is null. Any other such resource counts as one unit.
          if (isRes.SoldByLength())
          {
            if (initiator.Depth.HasValue)
            {
              consumption.Add(res, initiator.Depth.Value, RMConsumptionType.ctmDetonators);
            }
          }
          else
          {
            consumption.Add(res, 1, RMConsumptionType.ctmBoostersCheckCoat);
          }
        }
        else if (res is ExplResource expRes)
        {
          // An explosive resource counts as one unit only when it is a primer or packaged. Any
          // other explosive adds nothing.
          if (expRes.Primer || expRes.Packaged)
          {
            consumption.Add(res, 1, RMConsumptionType.ctmExplosives);
          }
        }
      }
    }

    /// <summary>
    /// Appends each incoming measurement whose Id is not already present, and never updates
    /// existing entries. It returns true when at least one was added.
    /// </summary>
    public bool MergeMeasurements(IEnumerable<HoleMeasurement> measurements)
    {
      var retVal = false;

      foreach (var meas in measurements)
      {
        if (!_HoleMeasurements.Where(x => x.Id == meas.Id).Any())
        {
          _HoleMeasurements.Add(new SPCosmosHoleMeasurement(meas));
          retVal = true;
        }
      }

      return retVal;
    }

    /// <summary>
    /// Initiator and Explosive entries with a value get their resource name as AugmentedValue, and
    /// existing entries are refreshed when that name changes. Every other entry is added once, with
    /// its raw value, and is never updated.
    /// </summary>
    public bool MergeDeckMeasurements(IEnumerable<DeckMeasurement> measurements)
    {
      var retVal = false;

      foreach (var meas in measurements)
      {
        if ((meas.Property == DeckMeasurementProperty.Initiator ||
             meas.Property == DeckMeasurementProperty.Explosive) &&
            meas?.Value != null)
        {
          BaseResource res = null;
          if (meas.Property == DeckMeasurementProperty.Initiator)
          {
            // The value is parsed as a Guid, and the Guid constructor throws FormatException if
            // the text is malformed.
            res = BlastContext.Context.Resources.GetResourceFromId(new Guid(meas.Value));
          }
          else if (meas.Property == DeckMeasurementProperty.Explosive)
          {
            // Splitting on brackets and commas with empties removed turns a value such as "[x,y]"
            // into {"x","y"}. The second part is then parsed as the variant Guid, and a value with
            // fewer than two parts leaves res null.
            var parts = meas.Value.Split(new char[] { '[', ',', ']' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
              res = BlastContext.Context.Resources.GetResourceFromVariantId(new Guid(parts[1]));
          }
          // An unresolved resource keeps the raw stored value as the display value.
          var augVal = res?.Name ?? meas.Value;

          var currMeas = _DeckMeasurements.Where(x => x.Id == meas.Id).FirstOrDefault();

          if (currMeas == null)
          {
            var newMeas = new SPCosmosDeckMeasurement(meas);
            newMeas.AugmentedValue = augVal;
            _DeckMeasurements.Add(newMeas);

            retVal = true;
          }
          else if (currMeas.AugmentedValue != augVal)
          {
            currMeas.AugmentedValue = augVal;
            retVal = true;
          }
        }
        else if (!_DeckMeasurements.Any(x => x.Id == meas.Id))
        {
          var newMeas = new SPCosmosDeckMeasurement(meas);
          newMeas.AugmentedValue = meas.Value;
          _DeckMeasurements.Add(newMeas);

          retVal = true;
        }
      }

      return retVal;
    }

    /// <summary>
    /// The current list is replaced when the counts differ, or when any new initiator has no Equals
    /// match in it. It returns true only when that replacement happened. failedIds is always filled
    /// by MakeInitiators.
    /// </summary>
    public bool AddInitiators(List<HoleAccessory> initiators, out List<CosmosProductLookup.MissingProduct> failedIds)
    {
      var retVal = false;

      var newInitiators = MakeInitiators(initiators, out failedIds);

      if (newInitiators.Count != Initiators.Count)
        retVal = true;
      else
        retVal = newInitiators.Any(x => !Initiators.Any(y => y.Equals(x)));

      if (retVal)
      {
        Initiators.Clear();
        Initiators.AddRange(newInitiators);
      }

      return retVal;
    }

    /// <summary>
    /// Each accessory is resolved by variant id first and then by product id, which is the reverse
    /// of UpdateConsumption's order. Items not found at all are reported in failedIds as "unknown".
    /// Items found but neither length-sold nor explosive are dropped without being reported.
    /// </summary>
    public List<SPCosmosInitiator> MakeInitiators(List<HoleAccessory> initiators, out List<CosmosProductLookup.MissingProduct> failedIds)
    {
      var retVal = new List<SPCosmosInitiator>();

      failedIds = new List<CosmosProductLookup.MissingProduct>();

      foreach (var init in initiators)
      {
        BaseResource res;

        if (init.VariantId.HasValue && BlastContext.Context.Resources.CosmosLookup.ContainsKey(init.VariantId.Value))
        {
          res = BlastContext.Context.Resources.CosmosLookup[init.VariantId.Value];
        }
        else if (BlastContext.Context.Resources.CosmosLookup.ContainsKey(init.ProductId))
        {
          res = BlastContext.Context.Resources.CosmosLookup[init.ProductId];
        }
        else
        {
          res = null;
          failedIds.Add(new CosmosProductLookup.MissingProduct(init.ProductId, init.VariantId, "unknown"));
        }

        // For these resources the initiator type comes from the tie-type mapping. Every explosive
        // resource in the next branch becomes a Booster.
        if (res is ISResource isRes)
        {
          retVal.Add(new SPCosmosInitiator(init)
          {
            InitiatorType = GetActualInitiatorType(isRes),
            ProductName = isRes?.Name,
            PackName = GetPackName(isRes),
            Abbreviation = isRes.Abbrev
          });
        }
        else if (res is ExplResource expRes)
        {
          retVal.Add(new SPCosmosInitiator(init)
          {
            InitiatorType = ActualInitiatorType.Booster,
            ProductName = expRes?.Name,
            PackName = expRes?.PackName,
            Abbreviation = expRes.Abbrev
          });
        }
      }

      return retVal;
    }

    /// <summary>
    /// Entries without a local timestamp, and entries whose value fails double.TryParse under the
    /// current culture, are skipped. The length and depth-to-water histories follow the same
    /// pattern for their own property.
    /// </summary>
    public List<SPHole.ExceptionHistoryItem> GetTemperatureHistory()
    {
      var retVal = new List<SPHole.ExceptionHistoryItem>();

      _HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Temperature).ToList().ForEach(x =>
      {
        if (x.TimeOccurredLocal.HasValue && !string.IsNullOrWhiteSpace(x.Value) && double.TryParse(x.Value, out var val))
          retVal.Add(new SPHole.ExceptionHistoryItem { _Timestamp = x.TimeOccurredLocal.Value, _Value = val });
      });

      return retVal;
    }

    public List<SPHole.ExceptionHistoryItem> GetLengthHistory()
    {
      var retVal = new List<SPHole.ExceptionHistoryItem>();

      _HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.Length).ToList().ForEach(x =>
      {
        if (x.TimeOccurredLocal.HasValue && !string.IsNullOrWhiteSpace(x.Value) && double.TryParse(x.Value, out var val))
          retVal.Add(new SPHole.ExceptionHistoryItem { _Timestamp = x.TimeOccurredLocal.Value, _Value = val });
      });

      return retVal;
    }

    public List<SPHole.ExceptionHistoryItem> GetDepthToWaterHistory()
    {
      var retVal = new List<SPHole.ExceptionHistoryItem>();

      _HoleMeasurements.Where(x => x.Property == SPCosmosHoleMeasurement.PropertyEnum.DepthToWater).ToList().ForEach(x =>
      {
        if (x.TimeOccurredLocal.HasValue && !string.IsNullOrWhiteSpace(x.Value) && double.TryParse(x.Value, out var val))
          retVal.Add(new SPHole.ExceptionHistoryItem { _Timestamp = x.TimeOccurredLocal.Value, _Value = val });
      });

      return retVal;
    }

    /// <summary>
    /// Returns debris guards, accessories, cast boosters and generic boosters, deepest first.
    /// Booster, Stemming, Gas_Tube and Unknown entries are left out, and null depths sort last.
    /// </summary>
    public IEnumerable<SPCosmosInitiator> GetInitiators()
    {
      return Initiators.Where(x => x.InitiatorType == ActualInitiatorType.Debris_Guard ||
                                   x.InitiatorType == ActualInitiatorType.Accessory ||
                                   x.InitiatorType == ActualInitiatorType.Cast_Booster ||
                                   x.InitiatorType == ActualInitiatorType.Generic_Booster)
                                .OrderByDescending(x => x.Depth);
    }

    /// <summary>
    /// Returns only Booster entries, the type MakeInitiators gives to every explosive resource,
    /// deepest first.
    /// </summary>
    public IEnumerable<SPCosmosInitiator> GetBoosters()
    {
      return Initiators.Where(x => x.InitiatorType == ActualInitiatorType.Booster)
                                .OrderByDescending(x => x.Depth);
    }

    /// <summary>
    /// Re-runs the filter on every call; nothing is cached.
    /// </summary>
    public int GetNumInitiators()
    {
      return GetInitiators().Count();
    }

    public int GetNumBoosters()
    {
      return GetBoosters().Count();
    }

    /// <summary>
    /// Builds a label from the resource name plus a nominal value chosen by tie type. For example,
    /// tie type 1 with Nom1 25 gives "Name 25.0". Unlisted tie types get the bare name, and
    /// length-sold items also get their unit length with units.
    /// </summary>
    private string GetPackName(ISResource isRes)
    {
      if (isRes == null)
        return "";

      var retVal = isRes.Name;
      switch (isRes.TieType)
      {
        case 1:
        case 3:
        case 4:
        case 9:
        case 11:
          retVal += " " + isRes.Nom1.ToString("F1");
          break;
        case 13:
          retVal += " (?) ms";
          break;
        case 2:
          retVal += " " + isRes.Nom2.ToString("F1");
          break;
      }

      if (isRes.SoldInLengths())
      {
        retVal += " " + UnitsMgr.DisplayStrWithUnits(isRes.UnitLength, UnitType.Length, "F1");
      }
      return retVal;
    }

    /// <summary>
    /// Any tie type not listed maps to Unknown, which GetInitiators and GetBoosters both exclude.
    /// </summary>
    private ActualInitiatorType GetActualInitiatorType(ISResource isRes)
    {
      switch (isRes.TieType)
      {
        case 3:
        case 4:
        case 13:
          return ActualInitiatorType.Generic_Booster;
        case 1:
          return ActualInitiatorType.Stemming;
        case 2:
          return ActualInitiatorType.Accessory;
        case 15:
          return ActualInitiatorType.Debris_Guard;
        case 8:
        case 9:
        case 11:
          return ActualInitiatorType.Cast_Booster;
        case 5:
        case 10:
          return ActualInitiatorType.Gas_Tube;
        default:
          return ActualInitiatorType.Unknown;
      }
    }

    #region ICloneable Members
    /// <summary>
    /// The clone is a new instance filled through AssignData with AssignDataType.All.
    /// </summary>
    public object Clone()
    {
      var retVal = new SPCosmosMeasurements();

      retVal.AssignData(this);

      return retVal;
    }
    #endregion

    #region IAssignable Implementation
    public void AssignData(object anObj)
    {
      AssignData(anObj, AssignDataType.All);
    }

    /// <summary>
    /// Assigns data from anObj, an instance of SPCosmosMeasurements, into this instance of SPCosmosMeasurements.
    /// </summary>
    /// <param name="anObj">
    /// The SPCosmosMeasurements object to assign from.
    /// </param>
    /// <exception cref="ArgumentException">
    /// The <see cref="ArgumentException"/> is thrown when anObj is not a SPCosmosMeasurements object.
    /// </exception>
    public void AssignData(object anObj, AssignDataType assignType)
    {
      // Passing anything other than SPCosmosMeasurements throws ArgumentException before any field
      // changes.
      SPCosmosMeasurements assignFrom = (anObj as SPCosmosMeasurements);
      if (assignFrom == null)
      {
        throw new ArgumentException("AssignData anObj is not a SPCosmosMeasurements");
      }

      // The three lists are filled through DeepCopyList, while the fields below are copied by
      // direct assignment.
      _HoleMeasurements.DeepCopyList<SPCosmosHoleMeasurement>(assignFrom._HoleMeasurements);
      _DeckMeasurements.DeepCopyList<SPCosmosDeckMeasurement>(assignFrom._DeckMeasurements);
      Initiators.DeepCopyList(assignFrom.Initiators);
      // The array reference is shared with the source, so changing an element of either array
      // shows in both. The state is copied rather than recomputed, which keeps it matching these
      // tags.
      _HoleTags = assignFrom._HoleTags;
      _HoleState = assignFrom._HoleState;
      _AddedByCosmos = assignFrom._AddedByCosmos;
    }
    #endregion

    #region IXmlSerializable Members

    public System.Xml.Schema.XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Element names and order must match WriteXml. The reader passed in is expected to be an
    /// XmlExtendedReader.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      XmlExtendedReader xmlReader = reader as XmlExtendedReader;

      xmlReader.ReadList("Measurements", _HoleMeasurements);
      xmlReader.ReadList("DeckMeasurements", _DeckMeasurements);

      // The tags must be read before SetHoleTags runs, because the state is not stored and is
      // rebuilt from them.
      xmlReader.ReadArray("HoleTags", ref _HoleTags);
      _AddedByCosmos = xmlReader.ReadBool("AddedByCosmos", _AddedByCosmos);

      SetHoleTags(_HoleTags);

      xmlReader.ReadList("Initiators", Initiators);
    }

    /// <summary>
    /// Writes the same elements that ReadXml reads, with Initiators last in both; HoleState is
    /// omitted.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
      XmlExtendedWriter xmlWriter = writer as XmlExtendedWriter;

      xmlWriter.WriteList("Measurements", _HoleMeasurements);
      xmlWriter.WriteList("DeckMeasurements", _DeckMeasurements);
      xmlWriter.WriteArray("HoleTags", _HoleTags);
      xmlWriter.WriteValue("AddedByCosmos", _AddedByCosmos);

      xmlWriter.WriteList("Initiators", Initiators);
    }
    #endregion
  }

  //---------------------------------------------------------------------------

  public class DistanceCalculator
  {
    #region Global Data Items
    /// <summary>
    /// A step of exactly zero becomes 0.5. Because 0.5 is positive, the negative check below then
    /// leaves it alone, so only negative steps become 1.0.
    /// </summary>
    private const double STEP_DEFAULT = 0.5;
    private const double STEP_DEFAULT_NEGATIVE = 1.0;

    private DistanceDetail _Detail;
    private List<DistanceDetail> _Distances;
    private readonly bool _DesignTrack;

    public List<DistanceDetail> Distances
    {
      get { return _Distances; }
    }

    #endregion
    #region Methods and Functions

    /// <summary>
    /// For each pair of neighbouring holes, in list order, it samples from the shallower hole's
    /// stemming depth down to its toe. A list with fewer than two holes leaves Distances empty.
    /// </summary>
    public DistanceCalculator(List<SPHole> holes, bool allSteps, double step, bool designTrack, bool includeToe)
    {
      _DesignTrack = designTrack;

      if (step == 0)
      {
        step = STEP_DEFAULT;
      }

      if (step <= 0)
      {
        step = STEP_DEFAULT_NEGATIVE;
      }

      _Distances = new List<DistanceDetail>();

      for (int i = 0; i < holes.Count - 1; ++i)
      {
        //Determine the shallowest hole 
        SPHole from;
        double fromDepth;
        SPHole to;
        double toDepth;
        bool reversed;
        // Each pair is oriented from the shallower to the deeper hole, and reversed records the
        // swap. Equal depths keep list order with reversed false.
        if (GetHoleDepth(holes[i]) > GetHoleDepth(holes[i + 1]))
        {
          from = holes[i + 1];
          fromDepth = GetHoleDepth(holes[i + 1]);
          to = holes[i];
          toDepth = GetHoleDepth(holes[i]);
          reversed = true;
        }
        else
        {
          from = holes[i];
          fromDepth = GetHoleDepth(holes[i]);
          to = holes[i + 1];
          toDepth = GetHoleDepth(holes[i + 1]);
          reversed = false;
        }

        // Get the toe of the current hole.
        double toe;
        if (from.HasBoretrakData())
        {
          // DesignSubDrill is nullable, so a null sub-drill makes newToe null and the comparison
          // false. The toe then becomes fromDepth.
          var newToe = fromDepth - from.DesignSubDrill;
          // For example, fromDepth 12, sub-drill 1 and Length 10 give newToe 11, which exceeds 10,
          // so the toe is 9. A newToe within Length keeps fromDepth with no sub-drill taken off.
          if (newToe > from.Length)
          {
            toe = from.Length - (from.DesignSubDrill ?? 0);
          }
          else
          {
            toe = fromDepth;
          }
        }
        else
        {
          // Without track data the toe is the design length (or Length) minus the sub-drill. For
          // example, 15 minus 1.5 gives 13.5.
          toe = (from.DesignLength ?? from.Length) - (from.DesignSubDrill ?? 0);
        }

        if (allSteps)
        {
          //Calculate for all holes at step size intervals 
          for (double depth = from.StemmingDepth(); depth < toe; depth += step)
          {
            var currDetail = new DistanceDetail(from, to, depth, reversed, _DesignTrack);
            if (currDetail.IsValid())
              _Distances.Add(currDetail);
          }
        }
        else
        {
          // Reset for every pair so that a closest point never carries over from the previous
          // pair.
          _Detail = new DistanceDetail();

          //Detemine the closest point 
          for (double depth = from.StemmingDepth(); depth < toe; depth += step)
          {
            var currDetail = new DistanceDetail(from, to, depth, reversed, _DesignTrack);

            // The strict comparison keeps the first of several equal minima.
            if (currDetail.Distance < _Detail.Distance)
              _Detail = currDetail;
          }

          // Calculate for the toe if requested
          if (includeToe)
          {
            var currDetail = new DistanceDetail(from, to, toe, reversed, _DesignTrack);
            if (currDetail.IsValid())
            {
              if (currDetail.Distance > _Detail.Distance)
                _Distances.Add(currDetail);
              else
                _Detail = currDetail;
            }
          }

          //Add the closest point 
          if (_Detail.IsValid())
            _Distances.Add(_Detail);
        }
      }
    }

    /// <summary>
    /// The design track uses the design length, falling back to Length. Otherwise the hole's own
    /// depth is used, passing whether it has track data.
    /// </summary>
    private double GetHoleDepth(SPHole hole)
    {
      if (_DesignTrack)
        return hole.DesignLength ?? hole.Length;
      else
        return hole.GetHoleDepth(hole.HasBoretrakData());
    }

    /// <summary>
    /// Applies the same comparison as the closest-point loop to _Detail, and returns true when the
    /// sample improved on it.
    /// </summary>
    private bool CalculateBestDistance(SPHole from, SPHole to, double depth, bool reversed)
    {
      var currDetail = new DistanceDetail(from, to, depth, reversed, _DesignTrack);

      if (currDetail.Distance < _Detail.Distance)
      {
        _Detail = currDetail;
        return true;
      }

      return false;
    }
    #endregion
  }
}
