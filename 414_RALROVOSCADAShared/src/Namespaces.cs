using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// The XML namespaces the SCADA data, request and history elements are written in (the same
    /// strings the files of each kind declare).
    /// </summary>
    public static class Ns
    {
        public const string SCADAStructureNs = DataPointsCollection.DataPointFileXmlNamespace;
        public const string SCADAHistoryNs = ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace;
        public const string SCADARequestNs = "http://dev.vendor.example/scada/requests";
    }

    public static class RalrovoNamespaces
    {
        public const string ScadaDataNamespace = DataPointsCollection.DataPointFileXmlNamespace;
    }
}
