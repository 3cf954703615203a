/*
 * Supplies property-grid behaviour for controller items: one generator decides whether the web
 * service state property appears, and a rules generator attaches per-property getters, setters,
 * validation, visibility, writeability and option lists. Both are static fields carrying
 * composition attributes, and the nested generator is constructed once for its field.
 * GenerateRulesFor tests the incoming property against known definitions in order and returns the
 * first matching rule set, or EmptyRules when none match. Several rules read hardware capabilities
 * from the target source item. Others subscribe to property-changed notifications so that
 * visibility or options are re-evaluated when related enable or endpoint properties change.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System;
    using System.Linq;
    using System.ComponentModel;
    using ApplicationModel.View.SimplePropertyGrid;
    using Core.Platforms;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using Architecture;
    using Core.Extensions;
    using Core.Gettext;
    using Views;
    using ApplicationModel.View.Dialog;
    using ExecutableImage;
    using Csv;
    using SolutionModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Net.NetworkInformation;

    static class PropertyGridRulesController
    {
        /// <summary>
        /// Single-entry result array returned by the web service generator when every selected
        /// target supports HTTP or HTTPS.
        /// </summary>
        static readonly PropertyDefinitionBase[] m_WebServiceProperty =
           {
            RuntimePartParameters.WebServiceStateProperty,
        };

        /// <summary>
        /// Holds one element with the enum's default value, because the array is created with
        /// length 1 and never filled.
        /// </summary>
        static WebServiceState[] m_NoWebServiceStates = new WebServiceState[1];

        /// <summary>
        /// Option set offered when only the HTTP enable property is defined for the target.
        /// </summary>
        static WebServiceState[] m_HttpStates = new WebServiceState[] { WebServiceState.Disabled, WebServiceState.Http };

        static WebServiceState[] m_HttpsStates = new WebServiceState[] { WebServiceState.Disabled, WebServiceState.Https };

        /// <summary>
        /// Option set offered when both HTTP and HTTPS enable properties are defined, covering all
        /// five listed states.
        /// </summary>
        static WebServiceState[] m_MixedStates = new WebServiceState[] { WebServiceState.Disabled, WebServiceState.Http, WebServiceState.Https, WebServiceState.Http_Https, WebServiceState.Https_WithRedirect };


        [ItemDefinition]
        [Definition("controller")]
        static SimplePropertyGridPart m_WebServiceGenerator =
            SimplePropertyGridEntryGenerator.Create(
                (targetSource, targets) =>
                {
                    // The first target must define at least one of the two server enable
                    // properties; with zero targets the generator returns an empty array.
                    if (targets.Length > 0 && (RuntimePartParameters.HttpServerEnableProperty.IsDefinedFor(targets[0]) || RuntimePartParameters.HttpsServerEnableProperty.IsDefinedFor(targets[0])))
                    {
                        // The remaining targets are checked one by one, and a single target
                        // without either property hides the entry for the whole selection. For
                        // example, with three targets where the second defines neither property,
                        // the loop returns empty at i = 1.
                        for (int i = 1; i < targets.Length; ++i)
                            if (!(RuntimePartParameters.HttpServerEnableProperty.IsDefinedFor(targets[i]) || RuntimePartParameters.HttpsServerEnableProperty.IsDefinedFor(targets[i])))
                                return Array.Empty<PropertyDefinitionBase>();
                        return m_WebServiceProperty;
                    }
                    return Array.Empty<PropertyDefinitionBase>();
                });

        /// <summary>
        /// Registered with the same composition attributes as the web service generator, so both
        /// parts apply to controller items.
        /// </summary>
        [ItemDefinition]
        [Definition("controller")]
        static SimplePropertyGridPart m_ConnectionTypeRules =
            new ConfigurationTypePropertyGenerator();

        /// <summary>
        /// Maps individual property definitions to rule sets; any property not matched below gets
        /// empty rules.
        /// </summary>
        public class ConfigurationTypePropertyGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Branches are tested in order and each matching branch returns immediately, so the
            /// first match wins. targetSource is the owning item used for capability lookups, and
            /// target is the object the view binds to.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                // The hardware identifier is stored as a long but is edited as hexadecimal text.
                if (prop.Equals(ControllerProperties_Configuration.HwIdentifier))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (x, val) =>
                        {
                            // Starts at zero so that any text that fails to parse stores 0 instead
                            // of keeping the old value.
                            long value = 0L;
                            try
                            {
                                // Parses base 16, so "1A" becomes 26. Sixteen F digits parse as -1
                                // through two's complement, and more than 16 digits or non-hex
                                // characters throw, leaving 0.
                                value = Convert.ToInt64(val, 16);
                            }
                            catch (Exception)
                            { }
                            ControllerProperties_Configuration.HwIdentifier.Set(x, value);
                        },
                        Getter = x =>
                        {
                            var value = ControllerProperties_Configuration.HwIdentifier.Get(x);
                            // Formats the value as 16 upper-case hex digits with leading zeros, so
                            // 26 shows as 000000000000001A and -1 shows as all F, which
                            // round-trips through the setter.
                            return $"{value:X16}";
                        },
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                    };

                }
                // Endianness is shown but can never be edited, because the writeability predicate
                // always returns false.
                if (prop.Equals(PlatformParameters.EndiannessProperty))
                {
                    return new SimplePropertyGridRules<Endianness>
                    {
                        WriteabilityPredicate = x => false,
                        View = new SimplePropertyView<Endianness>(target, prop),
                    };
                }
                // Getter and setter pass straight through, but the writeability predicate always
                // reports the value as not writable.
                if (prop.Equals(DateTimeParameters.TimeZoneProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Getter = x => DateTimeParameters.TimeZoneProperty.Get(x),
                        Setter = (x, value) => DateTimeParameters.TimeZoneProperty.Set(x, value),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                        WriteabilityPredicate = x => false,
                    };
                }
                // Daylight offsets are edited in a dialog built from the target object, and this
                // property is always writable.
                if (prop.Equals(DateTimeParameters.DaylightOffsetsProperty))
                {
                    return new SimplePropertyGridRules<DaylightOffsets[]>
                    {
                        Getter = x => DateTimeParameters.DaylightOffsetsProperty.Get(x),
                        Setter = (x, value) => DateTimeParameters.DaylightOffsetsProperty.Set(x, value),
                        View = new OpenDialogPropertyViewWrapper<DaylightOffsets[]>(
                            new SimplePropertyView<DaylightOffsets[]>(target, prop),
                            (o, rules) =>
                                    new ViewWrapperDialogLogic<DaylightOffsets[]>(DaylightEditor.BuildEditor(o))),
                        WriteabilityPredicate = x => true,
                    };
                }
                // The proxy identifier is validated on entry, and returning null means the value
                // is accepted.
                if (prop.Equals(ProxyParameters.ProxyIdProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)),
                        Validation = (x, val) =>
                            {
                                // char.IsLetterOrDigit also accepts non-ASCII letters and digits.
                                // An empty string passes this check because All is true for no
                                // characters.
                                if (!val.All(c => char.IsLetterOrDigit(c)))
                                    return new ValidationException(GT._("Invalid characters, only letters and digits are allowed"));
                                // Only lengths 0, 10 and 16 are allowed. For example, "ABC123"
                                // contains valid characters but has length 6, so it is rejected.
                                if (val.Length != 0 && val.Length != 10 && val.Length != 16)
                                    return new ValidationException(GT._("Invalid length"));
                                return null;
                            }
                    };
                }
                // Rejects usernames of 20 or more characters, so a 19-character value is the
                // longest accepted.
                if (prop.Equals(TorsaRixParameters.UsernameProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val) => val.Length >= 20 ? new ValidationException(GT._("Maximal length is 19 characters")) : null
                    };
                }
                if (prop.Equals(TorsaRixParameters.PasswordProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Validation = (x, val) => val.Length >= 20 ? new ValidationException(GT._("Maximal length is 15 characters")) : null
                    };
                }
                if (prop.Equals(SscpParameters.SerialPortProperty) || prop.Equals(SscpParameters.RouterPortProperty))
                {
                    // Casts to the ushort definition, which the port getter and setter below use
                    // to read and write the parameters object directly.
                    var propUshort = prop as PropertyDefinitionBase<UInt16>;
                    return SerialPortHelpers.GetPortNumberRules(propUshort, targetSource as Item, target, false, "server",
                        (targetChannelOrController, targetParameters) => propUshort.Get(targetParameters),
                        (targetChannelOrController, targetParameters, value) => propUshort.Set(targetParameters, value));
                }
                else if (prop.Equals(SscpParameters.SerialBaudrateProperty) || prop.Equals(SscpParameters.RouterBaudrateProperty))
                {
                    // The port callback pairs each baud-rate property with its own port: the
                    // serial baud rate reads SerialPortProperty, and the router baud rate reads
                    // RouterPortProperty.
                    return SerialPortHelpers.GetBaudRateRulesSimple(
                        prop as PropertyDefinitionBase<SerialPortBaudRates>,
                        (Item)targetSource,
                        target,
                        (targetChannelOrController, targetParameters) =>
                            prop.Equals(SscpParameters.SerialBaudrateProperty) ? SscpParameters.SerialPortProperty.Get(targetParameters) : SscpParameters.RouterPortProperty.Get(targetParameters));
                }
                else if (prop.Equals(SscpParameters.SerialModeProperty) || prop.Equals(SscpParameters.RouterSerialModeProperty))
                {
                    // Same port pairing as the baud rate: the serial mode reads
                    // SerialPortProperty, and the router serial mode reads RouterPortProperty.
                    return SerialPortHelpers.GetPortModeRulesSimple(
                        prop as PropertyDefinitionBase<SerialPortMode>,
                        (Item)targetSource,
                        target,
                        (targetChannelOrController, targetParameters) =>
                            prop.Equals(SscpParameters.SerialModeProperty) ? SscpParameters.SerialPortProperty.Get(targetParameters) : SscpParameters.RouterPortProperty.Get(targetParameters));
                }
                else if (prop.Equals(DateTimeParameters.NtpHostUrl))
                {
                    // The NTP host is visible only when the target source is an Item whose
                    // capabilities report NTP as available with the value 1.
                    return new SimplePropertyGridRules<string>
                    {
                        VisibilityPredicate = (x) =>
                        {
                            Item ctrl = targetSource as Item;
                            if (ctrl != null)
                            {
                                var caps = ControllerProperties.HwCapabilities.Get(ctrl);
                                // A missing capability key, a null capability set, or any value
                                // other than 1 hides the property.
                                if (caps != null && caps.Exists("capabilities.communication.remote.ntp.available"))
                                    return caps.TryGetValue<int>("capabilities.communication.remote.ntp.available", 0) == 1;
                            }
                            return false;
                        },
                    };
                }
                else if (prop.Equals(DateTimeParameters.NtpRequestPeriod))
                {
                    // The request period needs both NTP availability and permission to change the
                    // period. A missing allowPeriodChange key defaults to 0 and hides the
                    // property.
                    return new SimplePropertyGridRules<TimeSpan>
                    {
                        VisibilityPredicate = (x) =>
                        {
                            Item ctrl = targetSource as Item;
                            if (ctrl != null)
                            {
                                var caps = ControllerProperties.HwCapabilities.Get(ctrl);
                                if (caps != null && caps.Exists("capabilities.communication.remote.ntp.available"))
                                    return caps.TryGetValue<int>("capabilities.communication.remote.ntp.available", 0) == 1
                                        && caps.TryGetValue<int>("capabilities.communication.remote.ntp.allowPeriodChange", 0) == 1;
                            }
                            return false;
                        },
                    };
                }
                else if (prop.Equals(SdCardParameters.UseForHistoryProperty))
                {
                    // SD card history options are shown only when the capabilities report an SD
                    // card with the value 1. Here targetSource is passed without an Item check,
                    // and null capabilities hide the property.
                    return new SimplePropertyGridRules<StorageForHistory>
                    {
                        VisibilityPredicate = (x) =>
                        {
                            var caps = ControllerProperties.HwCapabilities.Get(targetSource);
                            if (caps == null)
                                return false;
                            return caps.TryGetValue<int>("capabilities.memory.removable.sdcard.available", 0) == 1;
                        }
                    };
                }
                else if (prop.Equals(SdCardParameters.HistorySizeProperty))
                {
                    // Uses the same SD card capability test as the history storage option.
                    return new SimplePropertyGridRules<int>
                    {
                        VisibilityPredicate = (x) =>
                        {
                            var caps = ControllerProperties.HwCapabilities.Get(targetSource);
                            if (caps == null)
                                return false;
                            return caps.TryGetValue<int>("capabilities.memory.removable.sdcard.available", 0) == 1;
                        }
                    };
                }
                else if (prop.Equals(RuntimePartParameters.HttpServerPortProperty))
                {
                    // The HTTP port is visible exactly when HTTP is enabled, because the
                    // visibility predicate is the enable property's getter.
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = RuntimePartParameters.HttpServerEnableProperty.Get,
                        Sensitivity = (x, action) =>
                        {
                            // Subscribes to changes of the HTTP enable property so visibility is
                            // re-evaluated. A target that does not implement
                            // INotifyPropertyChanged yields null and gets no subscription.
                            var observable = x as INotifyPropertyChanged;
                            return observable?.AddPropertyChangedHandler(
                                _ => action(), new string[] { RuntimePartParameters.HttpServerEnableProperty.Name });
                        }
                    };
                }
                else if (prop.Equals(RuntimePartParameters.HttpsServerPortProperty))
                {
                    // Mirrors the HTTP port rule, using the HTTPS enable property for both
                    // visibility and refresh.
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = RuntimePartParameters.HttpsServerEnableProperty.Get,
                        Sensitivity = (x, action) =>
                        {
                            var observable = x as INotifyPropertyChanged;
                            return observable?.AddPropertyChangedHandler(
                                _ => action(), new string[] { RuntimePartParameters.HttpsServerEnableProperty.Name });
                        }
                    };
                }
                else if (prop.Equals(RuntimePartParameters.WebServiceStateProperty))
                {
                    // Refreshes both sensitivity and the displayed value whenever any of the three
                    // server or redirect properties changes.
                    return new SimplePropertyGridRules<WebServiceState>
                    {
                        SensitivityRefreshAction = SensitivityRefreshAction.DefaultRefresh | SensitivityRefreshAction.RefreshValue,
                        Sensitivity = (x, action) =>
                        {
                            var observable = x as INotifyPropertyChanged;
                            return observable?.AddPropertyChangedHandler(
                                _ => action(),
                                new string[]
                                {
                                    RuntimePartParameters.HttpServerEnableProperty.Name,
                                    RuntimePartParameters.HttpsServerEnableProperty.Name,
                                    RuntimePartParameters.HttpRedirectToHttpsProperty.Name
                                });
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.ConcatDistinct,
                        OptionGenerator = x =>
                        {
                            // Options depend on whether each enable property is defined for the
                            // target, not on its current value.
                            var isHttpEnable = RuntimePartParameters.HttpServerEnableProperty.IsDefinedFor(x);
                            var isHttpsEnable = RuntimePartParameters.HttpsServerEnableProperty.IsDefinedFor(x);
                            // Both defined gives five options, HTTP only gives Disabled and Http,
                            // HTTPS only gives Disabled and Https, and neither gives the single
                            // default element.
                            if (isHttpEnable || isHttpsEnable)
                            {
                                if (isHttpEnable && isHttpsEnable)
                                    return m_MixedStates;
                                return isHttpEnable ? m_HttpStates : m_HttpsStates;
                            }
                            else
                                return m_NoWebServiceStates;
                        },
                    };
                }
                else if (prop.Equals(RuntimePartParameters.SyslogServiceCertificateValidationProperty))
                {
                    return new SimplePropertyGridRules<T>
                    {
                        VisibilityPredicate = x => Uri.TryCreate(RuntimePartParameters.SyslogServiceEndpointProperty.Get(x), UriKind.Absolute, out var uri) && uri.Scheme == "tcps",
                        Sensitivity = (x, action) =>
                        {
                            var observable = x as INotifyPropertyChanged;
                            return observable?.AddPropertyChangedHandler(
                                _ => action(),
                                new string[] { RuntimePartParameters.SyslogServiceEndpointProperty.Name });
                        }
                    };

                }
                else if (prop.Equals(RuntimePartParameters.ConfigServerEnableProperty) || prop.Equals(RuntimePartParameters.ConfigServerPortProperty))
                {
                    // Both config server properties are read-only while simple GUI mode is
                    // current, and the check runs each time writeability is queried.
                    return new SimplePropertyGridRules<T>
                    {
                        WriteabilityPredicate = (x) =>
                        {
                            return !GuiModesSimpleMode.SimpleMode.IsCurrent();
                        }
                    };
                }
                // Any property not matched above receives empty rules for its value type.
                return EmptyRules<T>();
            }
        }
    }
}
