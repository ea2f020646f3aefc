// Galmevo.SPCommon: a timed value of a hole's exception history (temperature, length, water), charted by the exception view.
using System;

namespace Galmevo.SPCommon
{
	public partial class SPHole
	{
		/// <summary>A measured value and when it was taken; the chart binds to these member names.</summary>
		public class ExceptionHistoryItem
		{
			public DateTime _Timestamp { get; set; }
			public double _Value { get; set; }
		}
	}
}
