/*
 * Keeps a per-meter copy of hourly volume archives and counter states for the current and previous
 * hour, day and month, and mirrors them into runtime communication variables. PairCommVariables
 * binds the variables for one address, then Initialization restores saved values and chooses
 * between a full archive read and incremental updates. A full read begins with PrepareStorage,
 * which resets the states and computes block offsets, and continues with repeated UpdateArchive
 * calls of ten records each until the offsets meet and the mode turns incremental. After that,
 * UpdateIncrementaly applies each new hourly record and rolls hour, day and month boundaries, all
 * shifted by a configurable start hour.
 */
using System;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
	internal struct ElcorArchiveRecord
	{
		private DateTime m_ItemTimeStamp;
		private double m_VolumeState;

		public DateTime TimeStamp
		{
			set{m_ItemTimeStamp = value;}
			get{return m_ItemTimeStamp;}
		}
		public double VolumeState
		{
			set{m_VolumeState = value;}
			get{return m_VolumeState;}
		}
		public override string ToString()
		{
			// Formats one archive line as hour of day and volume, each followed by a semicolon,
			// such as 14;1234.5; plus CRLF; the date appears only in day header lines.
			return String.Format("{0};{1};\r\n",
				m_ItemTimeStamp.Hour,
				m_VolumeState);
		}
	}

	/// <summary>
	/// Holds the boundary instants used to classify archive records: current and previous hour, day
	/// and month, with days and months beginning at the start hour rather than midnight.
	/// CalculateTimeStamps must run before any check, otherwise every stamp is the default value.
	/// </summary>
	internal struct ArchiveTimeBase
	{
		DateTime HourStamp, DayStamp, MonthStamp;
		DateTime LastHourStamp, LastDayStamp, LastMonthStamp;

		public bool IsLastMonthStart(DateTime recordTime)
		{
			return recordTime == LastMonthStamp;
		}
		public bool IsMonthStart(DateTime recordTime)
		{
			return recordTime == MonthStamp;
		}

		public bool IsLastHourStart(DateTime recordTime)
		{
			return recordTime == LastHourStamp;
		}
		public bool IsHourStart(DateTime recordTime)
		{
			return recordTime == HourStamp;
		}

		public bool IsLastDayStart(DateTime recordTime)
		{
			return recordTime == LastDayStamp;
		}
		public bool IsDayStart(DateTime recordTime)
		{
			return recordTime == DayStamp;
		}

		public bool IsInLastMonth(DateTime recordTime)
		{
			// The previous month is half-open and ends just before the current month start.
			return recordTime >= LastMonthStamp && recordTime < MonthStamp;
		}

		public bool IsInCurrentMonth(DateTime recordTime)
		{
			// The current month runs up to and including the current hour stamp, so the record for
			// the hour being measured still counts.
			return recordTime >= MonthStamp && recordTime <= HourStamp;
		}

		public void CalculateTimeStamps(DateTime meterTime, int startHour)
		{
			// Truncates to the whole hour by removing minutes and seconds.
			HourStamp = meterTime.Subtract(new TimeSpan(0, meterTime.Minute, meterTime.Second));
			LastHourStamp = HourStamp.Subtract(new TimeSpan(1, 0, 0));

			// Shifting back by the start hour makes the period beginning at the start hour look
			// like it began at midnight, so moveStart carries the calendar day and month of that
			// period. Example: start hour 6 and meter time on the 2nd at 05:30 give moveStart on
			// the 1st at 23:30, so DayStamp and MonthStamp both land on the 1st at 06:00.
			DateTime moveStart = meterTime.Subtract(new TimeSpan(0, startHour, 0, 0));
			// Length of the month before moveStart, used to step MonthStamp back one whole month;
			// for January, month 12 of the same year is used, which also has 31 days.
			int daysInLastMonth = DateTime.DaysInMonth(moveStart.Year, moveStart.Month==1 ? 12 : moveStart.Month - 1);

			DayStamp = moveStart.Subtract(new TimeSpan(moveStart.Hour, moveStart.Minute, moveStart.Second));
			DayStamp = DayStamp.Add(new TimeSpan(startHour, 0, 0));
			LastDayStamp = DayStamp.Subtract(new TimeSpan(1, 0, 0, 0));

			// Removes day-of-month offset, hour, minute and second to reach midnight of day 1,
			// then the next line adds the start hour back.
			MonthStamp = moveStart.Subtract(new TimeSpan(moveStart.Day - 1, moveStart.Hour, moveStart.Minute, moveStart.Second));
			MonthStamp = MonthStamp.Add(new TimeSpan(startHour, 0, 0));
			LastMonthStamp = MonthStamp.Subtract(new TimeSpan(daysInLastMonth, 0, 0, 0));
		}
	}


	internal class ElcorArchiveStorage
	{
		// commucation paramters elements
		private CommunicationVariable m_LastMonthArchiveCommVar;
		private CommunicationVariable m_CurrentMonthArchiveCommVar;

		private CommunicationVariable m_LastDayStateCommVar;
		private CommunicationVariable m_CurrentDayStateCommVar;

		private CommunicationVariable m_LastMonthStateCommVar;
		private CommunicationVariable m_CurrentMonthStateCommVar;

		private CommunicationVariable m_LastHourStateCommVar;
		private CommunicationVariable m_CurrentHourStateCommVar;

		private CommunicationVariable m_MeterTimeCommVar;

		/// <summary>
		/// Archive texts made of day header lines, each followed by one line per hour;
		/// UpdateArchive rebuilds them and UpdateIncrementaly extends them.
		/// </summary>
		private string m_LastMonthArchive;
		private string m_CurrentMonthArchive;

		/// <summary>
		/// Counter readings at the start of the current and previous day; the month and hour pairs
		/// below follow the same pattern.
		/// </summary>
		private double m_LastDayState;
		private double m_CurrentDayState;

		private double m_LastMonthState;
		private double m_CurrentMonthState;

		private double m_LastHourState;
		private double m_CurrentHourState;

		private int m_StartHour;
		private ArchiveTimeBase m_TimeBase;

		/// <summary>
		/// Block indexes into the instrument archive, ten records per block, range 0 to 579; a full
		/// read advances the current offset until it equals the last offset.
		/// </summary>
		private int m_ArchiveLastOffset;
		private int m_ArchiveCurrentOffset;

		/// <summary>
		/// Meter time truncated to the hour, persisted through the meter time variable and compared
		/// with the wall clock during Initialization.
		/// </summary>
		private DateTime m_MeterTime;
		private DateTime m_LastUpdateDateTime;

		private byte m_Address;

		private ElcorArchiveUpdateMode m_UpdateMode;

		public int CurrentArchiveOffset
		{
			get{return m_ArchiveCurrentOffset;}
		}
		public DateTime MeterTime
		{
			get{return m_MeterTime;}
		}
		public DateTime LastMeterTimeCheckStamp
		{
			set{m_LastUpdateDateTime = value;}
			get{return m_LastUpdateDateTime;}
		}
		public byte Address
		{
			get{return m_Address;}
			set{m_Address = value;}
		}
		public ElcorArchiveUpdateMode UpdateMode
		{
			get{return m_UpdateMode;}
			set{m_UpdateMode = value;}
		}
		/// <summary>
		/// Falls back to ReadWholeArchive as soon as any paired variable is missing; only a saved
		/// meter time under one hour old allows resuming incrementally, since NextHour and
		/// NotConsistent both force a full read.
		/// </summary>
		public void Initialization(DateTime currentMeterTime)
		{
			if(!ReadDataFromCommVariables())
			{
				m_UpdateMode = ElcorArchiveUpdateMode.ReadWholeArchive;
				return;
			}
			
			ConsistencyKind consistKind = CheckArchiveConsistency(currentMeterTime);
			if(consistKind == ConsistencyKind.CurrentHour)
				m_UpdateMode = ElcorArchiveUpdateMode.ReadIncrementaly;
			else
				m_UpdateMode = ElcorArchiveUpdateMode.ReadWholeArchive;
		}

		/// <summary>
		/// Example: saved meter time 10:00 and now 10:45 give CurrentHour; now 11:20 gives
		/// NextHour; a now earlier than the saved time, or two or more hours later, gives
		/// NotConsistent.
		/// </summary>
		public ConsistencyKind CheckArchiveConsistency(DateTime now)
		{
			// validaion of data base TimeStamp according to overflow length of archive
			TimeSpan differenceTime = now - m_MeterTime;
			if(differenceTime.TotalHours >= 0 && differenceTime.TotalHours < 1.0)
				return ConsistencyKind.CurrentHour;
			else if(differenceTime.TotalHours >= 1.0 && differenceTime.TotalHours < 2.0)
				return ConsistencyKind.NextHour;
			else
				return ConsistencyKind.NotConsistent;
		}

		/// <summary>
		/// Reads in a fixed order and returns false at the first unpaired variable; values read
		/// before that point stay loaded.
		/// </summary>
		private bool ReadDataFromCommVariables()
		{
			RuntimeValueAttributes runtimeAtr;
			if(m_MeterTimeCommVar != null) m_MeterTime = (DateTime)m_MeterTimeCommVar.GetValue(
				ValueSelection.Value,
				out runtimeAtr,
				ValueTransformation.Default); else return false;
			if(m_CurrentMonthStateCommVar != null) m_CurrentMonthState = m_CurrentMonthStateCommVar.GetDouble(
				ValueSelection.Value,
				out runtimeAtr,
				ValueTransformation.Default); else return false;
			if(m_LastMonthStateCommVar != null) m_LastMonthState = m_LastMonthStateCommVar.GetDouble(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default);else return false;
			if(m_LastDayStateCommVar != null) m_LastDayState = m_LastDayStateCommVar.GetDouble(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default); else return false;
			if(m_CurrentDayStateCommVar != null) m_CurrentDayState = m_CurrentDayStateCommVar.GetDouble(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default); else return false;
			if(m_LastHourStateCommVar != null) m_LastHourState = m_LastHourStateCommVar.GetDouble(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default);else return false;
			if(m_CurrentHourStateCommVar != null) m_CurrentHourState = m_CurrentHourStateCommVar.GetDouble(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default); else return false;
			if(m_LastMonthArchiveCommVar != null) m_LastMonthArchive = m_LastMonthArchiveCommVar.GetString(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default); else return false;
			if(m_CurrentMonthArchiveCommVar != null) m_CurrentMonthArchive = m_CurrentMonthArchiveCommVar.GetString(
					ValueSelection.Value,
					out runtimeAtr,
					ValueTransformation.Default); else return false;
			return true;
		}

		/// <summary>
		/// Scans all registered items, skips those for another address and binds the rest by
		/// variable type; when two items share a type the later one wins, and types not listed are
		/// ignored.
		/// </summary>
		public void PairCommVariables(UpdaterItemsList registeredItems)
		{
			ElcorHWAddress instrParams;
			for(int i=0; i<registeredItems.Count; i++)
			{
				instrParams = registeredItems[i].CommVariable.CommunicationParameters as ElcorHWAddress;
				if(instrParams.Address != m_Address)
					continue;
				switch(instrParams.ElcorVariableType)
				{	
					case ElcorVariableTypes.LastMonthState:
					{
						m_LastMonthStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.CurrentMonthState:
					{
						m_CurrentMonthStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.LastDayState:
					{
						m_LastDayStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.CurrentDayState:
					{
						m_CurrentDayStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.LastHourState:
					{
						m_LastHourStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.CurrentHourState:
					{
						m_CurrentHourStateCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.CurrentMonthArchive:
					{
						m_CurrentMonthArchiveCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.LastMonthArchive:
					{
						m_LastMonthArchiveCommVar = registeredItems[i].CommVariable;
						break;
					}
					case ElcorVariableTypes.ArchiveUpdateTime:
					{
						m_MeterTimeCommVar = registeredItems[i].CommVariable;
						break;
					}
				}
			}
		}

		private string CreateDayHeader(DateTime timeStamp)
		{
			return timeStamp.ToString("dd/MM/yyyy")+";\r\n";
		}

		/// <summary>
		/// Starts a full read: all states take the given volume and both texts are emptied, then
		/// these are pushed before m_MeterTime changes, so the meter time variable keeps its
		/// earlier value until UpdateArchive finishes. The time base and both block offsets then
		/// come from the meter time and the instrument's last record number.
		/// </summary>
		public void PrepareStorage(DateTime meterTime, int transformedVolume, int lastRecordNo)
		{
			// Initiation of variables
			m_LastMonthArchive = String.Empty;
			m_CurrentMonthArchive = String.Empty;

			// initital volume
			m_CurrentMonthState = m_LastMonthState = transformedVolume;
			m_CurrentDayState = m_LastDayState = transformedVolume;
			m_CurrentHourState = m_LastHourState = transformedVolume;

			// de facto reset archive; zaciname zapisovat az do naslednej novej hodiny
			m_LastMonthArchive = m_CurrentMonthArchive = String.Empty;
				
			//after we have fake reinitiation --> write the archive into registers
			UpdateCommVariables();

			// calculary time stamps used for resolving active date in archives
			m_MeterTime = meterTime.Subtract(new TimeSpan(0, meterTime.Minute, meterTime.Second));
			m_TimeBase.CalculateTimeStamps(meterTime, m_StartHour);

			// pripraviem pamat pre aktualizaciu archivnej pamati
			DateTime moveStart = m_MeterTime.Subtract(new TimeSpan(m_StartHour, 0, 0));
			int daysInLastMonth = DateTime.DaysInMonth(moveStart.Year, moveStart.Month==1 ? 12 : moveStart.Month - 1);
			// Number of hourly records from the previous month start through the current hour.
			// Example: start hour 0, meter time on the 3rd at 04:00 and a previous month of 30
			// days give 720 + 48 + 4 + 1 = 773.
			int prevoiusMonthMeasurementCount = daysInLastMonth*24 + (moveStart.Day-1)*24 + moveStart.Hour + 1;// measured dynamically

			// Record number where that span begins; a negative result wraps around a ring of 5800
			// records. With last record 1000 this is 227; with 500 it is -273, wrapped to 5527.
			int archiveRecordsPause = lastRecordNo - prevoiusMonthMeasurementCount;
			if(archiveRecordsPause < 0)
				archiveRecordsPause = 5800 + archiveRecordsPause;

			// here should be MinValue but the instrument does not provide a correct value 
			m_ArchiveCurrentOffset = archiveRecordsPause/10 - 1;// starting moving backwards for current month archive
			// The start record becomes a block of ten and steps back one block, 227 giving 21 and
			// 5527 giving 551; the end offset is the block after the last record, 1000 giving 101,
			// wrapped at 580.
			m_ArchiveLastOffset = (lastRecordNo/10 + 1) % 580;
			// A start under ten records gives -1, which wraps to the last block 579.
			if(m_ArchiveCurrentOffset < 0)
				m_ArchiveCurrentOffset = 579;
		}

		/// <summary>
		/// Consumes one block by reading the first ten elements, so the array must hold at least
		/// ten. Each record is appended to the previous or current month text when its stamp falls
		/// in that range, and records on a boundary stamp refresh the matching state.
		/// </summary>
		public void UpdateArchive(ElcorArchiveRecord[] archiveRecords)
		{
			// nakopirovat z predoslej ekvivalentnej iteracie a virobit novy fajl, ale inkrementalny
			for(int i=0; i<10; i++)// iterate 10 read records
			{
				// last month archive will be read first
				if(m_TimeBase.IsLastMonthStart(archiveRecords[i].TimeStamp))
					m_LastMonthState = archiveRecords[i].VolumeState;

				// The month-start check just above sets the baseline first. Within the previous
				// month a header opens each day at the start hour; a reading below the running
				// month state marks a counter drop, which opens a header unless one was just
				// written and becomes the new baseline.
				if(m_TimeBase.IsInLastMonth(archiveRecords[i].TimeStamp))
				{
					if(archiveRecords[i].TimeStamp.Hour == m_StartHour)
						m_LastMonthArchive += CreateDayHeader(archiveRecords[i].TimeStamp);
					if(archiveRecords[i].VolumeState < m_LastMonthState)
					{
						if(archiveRecords[i].TimeStamp.Hour != m_StartHour)
							m_LastMonthArchive += CreateDayHeader(archiveRecords[i].TimeStamp);
						
						m_LastMonthState = archiveRecords[i].VolumeState;
					}
					m_LastMonthArchive += archiveRecords[i].ToString();
				}

				if(m_TimeBase.IsInCurrentMonth(archiveRecords[i].TimeStamp))
				{
					// The first current-month record, day 1 at the start hour, is also appended to
					// the previous month text as its closing reading.
					if(archiveRecords[i].TimeStamp.Hour == m_StartHour && archiveRecords[i].TimeStamp.Day == 1)
						m_LastMonthArchive += archiveRecords[i].ToString();

					if(archiveRecords[i].TimeStamp.Hour == m_StartHour)
						m_CurrentMonthArchive += CreateDayHeader(archiveRecords[i].TimeStamp);
					if(archiveRecords[i].VolumeState < m_CurrentMonthState)
					{
						if(archiveRecords[i].TimeStamp.Hour != m_StartHour)
							m_CurrentMonthArchive += CreateDayHeader(archiveRecords[i].TimeStamp);
						m_CurrentMonthState = archiveRecords[i].VolumeState;
					}
					m_CurrentMonthArchive += archiveRecords[i].ToString();
				}

				// common for all possible archive records
				if(m_TimeBase.IsMonthStart(archiveRecords[i].TimeStamp))
					m_CurrentMonthState = archiveRecords[i].VolumeState;
				// Boundary records set state values whether or not they fell into either month
				// range.
				if(m_TimeBase.IsDayStart(archiveRecords[i].TimeStamp))
					m_CurrentDayState = archiveRecords[i].VolumeState;
				if(m_TimeBase.IsHourStart(archiveRecords[i].TimeStamp))
					m_CurrentHourState = archiveRecords[i].VolumeState;
				if(m_TimeBase.IsLastMonthStart(archiveRecords[i].TimeStamp))
					m_LastMonthState = archiveRecords[i].VolumeState;
				if(m_TimeBase.IsLastDayStart(archiveRecords[i].TimeStamp))
					m_LastDayState = archiveRecords[i].VolumeState;
				if(m_TimeBase.IsLastHourStart(archiveRecords[i].TimeStamp))
					m_LastHourState = archiveRecords[i].VolumeState;
			}

			// prepnem mod, kedze uz mam nacitane butne predosle cervene mesiace
			if(m_ArchiveCurrentOffset == m_ArchiveLastOffset)
			{
				// Reaching the end block finishes the full read: the mode turns incremental, the
				// offset resets and everything, including the meter time, is pushed at once;
				// otherwise the offset advances one block, wrapping 579 to 0.
				m_UpdateMode = ElcorArchiveUpdateMode.ReadIncrementaly;
				m_ArchiveCurrentOffset = 0;
				//update common variables
				UpdateCommVariables();
			}
			else
				m_ArchiveCurrentOffset = (m_ArchiveCurrentOffset+1) % 580;
		}

		/// <summary>
		/// Applies one new hourly record, and order matters: a month rollover first moves the
		/// current month text into the previous slot, closed by this record, and clears it, so the
		/// day header added below opens the new month. Hour states shift on every call; day states
		/// shift and a header is added only at the start hour.
		/// </summary>
		public void UpdateIncrementaly(ElcorArchiveRecord archiveItem, DateTime meterTime)
		{
			// cas z archivy hodi na lastMonthArchive a currentMonthArchive to co existuje, so zachovanim skoku do noveho mesiaca
			m_MeterTime = meterTime.Subtract(new TimeSpan(0, meterTime.Minute, meterTime.Second));
			// The truncated meter time is pushed at once, so a later Initialization can judge how
			// fresh the saved data is.
			UpdateDateTimeCommVars();
				
			if(archiveItem.TimeStamp.Day == 1 && archiveItem.TimeStamp.Hour == m_StartHour)
			{
				m_LastMonthState = m_CurrentMonthState;
				m_CurrentMonthState = archiveItem.VolumeState;
				m_LastMonthArchive = m_CurrentMonthArchive;
				m_LastMonthArchive += archiveItem.ToString();
				m_CurrentMonthArchive = String.Empty;
				UpdateMonthCommVars();
				UpdateMonthArchiveCommVars();
			}

			// spolocne pre dennu a hodinovu archivu
			m_LastHourState = m_CurrentHourState;
			m_CurrentHourState = archiveItem.VolumeState;
			UpdateHourCommVars();			

			// pribudol novy den do archivy
			if(archiveItem.TimeStamp.Hour == m_StartHour)
			{
				m_LastDayState = m_CurrentDayState;
				m_CurrentDayState = archiveItem.VolumeState;
				m_CurrentMonthArchive += CreateDayHeader(archiveItem.TimeStamp);
				UpdateDayCommVars();	
			}
			// pridat dalsiu hodinu
			m_CurrentMonthArchive += archiveItem.ToString();
			UpdateMonthArchiveCommVars();
		}

		/// <summary>
		/// Pushes every state value, both archive texts and the meter time; each helper skips
		/// unpaired variables.
		/// </summary>
		private void UpdateCommVariables()
		{
			UpdateHourCommVars();
			UpdateDayCommVars();
			UpdateMonthCommVars();
			UpdateMonthArchiveCommVars();
			UpdateDateTimeCommVars();
		}
		private void UpdateHourCommVars()
		{
			if(m_CurrentHourStateCommVar != null)
				m_CurrentHourStateCommVar.SetDoubleValue(ValueSelection.Value, m_CurrentHourState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
			if(m_LastHourStateCommVar != null)
				m_LastHourStateCommVar.SetDoubleValue(ValueSelection.Value, m_LastHourState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
		}
		private void UpdateDayCommVars()
		{
			if(m_CurrentDayStateCommVar != null)
				m_CurrentDayStateCommVar.SetDoubleValue(ValueSelection.Value, m_CurrentDayState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
			if(m_LastDayStateCommVar != null)
				m_LastDayStateCommVar.SetDoubleValue(ValueSelection.Value, m_LastDayState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
		}
		private void UpdateMonthCommVars()
		{
			if(m_CurrentMonthStateCommVar != null)
				m_CurrentMonthStateCommVar.SetDoubleValue(ValueSelection.Value, m_CurrentMonthState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
			if(m_LastMonthStateCommVar != null)
				m_LastMonthStateCommVar.SetDoubleValue(ValueSelection.Value, m_LastMonthState, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
		}
		private void UpdateMonthArchiveCommVars()
		{
			if(m_LastMonthArchiveCommVar != null)
				m_LastMonthArchiveCommVar.SetStringValue(ValueSelection.Value, m_LastMonthArchive, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
			if(m_CurrentMonthArchiveCommVar != null)
				m_CurrentMonthArchiveCommVar.SetStringValue(ValueSelection.Value, m_CurrentMonthArchive, 
					RuntimeValueAttributes.NowAndGood, ValueTransformation.Default);
		}
		private void UpdateDateTimeCommVars()
		{
			if(m_MeterTimeCommVar != null) m_MeterTimeCommVar.SetValue(
				ValueSelection.Value,
				m_MeterTime,
				RuntimeValueAttributes.NowAndGood,
				ValueTransformation.Default);
		}

		/// <summary>
		/// Starts in Initialization mode with the meter time at DateTime.MinValue; the start hour
		/// decides where days and months begin.
		/// </summary>
		public ElcorArchiveStorage(byte address, int hourOfStartOfEnergeticDay)
		{
			m_MeterTime = DateTime.MinValue;
			m_LastUpdateDateTime = DateTime.MinValue;
			m_TimeBase = new ArchiveTimeBase();
			m_UpdateMode = ElcorArchiveUpdateMode.Initialization;
			m_StartHour = hourOfStartOfEnergeticDay;
			m_Address = address;
		}

		/// <summary>
		/// Writes DateTime.MinValue to the meter time variable, so a later Initialization reading
		/// it back finds a gap far beyond two hours and picks a full archive read.
		/// </summary>
		public void ForceRefresh()
		{
			m_MeterTime = DateTime.MinValue;
			if(m_MeterTimeCommVar != null) m_MeterTimeCommVar.SetValue(
				ValueSelection.Value,
				m_MeterTime,
				RuntimeValueAttributes.NowAndGood,
				ValueTransformation.Default);
			m_UpdateMode = ElcorArchiveUpdateMode.Initialization;
		}
	} // End of class ElcorArchiveStorage
}
