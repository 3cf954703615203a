namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// SPECIAL GADGET INTERFACE - DO NOT CALL INTERFACE IMETHODS MANUALLY
    /// 
    /// Provides information about a gadgets spacing behavior.
    /// 
    /// 
    /// Must be implemented explicitly.
    /// </summary>
    public interface IAutomatedSpacesGadget
    {
        #region properties

        /// <summary>
        /// True, if the gadget supports automatic text padding.
        /// </summary>
        bool AutomatedSpaces { get; }

        #endregion
    }
}
