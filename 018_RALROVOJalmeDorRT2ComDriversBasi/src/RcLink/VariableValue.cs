/*
 * Holds one untyped value with its timestamp and communication error flag.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
	internal struct VariableValue
	{
		internal DateTime Timestamp;

		internal object Value;

		internal bool CommError;
	}
}
