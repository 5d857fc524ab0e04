// Stand-in for the DecimalMath.DecimalEx package, which the package source here does not serve:
// only the two members that 001's SCValue calls.
namespace DecimalMath
{
	public static class DecimalEx
	{
		/// <summary>value rounded down to the given number of decimal places.</summary>
		public static decimal Floor(decimal value, int places)
		{
			var scale = Pow10(places);
			return decimal.Floor(value * scale) / scale;
		}

		/// <summary>value rounded up to the given number of decimal places.</summary>
		public static decimal Ceiling(decimal value, int places)
		{
			var scale = Pow10(places);
			return decimal.Ceiling(value * scale) / scale;
		}

		private static decimal Pow10(int places)
		{
			decimal scale = 1;
			for (int i = 0; i < places; i++)
				scale *= 10;
			return scale;
		}
	}
}
