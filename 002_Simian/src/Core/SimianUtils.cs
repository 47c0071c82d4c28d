/*
 * Packs bounded values into one int as mixed-radix digits and unpacks them last-first: 3 (range 4)
 * then 7 (range 10) gives 37.
 */
namespace Simian.Core
{
	public static class SimianUtils
	{
		#region Methods

		public static void ArithmeticEncode(ref int encoded, int valueRange, int value)
		{
			encoded *= valueRange;
			encoded += value;
		}

		public static int ArithmeticDecode(ref int encoded, int valueRange)
		{
			int toReturn = encoded % valueRange;
			encoded /= valueRange;

			return toReturn;
		}

		#endregion
	}
}
