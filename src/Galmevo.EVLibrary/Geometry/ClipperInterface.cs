// Galmevo.EVLibrary: polygon offset, union and clipping handed on to the Clipper2 library.
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Galmevo.EVLibrary.Clipper
{
	/// <summary>
	/// Plan (X/Y) polygon operations. Results come back as new point lists with Z = 0 unless
	/// stated; callers set elevations themselves.
	/// </summary>
	public static class ClipperInterface
	{
		private const int PRECISION = 4;

		private static PathD ToPath(IEnumerable<T3DVector> pts) { return new PathD(pts.Select(p => new PointD(p.X, p.Y))); }
		private static PathsD ToPaths(IEnumerable<IEnumerable<T3DVector>> polys) { return new PathsD(polys.Select(ToPath)); }
		private static List<List<T3DVector>> FromPaths(PathsD paths)
		{
			return paths.Where(p => p.Count > 0).Select(p => p.Select(q => new T3DVector(q.x, q.y, 0)).ToList()).ToList();
		}

		/// <summary>
		/// Grows (positive delta) or shrinks the outline by delta. Closed shapes are offset as
		/// polygons, open ones as a band around the line. roundJoins rounds the corners, otherwise
		/// they are mitred.
		/// </summary>
		public static List<List<T3DVector>> Offset(List<T3DVector> poly, bool closed, double delta, bool roundJoins)
		{
			return Offset(new List<List<T3DVector>> { poly }, closed, delta, roundJoins);
		}
		public static List<List<T3DVector>> Offset(List<List<T3DVector>> polys, bool closed, double delta, bool roundJoins)
		{
			PathsD res = Clipper2Lib.Clipper.InflatePaths(ToPaths(polys), delta, roundJoins ? JoinType.Round : JoinType.Miter,
				closed ? EndType.Polygon : (roundJoins ? EndType.Round : EndType.Square), 2.0, PRECISION);
			return FromPaths(res);
		}

		/// <summary>Union of the closed polylines in plan.</summary>
		public static List<List<T3DVector>> UnionMany(IEnumerable<EVPolyline> polys)
		{
			PathsD res = Clipper2Lib.Clipper.Union(ToPaths(polys.Select(p => p.CoordsList)), new PathsD(), FillRule.NonZero, PRECISION);
			return FromPaths(res);
		}

		/// <summary>
		/// The parts of the line (or polygon outline, when lineIsClosed) inside the polygon, or
		/// outside it when outside is true. Each part is an open run of points; Z is interpolated
		/// along the line.
		/// </summary>
		public static List<List<T3DVector>> IntersectPolygonPolyline(List<T3DVector> polygon, List<T3DVector> line, bool lineIsClosed, bool outside)
		{
			List<T3DVector> subject = new List<T3DVector>(line);
			if (lineIsClosed && line.Count > 2) subject.Add(line[0]);
			ClipperD c = new ClipperD(PRECISION);
			c.AddOpenSubject(new PathsD { ToPath(subject) });
			c.AddClip(new PathsD { ToPath(polygon) });
			PathsD closedRes = new PathsD(), openRes = new PathsD();
			c.Execute(outside ? ClipType.Difference : ClipType.Intersection, FillRule.NonZero, closedRes, openRes);
			List<List<T3DVector>> res = FromPaths(openRes);
			foreach (var part in res) foreach (var p in part) p.Z = ZAlong(subject, p);
			return res;
		}

		// Z of the nearest point on the line to p (in plan).
		private static double ZAlong(List<T3DVector> line, T3DVector p)
		{
			double best = double.MaxValue, z = line.Count > 0 ? line[0].Z : 0;
			T3DVector c = new T3DVector();
			for (int i = 1; i < line.Count; i++)
			{
				T3DVector a = new T3DVector(line[i - 1].X, line[i - 1].Y, 0), b = new T3DVector(line[i].X, line[i].Y, 0);
				double t;
				double d = EVGeometricAlgor.FindClosestApproachSegment(new T3DVector(p.X, p.Y, 0), a, b, c, out t);
				if (d < best) { best = d; z = line[i - 1].Z + t * (line[i].Z - line[i - 1].Z); }
			}
			return z;
		}
	}
}
