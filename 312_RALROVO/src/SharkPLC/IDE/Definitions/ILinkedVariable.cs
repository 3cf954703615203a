using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Contract for a panel variable bound through a link; Name is absolute, while OffsetData may
    /// be assigned later.
    /// </summary>
    public interface ILinkedVariable
    {
        /// <summary>Absolute path of the linked variable.</summary>
        string Name { get; }

        /// <summary>
        /// Property on the owning item that holds this link.
        /// </summary>
        PropertyDefinitionBase Property { get; }

        /// <summary>
        /// True when the panel writes to the variable rather than only reading it.
        /// </summary>
        bool IsWrite { get; }

        HmiLinkBase HmiLinkBase { get; }

        /// <summary> Absolute location in memory image. </summary>
        HmiOffsetData OffsetData { get; set; }
    }
}
