// Galmevo.Utils: licence feature flags, answered as with no licence (base variant, every feature off).
using System.Windows.Forms;

namespace Galmevo.Utils
{
	/// <summary>
	/// The licensed features. Nothing in this library grants a licence, so every flag is off and the
	/// variant is the base one; the flags are read-only.
	/// </summary>
	public static class SPFeatures
	{
		public enum SPVariant
		{
			Standard,
			Pro,
			P6,
			PowerUser,
		}

		public static SPVariant Variant => SPVariant.Standard;

		public static string AppDisplayName => Application.ProductName;

		public static bool AdvDrilling => false;
		public static bool AdvHoleLayout => false;
		public static bool AdvLoadingRules => false;
		public static bool Allow12Intercepts => false;
		public static bool Allow24Intercepts => false;
		public static bool StrataBlasting => false;
		public static bool UseBML => false;
		public static bool UseHoleStates => false;
		public static bool UseHorizons => false;
		public static bool UseMWD => false;
		public static bool UseMaterialType => false;
	}
}
