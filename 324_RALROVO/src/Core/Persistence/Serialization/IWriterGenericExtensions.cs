namespace RALROVO.Core.Persistence.Serialization
{
    /// <summary>
    /// The type-argument forms of IWriter.WriteObject/WriteRoot that callers use
    /// (e.g. <c>writer.WriteObject&lt;PermissionOwner&gt;(ns, "owner", owner)</c>) and the
    /// two-argument IReader.ReadValueAsAttribute&lt;T&gt;.
    /// </summary>
    public static class IWriterGenericExtensions
    {
        public static void WriteObject<T>(this IWriter writer, string ns, string keyName, T obj) where T : IRalrovoSerializable
            => writer.WriteObject(ns, keyName, obj);

        public static void WriteRoot<T>(this IWriter writer, string ns, string keyName, T obj) where T : IRalrovoSerializable
            => writer.WriteRoot(ns, keyName, obj);

        /// <summary>
        /// The attribute's value, or default(T) when it is missing.
        /// </summary>
        public static T ReadValueAsAttribute<T>(this IReader reader, string ns, string keyName)
            => reader.ReadValueAsAttribute(ns, keyName, default(T));
    }
}
