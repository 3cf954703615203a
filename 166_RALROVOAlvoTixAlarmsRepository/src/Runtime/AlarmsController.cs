/*
 * Turns alarm state changes into reactions. LoadConfiguration reads a reaction configuration,
 * builds one AlarmItem per definition, and opens the GSM modem. The internal handlers such as
 * AlarmRaised take an AlarmItem: on raise, each item's mode picks individual or common settings,
 * mail and SMS go to the messaging thread's queues and sounds to the sound player. Acknowledge and
 * cancel remove the queued sound, and acknowledge and reset release the item's SMS alarm id; each
 * handler also fires its matching event.
 */
using System;
using System.Xml.Serialization;
using System.Net.Mail;
using System.IO.Ports;
using System.Collections;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.GSMSMS;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime {
	public class AlarmsController {
		/// <summary>
		/// Null until LoadConfiguration runs; the handlers that resolve common settings expect it
		/// to be loaded.
		/// </summary>
		private ReactionConfiguration m_reaction_configuration = null;
		/// <summary>
		/// Maps a variable's AccessGUID to its AlarmItem; LoadConfiguration clears and refills it
		/// under m_sync_root.
		/// </summary>
		private System.Collections.Hashtable m_alarms_to_check;

		private MessagingThread mMessagingThread;
		private ConnectionsManager mConnectionsManager;

		public delegate void AlarmActionDelegate(AlarmItem item);
		public event AlarmActionDelegate OnAlarmRaised;
		public event AlarmActionDelegate OnAlarmReRaised;
		public event AlarmActionDelegate OnAlarmAcknowledged;
		public event AlarmActionDelegate OnAlarmReset;
		public event AlarmActionDelegate OnAlarmCanceled;

		public enum GSMState {
			OK,
			Error,
			NoGSM,
			// States the touchscreen (211) shows.
			PowerSaving, OutOfService, Initializing
		}
		
		// flag, if changed the values are refreshed
		private bool m_changed = false;

		// flag for sound reaction
		private bool m_sound_enabled = false;
		// flag for sms reaction
		private bool m_sms_enabled = false;
		// flag for mail reaction
		private bool m_mail_enabled = false;
				
 		private SoundFilePlayer m_sound_player;

		/// <summary>
		/// Issues the numeric ids that prefix SMS texts; they are released again on acknowledge or
		/// reset.
		/// </summary>
		private AlarmsIDManipulation mAlarmsId;

		public AlarmsIDManipulation AlarmsID {
			get { return mAlarmsId; }
		}

		/// <summary>
		/// Reads and writes the player's field directly; returns "" and ignores assignments when
		/// there is no player.
		/// </summary>
		public string DefaultWavFilesPath {
			get { 
				if(m_sound_player != null)
				{
					return m_sound_player.m_default_wav_files_path; 
				}
				else
				{
					return "";
				}
			}
			set { 
				if(m_sound_player != null)
				{
					m_sound_player.m_default_wav_files_path = value; 
				}
			}
		}

		/// <summary>
		/// NoGSM unless a configuration is loaded with a COM port above zero; otherwise the
		/// messaging thread's error flag chooses Error or OK, and the other GSMState values are not
		/// returned here.
		/// </summary>
		public GSMState GSMStatus {
			get {
				if ((m_reaction_configuration != null) && (m_reaction_configuration.CommonGsmModemSettings.ComPort > 0)) {
					return (mMessagingThread.GSMModemError ? GSMState.Error : GSMState.OK);
				} else {
					return GSMState.NoGSM;
				}
			}
		}

		public bool SoundEnabled {
			get { return m_sound_enabled; }
			set { m_sound_enabled = value; }
		}		
		public bool SMSEnabled {
			get { return m_sms_enabled; }
			set { m_sms_enabled = value; }
		}
		public bool MailEnabled {
			get { return m_mail_enabled; }
			set { m_mail_enabled = value; }
		}
		
		private object m_sync_root = new object();
		/// <summary>
		/// All three reaction kinds start enabled; the messaging thread is created here but runs
		/// only after StartMessagingThread.
		/// </summary>
		public AlarmsController(ConnectionsManager connectionsManager) {
			m_sound_player = new SoundFilePlayer();

			mMessagingThread = new MessagingThread(this, connectionsManager);
			mConnectionsManager = connectionsManager;

			m_sms_enabled = true;
			m_mail_enabled = true;
			m_sound_enabled = true;
			
			m_alarms_to_check = new System.Collections.Hashtable();

			mAlarmsId = new AlarmsIDManipulation();
		}
		
		/// <summary>
		/// The same object that Changed and LoadConfiguration lock on.
		/// </summary>
		public object SyncRoot {
			get { return m_sync_root;}
		}

		public System.Collections.Hashtable AlarmsToCheck {
			get { return m_alarms_to_check;}
		}
		
		public bool Changed {
			get { lock(m_sync_root) {
						return m_changed;
				  }}
			set { lock(m_sync_root) {
						m_changed = value;
				  }}
		}

		public ReactionConfiguration AlarmReactionConfiguration
		{
			get
			{
				return m_reaction_configuration;
			}
		}

		public void LoadConfiguration(string file_name, bool tryNameMatch)
		{
			lock(m_sync_root) {
				// clear all items
				m_alarms_to_check.Clear();				
				m_reaction_configuration = ReactionConfiguration.LoadFromXML(file_name, null, tryNameMatch);
				
				// fill the alarms for checking
				foreach(ReactionDefinition item in m_reaction_configuration.Items)
				{
					// Definitions without a variable are skipped, and a later definition with an
					// AccessGUID already present is dropped, so the first one wins.
					if(item.Variable != null) 
					{
						AlarmItem new_item = new AlarmItem(this, item.Variable.EngineVariable, item);
                        if (!m_alarms_to_check.Contains(item.Variable.AccessGUID))
                        {
                            new_item.VariableId = $"svc://{m_reaction_configuration.GetVariableConnectionId((Guid)item.Variable.EngineVariable.GUID)}/{item.Variable.EngineVariable.GUID}";
                            m_alarms_to_check.Add(item.Variable.AccessGUID, new_item);
                        }
					}
				}
				
				// The modem is opened with the common GSM settings on every load, still inside the
				// lock.
				mMessagingThread.OpenGsmModem(	m_reaction_configuration.CommonGsmModemSettings.ComPort,
												m_reaction_configuration.CommonGsmModemSettings.BaudRate,
												m_reaction_configuration.CommonGsmModemSettings.Pin,
												m_reaction_configuration.CommonGsmModemSettings.ModemKind);
			}
		}

		public void RefreshAlarmReactions()
		{
			m_sound_player.RefreshSoundQueue();
		}

		#region Control
		/// <summary>
		/// With a null item or the channel switched off there is no reaction; otherwise Mode Common
		/// uses the configuration's common settings, Individual the item's own, and None yields
		/// null. The SMS and sound versions below follow the same rule.
		/// </summary>
		private MailSettings GetAppropriateMailSettings(AlarmItem item)
		{
			if((item == null) || (!m_mail_enabled))
			{
				return null;
			}
			MailSettings ret_val = null;
			switch(item.IndividualMailSettings.Mode)
			{
				case UsedSettings.Common:
					ret_val = m_reaction_configuration.CommonMailSettings;
					break;
				case UsedSettings.Individual:
					ret_val = item.IndividualMailSettings;
					break;
				default:
					ret_val = null;
					break;
			}
			return ret_val;
		}

		private SMSSettings GetAppropriateSMSSettings(AlarmItem item)
		{
			if((item == null) || (!m_sms_enabled))
			{
				return null;
			}
			SMSSettings ret_val = null;
			switch(item.IndividualSMSSettings.Mode)
			{
				case UsedSettings.Common:
					ret_val = m_reaction_configuration.CommonSMSSettings;
					break;
				case UsedSettings.Individual:
					ret_val = item.IndividualSMSSettings;
					break;
				default:
					ret_val = null;
					break;
			}
			return ret_val;
		}

		private SoundSettings GetAppropriateSoundSettings(AlarmItem item)
		{
			if((item == null) || (!m_sound_enabled))
			{
				return null;
			}
			SoundSettings ret_val = null;
			switch(item.IndividualSoundSettings.Mode)
			{
				case UsedSettings.Common:
					ret_val = m_reaction_configuration.CommonSoundSettings;
					break;
				case UsedSettings.Individual:
					ret_val = item.IndividualSoundSettings;
					break;
				default:
					ret_val = null;
					break;
			}
			return ret_val;
		}

		/// <summary>
		/// Status bits are read from the variable's Int64 value: 256 active, 512 acknowledged, 1024
		/// memory, and each dont_care flag disables its bit's test. E.g. value 768 counts for
		/// active=true, acknowledged=true, memory=false.
		/// </summary>
		public int GetAlarmsCount(bool active, bool acknowledged, bool memory, bool dont_care_active, bool dont_care_acknowledged, bool dont_care_memory)
		{
			int count = 0;
			foreach(DictionaryEntry entry in m_alarms_to_check)
			{
				AlarmItem item = entry.Value as AlarmItem;
				if(item != null)
				{
					bool i_active = ((item.Variable.GetInt64Value() & 256L) == 256L);
					bool i_acknowledged = ((item.Variable.GetInt64Value() & 512L) == 512L);
					bool i_memory = ((item.Variable.GetInt64Value() & 1024L) == 1024L);
					if((i_active == active) || (dont_care_active))
					{
						if((i_acknowledged == acknowledged) || (dont_care_acknowledged))
						{
							if((i_memory == memory) || (dont_care_memory))
							{
								count++;
							}
						}
					}
				}
			}
			return count;
		}
		#endregion
		#region alarm events handling
		/// <summary>
		/// Linear search by the variable's GUID rather than by the table key; returns null when
		/// nothing matches.
		/// </summary>
		public AlarmItem GetAlarmItem(Guid guid) {
            foreach (DictionaryEntry entry in m_alarms_to_check) {
                AlarmItem alarmItem = entry.Value as AlarmItem;
                if (alarmItem.Variable.GUID == guid) return alarmItem;
            }

			return null;
		}

		internal void AlarmRaised(AlarmItem item)
		{
			MailSettings mail_settings = GetAppropriateMailSettings(item);
			
			SMSSettings sms_settings = GetAppropriateSMSSettings(item);
			
			SoundSettings sound_settings = GetAppropriateSoundSettings(item);
						
			// Server, credentials, port and SSL always come from the common mail server settings,
			// while addressing comes from the resolved settings.
			if(mail_settings != null) {
				MailInfo newMailInfo = new MailInfo();
				newMailInfo.SmtpServer = m_reaction_configuration.CommonMailServerSettings.Server;
				newMailInfo.SmtpUser = m_reaction_configuration.CommonMailServerSettings.AuthenticationUser;
				newMailInfo.SmtpPassword = m_reaction_configuration.CommonMailServerSettings.AuthenticationPassword;
				newMailInfo.SmtpPort = m_reaction_configuration.CommonMailServerSettings.Port;
				newMailInfo.SmtpEnableSsl = m_reaction_configuration.CommonMailServerSettings.EnableSsl;
				newMailInfo.SmtpSecurityProtocolType = m_reaction_configuration.CommonMailServerSettings.SecurityProtocol;
				newMailInfo.From = mail_settings.From;
				newMailInfo.To = mail_settings.MailAddress;
				newMailInfo.Subject = mail_settings.Subject;
				// Body layout: header line, then "<time> <description>, <text>", then footer line;
				// the text is compiled by UserTextParser with '$' and the configuration's user
				// texts.
				newMailInfo.Text = String.Format("{0}\n{1} {2}, {3}\n{4}", mail_settings.MailHeader, item.TimeRaised.ToString(), item.UserDescription, UserTextParser.CompileMessage(mail_settings.Text, '$', m_reaction_configuration.MessagingUserTexts, mConnectionsManager, false), mail_settings.MailFooter);

				mMessagingThread.AddMailToQueue(newMailInfo);
			}
			if(sms_settings != null) {
				SmsInfo smsInfo = new SmsInfo();
				smsInfo.Number = sms_settings.Number;
				// The SMS starts with a new id from CreateID, based on the raise hour, which
				// AlarmsID can later map back to the variable.
				smsInfo.Text = String.Format("{0} {1} {2}, {3}", mAlarmsId.CreateID(item.Variable.GUID, item.VariableId, item.TimeRaised.Hour, sms_settings.Number), item.TimeRaised.ToString(), item.UserDescription, UserTextParser.CompileMessage(sms_settings.Text, '$', m_reaction_configuration.MessagingUserTexts, mConnectionsManager, false));

				mMessagingThread.AddSmsToQueue(smsInfo);
			}
			if(sound_settings != null)
			{
				// The queue is refreshed right after adding, so the new sound is considered
				// immediately.
				m_sound_player.AddSoundToQueue(item, sound_settings);
				m_sound_player.RefreshSoundQueue();
			}
			
			// The event fires after mail, SMS and sound have been queued.
			if(OnAlarmRaised != null)
			{
				OnAlarmRaised(item);
			}	
		}

		/// <summary>
		/// A re-raise only fires the event; no mail, SMS or sound is queued again.
		/// </summary>
		internal void AlarmReRaised(AlarmItem item) {
			if(OnAlarmReRaised != null)
			{
				OnAlarmReRaised(item);
			}	
		}
		
		internal void AlarmCanceled(AlarmItem item) {
			SoundSettings soundSettings = GetAppropriateSoundSettings(item);
			
			if(soundSettings != null)
			{
				// Removal happens only when sound settings still resolve to non-null; with sound
				// disabled by then, the queued sound is not removed here.
				m_sound_player.RemoveSoundFromQueue(item, true);
			}

			if(OnAlarmCanceled != null)
			{
				OnAlarmCanceled(item);
			}	
		}
				
		internal void AlarmAcknowledged(AlarmItem item) {			
			SoundSettings sound_settings = GetAppropriateSoundSettings(item);
			
			if(sound_settings != null)
			{
				m_sound_player.RemoveSoundFromQueue(item, true);
			}
			
			if(OnAlarmAcknowledged != null)
			{
				OnAlarmAcknowledged(item);
			}

			if(mAlarmsId != null)
			{
				// Releasing after the event lets CreateID reuse this id record for a later alarm.
				mAlarmsId.ReleaseID(item.Variable.GUID);
			}
		}

		/// <summary>
		/// Reset fires its event and releases the id but leaves the sound queue untouched.
		/// </summary>
		internal void AlarmReset(AlarmItem item) {	
			if(OnAlarmReset != null)
			{
				OnAlarmReset(item);
			}

			if(mAlarmsId != null) 
			{
				mAlarmsId.ReleaseID(item.Variable.GUID);
			}
		}
		#endregion
		public void StartMessagingThread()
		{
			mMessagingThread.Start();
		}

		public void StopMessagingThread()
		{
			mMessagingThread.Stop();
		}
	}
}
