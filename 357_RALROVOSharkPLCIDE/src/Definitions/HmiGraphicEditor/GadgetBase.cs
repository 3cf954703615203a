using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// A gadget of a graphic HMI page or template, of the gadget type its type id names.
    /// </summary>
    public class GadgetBase : IHmiGadget
    {
        public GadgetBase(string typeId)
        {
            TypeId = typeId;
        }

        public string TypeId { get; }
    }
}
