// Galmevo.SPCommon: the blast's header (mine, location, people, times, descriptors) and its cloud service link; saved with the blast and as the package entry BlastHeader.Xml.
using System;
using System.Xml;
using Adapa.Utils.IO;

namespace Galmevo.SPCommon
{
	/// <summary>The descriptive data of a blast, shown on reports and profile prints.</summary>
	[XSerializable]
	public class BlastHeader
	{
		/// <summary>The blast's identity, kept across saves.</summary>
		public Guid Guid { get; set; } = Guid.NewGuid();
		/// <summary>
		/// Text fields start as empty strings, and ReadXml reads each with an empty default, so a
		/// header that is new or has just been read holds no null text unless a caller sets one.
		/// </summary>
		public string Mine { get; set; } = "";
		public string Location { get; set; } = "";
		public string Customer { get; set; } = "";
		public string Comment { get; set; } = "";
		public string ProfileComment { get; set; } = "";
		public string ShotFirer { get; set; } = "";
		public string Surveyer { get; set; } = "";
		public string Boretracker { get; set; } = "";
		public string BlastType { get; set; } = "";
		public string RockType { get; set; } = "";
		public string OrderNo { get; set; } = "";
		public string Descriptor1 { get; set; } = "";
		public string Descriptor2 { get; set; } = "";
		/// <summary>
		/// The three times are nullable: null means no time is recorded, and ReadXml gives null for
		/// any stored value that is not a DateTime.
		/// </summary>
		public DateTime? FiringTime { get; set; }
		public DateTime? SurveyTime { get; set; }
		public DateTime? BoretrackTime { get; set; }
		/// <summary>The vibration template (domain) the blast's boundary and monitor points came from.</summary>
		public Guid VibTemplateGuid { get; set; }
		/// <summary>The cloud service plan the blast belongs to; null until linked.</summary>
		public BlastCosmosSettings CosmosSettings { get; set; }

		/// <summary>
		/// The reader must be an XmlExtendedReader; a plain XmlReader fails the cast with an
		/// InvalidCastException before any field is read.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			Guid guid = rd.ReadGuid("Guid");
			// An empty GUID read back is replaced by a new one, so every header that is read ends
			// with a non-empty identity. Reading the same file with an empty GUID twice gives two
			// different identities.
			Guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
			Mine = rd.ReadString("Mine", "");
			Location = rd.ReadString("Location", "");
			Customer = rd.ReadString("Customer", "");
			Comment = rd.ReadString("Comment", "");
			ProfileComment = rd.ReadString("ProfileComment", "");
			ShotFirer = rd.ReadString("ShotFirer", "");
			Surveyer = rd.ReadString("Surveyer", "");
			Boretracker = rd.ReadString("Boretracker", "");
			BlastType = rd.ReadString("BlastType", "");
			RockType = rd.ReadString("RockType", "");
			OrderNo = rd.ReadString("OrderNo", "");
			Descriptor1 = rd.ReadString("Descriptor1", "");
			Descriptor2 = rd.ReadString("Descriptor2", "");
			FiringTime = rd.ReadObjectValue("FiringTime") as DateTime?;
			SurveyTime = rd.ReadObjectValue("SurveyTime") as DateTime?;
			BoretrackTime = rd.ReadObjectValue("BoretrackTime") as DateTime?;
			// Unlike Guid, this is kept as read, so an unlinked blast keeps an empty template
			// GUID.
			VibTemplateGuid = rd.ReadGuid("VibTemplateGuid");
			// The as cast leaves CosmosSettings null when nothing, or some other type, was stored,
			// so the blast stays unlinked.
			CosmosSettings = rd.ReadObjectValue("CosmosSettings") as BlastCosmosSettings;
		}

