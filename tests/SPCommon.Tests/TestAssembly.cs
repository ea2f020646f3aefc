// The library keeps one current blast (BlastContext.Context) and one undo and notification
// manager per process, as the program does, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Galmevo.SPCommon.Tests
{
	/// <summary>
	/// Runs a static test body in an application domain named after the library. The tests run in
	/// the test host's domain, whose product version (the host's) is no plain version number; in a
	/// domain of its own, as in the program, the product version is the library's, and OpenTK finds
	/// the library's module to name its window after.
	/// </summary>
	internal static class ProgramDomain
	{
		public static void Run(System.CrossAppDomainDelegate body, params object[] args)
		{
			string location = typeof(ProgramDomain).Assembly.Location;
			var setup = new System.AppDomainSetup { ApplicationBase = System.IO.Path.GetDirectoryName(location), ConfigurationFile = location + ".config" };
			System.AppDomain domain = System.AppDomain.CreateDomain("SPCommon.dll", null, setup);
			try
			{
				domain.SetData("args", args);
				domain.DoCallBack(body);
			}
			finally
			{
				System.AppDomain.Unload(domain);
			}
		}

		public static object[] Args => (object[])System.AppDomain.CurrentDomain.GetData("args");
	}
}
