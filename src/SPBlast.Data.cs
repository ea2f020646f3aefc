// Galmevo.SPCommon: SPBlast piece: the blast's file, timing, vibration and calculation state, its blast context members, hole helpers and the report data builders.
using System;
using System.Collections.Generic;
using System.Linq;
using Adapa.Utils.IO;
using Adapa.WinForms;
using DevExpress.XtraEditors;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.RMLibrary;
using Galmevo.SPCommon.Classes;
using Galmevo.SPCommon.Properties;
using Galmevo.SPReporting;
using Galmevo.SPReporting.Classes;

namespace Galmevo.SPCommon
{
	public partial class SPBlast
	{
		#region Fields

		public const string OPTION_PAGE_HEADER = "Project Header";
		public const string OPTION_PAGE_COORDINATESYSTEM = "Site Coordinate System";

		/// <summary>Hole diagrams are made as metafiles (true) or as JPEG images (false); metafiles need GDI+ metafile support.</summary>
		public static bool USE_METAFILE_DIAGRAMS = false;

		/// <summary>The report data sources, in the order GetReportDataSources tests them (named after their row types).</summary>
		public static readonly string[] REPORT_SOURCE_NAMES =
		{
			"Header", "Baseline", "Row", "Hole", "DeckLoading", "Consumption", "DesignData", "EnvSummary",
			"BlastSummary", "Intercept", "BoreTrack", "BoreTrackSummary", "SurveyStation", "DipHistory",
			"DipHistogram", "AsLoadedData", "Images", "HoleProximity", "HoleMeasurements", "ActualInitiator",
			"BlastFragmentation"
		};

		private DataFileMgr _DataFileMgr;
		private readonly AttachmentMgr _AttachmentMgr = new AttachmentMgr();
		private Attachments _FileAttachments = new Attachments();
		private SPEBSUtils _EBSUtils;
		private readonly SPTimingCalc _TimingCalc = new SPTimingCalc();
		private readonly SPEBSTimingCalc _EBSTimingCalc = new SPEBSTimingCalc();
		private readonly ISDelaunayCalc _ISDelaunayCalc = new ISDelaunayCalc();
		private readonly ConsumptionCalc _ConsumptionCalc = new ConsumptionCalc();
		private readonly SPHoleProximityCalc _ProximityCalc = new SPHoleProximityCalc();
		private SPEBSFieldReport _EBSFieldReport = new SPEBSFieldReport();
		private EncoderDataMgr _EncoderDataMgr;
		private readonly List<TimingOverlapSettings> _TimingOverlapSettings = new List<TimingOverlapSettings> { new TimingOverlapSettings() };
		private SPTVibrationDataArray _VibrationData = new SPTVibrationDataArray();
		private double _VibrationDataOffset;
		private EVSpatialTransform _SpatialTransform = new EVSpatialTransform();

		#endregion

		#region Properties

		public DataFileMgr DataFileMgr => _DataFileMgr;

		public Attachments FileAttachments => _FileAttachments;

		/// <summary>The file the blast was read from or saved to ("" for a new blast).</summary>
		public string FileName => _DataFileMgr?.Filename ?? "";

		public EncoderDataMgr EncoderDataMgr => _EncoderDataMgr ?? (_EncoderDataMgr = new EncoderDataMgr(this));

		/// <summary>Radius (m) of the target circle drawn round the collars; 0 draws none.</summary>
		public double HoleTargetRadius { get; set; }

		/// <summary>Firing time (ms) up to which the timing views show the blast as fired.</summary>
		public double VisualiseToTime { get; set; } = BaseNode.MAX_FIRING_TIME;

		/// <summary>Image of the main window put in the reports (a file name; "" for none).</summary>
		public string MainWindowBitmapFilename { get; set; } = "";

		/// <summary>Design consumption of the whole blast (products and drilling), kept up to date by its calculation.</summary>
		public RMConsumption Consumption => _ConsumptionCalc.Consumption ?? _ConsumptionCalc.Recalculate(this);

