/*
 * Plain data carrier holding column rules, an output path, a separator character, and flags for
 * including header and footer rows.
 */
using RALROVO.ApplicationModel.View;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ExportItemDialogResult
    {
        public ResourceColumnDataGridRules[] Columns
        {
            get;
            set;
        }

        public string OutputPath
        {
            get;
            set;
        }

        public char ColumnSeparator
        {
            get;
            set;
        }

        public bool IncludeHeader
        {
            get;
            set;
        }

        public bool IncludeFooter
        {
            get;
            set;
        }
    }
}
