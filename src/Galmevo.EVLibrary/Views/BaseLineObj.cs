// Galmevo.EVLibrary: the grips of a two-point line entity (rows, baselines), as their view objects number them.
namespace Galmevo.EVLibrary
{
	/// <summary>Grip numbering of a line drawn from its start to its end.</summary>
	public static class BaseLineObj
	{
		public enum GripIndex { Start = 0, End = 1 }
	}
}
