using System.Linq;

using System.Runtime.Serialization;

namespace RALROVO.SharkPLC.Licenses.RemoteAccess
{
  /// <summary>
  /// Represents a remote access response status as it is sent from the license server.
  /// </summary>
  [DataContract]
  public struct ResponseStatus
  {
    #region Properties

    /// <summary>
    /// The serialized names "code" and "message" must match what the license server sends.
    /// </summary>
    [DataMember( Name = "code" )]
    public int Code;

    [DataMember( Name = "message" )]
    public string Message;
    #endregion
  }
}
