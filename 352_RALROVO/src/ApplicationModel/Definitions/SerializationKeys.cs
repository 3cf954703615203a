namespace RALROVO.ApplicationModel.Definitions
{
    /// <summary>
    /// Some special strings you can use like namespaces used in some
    /// templates to external files residing within your application.
    /// </summary>
    /// <remarks>
    /// Refer to some template which could be used with this namespace site.
    /// It is needed for the serializer to correctly identify your extensions library element,
    /// stored in an ND asset. So don't remove or change it.
    /// </remarks>
    public static class SerializationKeys
    {
        public const string DefaultNamespace = "http://dev.vendor.example/shark-ide-2";
    }
}
