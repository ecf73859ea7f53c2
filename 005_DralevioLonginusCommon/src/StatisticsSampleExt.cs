/*
 * Converts any IStatisticsSample<T> into the concrete k_StatisticsSample<T>. It returns the same
 * instance when it already has that type, and otherwise copies the timestamp and value into a new
 * sample.
 */
namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	public static class StatisticsSampleExt
	{
		//-----------------------------------------------------------------------
		public static k_StatisticsSample<T> ToStatisticsSample<T>(
			this IStatisticsSample<T> ak_Sample)
		{
			return (ak_Sample as k_StatisticsSample<T>) ??
				new k_StatisticsSample<T>(ak_Sample);
		}
	}
}
