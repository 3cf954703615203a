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
                    // The target is notified from the value before the change, so leaving the
                    // active state calls OnProxyActivated and entering it calls
                    // OnProxyDeactivated.
                    if (m_IsActive)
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
