/*
 * Abstract view model over a PrototypeAssignableProperty that exposes two property-grid view
 * models, one for the user-facing name and one for the read-only flag. Both are built lazily from
 * Targets the first time they are read. Targets must therefore be set before either property is
 * accessed. Changes to the wrapped item are raised again as property changes on this view model.
 */
using System;
using System.Windows;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

using RALROVO.ApplicationModel.Infrastructure;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;

namespace RALROVO.SharkPLC.IDE.Views
{
  using global::RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
  using ApplicationModelParameters = global::RALROVO.ApplicationModel.Infrastructure.Document.Parameters;

  /// <summary>
  /// Editor for single assigned property.
  /// </summary>
  public abstract class AssignedPropertiesBaseItemEditor : ApplicationModel.View.ModelViewModel<PrototypeAssignableProperty>, IAssignedPropertiesItemEditor
  {
    public abstract ApplicationModelParameters CreateNewParameters();
    
    public object[] TargetSource { get; set; }
    /// <summary>
    /// Read by the lazy factories only when they first run; replacing the array afterwards does not
    /// rebuild grids that already exist.
    /// </summary>
    public PrototypeAssignableProperty[] Targets { get; set; }

    /// <summary>
    /// Only the factories are stored here; no grid is built until PropertyName or ReadOnly is read.
    /// </summary>
    public AssignedPropertiesBaseItemEditor()
      : base("", null)
    {
      this.m_PropertyName = new Lazy<global::RALROVO.ApplicationModel.IViewModel>(() =>
      {
        return RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, string>(
          null,
          Targets,
          "value",
          getValue: x =>
          {
            // Shown name fallback: the user-set name, else the DisplayName metadata of the
            // underlying property, else that property's Name. For example, with an empty user name
            // and no DisplayName, the property's Name is shown.
            var userPropertyName = PrototypeAssignableProperty.UserPropertyName.Get(x);
            // Null and empty are treated alike, so clearing the field brings the fallback name
            // back on the next read.
            if (userPropertyName == null || userPropertyName == "")
            {
              var displayName = Definitions.MetadataProperties.DisplayName.Get(PrototypeAssignableProperty.Property.Get(x));
              if (displayName == null)
                return PrototypeAssignableProperty.Property.Get(x).Name;
              else
                return displayName;
            }
            else
            {
              return userPropertyName;
            }
          },
          setValue: (x, value) =>
          {
            // Any text the user commits, including the empty string, is stored as
            // UserPropertyName.
            PrototypeAssignableProperty.UserPropertyName.Set(x, value);
          },
          defaultValue: "",
          syncFlags: ApplicationModel.Infrastructure.Document.PropertyFlags.Mandatory | ApplicationModel.Infrastructure.Document.PropertyFlags.Meaningful,
          rules: new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[] 
          { 
            new CommonWrappingRules<object>(),
            new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<string>() { View = new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<string>(null, null) }});
      });

      // Unlike the name grid, this bool view is wrapped in EditablePropertyViewWrapper.
      this.m_ReadOnly = new Lazy<ApplicationModel.IViewModel>(() =>
      {
        return RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGrid.GenerateSingle<object, PrototypeAssignableProperty, bool>(
          null,
          Targets,
          "value",
          getValue: x => PrototypeAssignableProperty.ReadOnly.Get(x),
          setValue: (x, value) => PrototypeAssignableProperty.ReadOnly.Set(x, value),
          defaultValue: false,
          syncFlags: ApplicationModel.Infrastructure.Document.PropertyFlags.Mandatory | ApplicationModel.Infrastructure.Document.PropertyFlags.Meaningful,
          rules: new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules[] 
          { 
            new CommonWrappingRules<object>(),
            new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyGridRules<bool>() {
              View = new RALROVO.ApplicationModel.View.SimplePropertyGrid.EditablePropertyViewWrapper<bool>(new RALROVO.ApplicationModel.View.SimplePropertyGrid.SimplePropertyView<bool>(null, null),
              null, null)} });
      });
    }

    /// <summary>
    /// Forwards the wrapped item's change notifications under the same property name.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      base.RaisePropertyChanged(propertyName);
    }

    Lazy<ApplicationModel.IViewModel> m_PropertyName;
    public ApplicationModel.IViewModel PropertyName
    {
      // The first read builds the grid from the current Targets, and later reads reuse it.
      get { return m_PropertyName.Value; }
    }

    Lazy<ApplicationModel.IViewModel> m_ReadOnly;
    public ApplicationModel.IViewModel ReadOnly
    {
      get { return m_ReadOnly.Value; }
    }

  }
}
