using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Linked property default value generator.
  /// </summary>
  /// <typeparam name="T">Type.</typeparam>
  public class LinkedPropertyDefaultValueGenerator<T> : LinkedPropertyDefaultValueGeneratorBase<T>
  {
    private RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> m_SourceProperty;
    private string m_VariablePropertyMarker;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="sourceProperty">Source property.</param>
    /// <param name="fallbackValue">Fallback value.</param>
    /// <param name="variablePropertyMarkerFilter">Variable property marker filter.</param>
    public LinkedPropertyDefaultValueGenerator(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<HmiLinkBase> linkProperty, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> targetProperty, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> sourceProperty, T fallbackValue, string variablePropertyMarkerFilter = null)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      // The base constructor runs first, so a null linkProperty is reported before a null
      // sourceProperty.
      if (sourceProperty == null)
        throw new ArgumentNullException("sourceProperty");
      this.m_SourceProperty = sourceProperty;
      this.m_VariablePropertyMarker = variablePropertyMarkerFilter;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="sourceProperty">Source property.</param>
    /// <param name="variablePropertyMarkerFilter">Variable property marker filter.</param>
    public LinkedPropertyDefaultValueGenerator(RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<HmiLinkBase> linkProperty, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> targetProperty, RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<T> sourceProperty, string variablePropertyMarkerFilter = null)
      : base(linkProperty, targetProperty)
    {
      if (sourceProperty == null)
        throw new ArgumentNullException("sourceProperty");
      this.m_SourceProperty = sourceProperty;
      this.m_VariablePropertyMarker = variablePropertyMarkerFilter;
    }

    /// <summary>
    /// Gets default value.
    /// </summary>
    /// <param name="gadget">Gadget.</param>
    /// <param name="value">Value.</param>
    /// <returns>True if default value could be retrieved, false otherwise</returns>
    protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
    {
      value = (object) null;
      object linkedObjectFromGadget = this.GetLinkedObjectFromGadget(gadget);
      if (linkedObjectFromGadget != null)
      {
        // The marker check applies only to VariableModel and LibraryElement targets, and only when
        // a marker was given. A failed check gives no value, which falls back to the base class
        // fallback if one was set.
        if (this.m_VariablePropertyMarker != null && (linkedObjectFromGadget is RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel || linkedObjectFromGadget is RALROVO.SharkPLC.Compiler.STLib.LibraryElement) && !VariablePropertyManager.Current.CheckProperty(linkedObjectFromGadget, (RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase) this.m_SourceProperty, this.m_VariablePropertyMarker))
          return false;
        // The source property is read from the linked object, not from the gadget itself.
        value = (object) this.m_SourceProperty.Get(linkedObjectFromGadget);
        // A null property value counts as "no value", so the fallback is used instead of storing
        // null.
        return value != null;
      }
      return false;
    }
  }
}
