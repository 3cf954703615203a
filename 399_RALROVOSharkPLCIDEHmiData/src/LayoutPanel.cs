using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Layout panel that lets autolayout pipeline calculate child positions and sizes automatically.
    /// </summary>
    [SerializationGuid("931B8C7B-8CD6-4BA4-B239-D258CE003C30")]
    public class LayoutPanel: Panel
    {
        /// <summary>
        /// Default name for element.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                // This element name identifies layout panels in saved files and must stay stable.
                return "layoutPanel";
            }
        }
    }
}
