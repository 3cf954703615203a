/*
 * Builds property-grid editors for simple parser commands, where each editor handles one command
 * position across several target objects. CreateEditors reads each target's command definitions
 * and groups them by index. It hands each group to a new editor as Targets. The editor then
 * exposes one lazily created view model per command field. Each view model's getter and setter
 * read and write that field on every command in Targets.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using System;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using System.Linq;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.SharkPLC.IDE.Views.Dialog;
    using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.View;
    using RALROVO.SharkPLC.IDE.Definitions.Hw;
    using RALROVO.Core.Gettext;
    using RALROVO.ApplicationModel.View.Dialog;
    using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;

    /// <summary>
    /// Lets one set of view models edit the commands sharing an index at once. Instances are made
    /// only through CreateEditors, because the constructor is private.
    /// </summary>
    public class CommandsItemEditor : ModelViewModel<AlarmChannelGsmCommand>
    {
        /// <summary>
        /// The commands edited together. The lazy factories read this, so it must be assigned
        /// before any view-model property is first read, as the object initializer in CreateEditors
        /// does.
        /// </summary>
        public SimpleParserCommand[] Targets { get; set; }
        public IViewModel Type => m_Type.Value;
        public IViewModel Order => m_Order.Value;
        public IViewModel Command => m_Command.Value;
        public IViewModel ExpectedResponse => m_ExpectedResponse.Value;
        public IViewModel LengthOffset => m_LengthOffset.Value;

        /// <summary>
        /// Each Lazy defers building its view model until the matching property is first read,
        /// which is why Targets can be set after the constructor has run.
        /// </summary>
        private Lazy<IViewModel> m_Type;
        private Lazy<IViewModel> m_Order;
        private Lazy<IViewModel> m_Command;
        private Lazy<IViewModel> m_ExpectedResponse;
        private Lazy<IViewModel> m_LengthOffset;

        private CommandsItemEditor() : base(string.Empty)
        {
            m_Type = new Lazy<IViewModel>(() =>
            {
                // Enum editor over the Type field with Write as the default value. The same
                // SuppressNull and Obligatory flags are applied to all five fields.
                return SimplePropertyGrid.GenerateSingle<object, SimpleParserCommand, SimpleParserCommandType>(null
                , Targets, "value", value => value.Type, (x, value) => x.Type = value,
                SimpleParserCommandType.Write, PropertyFlags.SuppressNull | PropertyFlags.Obligatory,
                new CommonWrappingRules<object>(),
                new SimplePropertyGridRules<SimpleParserCommandType>()
                {
                    View = new EditablePropertyViewWrapper<SimpleParserCommandType>(new EnumeratedPropertyView<SimpleParserCommandType>(null, null))
                }
                    );
            });
            m_Order = new Lazy<IViewModel>(() =>
            {
                return SimplePropertyGrid.GenerateSingle<object, SimpleParserCommand, uint>(null
                , Targets, "value", value => value.Order, (x, value) => x.Order = value,
                0, PropertyFlags.SuppressNull | PropertyFlags.Obligatory,
                new CommonWrappingRules<object>(),
                new SimplePropertyGridRules<uint>()
                {
                    View = new EditablePropertyViewWrapper<uint>(new SimplePropertyView<uint>())
                }
                    );
            });
            m_Command = new Lazy<IViewModel>(() =>
            {
                return SimplePropertyGrid.GenerateSingle<object, SimpleParserCommand, string>(null
                , Targets, "value", value => value.Command, (x, value) => x.Command = value,
                string.Empty, PropertyFlags.SuppressNull | PropertyFlags.Obligatory,
                new CommonWrappingRules<object>(),
                new SimplePropertyGridRules<string>()
                {
                    View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>())
                }
                    );
            });

            m_ExpectedResponse = new Lazy<IViewModel>(() =>
            {
                // Expected response is edited through a string dialog rather than inline. The
                // dialog's result goes back through the rules' setter, and the third callback is
                // left empty.
                return SimplePropertyGrid.GenerateSingle<object, SimpleParserCommand, string>(null
                , Targets, "value", value => value.ExpectedResponse, (x, value) => x.ExpectedResponse = value,
                string.Empty, PropertyFlags.SuppressNull | PropertyFlags.Obligatory,
                new CommonWrappingRules<object>(),
                new SimplePropertyGridRules<string>()
                {
                    View = new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(),
                    (wrappedItem, rules) => {
                        var dlg = StringEditDialog.Create(
                            GT._("Value:"),
                            v => Tuple.Create(true, string.Empty)
                            );
                        // Fills the dialog with the current value read through the rules' getter.
                        dlg.Value = rules.Getter(wrappedItem);
                        return dlg;
                    },
                    (wrappedItem, rules, result) => rules.Setter(wrappedItem, result),
                    (wrappedItem, rules) => { },
                    GT._("Edit Expected response")
                    )
                }
                );
            });

            // Unlike the other four fields, this int view is not wrapped in
            // EditablePropertyViewWrapper.
            m_LengthOffset = new Lazy<IViewModel>(() =>
            {
                return SimplePropertyGrid.GenerateSingle<object, SimpleParserCommand, int>(null
                , Targets, "value", value => value.LengthOffset, (x, value) => x.LengthOffset = value,
                0, PropertyFlags.SuppressNull | PropertyFlags.Obligatory,
                new CommonWrappingRules<object>(),
                new SimplePropertyGridRules<int>()
                {
                    View = new SimplePropertyView<int>()
                }
                    );
            });
        }

        /// <summary>
        /// Re-raises a change on the wrapped item under the same property name, so anything bound
        /// to this editor sees it.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Example: target A with commands [a0, a1, a2] and target B with [b0, b1] give three
        /// editors, with Targets [a0, b0], [a1, b1] and [a2]. A target without commands adds
        /// nothing, and an empty array gives no editors.
        /// </summary>
        public static CommandsItemEditor[] CreateEditors(object[] targets)
        {
            // Pairs every command with its position in its own target's definitions list, keeping
            // the target alongside.
            var editors = targets.SelectMany(t => SimpleParserProtocol.DefinitionsProperty.Get(t).Select((o, i) => new { prop = o, i = i }), (t, k) => new
            {
                t = t,
                k = k
            })
                .GroupBy(i => { return i.k.i; }, i => i.k.prop)
                .Select(s => s.ToArray())
                .Select(props => new CommandsItemEditor()
                {
                    Targets = props
                });

            // ToArray runs the query once; a deferred query would create new editor instances on
            // every enumeration.
            return editors.ToArray();
        }
    }
}
