using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The modes the modules define (Modes) and the current mode of each kind ("editing",
    /// "gui"); a change of the editing mode is published (EditingModeChangedEvent).
    /// </summary>
    [Export]
    public class ModeManager
    {
        private readonly Dictionary<string, ModeIdentity> m_Current = new Dictionary<string, ModeIdentity>();

        public ModeManager()
        {
            Modes = new ModeIdentity[0];
        }

        public IEnumerable<ModeIdentity> Modes { get; set; }

        public ModeIdentity GetCurrent(string kind)
        {
            lock (m_Current)
            {
                ModeIdentity mode;
                m_Current.TryGetValue(kind, out mode);
                return mode;
            }
        }

        public void SetCurrent(string kind, ModeIdentity mode)
        {
            ModeIdentity current;
            lock (m_Current)
            {
                if (m_Current.TryGetValue(kind, out current) && Equals(current, mode))
                    return;
                m_Current[kind] = mode;
            }
            if (kind == "editing")
                ApplicationEvents.EditingModeChangedEvent.Publish(Tuple.Create(current, mode));
        }
    }
}
