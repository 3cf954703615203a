/*
 * Identifies the BACnet server protocol to the hardware model. It has the kind
 * "servercommunication" and the name "BACnetServer", lists the UDP link protocol as its only
 * co-protocol, and is exposed through one static Key instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.MessageModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel {

   public class BacnetServerProtocol : Protocol {

	   public override string Kind {
		  get { return "servercommunication"; }
	   }

      public override string Name
      {
	      get { return "BACnetServer"; }
      }
		 
		/// <summary>
		/// Single shared instance; BacnetDeviceParameters.DefiningProtocol returns this object.
		/// </summary>
		public static readonly Protocol Key = new BacnetServerProtocol();
	
		private Protocol[] m_SupportedCoProtocols = new[] {
		    UdpLinkProtocol.Key
	    };

      public override IEnumerable<Protocol> SupportedCoProtocols {
        get { return m_SupportedCoProtocols; }
      }
   }
}
