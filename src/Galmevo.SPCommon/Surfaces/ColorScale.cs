// Galmevo.SPCommon: a three-colour scale (low, typical, high) used to colour surfaces by burden.
using System;
using System.Drawing;

namespace Galmevo.SPCommon
{
	/// <summary>
	/// Colours a value from the low colour at the minimum, through the typical colour at the
	/// nominal value, to the high colour at the maximum, blending each channel linearly.
	/// </summary>
	public class ColorScale
	{
		private readonly Color _Min, _Mid, _Max;

		public ColorScale(Color minColor, Color midColor, Color maxColor)
		{
			_Min = minColor;
			_Mid = midColor;
			_Max = maxColor;
		}

		/// <summary>The colour of value on the scale min - nominal - max; values outside take the end colours.</summary>
		public Color ClippedColorInRange(double value, double min, double nominal, double max)
		{
			if (value <= min)
				return _Min;
			if (value >= max)
				return _Max;
			if (value <= nominal)
				return Blend(_Min, _Mid, nominal > min ? (value - min) / (nominal - min) : 1);
			return Blend(_Mid, _Max, max > nominal ? (value - nominal) / (max - nominal) : 1);
		}

		private static Color Blend(Color a, Color b, double t)
		{
			Func<int, int, int> mix = (x, y) => (int)Math.Round(x + (y - x) * t);
			return Color.FromArgb(mix(a.A, b.A), mix(a.R, b.R), mix(a.G, b.G), mix(a.B, b.B));
		}
	}
}
