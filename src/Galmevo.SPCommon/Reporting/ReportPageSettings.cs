// Galmevo.SPCommon: the page settings a report reads (orientation, margins, paper), readable on a machine with no printer.
using System;
using System.Drawing.Printing;
using System.Reflection;

namespace Galmevo.SPCommon.Reporting
{
	/// <summary>
	/// The orientation, margins and paper of a framework PageSettings. Where the settings refuse
	/// to answer because no printer is installed (Mono's getters always check the printer, even for
	/// values the caller set), the values the caller set are taken from the settings' own fields,
	/// else the framework defaults (portrait, one inch margins).
	/// </summary>
	public class ReportPageSettings
	{
		public PageSettings Settings { get; }
		public bool Landscape => Read(() => Settings.Landscape, "landscape", false);
		/// <summary>Margins in hundredths of an inch.</summary>
		public Margins Margins => Read(() => Settings.Margins, "margins", new Margins());
		/// <summary>The paper, null when unknown.</summary>
		public PaperSize PaperSize => Read(() => Settings.PaperSize, "paperSize", null);

		public ReportPageSettings(PageSettings settings)
		{
			Settings = settings;
		}

		private T Read<T>(Func<T> get, string field, T fallback)
		{
			try
			{
				return get();
			}
			catch (InvalidPrinterException)
			{
				object value = typeof(PageSettings).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(Settings);
				return value is T t ? t : fallback;
			}
		}

		public static implicit operator ReportPageSettings(PageSettings settings) => settings == null ? null : new ReportPageSettings(settings);

		public static implicit operator PageSettings(ReportPageSettings settings) => settings?.Settings;
	}
}
