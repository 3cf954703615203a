/*
 * A change-notifying status for a history recording service: TCP status, number of records saved,
 * times of the last save, last request and last saved record, and the storage in use together with
 * a translated name for it. Two Update overloads refresh it either from the concrete type or from
 * any IServiceModel.
 */
using System;

using RALROVO.Core.Utility;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
   public class TorsaRixServiceModel : PropertyChangedNotifierBase, IServiceModel, IUpdatable<IServiceModel>, IUpdatable<TorsaRixServiceModel>
   {
      TcpClientStatus m_Status;
      uint m_RecordsSaved;
      DateTime m_LastSaveTime;
      DateTime m_LastRequestTime;
      HistoryStorage m_ActualStorage;
      DateTime m_LastSavedRecordTime;

      public TcpClientStatus Status
      {
         get { return m_Status; }
         set { DoPropertyChange(ref m_Status, value); }
      }

      public uint RecordsSaved
      {
         get { return m_RecordsSaved; }
         set { DoPropertyChange(ref m_RecordsSaved, value); }
      }

      public DateTime LastSaveTime
      {
         get { return m_LastSaveTime; }
         set { DoPropertyChange(ref m_LastSaveTime, value); }
      }

      public DateTime LastRequestTime
      {
         get { return m_LastRequestTime; }
         set { DoPropertyChange(ref m_LastRequestTime, value); }
      }

      public HistoryStorage ActualStorage
      {
         get { return m_ActualStorage; }
         set 
         { 
            DoPropertyChange(ref m_ActualStorage, value);
            // ActualStorageLocalised is derived from this field, so its change is announced
            // together with it.
            RaisePropertyChanged("ActualStorageLocalised");
         }
      }

      /// <summary>
      /// Maps each listed HistoryStorage value to a text through GT._. For example, InternalNoSD
      /// gives "Internal (SD card unavailable)". Any value not listed gives an empty string.
      /// </summary>
      public string ActualStorageLocalised
      {
         get
         {
            switch (m_ActualStorage)
            {
               case HistoryStorage.Unknown:
                  return GT._("Unknown");
               case HistoryStorage.Internal:
                  return GT._("Internal");
               case HistoryStorage.SDCard:
                  return GT._("SD card");
               case HistoryStorage.InternalNoSD:
                  return GT._("Internal (SD card unavailable)");
               default:
                  return "";
            }
         }
      }

      public DateTime LastSavedRecordTime
      {
         get { return m_LastSavedRecordTime; }
         set { DoPropertyChange(ref m_LastSavedRecordTime, value); }
      }

      public TorsaRixServiceModel()
      {
      }

      /// <summary>
      /// Copies all six values and returns true. ActualStorage goes through its setter, so the
      /// translated storage name is announced too. A null source changes nothing and returns false.
      /// </summary>
      public bool Update(TorsaRixServiceModel source)
      {
         if (source != null)
         {
            this.Status = source.Status;
            this.RecordsSaved = source.RecordsSaved;
            this.LastSaveTime = source.LastSaveTime;
            this.LastRequestTime = source.LastRequestTime;
            this.ActualStorage = source.ActualStorage;
            this.LastSavedRecordTime = source.LastSavedRecordTime;
            return true;
         }
         return false;
      }

      public bool Update(IServiceModel source)
      {
         // Any IServiceModel that is not a TorsaRixServiceModel becomes null through "as", so the
         // update returns false.
         return Update(source as TorsaRixServiceModel);
      }

   }
}
