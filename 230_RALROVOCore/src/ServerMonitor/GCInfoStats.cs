/*
 * A plain holder for garbage-collector figures: heap sizes per generation, collection counts and
 * allocation rate.
 */
using System;

namespace RALROVO.Core.ServerMonitor
{
	public class GCInfoStats
	{
		public float PercentTimeInGC;
		public Int64 Gen0HeapSize;
		public Int64 Gen1HeapSize;
		public Int64 Gen2HeapSize;
		public Int64 LOHSize;

		public Int64 Gen0Collections;
		public Int64 Gen1Collections;
		public Int64 Gen2Collections;
		public Int64 AllocatedBytesPerSec;
	}
}
