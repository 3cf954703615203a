/*
 * Keeps a list of variable models in the current command context's workspace, stored under a fixed
 * key and created empty the first time it is asked for. It also exposes two rendezvous objects
 * from RC.Get, named for the list being assembled and for the list being processed.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.ApplicationModel.Infrastructure.RC;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class MakeInitialValueCommandContract
    {
        private const string WorkspaceKey = "MakeInitialValueCommandContract.Targets";

        public static void AddToVariableList(VariableModel vm)
        { 
        
            // Each call reads the list from the workspace again. Contains uses the list's equality
            // check, so adding the same model twice leaves a single entry.
            if ( !GetVariableList().Contains(vm) )
            {
                GetVariableList().Add(vm);
            }

        }


        public static List<VariableModel> GetVariableList()
        {
            return (List<VariableModel>)CommandContext
                .Current
                .Workspace
                .GetCreate
                (
                    WorkspaceKey, () => new List<VariableModel>()
                );
        }

        public static readonly Rendezvous VariableListAssembled = RC.Get(nameof(VariableListAssembled));

        public static readonly Rendezvous VariableListProcessed = RC.Get(nameof(VariableListProcessed));
    }
}
