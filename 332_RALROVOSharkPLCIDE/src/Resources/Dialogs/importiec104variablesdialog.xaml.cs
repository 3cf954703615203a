/*
 * Gives two text box and data grid pickers their keyboard, mouse and selection behaviour, and
 * supplies static tables and checks over IEC 104 ASDU types. When a text box loads, it is kept in
 * a weak reference and its keys are hooked. When the matching grid loads, it reads that reference
 * to place the text box caret and hooks selection, keys and double-click. In both controls, Return
 * runs the pair's commit command (CommitVariable or CommitType) and Escape cancels the grid edit.
 * The import grid also intercepts BaseCommands.Cancel and turns it into a grid edit cancel.
 * Iec104Helpers answers membership questions over fixed arrays, clamps thresholds to 16 bits and
 * checks which compiler types may back an ASDU type, timestamp, flags or comm-error byte.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for ImportIec104VariablesDialog.xaml
    /// </summary>
    public partial class ImportIec104VariablesDialog : ResourceDictionary
    {
        /// <summary>
        /// Holds the text box whose Loaded handler commits through CommitVariable. The reference is
        /// empty until that text box loads. The matching grid reads it to move the caret. Because
        /// the reference is weak, it does not keep the text box alive on its own.
        /// </summary>
        private System.WeakReference<TextBox> m_TbSingle = new System.WeakReference<TextBox>(null);
        /// <summary>
        /// Same role as m_TbSingle, for the text box that commits through CommitType. dg_TypeLoaded
        /// hands it to RegisterDataGridEvents.
        /// </summary>
        private System.WeakReference<TextBox> m_TbType = new System.WeakReference<TextBox>(null);

        /// <summary>
        /// Does nothing. All wiring happens in the Loaded handlers below, as each control appears.
        /// </summary>
        public ImportIec104VariablesDialog()
        {
        }

        /// <summary>
        /// Loaded handler that stores the text box in m_TbSingle and hooks its keys so that Return
        /// commits through CommitVariable. It relies on sender being a TextBox, because
        /// RegisterTextBoxEvents uses the value straight away.
        /// </summary>
        private void tb_SingleLoaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            m_TbSingle.SetTarget(tb);
            RegisterTextBoxEvents(tb, Iec104VariablesImportCommands.CommitVariable);
        }

        /// <summary>
        /// Loaded handler matching tb_SingleLoaded, but it stores the box in m_TbType and commits
        /// through CommitType.
        /// </summary>
        private void tb_TypeLoaded(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            m_TbType.SetTarget(tb);
            RegisterTextBoxEvents(tb, Iec104VariablesImportCommands.CommitType);
        }

        /// <summary>
        /// A sender that is not a DataGrid is ignored. If the grid loads before its text box,
        /// m_TbSingle is still empty and the first caret update does nothing. Later selection
        /// changes read the reference again and find the text box.
        /// </summary>
        private void dg_SingleLoaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                RegisterDataGridEvents(dataGrid, Iec104VariablesImportCommands.CommitVariable, m_TbSingle);
            }
        }

        /// <summary>
        /// Loaded handler for the grid paired with m_TbType, committing through CommitType. A
        /// non-DataGrid sender is ignored.
        /// </summary>
        private void dg_TypeLoaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                RegisterDataGridEvents(dataGrid, Iec104VariablesImportCommands.CommitType, m_TbType);
            }
        }

        /// <summary>
        /// Attaches one PreviewKeyDown handler that captures commitCommand, then focuses the box.
        /// Because it is a preview (tunnelling) event, the handler runs before the text box
        /// processes the key. It never sets Handled, so the text box still receives every key
        /// afterwards.
        /// </summary>
        private static void RegisterTextBoxEvents(TextBox textBox, RoutedCommand commitCommand)
        {
            textBox.PreviewKeyDown += (sender, args) =>
            {
                // The data context is read when the key is pressed, not at registration, so a
                // context set or replaced later is still used. A context that is not an
                // ISelector<object> only skips the clearing step.
                var context = (sender as TextBox).DataContext as ISelector<object>;
                if (context != null)
                {
                    // Back or Delete clears SelectedItem, so editing the text drops the previously
                    // chosen item. The key is not handled, so the deletion still reaches the text.
                    if (args.Key == Key.Back || args.Key == Key.Delete)
                    {
                        context.SelectedItem = null;
                    }
                }
                // Return commits first and then ends the grid edit, while Escape only ends the
                // edit. Both commands are routed from args.Source, so they reach the command
                // bindings above the element that raised the key.
                if ((args.Key == Key.Return) || (args.Key == Key.Escape))
                {
                    if ((args.Key == Key.Return) && commitCommand.CanExecute(null, args.Source as IInputElement))
                    {
                        commitCommand.Execute(null, args.Source as IInputElement);
                    }
                    // Tried for both keys. If no binding above the source can run a grid edit
                    // cancel, CanExecute is false and the call is skipped.
                    if (DataGrid.CancelEditCommand.CanExecute(null, args.Source as IInputElement))
                    {
                        DataGrid.CancelEditCommand.Execute(null, args.Source as IInputElement);
                    }
                }
            };
            // Focuses the box as soon as it loads, so typing starts there without a click.
            textBox.Focus();
        }

        /// <summary>
        /// Brings the grid's current selection into view, then puts the paired text box caret at
        /// the end with its text selected. After that it keeps scroll and caret in step with the
        /// selection. textBoxRef is read on every selection change, not captured once, so a text
        /// box that loads after the grid is still updated.
        /// </summary>
        private void RegisterDataGridEvents(DataGrid dataGrid, RoutedCommand commitCommand, System.WeakReference<TextBox> textBoxRef)
        {
            // An item already selected when the grid loads is scrolled into view. With no
            // selection, scrolling is skipped.
            object existItem = dataGrid.SelectedItem;
            if (existItem != null)
            {
                dataGrid.ScrollIntoView(existItem);
            }

            // selectText is true here, so the whole text starts selected and the next keystroke
            // replaces it.
            UpdateTextBoxCaret(textBoxRef);

            dataGrid.SelectionChanged += (sender, args) =>
            {
                var grid = sender as DataGrid;
                if (grid == null) return;

                object selItem = grid.SelectedItem;
                // When the selection is cleared, the handler returns before scrolling or touching
                // the caret.
                if (selItem == null) return;
                grid.ScrollIntoView(selItem);

                // Passes false, so the caret moves to the end but the text is not selected, unlike
                // the first call at load.
                UpdateTextBoxCaret(textBoxRef, false);
            };

            // Behaves like the text box's key handler: Return commits and then cancels the grid
            // edit, and Escape only cancels the edit. It has no Back/Delete clearing, and Handled
            // is left unset.
            dataGrid.PreviewKeyDown += (sender, args) =>
            {
                if ((args.Key == Key.Return) || (args.Key == Key.Escape))
                {
                    if ((args.Key == Key.Return) && commitCommand.CanExecute(null, args.Source as IInputElement))
                    {
                        commitCommand.Execute(null, args.Source as IInputElement);
                    }
                    if (DataGrid.CancelEditCommand.CanExecute(null, args.Source as IInputElement))
                    {
                        DataGrid.CancelEditCommand.Execute(null, args.Source as IInputElement);
                    }
                }
            };
            // A double-click commits and then runs BaseCommands.Cancel, not
            // DataGrid.CancelEditCommand. That Cancel bubbles to whatever Cancel binding sits
            // above the source. Where FilterCancel is installed on a grid it passes through,
            // FilterCancel turns it into an edit cancel.
            dataGrid.MouseDoubleClick += (sender, args) =>
            {
                if (commitCommand.CanExecute(null, args.Source as IInputElement))
                {
                    commitCommand.Execute(null, args.Source as IInputElement);
                }

                if (BaseCommands.Cancel.CanExecute(null, args.Source as IInputElement))
                {
                    BaseCommands.Cancel.Execute(null, args.Source as IInputElement);
                }

            };
        }

        /// <summary>
        /// Does nothing if the text box never loaded, has been collected, or has no text. Example:
        /// with text "Valve1" the length is 6 and CaretIndex becomes 6. With selectText true the
        /// whole text is then selected; with false only the caret moves.
        /// </summary>
        private void UpdateTextBoxCaret(System.WeakReference<TextBox> weakTextBox, bool selectText = true)
        {
            if (weakTextBox.TryGetTarget(out var textBox))
            {
                // A null Text is treated as empty, so it takes the same no-op path as "".
                var length = (textBox.Text ?? string.Empty).Length;
                if (length > 0)
                {
                    textBox.CaretIndex = length;

                    if (selectText)
                    {
                        textBox.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Registers FilterCancel for CommandManager.ExecutedEvent on this grid. That event
        /// bubbles, so the handler sees every command execution raised inside the grid that is
        /// still unhandled when it reaches the grid.
        /// </summary>
        private void dg_import_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                dataGrid.AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(FilterCancel));
            }
        }

        /// <summary>
        /// Only BaseCommands.Cancel is acted on, and every other command passes by untouched.
        /// Setting Handled stops ancestors' Cancel bindings from running. A grid edit cancel is
        /// then run from the same source if one can execute, so a cancel inside the grid ends the
        /// edit instead.
        /// </summary>
        private static void FilterCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == BaseCommands.Cancel)
            {
                e.Handled = true;
                if (DataGrid.CancelEditCommand.CanExecute(null, e.Source as IInputElement))
                {
                    DataGrid.CancelEditCommand.Execute(null, e.Source as IInputElement);
                }
            }
        }
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// The arrays are built once when the type loads and shared by every caller. Each check is a
    /// linear Contains over a small array. Order only matters where an index is read, which is
    /// element 0 of the two group arrays in ResolveGroupType.
    /// </summary>
    public static class Iec104Helpers
    {
        /// <summary>
        /// M_IT_NA, M_IT_TA and M_IT_TD. For these, ResolveGroupType limits the group to
        /// m_G37Groups.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_G37Types = new ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TD,
        };

        /// <summary>
        /// M_BO_NA, M_BO_TA and M_BO_TD. This set shares no value with m_G37Types, so the order of
        /// the two checks in ResolveGroupType does not change its result.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_G20Types = new ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TD,
        };

        /// <summary>
        /// The set behind IsTimeType, returned as is by GetTimeTypes. It mixes ME, BO, IT and ST
        /// forms, both TA/TB/TD and CP56.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_TimeTypes = new ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TD, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TF,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TD,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TD,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TD_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TE_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TF_CP56,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TB
        };

        /// <summary>
        /// The set behind IsSpontaneousType and GetSpontaneousTypes. It covers the untimed NA forms
        /// and timed forms of the SP, DP, ST, BO, ME and IT families. Membership depends only on
        /// the enum value, so the order of entries has no effect on IsSpontaneousType.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_SpontaneousTypes = new ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TD, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TF,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TD,

            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TA_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TA_CP56,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TD_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TE_CP56, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TF_CP56,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TB
        };

        /// <summary>
        /// Group1 to Group16. Element 0 (Group1) is what ResolveGroupType returns for a G20 type
        /// whose requested group is not in this list, so it must stay first.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason[] m_G20Groups = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group1, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group2, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group3,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group4, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group5, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group6, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group7, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group8,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group9, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group10, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group11, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group12,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group13, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group14, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group15, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.Group16,
        };

        /// <summary>
        /// CounterGeneral comes first because it is ResolveGroupType's fallback for G37 types. It
        /// is followed by CounterGroup1 to CounterGroup4.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason[] m_G37Groups = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.CounterGeneral, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.CounterGroup1,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.CounterGroup2, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.CounterGroup3, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason.CounterGroup4
        };

        /// <summary>
        /// The ST and BO families in their NA, TA and TB forms. These are the only types for which
        /// IsFlagsVariableType is true.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_FlagsTypes = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB,
        };

        /// <summary>
        /// IsCommErrorType returns the negation of membership in this list. Any type not listed,
        /// including Undefined and every command type, therefore counts as a comm-error type.
        /// Adding a type here turns comm-error support off for it.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[] m_NoCommErrorTypes = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType[]
        {
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TA_CP56,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TB, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TA_CP56,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB,
            RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_NA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB,
        };

        /// <summary>
        /// Returned as is by GetDefaultIntervalGroups, in this order, with Irregular last.
        /// </summary>
        private static readonly RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType[] m_IntervalTypes = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType[]
        {
            SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type1_5, SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type2_5,
            SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type3_5, SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type4_0,
            SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type5_0, SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type6_5,
            SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type7_5, SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Type8_0,
            SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType.Irregular,
        };

        /// <summary>
        /// Keeps the requested group when it fits the type's group set, and otherwise substitutes
        /// that set's first entry. Example: M_BO_TA with CounterGroup2 is a G20 type whose group is
        /// not in m_G20Groups, so Group1 is returned. M_IT_NA with Group5 gives CounterGeneral, and
        /// M_IT_NA with CounterGroup3 keeps CounterGroup3.
        /// </summary>
        public static RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason ResolveGroupType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason groupType)
        {
            if (IsG20Type(type))
            {
                if (m_G20Groups.Contains(groupType ))
                {
                    return groupType;
                }
                return m_G20Groups[0];
            }

            if (IsG37Type(type))
            {
                if (m_G37Groups.Contains(groupType))
                {
                    return groupType;
                }

                return m_G37Groups[0];
            }

            // A type in neither set gets back the requested group unchanged, whatever its value.
            return groupType;
        }

        /// <summary>
        /// True only for M_IT_NA, M_IT_TA and M_IT_TD.
        /// </summary>
        public static bool IsG37Type(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type)
        {
            return m_G37Types.Contains(type);
        }
        /// <summary>
        /// True only for M_BO_NA, M_BO_TA and M_BO_TD.
        /// </summary>
        public static bool IsG20Type(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type)
        {
            return m_G20Types.Contains(type);
        }

        public static bool IsTimeType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type)
        {
            return m_TimeTypes.Contains(type);
        }

        public static bool IsSpontaneousType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type)
        {
            return m_SpontaneousTypes.Contains(type);
        }

        /// <summary>
        /// Each getter returns the shared static array itself behind a read-only interface, without
        /// copying it. Writing to it through a cast would change the answers for every caller.
        /// ResolveGroupType depends on element 0 of the group arrays.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType> GetSpontaneousTypes()
        {
            return m_SpontaneousTypes;
        }

        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType> GetG20Types()
        {
            return m_G20Types;
        }
        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType> GetTimeTypes()
        {
            return m_TimeTypes;
        }

        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType> GetG37Types()
        {
            return m_G37Types;
        }

        /// <summary>
        /// Group1 first. Callers that show or pick a default see the same first entry that
        /// ResolveGroupType falls back to.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason> GetG20Groups()
        {
            return m_G20Groups;
        }

        /// <summary>
        /// CounterGeneral first, matching ResolveGroupType's fallback for G37 types.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUReason> GetG37Groups()
        {
            return m_G37Groups;
        }

        public static System.Collections.Generic.IReadOnlyList<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104IntervalType> GetDefaultIntervalGroups()
        {
            return m_IntervalTypes;
        }

        /// <summary>
        /// True for ST and BO types only. IsValidTypeForFlags then limits the backing variable to a
        /// byte type.
        /// </summary>
        public static bool IsFlagsVariableType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iec104ASDUType)
        {
            return m_FlagsTypes.Contains(iec104ASDUType);
        }

        /// <summary>
        /// Inverted test: true for every type not in m_NoCommErrorTypes. Example: M_SP_NA gives
        /// false, and M_ME_NA or Undefined gives true.
        /// </summary>
        public static bool IsCommErrorType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iec104ASDUType)
        {
            return m_NoCommErrorTypes.Contains(iec104ASDUType) == false;
        }

        /// <summary>
        /// True when Iec104ServerVariableAddress reports either HasSintThreshold or
        /// HasFloatThreshold for the type. Only the first case is clamped by TruncateThreshold.
        /// </summary>
        public static bool IsThresholdType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iec104ASDUType)
        {
            return ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ServerVariableAddress.HasSintThreshold(iec104ASDUType) || ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ServerVariableAddress.HasFloatThreshold(iec104ASDUType);
        }

        /// <summary>
        /// Passes the decision to Iec104ServerVariableAddress.IsIntervalType, so this class holds
        /// no interval list of its own.
        /// </summary>
        public static bool IsIntervalType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iec104ASDUType)
        {
            return ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ServerVariableAddress.IsIntervalType(iec104ASDUType);
        }

        public static bool IsSintThresholdType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iec104ASDUType)
        {
            return ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ServerVariableAddress.HasSintThreshold(iec104ASDUType);
        }

        /// <summary>
        /// Clamps and rounds only when HasSintThreshold holds for the type. Every other type,
        /// float-threshold ones included, gets value back unchanged. Example: 12.6 for a
        /// HasSintThreshold type gives 13, widened back to float.
        /// </summary>
        public static float TruncateThreshold(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType type, float value)
        {
            if (IsSintThresholdType(type))
            {
                return TruncateSintThreshold(value);
            }

            return value;
        }

        /// <summary>
        /// Clamps before rounding so the cast to short cannot go out of range. Example: 40000.2
        /// becomes 32767. -32768.6 becomes -32768, whereas rounding first would give -32769, which
        /// short cannot hold. 100.4 becomes 100.
        /// </summary>
        public static short TruncateSintThreshold(float value)
        {
            if (value > short.MaxValue)
            {
                value = short.MaxValue;
            }
            else if (value < short.MinValue)
            {
                value = short.MinValue;
            }

            // The float is widened to double for Math.Round. AwayFromZero sends halves outwards,
            // so 2.5 gives 3 and -2.5 gives -3, where the default midpoint rule would give 2 and
            // -2.
            return (short)System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Resolves the compiler type with BackendHelpers.GetTypeBaseType and then matches it by
        /// family against the ASDU type. The check is by type family only; for example, an integer
        /// base type is accepted for any listed measured-value type.
        /// </summary>
        public static bool IsValidTypeForIecType(RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType iecType, RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            var baseType = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeBaseType(type);

            switch (iecType)
            {
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.Undefined:
                    // Undefined is the widest case. It accepts any elementary type, any enumerated
                    // type, or one of the counter function blocks.
                    return baseType is RALROVO.SharkPLC.Compiler.STLib.ElementaryType || TypeExtensions.IsEnumeratedType(baseType) || IsCounterType(type);
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_NB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_NC:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TC:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TC:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_PS_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_ND:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_SP_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_DP_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ST_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_BO_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TD:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TE:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_ME_TF:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TD:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TE:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_EP_TF:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SC_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_DC_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_RC_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_NB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_NC:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SC_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_DC_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_RC_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_TB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_SE_TC:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_BO_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_IC_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_CI_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_RD_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.C_CS_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.P_ME_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.P_ME_NB:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.P_ME_NC:
                    // These monitoring, command and parameter types all accept boolean, integer,
                    // real or enumerated base types. The choice among them depends only on
                    // TypeExtensions' family checks.
                    return TypeExtensions.IsBoolVariableType(baseType) || TypeExtensions.IsIntegerVariableType(baseType) || TypeExtensions.IsRealVariableType(baseType) || TypeExtensions.IsEnumeratedType(baseType);
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_NA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TA:
                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.M_IT_TB:
                    // The integrated-total types in this list accept only the counter function
                    // blocks from "lib.iec", not plain integers.
                    return IsCounterType(baseType);

                case SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870.Iec104ASDUType.P_AC_NA:
                    // P_AC_NA accepts only an elementary BYTE or USINT base type.
                    return IsByteType(baseType);

                default:
                    // Any ASDU type not named above, including any enum value added later, is
                    // rejected until a case is added for it.
                    return false;
            }
        }

        /// <summary>
        /// Accepts only an elementary date or time kind after base-type resolution. Structures,
        /// function blocks and numeric kinds fall through to false.
        /// </summary>
        public static bool IsValidTypeForTimestamp(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            var baseType = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeBaseType(type) as RALROVO.SharkPLC.Compiler.STLib.ElementaryType;
            if (baseType != null)
            {
                switch (baseType.Type)
                {
                    // The compiler's date and time kinds (the dates, dates and times, times of day and
                    // durations, short and long)
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.DATE:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.DT:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.LDT:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.TOD:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.LTOD:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.TIME:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.LTIME:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.LDATE:
                        return true;
                }
            }

            return false;

        }

        /// <summary>
        /// A comm-error variable must resolve to BYTE or USINT, the same rule as for flags.
        /// </summary>
        public static bool IsValidTypeForCommError(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            return IsByteType(RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeBaseType(type));
        }

        /// <summary>
        /// A flags variable must resolve to BYTE or USINT. IsFlagsVariableType decides which ASDU
        /// types need one.
        /// </summary>
        public static bool IsValidTypeForFlags(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            return IsByteType(RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeBaseType(type));
        }

        /// <summary>
        /// Accepts only elementary Byte and USInt. A non-elementary or null type
        /// returns false.
        /// </summary>
        private static bool IsByteType(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            // Every caller passes a type that has already been resolved with GetTypeBaseType. This
            // method does no resolution of its own, so an alias passed directly would not match.
            var baseType = type as RALROVO.SharkPLC.Compiler.STLib.ElementaryType;
            if (baseType != null)
            {
                switch (baseType.Type)
                {
                    // The compiler's one-byte kinds (it has no character kinds)
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.BYTE:
                    case SharkPLC.Compiler.STLib.ElementaryType.Kind.USINT:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recognises the counter function blocks from the library whose canonical name is
        /// "lib.iec": CTD, CTU and CTUD, each plain or with a ULINT, LINT, UDINT or DINT suffix, 15
        /// names in all. Comparison is by exact canonical string.
        /// </summary>
        private static bool IsCounterType(RALROVO.SharkPLC.Compiler.STLib.Type type)
        {
            if (type == null) return false;

            // The library is checked first, so a type with a counter's name from any other library
            // never matches.
            if (type.Library.NameIdentifier.CanonicalForm.Value != "lib.iec")
                return false;

            var name = type.NameIdentifier.CanonicalForm.Value;

            // Anything other than the 15 listed names, such as a derived or renamed counter,
            // returns false.
            switch (name)
            {
                case "CTD":
                case "CTD_ULINT":
                case "CTD_LINT":
                case "CTD_UDINT":
                case "CTD_DINT":
                case "CTU":
                case "CTU_ULINT":
                case "CTU_LINT":
                case "CTU_UDINT":
                case "CTU_DINT":
                case "CTUD":
                case "CTUD_ULINT":
                case "CTUD_LINT":
                case "CTUD_UDINT":
                case "CTUD_DINT":
                    return true;
                default:
                    return false;
            }
        }
    }
}
