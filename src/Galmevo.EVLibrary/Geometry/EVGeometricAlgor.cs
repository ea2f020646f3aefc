// Galmevo.EVLibrary: plane and line geometry helpers (distances, closest approach, intersections, point in polygon).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galmevo.EVLibrary
{
	public static class EVGeometricAlgor
	{
		/// <summary>A point with the parameter Mu at which it lies along a line.</summary>
		public class T4DVector : T3DVector
		{
			public double Mu;
			public T4DVector(double x, double y, double z) : base(x, y, z) { }
		}

		public static double Distance2D(T3DVector a, T3DVector b) { return T3DVector.Distance2D(a, b); }
		public static double Distance3D(T3DVector a, T3DVector b) { return T3DVector.Distance3D(a, b); }

		/// <summary>Length of the polyline through the points, in 3D.</summary>
		public static double Get3DLength(IList<T3DVector> pts)
		{
			double len = 0;
			for (int i = 1; i < pts.Count; i++) len += Distance3D(pts[i - 1], pts[i]);
			return len;
		}

		/// <summary>Mean of the points (the origin for an empty list).</summary>
		public static T3DVector Centroid(IList<T3DVector> pts)
		{
			T3DVector c = new T3DVector();
			if (pts == null || pts.Count == 0) return c;
			foreach (T3DVector p in pts) c.AddVector(p);
			c.Scale(1.0 / pts.Count);
			return c;
		}

		/// <summary>
		/// Area centroid of the polygon in plan; Z is the mean vertex Z. A degenerate polygon
		/// (zero area) gives the vertex mean.
		/// </summary>
		public static T3DVector Get2DPolygonCentroid(IList<T3DVector> poly)
		{
			T3DVector mean = Centroid(poly);
			if (poly == null || poly.Count < 3) return mean;
			double a = 0, cx = 0, cy = 0;
			for (int i = 0; i < poly.Count; i++)
			{
				T3DVector p = poly[i], q = poly[(i + 1) % poly.Count];
				// Relative to the mean, for precision with large coordinates.
				double x0 = p.X - mean.X, y0 = p.Y - mean.Y, x1 = q.X - mean.X, y1 = q.Y - mean.Y;
				double cr = x0 * y1 - x1 * y0;
				a += cr;
				cx += (x0 + x1) * cr;
				cy += (y0 + y1) * cr;
			}
			if (Math.Abs(a) < 1e-12) return mean;
			return new T3DVector(mean.X + cx / (3 * a), mean.Y + cy / (3 * a), mean.Z);
		}

		/// <summary>
		/// True when pt lies inside the closed polygon in plan (even-odd rule), or within tol of
		/// its outline.
		/// </summary>
		public static bool Is2DPtInside(IList<T3DVector> poly, T3DVector pt, double tol = 0)
		{
			if (poly == null || poly.Count < 3 || pt == null) return false;
			bool inside = false;
			int n = poly.Count;
			for (int i = 0, j = n - 1; i < n; j = i++)
			{
				T3DVector a = poly[i], b = poly[j];
				if (tol > 0 && DistancePointToSegment2D(pt, a, b) <= tol) return true;
				if ((a.Y > pt.Y) != (b.Y > pt.Y) &&
					pt.X < (b.X - a.X) * (pt.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}

		internal static double DistancePointToSegment2D(T3DVector p, T3DVector a, T3DVector b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
			double t = l2 > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2)) : 0;
			double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
			return Math.Sqrt(ex * ex + ey * ey);
		}

		/// <summary>Plan distance from p to the infinite line through a and b (to a when a = b).</summary>
		public static double DistancePointToLine(T3DVector p, T3DVector a, T3DVector b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y, l = Math.Sqrt(dx * dx + dy * dy);
			if (l == 0) return Distance2D(p, a);
			return Math.Abs(dx * (p.Y - a.Y) - dy * (p.X - a.X)) / l;
		}

		/// <summary>
		/// Plan intersection of the infinite lines p1-p2 and p3-p4. mu is the fraction along p1→p2
		/// where they meet. False for parallel or degenerate lines.
		/// </summary>
		public static bool FullLineIntercept(T3DVector p1, T3DVector p2, T3DVector p3, T3DVector p4, out double mu)
		{
			mu = 0;
			double denom = (p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y);
			if (Math.Abs(denom) < 1e-12) return false;
			mu = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / denom;
			return true;
		}

		/// <summary>
		/// Closest point to p on the segment a-b, in 3D. The point goes into result and t is its
		/// fraction from a (0..1). Returns the distance.
		/// </summary>
		public static double FindClosestApproachSegment(T3DVector p, T3DVector a, T3DVector b, T3DVector result, out double t)
		{
			T3DVector d = b.Sub(a);
			double l2 = d.DotProduct(d);
			t = l2 > 0 ? Math.Max(0, Math.Min(1, p.Sub(a).DotProduct(d) / l2)) : 0;
			T3DVector c = T3DVector.FindIntermediateFull(a, b, t);
			if (result != null) result.AssignData(c);
			return Distance3D(p, c);
		}

		/// <summary>
		/// As FindClosestApproachSegment, with depth the 3D distance from a to the closest point.
		/// </summary>
		public static double FindClosestApproach3D(T3DVector p, T3DVector a, T3DVector b, T3DVector result, out double depth)
		{
			double t;
			double dist = FindClosestApproachSegment(p, a, b, result, out t);
			depth = t * Distance3D(a, b);
			return dist;
		}

		/// <summary>
		/// Least-squares plane z = a + b·x + c·y through the points. Fewer than three points, or
		/// points on a line, give a flat plane at their mean Z.
		/// </summary>
		public static void CalcLeastSquaresPlane(IList<T3DVector> pts, out double a, out double b, out double c)
		{
			T3DVector m = Centroid(pts);
			a = m.Z; b = 0; c = 0;
			if (pts == null || pts.Count < 3) return;
			double sxx = 0, sxy = 0, syy = 0, sxz = 0, syz = 0;
			foreach (T3DVector p in pts)
			{
				double x = p.X - m.X, y = p.Y - m.Y, z = p.Z - m.Z;
				sxx += x * x; sxy += x * y; syy += y * y; sxz += x * z; syz += y * z;
			}
			double det = sxx * syy - sxy * sxy;
			if (Math.Abs(det) < 1e-12 * Math.Max(1, sxx * syy)) return;
			b = (sxz * syy - syz * sxy) / det;
			c = (syz * sxx - sxz * sxy) / det;
			a = m.Z - b * m.X - c * m.Y;
		}

		/// <summary>
		/// Removes self-crossing loops from a polyline in plan: where a later segment crosses an
		/// earlier one, the points between are dropped and the crossing point joins the two parts.
		/// </summary>
		public static List<T3DVector> RemoveLoops(T3DVector[] pts)
		{
			List<T3DVector> res = pts.Select(p => new T3DVector(p)).ToList();
			bool changed = true;
			while (changed)
			{
				changed = false;
				for (int i = 0; i + 1 < res.Count && !changed; i++)
				{
					for (int j = res.Count - 2; j > i + 1 && !changed; j--)
					{
						double mu, mu2;
						if (SegmentIntercept(res[i], res[i + 1], res[j], res[j + 1], out mu, out mu2))
						{
							T3DVector x = T3DVector.FindIntermediateFull(res[i], res[i + 1], mu);
							res.RemoveRange(i + 1, j - i);
							res.Insert(i + 1, x);
							changed = true;
						}
					}
				}
			}
			return res;
		}

		/// <summary>Plan intersection of segments p1-p2 and p3-p4, with the fractions along each.</summary>
		internal static bool SegmentIntercept(T3DVector p1, T3DVector p2, T3DVector p3, T3DVector p4, out double mu1, out double mu2)
		{
			mu1 = mu2 = 0;
			double denom = (p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y);
			if (Math.Abs(denom) < 1e-12) return false;
			mu1 = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / denom;
			mu2 = ((p2.X - p1.X) * (p1.Y - p3.Y) - (p2.Y - p1.Y) * (p1.X - p3.X)) / denom;
			return mu1 >= 0 && mu1 <= 1 && mu2 >= 0 && mu2 <= 1;
		}
	}

	public static class EVVectorLib
	{
		/// <summary>Wraps an angle (radians) into [0, 2π).</summary>
		public static double LimitAngleRange2PI(double angle)
		{
			double r = angle % (2 * Math.PI);
			return r < 0 ? r + 2 * Math.PI : r;
		}
	}

	public static class FastMath
	{
		public const double _90_DEG = Math.PI / 2;
		public const double _270_DEG = 3 * Math.PI / 2;
	}

	/// <summary>
	/// Distance from a hole line to one surface vertex, with the hole's burden limits the caller
	/// fills in for colouring.
	/// </summary>
	public class DistanceLineToVertexResultVal
	{
		public int VertexIndex;
		/// <summary>Perpendicular distance from the vertex to the hole line.</summary>
		public double PerpDist;
		public double MinBurden;
		public double NomBurden;
		public double MaxBurden;
	}
}
