// Galmevo.SPCommon: the options of profile images and prints, and the callback a profile view uses to refresh its screen data.
namespace Galmevo.SPCommon
{
	/// <summary>What profile images and prints show.</summary>
	public enum ProfilePrintOptions
	{
		/// <summary>A labelled grid behind the profile.</summary>
		ShowGrid = 0,
		/// <summary>Burden markers at every depth of the burden table, not only the exceedances.</summary>
		BurdenAllDepths,
	}

	/// <summary>Called once edited profile lines have been written back to their holes.</summary>
	public delegate void UpdateScreenDataCallback();
}
