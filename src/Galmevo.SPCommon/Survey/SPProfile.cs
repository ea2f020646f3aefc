// Galmevo.SPCommon: a front-row hole's face profile and the burdens from the hole to the face down its length.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// A hole's face profile: the face surface cut by the vertical plane through the collar in the
	/// hole's slice direction (VertProfile, world points, top first), and the burdens from the
	/// hole (its design line, or its surveyed track for a deviation profile) to the face every
	/// PROFILE_STEP down the hole. The profile can be edited (EditVertProfile); the edited
	/// burdens (EditVertBurdenArray) are then worked out from the edited line.
	/// </summary>
	[XSerializable()]
	public class SPProfile : ICloneable
	{
		/// <summary>Depth interval of the burden rows.</summary>
		public const double PROFILE_STEP = 0.5;
		/// <summary>A burden value that could not be found.</summary>
		public const double NO_VALUE = -999;

		private SPHole _Hole;
		private bool _OwnedByHole;
		private EVDelaunay _Face;
		private bool _UseDevData;
		private List<T3DVector> _VertProfile;
		private List<T3DVector> _EditVertProfile;
		private List<BurdenValRec> _VertBurdenArray = new List<BurdenValRec>();
		private List<BurdenValRec> _EditVertBurdenArray = new List<BurdenValRec>();
		private BurdenValRec _VertBurdenStat = new BurdenValRec();
		private BurdenValRec _EditVertBurdenStat = new BurdenValRec();
		private List<BurdenExceedanceRec> _BurdenExceedance = new List<BurdenExceedanceRec>();

		#region Properties

		public SPHole Hole => _Hole;
		/// <summary>True when the hole keeps this profile as its own (base or deviation profile).</summary>
		public bool OwnedByHole => _OwnedByHole;
		public List<T3DVector> VertProfile => _VertProfile;
		public List<T3DVector> EditVertProfile => _EditVertProfile;
		public List<BurdenValRec> EditVertBurdenArray => _EditVertBurdenArray;
		public BurdenValRec VertBurdenStat => _VertBurdenStat;
		public BurdenValRec EditVertBurdenStat => _EditVertBurdenStat;
		public List<BurdenExceedanceRec> BurdenExceedance => _BurdenExceedance;

		#endregion

		public void SetOwner(SPHole hole, bool ownedByHole)
		{
			_Hole = hole;
			_OwnedByHole = ownedByHole;
		}

		#region Calculation

		/// <summary>
		/// Cuts the face with the hole's section plane and works out the burdens down the hole
		/// (along its surveyed track when useDevData and the hole has one). clearEdited drops the
		/// edited profile; otherwise its burdens are worked out again against the new hole line.
		/// </summary>
		public void CalcProfile(EVDelaunay face, bool useDevData, bool clearEdited)
		{
			_Face = face;
			_UseDevData = useDevData;
			_VertProfile = null;
			if (_Hole != null && face != null)
			{
				T3DVector s = SliceVector();
				T3DVector normal = new T3DVector(s.Y, -s.X, 0);
				List<T3DVector> pts;
				if (face.FindPlaneIntercept(new PolarVector(_Hole.Coords, _Hole.Coords.Add(normal)), out pts) == 0 && pts.Count > 1)
				{
					if (pts[0].Z < pts[pts.Count - 1].Z)
						pts.Reverse();
					_VertProfile = pts;
				}
			}
			List<T3DVector> burdenPoints;
			_VertBurdenArray = CalcBurdens(_VertProfile, useDevData, null, out burdenPoints);
			_VertBurdenStat = MakeStat(_VertBurdenArray);
			MakeExceedance(burdenPoints);
			if (clearEdited)
				ClearEditVertBurdenData();
			else if (_EditVertProfile != null)
				CalcEditVertBurdenData(useDevData);
		}

		/// <summary>Starts the edited profile as a copy of the calculated one, with its burdens.</summary>
		public void CreateEditVertBurdenProfile()
		{
			_EditVertProfile = _VertProfile == null ? new List<T3DVector>() : _VertProfile.Select(p => new T3DVector(p)).ToList();
			CalcEditVertBurdenData(_UseDevData);
		}

		/// <summary>Stores the edited profile line (world points in the hole's section).</summary>
		public void AddEditVertProfile(List<T3DVector> coords)
		{
			_EditVertProfile = coords.Select(p => new T3DVector(p)).ToList();
		}

		/// <summary>
		/// The burdens from the hole (its track when useDevData) to the edited profile. The 3D
		/// distances to the face do not change with the edit and are kept from the calculation.
		/// </summary>
		public void CalcEditVertBurdenData(bool useDevData)
		{
			List<T3DVector> burdenPoints;
			// After ClearProfile the calculated rows are gone; the previous edited rows then hold the 3D distances.
			List<BurdenValRec> keep = _VertBurdenArray.Count > 0 ? _VertBurdenArray : _EditVertBurdenArray;
			_EditVertBurdenArray = CalcBurdens(_EditVertProfile ?? _VertProfile, useDevData, keep, out burdenPoints);
			_EditVertBurdenStat = MakeStat(_EditVertBurdenArray);
		}

		/// <summary>Drops the edit: the edited burdens become copies of the calculated ones.</summary>
		public void ClearEditVertBurdenData()
		{
			_EditVertProfile = null;
			_EditVertBurdenArray = _VertBurdenArray.Select(r => Copy(r)).ToList();
			_EditVertBurdenStat = Copy(_VertBurdenStat);
		}

		/// <summary>Drops the calculated burdens (and the profile line too unless keepCentre).</summary>
		public void ClearProfile(bool keepCentre)
		{
			_VertBurdenArray = new List<BurdenValRec>();
			_VertBurdenStat = new BurdenValRec();
			if (!keepCentre)
				_VertProfile = null;
		}

		/// <summary>Lets go of the face surface (later edits keep the stored 3D distances).</summary>
		public void ClearDelaunay()
		{
			_Face = null;
		}

		/// <summary>
		/// Largest and smallest burden, with their depths, below the stemming and above grade
		/// (vertical depth from the collar at most benchHeight). All 0 without a burden there.
		/// </summary>
		public void SetMaxMinValues(out double maxBurden, out double maxDepth, out double minBurden, out double minDepth, double stemming, double benchHeight)
		{
			maxBurden = maxDepth = minBurden = minDepth = 0;
			List<BurdenValRec> rows = _EditVertBurdenArray.Count > 0 ? _EditVertBurdenArray : _VertBurdenArray;
			double collarZ = _Hole?.Coords.Z ?? 0;
			bool any = false;
			foreach (BurdenValRec r in rows)
			{
				if (r.Burden == NO_VALUE || r.Dist < stemming)
					continue;
				if (_Hole != null && collarZ - HolePointAt(r.Dist, _UseDevData).Z > benchHeight + 1e-6)
					continue;
				if (!any || r.Burden > maxBurden) { maxBurden = r.Burden; maxDepth = r.Dist; }
				if (!any || r.Burden < minBurden) { minBurden = r.Burden; minDepth = r.Dist; }
				any = true;
			}
		}

		private T3DVector SliceVector()
		{
			double dir = _Hole.SliceDir;
			return new T3DVector(Math.Sin(dir), Math.Cos(dir), 0);
		}

		/// <summary>The hole point at a depth: on the surveyed track when asked and present, else on the hole line.</summary>
		private T3DVector HolePointAt(double depth, bool useDevData)
		{
			if (useDevData && _Hole.HasBoretrakData() && _Hole.Boretrack.TrakPolyline.Count > 1)
			{
				List<T3DVector> track = _Hole.Boretrack.TrakPolyline;
				double gone = 0;
				for (int i = 1; i < track.Count; i++)
				{
					double len = T3DVector.Distance3D(track[i - 1], track[i]);
					if (gone + len >= depth && len > 0)
						return T3DVector.FindIntermediate(track[i - 1], track[i], (depth - gone) / len);
					gone += len;
				}
				return new T3DVector(track[track.Count - 1]);
			}
			return _Hole.GetPointDownHole(depth);
		}

		private double HoleLength(bool useDevData)
		{
			if (useDevData && _Hole.HasBoretrakData() && _Hole.Boretrack.TrakPolyline.Count > 1)
				return _Hole.Boretrack.Length;
			return _Hole.Length;
		}

		/// <summary>
		/// One row every PROFILE_STEP down the hole: the burdens to the profile line (in section
		/// coordinates: u along the slice direction from the collar, and elevation) and the 3D
		/// distance to the face (from the face when held, else from keep's row at the same index).
		/// burdenPoints gets each row's profile point of the burden (null without one).
		/// </summary>
		private List<BurdenValRec> CalcBurdens(List<T3DVector> profile, bool useDevData, List<BurdenValRec> keep, out List<T3DVector> burdenPoints)
		{
			List<BurdenValRec> rows = new List<BurdenValRec>();
			burdenPoints = new List<T3DVector>();
			if (_Hole == null)
				return rows;
			T3DVector s = SliceVector(), collar = _Hole.Coords;
			Func<T3DVector, double> u = p => (p.X - collar.X) * s.X + (p.Y - collar.Y) * s.Y;
			List<double> pu = profile?.Select(u).ToList();
			double length = HoleLength(useDevData);
			int n = (int)Math.Floor(length / PROFILE_STEP + 1e-9);
			for (int k = 1; k <= n; k++)
			{
				BurdenValRec r = new BurdenValRec { Dist = k * PROFILE_STEP, Burden = NO_VALUE, VertMinDist = NO_VALUE, AbsVertMinDist = NO_VALUE };
				T3DVector hp = HolePointAt(r.Dist, useDevData), bp = null;
				double hu = u(hp), hz = hp.Z;
				if (profile != null && profile.Count > 1)
				{
					double best = double.MaxValue, minDist = double.MaxValue;
					for (int i = 1; i < profile.Count; i++)
					{
						double u0 = pu[i - 1], z0 = profile[i - 1].Z, u1 = pu[i], z1 = profile[i].Z;
						// The burden: where the segment crosses the hole point's elevation, in front of it.
						if ((z0 - hz) * (z1 - hz) <= 0 && Math.Abs(z1 - z0) > 1e-9)
						{
							double cu = u0 + (hz - z0) / (z1 - z0) * (u1 - u0);
							if (cu >= hu && cu - hu < best)
								best = cu - hu;
						}
						minDist = Math.Min(minDist, SegmentDistance2D(hu, hz, u0, z0, u1, z1));
					}
					if (best < double.MaxValue)
					{
						r.Burden = best;
						bp = new T3DVector(collar.X + s.X * (hu + best), collar.Y + s.Y * (hu + best), hz);
					}
					r.VertMinDist = minDist;
				}
				if (_Face != null)
					r.AbsVertMinDist = DistanceToFace(hp);
				else if (keep != null && k - 1 < keep.Count)
					r.AbsVertMinDist = keep[k - 1].AbsVertMinDist;
				rows.Add(r);
				burdenPoints.Add(bp);
			}
			return rows;
		}

		private static double SegmentDistance2D(double px, double py, double ax, double ay, double bx, double by)
		{
			double dx = bx - ax, dy = by - ay, l2 = dx * dx + dy * dy;
			double t = l2 > 0 ? Math.Max(0, Math.Min(1, ((px - ax) * dx + (py - ay) * dy) / l2)) : 0;
			double ex = ax + t * dx - px, ey = ay + t * dy - py;
			return Math.Sqrt(ex * ex + ey * ey);
		}

		/// <summary>Least 3D distance from the point to the visible triangles of the face.</summary>
		private double DistanceToFace(T3DVector p)
		{
			double best = double.MaxValue;
			foreach (BaseTriangle t in _Face.Triangles)
			{
				if (!t.IsValid() || !t.IsVisible())
					continue;
				T3DVector a = _Face.GetWorldPoint(t.GetV(1)), b = _Face.GetWorldPoint(t.GetV(2)), c = _Face.GetWorldPoint(t.GetV(3));
				// Triangles whose box is further away than the best so far cannot be nearer.
				if (BoxDistance(p, a, b, c) >= best)
					continue;
				best = Math.Min(best, T3DVector.Distance3D(p, ClosestOnTriangle(p, a, b, c)));
			}
			return best == double.MaxValue ? NO_VALUE : best;
		}

		private static double BoxDistance(T3DVector p, T3DVector a, T3DVector b, T3DVector c)
		{
			Func<double, double, double, double, double> gap = (v, x, y, z) => Math.Max(0, Math.Max(Math.Min(x, Math.Min(y, z)) - v, v - Math.Max(x, Math.Max(y, z))));
			double gx = gap(p.X, a.X, b.X, c.X), gy = gap(p.Y, a.Y, b.Y, c.Y), gz = gap(p.Z, a.Z, b.Z, c.Z);
			return Math.Sqrt(gx * gx + gy * gy + gz * gz);
		}

		/// <summary>The point of triangle abc nearest p (by the triangle's Voronoi regions).</summary>
		private static T3DVector ClosestOnTriangle(T3DVector p, T3DVector a, T3DVector b, T3DVector c)
		{
			T3DVector ab = b - a, ac = c - a, ap = p - a;
			double d1 = ab.DotProduct(ap), d2 = ac.DotProduct(ap);
			if (d1 <= 0 && d2 <= 0) return new T3DVector(a);
			T3DVector bp = p - b;
			double d3 = ab.DotProduct(bp), d4 = ac.DotProduct(bp);
			if (d3 >= 0 && d4 <= d3) return new T3DVector(b);
			double vc = d1 * d4 - d3 * d2;
			if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
			T3DVector cp = p - c;
			double d5 = ab.DotProduct(cp), d6 = ac.DotProduct(cp);
			if (d6 >= 0 && d5 <= d6) return new T3DVector(c);
			double vb = d5 * d2 - d1 * d6;
			if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
			double va = d3 * d6 - d5 * d4;
			if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			double den = 1.0 / (va + vb + vc);
			return a + ab * (vb * den) + ac * (vc * den);
		}

		private static BurdenValRec MakeStat(List<BurdenValRec> rows)
		{
			BurdenValRec stat = new BurdenValRec();
			List<BurdenValRec> valid = rows.Where(r => r.Burden != NO_VALUE).ToList();
			if (valid.Count == 0)
				return stat;
			stat.AvgBurden = valid.Average(r => r.Burden);
			BurdenValRec min = valid.OrderBy(r => r.Burden).First(), max = valid.OrderByDescending(r => r.Burden).First();
			stat.MinPBurden = min.Burden;
			stat.MinPBDepth = min.Dist;
			stat.MaxPBurden = max.Burden;
			stat.MaxPBDepth = max.Dist;
			return stat;
		}

		/// <summary>The depths where the burden is below the design minimum or above the design maximum (limits of 0 are not checked).</summary>
		private void MakeExceedance(List<T3DVector> burdenPoints)
		{
			_BurdenExceedance = new List<BurdenExceedanceRec>();
			if (_Hole == null)
				return;
			double minB = _Hole.GetDesignData().MinBurden, maxB = _Hole.GetDesignData().MaxBurden;
			for (int i = 0; i < _VertBurdenArray.Count; i++)
			{
				BurdenValRec r = _VertBurdenArray[i];
				if (r.Burden == NO_VALUE || burdenPoints[i] == null)
					continue;
				if ((minB > 0 && r.Burden < minB) || (maxB > 0 && r.Burden > maxB))
					_BurdenExceedance.Add(new BurdenExceedanceRec { BurdenPoint = burdenPoints[i], BurdenX = r.Burden, DepthX = r.Dist });
			}
		}

		private static BurdenValRec Copy(BurdenValRec r)
		{
			return new BurdenValRec
			{
				Dist = r.Dist, Burden = r.Burden, VertMinDist = r.VertMinDist, AbsVertMinDist = r.AbsVertMinDist, AvgBurden = r.AvgBurden,
				MinPBurden = r.MinPBurden, MinPBDepth = r.MinPBDepth, MaxPBurden = r.MaxPBurden, MaxPBDepth = r.MaxPBDepth
			};
		}

		#endregion

		#region Copy and serialisation

		public object Clone()
		{
			SPProfile p = new SPProfile();
			p.AssignData(this);
			return p;
		}

		public void AssignData(SPProfile other)
		{
			_Hole = other._Hole;
			_OwnedByHole = other._OwnedByHole;
			_Face = other._Face;
			_UseDevData = other._UseDevData;
			_VertProfile = other._VertProfile?.Select(p => new T3DVector(p)).ToList();
			_EditVertProfile = other._EditVertProfile?.Select(p => new T3DVector(p)).ToList();
			_VertBurdenArray = other._VertBurdenArray.Select(r => Copy(r)).ToList();
			_EditVertBurdenArray = other._EditVertBurdenArray.Select(r => Copy(r)).ToList();
			_VertBurdenStat = Copy(other._VertBurdenStat);
			_EditVertBurdenStat = Copy(other._EditVertBurdenStat);
			_BurdenExceedance = other._BurdenExceedance.Select(e => new BurdenExceedanceRec { BurdenPoint = new T3DVector(e.BurdenPoint), BurdenX = e.BurdenX, DepthX = e.DepthX }).ToList();
		}

		private static double[] Flat(List<T3DVector> pts)
		{
			return pts?.SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray();
		}

		private static List<T3DVector> Unflat(XmlExtendedReader rdr, string name)
		{
			double[] xyz = null;
			rdr.ReadArray(name, ref xyz);
			if (xyz == null || xyz.Length == 0)
				return null;
			List<T3DVector> pts = new List<T3DVector>();
			for (int i = 0; i + 2 < xyz.Length; i += 3)
				pts.Add(new T3DVector(xyz[i], xyz[i + 1], xyz[i + 2]));
			return pts;
		}

		/// <summary>The hole is not stored; the hole reading the profile sets itself as owner.</summary>
		public void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			_OwnedByHole = rdr.ReadBool("OwnedByHole", true);
			_UseDevData = rdr.ReadBool("UseDevData");
			_VertProfile = Unflat(rdr, "VertProfile");
			_EditVertProfile = Unflat(rdr, "EditVertProfile");
			rdr.ReadList("VertBurdens", _VertBurdenArray);
			rdr.ReadList("EditVertBurdens", _EditVertBurdenArray);
			_VertBurdenStat = rdr.ReadObjectValue("VertBurdenStat") as BurdenValRec ?? new BurdenValRec();
			_EditVertBurdenStat = rdr.ReadObjectValue("EditVertBurdenStat") as BurdenValRec ?? new BurdenValRec();
			rdr.ReadList("Exceedance", _BurdenExceedance);
		}

		public void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("OwnedByHole", _OwnedByHole);
			wrt.WriteValue("UseDevData", _UseDevData);
			wrt.WriteArray("VertProfile", Flat(_VertProfile));
			wrt.WriteArray("EditVertProfile", Flat(_EditVertProfile));
			wrt.WriteList("VertBurdens", _VertBurdenArray);
			wrt.WriteList("EditVertBurdens", _EditVertBurdenArray);
			wrt.WriteValue("VertBurdenStat", _VertBurdenStat);
			wrt.WriteValue("EditVertBurdenStat", _EditVertBurdenStat);
			wrt.WriteList("Exceedance", _BurdenExceedance);
		}

		#endregion
	}
}
