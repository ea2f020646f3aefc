// Galmevo.SPCommon: the blast's standard layer IDs and the layer sets each product variant starts with.
using System.Drawing;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>The IDs of the blast's standard layers.</summary>
	public enum CProductLayer
	{
		DEFAULT_LAYER = 1,
		HOLE_LAYER = 2,
		TIE_LAYER = 3,
		LEADIN_LAYER = 4,
		BLAST_BOUNDS_LAYER = 5,
		TEXT_LAYER = 6,
		POLYLINE_LAYER = 7,
		INITIATION_SYSTEM_LAYER = 8,
		SURFACE_LAYER = 9,
		POINT_LAYER = 10,
		ROW_LAYER = 14,
		/// <summary>Survey data layers (16 to 18, 22 and 23), listed by the survey assessment report.</summary>
		SURVEY_LINES_LAYER = 16,
		SURVEY_STATIONS_LAYER = 17,
		SURVEY_POINTS_LAYER = 18,
		FACE_LINES_LAYER = 22,
		FACE_SCAN_LAYER = 23,
		VIBRATION_BOUNDARY_LAYER = 28,
		MONITOR_POINT_LAYER = 29,
		HARNESS_LAYER = 32,
		/// <summary>Strata 1 to 12 surfaces: layers 50 to 61.</summary>
		STRATA1_LAYER = 50,
		CLEARANCE_ZONE_LAYER = 70,
		CONVERTED_LAYER = 71,
		/// <summary>Strata 13 to 24 surfaces: layers 73 to 84.</summary>
		STRATA13_LAYER = 73,
	}

	/// <summary>Makes the layers (and their groups) a blast needs, leaving existing ones as they are.</summary>
	public static class SPLayerDefs
	{
		public const int GROUP_DESIGN = 1;
		public const int GROUP_INITIATION = 2;
		public const int GROUP_SURVEY = 3;
		public const int GROUP_STRATA = 4;

		/// <summary>Intercept count of the base variant; more need a licence.</summary>
		public const int BASE_STRATA_COUNT = 6;

		private static readonly Color[] STRATA_COLORS =
		{
			Color.SaddleBrown, Color.DarkKhaki, Color.DarkOliveGreen, Color.Peru, Color.CadetBlue, Color.RosyBrown
		};

		private static void Ensure(BaseLayerManager mgr, int group, CProductLayer layer, string name, Color color,
			BaseLayer.LayerLineStyle style = BaseLayer.LayerLineStyle.Solid)
		{
			mgr.EnsureLayerExists(group, (int)layer, name, color, style);
		}

		private static void EnsureGroups(BaseLayerManager mgr)
		{
			mgr.EnsureGroupExists(GROUP_DESIGN, "Design", 0);
			mgr.EnsureGroupExists(GROUP_INITIATION, "Initiation", 1);
			mgr.EnsureGroupExists(GROUP_SURVEY, "Survey", 2);
			mgr.EnsureGroupExists(GROUP_STRATA, "Strata", 3);
		}

		/// <summary>The initiation layers: ties, lead-ins, initiation system and harnesses.</summary>
		public static void EnsureSPILayersPresent(BaseLayerManager mgr)
		{
			EnsureGroups(mgr);
			Ensure(mgr, GROUP_INITIATION, CProductLayer.TIE_LAYER, "Ties", Color.Red);
			Ensure(mgr, GROUP_INITIATION, CProductLayer.LEADIN_LAYER, "Lead-ins", Color.DarkOrange);
			Ensure(mgr, GROUP_INITIATION, CProductLayer.INITIATION_SYSTEM_LAYER, "Initiation system", Color.Magenta);
			Ensure(mgr, GROUP_INITIATION, CProductLayer.HARNESS_LAYER, "Harnesses", Color.DarkViolet);
		}

		/// <summary>The design and survey layers of every variant, with the base strata layers.</summary>
		public static void EnsureSPStandardLayersPresent(BaseLayerManager mgr)
		{
			EnsureGroups(mgr);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.DEFAULT_LAYER, "Default", Color.Black);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.HOLE_LAYER, "Hole collars", Color.Black);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.ROW_LAYER, "Rows", Color.DeepSkyBlue, BaseLayer.LayerLineStyle.Dashed);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.BLAST_BOUNDS_LAYER, "Blast boundary", Color.Magenta);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.POLYLINE_LAYER, "Polylines", Color.Green);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.POINT_LAYER, "Points", Color.Navy);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.TEXT_LAYER, "Text", Color.Black);
			Ensure(mgr, GROUP_DESIGN, CProductLayer.CLEARANCE_ZONE_LAYER, "Clearance zones", Color.OrangeRed, BaseLayer.LayerLineStyle.DashDot);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.SURFACE_LAYER, "Surfaces", Color.Gray);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.VIBRATION_BOUNDARY_LAYER, "Vibration boundary", Color.Teal, BaseLayer.LayerLineStyle.Dashed);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.MONITOR_POINT_LAYER, "Monitor points", Color.Teal);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.FACE_SCAN_LAYER, "Face scan", Color.SlateGray);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.FACE_LINES_LAYER, "Face lines", Color.DarkCyan);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.SURVEY_LINES_LAYER, "Survey lines", Color.DarkGreen);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.SURVEY_POINTS_LAYER, "Survey points", Color.Olive);
			Ensure(mgr, GROUP_SURVEY, CProductLayer.SURVEY_STATIONS_LAYER, "Survey stations", Color.Brown);
			EnsureStrataLayers(mgr, 1, BASE_STRATA_COUNT);
		}

		/// <summary>The premium set: initiation and standard layers, with strata layers up to 12 or 24 as allowed.</summary>
		public static void EnsureSPPremLayersPresent(BaseLayerManager mgr, bool allow12Intercepts, bool allow24Intercepts)
		{
			EnsureSPILayersPresent(mgr);
			EnsureSPStandardLayersPresent(mgr);
			if (allow12Intercepts || allow24Intercepts)
				EnsureStrataLayers(mgr, BASE_STRATA_COUNT + 1, 12);
			if (allow24Intercepts)
				EnsureStrataLayers(mgr, 13, 24);
		}

		/// <summary>The full set: the premium layers with 12 strata, or 24 when allowed.</summary>
		public static void EnsureSPProLayersPresent(BaseLayerManager mgr, bool allow24Intercepts)
		{
			EnsureSPPremLayersPresent(mgr, true, allow24Intercepts);
		}

		/// <summary>The layer ID of strata surface n (1 to 24).</summary>
		private static int StrataLayerID(int strata)
		{
			return strata <= 12 ? (int)CProductLayer.STRATA1_LAYER + strata - 1 : (int)CProductLayer.STRATA13_LAYER + strata - 13;
		}

		private static void EnsureStrataLayers(BaseLayerManager mgr, int first, int last)
		{
			for (int i = first; i <= last; i++)
				mgr.EnsureLayerExists(GROUP_STRATA, StrataLayerID(i), "Strata " + i, STRATA_COLORS[(i - 1) % STRATA_COLORS.Length]);
		}
	}
}
