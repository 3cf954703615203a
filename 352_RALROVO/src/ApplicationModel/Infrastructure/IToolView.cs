/*
 * Tool view that is activable and hideable, with a Name, a DefaultDock and ModeIdentity modes.
 */
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public interface IToolView : IViewModel, IActivable, IHiddeable
    {
        ToolViewDock DefaultDock { get; }
        IEnumerable<ModeIdentity> Modes { get; }
        string Name { get; }
    }
}
