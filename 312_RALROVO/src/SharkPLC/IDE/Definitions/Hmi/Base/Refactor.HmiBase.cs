/*
 * Defines a task name constant and a method registered under it through the Task attribute. The
 * method hands the root refactor chunk to HmiLinkRefactorManager.Current so that the HMI links are
 * updated.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
   /// <summary>
   /// Interchange task constants
   /// </summary>
   public static class RefactorTaskHmiBase
   {
      #region RefactorHmiLinksTask

      /// <summary>
      /// Task definition for task for refactoring cross references
      /// after a solution has been exported and imported
      /// </summary>
      public const string RefactorHmiLinksTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorHmiLinksTask";
      /// <summary>
      /// Binds the method to the RefactorHmiLinksTask name and lists three further refactor task
      /// names, with an Ordinal of 17.
      /// </summary>
      [Task(RefactorHmiLinksTask, "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask", CodeLocation = "IDE/Definitions/Tasks/Refactor.HmiBase.cs", Ordinal = 17)]
      private static void RefactorHmiLinks(IEnumerable<Item> units, RefactorChunk rootChunk, IEnumerable<Item> moreUnits)
      {
         // Skips the update when any step of the current task instance failed or when no root
         // chunk was supplied.
         if (TaskInstance.Current.SomeFailed() || rootChunk == null)
            return;

         HmiLinkRefactorManager.Current.UpdateHmiLinks(rootChunk);
      }
      #endregion
   }
}
