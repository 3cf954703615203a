/*
 * Lists the kinds of variable source and the contract each provider meets: retrieve its variable
 * descriptors, save its settings to XML, and expose its connection type and connection string.
 */
using System.Collections.Generic;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    public enum VariablesProviderTypeEnum
    {
        Remote,
        AlvoTixProject,
        Dummy
    };

    public interface IVariablesProvider
    {
        void SaveToXML(XmlWriter xmlWriter);
        List<VariableDescriptor> Retrieve();
        VariablesProviderTypeEnum VariablesConnectionType { get; }
        string ConnectionString { get; set; }
    }
}
