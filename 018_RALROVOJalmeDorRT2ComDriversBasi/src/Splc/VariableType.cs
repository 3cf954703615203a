/*
 * Variable type codes numbered from 0, so VT_None is the default.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
	public enum VariableType
	{
		VT_None,
		VT_Double,
		VT_Bool,
		VT_Int64,
		VT_String,
		VT_DateTime,
		VT_TPG,
		VT_ByteArray
	}
}
