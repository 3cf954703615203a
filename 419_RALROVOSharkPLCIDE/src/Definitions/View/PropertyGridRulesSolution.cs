/*
 * Builds the rules that decide how solution-model items look and behave in the property grid. Each
 * static field carries Definition attributes that name the item type ids it applies to. Skip and
 * hide parts take a target and a property and return true when that property should be dropped.
 * Rule generators (the nested classes) override GenerateRulesFor so that each property can get
 * writeability, visibility, option lists, setters, getters and change sensitivity; any property a
 * generator does not handle falls back to EmptyRules. Channel protocol options come from two
 * sources: the controller's HwCapabilities table, read through dotted keys, and
 * DevicePrototypeFactory's protocol catalogue.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections;
using System.ComponentModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System.CodeDom.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.HwServerModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Wrapper class for SimplePropertyGridPart for view of properies of SolutionModel items in the property grid
    /// </summary>
    public static class PropertyGridRulesSolution
    {
        /// <summary>
        /// Extension on any string sequence that returns true when some element equals value under
        /// invariant culture, ignoring case. For example, {"TCP", "Serial"} with "tcp" gives true,
        /// and an empty sequence gives false.
        /// </summary>
        public static bool ContainsIgnoreCase(this IEnumerable<string> collection, string value)
        {
            // Any stops at the first match, so later elements are not compared once one equals
            // value.
            return collection.Any(x => x.Equals(value, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// SimplePropertyGridPart definition that will skip SolutionModel's TaskDefinition property of the controller
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        private static SimplePropertyGridPart m_TaskDefSkip = SimplePropertyGridPart.CreateSkip((target, property) =>
        {
            // The incoming property definition is compared by reference with
            // ControllerProperties.TaskDefinition, so only that one property is skipped for
            // controllers and every other property passes through.
            if (property == ControllerProperties.TaskDefinition)
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will hide SolutionModel's Name property of the configuration
        /// </summary>

        [ItemDefinition]
        [Definition("configuration")]
        private static SimplePropertyGridPart m_ConfigurationHide = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The cast assumes the target is an Item. Parent is taken with 'as', so a parent that
            // is not an Item becomes null, and the null check below then keeps the Name row.
            var container = ((Item)target).Parent as Item;

            // Only configurations whose direct parent has the exact, case-sensitive type id
            // "deploy" lose their Name row. Configurations placed anywhere else keep it.
            if (property == ItemProperties.NameProperty && container != null && container.TypeId == "deploy")
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// For "deploy" items the Name property is hidden whatever the item's state, and no other
        /// property is affected.
        /// </summary>
        [ItemDefinition]
        [Definition("deploy")]
        private static SimplePropertyGridPart m_DeployHide = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            if (property == ItemProperties.NameProperty)
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// The same unconditional Name hide, applied to items of type "savedvarsgroup".
        /// </summary>
        [ItemDefinition]
        [Definition("savedvarsgroup")]
        private static SimplePropertyGridPart m_SavedVariablnorvaTiaHide = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            if (property == ItemProperties.NameProperty)
            {
                return true;
            }

            return false;
        });


        /// <summary>
        /// SimplePropertyGridPart definition that will hide the controller's connection parameters definition,
        ///   connection parameters and client instance properties
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        private static SimplePropertyGridPart m_ControllerHide = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The three connection-related definitions from ConnectionParametersGroup are hidden
            // for every controller, whatever its current values.
            if (property == ConnectionParametersGroup.ConnectionParametersDefinition ||
                property == ConnectionParametersGroup.ConnectionParameters ||
                property == ConnectionParametersGroup.ClientInstance)
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will skip the device's prototype reference property
        /// </summary>
        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_ProtoNameSkip = SimplePropertyGridPart.CreateSkip((target, property) =>
        {
            // Only the device prototype reference is skipped; every other property of the target
            // passes, because the lambda returns false.
            if (property == DeviceProperties.PrototypeRef)
            {
                return true;
            }

            return false;
        });


        /// <summary>
        /// SimplePropertyGridPart definition that will skip the role properties of devices and datapoints and,
        ///   for items in the attribute role, their parameters, note, generic, enabled and group properties
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        [Definition("datapoint")]
        private static SimplePropertyGridPart m_SkipProperties = SimplePropertyGridPart.CreateSkip((target, property) =>
        {
            // The role properties are skipped for every device and datapoint, whatever role the
            // item currently holds.
            if (property == DataPointProperties.RoleProperty ||
                property == DeviceProperties.DeviceRoleProperty ||
                property == DataPointProperties.AttributeRoleProperty)
            {
                return true;
            }

            // This second tier depends on the device's current role value. A device in the
            // Attribute role also loses its parameters, note, generic flag and enabled rows, while
            // a device in any other role keeps them.
            if (target.IsItem("device") &&
                DeviceProperties.DeviceRoleProperty.Get(target) == DeviceRole.Attribute)
            {
                if (property == DeviceProperties.DeviceParameters ||
                    property == ItemProperties.NoteProperty ||
                    property == DeviceProperties.IsGeneric ||
                    property == ItemProperties.EnabledProperty)
                {
                    return true;
                }
            }

            // Datapoints in the Attribute role lose the same kind of rows plus GroupProperty. The
            // generic flag is matched through DeviceProperties.IsGeneric here as well.
            if (target.IsItem("datapoint") &&
                DataPointProperties.RoleProperty.Get(target) == DataPointRole.Attribute)
            {
                if (property == DataPointProperties.DataPointParameters ||
                    property == ItemProperties.NoteProperty ||
                    property == DeviceProperties.IsGeneric ||
                    property == ItemProperties.EnabledProperty ||
                    property == DataPointProperties.GroupProperty)
                {
                    return true;
                }
            }

            // Any property not matched by the three checks above is kept.
            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will hide the whole 'Protocol' group of the device if it is the
        ///   dummy one (from SolutionModel)
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        [Definition("hw.server.channel")]
        private static SimplePropertyGridPart m_Filter22 = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The decision rests only on the runtime type of the target, and the property argument
            // is ignored. As a result, when the target is one of these dummy types, every property
            // it offers is hidden.
            if (target is DummyLinkProtocol ||
                target is DummyProtocol ||
                target is DummyProtocolHwServerModel ||
                target is DummyDeviceExtension )
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will hide the parameters properties of devices, datapoints and groups,
        ///   and all properties of the dummy ones (from SolutionModel)
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        [Definition("device")]
        [Definition("group")]
        [Definition("hw.server.datapoint")]
        [Definition("hw.server.device")]
        private static SimplePropertyGridPart m_Filter2 = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The first four checks hide parameter properties for all listed item types, whatever
            // the target's type, and each returns as soon as it matches.
            if (property == DataPointProperties.GroupParameters)
            {
                return true;
            }

            if (property == DataPointProperties.DataPointParameters)
            {
                return true;
            }

            if (property == DeviceProperties.DeviceParameters)
            {
                return true;
            }

            if (property == DeviceProperties.DeviceLinkParameters)
            {
                return true;
            }

            // After those checks, any target of one of the listed dummy types has all its
            // properties hidden, as in m_Filter22, but with the longer list of parameter dummies.
            if (target is DummyDeviceLinkParameters || target is DummyDeviceParameters ||
                target is DummyLinkProtocol || target is DummyProtocol || target is DummyDeviceParametersHwServerModel || target is DummyDataPointParametersHwServerModel ||
                target is DummyProtocolHwServerModel || target is DummyDeviceExtension)
            {
                return true;
            }

            return false;
        });


        /// <summary>
        /// SimplePropertyGridPart definition that will hide the whole 'Protocol' group of the terminal if it is the
        ///   dummy one (from SolutionModel)
        /// </summary>
        [ItemDefinition]
        [Definition("terminal")]
        private static SimplePropertyGridPart m_HideTerminalParameters = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // A pure type test: a DummyTerminalParameters target has all its properties hidden,
            // and any other terminal target keeps them.
            if (target is DummyTerminalParameters)
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will hide the whole 'Protocol' group of the device if it is the
        ///   dummy one (from SolutionModel)
        /// </summary>
        [ItemDefinition]
        [Definition("terminalAssignedDevice")]
        private static SimplePropertyGridPart m_HideTerminalAssignedDeviceParameters = SimplePropertyGridPart.CreateHide((target, property) =>
        {
            // The same type test for terminal-assigned devices, matching
            // DummyTerminalAssignedDeviceParameters.
            if (target is DummyTerminalAssignedDeviceParameters)
            {
                return true;
            }

            return false;
        });

        /// <summary>
        /// SimplePropertyGridPart definition that will skip the link protocol parameters of the terminal assigned device
        ///   when its communication protocol parameters do not show them
        /// </summary>
        [ItemDefinition]
        [Definition("terminalAssignedDevice")]
        private static SimplePropertyGridPart m_SkipLinkParamsTerminalCtrlDefinitions = SimplePropertyGridPart.CreateSkip((target, property) =>
        {
            // Only the LinkProtocolParameters property is considered, matched with Equals rather
            // than with ==.
            if (property.Equals(TerminalAssignedDeviceProperties.LinkProtocolParameters))
            {
                // The communication protocol parameters decide: when they are present, the link
                // row is skipped exactly when ShowLinkProtocolParameters is false. When they are
                // null, the code falls through and the row is kept.
                var parms = TerminalAssignedDeviceProperties.CommunicationProtocolParameters.Get(target);

                if (parms != null)
                    return !DeviceParametersProperties.ShowLinkProtocolParameters.Get(parms);
            }

            return false;
        });


        /// <summary>
        /// SimplePropertyGridPart definition that will skip the link parameters of the device
        ///   when its device parameters do not show them
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        private static SimplePropertyGridPart m_SkipLinkParamsDeviceDefinitions = SimplePropertyGridPart.CreateSkip((target, property) =>
        {
            // Only DeviceLinkParameters is considered, and every other device property is kept.
            if (property.Equals(DeviceProperties.DeviceLinkParameters))
            {
                var parms = DeviceProperties.DeviceParameters.Get(target);
                // The skip result is the negation of ShowLinkProtocolParameters read from the
                // device's own parameters object, so true there keeps the link parameters row.
                return !DeviceParametersProperties.ShowLinkProtocolParameters.Get(parms);
            }

            return false;
        });

        /// <summary>
        /// Project items use the language generator below, which turns the default implementation
        /// language into a choice list.
        /// </summary>
        [ItemDefinition]
        [Definition("project")]
        private static SimplePropertyGridPart m_LanguageType = new LanguageTypePropertyGenerator();

        /// <summary>
        /// Rules definition for the writeability and visibility of prototyped device/group/datapoint properties
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        [Definition("group")]
        [Definition("datapoint")]
        private static SimplePropertyGridPart propgen2 = new PrototypedRulesGenerator();

        /// <summary>
        /// Rules definition for the writeability of overridable properties of selected datapoint
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        private static SimplePropertyGridPart propgen22 = new DataPointWPropertyGenerator();

        /// <summary>
        /// Rules definition for selecting the group of the datapoint
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        private static SimplePropertyGridPart propgen21 = new GroupPropertyGenerator();

        /// <summary>
        /// Rules definition for editing the ProtocolPropertyGenerator of selected channel of device/view
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        private static SimplePropertyGridPart m_ProtocolPropertyRules = new ProtocolPropertyGenerator();

        /// <summary>
        /// Rules definition making selected properties of devices/datapoints in the attribute role read-only
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        [Definition("device")]
        private static SimplePropertyGridPart m_ModifierOfWriteabilityBasedOnRole = new AttributeRoleRulesGenerator();

        /// <summary>
        /// A shared zero-length array returned whenever no entries are produced. Callers get an
        /// empty result instead of null, and no new array is created on each call.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];

        /// <summary>
        /// Definition of property editor for the project's and code unit's "Include in build" property
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static SimplePropertyGridPart m_IncludeInBuildEntries = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // Target is the whole selection. The entry is offered only when every selected object
            // is an Item of type "project" or "codeunit", so a mixed selection such as one project
            // plus one device yields nothing. All returns true on an empty selection, which then
            // moves on to the mode check.
            if (!target.All(t =>
            {
                var item = t as Item;
                return item != null &&
                    (item.TypeId == "project" ||
                    item.TypeId == "codeunit");
            }))
            {
                return m_EmptyProperties;
            }

            // Even a valid selection gets the IncludeInBuild entry only while the default editing
            // mode is current; in any other mode the empty array is returned.
            if (EditingModes.Default.IsCurrent())
            {
                return new PropertyDefinitionBase[] { ProjectBuildConfigurationProperties.IncludeInBuild };
            }

            return m_EmptyProperties;
        });



        /// <summary>
        /// Makes six properties read-only on devices and datapoints whose role is Attribute,
        /// leaving visibility and every other rule untouched.
        /// </summary>
        public class AttributeRoleRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The two item kinds keep their role in different properties: devices use
                // DeviceRoleProperty and datapoints use RoleProperty. Any other item type never
                // matches, and neither does a device or datapoint in another role.
                if(((target.IsItem("device") && 
                    DeviceProperties.DeviceRoleProperty.Get(target) == DeviceRole.Attribute) ||
                    (target.IsItem("datapoint") &&
                    DataPointProperties.RoleProperty.Get(target) == DataPointRole.Attribute)) )
                { 

                    // The properties that are locked include interval, group, name, note, type and
                    // the generic flag. Each is matched with Equals against the generic property
                    // passed in.
                    if (prop.Equals(DataPointProperties.IntervalProperty) ||
                        prop.Equals(DataPointProperties.GroupProperty) || 
                        prop.Equals(ItemProperties.NameProperty) || 
                        prop.Equals(ItemProperties.NoteProperty) || 
                        prop.Equals(DataPointProperties.TypeProperty) ||
                        prop.Equals(DeviceProperties.IsGeneric))
                    {
                        // The writeability predicate ignores its argument and always returns
                        // false. The only way such a property becomes writable again is when the
                        // role changes and the rules are generated anew.
                        return new SimplePropertyGridRules<T>()
                        {
                            WriteabilityPredicate = x => false,
                        };
                    }
                }
                // Every other property, and every item that is not in the Attribute role, gets
                // empty rules of the same value type.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        /// <summary>
        /// Makes writeability and visibility of prototyped device, group and datapoint properties
        /// depend on metadata flags and on the source item's generic flag.
        /// </summary>
        public class PrototypedRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The item test uses targetSource rather than target. A device's Name gets empty
                // rules here, so the prototype flags never lock or hide it.
                if (targetSource.IsItem("device") && prop.Equals(ItemProperties.NameProperty))
                {
                    return SimplePropertyGridRulesGenerator.EmptyRules<T>();
                }
                // Writeability reads the IsWritableWhenPrototyped flag from the property
                // definition itself, and visibility reads IsHiddenWhenPrototyped. Either result is
                // overridden when the source is generic. For example, an unflagged property on a
                // device with IsGeneric false is read-only, and it becomes writable once IsGeneric
                // is true.
                return new SimplePropertyGridRules<T>()
                {
                    WriteabilityPredicate = x => MetadataProperties.IsWritableWhenPrototyped.Get(prop) ||
                                                 DeviceProperties.IsGeneric.Get(targetSource),
                    VisibilityPredicate = x => !MetadataProperties.IsHiddenWhenPrototyped.Get(prop) ||
                                               DeviceProperties.IsGeneric.Get(targetSource),

                    Sensitivity = (wrappedItem, action) =>
                    {
                        // The grid callback is bound through EventWeakBinding to PropertyChanged
                        // on targetSource, filtered to the IsGeneric property name. This lets the
                        // grid re-evaluate both predicates when that flag flips. targetSource must
                        // implement INotifyPropertyChanged for the cast to succeed.
                        return EventWeakBinding.Create((INotifyPropertyChanged)targetSource, x =>
                        {
                            action();
                        }, DeviceProperties.IsGeneric.Name);
                    }
                };
            }
        }

        /// <summary>
        /// Turns a datapoint's group property into a choice among the groups that sit beside it
        /// under the same parent.
        /// </summary>
        public class GroupPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {

                if (prop.Equals(DataPointProperties.GroupProperty))
                {
                    // The datapoint's parent is captured once, when the rules are built; both the
                    // sensitivity callback and the option list read children from this container.
                    var groupContainer = ((Item)target).Parent;

                    return new SimplePropertyGridRules<string>()
                    {
                        Sensitivity = (wrappedItem, action) =>
                        {

                            // The handler is attached to the parent's Children collection, so any
                            // change that collection reports regenerates the group choices.
                            return (groupContainer.Children as INotifyPropertyChanged).AddPropertyChangedHandler(x => action());
                        },
                        OptionGenerator = x =>
                        {
                            // The list starts with the "-" entry, which stands alongside the group
                            // names.
                            var items = new List<string>();
                            items.Add("-");
                            // Only children whose type is "group" contribute, and each one adds
                            // its Name. For example, children "Pumps" (group), "Alarms" (group)
                            // and a datapoint produce "-", "Pumps" and "Alarms".
                            items.AddRange(((IEnumerable<object>)groupContainer.Children).Where(child => child.IsItem("group")).Select(child => ItemProperties.NameProperty.Get(child)));
                            // The names are sorted with the default string comparer before being
                            // offered.
                            return items.OrderBy(y => y);
                        },
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }

                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        /// <summary>
        /// Builds choice lists, setters and getters for a channel's communication protocol and link
        /// protocol, filtering both by what the controller's hardware capabilities declare.
        /// </summary>
        public class ProtocolPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The kind is "link" for the link protocol property; for any other property it is
                // the channel's CommunicationProtocolKind, read when the rules are created. The
                // link option filter and setter below match factory protocols against this
                // captured value.
                string protocolKind = prop.Equals(ChannelProperties.LinkProtocol) ? "link" :
                        ChannelProperties.CommunicationProtocolKind.Get(target);

                if (prop.Equals(ChannelProperties.LinkProtocol))
                {
                    // Rules for the link protocol: always writable, shown as a choice, and
                    // refreshed whenever the communication protocol changes.
                    return new SimplePropertyGridRules<string>()
                    {
                        WriteabilityPredicate = (WrappedItem) => true,
                        Sensitivity = (WrappedItem, action) =>
                        {
                            // The link choices depend on the chosen communication protocol, so the
                            // grid refreshes when the wrapped item's CommunicationProtocol
                            // property changes.
                            return ((INotifyPropertyChanged)WrappedItem).AddPropertyChangedHandler(_target =>
                            {
                                action();
                            }, ChannelProperties.CommunicationProtocol.Name);
                        },
                        OptionGenerator = x =>
                        {
                            // Capabilities come from the nearest ancestor of type "controller" of
                            // the source item.
                            var container = ((Item)targetSource).ParentsFirstOrDefault("controller");
                            var hwCapabilities = ControllerProperties.HwCapabilities.Get(container);
                            if(hwCapabilities != null)
                            {
                                // The item type selects the capability branch: "client" for
                                // "channel", "server" for "hw.server.channel", and "unknown" for
                                // anything else. That word becomes a segment of the lookup key.
                                string capType = "unknown";
                                if( targetSource.IsItem( "channel" ) )
                                {
                                    capType = "client";
                                }
                                else if( targetSource.IsItem( "hw.server.channel" ) )
                                {
                                    capType = "server";
                                }
                                else
                                {
                                    capType = "unknown";
                                }
                                // For example, a client channel whose communication protocol is
                                // named X reads the key
                                // capabilities.communication.client.protocols.protocol.id=X.linkprotocol,
                                // with "" as the fallback when the key is absent.
                                string protocolFamilies = hwCapabilities.TryGetValue( $"capabilities.communication.{capType}.protocols.protocol.id={ChannelProperties.CommunicationProtocol.Get( x ).Name }.linkprotocol", "" );
                                // An empty or missing entry leaves no link choices, and the method
                                // returns the empty array below.
                                if(protocolFamilies !=  "")
                                {
                                    // The entry is a '|'-separated list of names, so "TCP|UDP"
                                    // becomes ["TCP", "UDP"].
                                    List<string> tmp = new List<string>(protocolFamilies.Split(new char[] { '|' }));
                                    // The choices are co-protocols that the current communication
                                    // protocol declares as supported, whose kind matches and whose
                                    // name appears in the hardware list ignoring case.
                                    // DummyLinkProtocol.Key is also kept, whatever the list says.
                                    // The names are then sorted.
                                    return ChannelProperties.CommunicationProtocol.Get(x).SupportedCoProtocols
                                        .Where(y => y.Kind == protocolKind && 
                                        ((tmp != null && tmp.ContainsIgnoreCase(y.Name)) || y == DummyLinkProtocol.Key)
                                        )
                                        .Select(y => y.Name)
                                        .OrderBy(y => y);
                                }
                            }

                            // Without capabilities, or without a matching non-empty entry, the
                            // choice list is empty.
                            return Array.Empty<string>();
                        },
                        Setter = (WrappedItem, value) =>
                        {
                            // A null selection leaves the channel unchanged.
                            if(value == null)
                            {
                                return;
                            }

                            // The chosen name is looked up among the factory's link protocols by
                            // kind and name; the first match wins, and an unknown name
                            // changes nothing.
                            Protocol requiredLinkProto = DevicePrototypeFactory.Current.Protocols.FirstOrDefault(y => y.Kind == protocolKind && y.Name == value);
                            if (requiredLinkProto != null)
                            {
                                // The channel stores the result of Clone rather than the factory's
                                // catalogue entry itself.
                                Protocol requiredLinkProtoXcl = requiredLinkProto.Clone() as Protocol;
                                ((PropertyDefinitionBase)prop).Set(WrappedItem, requiredLinkProtoXcl);
                                // After the new link protocol is stored, the current communication
                                // protocol, if there is one, re-initializes its parameters. The
                                // new link protocol is passed in both parameter slots, together
                                // with the property definition.
                                var currComProto = ChannelProperties.CommunicationProtocol.Get(WrappedItem);
                                if (currComProto != null)
                                {
                                    currComProto.InitializeParameters(requiredLinkProtoXcl, requiredLinkProtoXcl, prop);
                                }
                            }
                        },
                        Getter = (WrappedItem) =>
                        {
                            // The grid works with protocol names only; an unset or non-Protocol
                            // value is shown as null.
                            Protocol protocol = prop.Get(WrappedItem) as Protocol;

                            return protocol?.Name;
                        },
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }
                
                // Rules for the communication protocol: writable only in limited cases, offered as
                // a hardware-filtered choice, and setting it also sets up a matching link
                // protocol.
                if(prop.Equals(ChannelProperties.CommunicationProtocol))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        WriteabilityPredicate = (WrappedItem) =>
                        {
                            // The channel can change protocol only when it has no children or when
                            // every child device is in the Attribute role. For example, a channel
                            // holding one ordinary device is read-only. The Count check
                            // short-circuits, so an empty channel is always writable.
                            return ((TreeModel)WrappedItem).Children.Count == 0 ||
                                   ((TreeModel)WrappedItem).Children.All(child => DeviceProperties.DeviceRoleProperty.Get(child) == DeviceRole.Attribute);
                        },
                        OptionGenerator = x =>
                        {
                            // As in the link options, capabilities come from the nearest
                            // "controller" ancestor, and the item type chooses the client, server
                            // or unknown branch.
                            var container = ((Item)targetSource).ParentsFirstOrDefault("controller");
                            var hwCapabilities = ControllerProperties.HwCapabilities.Get(container);
                            string capType = "unknown";
                            if(hwCapabilities != null)
                            {
                                if(targetSource.IsItem("channel"))
                                {
                                    capType = "client";
                                }
                                else if(targetSource.IsItem("hw.server.channel"))
                                {
                                    capType = "server";
                                }
                                else
                                {
                                    capType = "unknown";
                                }

                                // The supported driver ids are read as a list under the branch's
                                // protocol.id key, with null when that key is missing.
                                List<string> hwSupportedDrivers = hwCapabilities.TryGetValue(
                                    $"capabilities.communication.{capType}.protocols.protocol.id", (List<string>)null);
                                // A missing list means no choices at all, not the full catalogue.
                                if(hwSupportedDrivers != null)
                                {
                                    // The choices are factory protocols of the channel's kind
                                    // whose names appear in the hardware list ignoring case, plus
                                    // DummyProtocol.Key, sorted by name.
                                    return DevicePrototypeFactory.Current.Protocols
                                        .Where(y => y.Kind == protocolKind && 
                                                ((hwSupportedDrivers.ContainsIgnoreCase(y.Name)) || y == DummyProtocol.Key ))
                                        .Select(y => {
                                            hwCapabilities.TryGetValue(
                                                 $"capabilities.communication.{capType}.protocols.protocol.id={y.Name}.dotnetext", 0);
                                            return y.Name;
                                        })
                                        .OrderBy(y => y);
                                }
                            }
                            
                            // Without capabilities or a driver list the choice list is empty.
                            return Array.Empty<string>();
                        },
                        Setter = (WrappedItem, value) =>
                        {
                            // A null selection is ignored.
                            if(value == null)
                            {
                                return;
                            }
                            // The kind is read from the wrapped item at the moment of setting,
                            // unlike protocolKind, which was captured when the rules were built.
                            string protoKind = ChannelProperties.CommunicationProtocolKind.Get(WrappedItem);

                            // Like the link setter, this lookup matches both kind and name,
                            // because names alone may repeat across kinds.
                            Protocol requiredComProto = DevicePrototypeFactory.Current.Protocols.FirstOrDefault(y => y.Kind == protoKind && y.Name == value);

                            if (requiredComProto != null)
                            {
                                // The stored value is the typed clone; the catalogue entry itself
                                // is not assigned to the channel.
                                Protocol requiredComProtoXcl = requiredComProto.CloneTyped();
                                ((PropertyDefinitionBase)prop).Set(WrappedItem, requiredComProtoXcl);

                                //In case a dummy driver is chosen by the user, also a dummy protocol which came from dummy driver is assigned to the channel    
                                Protocol initLinkProtoPrototype;
                                // The non-dummy path asks the controller's HwCapabilities for the
                                // first link protocol available to this channel.
                                if (requiredComProto is DummyProtocol)
                                {
                                    initLinkProtoPrototype = (DummyLinkProtocol.Key).CloneTyped();
                                }
                                else
                                {
                                    var container = ((Item)targetSource).ParentsFirstOrDefault("controller");
                                    initLinkProtoPrototype = ControllerProperties.HwCapabilities.Get(container)
                                                            .GetFirstAvailableLinkProtocolForCommunication(WrappedItem as Item);
                                }
                                // The link protocol is set on the channel first, so the channel
                                // already carries it when the new communication protocol
                                // initializes and builds its parameters from it.
                                ChannelProperties.LinkProtocol.Set(WrappedItem, initLinkProtoPrototype);

                                requiredComProtoXcl.InitializeProtocol(WrappedItem as Item);
                                // initialize device parameters
                                requiredComProtoXcl.InitializeParameters(initLinkProtoPrototype, initLinkProtoPrototype, ChannelProperties.LinkProtocol);
                            }
                        },
                        Getter = (WrappedItem) =>
                        {
                            // As with the link protocol, only the protocol's name reaches the
                            // grid, and null is shown when nothing is set.
                            Protocol protocol = prop.Get(WrappedItem) as Protocol;

                            return protocol?.Name;
                        },
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }

                // Any property of the channel other than the two protocols gets empty rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        /// <summary>
        /// Adds rules to datapoint properties marked as overridable: they lock while a source
        /// override is bound, and they refresh on group changes.
        /// </summary>
        public class DataPointWPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                var binding = AttributePropertyDefinition.SourceOverrideAttribute.Get(prop, target);
                // This is a bit test on the property's flags. Only definitions that carry the
                // Overridable bit get rules; everything else is left with empty rules.
                if ((prop.Flags & PropertyFlags.Overridable) == PropertyFlags.Overridable)
                {
                    return new SimplePropertyGridRules<T>()
                    {
                        //the property is writable only while it has no source override binding
                        WriteabilityPredicate = WrappedItem => AttributePropertyDefinition.SourceOverrideAttribute.Get(prop, target) == null,
                        Sensitivity =  (WrappedItem, action) =>
                        {
                            // The writeability predicate is re-run when GroupProperty changes on
                            // targetSource, through EventWeakBinding on its PropertyChanged event.
                            return EventWeakBinding.Create((INotifyPropertyChanged)targetSource, x =>
                            {
                                action();
                            }, DataPointProperties.GroupProperty.Name);
                        },
                    };
                }

                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }

        /// <summary>
        /// Presents a project's default implementation language as a choice list.
        /// </summary>
        public class LanguageTypePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {

                if (prop.Equals(ProjectProperties.DefaultImplementationLanguage))
                {
                    // The options are CodeUnitLanguageManager.Current.LanguageTypes, read each
                    // time the grid asks for options, and they are shown through
                    // EnumeratedPropertyView.
                    return new SimplePropertyGridRules<string>()
                    {
                        OptionGenerator = x =>
                        CodeUnitLanguageManager.Current.LanguageTypes,
                        View = new EnumeratedPropertyView<string>(target, prop)
                    };
                }

                // Every other project property gets empty rules.
                return SimplePropertyGridRulesGenerator.EmptyRules<T>();
            }
        }
    }
}
