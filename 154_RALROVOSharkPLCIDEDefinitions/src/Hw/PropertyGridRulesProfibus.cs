/*
 * Supplies property-grid rules for simple-parser items. A generator is registered for datapoint,
 * group, device and channel definitions, and for each property it is asked about it returns rules
 * that control how the value is read, written, offered, validated, shown or hidden. Group key
 * values are shown according to the key count set on the parent device. A group's command index is
 * edited as a command string looked up in the definitions of the parent channel's protocol, and
 * data point layout fields depend on the data point's parser type. Checks run in order and return
 * on the first match.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using static RALROVO.Core.Extensions.ItemPropertyExtensions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using System;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Hw.SimpleParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw {

    static class PropertyGridRulesProfibus {

        /// <summary>
        /// Attaches this single generator instance to the four item definitions named below.
        /// </summary>
        [ItemDefinition]
        [Definition("datapoint")]
        [Definition("group")]
        [Definition("device")]
        [Definition("channel")]
        static SimplePropertyGridPart propgen3 = new RulesGenerator();

        public class RulesGenerator : SimplePropertyGridRulesGenerator {

            protected override SimplePropertyGridRules GenerateRulesFor<T>(ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> prop, object targetSource, object target) {

                // The command definition array is not edited inline: its view opens a dialog whose
                // content comes from CommandsEditor.BuildEditor, and the getter and setter read
                // and write the whole array at once.
                if (prop.Equals(SimpleParserProtocol.DefinitionsProperty))
                    return new SimplePropertyGridRules<SimpleParserCommand[]> {

                        Getter = x => SimpleParserProtocol.DefinitionsProperty.Get(x),
                        Setter = (x, value) => SimpleParserProtocol.DefinitionsProperty.Set(x, value),
                        View = new OpenDialogPropertyViewWrapper<SimpleParserCommand[]>(new SimplePropertyView<SimpleParserCommand[]>(target, prop),
                            (o, rules) => new ViewWrapperDialogLogic<SimpleParserCommand[]>(CommandsEditor.BuildEditor(o)), o => GT._("Command defintions")),

                    };

                if (prop.Equals(SimpleParserGroupParameters.Key1ValueProperty) ||
                    prop.Equals(SimpleParserGroupParameters.Key2ValueProperty) ||
                    prop.Equals(SimpleParserGroupParameters.Key3ValueProperty) ||
                    prop.Equals(SimpleParserGroupParameters.Key4ValueProperty))
                {
                    // The parent device is looked up once, when the rules are built, and captured
                    // by the predicate, so later predicate calls reuse that same device.
                    var device = (targetSource as ApplicationModel.Infrastructure.Document.Item).ParentsFirstOrDefault("device");
                    return new SimplePropertyGridRules<string> {

                        VisibilityPredicate = (x) =>
                        {
                            // Hidden when there is no parent device or its parameters are not
                            // SimpleParserDeviceParameters. Otherwise key N is shown when the key
                            // count is at least N: with a count of 2, Key1 and Key2 are visible
                            // and Key3 and Key4 are hidden.
                            if (device != null)
                            {
                                var deviceParams = DeviceProperties.DeviceParameters.Get(device) as SimpleParserDeviceParameters;
                                if (deviceParams != null)
                                {
                                    // A property that is not Key1 to Key3 can only be Key4 here,
                                    // since the outer check admits just the four key properties.
                                    if (prop.Equals(SimpleParserGroupParameters.Key1ValueProperty)) return SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams) >= 1;
                                    if (prop.Equals(SimpleParserGroupParameters.Key2ValueProperty)) return SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams) >= 2;
                                    if (prop.Equals(SimpleParserGroupParameters.Key3ValueProperty)) return SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams) >= 3;
                                    else return SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams) >= 4;
                                }
                            }
                            return false;
                        }

                    };
                }

                if (prop.Equals(SimpleParserGroupParameters.CommandIndexProperty))
                {
                    // As with the device above, the parent channel is resolved once and shared by
                    // the getter, setter and option generator.
                    var channel = (targetSource as ApplicationModel.Infrastructure.Document.Item).ParentsFirstOrDefault("channel");
                    return new SimplePropertyGridRules<string>
                    {

                        Getter = x => {
                            if(channel != null)
                            {
                                var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as SimpleParserProtocol;
                                if (protocol != null)
                                {
                                    var commands = SimpleParserProtocol.DefinitionsProperty.Get(protocol);
                                    // The stored index points into the full definitions list, and
                                    // an index past its end shows as an empty string: with three
                                    // commands, index 5 yields "".
                                    var commandIndex = SimpleParserGroupParameters.CommandIndexProperty.Get(x);
                                    if (commandIndex < commands.LongLength) return commands[commandIndex].Command;
                                }
                            }
                            return "";
                        },
                        Setter = (x, value) => {
                            if(channel != null)
                            {
                                var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as SimpleParserProtocol;
                                if (protocol != null)
                                {
                                    var commands = SimpleParserProtocol.DefinitionsProperty.Get(protocol);
                                    // Maps the chosen string back to the position of the first
                                    // command with equal text. With duplicate command strings the
                                    // first one wins, and a string with no match leaves the stored
                                    // index unchanged.
                                    for (int index = 0; index < commands.Length; index++) {
                                        if(commands[index].Command == value)
                                        {
                                            SimpleParserGroupParameters.CommandIndexProperty.Set(x, (uint)index);
                                            break;
                                        }
                                    }
                                }
                            }
                        },
                        OptionGenerator = x => {
                            if(channel != null)
                            {
                                var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as SimpleParserProtocol;
                                if (protocol != null)
                                {
                                    // Only read and write commands can be picked here (the deploy
                                    // takes no other for a group). The offered strings are still mapped back to an index
                                    // in the full list, which counts every command type.
                                    return SimpleParserProtocol
                                        .DefinitionsProperty.Get(protocol)
                                        .Where(y =>  y.Type == SimpleParserCommandType.Read || y.Type == SimpleParserCommandType.Write)
                                        .Select(z => z.Command)
                                        .ToArray();
                                }
                            }
                            // With no channel, or a protocol of another type, there are no options
                            // to offer, matching the empty string the getter returns in the same
                            // case.
                            return null;
                        },
                        View = new EditablePropertyViewWrapper<string>(new EnumeratedPropertyView<string>(target, prop)),

                    };
                }

                if (prop.Equals(SimpleParserDeviceParameters.KeysCountProperty))
                {
                    return new SimplePropertyGridRules<uint>
                    {

                        View = new EditablePropertyViewWrapper<uint>(new SimplePropertyView<uint>(target, prop)),
                        Validation = (x, val) => {
                            // The key count is unsigned, so only the upper bound needs checking: 0
                            // to 4 pass, and 5 or more are rejected with a translated message. A
                            // null result means the value is accepted.
                            if(val > 4) {
                                return new ArgumentException(GT._("Maximal number of keys can be four"));
                            } else {
                                return null;
                            }
                        }

                    };
                }

                // Offset, byte count, byte order and gap apply only to the Binary parser type and are
                // hidden for any other type.
                if (prop.Equals(SimpleParserDataPointParameters.BitOffsetProperty) ||
                    prop.Equals(SimpleParserDataPointParameters.ByteCountProperty) ||
                    prop.Equals(SimpleParserDataPointParameters.ByteOrderProperty) ||
                    prop.Equals(SimpleParserDataPointParameters.DataOffsetProperty) ||
                    prop.Equals(SimpleParserDataPointParameters.WriteOffsetGapProperty)) {
                    // Typed with T because the five properties need not share a value type, and
                    // only visibility is set. The parser type is read from the target on each
                    // call, so the result follows the data point's current parser type.
                    return new SimplePropertyGridRules<T> {
                        VisibilityPredicate = x => {
                            var parserType = SimpleParserDataPointParameters.VariableParserTypeProperty.Get(x);
                            return parserType == VariableParserType.Binary;
                        }
                    };
                }

                // The counterpart of the Binary-only fields: the format string is visible only for
                // the String parser type.
                if (prop.Equals(SimpleParserDataPointParameters.FormatStringProperty)) {
                    return new SimplePropertyGridRules<T> {
                        VisibilityPredicate = x => {
                            var parserType = SimpleParserDataPointParameters.VariableParserTypeProperty.Get(x);
                            return parserType == VariableParserType.String;
                        }
                    };
                }

                // Any other property gets an empty rules object, with no getter, setter, view or
                // predicate set here.
                return new SimplePropertyGridRules<T> { };

            }
        }

    }
}
