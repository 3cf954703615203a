/*
 * Offers all 255 serial addresses as target rows of the replicate-value dialog and adds bulk
 * commands to enable or disable every row, or only the rows from SelectionStart to SelectionEnd.
 * The two range bounds are 1-based addresses validated against each other through
 * INotifyDataErrorInfo. Every bulk command is unavailable while a range error exists or while the
 * list is not editable. Activation attaches the list's lookup to the parent's lookup, and
 * deactivation removes it from the enclosing dialog's lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using RALROVO.Core.Extensions;

using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal sealed class ReplicateSerialTargetsView
       : ReplicateTargetsListViewModelBase<ReplicateSerialTargetView>,
       INotifyDataErrorInfo
    {


        /// <summary>
        /// 1-based address of the first row in the range.
        /// </summary>
        public byte SelectionStart
        {
            get => m_SelectionStart;
            set => ChangeProperty(ref m_SelectionStart, value);
        }

        public byte SelectionEnd
        {
            get => m_SelectionEnd;
            set => ChangeProperty(ref m_SelectionEnd, value);
        }

        public ReplicateSerialTargetsView(Item channel)
          : base(channel)
        {
            // The defaults are assigned to fields directly, so they raise no change notification
            // and run no validation; the range 1..10 is valid.
            m_SelectionStart = 1;
            m_SelectionEnd = 10;
            m_DataErrors = new Dictionary<string, List<string>>();

            CommandList.AddRange(new ICommand[]
              {

                    new RoutedCommandModel<Object>(BaseCommands.SelectAll,

                            _ =>
                            {
                                foreach (var ch in Children)
                                {
                                    ch.CommEnabled = true;
                                }
                            },
                            (_) => IsEditable && !HasErrors),
                     new RoutedCommandModel<Object>(BaseCommands.DeselectAll,

                            _ =>
                            {
                                foreach (var ch in Children)
                                {
                                    ch.CommEnabled = false;
                                }
                            },
                            (_) => IsEditable && !HasErrors),
                      new RoutedCommandModel<Object>(AddressViewCommands.SelectRange,

                            _ =>
                            {
                                // Converts the 1-based addresses to child indexes, because child i
                                // holds address i+1. Example: start 3 and end 5 give indexes 2..4,
                                // which are addresses 3, 4 and 5. A bound of 0 is promoted to int,
                                // so 0 - 1 = -1 is clamped to index 0. The largest byte, 255, maps
                                // to index 254, the last row.
                                var start = Math.Max(0, SelectionStart - 1);
                                var end = Math.Max(0, SelectionEnd - 1);

                                for (var i = start; i <= end; i++)
                                {
                                    Children[i].CommEnabled = true;
                                }
                            },
                            (_) => IsEditable && !HasErrors),
                       new RoutedCommandModel<Object>(AddressViewCommands.DeselectRange,

                            _ =>
                            {
                                // Same index mapping as SelectRange, clearing the flag instead of
                                // setting it.
                                var start = Math.Max(0, SelectionStart - 1);
                                var end = Math.Max(0, SelectionEnd - 1);

                                for (var i = start; i <= end; i++)
                                {
                                    Children[i].CommEnabled = false;
                                }
                            },
                            (_) => IsEditable && !HasErrors)

              });
        }

        private byte m_SelectionStart;
        private byte m_SelectionEnd;
        private readonly Dictionary<string, List<string>> m_DataErrors;

        protected override void InitializeChildren(Item channel)
        {
            // Address 0 gets no row. Rows are added in ascending order so that index and address
            // stay one apart, which the range commands depend on. The channel argument is not
            // used.
            for (int i = 1; i <= 255; i++)
            {
                Children.Add(new ReplicateSerialTargetView((byte)i));
            }
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Captured before the error lists are rebuilt so that a flip of HasErrors can be
            // reported below.
            var prevError = HasErrors;

            if (propertyName == nameof(SelectionStart) || propertyName == nameof(SelectionEnd))
            {
                var startErrors = m_DataErrors.GetCreate("SelectionStart", () => new List<string>());
                var endErrors = m_DataErrors.GetCreate("SelectionEnd", () => new List<string>());

                // Both lists are reset on every change, so fixing the order from either side also
                // clears the error left on the other field.
                startErrors.Clear();
                endErrors.Clear();

                // Only the field just edited gets the message. Example: with end at 10, setting
                // start to 12 puts "can't be larger than 10" on SelectionStart; setting end to 15
                // afterwards clears it.
                if (propertyName == nameof(SelectionStart) && SelectionStart > SelectionEnd)
                {
                    startErrors.Add(GT._("Value can't be larger than {0}").Format(SelectionEnd));
                }
                else if (propertyName == nameof(SelectionEnd) && SelectionEnd < SelectionStart)
                {
                    endErrors.Add(GT._("Value can't be less than {0}").Format(SelectionStart));
                }

                // Raised for both fields, because a change to one can clear the other's error.
                PropertyErrorsChanged(nameof(SelectionStart));
                PropertyErrorsChanged(nameof(SelectionEnd));
            }


            // HasErrors is computed, so its change notification is raised here by hand, and only
            // when its value actually flips; the command guards read it.
            if (HasErrors != prevError)
            {
                RaisePropertyChanged(nameof(HasErrors));


            }
        }

        protected override void OnActivated()
        {
            var lookup = m_Lookup;
            if (lookup == null)
            {

                return;
            }

            ParentInfo.Lookup()?.AddChild(lookup);
        }

        protected override void OnDeactivated()
        {
            // Removes the lookup through the ReplicateValueDialog predecessor's lookup; nothing
            // happens when no dialog is found.
            var channel = this.GetPredecessor<ReplicateValueDialog>();
            if (channel != null)
            {
                GlobalContext.LookupManager.GetLookup(channel, true).RemoveChild(m_Lookup);
            }


        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => m_DataErrors.Values.Any(list => list.Count > 0);

        public void PropertyErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the stored list object for a field, or null for a name that has never been
        /// validated.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (m_DataErrors.TryGetValue(propertyName, out List<string> errorsForName))
            {
                return errorsForName;
            }

            return null;
        }
    }
}
