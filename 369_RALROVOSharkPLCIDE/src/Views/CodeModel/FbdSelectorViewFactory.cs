/*
 * Public static entry point that builds an FbdFieldSelectorView for a graph and filter, reaching
 * its internal constructor.
 */
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
   public static class FbdSelectorViewFactory
   {
      public static FbdFieldSelectorView Create(FbdGraph graph, Func<FieldDefinition, bool> filter)
      {
         return new FbdFieldSelectorView(graph, filter);
      }
   }
}
