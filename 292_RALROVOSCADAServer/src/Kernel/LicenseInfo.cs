/*
 * Holds license limits: maximum data point and instance counts, and a validity time.
 */
using System;

namespace RALROVO.SCADA.Server.Kernel
{
	internal struct LicenseInfo
	{
		public int MaxDpCount;
		public int MaxInstanceCount;
		public DateTime Validity;
	}
}
