/*
 * Bundles a data point descriptor with an array of suitability results as one value.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Runtime
{
    internal struct ExtendedDpDescriptor
    {
        public DataPointDescriptor Descriptor;

        public ISuitabilityResult[] SuitabilityResult;
    }
}
