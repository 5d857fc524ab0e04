using System;

namespace cssys
{
	public static class ValueUtil
	{
		/// <summary>v held between min and max.</summary>
		public static double Clamp(double v, double min, double max)
		{
			return Math.Min(Math.Max(v, min), max);
		}
	}
}
