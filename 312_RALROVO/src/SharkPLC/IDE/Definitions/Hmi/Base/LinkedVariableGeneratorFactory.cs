using System;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Defines a factory creating <see cref="LinkedPropertyDefaultValueGeneratorBase{TValue, THmiLink}"/> types.
  /// </summary>
  public static class LinkedVariableGeneratorFactory
  {
    /// <summary>
    /// Creates a <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> using the given property-links and the
    /// given custom-generator, that takes the gadget as argument and returns a new value for the target-property.
    /// If the generator-function sets the second parameter to false, than no new default value will be set in this case.
    /// </summary>
    public static LinkedVariableCustomPropertyValueGenerator<TValue, THmiLinkType> CreateCustom<TValue, THmiLinkType>(
      PropertyDefinitionBase<THmiLinkType> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, Tuple<TValue, bool>> generator, TValue fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      where THmiLinkType : IHmiLinkBase
    {
      // Overloads differ only by delegate type and fallback, so a lambda with one parameter
      // selects the gadget-only generator.
      return new LinkedVariableCustomPropertyValueGenerator<TValue, THmiLinkType>(linkProperty, targetProperty, generator, fallbackValue, generatorResultState);
    }

    /// <summary>
    /// Creates a <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> using the given property-links and the
    /// given custom-generator, that takes the gadget as argument and returns a new value for the target-property.
    /// If the generator-function sets the second parameter to false, than no new default value will be set in this case.
    /// </summary>
    public static LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink> CreateCustom<TValue, THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, Tuple<TValue, bool>> generator, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      where THmiLink : IHmiLinkBase
    {
      // Without a fallback, a failing generator makes GetDefaultValue return false and no default
      // value is set.
      return new LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink>(linkProperty, targetProperty, generator, generatorResultState);
    }

    /// <summary>
    /// Creates a <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> using the given property-links and the
    /// given custom-generator, that takes the gadget and the linked-variable as arguments and returns a new value for the target-property.
    /// If the generator-function sets the second parameter to false, than no new default value will be set in this case.
    /// </summary>
    public static LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink> CreateCustom<TValue, THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, object, Tuple<TValue, bool>> linkedGenerator, TValue fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      where THmiLink : IHmiLinkBase
    {
      // The linked generator receives the gadget and the link's target object, which is null when
      // the gadget has no link set.
      return new LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink>(linkProperty, targetProperty, linkedGenerator, fallbackValue, generatorResultState);
    }

    /// <summary>
    /// Creates a <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> using the given property-links and the
    /// given custom-generator, that takes the gadget and the linked-variable as arguments and returns a new value for the target-property.
    /// If the generator-function sets the second parameter to false, than no new default value will be set in this case.
    /// </summary>
    public static LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink> CreateCustom<TValue, THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, object, Tuple<TValue, bool>> linkedGenerator, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      where THmiLink : IHmiLinkBase
    {
      // No fallback value here: generatorResultState is the only optional parameter, so a call
      // passing a linked generator and a state, with no fallback, resolves to this overload.
      return new LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink>(linkProperty, targetProperty, linkedGenerator, generatorResultState);
    }

    /// <summary>
    /// Creates a <see cref="RelativeLinkFromLinkedVariableDefaultValueGenerator{THmiLink}"/> using the given property-links to
    /// generate a new <c>THmiLink</c> as defult-value for a specific <c>THmiLink</c>-target-property,
    /// based on the linked-variable-path's relative to the given path.
    /// </summary>
    public static RelativeLinkFromLinkedVariableDefaultValueGenerator<THmiLink> CreateRelative<THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<THmiLink> targetProperty,
      IIdentifier relativePath)
      where THmiLink : class, IHmiLinkBase
    {
      // The class constraint on THmiLink applies only to this method, since the relative generator
      // takes the link type itself as its value type.
      return new RelativeLinkFromLinkedVariableDefaultValueGenerator<THmiLink>(linkProperty, targetProperty, relativePath);
    }

    /// <summary>
    /// Creates a <see cref="LinkedPropertyDefaultValueGenerator{TValue, THmiLink}"/> using the given property-links to
    /// generate the new default-value from a source-property of the new property-requesting gadget
    /// or a fallback-value if source-property could not be retrieved.
    /// If the given filter is not null, only targetProperties which's name contains the filter will be used.
    /// </summary>
    public static LinkedPropertyDefaultValueGenerator<TValue, THmiLink> Create<TValue, THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      PropertyDefinitionBase<TValue> sourceProperty, TValue fallbackValue, string variablePropertyMarkerFilter = null)
      where THmiLink : IHmiLinkBase
    {
      // The filter defaults to null, meaning no name filtering; the fallback is used when the
      // source property cannot be retrieved.
      return new LinkedPropertyDefaultValueGenerator<TValue, THmiLink>(linkProperty, targetProperty, sourceProperty, fallbackValue, variablePropertyMarkerFilter);
    }

    /// <summary>
    /// Creates a <see cref="LinkedPropertyDefaultValueGenerator{TValue, THmiLink}"/> using the given property-links to
    /// generate the new default-value from a source-property of the new property-requesting gadget
    /// or a fallback-value if source-property could not be retrieved.
    /// If the given filter is not null, only targetProperties which's name contains the filter will be used.
    /// </summary>
    public static LinkedPropertyDefaultValueGenerator<TValue, THmiLink> Create<TValue, THmiLink>(
      PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      PropertyDefinitionBase<TValue> sourceProperty, string variablePropertyMarkerFilter = null)
      where THmiLink : IHmiLinkBase
    {
      // This overload passes no fallback, so a failed lookup makes GetDefaultValue return false
      // instead of substituting a value.
      return new LinkedPropertyDefaultValueGenerator<TValue, THmiLink>(linkProperty, targetProperty, sourceProperty, variablePropertyMarkerFilter);
    }
  }


}