		#endregion

		#region Holes and lead-ins

		/// <summary>Adds a hole from a collar and a toe (a two-point line), with the next hole ID.</summary>
		public SPHole AddHole(T3DVector collar, T3DVector toe, IHoleDesignData holeData, Guid guid)
		{
			SPHole hole = SPHole.AddHole(this, collar, toe, holeData as HoleDesignData, guid);
			if (hole != null)
				hole.MakeSnapshot(Galmevo.CommonDesign.Classes.HoleUpdateSource.HoleUpdateSourceDesign, null, null, null, false);
			return hole;
		}

		/// <summary>The electronic lead-in (logger) with the ID, or null.</summary>
		public SPEBSLeadin GetEBSLeadin(int id)
		{
			return GetEBSLeadins().FirstOrDefault(x => x.ID == id);
		}

		/// <summary>Highest logger ID of the electronic lead-ins (0 without any).</summary>
		public int GetLastEBSLeadinID()
		{
			List<SPEBSLeadin> leadins = GetEBSLeadins();
			return leadins.Count == 0 ? 0 : leadins.Max(x => x.ID);
		}

		/// <summary>Counts the holes (all holes when none are given) in each row of the hole count table.</summary>
		public Dictionary<CountHoleTypes, int> CountHoles(IEnumerable<SPHole> holes = null)
		{
			Dictionary<CountHoleTypes, int> counts = Enum.GetValues(typeof(CountHoleTypes)).Cast<CountHoleTypes>().ToDictionary(x => x, x => 0);
			foreach (SPHole hole in holes ?? Holes().OfType<SPHole>())
			{
				counts[CountHoleTypes.TOTAL]++;
				if (hole.IsAbandoned)
				{
					counts[CountHoleTypes.ABANDONED]++;
					continue;
				}
				if (hole.NotDrilled)
				{
					counts[CountHoleTypes.NOTDRILLED]++;
					continue;
				}
				// Each active hole is either fired electronically (EBS) or not (NONEBS, "other").
				if (hole.ContainsEBS())
					counts[CountHoleTypes.EBS]++;
				else
					counts[CountHoleTypes.NONEBS]++;
				if (hole.Loading.IsHoleEmpty())
					counts[CountHoleTypes.DUMMY]++;
				if (hole.IsPotentialMisfire)
					counts[CountHoleTypes.MISFIRE]++;
				if (!hole.HasFiringEvent())
					counts[CountHoleTypes.NOTCONNECTED]++;
				if (hole.RedrillOf != null)
					counts[CountHoleTypes.REDRILL]++;
			}
			return counts;
		}

		/// <summary>The line draped on the bench surface (points added where it crosses the triangles); the line itself without a bench.</summary>
		public List<T3DVector> DrapeLineOnBench(List<T3DVector> line)
		{
			BaseSurface bench = _SurfaceMgr.SurfaceByID(SPSurfaceType.BENCH);
			if (bench == null || line.Count < 2)
				return line;
			bench.CreatePolySegment(line, out List<T3DVector> draped, false);
			return draped != null && draped.Count >= 2 ? draped : line;
		}

		/// <summary>
		/// Adds points every interval along p1-p2. remainingDist is the distance still to go to the
		/// next point (0 puts one on p1); it is left at what remains for the next segment.
		/// </summary>
		private void CreatePointsAlongLine(T3DVector p1, T3DVector p2, List<T3DVector> points, double interval, ref double remainingDist)
		{
			double len = T3DVector.Distance3D(p1, p2);
			if (interval <= 0 || len <= 0)
				return;
			double d = remainingDist;
			for (; d <= len; d += interval)
				points.Add(T3DVector.FindIntermediate(p1, p2, d / len));
			remainingDist = d - len;
		}

