/*
 * Edits the list of SimpleParserCommand definitions stored on one or more targets. BuildEditor
 * unwraps the selection into a target array, and the private constructor keeps it. The constructor
 * builds the row editors from that array and registers three routed commands. Each command
 * rewrites SimpleParserProtocol.DefinitionsProperty on every target: it copies the current array
 * into a list, changes the list and stores it back as a new array. It then rebuilds Commands from
 * the targets so the view matches what is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.SimpleMode;

namespace RALROVO.SharkPLC.IDE.Views
{
    public class CommandsEditor : ViewModelBase, ILocallyCommandable
    {
        #region Private properties

        /// <summary>
        /// Replaced as a whole after each add, delete or profile apply rather than patched in
        /// place.
        /// </summary>
        private CommandsItemEditor[] m_Commands;
        private PropertyDefinitionBase m_SelectedProperty;
        private string m_HintMessage;

        #endregion // Private properties

        #region Observable properties

        public CommandsItemEditor[] Commands
        {
            get => m_Commands;
            private set => DoPropertyChange(ref m_Commands, nameof(Commands), value);
        }

        public IEnumerable<ModemProfile> ProfilesAvailable => null;

        public ModemProfile SelectedProfile { get; set; }

        public PropertyDefinitionBase SelectedProperty
        {
            get => m_SelectedProperty;
            set => DoPropertyChange(ref m_SelectedProperty, nameof(SelectedProperty), value);
        }

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        #endregion // Observable properties

        #region Constructor

        /// <summary>
        /// All three command handlers capture this targets array, so every later edit applies to
        /// the selection passed in here.
        /// </summary>
        private CommandsEditor(object[] targets)
        {
            Commands = CommandsItemEditor.CreateEditors(targets);
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(SimpleParserCommands.AddCommand, x =>
                {
                    foreach (object target in targets)
                    {
                        SimpleParserCommand[] definitions = SimpleParserProtocol.DefinitionsProperty.Get(target);
                        List<SimpleParserCommand> defList = new List<SimpleParserCommand>();
                        defList.AddRange(definitions);
                        // Each target gets its own new instance, added last; a target holding 2
                        // definitions ends with 3.
                        defList.Add(new SimpleParserCommand());
                        SimpleParserProtocol.DefinitionsProperty.Set(target, defList.ToArray());
                    }

                    Commands = CommandsItemEditor.CreateEditors(targets);
                }, x => true),
                new RoutedCommandModel<object>(SimpleParserCommands.DelCommand, x =>
                {
                    // The command can run only when the parameter is a CommandsItemEditor, so this
                    // cast is not null. That row's Targets are read as the definition objects to
                    // delete.
                    var dels = ((IEnumerable<SimpleParserCommand>)(x as CommandsItemEditor).Targets).Select(t => t);
                    foreach (object target in targets)
                    {
                        SimpleParserCommand[] definitions = SimpleParserProtocol.DefinitionsProperty.Get(target);
                        List<SimpleParserCommand> defList = new List<SimpleParserCommand>();
                        defList.AddRange(definitions);
                        foreach (var del in dels)
                        {
                            // Removal is by equality, so a definition that this target lacks is
                            // skipped. Remove drops only the first match.
                            if (defList.Contains(del))
                            {
                                defList.Remove(del);
                            }
                        }
                        SimpleParserProtocol.DefinitionsProperty.Set(target,defList.ToArray());
                    }
                    Commands = CommandsItemEditor.CreateEditors(targets);
                }, x => x is CommandsItemEditor),
                new RoutedCommandModel<object>(SimpleParserCommands.ApplyProfileCommand, x =>
                {
                    if (SelectedProfile != null)
                    {
                        foreach (object target in targets)
                        {
                            SimpleParserCommand[] definitions = SimpleParserProtocol.DefinitionsProperty.Get(target);
                            // The target's existing definitions are not carried over. The list
                            // holds only the selected profile's commands, so applying a profile
                            // replaces the whole set.
                            List<SimpleParserCommand> defList = new List<SimpleParserCommand>();
                            ((IList)defList).AddRange(SelectedProfile.Commands);
                            SimpleParserProtocol.DefinitionsProperty.Set(target, defList.ToArray());
                        }
                    }
                    // Also runs when no profile is selected; in that case only the editors are
                    // rebuilt.
                    Commands = CommandsItemEditor.CreateEditors(targets);
                }, x=>SelectedProfile!=null)
            });
        }

        /// <summary>
        /// The only way to create the editor from outside, since the constructor is private. The
        /// argument may be a single object or a multi-selection wrapper, which UnwrapTarget turns
        /// into the target array.
        /// </summary>
        public static CommandsEditor BuildEditor(object possibleMultiTarget)
        {
            return new CommandsEditor(SimplePropertyGrid.UnwrapTarget(possibleMultiTarget));
        }

        #endregion // Constructor
    }
}
