/*
 * Wraps one alarm variable whose 64-bit value carries ACTIVE, ACKNOWLEDGED and MEMORY bits, and
 * turns changes of those bits into notifications on the owning AlarmsController. SetValue writes
 * and commits a new value, then compares old and new bits through the Check methods. Each Check
 * method stamps a time and calls the matching controller method. The per-variable mail, SMS and
 * sound settings and the description are read live from the ReactionDefinition given at
 * construction.
 */
using System;
using RALROVO.AlvoTix;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
	public class AlarmItem
	{
		/// <summary>
		/// True until the first SetValue call finishes; that first call only records the value and
		/// raises no notifications.
		/// </summary>
		private bool                                   m_first_set;
		private AlarmsController					   m_parent_controller;
		private IVariable							   m_variable;
		private ReactionDefinition					   m_reaction_definition;
		private string                                 m_variable_id;
		private DateTime							   m_time_raised;
		private DateTime							   m_time_reraised;
		private DateTime							   m_time_acknowledged;
		private DateTime							   m_time_reset;
		private DateTime							   m_time_canceled;
		/// <summary>
		/// Not set by the constructor; it stays null until a caller assigns it.
		/// </summary>
		public  string                                 VariableId
		{
		  get
		  {
			return m_variable_id;
		  }
		  set
		  {
		    m_variable_id = value;
		  }
		}
		public MailSettings IndividualMailSettings
		{
			get
			{
				return m_reaction_definition.MailSettings;
			}
		}
		public SMSSettings IndividualSMSSettings
		{
			get
			{
				return m_reaction_definition.SMSSettings;
			}
		}
		public SoundSettings IndividualSoundSettings
		{
			get
			{
				return m_reaction_definition.SoundSettings;
			}
		}
		public string UserDescription
		{
			get
			{
				return m_reaction_definition.VariableDescription;
			}
		}
		public DateTime TimeRaised
		{
			get
			{
				return m_time_raised;
			}
			set
			{
				m_time_raised = value;
			}
		}
		public DateTime TimeReRaised
		{
			get
			{
				return m_time_reraised;
			}
			set
			{
				m_time_reraised = value;
			}
		}
		public DateTime TimeAcknowledged
		{
			get
			{
				return m_time_acknowledged;
			}
			set
			{
				m_time_acknowledged = value;
			}
		}
		public DateTime TimeReset
		{
			get
			{
				return m_time_reset;
			}
			set
			{
				m_time_reset = value;
			}
		}
		public DateTime TimeCanceled
		{
			get
			{
				return m_time_canceled;
			}
			set
			{
				m_time_canceled = value;
			}
		}
		public IVariable Variable
		{
			get
			{
				return m_variable;
			}
		}

		public AlarmItem	( AlarmsController parent_controller 
		                    , IVariable variable 
		                    , ReactionDefinition reaction_definition):base()
		{
		  m_first_set	= true;
		  m_parent_controller  = parent_controller;
		  m_variable						= variable;
		  m_reaction_definition	= reaction_definition;
		}

		/// <summary>
		/// Fires only for a fresh alarm: ACTIVE goes from 0 to 1 while the old value had neither
		/// ACKNOWLEDGED nor MEMORY. With MEMORY still set, the same rising edge counts as a
		/// re-raise instead, and with only ACKNOWLEDGED set neither method fires.
		/// </summary>
		private void CheckAlarmRaised(Int64 oldValue, Int64 newValue)
		{
		  if(    ((oldValue & (Int64)ALARM_DATABITS.ACTIVE)  == 0)
          && ((newValue & (Int64)ALARM_DATABITS.ACTIVE)  > 0)
          && ((oldValue & ((Int64)ALARM_DATABITS.ACKNOWLEDGED | (Int64)ALARM_DATABITS.MEMORY)) == 0))
			{
				m_time_raised		= System.DateTime.Now;
		    m_parent_controller.AlarmRaised(this);
		  }
		}
    
    private void CheckAlarmReRaised(Int64 oldValue, Int64 newValue)
		{
      if(   ((oldValue & (Int64) ALARM_DATABITS.ACTIVE)  == 0) 
         && ((newValue & (Int64) ALARM_DATABITS.ACTIVE)  > 0)  
         && ((oldValue & (Int64) ALARM_DATABITS.MEMORY)  == (Int64) ALARM_DATABITS.MEMORY))
			{
				m_time_reraised		= System.DateTime.Now;
		    m_parent_controller.AlarmReRaised(this);
		  }
		}

    private void CheckAlarmAcknowledged(Int64 oldValue, Int64 newValue)
		{
		  if(    ((oldValue & (Int64)ALARM_DATABITS.ACKNOWLEDGED)  == 0) 
          && ((newValue & (Int64)ALARM_DATABITS.ACKNOWLEDGED)  > 0))
			{
				m_time_acknowledged	= System.DateTime.Now;
		    m_parent_controller.AlarmAcknowledged(this);
		  }
		}
    private void CheckAlarmCanceled(Int64 oldValue, Int64 newValue)
		{
		  if(    ((oldValue & (Int64)ALARM_DATABITS.ACTIVE)  > 0) 
          && ((newValue & (Int64)ALARM_DATABITS.ACTIVE)  == 0))
			{
				m_time_canceled = System.DateTime.Now;
		    m_parent_controller.AlarmCanceled(this);
		  }
		}
		/// <summary>
		/// A falling MEMORY bit ends the alarm cycle: the other four timestamps are cleared to
		/// DateTime.MinValue before AlarmReset is called, so the controller sees only TimeReset
		/// set.
		/// </summary>
		private void CheckAlarmReset(Int64 oldValue, Int64 newValue)
		{
		  if(    ((oldValue & (Int64)ALARM_DATABITS.MEMORY)  > 0) 
          && ((newValue & (Int64)ALARM_DATABITS.MEMORY)  == 0))
			{
				m_time_reset						= System.DateTime.Now;
				m_time_raised						= DateTime.MinValue;
				m_time_reraised					= DateTime.MinValue;
				m_time_acknowledged			= DateTime.MinValue;
				m_time_canceled         = DateTime.MinValue;
		    m_parent_controller.AlarmReset(this);
		  }
		}
		/// <summary>
		/// IsActive, IsAcknowledged and IsMemory read the variable's current value on each call
		/// rather than a cached copy.
		/// </summary>
		public bool IsActive()
		{
			if((m_variable.GetInt64Value()  & (Int64)ALARM_DATABITS.ACTIVE)  > 0)
			{
				return true;
			}
			return false;
		}
		public bool IsAcknowledged()
		{
			if((m_variable.GetInt64Value()  & (Int64)ALARM_DATABITS.ACKNOWLEDGED)  > 0)
			{
				return true;
			}
			return false;
		}
		public bool IsMemory()
		{
			if((m_variable.GetInt64Value()  & (Int64)ALARM_DATABITS.MEMORY)  > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Every call clears m_first_set, even with null or a value that fails conversion, because
		/// that assignment follows the try/catch. Exceptions inside are swallowed, so changed can
		/// be true even if a later step threw.
		/// </summary>
		public void SetValue(Object val, ValueAttributes attribs, out bool changed)
		{
			changed		= false;
			try
			{
				if(val != null)
				{
					Int64 val_i64  = Convert.ToInt64(val, System.Globalization.CultureInfo.InvariantCulture);
					Int64 old_val_i64 = m_variable.GetInt64Value();
          // Equal values skip the write and the commit and leave changed false, so repeated writes
          // of the same value raise nothing.
          if(val_i64 != old_val_i64)
          {
            m_variable.SetInt64Value(val_i64, attribs);
            m_variable.CommitValue(true,true);
            changed			= true;
            // Several checks can fire in one update and run in this order. For example, old 0 and
            // new ACTIVE|ACKNOWLEDGED call AlarmRaised then AlarmAcknowledged. A drop of both
            // ACTIVE and MEMORY calls AlarmCanceled then AlarmReset, whose clearing also wipes the
            // cancel time just set.
            if(!m_first_set)
					  {
              //1. alarm raised
		          CheckAlarmRaised(old_val_i64, val_i64);
              //2. alarm reraised
              CheckAlarmReRaised(old_val_i64, val_i64);
              //3. alarm acknowledged
              CheckAlarmAcknowledged(old_val_i64, val_i64);
		          //4. alarm canceled
		          CheckAlarmCanceled(old_val_i64, val_i64);
		          //5. alarm reset
              CheckAlarmReset(old_val_i64, val_i64);	
	          }
				  }
			  }
			}
			catch(Exception )
			{
			}
			m_first_set	= false;
		}
	}
}
