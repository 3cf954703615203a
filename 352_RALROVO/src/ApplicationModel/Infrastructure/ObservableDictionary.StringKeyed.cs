namespace RALROVO.Core.Collections
{
    /// <summary>An observable dictionary keyed by name (menu part metadata); beside the menu parts, as
    /// the two-argument dictionary it extends is built with the application model, not in the library.</summary>
    public class ObservableDictionary<Tvalue> : ObservableDictionary<string, Tvalue>
    {
    }
}
