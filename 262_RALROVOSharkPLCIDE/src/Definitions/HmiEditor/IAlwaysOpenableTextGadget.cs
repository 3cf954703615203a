namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Marks a text gadget that can be opened on the panel (setters, the login gadget), so a menu
    /// entry holding one counts as openable even without children (HmiTextMenuEntry.HasOpenableGadget).
    /// </summary>
    public interface IAlwaysOpenableTextGadget
    {
    }
}
