/*
 * Describes deploy targets for the IDE. Each DeployPlatform carries a key, a display name and two
 * capability keys, plus replaceable delegates that choose which solution items it targets and
 * which hardware capabilities apply to an item. DeployPlatformRegistration bundles a platform with
 * the platforms it depends on and with its exporter and validator. The built-in program platform
 * is published through MEF under the DeployPlatform contract. Two metadata export attributes let
 * other members register an editor type or a sub-platform against a platform, each under its own
 * fixed contract name.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    [DebuggerDisplay("DP: {Name} ({Key})")]
    public class DeployPlatform
    {
        private string m_Key;
        private string m_Name;
        private string m_CapsKey;
        private string m_MemoryCapsKey;

        public string Key { get { return m_Key; } }
        public string Name { get { return m_Name; } }
        public string CapsKey { get { return m_CapsKey; } }
        public string MemoryCapsKey { get { return m_MemoryCapsKey; } }
        /// <summary>
        /// Both delegates can be replaced after construction. The constructor installs
        /// DefaultFilter and DefaultCapabilitiesResolver, so a new platform accepts controller and
        /// terminal items without extra setup.
        /// </summary>
        public Func<Item, bool> TargetFilter { get; set; }
        public Func<Item, ControllerHwCapabilities> CapabilitiesResolver { get; set; }

        /// <summary>
        /// The constructor sets this to false; nothing in this class reads it.
        /// </summary>
        public bool IsCommissioningPlatform { get; set; }

        public DeployPlatform(string key, string name, string capsKey, string memoryCapsKey)
        {
            m_Key = key;
            m_Name = name;
            m_CapsKey = capsKey;
            m_MemoryCapsKey = memoryCapsKey;
            IsCommissioningPlatform = false;
            TargetFilter = DefaultFilter;
            CapabilitiesResolver = DefaultCapabilitiesResolver;
        }

        /// <summary>
        /// Accepts an item only if it is a controller or a terminal. A null item is rejected before
        /// IsAnyItemOf is called.
        /// </summary>
        private static bool DefaultFilter(Item item)
        {
            if (item == null)
            {
                return false;
            }

            return item.IsAnyItemOf("controller", "terminal");
        }

        /// <summary>
        /// Tries the controller hardware capabilities first and returns them if the manager
        /// recognises them as a deploy-platform device; otherwise it tries the terminal
        /// capabilities the same way. Returns null for a null item or when neither qualifies. An
        /// item whose capabilities pass both checks therefore resolves to the controller's.
        /// </summary>
        private static ControllerHwCapabilities DefaultCapabilitiesResolver(Item item)
        {
            if (item == null)
            {
                return null;
            }
            var controllerCapabilities = ControllerProperties.HwCapabilities.Get(item);
            if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(controllerCapabilities))
            {
                return controllerCapabilities;
            }
        
            var terminalCapabilities = TerminalProperties.HwCapabilities.Get(item);
            if (DeployPlatformsManager.Current.IsDeployPlatformsDevice(terminalCapabilities))
            {
                return terminalCapabilities;
            }

            return null;
        }
    }

    /// <summary>
    /// Stands in for a key with no known platform: the localized name is fixed and both capability
    /// keys are empty strings.
    /// </summary>
    public class UnknownPlatform : DeployPlatform
    {
        public UnknownPlatform(string key)
            : base(key, GT._("Unknown Platform"), String.Empty, String.Empty)
        {
        }
    }

    [DebuggerDisplay("{Platform.Name} ({Dependencies.Length} dependencies, {Exporter}, {Validator})")]
    public class DeployPlatformRegistration
    {
        public readonly DeployPlatform Platform;
        public readonly DeployPlatform[] Dependencies;
        public readonly IDeployPlatformExporter Exporter;
        public readonly IDeployPlatformValidator Validator;

        /// <summary>
        /// A shared zero-length array, so callers can return no registrations without allocating.
        /// </summary>
        internal static readonly DeployPlatformRegistration[] Empty = new DeployPlatformRegistration[0];

        public DeployPlatformRegistration(DeployPlatform platform, DeployPlatform[] dependencies, IDeployPlatformExporter exporter, IDeployPlatformValidator validator)
        {
            Platform = platform;
            Dependencies = dependencies;
            Exporter = exporter;
            Validator = validator;
        }
    }

    public static class DeployPlatforms
    {
        public const string ProgramPlatformKey = "program";
        /// <summary>
        /// CapsKey and MemoryCapsKey both point at the same program memory capability key.
        /// </summary>
        [Export(typeof(DeployPlatform))]
        public static readonly DeployPlatform ProgramPlatform = new DeployPlatform(ProgramPlatformKey, GT._("Program"), "capabilities.memory.program", "capabilities.memory.program");
    }

    /// <summary>
    /// AllowMultiple lets one field or property carry several editor registrations.
    /// MetadataAttribute exposes EditorType as metadata on the DeployPlatform export made under the
    /// fixed contract name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class DeployPlatformEditorRegistrationAttribute : ExportAttribute
    {
        internal const string DeployPlatformEditorRegistrationContract = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformEditorRegistrationDefaultContract";
        public Type EditorType { get; private set; }

        public DeployPlatformEditorRegistrationAttribute(Type editorType)
            : base(DeployPlatformEditorRegistrationContract, typeof(DeployPlatform))
        {
            EditorType = editorType;
        }

    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class DeployPlatformSubPlatformRegistrationAttribute : ExportAttribute
    {
        internal const string DeployPlatformSubPlatformRegistrationContract = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.DeployPlatformSubPlatformRegistrationDefaultContract";
        public string PlatformKey { get; private set; }
        public string PartKey { get; private set; }

        /// <summary>
        /// mainPlatformKey is stored as PlatformKey and capsKeyOffset as PartKey. Both become
        /// export metadata under the sub-platform contract.
        /// </summary>
        public DeployPlatformSubPlatformRegistrationAttribute(string mainPlatformKey, string capsKeyOffset)
            : base(DeployPlatformSubPlatformRegistrationContract, typeof(DeployPlatform))
        {
            PlatformKey = mainPlatformKey;
            PartKey = capsKeyOffset;
        }
    }
}
