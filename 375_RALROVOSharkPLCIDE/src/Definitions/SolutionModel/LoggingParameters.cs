/*
 * Defines a parameters type with one boolean property, RuntimePart.Logging.Enable, which switches
 * console logging. It defaults to false, is checked by a predicate that always returns true, and
 * is visible, editable and persistable. It is registered by type rather than by a key string.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class LoggingParameters : Parameters
    {
#pragma warning disable 169
        /*Enable/Disable console logging*/
        [ItemDefinition, Definition(typeof(LoggingParameters))]
        public static readonly PropertyDefinitionBase<bool> EnableConsoleProperty =
            PropertyDefinitions.DefineSimple<bool>("RuntimePart.Logging.Enable", false, x => true, PropertyFlags.Visible | PropertyFlags.Public | PropertyFlags.Editable | PropertyFlags.Persistable);
        

#pragma warning restore 169
    }
}
