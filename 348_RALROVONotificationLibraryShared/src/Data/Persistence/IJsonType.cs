namespace RALROVO.NotificationLibrary.Shared.Data.Persistence
{
    /// <summary>
    /// Marks the classes that are written to and read from JSON by their short type name:
    /// JsonTypeBinder collects every class implementing it from the dlls beside the library.
    /// </summary>
    public interface IJsonType
    {
    }
}
