namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Marks the definition of a TPG (time program) text gadget, which the HT101 memory validator
    /// counts apart from the other gadgets.
    /// </summary>
    public interface IHmiTextTpgGadgetDefinition
    {
    }
}
