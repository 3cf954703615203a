using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.DeployPlatforms;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Events;

using European = RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
  {
  /// <summary>
  ///   Набор правил работы с DataGrid в контексте редактора HMI User DataSet.
  /// </summary>
  internal sealed class InstanceEditorViewDataGridRules
    {
    #region Поля и константы

    /// <summary>
    ///   Ключ для колонки названия узла в DataGrid в редакторе IDE.
    /// </summary>
    internal const string DGKey_Name = "InstanceEditorColumn_Name";

    /// <summary>
    ///   Ключ для колонки типа узла в DataGrid в редакторе IDE.
    /// </summary>
    internal const string DGKey_Type = "InstanceEditorColumn_Type";

    /// <summary>
    ///   Ключ для колонки значения узла в DataGrid в редакторе IDE
    /// </summary>
    internal const string DGKey_Value = "InstanceEditorColumn_Value";

    /// <summary>
    ///   Правила работы с DataGrid редактора.
    /// </summary>
    [ItemDefinition, Definition( typeof(InstanceEditorView) )]
    private static readonly IDefinitionChunk s_BaseRules = new EnumeratedSimpleDataGridRulesGenerator
      {
      Rules = GenerateBaseRules,
      Sensitivity = ( target, action ) => ApplicationEvents.EditingModeChangedEvent.Subscribe( _ => action() )
      };

    /// <summary>
    ///   Правила работы с DataGrid для конкретной платформы.
    /// </summary>
    [ItemDefinition, Definition( typeof(InstanceEditorView) )]
    private static readonly IDefinitionChunk s_PlatformRules = new EnumeratedSimpleDataGridRulesGenerator
      {
      Rules = GeneratePlatformRules,
      Sensitivity = CreateDeployContextSensitivity
      };

    #endregion

    #region Методы

    /// <summary>
    ///   Возвращает перечисление правил вида столбцов в DataGrid.
    /// </summary>
    /// <param name="target">Объект, для которого создается вид.</param>
    /// <returns>Перечисление правил вида столбцов в DataGrid.</returns>
    private static IEnumerable<SimpleDataGridColumnRules> GenerateBaseRules( object target )
      {
      // Any other target gets no base columns instead of an exception.
      if (!(target is InstanceEditorView editor)) return Enumerable.Empty<SimpleDataGridColumnRules>();

      // The context is captured once, when the rules are generated, and the value column's lambdas
      // use this captured instance, not a later editor.DeployContext.
      IEditorDeployContext? context = editor.DeployContext;
      return new SimpleDataGridColumnRules[]
        {
        // Заголовок.
        new ResourceColumnDataGridRules(DGKey_Name)
          {
          // Priorities 100 and 200 keep name before type; the value column takes int.MaxValue so
          // it sorts after any column with a lower priority.
          Priority           = 100,
          ComparisonKey      = DGKey_Name,
          HeaderGenerator    = () => "Name"._(),
          WriteabilityPredicate = () => editor.SupportsEditing && EditingModes.Default.IsCurrent(),
          UseCellViewCache   = true,
          CellViewGenerator  = ( _, view )
                                 => new NameView( ( InstanceView ) view ),
          Sensitivity        = BuildEventSubscription( ApplicationEvents.EditingModeChangedEvent )
          },
        new ResourceColumnDataGridRules(DGKey_Type)
          {
          Priority           = 200,
          ComparisonKey      = DGKey_Type,
          HeaderGenerator    = () => "Type"._(),
          WriteabilityPredicate = () => editor.SupportsEditing && EditingModes.Default.IsCurrent(),
          UseCellViewCache   = true,
          CellViewGenerator  = ( _, view )
                                 => new TypeNodeReferenceView( ( InstanceView ) view ),
          Sensitivity        = BuildEventSubscription( ApplicationEvents.EditingModeChangedEvent )
          },
        new ResourceColumnDataGridRules(DGKey_Value)
          {
          Priority           = int.MaxValue,
          ComparisonKey      = DGKey_Value,
          HeaderGenerator    = () => "Value"._(),
          WriteabilityPredicate  = () => context?.TryGetRelevantSession( out _ ) == true,
          UseCellViewCache   = true,
          CellViewGenerator  = ( _, view )
                                 => new InstanceValueView( context?.ActiveTarget,
                                                         context?.ActivePlatform?.Platform,
                                                         ( view as InstanceView )?.WrappedItem ),
          Sensitivity        = BuildEventSubscription( ApplicationEvents.EditingModeChangedEvent )
          }
        };
      }

    /// <summary>
    ///   Возвращает перечисление правил вида столбцов в DataGrid для конкретной платформы.
    /// </summary>
    /// <param name="target">Объект, для которого создается вид.</param>
    /// <returns>Перечисление правил вида столбцов в DataGrid для конкретной платформы.</returns>
    private static IEnumerable<SimpleDataGridColumnRules> GeneratePlatformRules( object target )
      {
      // Platform columns read the deploy context through ParentInfo.Parent, not through the view
      // itself, so a view with no parent or no context gets no platform columns.
      if (!((target as InstanceEditorView)?.ParentInfo.Parent?.DeployContext is { } context)) return Enumerable.Empty<SimpleDataGridColumnRules>();
      DeployPlatform platform = context.ActivePlatform?.Platform;
      // The cast cannot fail here because the pattern above only succeeds when target is an
      // InstanceEditorView; a null platform is passed on to the generator unchanged.
      return PlatformDataGridRulesGenerators.Instance.Generate(platform, (InstanceEditorView)target);
      }

    /// <summary>
    ///   Инициализирует отслеживание перекрестных изменений.
    /// </summary>
    /// <param name="target">Объект, для которого создается отслеживание перекрестных изменений.</param>
    /// <param name="sensitivityAction">Действие, вызываемое при перекрестных изменениях.</param>
    /// <returns>Отслеживание перекрестных изменений.</returns>
    private static IDisposable? CreateDeployContextSensitivity( object target, Action sensitivityAction )
      {
      // Any target that is not an InstanceEditorView falls through to the null return below.
      InstanceEditorView? fd = target as InstanceEditorView;

      // Returns null instead of a subscription when there is no parent or no deploy context;
      // platform columns then never regenerate for this view.
      if (fd is not { ParentInfo.Parent: { } fdgd }
       || fdgd.DeployContext is not { } context)
        {
        return null;
        }

      // Only a change of ActivePlatform re-runs the platform rules; other property changes on the
      // context leave the platform columns as they are.
      return context.AddPropertyChangedHandler( m => sensitivityAction(), nameof(IEditorDeployContext.ActivePlatform) );
      }

    /// <summary>
    ///   Добавляет подписку на событие.
    /// </summary>
    /// <returns>Отслеживание событий.</returns>
    private static Func<Action, IDisposable?> BuildEventSubscription<T>( EventDefinition<T> @event )
      {
      // Every event payload is discarded; any raise of the event re-evaluates the column
      // regardless of its argument.
      return action => @event.Subscribe( _ => action() );
      }

    #endregion
    }
  }
