// Galmevo.EVLibrary: triangulated surfaces (TIN) and their calculations: elevations, intercepts, contours, Voronoi cells, hulls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// A triangulated surface: elevations are interpolated linearly on the Delaunay triangles of
	/// its points. Hidden triangles stay in the triangulation but give no elevation.
	/// </summary>
	public class EVDelaunay : BaseDelaunay
	{
		/// <summary>Largest height change (m) a point may add to its neighbours' plane and still be removed as redundant.</summary>
		private const double FLAT_TOLERANCE = 0.05;

		private List<ContourLevel> _DefaultContours = new List<ContourLevel>();
		private List<BaseTriangle> _ContoursFor;

		protected EVDelaunay() { }

		/// <summary>
		/// Triangulates copies of the points. removeDuplicates merges points closer than a
		/// millimetre in plan; otherwise only coincident points are merged.
		/// </summary>
		public EVDelaunay(List<T3DVector> points, bool removeDuplicates)
		{
			SetPoints(points.Select(CopyIn), removeDuplicates ? 0.001 : 1e-9);
		}

		/// <summary>
		/// Triangulates the points together with points every breakLineSpacing along the break
		/// lines (points closer than tolerance in plan are merged), then hides the triangles whose
		/// centre falls inside any of the hole polygons.
		/// </summary>
		public EVDelaunay(List<T3DVector> points, List<PolylineClass> holes, List<PolylineClass> breakLines, double breakLineSpacing, double tolerance)
		{
			List<Tagged3DVector> pts = points.Select(CopyIn).ToList();
			if (breakLines != null)
				foreach (PolylineClass line in breakLines)
				{
					EVPolyline pl = new EVPolyline(false, line.CoordsList);
					double len = pl.LineLength(), a;
					for (double d = 0; breakLineSpacing > 0 && d <= len; d += breakLineSpacing)
					{
						T3DVector p = pl.FindPointAlong(d, out a);
						if (p != null) pts.Add(new Tagged3DVector(p, DelPointID.CONSTRAINT));
					}
					pts.AddRange(line.CoordsList.Select(p => new Tagged3DVector(p, DelPointID.CONSTRAINT)));
				}
			SetPoints(pts, tolerance);
			if (holes != null && holes.Count > 0)
				foreach (int t in Enumerable.Range(0, _Tris.Count))
				{
					T3DVector c = TriCentre(t);
					if (holes.Any(h => EVGeometricAlgor.Is2DPtInside(h.CoordsList, c))) _Tris[t].SetVisible(false);
				}
		}

		/// <summary>
		/// Triangulates the items' positions, each point carrying its item as payload, together
		/// with the vertices of the constraint lines. Points closer than tolerance are merged.
		/// </summary>
		public EVDelaunay(IEnumerable<ICoordinate> items, List<EVPolyline> constraints, double tolerance)
		{
			List<Tagged3DVector> pts = items.Select(i => (Tagged3DVector)new Tagged3DVectorPayload(i.Coords, i)).ToList();
			if (constraints != null)
				foreach (EVPolyline c in constraints)
					pts.AddRange(c.CoordsList.Select(p => new Tagged3DVector(p, DelPointID.CONSTRAINT)));
			SetPoints(pts, tolerance);
		}

		/// <summary>Stores the points (in the triangulation's frame) and which triangles are hidden; the triangles are rebuilt on reading.</summary>
		public virtual void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wr = (XmlExtendedWriter)writer;
			wr.WriteList("Points", _Pts.Select(p => new Tagged3DVector(p, p.FieldID)).ToList());
			wr.WriteList("Hidden", Enumerable.Range(0, _Tris.Count).Where(t => !_Tris[t].IsVisible()).ToList());
		}

		public virtual void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rd = (XmlExtendedReader)reader;
			List<Tagged3DVector> pts = new List<Tagged3DVector>();
			rd.ReadList("Points", pts);
			_Pts = pts;
			Triangulate();
			List<int> hidden = new List<int>();
			rd.ReadList("Hidden", hidden);
			foreach (int t in hidden)
				if (t >= 0 && t < _Tris.Count) _Tris[t].SetVisible(false);
		}

		protected Tagged3DVector CopyIn(T3DVector p)
		{
			Tagged3DVector t = p as Tagged3DVector;
			return t != null ? ClonePt(t) : new Tagged3DVector(p);
		}

		// World-frame centre of triangle t.
		private T3DVector TriCentre(int t)
		{
			BaseTriangle tr = _Tris[t];
			return EVGeometricAlgor.Centroid(new[] { GetWorldPoint(tr._V[0]), GetWorldPoint(tr._V[1]), GetWorldPoint(tr._V[2]) });
		}

		#region Elevation

		/// <summary>Sets pt's elevation from the visible triangle under it. False when off the surface. index is a triangle to try first and returns the one used.</summary>
		public bool CalcElevation(T3DVector pt, ref int index)
		{
			T3DVector l = ToLocal(pt);
			double z;
			int t = LocateLocal(l.X, l.Y, index, out z);
			if (t < 0) return false;
			index = t;
			l.Z = z;
			pt.AssignData(ToWorld(l));
			return true;
		}

		/// <summary>
		/// Sets pt's elevation from the surface points within radius (in plan): their mean for
		/// order 0, their least-squares plane otherwise. Returns 0 when set, 1 when fewer than three
		/// points are in range; throws EDelaunay when the points fix no plane.
		/// </summary>
		public int FitLocalElevationWorld(T3DVector pt, double radius, int order)
		{
			T3DVector l = ToLocal(pt);
			List<T3DVector> near = new List<T3DVector>();
			HashSet<int> seen = new HashSet<int>();
			foreach (int t in TrianglesNear(l.X - radius, l.Y - radius, l.X + radius, l.Y + radius))
				foreach (int v in _Tris[t]._V)
					if (seen.Add(v) && T3DVector.Distance2D(_Pts[v], l) <= radius) near.Add(_Pts[v]);
			if (near.Count < 3) return 1;
			if (order <= 0) l.Z = near.Average(p => p.Z);
			else l.Z = FitPlaneZ(near, l.X, l.Y);
			pt.AssignData(ToWorld(l));
			return 0;
		}

		private static double FitPlaneZ(List<T3DVector> pts, double x, double y)
		{
			T3DVector m = EVGeometricAlgor.Centroid(pts);
			double sxx = 0, sxy = 0, syy = 0;
			foreach (T3DVector p in pts)
			{
				double dx = p.X - m.X, dy = p.Y - m.Y;
				sxx += dx * dx; sxy += dx * dy; syy += dy * dy;
			}
			if (sxx * syy - sxy * sxy <= 1e-9 * Math.Max(1e-12, sxx * syy))
				throw new EDelaunay("The points near the location are in line, so they fix no plane.");
			double a, b, c;
			EVGeometricAlgor.CalcLeastSquaresPlane(pts, out a, out b, out c);
			return a + b * x + c * y;
		}

		#endregion

		#region Neighbours and Voronoi cells

		/// <summary>The points sharing a triangle with point i (each once). False when i is in no triangle.</summary>
		public bool GetTriangleListX(int i, out List<T3DVector> points)
		{
			points = new List<T3DVector>();
			HashSet<int> seen = new HashSet<int> { i };
			foreach (int t in TrianglesOfPoint(i))
				foreach (int v in _Tris[t]._V)
					if (seen.Add(v)) points.Add(_Pts[v]);
			return points.Count > 0;
		}

		// The cell's corners (local frame, ordered round the point); issue when the cell is open
		// because the point lies on the outline of the triangulation.
		private List<T3DVector> VoronoiCell(int i, out bool issue)
		{
			List<int> tris = TrianglesOfPoint(i);
			issue = tris.Count == 0;
			foreach (int t in tris)
			{
				DelTriangle tr = Tri(t);
				for (int k = 0; k < 3; k++)
					if ((tr._V[k] == i || tr._V[(k + 1) % 3] == i) && tr._E[k] < 0) issue = true;
			}
			T3DVector p = _Pts[i];
			return tris.Select(Circumcentre).OrderBy(c => Math.Atan2(c.Y - p.Y, c.X - p.X))
				.Select(c => new T3DVector(c.X, c.Y, p.Z)).ToList();
		}

		/// <summary>Plan area of point i's Voronoi cell; 0 with issue set when the cell is open (point on the outline).</summary>
		public double VoronoiArea(int i, out bool issue)
		{
			List<T3DVector> cell = VoronoiCell(i, out issue);
			if (issue) return 0;
			double a = 0;
			for (int k = 0; k < cell.Count; k++)
			{
				T3DVector p = cell[k], q = cell[(k + 1) % cell.Count];
				a += p.X * q.Y - q.X * p.Y;
			}
			return Math.Abs(a) / 2;
		}

		/// <summary>Corners of point i's Voronoi cell in world coordinates, at the point's elevation.</summary>
		public List<T3DVector> GetVoronoiPolygon(int i)
		{
			bool issue;
			return VoronoiCell(i, out issue).Select(ToWorld).ToList();
		}

		#endregion

		#region Point statistics

		private IEnumerable<Tuple<int, int, double>> EdgeLengths()
		{
			return Edges(false).Select(e => Tuple.Create(e.Item1, e.Item2, T3DVector.Distance3D(_Pts[e.Item1], _Pts[e.Item2])));
		}

		/// <summary>Longest triangle edge, with its midpoint (world) in pt; 0 when there are no triangles.</summary>
		public double MaxDistanceBetweenPoints(out T3DVector pt)
		{
			pt = new T3DVector();
			Tuple<int, int, double> best = null;
			foreach (var e in EdgeLengths()) if (best == null || e.Item3 > best.Item3) best = e;
			if (best == null) return 0;
			pt = T3DVector.FindIntermediate(GetWorldPoint(best.Item1), GetWorldPoint(best.Item2), 0.5);
			return best.Item3;
		}

		/// <summary>Shortest triangle edge; 0 when there are no triangles.</summary>
		public double MinDistanceBetweenPoints()
		{
			double min = double.MaxValue;
			foreach (var e in EdgeLengths()) min = Math.Min(min, e.Item3);
			return min == double.MaxValue ? 0 : min;
		}

		private double TriArea(int t)
		{
			BaseTriangle tr = _Tris[t];
			T3DVector a = _Pts[tr._V[0]], b = _Pts[tr._V[1]], c = _Pts[tr._V[2]];
			return Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y)) / 2;
		}

		/// <summary>Points per unit area of the triangulated region; 0 when it has no area.</summary>
		public double PointDensity()
		{
			double area = Enumerable.Range(0, _Tris.Count).Where(t => _Tris[t].IsValid()).Sum(t => TriArea(t));
			return area > 0 ? NumPoints / area : 0;
		}

		/// <summary>Copies of the surface points in the triangulation's frame.</summary>
		public List<T3DVector> DataPoints()
		{
			return _Pts.Select(p => new T3DVector(p)).ToList();
		}

		#endregion

		#region Outlines and clipping

		// Outline loops (point indices, in order) of the kept triangles.
		private List<List<int>> OutlineLoops(Func<int, bool> keep)
		{
			Dictionary<int, List<int>> next = new Dictionary<int, List<int>>();
			for (int t = 0; t < _Tris.Count; t++)
			{
				if (!keep(t)) continue;
				DelTriangle tr = Tri(t);
				for (int k = 0; k < 3; k++)
				{
					int nb = tr._E[k];
					if (nb < 0 || !keep(nb))
					{
						List<int> l;
						if (!next.TryGetValue(tr._V[k], out l)) next[tr._V[k]] = l = new List<int>();
						l.Add(tr._V[(k + 1) % 3]);
					}
				}
			}
			List<List<int>> loops = new List<List<int>>();
			while (next.Count > 0)
			{
				int start = next.Keys.First(), cur = start;
				List<int> loop = new List<int>();
				while (next.ContainsKey(cur))
				{
					loop.Add(cur);
					List<int> l = next[cur];
					int nx = l[l.Count - 1];
					l.RemoveAt(l.Count - 1);
					if (l.Count == 0) next.Remove(cur);
					cur = nx;
					if (cur == start) break;
				}
				loops.Add(loop);
			}
			return loops;
		}

		private bool Shown(int t) { return _Tris[t].IsValid() && _Tris[t].IsVisible(); }

		/// <summary>The outline of the visible triangles (the longest loop), in world coordinates.</summary>
		public List<T3DVector> GetBoundaryPoints()
		{
			List<int> loop = OutlineLoops(Shown).OrderByDescending(l => l.Count).FirstOrDefault() ?? new List<int>();
			return loop.Select(GetWorldPoint).ToList();
		}

		/// <summary>
		/// Outline of the points, hugging them: outer triangles are peeled off while their outside
		/// edge is longer than maxEdgeLength (3 × the median edge when not positive). Null when the
		/// points give no triangle.
		/// </summary>
		public static List<T3DVector> GetConcaveHull_LongestEdge(IEnumerable<T3DVector> points, double maxEdgeLength)
		{
			EVDelaunay d = new EVDelaunay(points.ToList(), true);
			if (d._Tris.Count == 0) return null;
			if (maxEdgeLength <= 0)
			{
				List<double> lens = d.Edges(false).Select(e => T3DVector.Distance2D(d._Pts[e.Item1], d._Pts[e.Item2])).OrderBy(x => x).ToList();
				maxEdgeLength = 3 * lens[lens.Count / 2];
			}
			bool[] removed = new bool[d._Tris.Count];
			bool[] onOutline = new bool[d._Pts.Count];
			Func<int, int, bool> outside = (t, k) => { int nb = d.Tri(t)._E[k]; return nb < 0 || removed[nb]; };
			for (int t = 0; t < d._Tris.Count; t++)
				for (int k = 0; k < 3; k++)
					if (outside(t, k)) { onOutline[d._Tris[t]._V[k]] = true; onOutline[d._Tris[t]._V[(k + 1) % 3]] = true; }
			int left = d._Tris.Count;
			bool changed = true;
			while (changed && left > 1)
			{
				changed = false;
				var cands = new List<Tuple<int, int, double>>();
				for (int t = 0; t < d._Tris.Count; t++)
					if (!removed[t])
						for (int k = 0; k < 3; k++)
							if (outside(t, k))
							{
								double len = T3DVector.Distance2D(d._Pts[d._Tris[t]._V[k]], d._Pts[d._Tris[t]._V[(k + 1) % 3]]);
								if (len > maxEdgeLength) cands.Add(Tuple.Create(t, k, len));
							}
				foreach (var c in cands.OrderByDescending(c => c.Item3))
				{
					int t = c.Item1, k = c.Item2;
					if (removed[t] || !outside(t, k) || left <= 1) continue;
					// Peeling is allowed only when the opposite corner is still inside, so the
					// outline stays one simple loop.
					int opp = d._Tris[t]._V[(k + 2) % 3];
					int outsideEdges = Enumerable.Range(0, 3).Count(kk => outside(t, kk));
					if (onOutline[opp] || outsideEdges != 1) continue;
					removed[t] = true;
					onOutline[opp] = true;
					left--;
					changed = true;
				}
			}
			List<int> loop = d.OutlineLoops(t => !removed[t]).OrderByDescending(l => l.Count).First();
			return loop.Select(d.GetWorldPoint).ToList();
		}

		/// <summary>Hides the triangles whose centre lies outside the polygon.</summary>
		public void HideTriangles(List<T3DVector> polygon)
		{
			for (int t = 0; t < _Tris.Count; t++)
				_Tris[t].SetVisible(EVGeometricAlgor.Is2DPtInside(polygon, TriCentre(t)));
			_ContoursFor = null;
		}

		/// <summary>
		/// The line draped on the surface (world): its vertices and every crossing with a triangle
		/// edge, where they lie on the surface, in order along the line. No point is made off the
		/// surface.
		/// </summary>
		public void CreatePolySegment(List<T3DVector> line, out List<T3DVector> points, bool closed)
		{
			points = new List<T3DVector>();
			List<T3DVector> l = line.Select(ToLocal).ToList();
			int nSeg = closed ? l.Count : l.Count - 1;
			for (int s = 0; s < nSeg; s++)
			{
				T3DVector a = l[s], b = l[(s + 1) % l.Count];
				List<double> ts = new List<double> { 0 };
				if (!closed && s == nSeg - 1) ts.Add(1);
				foreach (int t in TrianglesNear(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)))
					for (int k = 0; k < 3; k++)
					{
						double mu, mu2;
						if (EVGeometricAlgor.SegmentIntercept(a, b, _Pts[_Tris[t]._V[k]], _Pts[_Tris[t]._V[(k + 1) % 3]], out mu, out mu2)) ts.Add(mu);
					}
				double lastT = -1;
				int hint = -1;
				foreach (double t in ts.OrderBy(x => x))
				{
					if (t - lastT < 1e-9) continue;
					lastT = t;
					T3DVector p = T3DVector.FindIntermediateFull(a, b, t);
					double z;
					hint = LocateLocal(p.X, p.Y, hint, out z);
					if (hint < 0) continue;
					p.Z = z;
					points.Add(ToWorld(p));
				}
			}
		}

		/// <summary>
		/// Points of the surface within the polygon: the surface points inside it, and the polygon
		/// outline draped on the surface. Nothing is made where there is no surface.
		/// </summary>
		public List<T3DVector> ClipToPolygon_NoExtrapolate(List<T3DVector> polygon)
		{
			List<T3DVector> res = WorldPoints().Where(p => EVGeometricAlgor.Is2DPtInside(polygon, p, EVDelStruct.ISPOINTINSIDE_TOLERANCE)).ToList();
			List<T3DVector> outline;
			CreatePolySegment(polygon, out outline, true);
			res.AddRange(outline);
			return res;
		}

		/// <summary>
		/// New points (in the triangulation's frame) that carry the surface out to the polygon:
		/// points along its outline, about one mean edge length apart, that are off the surface,
		/// each at the height of the plane through its nearest surface points.
		/// </summary>
		public List<T3DVector> GrowToPolygon(EVPolyline polygon)
		{
			List<T3DVector> res = new List<T3DVector>();
			if (_Pts.Count < 3 || polygon.CoordsList.Count < 3) return res;
			List<double> lens = Edges(false).Select(e => T3DVector.Distance2D(_Pts[e.Item1], _Pts[e.Item2])).ToList();
			EVPolyline local = new EVPolyline(true, polygon.CoordsList.Select(ToLocal));
			double len = local.LineLength();
			double step = lens.Count > 0 ? Math.Max(lens.Average(), len / 2000) : len / 100;
			List<T3DVector> samples = new List<T3DVector>(local.CoordsList.Select(p => new T3DVector(p)));
			double a;
			for (double d = step; d < len; d += step) samples.Add(local.FindPointAlong(d, out a));
			foreach (T3DVector p in samples)
			{
				double z;
				if (p == null || LocateLocal(p.X, p.Y, -1, out z) >= 0) continue;
				List<T3DVector> near = _Pts.OrderBy(q => T3DVector.Distance2D(p, q)).Take(8).Cast<T3DVector>().ToList();
				try { p.Z = FitPlaneZ(near, p.X, p.Y); }
				catch (EDelaunay) { p.Z = near[0].Z; }
				res.Add(p);
			}
			return res;
		}

		/// <summary>
		/// A thinned copy: the outline points plus, in each spacing × spacing cell, the point
		/// nearest the cell centre. Null when fewer than three points remain.
		/// </summary>
		public EVDelaunay Decimate(double spacing)
		{
			if (spacing <= 0) return Clone() as EVDelaunay;
			HashSet<int> keep = new HashSet<int>(OutlineLoops(t => _Tris[t].IsValid()).SelectMany(l => l));
			Dictionary<Tuple<long, long>, int> best = new Dictionary<Tuple<long, long>, int>();
			for (int i = 0; i < _Pts.Count; i++)
			{
				T3DVector p = _Pts[i];
				var cell = Tuple.Create((long)Math.Floor(p.X / spacing), (long)Math.Floor(p.Y / spacing));
				Func<int, double> dc = j => Math.Pow(_Pts[j].X - (cell.Item1 + 0.5) * spacing, 2) + Math.Pow(_Pts[j].Y - (cell.Item2 + 0.5) * spacing, 2);
				int cur;
				if (!best.TryGetValue(cell, out cur) || dc(i) < dc(cur)) best[cell] = i;
			}
			keep.UnionWith(best.Values);
			if (keep.Count < 3) return null;
			EVDelaunay d = new EVDelaunay(keep.OrderBy(i => i).Select(GetWorldPoint).ToList(), true);
			return d._Tris.Count > 0 ? d : null;
		}

		/// <summary>
		/// Tidies the triangulation within the bounds (everywhere when none are given): removes
		/// points that add less than 5 cm to the plane of their neighbours (no two neighbours in one
		/// pass, never outline points), then splits triangle edges longer than twice the median
		/// edge at their midpoints. Hidden triangles are shown again.
		/// </summary>
		public void ImproveSurfaceGeometry(List<EVPolyline> bounds, out int numDeleted, out int numInserted)
		{
			numDeleted = numInserted = 0;
			if (_Tris.Count == 0) return;
			Func<int, bool> inside = i => bounds == null || bounds.Count == 0 ||
				bounds.Any(b => EVGeometricAlgor.Is2DPtInside(b.CoordsList, GetWorldPoint(i)));
			HashSet<int> outline = new HashSet<int>(OutlineLoops(t => _Tris[t].IsValid()).SelectMany(l => l));
			bool[] locked = new bool[_Pts.Count], delete = new bool[_Pts.Count];
			for (int i = 0; i < _Pts.Count; i++)
			{
				List<T3DVector> nbrs;
				if (locked[i] || outline.Contains(i) || !inside(i) || !GetTriangleListX(i, out nbrs) || nbrs.Count < 3) continue;
				double z;
				try { z = FitPlaneZ(nbrs, _Pts[i].X, _Pts[i].Y); }
				catch (EDelaunay) { continue; }
				if (Math.Abs(z - _Pts[i].Z) >= FLAT_TOLERANCE) continue;
				delete[i] = true;
				numDeleted++;
				foreach (int t in TrianglesOfPoint(i)) foreach (int v in _Tris[t]._V) locked[v] = true;
			}
			SetPoints(_Pts.Where((p, i) => !delete[i]).ToList(), 1e-9);

			List<double> lens = Edges(false).Select(e => T3DVector.Distance2D(_Pts[e.Item1], _Pts[e.Item2])).OrderBy(x => x).ToList();
			if (lens.Count == 0) return;
			double limit = 2 * lens[lens.Count / 2];
			List<Tagged3DVector> added = new List<Tagged3DVector>();
			foreach (var e in Edges(false).ToList())
			{
				T3DVector a = _Pts[e.Item1], b = _Pts[e.Item2];
				if (T3DVector.Distance2D(a, b) <= limit) continue;
				Tagged3DVector m = new Tagged3DVector(T3DVector.FindIntermediate(a, b, 0.5));
				if (bounds != null && bounds.Count > 0 && !bounds.Any(bd => EVGeometricAlgor.Is2DPtInside(bd.CoordsList, ToWorld(m)))) continue;
				added.Add(m);
			}
			numInserted = added.Count;
			if (added.Count > 0) SetPoints(_Pts.Concat(added).ToList(), 1e-9);
		}

		#endregion

		#region Intercepts

		/// <summary>
		/// Where the line meets the visible surface: the hit nearest the line's start, along the
		/// whole line, or only between its ends when segmentOnly. Returns 0 with the world point in
		/// result and the triangle in index, or -1 (result null) when it misses.
		/// </summary>
		public int FindLineIntercept(PolarVector line, bool segmentOnly, out T3DVector result, ref int index)
		{
			result = null;
			T3DVector s = ToLocal(line.StartPt), e = ToLocal(line.EndPt), d = e.Sub(s);
			if (d.Magnitude() == 0 || _Tris.Count == 0) return -1;
			T3DRectPrism ext = LocalExtents();
			// The plan stretch of line to search: its ends, or where it crosses the surface's box.
			double t0 = 0, t1 = 1;
			if (!segmentOnly)
			{
				t0 = double.MinValue; t1 = double.MaxValue;
				if (!Slab(s.X, d.X, ext.MinX, ext.MaxX, ref t0, ref t1) || !Slab(s.Y, d.Y, ext.MinY, ext.MaxY, ref t0, ref t1)) return -1;
				if (t0 == double.MinValue) { t0 = 0; t1 = 0; }
			}
			T3DVector a = T3DVector.FindIntermediateFull(s, e, t0), b = T3DVector.FindIntermediateFull(s, e, t1);
			double planLen = T3DVector.Distance2D(a, b), cell = Math.Max(ext.XExtent, ext.YExtent) / Math.Max(1, Math.Sqrt(_Tris.Count / 2.0));
			int steps = Math.Max(1, (int)Math.Ceiling(planLen / Math.Max(cell, 1e-9)));
			// The stretch is searched in pieces, nearest the start first, stopping once no
			// nearer hit can follow.
			double bestT = double.MaxValue;
			int bestTri = -1;
			HashSet<int> done = new HashSet<int>();
			foreach (int i in Enumerable.Range(0, steps).OrderBy(i => PieceNear(t0 + (t1 - t0) * i / steps, t0 + (t1 - t0) * (i + 1) / steps)))
			{
				double ta = t0 + (t1 - t0) * i / steps, tb = t0 + (t1 - t0) * (i + 1) / steps;
				if (bestTri >= 0 && PieceNear(ta, tb) > Math.Abs(bestT)) break;
				T3DVector p = T3DVector.FindIntermediateFull(s, e, ta), q = T3DVector.FindIntermediateFull(s, e, tb);
				foreach (int t in TrianglesNear(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y)))
				{
					if (!done.Add(t) || !Shown(t)) continue;
					double tt;
					if (!RayTriangle(s, d, t, out tt) || (segmentOnly && (tt < -1e-9 || tt > 1 + 1e-9))) continue;
					if (Math.Abs(tt) < Math.Abs(bestT)) { bestT = tt; bestTri = t; }
				}
			}
			if (bestTri < 0) return -1;
			index = bestTri;
			result = ToWorld(T3DVector.FindIntermediateFull(s, e, bestT));
			return 0;
		}

		// Smallest |t| over the piece ta..tb of a line.
		private static double PieceNear(double ta, double tb)
		{
			return ta <= 0 && tb >= 0 ? 0 : Math.Min(Math.Abs(ta), Math.Abs(tb));
		}

		private static bool Slab(double s, double d, double min, double max, ref double t0, ref double t1)
		{
			if (Math.Abs(d) < 1e-12) return s >= min - 1e-9 && s <= max + 1e-9;
			double a = (min - s) / d, b = (max - s) / d;
			t0 = Math.Max(t0, Math.Min(a, b));
			t1 = Math.Min(t1, Math.Max(a, b));
			return t0 <= t1;
		}

		// Möller-Trumbore: parameter t along s + t·d where it meets triangle tri (local frame).
		private bool RayTriangle(T3DVector s, T3DVector d, int tri, out double t)
		{
			t = 0;
			BaseTriangle tr = _Tris[tri];
			T3DVector v0 = _Pts[tr._V[0]], e1 = _Pts[tr._V[1]].Sub(v0), e2 = _Pts[tr._V[2]].Sub(v0);
			T3DVector h = T3DVector.CrossProduct(d, e2);
			double a = e1.DotProduct(h);
			if (Math.Abs(a) < 1e-14) return false;
			T3DVector sv = s.Sub(v0);
			double u = sv.DotProduct(h) / a;
			if (u < -1e-9 || u > 1 + 1e-9) return false;
			T3DVector q = T3DVector.CrossProduct(sv, e1);
			double v = d.DotProduct(q) / a;
			if (v < -1e-9 || u + v > 1 + 1e-9) return false;
			t = e2.DotProduct(q) / a;
			return true;
		}

		// Segments (world) where f changes sign across the visible triangles; the crossing on each
		// edge is worked out from its lower-numbered end so both triangles give the same point.
		private List<T3DVector[]> ZeroSegments(Func<T3DVector, double> f)
		{
			List<T3DVector> w = WorldPoints();
			double[] val = w.Select(f).ToArray();
			List<T3DVector[]> segs = new List<T3DVector[]>();
			for (int t = 0; t < _Tris.Count; t++)
			{
				if (!Shown(t)) continue;
				List<T3DVector> cross = new List<T3DVector>();
				for (int k = 0; k < 3; k++)
				{
					int i = _Tris[t]._V[k], j = _Tris[t]._V[(k + 1) % 3];
					if (i > j) { int x = i; i = j; j = x; }
					if ((val[i] >= 0) != (val[j] >= 0))
						cross.Add(T3DVector.FindIntermediateFull(w[i], w[j], val[i] / (val[i] - val[j])));
				}
				if (cross.Count == 2) segs.Add(cross.ToArray());
			}
			return segs;
		}

		// A point rounded to a micrometre, for matching segment ends.
		private struct PtKey : IEquatable<PtKey>
		{
			private readonly long _X, _Y, _Z;
			public PtKey(T3DVector p) { _X = (long)Math.Round(p.X * 1e6); _Y = (long)Math.Round(p.Y * 1e6); _Z = (long)Math.Round(p.Z * 1e6); }
			public bool Equals(PtKey o) { return _X == o._X && _Y == o._Y && _Z == o._Z; }
			public override bool Equals(object o) { return o is PtKey && Equals((PtKey)o); }
			public override int GetHashCode() { return (_X * 73856093L ^ _Y * 19349663L ^ _Z * 83492791L).GetHashCode(); }
		}

		/// <summary>Joins segments sharing end points into lines.</summary>
		internal static List<List<T3DVector>> ChainSegments(List<T3DVector[]> segs)
		{
			Func<T3DVector, PtKey> key = p => new PtKey(p);
			Dictionary<PtKey, List<int>> at = new Dictionary<PtKey, List<int>>();
			for (int i = 0; i < segs.Count; i++)
				foreach (T3DVector p in segs[i])
				{
					List<int> l;
					if (!at.TryGetValue(key(p), out l)) at[key(p)] = l = new List<int>();
					l.Add(i);
				}
			bool[] used = new bool[segs.Count];
			List<List<T3DVector>> lines = new List<List<T3DVector>>();
			for (int i = 0; i < segs.Count; i++)
			{
				if (used[i]) continue;
				used[i] = true;
				LinkedList<T3DVector> line = new LinkedList<T3DVector>(segs[i]);
				for (int dir = 0; dir < 2; dir++)
				{
					while (true)
					{
						T3DVector end = dir == 0 ? line.Last.Value : line.First.Value;
						int nx = -1;
						foreach (int j in at[key(end)]) if (!used[j]) { nx = j; break; }
						if (nx < 0) break;
						used[nx] = true;
						T3DVector other = key(segs[nx][0]).Equals(key(end)) ? segs[nx][1] : segs[nx][0];
						if (dir == 0) line.AddLast(other); else line.AddFirst(other);
					}
				}
				lines.Add(line.ToList());
			}
			return lines;
		}

		/// <summary>
		/// Where the plane through the vector's start, square to the vector, cuts the visible
		/// surface: the longest connected line. Returns 0 when found, -1 when the plane misses.
		/// </summary>
		public int FindPlaneIntercept(PolarVector normal, out List<T3DVector> points)
		{
			T3DVector s = normal.StartPt, n = normal.Delta;
			List<List<T3DVector>> lines = ChainSegments(ZeroSegments(p => n.DotProduct(p.Sub(s))));
			points = lines.OrderByDescending(l => EVGeometricAlgor.Get3DLength(l)).FirstOrDefault() ?? new List<T3DVector>();
			return points.Count > 0 ? 0 : -1;
		}

		/// <summary>Contours at a round interval giving about ten levels over the surface's height range.</summary>
		public void CalcDefaultContours()
		{
			if (_ContoursFor == _Tris) return;
			_ContoursFor = _Tris;
			_DefaultContours = new List<ContourLevel>();
			List<double> zs = Enumerable.Range(0, _Tris.Count).Where(Shown).SelectMany(t => _Tris[t]._V).Distinct().Select(i => GetWorldPoint(i).Z).ToList();
			if (zs.Count == 0) return;
			double min = zs.Min(), max = zs.Max();
			if (max - min <= 0) return;
			double raw = (max - min) / 10, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / mag;
			double step = (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10) * mag;
			for (double level = Math.Ceiling(min / step) * step; level <= max; level += step)
			{
				double lv = level;
				ContourLevel cl = new ContourLevel { _Level = lv };
				foreach (var line in ChainSegments(ZeroSegments(p => p.Z - lv)))
					cl._Lines.Add(new ContourLine { Line = line });
				if (cl._Lines.Count > 0) _DefaultContours.Add(cl);
			}
		}

		public List<ContourLevel> GetDefaultContours() { return _DefaultContours; }

		/// <summary>
		/// For each surface point within maxDist of the segment a-b (3D), its index and distance
		/// from the segment.
		/// </summary>
		public void DistanceFromLineToVertex(T3DVector a, T3DVector b, double maxDist, out List<DistanceLineToVertexResultVal> points)
		{
			points = new List<DistanceLineToVertexResultVal>();
			for (int i = 0; i < _Pts.Count; i++)
			{
				double t;
				double dist = EVGeometricAlgor.FindClosestApproachSegment(GetWorldPoint(i), a, b, null, out t);
				if (dist <= maxDist) points.Add(new DistanceLineToVertexResultVal { VertexIndex = i, PerpDist = dist });
			}
		}

		/// <summary>Bearing (radians clockwise from north) from pt to the nearest point of the visible surface; 0 without triangles.</summary>
		public double BearingToClosestPoint(T3DVector pt)
		{
			double best = double.MaxValue;
			T3DVector bestPt = null;
			for (int t = 0; t < _Tris.Count; t++)
			{
				if (!Shown(t)) continue;
				BaseTriangle tr = _Tris[t];
				T3DVector c = ClosestOnTriangle(pt, GetWorldPoint(tr._V[0]), GetWorldPoint(tr._V[1]), GetWorldPoint(tr._V[2]));
				double d = T3DVector.Distance3D(pt, c);
				if (d < best) { best = d; bestPt = c; }
			}
			return bestPt == null ? 0 : bestPt.Sub(pt).HorzAngle();
		}

		// Closest point to p on triangle abc (by regions of the triangle).
		private static T3DVector ClosestOnTriangle(T3DVector p, T3DVector a, T3DVector b, T3DVector c)
		{
			T3DVector ab = b.Sub(a), ac = c.Sub(a), ap = p.Sub(a);
			double d1 = ab.DotProduct(ap), d2 = ac.DotProduct(ap);
			if (d1 <= 0 && d2 <= 0) return new T3DVector(a);
			T3DVector bp = p.Sub(b);
			double d3 = ab.DotProduct(bp), d4 = ac.DotProduct(bp);
			if (d3 >= 0 && d4 <= d3) return new T3DVector(b);
			double vc = d1 * d4 - d3 * d2;
			if (vc <= 0 && d1 >= 0 && d3 <= 0) return a.Add(ab * (d1 / (d1 - d3)));
			T3DVector cp = p.Sub(c);
			double d5 = ab.DotProduct(cp), d6 = ac.DotProduct(cp);
			if (d6 >= 0 && d5 <= d6) return new T3DVector(c);
			double vb = d5 * d2 - d1 * d6;
			if (vb <= 0 && d2 >= 0 && d6 <= 0) return a.Add(ac * (d2 / (d2 - d6)));
			double va = d3 * d6 - d5 * d4;
			if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b.Add(c.Sub(b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6))));
			double den = 1 / (va + vb + vc);
			return a.Add(ab * (vb * den)).Add(ac * (vc * den));
		}

		#endregion

		#region Two surfaces

		// Plane z = A x + B y + C of world triangle t; false for a vertical one.
		private bool WorldPlane(int t, out double A, out double B, out double C)
		{
			double a, b, c, d;
			Tri(t).GetWorldPlaneEq(out a, out b, out c, out d);
			A = B = C = 0;
			if (Math.Abs(c) < 1e-12) return false;
			A = -a / c; B = -b / c; C = -d / c;
			return true;
		}

		private List<T3DVector> WorldTri(int t)
		{
			return _Tris[t]._V.Select(GetWorldPoint).ToList();
		}

		/// <summary>Segments (world) along which this surface and the other cross, from their overlapping triangle pairs.</summary>
		internal List<T3DVector[]> IntersectionSegments(EVDelaunay other)
		{
			List<T3DVector[]> segs = new List<T3DVector[]>();
			for (int t = 0; t < _Tris.Count; t++)
			{
				double a1, b1, c1;
				if (!Shown(t) || !WorldPlane(t, out a1, out b1, out c1)) continue;
				List<T3DVector> ta = WorldTri(t);
				T3DVector lo0 = other.ToLocal(new T3DVector(ta.Min(p => p.X), ta.Min(p => p.Y), 0)), lo1 = other.ToLocal(new T3DVector(ta.Max(p => p.X), ta.Max(p => p.Y), 0));
				foreach (int u in other.TrianglesNear(Math.Min(lo0.X, lo1.X), Math.Min(lo0.Y, lo1.Y), Math.Max(lo0.X, lo1.X), Math.Max(lo0.Y, lo1.Y)))
				{
					double a2, b2, c2;
					if (!other.Shown(u) || !other.WorldPlane(u, out a2, out b2, out c2)) continue;
					List<T3DVector> poly = ClipConvex(ta, other.WorldTri(u));
					if (poly.Count < 2) continue;
					Func<T3DVector, double> diff = p => (a1 * p.X + b1 * p.Y + c1) - (a2 * p.X + b2 * p.Y + c2);
					List<T3DVector> cross = new List<T3DVector>();
					for (int k = 0; k < poly.Count && cross.Count < 2; k++)
					{
						T3DVector p = poly[k], q = poly[(k + 1) % poly.Count];
						double dp = diff(p), dq = diff(q);
						if ((dp >= 0) != (dq >= 0))
						{
							T3DVector x = T3DVector.FindIntermediateFull(p, q, dp / (dp - dq));
							x.Z = a1 * x.X + b1 * x.Y + c1;
							cross.Add(x);
						}
					}
					if (cross.Count == 2) segs.Add(cross.ToArray());
				}
			}
			return segs;
		}

		// Plan overlap of two triangles (Sutherland-Hodgman, clip either way round).
		private static List<T3DVector> ClipConvex(List<T3DVector> subject, List<T3DVector> clip)
		{
			double area = (clip[1].X - clip[0].X) * (clip[2].Y - clip[0].Y) - (clip[2].X - clip[0].X) * (clip[1].Y - clip[0].Y);
			double sign = area >= 0 ? 1 : -1;
			List<T3DVector> res = subject.Select(p => new T3DVector(p.X, p.Y, 0)).ToList();
			for (int k = 0; k < 3 && res.Count > 0; k++)
			{
				T3DVector a = clip[k], b = clip[(k + 1) % 3];
				Func<T3DVector, double> side = p => sign * ((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X));
				List<T3DVector> input = res;
				res = new List<T3DVector>();
				for (int i = 0; i < input.Count; i++)
				{
					T3DVector p = input[i], q = input[(i + 1) % input.Count];
					double sp = side(p), sq = side(q);
					if (sp >= 0) res.Add(p);
					if ((sp >= 0) != (sq >= 0)) res.Add(T3DVector.FindIntermediateFull(p, q, sp / (sp - sq)));
				}
			}
			return res;
		}

		/// <summary>
		/// The line where this surface and the other cross (the longest connected part). Returns
		/// 0 when found; -1 when either surface has no triangles, -2 when they do not overlap in
		/// plan, -3 (with an empty list) when they overlap without crossing. Both algorithm choices
		/// use the overlapping-triangle method.
		/// </summary>
		public int CreateIntersection(EVDelaunay other, out List<T3DVector> points, bool newAlgorithm)
		{
			points = null;
			if (other == null || NumValidTri == 0 || other.NumValidTri == 0) return -1;
			T3DRectPrism e1 = new T3DRectPrism(), e2 = new T3DRectPrism();
			GetExtents(e1);
			other.GetExtents(e2);
			if (e1.MaxX < e2.MinX || e2.MaxX < e1.MinX || e1.MaxY < e2.MinY || e2.MaxY < e1.MinY) return -2;
			points = ChainSegments(IntersectionSegments(other)).OrderByDescending(l => EVGeometricAlgor.Get3DLength(l)).FirstOrDefault() ?? new List<T3DVector>();
			return points.Count > 0 ? 0 : -3;
		}

		#endregion
	}

	/// <summary>
	/// A triangulation made in a turned frame (for steep surfaces such as faces): points are
	/// triangulated after Transformer.ApplyTransform and given back through its inversion.
	/// </summary>
	public class EVRotatedDelaunay : EVDelaunay
	{
		public T3DTransform Transformer { get; private set; }

		private EVRotatedDelaunay() { }

		public EVRotatedDelaunay(T3DTransform transformer, List<T3DVector> worldPoints)
		{
			Transformer = transformer;
			SetPoints(worldPoints.Select(p => { Tagged3DVector t = CopyIn(p); Transformer.ApplyTransform(t); return t; }).ToList(), 0.001);
		}

		public override void WriteXml(XmlWriter writer)
		{
			((XmlExtendedWriter)writer).WriteValue("Transformer", Transformer);
			base.WriteXml(writer);
		}

		public override void ReadXml(XmlReader reader)
		{
			Transformer = ((XmlExtendedReader)reader).ReadObjectValue("Transformer") as T3DTransform ?? new T3DTransform();
			base.ReadXml(reader);
		}

		public override T3DVector ToWorld(T3DVector local)
		{
			T3DVector r = new T3DVector(local);
			Transformer.ApplyInversion(r);
			return r;
		}
		public override T3DVector ToLocal(T3DVector world)
		{
			T3DVector r = new T3DVector(world);
			Transformer.ApplyTransform(r);
			return r;
		}
	}

	/// <summary>Surfaces made from two others.</summary>
	public static class DelaunayMaths
	{
		/// <summary>The lower of the two surfaces wherever either exists.</summary>
		public static EVDelaunay Min(EVDelaunay a, EVDelaunay b) { return Combine(a, b, Math.Min); }
		/// <summary>The higher of the two surfaces wherever either exists.</summary>
		public static EVDelaunay Max(EVDelaunay a, EVDelaunay b) { return Combine(a, b, Math.Max); }

		// Each surface's points take the chosen height of the two where both exist; the line
		// where they cross is added so the result follows it.
		private static EVDelaunay Combine(EVDelaunay a, EVDelaunay b, Func<double, double, double> pick)
		{
			List<T3DVector> pts = new List<T3DVector>();
			foreach (var pair in new[] { Tuple.Create(a, b), Tuple.Create(b, a) })
			{
				int hint = -1;
				foreach (T3DVector p in pair.Item1.WorldPoints())
				{
					T3DVector q = new T3DVector(p);
					if (pair.Item2.CalcElevation(q, ref hint)) p.Z = pick(p.Z, q.Z);
					pts.Add(p);
				}
			}
			pts.AddRange(a.IntersectionSegments(b).SelectMany(s => s));
			return new EVDelaunay(pts, true);
		}
	}
}
