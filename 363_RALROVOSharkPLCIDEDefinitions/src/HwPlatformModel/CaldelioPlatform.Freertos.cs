/*
 * Declares the FreeRTOS controller platforms as static fields and exports each through a MEF
 * Export attribute. Each one passes PlatformId.Freertos, its own numeric id, the shared
 * "config.param.Freertos" configuration key, a runtime image resource name, a hardware caps name,
 * a version name and the executing assembly, which supplies the resources. Most entries are
 * FreertosPlatform instances with a migration image path and the shared m_RtMigration2_Version, so
 * FreertosPlatform.ProceedWithBootstrapper can run the migration step for them. Ids 0 to 2 are
 * FreertosPlatform instances with no migration data, and ids 15 and 17 are plain ResourcePlatform
 * instances.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  using System.ComponentModel.Composition;
  using System.Reflection;

  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.Drivers.SscpParser;

  /// <summary>
  /// It contains platform definitions that know some content outside the resource.
  /// Uplc platform contains migration support
  /// </summary>
  public static partial class CaldelioPlatform
  {
    /// <summary>
    /// Runtime image name that the Linux partial uses for its Linux ids 1 to 9. It is a const, so
    /// it is inlined at compile time and does not depend on the order in which static fields are
    /// initialized across the partial files.
    /// </summary>
    const string PpcRtImageFilename = "sharkrt.sh";
    /// <summary>
    /// Runtime image name that the Linux partial uses for its Linux ids 18 to 24; it is a const
    /// like the one above.
    /// </summary>
    const string ImxRtImageFilename = "sharkrt.imx.sh";

    /// <summary>
    /// Migration threshold passed to most FreeRTOS platforms below. ProceedWithBootstrapper reads
    /// only its Revision, 79715. Static initializers in one file run in textual order, so this
    /// field must stay above its users. If it moved below them, they would receive null and their
    /// migration step would silently return NoError.
    /// </summary>
    static readonly PlcBasicInfoVersion m_RtMigration2_Version = new PlcBasicInfoVersion(2, 0, 15, 3, 79715);
			
    /// <summary>
    /// Id 0 uses the constructor without migration arguments. Its m_MigrationVersion stays null, so
    /// the bootstrapper step does nothing for this platform.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlc100_Platform = new FreertosPlatform(PlatformId.Freertos, 0, "config.param.Freertos", "uPLC100.bin",
      "uplc_100", "freertos", Assembly.GetExecutingAssembly());

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcM007_Platform = new FreertosPlatform(PlatformId.Freertos, 1, "config.param.Freertos", "M007.bin",
      "uplc_m007", "m007", Assembly.GetExecutingAssembly());

    /// <summary>
    /// Passes an empty hardware caps name, unlike the other FreeRTOS entries.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcHT_Platform = new FreertosPlatform(PlatformId.Freertos, 2, "config.param.Freertos", "uPLCHT.bin",
      "", "ht1", Assembly.GetExecutingAssembly());

    /// <summary>
    /// The migration path gets the "RALROVO.SharkPLC.IDE.Resources." prefix inside FreertosPlatform
    /// to form the manifest resource name. This entry uses the same runtime and migration images as
    /// uPlc150_485s_Platform (id 7) but a different hardware caps name.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlc150_Platform = new FreertosPlatform(PlatformId.Freertos, 3, "config.param.Freertos", "uPlcMark150_485s.bin",
      "uplc_mark150s", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark150_485s.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcImio100_Platform = new FreertosPlatform(PlatformId.Freertos, 4, "config.param.Freertos", "uPlcIMIO100.bin",
      "uplc_imio100", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcIMIO100.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark120_Platform = new FreertosPlatform(PlatformId.Freertos, 5, "config.param.Freertos", "uPlcMark120.bin",
      "uplc_mark120", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark120.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark125_Platform = new FreertosPlatform(PlatformId.Freertos, 6, "config.param.Freertos", "uPlcMark125.bin",
      "uplc_mark125", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark125.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlc150_485s_Platform = new FreertosPlatform(PlatformId.Freertos, 7, "config.param.Freertos", "uPlcMark150_485s.bin",
      "uplc_mark150_485s", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark150_485s.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark150_Platform = new FreertosPlatform(PlatformId.Freertos, 8, "config.param.Freertos", "uPlcMark150.bin",
      "uplc_mark150", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark150.bin", m_RtMigration2_Version);
    
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark150_485_Platform = new FreertosPlatform(PlatformId.Freertos, 9, "config.param.Freertos", "uPlcMark150_485.bin",
      "uplc_mark150_485", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark150_485.bin", m_RtMigration2_Version);
    
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark100_Platform = new FreertosPlatform(PlatformId.Freertos, 10, "config.param.Freertos", "uPlcMark100.bin",
      "uplc_mark100", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark100.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcImio105_Platform = new FreertosPlatform(PlatformId.Freertos, 11, "config.param.Freertos", "uPlcIMIO105.bin",
      "uplc_imio105", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcIMIO105.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcIcio200_Platform = new FreertosPlatform(PlatformId.Freertos, 12, "config.param.Freertos", "uPlcICIO200.bin",
      "uplc_icio200", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcICIO200.bin", m_RtMigration2_Version);

    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcIcio205_Platform = new FreertosPlatform(PlatformId.Freertos, 13, "config.param.Freertos", "uPlcICIO205.bin",
      "uplc_icio205", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcICIO205.bin", m_RtMigration2_Version);

    /// <summary>
    /// A ResourcePlatform rather than a FreertosPlatform, so it has no migration data, although it
    /// is still tagged PlatformId.Freertos.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcImio110_Platform = new ResourcePlatform(PlatformId.Freertos, 15, "config.param.Freertos", "uPlcIMIO110.bin",
       "uplc_imio110", "freertos", Assembly.GetExecutingAssembly());
				
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark100v2_Platform = new FreertosPlatform(PlatformId.Freertos, 16, "config.param.Freertos", "uPlcMark100v2.bin",
      "uplc_mark100v2", "freertos", Assembly.GetExecutingAssembly(),
      "RTMigration._2.uPlcMark100v2.bin", m_RtMigration2_Version);

    /// <summary>
    /// A plain ResourcePlatform like id 15, with no migration step.
    /// </summary>
    [Export(typeof(IControllerPlatform))]
    public static readonly IControllerPlatform uPlcMark130_Platform = new ResourcePlatform(PlatformId.Freertos, 17, "config.param.Freertos", "uPlcMark130.bin",
      "uplc_mark130", "freertos", Assembly.GetExecutingAssembly());
		}
}
