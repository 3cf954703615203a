/*
 * A change-notifying snapshot of a proxy service: its TCP client status, proxy id, and total and
 * free communication slots. Two Update overloads refresh it either from the concrete type or from
 * any IServiceModel.
 */
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class ProxyServiceModel : PropertyChangedNotifierBase, IServiceModel, IUpdatable<IServiceModel>, IUpdatable<ProxyServiceModel>
   {
      TcpClientStatus m_Status;
      string m_ProxyId;
      uint m_CommunicationSlotsTotal;
      uint m_CommunicationSlotsFree;

      public TcpClientStatus Status
      {
         get { return m_Status; }
         set { DoPropertyChange(ref m_Status, value); }
      }

      public string ProxyId
      {
         get { return m_ProxyId; }
         set { DoPropertyChange(ref m_ProxyId, value); }
      }

      public uint CommunicationSlotsTotal
      {
         get { return m_CommunicationSlotsTotal; }
         set { DoPropertyChange(ref m_CommunicationSlotsTotal, value); }
      }

      public uint CommunicationSlotsFree
      {
         get { return m_CommunicationSlotsFree; }
         set { DoPropertyChange(ref m_CommunicationSlotsFree, value); }
      }

      public ProxyServiceModel()
      {

      }

      /// <summary>
      /// Copies all four values and returns true. A null source changes nothing and returns false.
      /// </summary>
      public bool Update(ProxyServiceModel source)
      {
         if (source != null)
         {
            this.Status = source.Status;
            this.ProxyId = source.ProxyId;
            this.CommunicationSlotsTotal = source.CommunicationSlotsTotal;
            this.CommunicationSlotsFree = source.CommunicationSlotsFree;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Any IServiceModel that is not a ProxyServiceModel becomes null through "as", so the update
      /// returns false.
      /// </summary>
      public bool Update(IServiceModel source)
      {
         return Update(source as ProxyServiceModel);
      }
   }
}
