/*
 * Checks a saved set of variable initial values against the program compiled for a controller. The
 * task method reads the controller's parsed VM image and persistent variable id map, then walks
 * every entry of the variable collection's document. Each entry is tagged Missing, Changed, or
 * handed to a recursive check that compares the initial value's shape with the variable's declared
 * type. All findings go into one ValidationCollectionResult, and the translated texts for
 * cancelled, failed and succeeded outcomes are registered as bundle metadata.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Regions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  public static class ValidateVariableCollectionTask
  {
    #region Bundles
    public const string ValidateVariableCollectionBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.ValidateVariableCollection";

    /// <summary>
    /// The third type argument is a pair of Items, matching the two Item parameters of the task
    /// method below.
    /// </summary>
    [TaskBundle]
    public static readonly TaskBundleDefinition<TaskBundleParameters, ValidationCollectionResult, Tuple<Item, Item>> Bundle =
      new TaskBundleDefinition<TaskBundleParameters, ValidationCollectionResult, Tuple<Item, Item>>(ValidateVariableCollectionBundleKey, ValidateVariableCollectionBundleKey);

    #endregion

    #region Task Bundle Metadata
    [ItemDefinition]
    [Definition(typeof(System.Type))]
    private static readonly MetadataDefinition m_TaskBundleMetadata =
      MetadataDefinition.Create((typeof(TaskBundle)),
        MetadataProperties.ResultStringGenerator, new TaskResultTranslations
        {
          {ValidateVariableCollectionBundleKey, TaskOperationResult.Cancelled, GT._("Variables validation cancelled (cancelled by user)")},
          {ValidateVariableCollectionBundleKey, TaskOperationResult.Failed, GT._("Variables validation failed")},
          {ValidateVariableCollectionBundleKey, TaskOperationResult.Success, GT._("Variables validation succeeded")},
        });
    #endregion

    /// <summary>
    /// Searches the block's own variables first, then recurses up the SuperBlock chain, so a field
    /// in the most derived block wins over an inherited one with the same name. Returns null when
    /// no block in the chain has the field.
    /// </summary>
    static Variable TryToFindFunctionBlockField(
      FunctionBlockType functionBlock,
      IIdentifier fieldName)
    {
      Variable ret = functionBlock.Variables.Where(x => x.NameIdentifier.Equals(fieldName)).FirstOrDefault();
      if (ret == null && functionBlock.SuperBlock != null)
      {
        ret = TryToFindFunctionBlockField(functionBlock.SuperBlock, fieldName);
      }

      return ret;
    }

    /// <summary>
    /// Checks shape only: struct values against function blocks field by field, arrays by element
    /// count and first element. Structure types are accepted without looking at fields, and simple
    /// values are not checked. Returns true on every path, so problems reach the caller only
    /// through validationResult.
    /// </summary>
    static bool ValidateInitValAgainstType(ValidationCollectionResult validationResult,
      IIdentifier variableName,
      InitialValue initVal,
      LibraryElement type)
    {
      if (initVal is StructInitialvalue)
      {
        var structVal = initVal as StructInitialvalue;
        if (type is FunctionBlockType)
        {
          var functionBlock = type as FunctionBlockType;
          foreach (var v in structVal.Values)
          {
            Variable field = TryToFindFunctionBlockField(functionBlock, v.FieldName);
            if (field == null)
            {
              // The error is keyed by a compound name, so field Speed of variable Motor is
              // reported under Motor plus Speed rather than under Motor alone.
              validationResult.Add(CasePreservingCompoundIdentifier.Create(variableName, v.FieldName, false),  ValidationError.MissingField);
            }
            else
            {
              ValidateInitValAgainstType(validationResult, 
                CasePreservingCompoundIdentifier.Create(variableName, v.FieldName, false), 
                v.Value, 
                field.Type);
            }
          }
        }
        else if (!(type is StructureType))
        {
          validationResult.Add(variableName, ValidationError.IncompatibleType);
        }
      }
      else if (initVal is SimpleInitialvalue)
      {
      }
      else if (initVal is ArrayInitialvalue)
      {
        var arrayVal = initVal as ArrayInitialvalue;
        if (type is ArrayType)
        {
          var arrayType = type as ArrayType;
          // Element count is the product of every dimension's span, e.g. dimensions 1..3 and 0..1
          // give 1*3*2 = 6; an array with no dimensions counts as 0.
          int fullSize = (arrayType.Dimensions.Length == 0) ? 0 : 1;
          for (int i = 0; i < arrayType.Dimensions.Length; i++)
          {
            fullSize *= (arrayType.Dimensions[i].HighIndex - arrayType.Dimensions[i].LowIndex + 1);
          }
          // Too many values means the array is too small for them, e.g. 7 values against 6
          // elements records SizeTooSmall; too few records SizeTooLarge.
          if (arrayVal.Values.Count > fullSize)
          {
            validationResult.Add(variableName, ValidationError.SizeTooSmall);
          }
          else if (arrayVal.Values.Count < fullSize)
          {
            validationResult.Add(variableName, ValidationError.SizeTooLarge);
          }

          // Only the first value is checked against the element type, reported under the variable
          // name plus "item".
          if (arrayVal.Values.Count > 0)
          {
            ValidateInitValAgainstType(validationResult,
              CasePreservingCompoundIdentifier.Create(new IIdentifier[] { variableName, CanonicalIdentifier.Create("item") }, false),
              arrayVal.Values[0].Value,
              arrayType.ElementType);
          }
        }
        else
        {
          validationResult.Add(variableName, ValidationError.IncompatibleType);
        }
      }

      return true;
    }

    [Task(ValidateVariableCollectionBundleKey)]
    static ValidationCollectionResult ValidateVariableCollectionMethod(Item controller, Item variableCollection)
    {
      // Status and progress are reset before any work so a previous run's values are not shown.
      TaskInstance.Current.OperationStatus = "";

      TaskInstance.Current.CompletionStatus = 0;

      var validationResult = new ValidationCollectionResult();
      try
      {
        var vmImage = CompilationProperties.ParsedVmImageProperty.Get(controller);
        var persistentVariableMap = CompilationProperties.PersistentVariableIdMapProperty.Get(controller);
        var document = ItemProperties.DocumentProperty.Get(variableCollection) as SavedVariablesDocument;
        if (document != null)
        {
          foreach (System.Collections.Generic.KeyValuePair<IIdentifier, InitialValue> kvp in document)
          {
            bool foundVariableInIECCode = false;
            // A variable counts as found only if the variable manager knows it and the VM image
            // has a section at the path module name plus variable name.
            VariableModel iecVariableModel = VariableManager.Current.Get(kvp.Key);
            if (iecVariableModel != null)
            {
              var vmVarid = CasePreservingCompoundIdentifier.Create(
                new IIdentifier[] { CasePreservingIdentifier.Create(iecVariableModel.ModuleName), kvp.Key },
                false);
              if (vmImage.GetSectionByPath(null, vmVarid) != null)
              {
                foundVariableInIECCode = true;
              }
            }

            if (foundVariableInIECCode)
            {
              // A variable present in the code but absent from the persistent id map is reported
              // as Changed instead of being type checked.
              if (persistentVariableMap.ContainsKey(iecVariableModel.GetIdKey()))
              {
                if (!ValidateInitValAgainstType(validationResult, kvp.Key, kvp.Value, iecVariableModel.Type))
                {
                  validationResult.Add(kvp.Key, ValidationError.IncompatibleType);
                }
              }
              else
              {
                validationResult.Add(kvp.Key, ValidationError.Changed);
              }
            }
            else
            {
              validationResult.Add(kvp.Key, ValidationError.Missing);
            }
          }
          // Success means the check ran to the end; it is set even when errors were recorded for
          // some variables.
          TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }
        else
        {
          // A document that is missing or of another type yields Failed with an empty result.
          TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
        }
      }
      catch (System.Exception)
      {
        TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
      }

      return validationResult;
    }
  }
}
