using System;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Written from its callers (<see cref="LinkedVariableGeneratorFactory"/>.Create): the generator of
  /// <see cref="LinkedPropertyDefaultValueGenerator{T}"/> over a link property of any link type: the default value
  /// is the source property of the object the gadget's link targets.
  /// </summary>
  public class LinkedPropertyDefaultValueGenerator<TValue, THmiLink> : LinkedPropertyDefaultValueGeneratorBase<TValue, THmiLink>
    where THmiLink : IHmiLinkBase
  {
    readonly PropertyDefinitionBase<TValue> m_SourceProperty;
    readonly string m_VariablePropertyMarker;

    public LinkedPropertyDefaultValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      PropertyDefinitionBase<TValue> sourceProperty, TValue fallbackValue, string variablePropertyMarkerFilter = null)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      m_SourceProperty = sourceProperty ?? throw new ArgumentNullException(nameof(sourceProperty));
      m_VariablePropertyMarker = variablePropertyMarkerFilter;
    }

    public LinkedPropertyDefaultValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      PropertyDefinitionBase<TValue> sourceProperty, string variablePropertyMarkerFilter = null)
      : base(linkProperty, targetProperty)
    {
      m_SourceProperty = sourceProperty ?? throw new ArgumentNullException(nameof(sourceProperty));
      m_VariablePropertyMarker = variablePropertyMarkerFilter;
    }

    protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
    {
      value = null;
      var linked = GetLinkedObjectFromGadget(gadget);
      if (linked == null)
        return false;
      // As LinkedPropertyDefaultValueGenerator<T>: a variable or library element must carry the source property
      // under the marker, when one is given.
      if (m_VariablePropertyMarker != null && (linked is CodeModel.VariableModel || linked is Compiler.STLib.LibraryElement)
          && !VariablePropertyManager.Current.CheckProperty(linked, m_SourceProperty, m_VariablePropertyMarker))
        return false;
      value = m_SourceProperty.Get(linked);
      return value != null;
    }
  }
}
