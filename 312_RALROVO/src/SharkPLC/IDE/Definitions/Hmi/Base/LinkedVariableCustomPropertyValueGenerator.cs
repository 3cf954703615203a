using System;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// A generator that is able to generate a default-value for a property using a generator-function.
  /// </summary>
  public class LinkedVariableCustomPropertyValueGenerator<TValue, THmiLink> : LinkedPropertyDefaultValueGeneratorBase<TValue, THmiLink>
    where THmiLink : IHmiLinkBase
  {
    /// <summary>
    /// At most one of the two generator functions is set by any constructor; the other stays null.
    /// </summary>
    Func<object, Tuple<TValue, bool>> m_Generator;
    Func<object, object, Tuple<TValue, bool>> m_LinkedGenerator;
    /// <summary>
    /// Replaces only the InheritedValue state; the DefaultValue state recorded for the fallback
    /// passes through unchanged.
    /// </summary>
    HmiInheritance m_GeneratorResultState;

    protected Func<object, Tuple<TValue, bool>> Generator
    {
      get { return m_Generator; }
    }

    protected Func<object, object, Tuple<TValue, bool>> LinkedGenerator
    {
      get { return m_LinkedGenerator; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable, the target-property to manipulate using this
    /// generator, a generator-function and a fallback-value, that is used if the other calculations fail.
    /// </summary>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, Tuple<TValue, bool>> generator, TValue fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      m_Generator = generator;
      m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable, the target-property to manipulate using this
    /// generator, a generator-function.
    /// </summary>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, Tuple<TValue, bool>> generator, HmiInheritance generatorResultState)
      : base(linkProperty, targetProperty)
    {
      m_Generator = generator;
      m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable, the target-property to manipulate using this
    /// generator, a linked generator-function and a fallback-value, that is used if the other calculations fail.
    /// </summary>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, object, Tuple<TValue, bool>> linkedGenerator, TValue fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      m_LinkedGenerator = linkedGenerator;
      m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedVariableCustomPropertyValueGenerator{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable, the target-property to manipulate using this
    /// generator, a linked generator-function.
    /// </summary>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty,
      Func<object, object, Tuple<TValue, bool>> linkedGenerator, HmiInheritance generatorResultState)
      : base(linkProperty, targetProperty)
    {
      m_LinkedGenerator = linkedGenerator;
      m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Applies whenever the base records an inherited value, so a custom state can mark a generated
    /// value differently from a plain inherited one.
    /// </summary>
    protected override void SetInheritanceInfo(IHmiGadget gadget, HmiInheritance state)
    {
      // if type-specific special state is set, use it instead of generic one
      if (state == HmiInheritance.InheritedValue)
        state = m_GeneratorResultState;

      base.SetInheritanceInfo(gadget, state);
    }

    /// <summary>
    /// The gadget-only generator is checked first, so if both were set the linked one would never
    /// run.
    /// </summary>
    protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
    {
      value = default(TValue);
      Tuple<TValue, bool> result;

      // find generator-function to execute
      if (Generator != null)
      {
        // execute generator-function without target-object from the link
        result = Generator(gadget);
      }
      else if (LinkedGenerator != null)
      {
        // execute generator-function with target-object from the link
        result = LinkedGenerator(gadget, GetLinkedObjectFromGadget(gadget));
      }
      else
      {
        // Reached only when a null generator was passed in; the base then uses the fallback if one
        // exists.
        return false;
      }

      // A null tuple and a tuple with Item2 false both count as failure, e.g. Tuple.Create(5,
      // false) gives the fallback, not 5.
      if (result == null || !result.Item2)
        return false;

      // generate the new default value
      value = result.Item1;

      return true;
    }
  }


}
