using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel
{
    public class ActivableProxy : PropertyChangedNotifierBase, IViewModel, IActivable
    {
        private bool m_IsActive;
        private IActivableProxyTarget m_Target;

        public ActivableProxy(IActivableProxyTarget target) => m_Target = target;

        public bool IsActive
        {
            get => m_IsActive;
            set
            {
                if (m_IsActive != value)
                {
                    // The target is notified from the new value, so entering the
                    // active state calls OnProxyActivated and leaving it calls
                    // OnProxyDeactivated.
                    if (value)
                        m_Target.OnProxyActivated(this);
                    else
                        m_Target.OnProxyDeactivated(this);

                    m_IsActive = value;
                    RaisePropertyChanged(nameof(IsActive));
                }
            }
        }
    }
}
