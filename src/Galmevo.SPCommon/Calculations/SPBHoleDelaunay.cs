// Galmevo.SPCommon: triangulation of hole positions at one depth, and the markout (burdens and spacings) read from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Burdens and spacings of a hole at one depth. A value of -1 means no neighbour was found on
	/// that side (the design value is used instead).
	/// </summary>
	public class SPMarkoutRecord
	{
		public double Depth { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }
		/// <summary>Plan area of the hole's Voronoi cell at this depth; 0 when the cell is open (hole on the outline).</summary>
		public double Area { get; set; }
		public double FBurden { get; set; } = -1;
		public double BBurden { get; set; } = -1;
		public double LSpace { get; set; } = -1;
		public double RSpace { get; set; } = -1;
		public double NearestHoleDistance { get; set; } = -1;
		/// <summary>Index (in the triangulation) of the nearest neighbour; -1 when none.</summary>
		public int NearestHoleIndex { get; set; } = -1;
	}

	/// <summary>Markout records of one hole down its length.</summary>
	public class SPMarkoutCollection
	{
		public List<SPMarkoutRecord> Data { get; } = new List<SPMarkoutRecord>();
	}

	/// <summary>
	/// Delaunay triangulation of the holes' positions at a depth down each hole (point i carries
	/// its hole). The first hole of the list is point 0, so a hole's markout is asked for with 0
	/// when it leads the list.
	/// </summary>
	public class SPBHoleDelaunay : EVDelaunay
	{
		/// <summary>
		/// Takes each hole's point at depth (along its design track when designTrack, otherwise
		/// along its working track). With a boundary, holes whose point lies outside it in plan are
		/// left out, except the first.
		/// </summary>
		public SPBHoleDelaunay(List<SPHole> holes, double depth, List<T3DVector> boundary, bool designTrack)
		{
			var pts = new List<Tagged3DVector>();
			for (int i = 0; i < holes.Count; i++)
			{
				SPHole hole = holes[i];
				T3DVector p = designTrack ? hole.GetDesignPointDownHole(depth, false) : hole.GetPointDownHole(depth, false);
				if (p == null)
					continue;
				if (i > 0 && boundary != null && boundary.Count > 2 && !EVGeometricAlgor.Is2DPtInside(boundary, p))
					continue;
				pts.Add(new Tagged3DVectorPayload(p, hole));
			}
			SetPoints(pts, 0.001);
		}

		/// <summary>The hole at point i.</summary>
		public SPHole HoleAt(int i)
		{
			return (GetPt(i) as Tagged3DVectorPayload)?._Payload as SPHole;
		}

		/// <summary>The point index of the hole; -1 when it is not in the triangulation.</summary>
		public int IndexOf(SPHole hole)
		{
			for (int i = 0; i < NumPoints; i++)
				if (HoleAt(i) == hole)
					return i;
			return -1;
		}

		/// <summary>Sets the record's position and Voronoi area from point i; burdens and spacings are reset to "none".</summary>
		public void FillMarkoutRec(int i, SPMarkoutRecord rec)
		{
			T3DVector p = GetWorldPoint(i);
			rec.X = p.X;
			rec.Y = p.Y;
			rec.Z = p.Z;
			bool issue;
			rec.Area = VoronoiArea(i, out issue);
			rec.FBurden = rec.BBurden = rec.LSpace = rec.RSpace = rec.NearestHoleDistance = -1;
			rec.NearestHoleIndex = -1;
		}

		/// <summary>
		/// Burdens and spacings of point i from its Delaunay neighbours, with direction the bearing
		/// (radians clockwise from north) the blast fires toward. Each neighbour falls in the front,
		/// back, left or right quarter around that direction; a burden is the neighbour's distance
		/// along the direction and a spacing its distance across it, the smallest of each quarter
		/// kept. A side with no neighbour gives -1. False when the point has no neighbours.
		/// </summary>
		public bool GetMarkOut2(int i, double direction, out double fBurden, out double bBurden, out double lSpace, out double rSpace,
			out double nearestDistance, out int nearestIndex)
		{
			fBurden = bBurden = lSpace = rSpace = nearestDistance = -1;
			nearestIndex = -1;
			if (i < 0 || i >= NumPoints)
				return false;
			List<int> neighbours = TrianglesOfPoint(i).SelectMany(t => new[] { Triangles[t].GetV(1), Triangles[t].GetV(2), Triangles[t].GetV(3) }).Where(v => v != i).Distinct().ToList();
			if (neighbours.Count == 0)
				return false;

			double fx = Math.Sin(direction), fy = Math.Cos(direction);   // forward
			double rx = fy, ry = -fx;                                        // to the right of forward
			T3DVector p = GetWorldPoint(i);
			foreach (int j in neighbours)
			{
				T3DVector q = GetWorldPoint(j);
				double dx = q.X - p.X, dy = q.Y - p.Y;
				double along = dx * fx + dy * fy, across = dx * rx + dy * ry;
				double dist = Math.Sqrt(dx * dx + dy * dy);
				if (nearestDistance < 0 || dist < nearestDistance)
				{
					nearestDistance = dist;
					nearestIndex = j;
				}
				if (Math.Abs(along) >= Math.Abs(across))
				{
					if (along > 0)
						fBurden = Smaller(fBurden, along);
					else
						bBurden = Smaller(bBurden, -along);
				}
				else if (across > 0)
					rSpace = Smaller(rSpace, across);
				else
					lSpace = Smaller(lSpace, -across);
			}
			return true;
		}

		private static double Smaller(double current, double value)
		{
			return current < 0 ? value : Math.Min(current, value);
		}
	}
}
