/*
 * Element data type codes numbered from 0 in declaration order, from BOOL 0 to BASIC_REAL_TPG 27.
 * The two obsolete members keep their places, so later members' numbers do not shift.
 */
namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
	public enum ElementType
	{
		BOOL,
		SINT,
		INT,
		DINT,
		LINT,
		USINT,
		UINT,
		UDINT,
		ULINT,
		BYTE,
		WORD,
		DWORD,
		LWORD,
		REAL,
		LREAL,
		TIME,
		DATE,
		TOD,
		DT,
		LTIME,
		LDATE,
		LTOD,
		LDT,
		STRING,
		[System.Obsolete("ponechano kvuli kompatabilite - TPG bez vyjimek, pouze typ INT")]
		BASIC_INT_TPG,
		TPG,
		CALENDAR,
		[System.Obsolete("ponechano kvuli kompatabilite - TPG REAL bez vyjimek")]
		BASIC_REAL_TPG
	}
}
