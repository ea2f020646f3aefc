// Galmevo.EVLibrary: axis-aligned box (extents) grown point by point.
using System;

namespace Galmevo.EVLibrary
{
	/// <summary>
	/// Axis-aligned bounding box. It starts empty; each Include grows it. An empty prism has
	/// zero extents and its centre at the origin.
	/// </summary>
	public class T3DRectPrism
	{
		private bool _Empty = true;
		private T3DVector _MinPt = new T3DVector();
		private T3DVector _MaxPt = new T3DVector();

		public bool IsEmpty { get { return _Empty; } }
		public T3DVector MinPt { get { return _MinPt; } }
		public T3DVector MaxPt { get { return _MaxPt; } }
		public double MinX { get { return _MinPt.X; } }
		public double MinY { get { return _MinPt.Y; } }
		public double MinZ { get { return _MinPt.Z; } }
		public double MaxX { get { return _MaxPt.X; } }
		public double MaxY { get { return _MaxPt.Y; } }
		public double MaxZ { get { return _MaxPt.Z; } }
		public double XExtent { get { return _MaxPt.X - _MinPt.X; } }
		public double YExtent { get { return _MaxPt.Y - _MinPt.Y; } }
		public double ZExtent { get { return _MaxPt.Z - _MinPt.Z; } }
		/// <summary>Length of the horizontal diagonal, so a plan turned any way still fits.</summary>
		public double HorizExtent { get { return Math.Sqrt(XExtent * XExtent + YExtent * YExtent); } }

		private void Include(double x, double y, double z)
		{
			if (_Empty)
			{
				_MinPt.AssignValues(x, y, z);
				_MaxPt.AssignValues(x, y, z);
				_Empty = false;
				return;
			}
			_MinPt.AssignValues(Math.Min(_MinPt.X, x), Math.Min(_MinPt.Y, y), Math.Min(_MinPt.Z, z));
			_MaxPt.AssignValues(Math.Max(_MaxPt.X, x), Math.Max(_MaxPt.Y, y), Math.Max(_MaxPt.Z, z));
		}
		public void Include(T3DVector v)
		{
			if (v != null) Include(v.X, v.Y, v.Z);
		}
		public void Include(ICoordinateList list)
		{
			if (list != null && list.CoordsList != null)
				foreach (T3DVector v in list.CoordsList) Include(v);
		}

		/// <summary>Grows the box by d on every side (an empty box becomes a cube of side 2d about the origin).</summary>
		public void Inflate(double d)
		{
			if (_Empty) Include(0, 0, 0);
			_MinPt.AssignValues(_MinPt.X - d, _MinPt.Y - d, _MinPt.Z - d);
			_MaxPt.AssignValues(_MaxPt.X + d, _MaxPt.Y + d, _MaxPt.Z + d);
		}

		public T3DVector Centre() { return T3DVector.FindIntermediate(_MinPt, _MaxPt, 0.5); }
	}
}
