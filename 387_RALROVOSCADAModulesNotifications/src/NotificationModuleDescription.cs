/*
 * Describes the module registered under the name "Notifications" and creates its instances. It
 * keeps a reference to the most recently created instance so other code can reach it: each
 * CreateInstance call replaces that reference, and GetCurrentModuleInstance returns null until the
 * first call.
 */
using RALROVO.SCADA.Shared.Plugins.Modules;

namespace RALROVO.SCADA.Modules.Notifications
{
    public class NotificationModuleDescription : SystemModuleDescription
    {
        private NotificationModule m_NotificationModule = null;
        ///<summary>
        /// Creates new instance
        ///</summary> 
        public NotificationModuleDescription() : base("Notifications")
		{ }

        #region SystemModuleDescription implementation
        public override SystemModule CreateInstance(params object[] creationParameters)
        {
            m_NotificationModule = new NotificationModule();
            return m_NotificationModule;
        }

        #endregion SystemModuleDescription implementation

        public NotificationModule GetCurrentModuleInstance()
        {
            return m_NotificationModule;
        }
    }
}
