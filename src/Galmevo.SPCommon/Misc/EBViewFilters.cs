// Galmevo.SPCommon: the IDs of the view-filter layers of electronic blasting (shown or hidden like layers).
namespace Galmevo.SPCommon
{
	public static class EBViewFilters
	{
		/// <summary>The layer that shows the encoder tags at the start of each encoder path.</summary>
		public const int ENCODERID = 33;
	}
}
