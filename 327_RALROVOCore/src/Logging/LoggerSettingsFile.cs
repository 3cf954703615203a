using RALROVO.Core.Networking;
using RALROVO.Core.Ntp.Configuration;
using System.ServiceModel.Description;
using System.Text.Json.Serialization;

namespace RALROVO.Core.Logging;

public enum LoggerSettingsOutputFormat {
  /// <summary>
  /// Only text message to log
  /// </summary>
  Text = 0,

  /// <summary>
  /// JSON format (not valid for whole file, but multiple json objects separated by new line character)
  /// </summary>
  Json = 1,
}

/// <summary>
/// Lower-case member names are used as written, so text values in settings must match them exactly.
/// </summary>
public enum LogFileRotateInterval {
  none = 0,
  minute = 1,
  hour = 2,
  day = 3,
  week = 4,
  month = 5,
  year = 6,
}
