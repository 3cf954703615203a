/*
 * Gathers every IPortMonitorParser export through MEF composition into one process-wide instance,
 * and looks up the parser whose assigned protocol has the same name as a given protocol.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using RALROVO.Drivers.SscpParser;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.ServiceModel;
using RALROVO.ApplicationModel.Definitions.Resources.Images;
using RALROVO.Core.Graphics;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SharkSolution;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Collections;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public sealed class PortMonitorParsers
   {
      /// <summary>
      /// Filled by ComposeParts in the constructor. Lazy delays creating each parser until its
      /// Value is read.
      /// </summary>
      [ImportMany]
      Lazy<IPortMonitorParser>[] m_PortMonitorParsers = null;             // sharkplc composition point!

      /// <summary>
      /// Created when the type is initialized. Like any instance, it composes its parts against
      /// GlobalContext.Container.
      /// </summary>
      static readonly PortMonitorParsers m_Current = new PortMonitorParsers();
      public static PortMonitorParsers Current { get { return m_Current; } }

      public PortMonitorParsers()
      {
         System.ComponentModel.Composition.AttributedModelServices.ComposeParts(GlobalContext.Container, this);
      }

      public Lazy<IPortMonitorParser>[] Parsers
      {
         get { return m_PortMonitorParsers; }
      }

      /// <summary>
      /// Always searches Current's parsers, even when called on another instance, and matches by
      /// Protocol.Name, so the first parser with that name wins. Reading Value creates each parser
      /// the search passes. The method returns null when no name matches.
      /// </summary>
      public IPortMonitorParser GetParser(Protocol protocol)
      {
         var ret = Current.Parsers.FirstOrDefault(x => x.Value.AssignedProtocol.Name == protocol.Name);
         if (ret != null)
         {
            return ret.Value;
         }

         return null;
      }
   }
}
