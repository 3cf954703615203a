/*
 * Supplies property-grid rules for items of definition "group", giving only the MQTT payload
 * template property a dialog-based editor. Every other property gets empty rules. The editor wraps
 * a simple view in editable, open-dialog and reset layers. Each dialog callback re-resolves the
 * grid target through TryResolveGroup, which needs exactly one GroupParameters object whose parent
 * grid target is exactly one "group" item.
 */
using System.Linq;
using System.ComponentModel.Composition;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulnorvaTiaMqtt
    {
        [ItemDefinition, Definition("group")]
        private static SimplePropertyGridPart m_MqttGroupRules = new MqttGroupRulesGenerator();

        public class MqttGroupRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Only the payload template gets a custom editor; every other property falls
                // through to the empty rules at the end.
                if (prop.Equals(MqttGroupParameters.PayloadTemplateProperty))
                {
                    // Shared by the callbacks below and overwritten on each TryResolveGroup call,
                    // so each callback reads what its own resolve just set.
                    GroupParameters parameters;
                    Item group;

                    // The dialog receives the current template, the group, and the data points
                    // under the nearest "device" ancestor whose group equals this group's name and
                    // whose role is Data. On confirm, one ChangeContext (named after the property
                    // plus "_DialogEdit") covers setting the template and adding each new data
                    // point to the group's parent. If resolving fails, the factory returns null
                    // and confirm changes nothing.
                    return new SimplePropertyGridRules<IProcessorTemplate>
                    {
                        Getter = MqttGroupParameters.PayloadTemplateProperty.Get,
                        Setter = MqttGroupParameters.PayloadTemplateProperty.Set,
                        View = new ResetPropertyViewWrapper<IProcessorTemplate>(
                            new OpenDialogPropertyViewWrapper<IProcessorTemplate, ProcessorTemplateEditorResult>(
                                new EditablePropertyViewWrapper<IProcessorTemplate>(
                                    new SimplePropertyView<IProcessorTemplate>(target, prop)),
                               false,
                                (x, rules) => TryResolveGroup(x, out parameters, out group) ? new ProcessorTemplateEditorDialog(MqttGroupParameters.PayloadTemplateProperty.Get(parameters), group, group.ParentsFirstOrDefault("device").Children.WhereIsItem("datapoint").Where(dp => DataPointProperties.GroupProperty.Get(dp) == ItemProperties.NameProperty.Get(group) && DataPointProperties.RoleProperty.Get(dp) == DataPointRole.Data).OfType<Item>().ToArray()) : null,
                                (x, rules, result) => { if (TryResolveGroup(x, out parameters, out group)) { using (new ChangeContext(MqttGroupParameters.PayloadTemplateProperty.Name + "_DialogEdit")) { MqttGroupParameters.PayloadTemplateProperty.Set(parameters, result.Template); foreach (var dp in result.NewDataPoints) group.Parent.Children.Add(dp.Instantiate<Item>()); } } },
                                (x, rules) => { },
                                GT._("MQTT parser template"),
                                null, null, false, (x, rules) => TryResolveGroup(x, out parameters, out group)))
                    };
                }
                return EmptyRules<T>();
            }

            private static bool TryResolveGroup<T>(object wrappedTarget, out T parameters, out Item group) where T : GroupParameters
            {
                parameters = null;
                group = null;

                // A multi-selection unwraps to several objects and fails the single-target check
                // below.
                object[] target = SimplePropertyGrid.UnwrapTarget(wrappedTarget);

                if (target.Length == 1)
                {
                    if ((target[0] as T) != null)
                    {
                        parameters = (T)target[0];
                        // With no parent target the ?. passes null to UnwrapTarget, which is why
                        // group2 is null-checked.
                        object[] group2 = SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(wrappedTarget)?.Item2);
                        if (group2 != null && group2.Length == 1)
                        {
                            // Succeeds only when the parent is an Item of kind "group".
                            if (((group = group2[0] as Item) != null) && group.IsItem("group"))
                            {
                                return true;
                            }
                        }
                    }
                }

                // The out values are not reset before returning, so parameters can still be set
                // when the group check fails.
                return false;
            }
        }
    }
}
