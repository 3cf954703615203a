/*
 * Builds static metadata for the platform I/O settings of the hardware definitions in the IDE.
 * There are two kinds of entry. Type entries map each value of an I/O enum to a display label
 * through the LocalizationDictionary metadata property. Property entries give each
 * PlatformIO_Properties key a display name and a hint, keep it writable when prototyped, mark it
 * assignable, and limit assignment to the PlatformIOProtocol.Key protocol. Each entry is a static
 * readonly field built once by MetadataDefinition.Create, which takes a subject followed by
 * alternating metadata-key and value arguments.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Holds only attributed static fields and no methods. Each field carries [ItemDefinition] plus a
  /// [Definition] attribute whose type argument matches what Create describes: typeof(Type) for
  /// enum label maps and typeof(PropertyDefinitionBase) for property keys. When adding an entry,
  /// keep that attribute pairing, and keep the argument list in key, value order so that every
  /// value follows the key it belongs to.
  /// </summary>
  static class PropertiesMetadata
  {
    /// <summary>
    /// Labels the two pin directions, Input and Output. The cast on LocalizationDictionary types
    /// the key as taking a Dictionary&lt;Object, String&gt;, which is the type of the map passed
    /// after it. A direction value missing from the map has no entry here.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOPinDirectionMeta = MetadataDefinition.Create(typeof(PlatformIOPinDirection),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOPinDirection.Input,  GT._("Input")  },
        { PlatformIOPinDirection.Output, GT._("Output") },
      });

    /// <summary>
    /// Describes the PinDirection property. Its values are the PlatformIOPinDirection members
    /// labelled above. The four trailing pairs keep it editable on prototyped items and assignable
    /// only for PlatformIOProtocol.Key. Every later property entry repeats this same tail.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPinDirectionPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PinDirection,
        MetadataProperties.DisplayName, GT._("Pin Direction"),
        MetadataProperties.Hint, GT._("Pin Direction"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the Channel property. Display name and hint share one text, and no Limits pair is
    /// given, so this entry sets no numeric range.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformChannelPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.Channel,
        MetadataProperties.DisplayName, GT._("Channel Number"),
        MetadataProperties.Hint, GT._("Channel Number"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Labels the two conversion modes, OneShot and Continuous, for the enum used by the
    /// ConversionMode property below.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOConversionModeMeta = MetadataDefinition.Create(typeof(PlatformIOConversionMode),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOConversionMode.OneShot,    GT._("One-Shot")    },
        { PlatformIOConversionMode.Continuous, GT._("Continuous") },
      });

    /// <summary>
    /// Describes the ConversionMode property. It is paired with the PlatformIOConversionMode label
    /// map above by subject, not by any reference between the two fields.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOConversionModePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.ConversionMode,
        MetadataProperties.DisplayName, GT._("Conversion Mode"),
        MetadataProperties.Hint, GT._("Conversion Mode"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Labels the four PlatformIOMpc342xSampleRate values. Each label pairs a sample rate with its
    /// bit width, so the drop-down shows both the rate and the resolution a choice gives.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOMpc342xSRModeMeta = MetadataDefinition.Create(typeof(PlatformIOMpc342xSampleRate),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOMpc342xSampleRate.Rate240_12b, GT._("240 Sps (12 bit)")     },
        { PlatformIOMpc342xSampleRate.Rate60_14b,  GT._("60 Sps (14 bit)")      },
        { PlatformIOMpc342xSampleRate.Rate15_16b,  GT._("15 Sps (16 bit)")      },
        { PlatformIOMpc342xSampleRate.Rate4_18b,   GT._("3.75 Sps (18 bit)")    },
      });

    /// <summary>
    /// Describes the Mpc342xSampleRateMode property. Its values come from the sample-rate enum
    /// labelled just above.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOMpc342xSRPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.Mpc342xSampleRateMode,
        MetadataProperties.DisplayName, GT._("Sample Rate (mpc342x)"),
        MetadataProperties.Hint, GT._("Sample Rate (mpc342x)"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Labels all five PlatformIOPinIOType values, from Floating through Pwm. A sixth enum member
    /// would have no label unless it is added to this map.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOPinIOType = MetadataDefinition.Create(typeof(PlatformIOPinIOType),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOPinIOType.Floating,  GT._("Floating")   },
        { PlatformIOPinIOType.PullUp,    GT._("Pull Up")    },
        { PlatformIOPinIOType.PullDown,  GT._("Pull Down")  },
        { PlatformIOPinIOType.PushPull,  GT._("Push-Pull")  },
        { PlatformIOPinIOType.Pwm,       GT._("PWM")        },
      });

    /// <summary>
    /// Labels the four pin functions: plain GPIO and three counter modes that differ by which
    /// signal edge they count (rising, falling or both).
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOPinFunction = MetadataDefinition.Create(typeof(PlatformIOPinFunction),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOPinFunction.Gpio,                  GT._("GPIO")                       },
        { PlatformIOPinFunction.CounterRisingEdge,     GT._("Counter (Rising Edge)")      },
        { PlatformIOPinFunction.CounterFallingEdge,    GT._("Counter (Falling Edge)")     },
        { PlatformIOPinFunction.CounterBothEdge,       GT._("Counter (Both Edges)")       },
      });

    /// <summary>
    /// Describes the PinIOType property, whose choices are the five labelled pin I/O types.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPinIOTypePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PinIOType,
        MetadataProperties.DisplayName, GT._("Pin I/O Type"),
        MetadataProperties.Hint, GT._("Pin I/O Type"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the PinFunction property, using the GPIO and counter labels defined above.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPinFunctionPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PinFunction,
        MetadataProperties.DisplayName, GT._("Pin Function"),
        MetadataProperties.Hint, GT._("Pin Function"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the PwmFrequency property. The unit appears only in the display name, "[Hz]". The
    /// hint omits it, and no Limits pair bounds the value.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPwmFrequencyPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PwmFrequency,
        MetadataProperties.DisplayName, GT._("PWM Frequency [Hz]"),
        MetadataProperties.Hint, GT._("PWM Frequency"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the PwmResolution property, given in bits according to its display name. No range
    /// is set on this entry.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPwmResolutionPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PwmResolution,
        MetadataProperties.DisplayName, GT._("PWM Resolution [bits]"),
        MetadataProperties.Hint, GT._("PWM Resolution"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the AutoIncrement property, with identical display name and hint.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOAutoIncrementPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.AutoIncrement,
        MetadataProperties.DisplayName, GT._("Auto increment"),
        MetadataProperties.Hint, GT._("Auto increment"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the SleepMode property, with identical display name and hint.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOSleepModePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.SleepMode,
        MetadataProperties.DisplayName, GT._("Sleep mode"),
        MetadataProperties.Hint, GT._("Sleep mode"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the Invert property. Like the other plain properties, it is writable when
    /// prototyped and assignable only for PlatformIOProtocol.Key.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOInvertPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.Invert,
        MetadataProperties.DisplayName, GT._("Invert"),
        MetadataProperties.Hint, GT._("Invert"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Labels only Pull Up and Push-Pull for the PlatformIOPinIOTypeSimple type. The dictionary
    /// keys are written as PlatformIOPinIOType members, so the map offers two of the five choices
    /// that the full pin I/O type map offers.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    static readonly MetadataDefinition m_PlatformIOPinIOTypeSimple = MetadataDefinition.Create(typeof(PlatformIOPinIOTypeSimple),
      (PropertyDefinitionBase<Dictionary<Object, String>>)MetadataBaseProperties.LocalizationDictionary, new Dictionary<Object, String>
      {
        { PlatformIOPinIOType.PullUp,    GT._("Pull Up")    },
        { PlatformIOPinIOType.PushPull,  GT._("Push-Pull")  },
      });

    /// <summary>
    /// Describes the PinIOTypeSimple property. It sits beside PinIOType as a separate key with its
    /// own two-entry label map.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPinIoTypeSimplePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.PinIOTypeSimple,
        MetadataProperties.DisplayName, GT._("Pin I/O Type (Simple)"),
        MetadataProperties.Hint, GT._("Pin I/O Type (Simple)"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes Pca9685OutNE. This is the first entry with an extra Limits pair:
    /// AssignablePropertyLimits(0.0, 2.0) sets a range of 0 to 2, given as doubles like every limit
    /// in this class.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPca9685OutNePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.Pca9685OutNE,
        MetadataProperties.DisplayName, GT._("PCA9685 OUTNE"),
        MetadataProperties.Hint, GT._("PCA9685 OUTNE"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key },
        AssignableMetaProperties.Limits, new AssignablePropertyLimits(0.0, 2.0));

    /// <summary>
    /// Describes Prescaler. The hint states its formula: with a 25 MHz base clock and a 50 Hz
    /// update rate, 25,000,000 / (4096 × 50) = 122.07, and subtracting 1 gives about 121. This
    /// entry has no Limits pair, so the formula appears only in the hint text.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOPrescalerPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.Prescaler,
        MetadataProperties.DisplayName, GT._("Prescaler"),
        MetadataProperties.Hint, GT._("Prescaler (base clock 25 MHz, value = 25 MHZ / (4096 x update_rate) - 1)"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes OutputOnTime. Limits of 0.0 to 4095.0 match the range the hint states. 4095 is
    /// 2^12 − 1, the top count in the same 4096-step cycle the Prescaler hint divides by.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOOutputOnTimePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.OutputOnTime,
        MetadataProperties.DisplayName, GT._("Output On Time"),
        MetadataProperties.Hint, GT._("Output On Time (time when output pin is asserted - valid value 0-4095)"),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key },
        AssignableMetaProperties.Limits, new AssignablePropertyLimits(0.0, 4095.0));

    /// <summary>
    /// Describes BufferInitializationValue. It has a display name, assignability, and the protocol
    /// restriction, but no Limits pair.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOBufferInitializationValuePropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.BufferInitializationValue,
        MetadataProperties.DisplayName, GT._("Buffer Initialization Value"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the first of four numbered UsintParameter entries. They differ only in their key
    /// and in the number appended to the display name.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOUsintParameterPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.UsintParameter,
        MetadataProperties.DisplayName, GT._("Usint Parameter"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the second Usint parameter. It uses the same metadata tail as the first.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOUsintParameter2PropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.UsintParameter2,
        MetadataProperties.DisplayName, GT._("Usint Parameter 2"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the third Usint parameter. It is writable when prototyped and assignable for
    /// PlatformIOProtocol.Key.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOUsintParameter3PropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.UsintParameter3,
        MetadataProperties.DisplayName, GT._("Usint Parameter 3"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the fourth and last Usint parameter. Adding a fifth would need both a new
    /// PlatformIO_Properties key and a field like this one.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOUsintParameter4PropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.UsintParameter4,
        MetadataProperties.DisplayName, GT._("Usint Parameter 4"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });

    /// <summary>
    /// Describes the single UintParameter entry. It closes the class and, like the Usint entries,
    /// sets no numeric range.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    static readonly MetadataDefinition platformIOUintParameterPropertyMeta = MetadataDefinition.Create(
      PlatformIO_Properties.UintParameter,
        MetadataProperties.DisplayName, GT._("Uint Parameter"),
        MetadataProperties.Hint, GT._(""),
        MetadataProperties.IsWritableWhenPrototyped, true,
        AssignableMetaProperties.IsAssignable, true,
        AssignableMetaProperties.AssignableForProtocols, new Protocol[] { PlatformIOProtocol.Key });
  }
}
