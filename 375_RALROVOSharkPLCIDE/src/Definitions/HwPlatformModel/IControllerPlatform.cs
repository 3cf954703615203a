/*
 * Declares what a controller hardware platform offers and how a prototype reacts to one. A
 * platform describes itself by name, revision, ids, capabilities and visibility, and decides from
 * PlcBasicInfo whether a detected controller belongs to it. It also supplies a runtime image
 * stream and can carry on a bootstrapper through a SharkClient at a given slave address. A
 * prototype is first matched against a platform and then acts on the detected controller's info
 * and its solution item.
 */
using System.IO;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
    /// <summary>
    /// These are plain values 0 to 3 with no Flags attribute, so hiding from both the list and
    /// detection is its own member rather than an OR of the other two.
    /// </summary>
    public enum PlatformVisibility
    {
        NoRestriction,
        HideFromList,
        HideFromDetection,
        HideFromListAndDetection,
    }

    public enum RtVersionValidationResult
    {
        Ok,
        TooOld,
        Obsolete,
        Unsupported,
        FirmwareTooOld,
        FirmwareObsolete
    }

    public enum RtVersionMapComparison
    {
        InvalidLower,
        InvalidEqual,
        ObsoleteLower,
        ObsoleteEqual,
        MinimalSupported
    }

    public interface IControllerPlatform
    {
        string Name { get; }
        string NameWithoutRevision { get; }
        string Revision { get; }
        string ModuleName { get; }
        PlatformId PlatformId { get; }
        int DeviceNumericId { get; }
        bool Valid { get; }
        LibraryElementStatus Status { get; }
        PlatformVisibility Visibility { get; }
        string UniqueDeviceKey { get; }
        string ConfigurationTypeId { get; }
        ControllerHwCapabilities HwCapabilities { get; }
        ControllerHwCapabilities TerminalCapabilities { get; }
        Stream DefaultRuntimeImageFile { get; }
        RtVersionDescription DefaultRuntimeVersion { get; }

        /// <summary>
        /// Follows the try pattern: it returns true when a runtime stream, and the version that
        /// stream carries, were produced for the given controller info.
        /// </summary>
        bool TryGetRuntimeStream(PlcBasicInfo info, out Stream rtFile, out PlcBasicInfoVersion uploadedVersion);
        bool Match(PlcBasicInfo realController);
        ErrorCodes ProceedWithBootstrapper(SharkClient<byte> client, byte slaveAddress, Item controller, PlcBasicInfoVersion actualVersion, PlcBasicInfoVersion uploadedVersion);

        string TranslateFwVersion(PlcBasicInfo basicInfo);

        /// <summary>The name prefix of a new network interface of the type (the network tree's add command).</summary>
        string GetNetworkInterfaceName(Item controller, string nicType);

        /// <summary>The default interface an old solution gets (the network solution fix), or null.</summary>
        NetworkInterfaceParameters GetDefaultInterfaceLegacy(AdvancedNetworkParameters advancedNetwork);
    }

    public interface IControllerPrototype
    {
        bool Match(IControllerPlatform platform);
        void PerformAction(PlcBasicInfo controllerInfo, Item controller);
    }
}
