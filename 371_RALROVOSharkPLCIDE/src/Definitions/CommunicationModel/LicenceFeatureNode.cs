/*
 * Pairs a licence feature identifier with a string key in a mutable value type.
 */
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    public struct LicenceFeatureNode
    {
        public LicenceFeature FeatureId;
        public string Key;
    }
}
