/*
 * Registers the user data module with the plugin host: the library is named, carries a fixed GUID
 * and lists one module description.
 */
using System;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;

namespace RALROVO.SCADA.Modules.UserData {
    //
    // Definition of user data library
    //
    public class UserDataLibrary : ModuleLibrary<SystemModuleDescription> {
        #region Library setup
        /// <summary>
        /// UserDataModule returns this same GUID as its module id.
        /// </summary>
        internal static readonly Guid m_LibraryGuid = new Guid("6511885C-8C53-4553-9132-193464266913");

        public UserDataLibrary() : base("UserData library") {
            m_ModuleDescriptions.Add(new UserDataModuleDescription());
        }

        public override Guid LibraryGuid { get { return m_LibraryGuid; } }
        #endregion
    }
}
