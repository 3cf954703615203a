/*
 * Defines the BACnet properties a variable shows in the IDE property grid and writes to its
 * metadata section, and builds per-controller properties on demand. Generic properties (state
 * mappings, data point type and name, alarm point, polarity) are static fields whose attributes
 * name the predicates and export targets that apply to them. The state text and count fields are
 * placeholders, and CommonBacnetFormatter looks up their metadata when it exports state mappings.
 * Per-controller visibility, assigned device and notification class come from extension methods on
 * a controller reference. They are cached by name in a shared dictionary and read or rewrite the
 * BacnetVariableInstance array in the variable's metadata through TryGetMetadata and
 * TryGetInstance. Default generators derive state mappings from an enumerated type, and pick a
 * data point type from the variable's kind or its data point mappings.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.IO;
using System.Linq;
using System.Xml;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;
using STLib = RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// All state is held in static fields, so the per-controller property cache below is shared by
    /// every caller for the life of the process.
    /// </summary>
    static class PropertyGridRulesBacnetProperties
    {
        #region BACNET - GENERIC METADATA

        /// <summary>
        /// Shown and exported only when the attribute predicates for a multistate or alarm object
        /// type hold. Its export goes through the formatter registered under BacnetFormatterKey,
        /// and CreateDefaultStateMappings supplies the value when none is stored.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.MultiStateObjectTypeSet")]
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AlarmObjectTypeSet")]
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.HasMetadata", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.MultiStateObjectTypeSet")]
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.HasMetadata", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AlarmObjectTypeSet")]
        [VariableMetadataSectionProperty(BacnetMetadataCodePage, (byte)MetadataSectionPropertyVersion01.BacnetStateTexts, "bacnetStateTexts", BacnetFormatterKey, 105, false)]
        public static readonly AdvancedTemporaryProperty<StateMappings> StateMappingsTemp = AdvancedTemporaryProperty<StateMappings>.Create(
            "Metadata", MetadataPropertiesBacnet.StateMappingsProperty, CreateDefaultStateMappings, true, false);

        /// <summary>
        /// The getter returns null and the setter does nothing. The field only carries the
        /// "stateText" part name, which CommonBacnetFormatter reads to name each state element it
        /// writes.
        /// </summary>
        [VariableMetadataSectionProperty(BacnetMetadataCodePage, (byte)MetadataSectionPropertyVersion01.BacnetStateText, "stateText", 110, false)]
        static readonly TemporaryPropertyDefinition<string, object> m_StateTextPlaceholder = new TemporaryPropertyDefinition<string, object>("BacnetStateText.Temporary", x => null, (x, y) => { });

        /// <summary>
        /// Reports the number of state mappings. CommonBacnetFormatter reads this field's metadata
        /// to get the attribute name for the count it writes.
        /// </summary>
        [VariableMetadataSectionProperty(BacnetMetadataCodePage, (byte)MetadataSectionPropertyVersion01.BacnetNumberOfStates, "count", 115, true)]
        static readonly TemporaryPropertyDefinition<uint, object> m_CountPlaceholder = new TemporaryPropertyDefinition<uint, object>("BacnetNumberOfStates.Temporary", x =>
        {
            var mappings = StateMappingsTemp.Get(x);
            // A null mappings object gives 0 through the null-conditional and the ?? fallback;
            // three mappings give 3.
            return (uint?)mappings?.Count ?? 0;
        }, (x, y) => { });

        #endregion

        #region BACNET - CONTROLLER SPECIFIC
        /// <summary>
        /// Per-controller property names are this prefix followed directly by the controller's
        /// ItemId, which is also the key into m_PlcSpecificProperties and the name passed to
        /// RaisePropertyChanged.
        /// </summary>
        public const string BacnetVisibleTemporaryPropertyPrefix = "BacnetVisible.Temporary";
        // The name 255's property grid rules match the per-controller properties by (a prefix)
        public const string BacnetVisibleTemporaryPropertyName = BacnetVisibleTemporaryPropertyPrefix;

        /// <summary>
        /// Exported only for analog object types. The value is not stored; each read derives it
        /// from the variable's Unit property.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.ExportToMetadataSection", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.HasMetadata", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.AnalogObjectTypeSet")]
        [VariableMetadataSectionProperty(BacnetMetadataCodePage, (byte)MetadataSectionPropertyVersion01.BacnetUnitId, "bacnetUnitId", 100, true)]
        public static readonly TemporaryPropertyDefinition<uint, object> m_BacnetUnitIdPlaceholder = new TemporaryPropertyDefinition<uint, object>("BacnetUnitId.Temporary", x =>
        {
            uint res;
            var unit = PropertyGridRulesTemporaryProperties.Unit.Get(x);
            // The bool result of TryGetBacnetUnit is not checked, so the getter returns whatever
            // that call leaves in res.
            BacnetDataPointDummyProperties.TryGetBacnetUnit(unit, out res);
            return res;
        }, (x, y) => { });

        /// <summary>
        /// Cache keyed by full property name (prefix plus controller ItemId). Each Get… method
        /// builds a definition once per name, so later calls for the same controller return the
        /// same object.
        /// </summary>
        private static readonly Dictionary<string, PropertyDefinitionBase> m_PlcSpecificProperties = new Dictionary<string, PropertyDefinitionBase>();

        /// <summary>
        /// Code page passed to every metadata section attribute in this class.
        /// </summary>
        public const int BacnetMetadataCodePage = 1;
        /// <summary>
        /// Links m_StateTextFormatter's formatter attribute to the StateMappingsTemp export
        /// attribute.
        /// </summary>
        private const string BacnetFormatterKey = "BacnetFormatter";

        /// <summary>
        /// CreateDefaultDataPointType supplies the default, and it also stores the value it
        /// computes on the target.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible")]
        public static readonly AdvancedTemporaryProperty<BacnetDataPointType> DataPointTypeTemp = AdvancedTemporaryProperty<BacnetDataPointType>.Create(
            "Metadata", MetadataPropertiesBacnet.DataPointTypeProperty, CreateDefaultDataPointType, true, false);

        /// <summary>
        /// Passing null as the generator leaves the name with no computed default.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible")]
        public static readonly AdvancedTemporaryProperty<string> DataPointNameTemp = AdvancedTemporaryProperty<string>.Create(
            "Metadata", MetadataPropertiesBacnet.DataPointNameProperty, null, true, false);

        /// <summary>
        /// Reference to another variable used as the alarm point, with no computed default.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible")]
        public static readonly AdvancedTemporaryProperty<VariableModelReference> AlarmPointTemp = AdvancedTemporaryProperty<VariableModelReference>.Create(
            "Metadata", MetadataPropertiesBacnet.AlarmPointProperty, null, true, false);

        /// <summary>
        /// Shown only for binary input or binary output object types.
        /// CommonBacnetFormatter.FormatAttribute writes its value as the enum's integer value.
        /// </summary>
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BinaryInputObjectTypeSet")]
        [VariablePropertyMetadata("RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", "RALROVO.SharkPLC.IDE.Definitions.VariablePredicates.AnyVariable", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BacnetVisible", "RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet.VariablePredicates.BinaryOutputObjectTypeSet")]
        public static readonly AdvancedTemporaryProperty<BacnetPolarity> PolarityTemp = AdvancedTemporaryProperty<BacnetPolarity>.Create(
            "Metadata", MetadataPropertiesBacnet.PolarityProperty, null, true, false);

        /// <summary>
        /// Handles exactly two properties: StateMappingsTemp as an element with child elements and
        /// PolarityTemp as an attribute. Any other property throws NotImplementedException.
        /// </summary>
        class CommonBacnetFormatter : MetadataPropertyValueFormatter
        {
            /// <summary>
            /// Example: mappings {2:"High", 0:"Off", 1:"Low"} produce child elements with texts
            /// Off, Low, High in that order, followed by a count attribute of "3".
            /// </summary>
            public override void FormatElement(XmlElement valueElement, WBXmlDocument parentDocument, PropertyDefinitionBase prop, object value)
            {
                if (prop.Equals(StateMappingsTemp))
                {
                    IVariableMetadataSectionPropertyMetadata m_StateTextMetadata, m_CountMetadata;

                    // Both placeholder fields must be registered as metadata properties, because
                    // their part names name the output. If either is missing, a plain Exception is
                    // thrown before anything is written.
                    if (!MetadataPropertyExportHelpers.GetMetadataProperties().TryGetValue(m_StateTextPlaceholder, out m_StateTextMetadata) ||
                        !MetadataPropertyExportHelpers.GetMetadataProperties().TryGetValue(m_CountPlaceholder, out m_CountMetadata)
                    )
                        throw new Exception();

                    // The count comes from the loop rather than mappings.Count, so it matches the
                    // number of child elements actually written.
                    int count = 0;
                    var mappings = value as StateMappings;

                    // A null value, a value that is not a StateMappings, or an empty collection
                    // writes no child elements but still writes count "0".
                    if (mappings?.Count > 0) {
                        // Sorting by Value puts states in numeric order, whatever order they are
                        // stored in.
                        foreach (StateMapping mapping in mappings.OrderBy(m => m.Value))
                        {
                            var stateElem = parentDocument.CreateElement("", m_StateTextMetadata.PartName, "", mapping.Text);
                            valueElement.AppendChild(stateElem);
                            ++count;
                        }
                    }

                    // The count attribute is appended after the child elements, and it is written
                    // even when the collection is empty.
                    var countAttr = parentDocument.CreateAttribute("", m_CountMetadata.PartName, "", count.ToString());
                    valueElement.Attributes.Append(countAttr);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            
            /// <summary>
            /// The value must be a boxed BacnetPolarity. Unboxing any other type throws
            /// InvalidCastException, and unboxing null throws NullReferenceException.
            /// </summary>
            public override void FormatAttribute(XmlAttribute valueAttribute, WBXmlDocument parentDocument, PropertyDefinitionBase prop, object value)
            {
                if (prop.Equals(PolarityTemp)) 
                {
                    valueAttribute.Value = ((int)((BacnetPolarity)value)).ToString();
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// One shared formatter instance, registered under BacnetFormatterKey through this
        /// attribute.
        /// </summary>
        [VariableMetadataSectionPropertyFormatter(BacnetFormatterKey)]
        static readonly CommonBacnetFormatter m_StateTextFormatter = new CommonBacnetFormatter();

        /// <summary>
        /// Name of the member inside an alarm point type whose type holds the states, used by
        /// CreateDefaultStateMappings.
        /// </summary>
        static readonly IIdentifier m_StateIdentifier = IdentifierHelpers.Parse("$state$");

        #region BacnetVisible

        /// <summary>
        /// The getter is true only when the variable has metadata that holds an instance for this
        /// controller. Setting true appends an instance if none exists. That instance uses the
        /// first BACnet server device under the controller and the first notification class of that
        /// device. Setting false removes this controller's instance. An actual change raises
        /// PropertyChanged under the property's own name.
        /// </summary>
        public static PropertyDefinitionBase<bool> GetBacnetVisible(this ItemReference controllerRef)
        {
            var tempPropertyName = BacnetVisibleTemporaryPropertyPrefix + controllerRef.ItemId.ToString();
            PropertyDefinitionBase prop;
            if (!m_PlcSpecificProperties.TryGetValue(tempPropertyName, out prop))
            {
                prop = new TemporaryPropertyDefinition<bool, VariableModel>(
                    tempPropertyName,
                    x =>
                    {
                        Metadata metadata;
                        // Discards are used because only the existence of an instance matters
                        // here.
                        return TryGetMetadata(x, out metadata) && TryGetInstance(metadata, controllerRef, out _, out _);
                    },
                    (x, value) =>
                    {
                        // Writes go to the writable metadata. If the target is not a VariableModel
                        // or has no writable metadata, the setter does nothing.
                        var oldMetadata = (x as VariableModel)?.GetRef().GetMetadataWritable();
                        if (oldMetadata == null)
                            return;

                        var oldInstances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(oldMetadata);
                        if (value)
                        {
                            // An existing instance for this controller returns early, so setting
                            // true twice adds no duplicate and raises no event.
                            if (oldInstances != null && oldInstances.Length > 0)
                            {
                                for (int i = 0; i < oldInstances.Length; i++)
                                {
                                    if (controllerRef.Equals(oldInstances[i].ControllerReference))
                                        return;
                                }
                            }

                            // add a new instance for this controller
                            ItemReference assignedDevice = null;
                            // With no controller element, no matching device, or no notification
                            // classes, the new instance keeps AssignedDevice null and
                            // NotificationClass 0.
                            byte notificationClass = 0;
                            var controller = controllerRef.Element;
                            if (controller != null)
                            {
                                // Channels qualify only if their protocol's runtime type is
                                // exactly BacnetServerProtocol; the GetType comparison does not
                                // accept derived types. Devices are then taken from every
                                // qualifying channel in child order.
                                var devices = from ch in controller.Children.OfType<Item>()
                                              where ch.TypeId == "hw.server.channel" && ChannelProperties.CommunicationProtocol.Get(ch).GetType() == typeof(BacnetServerProtocol)
                                              from device in ch.Children.OfType<Item>()
                                              where device.TypeId == "hw.server.device"
                                              select device;

                                // Despite the variable name, this is the first matching device,
                                // not a channel.
                                var channel = devices.FirstOrDefault();
                                if (channel != null)
                                {
                                    assignedDevice = channel.GetRef();

                                    var deviceParams = DeviceProperties.DeviceParameters.Get(channel);
                                    var notificationClasses = BacnetDeviceParameters.NotificationClassesProperty.Get(deviceParams);
                                    if (notificationClasses != null && notificationClasses.Length > 0)
                                    {
                                        // Only the class id of the first notification class in the
                                        // device parameters is used.
                                        notificationClass = BacnetNotificationClassProperties.ClassIdProperty.Get(notificationClasses.First());
                                    }
                                }
                            }

                            var newInstance = new BacnetVariableInstance()
                            {
                                ControllerReference = controllerRef,
                                AssignedDevice = assignedDevice,
                                NotificationClass = notificationClass
                            };
                            // The new instance goes at the end, so the indexes of existing
                            // instances do not change.
                            var newInstances = oldInstances.AddToEnd(newInstance);
                            MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(oldMetadata, newInstances);
                            ((VariableModel)x).RaisePropertyChanged(BacnetVisibleTemporaryPropertyPrefix + controllerRef.ItemId.ToString());
                        }
                        else
                        {
                            // Only the first instance matching this controller is removed, and the
                            // setter returns right after. If nothing matches, nothing is written
                            // and no event is raised.
                            if (oldInstances != null && oldInstances.Length > 0)
                            {
                                for (int i = 0; i < oldInstances.Length; i++)
                                {
                                    if (controllerRef.Equals(oldInstances[i].ControllerReference))
                                    {
                                        var newInstances = oldInstances.ExceptIndex(i);
                                        MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(oldMetadata, newInstances);
                                        ((VariableModel)x).RaisePropertyChanged(BacnetVisibleTemporaryPropertyPrefix + controllerRef.ItemId.ToString());
                                        return;
                                    }
                                }
                            }
                        }
                    },
                    controllerRef
                );
                // Cached under the full name, so the lambdas above, which capture this
                // controllerRef, are built once per controller id.
                m_PlcSpecificProperties[tempPropertyName] = prop;
            }

            // Each Get… method uses its own distinct prefix, so a cached entry under this name is
            // always the bool definition built here.
            return (PropertyDefinitionBase<bool>)prop;
        }
        #endregion
        #region BacnetAssignedDevice

        public const string BacnetAssignedDeviceTemporaryPropertyPrefix = "BacnetAssignedDevice.Temporary";
        // The name 255's property grid rules match the per-controller properties by (a prefix)
        public const string BacnetAssignedDeviceTemporaryPropertyName = BacnetAssignedDeviceTemporaryPropertyPrefix;
        /// <summary>
        /// The getter returns the assigned device of this controller's instance, or null if there
        /// is no metadata or no instance. The setter changes an existing instance only and never
        /// creates one. Visibility must be switched on first.
        /// </summary>
        public static PropertyDefinitionBase<ItemReference> GetBacnetAssignedDevice(this ItemReference controllerRef)
        {
            var tempPropertyName = BacnetAssignedDeviceTemporaryPropertyPrefix + controllerRef.ItemId.ToString();
            PropertyDefinitionBase prop;
            if (!m_PlcSpecificProperties.TryGetValue(tempPropertyName, out prop))
            {
                prop = new TemporaryPropertyDefinition<ItemReference, VariableModel>(
                    tempPropertyName,
                    x =>
                    {
                        Metadata metadata;
                        if (!TryGetMetadata(x, out metadata))
                            return null;

                        BacnetVariableInstance instance;
                        int aidx;
                        if (TryGetInstance(metadata, controllerRef, out instance, out aidx))
                        {
                            return instance.AssignedDevice;
                        }

                        return null;
                    },
                    (x, value) =>
                    {
                        var metadata = (x as VariableModel)?.GetRef().GetMetadataWritable();
                        if (metadata == null) return;

                        BacnetVariableInstance instance;
                        int aidx;
                        // aidx comes from the same metadata's array, so it indexes the
                        // oldInstances read next.
                        if (TryGetInstance(metadata, controllerRef, out instance, out aidx))
                        {
                            var oldInstances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(metadata);
                            instance.AssignedDevice = value;
                            // A new array with the changed instance at aidx is written back
                            // through Set, instead of relying on edits to the array that Get
                            // returned.
                            var instances = new BacnetVariableInstance[oldInstances.Length];
                            Array.Copy(oldInstances, instances, oldInstances.Length);
                            instances[aidx] = instance;
                            MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(metadata, instances);
                            ((VariableModel)x).RaisePropertyChanged(BacnetAssignedDeviceTemporaryPropertyPrefix + controllerRef.ItemId.ToString());
                        }
                    },
                    controllerRef
                );
                m_PlcSpecificProperties[tempPropertyName] = prop;
            }

            return (PropertyDefinitionBase<ItemReference>)prop;
        }
        #endregion
        #region BacnetNotificationClass

        public const string BacnetNotificationClassTemporaryPropertyPrefix = "BacnetNotificationClass.Temporary";
        // The name 255's property grid rules match the per-controller properties by (a prefix)
        public const string BacnetNotificationClassTemporaryPropertyName = BacnetNotificationClassTemporaryPropertyPrefix;
        /// <summary>
        /// Same pattern as GetBacnetAssignedDevice, but for the notification class byte. The getter
        /// returns 0 when there is no metadata or no instance for this controller.
        /// </summary>
        public static PropertyDefinitionBase<byte> GetBacnetNotificationClass(this ItemReference controllerRef)
        {
            var tempPropertyName = BacnetNotificationClassTemporaryPropertyPrefix + controllerRef.ItemId.ToString();
            PropertyDefinitionBase prop;
            if (!m_PlcSpecificProperties.TryGetValue(tempPropertyName, out prop))
            {
                prop = new TemporaryPropertyDefinition<byte, VariableModel>(
                    tempPropertyName,
                    x =>
                    {
                        Metadata metadata;
                        if (!TryGetMetadata(x, out metadata))
                            return 0;

                        BacnetVariableInstance instance;
                        int aidx;
                        if (TryGetInstance(metadata, controllerRef, out instance, out aidx))
                        {
                            return instance.NotificationClass;
                        }

                        return 0;
                    },
                    (x, value) =>
                    {
                        var metadata = (x as VariableModel)?.GetRef().GetMetadataWritable();
                        if (metadata == null) return;

                        BacnetVariableInstance instance;
                        int aidx;
                        if (TryGetInstance(metadata, controllerRef, out instance, out aidx))
                        {
                            var oldInstances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(metadata);
                            // The setter only updates an instance that already exists, so the
                            // value is ignored while the variable is not visible for this
                            // controller.
                            instance.NotificationClass = value;
                            var instances = new BacnetVariableInstance[oldInstances.Length];
                            Array.Copy(oldInstances, instances, oldInstances.Length);
                            instances[aidx] = instance;
                            MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(metadata, instances);
                            ((VariableModel)x).RaisePropertyChanged(BacnetNotificationClassTemporaryPropertyPrefix + controllerRef.ItemId.ToString());
                        }
                    },
                    controllerRef
                );
                m_PlcSpecificProperties[tempPropertyName] = prop;
            }

            return (PropertyDefinitionBase<byte>)prop;
        }
        #endregion

        /// <summary>
        /// Linear search that returns the first instance whose ControllerReference equals
        /// controllerRef. Static object.Equals accepts null on either side. When there is no match,
        /// index is -1 and instance is the default value.
        /// </summary>
        public static bool TryGetInstance(Metadata metadata, ItemReference controllerRef, out BacnetVariableInstance instance, out int index)
        {
            var instances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(metadata);
            if (instances != null && instances.Length > 0)
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    if (Equals(instances[i].ControllerReference, controllerRef)) {
                        index = i;
                        instance = instances[i];
                        return true;
                    }
                }
            }
            index = -1;
            instance = default(BacnetVariableInstance);
            return false;
        }

        /// <summary>
        /// Both lookups use TryGetExisting. The method is false if the variable reference, the
        /// metadata reference or its Element is missing.
        /// </summary>
        public static bool TryGetMetadata(VariableModel variableModel, out Metadata metadata)
        {
            VariableModelReference variableModelReference;
            if (VariableModelReference.TryGetExisting(variableModel, out variableModelReference))
            {
                MetadataReference metadataReference;
                if (MetadataReference.TryGetExisting(variableModelReference, out metadataReference))
                {
                    metadata = metadataReference.Element;
                    return metadata != null;
                }
            }

            metadata = null;
            return false;
        }

        #endregion

        #region Temporary properties
        /// <summary>
        /// Handles three kinds of target in turn: a Variable that backs a library element, a
        /// VariableModel, and an STLib.Type. In each case the type is reduced to its base type. For
        /// alarm points the code then moves to the type of the "$state$" member, and an enumerated
        /// type yields one mapping per enum value. Anything else falls back to
        /// StateMappings.Default.
        /// </summary>
        static StateMappings CreateDefaultStateMappings(object target)
        {
            // default state mappings backed by underlying type
            var libraryElement = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, "LibraryElementSource").GetGetTarget(target);

            // When the backing library element is a Variable, this branch always returns. The
            // later VariableModel branch is not reached even if no enumerated type is found.
            if (libraryElement is Variable)
            {
                STLib.Type type = ((Variable)libraryElement).Type;
                type = BackendHelpers.GetTypeBaseType(type);
                if (type != null)
                {
                    if (type.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier))
                    {
                        // alarm
                        var stateMember = type.Children.FirstOrDefault(ch => ch.NameIdentifier.Equals(m_StateIdentifier)) as Variable;
                        if (stateMember != null)
                        {
                            type = stateMember.Type;
                            type = BackendHelpers.GetTypeBaseType(type);
                        }
                    }
                    if (type is EnumeratedType)
                    {
                        return StateMappings.CreateFromEnumeratedType((EnumeratedType)type);
                    }
                }

                // Not an enum, so the method falls back to the library element's own stored
                // mappings and reads them without running the default generator again. The result
                // can be null.
                return StateMappingsTemp.GetWithoutDefaultValueGenerator(libraryElement);
            }
            if (target is VariableModel)
            {
                // The as-cast gives null for a Type that is not an STLib.Type, and the null check
                // after the base-type step then skips this branch.
                var variableModelLibraryElement = ((VariableModel)target).Type as STLib.Type;
                variableModelLibraryElement = BackendHelpers.GetTypeBaseType(variableModelLibraryElement);
                if (variableModelLibraryElement != null)
                {
                    if (variableModelLibraryElement.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier))
                    {
                        // alarm
                        var stateMember = variableModelLibraryElement.Children.FirstOrDefault(ch => ch.NameIdentifier.Equals(m_StateIdentifier)) as Variable;
                        if (stateMember != null)
                        {
                            variableModelLibraryElement = stateMember.Type;
                            variableModelLibraryElement = BackendHelpers.GetTypeBaseType(variableModelLibraryElement);
                        }
                    }
                    if (variableModelLibraryElement is EnumeratedType)
                    {
                        return StateMappings.CreateFromEnumeratedType((EnumeratedType)variableModelLibraryElement);
                    }
                }
            }
            if (target is STLib.Type)
            {
                var type = target as STLib.Type;
                type = BackendHelpers.GetTypeBaseType(type);
                // The base type replaces the target type before the alarm check, the same as in
                // the other two branches.
                if (type.FullNameIdentifier.Equals(AlarmHelpers.AlarmPointIdentifier))
                {
                    // alarm
                    var stateMember = type.Children.FirstOrDefault(ch => ch.NameIdentifier.Equals(m_StateIdentifier)) as Variable;
                    if (stateMember != null)
                    {
                        type = stateMember.Type;
                        type = BackendHelpers.GetTypeBaseType(type);
                    }
                }
                if (type is EnumeratedType)
                {
                    return StateMappings.CreateFromEnumeratedType((EnumeratedType)type);
                }
            }

            return StateMappings.Default;
        }

        /// <summary>
        /// Storing a computed value through Set means later reads find a stored value instead of
        /// evaluating again. NotSet is returned but not stored.
        /// </summary>
        static BacnetDataPointType CreateDefaultDataPointType(object target)
        {
            var dataType = EvaluateDefaultDataPointType(target);
            if (dataType != BacnetDataPointType.NotSet)
                DataPointTypeTemp.Set(target, dataType);
            return dataType;
        }

        /// <summary>
        /// Example: candidates A (input set), B (output set) and C (value set). An Output or InOut
        /// variable gets B. An Input variable gets A. A Local variable with no data point mapping
        /// gets C. If there were no value-set candidate, it would get A, the first candidate.
        /// </summary>
        static BacnetDataPointType EvaluateDefaultDataPointType(object target)
        {
            // The enumerator is used by hand so the first candidate can be checked for existence
            // and then either returned or consumed by the do-while loop without enumerating twice.
            using (var bacnetTypes = PropertyGridRulesBacnet.GetBacnetTypesForVariable(target).GetEnumerator())
            {
                // there's no point having a default value, bacnet must be configured manually
                if (!bacnetTypes.MoveNext())
                {
                    return BacnetDataPointType.NotSet;
                }

                var all = new List<BacnetDataPointType>();
                var model = target as VariableModel;

                // For a target that is not a VariableModel (a library element), the first
                // candidate is returned unchanged.
                if (model != null)
                {
                    Func<BacnetDataPointType, bool> getInput = (BacnetDataPointType x) =>
                    {
                        return MetadataPropertiesBacnet.InputTypes.Contains(x);
                    };

                    Func<BacnetDataPointType, bool> getOutput = (BacnetDataPointType x) =>
                    {
                        return MetadataPropertiesBacnet.OutputTypes.Contains(x);
                    };

                    Func<BacnetDataPointType, bool> getValue = (BacnetDataPointType x) =>
                    {
                        return MetadataPropertiesBacnet.ValueTypes.Contains(x);
                    };

                    do
                    {
                        // The first candidate that belongs to none of the input, output or value
                        // sets wins at once, whatever the variable's kind.
                        if (!getInput(bacnetTypes.Current) && !getOutput(bacnetTypes.Current) && !getValue(bacnetTypes.Current))
                        {
                            //neither input nor output nor value -> return
                            return bacnetTypes.Current;
                        }
                        else
                        {
                            all.Add(bacnetTypes.Current);
                        }
                    }
                    while (bacnetTypes.MoveNext());

                    // Local is the fallback when the model's Variable is not a Variable.
                    Variable.Kind? kind = Variable.Kind.Local;
                    var variable = model.Variable as Variable;
                    if (variable != null)
                        kind = variable.VarKind;

                    // Kinds other than Input, Output and InOut are resolved from how controller
                    // data points map the variable.
                    if (kind != Variable.Kind.Input && kind != Variable.Kind.Output && kind != Variable.Kind.InOut)
                        kind = GetTypeFromDataPointAssignment(model);

                    if (kind == Variable.Kind.Input)
                    {
                        foreach (var t in all)
                        {
                            if (getInput(t))
                            {
                                return t;
                            }
                        }
                    }
                    // InOut is treated like Output. If the preferred direction finds no candidate,
                    // the search moves on to value types.
                    if (kind == Variable.Kind.Output || kind == Variable.Kind.InOut)
                    {
                        foreach (var t in all)
                        {
                            if (getOutput(t))
                            {
                                return t;
                            }
                        }
                    }
                    foreach (var t in all)
                    {
                        if (getValue(t))
                        {
                            return t;
                        }
                    }
                    // The list cannot be empty here: the first MoveNext succeeded, and every
                    // candidate that did not return early was added.
                    return all[0];
                }
                else
                {
                    // library element selected
                    return bacnetTypes.Current;
                }
            }
        }

        /// <summary>
        /// Only controllers referenced by one of the variable's BACnet instances are searched. The
        /// code walks channel, then device, then datapoint children in order, and the first data
        /// point that mentions the variable decides the result. A match on MappingDefinition gives
        /// Input, a match on RevMappingDefinition gives Output, and no match or no metadata gives
        /// Local.
        /// </summary>
        static Variable.Kind GetTypeFromDataPointAssignment(VariableModel target)
        {
            Metadata metadata;
            if (TryGetMetadata(target, out metadata))
            {
                var bacnetVariableInstances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(metadata);
                if (bacnetVariableInstances != null && bacnetVariableInstances.Length > 0)
                {
                    var variableFullName = target.GetFullNameIdent();
                    // Controllers come from the global "controllers" lookup, filtered to Item
                    // instances.
                    foreach (var controller in GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>())
                    {
                        // Instances without a ControllerReference are skipped, so they cannot
                        // match any controller.
                        if (bacnetVariableInstances.Any(i => i.ControllerReference != null && controller.Equals(i.ControllerReference.Element)))
                        {
                            // associated with controller
                            //parse devices
                            foreach (var datapoint in controller.Children
                                                                .WhereIsItem("channel")
                                                                .Select(x => (x as Item).Children)
                                                                .SelectMany(x => x)
                                                                .WhereIsItem("device")
                                                                .Select(x => (x as Item).Children)
                                                                .SelectMany(x => x)
                                                                .WhereIsItem("datapoint"))
                            {
                                // Only the first entry of each mapping definition is compared. An
                                // empty definition gives null, and the full name never equals
                                // null.
                                var mappings = DataPointProperties.MappingDefinition.Get(datapoint).FirstOrDefault();
                                if (variableFullName.Equals(mappings))
                                {
                                    return Variable.Kind.Input;
                                }
                                var revMappings = DataPointProperties.RevMappingDefinition.Get(datapoint).FirstOrDefault();
                                if (variableFullName.Equals(revMappings))
                                {
                                    return Variable.Kind.Output;
                                }
                            }
                        }
                    }
                }
            }
            return Variable.Kind.Local;
        }
        #endregion
    }

}
