// Galmevo.SPCommon: fragmentation prediction: a calibrated base case, Kuz-Ram scaling to each hole and Swebrec size distributions.
using System;
using System.Collections.Generic;
using System.Linq;
using Adapa.Utils.IO;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>What the fragmentation map colours the holes by.</summary>
	public enum FragmentationMappingMode
	{
		/// <summary>The size passing at a chosen percentage (e.g. P80).</summary>
		PercentagePassing,
		/// <summary>The percentage passing a chosen size.</summary>
		SizePassing
	}

	/// <summary>Where the base case's Swebrec parameters come from.</summary>
	public enum FragmentationParameterMode
	{
		/// <summary>Estimated from the rock and the pattern (Kuz-Ram).</summary>
		CalculateFromRock,
		/// <summary>Entered by the user.</summary>
		SpecifyParameters,
		/// <summary>Fitted to measured (size, percentage passing) pairs of the base-case muckpile.</summary>
		CalibrateFromData
	}

	/// <summary>A measured point of a size distribution: size (mm) and its percentage passing.</summary>
	public class FragmentationDataPair
	{
		public double Size { get; set; }
		public double Passing { get; set; }
	}

	/// <summary>
	/// The pattern of the base-case blast (lengths in metres, diameter in mm, angle from
	/// vertical in radians, drilling accuracy the standard deviation of the collar and toe positions in metres)
	/// and its hole loading.
	/// </summary>
	public class BaseCaseDomainClass
	{
		public double Burden { get; set; } = 4.0;
		public double Spacing { get; set; } = 4.5;
		public double BenchHeight { get; set; } = 10.0;
		public double Subdrill { get; set; } = 1.0;
		public double Diameter { get; set; } = 102.0;
		public double HoleAngle { get; set; }
		public bool Staggered { get; set; }
		public double DrillAccuracySD { get; set; }
		public HoleLoading Loading { get; set; }

		/// <summary>Explosive mass of one hole (kg).</summary>
		public double ChargeMass => Loading?.ExplosiveWeight ?? 0.0;

		/// <summary>Explosive mass per rock volume (kg/m³) of one hole's share of the pattern.</summary>
		public double PowderFactor
		{
			get
			{
				double v = Burden * Spacing * BenchHeight;
				return v > 0 ? ChargeMass / v : 0.0;
			}
		}

		/// <summary>
		/// Cunningham's uniformity index n = (2.2 − 14·B/d)·√((1 + S/B)/2)·(1 − W/B)·(L/H), with W
		/// the drilling accuracy, L the charge length and H the bench height; 1.1 times that for a
		/// staggered pattern; kept within 0.5..3 (B in m, d in mm).
		/// </summary>
		public double Uniformity()
		{
			if (Burden <= 0 || Diameter <= 0 || BenchHeight <= 0)
				return 1.0;
			double chargeLength = Loading?.Decks.Where(d => d.ExplWeight() > 0).Sum(d => d.Length) ?? BenchHeight;
			double n = (2.2 - 14.0 * Burden / Diameter) * Math.Sqrt((1 + Spacing / Burden) / 2) * Math.Max(0.0, 1 - DrillAccuracySD / Burden)
				* Math.Min(1.0, chargeLength / BenchHeight) * (Staggered ? 1.1 : 1.0);
			return Math.Max(0.5, Math.Min(3.0, n));
		}
	}

	/// <summary>
	/// The calibration blast: its pattern (Domain), its rock, and the measured median size X50,
	/// largest block MaxSize (mm) and Swebrec undulation of its muckpile (0 = not measured: the
	/// Kuz-Ram estimate is used).
	/// </summary>
	public class SwebrecBaseCase
	{
		public string Description { get; set; } = "";
		public BaseCaseDomainClass Domain { get; set; } = new BaseCaseDomainClass();
		public RMRockClass Rock { get; set; }
		public FragmentationParameterMode ParameterMode { get; set; } = FragmentationParameterMode.CalculateFromRock;
		public double X50 { get; set; }
		public double MaxSize { get; set; }
		public double Undulation { get; set; }
		public List<FragmentationDataPair> DataPairs { get; set; } = new List<FragmentationDataPair>();

		/// <summary>The base case's median size (mm): the measured one, else the Kuz-Ram estimate.</summary>
		public double BaseX50()
		{
			return X50 > 0 ? X50 : FragmentationModelling.KuzRamX50(Rock?.RockFactor ?? 0, Domain.PowderFactor, Domain.ChargeMass);
		}

		/// <summary>The largest block (mm): the measured one, else the smaller of burden and spacing.</summary>
		public double BaseMaxSize()
		{
			return MaxSize > 0 ? MaxSize : Math.Min(Domain.Burden, Domain.Spacing) * 1000.0;
		}

		/// <summary>The Swebrec undulation of a curve with median x50: the measured one, else b = 2·ln2·ln(xmax/x50)·n.</summary>
		public double BaseUndulation(double x50)
		{
			double xmax = BaseMaxSize();
			return Undulation > 0 ? Undulation : x50 > 0 && x50 < xmax ? 2 * Math.Log(2) * Math.Log(xmax / x50) * Domain.Uniformity() : 0.0;
		}

		/// <summary>The size distribution of the base case's muckpile; null when it cannot be worked out.</summary>
		public FragmentationResultCurve Curve()
		{
			double x50 = BaseX50(), xmax = BaseMaxSize();
			if (x50 <= 0 || x50 >= xmax)
				return null;
			var curve = new FragmentationResultCurve { HoleID = Description, X50 = x50, XMax = xmax, Undulation = BaseUndulation(x50) };
			curve.BuildPoints();
			return curve;
		}

		/// <summary>
		/// Fits X50, MaxSize and Undulation to DataPairs. For a trial xmax the Swebrec curve is a line
		/// ln(100/P − 1) = b·ln(ln(xmax/x)) − b·ln(ln(xmax/x50)); xmax is searched above the largest
		/// size for the least squared error. False when fewer than two usable pairs (0 &lt; P &lt; 100).
		/// </summary>
		public bool Calibrate()
		{
			var pts = DataPairs.Where(p => p.Size > 0 && p.Passing > 0 && p.Passing < 100).ToList();
			if (pts.Select(p => p.Size).Distinct().Count() < 2)
				return false;
			double largest = pts.Max(p => p.Size), bestErr = double.MaxValue;
			for (int i = 1; i <= 200; i++)
			{
				double xmax = largest * Math.Pow(100.0, i / 200.0);
				double[] u = pts.Select(p => Math.Log(Math.Log(xmax / p.Size))).ToArray(), v = pts.Select(p => Math.Log(100.0 / p.Passing - 1)).ToArray();
				double mu = u.Average(), mv = v.Average(), suu = u.Sum(x => (x - mu) * (x - mu));
				if (suu <= 0)
					continue;
				double b = u.Select((x, k) => (x - mu) * (v[k] - mv)).Sum() / suu, c = mv - b * mu;
				if (b <= 0)
					continue;
				double err = u.Select((x, k) => Math.Pow(b * x + c - v[k], 2)).Sum();
				if (err < bestErr)
				{
					bestErr = err;
					MaxSize = xmax;
					Undulation = b;
					X50 = xmax / Math.Exp(Math.Exp(-c / b));
				}
			}
			return bestErr < double.MaxValue;
		}
	}

	/// <summary>A mining material type and the rock class used for it.</summary>
	public class FragmentationMaterialType
	{
		public string MaterialType { get; set; } = "";
		/// <summary>GlobalId of the rock class; empty for the base case's rock.</summary>
		public string RockGlobalId { get; set; } = "";
	}

	public class FragmentationMaterialTypeMgr
	{
		public List<FragmentationMaterialType> Map { get; set; } = new List<FragmentationMaterialType>();
	}

	/// <summary>
	/// A Swebrec size distribution P(x) = 1 / (1 + (ln(xmax/x) / ln(xmax/x50))^b) of one hole's
	/// rock (HoleGuid set) or of the whole blast. Sizes in mm, passing in percent.
	/// </summary>
	public class FragmentationResultCurve
	{
		const int CURVE_POINTS = 50;

		public Guid HoleGuid { get; set; }
		public string HoleID { get; set; } = "";
		/// <summary>Rock volume (m³) the curve stands for.</summary>
		public double Volume { get; set; }
		public double X50 { get; set; }
		public double XMax { get; set; }
		public double Undulation { get; set; }

		/// <summary>Sizes and their percentages passing, log-spaced up to XMax (built by BuildPoints).</summary>
		public double[] Sizes { get; private set; } = new double[0];
		public double[] Passing { get; private set; } = new double[0];

		public double PercentPassing(double size)
		{
			if (size <= 0)
				return 0.0;
			if (size >= XMax)
				return 100.0;
			double ratio = Math.Log(XMax / size) / Math.Log(XMax / X50);
			return 100.0 / (1.0 + Math.Pow(ratio, Undulation));
		}

		public double SizePassing(double percent)
		{
			if (percent <= 0)
				return 0.0;
			if (percent >= 100)
				return XMax;
			return XMax * Math.Exp(-Math.Log(XMax / X50) * Math.Pow(100.0 / percent - 1.0, 1.0 / Undulation));
		}

		public void BuildPoints()
		{
			if (XMax <= 0 || X50 <= 0 || X50 >= XMax)
			{
				Sizes = Passing = new double[0];
				return;
			}
			double x0 = XMax / 1000.0;
			Sizes = Enumerable.Range(0, CURVE_POINTS + 1).Select(i => x0 * Math.Pow(1000.0, i / (double)CURVE_POINTS)).ToArray();
			Passing = Sizes.Select(PercentPassing).ToArray();
		}
	}

	/// <summary>The results of a fragmentation calculation and how the map shows them.</summary>
	public class FragmentationResultSet
	{
		/// <summary>Default map colours (ARGB): light grey for the finest holes, dark grey for the coarsest.</summary>
		public const int DEFAULT_MAPPING_FINESTCOLOR = unchecked((int)0xFFD3D3D3);
		public const int DEFAULT_MAPPING_COARSESTCOLOR = unchecked((int)0xFFA9A9A9);

		public FragmentationMappingMode MappingMode { get; set; } = FragmentationMappingMode.PercentagePassing;
		public double MappingPercentagePassing { get; set; } = 80.0;
		/// <summary>Size (mm) whose percentage passing is mapped.</summary>
		public double MappingSizePassing { get; set; } = 500.0;
		/// <summary>Map colours (ARGB) at the finest and the coarsest mapped values.</summary>
		public int MappingFinestColor { get; set; } = DEFAULT_MAPPING_FINESTCOLOR;
		public int MappingCoarsestColor { get; set; } = DEFAULT_MAPPING_COARSESTCOLOR;
		/// <summary>Mapped values given the finest and the coarsest colour; null for the smallest and largest result.</summary>
		public double? MappingFinestSize { get; set; }
		public double? MappingCoarsestSize { get; set; }
		/// <summary>Holes drawn as their zones of influence instead of circles.</summary>
		public bool MappingZoneOfInfluence { get; set; }
		public DateTime CalculatedAt { get; set; }
		public FragmentationResultCurve Overall { get; set; }
		public List<FragmentationResultCurve> HoleResults { get; set; } = new List<FragmentationResultCurve>();

		/// <summary>The value the map shows for a curve: its size at the mapped percentage, or its percentage passing the mapped size.</summary>
		public double MappedValue(FragmentationResultCurve curve)
		{
			return MappingMode == FragmentationMappingMode.PercentagePassing ? curve.SizePassing(MappingPercentagePassing) : curve.PercentPassing(MappingSizePassing);
		}

		/// <summary>The hole's mapped value as display text with units; null when the hole has no result.</summary>
		public string GetValueForHoleWithUnits(Guid holeGuid)
		{
			FragmentationResultCurve curve = HoleResults?.FirstOrDefault(c => c.HoleGuid == holeGuid);
			if (curve == null)
				return null;
			double value = MappedValue(curve);
			if (MappingMode == FragmentationMappingMode.SizePassing)
				return value.ToString("F0") + "%";
			return UnitsMgr.DisplayStrWithUnits(value, UnitType.MeshSize, UnitsMgr.IsMetric ? "F0" : "F2");
		}
	}

	/// <summary>
	/// Predicts each hole's fragmentation from the base case. Kuz-Ram gives the median size
	/// x50 (cm) = A·K^-0.8·Q^(1/6)·(115/RWS)^(19/20) (A the rock factor, K the powder factor, Q the
	/// charge per hole, RWS 100 for ANFO); a hole's x50 is the base case's measured x50 scaled by
	/// the ratio of the hole's and the base case's Kuz-Ram estimates. The largest block is the
	/// base case's (else its spacing) and the undulation the base case's (else from its
	/// uniformity, b = 2·ln2·ln(xmax/x50)·n).
	/// </summary>
	[XSerializable]
	public class FragmentationModelling
	{
		const double RWS_ANFO = 100.0;

		public SwebrecBaseCase BaseCase { get; set; }
		public FragmentationMaterialTypeMgr MaterialTypeMgr { get; set; } = new FragmentationMaterialTypeMgr();
		public FragmentationResultSet Results { get; set; }

		/// <summary>Fills in what a file may lack and rebuilds the curves' points, which are not saved.</summary>
		public void AfterLoad()
		{
			if (MaterialTypeMgr == null)
				MaterialTypeMgr = new FragmentationMaterialTypeMgr();
			if (Results != null)
			{
				if (Results.HoleResults == null)
					Results.HoleResults = new List<FragmentationResultCurve>();
				Results.Overall?.BuildPoints();
				foreach (FragmentationResultCurve c in Results.HoleResults)
					c.BuildPoints();
			}
		}

		/// <summary>Kuz-Ram median size (mm).</summary>
		public static double KuzRamX50(double rockFactor, double powderFactor, double chargeMass)
		{
			if (powderFactor <= 0 || chargeMass <= 0)
				return 0.0;
			return 10.0 * rockFactor * Math.Pow(powderFactor, -0.8) * Math.Pow(chargeMass, 1.0 / 6.0) * Math.Pow(115.0 / RWS_ANFO, 19.0 / 20.0);
		}

		/// <summary>
		/// Works out a curve for every loaded hole of the blast and the blast's volume-weighted
		/// overall curve into Results. False, with the reason, when the base case or its rock is
		/// missing or no hole could be predicted.
		/// </summary>
		public bool Calculate(SPBlast blast, out string error)
		{
			error = "";
			if (BaseCase == null || BaseCase.Rock == null || BaseCase.Domain == null)
			{
				error = "The fragmentation base case or its rock is missing.";
				return false;
			}
			BaseCaseDomainClass dom = BaseCase.Domain;
			double baseEstimate = KuzRamX50(BaseCase.Rock.RockFactor, dom.PowderFactor, dom.ChargeMass);
			double xmax = BaseCase.BaseMaxSize();
			List<string> materials = (blast.SPDefaultValues as DefaultValues)?.MaterialTypes;
			List<RMRockClass> rocks = MaterialTypeMgr.Map.Any(m => !string.IsNullOrEmpty(m.RockGlobalId)) ? RMLibraryMgr.LoadRocks() : new List<RMRockClass>();

			var result = new FragmentationResultSet();
			if (Results != null)
			{
				result.MappingMode = Results.MappingMode;
				result.MappingPercentagePassing = Results.MappingPercentagePassing;
				result.MappingSizePassing = Results.MappingSizePassing;
				result.MappingFinestColor = Results.MappingFinestColor;
				result.MappingCoarsestColor = Results.MappingCoarsestColor;
				result.MappingFinestSize = Results.MappingFinestSize;
				result.MappingCoarsestSize = Results.MappingCoarsestSize;
				result.MappingZoneOfInfluence = Results.MappingZoneOfInfluence;
			}
			foreach (SPHole hole in blast.GetHoleList())
			{
				double q = hole.DesignLoading?.ExplosiveWeight ?? 0.0;
				double v = blast.VolumeCalc.DesignHoleVolume(hole);
				if (q <= 0 || v <= 0)
					continue;
				// The rock of the hole's material type, else the base case's.
				string material = materials != null && hole.MaterialType >= 0 && hole.MaterialType < materials.Count ? materials[hole.MaterialType] : null;
				string rockId = MaterialTypeMgr.Map.FirstOrDefault(m => m.MaterialType == material)?.RockGlobalId;
				double a = rocks.FirstOrDefault(r => r.GlobalId == rockId)?.RockFactor ?? BaseCase.Rock.RockFactor;
				double x50 = KuzRamX50(a, q / v, q);
				if (BaseCase.X50 > 0 && baseEstimate > 0)
					x50 = BaseCase.X50 * x50 / baseEstimate;
				if (x50 <= 0 || x50 >= xmax)
					continue;
				double b = BaseCase.Undulation > 0 ? BaseCase.Undulation : 2 * Math.Log(2) * Math.Log(xmax / x50) * dom.Uniformity();
				var curve = new FragmentationResultCurve { HoleGuid = hole.Guid, HoleID = hole.HoleID, Volume = v, X50 = x50, XMax = xmax, Undulation = b };
				curve.BuildPoints();
				result.HoleResults.Add(curve);
			}
			if (result.HoleResults.Count == 0)
			{
				error = "No loaded hole with a volume could be predicted.";
				return false;
			}
			result.Overall = Overall(result.HoleResults, xmax);
			result.CalculatedAt = DateTime.Now;
			Results = result;
			return true;
		}

		// The blast's curve: x50 where the volume-weighted passing of the holes is 50 % (by
		// bisection), and the undulation that makes its curve pass through their P80 as well.
		private static FragmentationResultCurve Overall(List<FragmentationResultCurve> holes, double xmax)
		{
			double total = holes.Sum(h => h.Volume);
			Func<double, double> passing = x => holes.Sum(h => h.Volume * h.PercentPassing(x)) / total;
			Func<double, double> sizeAt = p =>
			{
				double lo = xmax * 1e-6, hi = xmax;
				for (int i = 0; i < 100; i++)
				{
					double mid = Math.Sqrt(lo * hi);
					if (passing(mid) < p) lo = mid; else hi = mid;
				}
				return Math.Sqrt(lo * hi);
			};
			double x50 = sizeAt(50.0), x80 = sizeAt(80.0);
			// P(x80) = 80 % gives (ln(xmax/x80)/ln(xmax/x50))^b = 1/4.
			double r = Math.Log(xmax / x80) / Math.Log(xmax / x50);
			double b = r > 0 && r < 1 ? Math.Log(0.25) / Math.Log(r) : holes.Average(h => h.Undulation);
			var curve = new FragmentationResultCurve { HoleID = "", Volume = total, X50 = x50, XMax = xmax, Undulation = b };
			curve.BuildPoints();
			return curve;
		}
	}
}
