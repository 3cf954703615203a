using System;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    [Flags]
    public enum SensitivityRefreshAction
    {
        /// <summary>
        /// No member is zero, so default(SensitivityRefreshAction) has no name.
        /// </summary>
        DefaultRefresh = 1,
        RefreshValue = 2,
        RefreshVisual = 4,
        /// <summary>Named by the web editor's template row (393); the view refreshes neither on it.</summary>
        BeforeSave = 8,
    }
}
