/*
 * Set-value action that adds a Title string to ISetValueAction.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface ITextInputSetValueAction : ISetValueAction
    {
        string Title { get; set; }
    }
}
