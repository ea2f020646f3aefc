// Galmevo.SPCommon: a section line of a blast (A to A'), along which holes are viewed in section.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Adapa.Utils.IO;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// A section line from StartCoords to EndCoords, labelled ID at the start and ID' at the end.
	/// Grip 0 is the start, grip 1 the end.
	/// </summary>
	[XSerializable()]
	public class SPSectionClass : BaseEntity
	{
		private T3DVector _StartCoords = new T3DVector();
		private T3DVector _EndCoords = new T3DVector();
		private string _ID = "";

		public SPSectionClass() { }

		public T3DVector StartCoords
		{
			get { return _StartCoords; }
			// Null becomes a new default vector, so the ends are never null; any other value is
			// stored as the same object, not copied, so later changes to it also move this end.
			set { _StartCoords = value ?? new T3DVector(); }
		}

		public T3DVector EndCoords
		{
			get { return _EndCoords; }
			set { _EndCoords = value ?? new T3DVector(); }
		}

		public string ID
		{
			get { return _ID; }
			set { _ID = value ?? ""; }
		}

		public override IEnumerable<T3DVector> GetExtentPoints()
		{
			yield return _StartCoords;
			yield return _EndCoords;
		}

		public override int GripCount()
		{
			return 2;
		}

		public override T3DVector GetGrip(int grip)
		{
			// Any grip other than 1, including out-of-range numbers, returns the start point.
			return grip == 1 ? _EndCoords : _StartCoords;
		}

		/// <summary>
		/// Grip 0 moves only the start and grip 1 only the end; any other grip number moves both
		/// ends, shifting the whole line by the offset.
		/// </summary>
		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			if (grip != 1)
				_StartCoords.AddVector(offset);
			if (grip != 0)
				_EndCoords.AddVector(offset);
		}

		public override void TransformMove(T3DTransform aMoveTrans, double scale, double angle, T3DTransform rotation, bool provUndo)
		{
			// Both ends go through aMoveTrans; scale, angle and rotation are passed only to the
			// base.
			base.TransformMove(aMoveTrans, scale, angle, rotation, provUndo);
			aMoveTrans.ApplyTransform(_StartCoords);
			aMoveTrans.ApplyTransform(_EndCoords);
		}

		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPSectionViewObj(this, viewer);
			return null;
		}

		public override string GetID()
		{
			return "Section " + _ID;
		}

		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(GetID());
			info.Add(string.Format("Length {0:f1}", T3DVector.Distance2D(_StartCoords, _EndCoords)));
			base.AddInformation(info, grip);
		}

		public override void PrintRender(Graphics gr, Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			// The pen is at least 0.1 wide so a very small screenPrint still draws a line; the
			// using block disposes it after drawing.
			using (Pen pen = new Pen(GetColor(false, true), Math.Max(0.1f, screenPrint)))
				gr.DrawLine(pen, viewport.WorldToRect(_StartCoords, rect), viewport.WorldToRect(_EndCoords, rect));
		}

		public override object Clone()
		{
			SPSectionClass s = new SPSectionClass();
			// Going through AssignData gives the clone its own end vectors, so moving one section
			// does not move the other.
			s.AssignData(this, UndoManager.AssignDataType.Normal);
			return s;
		}

		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			// The base takes its data before the type check, so a wrong type throws only after
			// that.
			base.AssignData(anObj, assignType);
			SPSectionClass s = anObj as SPSectionClass;
			if (s == null)
				throw new ArgumentException("SPSectionClass.AssignData from a non section object");
			// The ends are copied into new vectors because Move changes them in place through
			// AddVector.
			_StartCoords = new T3DVector(s._StartCoords);
			_EndCoords = new T3DVector(s._EndCoords);
			_ID = s._ID;
		}

		public override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			XmlExtendedReader rdr = reader as XmlExtendedReader;
			// The keys here must match those written in WriteXml, with the base data read first as
			// it is written first.
			_ID = rdr.ReadString("ID", "");
			_StartCoords = new T3DVector(rdr.ReadDouble("SX"), rdr.ReadDouble("SY"), rdr.ReadDouble("SZ"));
			_EndCoords = new T3DVector(rdr.ReadDouble("EX"), rdr.ReadDouble("EY"), rdr.ReadDouble("EZ"));
		}

		public override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			XmlExtendedWriter wrt = writer as XmlExtendedWriter;
			wrt.WriteValue("ID", _ID);
			wrt.WriteValue("SX", _StartCoords.X);
			wrt.WriteValue("SY", _StartCoords.Y);
			wrt.WriteValue("SZ", _StartCoords.Z);
			wrt.WriteValue("EX", _EndCoords.X);
			wrt.WriteValue("EY", _EndCoords.Y);
			wrt.WriteValue("EZ", _EndCoords.Z);
		}
	}
}
