using System;

namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// The extension form of SerializationGuidAttribute.GetTypeGuid that the cluster configuration
    /// calls (<c>this.GetType().GetTypeGuid()</c>).
    /// </summary>
    public static class SerializationGuidExtensions
    {
        public static Guid GetTypeGuid(this Type type) => SerializationGuidAttribute.GetTypeGuid(type);
    }
}
