// Galmevo.EVLibrary: Delaunay triangulation core (Bowyer-Watson insertion), its points and triangles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galmevo.EVLibrary
{
	/// <summary>What a triangulation point stands for.</summary>
	public enum DelPointID
	{
		DATA = 0,
		FAULT,
		CONSTRAINT,
	}

	/// <summary>A triangulation point carrying what it stands for.</summary>
	public class Tagged3DVector : T3DVector
	{
		public DelPointID FieldID { get; set; }

		public Tagged3DVector() { }
		public Tagged3DVector(T3DVector v) : base(v) { }
		public Tagged3DVector(T3DVector v, DelPointID id) : base(v) { FieldID = id; }
	}

	/// <summary>A triangulation point that also refers to the object it came from.</summary>
	public class Tagged3DVectorPayload : Tagged3DVector
	{
		public object _Payload;

		public Tagged3DVectorPayload(T3DVector v, object payload) : base(v) { _Payload = payload; }
	}

	/// <summary>Raised when a triangulation calculation cannot be done.</summary>
	public class EDelaunay : Exception
	{
		public EDelaunay(string message) : base(message) { }
	}

	public static class EVDelStruct
	{
		/// <summary>Distance within which a point on a polygon outline counts as inside it.</summary>
		public const double ISPOINTINSIDE_TOLERANCE = 0.0001;
	}

	/// <summary>
	/// One triangle of a triangulation: three point indices, numbered 1 to 3 anticlockwise in the
	/// triangulation's own plane.
	/// </summary>
	public class BaseTriangle
	{
		internal readonly int[] _V = new int[3];
		internal bool _Visible = true;

		public int GetV(int j) { return _V[j - 1]; }
		public bool IsValid() { return _V[0] >= 0 && _V[1] >= 0 && _V[2] >= 0; }
		public bool IsVisible() { return _Visible; }
		public void SetVisible(bool visible) { _Visible = visible; }
	}

	/// <summary>
	/// A triangle that knows its neighbours (GetE(j) is the triangle across the edge from V(j)
	/// to V(j % 3 + 1), -1 on the outline) and the triangulation it belongs to.
	/// </summary>
	public class DelTriangle : BaseTriangle
	{
		internal readonly int[] _E = { -1, -1, -1 };
		internal BaseDelaunay _Owner;

		public DelTriangle(BaseDelaunay owner) { _Owner = owner; }

		public int GetE(int j) { return _E[j - 1]; }

		/// <summary>
		/// Plane Ax + By + Cz + D = 0 through the triangle's world points, (A, B, C) the unit normal
		/// on the side the vertices run anticlockwise (upward for a plain surface).
		/// </summary>
		public void GetWorldPlaneEq(out double A, out double B, out double C, out double D)
		{
			T3DVector p0 = _Owner.GetWorldPoint(_V[0]), p1 = _Owner.GetWorldPoint(_V[1]), p2 = _Owner.GetWorldPoint(_V[2]);
			T3DVector n = T3DVector.CrossProduct(p1.Sub(p0), p2.Sub(p0)).Normalized();
			A = n.X; B = n.Y; C = n.Z;
			D = -n.DotProduct(p0);
		}
	}

	/// <summary>One contour line: its points in order.</summary>
	public class ContourLine
	{
		public List<T3DVector> Line = new List<T3DVector>();
	}

	/// <summary>All contour lines at one elevation.</summary>
	public class ContourLevel
	{
		public double _Level;
		public List<ContourLine> _Lines = new List<ContourLine>();
	}

	/// <summary>Something that can find the triangulation point standing for one of its items.</summary>
	public interface IDelaunayLookup
	{
	}

	/// <summary>
	/// Delaunay triangulation in plan (X/Y) of a point set, built by incremental Bowyer-Watson
	/// insertion. Points are held in the triangulation's own frame; GetWorldPoint gives them in
	/// world coordinates (the same frame unless a subclass rotates it).
	/// </summary>
	public abstract class BaseDelaunay : ICloneable
	{
		protected List<Tagged3DVector> _Pts = new List<Tagged3DVector>();
		protected List<BaseTriangle> _Tris = new List<BaseTriangle>();

		// Lazily built lookups, cleared whenever the triangles change.
		private TriGrid _TriGrid;
		private T3DRectPrism _LocalExtents;
		private List<int>[] _VertexTris;

		public int NumPoints { get { return _Pts.Count; } }
		public Tagged3DVector GetPt(int i) { return _Pts[i]; }
		public List<BaseTriangle> Triangles { get { return _Tris; } }
		public int NumValidTri { get { return _Tris.Count(t => t.IsValid()); } }

		protected DelTriangle Tri(int i) { return (DelTriangle)_Tris[i]; }

		/// <summary>Frame changes; plain triangulations work in world coordinates.</summary>
		public virtual T3DVector ToWorld(T3DVector local) { return new T3DVector(local); }
		public virtual T3DVector ToLocal(T3DVector world) { return new T3DVector(world); }

		public T3DVector GetWorldPoint(int i) { return ToWorld(_Pts[i]); }
		public List<T3DVector> WorldPoints() { return _Pts.Select(p => ToWorld(p)).ToList(); }

		public void GetExtents(T3DRectPrism rect)
		{
			for (int i = 0; i < _Pts.Count; i++) rect.Include(GetWorldPoint(i));
		}

		public virtual object Clone()
		{
			BaseDelaunay c = (BaseDelaunay)MemberwiseClone();
			c._Pts = _Pts.Select(ClonePt).ToList();
			c._Tris = new List<BaseTriangle>();
			foreach (DelTriangle t in _Tris)
			{
				DelTriangle n = new DelTriangle(c);
				Array.Copy(t._V, n._V, 3);
				Array.Copy(t._E, n._E, 3);
				n._Visible = t._Visible;
				c._Tris.Add(n);
			}
			c.InvalidateLookups();
			return c;
		}

		protected static Tagged3DVector ClonePt(Tagged3DVector p)
		{
			Tagged3DVectorPayload pp = p as Tagged3DVectorPayload;
			Tagged3DVector r = pp != null ? new Tagged3DVectorPayload(p, pp._Payload) : new Tagged3DVector(p);
			r.FieldID = p.FieldID;
			return r;
		}

		protected void InvalidateLookups()
		{
			_TriGrid = null;
			_VertexTris = null;
			_LocalExtents = null;
		}

		/// <summary>
		/// Sets the points (merging any closer than tol in plan, the first one kept) and
		/// triangulates them.
		/// </summary>
		protected void SetPoints(IEnumerable<Tagged3DVector> pts, double tol)
		{
			_Pts = new List<Tagged3DVector>();
			tol = Math.Max(tol, 1e-9);
			Dictionary<long, List<Tagged3DVector>> cells = new Dictionary<long, List<Tagged3DVector>>();
			foreach (Tagged3DVector p in pts)
			{
				if (p == null || double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsNaN(p.Z)) continue;
				long cx = (long)Math.Floor(p.X / tol), cy = (long)Math.Floor(p.Y / tol);
				bool dup = false;
				for (long i = cx - 1; i <= cx + 1 && !dup; i++)
					for (long j = cy - 1; j <= cy + 1 && !dup; j++)
					{
						List<Tagged3DVector> l;
						if (cells.TryGetValue(i * 73856093L ^ j * 19349663L, out l))
							dup = l.Any(q => T3DVector.Distance2D(p, q) < tol);
					}
				if (dup) continue;
				long key = cx * 73856093L ^ cy * 19349663L;
				List<Tagged3DVector> cl;
				if (!cells.TryGetValue(key, out cl)) cells[key] = cl = new List<Tagged3DVector>();
				cl.Add(p);
				_Pts.Add(p);
			}
			Triangulate();
		}

		#region Triangulation

		/// <summary>Builds the Delaunay triangles of the current points (none for fewer than three or all in line).</summary>
		protected void Triangulate()
		{
			_Tris = new List<BaseTriangle>();
			InvalidateLookups();
			int n = _Pts.Count;
			if (n < 3) return;
			double minX = _Pts.Min(p => p.X), maxX = _Pts.Max(p => p.X), minY = _Pts.Min(p => p.Y), maxY = _Pts.Max(p => p.Y);
			double size = Math.Max(maxX - minX, maxY - minY);
			if (size <= 0) return;
			double ox = (minX + maxX) / 2, oy = (minY + maxY) / 2;
			double[] xs = new double[n + 3], ys = new double[n + 3];
			for (int i = 0; i < n; i++) { xs[i] = _Pts[i].X - ox; ys[i] = _Pts[i].Y - oy; }
			double big = size * 1000;
			xs[n] = -big; ys[n] = -big; xs[n + 1] = big; ys[n + 1] = -big; xs[n + 2] = 0; ys[n + 2] = big;

			List<int> V = new List<int> { n, n + 1, n + 2 };
			List<int> N = new List<int> { -1, -1, -1 };
			List<int> mark = new List<int> { 0 };
			List<bool> alive = new List<bool> { true };

			Func<int, int, int, double> orient = (a, b, p) => (xs[b] - xs[a]) * (ys[p] - ys[a]) - (ys[b] - ys[a]) * (xs[p] - xs[a]);
			Func<int, int, bool> inCircle = (t, p) =>
			{
				int a = V[3 * t], b = V[3 * t + 1], c = V[3 * t + 2];
				double adx = xs[a] - xs[p], ady = ys[a] - ys[p], bdx = xs[b] - xs[p], bdy = ys[b] - ys[p], cdx = xs[c] - xs[p], cdy = ys[c] - ys[p];
				double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy) + (bdx * bdx + bdy * bdy) * (cdx * ady - adx * cdy) + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
				return det > 0;
			};

			// Insert along a serpentine path through a grid so each walk starts near its point.
			int cellsPerSide = Math.Max(1, (int)Math.Sqrt(n / 4.0));
			double cs = size / cellsPerSide * 1.000001;
			int[] order = Enumerable.Range(0, n).OrderBy(i =>
			{
				int cy = (int)((ys[i] + size / 2) / cs), cx = (int)((xs[i] + size / 2) / cs);
				return (long)cy * (cellsPerSide + 1) + (cy % 2 == 0 ? cx : cellsPerSide - cx);
			}).ThenBy(i => xs[i]).ToArray();

			int last = 0, stamp = 0;
			List<int> bad = new List<int>();
			Stack<int> stack = new Stack<int>();
			List<int[]> edges = new List<int[]>();
			Dictionary<int, int> byStart = new Dictionary<int, int>(), byEnd = new Dictionary<int, int>();

			foreach (int p in order)
			{
				int t = Locate(p, last, V, N, alive, orient);
				if (t < 0) continue;
				// A point on top of an existing vertex adds nothing.
				bool dup = false;
				for (int k = 0; k < 3; k++)
				{
					int v = V[3 * t + k];
					if (Math.Abs(xs[v] - xs[p]) < 1e-12 * size && Math.Abs(ys[v] - ys[p]) < 1e-12 * size) dup = true;
				}
				if (dup) continue;

				// The cavity: every triangle whose circumcircle holds p, grown from the one holding it.
				stamp++;
				bad.Clear();
				bad.Add(t); mark[t] = stamp; stack.Push(t);
				while (stack.Count > 0)
				{
					int tt = stack.Pop();
					for (int k = 0; k < 3; k++)
					{
						int nb = N[3 * tt + k];
						if (nb >= 0 && mark[nb] != stamp && inCircle(nb, p))
						{
							mark[nb] = stamp;
							bad.Add(nb);
							stack.Push(nb);
						}
					}
				}
				// Its outline edges, each with the outside neighbour.
				edges.Clear();
				foreach (int tt in bad)
					for (int k = 0; k < 3; k++)
					{
						int nb = N[3 * tt + k];
						if (nb < 0 || mark[nb] != stamp)
						{
							int a = V[3 * tt + k], b = V[3 * tt + (k + 1) % 3], kk = -1;
							// The outside neighbour's matching edge runs b to a.
							if (nb >= 0)
								for (int j = 0; j < 3; j++)
									if (V[3 * nb + j] == b && V[3 * nb + (j + 1) % 3] == a) kk = j;
							edges.Add(new[] { a, b, nb, kk });
						}
					}
				foreach (int tt in bad) alive[tt] = false;
				// New triangles fan from p to each outline edge, reusing the freed slots first.
				byStart.Clear(); byEnd.Clear();
				int[] slots = new int[edges.Count];
				for (int i = 0; i < edges.Count; i++)
				{
					int s;
					if (i < bad.Count) s = bad[i];
					else
					{
						s = alive.Count;
						V.AddRange(new[] { 0, 0, 0 }); N.AddRange(new[] { -1, -1, -1 });
						alive.Add(true); mark.Add(0);
					}
					slots[i] = s;
					int a = edges[i][0], b = edges[i][1], nb = edges[i][2];
					V[3 * s] = a; V[3 * s + 1] = b; V[3 * s + 2] = p;
					N[3 * s] = nb;
					alive[s] = true;
					mark[s] = 0;
					if (nb >= 0 && edges[i][3] >= 0) N[3 * nb + edges[i][3]] = s;
					byStart[a] = s; byEnd[b] = s;
				}
				foreach (int s in slots)
				{
					N[3 * s + 1] = byStart[V[3 * s + 1]];
					N[3 * s + 2] = byEnd[V[3 * s]];
				}
				last = slots[0];
			}

			// Keep the triangles clear of the enclosing triangle's corners.
			int[] remap = new int[alive.Count];
			for (int t = 0; t < alive.Count; t++)
			{
				remap[t] = -1;
				if (alive[t] && V[3 * t] < n && V[3 * t + 1] < n && V[3 * t + 2] < n)
				{
					remap[t] = _Tris.Count;
					DelTriangle dt = new DelTriangle(this);
					for (int k = 0; k < 3; k++) dt._V[k] = V[3 * t + k];
					_Tris.Add(dt);
				}
			}
			for (int t = 0; t < alive.Count; t++)
				if (remap[t] >= 0)
					for (int k = 0; k < 3; k++)
					{
						int nb = N[3 * t + k];
						Tri(remap[t])._E[k] = nb >= 0 ? remap[nb] : -1;
					}
		}

		// Walks from triangle start towards point p; -1 if it cannot be found.
		private static int Locate(int p, int start, List<int> V, List<int> N, List<bool> alive, Func<int, int, int, double> orient)
		{
			int t = start;
			if (!alive[t]) t = alive.IndexOf(true);
			int limit = alive.Count + 10;
			for (int step = 0; step < limit; step++)
			{
				bool moved = false;
				for (int kk = 0; kk < 3 && !moved; kk++)
				{
					int k = (kk + step) % 3;
					if (orient(V[3 * t + k], V[3 * t + (k + 1) % 3], p) < 0)
					{
						int nb = N[3 * t + k];
						if (nb < 0) return -1;
						t = nb;
						moved = true;
					}
				}
				if (!moved) return t;
			}
			for (t = 0; t < alive.Count; t++)
				if (alive[t] && orient(V[3 * t], V[3 * t + 1], p) >= 0 && orient(V[3 * t + 1], V[3 * t + 2], p) >= 0 && orient(V[3 * t + 2], V[3 * t], p) >= 0)
					return t;
			return -1;
		}

		#endregion

		#region Lookups in the triangulation's frame

		private class TriGrid
		{
			public double X0, Y0, Cs;
			public int Nx, Ny;
			public List<int>[] Cells;

			public int Cx(double x) { return Math.Max(0, Math.Min(Nx - 1, (int)Math.Floor((x - X0) / Cs))); }
			public int Cy(double y) { return Math.Max(0, Math.Min(Ny - 1, (int)Math.Floor((y - Y0) / Cs))); }
		}

		/// <summary>Extents of the points in the triangulation's frame.</summary>
		protected T3DRectPrism LocalExtents()
		{
			if (_LocalExtents == null)
			{
				_LocalExtents = new T3DRectPrism();
				foreach (T3DVector p in _Pts) _LocalExtents.Include(p);
			}
			return _LocalExtents;
		}

		private TriGrid GetTriGrid()
		{
			if (_TriGrid != null) return _TriGrid;
			TriGrid g = new TriGrid();
			if (_Pts.Count == 0) { g.Nx = g.Ny = 1; g.Cs = 1; g.Cells = new[] { new List<int>() }; return _TriGrid = g; }
			double minX = _Pts.Min(p => p.X), maxX = _Pts.Max(p => p.X), minY = _Pts.Min(p => p.Y), maxY = _Pts.Max(p => p.Y);
			int side = Math.Max(1, (int)Math.Sqrt(Math.Max(1, _Tris.Count) / 2.0));
			g.Cs = Math.Max(Math.Max(maxX - minX, maxY - minY) / side, 1e-6);
			g.X0 = minX; g.Y0 = minY;
			g.Nx = (int)((maxX - minX) / g.Cs) + 1; g.Ny = (int)((maxY - minY) / g.Cs) + 1;
			g.Cells = new List<int>[g.Nx * g.Ny];
			for (int i = 0; i < g.Cells.Length; i++) g.Cells[i] = new List<int>();
			for (int t = 0; t < _Tris.Count; t++)
			{
				if (!_Tris[t].IsValid()) continue;
				double tx0, ty0, tx1, ty1;
				TriBox(t, out tx0, out ty0, out tx1, out ty1);
				for (int i = g.Cx(tx0); i <= g.Cx(tx1); i++)
					for (int j = g.Cy(ty0); j <= g.Cy(ty1); j++)
						g.Cells[j * g.Nx + i].Add(t);
			}
			return _TriGrid = g;
		}

		protected void TriBox(int t, out double x0, out double y0, out double x1, out double y1)
		{
			BaseTriangle tr = _Tris[t];
			T3DVector a = _Pts[tr._V[0]], b = _Pts[tr._V[1]], c = _Pts[tr._V[2]];
			x0 = Math.Min(a.X, Math.Min(b.X, c.X)); x1 = Math.Max(a.X, Math.Max(b.X, c.X));
			y0 = Math.Min(a.Y, Math.Min(b.Y, c.Y)); y1 = Math.Max(a.Y, Math.Max(b.Y, c.Y));
		}

		/// <summary>Triangles whose plan box meets the given box (local frame), each once.</summary>
		protected IEnumerable<int> TrianglesNear(double x0, double y0, double x1, double y1)
		{
			TriGrid g = GetTriGrid();
			if (x1 < g.X0 - g.Cs || y1 < g.Y0 - g.Cs || x0 > g.X0 + g.Nx * g.Cs + g.Cs || y0 > g.Y0 + g.Ny * g.Cs + g.Cs) yield break;
			HashSet<int> seen = new HashSet<int>();
			for (int i = g.Cx(x0); i <= g.Cx(x1); i++)
				for (int j = g.Cy(y0); j <= g.Cy(y1); j++)
					foreach (int t in g.Cells[j * g.Nx + i])
						if (seen.Add(t)) yield return t;
		}

		/// <summary>Barycentric weights of (x, y) in triangle t; all ≥ -eps when inside.</summary>
		protected bool Barycentric(int t, double x, double y, out double w0, out double w1, out double w2)
		{
			BaseTriangle tr = _Tris[t];
			T3DVector a = _Pts[tr._V[0]], b = _Pts[tr._V[1]], c = _Pts[tr._V[2]];
			double det = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
			w0 = w1 = w2 = 0;
			if (det == 0) return false;
			w1 = ((x - a.X) * (c.Y - a.Y) - (c.X - a.X) * (y - a.Y)) / det;
			w2 = ((b.X - a.X) * (y - a.Y) - (x - a.X) * (b.Y - a.Y)) / det;
			w0 = 1 - w1 - w2;
			const double eps = -1e-9;
			return w0 >= eps && w1 >= eps && w2 >= eps;
		}

		/// <summary>
		/// The visible triangle holding (x, y) in the local frame, trying hint first; -1 outside
		/// the surface. z is the elevation there.
		/// </summary>
		protected int LocateLocal(double x, double y, int hint, out double z)
		{
			z = 0;
			double w0, w1, w2;
			if (hint >= 0 && hint < _Tris.Count && _Tris[hint].IsValid() && _Tris[hint].IsVisible() && Barycentric(hint, x, y, out w0, out w1, out w2))
			{
				z = Interp(hint, w0, w1, w2);
				return hint;
			}
			foreach (int t in TrianglesNear(x, y, x, y))
				if (_Tris[t].IsVisible() && Barycentric(t, x, y, out w0, out w1, out w2))
				{
					z = Interp(t, w0, w1, w2);
					return t;
				}
			return -1;
		}

		private double Interp(int t, double w0, double w1, double w2)
		{
			BaseTriangle tr = _Tris[t];
			return w0 * _Pts[tr._V[0]].Z + w1 * _Pts[tr._V[1]].Z + w2 * _Pts[tr._V[2]].Z;
		}

		/// <summary>Indices of the triangles using each point.</summary>
		protected List<int> TrianglesOfPoint(int i)
		{
			if (_VertexTris == null)
			{
				_VertexTris = new List<int>[_Pts.Count];
				for (int k = 0; k < _Pts.Count; k++) _VertexTris[k] = new List<int>();
				for (int t = 0; t < _Tris.Count; t++)
					if (_Tris[t].IsValid())
						foreach (int v in _Tris[t]._V) _VertexTris[v].Add(t);
			}
			return _VertexTris[i];
		}

		/// <summary>Plan circumcentre of triangle t (local frame).</summary>
		protected T3DVector Circumcentre(int t)
		{
			BaseTriangle tr = _Tris[t];
			T3DVector a = _Pts[tr._V[0]], b = _Pts[tr._V[1]], c = _Pts[tr._V[2]];
			double bx = b.X - a.X, by = b.Y - a.Y, cx = c.X - a.X, cy = c.Y - a.Y;
			double d = 2 * (bx * cy - by * cx);
			if (d == 0) return new T3DVector((a.X + b.X + c.X) / 3, (a.Y + b.Y + c.Y) / 3, 0);
			double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
			return new T3DVector(a.X + (cy * b2 - by * c2) / d, a.Y + (bx * c2 - cx * b2) / d, 0);
		}

		/// <summary>Every edge once, as point index pairs, from valid triangles.</summary>
		protected IEnumerable<Tuple<int, int>> Edges(bool visibleOnly)
		{
			for (int t = 0; t < _Tris.Count; t++)
			{
				DelTriangle tr = Tri(t);
				if (!tr.IsValid() || (visibleOnly && !tr.IsVisible())) continue;
				for (int k = 0; k < 3; k++)
				{
					int nb = tr._E[k];
					bool nbOk = nb >= 0 && _Tris[nb].IsValid() && (!visibleOnly || _Tris[nb].IsVisible());
					if (!nbOk || nb > t) yield return Tuple.Create(tr._V[k], tr._V[(k + 1) % 3]);
				}
			}
		}

		#endregion
	}
}