		/// <summary>Numbers the holes (from 1) in row order: baseline rows, other rows, then holes in no row.</summary>
		private void SetHolesLoadingOrder()
		{
			int order = 1;
			foreach (SPHole hole in GetOrderedHoleList())
				hole.LoadingOrder = order++;
		}

		/// <summary>Brings each hole's average (burden and spacing) data up to date before it is read.</summary>
		private void GetMinSpacingAndBurden(bool recalc, bool selectedOnly)
		{
			foreach (SPHole hole in GetHoleList(selectedOnly))
				if (recalc || !hole.AverageCalculated)
					hole.CalculateAverageHoleData(hole.HasBoretrakData());
		}

		/// <summary>Checks every hole's design loading; the problems found are shown (the first ten).</summary>
		public bool VerifyLoading()
		{
			List<string> problems = new List<string>();
			foreach (SPHole hole in GetHoleList())
				if (!hole.VerifyLoading(out string message))
					problems.Add(message);
			if (problems.Count > 0)
				XtraMessageBox.Show(AppUtils.MainForm, string.Join(Environment.NewLine, problems.Take(10)), StrResources.stWarning);
			return problems.Count == 0;
		}

		/// <summary>Products or their selectors changed: the links are refreshed and the product lengths, timing and quantities recomputed.</summary>
		private void UpdateSelector()
		{
			_RMSelectorMgr.RefreshResources();
			foreach (BaseNode node in _Nodes)
				node.UpdateProductLength();
			Invalidate(SPInvalidationSet.INVLD_TIMING);
			Invalidate(SPInvalidationSet.INVLD_QUANTITIES);
			IsDirty = true;
		}

		/// <summary>Adds the design consumption of the holes (all, or the selected ones) and of the surface ties.</summary>
		public void UpdateConsumption(RMConsumption consumption, bool selectedOnly)
		{
			foreach (SPHole hole in GetHoleList(selectedOnly))
				if (!hole.IsAbandoned && !hole.NotDrilled)
					hole.UpdateConsumption(consumption);
			foreach (BaseTie tie in _Ties)
				if ((!selectedOnly || tie.Selected) && tie.Selector?.CordResource != null)
					consumption.Add(tie.Selector.CordResource, 1.0, RMConsumptionType.RMCONS_NONE);
		}

		/// <summary>The range of the holes' logged (gamma and drilling) values, for the value colour scales.</summary>
		private void SetGammaDataRange()
		{
			List<HoleLogData> logs = Holes().OfType<SPHole>().Where(x => x.SPGammaLog != null).SelectMany(x => x.SPGammaLog.LogData)
				.Where(x => x.Data != null && x.Data.Count > 0).ToList();
			foreach (HoleLogData log in logs)
				log.SetRanges();
			MinMWDValue = logs.Count == 0 ? (double?)null : logs.Min(x => x.MinValue);
			MaxMWDValue = logs.Count == 0 ? (double?)null : logs.Max(x => x.MaxValue);
		}

		/// <summary>Without a backfill product the design takes the first bulk stemming product of the blast.</summary>
		private void SetDefaultBackfillRID()
		{
			if (!string.IsNullOrEmpty(_DesignData.BackfillRID) && _RMSelectorMgr.CheckResource(_DesignData.BackfillRID))
				return;
			ExplResource stemming = _RMSelectorMgr.Explosives.FirstOrDefault(x => x.Stemming && !x.Packaged);
			_DesignData.BackfillRID = stemming?.GetRID() ?? "";
		}

		#endregion

		#region Report data

