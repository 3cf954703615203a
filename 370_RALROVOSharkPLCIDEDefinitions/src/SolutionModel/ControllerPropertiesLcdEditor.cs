/*
 * Declares the controller's LCD settings as document properties. The single property
 * Controller.Lcd holds an LcdParameters object, and that type declares three aggregable child
 * properties (menu path, backlight delay and scroll speed) with their defaults. All four
 * definitions carry the same flags: SaveAsSchedule, AffectState and SaveInDesignMode. The metadata
 * class later in the document refers to these static fields to attach display names, hints and
 * grid order.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
 /// <summary>
 /// LcdParams gets null as its default value and a lambda that returns a new LcdParameters on each
 /// call, so every call yields a separate instance rather than one shared object.
 /// </summary>
 public static class ControllerPropertiesLcdEditor
 {
  // ------ Controller.Lcd ------

  [ItemDefinition]
  [Definition("controller")]
  public static readonly PropertyDefinitionBase<LcdParameters> LcdParams = 
          PropertyDefinitions.DefineSimple<LcdParameters>
   ("Controller.Lcd", null, (x) => { return new LcdParameters(); },
     PropertyFlags.SaveAsSchedule | PropertyFlags.AffectState | PropertyFlags.SaveInDesignMode);
 } // class ControllerPropertiesLcdEditor    

 // =============================================================================================

 public sealed class LcdParameters : Parameters
 {
  /// <summary>
  /// The LcdParams factory lambda calls this constructor. The child values are not stored here but
  /// come from the static definitions below, which default to a null menu path, a 30-second
  /// backlight delay and a scroll speed of 5.
  /// </summary>
  public LcdParameters()
  {
  }

  // ------ Controller.Lcd.LcdMenuPath ------

  [ItemDefinition]
  [Definition(typeof(LcdParameters))]
  public static readonly PropertyDefinitionBase<string> LcdMenuPath =
         PropertyDefinitions.DefineAggregable<string>
   ("Controller.Lcd.LcdMenuPath", null, null,
     PropertyFlags.SaveAsSchedule | PropertyFlags.AffectState | PropertyFlags.SaveInDesignMode);

  // ------ Controller.Lcd.BacklightDelay ------

  [ItemDefinition]
  [Definition(typeof(LcdParameters))]
  public static readonly PropertyDefinitionBase<TimeSpan> BacklightDelay =
         PropertyDefinitions.DefineAggregable<TimeSpan>
   ("Controller.Lcd.BacklightDelay", TimeSpan.FromSeconds(30), null,
     PropertyFlags.SaveAsSchedule | PropertyFlags.AffectState | PropertyFlags.SaveInDesignMode);

  // ------ Controller.Lcd.ScrollSpeed ------

  [ItemDefinition]
  [Definition(typeof(LcdParameters))]
  public static readonly PropertyDefinitionBase<int> ScrollSpeed =
         PropertyDefinitions.DefineAggregable<int>
   ("Controller.Lcd.ScrollSpeed", 5, null,
     PropertyFlags.SaveAsSchedule | PropertyFlags.AffectState | PropertyFlags.SaveInDesignMode);
 } // class LcdParameters 
} // namespace
