// Cloud service contracts: plan tags, KPIs and readiness, the site's KPI and tag set-up, and the site's products, as JSON.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cosmos.PlanMetadata.Contracts.Get
{
	/// <summary>The tag keys set on a plan.</summary>
	public class PlanTags
	{
		[JsonProperty("tags")] public List<string> Tags { get; set; } = new List<string>();
	}

	public class Kpi
	{
		[JsonProperty("kpiId")] public Guid KpiId { get; set; }
		[JsonProperty("value")] public decimal Value { get; set; }
	}

	/// <summary>The KPI values of a plan.</summary>
	public class KpiArray
	{
		[JsonProperty("kpis")] public List<Kpi> Kpis { get; set; } = new List<Kpi>();
	}

	/// <summary>Whether the plan accepts posts (no import is being processed).</summary>
	public class PlanReadyStatus
	{
		[JsonProperty("isReady")] public bool IsReady { get; set; }
	}
}

namespace Cosmos.SiteConfig.Contracts.Get
{
	public class KpiConfig
	{
		[JsonProperty("id")] public Guid Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("units")] public string Units { get; set; }
		[JsonProperty("decimalPlaces")] public int DecimalPlaces { get; set; }
		[JsonProperty("isDeleted")] public bool IsDeleted { get; set; }
	}

	/// <summary>The KPIs a site reports.</summary>
	public class KpiSiteConfig
	{
		[JsonProperty("kpis")] public List<KpiConfig> Kpis { get; set; } = new List<KpiConfig>();
	}

	public class TagConfig
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("tag")] public string Tag { get; set; }
		[JsonProperty("isDeleted")] public bool IsDeleted { get; set; }
	}

	public class TagCategory
	{
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("isDeleted")] public bool IsDeleted { get; set; }
		[JsonProperty("tags")] public List<TagConfig> Tags { get; set; } = new List<TagConfig>();
	}

	/// <summary>The plan tag categories a site offers.</summary>
	public class PlanTagSiteConfig
	{
		[JsonProperty("categories")] public List<TagCategory> Categories { get; set; } = new List<TagCategory>();
	}
}

namespace Cosmos.Products.Contracts
{
	public class ProductVariant
	{
		[JsonProperty("id")] public Guid Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
	}

	/// <summary>A product of the site's reference data, matched to the library by name or abbreviation.</summary>
	public class Product
	{
		[JsonProperty("id")] public Guid Id { get; set; }
		[JsonProperty("name")] public string Name { get; set; }
		[JsonProperty("abbreviation")] public string Abbreviation { get; set; }
		[JsonProperty("variants")] public List<ProductVariant> Variants { get; set; } = new List<ProductVariant>();
	}
}
