/*
 * Defines the contract for variable providers: each provider reports its type, holds a connection
 * string, returns a list of variable descriptors and writes its own settings to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RALROVO.AlvoTix.VariablesManager
{
    public enum VariablesProviderTypeEnum
    {
        Remote = 0,
        AlvoTixProject = 1,
        Dummy = 2
    }
    public interface IVariablesProvider
    {
        /// <summary>
        /// Type of the provider
        /// </summary>
        VariablesProviderTypeEnum VariablesConnectionType { get;}
        string ConnectionString { get; set; }
        /// <summary>
        /// May return null, which callers such as VariablesConnection.Retrieve treat as nothing
        /// retrieved.
        /// </summary>
        List<VariableDescriptor> Retrieve();
        void SaveToXML(XmlWriter xmlWriter);
    }
}
