/*
 * Registers the Fentevo controller platforms as composition exports: every field is a public
 * static IControllerPlatform marked with a MEF Export attribute, so any container that imports
 * IControllerPlatform gathers all of them. Each is built from PlatformId.FentevoPlatform, a
 * numeric identifier, one of the two runtime parameter type keys from
 * FentevoIfgControllerConfigurationProperties, a .bin resource name, further name strings and the
 * executing assembly. The type key decides which configuration property overrides a platform
 * receives: the IGW100, IGW101, IGW300 and IGW301 entries use the ifg2eth key and all others use
 * the ifg key. The parameter tasks compare a resolved platform against m_Ifg001 with Equals.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  /// <summary>
  /// Each transitional entry reuses the numeric identifier of a plain entry but carries the other
  /// firmware line's binary, and its last constructor argument matches that plain entry's name
  /// string. For example, 260 pairs m_Iei001_V310_mtu (iei001_mtu.bin, name "iei001_mtu") with
  /// m_Iei001_mtu_V310_2 (iei001_mtu_V4xx.bin, last argument "iei001_mtu"). Identifier 265 pairs
  /// the V4 entry with iei001_mtu.bin, and 294 and 295 do the same for the IGW330 files. Apart from
  /// these four pairs, every identifier appears only once. Several entries share their third name
  /// string, such as "id4xx" for ID430 and ID480, or "ifg001" for five entries.
  /// </summary>
  internal static class Fentevo1Platforms
  {
    #region -- IFG platforms --
    /// <summary>
    /// Fentevo IFG Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Ifg001 = new ResourcePlatform(PlatformId.FentevoPlatform, 256, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"ifg001.bin", "ifg001", "ifg001", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo ID430 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_ID430 = new ResourcePlatform(PlatformId.FentevoPlatform, 257, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_id430.bin", "id430", "id4xx", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo ID480 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_ID480 = new ResourcePlatform(PlatformId.FentevoPlatform, 258, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_id480.bin", "id480", "id4xx", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo ING Legacy Device.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Ing001_V41 = new ResourcePlatform(PlatformId.FentevoPlatform, 259, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"ing001.bin", "ing001", "ifg001", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo IEI Legacy Device V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_V310_mtu = new ResourcePlatform(PlatformId.FentevoPlatform, 260, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_mtu.bin", "iei001_mtu", "iei001_mtu", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo IEI transition from V3.xx to V4.x.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_mtu_V310_2 = new TransitionalResourcePlatform(PlatformId.FentevoPlatform, 260, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_mtu_V4xx.bin", @"iei001_mtu_V4xx", Assembly.GetExecutingAssembly(),
                                                                                       @"iei001 V3.xx -> iei001 V4.x", @"iei001_mtu");

    /// <summary>
    /// Fentevo IEI Legacy Device V4.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_mtu_V41 = new ResourcePlatform(PlatformId.FentevoPlatform, 265, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_mtu_V4xx.bin", "iei001_mtu_V4xx", "iei001_mtu_V4xx", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo IEI transition from V4.xx to V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_mtu_V41_2 = new TransitionalResourcePlatform(PlatformId.FentevoPlatform, 265, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_mtu.bin", @"iei001_mtu", Assembly.GetExecutingAssembly(),
                                                                                       @"iei001 V4.xx -> iei001 V3.xx", @"iei001_mtu_V4xx");

    /// <summary>
    /// Fentevo IEI IFG aggregate V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_ifg = new ResourcePlatform(PlatformId.FentevoPlatform, 261, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_ifg.bin", "iei001_ifg", "ifg001", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo IEI ING aggregate V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Iei001_ing = new ResourcePlatform(PlatformId.FentevoPlatform, 262, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"iei001_ing.bin", "iei001_ing", "ifg001", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo IFG ING aggregate V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_Ifg001_ing = new ResourcePlatform(PlatformId.FentevoPlatform, 263, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"ifg001_ing.bin", "ifg001_ing", "ifg001", Assembly.GetExecutingAssembly());


    /// <summary>
    /// Fentevo IEI IFG RD1ATSRABAA V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_rd1atsrabaa = new ResourcePlatform(PlatformId.FentevoPlatform, 264, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_rd1atsrabaa.bin", "rd1atsrabaa", "rd1atsrabaa", Assembly.GetExecutingAssembly());
    #endregion

    #region -- IGW100 platform --
    /// <summary>
    /// Fentevo IGW100 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw100 = new ResourcePlatform(PlatformId.FentevoPlatform, 288, FentevoIfgControllerConfigurationProperties.FentevoIfg2ethRuntimeParametersTypeKey, @"plc_igw100.bin", "igw100", "igwxxx", Assembly.GetExecutingAssembly());
    #endregion

    #region -- IGW101 platform --
    /// <summary>
    /// Fentevo IGW101 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw101 = new ResourcePlatform(PlatformId.FentevoPlatform, 289, FentevoIfgControllerConfigurationProperties.FentevoIfg2ethRuntimeParametersTypeKey, @"plc_igw101.bin", "igw101", "igwxx1", Assembly.GetExecutingAssembly());
    #endregion

    #region -- IGW300 platform --
    /// <summary>
    /// Fentevo igw300 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw300 = new ResourcePlatform(PlatformId.FentevoPlatform, 290, FentevoIfgControllerConfigurationProperties.FentevoIfg2ethRuntimeParametersTypeKey, @"plc_igw300.bin", "igw300", "igwxxx", Assembly.GetExecutingAssembly());
    #endregion

    #region -- IGW301 platform --
    /// <summary>
    /// Fentevo igw301 Legacy Device
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw301 = new ResourcePlatform(PlatformId.FentevoPlatform, 291, FentevoIfgControllerConfigurationProperties.FentevoIfg2ethRuntimeParametersTypeKey, @"plc_igw301.bin", "igw301", "igwxx1", Assembly.GetExecutingAssembly());
    #endregion

    #region -- IGW330 platforms with transitional platforms --
    /// <summary>
    /// Fentevo igw330 Legacy Device firmware V3.xx
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw330_mtu_V310 = new ResourcePlatform(PlatformId.FentevoPlatform, 294, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_igw330_mtu.bin", "igw330_mtu", "igw330", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo igw330 transition from V3.xx to V4.x.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw330_mtu_V310_2 = new TransitionalResourcePlatform(PlatformId.FentevoPlatform, 294, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_igw330_mtu_V4xx.bin", @"igw330_V4xx", Assembly.GetExecutingAssembly(),
                                                                                       @"IGW330 V3.xx -> IGW330 V4.x", @"igw330_mtu");

    /// <summary>
    /// Fentevo igw330 Legacy Device firmware V4.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw330_mtu_V41 = new ResourcePlatform(PlatformId.FentevoPlatform, 295, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_igw330_mtu_V4xx.bin", "igw330_mtu_V4xx", "igw330_V4xx", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Fentevo igw330 transition from V4.x to V3.xx.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static IControllerPlatform m_igw330_mtu_V41_2 = new TransitionalResourcePlatform(PlatformId.FentevoPlatform, 295, FentevoIfgControllerConfigurationProperties.FentevoIfgRuntimeParametersTypeKey, @"plc_igw330_mtu.bin", @"igw330", Assembly.GetExecutingAssembly(),
                                                                                       @"IGW330 V4.x -> IGW330 V3.xx", @"igw330_mtu_V4xx");
    #endregion
  } // class Fentevo1Platforms
} // namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
