/*
 * Edits a list of history profiles in a dialog and revalidates them after every change. Each
 * HistoryProfileParameters becomes a HistoryProfileView row. The add, remove, move, and clone
 * commands change the HistoryProfiles collection, and the collection subscription then reruns
 * UpdateResult. UpdateResult sets HintMessage and ErrorMessage, and it publishes the profiles as
 * the Result, ordered by OrderIndex, only when no errors were found. Disposal ends the
 * subscription, then disposes and clears the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf.CollectionControls;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public partial class HistoryProfilesDialog : DialogLogicBase<IEnumerable<HistoryProfileParameters>>, ILocallyCommandable
    {
        /// <summary>
        /// Localized base name for profiles made by the Add command; GetNewHistoryProfileName adds
        /// a number to it when the name is already taken.
        /// </summary>
        private string m_DefaultHistoryProfileName = GT._("New History Profile");
        /// <summary>
        /// Becomes the value of the "Root" DB key that the Add command gives each new profile.
        /// </summary>
        private Guid m_ProjectId;
        private HistoryProfilesDialog() { }

        /// <summary>
        /// One row for each given profile in its order; a row's changes, and each row added or removed, rebuild the
        /// result (written from the dialog's members, its factory calls it). New profiles' root key is the
        /// project id.
        /// </summary>
        private HistoryProfilesDialog(IEnumerable<HistoryProfileParameters> historyProfiles, Guid projectId)
        {
            m_ProjectId = projectId;
            // One handler instance is kept so the same delegate can be detached when a row leaves
            // the collection.
            PropertyChangedEventHandler onRowChanged = (s, e) => UpdateResult();
            // A null input gives an empty list, and each row's OrderIndex starts as its position
            // in the input.
            HistoryProfiles = new ObservableCollectionImpl<HistoryProfileView>((historyProfiles ?? Enumerable.Empty<HistoryProfileParameters>())
                .Select((historyProfile, index) => new HistoryProfileView(historyProfile) { OrderIndex = index }));
            // The first callback hooks a row added to the collection and reruns UpdateResult, the
            // second unhooks a removed row and reruns it, and UpdateResult is also passed as the
            // final argument.
            m_Subscription = HistoryProfiles.SubscribeWay(
                row => { row.PropertyChanged += onRowChanged; UpdateResult(); },
                row => { row.PropertyChanged -= onRowChanged; UpdateResult(); },
                null, UpdateResult);
            // Runs last because the command lambdas read HistoryProfiles and m_ProjectId.
            InitializeCommands();
        }

        public static HistoryProfilesDialog Create(IEnumerable<HistoryProfileParameters> historyProfiles, Guid projectId)
        {
            var dialog = new HistoryProfilesDialog(historyProfiles, projectId);
            return dialog;
        }


        private HistoryProfileView m_SelectedItem;
        public ObservableCollectionImpl<HistoryProfileView> HistoryProfiles { get; private set; }
        public HistoryProfileView SelectedItem { get => m_SelectedItem; set => DoPropertyChange(ref m_SelectedItem, nameof(SelectedItem), value); }

        private string m_HintMessage;
        public string HintMessage { get => m_HintMessage; set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value); }

        private string m_ErrorMessage;
        /// <summary>
        /// Besides raising the change, this asks WPF to re-query every command's CanExecute.
        /// </summary>
        public string ErrorMessage { get => m_ErrorMessage; set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); System.Windows.Input.CommandManager.InvalidateRequerySuggested(); } }



        /// <summary>
        /// Appends " 1", " 2" and so on to the base name, not to the previous candidate, until no
        /// row has that name. With rows "X" and "X 1", the result for "X" is "X 2". Matching uses
        /// the default case-sensitive string comparison.
        /// </summary>
        private string GetNewHistoryProfileName(string historyProfileName)
        {
            int suffix = 0;
            string newHistoryProfileName = historyProfileName;
            HashSet<string> historyProfileNames = HistoryProfiles.Select(historyProfile => historyProfile.Name).ToHashSet();

            while (historyProfileNames.Contains(newHistoryProfileName))
            {
                newHistoryProfileName = historyProfileName + string.Format(" {0}", ++suffix);
            }
            return newHistoryProfileName;
        }



        private void InitializeCommands()
        {
            CommandList.AddRange
            (
                new RoutedCommandModel<object>(DialogCommands.Add, x =>
                {
                    // The next index is one past the highest OrderIndex, not the row count. With
                    // indices 0, 1 and 4 the new row gets 5, and with no rows it gets 0.
                    var lastItem = HistoryProfiles.OrderBy(i => i.OrderIndex).LastOrDefault();
                    var orderIndex = lastItem == null ? 0 : lastItem.OrderIndex + 1;

                    var historyProfile = new HistoryProfileParameters();
                    historyProfile.Set(HistoryProfileParameters.ReadOnly, false);
                    // A new profile starts writable, with a single DB key whose value is the
                    // project id.
                    historyProfile.Set(HistoryProfileParameters.DbKeys, new[] { new DbKeyParameters("Root", m_ProjectId.ToString(), true) });

                    var historyProfileView = new HistoryProfileView(historyProfile) { Name = GetNewHistoryProfileName(m_DefaultHistoryProfileName), OrderIndex = orderIndex };
                    // Adding to the collection triggers the subscription, so validation reruns
                    // before the new row is selected.
                    HistoryProfiles.Add(historyProfileView);
                    SelectedItem = historyProfileView;
                }, x => true),
                new RoutedCommandModel<object>(DialogCommands.Remove, x =>
                {
                    // Sorting by OrderIndex makes the last element the removed row with the
                    // highest index, which the follow-up selection relies on. CanExecute
                    // guarantees at least one selected row.
                    var selectedItems = HistoryProfiles.OrderBy(i => i.OrderIndex).Where(i => i.IsSelected).ToArray();

                    HistoryProfiles.RemoveRange(selectedItems);

                    // After removal, the first remaining row whose index is above the last removed
                    // one is selected. Example: with indices 0 to 4, removing 1 and 3 selects 4.
                    // If row 4 was also removed, no index is higher, so the last row in the
                    // collection is selected. Nothing is selected when the list ends up empty.
                    if (HistoryProfiles.Count() > 0)
                    {
                        var lastRemovedIndex = selectedItems.Last().OrderIndex;
                        var selectItemView = HistoryProfiles
                        .Where(i => i.OrderIndex > lastRemovedIndex)
                        .OrderBy(i => i.OrderIndex)
                        .FirstOrDefault();

                        if (selectItemView == null)
                        {
                            selectItemView = HistoryProfiles.Last();
                        }
                        SelectedItem = selectItemView;
                    }
                }, x => HistoryProfiles.Any(i => i.IsSelected)),
                new RoutedCommandModel<object>(DialogCommands.MoveUp, x =>
                {
                    // CanExecute enables this only when every selected row reports it can move up.
                    // The move itself is done by the MoveUp extension on the selected array.
                    var selectedItems = HistoryProfiles.Where(i => i.IsSelected).ToArray();
                    selectedItems.MoveUp(HistoryProfiles);
                }, x => HistoryProfiles.Any(i => i.IsSelected) && HistoryProfiles.Where(i => i.IsSelected).All(i => i.CanMoveUp(HistoryProfiles))),
                new RoutedCommandModel<object>(DialogCommands.MoveDown, x =>
                {
                    // Mirrors MoveUp, enabled only if every selected row can move down.
                    var selectedItems = HistoryProfiles.Where(i => i.IsSelected).ToArray();
                    selectedItems.MoveDown(HistoryProfiles);
                }, x => HistoryProfiles.Any(i => i.IsSelected) && HistoryProfiles.Where(i => i.IsSelected).All(i => i.CanMoveDown(HistoryProfiles))),
                new RoutedCommandModel<object>(DialogCommands.Clone, x =>
                {
                    var selectedItems = HistoryProfiles.Where(i => i.IsSelected).ToArray();

                    // Clones are taken from each selected row's GetHistoryProfile result before
                    // any rows are added.
                    var clonedHistoryProfiles = selectedItems.Select(hpw => hpw.GetHistoryProfile()).Select(hp => hp.Clone() as HistoryProfileParameters).ToArray();
                    // Same next-index rule as Add, written with null propagation. With no rows,
                    // null + 1 stays null, so ?? gives 0.
                    var orderIndex = HistoryProfiles.OrderBy(i => i.OrderIndex).LastOrDefault()?.OrderIndex + 1 ?? 0;
                    foreach (var historyProfile in clonedHistoryProfiles)
                    {
                        // Each clone keeps its profile's name, made unique. Since every Add
                        // updates HistoryProfiles, later clones also avoid earlier clones' names.
                        // Cloning "A" twice gives "A 1" and "A 2".
                        var historyProfileView = new HistoryProfileView(historyProfile) { Name = GetNewHistoryProfileName(HistoryProfileParameters.Name.Get(historyProfile)), OrderIndex = orderIndex };
                        HistoryProfiles.Add(historyProfileView);
                        ++orderIndex;
                    }

                    // Selects the last row in collection order, which is the final clone.
                    SelectedItem = HistoryProfiles?.LastOrDefault();
                }, x => HistoryProfiles.Any(i => i.IsSelected))
            );
        }

        private void UpdateResult()
        {
            // The flag makes calls that arrive while validation is running, for example through
            // the property notifications it raises, return at once.
            if (IsDisposed || m_SkipUpdateResult)
                return;

            m_SkipUpdateResult = true;

            var historyProfileCount = HistoryProfiles.Count();

            // The count selects the singular or plural message form.
            HintMessage = SH.Format(GT._("{0} History Profile.", "{0} History Profiles.", historyProfileCount), historyProfileCount);

            var errorMessageBuilder = new StringBuilder();

            // Errors from all rows are collected, one line per problem, so the user sees every
            // issue at once.
            foreach (var historyProfile in HistoryProfiles)
            {
                if (historyProfile.DbKeys.Count == 0)
                {
                    errorMessageBuilder.AppendLine(SH.Format(GT._("No DB Key assigned to History Profile '{0}'."), historyProfile.Name));
                }
                else
                {
                    // A profile passes the key check if at least one of its DB keys has IsKey set.
                    bool hasKey = false;
                    foreach (var dbKey in historyProfile.DbKeys)
                    {
                        hasKey |= dbKey.IsKey;
                        if (string.IsNullOrWhiteSpace(dbKey.Key))
                        {
                            errorMessageBuilder.AppendLine(SH.Format(GT._("Empty Key on DB Key ('{0}' / '{1}' / '{2}') at History Profile '{3}'."), dbKey.Key, dbKey.Value, dbKey.IsKey, historyProfile.Name));
                        }
                        // A blank value is reported on its own. Only a non-blank value goes on to
                        // the whitespace check, so that check never sees null.
                        if (string.IsNullOrWhiteSpace(dbKey.Value))
                        {
                            errorMessageBuilder.AppendLine(SH.Format(GT._("Empty Value on DB Key ('{0}' / '{1}' / '{2}') at History Profile '{3}'."), dbKey.Key, dbKey.Value, dbKey.IsKey, historyProfile.Name));
                        }
                        else if (dbKey.Value?.Trim() != dbKey.Value)
                        {
                            errorMessageBuilder.AppendLine(SH.Format(GT._("Leading or trailing whitespace characters at Value on DB Key ('{0}' / '{1}' / '{2}') at History Profile '{3}'."), dbKey.Key, dbKey.Value, dbKey.IsKey, historyProfile.Name));
                        }
                    }
                    if (!hasKey)
                    {
                        errorMessageBuilder.AppendLine(SH.Format(GT._("No 'Is Key = true' DB Key at History Profile '{0}'."), historyProfile.Name));
                    }
                }

                var user = historyProfile.User;
                // A null user passes, since null?.Trim() is null. A value such as " admin" fails
                // because trimming changes it.
                if (user?.Trim() != user)
                {
                    errorMessageBuilder.AppendLine(SH.Format(GT._("'{0}' of User contains leading or trailing whitespace characters at History Profile '{1}'."), user, historyProfile.Name));
                }

                var password = historyProfile.Password;
                if (password?.Trim() != password)
                {
                    errorMessageBuilder.AppendLine(SH.Format(GT._("'{0}' of Password contains leading or trailing whitespace characters at History Profile '{1}'."), password, historyProfile.Name));
                }

                // Any non-blank entry under "StringValue" is reported as an error with the
                // profile's name. The one-minute minimum is checked only when that entry is blank.
                var time = historyProfile.SamplingPeriod["StringValue"];
                if (!string.IsNullOrWhiteSpace(time))
                {
                    errorMessageBuilder.AppendLine(SH.Format(GT._("'{0}' of Sampling Period at History Profile '{1}'."), time, historyProfile.Name));
                }
                else
                {
                    // Read-only profiles are exempt from the one-minute minimum.
                    if (!historyProfile.ReadOnly && historyProfile.SamplingPeriod.TimeSpan.Value < new TimeSpan(0, 1, 0))
                    {
                        errorMessageBuilder.AppendLine(SH.Format(GT._("Sampling Period must be at least 1 minute at History Profile '{1}'."), time, historyProfile.Name));
                    }
                }

            }

            // TrimEnd drops the final line break, so an empty string means every profile passed.
            ErrorMessage = errorMessageBuilder.ToString().TrimEnd();

            // On success Result holds the profiles ordered by OrderIndex. On any error Result is
            // null and HasResult is false.
            if (string.IsNullOrWhiteSpace(ErrorMessage))
            {
                var hp = HistoryProfiles.OrderBy(i => i.OrderIndex).Select(i => i.GetHistoryProfile()).ToArray();
                Result = hp;
                HasResult = true;
            }
            else
            {
                Result = null;
                HasResult = false;
            }
            // The flag is cleared only at the end, so later changes trigger validation again.
            m_SkipUpdateResult = false;
        }

        private IDisposable m_Subscription;
        volatile bool m_SkipUpdateResult = false;

        protected override void OnDisposing()
        {
            // The subscription is ended before the rows are disposed and cleared.
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
            }

            foreach (var historyProviderView in HistoryProfiles)
            {
                historyProviderView.Dispose();
            }

            HistoryProfiles.Clear();

            base.OnDisposing();
        }
    }
}
