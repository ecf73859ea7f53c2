/*
 * Serializable pair of a UTC timestamp and a value of type T, implementing IStatisticsSample<T>. A
 * sample can be built empty, from both parts, or by copying another sample. Copying takes the
 * timestamp and the value as they are, so a reference-type value ends up shared. Nothing converts
 * the timestamp, so callers must supply a UTC value.
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common
{
	//-----------------------------------------------------------------------
	[DataContract]
	public class k_StatisticsSample<T> : IStatisticsSample<T>
	{
		private DateTime mr_UtcTimeStamp;
		private T        mk_Value;

		/// <summary>
		/// Leaves the timestamp at DateTime.MinValue and the value at default(T) until the
		/// properties are set.
		/// </summary>
		public k_StatisticsSample() {
		}

		//-----------------------------------------------------------------------
		public k_StatisticsSample(DateTime ar_UtcTimeStamp, T ak_Value)
		{
			this.mr_UtcTimeStamp = ar_UtcTimeStamp;
			this.mk_Value = ak_Value;
		}

		//-----------------------------------------------------------------------
		public k_StatisticsSample(IStatisticsSample<T> ak_Sample)
			: this(ak_Sample.UtcTimeStamp, ak_Sample.Value)
		{
		}

		//-----------------------------------------------------------------------
		[DataMember]
		public DateTime UtcTimeStamp
		{
			get { return this.mr_UtcTimeStamp; }
			set { this.mr_UtcTimeStamp = value; }
		}

		//-----------------------------------------------------------------------
		[DataMember]
		public T Value
		{
			get { return this.mk_Value; }
			set { this.mk_Value = value; }
		}
	}
}
