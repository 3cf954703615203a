/*
 * Holds the 32-bit markers the two Zalrator client driver sections pass to their base class.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Zalrator {
	public static class Constants
	{
		public const UInt32 Marker_ZalratorDbNet = 0x44414D44;		// "DAMD"
		public const UInt32 Marker_ZalratorArion = 0x44414152;		// "DAAR"
	}
}
