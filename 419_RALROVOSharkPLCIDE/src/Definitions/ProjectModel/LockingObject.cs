using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// A code unit's lock (one per code unit, <see cref="CodeUnitProperties.LockingObjectProperty"/>): while it is
    /// locked the unit's editors are read-only; they watch <see cref="IsLocked"/> changing.
    /// </summary>
    public class LockingObject : PropertyChangedNotifierBase
    {
        private bool m_IsLocked;

        public bool IsLocked
        {
            get { return m_IsLocked; }
            set { DoPropertyChange(ref m_IsLocked, value); }
        }
    }
}
