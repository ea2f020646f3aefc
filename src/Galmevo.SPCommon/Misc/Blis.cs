// Galmevo.SPCommon: the blast summary (BLIS data) stored beside the blast in its package on every normal save.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Galmevo.CommonDesign;

namespace Galmevo.SPCommon
{
	/// <summary>One hole of the BLIS data: position, geometry, explosives and nominal firing time.</summary>
	public class BlisHole
	{
		public string HoleID;
		public Guid HoleGuid;
		public int HoleType;
		public double X, Y, Z;
		public double Length;
		public double Angle;
		public double Bearing;
		public double Diameter;
		public double ExplosiveMass;
		/// <summary>Nominal firing time (ms); null when the hole is not fired.</summary>
		public double? FiringTime;
	}

	/// <summary>The blast's header and holes, written with XmlSerializer as BlisData.Xml.</summary>
	public class BlisBlastData
	{
		public Guid BlastGuid;
		public string Mine;
		public string Location;
		public string Customer;
		public string Comment;
		public DateTime? FiringTime;
		public int HoleCount;
		public double TotalExplosiveMass;
		[XmlArray("Holes"), XmlArrayItem("Hole")]
		public List<BlisHole> Holes = new List<BlisHole>();
	}

	/// <summary>Gathers the BLIS data of a blast.</summary>
	public class SPBlisInterface
	{
		public BlisBlastData GetData(SPBlast blast)
		{
			BlastHeader header = blast.BlastHeader;
			var data = new BlisBlastData
			{
				BlastGuid = header.Guid,
				Mine = header.Mine,
				Location = header.Location,
				Customer = header.Customer,
				Comment = header.Comment,
				FiringTime = header.FiringTime,
			};
			foreach (SPHole hole in blast.Entities().OfType<SPHole>())
			{
				data.Holes.Add(new BlisHole
				{
					HoleID = hole.HoleID,
					HoleGuid = hole.Guid,
					HoleType = hole.HoleType,
					X = hole.Coords.X,
					Y = hole.Coords.Y,
					Z = hole.Coords.Z,
					Length = hole.Length,
					Angle = hole.Angle,
					Bearing = hole.Bearing,
					Diameter = hole.Diameter,
					ExplosiveMass = hole.ExplWeight,
					FiringTime = hole.NominalTime < BaseNode.MAX_FIRING_TIME ? hole.NominalTime : (double?)null,
				});
			}
			data.HoleCount = data.Holes.Count;
			data.TotalExplosiveMass = data.Holes.Sum(h => h.ExplosiveMass);
			return data;
		}
	}
}
