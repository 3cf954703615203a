using System;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
    /// <summary>
    /// Flags enum, so AllowedTargets can combine several targets with bitwise OR; None (0) means no
    /// target is allowed.
    /// </summary>
    [Flags]
    public enum ActionTarget
    {
        None = 0,
        DiagramComponent = 0x01,
        Element = 0x02,
        LogicalGroup = 0x04,
        Selection = 0x08,
        // The FBD editor's (369) names: an action on the whole selection, and on the one element
        Multiselection = Selection,
        PrimaryTarget = Element
    }
}
