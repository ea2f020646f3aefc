// Galmevo.Utils: small helpers: fitting rectangles, axis scales, colour ranges, file filters, CSV files, beeps, version errors.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galmevo.Utils
{
	public static class Utilities
	{
		/// <summary>The largest rectangle with the source's proportions that fits centred in the destination.</summary>
		public static Rectangle FitRectWithAspect(Rectangle dest, Rectangle src)
		{
			if (src.Width <= 0 || src.Height <= 0)
				return dest;
			double scale = Math.Min((double)dest.Width / src.Width, (double)dest.Height / src.Height);
			int w = (int)Math.Round(src.Width * scale);
			int h = (int)Math.Round(src.Height * scale);
			return new Rectangle(dest.Left + (dest.Width - w) / 2, dest.Top + (dest.Height - h) / 2, w, h);
		}

		/// <summary>
		/// A "nice" axis over min..max with at most maxTics intervals: the first tic (at or below min),
		/// the tic step (1, 2 or 5 times a power of ten), the number of intervals and the decimals the
		/// step needs. E.g. 3.2..47.9 with 10 gives start 0, step 5, 10 intervals, 0 decimals.
		/// </summary>
		public static void ScaleData(double min, double max, int maxTics, out double startTic, out double ticIncr, out int numBins, out int numDecs)
		{
			if (maxTics < 1)
				maxTics = 1;
			double range = max - min;
			if (range <= 0)
				range = Math.Abs(min) > 0 ? Math.Abs(min) * 0.1 : 1.0;
			double rough = range / maxTics;
			double mag = Math.Pow(10, Math.Floor(Math.Log10(rough)));
			ticIncr = mag * 10;
			foreach (double m in new[] { 1.0, 2.0, 5.0 })
				if (m * mag >= rough * (1 - 1e-9))
				{
					ticIncr = m * mag;
					break;
				}
			startTic = Math.Floor(min / ticIncr + 1e-9) * ticIncr;
			numBins = Math.Max(1, (int)Math.Ceiling((Math.Max(max, min + range) - startTic) / ticIncr - 1e-9));
			numDecs = Math.Max(0, -(int)Math.Floor(Math.Log10(ticIncr) + 1e-9));
		}

		/// <summary>The colour at value's place between min (lowColor) and max (highColor); values outside are clamped.</summary>
		public static Color GetColorInRange(double value, double min, double max, Color lowColor, Color highColor)
		{
			double t = max > min ? (value - min) / (max - min) : 0.0;
			t = Math.Max(0.0, Math.Min(1.0, t));
			Func<int, int, int> mix = (a, b) => (int)Math.Round(a + (b - a) * t);
			return Color.FromArgb(mix(lowColor.A, highColor.A), mix(lowColor.R, highColor.R), mix(lowColor.G, highColor.G), mix(lowColor.B, highColor.B));
		}

		/// <summary>A file dialog filter, e.g. ("CSV files", "*.csv") gives "CSV files (*.csv)|*.csv".</summary>
		public static string BuildFilter(string description, string pattern)
		{
			return string.Format("{0} ({1})|{1}", description, pattern);
		}
	}

	/// <summary>Writes a comma-separated file: items of a line with WriteItem, then NewLine.</summary>
	public class CSVWriter : IDisposable
	{
		private readonly StreamWriter _Writer;
		private bool _LineStarted;

		public CSVWriter(string filename, bool append)
		{
			_Writer = new StreamWriter(filename, append, new UTF8Encoding(false));
		}

		/// <summary>Writes one item; text holding a comma, quote or line break is quoted. Numbers use the invariant culture.</summary>
		public void WriteItem(object item)
		{
			string text = item is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(item) ?? "";
			if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
				text = "\"" + text.Replace("\"", "\"\"") + "\"";
			if (_LineStarted)
				_Writer.Write(',');
			_Writer.Write(text);
			_LineStarted = true;
		}

		public void NewLine()
		{
			_Writer.WriteLine();
			_LineStarted = false;
		}

		public void Dispose()
		{
			if (_LineStarted)
				NewLine();
			_Writer.Dispose();
		}
	}

	/// <summary>Audible feedback of iterative calculations.</summary>
	public static class SoundManager
	{
		/// <summary>
		/// A short beep whose pitch falls as the value goes from its first value down to the cut-off
		/// (log scale, 1800 Hz down to 200 Hz). Where the platform has no beep nothing is heard.
		/// </summary>
		public static void PlayBeep(double value, double firstValue, double cutOff)
		{
			double t = 1.0;
			if (value > 0 && firstValue > cutOff && cutOff > 0)
				t = Math.Log(value / cutOff) / Math.Log(firstValue / cutOff);
			t = Math.Max(0.0, Math.Min(1.0, t));
			try
			{
				Console.Beep((int)(200 + 1600 * t), 20);
			}
			catch (Exception ex) when (ex is PlatformNotSupportedException || ex is IOException || ex is InvalidOperationException)
			{
			}
		}
	}

	/// <summary>The data file was written by a newer major version of the program than the one running.</summary>
	public class FileSavedByAMoreRecentVersionException : Exception
	{
		public Version FileVersion { get; }

		public FileSavedByAMoreRecentVersionException(Version fileVersion)
			: base("The file was saved by a more recent version (" + fileVersion + ") of the program")
		{
			FileVersion = fileVersion;
		}
	}
}
