using System;

using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
  /// <summary>
  /// Used to generate a default value for a specific property based on the given target-object of a specific link.
  /// </summary>
  public abstract class LinkedPropertyDefaultValueGeneratorBase<TValue, THmiLink> : HmiGadgetPropertyDefultValueGenerator<TValue>
    where THmiLink : IHmiLinkBase
  {
    /// <summary>
    /// Only the constructor taking a fallback value sets this, so a default of TValue passed as
    /// fallback still counts as a fallback.
    /// </summary>
    bool m_HasFallback;
    TValue m_FallbackValue;

    PropertyDefinitionBase<THmiLink> m_LinkProperty;

    /// <summary>
    /// Method that must be overridden to calculate the new default value from the gadget itself and
    /// the target-object of the linked variable.
    /// </summary>
    protected abstract bool _GetDefaultValue(IHmiGadget gadget, out object value);
    /// <summary>
    /// Givces access to the property, that is used in the gadget to link to a specific variable.
    /// </summary>
    protected PropertyDefinitionBase<THmiLink> LinkProperty
    {
      get { return m_LinkProperty; }
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedPropertyDefaultValueGeneratorBase{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable, the target-property to manipulate using this
    /// generator and a fallback-value, that is used if the other calculations fail.
    /// </summary>
    protected LinkedPropertyDefaultValueGeneratorBase(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty, TValue fallbackValue)
      : base(targetProperty)
    {
      // initialize some members
      m_HasFallback = true;
      // The fallback is stored before the null check, but an exception still leaves no usable
      // instance.
      m_FallbackValue = fallbackValue;

      if (linkProperty == null)
        throw new ArgumentNullException("linkProperty");

      m_LinkProperty = linkProperty;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LinkedPropertyDefaultValueGeneratorBase{TValue, THmiLink}"/> class
    /// with the property on the gadget to retrieve the linked variable and the target-property to manipulate using this
    /// generator.
    /// </summary>
    protected LinkedPropertyDefaultValueGeneratorBase(PropertyDefinitionBase<THmiLink> linkProperty, PropertyDefinitionBase<TValue> targetProperty)
      : base(targetProperty)
    {
      if (linkProperty == null)
        throw new ArgumentNullException("linkProperty");

      m_LinkProperty = linkProperty;
    }

    /// <summary>
    /// Tries to get the linked target-object from the given gadget.
    /// </summary>
    protected virtual object GetLinkedObjectFromGadget(IHmiGadget gadget)
    {
      if (gadget == null)
        throw new ArgumentNullException("gadget");

      // get the link property from the gadget
      THmiLink hmiLink = LinkProperty.Get(gadget);
      // A gadget whose link property is unset yields null, so derived generators must accept a
      // null target object.
      if (hmiLink != null)
        return hmiLink.TargetObject;

      return null;
    }

    /// <summary>
    /// Returns false only when the derived calculation fails and no fallback was given; with a
    /// fallback this always returns true.
    /// </summary>
    public override bool GetDefaultValue(IHmiGadget gadget, out object value, bool setInheritanceInfo)
    {
      // call the implementation of this method in inherited types to retrieve the default value
      if (!_GetDefaultValue(gadget, out value))
      {
        // Without a fallback, value keeps whatever the derived implementation assigned, and no
        // inheritance info is recorded.
        if (m_HasFallback == false)
          return false;

        // if a fallback-value is given, use it...
        value = m_FallbackValue;
        // ... set inheritance info
        if (setInheritanceInfo == true)
          SetInheritanceInfo(gadget, HmiInheritance.DefaultValue);
        // ... never return false
        return true;
      }

      // set inheritance info
      if (setInheritanceInfo == true)
        SetInheritanceInfo(gadget, HmiInheritance.InheritedValue);

      return true;
    }
  }


}
