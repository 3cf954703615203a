/*
 * Initialize fills the XML serializer's abstract-object identification table and then registers
 * two views for document items of the IEC 104 server device kind. One view is registered under
 * "editor" and the other under "default".
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            ViewsManager.RegisterView<RALROVO.ApplicationModel.Infrastructure.Document.Item, Views.IEC104ServerEditor.Iec104ServerEditor>("editor", $"hw.server.device_{Iec608705104ServerProtocol.Key.Name}", false);
            // Both registrations use the same key, built from the protocol key name, so one device
            // item gets both an editor view and a solution view.
            ViewsManager.RegisterView<RALROVO.ApplicationModel.Infrastructure.Document.Item, SolutionServerDeviceView>("default", $"hw.server.device_{Iec608705104ServerProtocol.Key.Name}", false);
        }
    }
}
