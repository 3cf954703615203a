/*
 * Provides one lazily created manager for data point table gadget definitions, composed against
 * the global container when first built. Definitions come from HmiGadgetManager, filtered to
 * DpTableGadgetDefinition and keyed by DataPointTypeKey on first use. The manager fills new
 * gadgets with default property values. It also builds variable dialog filters by running property
 * validators against each definition's empty gadget instance.
 */
#nullable enable
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Extensions;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
 public class ScadaGadgetManager
 {
  private const string LinkDialogTargetFilterGroup = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.LinkDialogTargetFilter";
  private const string DefaultValidatorGroup = "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup";

  /// <summary>
  /// Filled on the first read of DefinitionsDictionary and reused afterwards.
  /// </summary>
  private Dictionary<string, DpTableGadgetDefinition>? m_DpTableGadgetDefinitionsDictionary = null;

  private ScadaGadgetManager()
  {
   AttributedModelServices.ComposeParts(GlobalContext.Container, this);
  }

  public static ScadaGadgetManager Current { get { return m_Current.Value; } }

  private static readonly Lazy<ScadaGadgetManager> m_Current = new(() => new ScadaGadgetManager());

  public IEnumerable<DpTableGadgetDefinition> DpTableGadgetDefinitions
   => DefinitionsDictionary?.Values;

  private IReadOnlyDictionary<string, DpTableGadgetDefinition> DefinitionsDictionary
  {
   get
   {
    // ToDictionary throws if two definitions share a DataPointTypeKey.
    if (m_DpTableGadgetDefinitionsDictionary is null)
     m_DpTableGadgetDefinitionsDictionary = HmiGadgetManager.Current.HmiGadgetDefinitions.OfType<DpTableGadgetDefinition>().ToDictionary(dpTableGadgetDefinitions => dpTableGadgetDefinitions.DataPointTypeKey);

    return m_DpTableGadgetDefinitionsDictionary;
   }
  }

  /// <summary>
  /// Returns null for both a null key and an unknown key.
  /// </summary>
  public DpTableGadgetDefinition? GetDpTableGadgetDefinition(string dataPointTypeKey)
   => dataPointTypeKey is null ? null : DefinitionsDictionary.TryGetValue(dataPointTypeKey, out var definition) ? definition : null;

  public void InitDpTableGadget(DpTableGadget targetGadget,
                               IEnumerable<PropertyDefinitionBase>? excludedProperties = null)
  {
   excludedProperties ??= [];

   // Keeps copyable, writable properties defined for the gadget whose DontExport metadata is
   // exactly false.
   var allProps = DefinitionManager.Current.Properties
    .Where(x => x.IsCopyable && !x.IsReadonly && MetadataBaseProperties.DontExportProperty.Get(x) is false && x.IsDefinedFor(targetGadget));

   // Except also drops duplicates. ToList makes the result reorderable.
   var propertiesWithoutDataPointType = allProps.Except(excludedProperties).ToList();

   //because of the logic implemented in XmlExporter, for export to work, 
   //we have to make sure that the VariableLinkProperty gets read from the XML file AFTER the DataPointType property
   //this is because setting the variableLink changes the DataPointType value of the item
   //to fix this, here we make sure that the VariableLinkProperty is at the beginning of the list
   //(beacuse items are first sorted from the least dependent to the most, 
   //a property with 0 dependencies will always be at the beginning)
   if (propertiesWithoutDataPointType.Contains(DpTableGadgetProperties.VariableLinkProperty))
   {
    propertiesWithoutDataPointType.Remove(DpTableGadgetProperties.VariableLinkProperty);
    propertiesWithoutDataPointType.Insert(0, DpTableGadgetProperties.VariableLinkProperty);
   }

   HmiGadgetManager.Current.TryGetDefaultValueForProperty(DpTableItemProperties.Name, targetGadget, out var defaultTableEntryName, true);

   foreach (var prop in propertiesWithoutDataPointType)
   {
    // Properties with no default value are left unchanged.
    if (HmiGadgetManager.Current.TryGetDefaultValueForProperty(prop, targetGadget, out var val, true))
     prop.Set(targetGadget, val);
   }
  }

  /// <summary>
  /// Collects only the gadgets that have validators in the link-dialog group, storing them in slots
  /// 0 to count-1, and returns null when none do. The filter accepts a wrapper if at least one
  /// gadget passes all of its validators. A null result counts as a pass. For example, if gadget A
  /// fails one validator and gadget B passes all, the result is true.
  /// </summary>
  public Func<IDialogItemWrapper, bool>? CreateAddVariableDialogFilter(PropertyDefinitionBase prop)
  {
   var dpTableGadgets = DpTableGadgetDefinitions.Select(def => def.EmptyInstance).OfType<DpTableGadget>().ToArray();
   var count = 0;
   var validationTargets = new DpTableGadget[dpTableGadgets.Length];
   var validators = new PropertyValueValidatorBase[dpTableGadgets.Length][];
   for (int i = 0; i < dpTableGadgets.Length; ++i)
   {
    var gadgetValidators = ValidationManager.Current.GetPropertyValidatorsForTarget(prop, dpTableGadgets[i],
                                                                                    LinkDialogTargetFilterGroup).ToArray();
    if (gadgetValidators.Length > 0)
    {
     validationTargets[count] = dpTableGadgets[i];
     validators[count++] = gadgetValidators;

    }
   }

   if (count is 0) return null;
   return wrapper =>
   {
    for (int i = 0; i < count; ++i)
    {
     bool passes = true;
     for (int j = 0; j < validators[i].Length; ++j)
     {
      var res = validators[i][j].Validate(validationTargets[i], wrapper);
      if (res is not null && res.Level >= ValidationResult.Levels.Error)
      {
       passes = false;
       break;
      }
     }

     if (passes)
      return true;
    }

    return false;
   };
  }

  /// <summary>
  /// Selects gadgets the same way as CreateAddVariableDialogFilter. Instead of a bool, the factory
  /// returns the definitions of every gadget whose validators all pass, in definition order.
  /// </summary>
  public Func<IDialogItemWrapper, IEnumerable<DpTableGadgetDefinition>>? GetDialogAllowedTypesFactory(PropertyDefinitionBase prop)
  {
   var dpTableGadgets = DpTableGadgetDefinitions.Select(def => def.EmptyInstance).OfType<DpTableGadget>().ToArray();
   var count = 0;
   var validationTargets = new DpTableGadget[dpTableGadgets.Length];
   var validators = new PropertyValueValidatorBase[dpTableGadgets.Length][];
   for (int i = 0; i < dpTableGadgets.Length; ++i)
   {
    var gadgetValidators = ValidationManager.Current.GetPropertyValidatorsForTarget(prop, dpTableGadgets[i],
                                                                                    LinkDialogTargetFilterGroup).ToArray();
    if (gadgetValidators.Length > 0)
    {
     validationTargets[count] = dpTableGadgets[i];
     validators[count++] = gadgetValidators;

    }
   }

   if (count is 0) return null;
   return wrapper =>
   {
    var allowedTargets = new List<DpTableGadgetDefinition>(count);
    for (int i = 0; i < count; ++i)
    {
     bool passes = true;
     for (int j = 0; j < validators[i].Length; ++j)
     {
      var res = validators[i][j].Validate(validationTargets[i], wrapper);
      if (res is not null && res.Level >= ValidationResult.Levels.Error)
      {
       passes = false;
       break;
      }
     }

     if (passes)
      allowedTargets.Add(validationTargets[i].GadgetDefinition);
    }

    return allowedTargets;
   };
  }

  /// <summary>
  /// Yields lazily from the validators of the default group for the internal data point type
  /// property.
  /// </summary>
  internal IEnumerable<DpTableGadgetDefinition> GetAllowedDefinitionsForTarget(object target)
  {
   var validators = ValidationManager.Current.GetPropertyValidatorsForTarget(ScadaTemporaryProperties.DataPointType_Internal,
                                                                              target, DefaultValidatorGroup).ToArray();

   foreach (var definition in DpTableGadgetDefinitions)
   {
    var any = false;
    var invalid = false;
    foreach (var validator in validators)
    {
     var result = validator.Validate(target, definition);
     if (result.Level >= ValidationResult.Levels.Error)
     {
      invalid = true;
      break;
     }

     if (!ReferenceEquals(result, ValidationResult.Ignored))
      any = true;
    }

    // A definition is yielded only if no validator reports Error or higher and at least one
    // returns something other than Ignored. With no validators at all, nothing is yielded.
    if (!invalid & any)
     yield return definition;
   }
  }

 }
}
