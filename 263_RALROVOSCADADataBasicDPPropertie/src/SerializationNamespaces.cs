using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties
{
    /// <summary>
    /// The XML namespaces the basic properties are written in (the planning calendar; the
    /// namespaces the shared library declares for the basic properties and the permissions).
    /// </summary>
    public static class SerializationNamespaces
    {
        public const string SCADA_BASIC_PROPS = DPPropertyDescription.BasicPropertiesXmlNamespace;
        public const string APP_PERMISSIONS = Permissions.PermissionsXmlNamespace;
    }

    /// <summary>
    /// The same namespaces under the names the older copy's files (136: the history settings,
    /// the planning calendar property) use.
    /// </summary>
    public static class NamespaceConstants
    {
        public const string Basic_DP_Properties = SerializationNamespaces.SCADA_BASIC_PROPS;
        public const string DataPoints = DataPointsCollection.DataPointFileXmlNamespace;
    }
}
