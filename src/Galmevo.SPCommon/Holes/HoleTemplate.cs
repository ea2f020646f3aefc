// Galmevo.SPCommon: a hole template of the wireless pattern file (one per hole type of the blast).
using Newtonsoft.Json;

namespace Galmevo.SPCommon.WebGen
{
	public class HoleTemplate
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		public HoleTemplate()
		{
		}

		public HoleTemplate(string name)
		{
			Name = name;
		}
	}
}
