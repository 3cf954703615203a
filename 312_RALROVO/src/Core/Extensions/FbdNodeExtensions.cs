using System;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.Core.Extensions
{
   /// <summary>
   /// Hmi extensions related to FbdNodes
   /// </summary>
   public static class FbdNodeExtensions
   {
      /// <summary>
      /// Returns true if the given fbd node is a simple variable
      /// </summary>
      public static bool IsVariableFbdNode(this FbdNode node)
      {
         // A node with a call is a block invocation, not a variable, so it is rejected before its
         // field or variable reference is looked at.
         if (node.Call != null)
            return false;

         // A field definition takes precedence; the variable reference is only consulted when
         // there is none.
         if (node.FieldDef != null)
         {
            return (node.FieldDef.Type != null && (
                                             node.FieldDef.Type.Element is ElementaryType
                                             || node.FieldDef.Type.Element is EnumeratedType
                                             || node.FieldDef.Type.Element is StringType));
         }

         var varRef = node.VariableRef;
         if (varRef != null && node.GetSet != null)
         {
            // Only a variable reference with a get/set accessor counts; its type must be
            // elementary, enumerated or string, so structures and arrays give false.
            var varType = varRef.Element.GetVariableType(true);
            return varType is ElementaryType || varType is EnumeratedType || varType is StringType;
         }

         return false;
      }

      /// <summary>
      /// Returns true if the given fbd node is a variable of enumerated type
      /// </summary>
      public static bool IsEnumeratedVariableFbdNode(this FbdNode node)
      {
         // Same precedence as IsVariableFbdNode: call first, then field definition, then variable
         // reference.
         if (node.Call != null)
            return false;

         if (node.FieldDef != null)
         {
            return (node.FieldDef.Type != null && node.FieldDef.Type.Element is EnumeratedType);
         }

         var varRef = node.VariableRef;
         if (varRef != null && node.GetSet != null)
         {
            return (varRef.Element.GetVariableType(true) is EnumeratedType);
         }

         return false;
      }

      /// <summary>
      /// Returns true if the given node is part of a program.
      /// </summary>
      public static bool IsInProgram(this FbdNode node)
      {
         var codeUnit = node.CodeUnit;
         // A node without a code unit is never treated as part of a program.
         return codeUnit != null && CodeUnitProperties.CodeUnitKindProperty.Get(codeUnit) == CodeUnitKind.Program;
      }
   }
}
