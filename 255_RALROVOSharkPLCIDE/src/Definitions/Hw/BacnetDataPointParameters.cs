/*
 * Defines the BACnet-specific settings a data point can carry, each as a static property
 * definition created through PropertyDefinitions.DefineSimple with a "DataPoint.Bacnet." key and a
 * typed default value. Every definition carries the ItemDefinition and
 * Definition(typeof(BacnetDataPointParameters)) attributes, which register it against this class.
 * The class has no instance state of its own. It only overrides DefiningProtocol, which ties these
 * parameters to the BACnet protocol.
 */
using System;
using System.Windows;

using RALROVO.ApplicationModel.Definitions.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Language;
using RALROVO.ApplicationModel.Definitions.Language.Types;
using RALROVO.ApplicationModel.Definitions.Xaml.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Languages;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
   public class BacnetDataPointParameters : DataPointParameters
   {
      /// <summary>
      /// Returns BacnetProtocol.Key, so these parameters belong to BACnet rather than to another
      /// DataPointParameters subclass.
      /// </summary>
      public override Protocol DefiningProtocol
      {
         get { return BacnetProtocol.Key; }
      }

      #region 0x1411 Object Type

      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<BacnetObject> ObjectTypeProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.ObjectType", BacnetObject.AnalogInput);

      /// <summary>
      /// Stored under its own key with a ushort default of 0. Nothing in this class links its value
      /// to ObjectTypeProperty.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<ushort> CustomObjectTypeProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.CustomObjectType", (ushort) 0);

      #endregion

      #region 0x1401 Object Instance

      /// <summary>
      /// The instance number is a uint, so negative values cannot be stored. It defaults to 0.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<uint> ObjectInstanceProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.ObjectInstance", (uint) 0);

      #endregion

      #region 0x1500 Property ID

      /// <summary>
      /// The default is the BacnetProperty value 0, made by a cast, which need not match a named
      /// member.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<BacnetProperty> PropertyIdProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.PropertyId", (BacnetProperty) 0);

      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<uint> CustomPropertyIdProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.CustomPropertyId", (uint) 0);

      #endregion

      #region 0x2900 Value Type

      /// <summary>
      /// The key ends in "ValueTypeProperty", unlike the shorter keys nearby. Any lookup by string
      /// must use this exact text.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<BacnetTag> ValueTypeProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.ValueTypeProperty", (BacnetTag) 0);

      /// <summary>
      /// Strict typing is on unless a data point turns it off.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<bool> StrictTypingProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.StrictTypingProperty", true);

      #endregion

      #region 0x293F Array Index

      /// <summary>
      /// Unlike the other numeric settings here, this one is a signed int, so its default of -1 can
      /// be held.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<int> ArrayIndexProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.ArrayIndex", -1);

      #endregion

      #region Priority

      /// <summary>
      /// Defaults to BacnetPriorityLevel.None rather than a numeric level.
      /// </summary>
      [ItemDefinition, Definition(typeof(BacnetDataPointParameters))]
      public static readonly PropertyDefinitionBase<BacnetPriorityLevel> PriorityProperty =
         PropertyDefinitions.DefineSimple("DataPoint.Bacnet.Priority", BacnetPriorityLevel.None);

      #endregion
   }
}
