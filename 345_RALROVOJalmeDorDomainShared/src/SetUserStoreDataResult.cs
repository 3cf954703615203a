using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
    /// <summary>
    /// Reply of IDomain.SetUserStoreData; the bridge (365) returns it empty once the data is stored and throws otherwise.
    /// </summary>
    [DataContract]
    public struct SetUserStoreDataResult
    {
    }
}
