/*
 * Module initialization hook whose only work is to have the XML serializer populate its
 * abstract-object identification table when Initialize is called.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        /// <summary>
        /// NoInlining keeps this method as its own call rather than merged into a caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
