/*
 * Holds one channel endpoint's name and its average, maximum and minimum cycle durations as a
 * change-notifying model. Update copies all four values from another instance, so an existing
 * object that the UI is bound to can be refreshed in place instead of being replaced.
 */
using System;
using System.Linq;

using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   /// <summary>
   /// presents endpoint's (channel) state. Endpointname and statistics 
   /// retrieved with 'PcCsope' function from deployed executable agent
   /// </summary>
   public class ChannelEndpointStateModel : PropertyChangedNotifierBase, IUpdatable<ChannelEndpointStateModel> 
   {
      /// <summary>
      /// Starts null, but the constructor sets it to "ep", so a new instance has a non-null name
      /// until Update copies in a source name.
      /// </summary>
      string m_EndpointName = null;

      TimeSpan m_AvgCycleDuration;
      TimeSpan m_MaxCycleDuration;
      TimeSpan m_MinCycleDuration;


      public string EndpointName
      {
         get { return m_EndpointName; }
         set { DoPropertyChange(ref m_EndpointName, value); }
      }

      public TimeSpan AvgCycleDuration
      {
         get { return m_AvgCycleDuration; }
         set { DoPropertyChange(ref m_AvgCycleDuration, value); }
      }

      public TimeSpan MaxCycleDuration
      {
         get { return m_MaxCycleDuration; }
         set { DoPropertyChange(ref m_MaxCycleDuration, value); }
      }

      public TimeSpan MinCycleDuration
      {
         get { return m_MinCycleDuration; }
         set { DoPropertyChange(ref m_MinCycleDuration, value); }
      }


      public ChannelEndpointStateModel()
      {
         // Placeholder name, kept until Update copies the real name from a source.
         m_EndpointName = "ep";
      }


      /// <summary>
      /// Copies every property without any check, including a null EndpointName, and always returns
      /// true. A null source throws when its properties are read.
      /// </summary>
      public bool Update(ChannelEndpointStateModel source)
      {
         this.EndpointName = source.EndpointName;
         this.AvgCycleDuration = source.AvgCycleDuration;
         this.MaxCycleDuration = source.MaxCycleDuration;
         this.MinCycleDuration = source.MinCycleDuration;

         return true;
      }

   }
}
