/*
 * Defines five view-to-view-model adapters. Each one is a name plus a function that takes the view
 * element and its view model, wires handlers or command bindings when both have the expected
 * types, and returns an action that undoes the wiring, or null when it does not apply. Two of them
 * share a KeyedSingletonActivityContext keyed by DataGrid.CancelEditCommand. The DataGrid adapter
 * takes that context while an edit command runs through the grid, and the local-commands adapter
 * checks the same key before raising an edit command itself. The rest bind dialog commands to a
 * Window, route DataGrid sorting to a comparer from the view model, and keep DataGrid columns in
 * step with an observable column collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using CommandManager = System.Windows.Input.CommandManager;

namespace RALROVO.ApplicationModel
{
    public static partial class ViewToViewModelAdapters
    {

        #region Adapter descriptions

        /// <summary>
        /// This array is a separate adapter set. UpdateAdapters groups a set by adapter name, so
        /// each of these five names forms a group of one.
        /// </summary>
        public static readonly ViewToViewModelAdapter[] AdvancedAdapters = new ViewToViewModelAdapter[5]
        {
            new ViewToViewModelAdapter("datagrid_commandbarier_adapter", (x, y) =>
                {
                    // Only the view must be a DataGrid; the view model's type is not checked.
                    DataGrid dataGrid = x as DataGrid;
                    if (dataGrid != null)
                    {
                        // Both handlers share this variable. The preview handler sets it and the
                        // executed handler disposes and clears it, so it spans exactly one edit
                        // command.
                        IDisposable context = null;

                        // Runs before the grid handles the command. CancelEdit and CommitEdit both
                        // take a context under the CancelEditCommand key, and none is taken when
                        // CanBeCreated reports that one cannot be created for that key.
                        ExecutedRoutedEventHandler previewExecutedOnDG = (_s, _args) =>
                            {
                                if (_args.Command == DataGrid.CancelEditCommand || _args.Command == DataGrid.CommitEditCommand)
                                {
                                    if (KeyedSingletonActivityContext.CanBeCreated(DataGrid.CancelEditCommand))
                                    {
                                        context = KeyedSingletonActivityContext.Create(DataGrid.CancelEditCommand);
                                    }
                                }
                            };

                        // Registered below with handledEventsToo, so it still runs when the grid
                        // marks the edit command handled; otherwise the context could stay
                        // undisposed and the key taken.
                        ExecutedRoutedEventHandler executedOnDG = (_s, _args) =>
                            {
                                if (context != null)
                                {
                                    context.Dispose();
                                    context = null;
                                }
                            };

                        System.Windows.Input.CommandManager.AddPreviewExecutedHandler(dataGrid, previewExecutedOnDG);
                        dataGrid.AddHandler(System.Windows.Input.CommandManager.ExecutedEvent, executedOnDG, /*handledEventsToo=*/true);

                        // Teardown removes exactly the two handlers added above.
                        return () =>
                            {
                                System.Windows.Input.CommandManager.RemovePreviewExecutedHandler(dataGrid, previewExecutedOnDG);
                                dataGrid.RemoveHandler(System.Windows.Input.CommandManager.ExecutedEvent, executedOnDG);
                            };
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("localcommands_adapter", (x, y) =>
                {
                    FrameworkElement sel = x as FrameworkElement;
                    // The view model supplies the commands; the view only has to be a
                    // FrameworkElement that can hold CommandBindings.
                    ILocallyCommandable icmd = y as ILocallyCommandable;

                    if (sel != null && icmd != null)
                    {
                        // Kept so the teardown removes exactly these bindings and none added
                        // elsewhere.
                        List<CommandBinding> commandList = new List<CommandBinding>();
                        foreach (var item in icmd.Commands)
                        {
                            // Commands that do not implement IRoutedCommandAttacheable are skipped
                            // and get no binding.
                            if (item is Infrastructure.IRoutedCommandAttacheable)
                            {
                                var ritem = (Infrastructure.IRoutedCommandAttacheable)item;

                                commandList.Add(
                                    new CommandBinding(
                                        ritem.Command,
                                        (sender, args) =>// Executed
                                            {
                                                // The view model's command runs first through the
                                                // global command manager, and the grid edit step
                                                // below follows only after it returns.
                                                GlobalContext.CommandManager.InvokeAsUser(icmd, ritem.Command, args.Parameter);
                                                if (ritem.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel ||
                                                    ritem.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Reset ||
                                                    ritem.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Ok)
                                                { //special behavior, needed for ok, config reset and cancel buttons commited to parent(or self) datagrid... 
                                                    // Cancel and Reset map to DataGrid.CancelEditCommand
                                                    // and Ok maps to DataGrid.CommitEditCommand. For
                                                    // example, Reset gives CancelEditCommand, which is
                                                    // raised on the sender and routes up to an enclosing
                                                    // DataGrid.
                                                    RoutedCommand routedCommand =
                                                        ritem.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel ||
                                                        ritem.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Reset ?
                                                            DataGrid.CancelEditCommand :
                                                            DataGrid.CommitEditCommand;
                                                    // Uses the same key that
                                                    // datagrid_commandbarier_adapter checks and takes,
                                                    // so the two coordinate through CanBeCreated. No
                                                    // edit command is raised when a context for that key
                                                    // cannot be created.
                                                    if (KeyedSingletonActivityContext.CanBeCreated(DataGrid.CancelEditCommand))
                                                    {
                                                        using (KeyedSingletonActivityContext.Create(DataGrid.CancelEditCommand))
                                                        {
                                                            if (routedCommand.CanExecute(null, sender as IInputElement))
                                                            {
                                                                routedCommand.Execute(null, sender as IInputElement);
                                                            }
                                                        }
                                                    }
                                                }
                                            }, 
                                        (sender, args) =>// CanExecute
                                            {
                                                // Only ever sets CanExecute to true; when the user
                                                // may not invoke the command, the flag is left as it
                                                // was found.
                                                if (GlobalContext.CommandManager.CanInvokeAsUser(icmd, ritem.Command, args.Parameter))
                                                {
                                                    args.CanExecute = true;//any other handler can block this 
                                                }
                                            }));
                            }

                        }
                        // With no attachable command, nothing is added and null is returned, so
                        // there is nothing to tear down.
                        if (commandList.Count > 0)
                        {
                            sel.CommandBindings.AddRange(commandList);
                            return () =>
                                {
                                    foreach (var item in commandList)
                                    {
                                        sel.CommandBindings.Remove(item);
                                    }
                                };
                        }
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("window_adapter", (_X, _y) =>
                {
                    // dialog is the same Window when the view model implements IDialogLogic,
                    // otherwise null; a plain Window takes the else branch further down.
                    Window window = _X as Window, dialog = window!= null && _y is Infrastructure.IDialogLogic ? window : null;

                    if (dialog != null)
                    {
                        // True only while a bound command runs, so a Close started by that command
                        // skips the Close/Cancel fallback in onClosing.
                        var suppressCancelOnClose = false;
                        var commandList = new List<CommandBinding>();

                        // Handed to the global command manager, which calls it with routed-command
                        // and implementation pairs. Each call binds one routed command on the
                        // window and records the binding for teardown.
                        Action<RoutedCommand, ICommand> hnd = (routedCommand, commandImp) =>
                            {
                                CommandBinding commandBinding = new CommandBinding(
                                    routedCommand,
                                    (sender, args) =>
                                        {
                                            commandImp.Execute(args.Parameter);

                                            suppressCancelOnClose = true;
                                            // Cancel, Ok and Close also close the dialog after
                                            // their implementation has run. For example, Ok
                                            // executes its command, then dialog.Close() raises
                                            // Closing while the suppress flag is still true.
                                            if (routedCommand == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel ||
                                                routedCommand == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Ok  ||
                                                routedCommand == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Close)
                                            {
                                                dialog.Close();
                                            }
                                            // Cleared right after Close, which raises Closing
                                            // synchronously, so onClosing has already seen the
                                            // flag set.
                                            suppressCancelOnClose = false;
                                        },
                                    (sender, args) =>
                                        {
                                            if (commandImp.CanExecute(args.Parameter))
                                            {
                                                args.CanExecute = true;//any other handler can block this 
                                            }
                                        });
                                window.CommandBindings.Add(commandBinding);
                                commandList.Add(commandBinding);
                            };

                        // Handles closings not started by a bound command, such as the window's
                        // own close button. It tries the global Close command first and falls back
                        // to Cancel only if Close cannot execute.
                        CancelEventHandler onClosing = (sender, args) =>
                            {
                                if (!suppressCancelOnClose)
                                {
                                    //we don't need TVM... just cancel or delete type commands
                                    ICommand commandDelete = GlobalContext.CommandManager.GetCommand(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Close);
                                    if (commandDelete.CanExecute(null))
                                    {
                                        commandDelete.Execute(null);
                                    }
                                    else
                                    {
                                        ICommand commandBack = GlobalContext.CommandManager.GetCommand(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Cancel);
                                        if (commandBack.CanExecute(null))
                                        {
                                            commandBack.Execute(null);
                                        }
                                    }
                                }

                                //kill view expliciltly before model - model MUST disengage from view's CommandBindings 
                                Window theWindow = (Window)sender;
                                // Clearing DataContext makes the ViewModel binding yield null, so
                                // OnViewModelChanged detaches the adapters while the view model
                                // still exists.
                                theWindow.DataContext = null;
                            };

                        window.Closing += onClosing;

                        // The returned teardown undoes both the Closing subscription and every
                        // binding that hnd recorded.
                        GlobalContext.CommandManager.AttachToCommands(hnd);
                        return () =>
                            {
                                window.Closing -= onClosing;
                                foreach (var item in commandList)
                                {
                                    window.CommandBindings.Remove(item);
                                }
                            };
                    }
                    else if (window != null)
                    {
                        // A non-dialog Window gets the same command bindings, but without the
                        // close behaviour and without a Closing handler.
                        Action<RoutedCommand, ICommand> hnd = (routedCommand, commandImp) =>
                            {
                                window.CommandBindings.Add(
                                    new CommandBinding(
                                        routedCommand,
                                        (sender, args) =>
                                            {
                                                commandImp.Execute(args.Parameter);
                                            },
                                        (sender, args) =>
                                            {
                                                if (commandImp.CanExecute(args.Parameter))
                                                {
                                                    args.CanExecute = true; //any other handler can block this 
                                                }
                                            }
                                    )
                                );
                            };
                        GlobalContext.CommandManager.AttachToCommands(hnd);
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("sortable_adapter", (x, y) =>
                {
                    DataGrid dg = x as DataGrid;
                    ISortable sortable = y as ISortable;
                    if (dg != null && sortable != null)
                    {
                        DataGridSortingEventHandler hnd =
                            (sender, args) =>
                                {
                                    // The clicked column toggles its direction first, as the
                                    // DataGrid's own sort would.
                                    args.Column.SortDirection = args.Column.SortDirection != ListSortDirection.Ascending
                                        ? ListSortDirection.Ascending
                                        : ListSortDirection.Descending;
                                    // Builds one SortDescription per column in column order, not
                                    // just for the clicked one, and a column with no direction
                                    // counts as Ascending through GetValueOrDefault. For example,
                                    // Name (Ascending) and Age (unsorted) with Name clicked give
                                    // Name Descending, Age Ascending.
                                    var sortd = dg
                                        .Columns.Select(c => new SortDescription(c.SortMemberPath, c.SortDirection.GetValueOrDefault()))
                                        .ToArray();

                                    // The view model turns the sort descriptions into the comparer
                                    // that orders the rows.
                                    IComparer comparer = sortable.GetComparer(sortd);
                                    // Requires the default view of ItemsSource to be a
                                    // ListCollectionView, as it is for a list source; the cast
                                    // throws otherwise.
                                    ListCollectionView lcw = (ListCollectionView)CollectionViewSource.GetDefaultView(dg.ItemsSource);
                                    // Committed first because a ListCollectionView rejects sorting
                                    // changes while an item is being edited.
                                    if (lcw.IsEditingItem)
                                    {
                                        lcw.CommitEdit();
                                    }
                                    lcw.CustomSort = comparer;
                                    // Marked handled so the DataGrid does not apply its own
                                    // SortDescriptions on top of the custom sort.
                                    args.Handled = true;
                                };

                        dg.Sorting += hnd;
                        return () =>
                            {
                                dg.Sorting -= hnd;
                            };
                    }
                    return null;
                }),

            new ViewToViewModelAdapter("column_provider_adapter", (x, y) =>
                {
                    DataGrid dg = x as DataGrid;
                    IColumnProvider iap = y as IColumnProvider;
                    if (dg != null && iap != null)
                    {
                        Type type = iap.GetType();

                        // A trace source is looked up for the provider's type, and without one the
                        // adapter does nothing.
                        RalrovoTraceSource traceSource =  TraceManager.Get(
                            type,
                            "adapter:column_provider",
                            "layout");

                        if (traceSource == null)
                        {
                            return null;
                        }

                        //must be before regular subscription 
                        IObservableEnumerable<System.Windows.Controls.DataGridColumn> columns =  iap.GetColumns(dg);
                        if (columns == null)
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Error,
                                1000,
                                "null collection of columns provided for {0}. Please cure this before anybody gets mad about the bugous app...",
                                type.Name);
                            return null;
                        }

                        // The first callback handles added columns and the second removed ones;
                        // the last two are empty. An added column is inserted at its position in
                        // the provider's current sequence: with the sequence A, C, B and B added,
                        // the index is 2.
                        IDisposable subscription = columns
                            .SubscribeWay(
                                (column) =>
                                    {
                                        dg.Columns.Insert((columns.ToList()).IndexOf(column), column);
                                    },
                                (column) =>
                                    {
                                        dg.Columns.Remove(column);
                                    },
                                (argsx) =>
                                    {
                                    },
                                () =>
                                    {
                                    });
                        
                        // Teardown only ends the subscription; columns already in the grid stay
                        // there.
                        return () =>
                            {
                                subscription.Dispose();
                            };


                    }
                    return null;
                }),
        };

        #endregion
    }
}
