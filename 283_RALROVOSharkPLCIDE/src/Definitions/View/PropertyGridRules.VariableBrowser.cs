/*
 * Builds property-grid parts for selections of VariableModel items. In the default editing mode
 * the entry generator returns only an instance-initial-value property. Otherwise it returns one
 * value property per controller that passes ControllerVariableFilter, and that set is cached
 * against the selection's hash code. The rules generator recognizes the instance-initial-value
 * property by reference, through the static field the entry generator last assigned. It therefore
 * sees that property only after entries have been generated for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Concurrent;
using Microsoft.Practices.Composite.Presentation.Events;

using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  /// <summary>
  /// Class PropertyGridRulesVariableBrowser
  /// </summary>
  internal static class PropertyGridRulesVariableBrowser
  {
    #region ValueEditor

    /// <summary>
    /// DataGrid ValueEditor Rules
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(VariableModel))]
    static SimplePropertyGridPart m_ValueEditorEntries = SimplePropertyGridEntryGenerator.Create(
      (targetsource, target) =>
      {
        // A selection that mixes in any non-VariableModel item gets no properties.
        if (!target.All(t => t is VariableModel))
        {
          return m_EmptyProperties;
        }

        // Collapses the selection's base types into one common type. For example, INT and INT
        // yield INT, while INT and REAL yield null; once null, the value stays null. An empty
        // selection also yields null.
        RALROVO.SharkPLC.Compiler.STLib.Type type = target
                            .Select(t => ((RALROVO.SharkPLC.Compiler.STLib.Type)((VariableModel)t).Type).GetTypeBaseType())
                            .Aggregate(new Option<RALROVO.SharkPLC.Compiler.STLib.Type>(), 
                                       (acc, t) => acc.HasValue && acc.Value != t
                                        ? Option.Create<RALROVO.SharkPLC.Compiler.STLib.Type>(null)
                                        : Option.Create(t), 
                                       acc => acc.HasValue ? acc.Value : null);
        if (type == null)
        {
          return m_EmptyProperties;
        }

        // Assigning 0 here forces the next non-default-mode call to rebuild its property set. The
        // stored property is what VariableModelRulesGenerator compares against.
        if (GlobalContext.ModeManager.GetEditingMode().Equals(EditingModes.Default))
        {
          m_CachedHashcode = 0;
          m_InstanceInitialValueProperty = PropertyGridHelpersRefactor.GetCreateInstanceInitialValueProperty(type);
          return new[] { m_InstanceInitialValueProperty };
        }

        int hashcode = target.GetHashCode();
        HashSet<PropertyDefinitionBase> properties;
        // The cache holds a single entry, the last selection's hash code together with its
        // property set. The lock guards only this read and the write below. Building happens
        // outside the lock, so concurrent callers may each build a set, and the last write is
        // kept.
        lock (m_CacheLocker)
        {
          properties = (hashcode == m_CachedHashcode) ? m_CachedProperties : null;
        }

        if (properties == null)
        {
          // Creates one value property per filtered controller from the global "controllers"
          // lookup; a null property is dropped.
          properties = new HashSet<PropertyDefinitionBase>
            (ControllerVariableFilter(
              GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>(), target.OfType<VariableModel>())
              .Select(controller => PropertyGridHelpers.GetCreateValueProperty(type, controller.GetRef()))
              .Where(p => p != null));

          lock (m_CacheLocker)
          {
            m_CachedHashcode = hashcode;
            m_CachedProperties = properties;
          }
        }

        return properties;
      });

    /// <summary>
    /// DataGrid ValueEditor Rules
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(VariableModel))]
    static SimplePropertyGridPart m_ValueEditorRules = PropertyGridHelpers.ValueRulesGenerator;

    [ItemDefinition]
    [Definition(typeof(VariableModel))]
    static SimplePropertyGridPart propgen4 = new VariableModelRulesGenerator();

    private class VariableModelRulesGenerator : SimplePropertyGridRulesGenerator
    {
      protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
      {
        SimplePropertyGridRules<T> rules = null;

        if (PropertyGridHelpers.IsValueProperty(prop))
        {
          rules = rules ?? new SimplePropertyGridRules<T>();
          // Refreshes the value property on the UI thread whenever a VariableModelUpdatedEvent
          // arrives.
          rules.Sensitivity = (x, action) => EventExtensions.Subscribe<bool>(
            CodeModelEvents.VariableModelUpdatedEvent,
            _ => ((PropertyDefinitionBase)prop).Refresh(x),
            ThreadOption.UIThread);
        }

        if (prop == m_InstanceInitialValueProperty)
        {
          rules = rules ?? new SimplePropertyGridRules<T>();
          rules.WriteabilityPredicate = o => WritebilityPredicateInstanceInitialValueProperty(o as VariableModel);
        }

        // A property matching neither case gets empty rules instead of null.
        return rules ?? EmptyRules<T>();
      }
    }

    internal static bool WritebilityPredicateInstanceInitialValueProperty(VariableModel variableModel)
    {
      // Writable only in default editing mode, when the model is neither an expand nor a base
      // layer. Its origin variable must also be a HardVariable, Local or MappingVia. A null model
      // or any other case returns false.
      if (variableModel != null
          && GlobalContext.ModeManager.GetEditingMode().Equals(EditingModes.Default)
          && !InitialValueCreator.IsExpandLayer(variableModel)
          && !InitialValueCreator.IsBaseLayer(variableModel))
      {
        var variableOrigin = variableModel.VariableParentOrSelf as Variable;
        if (variableOrigin != null)
        {
          return (variableOrigin.VarKind == Variable.Kind.HardVariable || variableOrigin.VarKind == Variable.Kind.Local || variableOrigin.VarKind == Variable.Kind.MappingVia);
        }
      }

      return false;
    }

    static readonly object m_CacheLocker = new object();
    static HashSet<PropertyDefinitionBase> m_CachedProperties;

    static int m_CachedHashcode;

    /// <summary>
    /// A shared empty result for selections that cannot be edited.
    /// </summary>
    static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];

    static PropertyDefinitionBase m_InstanceInitialValueProperty = null;

    #endregion

    #region Value type filter

    /// <summary>
    /// Yields each controller that is enabled in debug and has a persistent variable id map and a
    /// parsed image. For such a controller, every selected variable must also have a module origin
    /// and resolve an offset and length in that controller's section map. With no variables,
    /// success stays true and the controller is yielded. The offset, length and bit outputs are
    /// discarded.
    /// </summary>
    private static IEnumerable<Item> ControllerVariableFilter(
      IEnumerable<Item> controllers,
      IEnumerable<VariableModel> variables)
    {
      foreach (var item in controllers.OfType<Item>())
      {
        if (SolutionModel.ControllerProperties.EnabledInDebug.Get(item)
          && CompilationProperties.PersistentVariableIdMapProperty.Get(item) != null)
        {
          var image = CompilationProperties.ParsedVmImageProperty.Get(item);
          if (image == null)
          {
            continue;
          }

          bool success = true;
          bool isBit = false;
          UInt32 length = 0;
          UInt32 bitoffset = 0;
          foreach (var variable in variables)
          {
            // A variable without a module origin rejects the controller before any offset lookup.
            if (variable.ModuleOrigin == null)
            {
              success = false;
              break;
            }

            success = variable.GetOffsetAndLength(CompilationProperties.SectionMapProperty.Get(item), out isBit, out length, out bitoffset);
            if (!success)
            {
              break;
            }
          }

          if (!success)
          {
            continue;
          }
          
          yield return item;
        }
      }
    }
    #endregion
  }
}
