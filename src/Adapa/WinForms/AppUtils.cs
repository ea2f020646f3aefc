// Adapa.WinForms: application services: main window, program folder, user settings by key and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Adapa.WinForms
{
	/// <summary>
	/// User settings stored as key/value text ("Section/Name" keys) in an XML file; every change is
	/// saved at once.
	/// </summary>
	public class UserDataSettings
	{
		private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
		private string _Filename;

		/// <summary>The settings file; setting it loads the file when it exists.</summary>
		public string Filename
		{
			get { return _Filename; }
			set
			{
				_Filename = value;
				_Values.Clear();
				if (value != null && File.Exists(value))
				{
					try
					{
						foreach (XElement e in XDocument.Load(value).Root.Elements("Value"))
							_Values[(string)e.Attribute("key")] = e.Value;
					}
					catch (Exception ex)
					{
						AppUtils.LogError("User settings not read from " + value + ": " + ex.Message);
					}
				}
			}
		}

		public string asString(string key, string defaultValue = "")
		{
			string v;
			return _Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public bool asBool(string key, bool defaultValue = false)
		{
			bool b;
			return bool.TryParse(asString(key, null), out b) ? b : defaultValue;
		}

		public void SetValue(string key, object value)
		{
			_Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
			Save();
		}

		private void Save()
		{
			if (string.IsNullOrEmpty(_Filename))
				return;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_Filename));
				new XDocument(new XElement("UserData", _Values.OrderBy(x => x.Key)
					.Select(x => new XElement("Value", new XAttribute("key", x.Key), x.Value)))).Save(_Filename);
			}
			catch (Exception ex)
			{
				AppUtils.LogError("User settings not saved to " + _Filename + ": " + ex.Message);
			}
		}
	}

	/// <summary>
	/// The running application's shared services.
	/// </summary>
	public static class AppUtils
	{
		/// <summary>How the program is being run.</summary>
		public enum TestConfiguration
		{
			None,
			Service,
		}

		private static readonly object _LogLock = new object();

		/// <summary>The main window, owner of the dialogs (null when there is none).</summary>
		public static Form MainForm { get; set; }

		public static TestConfiguration AppTestConfiguration { get; set; } = TestConfiguration.None;

		/// <summary>The folder for settings and the log, under the user's application data.</summary>
		public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galmevo");

		public static UserDataSettings UserData { get; } = new UserDataSettings { Filename = Path.Combine(DataFolder, "UserData.xml") };

		/// <summary>The log file; null writes to the debug output only.</summary>
		public static string LogFile { get; set; } = Path.Combine(DataFolder, "Log.txt");

		/// <summary>The folder of the program, ending with a separator.</summary>
		public static string ExePath()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
		}

		private static void Log(string level, string message)
		{
			string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
			System.Diagnostics.Debug.WriteLine(line);
			if (LogFile == null)
				return;
			lock (_LogLock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
					File.AppendAllText(LogFile, line + Environment.NewLine);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		public static void LogDebug(string message) => Log("DEBUG", message);
		public static void LogWarning(string message) => Log("WARNING", message);
		public static void LogError(string message) => Log("ERROR", message);

		/// <summary>Logs an event of this session (such as a drawing error that was recovered from).</summary>
		public static void LogSession(string message) => Log("SESSION", message);
	}
}
