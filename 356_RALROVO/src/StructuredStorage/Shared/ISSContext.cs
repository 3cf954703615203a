namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// The context a structured-storage call runs in: an operation (ISSOperation) or a transaction
    /// (ISSTransaction). Callers only tell the two apart (GetContextInfo), so it has no members.
    /// </summary>
    public interface ISSContext
    {
    }
}
