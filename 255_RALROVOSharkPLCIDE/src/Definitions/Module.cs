/*
 * Module setup for BACnet server definitions. Two solution validator tasks are exported through
 * static fields under their attribute names. Initialize populates the XML serializer's abstract
 * object identification table and then registers two views for BACnet server device items:
 * BacnetServerEditor as "editor" and SolutionServerDeviceView as "default".
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.BacnetServerEditor;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [SolutionValidatorExport("BacnetVariableInstanceRefactorFix")]
        static readonly SolutionValidatorTask bacnetVariableInstanceRefactor = BacnetVariableInstanceRefactorFix.Create();
        [SolutionValidatorExport("NotificationClassPriorityRefactorFix")]
        static readonly SolutionValidatorTask notificationClassPriorityRefactor = NotificationClassPriorityRefactorFix.Create();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // The item kind is "hw.server.device_" plus the BACnet server protocol key name, so
            // both views apply only to BACnet server devices.
            ViewsManager.RegisterView<ApplicationModel.Infrastructure.Document.Item, BacnetServerEditor>(
            "editor", "hw.server.device_" + BacnetServerProtocol.Key.Name, false);

            ViewsManager.RegisterView<ApplicationModel.Infrastructure.Document.Item, SolutionServerDeviceView>(
            "default", "hw.server.device_" + BacnetServerProtocol.Key.Name, false);
        }
    }
}
