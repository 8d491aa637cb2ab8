/*
 * Signals that a histogram holds no pixels; Histogram.ValueForRangePercentile throws it. The
 * protected constructor lets the Serializable type be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace CALTADEX.ImageKit {
	[Serializable]
	public class HistogramEmptyException : Exception {
		public HistogramEmptyException(string message, Exception innerException) : base(message, innerException) {
		}

		public HistogramEmptyException() {
		}

		public HistogramEmptyException(string message) : base(message) {
		}

		protected HistogramEmptyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
