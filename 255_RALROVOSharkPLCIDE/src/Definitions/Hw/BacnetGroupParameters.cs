/*
 * Gives the BACnet form of a read or write group. It reports BacnetProtocol.Key as its protocol
 * and names BacnetDataPointParameters as the data point parameter type it matches. It also
 * replaces two of the base group property definitions with BACnet versions under "Group.Bacnet."
 * keys.
 */
using System;

using RALROVO.ApplicationModel.Definitions.ComponentModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
   /// <summary>
   /// Provides the details for an individual protocol specific read or write group.
   /// </summary>
   public class BacnetGroupParameters : GroupParameters
   {
      public override Protocol DefiningProtocol
      {
         get { return BacnetProtocol.Key; }
      }

      /// <summary>
      /// Groups of this kind pair with data points whose parameters are BacnetDataPointParameters.
      /// </summary>
      public override Type MatchParameterType
      {
         get { return typeof( BacnetDataPointParameters); }
      }

      /// <summary>
      /// The new modifier hides the base GroupActionProperty. Access through this class gets this
      /// definition, while access through GroupParameters still gets the base field.
      /// </summary>
      [ItemDefinition, Definition( typeof( BacnetGroupParameters ) )]
      public new static readonly PropertyDefinitionBase<GroupAction> GroupActionProperty =
         PropertyDefinitions.DefineSimple("Group.Bacnet.GroupAction", (GroupAction) 0 );

      /// <summary>
      /// Also hides a base field. The default is MultipleQuery, not the enum value 0.
      /// </summary>
      [ItemDefinition, Definition( typeof( BacnetGroupParameters ) )]
      public new static readonly PropertyDefinitionBase<BacnetGroupQueryMode> GroupQueryModeProperty =
         PropertyDefinitions.DefineSimple("Group.Bacnet.GroupQueryMode", BacnetGroupQueryMode.MultipleQuery );
   }
}
