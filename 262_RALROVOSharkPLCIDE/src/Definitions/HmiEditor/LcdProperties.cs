using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{

    /// <summary>
    /// Persisted document property naming the target controller for an HMI LCD, attached to several
    /// library metadata item kinds.
    /// </summary>
    public static class LcdProperties
    {
        #region Document Property Definitions
        /* Define properties for attaching them to items */
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<string> HmiLcdTargetController = PropertyDefinitions.DefineSimple<string>(
            "HmiEditor.HmiLcdTargetController", null, null ,
            // saved; the deferred search it also asked for is no flag of the property model
            PropertyFlags.SavedProperty);
        #endregion Document Property Definitions
    }




}
