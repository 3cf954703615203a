/*
 * Shows the fields declared as locals or I/O by the nodes of an FBD graph as a selector listed by
 * name. Each field appears at most once, and the caller's filter narrows the list.
 */
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
   public class FbdFieldSelectorView : SelectorView<FieldDefinition>
   {
      internal FbdFieldSelectorView(FbdGraph graph, Func<FieldDefinition, bool> filter)
         : base(x => x.Name)
      {
         // Duplicate nodes are dropped with FbdNodeFieldComparer before projecting, so a field
         // declared by several nodes is listed once.
         ItemsSource = graph.Nodes.Where(n => n.GetDeclaresLocalOrIo())
                                  .Distinct(FbdNodeFieldComparer.Current)
                                  .Select(n => n.FieldDef)
                                  .Where(filter)
                                  .ToArray();
      }
   }
}