		/// <summary>A change of the blast also drops the report sources and rows built from it, so the next report builds them afresh.</summary>
		public override void Invalidate(int invalidation)
		{
			foreach (BaseNode node in Nodes)
				node.ReportData = null;
			foreach (BaseDesignLine line in _Rows.Cast<BaseDesignLine>().Concat(_Baselines))
				line.ReportData = null;
			_DeckLoadingData = _ConsumptionData = _DesignDataData = _EnvSummaryData = _BlastSummaryData = _InterceptData = _BoretrackData =
				_BoretrackSummaryData = _SurveySummaryData = _DipHistoryData = _DipHistogramData = _AsLoadedData = _ReportImages =
				_HoleProximity = _HoleMeasurementsData = _ActualInitiatorsData = _BlastFragmentation = null;
			base.Invalidate(invalidation);
		}

		private IEnumerable<SPHole> ReportHoles(bool selectedOnly)
		{
			List<SPHole> holes = GetHoleList(selectedOnly);
			holes.Sort(BaseHole.HoleIDComparison);
			return holes;
		}

		protected void MakeBlastSummaryData(object dataItems, bool selectedOnly)
		{
			List<SPHole> holes = ReportHoles(selectedOnly).Where(x => !x.IsAbandoned && !x.NotDrilled).ToList();
			double volume = selectedOnly ? holes.Sum(x => x.ExcavatedVolume()) : CalculateBlastVolume(false);
			double weight = holes.Sum(x => x.Loading.ExplosiveWeight);
			((List<RPTBlastSummary>)dataItems).Add(new RPTBlastSummary
			{
				NumHoles = holes.Count,
				DrillMetres = holes.Sum(x => x.Length),
				Volume = volume,
				ExplosiveWeight = weight,
				PowderFactor = volume > 0.0 ? weight / volume : 0.0
			});
		}

