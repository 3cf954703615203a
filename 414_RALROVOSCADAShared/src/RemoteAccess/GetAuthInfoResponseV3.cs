using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class GetAuthInfoResponseV3 : BaseResponseDataV3
  {
    public AuthTokenInfo TokenInfo { get; set; }

    public AuthPasswordInfo PasswordInfo { get; set; }

  }

  /// <summary>
  /// Null TokenValidFor means no validity period was reported.
  /// </summary>
  public class AuthTokenInfo
  {
    public TimeSpan? TokenValidFor { get; set; }

  }

  /// <summary>
  /// Password lifetime data for the user; every nullable member may be absent.
  /// </summary>
  public class AuthPasswordInfo
  {
    /// <summary>
    /// Replacement for:
    /// AvailableUserProperty: {metadata: "validFrom":"2024-10-25T11:00:00.000Z" }
    /// </summary>
    public DateTime? ValidFrom { get; set; }

    /// <summary>
    /// Replacement for:
    /// AvailableUserProperty: { metadata: "validTo":"2024-10-28T11:00:00.000Z" }
    /// </summary>

    public DateTime? ValidTo { get; set; }

    #region Line 161
    /// <summary>
    /// Replacement for:
    /// RALROVO.Service/RALROVO.Service.Shared/Models/AvailableUserProperty.cs
    /// SecurityServices_UserManageFunction_OnUpdatePassword_MethodMoveTo
    /// </summary>
    public DateTime? LastPwdChangeAt { get; set; }

    /// <summary>
    /// Replacement for:ChangePasswordAfter 
    /// AvailableUserProperty: { metadata: "changePasswordAfter":"1_1" }
    /// </summary>
    public bool ChangePwdFirst { get; set; } = false;

    /// <summary>
    /// ChangePasswordBefore
    /// AvailableUserProperty: metadata: "changePasswordBefore":"2024-10-27T11:42:07.842Z" }
    /// </summary>
    public DateTime? ChangePwdBefore { get; set; }

    /// <summary>
    /// Lead time before expiry at which a warning is shown; null leaves it unset.
    /// </summary>
    public TimeSpan? NotifyNearingPwdExpirationIn { get; set; }

    #endregion
  }

}
