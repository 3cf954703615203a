/*
 * Module startup hook: Initialize fills the XML serializer's identification table, then registers
 * one platform with the internal bus setup image helpers.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        /// <summary>
        /// Initializes this module
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Runs first in Initialize, so the table is filled before the platform is added below.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            InternalBusSetupImageHelpers.AddNonNativeInternalBusPlatform(CaldelioPlatform.LinuxIcio205_Platform);
        }
    }
}
