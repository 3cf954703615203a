using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Text.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    //-----------------------------------------------------------------------------
    /// <summary>
    /// Declarations of graphical terminal templates validators
    /// </summary>
    public static class ValidatorDeclarationsHmiGraphicEditorText
    {
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Default Terminal Display graphical template platform validator!
        /// </summary>
        [DeployPlatformValidator("display", "terminaldisplay_withtext")]
        public static TerminalDisplayTemplateWithTextValidator TermninalValidator = new TerminalDisplayTemplateWithTextValidator();

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Terminal Display graphical HT200 template platform validator
        /// </summary>
        /// <remarks>
        /// <para>It just declares a new validator for HT200-based graphical platforms</para>
        /// </remarks>
        [DeployPlatformValidator("display", "terminaldisplay_ht200")]
        public static TerminalDisplayTemplateWithTextValidatorHT200 HT200Validator = new TerminalDisplayTemplateWithTextValidatorHT200();

        //-----------------------------------------------------------------------------
        /// <summary>
        /// Declaration only for external targets
        /// </summary>
        [DeployPlatformValidator("display", "terminaldisplay_external")]
        public static TerminalDisplayTemplateWithTextValidatorExternal ExternalValidator = 
            new TerminalDisplayTemplateWithTextValidatorExternal();

    }
}