		protected void MakeInterceptData(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly).Where(x => x.HasIntercepts()))
				for (int i = 0; i < hole.Intercepts.Length; i++)
				{
					double depth = hole.Intercepts[i];
					if (depth <= -999.9 || depth >= 999.9)
						continue;
					string name = i < _Defaults.InterceptNames.Count ? _Defaults.InterceptNames[i] : (i + 1).ToString();
					((List<RPTIntercept>)dataItems).Add(new RPTIntercept { HoleID = hole.HoleID, Stratum = name, Depth = depth });
				}
		}

		protected void MakeBoreTrackData(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly).Where(x => x.HasBoretrakData()))
			{
				double depth = 0.0;
				T3DVector last = null;
				foreach (T3DVector p in hole.Boretrack.TrakPolyline)
				{
					if (last != null)
						depth += T3DVector.Distance3D(last, p);
					last = p;
					((List<RPTBoreTrack>)dataItems).Add(new RPTBoreTrack { HoleID = hole.HoleID, Depth = depth, X = p.X, Y = p.Y, Z = p.Z });
				}
			}
		}

		/// <summary>Collar and toe distances of the measured track from the design, and its angle and bearing against the design's (radians).</summary>
		protected void MakeBoreTrackDataSummary(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly).Where(x => x.HasBoretrakData()))
			{
				List<T3DVector> track = hole.Boretrack.TrakPolyline;
				if (track.Count < 2)
					continue;
				T3DVector collar = track[0];
				T3DVector end = track[track.Count - 1];
				double angle = hole.DesignAngle ?? hole.Angle;
				double bearing = hole.DesignBearing ?? hole.Bearing;
				double length = hole.DesignLength ?? hole.Length;
				T3DVector designCollar = hole.DesignCoords ?? hole.Coords;
				T3DVector designToe = new T3DVector(designCollar.X + length * Math.Sin(angle) * Math.Sin(bearing),
					designCollar.Y + length * Math.Sin(angle) * Math.Cos(bearing), designCollar.Z - length * Math.Cos(angle));
				T3DVector dir = new T3DVector(end);
				dir.SubVector(collar);
				double trackLength = dir.Magnitude();
				double trackAngle = trackLength > 0 ? Math.Acos(Math.Max(-1.0, Math.Min(1.0, -dir.Z / trackLength))) : 0.0;
				double trackBearing = Math.Atan2(dir.X, dir.Y);
				double bearingDev = Math.IEEERemainder(trackBearing - bearing, 2 * Math.PI);
				((List<RPTBoreTrackSummary>)dataItems).Add(new RPTBoreTrackSummary
				{
					HoleID = hole.HoleID,
					CollarDeviation = T3DVector.Distance3D(designCollar, collar),
					ToeDeviation = T3DVector.Distance3D(designToe, end),
					AngleDeviation = trackAngle - angle,
					BearingDeviation = bearingDev
				});
			}
		}

		protected void MakeSurveyData(object dataItems, bool selectedOnly)
		{
			foreach (SPSurveyStationClass station in _SurveyStations.Where(x => !selectedOnly || x.Selected))
				((List<RPTSurveyStation>)dataItems).Add(new RPTSurveyStation { Name = station.Name, X = station.Coords.X, Y = station.Coords.Y, Z = station.Coords.Z });
		}

		/// <summary>Each change of a hole's dipped (measured) length in its history.</summary>
		protected void MakeDipHistoryData(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly))
			{
				if (hole.LoadingTracking == null)
					continue;
				double? last = null;
				foreach (var snap in hole.LoadingTracking.Snapshots.Where(x => x.MeasuredLength.HasValue).OrderBy(x => x.Timestamp))
				{
					if (last.HasValue && Math.Abs(last.Value - snap.MeasuredLength.Value) < 0.001)
						continue;
					last = snap.MeasuredLength;
					((List<RPTDipHistory>)dataItems).Add(new RPTDipHistory
					{
						HoleID = hole.HoleID,
						Timestamp = snap.Timestamp,
						Length = snap.MeasuredLength.Value,
						DesignLength = snap.DesignLength ?? hole.DesignLength ?? 0.0
					});
				}
			}
		}

		/// <summary>Histogram, in half-metre bars, of the dipped length less the design length of the dipped holes.</summary>
		protected void MakeDipHistogramData(object dataItems, bool selectedOnly)
		{
			const double BAR = 0.5;
			List<double> diffs = ReportHoles(selectedOnly).Where(x => x.MeasuredLength.HasValue && x.DesignLength.HasValue)
				.Select(x => x.MeasuredLength.Value - x.DesignLength.Value).ToList();
			if (diffs.Count == 0)
				return;
			double from = Math.Floor(diffs.Min() / BAR) * BAR;
			double to = Math.Floor(diffs.Max() / BAR) * BAR + BAR;
			for (double f = from; f < to - 1e-9; f += BAR)
				((List<RPTDipHistogram>)dataItems).Add(new RPTDipHistogram
				{
					From = f,
					To = f + BAR,
					Count = diffs.Count(x => x >= f - 1e-9 && x < f + BAR - 1e-9)
				});
		}

		/// <summary>Per hole and product: the designed and the loaded (actual) amounts (kg, or m for non explosives).</summary>
		protected List<RPTAsLoadedData> MakeAsLoadedData(bool selectedOnly)
		{
			List<RPTAsLoadedData> result = new List<RPTAsLoadedData>();
			foreach (SPHole hole in ReportHoles(selectedOnly).Where(x => x.ActualLoading != null && !x.ActualLoading.IsEmpty))
			{
				Dictionary<string, RPTAsLoadedData> byProduct = new Dictionary<string, RPTAsLoadedData>();
				void AddDecks(HoleLoading loading, bool actual)
				{
					foreach (HoleLoadingDeck deck in loading.Decks.Where(x => x.Explosive != null && !x.Explosive.IsAir()))
					{
						string name = deck.Explosive.PackName;
						if (!byProduct.TryGetValue(name, out RPTAsLoadedData row))
							byProduct.Add(name, row = new RPTAsLoadedData { HoleID = hole.HoleID, ProductName = name });
						double amount = deck.IsNonExplosive ? deck.Length : deck.Weight;
						if (actual)
							row.ActualAmount += amount;
						else
							row.DesignAmount += amount;
					}
				}
				AddDecks(hole.DesignLoading, false);
				AddDecks(hole.ActualLoading, true);
				result.AddRange(byProduct.Values);
			}
			return result;
		}

		protected void MakeHoleMeasurementsHistory(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly))
			{
				if (hole.CosmosMeasurements?.HoleMeasurements == null)
					continue;
				foreach (var m in hole.CosmosMeasurements.HoleMeasurements.OrderBy(x => x.TimeOccurred))
					((List<RPTHoleMeasurements>)dataItems).Add(new RPTHoleMeasurements
					{
						HoleID = hole.HoleID,
						Property = m.Property.ToString(),
						Value = m.Value,
						TimeOccurred = m.TimeOccurred,
						DeviceName = m.DeviceName,
						EquipmentName = m.EquipmentName
					});
			}
		}

		protected void MakeActualInitiatorsData(object dataItems, bool selectedOnly)
		{
			foreach (SPHole hole in ReportHoles(selectedOnly))
			{
				if (hole.CosmosMeasurements?.Initiators == null)
					continue;
				foreach (var init in hole.CosmosMeasurements.Initiators.OrderBy(x => x.Depth ?? 0.0))
					((List<RPTActualInitiator>)dataItems).Add(new RPTActualInitiator
					{
						HoleID = hole.HoleID,
						InitiatorType = init.InitiatorType.ToString(),
						ProductName = init.ProductName,
						PackName = init.PackName,
						Depth = init.Depth
					});
			}
		}

		/// <summary>The size distribution of the whole blast from the last fragmentation calculation.</summary>
		protected void MakeBlastFragmentationData(object dataItems, bool selectedOnly)
		{
			FragmentationResultCurve curve = _FragmentationModelling?.Results?.Overall;
			if (curve == null)
				return;
			if (curve.Sizes.Length == 0)
				curve.BuildPoints();
			for (int i = 0; i < curve.Sizes.Length && i < curve.Passing.Length; i++)
				((List<RPTBlastFragmentation>)dataItems).Add(new RPTBlastFragmentation { Size = curve.Sizes[i], PercentPassing = curve.Passing[i] });
		}

		#endregion

		#region Calculations

		/// <summary>Triangulates the nodes (holes and connection points) at their collars when nodes are added, removed or moved.</summary>
		private class ISDelaunayCalc : BaseCalculation
		{
			const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_MARKOUT | SPInvalidationSet.INVLD_HOLEDATA;

			public EVDelaunay Delaunay { get; private set; }

			public override void Update(IInvalidationSet mask, List<string> problems)
			{
				if (mask.IsInvalid(RECALC_MASK))
					StartCalculation(problems);
			}

			protected override void DoCalculation(List<string> problems)
			{
				SPBlast blast = Owner as SPBlast;
				List<T3DVector> points = blast == null ? new List<T3DVector>() : blast.Nodes.Select(x => new T3DVector(x.Coords)).ToList();
				Delaunay = points.Count >= 3 ? new EVDelaunay(points, true) : null;
			}
		}

		/// <summary>Recomputes the blast's design consumption when quantities, holes or products change.</summary>
		private class ConsumptionCalc : BaseCalculation
		{
			const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA | SPInvalidationSet.INVLD_QUANTITIES | SPInvalidationSet.INVLD_TIMING;

			public RMConsumption Consumption { get; private set; }

			public override void Update(IInvalidationSet mask, List<string> problems)
			{
				if (mask.IsInvalid(RECALC_MASK))
					Consumption = null;
			}

			public RMConsumption Recalculate(SPBlast blast)
			{
				RMConsumption consumption = new RMConsumption();
				blast.UpdateConsumption(consumption, false);
				return Consumption = consumption;
			}

			protected override void DoCalculation(List<string> problems)
			{
				if (Owner is SPBlast blast)
					Recalculate(blast);
			}
		}

		#endregion
	}
}
