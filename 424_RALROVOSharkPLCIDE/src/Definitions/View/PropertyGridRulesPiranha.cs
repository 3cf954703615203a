/*
 * Supplies property-grid rules for channel and device definitions. The static field registers one
 * generator. For each property the grid asks about, the generator compares it with a fixed set of
 * protocol and device-parameter definitions and returns rules made for that property. Any other
 * property gets empty rules. The selected-timers editor reads the timers defined on the enclosing
 * channel's communication protocol. The port editor depends on the gateway reference that the
 * connected-device editor stores on the device parameters. Several properties are visible only for
 * the input/output or gateway device function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class PropertyGridRulesPiranha
    {
        #region Related definitions

        /// <summary>
        /// Registration of related definitions.
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        [Definition("device")]
        static SimplePropertyGridPart propgen4 = new PiranhaRulesGenerator();

        #endregion

        #region Generators

        public class PiranhaRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Compose the rules for the given property and target
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // Timer list of the protocol: a plain view of the property is wrapped in the
                // dedicated timers view, and no getter, setter or visibility rule is set.
                if (prop.Equals(PiranhaProtocol.TimersProperty))
                {
                    return new SimplePropertyGridRules<PiranhaTimer[]>
                    {
                        View = PiranhaTimersPropertyView.Create(new SimplePropertyView<PiranhaTimer[]>(target, prop)),
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.SelectedTimersProperty))
                {
                    // Walks up the ancestors of the edited item to the first one marked as a
                    // channel. First requires at least one such ancestor, so this editor expects
                    // the device to sit beneath a channel.
                    var channel = ((Item)targetSource).Parents().WhereIsItem("channel").First();
                    // The timer list is read once, when the rules are generated, and the getter
                    // below reuses it on every read.
                    var timers = PiranhaProtocol.TimersProperty.Get(ChannelProperties.CommunicationProtocol.Get(channel));

                    // The stored value is a set of selected timer ids. The getter expands it
                    // against the channel's timers into selector objects, and the setter collapses
                    // the edited selectors back into ids.
                    return new SimplePropertyGridRules<PiranhaTimerSelector[]>
                    {
                        Getter = d => PiranhaTimerSelector.Generate(PiranhaDeviceParameters.SelectedTimersProperty.Get(d), timers),
                        Setter = (d, infos) => PiranhaDeviceParameters.SelectedTimersProperty.Set(d, PiranhaTimerSelector.ToSelectedId(infos)),
                        View = PiranhaSelectedTimersPropertyView.Create(new SimplePropertyView<PiranhaTimerSelector[]>(target, prop)),
                        VisibilityPredicate = x => PiranhaDeviceParameters.FunctionProperty.Get(x) == PiranhaDeviceFunction.InputOutput,
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.ConnectedToDeviceProperty))
                {
                    // Choices are the siblings under the same parent whose role is attribute and
                    // whose device parameters have the gateway function. Each choice is wrapped as
                    // an item view of its reference.
                    return new SimplePropertyGridRules<ItemView>
                    {
                        OptionGenerator = (x) => from itm in (IEnumerable<object>)((Item)targetSource).Parent.Children
                                                 where (DeviceProperties.DeviceRoleProperty.Get(itm)) == DeviceRole.Attribute &&
                                                 (PiranhaDeviceParameters.FunctionProperty.Get((DeviceProperties.DeviceParameters.Get(itm))) == (PiranhaDeviceFunction.Gateway))
                                                 select new ItemView(((Item)itm).GetRef()),
                        Getter = x =>
                        {
                            ItemReference gatewayRef = PiranhaDeviceParameters.ConnectedToDeviceProperty.Get(x);
                            // A missing reference, or one whose element does not resolve, is shown
                            // as an empty reference rather than null, so the enumerated view
                            // always gets an item view.
                            if (gatewayRef == null || gatewayRef.Element == null)
                            {
                                return new ItemView(new ItemReference());
                            }
                            return new ItemView(gatewayRef.Element.GetRef());
                        },
                        Setter = (x, val) => PiranhaDeviceParameters.ConnectedToDeviceProperty.Set(x, val.WrappedItem),
                        View = new ResetPropertyViewWrapper<ItemView>(
                            new EditablePropertyViewWrapper<ItemView>(
                                new EnumeratedPropertyViewWrapper<ItemView>(
                                    new SimplePropertyView<ItemView>(null, null))))
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.ConnectedToDevicePortProperty))
                {
                    // The port is edited as an int but stored as a byte. The offered values come
                    // from a byte bus count, so they stay within byte range.
                    return new SimplePropertyGridRules<int>
                    {
                        VisibilityPredicate = x =>
                        {
                            // Visible only when a gateway is resolved and has more than one bus.
                            // With a single bus there is no port to choose.
                            ItemReference gatewayRef = PiranhaDeviceParameters.ConnectedToDeviceProperty.Get(x);
                            if(gatewayRef == null || gatewayRef.Element == null)
                            {
                                return false;
                            }
                            var gateway = DeviceProperties.DeviceParameters.Get(gatewayRef.Element);
                            return PiranhaDeviceParameters.NumberOfBusesProperty.Get(gateway) > 1;
                        },
                        OptionGenerator = x =>
                        {
                            ItemReference gatewayRef = PiranhaDeviceParameters.ConnectedToDeviceProperty.Get(x);
                            if (gatewayRef != null && gatewayRef.Element != null)
                            {
                                var gateway = DeviceProperties.DeviceParameters.Get(gatewayRef.Element);
                                byte numberOfBuses = PiranhaDeviceParameters.NumberOfBusesProperty.Get(gateway);
                                // Ports are numbered from 1: a gateway with 3 buses offers 1, 2
                                // and 3.
                                if (numberOfBuses > 0)
                                {
                                    return Enumerable.Range(1, numberOfBuses);
                                }
                            }
                            // Without a resolved gateway, or with zero buses, no options are
                            // offered.
                            return null;
                        },
                        Getter = x => PiranhaDeviceParameters.ConnectedToDevicePortProperty.Get(x),
                        Setter = (x, val) => PiranhaDeviceParameters.ConnectedToDevicePortProperty.Set(x, (byte)val),
                        View = new EditablePropertyViewWrapper<int>(
                                new EnumeratedPropertyViewWrapper<int>(
                                    new SimplePropertyView<int>(null, null)))
                    };
                }

                // The bus count matters only for gateways, so it is hidden for every other
                // function.
                if (prop.Equals(PiranhaDeviceParameters.NumberOfBusesProperty))
                {
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = x => PiranhaDeviceParameters.FunctionProperty.Get(x) == PiranhaDeviceFunction.Gateway,
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.IdentificationNumberProperty))
                {
                    // Only a getter is given. It formats the number as hexadecimal with at least
                    // six digits, so 255 appears as 0x0000FF.
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = x => $"0x{PiranhaDeviceParameters.IdentificationNumberProperty.Get(x):X06}",
                        View = new SimplePropertyView<string>(target, prop)
                    };
                }

                // This property and the next two apply only to input/output devices and are hidden
                // otherwise.
                if (prop.Equals(PiranhaDeviceParameters.ReplyForGroupRequestProperty))
                {
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = x => PiranhaDeviceParameters.FunctionProperty.Get(x) == PiranhaDeviceFunction.InputOutput,
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.WaitForSynchroProperty))
                {
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = x => PiranhaDeviceParameters.FunctionProperty.Get(x) == PiranhaDeviceFunction.InputOutput,
                    };
                }

                if (prop.Equals(PiranhaDeviceParameters.SynchronizationDelayProperty))
                {
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = x => PiranhaDeviceParameters.FunctionProperty.Get(x) == PiranhaDeviceFunction.InputOutput,
                    };
                }

                // Every other property falls back to the base generator's empty rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        #endregion
    }
}
