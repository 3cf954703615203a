namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>A document of the application (found in the lookup under "IDocument").</summary>
    public interface IDocument
    {
    }
}
