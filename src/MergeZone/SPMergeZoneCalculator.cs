/*
 * Moves unlocked holes so that their Voronoi cells even out, then reports statistics on the cell
 * areas. Calculate rebuilds a Delaunay triangulation of all holes, clipped by the optional bounds
 * constraint, on every iteration. Each unlocked hole moves a tenth of the way toward the centroid
 * of its surrounding triangle points. The loop stops once the summed step length drops below the
 * cut-off, or fails once the iteration limit is passed. Metrics needs the triangulation in
 * _Delaunay, which Calculate builds; it writes each hole's Voronoi polygon, area, colour and
 * border flag, and fills the AreaBins histogram.
 */
using System;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;
using Galmevo.SPCommon.Properties;

namespace Galmevo.SPCommon.MergeZone
{ 
	internal class SPMergeZoneCalculator
	{
		double HOLE_FORCE_MULTIPLIER = 1;	// Scales the repulsion between holes
		double CUT_OFF_ENERGY = 0.02;		// Smallest force to iterate
		int MAX_ITERATIONS = 1000;			// Maximun number of iterations to find solution
	    /// <summary>
	    /// Set to the first residual that is above the cut-off and never reset, so later Calculate
	    /// calls on the same instance keep using it. It is passed to SoundManager.PlayBeep together
	    /// with the current residual.
	    /// </summary>
	    double firstForce;

		// Data values
		List<SPMergeZoneHole> _Holes;
		/// <summary>
		/// Holds either no polyline or the single polyline built from the bounds; it is passed to
		/// every EVDelaunay rebuild.
		/// </summary>
		List<EVPolyline> _Constraints = new List<EVPolyline>();
		/// <summary>
		/// May be null, in which case every hole counts as inside for WithinPolygon mode and for
		/// histogram binning.
		/// </summary>
		PolylineClass _Poly;
		public EVDelaunay _Delaunay;
		/// <summary>
		/// These statistics and histogram settings are written only by Metrics.
		/// </summary>
		private double _MinArea;
		private double _MaxArea;
		private double _AveArea;
		private int[] _AreaBins;
		private double _StartTic;
		private double _TicIncr;

		/// <summary>
		/// Stores the caller's list itself, so Calculate moves the caller's hole objects in place.
		/// </summary>
		public SPMergeZoneCalculator(List<SPMergeZoneHole> holes, PolylineClass poly, PolylineClass bounds)
		{
			_Holes = holes;
			_Poly = poly;
			MakeConstraint(bounds);
		}

		public List<SPMergeZoneHole> Holes
		{
			get { return _Holes; }
		}

		public int [] AreaBins
		{
			get { return _AreaBins; }
		}

		public double StartTic
		{
			get { return _StartTic; }
		}

		public double TicIncr
		{
			get { return _TicIncr; }
		}

		public double MinArea
		{
			get { return _MinArea; }
		}

		public double MaxArea
		{
			get { return _MaxArea; }
		}

		public double AveArea
		{
			get { return _AveArea; }
			set { _AveArea = value; }
		}

		public EVDelaunay Delaunay
		{
			get { return _Delaunay; }
		}

		/// <summary>
		/// Decides which holes Metrics measures; any mode not listed includes every hole.
		/// </summary>
		bool HoleIncluded(SPMergeZoneHole hole, CalculatorDisplayMode displayMode)
		{
			switch (displayMode)
			{
				case CalculatorDisplayMode.AllHoles:
					return true;
				case CalculatorDisplayMode.WithinPolygon:
					return _Poly == null || EVGeometricAlgor.Is2DPtInside(_Poly.CoordsList, hole.Coords, 0.0001);
				case CalculatorDisplayMode.UnlockedHoles:
					return ! hole.IsLocked;
				case CalculatorDisplayMode.UnlockedPlusOne:
					return (!hole.IsLocked || hole.Neighbour);
				default:
					return true;
			}
		}

