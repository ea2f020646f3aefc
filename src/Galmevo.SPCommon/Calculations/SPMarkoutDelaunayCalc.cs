// Galmevo.SPCommon: the markout of every hole at its collar (burdens and spacings from the triangulated collars).
using System.Collections.Generic;
using Galmevo.EVLibrary;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Triangulates the hole collars and reads each hole's front and back burden and left and
	/// right spacing against its slice (firing) direction.
	/// </summary>
	public class SPMarkoutDelaunayCalc : BaseCalculation
	{
		const int RECALC_MASK = SPInvalidationSet.INVLD_ADDDELETE | SPInvalidationSet.INVLD_HOLEDATA | SPInvalidationSet.INVLD_MARKOUT;

		readonly Dictionary<SPHole, SPMarkoutRecord> _Markout = new Dictionary<SPHole, SPMarkoutRecord>();
		SPBHoleDelaunay _Delaunay;

		/// <summary>The collar triangulation of the last calculation (null before the first).</summary>
		public SPBHoleDelaunay Delaunay
		{
			get { return _Delaunay; }
		}

		/// <summary>Each hole's collar markout from the last calculation.</summary>
		public Dictionary<SPHole, SPMarkoutRecord> Markout
		{
			get { return _Markout; }
		}

		public override void Update(IInvalidationSet mask, List<string> problems)
		{
			if (mask.IsInvalid(RECALC_MASK))
				StartCalculation(problems);
		}

		protected override void DoCalculation(List<string> problems)
		{
			_Markout.Clear();
			SPBlast blast = Owner as SPBlast;
			if (blast == null)
				return;
			_Delaunay = new SPBHoleDelaunay(blast.GetHoleList(), 0, null, false);
			for (int i = 0; i < _Delaunay.NumPoints; i++)
			{
				SPHole hole = _Delaunay.HoleAt(i);
				if (hole == null)
					continue;
				var rec = new SPMarkoutRecord();
				_Delaunay.FillMarkoutRec(i, rec);
				if (_Delaunay.GetMarkOut2(i, hole.SliceDir, out double f, out double b, out double l, out double r, out double nd, out int ni))
				{
					rec.FBurden = f;
					rec.BBurden = b;
					rec.LSpace = l;
					rec.RSpace = r;
					rec.NearestHoleDistance = nd;
					rec.NearestHoleIndex = ni;
				}
				_Markout[hole] = rec;
			}
		}
	}
}