		/// <summary>
		/// Like ReadXml, this needs the extended type and fails the cast with a plain XmlWriter.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteValue("Guid", Guid);
			wr.WriteValue("Mine", Mine);
			wr.WriteValue("Location", Location);
			wr.WriteValue("Customer", Customer);
			wr.WriteValue("Comment", Comment);
			wr.WriteValue("ProfileComment", ProfileComment);
			wr.WriteValue("ShotFirer", ShotFirer);
			wr.WriteValue("Surveyer", Surveyer);
			wr.WriteValue("Boretracker", Boretracker);
			wr.WriteValue("BlastType", BlastType);
			wr.WriteValue("RockType", RockType);
			wr.WriteValue("OrderNo", OrderNo);
			wr.WriteValue("Descriptor1", Descriptor1);
			wr.WriteValue("Descriptor2", Descriptor2);
			wr.WriteValue("FiringTime", FiringTime);
			wr.WriteValue("SurveyTime", SurveyTime);
			wr.WriteValue("BoretrackTime", BoretrackTime);
			wr.WriteValue("VibTemplateGuid", VibTemplateGuid);
			// A null CosmosSettings is passed on as null, which ReadXml's as cast turns back into
			// null.
			wr.WriteValue("CosmosSettings", CosmosSettings);
		}
	}

	/// <summary>The blast's link to the cloud service: site, plan, vibration domain and the times of the last updates.</summary>
	[XSerializable]
	public class BlastCosmosSettings
	{
		/// <summary>The service's site record (country and time zone used by reports).</summary>
		public class SiteInfo
		{
			public string CountryCode { get; set; } = "";
			/// <summary>A system time zone ID.</summary>
			public string TimeZone { get; set; } = "";
		}

		public Guid SiteID { get; set; }
		public string SiteName { get; set; } = "";
		/// <summary>
		/// Stays null unless the file holds a country code or a time zone.
		/// </summary>
		public SiteInfo Site { get; set; }
		public Guid PlanID { get; set; }
		public string PlanName { get; set; } = "";
		public Guid AvmDomainID { get; set; }
		public DateTime? LastFullUpdateUtc { get; set; }
		public DateTime? LastDeckHistoryUpdateUtc { get; set; }

		/// <summary>
		/// Site is not stored as its own object. Its two strings are read as flat values and the
		/// record is rebuilt from them.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var rd = (XmlExtendedReader)reader;
			SiteID = rd.ReadGuid("SiteID");
			SiteName = rd.ReadString("SiteName", "");
			// These reads have no default, so a null result counts as absent in the test below.
			string country = rd.ReadString("SiteCountryCode");
			string zone = rd.ReadString("SiteTimeZone");
			// Site is built when either value is present, and a missing one becomes "". For
			// example, a stored country "AU" with no zone gives Site { CountryCode = "AU",
			// TimeZone = "" }, while both absent gives a null Site.
			Site = country == null && zone == null ? null : new SiteInfo { CountryCode = country ?? "", TimeZone = zone ?? "" };
			PlanID = rd.ReadGuid("PlanID");
			PlanName = rd.ReadString("PlanName", "");
			AvmDomainID = rd.ReadGuid("AvmDomainID");
			LastFullUpdateUtc = rd.ReadObjectValue("LastFullUpdateUtc") as DateTime?;
			LastDeckHistoryUpdateUtc = rd.ReadObjectValue("LastDeckHistoryUpdateUtc") as DateTime?;
		}

		public void WriteXml(XmlWriter writer)
		{
			var wr = (XmlExtendedWriter)writer;
			wr.WriteValue("SiteID", SiteID);
			wr.WriteValue("SiteName", SiteName);
			// With a null Site, both values are passed as null, the case that ReadXml turns back
			// into a null Site.
			wr.WriteValue("SiteCountryCode", Site?.CountryCode);
			wr.WriteValue("SiteTimeZone", Site?.TimeZone);
			wr.WriteValue("PlanID", PlanID);
			wr.WriteValue("PlanName", PlanName);
			wr.WriteValue("AvmDomainID", AvmDomainID);
			// The update times round-trip as nullable values and read back as null when absent.
			wr.WriteValue("LastFullUpdateUtc", LastFullUpdateUtc);
			wr.WriteValue("LastDeckHistoryUpdateUtc", LastDeckHistoryUpdateUtc);
		}
	}
}
