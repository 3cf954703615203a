/*
 * Pairs an item acting as controller with a variable flags model; both are set at construction and
 * can be replaced through public setters.
 */
using System;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class VariableViewFlagsModel
    {
        public Item Controller { get; set; }
        public VariableFlagsModel Flags { get; set; }

        public VariableViewFlagsModel(Item controller, VariableFlagsModel flags)
        {
            Controller = controller;
            Flags = flags;
        }
    }
}
