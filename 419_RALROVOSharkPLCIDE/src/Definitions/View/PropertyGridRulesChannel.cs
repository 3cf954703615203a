/*
 * Supplies property-grid rules for channel and device items, registered through definition
 * attributes on two static generator instances. Each generator overrides GenerateRulesFor,
 * compares the requested property against known definitions and returns a typed rule set with its
 * visibility, options, view, getter, setter or validation. Any other property falls through to
 * EmptyRules. Channel rules read the parent controller's hardware capabilities to decide what to
 * show, and device rules clone a named prototype extension from DevicePrototypeFactory.Current.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HwServerModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesChannel
    {
        /// <summary>
        /// One generator instance serves both client channels and hardware-server channels, which
        /// is why the sync-mode rule later checks the item kind to choose between "client" and
        /// "server" capability keys.
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        [Definition("hw.server.channel")]
        static SimplePropertyGridPart m_ChannelRules = new ChannelPropertyGenerator();

        [ItemDefinition]
        [Definition("device")]
        static SimplePropertyGridPart m_DeviceRules = new DevicePropertyGenerator();

        public class ChannelPropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Each property gets its own rule set, selected by equality against the static
            /// property definitions.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(ChannelProperties.LinkProtocol))
                {
                    // The link protocol is hidden while the communication protocol is either dummy
                    // type. Sensitivity subscribes to CommunicationProtocol changes through
                    // EventWeakBinding, so the visibility predicate runs again whenever the user
                    // switches protocol.
                    return new SimplePropertyGridRules<Protocol>
                    {
                        VisibilityPredicate = x => !(ChannelProperties.CommunicationProtocol.Get(x) is DummyProtocol) && !(ChannelProperties.CommunicationProtocol.Get(x) is DummyProtocolHwServerModel),
                        Sensitivity = (WrappedItem, action) =>
                        {
                            return EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x =>
                            {
                                action();
                            }, ChannelProperties.CommunicationProtocol.Name);
                        }
                    };
                }
                else if (prop.Equals(Protocol.SyncModeProperty) || prop.Equals(Protocol.IntegrationDriverModeProperty))
                {
                    // Sync mode and integration-driver mode share one rule set. They are shown
                    // only when the controller's capabilities report the current protocol as
                    // supporting that feature.
                    return new SimplePropertyGridRules<bool>
                    {
                        View = new SimplePropertyView<bool>(target, prop),
                        VisibilityPredicate = x =>
                        {
                            // Without a parent controller, a Protocol target or a "communication"
                            // kind, the predicate falls through and returns false, so the option
                            // stays hidden.
                            var controller = ((Item)targetSource).ParentsFirstOrDefault("controller");
                            if(controller != null && target is Protocol protocol && protocol.Kind == "communication")
                            {
                                var capabilities = controller.Get(ControllerProperties.HwCapabilities);
                                if (capabilities != null)
                                {
                                    string type = "unknown";
                                    // Items that are neither kind produce an "unknown" segment,
                                    // which forms a key that the capabilities are then queried
                                    // with.
                                    if (targetSource.IsItem("channel"))
                                        type = "client";
                                    else if (targetSource.IsItem("hw.server.channel"))
                                        type = "server";
                                    else type = "unknown";

                                    // For example, a client channel whose protocol is named P and
                                    // the sync-mode property build the key
                                    // "capabilities.communication.client.protocols.protocol.id=P.syncmodesupported".
                                    string propertyName = prop.Equals(Protocol.SyncModeProperty) ?
                                        "syncmodesupported" :
                                        "integrationmodesupported";

                                    var protocolName = ChannelProperties.CommunicationProtocol.Get(targetSource).Name;

                                    var val = capabilities.TryGetValue<string>(
                                            $"capabilities.communication.{type}.protocols.protocol.id={protocolName}.{propertyName}", "");

                                    // An empty string result falls back to reading the same key as
                                    // an integer, and any non-zero value counts as supported. Any
                                    // non-empty string result counts as supported without further
                                    // checks.
                                    if (val == "")
                                        return capabilities.TryGetValue<int>(
                                            $"capabilities.communication.{type}.protocols.protocol.id={protocolName}.{propertyName}", 0) != 0;

                                    return val != "";
                                }
                            }
                            return false;
                        }
                    };
                }
                return EmptyRules<T>();
            }

        }

        public class DevicePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Characters rejected in a model ID, built once per generator from the platform's
            /// invalid file-name and path characters.
            /// </summary>
            HashSet<char> m_InvalidModelIDChars;

            public DevicePropertyGenerator()
            {
                m_InvalidModelIDChars = new HashSet<char>();
                // Characters that appear in both lists are added only once.
                foreach (var ch in Path.GetInvalidFileNameChars().Concat(Path.GetInvalidPathChars()))
                {
                    if (!m_InvalidModelIDChars.Contains(ch))
                        m_InvalidModelIDChars.Add(ch);
                }
            }

            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(DeviceProperties.DeviceExtension))
                {
                    // The device extension is edited as a name chosen from a list. The options are
                    // the extensions that the controller's capabilities allow for the parent
                    // channel's protocol.
                    return new SimplePropertyGridRules<string>
                    {
                        OptionGenerator = x =>
                        {
                            var controller = ((Item)x).ParentsFirstOrDefault("controller");
                            var channel = ((Item)x).ParentsFirstOrDefault("channel");
                            // Without both a controller and a channel above the device, or without
                            // capabilities, the option list is empty.
                            if (controller != null && channel != null)
                            {
                                var protocol = channel.Get(ChannelProperties.CommunicationProtocol);
                                var capabilities = controller.Get(ControllerProperties.HwCapabilities);
                                if (capabilities != null)
                                {
                                    return capabilities.GetExtensionsForProtocol(protocol).Select(y => y.Name).ToArray();
                                }
                            }
                            return new string[] { };
                        },
                        View = new ResetPropertyViewWrapper<string>(
                            new EnumeratedPropertyView<string>(target, prop)),
                        Setter = (x, val) =>
                        {
                            // An empty name clears the extension. A name matching no prototype in
                            // DevicePrototypeFactory.Current leaves the current value unchanged.
                            if (val != "")
                            {
                                var devExt = DevicePrototypeFactory
                                    .Current
                                    .DeviceExtensions
                                    .Where(y => y.Name == val)
                                    .FirstOrDefault();

                                if (devExt != null)
                                {
                                    // Cloning gives each device its own extension instance, and
                                    // the clone's device reference is set to this device before it
                                    // is assigned.
                                    var clonedDevExt = devExt.Clone();
                                    IDeviceExtension.DeviceReferenceProperty.Set(clonedDevExt, (x as Item).GetRefSafe());
                                    ((PropertyDefinitionBase)DeviceProperties.DeviceExtension).Set(x, clonedDevExt);
                                }
                            }
                            else
                            {
                                DeviceProperties.DeviceExtension.Set(x, null);
                            }
                        },
                        Getter = (x) =>
                        {
                            var devExt = DeviceProperties.DeviceExtension.Get(x);
                            if (devExt != null)
                            {
                                return devExt.Name;
                            }
                            // When no extension is set, the getter returns this fixed text instead
                            // of a name.
                            return "BUG";
                        }
                    };
                }
                else if (prop.Equals(DevicePrototypeProperties.PrototypeVersionIdProperty))
                {
                    // The prototype version is edited as text and parsed with CodeVersion. It is
                    // writable only while the default editing mode is current.
                    return new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(
                            new SimplePropertyView<string>(target, prop)),
                        WriteabilityPredicate = x => EditingModes.Default.IsCurrent(),

                        Getter = x => x.Get(DevicePrototypeProperties.PrototypeVersionIdProperty).ToString(),
                        Setter = (x, value) => x.Set(DevicePrototypeProperties.PrototypeVersionIdProperty, CodeVersion.Parse(value)),
                        Validation = (t, value) =>
                        {
                            CodeVersion ver;
                            // Returning an exception reports its message as the validation error,
                            // and returning null accepts the value. Unparsable text is therefore
                            // rejected before the setter's Parse call runs.
                            if (CodeVersion.TryParse(value, out ver) == false)
                            {
                                return new ApplicationException(GT._("Version has to be in form 'v{number}_{number}' or 'vNone'"));
                            }
                            return null;
                        }
                    };
                }
                else if (prop.Equals(DevicePrototypeProperties.ModelIdProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(
                            new SimplePropertyView<string>(target, prop)),
                        Validation = (t, value) =>
                        {
                            // Null, empty or whitespace model IDs skip the check and are accepted.
                            if(!String.IsNullOrWhiteSpace(value))
                            {
                                // Repeated bad characters are counted once. For example, "a/b/c"
                                // yields the single distinct character '/', so the message names
                                // it. Two or more distinct bad characters produce the general
                                // message instead.
                                var invalidChars = value.Where(ch => m_InvalidModelIDChars.Contains(ch))
                                                        .Distinct()
                                                        .ToArray();

                                if (invalidChars.Count() == 1)
                                    return new ApplicationException(SH.Format(GT._("Invalid character '{0}' in Model ID."), invalidChars[0]));
                                else if (invalidChars.Count() > 1)
                                    return new ApplicationException(GT._("Invalid characters in Model ID."));
                            }
                            return null;
                        }
                    };
                }
                // Device properties not listed above get the generator's default empty rules.
                return EmptyRules<T>();
            }


        }
    }


}
