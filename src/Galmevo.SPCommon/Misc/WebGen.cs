// Galmevo.SPCommon: the wireless pattern package pieces Services.cs names: the pattern info, the encoder codes, its JSON writer and its checksum.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Galmevo.SPCommon.WebGen
{
	/// <summary>The pattern's description: the blast's name, site text, hole count and firing time.</summary>
	public class Info
	{
		[JsonProperty("name")]
		public string Name { get; set; } = string.Empty;

		[JsonProperty("mine")]
		public string Mine { get; set; } = string.Empty;

		[JsonProperty("location")]
		public string Location { get; set; } = string.Empty;

		[JsonProperty("holeCount")]
		public int HoleCount { get; set; }

		[JsonProperty("firingTime")]
		public DateTime? FiringTime { get; set; }

		public Info()
		{
		}

		public Info(SPBlast blast)
		{
			string file = ((Galmevo.CommonDesign.IBlastContext)blast).FileName;
			Name = string.IsNullOrEmpty(file) ? string.Empty : Path.GetFileNameWithoutExtension(file);
			Mine = blast.BlastHeader.Mine ?? string.Empty;
			Location = blast.BlastHeader.Location ?? string.Empty;
			HoleCount = blast.Entities().OfType<SPHole>().Count();
			FiringTime = blast.BlastHeader.FiringTime;
		}
	}

	/// <summary>An access code of the blaster package; an empty one is always sent.</summary>
	public class Code
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("code")]
		public string Value { get; set; } = string.Empty;
	}

	/// <summary>
	/// The package's JSON writer: compact, ISO dates as given, invariant culture, so the same
	/// pattern always gives the same text (and so the same fingerprint).
	/// </summary>
	public static class JsonConvertEx
	{
		private static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings
		{
			Formatting = Formatting.None,
			DateFormatHandling = DateFormatHandling.IsoDateFormat,
			DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
			Culture = CultureInfo.InvariantCulture,
		};

		public static string SerializeObject(object value)
		{
			return JsonConvert.SerializeObject(value, _Settings);
		}
	}

	/// <summary>The CCITT (ITU-T V.42) CRC-32 of the UTF-8 text, as 8 upper-case hex digits.</summary>
	public static class WebGenCrc32
	{
		private static readonly uint[] _Table = Enumerable.Range(0, 256).Select(n =>
		{
			uint c = (uint)n;
			for (int k = 0; k < 8; k++)
				c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
			return c;
		}).ToArray();

		public static string calculateCrc32Ccitt(string text)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
				crc = _Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return (crc ^ 0xFFFFFFFFu).ToString("X8");
		}
	}
}
