using RALROVO.ApplicationModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// A generic serializable portion of a full set of properties
    /// </summary>
    public class ContextualPart
    {
    }
}
