/*
 * Defines the IEC 60870-5-104 driver licence feature and exports it through MEF for
 * composition-based discovery.
 */
using System.ComponentModel.Composition;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.LicenceModel
{
    public static class LicenceFeaturesIec60870
    {
		/// <summary>
		/// With no contract given, the field's value is exported under its type, LicenceFeature.
		/// </summary>
		[Export]
		public static readonly LicenceFeature Iec_60870_5_104Driver = new LicenceFeature("iec_60870_5_104", GT._("IEC 60870-5-104"));
	}
}
