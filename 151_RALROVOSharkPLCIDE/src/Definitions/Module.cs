/*
 * Makes the module's initialization step fill the XML serializer's abstract-object identification
 * table.
 */
using System.Reflection;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Controllers;


namespace RALROVO.SharkPLC.IDE.Definitions
{
     class Module : IModule
    {
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
