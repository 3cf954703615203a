namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Tasks to be executed when exporting a specific gadget
    /// </summary>
    public interface IHmiTemplateExportPart
    {
        /// <summary>
        /// Processes the specific gadget.
        /// </summary>
        /// <param name="targetGadget">Gadget to be processed for</param>
        /// <param name="parent">Parent exporter, may be used to access data relevant for
        /// the entire template.</param>
        /// <returns>A serializable that is a representation of the compiled gadget.</returns>
        object ProcessGadget(IHmiGadget targetGadget, IHmiTemplateExporter parent);
    }
}
