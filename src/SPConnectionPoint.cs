using System;
using System.Windows.Forms;

using Galmevo.Utils;
using Adapa.Utils.IO;
using Adapa.WinForms;
using Galmevo.WinForms;
using Galmevo.EVLibrary;
using System.Collections.Generic;
using Galmevo.CommonDesign;
using Galmevo.RMLibrary;
using System.Collections;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Class definition for the connection point used in a overall blast that can be used to connect SPBlasts together
	/// These can be placed on the bench and will have exactly the same height as the contained holes and will trim the blast appropriately
	/// </summary>
	[XSerializable()]
	public class SPConnectionPoint : BaseNode
	{
		// identity data

		public const int CONN_RANK = 72;
		// how much different can the height of the hole be from the connection point (mm)
		private const double HEIGHT_MISMATCH_TOL = 50.0;

		#region constructors
		// xmldeserialise
		public SPConnectionPoint()
		{
			// A new GUID is made on every construction, including deserialisation; ReadXml then
			// overwrites it with the stored one.
			Guid = Guid.NewGuid();
		}


		/// <summary>
		/// Constructor used by the SIM and SPE packets to create a connection point from data of the connection they transmit
		/// </summary>
		/// <param name="coords"></param>
		/// <param name="layer"></param>
		public SPConnectionPoint(T3DVector coords, ILayer layer) : base(coords, layer)
		{
		}
		#endregion

		#region methods
		public void AdjustHeight(BaseNode node)
		{ 
			// The point takes the node's height exactly. The ties are then updated so their
			// geometry follows the new elevation.
			Coords.Z = node.Coords.Z;
			// adjust ties
			UpdateTies();
		}


		public bool HasHeightProblem(BaseNode node)
		{
			// A mismatch is reported only when the height gap is strictly over
			// HEIGHT_MISMATCH_TOL. A gap equal to the tolerance passes.
			return System.Math.Abs(Coords.Z - node.Coords.Z) > HEIGHT_MISMATCH_TOL;
		}
		#endregion


		#region Overrides
		public override string ToString()
		{
			return "SPConnectionPoint";
		}


		// label for design objects etc.
		public override string GetID()
		{
			return "Connection point";
		}


		public override void AfterMove()
		{
			base.AfterMove();
		}


		/// <summary>
		/// Make a copy of the point
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// make the container
			SPConnectionPoint returnValue = new SPConnectionPoint();
			returnValue.AssignData(this);
			return returnValue;
		}


		// return the parent collection
		protected override IList GetCollection()
		{
			if (Owner != null && Owner is SPBaseBlast)
				return (Owner as SPBaseBlast).Nodes;
			return null;
		}


		/// <summary>
		/// Copy the data in anObj
		/// </summary>
		/// <param name="anObj">a SPConnectionPoint object</param>
		/// <param name="assignType">make new guids or copy the guids as is</param>
		public override void AssignData(object anObj, UndoManager.AssignDataType assignType)
		{
			// Nothing beyond the base data is copied. A clone keeps the GUID from its own
			// constructor, not the source's.
			base.AssignData(anObj, assignType);
			SPConnectionPoint cp = anObj as SPConnectionPoint;
			if (null == cp)
				throw new System.Exception("ConnectionPoint.AssignData anObj is not a ConnectionPoint");
			// don't copy the guid it must be unique!
		}

		/// <summary>
		/// Read the object data from the xml document, this assumes that the parent classes read their own data
		/// </summary>
		/// <param name="reader">xml text reader</param>
		public override void ReadXml(System.Xml.XmlReader reader)
		{
			XmlExtendedReader reader1 = reader as XmlExtendedReader;
			base.ReadXml(reader);
			// get info on the point
			_Guid = reader1.ReadGuid("Guid");
			// An empty stored GUID is replaced with a new one, so no two points share the empty
			// value.
			if (Guid == System.Guid.Empty) 
			{
				// this is an "in the field" updated file that has no guid and the connection thing will be relinked
				// to new connections by distance (make a new guid just in case)
				_Guid = System.Guid.NewGuid();
            }
		}


		/// <summary>
		/// Write the object data to the XmlWriter - not as a serialization
		/// </summary>
		/// <param name="writer">xml text writer</param>
		public override void WriteXml(System.Xml.XmlWriter writer)
		{
			XmlExtendedWriter writer1 = writer as XmlExtendedWriter;
			base.WriteXml(writer);
			// save the guid
			writer1.WriteValue("Guid", _Guid);
		}


		public override void Move(T3DVector offset, int grip)
		{
			base.Move(offset, grip);
			this.AfterMove();
        }


		public override bool Edit(ToolManager manager, List<BaseEntity> group, IViewObject editViewObj, int grip)
		{
			return Forms.frmEditConnectionPointDlg.Execute(AppUtils.MainForm, Owner, group);
		}


		public override string CopyText()
		{
			return string.Format("{0:f3}\t{1:f3}\t{2:f3}", _Coords.X, _Coords.Y, _Coords.Z);
		}


		public override void AddInformation(List<string> info, int grip)
		{
			info.Add(Galmevo.SPCommon.Properties.StrResources.stConnPoint);
			info.Add(UIEditControlsMgr.ShowCoords(null, Coords.X, Coords.Y, Coords.Z));
			info.Add("Nominal time " + _NominalTime.ToString("f0"));
			info.Add("Mean time " + _MeanTime.ToString("f2"));
			base.AddInformation(info, grip);
		}


		public override string GetStatusString()
		{
			return Galmevo.SPCommon.Properties.StrResources.stConnPoint;
		}


		public override IViewObject GetViewObject(IDataView viewer)
		{
			if (viewer is EVOpenGLControl)
				return new SPConnPointViewObj(this, viewer);
			return null;
		}


		public override void DeleteSelector(RMISSelector selector)
		{
			// The loop runs in reverse because Delete may remove the tie from _ForwardTies while
			// it is being iterated.
			for (int i = _ForwardTies.Count - 1; i >= 0; i--)
			{
				if (_ForwardTies[i] is SPTie && (_ForwardTies[i] as SPTie).Selector == selector)
					_ForwardTies[i].Delete(true, false);
			}
		}


		public override void PrintRender(System.Drawing.Graphics gr, System.Drawing.Rectangle rect, IScalePrintViewport viewport, float screenPrint)
		{
			// overrides may change the colour etc
			System.Drawing.Color LineColour, NumberColor;
			LineColour = (viewport.BlackAndWhite) ? System.Drawing.Color.Black : Layer.LayerColor;
			NumberColor = (viewport.BlackAndWhite) ? System.Drawing.Color.Black : System.Drawing.Color.Red;

			using (System.Drawing.Pen defaultPen = new System.Drawing.Pen(LineColour))
			using (System.Drawing.Brush defaultBrush = new System.Drawing.SolidBrush(LineColour))
			{
				System.Drawing.Point p = viewport.WorldToRect(_Coords, rect);
				gr.DrawEllipse(defaultPen, p.X - 2, p.Y - 2, 5, 5);
				gr.FillEllipse(defaultBrush, p.X - 2, p.Y - 2, 5, 5);
				if (Layer.ShowLabels == false)
					return;

				TextBlock textBlockFt = TextBlock.CreateLeftBlock();
				if ((Owner as SPBaseBlast).HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.SurfaceNominal))
				{
					// Times at or above MAX_FIRING_TIME show " - " in place of a number.
					if (_NominalTime < MAX_FIRING_TIME)
						textBlockFt.Add(_NominalTime.ToString("F0"), NumberColor, System.Drawing.Color.White);
					else
						textBlockFt.Add(" - ", NumberColor, System.Drawing.Color.White);
				}

				TextBlock textBlockFc = TextBlock.CreateRightBlock();
				if ((Owner as SPBaseBlast).HoleVisibilityMgr.IsVisible(SPHoleVisibilityType.Elevation))
					textBlockFc.Add(UIEditControlsMgr.DecimalFormatStr("COORD", _Coords.Z, UnitType.utLength), LineColour, System.Drawing.Color.White);

				System.Drawing.Point centre = viewport.WorldToRect(_Coords, rect);

				System.Drawing.SizeF tS = gr.MeasureString("A", viewport.TextPrintFont);
				// The text offsets are in half character widths or heights, measured on "A". With
				// a width of 10 and TextXOffset 3, xOfs is 15.
				int xOfs = Convert.ToInt32(tS.Width * Convert.ToSingle((Owner as SPBaseBlast).HoleVisibilityMgr.TextXOffset)/2.0);
				int yOfs = Convert.ToInt32(tS.Height * Convert.ToSingle((Owner as SPBaseBlast).HoleVisibilityMgr.TextYOffset)/2.0);

				textBlockFt.PrintRender(gr, viewport, centre, xOfs, yOfs, (Owner as SPBaseBlast).HoleVisibilityMgr.TextAngle, screenPrint);
				// The elevation block uses the negated x offset, so it is mirrored to the other
				// side of the point from the firing time.
				textBlockFc.PrintRender(gr, viewport, centre, -xOfs, yOfs, (Owner as SPBaseBlast).HoleVisibilityMgr.TextAngle, screenPrint);
			}
		}


		// allow to be seen in bitmap dumps
		public override bool IsVisible()
		{
			if (!base.IsVisible())
				return false;
			// On top of the base visibility, the point follows the hole visibility filter for its
			// hole and material type, with all hole states allowed.
			return (Owner as SPBaseBlast).HoleVisibilityMgr.IsHoleVisible(GetHoleType(), GetMaterialType(), false, 0,
				Classes.CosmosHoleStateFlags.All);
		}
		#endregion
	}
}
