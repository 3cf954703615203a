/*
 * Mirrors one DataGrid column for a settings dialog. Display index, visibility and header pass
 * straight through to the column, while the width is edited as text and only written back when
 * CommitWidth is called. Dependency-property subscriptions on the column relay its changes as
 * PropertyChanged notifications, and any width change on the column replaces pending text through
 * CancelWidth. Setting the text validates it with a shared DataGridLengthConverter and sets or
 * clears ErrorMessage, which the owning dialog watches.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DataGridSettingsColumnView : PropertyChangedNotifierBase, IDisposable
    {
        private DataGridColumn m_WrappedItem;
        /// <summary>
        /// Pending width text; it can differ from the column's real width until it is committed or
        /// cancelled.
        /// </summary>
        private string m_StringWidth;
        private string m_ErrorMessage;
        private IDisposable m_Subscription;

        
        public string StringWidth
        {
            get
            {
                return m_StringWidth;
            }
            set
            {
                // Validation runs only when the text actually changed, as reported by
                // DoPropertyChangeEx.
                if (DoPropertyChangeEx(ref m_StringWidth, "StringWidth", value))
                {
                    if (!TryParseDataGridLength(value, out _))
                    {
                        // A null text is shown as an empty string in the message.
                        ErrorMessage = SH.Format(GT._("Invalid width: {0}"), value ?? string.Empty);
                    }
                    else
                    {
                        ErrorMessage = null;
                    }
                }
            }
        }

        public string Header
        {
            get
            {
                return GetHeaderString();
            }
        }

        /// <summary>
        /// Найти заголовок столбца. Заголовок элемента в сетке может быть CheckBox-ом, тогда заменяем на SortMemberPath.
        /// </summary>
        private string GetHeaderString()
        {
            object h = WrappedItem.Header;
            bool isFE = h is FrameworkElement;
            if (isFE && !string.IsNullOrEmpty(WrappedItem.SortMemberPath))
            {
                return WrappedItem.SortMemberPath;
            }

            // A plain header that is null gives a null header string rather than an empty one.
            if (h == null)
            {
                return null;
            }

            return h.ToString();
        }

        public Visibility Visibility
        {
            get
            {
                return WrappedItem.Visibility;
            }
            set
            {
                WrappedItem.Visibility = value;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return WrappedItem.DisplayIndex;
            }
            set
            {
                WrappedItem.DisplayIndex = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                DoPropertyChangeEx(ref m_ErrorMessage, "ErrorMessage", value);
            }
        }

        public DataGridColumn WrappedItem
        {
            get
            {
                return m_WrappedItem;
            }
        }

        /// <summary>
        /// One converter instance is shared by all column views.
        /// </summary>
        private static readonly DataGridLengthConverter m_LengthConverter = new DataGridLengthConverter();

        public DataGridSettingsColumnView(DataGridColumn column)
        {
            m_WrappedItem = column;
            // The text starts from the column's current width, so a fresh view has no error.
            m_StringWidth = column.Width.ToString();

            // The four subscriptions are combined into one disposable, so a single Dispose call
            // releases them all.
            m_Subscription = new IDisposable[]
                             {
                                 new DependencyPropertySubscription(column, DataGridColumn.DisplayIndexProperty, OnWrappedItemPropertyChanged, false),
                                 new DependencyPropertySubscription(column, DataGridColumn.HeaderProperty, OnWrappedItemPropertyChanged, false),
                                 new DependencyPropertySubscription(column, DataGridColumn.VisibilityProperty, OnWrappedItemPropertyChanged, false),
                                 new DependencyPropertySubscription(column, DataGridColumn.WidthProperty, OnWrappedItemPropertyChanged, false)
                             }
                             .ToDisposable();
        }

        private void OnWrappedItemPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.Property.Equals(DataGridColumn.DisplayIndexProperty))
            {
                RaisePropertyChanged("DisplayIndex");
            }
            if (args.Property.Equals(DataGridColumn.HeaderProperty))
            {
                RaisePropertyChanged("Header");
            }
            if (args.Property.Equals(DataGridColumn.VisibilityProperty))
            {
                RaisePropertyChanged("Visibility");
            }
            // Any width change on the column, including the one CommitWidth makes, resets the text
            // to the real width and clears the error.
            if (args.Property.Equals(DataGridColumn.WidthProperty))
            {
                CancelWidth();
            }
        }

        /// <summary>
        /// Explicit implementation, so callers must cast to IDisposable. Clearing the field makes a
        /// second call do nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
        }

        /// <summary>
        /// Changes the field and raises changing and changed only when the value differs by
        /// reference and by Equals, then reports whether it changed. For example, replacing "100"
        /// with "100" returns false, so the width text is not validated again.
        /// </summary>
        private bool DoPropertyChangeEx<TValue>(ref TValue valueHolder, string propertyName, TValue newValue)
        {
            bool changed = !ReferenceEquals(valueHolder, newValue)
                           && (valueHolder == null || !valueHolder.Equals(newValue));
            if (changed)
            {
                RaisePropertyChanging(propertyName);
                valueHolder = newValue;
                RaisePropertyChanged(propertyName);
            }

            return changed;
        }

        internal void CommitWidth()
        {
            // A valid width goes to the column, and a real change comes back through
            // OnWrappedItemPropertyChanged. Invalid text is discarded in favour of the current
            // width.
            if (TryParseDataGridLength(StringWidth, out DataGridLength length))
            {
                WrappedItem.Width = length;
            }
            else
            {
                CancelWidth();
            }
        }

        internal void CancelWidth()
        {
            // Uses the base DoPropertyChange, so no validation runs here; the text comes from the
            // column's own width.
            DoPropertyChange(ref m_StringWidth, "StringWidth", WrappedItem.Width.ToString());
            ErrorMessage = null;
        }

        /// <summary>
        /// Null input and text the converter rejects with FormatException both fail. Absolute
        /// widths of zero or less also fail, so "0" is refused while "Auto" and "2*" pass.
        /// </summary>
        private static bool TryParseDataGridLength(string input, out DataGridLength value)
        {
            value = default(DataGridLength);

            if (input != null)
            {
                try
                {
                    value = (DataGridLength)m_LengthConverter.ConvertFromString(input);
                    if (value.IsAbsolute && value.Value <= 0)
                    {
                        return false;
                    }

                    return true;
                }
                catch (FormatException)
                {
                }
            }

            return false;
        }
    }
}
