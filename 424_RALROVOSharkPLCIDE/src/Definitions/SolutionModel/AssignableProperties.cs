/*
 * Registers, for device, group and datapoint items, one persisted property holding a list of
 * PrototypeAssignableProperty entries. Its initializer returns a new empty List on each call, so
 * no single list instance is handed out through the definition.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class AssignableProperties
    {
        [DefinitionAttribute("device")]
        [DefinitionAttribute("group")]
        [DefinitionAttribute("datapoint")]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<IEnumerable<PrototypeAssignableProperty>> AssignedHwProperties
            = PropertyDefinitions.DefineSimple<IEnumerable<PrototypeAssignableProperty>>(
                "DeviceDataPoint.Assignedproperties",
                null,
                x => new List<PrototypeAssignableProperty>(),
                PropertyFlags.AttrPersisent | PropertyFlags.ControllerIndependent | PropertyFlags.PublicAccess);
    }
}
