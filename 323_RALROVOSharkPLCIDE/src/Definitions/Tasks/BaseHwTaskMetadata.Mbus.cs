/*
 * Attaches translated result messages for M-Bus tasks to the TaskBundle type, through a single
 * MetadataDefinition stored under the ResultStringGenerator metadata property. Each entry pairs a
 * task identifier string with one outcome (Cancelled, Failed or Success) and a GT._ text, covering
 * the SetPrimaryAddress, ProcessMeter, ExploreMeter and SearchForMeters tasks with three entries
 * each.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The class has one private static readonly field and nothing in it reads that field by name;
    /// the composition attributes on the field are what expose the definition. A task that should
    /// get its own result text needs an entry whose identifier string matches its task name
    /// character for character, and one entry for each outcome it can report.
    /// </summary>
    static class BaseHwTaskMetadata
    {
        ///<summary> Mbus task metadata definitions</summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition, RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new Type[] { typeof(Type) })]
        static readonly MetadataDefinition ControlController = MetadataDefinition.Create
        (
            typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator,
            new TaskResultTranslations
            {
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SetPrimaryAddress", TaskOperationResult.Cancelled, GT._("Set meter primary address cancelled (cancelled by user)") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SetPrimaryAddress", TaskOperationResult.Failed, GT._("Set meter primary address failed") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SetPrimaryAddress", TaskOperationResult.Success, GT._("Set meter primary address was successfull") },

                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ProcessMeter", TaskOperationResult.Cancelled, GT._("Process meter cancelled (cancelled by user)") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ProcessMeter", TaskOperationResult.Failed, GT._("Process meter failed") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ProcessMeter", TaskOperationResult.Success, GT._("Process meter succeeded") },

                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ExploreMeter", TaskOperationResult.Cancelled, GT._("Process meter cancelled (cancelled by user)") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ExploreMeter", TaskOperationResult.Failed, GT._("Process meter failed") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.ExploreMeter", TaskOperationResult.Success, GT._("Process meter succeeded") },

                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SearchForMeters", TaskOperationResult.Cancelled, GT._("Search for meters cancelled (cancelled by user)") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SearchForMeters", TaskOperationResult.Failed, GT._("Search for meters failed") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Mbus.SearchForMeters", TaskOperationResult.Success, GT._("Search for meters succeeded") }
            }
        );
    }
}
