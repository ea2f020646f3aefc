// Galmevo.EVLibrary: 3D vector maths used by the blast entities.
using System;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// A point or direction in world space (X east, Y north, Z up). Methods named *Vector, Scale,
	/// Rotate, Normalize and Assign* change this vector; Add, Sub, Normalized and the operators
	/// return a new one.
	/// </summary>
	public class T3DVector : ICloneable
	{
		public double X;
		public double Y;
		public double Z;

		public T3DVector() { }
		public T3DVector(double x, double y, double z) { X = x; Y = y; Z = z; }
		public T3DVector(T3DVector v) { AssignData(v); }

		public static T3DVector XUnitVector { get { return new T3DVector(1, 0, 0); } }
		public static T3DVector ZUnitVector { get { return new T3DVector(0, 0, 1); } }

		public object Clone() { return new T3DVector(this); }

		public void AssignData(T3DVector v) { X = v.X; Y = v.Y; Z = v.Z; }
		public void AssignValues(T3DVector v) { AssignData(v); }
		public void AssignValues(double x, double y, double z) { X = x; Y = y; Z = z; }

		public void AddVector(T3DVector v) { X += v.X; Y += v.Y; Z += v.Z; }
		public void SubVector(T3DVector v) { X -= v.X; Y -= v.Y; Z -= v.Z; }
		public void Scale(double f) { X *= f; Y *= f; Z *= f; }

		public T3DVector Add(T3DVector v) { return new T3DVector(X + v.X, Y + v.Y, Z + v.Z); }
		public T3DVector Add(double dx, double dy, double dz) { return new T3DVector(X + dx, Y + dy, Z + dz); }
		public T3DVector Sub(T3DVector v) { return new T3DVector(X - v.X, Y - v.Y, Z - v.Z); }
		public static T3DVector Add(T3DVector a, T3DVector b) { return a.Add(b); }

		public double Magnitude() { return Math.Sqrt(X * X + Y * Y + Z * Z); }
		public double Magnitude2D() { return Math.Sqrt(X * X + Y * Y); }
		public double DotProduct(T3DVector v) { return X * v.X + Y * v.Y + Z * v.Z; }
		public static T3DVector CrossProduct(T3DVector a, T3DVector b)
		{
			return new T3DVector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>Makes this a unit vector; a zero vector stays zero.</summary>
		public void Normalize()
		{
			double m = Magnitude();
			if (m > 0) Scale(1.0 / m);
		}
		public T3DVector Normalized()
		{
			T3DVector r = new T3DVector(this);
			r.Normalize();
			return r;
		}

		/// <summary>Bearing of the horizontal part, radians clockwise from north (+Y), in [0, 2π).</summary>
		public double HorzAngle()
		{
			double a = Math.Atan2(X, Y);
			return a < 0 ? a + 2 * Math.PI : a;
		}

		/// <summary>Right-handed rotation of this vector by angle (radians) about the given axis through the origin.</summary>
		public void Rotate(T3DVector axis, double angle)
		{
			T3DVector k = axis.Normalized();
			double c = Math.Cos(angle), s = Math.Sin(angle);
			T3DVector kxv = CrossProduct(k, this);
			double kv = k.DotProduct(this) * (1 - c);
			AssignValues(X * c + kxv.X * s + k.X * kv, Y * c + kxv.Y * s + k.Y * kv, Z * c + kxv.Z * s + k.Z * kv);
		}

		public static double Distance2D(T3DVector a, T3DVector b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}
		public static double Distance3D(T3DVector a, T3DVector b)
		{
			double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
			return Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		/// <summary>Point at fraction t (clamped to 0..1) of the way from a to b.</summary>
		public static T3DVector FindIntermediate(T3DVector a, T3DVector b, double t)
		{
			return FindIntermediateFull(a, b, Math.Max(0, Math.Min(1, t)));
		}
		/// <summary>Point at fraction t along the full line through a and b (t may fall outside 0..1).</summary>
		public static T3DVector FindIntermediateFull(T3DVector a, T3DVector b, double t)
		{
			return new T3DVector(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
		}
		/// <summary>Point at 3D distance step from a toward b, on the full line (may pass b); a itself when a = b.</summary>
		public static T3DVector FindIntermediateAtStepFull(T3DVector a, T3DVector b, double step)
		{
			double len = Distance3D(a, b);
			return len > 0 ? FindIntermediateFull(a, b, step / len) : new T3DVector(a);
		}

		public static T3DVector operator +(T3DVector a, T3DVector b) { return a.Add(b); }
		public static T3DVector operator -(T3DVector a, T3DVector b) { return a.Sub(b); }
		public static T3DVector operator *(double f, T3DVector a) { return new T3DVector(a.X * f, a.Y * f, a.Z * f); }
		public static T3DVector operator *(T3DVector a, double f) { return f * a; }

		/// <summary>The coordinates as text, "x, y, z" to three decimals.</summary>
		public string asCoordsText() { return string.Format("{0:F3}, {1:F3}, {2:F3}", X, Y, Z); }

		public override string ToString() { return string.Format("{0}, {1}, {2}", X, Y, Z); }
	}
}
