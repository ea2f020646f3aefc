// Galmevo.SPCommon: what the hole views show (tracks, labels, flags, intercepts), the flag colours and names, and the hole filter; saved with the blast.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.SPCommon.Classes;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// The items a hole view can show. Some runs are used by index arithmetic and must stay
	/// consecutive: FlagBlue..FlagRed (the hole's four flags), HoleDepth1..12 and HorizonInt1..12
	/// (intercepts), and one entry per hole type after FlagHoleType0 and per material type after
	/// FlagMaterialType0.
	/// </summary>
	public enum SPHoleVisibilityType
	{
		HoleCollar = 0,
		ActualHoleCollar,
		BestCollar,
		GradePoint,
		HoleDesignTrack,
		HoleDrilledTrack,
		HoleDeviation,
		DippedTrack,
		BestTrack,
		HoleProfile,
		Charges,
		ActualChargeTrack,
		DrawCoal,
		BurdenMarker,
		ActualBurdenMarker,
		TimingFlash,
		MwdIndicator,
		FragmentationPrediction,

		// Labels
		HoleLabels = 30,
		Angle,
		Bearing,
		Depth,
		Diameter,
		Elevation,
		HoleToeRL,
		Subdrill,
		StemmingAmt,
		Temperature,
		SpecificEnergy,
		InterceptLabels,

		// Timing labels
		Sequence = 50,
		ChargeSequence,
		ExplosivesPerHole,
		ExplosivesPerDeck,
		InholeDelayNumbers,
		InholeNominal,
		SurfaceNominal,
		ProgramTime,
		IkonDetonatorIds,
		WirelessDrxId,
		WirelessDetId,
		WirelessBoosterId,

		// Hole flag modes and the generic flags
		FlagsUseGeneric = 70,
		FlagsUseHoleTypes,
		FlagsUseMaterialTypes,
		FlagsUseEbsExceptions,
		FlagBlue = 80,
		FlagGreen,
		FlagOrange,
		FlagRed,

		// Logging (EBS) exceptions
		LogExExtraHole = 90,
		LogExExtraDet,
		LogExMissingDet,
		LogExNotDrilled,
		LogExBlockedHole,
		LogExNoLog,
		LogExDeleted,

		// Intercepts A..L and M..X
		HoleDepth1 = 100, HoleDepth2, HoleDepth3, HoleDepth4, HoleDepth5, HoleDepth6,
		HoleDepth7, HoleDepth8, HoleDepth9, HoleDepth10, HoleDepth11, HoleDepth12,
		HorizonInt1 = 120, HorizonInt2, HorizonInt3, HorizonInt4, HorizonInt5, HorizonInt6,
		HorizonInt7, HorizonInt8, HorizonInt9, HorizonInt10, HorizonInt11, HorizonInt12,

		// One entry per hole type, then one per material type (CDDefinitions.MAX_HOLE_TYPES and
		// MAX_MATERIAL_TYPES entries).
		FlagHoleType0 = 200,
		HoleColourPrim = FlagHoleType0,
		FlagMaterialType0 = FlagHoleType0 + CDDefinitions.MAX_HOLE_TYPES,
		HoleColourBenchrock = FlagMaterialType0,
	}

	/// <summary>An owner of holes that keeps their visibility settings.</summary>
	public interface IHoleVisibilityOwner
	{
		SPHoleVisibility HoleVisibilityMgr { get; }
	}

	/// <summary>
	/// The blast's hole display settings: the set of visible items, the colours and names of the
	/// flag entries, the label offsets and angle, and the filter that hides holes by hole type,
	/// material type, encoder group, state or abandonment.
	/// </summary>
	[XSerializable]
	public class SPHoleVisibility
	{
		private static readonly Color[] TYPE_PALETTE =
		{
			Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple, Color.Cyan, Color.Magenta, Color.Brown,
			Color.Olive, Color.Navy, Color.Teal, Color.Maroon, Color.Gold, Color.DeepPink, Color.LimeGreen,
			Color.SteelBlue, Color.Chocolate, Color.SlateGray, Color.DarkViolet, Color.Yellow
		};

		private readonly HashSet<SPHoleVisibilityType> _Visible = new HashSet<SPHoleVisibilityType>();
		private readonly Dictionary<SPHoleVisibilityType, Color> _HoleColors = new Dictionary<SPHoleVisibilityType, Color>();
		private readonly Dictionary<SPHoleVisibilityType, string> _TypeNames = new Dictionary<SPHoleVisibilityType, string>();

		public SPHoleVisibility()
		{
			foreach (SPHoleVisibilityType t in new[] { SPHoleVisibilityType.HoleCollar, SPHoleVisibilityType.GradePoint,
				SPHoleVisibilityType.HoleDesignTrack, SPHoleVisibilityType.Charges, SPHoleVisibilityType.HoleLabels,
				SPHoleVisibilityType.InterceptLabels, SPHoleVisibilityType.FlagsUseGeneric })
				_Visible.Add(t);
			// The sub-entries of each mode are on, so switching a mode on shows all its entries.
			foreach (SPHoleVisibilityType t in FlagEntries())
				_Visible.Add(t);
			for (int i = 0; i < 12; i++)
			{
				_Visible.Add(SPHoleVisibilityType.HoleDepth1 + i);
				_Visible.Add(SPHoleVisibilityType.HorizonInt1 + i);
			}

			SetEntry(SPHoleVisibilityType.FlagBlue, Color.Blue, "Blue");
			SetEntry(SPHoleVisibilityType.FlagGreen, Color.Green, "Green");
			SetEntry(SPHoleVisibilityType.FlagOrange, Color.Orange, "Orange");
			SetEntry(SPHoleVisibilityType.FlagRed, Color.Red, "Red");
			// The logging exception colours are those the hole views fill their markers with.
			SetEntry(SPHoleVisibilityType.LogExBlockedHole, Color.Purple, "Blocked hole");
			SetEntry(SPHoleVisibilityType.LogExExtraDet, Color.Green, "Extra detonator");
			SetEntry(SPHoleVisibilityType.LogExExtraHole, Color.FromArgb(0, 64, 0), "Extra hole");
			SetEntry(SPHoleVisibilityType.LogExMissingDet, Color.Orange, "Missing detonator");
			SetEntry(SPHoleVisibilityType.LogExNoLog, Color.Red, "Not logged");
			SetEntry(SPHoleVisibilityType.LogExNotDrilled, Color.Blue, "Not drilled");
			SetEntry(SPHoleVisibilityType.LogExDeleted, Color.Red, "Deleted");
			for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
				SetEntry(SPHoleVisibilityType.FlagHoleType0 + i, TYPE_PALETTE[i % TYPE_PALETTE.Length], "Hole type " + (i + 1));
			for (int i = 0; i < CDDefinitions.MAX_MATERIAL_TYPES; i++)
				SetEntry(SPHoleVisibilityType.FlagMaterialType0 + i, TYPE_PALETTE[(i + 3) % TYPE_PALETTE.Length], "Material " + (i + 1));
		}

		private void SetEntry(SPHoleVisibilityType type, Color color, string name)
		{
			_HoleColors[type] = color;
			_TypeNames[type] = name;
		}

		/// <summary>The flag, logging exception, hole type and material type entries, which have a colour and a name.</summary>
		private static IEnumerable<SPHoleVisibilityType> FlagEntries()
		{
			for (var t = SPHoleVisibilityType.FlagBlue; t <= SPHoleVisibilityType.FlagRed; t++)
				yield return t;
			for (var t = SPHoleVisibilityType.LogExExtraHole; t <= SPHoleVisibilityType.LogExDeleted; t++)
				yield return t;
			for (int i = 0; i < CDDefinitions.MAX_HOLE_TYPES; i++)
				yield return SPHoleVisibilityType.FlagHoleType0 + i;
			for (int i = 0; i < CDDefinitions.MAX_MATERIAL_TYPES; i++)
				yield return SPHoleVisibilityType.FlagMaterialType0 + i;
		}

		/// <summary>The colour of each flag entry.</summary>
		public Dictionary<SPHoleVisibilityType, Color> HoleColors => _HoleColors;

		/// <summary>The legend name of each flag entry.</summary>
		public Dictionary<SPHoleVisibilityType, string> TypeNames => _TypeNames;

		/// <summary>Horizontal label offset in half label widths (0 centres the labels on the collar).</summary>
		public double TextXOffset { get; set; } = 1.0;

		/// <summary>Vertical label offset in half label heights.</summary>
		public double TextYOffset { get; set; } = 0.0;

		/// <summary>Angle the hole labels are turned by.</summary>
		public float TextAngle { get; set; }

		/// <summary>Hole types whose holes are hidden.</summary>
		public HashSet<int> HiddenHoleTypes { get; } = new HashSet<int>();

		/// <summary>Material types whose holes are hidden.</summary>
		public HashSet<int> HiddenMaterialTypes { get; } = new HashSet<int>();

		/// <summary>Encoder groups whose holes and encoder paths are hidden.</summary>
		public HashSet<int> HiddenGIDs { get; } = new HashSet<int>();

		/// <summary>Holes are shown when they are in at least one of these states.</summary>
		public CosmosHoleStateFlags VisibleHoleStates { get; set; } = CosmosHoleStateFlags.All;

		public bool ShowAbandonedHoles { get; set; } = true;

		public bool IsVisible(SPHoleVisibilityType type)
		{
			return _Visible.Contains(type);
		}

		public void SetVisible(SPHoleVisibilityType type, bool visible)
		{
			if (visible)
				_Visible.Add(type);
			else
				_Visible.Remove(type);
		}

		public bool IsGIDVisible(int gid)
		{
			return !HiddenGIDs.Contains(gid);
		}

		/// <summary>
		/// Whether a hole (or node) of these types, abandonment, encoder group and states passes
		/// the filter. A hole with no known state (None) is not filtered by state.
		/// </summary>
		public bool IsHoleVisible(int holeType, int materialType, bool abandoned, int gid, CosmosHoleStateFlags holeStates)
		{
			if (HiddenHoleTypes.Contains(holeType) || HiddenMaterialTypes.Contains(materialType) || !IsGIDVisible(gid))
				return false;
			if (abandoned && !ShowAbandonedHoles)
				return false;
			return holeStates == CosmosHoleStateFlags.None || (holeStates & VisibleHoleStates) != 0;
		}

		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			// The list keeps its -1 marker when absent (older data), and then the defaults stay.
			var visible = new List<int> { -1 };
			rd.ReadList("Visible", visible);
			if (!visible.Contains(-1))
			{
				_Visible.Clear();
				foreach (int v in visible)
					_Visible.Add((SPHoleVisibilityType)v);
			}
			var keys = new List<int>();
			var colors = new List<int>();
			var names = new List<string>();
			rd.ReadList("EntryTypes", keys);
			rd.ReadList("EntryColors", colors);
			rd.ReadList("EntryNames", names);
			for (int i = 0; i < keys.Count && i < colors.Count && i < names.Count; i++)
				SetEntry((SPHoleVisibilityType)keys[i], Color.FromArgb(colors[i]), names[i]);
			TextXOffset = rd.ReadDouble("TextXOffset", 1.0);
			TextYOffset = rd.ReadDouble("TextYOffset");
			TextAngle = (float)rd.ReadDouble("TextAngle");
			ReadIntSet(rd, "HiddenHoleTypes", HiddenHoleTypes);
			ReadIntSet(rd, "HiddenMaterialTypes", HiddenMaterialTypes);
			ReadIntSet(rd, "HiddenGIDs", HiddenGIDs);
			VisibleHoleStates = (CosmosHoleStateFlags)rd.ReadInt("VisibleHoleStates", (int)CosmosHoleStateFlags.All);
			ShowAbandonedHoles = rd.ReadBool("ShowAbandonedHoles", true);
		}

		private static void ReadIntSet(XmlExtendedReader rd, string name, HashSet<int> set)
		{
			var list = new List<int>();
			rd.ReadList(name, list);
			set.Clear();
			set.UnionWith(list);
		}

		public void WriteXml(XmlWriter writer)
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteList("Visible", _Visible.Select(v => (int)v).OrderBy(v => v).ToList());
			var keys = _HoleColors.Keys.OrderBy(k => k).ToList();
			wr.WriteList("EntryTypes", keys.Select(k => (int)k).ToList());
			wr.WriteList("EntryColors", keys.Select(k => _HoleColors[k].ToArgb()).ToList());
			wr.WriteList("EntryNames", keys.Select(k => _TypeNames.TryGetValue(k, out string n) ? n : "").ToList());
			wr.WriteValue("TextXOffset", TextXOffset);
			wr.WriteValue("TextYOffset", TextYOffset);
			wr.WriteValue("TextAngle", (double)TextAngle);
			wr.WriteList("HiddenHoleTypes", HiddenHoleTypes.OrderBy(v => v).ToList());
			wr.WriteList("HiddenMaterialTypes", HiddenMaterialTypes.OrderBy(v => v).ToList());
			wr.WriteList("HiddenGIDs", HiddenGIDs.OrderBy(v => v).ToList());
			wr.WriteValue("VisibleHoleStates", (int)VisibleHoleStates);
			wr.WriteValue("ShowAbandonedHoles", ShowAbandonedHoles);
		}
	}
}
