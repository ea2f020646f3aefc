// Galmevo.Utils: the null test the wireless package setters call as an extension.
namespace Galmevo.Utils
{
	public static class ObjectExtensions
	{
		public static bool IsNull(this object value)
		{
			return value == null;
		}
	}
}
