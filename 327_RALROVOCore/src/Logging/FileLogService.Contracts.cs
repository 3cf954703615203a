using System;
using System.Collections.Generic;

namespace RALROVO.Core.Logging
{
  /// <summary>
  /// The numeric values are set explicitly, so they can be stored or compared as numbers.
  /// </summary>
  public enum FileLogServiceStatus
  {
    NotInitialized = 0,

    Ready = 1,

    Failed = 2,
  }

  public interface IFileLogService
  {
    FileLogServiceStatus GetStatus();
    void UpdateSettings(LoggerSettingsFile settings);
    void Write(string text);
    void Flush();
    void Dispose();
  }

  /// <summary>
  /// Interface to implements in file log provider. File provider provides make descisions bout its own data.
  /// Method pairs Is... and ... (e.g. IsLevelEnabled and BuildLogLine) could be splitted and called separately for optimalization.
  /// </summary>
  public interface ILoggerProviderInfo
  {
    bool IsLevelEnabled(int categoryId, Microsoft.Extensions.Logging.LogLevel logLevel);
    bool IsScopeEnabled(int categoryId);
    string BuildLogLine(int categoryId, Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, string message, Exception exception, IEnumerable<KeyValuePair<string, string>> properties);
  }
}
