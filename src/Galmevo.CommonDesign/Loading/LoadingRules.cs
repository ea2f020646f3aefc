// Galmevo.CommonDesign: the loading rules, which load a hole from the template that fits it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Adapa.Utils.IO;
using Adapa.WinForms;
using Galmevo.RMLibrary;

namespace Galmevo.CommonDesign
{
	/// <summary>
	/// A loading rule: holes of a type (-1 for any), within a length range and wet state (null for
	/// either), are loaded with the template.
	/// </summary>
	public class LoadingRule
	{
		public string Name { get; set; } = "";
		public int HoleType { get; set; } = -1;
		public double MinLength { get; set; }
		public double MaxLength { get; set; } = double.MaxValue;
		public bool? Wet { get; set; }
		public HoleLoading Template { get; set; } = new HoleLoading();

		public bool Matches(ILoadingRulesHoleData hole)
		{
			bool wet = hole.AssumeWet || hole.WetState == WetStateType.Wet;
			return (HoleType < 0 || HoleType == hole.HoleType) && hole.Length >= MinLength && hole.Length <= MaxLength
				&& (!Wet.HasValue || Wet.Value == wet);
		}
	}

	/// <summary>
	/// Loads holes by rule: the first rule that fits the hole gives the template, else the template
	/// of the hole's type. The template is fitted to the hole (ApplyRules), and each charge is given
	/// an initiation point like the template's when it has none.
	/// </summary>
	[XSerializable]
	public class LoadingRules : IModuleAppSettings, IXmlSerializable
	{
		public List<LoadingRule> Rules { get; } = new List<LoadingRule>();

		/// <summary>The template (and its name) the rules give for a hole, or null.</summary>
		public HoleLoading FindTemplate(ILoadingRulesHoleData hole, out string name)
		{
			LoadingRule rule = Rules.FirstOrDefault(x => x.Matches(hole) && x.Template.NumDecks > 0);
			if (rule != null)
			{
				name = rule.Name;
				return rule.Template;
			}
			HoleDesignData data = BlastContext.Context?.SPDesignData?.HoleDefaults[hole.HoleType];
			name = data?.Name ?? "";
			return data?.Loading != null && data.Loading.NumDecks > 0 ? data.Loading : null;
		}

		/// <summary>
		/// Applies the rules to a loading of the hole: with applyLoading the decks are replaced by the
		/// fitted template; with applyInit each charge without an initiation point gets one placed as
		/// in the template. Returns true when the rules changed the loading.
		/// </summary>
		public virtual bool ApplyRules(HoleLoading loading, ILoadingRulesHoleData hole, bool applyLoading, bool applyInit, out bool loadingApplied, out bool initApplied)
		{
			loadingApplied = initApplied = false;
			HoleLoading template = FindTemplate(hole, out string name);
			if (loading == null || template == null)
				return false;
			if (applyLoading)
			{
				List<InitiationPoint> keep = applyInit ? null : loading.InitPoints.ToList();
				loading.AssignTemplate(template, hole, 0.001);
				if (hole.UseBackfill && hole.DesignLength.HasValue && loading.NumDecks > 0)
					AddBackfill(loading, hole.Length - hole.DesignLength.Value);
				loading.TemplateName = name;
				loading.LoadingType = HoleLoadingType.ltRules;
				loading.NonCosmosRuleApplied = true;
				loading.StrataCount = hole.HasIntercepts() ? hole.Intercepts.Count(x => x > 0 && x < hole.Length) : 0;
				if (keep != null)
				{
					loading.InitPoints.Clear();
					foreach (InitiationPoint ip in keep)
						loading.AddInitPt(ip);
				}
				loadingApplied = true;
			}
			if (applyInit)
				initApplied = PlaceInitPoints(loading, template);
			return loadingApplied || initApplied;
		}

		/// <summary>The hole was drilled deeper than designed: the loading keeps the design length and the rest is backfilled at the toe.</summary>
		private static void AddBackfill(HoleLoading loading, double backfill)
		{
			loading.Length -= backfill;
			HoleLoadingDeck deck = loading.AddDeck(loading.NumDecks, HoleDeckType.Stemming);
			ExplResource product = LoadingResources.Explosive(BlastContext.Context?.BaseDesignData?.BackfillRID);
			if (product != null)
				deck.Explosive = product;
			deck.Length = backfill;
			loading.UpdatePositions();
		}

		/// <summary>
		/// Gives each charge that has no initiation point a copy of the template's first point, as far
		/// up from the charge's bottom. True when the loading has charges and every one is initiated.
		/// </summary>
		private static bool PlaceInitPoints(HoleLoading loading, HoleLoading template)
		{
			InitiationPoint model = template.InitPoints.FirstOrDefault(x => x.Selector != null);
			if (model == null)
				return false;
			template.UpdatePositions();
			double offset = 0.0;
			ChargeInfo modelCharge = template.GetCharges(null).FirstOrDefault(x => model.Depth >= x.StartDepth - 1e-6 && model.Depth <= x.EndDepth + 1e-6);
			if (modelCharge != null)
				offset = modelCharge.EndDepth - model.Depth;
			bool changed = false;
			foreach (ChargeInfo charge in loading.GetCharges(null).Where(x => x.FiringPoint == null))
			{
				InitiationPoint ip = model.CloneFor(null);
				ip.Owner = null;
				loading.AddInitPt(ip);
				ip.Depth = Math.Max(charge.StartDepth, charge.EndDepth - offset);
				changed = true;
			}
			loading.NonCosmosInitiatorRuleApplied |= changed;
			ChargeInfo[] charges = loading.GetCharges(null);
			return charges.Length > 0 && charges.All(x => x.FiringPoint != null);
		}

		#region IModuleAppSettings

		/// <summary>The rules are edited through the hole types' templates, so they add no settings page.</summary>
		public ModuleAppSettingsItem[] GetSettingPageNames() => new ModuleAppSettingsItem[0];

		public IModuleAppSettingsPage CreateSettingsPage(string name) => null;

		#endregion

		#region IXmlSerializable

		public XmlSchema GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			Rules.Clear();
			string text = (reader as XmlExtendedReader).ReadString("Rules");
			if (string.IsNullOrEmpty(text))
				return;
			foreach (XElement e in XElement.Parse(text).Elements("Rule"))
			{
				var rule = new LoadingRule
				{
					Name = (string)e.Attribute("Name") ?? "",
					HoleType = (int)LoadingResources.Num(e, "HoleType", -1),
					MinLength = LoadingResources.Num(e, "MinLength"),
					MaxLength = LoadingResources.Num(e, "MaxLength", double.MaxValue),
					Wet = e.Attribute("Wet") == null ? (bool?)null : (string)e.Attribute("Wet") == "true"
				};
				XElement loading = e.Element("Loading");
				if (loading != null)
					rule.Template.ReadElement(loading);
				Rules.Add(rule);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			var root = new XElement("Rules", Rules.Select(r => new XElement("Rule", new XAttribute("Name", r.Name), new XAttribute("HoleType", r.HoleType),
				new XAttribute("MinLength", LoadingResources.Num(r.MinLength)), new XAttribute("MaxLength", LoadingResources.Num(r.MaxLength)),
				r.Wet.HasValue ? new XAttribute("Wet", r.Wet.Value ? "true" : "false") : null, r.Template.ToElement())));
			(writer as XmlExtendedWriter).WriteValue("Rules", root.ToString(SaveOptions.DisableFormatting));
		}

		#endregion
	}

	/// <summary>The loading rules as the blast registers them for the settings pages.</summary>
	[XSerializable]
	public class OldHoleLoadingRules : LoadingRules
	{
	}
}
