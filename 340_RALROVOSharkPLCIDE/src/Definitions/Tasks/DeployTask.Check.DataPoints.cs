/*
 * Runs deploy-time consistency checks on data points and on the types of mapped ST variables. Each
 * check reads data point properties or the deploy bindings, reports problems through EmitError or
 * EmitWarning against the given items, and sets param.ContainsError when it emits an error.
 * CheckDatapointGroup validates group assignment and group direction limits. CheckTypeCompat
 * relies on MakeConversionIdentifier and MakeConversionName to look up a named conversion function
 * when types are not implicitly convertible. GetProgram and MakeSTInnerIdentifier are symbol-table
 * lookup helpers, and CheckIsDataPointMapped is a public query over the binding map.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.InterfaceAttributes;
using RALROVO.ApplicationModel.Definitions.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Configuration;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Native.Threading;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.RuntimeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

using SSPC = RALROVO.NetCore.JalmeDor.SCADA.Runtime.Drivers.SscpParser;
using RALROVO.Drivers.SscpClient;

using System.Collections.Generic;

using RALROVO.SharkPLC.IDE.Definitions.CheckModel;
using RALROVO.SharkPLC.IDE.Definitions.CheckModel.Disposable;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.Compiler.CompilerStructure;
using System.IO;
using RALROVO.Core.Persistence;

using RALROVO.SharkPLC.IDE.Definitions.TransformationsModel;
using RALROVO.Core.Collections;
using VariableType = RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType;

using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
   public static partial class DeployTask
   {
      #region CheckComplete metadata

      /// <summary>
      /// The body is empty, so all of this entry is carried by the Task attribute: its own task
      /// name, DeployTask.DeployControllerTask, and three further check task names.
      /// </summary>
      [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckComplete", DeployTask.DeployControllerTask, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckHwPrototypes", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckTasks", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.NonSpecificCheck")]
      private static void CheckCompleteImpl(DeployTaskParameters param)
      {
      }

      #endregion CheckComplete metadata

      /// <summary>
      /// Returns true only when the data point has an entry in param.Bindings and either its
      /// forward or its reverse mapped-name array is non-null with at least one element. A missing
      /// binding, or two null or empty arrays, gives false.
      /// </summary>
      public static bool CheckIsDataPointMapped(Item dataPoint, DeployTaskParameters param)
      {
         DeployTaskParameters.DataPointBinding binding;
         bool result = false;

         if (param.Bindings.TryGetValue(dataPoint, out binding))
         {
            string[] to = binding.FwdUserMappedVariableFqNames;
            string[] from = binding.RevUserMappedVariableFqNames;

            bool hasTo = to != null && to.Length > 0;
            bool hasFrom = from != null && from.Length > 0;

            result =  hasTo || hasFrom;
         }

         return result;
      }

      /// <summary>
      /// Reports an error when the ST type reference or its element is missing. Otherwise it
      /// applies two rules. A Bit comm type accepts only the elementary BOOL type. A BuiltIn comm
      /// type rejects BOOL and any derived type whose BaseType is BOOL. For example, Bit with INT
      /// fails, and BuiltIn with a derived type based on BOOL fails. Other comm types are not
      /// restricted here.
      /// </summary>
      private static void CheckDataPointType(Item dataPoint, DeployTaskParameters.DataPointBinding binding, DeployTaskParameters param, Item[] erritems)
      {
         VariableType commType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
         LibraryElementReference stType = DataPointProperties.TypeProperty.Get(dataPoint);
         if (stType == null || stType.Element == null)
         {
            EmitError(param.Controller, erritems, GT._("ST type not set or invalid"));
            param.ContainsError = true;
         }
         else
         {
            // Are the Comm and ST type incompatible?
            bool isCompatible = (commType != VariableType.Bit) || (stType.Element.Equals(ElementaryType.Bool));

            // Comm INT cannot convert to BOOL or to derived BOOL types
            if (commType == VariableType.BuiltIn)
            {
               if (stType.Element is DerivedType)
               {
                  if ((stType.Element as DerivedType).BaseType.Equals(ElementaryType.Bool))
                  {
                     isCompatible = false;
                  }
               }
               else
               {
                  if (stType.Element.Equals(ElementaryType.Bool))
                  {
                     isCompatible = false;
                  }
               }
            }

            if (!isCompatible)
            {
               // In this message {0} receives the comm type and {1} receives the ST type name,
               // which is the reverse of their order in the text.
               EmitError(param.Controller, erritems, SH.Format(GT._("ST type '{1}' is incompatible with Comm value type '{0}'"), commType, stType.Element.GetFullNamePlain()));
               param.ContainsError = true;
            }
         }
      }

      private static void CheckDatapointGroup(Item dataPoint, DeployTaskParameters.DataPointBinding citem, DeployTaskParameters param, Item[] erritems)
      {
         DataPointRole roleProperty = DataPointProperties.RoleProperty.Get(dataPoint);
         string groupName = DataPointProperties.GroupProperty.Get(dataPoint);

         // The "as" cast leaves group null when the reference target is not an Item, so the checks
         // below treat it as unassigned.
         Item group = DataPointProperties.GroupReferenceProperty.Get(dataPoint).Target as Item;

         groupName = DataPointProperties.GroupProperty.Get(dataPoint);

         // Only Data data points must have a valid group. "-" and null both mean no group is
         // assigned, and the referenced group's name must also match the stored group name.
         if (roleProperty == DataPointRole.Data)
         {
            if (group == null || groupName == "-" || groupName == 
               null || group.GetName() != groupName)
            {
               param.ContainsError = true;
               // A stored group name other than "-" or null means a group was named but did not
               // resolve or did not match, so it gets the "invalid group" message. Otherwise the
               // "no group" message is used.
               if (groupName != "-" && groupName != null)
               {
                  EmitError(param.Controller, erritems, string.Format(GT._("Datapoint have assigned invalid group {0}"), groupName));
               }
               else
               {
                  EmitError(param.Controller, erritems, GT._("Datapoint does not have assigned group"));
               }
            }
         }
 
         // The direction checks run whenever the group reference resolves, for every role. They
         // still run when the name check above has already failed on a mismatch.
         if (group != null)
         {
            GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(group);
            switch (groupType)
            {
               case GroupTypeEnum.ReadOnly:
                  // ReadOnly groups forbid reverse (write) mappings for Data points and for
                  // Readable or Passive attribute roles. Other attribute roles are not checked
                  // here.
                  IEnumerable<string> mappingRev = DataPointProperties.RevMappingDefinition.Get(dataPoint);
                  if (roleProperty == DataPointRole.Data)
                  {
                     if (mappingRev != null && mappingRev.Any())
                     {
                        EmitError(param.Controller, erritems, GT._("Datapoint is mapped for write but assigned group type is ReadOnly"));
                        param.ContainsError = true;
                     }
                  }
                  else if (DataPointProperties.AttributeRoleProperty.Get(dataPoint) == DataPointAttributeRole.Readable ||
                     DataPointProperties.AttributeRoleProperty.Get(dataPoint) == DataPointAttributeRole.Passive)
                  {
                     if (mappingRev != null && mappingRev.Any())
                     {
                        EmitError(param.Controller, erritems, GT._("Datapoint is mapped for write but allowed only for read"));
                        param.ContainsError = true;
                     }
                  }
                  break;
               case GroupTypeEnum.WriteOnly:
                  // WriteOnly groups forbid forward (read) mappings for Data points and for
                  // Writable or WritablePassive attribute roles.
                  IEnumerable<string> mapping = DataPointProperties.MappingDefinition.Get(dataPoint);
                     if (roleProperty == DataPointRole.Data)
                     {
                        if (mapping != null && mapping.Any())
                        {
                           EmitError(param.Controller, erritems, GT._("Datapoint is mapped for read but assigned group type is WriteOnly"));
                           param.ContainsError = true;
                        }
                     }
                     else if (DataPointProperties.AttributeRoleProperty.Get(dataPoint) == DataPointAttributeRole.Writable ||
                              DataPointProperties.AttributeRoleProperty.Get(dataPoint) == DataPointAttributeRole.WritablePassive)
                     {
                        if (mapping != null && mapping.Any())
                        {
                           EmitError(param.Controller, erritems, GT._("Datapoint is mapped for read but allowed only for write"));
                           param.ContainsError = true;
                        }
                     }
                  break;
               // Group types other than ReadOnly and WriteOnly put no limits on the mapping
               // direction.
               default:
                  break;
            }
         }
      }

      /// <summary>
      /// Reduces both types to their base types. It returns null when the input is implicitly
      /// convertible to the output. Otherwise it returns "&lt;in&gt;_to_&lt;out&gt;" built from the
      /// base type names; for example, a REAL input and an INT output give "REAL_to_INT".
      /// </summary>
      private static string MakeConversionName(Type intype, Type outtype)
      {
         intype = BackendHelpers.GetTypeBaseType(intype);
         outtype = BackendHelpers.GetTypeBaseType(outtype);
         if (!BackendHelpers.IsImplicitlyConvertible(intype, outtype))
         {
            return string.Format("{0}_to_{1}", BackendHelpers.GetTypeBaseType(intype).NameIdentifier.Value, BackendHelpers.GetTypeBaseType(outtype).NameIdentifier.Value);
         }
         return null;
      }
      /// <summary>
      /// Returns CanonicalIdentifier.Empty when no conversion name is needed. Otherwise it wraps
      /// the conversion function name as an identifier for a symbol lookup.
      /// </summary>
      private static IIdentifier MakeConversionIdentifier(Type intype, Type outtype)
      {
         string convname = MakeConversionName(intype, outtype);
         if (convname == null)
         {
            return CanonicalIdentifier.Empty;
         }
         return CanonicalIdentifier.Create(convname);
      }

      /// <summary>
      /// Returns true for equal types. When allowConvertibleTypes is set, it also returns true for
      /// implicitly convertible types and for types that have a conversion function in the default
      /// scopes of searchtable; these cases warn only if allowWarning is set. It returns false and
      /// sets ContainsError when no converter exists, or for any type difference when
      /// allowConvertibleTypes is false. The message argument is formatted with the input type name
      /// as {0} and the output type name as {1}.
      /// </summary>
      private static bool CheckTypeCompat(DeployTaskParameters param, SymbolTable searchtable, Item[] reportItem, bool allowConvertibleTypes, bool allowWarning, string message, string fromItem, string toItem, Type intype, Type outtype)
      {
         if (!BackendHelpers.IsEqual(intype, outtype))
         {
            if (allowConvertibleTypes && !BackendHelpers.IsImplicitlyConvertible(intype, outtype))
            {
               // The function name comes from MakeConversionName, so a converter is found only
               // when the symbol table declares a function named like "<in>_to_<out>" for the base
               // types.
               Function converter = searchtable.FindAny<Function>(SymbolTable.DefaultScopes, MakeConversionIdentifier(intype, outtype));
               if (converter != null)
               {
                  if (allowWarning)
                  {
                     // Unlike the implicit-conversion warning, this warning names the mapped items
                     // fromItem and toItem rather than the two types.
                     EmitWarning(param.Controller, reportItem, GT._("explicit conversion of '{0}' value to '{1}' value. Consider change of mapped variables and/or transformation to fully match in types."), fromItem, toItem);
                  }
               }
               else
               {
                  EmitError(param.Controller, reportItem, message, intype.GetFullNamePlain(), outtype.GetFullNamePlain());
                  param.ContainsError = true;

                  return false;
               }
            }
            else if (allowConvertibleTypes)
            {
               if (allowWarning)
               {
                  EmitWarning(param.Controller, reportItem, GT._("implicit conversion '{0}' to '{1}'. Consider change of the mapped variables and/or transformation to fully match in types."), intype.GetFullNamePlain(), outtype.GetFullNamePlain());
               }
            }
            else
            {
               EmitError(param.Controller, reportItem, message, intype.GetFullNamePlain(), outtype.GetFullNamePlain());
               param.ContainsError = true;

               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Treats a null lookup result as a missing variable. It reports _varName, sets ContainsError
      /// and returns false so the caller can skip further checks on that variable.
      /// </summary>
      private static bool VariableExistsHelper(DeployTaskParameters param, Item[] itemArr, object _var, string _varName)
      {
         if (_var == null)
         {
            EmitError(param.Controller, itemArr, GT._("Can't find variable '{0}'. Project probably not selected to run on controller."), _varName);
            param.ContainsError = true;
            return false;
         }
         return true;
      }

      /// <summary>
      /// Looks up the reference by its full name in the default scopes. It returns the element only
      /// if the element is a Program or the element's parent is a Program, and returns null for
      /// anything else, including a failed lookup.
      /// </summary>
      private static LibraryElement GetProgram(CompoundTable searchtable, LibraryElementReference reference)
      {
            var element = searchtable.FindAny(SymbolTable.DefaultScopes, reference.FullNameIdentifier);
            if (!(element is RALROVO.SharkPLC.Compiler.STLib.Program) && ((element == null) || !(element.ParentElement is RALROVO.SharkPLC.Compiler.STLib.Program)))
            {
                return null;
            }

            return element;
      }

      /// <summary>
      /// Parses the dotted or compound name with the compiler's name parser and builds a canonical
      /// compound identifier for lookups in the compiler's symbol tables.
      /// </summary>
      private static IIdentifier MakeSTInnerIdentifier(string orig)
      {
         return CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(orig), false);
      }
   }
}
