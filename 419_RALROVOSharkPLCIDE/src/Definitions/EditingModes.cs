/*
 * Declares the IDE's five editing modes as ModeIdentity values. Each is built from a string key in
 * the nested Keys class and exported through MEF under the ModeIdentity contract, so composed
 * parts can import them.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class EditingModes
    {
        [Export]
        public static readonly ModeIdentity Default = new ModeIdentity(Keys.Default);

        [Export]
        public static readonly ModeIdentity RemoteDebug = new ModeIdentity(Keys.RemoteDebug);

        [Export]
        public static readonly ModeIdentity BuildDeploy = new ModeIdentity(Keys.BuildDeploy);

        [Export]
        public static readonly ModeIdentity AddressView = new ModeIdentity(Keys.AddressView);

        [Export]
        public static readonly ModeIdentity HmiCommissioning = new ModeIdentity(Keys.HmiCommissioning);

        /// <summary>
        /// The keys are const strings, so they can also appear in attributes and switch cases. Each
        /// key is distinct and carries the "editingmode." prefix.
        /// </summary>
        public static class Keys
        {
            public const string Default = "editingmode.default";
            public const string RemoteDebug = "editingmode.remotedebug";
            public const string BuildDeploy = "editingmode.builddeploy";
            public const string AddressView = "editingmode.addressview";
            public const string HmiCommissioning = "editingmode.hmicommissioning";
        }
    }
}
