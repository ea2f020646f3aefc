// Galmevo.SPCommon: SPHole piece: the hole's row of the blast reports.
using Galmevo.SPReporting.Classes;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
	public partial class SPHole
	{
		/// <summary>The hole's report row: ID, row, collar, length, angle, bearing, diameter, stemming and explosive mass, in display units.</summary>
		protected override void MakeReportItem()
		{
			ReportData = new RPTHole
			{
				HoleID = HoleID,
				RowID = RowID,
				X = UnitsMgr.Convert(Coords.X, UnitType.Distance),
				Y = UnitsMgr.Convert(Coords.Y, UnitType.Distance),
				Z = UnitsMgr.Convert(Coords.Z, UnitType.Distance),
				Length = UnitsMgr.Convert(Length, UnitType.Distance),
				Angle = UnitsMgr.Convert(Angle, UnitType.Angle),
				Bearing = UnitsMgr.Convert(Bearing, UnitType.Angle),
				Diameter = UnitsMgr.Convert(Diameter, UnitType.Diameter),
				Stemming = UnitsMgr.Convert(StemmingDepth(), UnitType.Distance),
				ExplosiveWeight = UnitsMgr.Convert(Loading.ExplosiveWeight, UnitType.Mass),
			};
		}
	}
}
