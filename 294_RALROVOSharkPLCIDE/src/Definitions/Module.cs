/*
 * On initialisation, fills the XML serializer's abstract-object identification table and exports
 * the AlvoTixLink telegram-duration repair as a solution validator task.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }

        [SolutionValidatorExport("AlvoTixLinkPropertiesFixSolutionValidatorTask")]
        SolutionValidatorTask fixAlvoTixLinkProps = AlvoTixLinkPropertiesFixSolutionValidatorTask.Create();
    }
}
