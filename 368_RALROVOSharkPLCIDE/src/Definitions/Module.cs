using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Views;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// A RALROVO.ApplicationModel.Infrastructure.IModule implementation, used to initialize
    /// the kbus definitions.
    /// </summary>
    class Module : IModule
    {
        /// <summary>
        /// Initialize the kbus definitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // Must run before the editors are registered so the serializer can resolve abstract
            // types in the kbus definitions.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // The same editor serves both device arrays and datapoint arrays in the bus assignable
            // properties.
            ViewsManager.RegisterView<object[], KbusEditor>("AssignableProperties_KBUS", "Array_device", false);
            ViewsManager.RegisterView<object[], KbusEditor>("AssignableProperties_KBUS", "Array_datapoint", false);
        }
    }
}
