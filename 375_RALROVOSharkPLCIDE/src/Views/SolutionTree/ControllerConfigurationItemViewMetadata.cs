/*
 * Registers composition metadata for the controller configuration tree item view. One entry gives
 * the view type its tree weight, icon, property-grid editability and a translated group name. A
 * second entry hides the view's Configuration property from the property grid.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions;
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.View.SolutionTree;
using Microsoft.Practices.Composite.Events;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Persistence.Serialization;
using Bindable.Linq.Helpers;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
   internal static class ControllerConfigurationItemViewMetadata
   {
      /// <summary>
      /// Create takes the type first, then alternating property-key and value pairs, so keys and
      /// values must stay paired when an entry is added or removed.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(Type))]
      private static readonly MetadataDefinition controllerConfigurationItemViewMetadata = MetadataDefinition.Create(

          typeof(ControllerConfigurationItemView),
          MetadataProperties.WeightProperty, 105,
          MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HwTools;component/Resources/Images/controllerConfiguration_16_enabled.png",
          MetadataProperties.EditableInPropertyGrid, true,
          MetadataProperties.PropertyGridGroupName, GT._("Configuration")
          );


      /// <summary>
      /// Declared as a property definition rather than a type, so the hiding applies only to this
      /// one property, while the rest of the view stays editable in its group.
      /// </summary>
      [ItemDefinition]
      [Definition(typeof(PropertyDefinitionBase))]
      private static readonly MetadataDefinition m_ConfigurationPropertyMetadata =
          MetadataDefinition.Create(
                  ControllerConfigurationItemViewProperties.ConfigurationProperty,
                  MetadataProperties.HideInPropertyGrid, true
                  );

   }
}
