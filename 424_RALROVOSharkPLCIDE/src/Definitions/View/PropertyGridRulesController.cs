/*
 * Supplies property-grid rules for hardware items, Modbus server data points, Modbus groups and
 * SSCP devices and data points. Each nested generator is held in a static field whose definition
 * attributes name the item kinds or the parameter type it belongs to. Every GenerateRulesFor
 * compares the incoming property definition with the ones it knows and returns tailored rules
 * (getter, setter, view, visibility, writeability, validation, options, sensitivity), or
 * EmptyRules for any other property. The dialog-backed rules look up the item's channel protocol
 * or owning controller to build the selection dialog, then write the chosen variable back into the
 * target.
 */
using ModbusDataPointParameters = RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel.ModbusDataPointParameters; // The server's data point (register, function, mapped variable), not the Hw one
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesController
    {
        /// <summary>
        /// One generator instance is attached to three item kinds, so assignable-property handling
        /// is the same for devices, groups and data points.
        /// </summary>
        [ItemDefinition, Definition("device"), Definition("group"), Definition("datapoint")]
        static SimplePropertyGridPart m_AssignableRules = new AssignablePropertyGenerator();

        [ItemDefinition, Definition("hw.server.datapoint")]
        static SimplePropertyGridPart m_DataPointRules = new DataPointRulesGenerator();

        /// <summary>
        /// "device" is also named by the assignable and SSCP device fields, so three generators are
        /// declared for that item kind.
        /// </summary>
        [ItemDefinition, Definition("device")]
        static SimplePropertyGridPart m_CaldelioModuleRules = new CaldelioModulePropertyGenerator();

        /// <summary>
        /// Keyed by the parameter type rather than by an item kind string, unlike the other fields.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusGroupParameters))]
        static SimplePropertyGridPart m_ModbusRules = new ModbusPropertyGenerator();

        [ItemDefinition, Definition("device")]
        static SimplePropertyGridPart m_SscpDeviceRules = new SscpDevicePropertyGenerator();

        [ItemDefinition, Definition("datapoint")]
        static SimplePropertyGridPart m_SscpDatapointRules = new SscpDatapointPropertyGenerator();

        /// <summary>
        /// Handles two cases: the AssignedHwProperties list itself, edited through a
        /// protocol-specific dialog, and any property flagged IsAssignable, whose visibility and
        /// writeability depend on that list.
        /// </summary>
        public class AssignablePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The getter copies the assigned list into an array, so the grid works on a
                // snapshot rather than on the stored collection.
                if (prop.Equals(AssignableProperties.AssignedHwProperties))
                    return new SimplePropertyGridRules<PrototypeAssignableProperty[]>
                    {
                        Getter = x => AssignableProperties.AssignedHwProperties.Get(x).ToArray(),
                        Setter = (x, value) => AssignableProperties.AssignedHwProperties.Set(x, value),
                        View = new OpenDialogPropertyViewWrapper<PrototypeAssignableProperty[]>(new SimplePropertyView<PrototypeAssignableProperty[]>(target, prop), (o, rules) =>
                        {
                            // Only the first selected target decides which channel and protocol
                            // supply the dialog.
                            var targets = SimplePropertyGrid.UnwrapTarget(o);
                            if (targets.Length > 0 && targets[0] is Item item)
                            {
                                // Replaces the item with its first parent of kind "channel"; the
                                // protocol is defined on the channel, not on the device or data
                                // point.
                                item = item.ParentsFirstOrDefault("channel");

                                if (item != null)
                                {
                                    var protocol = ChannelProperties.CommunicationProtocol.Get(item);

                                    if (protocol != null)
                                    {
                                        // The dialog view is found by name, for example a protocol
                                        // named Foo looks up "AssignableProperties_Foo".
                                        var view = ViewsManager.GetViewOrDefault("AssignableProperties_" + protocol.Name, targets);
                                        if (view != null)
                                            return new ViewWrapperDialogLogic<PrototypeAssignableProperty[]>(view);
                                    }
                                }
                            }
                            // Reached when the target is not an Item, has no channel parent, the
                            // channel has no protocol, or no view is registered under that name.
                            throw new Exception("Unsupported channel for Assignable properties");
                        }, null),
                        VisibilityPredicate = x =>
                        {
                            // Repeats the dialog lookup so the row only shows when a dialog
                            // exists, but it checks the view against the generator's captured
                            // target rather than x.
                            if (x is Item item)
                            {
                                item = item.ParentsFirstOrDefault("channel");

                                if (item != null)
                                {
                                    var protocol = ChannelProperties.CommunicationProtocol.Get(item);

                                    if (protocol != null)
                                        return ViewsManager.GetViewOrDefault("AssignableProperties_" + protocol.Name, new object[] { target }) != null;
                                }
                            }
                            // Hidden for non-Item targets and for items without a channel or
                            // protocol.
                            return false;
                        }
                    };

                // Every other property qualifies only when its metadata marks it assignable; all
                // others fall through to empty rules.
                if (AssignableMetaProperties.IsAssignable.Get(prop))
                {
                    // Stays null when the target is not an Item or has no channel parent, which
                    // makes the branch below return empty rules.
                    Protocol definingProtocol = null;

                    if (target != null && target is Item)
                    {
                        var item = (target as Item).ParentsFirstOrDefault("channel");
                        if (item != null)
                            definingProtocol = ChannelProperties.CommunicationProtocol.Get(item);
                    }

                    // A null list means the property is not restricted to particular protocols.
                    var assignedForProtocols = AssignableMetaProperties.AssignableForProtocols.Get(prop);

                    var assignedProp = AssignableProperties.AssignedHwProperties.Get(target);
                    // Without an assigned list or a protocol no visibility or writeability rule is
                    // produced.
                    if (assignedProp != null && definingProtocol != null)
                    {
                        // True when there is no protocol restriction, when the channel's protocol
                        // is in the list, or when that protocol lists the property among its
                        // AvailableAssignableProperties. It is computed once here, when the rules
                        // are built, not each time the predicate runs.
                        var definedForProtocol = assignedForProtocols == null ||
                                                    (assignedForProtocols != null &&
                                                    assignedForProtocols.Where(x => x == definingProtocol).Any()) ||
                                                    definingProtocol.AvailableAssignableProperties.Any(x => x.Equals(prop));

                        // Keeps only the assigned entries that refer to this property; entries
                        // with a null Property are skipped. This is also a snapshot taken when the
                        // rules are built.
                        var assignedProp2 = assignedProp
                                                            .Select(x => x)
                                                            .Where(x => PrototypeAssignableProperty.Property.Get(x) != null && PrototypeAssignableProperty.Property.Get(x).Equals(prop))
                                                            .ToArray();

                        // Visible only if the property is assigned and defined for the protocol.
                        // Writeable only if assigned and the first matching entry is not ReadOnly;
                        // writeability does not consult definedForProtocol.
                        return new SimplePropertyGridRules<T>
                        {
                            VisibilityPredicate = x => assignedProp2 != null && assignedProp2.Length > 0 && definedForProtocol,
                            WriteabilityPredicate = x => assignedProp2 != null && assignedProp2.Length > 0 && !PrototypeAssignableProperty.ReadOnly.Get(assignedProp2[0])
                        };
                    }
                    else
                        return EmptyRules<T>();
                }

                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Rules for Modbus server data points: register number, mapped variable and Modbus
        /// function.
        /// </summary>
        public class DataPointRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The register gets a plain editable view with no range validation.
                if (prop.Equals(ModbusDataPointParameters.RegisterProperty))
                    return new SimplePropertyGridRules<UInt16>
                    {
                        View = new EditablePropertyViewWrapper<UInt16>(new SimplePropertyView<UInt16>(target, prop))
                    };

                // The mapped variable view stacks a reset wrapper, an editable wrapper and a
                // dialog opener. The dialog returns (variable, library element) pairs.
                if (prop.Equals(ModbusDataPointParameters.MappedVariableProperty))
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        Setter = ModbusDataPointParameters.MappedVariableProperty.Set,
                        Getter = ModbusDataPointParameters.MappedVariableProperty.Get,
                        View = new ResetPropertyViewWrapper<VariableModelReference>(new EditablePropertyViewWrapper<VariableModelReference>(new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(new SimplePropertyView<VariableModelReference>(target, prop), false, (t, rules) =>
                        {
                            // Only selected targets of the server data point parameter type take
                            // part; others are dropped.
                            var targets = SimplePropertyGrid.UnwrapTarget(t).OfType<ModbusDataPointParameters>().ToList();

                            // The variables already mapped on the selection; the first of them is
                            // handed to AddDataPointDialog.Create.
                            var ownerControllers = targets.Select(dpParams => ModbusDataPointParameters.MappedVariableProperty.Get(dpParams))
                                .Where(value => value != null)
                                .ToList();

                            // Finds the solution's server data point items whose parameters are
                            // among the targets and takes the first "controller" ancestor of each.
                            // Distinct merges duplicates, and OfType drops the null left by a data
                            // point with no controller.
                            var allControllers = GlobalContext
                                .LookupManager
                                .GlobalLookup["solution_items"]
                                .WhereIsItem<object>("hw.server.datapoint")
                                .OfType<Item>()
                                .Where(dp => ((IEnumerable<DataPointParameters>)targets).Contains(DataPointProperties.DataPointParameters.Get(dp)))
                                .Select(dp => dp.Parents().WhereIsItem<object>("controller").FirstOrDefault())
                                .Distinct()
                                .OfType<Item>()
                                .ToList();

                            // One coil or discrete input in the selection is enough to restrict
                            // the dialog to BOOL variables for all targets.
                            var boolOnly = targets
                                .Select(dpParams => ModbusDataPointParameters.ModbusFunctionProperty.Get(dpParams))
                                .Any(varType => varType == ModbusVariableType.Coil || varType == ModbusVariableType.DiscreteInput);

                            // The dialog opens only when every target resolves to the same single
                            // controller; zero controllers or data points under different
                            // controllers give null.
                            if (allControllers.Count == 1)
                            {
                                var controller = allControllers.First();

                                if (controller != null)
                                {
                                    // Rejects wrappers that carry no variable model. When boolOnly
                                    // is false every variable wrapper passes.
                                    Func<IDialogItemWrapper, bool> filterMethod = wrapper =>
                                    {
                                        if (wrapper is IDialogItemWrapperWithVariableModel)
                                        {
                                            var wrapperWithVariableModel = wrapper as IDialogItemWrapperWithVariableModel;
                                            if (boolOnly)
                                            {
                                                RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel variable = wrapperWithVariableModel.Model;
                                                if (variable != null)
                                                {
                                                    RALROVO.SharkPLC.Compiler.STLib.LibraryElement varType = variable.Type;
                                                    // Follows the chain of derived types down to its
                                                    // base. For example, a type derived from another
                                                    // derived type over BOOL still passes, but one over
                                                    // INT does not.
                                                    while (varType is RALROVO.SharkPLC.Compiler.STLib.DerivedType)
                                                        varType = (varType as RALROVO.SharkPLC.Compiler.STLib.DerivedType).BaseType;

                                                    return RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool.Equals(varType);
                                                }
                                                return false;
                                            }
                                            else
                                                return true;
                                        }
                                        return false;
                                    };

                                    // The same filter is passed for both filter parameters, with
                                    // single-row selection.
                                    return AddDataPointDialog.Create(controller, ownerControllers.FirstOrDefault(),
                                                                            DataGridSelectionMode.Single, filterMethod, filterMethod, controller.GetRefSafe());
                                }
                            }

                            return null;
                        }, (t, rules, result) =>
                        {
                            // A null or empty result clears the mapping instead of leaving the old
                            // variable.
                            if (result == null || result.Count() == 0)
                            {
                                ModbusDataPointParameters.MappedVariableProperty.Set(t, null);
                                return;
                            }

                            // Only the first returned pair's variable is stored; its library
                            // element is not used here.
                            ModbusDataPointParameters.MappedVariableProperty.Set(t, result.First().Item1);
                        }, (t, rules) =>
                        {
                        }, GT._("Select Variable")), null, null))
                    };

                // The options depend on the current function, so a point can switch only within
                // its family. For example, HoldingRegister offers Holding/Input, while Coil offers
                // DiscreteInput/Coil, so a register point cannot become a bit point.
                if (prop.Equals(ModbusDataPointParameters.ModbusFunctionProperty))
                    return new SimplePropertyGridRules<ModbusVariableType>
                    {
                        OptionGenerator = WrappedItem =>
                        {
                            var displayFunction = ModbusDataPointParameters.ModbusFunctionProperty.Get(WrappedItem);

                            if (displayFunction == ModbusVariableType.HoldingRegister ||
                                                displayFunction == ModbusVariableType.InputRegister)
                            {
                                return new ModbusVariableType[] { ModbusVariableType.HoldingRegister, ModbusVariableType.InputRegister };
                            }
                            else
                            {
                                return new ModbusVariableType[] { ModbusVariableType.DiscreteInput, ModbusVariableType.Coil };
                            }
                        },
                        View = new EditablePropertyViewWrapper<ModbusVariableType>(new EnumeratedPropertyViewWrapper<ModbusVariableType>(new SimplePropertyView<ModbusVariableType>(null, null)))
                    };
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Validates a Modbus group's starting register and element count so the group stays within
        /// the 65536-register address space.
        /// </summary>
        public class ModbusPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(ModbusGroupParameters.StartingRegisterProperty))
                    return new SimplePropertyGridRules<uint>
                    {
                        View = new EditablePropertyViewWrapper<UInt32>(new SimplePropertyView<UInt32>(target, prop)),
                        Validation = (x, val) =>
                        {
                            // Starting registers are 1-based; 0 and anything above 65536 are
                            // rejected.
                            if (val < 1 || val > 65536)
                                return new ArgumentException(Core.Gettext.GT._("Valid range is 1 to 65536"));
                            else
                                return null;
                        }
                    };

                if (prop.Equals(ModbusGroupParameters.ElementQuantityProperty))
                    return new SimplePropertyGridRules<UInt16>
                    {
                        View = new EditablePropertyViewWrapper<UInt16>(new SimplePropertyView<UInt16>(target, prop)),
                        Validation = (x, val) =>
                        {
                            // The area end must not pass 65536. For example, start 65500 with
                            // quantity 36 gives 65536 and is accepted, while quantity 40 gives
                            // 65540 and is rejected.
                            if (ModbusGroupParameters.StartingRegisterProperty.Get(x) + val > 65536)
                                return new ArgumentException(Core.Gettext.GT._("Data area out of range."));
                            else
                                return null;
                        }
                    };
                return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Controls when the module id and autodetect flag appear on a device.
        /// </summary>
        public class CaldelioModulePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(CaldelioDevice_Properties.ModuleId) || prop.Equals(CaldelioDevice_Properties.IncludeInAutodetect))
                {
                    return new SimplePropertyGridRules<int>()
                    {
                        VisibilityPredicate = x =>
                        {
                            // Assumes the wrapped object is a TreeModel; the parent is used only
                            // if it is an Item.
                            var item = ((TreeModel)x).Parent as Item;

                            // Module settings show either under a channel using the Piranha
                            // protocol key or for a device whose manufacturer id equals the
                            // Caldelio string.
                            return (item != null && ChannelProperties.CommunicationProtocol.Get(item) == PiranhaProtocol.Key) ||
                                DevicePrototypeProperties.ManufacturerIdProperty.Get(x) == CaldelioDevice_Properties.CaldelioString;
                        },
                        Sensitivity = (WrappedItem, action) => EventWeakBinding.Create(((INotifyPropertyChanged)WrappedItem), x =>
                        {
                            // The binding listens only to changes of the property itself, by
                            // prop.Name, not to the parent's protocol or the manufacturer id.
                            action();
                        }, prop.Name)
                    };
                }
                else
                    return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Rules for an SSCP device's controller reference, endpoint and proxy id. The endpoint and
        /// proxy rows depend on which controller is chosen.
        /// </summary>
        public class SscpDevicePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The controller reference is shown as an ItemView wrapper; the getter returns
                // null while no reference is set.
                if (prop.Equals(SscpDeviceParameters.ControllerProperty))
                    return new SimplePropertyGridRules<ItemView>()
                    {
                        Getter = x =>
                        {
                            if (SscpDeviceParameters.ControllerProperty.Get(x) != null)
                                return new ItemView(SscpDeviceParameters.ControllerProperty.Get(x));

                            return null;
                        },
                        Setter = (x, value) =>
                        {
                            // The setter expects the chosen option to be a ModelViewModel of
                            // ItemReference and stores its wrapped reference; the options come
                            // from the controller-and-data-source selector.
                            SscpDeviceParameters.ControllerProperty.Set(x, ((ModelViewModel<ItemReference>)value).WrappedItem);
                        },
                        OptionGenerator = x => SelectorViewFactory.ControllerAndDataSourceViewSelector.FilteredItems,
                        View = new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>(null, null))
                    };
                else
                if (prop.Equals(SscpDeviceParameters.EndPointProperty))
                    return new SimplePropertyGridRules<bool>()
                    {
                        VisibilityPredicate = x => 
                        {
                            // The endpoint only shows when the reference resolves to an element of
                            // type "controller"; unresolved references and data sources hide it.
                            var itemReference = SscpDeviceParameters.ControllerProperty.Get(x);

                            return itemReference != null && itemReference.IsResolved && itemReference.Element.TypeId == "controller";
                        },
                        Sensitivity = (WrappedItem, action) =>
                        {
                            // Watches ControllerProperty, so changing the controller updates the
                            // endpoint's visibility.
                            return EventWeakBinding.Create(((INotifyPropertyChanged)WrappedItem), x =>
                            {
                                action();
                            }, SscpDeviceParameters.ControllerProperty.Name);
                        }
                    };
                else
                if (prop.Equals(SscpDeviceParameters.ProxyIdProperty))
                    return new SimplePropertyGridRules<string>()
                    {
                        VisibilityPredicate = x => 
                        {
                            // Proxy id shows for a resolved data source, or for any resolved
                            // reference whose endpoint is Custom.
                            var itemReference = SscpDeviceParameters.ControllerProperty.Get(x);

                            return itemReference != null && itemReference.IsResolved && 
                                (itemReference.Element.TypeId == "dataSource" || 
                                SscpDeviceParameters.EndPointProperty.Get(x) == SscpDeviceEndPoint.Custom);
                        },
                        Validation = (x, val) =>
                        {
                            // char.IsLetterOrDigit accepts Unicode letters and digits, not only
                            // ASCII; an empty string passes this check.
                            if (!val.All(c => char.IsLetterOrDigit(c)))
                            {
                                return new ValidationException(GT._("Invalid characters, only letters and digits are allowed"));
                            }

                            // Only lengths 0, 10 and 16 are allowed, so for example a 12-character
                            // id is rejected while an empty one is accepted.
                            if (val.Length != 0 && val.Length != 10 && val.Length != 16)
                            {
                                return new ValidationException(GT._("Invalid length"));
                            }

                            return null;
                        },
                        Sensitivity = (WrappedItem, action) =>
                        {
                            // Watches only EndPointProperty; a change of controller does not
                            // trigger this binding.
                            return EventWeakBinding.Create(((INotifyPropertyChanged)WrappedItem), x =>
                            {
                                action();
                            }, SscpDeviceParameters.EndPointProperty.Name);
                        }
                    };
                else
                    return EmptyRules<T>();
            }
        }

        /// <summary>
        /// Rules for an SSCP data point's variable, chosen from the variables of the parent
        /// device's controller or data source.
        /// </summary>
        public class SscpDatapointPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Casts targetSource to an Item, reads its parent's device parameters as
            /// SscpDeviceParameters and reports whether a controller is set.
            /// </summary>
            private static bool HasSourceController(object targetSource, object target)
            {
                var param = (Hw.SscpDeviceParameters)DeviceProperties.DeviceParameters.Get(((TreeModel)((Item)targetSource)).Parent);

                return SscpDeviceParameters.ControllerProperty.Get(param) != null;
            }

            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The variable is writeable only when the parent device has a controller, because
                // that controller supplies the dialog's variable tree.
                if (prop.Equals(SscpDataPointParameters.VariableProperty))
                    return new SimplePropertyGridRules<VariableModelReference>
                    {
                        WriteabilityPredicate = x => SscpDatapointPropertyGenerator.HasSourceController(targetSource, target),
                        Getter = x => SscpDataPointParameters.VariableProperty.Get(x),
                        Setter = (x, value) => SscpDataPointParameters.VariableProperty.Set(x, value),
                        View = new ResetPropertyViewWrapper<VariableModelReference>(new OpenDialogPropertyViewWrapper<VariableModelReference, IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>>(new SimplePropertyView<VariableModelReference>(target, prop), false, (t, rules) =>
                        {
                            // Unwraps the parent grid target's second tuple element, or null when
                            // there is no parent target.
                            var items = SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(t) is { } parent ? parent.Item2 : null);

                            if (items != null)
                            {
                                // Only the first parent item decides the owner; this local shadows
                                // the generator's target parameter.
                                var target = items.FirstOrDefault();

                                if (target != null)
                                {
                                    // The owner comes from the data point's parent device
                                    // parameters.
                                    var param = (Hw.SscpDeviceParameters)DeviceProperties.DeviceParameters.Get(((TreeModel)(target as Item)).Parent);

                                    var owner = SscpDeviceParameters.ControllerProperty.Get(param)?.Element;

                                    // A data source and a controller build their variable trees
                                    // differently; any other owner type gives null.
                                    IDialogItemWrapperWithChildren itemModel =
                                        owner?.TypeId switch
                                        {
                                            "dataSource" => VariableDialogManager.Current.BuildCategoricalVariableTreeForDataSource(owner, null),
                                            "controller" => VariableDialogManager.Current.BuildCategoricalVariableTreeForController(owner),

                                            _ => null
                                        };

                                    // When no tree is built the dialog receives an empty list, not
                                    // null.
                                    return AddDataPointDialog.Create(itemModel?.Children ?? Array.Empty<IDialogItemWrapper>(), null, DataGridSelectionMode.Single, null, null, owner.GetRefSafe());
                                }
                            }

                            return null;
                        }, (t, rules, result) =>
                        {
                            // A null or empty result clears the variable.
                            if (result == null || result.Count() == 0)
                            {
                                SscpDataPointParameters.VariableProperty.Set(t, null);
                                return;
                            }

                            // Stores the first pair's variable, then updates type information on
                            // each parent target item.
                            SscpDataPointParameters.VariableProperty.Set(t, result.First().Item1);

                            var items = SimplePropertyGrid.UnwrapTarget(SimplePropertyGrid.TryGetParentTarget(t) is { } parent ? parent.Item2 : null);

                            // The library element of the chosen variable decides the communication
                            // value type below.
                            var lib = result.First().Item2;

                            foreach (var item in items)
                            {
                                // For an array, the value type becomes Array and the length
                                // is its overall element count, for example 12 for a 3 by 4 array.
                                // Any other type becomes BuiltIn.
                                if (lib.Element is RALROVO.SharkPLC.Compiler.STLib.ArrayType)
                                {
                                    DataPointProperties.CommValueTypeProperty.Set(item, RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType.Array);
                                    DataPointProperties.ArrayTypeLength.Set(item, (UInt32)(lib.Element as RALROVO.SharkPLC.Compiler.STLib.ArrayType).OverallElementCount);
                                }
                                else
                                {
                                    DataPointProperties.CommValueTypeProperty.Set(item, RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType.BuiltIn);
                                }

                                // The element type is stored in both branches, after the value
                                // type is set.
                                DataPointProperties.TypeProperty.Set(item, lib);
                            }
                        }, (t, rules) =>
                        {
                        }, GT._("Select Variable")))
                    };

                // All other properties get empty rules.
                return EmptyRules<T>();
            }
        }
    }
}