		/// <summary>
		/// Clears every Neighbour flag, then flags each hole that shares a triangle with an
		/// unlocked hole, so locked holes next to moving ones are flagged for UnlockedPlusOne mode.
		/// Triangulation points without a payload are skipped.
		/// </summary>
		void SetNeighbours()
		{
			foreach (SPMergeZoneHole hole in _Holes)
				hole.Neighbour = false;
			for (int i = 0; i < _Delaunay.NumPoints; i++)
			{
				if (_Delaunay.GetPt(i) is Tagged3DVectorPayload)
				{
					SPMergeZoneHole sphole = ((_Delaunay.GetPt(i) as Tagged3DVectorPayload)._Payload as SPMergeZoneHole);
					if (!sphole.IsLocked)
					{
						List<T3DVector> points;
						_Delaunay.GetTriangleListX(i, out points);
						foreach (T3DVector tri in points)
						{
							if (tri is Tagged3DVectorPayload &&
								(tri as Tagged3DVectorPayload)._Payload is SPMergeZoneHole)
							{
								((tri as Tagged3DVectorPayload)._Payload as SPMergeZoneHole).Neighbour = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// When bounds are null, no constraint is kept and the triangulation is unclipped.
		/// </summary>
		void MakeConstraint(PolylineClass poly)
		{
			_Constraints.Clear();
			if (poly == null)
				return;

			EVPolyline cons = new EVPolyline(poly.PolylineType == PolylineClassType.Closed, poly.CoordsList);
			_Constraints.Add(cons);
		}

		/// <summary>
		/// Finds the highest and lowests areas
		/// </summary>
		/// <remarks>
		/// The Min and Max hole positions are not found yet as SPMergeZoneHole class
		/// doesn't have the required values to sort.
		/// </remarks>
		public void Metrics(CalculatorDisplayMode displayMode, double min, double max)
		{
			// The extremes start inverted, so the first measured area sets both the minimum and
			// the maximum.
			_MinArea = Double.MaxValue;
			_MaxArea = Double.MinValue;
			int minPos = -1, maxPos = -1;
			int cntVoro = 0;
			double areaVoro = 0;
			for (int i = 0; i < _Delaunay.NumPoints; i++)
			{
				if (_Delaunay.GetPt(i) is Tagged3DVectorPayload)
				{
					SPMergeZoneHole pt = (_Delaunay.GetPt(i) as Tagged3DVectorPayload)._Payload as SPMergeZoneHole;
					// Voronoi data is reset for every triangulated hole, so excluded or skipped
					// holes keep an area of zero; the binning loop below ignores holes with zero
					// area.
					pt.Voronoi.Clear();
					pt.VoronoiColor = System.Drawing.Color.Empty;
					pt.VoronoiArea = 0.0;
					if (HoleIncluded(pt, displayMode))
					{
						bool issue;
						double ptArea = _Delaunay.VoronoiArea(i, out issue);
                        if (!issue)	//	Ignore the voronoi polygons that contain the reference point
						{
							cntVoro++;
							areaVoro += ptArea;
							if (ptArea < _MinArea)
							{
								minPos = i;
								_MinArea = ptArea;
							}
							if (ptArea > _MaxArea)
							{
								maxPos = i;
								_MaxArea = ptArea;
							}
							pt.Voronoi.AddRange(_Delaunay.GetVoronoiPolygon(i));
							pt.VoronoiArea = ptArea;
							// Flags cells whose area lies outside the caller's range [min, max];
							// ShowBorder outlines these cells in black.
							pt.VoronoiBorder = (ptArea < min || ptArea > max);
							pt.InvalidateDisplay();
						}
					}
				}
			}

			// With no measured cell the histogram is empty, and the min and max fields keep their
			// inverted start values.
			if (cntVoro == 0)
			{
				_AreaBins = new int[0];
				System.Console.WriteLine(StrResources.stMergeZoneNoMetrics);
				return;
			}

			_AveArea = areaVoro / cntVoro;
			System.Console.WriteLine(String.Format(StrResources.stMergeZoneAverageArea, UnitsMgr.DisplayStrWithUnits(_AveArea, UnitType.Area, "f3")));
			System.Console.WriteLine(String.Format(StrResources.stMergeZoneMinimumArea, UnitsMgr.DisplayStrWithUnits(_MinArea, UnitType.Area, "f3")));
			System.Console.WriteLine(String.Format(StrResources.stMergeZoneMaximumArea, UnitsMgr.DisplayStrWithUnits(_MaxArea, UnitType.Area, "f3")));
			System.Console.WriteLine("");
			int numBins, numDecs;
			// Splits the area range into about 10 intervals, giving the bin count, the first tick
			// and the tick step.
			Utilities.ScaleData(_MinArea, _MaxArea, 10, out _StartTic, out _TicIncr, out numBins, out numDecs);

			_AreaBins = new int[numBins];
			// Binning walks _Holes and filters only by polygon, not by display mode; holes that
			// Metrics did not measure have zero area and are skipped.
			foreach (SPMergeZoneHole hole in _Holes)
			{
				if(_Poly == null || 
					EVGeometricAlgor.Is2DPtInside(_Poly.CoordsList, hole.Coords, 0.0001))
				{
					double areaCell = hole.VoronoiArea;
					if (areaCell != 0.0)
					{
						hole.VoronoiColor = Utilities.GetColorInRange(areaCell, _MinArea, _MaxArea,
							System.Drawing.Color.Red, System.Drawing.Color.Blue);
						// Example: with min 10, max 30 and 10 bins, an area of 21 gives 5.5, which
						// Convert.ToInt32 rounds to 6, and an area of 30 gives 10, clamped below
						// to 9. When every area is equal, all cells go to bin 0.
						int pos = _MaxArea > _MinArea ? Convert.ToInt32((areaCell - _MinArea) * numBins / (_MaxArea - _MinArea)) : 0;
						pos = Math.Max(0, Math.Min(pos, numBins - 1));
						_AreaBins[pos]++;
					}
				}
			}
		}

		public bool Validate(out string errorMsg)
		{
			if (_Holes.Count == 0)
			{
				errorMsg = StrResources.stMergeZoneNoHoles;
				return false;
			}
	
			errorMsg = String.Empty;
			return true;
		}

		/// <summary>
		/// Any exception, including the iteration-limit one, becomes a false return with its
		/// message in errorMsg.
		/// </summary>
		public bool Calculate(BaseEntityOwner owner, bool useSound, out string errorMsg)
		{
			try
			{
				int it = 0;
				double force;
				do
				{
					// Recompile Grid
					_Delaunay = new EVDelaunay(_Holes, _Constraints, 0.1);
					// Moves the holes before returning, so even the final iteration that falls
					// under the cut-off applies its small step.
					CalculateOneIteration(out force);
					if (force < CUT_OFF_ENERGY)
						break;
					
                    if (firstForce == 0)
                        firstForce = force;
                    
                    // Beeps every 4th iteration and pauses 20 ms after each beep.
                    if (it % 4 == 0)
					{
                        if (useSound && firstForce != 0)
                        {
                            SoundManager.PlayBeep(force, firstForce, CUT_OFF_ENERGY);
                            System.Threading.Thread.Sleep(20);
                        }
					}

					// Refreshes the views and prints the residual every 10th iteration, starting
					// with the first.
					if (it % 10 == 0)
					{
						owner.Invalidate(SPInvalidationSet.INVLD_ALL);
						owner.RefreshViews(false);
                        Console.WriteLine(string.Format(StrResources.stMergeZoneResidual, force));
					}
					// The counter only increments past iterations that did not break, so it ends
					// at MAX_ITERATIONS + 1 (1001 runs) only when the cut-off was never reached.
					it++;
				} while (it <= MAX_ITERATIONS);

				if (it > MAX_ITERATIONS)
					throw new Exception(StrResources.stMergeZoneExceededIterations);

				// Uses the triangulation built at the start of the last iteration, before that
				// iteration's final step.
				SetNeighbours();

				errorMsg = String.Empty;
				return true;
			}
			catch (Exception e)
			{
				errorMsg = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Works in two passes: first all steps are computed from the same positions, then they are
		/// applied. Both passes walk _Holes in the same order and skip locked holes, so sums[pos]
		/// matches each hole. totalForce is the sum of step lengths, not the length of their sum.
		/// </summary>
		public void CalculateOneIteration(out double totalForce)
		{
			List<T3DVector> sums = new List<T3DVector>();
			foreach (SPMergeZoneHole hole in _Holes)
				if (!hole.IsLocked)
					sums.Add(CalculateEnergy(hole));
			totalForce = 0.0;
			foreach (T3DVector vect in sums)
				totalForce += vect.Magnitude();
			int pos = 0;
			foreach (SPMergeZoneHole hole in _Holes)
				if (!hole.IsLocked)
				{
					hole.Coords.AddVector(sums[pos]);
                    hole.HasMoved = true;
					pos++;
				}
		}

		/// <summary>
		/// Finds the hole's triangulation index by linear search. It returns a zero step if the
		/// hole is absent or has no triangle list. Example: a hole at (0,0) whose surrounding
		/// centroid is (2,4) gets the step (0.2,0.4), and Z is dropped so moves stay horizontal.
		/// </summary>
		T3DVector CalculateEnergy(SPMergeZoneHole hole)
		{
			// Find the triangles that consist of this point.
			int holeRef = -1;

			for (int i = 0; i < _Delaunay.NumPoints; i++)
			{
				Tagged3DVector pt = _Delaunay.GetPt(i);
				if (pt is Tagged3DVectorPayload && ((pt as Tagged3DVectorPayload)._Payload as SPMergeZoneHole) == hole)
				{
					holeRef = i;
					break;
				}
			}
			if (holeRef == -1)
				return new T3DVector();

			List<T3DVector> points;
			if (!_Delaunay.GetTriangleListX(holeRef, out points))
				return new T3DVector();

			// find center of triangles
			T3DVector triangleCentre = new T3DVector(EVGeometricAlgor.Centroid(points));
			triangleCentre.SubVector(hole.Coords);
			triangleCentre.Scale(0.1);
            triangleCentre.Z = 0;
			return triangleCentre;

		}

		/// <summary>
		/// Sums an inverse-square push away from every other hole: the displacement is scaled by
		/// k/d³, giving a vector of length k/d² that points away from each neighbour, where d is
		/// the 2D distance.
		/// </summary>
		T3DVector CalculateEnergyRepulsion(SPMergeZoneHole hole)
		{
			// Find energy for current point just from points.
			T3DVector energyVector = new T3DVector();

			foreach (SPMergeZoneHole pointHole in _Holes)
			{
				if (pointHole != hole)
				{
					T3DVector disp = hole.Coords.Sub(pointHole.Coords);		// displacement vector from pointHole to pt
					disp.Scale(HOLE_FORCE_MULTIPLIER / Math.Pow(disp.Magnitude2D(), 3));
					energyVector.AddVector(disp);
				}
			}
			energyVector.Z = 0;
			return energyVector;
		}
	}
}
