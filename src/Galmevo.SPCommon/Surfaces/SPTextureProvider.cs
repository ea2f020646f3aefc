// Galmevo.SPCommon: the index of each hole icon a view's texture provider hands out.
namespace Galmevo.SPCommon
{
	/// <summary>
	/// The icons of the timing replay overlay, by their index in the view's texture provider
	/// (ITextureProvider.GetTexture takes (int)EntryIndices).
	/// </summary>
	public static class SPTextureProvider
	{
		public enum EntryIndices
		{
			NoInit = 0,
			ShockTube,
			MechanicalInit,
			MechDelay,
			Detonating,
			ShockTubeCord,
			EBS,
			NonEL,
			ELNoCharges,
		}
	}
}
