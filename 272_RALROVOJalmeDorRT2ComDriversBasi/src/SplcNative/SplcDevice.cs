/*
 * Defines the Splc device type and an asynchronous driver that polls devices over a channel
 * through a Splc.Parser. Init builds the parser and looks for a diagnostics group in the first
 * device. After that, each ReadFromDevice call waits the configured pause, refreshes the
 * diagnostics values from the driver's own counters when they are due, logs in only when needed,
 * and reads value groups with their precalculated telegram. WriteToDevice shares the same login
 * flag, so a failure in either path clears it and forces a new login on the next request. The
 * login settings, the value-attribute switch and the pause are persisted as attributes before the
 * base state.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
	[SerializationGuidAttribute("98852B06-322E-40B9-BECD-9B145E01F429")]
	public class SplcDevice : Device <SplcReadGroup, SplcReadElement, SplcWriteElement>
	{
#region Constructor
    public SplcDevice()
    {
    }
#endregion
	}

	[SerializationGuidAttribute("B9A5038F-8803-4991-81E9-106A7838F51C")]
	public class SplcNativeDriver : AsyncDriverWithAsyncChannel <SplcDevice, SplcReadGroup, SplcReadElement, SplcWriteElement>
	{
		#region Public properties

		public string LoginName
		{
			get { return m_LoginName; }
			set { m_LoginName = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		public bool UsePlcValueAttributes
		{
			get { return m_UsePlcValueAttributes; }
			set { m_UsePlcValueAttributes = value; }
		}

		public TimeSpan PauseBetweenRequests
		{
			get { return m_PauseBetweenRequests; }
			set { m_PauseBetweenRequests = value; }
		}
		#endregion

		#region Constructor
		public SplcNativeDriver() : base(null)
		{
		}

		public SplcNativeDriver (IAsyncCommunicationChannel channel, string loginName, string password, bool usePlcValueAttributes, TimeSpan pauseBetweenRequests) : base (channel)
		{
			this.m_LoginName = loginName;
			this.m_Password = password;
			this.m_UsePlcValueAttributes = usePlcValueAttributes;
			this.m_PauseBetweenRequests = pauseBetweenRequests;
		}
		#endregion

	#region AsyncDriverBase Members

		/// <summary>
		/// Runtime state is built after the base initialization. InitRuntime resets the login flag,
		/// so every Init starts unlogged.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			InitRuntime();
		}

		protected override void Destroy()
		{
			m_Parser.Dispose();
		}

		/// <summary>
		/// Missing attributes fall back to empty credentials, value attributes enabled, and a 100
		/// ms pause. The driver's own settings are read before the base state, in the same order
		/// WriteTo writes them.
		/// </summary>
		public override void ReadFrom (IReader reader)
		{
			m_LoginName = reader.ReadValueAsAttribute<string>("http://dev.example/rt2com", "logName", String.Empty);
			m_Password = reader.ReadValueAsAttribute<string>("http://dev.example/rt2com", "psw", String.Empty);
			m_UsePlcValueAttributes = reader.ReadValueAsAttribute<bool>("http://dev.example/rt2com", "usePlcValAttribs", true);
			m_PauseBetweenRequests = reader.ReadValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "pause", TimeSpan.FromMilliseconds (100));

			base.ReadFrom (reader);
		}

		public override void WriteTo (IWriter writer)
		{
			writer.WriteValueAsAttribute<string>("http://dev.example/rt2com", "logName", m_LoginName);
			writer.WriteValueAsAttribute<string>("http://dev.example/rt2com", "psw", m_Password);
			writer.WriteValueAsAttribute<bool>("http://dev.example/rt2com", "usePlcValAttribs", m_UsePlcValueAttributes);
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "pause", m_PauseBetweenRequests);

			base.WriteTo (writer);
		}


		/// <summary>
		/// Klassa, ktorá zabezpečí nastavenie priamo potrebných vlastností.
		/// </summary>
		private void InitRuntime()
		{
			// Starting unlogged makes the first read or write call Login before it sends any data
			// request.
			m_Logged = false;
			m_Parser = new Splc.Parser(m_Channel);

			// Only the first device is searched, and only when at least one device exists. With no
			// devices the field is not assigned here.
			if (m_Devices.Length>0)
				m_DiagnosticGroup = m_Devices[0].FindGroup(x => x is SplcDiagnosticsReadGroup) as SplcDiagnosticsReadGroup;
		}

		/// <summary>
		/// Request timestamps use local time from DateTime.Now. Both start at MinValue until the
		/// first attempt.
		/// </summary>
		DateTime m_LastRequestAttempt = DateTime.MinValue;
		DateTime m_LastSuccessfulRequestAttempt = DateTime.MinValue;
		/// <summary>
		/// The diagnostics refresh clock uses UtcNow and starts at MinValue, so the first read is
		/// already past due for a refresh.
		/// </summary>
		DateTime m_LastDiagnosticsUpdate = DateTime.MinValue;

		/// <summary>
		/// From ordinary reads, diagnostics values are refreshed only when more than 10 seconds
		/// have passed. A read of the diagnostics group itself refreshes them every time.
		/// </summary>
		TimeSpan DiagnosticsUpdatePeriod = TimeSpan.FromSeconds(10);
		
		/// <summary>
		/// Failures in every step, including the pause, the login and the data request, are caught
		/// here. The elements of a non-diagnostic group are then marked Bad|CommError, the login
		/// flag is cleared and the received-value count is reset to 0, so no exception leaves this
		/// method.
		/// </summary>
		protected override async Task ReadFromDevice(SplcDevice device, SplcReadGroup readGroup)
		{
			try
			{
				// The pause is applied before every request, including one that is answered only
				// from diagnostics.
				await AsyncSleepTimeBase50ms.Sleep(m_Sleeper, m_PauseBetweenRequests);

				// Example: if the last refresh was 12 s ago and a value group is being read, 12 s
				// > 10 s, so diagnostics are refreshed with manual update callbacks and the value
				// read then continues.
				if (m_DiagnosticGroup != null &&
					(((DateTime.UtcNow - m_LastDiagnosticsUpdate)> DiagnosticsUpdatePeriod) || (readGroup == m_DiagnosticGroup) ) )
				{
					// Manual callbacks are launched only when another group triggered the refresh.
					// When the diagnostics group itself is read, the method returns right after,
					// with no login and no device request.
					ProcessDiagnosticsGroup(m_DiagnosticGroup,(readGroup != m_DiagnosticGroup) ? true : false);
					m_LastDiagnosticsUpdate = DateTime.UtcNow;
					if (readGroup == m_DiagnosticGroup)
							return;
				}

				// The attempt time is recorded before login, so a failed login still updates it.
				m_LastRequestAttempt = DateTime.Now;
				if(m_Logged == false)
				{
					m_Logged = await m_Parser.Login(m_LoginName, m_Password ); 
					if(m_Logged == false)
					{
						// The exception goes to the catch below, which marks the group's values as
						// communication errors.
						throw new System.UnauthorizedAccessException("Could not log in.");
					}					
				}

				// Only value groups send a data request. Any other group ends here after the login
				// check.
				if (readGroup is SplcValueReadGroup)
				{
					SplcValueReadGroup valueGroup = readGroup as SplcValueReadGroup;

					// The parser sends the telegram built once in SplcValueReadGroup.Init. The
					// count stored next is the number of elements in the group.
					await m_Parser.ReadDataResponse(valueGroup.PrecalculatedTelegram, valueGroup, m_UsePlcValueAttributes);
					m_LastRequestReceivedValues = valueGroup.ElementsCount;
					m_LastSuccessfulRequestAttempt = DateTime.Now;
				}
			}
			catch(Exception e)
			{
				// The diagnostics group is left alone because its values come from the driver's
				// own state, not from the device.
				if (readGroup != m_DiagnosticGroup)
				{
					for (int i = 0; i < readGroup.ElementsCount; ++i)
					{
						readGroup.GetElement(i).m_ValueFromDriver.Quality =
							Splc.ValueQuality.Bad | Splc.ValueQuality.CommError;
					}
				}

				Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Reading from device error: {0}", e.Message);
				// Clearing the flag forces a fresh login on the next read or write.
				m_Logged = false;
				m_LastRequestReceivedValues =0;
			}
		}

/// <summary>
/// Fills each diagnostics element whose address Id matches a known diagnostic Guid with a Good
/// value stamped with UTC time and taken from the driver's fields. Elements with any other Id are
/// skipped and keep their previous value.
/// </summary>
void ProcessDiagnosticsGroup(SplcDiagnosticsReadGroup diagGroup, bool launchUpdateManually)
{	
	for (int i=0; i<diagGroup.ElementsCount; ++i)
	{
		SplcReadElement diagElem = diagGroup.GetElement(i);

		VariableValue varValue = new VariableValue
		{
			Timestamp = DateTime.UtcNow,
			Quality = Splc.ValueQuality.Good
		};

		// Three distinct Guids all report the same login flag, so these three points always show
		// the same value.
		if (diagElem.Addr.Id == SplcElementAddr.DiagnosticLoggedInGUID ||
			diagElem.Addr.Id == SplcElementAddr.DiagnosticConnectedOnlyGUID ||
			diagElem.Addr.Id == SplcElementAddr.DiagnosticConnectedGUID)
		{
			varValue.Value = m_Logged;
			varValue.VarType = Splc.VariableType.VT_Bool;
		}
		else if (diagElem.Addr.Id == SplcElementAddr.DiagnosticLastRequestAttemptTimeGUID)
		{
			varValue.Value = m_LastRequestAttempt;
			varValue.VarType = Splc.VariableType.VT_DateTime;
		}
		else if (diagElem.Addr.Id == SplcElementAddr.DiagnosticLastRequestReceivedValuesGUID)
		{
			// The value is stored as long to match VT_Int64, which ConvertToInt64 unboxes with a
			// direct Int64 cast.
			varValue.Value = (long)m_LastRequestReceivedValues;
			varValue.VarType = Splc.VariableType.VT_Int64;
		}
		else if (diagElem.Addr.Id == SplcElementAddr.DiagnosticLastSuccessfullRequestTimeGUID)
		{
			varValue.Value = m_LastSuccessfulRequestAttempt;
			varValue.VarType = Splc.VariableType.VT_DateTime;
		}
		else if (diagElem.Addr.Id == SplcElementAddr.DiagnosticTestGUID)
		{
			varValue.Value = (double)new Random(DateTime.UtcNow.Millisecond).Next();
			varValue.VarType = Splc.VariableType.VT_Double;
		}
		else continue;

		diagElem.m_ValueFromDriver = varValue;

		if (launchUpdateManually)
			diagElem.LaunchUpdateCallback(false);
	}
}


		/// <summary>
		/// Writes share the login state with reads. A failure is only traced and clears the login
		/// flag, and the item is neither retried nor rethrown here.
		/// </summary>
		protected override async Task WriteToDevice(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
		{
			try
			{
				if(m_Logged == false)
				{
					m_Logged = await m_Parser.Login(m_LoginName, m_Password ); 
					if(m_Logged == false)
					{
						throw new System.UnauthorizedAccessException("Could not log in.");
					}					
				}

				await m_Parser.WriteSetValues( elementToWrite);
			}
			catch(Exception e)
			{
                Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Write to device error: {0}", e.Message);
				m_Logged = false;
			}
		}

		#endregion


		#region Attributes
		private string m_LoginName; 
		private string m_Password; 
		private bool m_UsePlcValueAttributes;
		private TimeSpan m_PauseBetweenRequests;
		/// <summary>
		/// Set to the element count of the last value group that was read successfully, and to 0
		/// after any failed read. It is reported through diagnostics as VT_Int64.
		/// </summary>
		private int m_LastRequestReceivedValues; //how many values were in response
		private SplcDiagnosticsReadGroup m_DiagnosticGroup;
		
		bool m_Logged;
		Splc.Parser m_Parser;
		#endregion
	} // class SplcNativeDriver
}
