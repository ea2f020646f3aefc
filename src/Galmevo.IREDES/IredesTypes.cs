// Galmevo.IREDES: the IREDES drill-plan exchange types built from holes and tunnel profile lines.
using System;
using Galmevo.EVLibrary;

namespace Galmevo.IREDES
{
	/// <summary>IREDES document versions.</summary>
	public enum DocumentVersion
	{
		Version_1_2,
		Version_2_0,
	}

	public static class Versions
	{
		public const DocumentVersion Version_1_2 = DocumentVersion.Version_1_2;
	}

	/// <summary>Order of the coordinates written: YXZ gives northing before easting.</summary>
	public enum ExportCoordinateSystem
	{
		XYZ,
		YXZ,
	}

	/// <summary>The kind of hole in the drill plan.</summary>
	public enum TypeOfHole
	{
		Others,
	}

	/// <summary>The kind of drill bit.</summary>
	public enum DrBitType
	{
		Others,
	}

	/// <summary>A short text value.</summary>
	public class IRTextShort
	{
		public string Value;

		public IRTextShort(string value)
		{
			Value = value ?? "";
		}

		public override string ToString() => Value;
	}

	/// <summary>A hole's identifier in the drill plan ("hole:row" in version 2.0).</summary>
	public class DRHoleID : IRTextShort
	{
		public DRHoleID(string value) : base(value)
		{
		}
	}

	/// <summary>The drill bit diameter (millimetres).</summary>
	public class DrillBitDia
	{
		public double Value;

		public DrillBitDia(double value)
		{
			Value = value;
		}
	}

	/// <summary>The inverse of a line's radius of curvature (0 for a straight line).</summary>
	public class InvertedRadius
	{
		public double Value;

		public InvertedRadius(double value)
		{
			Value = value;
		}
	}

	/// <summary>A point of an IREDES document.</summary>
	public class IRPoint3D
	{
		public double _PointX;
		public double _PointY;
		public double _PointZ;

		public void AssignValues(double x, double y, double z)
		{
			_PointX = x;
			_PointY = y;
			_PointZ = z;
		}
	}

	/// <summary>A hole of an IREDES drill plan: names, collar and toe, bit diameter and type.</summary>
	public class DRHoleType
	{
		public IRTextShort _HoleName;
		public DRHoleID _HoleID;
		public IRPoint3D _StartPoint = new IRPoint3D();
		public IRPoint3D _EndPoint = new IRPoint3D();
		public DrillBitDia _DrillBitDia;
		public TypeOfHole _TypeOfHole;
		public DrBitType _DrillBitType;
	}

	/// <summary>A line of a tunnel profile as IREDES writes it (ids and link number as text).</summary>
	public class IRLineType
	{
		public IRTextShort _LineSegID = new IRTextShort("");
		public IRPoint3D _StartPoint = new IRPoint3D();
		public IRPoint3D _EndPoint = new IRPoint3D();
		public InvertedRadius _InvertedRadius = new InvertedRadius(0.0);
		public IRTextShort _LinkNumber = new IRTextShort("");
	}

	/// <summary>A line of a tunnel profile as kept with the blast; a link number of -1 means no link.</summary>
	public class IredesProfileLineType : ICloneable
	{
		public int _LineSegID;
		public T3DVector _StartPoint = new T3DVector();
		public T3DVector _EndPoint = new T3DVector();
		public double _InvertedRadius;
		public int _LinkNumber = -1;

		public object Clone()
		{
			var copy = (IredesProfileLineType)MemberwiseClone();
			copy._StartPoint = new T3DVector();
			copy._StartPoint.AssignValues(_StartPoint.X, _StartPoint.Y, _StartPoint.Z);
			copy._EndPoint = new T3DVector();
			copy._EndPoint.AssignValues(_EndPoint.X, _EndPoint.Y, _EndPoint.Z);
			return copy;
		}
	}
}
