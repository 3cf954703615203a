/*
 * Supplies the property-grid rules for "terminal" items, based on the hardware capabilities the
 * terminal reports. For the connection type, it offers only terminal protocols that the
 * capabilities list as server protocols, and selecting one replaces the connection parameters when
 * the protocol changes. Some protocol properties and every property of DummyDeviceParameters are
 * hidden. Each of the three language selections offers the languages from its capability list and
 * is visible only when that display's language-support flag is non-zero. These rules refresh when
 * capabilities change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class PropertyGridRulesTerminal
    {
        [ItemDefinition]
        [Definition("terminal")]
        private static SimplePropertyGridPart m_TerminalRules = new TerminalPropertyGridRulesGenerator();

        /// <summary>
        /// Shared empty option list, returned when a terminal reports no languages.
        /// </summary>
        private static readonly string[] m_EmptyLanguages = new string[]{};

        public class TerminalPropertyGridRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Checks run in order and the first matching rule wins. A Protocol target whose
            /// property is not one of the hidden ones falls through to the later checks. Anything
            /// unmatched gets empty rules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
            {
                if (prop.Equals(TerminalConnectionParameters.ConnectionTypeProperty))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        OptionGenerator = x =>
                        {
                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(targetSource);
                            if (capabilities != null)
                            {
                                // Options are the intersection of known terminal protocols and the
                                // names listed here. For example, capabilities ["A","B"] with
                                // terminal protocols A and C yields only A. Without capabilities
                                // or a list, there are no options.
                                List<string> supportServerProtocols = capabilities.TryGetValue<List<string>>("capabilities.communication.server.protocols.protocol.id");
                                if (supportServerProtocols != null)
                                {
                                    return DevicePrototypeFactory.Current.Protocols
                                        .Where(y => y.Kind == "terminal")
                                        .Where(y => supportServerProtocols.Any(z => z == y.Name))
                                        .Select(y => y.Name);
                                }
                            }
                            return new string[]{};
                        },
                        View = new EnumeratedPropertyView<string>(target, prop),
                        Setter = (WrappedItem, value) =>
                        {
                            // A null selection leaves the current protocol and parameters
                            // unchanged.
                            if (value == null)
                            {
                                return;
                            }

                            IEnumerable<Protocol> values = DevicePrototypeFactory.Current.Protocols;
                            Protocol item = values.FirstOrDefault(y => y.Kind == "terminal" && y.Name == value);
                            // An unknown name falls back to the first protocol in the whole
                            // factory list, not only among terminal protocols.
                            item = item ?? values.First();

                            // New default device parameters are created only when the protocol
                            // name actually changes. Re-selecting the same protocol keeps the
                            // parameters the user already edited.
                            if ((prop.Get(WrappedItem) as Protocol)?.Name != item.Name)
                            {
                                DeviceParameters newParams = DevicePrototypeFactory.Current.GetNewDeviceParams(item);
                                TerminalConnectionParameters.ConnectionParametersDefinition.Set(WrappedItem, newParams);
                            }
                            ((PropertyDefinitionBase)prop).Set(WrappedItem, item.Clone());
                        },
                        Getter = WrappedItem => (prop.Get(WrappedItem) as Protocol)?.Name
                    };
                }
                else if (target is Protocol)
                {
                    // These protocol settings are hidden for terminals.
                    if (prop.Equals(Protocol.IntegrationDriverModeProperty) || prop.Equals(Protocol.SyncModeProperty) || prop.Equals(ItemProperties.NoteProperty))
                    {
                        return new SimplePropertyGridRules<bool>
                        {
                            VisibilityPredicate = WrappedItem => false,
                        };
                    }
                }

                // Placeholder parameter objects show no properties at all.
                if (target is DummyDeviceParameters)
                {
                    return new SimplePropertyGridRules<bool>
                    {
                        VisibilityPredicate = WrappedItem => false,
                    };
                }
                else if (prop.Equals(TerminalProperties.SelectedLanguageWeb))
                {
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageWeb.Set(tt, value),
                        Getter = tt => TerminalProperties.SelectedLanguageWeb.Get(tt),
                        OptionGenerator = WrappedItem =>
                        {
                            IEnumerable<string> langs = null;

                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(WrappedItem);
                            if (capabilities != null)
                            {
                                // The "languages.l" entry holds the selectable web languages.
                                // Replace makes this list overwrite any other options instead of
                                // adding to them.
                                langs = capabilities.TryGetValue<IEnumerable<string>>("capabilities.hmi.web.languages.l");
                            }

                            return langs ?? PropertyGridRulesTerminal.m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        Sensitivity = (x, sensitivityAction) => PropertyGridRulesController.BuildCapabilitiesChangedSubscription(x, sensitivityAction, TerminalProperties.HwCapabilities),

                        View = new ResetPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)))),
                        VisibilityPredicate = tt =>
                        {
                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(tt);
                            bool available = false;
                            if (capabilities != null)
                            {
                                // A missing flag or a zero value hides the selector; any non-zero
                                // value shows it.
                                available = capabilities.TryGetValue<int>("capabilities.hmi.web.languagesupport") != 0;
                            }
                            return available;
                        },
                    };
                }
                else if (prop.Equals(TerminalProperties.SelectedLanguageCharDisplay))
                {
                    // Same pattern as the web language, read from the character-display capability
                    // keys.
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageCharDisplay.Set(tt, value),
                        Getter = tt => TerminalProperties.SelectedLanguageCharDisplay.Get(tt),
                        OptionGenerator = WrappedItem =>
                        {
                            IEnumerable<string> langs = null;

                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(WrappedItem);
                            if (capabilities != null)
                            {
                                langs = capabilities.TryGetValue<IEnumerable<string>>("capabilities.hmi.chardisplay.languages.l");
                            }

                            return langs ?? PropertyGridRulesTerminal.m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        Sensitivity = (x, sensitivityAction) => PropertyGridRulesController.BuildCapabilitiesChangedSubscription(x, sensitivityAction, TerminalProperties.HwCapabilities),

                        View = new ResetPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)))),
                        VisibilityPredicate = tt =>
                        {
                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(tt);
                            // Visible only when capabilities exist and the character-display
                            // language-support flag is non-zero.
                            return capabilities != null && capabilities.TryGetValue<int>("capabilities.hmi.chardisplay.languagesupport") != 0;
                        },
                    };
                }
                else if (prop.Equals(TerminalProperties.SelectedLanguageGraphicalDisplay))
                {
                    // Same pattern again, for the graphical display's capability keys.
                    return new SimplePropertyGridRules<string>
                    {
                        Setter = (tt, value) => TerminalProperties.SelectedLanguageGraphicalDisplay.Set(tt, value),
                        Getter = tt => TerminalProperties.SelectedLanguageGraphicalDisplay.Get(tt),
                        OptionGenerator = WrappedItem =>
                        {
                            IEnumerable<string> langs = null;

                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(WrappedItem);
                            if (capabilities != null)
                            {
                                langs = capabilities.TryGetValue<IEnumerable<string>>("capabilities.hmi.graphicaldisplay.languages.l");
                            }

                            return langs ?? PropertyGridRulesTerminal.m_EmptyLanguages;
                        },
                        OptionGeneratorResultsOperation = OptionGeneratorResultsOperation.Replace,
                        Sensitivity = (x, sensitivityAction) => PropertyGridRulesController.BuildCapabilitiesChangedSubscription(x, sensitivityAction, TerminalProperties.HwCapabilities),

                        View = new ResetPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)))),
                        VisibilityPredicate = tt =>
                        {
                            ControllerHwCapabilities capabilities = TerminalProperties.HwCapabilities.Get(tt);
                            // Visible only when capabilities exist and the graphical-display
                            // language-support flag is non-zero.
                            return capabilities != null && capabilities.TryGetValue<int>("capabilities.hmi.graphicaldisplay.languagesupport") != 0;
                        },
                    };
                }
                // Properties matched by no rule keep the grid's default handling.
                return EmptyRules<T>();
            }
        }
    }
}
