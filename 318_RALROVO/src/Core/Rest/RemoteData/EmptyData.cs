namespace RALROVO.Core.Rest.RemoteData
{
    /// <summary>
    /// Marker of empty(no input) or void(no output) service method.
    /// </summary>
    public class EmptyData
    {
    }
}
