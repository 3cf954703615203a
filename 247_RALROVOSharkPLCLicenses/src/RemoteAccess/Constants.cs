namespace RALROVO.SharkPLC.Licenses.RemoteAccess
{
  /// <summary>
  /// Constants mainly for the remote access.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// Relative path for the POST request.
    /// </summary>
    public const string CreateActivationRelativePath = "license/create/activation";
    /// <summary>
    /// Relative path for the POST request.
    /// Must contain a single fragment, since it
    /// will be appended to the license ID.
    /// </summary>
    public const string ActivateLicenseRelativePath = "ActivateNew";

    #region General status codes

    public const string StatusMessage_Success = "Success.";
    public const int StatusCode_Success = 0;
    public const string StatusMessage_BadCredentials = "Bad credentials.";
    public const int StatusCode_BadCredentials = 100;
    /// <summary>
    /// There is no paired message. This code covers failures reported as exceptions, whose text
    /// varies.
    /// </summary>
    public const int StatusCode_Exception = 1000;

    /// <summary>
    /// Codes from 1001 up are platform and instance validation failures. 0 means success and 100
    /// means bad credentials.
    /// </summary>
    public const string StatusMessage_InvalidPlatformData = "Platform ID or platform template are invalid.";
    public const int StatusCode_InvalidPlatformData = 1001;
    public const string StatusMessage_InvalidPlatformId = "Platform ID does not match the platform template.";
    public const int StatusCode_InvalidPlatformId = 1002;

    public const string StatusMessage_InvalidInstanceId = "Instance ID does not match the licensed ID.";
    public const int StatusCode_InvalidInstanceId = 1003;
    #endregion
  }
}
