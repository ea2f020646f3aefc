/*
 * JSON transfer objects for sending a blast pattern to a wireless blasting system. WirelessDto
 * wraps a Pattern, which holds blast info, hole templates and a Blaster. The Blaster in turn holds
 * a BlasterW and an Encoder whose holes carry their primers. The constructors that take an SPBlast
 * and an encoder id build the whole tree in one pass. The fingerprint is a CRC string computed
 * over the serialised Pattern, so it must be recomputed whenever the Pattern changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.CommonDesign;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Properties;

using Galmevo.Utils;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text;
using System.ComponentModel.DataAnnotations;

namespace Galmevo.SPCommon.WebGen
{
    /// <summary>
    /// String properties default to empty, so an unset value serialises as "" rather than null.
    /// </summary>
    public class BlasterW
    {
        [JsonProperty("battLevel")]
        public int BattLevel { get; set; }

        [JsonProperty("blastNameDesc1")]
        public string BlastNameDesc1 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc2")]
        public string BlastNameDesc2 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc3")]
        public string BlastNameDesc3 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc4")]
        public string BlastNameDesc4 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc5")]
        public string BlastNameDesc5 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc6")]
        public string BlastNameDesc6 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc7")]
        public string BlastNameDesc7 { get; set; } = string.Empty;

        [JsonProperty("blastNameDesc8")]
        public string BlastNameDesc8 { get; set; } = string.Empty;

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; } = string.Empty;

        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("fileUUID")]
        public string FileUuid { get; set; } = string.Empty;

        [JsonProperty("pcUUID")]
        public string PcUuid { get; set; } = string.Empty;
    }
    public class EncodeParams
    {
        [JsonProperty("confirmation")]
        public int Confirmation { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("direction")]
        public string Direction { get; set; } = string.Empty;
    }

    public class GpsCoordinate
    {
        [JsonProperty("Lat")]
        public double Lat { get; set; }
        [JsonProperty("Long")]
        public double Long { get; set; }
        [JsonProperty("Hmsl")]
        public double Hmsl { get; set; }
    }
    public class Primer
    {
        [JsonProperty("detNumber")]
        public int DetNumber { get; set; }
        [JsonProperty("delaySp")]
        public double DelaySp { get; set; }
        [JsonProperty("delayProgrammed")]
        public double DelayProgrammed { get; set; }
        [JsonProperty("exceptionType")]
        public string ExceptionType { get; set; } = string.Empty;
        [JsonProperty("exceptionReason")]
        public string ExceptionReason { get; set; } = string.Empty;
        [JsonProperty("exceptionComment")]
        public string ExceptionComment { get; set; } = string.Empty;
        [JsonProperty("primerUID")]
        public string PrimerUid { get; set; } = string.Empty;
        [JsonProperty("detStatus")]
        public string DetStatus { get; set; } = string.Empty;
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonProperty("positionHmsl")]
        public double Hmsl { get; set; }
        [JsonProperty("positionLat")]
        public double Lat { get; set; }
        [JsonProperty("positionLong")]
        public double Long { get; set; }
        [JsonProperty("detRimId")]
        public string DetRimId { get; set; } = string.Empty;
        [JsonProperty("DRXId")]
        public string DrxId { get; set; } = string.Empty;
        [JsonProperty("boosterId")]
        public string BoosterId { get; set; } = string.Empty;
        [JsonProperty("testResult")]
        public string TestResult { get; set; } = string.Empty;


        public Primer()
        {
        }

        /// <summary>
        /// Only DetNumber and DelaySp come from the detonator, and every other field keeps its
        /// default. Without sub-ms timing the delay is rounded with Math.Round's default banker's
        /// rounding, so 12.5 becomes 12 and 13.5 becomes 14.
        /// </summary>
        public Primer(IkonDetUpData det, bool allowSubMs)
        {
            DetNumber = det.DetNum;
            if (allowSubMs)
                DelaySp = det.Delay;
            else
                DelaySp = Math.Round(det.Delay, 0);
        }
    }
    public class Hole
    {
        [JsonProperty("uuid")]
        public Guid? Uuid { get; set; }
        [JsonProperty("ring")]
        public string Ring { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("primers")]
        public List<Primer> Primers { get; set; }
        [JsonProperty("exceptionType")]
        public string ExceptionType { get; set; } = string.Empty;
        [JsonProperty("exceptionReason")]
        public string ExceptionReason { get; set; } = string.Empty;


        public Hole()
        {

        }

        /// <summary>
        /// Creates one Primer per initiator in list order. Ring and the exception fields stay
        /// empty.
        /// </summary>
        public Hole(SPHole hole, List<IkonDetUpData> initiators, bool allowSubMs)
        {
            Name = hole.HoleID;
            Uuid = hole.HoleGuid;
            Primers = initiators.Select(x => new Primer(x, allowSubMs)).ToList();
        }
    }


    public class Encoder
    {
        /// <summary>
        /// Defaults to 1, and neither constructor changes it.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; } = 1;

        /// <summary>
        /// Unlike most strings here, this one has no default and stays null unless set.
        /// </summary>
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("battLevel")]
        public int BattLevel { get; set; }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }

        [JsonProperty("state")]
        public string State { get; set; } = string.Empty;

        [JsonProperty("line1")]
        public string Line1 { get; set; } = string.Empty;

        [JsonProperty("line2")]
        public string Line2 { get; set; } = string.Empty;

        [JsonProperty("validationKey")]
        public string ValidationKey { get; set; } = string.Empty;

        [JsonProperty("expiry")]
        public DateTime? Expiry { get; set; }

        [JsonProperty("beaconID")]
        public string BeaconID { get; set; } = string.Empty;

        [JsonProperty("standoffSeconds")]
        public int StandoffSeconds { get; set; }

        [JsonProperty("armTime")]
        public DateTime? ArmTime { get; set; }

        [JsonProperty("firingTime")]
        public DateTime? FiringTime { get; set; }

        [JsonProperty("holes")]
        public List<Hole> Holes { get; set; }

        [JsonProperty("codes")]
        public List<Code> Codes { get; set; } = new List<Code>();

        /// <summary>
        /// JsonIgnore excludes this property from Newtonsoft serialisation despite its JsonProperty
        /// name.
        /// </summary>
        [JsonProperty("availableUID")]
        [JsonIgnore]
        public List<string> AvailableUid { get; set; } = new List<string>();

        public Encoder()
        {
        }

        public Encoder(SPBlast blast, int encoderid)
            : this()
        { 
            IEBSDataHolder encoder = blast.EncoderDataMgr.GetEncoderData(encoderid);
            // Sub-millisecond delays are kept only when the encoder is in sub-ms mode and the
            // design data also allows them.
            bool allowSubMs = encoder.IsSubMSMode && BlastContext.Context.SPDesignData.AllowSubMSTiming;
            // ToDictionary throws if two SPHole harness nodes share a Guid.
            Dictionary<Guid, SPHole> holes = encoder.HarnessNodes().OfType<SPHole>().ToDictionary(x => x.Guid, x => x);
            // Detonators without a HoleGuid are dropped. The rest are grouped per hole, and each
            // group is sorted by DetNum.
            Dictionary<Guid, List<IkonDetUpData>> initiators = encoder.DetData.Where(x => x.HoleGuid.HasValue).GroupBy(x => x.HoleGuid.Value).ToDictionary(x => x.Key, x => x.OrderBy(y => y.DetNum).ToList());
            // Every HoleGuid in the detonator data must belong to an SPHole harness node,
            // otherwise the lookup throws KeyNotFoundException.
            Holes = initiators.Keys.Select(x => new Hole(holes[x], initiators[x], allowSubMs)).ToList();
            // Codes starts empty, so this constructor always ends with exactly one default Code.
            if (Codes.Count == 0)
                Codes.Add(new Code());
        }
    }

    public class Blaster
    {
        [JsonProperty("blasterW")]
        public BlasterW BlasterW { get; set; }
        [JsonProperty("encoder")]
        public Encoder Encoder { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; } = "BlasterW";

        private string _customer = string.Empty;
        [JsonProperty("customer")]
        public string Customer
        {
            get { return _customer; }
            // The setters cut values to 128, 128, 256 and 512 characters, and a value that IsNull
            // reports as null is stored unchanged. For example, a 200-character customer name
            // keeps its first 128 characters.
            set { _customer = value.IsNull() || value.Length <= 128 ? value : value.Substring(0, 128); }
        }
        private string _mine = string.Empty;
        [JsonProperty("mine")]
        public string Mine
        {
            get { return _mine; }
            set { _mine = value.IsNull() || value.Length <= 128 ? value : value.Substring(0, 128); }
        }
        private string _location = string.Empty;
        [JsonProperty("location")]
        public string Location
        {
            get { return _location; }
            set { _location = value.IsNull() || value.Length <= 256 ? value : value.Substring(0, 256); }
        }
        private string _comment = string.Empty;
        [JsonProperty("comment")]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value.IsNull() || value.Length <= 512 ? value : value.Substring(0, 512); }
        }

        public Blaster()
        {
        }

        public Blaster(SPBlast blast, int encoderid)
        {
            // BlasterW keeps all its defaults, and Type stays "BlasterW".
            BlasterW = new BlasterW();
            Encoder = new Encoder(blast, encoderid);
            Customer = blast.BlastHeader.Customer;
            Mine = blast.BlastHeader.Mine;
            Location = blast.BlastHeader.Location;
            Comment = blast.BlastHeader.Comment;
        }
    }
    public class Pattern
    {
        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }
        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        [JsonProperty("modified")]
        public DateTime? Modified { get; set; }
        [JsonProperty("info")]
        public Info Info { get; set; }
        [JsonProperty("holeTemplates")]
        public List<HoleTemplate> HoleTemplates { get; set; }
        [JsonProperty("blaster")]
        public Blaster Blaster { get; set; }

        public Pattern()
        {
        }
        public Pattern(SPBlast blast, int encoderid)
        {
            Uuid = blast.BlastHeader.Guid;
            // Created uses local time, and Modified is left null.
            Created = DateTime.Now;
            Info = new Info(blast);
            // HoleTemplates stays null when the blast has no hole type names. Otherwise it holds
            // one template per name, in the same order.
            if (blast.HoleTypeNames.Any())
            {
                HoleTemplates = new List<HoleTemplate>();
                foreach (var holeTypeName in blast.HoleTypeNames)
                    HoleTemplates.Add(new HoleTemplate(holeTypeName));
            }
            Blaster = new Blaster(blast, encoderid);
        }
    }


    public class WirelessDto
    {
        [JsonProperty("pattern")]
        public Pattern Pattern { get; set; }
        [JsonProperty("fingerprint")]
        public string Fingerprint { get; set; }

        public WirelessDto()
        {
        }
        public WirelessDto(SPBlast blast, int encoderid)
        {
            Pattern = new Pattern(blast, encoderid);
            // Computed after Pattern is fully built, because the fingerprint covers the serialised
            // Pattern.
            Fingerprint = CreateFingerprint();
        }

        /// <summary>
        /// Call this after changing anything in Pattern, or the stored fingerprint will no longer
        /// match.
        /// </summary>
        public void SetFingerprint()
        {
            Fingerprint = CreateFingerprint();
        }

        /// <summary>
        /// Serialises only Pattern, so the fingerprint never covers itself. Any change in the
        /// serialised JSON text, including property order or formatting, changes the CRC.
        /// </summary>
        private string CreateFingerprint()
        {
            string jsonPattern = JsonConvertEx.SerializeObject(Pattern);
            return WebGenCrc32.calculateCrc32Ccitt(jsonPattern);
        }

    }
}
