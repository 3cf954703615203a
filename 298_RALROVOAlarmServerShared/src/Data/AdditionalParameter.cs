using System.Runtime.Serialization;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Extra parameter a client may pass with a request for changed states or commands; the
    /// server takes the array and reads nothing from it.
    /// </summary>
    [DataContract]
    public class AdditionalParameter
    {
    }
}
