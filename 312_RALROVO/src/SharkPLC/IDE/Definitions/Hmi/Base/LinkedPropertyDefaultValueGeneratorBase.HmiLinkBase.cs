using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Abstract base class for linked property default value generator.
  /// </summary>
  /// <typeparam name="T">Type.</typeparam>
  public abstract class LinkedPropertyDefaultValueGeneratorBase<T> : HmiGadgetPropertyDefultValueGenerator<T>
  {
    /// <summary>
    /// This flag is kept separately because a fallback of default(T) is still a real fallback. Only
    /// the three-argument constructor sets it.
    /// </summary>
    private bool m_HasFallback;
    private T m_FallbackValue;
    private PropertyDefinitionBase<HmiLinkBase> m_LinkProperty;

    /// <summary>Gets default value.</summary>
    /// <param name="gadget">Gadget.</param>
    /// <param name="value">Default value.</param>
    /// <returns>True if a value could be found, false otherwise.</returns>
    protected abstract bool _GetDefaultValue(IHmiGadget gadget, out object value);

    /// <summary>Constructor.</summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    /// <param name="fallbackValue">Fallback value.</param>
    protected LinkedPropertyDefaultValueGeneratorBase(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty, T fallbackValue)
      : this(linkProperty, targetProperty)
    {
      // Chaining to the two-argument constructor means linkProperty is null-checked in both paths.
      this.m_HasFallback = true;
      this.m_FallbackValue = fallbackValue;
    }

    /// <summary>Constructor.</summary>
    /// <param name="linkProperty">Link property.</param>
    /// <param name="targetProperty">Target property.</param>
    protected LinkedPropertyDefaultValueGeneratorBase(PropertyDefinitionBase<HmiLinkBase> linkProperty, PropertyDefinitionBase<T> targetProperty)
      : base(targetProperty)
    {
      if (linkProperty == null)
        throw new ArgumentNullException("linkProperty");
      this.m_LinkProperty = linkProperty;
    }

    /// <summary>Gets link property.</summary>
    protected PropertyDefinitionBase<HmiLinkBase> LinkProperty
    {
      get
      {
        return this.m_LinkProperty;
      }
    }

    /// <summary>Get linked object from a gadget.</summary>
    /// <param name="gadget">Gadget.</param>
    /// <returns>Linked object or null of no link is set or an error occured.</returns>
    protected virtual object GetLinkedObjectFromGadget(IHmiGadget gadget)
    {
      if (gadget == null)
        throw new ArgumentNullException("gadget");
      // A gadget with no link set yields null, and callers treat that as "no default".
      HmiLinkBase hmiLinkBase = this.LinkProperty.Get((object) gadget);
      if (hmiLinkBase != null)
        return hmiLinkBase.TargetObject;
      return (object) null;
    }

    /// <summary>Get default value.</summary>
    /// <param name="gadget">Gadget.</param>
    /// <param name="value">Value.</param>
    /// <param name="setInheritanceInfo">Set inheritance informations or not.</param>
    /// <returns>True if a value could be found, false otherwise.</returns>
    public override bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo)
    {
      // A produced value is marked InheritedValue and a fallback is marked DefaultValue. When
      // there is no fallback, false is returned and the inheritance info is left untouched.
      if (!this._GetDefaultValue(gadget, out value))
      {
        if (!this.m_HasFallback)
          return false;
        // This cast boxes the fallback, so a reference-type fallback of null is still returned as
        // success.
        value = (object) this.m_FallbackValue;
        if (setInheritanceInfo)
          this.SetInheritanceInfo(gadget, HmiInheritance.DefaultValue);
        return true;
      }
      if (setInheritanceInfo)
        this.SetInheritanceInfo(gadget, HmiInheritance.InheritedValue);
      return true;
    }
  }
}
