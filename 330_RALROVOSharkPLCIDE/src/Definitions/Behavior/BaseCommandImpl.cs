/*
 * Registers a compound handler for the paste command that runs once the paste targets are
 * determined and the operation is checked. It keeps only targets that are variable probe views and
 * lets each enclosing probe collection view keep the first such view found. A view with no
 * collection ancestor, or a later different view under an already used collection, is reported
 * back as an eliminated target.
 */
#pragma warning disable 1591

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using System.Windows.Input;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
   static class BaseCommandImpl 
   {
       #region CommandImplementations

       /// <summary>
       /// Picked up through its attribute; the final predicate lets the compound command always
       /// run.
       /// </summary>
       [CommandImplementation]
       private static ICommand m_PasteCommandImplementation_VariableProbePaste = CommandFactory.CreateCompound<Tuple<IEnumerable<ICopyPaste>, IDataObject>>(BaseCommands.Paste,
           new CommandPartColl<Tuple<IEnumerable<ICopyPaste>, IDataObject>>
           {
               RC.When(
                   CopyPasteCommandContract.TargetsDetermined),
               CopyPasteCommandContract.OperationChecked,
               parameter =>
               {
                    // Non-probe targets are ignored here, so pastes meant for other views never
                    // reach the elimination list.
                    var targets = CopyPasteCommandContract.GetTargets().OfType<VariableProbeView>().ToArray();
                   if(targets.Length == 0)
                       return;

                   var toEliminate = new List<ICopyPaste>();
                   var visited = new Dictionary<VariableProbeCollectionView, VariableProbeView>();
                   for(int i = 0; i < targets.Length; i++)
                   {
                       var parent = targets[i].GetPredecessor<VariableProbeCollectionView>();
                        // The same view listed twice is not eliminated, because it equals the one
                        // already stored for its parent.
                        if(parent == null || (visited.TryGetValue(parent, out var shouldBe) && shouldBe != targets[i]))
                       {
                           toEliminate.Add(targets[i]);
                       }
                       else
                       {
                           visited[parent] = targets[i];
                       }
                   }
                   // Called even with an empty list, which leaves every target in place.
                   CopyPasteCommandContract.SetEliminatedTargets(toEliminate);
               },
           },
           x =>{return true;});
       #endregion CommandImplementations
   }
}
