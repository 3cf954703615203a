using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Xml;
using System.Windows;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Implementation of <see cref="IModule"/> for solutions using this assembly
    /// </summary>
    class Module : IModule
    {
        /// <summary>
        /// Will be called when the module is ready to initialize
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining )]
        public void Initialize()
        {
            // Fills the serializer's table of abstract object identifications, so that persisted
            // definitions from this assembly can be resolved when a solution is loaded.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
