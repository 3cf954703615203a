/*
 * Wraps trace log entries for display in a results list and orders them by severity.
 * ResultsEntryView reads its columns from the wrapped entry's content and derives a severity label
 * from the entry's trace tags. ResultsEntryViewComparer turns that label back into a rank, so
 * errors sort first, then warnings, then information.
 */
using System;
using System.Collections;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Logging;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;


namespace RALROVO.SharkPLC.IDE.Views.Console
{
    public class ResultsEntryView
        : ModelViewModel<TraceEntry<CommonTraceEntryContent>>
    {
        /// <summary>
        /// Warnings are tested before errors, so an entry carrying both tag sets is reported as
        /// "Warning". Anything matching neither is "Information". ResultsEntryViewComparer ranks
        /// these exact strings.
        /// </summary>
        public string Type
        {
            get
            {
                if (WrappedItem.TraceTags.IsSupersetOf(SharkIdeInfTraceTags.Warnings))
                    return "Warning";
                else if (WrappedItem.TraceTags.IsSupersetOf(SharkIdeInfTraceTags.Errors))
                    return "Error";
                else
                    return "Information";
            }
        }

        public string Category
        {
            get { return WrappedItem.Content.Category; }
        }

        public string Message
        {
            get { return WrappedItem.Content.Message; }
        }

        /// <summary>
        /// Empty when the entry refers to no item; otherwise the item's name property.
        /// </summary>
        public string Project
        {
            get
            {
                if (WrappedItem.Content.Item == null)
                    return String.Empty;
                return ItemProperties.NameProperty.Get(WrappedItem.Content.Item);
            }
        }

        public System.IO.FileInfo File
        {
            get { return WrappedItem.Content.File; }
        }

        /// <summary>
        /// Reported one higher than stored, so a stored column 0 shows as 1. Line is passed through
        /// unchanged.
        /// </summary>
        public int Column
        {
            get { return WrappedItem.Content.Column + 1; }
        }

        public int Line
        {
            get { return WrappedItem.Content.Line; }
        }

        /// <summary>
        /// One item name per line. Null items give empty lines, so the line count always equals
        /// ItemList.Length.
        /// </summary>
        public string ItemListString
        {
            get
            {
                return String.Join(Environment.NewLine, ItemList.Select(x => x != null ? ItemProperties.NameProperty.Get(x) : String.Empty));
            }
        }

        /// <summary>
        /// Never null: a missing sub-item array becomes an empty one.
        /// </summary>
        public object[] ItemList
        {
            get { return WrappedItem.Content.SubItems ?? new object[] { }; }
        }

        public new TraceEntry<CommonTraceEntryContent> WrappedItem
        {
            get { return base.WrappedItem; }
            set { base.WrappedItem = value; }
        }

        public ResultsEntryView(TraceEntry<CommonTraceEntryContent> model)
            : base("", model)
        {
        }
    }

    class ResultsEntryViewComparer : IComparer
    {
        /// <summary>
        /// Maps the label case-insensitively to 3, 2 or 1. Non-entries and unknown labels get 0.
        /// </summary>
        private int Rate(object o)
        {
            ResultsEntryView entry = o as ResultsEntryView;
            if (entry != null)
            {
                if (String.Compare(entry.Type, "error", true) == 0)
                    return 3;
                else if (String.Compare(entry.Type, "warning", true) == 0)
                    return 2;
                else if (String.Compare(entry.Type, "information", true) == 0)
                    return 1;
            }
            return 0;
        }
        /// <summary>
        /// Sorts descending by rank. If x is an error (3) and y is a warning (2), the result is 2 -
        /// 3 = -1, so the error comes first. Unranked objects sort last.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Rate(y) - Rate(x);
        }
    }
}
