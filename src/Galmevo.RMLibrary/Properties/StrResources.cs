// Galmevo.RMLibrary: the library's display strings.
namespace Galmevo.RMLibrary.Properties
{
	public static class StrResources
	{
		public static string stDrill => "Drill";
	}
}
