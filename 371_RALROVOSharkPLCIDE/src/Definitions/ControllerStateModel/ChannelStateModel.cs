/*
 * Holds one channel's name, its packet and byte counters, its per-endpoint states and a queue of
 * port monitor entries for a controller. Update first copies the counters and then reconciles the
 * endpoint list through UpdateList. Only when that call reports new data does it move the source's
 * queued port monitor entries into this queue, which empties the source queue. PacketErrorRatio is
 * not stored; it is computed from the sent and wrong counts each time it is read.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   /// <summary>
   /// presents channel state. channel and statistics retrieved with
   /// 'PcCsope' function from deployed executable agent
   /// </summary>
   public class ChannelStateModel : PropertyChangedNotifierBase, IUpdatable<ChannelStateModel>
   {
      /// <summary>
      /// Taken once from GetRefSafe in the constructor; the Controller property yields null when
      /// this reference is null.
      /// </summary>
      readonly ItemReference m_Controller;
      string m_ChannelName = null;

      uint m_PacketSent = 0;
      uint m_PacketReceived = 0;
      uint m_PacketWrong = 0;
      uint m_BytesSent = 0;
      uint m_BytesReceived = 0;


      public Item Controller
      {
         get { return m_Controller == null ? null : m_Controller.Element; }
      }

      public string ChannelName
      {
         get { return m_ChannelName; }
         set { DoPropertyChange(ref m_ChannelName, value); }
      }

      public uint PacketSent
      {
         get { return m_PacketSent; }
         set 
         { 
            DoPropertyChange(ref m_PacketSent, value);
            // PacketErrorRatio is derived from this counter, so its change is announced here and
            // in the PacketWrong setter; the other counters do not affect it.
            RaisePropertyChanged("PacketErrorRatio");
         }
      }

      public uint PacketReceived
      {
         get { return m_PacketReceived; }
         set { DoPropertyChange(ref m_PacketReceived, value); }
      }

      public uint PacketWrong
      {
         get { return m_PacketWrong; }
         set 
         { 
            DoPropertyChange(ref m_PacketWrong, value);
            RaisePropertyChanged("PacketErrorRatio");
         }
      }

      public uint BytesSent
      {
         get { return m_BytesSent; }
         set { DoPropertyChange(ref m_BytesSent, value); }
      }

      public uint BytesReceived
      {
         get { return m_BytesReceived; }
         set { DoPropertyChange(ref m_BytesReceived, value); }
      }

      /// <summary>
      /// Percentage of wrong packets among sent packets, capped at 100. For example, 5 wrong of 200
      /// sent gives 2.5. 7 wrong of 3 sent returns 100, and 0 sent with 0 wrong returns 0 without
      /// dividing.
      /// </summary>
      public double PacketErrorRatio
      {
         get
         {
            if (m_PacketWrong > m_PacketSent)
            {
               return 100.0;
            }
            else if(m_PacketSent > 0)
            {
               return (100.0 * m_PacketWrong / m_PacketSent);
            }
            else
            {
               return 0.0;
            }
         }
      }

      public IObservableList<ChannelEndpointStateModel> EndpointStates { get; private set; }

      public ObservableQueue<PortMonitorEntry> PortMonitorEntries 
      {
         get;
         private set;
      }

      /// <summary>
      /// Both collections are created here and have private setters, so bindings to them are never
      /// cut by replacement.
      /// </summary>
      public ChannelStateModel(Item controller)
      {
         EndpointStates = new ObservableCollectionImpl<ChannelEndpointStateModel>();
         PortMonitorEntries = new ObservableQueue<PortMonitorEntry>();
         m_Controller = controller.GetRefSafe();
      }


      bool IUpdatable<ChannelStateModel>.Update(ChannelStateModel source)
      {
         this.ChannelName = source.ChannelName;
         this.PacketSent = source.PacketSent;
         this.PacketReceived = source.PacketReceived;
         this.PacketWrong = source.PacketWrong;
         this.BytesSent = source.BytesSent;
         this.BytesReceived = source.BytesReceived;

         // The lambda ignores the old element and builds a fresh endpoint model filled from the
         // new one. The boolean that UpdateList returns decides whether the port monitor entries
         // are moved.
         bool isNewData = this.EndpointStates.UpdateList(source.EndpointStates, (old, @new) => { old = new ChannelEndpointStateModel(); Updater.Update(old, @new); return old; });

         if (isNewData)
         {
            // Drains the source queue in order into this queue, so each entry is moved once. When
            // isNewData is false, the entries stay queued in the source.
            while (source.PortMonitorEntries.Count > 0)
            {
               var value = source.PortMonitorEntries.Dequeue();
               this.PortMonitorEntries.Enqueue(value);
            }
         }

         return isNewData;
      }

   }
}
