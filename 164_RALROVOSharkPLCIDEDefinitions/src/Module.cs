using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Platform module
    /// </summary>
    class Module : IModule
    {
        /// <summary>
        /// Called from ApplicationModel after all modules are loaded
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Initialize()
        {
            // Runs only after every module has loaded, so the serializer's abstract-type table can
            // include the types this assembly exports; building it earlier would leave them
            // unknown to XML loading.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
