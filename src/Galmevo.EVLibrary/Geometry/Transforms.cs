// Galmevo.EVLibrary: affine 3D transforms (translate/rotate chains) and polar (bearing/angle/length) vectors.
using System;
using System.Xml;
using Adapa.Utils.IO;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// A transform between world and view coordinates. Subclasses change a vector in place;
	/// Transform and Invert return transformed copies.
	/// </summary>
	public abstract class T3DBaseViewTrans
	{
		public abstract void ApplyTransform(T3DVector v);
		public abstract void ApplyInversion(T3DVector v);

		public T3DVector Transform(T3DVector v)
		{
			T3DVector r = new T3DVector(v);
			ApplyTransform(r);
			return r;
		}
		public T3DVector Invert(T3DVector v)
		{
			T3DVector r = new T3DVector(v);
			ApplyInversion(r);
			return r;
		}
	}

	/// <summary>
	/// A chain of translations and right-handed rotations applied to points in the order they were
	/// added (the first call acts first). ApplyInversion undoes the whole chain.
	/// </summary>
	public class T3DTransform : T3DBaseViewTrans
	{
		// Row-major 3x3 rotation part and translation: p' = M p + T.
		private double[] _M = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		private double[] _T = new double[3];

		public void Translate(double dx, double dy, double dz)
		{
			_T[0] += dx; _T[1] += dy; _T[2] += dz;
		}
		public void Translate(T3DVector v) { Translate(v.X, v.Y, v.Z); }

		/// <summary>Rotates by angle (radians, anticlockwise seen from +Z) about the Z axis.</summary>
		public void RotateAboutZ(double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			Compose(new double[] { c, -s, 0, s, c, 0, 0, 0, 1 });
		}
		public void RotateAboutY(double angle)
		{
			double c = Math.Cos(angle), s = Math.Sin(angle);
			Compose(new double[] { c, 0, s, 0, 1, 0, -s, 0, c });
		}

		// Appends rotation R after the current chain: p' = R (M p + T).
		private void Compose(double[] r)
		{
			double[] m = new double[9];
			double[] t = new double[3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
					m[i * 3 + j] = r[i * 3] * _M[j] + r[i * 3 + 1] * _M[3 + j] + r[i * 3 + 2] * _M[6 + j];
				t[i] = r[i * 3] * _T[0] + r[i * 3 + 1] * _T[1] + r[i * 3 + 2] * _T[2];
			}
			_M = m;
			_T = t;
		}

		/// <summary>Stores the composed rotation and translation.</summary>
		public void WriteXml(XmlWriter writer)
		{
			XmlExtendedWriter wr = (XmlExtendedWriter)writer;
			wr.WriteArray("M", _M);
			wr.WriteArray("T", _T);
		}

		public void ReadXml(XmlReader reader)
		{
			XmlExtendedReader rd = (XmlExtendedReader)reader;
			rd.ReadArray("M", ref _M);
			rd.ReadArray("T", ref _T);
			if (_M == null || _M.Length != 9) _M = new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
			if (_T == null || _T.Length != 3) _T = new double[3];
		}

		/// <summary>Marks the chain as complete. The matrix is kept composed as steps are added, so nothing more is needed.</summary>
		public void ReadyToUse() { }

		public override void ApplyTransform(T3DVector v)
		{
			double x = v.X, y = v.Y, z = v.Z;
			v.X = _M[0] * x + _M[1] * y + _M[2] * z + _T[0];
			v.Y = _M[3] * x + _M[4] * y + _M[5] * z + _T[1];
			v.Z = _M[6] * x + _M[7] * y + _M[8] * z + _T[2];
		}

		/// <summary>p = Mᵀ (p' - T), since M is a pure rotation.</summary>
		public override void ApplyInversion(T3DVector v)
		{
			double x = v.X - _T[0], y = v.Y - _T[1], z = v.Z - _T[2];
			v.X = _M[0] * x + _M[3] * y + _M[6] * z;
			v.Y = _M[1] * x + _M[4] * y + _M[7] * z;
			v.Z = _M[2] * x + _M[5] * y + _M[8] * z;
		}
	}

	/// <summary>
	/// The transform a blast carries between its local grid and another coordinate system. It is
	/// stored with the blast; a new blast has the identity transform.
	/// </summary>
	public class EVSpatialTransform : T3DTransform
	{
	}

	/// <summary>
	/// A line from a start point given by a bearing (radians clockwise from north), an angle from
	/// the vertical (+Z; π points straight down) and a length.
	/// </summary>
	public class PolarVector
	{
		private T3DVector _Start = new T3DVector();
		private T3DVector _Delta = new T3DVector(0, 0, 1);

		public PolarVector() { }
		public PolarVector(T3DVector start, T3DVector end)
		{
			AssignStart(start);
			AssignEnd(end);
		}
		public PolarVector(T3DVector start, double horzAngle, double vertAngle, double length)
		{
			AssignStart(start);
			AssignFromAngles(horzAngle, vertAngle, length);
		}

		public T3DVector StartPt { get { return new T3DVector(_Start); } }
		public T3DVector EndPt { get { return _Start.Add(_Delta); } }
		/// <summary>End minus start.</summary>
		public T3DVector Delta { get { return new T3DVector(_Delta); } }

		/// <summary>Moves the start; the direction and length stay.</summary>
		public void AssignStart(T3DVector start) { _Start.AssignData(start); }
		/// <summary>Keeps the start and points the vector at end.</summary>
		public void AssignEnd(T3DVector end) { _Delta = end.Sub(_Start); }
		public void AssignFromAngles(double horzAngle, double vertAngle, double length)
		{
			double s = Math.Sin(vertAngle);
			_Delta = new T3DVector(length * s * Math.Sin(horzAngle), length * s * Math.Cos(horzAngle), length * Math.Cos(vertAngle));
		}
		public void GetEndPoint(T3DVector result) { result.AssignData(EndPt); }
		/// <summary>Bearing of the vector, radians clockwise from north, in [0, 2π).</summary>
		public double HorzAngle() { return _Delta.HorzAngle(); }
	}
}
