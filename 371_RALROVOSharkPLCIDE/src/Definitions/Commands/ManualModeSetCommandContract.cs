/*
 * Collects VariableModel targets for the manual-mode-set command in the current command context's
 * workspace. All calls within one workspace share one list, stored under a fixed key.
 */
using System.Collections.Generic;

using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
  public static class ManualModeSetCommandContract
  {
    private const string WorkspaceKey = "ManualModeSetCommandContract.Targets";

    public static void AddToVariableList(VariableModel vm)
    {
      GetVariableList().Add(vm);
    }

    public static List<VariableModel> GetVariableList()
    {
      // GetCreate builds an empty list on first access and returns the stored instance afterwards.
      return (List<VariableModel>) CommandContext.Current.Workspace.GetCreate(WorkspaceKey, () => new List<VariableModel>());
    }

    public static readonly RC.Rendezvous VariableListAssembled = RC.Get("VariableListAssembled"); 
    public static readonly RC.Rendezvous VariableListProcessed = RC.Get("VariableListProcessed"); 
  }
}
