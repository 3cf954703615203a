/*
 * Extends ResourcePlatform with an optional migration step that ProceedWithBootstrapper runs
 * before a runtime upload. When the controller's revision is below the migration revision, it
 * sends an embedded migration image to "/sys/rt" and waits for the controller to update. It then
 * checks that the requested upload is newer than the migration revision.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel
{
  using System;
  using System.Reflection;

  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Infrastructure.Document;

  using RALROVO.Drivers.SscpClient;
  using RALROVO.Drivers.SscpParser;

  using RALROVO.SharkPLC.IDE.Definitions.Tasks;
  using System.IO;

  public class FreertosPlatform : ResourcePlatform
  {
    /// <summary>
    /// Created once per instance, so the same stream serves every call; the Seek below resets it to
    /// the start.
    /// </summary>
    Lazy<Stream> m_BootstrapImageFile;

    PlcBasicInfoVersion m_MigrationVersion;

    /// <summary>
    /// Leaves both fields null. The null-version check in ProceedWithBootstrapper then returns
    /// NoError before m_BootstrapImageFile is touched.
    /// </summary>
    public FreertosPlatform(
      PlatformId platformId, int deviceNumericId, string configurationTypeId, 
      string resourceRuntimeName, string resourceHwCapsName, string resourceVersionName, Assembly sourceAssembly)
        : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, resourceHwCapsName, resourceVersionName, sourceAssembly)
    { }

    public FreertosPlatform(PlatformId platformId, int deviceNumericId, string configurationTypeId,
      string resourceRuntimeName, string resourceHwCapsName, string resourceVersionName, Assembly sourceAssembly,
      string migrationRuntimeResourcesPath, PlcBasicInfoVersion migrationVersion) 
      : base(platformId, deviceNumericId, configurationTypeId, resourceRuntimeName, resourceHwCapsName, resourceVersionName, sourceAssembly)
    {
      m_MigrationVersion = migrationVersion;
      // The resource name is the prefix plus the path, e.g.
      // "RALROVO.SharkPLC.IDE.Resources.RTMigration._2.uPlcMark120.bin". GetManifestResourceStream
      // returns null if no such resource exists, and that case is handled in
      // ProceedWithBootstrapper.
      m_BootstrapImageFile = new Lazy<Stream>(
        () =>
        sourceAssembly.GetManifestResourceStream(
          "RALROVO.SharkPLC.IDE.Resources." + migrationRuntimeResourcesPath));
    }

    public override ErrorCodes ProceedWithBootstrapper(
      SharkClient<byte> client, byte slaveAddress, Item controller, PlcBasicInfoVersion actualVersion, PlcBasicInfoVersion uploadedVersion)
    {
      ErrorCodes sendResult = ErrorCodes.NoError;

      if (m_MigrationVersion == null)
        return sendResult;
      else
      {
        // Worked example with threshold 79715: actual 80000 and uploaded 79000 gives
        // aRtBootLoadInterruptedOrFailed, while actual 80000 and uploaded 81000 gives NoError.
        if (actualVersion.Revision >= m_MigrationVersion.Revision)
        {
          if (uploadedVersion.Revision < actualVersion.Revision)
            sendResult = ErrorCodes.aRtBootLoadInterruptedOrFailed;
          return sendResult;
        }
        else
        {
          Stream bootstrapImageMigration = m_BootstrapImageFile.Value;
          // A missing resource skips migration and reports NoError.
          if (bootstrapImageMigration != null)
            bootstrapImageMigration.Seek(0, SeekOrigin.Begin);
          else
            return sendResult;

          try
          {
            // A false result from SendData maps to Unknown, and an SscpErrorException passes its
            // own error code through. The image is sent with its full length and the current UTC
            // time.
            sendResult = client.SendData(slaveAddress, bootstrapImageMigration, "/sys/rt", (uint)bootstrapImageMigration.Length, DateTime.UtcNow, CommandContext.CurrentToken)
              ? ErrorCodes.NoError : ErrorCodes.Unknown;
          }
          catch (SscpErrorException e)
          {
            sendResult = e.ErrorCode;
          }

          if (sendResult == ErrorCodes.NoError)
          {
            // Waits up to 4 minutes for the controller to report the migration version. Example:
            // actual 70000, uploaded 79715 gives aRtBootLoadInterruptedOrFailed after a successful
            // wait, while uploaded 80000 gives NoError.
            sendResult = UploadRtTask.WaitForUpdate(TaskInstance.Current, sendResult, controller, CommandContext.CurrentToken, m_MigrationVersion, new TimeSpan?(TimeSpan.FromMinutes(4)));
            if (sendResult == ErrorCodes.NoError && uploadedVersion.Revision <= m_MigrationVersion.Revision)
              return ErrorCodes.aRtBootLoadInterruptedOrFailed;
          }
          return sendResult;
        }
      }
    }
  }
}
