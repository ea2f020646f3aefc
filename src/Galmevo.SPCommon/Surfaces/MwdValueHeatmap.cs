// Galmevo.SPCommon: a plan heatmap of the holes' MWD (gamma) log values at one elevation.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon.Classes
{
	/// <summary>
	/// Where each logged hole crosses an elevation, the value of its first log there; the values
	/// are triangulated between the holes and drawn coloured from blue (lowest) to red (highest).
	/// </summary>
	public class MwdValueHeatmap : DelaunayHeatmap, IDisposable
	{
		private const byte ALPHA = 160;

		// The same points with the log value as their height: interpolates the values.
		private EVDelaunay _Values;
		private double _Min, _Max;

		private MwdValueHeatmap(EVOpenGLControl glcontrol, List<T3DVector> points, List<T3DVector> values) : base(glcontrol, ALPHA)
		{
			Delaunay = new EVDelaunay(points, true);
			_Values = new EVDelaunay(values, true);
			_Min = values.Min(v => v.Z);
			_Max = values.Max(v => v.Z);
			if (_Max - _Min < 1e-9)
				_Max = _Min + 1;
		}

		/// <summary>The heatmap of the blast's logged holes at the elevation; null when fewer than three holes give a value.</summary>
		public static MwdValueHeatmap FromBlast(EVOpenGLControl glcontrol, SPBlast blast, double elevation)
		{
			List<T3DVector> points = new List<T3DVector>(), values = new List<T3DVector>();
			foreach (SPHole hole in blast.Entities().OfType<SPHole>())
			{
				SPGammaLog log = hole.SPGammaLog;
				if (log == null || log.Count == 0 || log.LogData[0].Data.Count == 0)
					continue;
				double top = hole.Coords.Z, bottom = hole.ToePt.Z;
				if (top - bottom < 1e-6 || elevation > top || elevation < bottom)
					continue;
				double depth = hole.Length * (top - elevation) / (top - bottom);
				double value = log.LogData[0].GetValue(depth);
				if (value < 0)
					continue;
				T3DVector p = hole.GetPointDownHole(depth);
				p.Z = elevation;
				points.Add(p);
				values.Add(new T3DVector(p.X, p.Y, value));
			}
			if (points.Count < 3)
				return null;
			MwdValueHeatmap map = new MwdValueHeatmap(glcontrol, points, values);
			return map.Delaunay.NumValidTri > 0 ? map : null;
		}

		/// <summary>The interpolated value at the point in plan; -1 off the heatmap.</summary>
		public double GetValue(T3DVector pt)
		{
			if (_Values == null || pt == null)
				return -1;
			T3DVector p = new T3DVector(pt);
			int tri = -1;
			return _Values.CalcElevation(p, ref tri) ? p.Z : -1;
		}

		protected override Color GetColor(T3DVector p)
		{
			double v = GetValue(p);
			if (v < 0)
				v = _Min;
			double f = Math.Min(Math.Max((v - _Min) / (_Max - _Min), 0), 1);
			return ColorFromHSV((1 - f) * 240, 1, 1, _Alpha);
		}

		public void Dispose()
		{
			_Values = null;
			Delaunay = null;
		}
	}
}
