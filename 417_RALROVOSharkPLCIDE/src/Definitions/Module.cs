/*
 * When the module is initialized, it fills the XML serializer's abstract-object identification
 * table and then maps the view names "Array_device" and "Array_datapoint" to UplcIBEditor under
 * its default key. The attribute on the field exports the hardware-type validator task as a
 * solution validator.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Runtime.CompilerServices;

using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [SolutionValidatorExport("HwTypeFixSolutionValidatorTask")]
        private SolutionValidatorTask fixConfigurationType = HwTypeFixSolutionValidatorTask.Create();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // Both registrations use the same key and editor type and differ only in the view
            // name, so either name opens the same editor for an object array.
            ViewsManager.RegisterView<object[], UplcIBEditor>(UplcIBEditor.DefaultViewKey, "Array_device");
            ViewsManager.RegisterView<object[], UplcIBEditor>(UplcIBEditor.DefaultViewKey, "Array_datapoint");
        }
    }
}
