using System.Collections.Generic;

namespace RALROVO.ApplicationModel
{
    /// <summary>
    /// Provides static list of contexts which apply to view model
    /// </summary>
    public interface IGuiContextProvider
    {
        IEnumerable<object> Contexts { get; }
    }
}
