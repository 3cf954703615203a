/*
 * Registers result messages for two history tasks, downloading history and saving downloaded
 * history. Each entry in the translation table is a triple of task identifier, task outcome and
 * message text, so each task gets its own text for cancelled, failed and successful runs. Every
 * message is wrapped in the underscore function from the statically imported GT gettext helper,
 * which marks the text as translatable. The table is passed to the TaskBundle metadata together
 * with the ResultStringGenerator property.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.Core.Gettext.GT;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Holds only a private field. The class declares no methods, so the field is reached through
    /// its attributes rather than by code in this class.
    /// </summary>
    internal static class HistoryEngineTaskMetadata
    {
        /// <summary>
        /// The two attributes mark the field as a definition for the composition layer. An
        /// identifier string must match its task's name exactly, because a misspelled key would
        /// produce a separate entry that no task uses.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition HistoryEngineMeta =
            MetadataDefinition.Create(typeof(TaskBundle),
                                      new object[]
                                      {
                                          MetadataProperties.ResultStringGenerator,

                                          new TaskResultTranslations
                                          {
                                              { "RALROVO.SharkPLC.IDE.Definitions.Task.History.DownloadHistory",
                                                  TaskOperationResult.CANCELED,
                                                  @_("History download cancelled")
                                              },
                                              { "RALROVO.SharkPLC.IDE.Definitions.Task.History.DownloadHistory",
                                                  TaskOperationResult.FAIL,
                                                  @_("History download failed")
                                              },
                                              { "RALROVO.SharkPLC.IDE.Definitions.Task.History.DownloadHistory",
                                                  TaskOperationResult.SUCCESS,
                                                  @_("History downloaded successfully")
                                              },

                                              {"RALROVO.SharkPLC.IDE.Definitions.Task.History.SaveDownloadHistory",
                                                  TaskOperationResult.CANCELED,
                                                  @_("History save cancelled")
                                              },
                                             {"RALROVO.SharkPLC.IDE.Definitions.Task.History.SaveDownloadHistory",
                                                  TaskOperationResult.FAIL,
                                                  @_("History save failed")
                                              },
                                              {"RALROVO.SharkPLC.IDE.Definitions.Task.History.SaveDownloadHistory",
                                                  TaskOperationResult.SUCCESS,
                                                  @_("History saved successfully")
                                              }
                                          }
                                      });
    }

}
