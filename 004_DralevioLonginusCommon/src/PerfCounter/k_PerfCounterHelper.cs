/*
 * Creates a single-instance performance counter category from a set of counter descriptions and
 * opens writable counters in it. CreateCategory keeps an existing category only when every
 * described counter exists with the described type. Otherwise it deletes the whole category and
 * recreates it from the descriptions.
 */
using System.Diagnostics;

namespace Dralevio.Longinus.Common.PerfCounter
{
	public class k_PerfCounterHelper
	{
		public struct r_CounterDescription
		{
			public string Name { get; set; }
			public string HelpString { get; set; }
			public PerformanceCounterType Type { get; set; }
		}

		public static void CreateCategory(string as_CategoryName, string as_CategoryHelp, 
			params r_CounterDescription[] ak_CounterDescs)
		{
			if (string.IsNullOrEmpty(as_CategoryName))
			{
				throw new System.ArgumentException("as_CategoryName is null or empty.");
			}

			if (ak_CounterDescs == null || ak_CounterDescs.Length == 0)
			{
				throw new System.ArgumentException("ak_CounterDesc is null or empty.");
			}

			// Counters in the existing category that are not described are ignored, and help
			// strings are not compared.
			if (PerformanceCounterCategory.Exists(as_CategoryName))
			{
				foreach (var r_Counter in ak_CounterDescs)
				{
					bool lb_Matches = PerformanceCounterCategory.CounterExists(r_Counter.Name, as_CategoryName);
					if (lb_Matches)
					{
						using (var lk_Probe = new PerformanceCounter(as_CategoryName, r_Counter.Name, false))
						{
							lb_Matches = r_Counter.Type == lk_Probe.CounterType;
						}
					}
					if (!lb_Matches)
					{
						// One mismatch is enough: the whole category, with all its counters, is
						// deleted and rebuilt below.
						PerformanceCounterCategory.Delete(as_CategoryName);
						break;						
					}
				}			
			}

			if (!PerformanceCounterCategory.Exists(as_CategoryName))
			{
				var r_Counters = new CounterCreationDataCollection();
				foreach (var r_Desc in ak_CounterDescs)
				{
					var r_Counter = new CounterCreationData(r_Desc.Name, r_Desc.HelpString, r_Desc.Type);
					r_Counters.Add(r_Counter);
				}
				PerformanceCounterCategory.Create(as_CategoryName, as_CategoryHelp, 
					PerformanceCounterCategoryType.SingleInstance, r_Counters);
			}
		}

		public static PerformanceCounter GetCounter(string as_CategoryName, string as_CounterName)
		{
			if (string.IsNullOrEmpty(as_CategoryName))
			{
				throw new System.ArgumentException("as_CategoryName is null or empty.");
			}

			if (!PerformanceCounterCategory.Exists(as_CategoryName))
			{
				throw new System.ArgumentException("The category " + as_CategoryName + " not found");
			}

			// Opened with readOnly false, so the returned counter can be written.
			return new PerformanceCounter(as_CategoryName, as_CounterName, false);
		}
	}
}
