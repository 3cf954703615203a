namespace RALROVO.Core.Collections
{
    /// <summary>An observable dictionary keyed by name.</summary>
    public class ObservableDictionary<Tvalue> : ObservableDictionary<string, Tvalue>
    {
    }
}
