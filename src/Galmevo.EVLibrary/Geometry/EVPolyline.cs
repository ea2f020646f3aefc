// Galmevo.EVLibrary: a plain list-of-points polyline with measuring along its length, and the blast outline helper.
using System;
using System.Collections.Generic;
using System.Linq;
using Galmevo.EVLibrary.Clipper;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// An open or closed line through a list of points. Lengths and positions along it are
	/// measured in plan; Z is interpolated. A closed line includes its closing edge.
	/// </summary>
	public class EVPolyline
	{
		public List<T3DVector> CoordsList = new List<T3DVector>();
		public bool Closed;

		public EVPolyline() { }
		public EVPolyline(bool closed, IEnumerable<T3DVector> points)
		{
			Closed = closed;
			if (points != null) CoordsList.AddRange(points);
		}

		/// <summary>A closed or open line through copies of the points, each with Z set to z.</summary>
		public static EVPolyline UseAverageZ(bool closed, IEnumerable<T3DVector> points, double z)
		{
			return new EVPolyline(closed, points.Select(p => new T3DVector(p.X, p.Y, z)));
		}

		private IEnumerable<Tuple<T3DVector, T3DVector>> Segments()
		{
			for (int i = 1; i < CoordsList.Count; i++) yield return Tuple.Create(CoordsList[i - 1], CoordsList[i]);
			if (Closed && CoordsList.Count > 2) yield return Tuple.Create(CoordsList[CoordsList.Count - 1], CoordsList[0]);
		}

		public double LineLength()
		{
			return Segments().Sum(s => T3DVector.Distance2D(s.Item1, s.Item2));
		}

		/// <summary>
		/// The point dist along the line from its first point, and the plan direction of the
		/// segment it falls on (radians anticlockwise from +X). Null when dist is negative or past
		/// the end.
		/// </summary>
		public T3DVector FindPointAlong(double dist, out double angle)
		{
			angle = 0;
			if (dist < -1e-9 || CoordsList.Count == 0) return null;
			if (CoordsList.Count == 1) return dist <= 1e-9 ? new T3DVector(CoordsList[0]) : null;
			double pos = 0;
			Tuple<T3DVector, T3DVector> last = null;
			foreach (var s in Segments())
			{
				double len = T3DVector.Distance2D(s.Item1, s.Item2);
				last = s;
				if (len <= 0) continue;
				angle = Math.Atan2(s.Item2.Y - s.Item1.Y, s.Item2.X - s.Item1.X);
				if (dist <= pos + len)
					return T3DVector.FindIntermediate(s.Item1, s.Item2, (dist - pos) / len);
				pos += len;
			}
			// Rounding can leave dist a hair past the summed length.
			if (dist <= pos + 1e-9 && last != null) return new T3DVector(last.Item2);
			return null;
		}

		/// <summary>The point halfway along the line, with the direction there.</summary>
		public T3DVector MidPoint(out double angle)
		{
			return FindPointAlong(LineLength() / 2, out angle);
		}
	}

	/// <summary>
	/// Outline of a blast: the area within a given distance of its hole positions, with gaps
	/// narrower than a few times that distance filled in.
	/// </summary>
	public static class EVVoronoiArea
	{
		/// <summary>Distance used when there are no holes to size it from.</summary>
		public const double DEF_MIN_EXTENT = 3.0;

		/// <summary>
		/// Closed outlines around the points: they are grown by 2 × extent (joining neighbours
		/// closer than 4 × extent) and shrunk back by extent, leaving extent of margin around each
		/// point. Null when there are no points.
		/// </summary>
		public static List<List<T3DVector>> GetBlastBoundary(IEnumerable<T3DVector> points, double extent)
		{
			List<T3DVector> pts = points?.ToList();
			if (pts == null || pts.Count == 0) return null;
			if (extent <= 0) extent = DEF_MIN_EXTENT;
			List<List<T3DVector>> squares = pts.Select(v => new List<T3DVector> { v.Add(0.1, 0, 0), v.Add(0, 0.1, 0), v.Add(-0.1, 0, 0), v.Add(0, -0.1, 0) }).ToList();
			List<List<T3DVector>> grown = ClipperInterface.Offset(squares, true, 2 * extent, true);
			List<List<T3DVector>> res = ClipperInterface.Offset(grown, true, -extent, true);
			double z = pts.Average(p => p.Z);
			foreach (var poly in res) foreach (var p in poly) p.Z = z;
			return res;
		}
	}
}
