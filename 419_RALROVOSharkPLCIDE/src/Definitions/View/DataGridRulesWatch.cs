/*
 * Helpers for watch grid rows that walk up from a row's variable view to its enclosing watch
 * variable view and read that view's target PLC item.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static partial class DataGridRulesWatch
    {

        /// <summary>
        /// Follows ParentInfo.Parent links and returns null once the current object is not a
        /// VariableView, including a null rowView.
        /// </summary>
        public static Views.WatchVariableView? GetWatchVariableView(object rowView)
        {
            while (rowView is Views.VariableBrowser.VariableView view)
            {
                if (view is Views.WatchVariableView watchVariableView)
                    return watchVariableView;

                rowView = view.ParentInfo.Parent;
            }
            return null;
        }

        /// <summary>
        /// Null when no watch view is found or it has no target PLC.
        /// </summary>
        public static ApplicationModel.Infrastructure.Document.Item? GetTargetPlc(object rowView)
        {
            return GetWatchVariableView(rowView)?.TargetPlc?.Element;
        }




    }
}
