using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Custom property generator supporting a single property and a a fallback value.
  /// </summary>
  /// <typeparam name="T">Type of the custom property.</typeparam>
  public class LinkedVariableCustomPropertyValueGenerator<T> : LinkedPropertyDefaultValueGeneratorBase<T>
  {
    private Func<object, Tuple<T, bool>> m_Generator;
    private Func<object, object, Tuple<T, bool>> m_LinkedGenerator;
    /// <summary>
    /// This state replaces InheritedValue whenever the generator succeeds, so a generated value can
    /// be recorded as a different kind of inheritance.
    /// </summary>
    private HmiInheritance m_GeneratorResultState;

    /// <summary>
    /// Constructor. If the generator method does not produce any result (bool) then the passed in fallback value is used.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="generator">Generator method.</param>
    /// <param name="fallbackValue">Fallback value.</param>
    /// <param name="generatorResultState">Inheritance information state from generator function.</param>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty, Func<object, Tuple<T, bool>> generator, T fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      this.m_Generator = generator;
      this.m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Constructor. If the generator method does not produce any result (bool) then no default value can be produced.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="generator">Generator method.</param>
    /// <param name="generatorResultState">Inheritance information state from generator function.</param>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty, Func<object, Tuple<T, bool>> generator, HmiInheritance generatorResultState)
      : base(linkProperty, targetProperty)
    {
      this.m_Generator = generator;
      this.m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Constructor. If the generator method does not produce any result (bool) then the passed in fallback value is used.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="generator">Generator method.</param>
    /// <param name="fallbackValue">Fallback value.</param>
    /// <param name="generatorResultState">Inheritance information state from generator function.</param>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty, Func<object, object, Tuple<T, bool>> generator, T fallbackValue, HmiInheritance generatorResultState = HmiInheritance.InheritedValue)
      : base(linkProperty, targetProperty, fallbackValue)
    {
      // Only one of the two generators is ever set, depending on which constructor overload was
      // called.
      this.m_LinkedGenerator = generator;
      this.m_GeneratorResultState = generatorResultState;
    }

    /// <summary>
    /// Constructor. If the generator method does not produce any result (bool) then no default value can be produced.
    /// </summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="generator">Generator method.</param>
    /// <param name="generatorResultState">Inheritance information state from generator function.</param>
    public LinkedVariableCustomPropertyValueGenerator(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty, Func<object, object, Tuple<T, bool>> generator, HmiInheritance generatorResultState)
      : base(linkProperty, targetProperty)
    {
      this.m_LinkedGenerator = generator;
      this.m_GeneratorResultState = generatorResultState;
    }

    /// <summary>Gets property generator.</summary>
    protected Func<object, Tuple<T, bool>> Generator
    {
      get
      {
        return this.m_Generator;
      }
    }

    /// <summary>Gets linked property generator.</summary>
    protected Func<object, object, Tuple<T, bool>> LinkedGenerator
    {
      get
      {
        return this.m_LinkedGenerator;
      }
    }

    /// <summary>Set inheritance information</summary>
    /// <param name="gadget">Gadget.</param>
    /// <param name="state">State.</param>
    protected override void SetInheritanceInfo(IHmiGadget gadget, HmiInheritance state)
    {
      // Only InheritedValue is remapped. DefaultValue from the fallback path passes through as it
      // is.
      if (state == HmiInheritance.InheritedValue)
        state = this.m_GeneratorResultState;
      base.SetInheritanceInfo(gadget, state);
    }

    /// <summary>Get default value.</summary>
    /// <param name="gadget">Gadget.</param>
    /// <param name="value">Value.</param>
    /// <returns>True if the value could be produce, false if fallback value should be used instead.</returns>
    protected override bool _GetDefaultValue(IHmiGadget gadget, out object value)
    {
      // Value starts as default(T) boxed, but a false return means the caller discards it.
      value = (object) default (T);
      Tuple<T, bool> tuple;
      // The single-argument generator receives the gadget itself. The two-argument generator
      // receives the gadget plus its link target, which may be null when no link is set.
      if (this.Generator != null)
      {
        tuple = this.Generator((object) gadget);
      }
      else
      {
        // With neither generator set this always returns false, so only the fallback can produce a
        // value.
        if (this.LinkedGenerator == null)
          return false;
        tuple = this.LinkedGenerator((object) gadget, this.GetLinkedObjectFromGadget(gadget));
      }
      // A null tuple or a false Item2 means no result. Item1 is returned even if it is null, as
      // long as Item2 is true.
      if (tuple == null || !tuple.Item2)
        return false;
      value = (object) tuple.Item1;
      return true;
    }
  }
}
