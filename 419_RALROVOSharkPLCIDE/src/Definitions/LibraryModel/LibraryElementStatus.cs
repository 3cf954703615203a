/*
 * Status values a library element can carry, from Development through Unsupported.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	public enum LibraryElementStatus
	{
		Development,
		Test,
		Release,
		Obsolete,
		Broken,
		Unsupported
	}
}
