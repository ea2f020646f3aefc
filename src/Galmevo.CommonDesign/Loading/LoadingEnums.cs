// Galmevo.CommonDesign: the enums of hole loading and initiation.
using System;

namespace Galmevo.CommonDesign
{
	/// <summary>Which loading of a hole: the design (planned) one or the actual (as loaded) one.</summary>
	public enum LoadingStateType { Design = 0, Actual = 1 }

	/// <summary>How a loading was made: by the loading rules, by hand, or averaged from measurements.</summary>
	public enum HoleLoadingType { ltRules = 0, ltManual = 1, Avg = 2 }

	/// <summary>Kind of a deck: a charge (explosive or air) or stemming (top stemming, inter-deck stemming or backfill).</summary>
	public enum HoleDeckType { Charge = 0, Stemming = 1 }

	/// <summary>How a product is counted and reported in a deck.</summary>
	public enum DeckExplosiveType
	{
		SPECIFIC_BULK, GENERIC_BULK, PACKAGED_EXPLOSIVE, POWDER, BOOSTER, PRIMER, STEMMING, STEMMING_DEVICE, OTHER
	}

	/// <summary>The deck values an actual (measured) loading had entered rather than derived.</summary>
	[Flags]
	public enum DeckProperties { None = 0, Depth = 1, Mass = 2 }

	/// <summary>Result bits of the loading accuracy checks: 1 is over, 2 is under, and this bit is within tolerance.</summary>
	[Flags]
	public enum LoadingModes { InTolerance = 4 }
}
