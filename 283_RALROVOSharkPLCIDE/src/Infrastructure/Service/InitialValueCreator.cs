/*
 * Builds the initial-value text for a variable model by recursing through its children: array
 * elements joined inside brackets, struct members inside parentheses. Callers supply callbacks
 * that read the current value, render it as text, decide whether it equals the default, choose
 * which variables take part and whether to descend. A node's result is empty when it is a pointer
 * or reference, is filtered out, holds an unwanted default, or sits above an array segment layer;
 * otherwise simple values are normalised by RefactorTask and composite ones are assembled from
 * their children's results.
 */
using System;
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Infrastructure.Service
{
  public class InitialValueCreator
  {
    /// <summary>
    /// expandLayerFound is set when an array-segment child is met below; the whole call then
    /// returns empty and the flag tells the caller why. isParentCorrect and isArrayPoint are passed
    /// down so descendants inherit a passed filter and array context.
    /// </summary>
    public static string CreateInitialValue<T>
    (InitialValueResolver                                                                     initialResolver,
     VariableModel                                                                            variableModel,
     Func<VariableModel,                                                         T>           valueModelGetter,
     Func<VariableModel,                                                Type, T, bool, (bool, string)> initialValueAsStringGetter,
     Func<Type,                                                         T, InitialValue, bool> checkInitialValueIsDefaultValueGetter,
     Predicate<Variable>                                                                      isVariableForMakeInitialValueGetter,
     Func<VariableModel,                                                Type, bool>            continueWithChildren,
     bool                                                                                     makeInitDefaultValue,
     out bool                                                                                 expandLayerFound,
     bool                                                                                     isParentCorrect = false,
     bool                                                                                     isArrayPoint    = false)
    {
      expandLayerFound = false;

      if (variableModel.Type is Type type)
      {
        T? value = valueModelGetter(variableModel);

        InitialValue?   initialValue            = initialResolver.GetInitialValue(type);
        (bool, string) initialValueAsStringPair =
          initialValueAsStringGetter(variableModel, type, value, isArrayPoint);

        Variable? variable = variableModel.Variable as Variable;

        if (variable?.Type is PointerType or ReferenceType)
        {
          return string.Empty;
        }

        // A node is dropped unless an ancestor already passed the filter, it is a function block,
        // it is a composite model without a variable of its own, or the predicate accepts its
        // variable.
        if (!isParentCorrect &&
            type is not FunctionBlockType &&
            !(variable is null && variableModel.Children is not null && variableModel.Count > 0) &&
            !isVariableForMakeInitialValueGetter(variable))
        {
          return string.Empty;
        }

        // Once a composite node passes the predicate, its children are called with isParentCorrect
        // true and skip the filter above.
        if (!isParentCorrect && variableModel.Children is not null && variableModel.Count > 0)
        {
          isParentCorrect = isVariableForMakeInitialValueGetter(variable);
        }

        // Defaults are dropped only outside arrays: array elements are joined without names, so
        // each element keeps its own text instead.
        if (!makeInitDefaultValue && value is not null && !isArrayPoint &&
            checkInitialValueIsDefaultValueGetter(type, value, initialValue))
        {
          return string.Empty;
        }

        if (initialValue is SimpleInitialvalue)
        {
          // A simple value yields text only when the string getter reports success; otherwise the
          // result is empty.
          if (initialValueAsStringPair.Item1)
          {
            return RefactorTask.RefactorInitialValue(type, initialValueAsStringPair.Item2);
          }
        }
        else if (initialValue is ArrayInitialvalue or StructInitialvalue)
        {
          if (variableModel.Children is not null)
          {
            // When the caller declines to descend, the composite's own text from the getter is
            // used whole.
            if (!continueWithChildren(variableModel, type))
            {
              if (initialValueAsStringPair.Item1)
              {
                return initialValueAsStringPair.Item2;
              }
              return string.Empty;
            }

            var sb = new StringBuilder();
            // Once set by an array, isArrayPoint stays true at every level beneath it, so nested
            // struct elements also keep their default values.
            isArrayPoint |= initialValue is ArrayInitialvalue;
            foreach (VariableModel childVm in variableModel.Children)
            {
              if (childVm is null)
              {
                continue;
              }
              VariableModel? memberVm = childVm;

              // An array-segment child aborts the whole build; the caller sees an empty string
              // with expandLayerFound true.
              if (IsExpandLayer(memberVm))
              {
                expandLayerFound = true;
                return string.Empty;
              }

              // Each child call overwrites expandLayerFound; the check after the append passes a
              // true result upward at once.
              string memberInitialValue = CreateInitialValue
              (initialResolver,
               memberVm,
               valueModelGetter,
               initialValueAsStringGetter,
               checkInitialValueIsDefaultValueGetter,
               isVariableForMakeInitialValueGetter,
               continueWithChildren,
               makeInitDefaultValue,
               out expandLayerFound,
               isParentCorrect,
               isArrayPoint);

              if (!string.IsNullOrEmpty(memberInitialValue))
              {
                if (sb.Length != 0)
                {
                  sb.Append(", ");
                }

                // Base-class members and array elements are written bare; other members get "name
                // := value" with the escaped variable name or the field name. A struct whose base
                // layer gives "a := 1" and own member b gives "b := 2" yields "(a := 1, b := 2)",
                // since the base layer itself is not wrapped.
                if (IsBaseLayer(memberVm) || initialValue is ArrayInitialvalue)
                {
                  sb.Append(memberInitialValue);
                }
                else
                {
                  sb.AppendFormat("{0} := {1}",
                                  memberVm.Variable != null
                                    ? memberVm.Variable.NameIdentifier.OptEscapedValue
                                    : memberVm.FieldName,
                                  memberInitialValue);
                }
              }

              if (expandLayerFound)
              {
                return string.Empty;
              }
            }

            // Structure wrapping is skipped when the text already starts with the bracket, so a
            // nested result that was already wrapped is not wrapped twice. For example, elements 1 and 2
            // give "[1, 2]", and a struct with members a and b gives "(a := 1, b := 2)".
            if (initialValue is ArrayInitialvalue)
            {
              if (sb.Length != 0)
              {
                sb.Insert(0, "[").Append("]");
              }
            }
            else if (!IsBaseLayer(variableModel) && sb.Length != 0 && sb[0] != '(')
            {
              sb.Insert(0, "(").Append(")");
            }

            return sb.ToString();
          }
        }
      }

      // Reached for non-Type models, failed simple conversions, composites without children and
      // any other initial-value kind.
      return string.Empty;
    }

    /// <summary>
    /// A base-class layer's text is merged into the parent's list instead of being named or
    /// wrapped.
    /// </summary>
    public static bool IsBaseLayer(VariableModel vm)
    {
      return vm.Role is VariableModel.BaseClassRole;
    }

    /// <summary>
    /// Meeting this layer as a child ends CreateInitialValue with expandLayerFound set.
    /// </summary>
    public static bool IsExpandLayer(VariableModel vm)
    {
      return vm.Role is VariableModel.ArraySegmentRole;
    }
  }
}
