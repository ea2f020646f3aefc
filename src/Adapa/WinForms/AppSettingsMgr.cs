// Adapa.WinForms: the modules whose settings pages the application's options dialog shows.
using System.Collections.Generic;

namespace Adapa.WinForms
{
	/// <summary>A settings page of a module (a control the options dialog hosts).</summary>
	public interface IModuleAppSettingsPage
	{
	}

	/// <summary>One settings page a module offers, and the object holding its data.</summary>
	public class ModuleAppSettingsItem
	{
		public string PageName { get; set; }
		public object DataContainer { get; set; }
	}

	/// <summary>An object with settings pages.</summary>
	public interface IModuleAppSettings
	{
		ModuleAppSettingsItem[] GetSettingPageNames();
		IModuleAppSettingsPage CreateSettingsPage(string name);
	}

	/// <summary>The registered modules, in registration order.</summary>
	public static class AppSettingsMgr
	{
		private static readonly List<IModuleAppSettings> _Modules = new List<IModuleAppSettings>();

		public static IReadOnlyList<IModuleAppSettings> Modules => _Modules;

		public static void RegisterModule(IModuleAppSettings module)
		{
			if (module != null && !_Modules.Contains(module))
				_Modules.Add(module);
		}

		public static void DeRegisterModule(IModuleAppSettings module)
		{
			_Modules.Remove(module);
		}
	}
}
