/*
 * Parameters for an aggregation request over a time range: time zone, ISO patterns, interpolation,
 * default value, maximum neighbor distance and the requested aggregate types.
 */
using System;

namespace RALROVO.SCADA.Shared.History
{
	public struct AggregationRequestParameters
	{
		public string TimeZone;
		public DateTime From;
		public DateTime To;
		public string[] IsoPattern;
		public InterpolationType_CopiedFromDb Interpolation;
		public Double DefaultValue;
		public TimeSpan MaxNeighborDistance;
		public AggregationType_CopiedFromDb[] Types;
	}

	public enum AggregationType_CopiedFromDb
	{
		Min,
		Max,
		Integral,
		WeightedAvg,
		First,
		Last,
		Median,
	}
}
