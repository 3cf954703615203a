/*
 * Describes the UserData module to the plugin host and creates instances of it on demand.
 */
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;

namespace RALROVO.SCADA.Modules.UserData {
    //
    // Description of user data module
    //
    public class UserDataModuleDescription : SystemModuleDescription {
        public UserDataModuleDescription() : base("UserData") { }

        /// <summary>
        /// Ignores creationParameters, and each call returns a new module that is not yet loaded.
        /// </summary>
        public override SystemModule CreateInstance(params object[] creationParameters) {
            return new UserDataModule();
        }
    }
}
