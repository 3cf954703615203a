/*
 * Numeric codes for comm object data types and variable categories, parsed from the HW address XML
 * and used by RegisterData, WriteItem and the telegram builders.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
	public enum FenteVoCommObjectDataType : int
	{
		INT8 = 2,
		INT16 = 3,
		INT32 = 4,
		UINT8 = 5,
		UINT16 = 6,
		UINT32 = 7,
		BIN8 = 64,
		BIN16 = 65,
		BIN32 = 66,
		FTIME = 67,
		FDATE = 68,
		CHAR = 69,
		NOT_IMPLEMENTED = 100,
	}

	public enum PXVariableCategory : int
	{
		Value = 8,
		Parameter = 24,
		History = 9,
	}
}
