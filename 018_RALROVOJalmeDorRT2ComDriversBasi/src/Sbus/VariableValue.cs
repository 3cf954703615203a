/*
 * Holds one untyped value with its timestamp and communication error flag.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	internal struct VariableValue
	{
		internal bool CommError;

		internal object Value;

		internal DateTime TimeStamp;
	}
}
