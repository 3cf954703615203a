/*
 * Builds result messages for a hardware task: a metadata definition for TaskBundle, using the
 * ResultStringGenerator property, maps the DetectOneWireSensors task key and each of three
 * outcomes to a message. Each text is wrapped in GT._, so gettext can supply a translated string.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The class is internal and static, so it is visible only inside this assembly and has no
    /// instance state.
    /// </summary>
    internal static class BaseHwTaskMetadata
    {

        /// <summary>
        /// Each inner three-value brace calls the collection's Add with the task key, a
        /// TaskOperationResult and a message, which is why the key repeats once per outcome;
        /// Canceled, Failed and Successful each get their own text.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition ControlController =
            MetadataDefinition.Create(typeof(TaskBundle),
                                      MetadataProperties.ResultStringGenerator,
                                      new TaskResultTranslations
                                      {
                                          {
                                              "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectOneWireSensors",
                                              TaskOperationResult.Canceled,
                                              GT._("OneWire sensors detection cancelled (cancelled by user)")
                                          },
                                          {
                                              "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectOneWireSensors",
                                              TaskOperationResult.Failed,
                                              GT._("OneWire sensors detection failed")
                                          },
                                          {
                                              "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectOneWireSensors",
                                              TaskOperationResult.Successful,
                                              GT._("OneWire sensors detected successfully")
                                          }
                                      }
                                     );
    }
}
