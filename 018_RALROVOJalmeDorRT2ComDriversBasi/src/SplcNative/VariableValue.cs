/*
 * Holds one untyped value with its timestamp, Splc quality flags and Splc variable type.
 */
using System;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	internal struct VariableValue
	{
		internal DateTime Timestamp;

		internal ValueQuality Quality;

		internal VariableType VarType;

		internal object Value;
	}
}
