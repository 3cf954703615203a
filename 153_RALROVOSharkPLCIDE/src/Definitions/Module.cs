/*
 * Module entry point whose initialization fills the XML serializer's abstract object
 * identification table.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Diag;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.Core.Persistence.Xml;
using RALROVO.ApplicationModel.Definitions;
namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining Initialize into its caller, so it always runs as
        /// a separate method call. Filling the identification table is its only step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
