using System;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    /// <summary>
    /// Entry points of a compiled user script
    /// </summary>
    public interface IRCWareCommandExecutor
    {
        /// <summary>
        /// Called by the host through ScriptingInfrastructure once the project starts running.
        /// </summary>
        void OnRun();
        void OnStop();
        /// <summary>
        /// logOnlyFirst comes from the host, and the script decides what to do with it.
        /// </summary>
        void OnRunCycleBegin(bool logOnlyFirst);
        void OnRunCycleEnd();
        /// <summary>
        /// The script gets the executor here and must keep it, because every data point call in the
        /// script goes through it.
        /// </summary>
        void RegisterHandlers(IRCWareExecutor p_jalmedor_executor);
        /// <summary>
        /// Runs the script method tied to the given data point; what comes back depends on the
        /// script.
        /// </summary>
        object ExecuteScriptMethod(System.Guid dpId);
    }

	/// <summary>
	/// The API that scripts call. Overloads without equip, group and number act on the current data
	/// point picked by SetCurrentDP, and overloads without interf use the current interface.
	/// </summary>
	public interface IRCWareExecutor
	{
        /// <summary>
        /// A data point is addressed by equip, group and number, and interf picks one of its
        /// interfaces.
        /// </summary>
        double GetAnalog(int equip, int group, int number, int interf);
        double GetAnalog(int equip, int group, int number);
        double GetAnalog(int interf);

        UInt32 GetDigital(int equip, int group, int number, int interf);
        UInt32 GetDigital(int equip, int group, int number);
        UInt32 GetDigital(int interf);

        string GetString(int equip, int group, int number, int interf);
        string GetString(int equip, int group, int number);
        string GetString(int interf);

        ByteArray GetByteArray(int equip, int group, int number, int interf);
        ByteArray GetByteArray(int equip, int group, int number);
        ByteArray GetByteArray(int interf);

        /// <summary>
        /// A constant only changes the stored value, whereas the Set...Output methods below target
        /// an output.
        /// </summary>
        void SetAnalogConstant(int equip, int group, int number, int interf, double p_value);    
        void SetAnalogConstant(int interf, double p_value);

        void SetDigitalConstant(int equip, int group, int number, int interf, UInt32 p_value);
        void SetDigitalConstant(int interf, uint p_value);

        void SetStringConstant(int equip, int group, int number, int interf, string p_value);
        void SetStringConstant(int interf, string p_value);

        void SetByteArrayConstant(int equip, int group, int number, int interf, ByteArray p_value);
        void SetByteArrayConstant(int interf, ByteArray p_value);


        void SetAnalogOutput(int equip, int group, int number, int interf, double p_value);
        void SetAnalogOutput(int interf, double p_value);

        void SetDigitalOutput(int equip, int group, int number, int interf, UInt32 p_value);
        void SetDigitalOutput(int interf, UInt32 p_value);

        void SetStringOutput(int equip, int group, int number, int interf, string p_value);
        void SetStringOutput(int interf, string p_value);

        void SetByteArrayOutput(int equip, int group, int number, int interf, ByteArray p_value);
        void SetByteArrayOutput(int interf, ByteArray p_value);

        /// <summary>
        /// Returns the interface index set as the primary, secondary or tertiary output.
        /// </summary>
        int GetDefaultOutput(int equip, int group, int number, DefaultOutput output);
        int GetDefaultOutput(DefaultOutput output);

        bool DataPointAlarmEnabled(int equip, int group, int number);
        bool DataPointAlarmEnabled();

        bool BlockEnabled(int equip, int group, int number);
        bool BlockEnabled();

        /// <summary>
        /// The result is an AlarmStatus flag combination returned as UInt32, e.g. 3 = Alarm |
        /// Memory.
        /// </summary>
        UInt32 GetAlarmStatus(int equip, int group, int number);
        UInt32 GetAlarmStatus();

        /// <summary>
        /// The result is a BlockStatus flag combination returned as UInt32.
        /// </summary>
        UInt32 GetBlockStatus(int equip, int group, int number);
        UInt32 GetBlockStatus();

        /// <summary>
        /// The force flag is passed through unchanged to the executor.
        /// </summary>
        void RaiseAlarm(int equip, int group, int number, bool force);
        void RaiseAlarm(int equip, int group, int number);
        void RaiseAlarm(bool force);
        void RaiseAlarm();

        void CancelAlarm(int equip, int group, int number);
        void CancelAlarm();

        void PressButton(int equip, int group, int number, string butt_title);
        void PressButton(string butt_title);

        /// <summary>
        /// UInt32 seconds, the same unit used by DataPointTimes and TimeString.
        /// </summary>
        UInt32 GetEpochTime();
        UInt32 GetDataPointUpdateTime(int equip, int group, int number);
        UInt32 GetDataPointUpdateTime();

        /// <summary>
        /// time_span formats the value as a duration and not as a point in time; mode picks the
        /// layout from TimeMode.
        /// </summary>
        string TimeString(UInt32 time, bool time_span, TimeMode mode);

        string GetDataPointName(int equip, int group, int number, bool include_equip, bool include_group);
        string GetDataPointName(int equip, int group, int number);
        string GetDataPointName(bool include_equip, bool include_group);
        string GetDataPointName();
        System.Guid GetDataPointGuid();
        System.Guid GetDataPointGuid(int equip, int group, int number);

        /// <summary>
        /// Sets the data point that all short overloads act on until it is called again.
        /// </summary>
        void SetCurrentDP(int p_eq, int p_gr, int p_nm);
        /// <summary>
        /// Parameters are read and written as strings, whatever their type.
        /// </summary>
        string GetParameter(int equip, int group, int number, int interf, int parameter);
        string GetParameter(int interf, int parameter);

        bool InterfaceAlarmEnabled(int equip, int group, int number, int interf);
        bool InterfaceAlarmEnabled(int equip, int group, int number);
        bool InterfaceAlarmEnabled(int interf);

        string GetValueFromDialog();

        void SetUserButtonPressed(int equip, int group, int number, int interf, bool press);
        void SetUserButtonPressed(int interf, bool press);

        /// <summary>
        /// CommStatus has only LocalComm so far.
        /// </summary>
        bool GetCommStatus(CommStatus what_kind);
        bool GetConnectionStatus(string p_connection_name);
        bool IsStationOnLine(string p_station_name, bool p_remote_connection);

        DataPointTimes GetDataTimes();
        void RunRCInternalFunction(string functionDescription);

        /// <summary>
        /// The two-argument overload leaves the channel to the executor.
        /// </summary>
        bool SendSMS(string destination_number, string message);
        bool SendSMS(string destination_number, string message, int channel);

        TRCDataAddress GetRCAddressFromInterface(int equip, int group, int number, int interf);
        TRCDataAddress GetRCAddressFromInterface(int equip, int group, int number);
        TRCDataAddress GetRCAddressFromInterface(int interf);

        void SetParameter(int equip, int group, int number, int interf, int parameter, string param_value);
        void SetParameter(int interf, int parameter, string param_value);

        void DoWrite(int equip, int group, int number, int interf);
        void DoWrite(int interf);
        /// <summary>
        /// force_day is passed through to the executor unchanged.
        /// </summary>
        UInt32 TimeProgFunc(int equip, int group, int number, int interf, int force_day);
        UInt32 TimeProgFunc(int interf, int force_day);
        UInt32 TimeProgFunc(int interf);

        bool GetAnyAlarm();
        void QuitAlarm(int equip, int group, int number);
        void QuitAlarm();

        string GetLoggedUserName();

        /// <summary>
        /// Gets the actual/curent data point's value for specified
        /// time taken specified timestamp as a reference
        /// </summary>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <returns>Value taken from database not according to actual value in data point, but taken from database according to the specific timestamp specification</returns>
        DbValueResult GetParticularData(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification);

        /// <summary>
        /// Gets particular data point's value for specified data point
        /// for specified time taken specified timestamp as a reference
        /// </summary>
        /// <param name="equip">Particular data point's equipment</param>
        /// <param name="group">Particular data point's group</param>
        /// <param name="number">Particular data point's number</param>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <returns>Value taken from database not according to actual value in specific data point, but taken from database according to the specific timestamp specification</returns>
        DbValueResult GetParticularData(int equip, int group, int number, DateTime timeStamp, DbParticularDataSpecification particularDataSpecification);

        /// <summary>
        /// Gets actual/current data point's value for specified time taken
        /// specified timestamp as a reference and specified keys assocated
        /// value
        /// </summary>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <param name="keysValues">Array of all keys associated values</param>
        /// <param name="keysPresence">Array of boolean values determining if corresponding keys are included for searching</param>
        /// <returns>Value taken from database not according to actual value in data point, but taken from database according to the specific timestamp specification and keys associated values</returns>
        DbValueResult GetParticularData(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification,
            string[] keysValues, string[] keysPresence);

        /// <summary>
        /// Gets particular data point's value for specified data point for
        /// specified time taken specified timestamp as a reference and
        /// specified keys assocated value
        /// </summary>
        /// <param name="equip">Particular data point's equipment</param>
        /// <param name="group">Particular data point's group</param>
        /// <param name="number">Particular data point's number</param>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <param name="keysValues">Array of all keys associated values</param>
        /// <param name="keysPresence">Array of boolean values determining if corresponding keys are included for searching</param>
        ///<returns>Value taken from database not according to actual value in specific data point, but taken from database according to the specific timestamp specification and keys associated values</returns>
        DbValueResult GetParticularData(int equip, int group, int number, DateTime timeStamp,
            DbParticularDataSpecification particularDataSpecification, string[] keysValues, string[] keysPresence);

        /// <summary>
        /// Gets actual/current data point's value for specified time taken
        /// specified timestamp as a reference and specified keys assocated
        /// value
        /// </summary>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <param name="unknownResultValue">Value to be used in case nothing found in database</param>
        /// <param name="keysValues">Array of all keys associated values</param>
        /// <param name="keysPresence">Array of boolean values determining if corresponding keys are included for searching</param>
        /// <returns>Value taken from database not according to actual value in data point, but taken from database according to the specific timestamp specification and keys associated values</returns>
        double GetParticularDataSimple(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification,
            double unknownResultValue, string[] keysValues, string[] keysPresence);

        /// <summary>
        /// Gets particular data point's value for specified data point for
        /// specified time taken specified timestamp as a reference and
        /// specified keys assocated value
        /// </summary>
        /// <param name="equip">Particular data point's equipment</param>
        /// <param name="group">Particular data point's group</param>
        /// <param name="number">Particular data point's number</param>
        /// <param name="timeStamp">Specified reference timestamp</param>
        /// <param name="particularDataSpecification">What order of particularity is about to be used searching values (see description for 'DbParticularDataSpecification')</param>
        /// <param name="unknownResultValue">Value to be used in case nothing found in database</param>
        /// <param name="keysValues">Array of all keys associated values</param>
        /// <param name="keysPresence">Array of boolean values determining if corresponding keys are included for searching</param>
        /// <returns>Value taken from database not according to actual value in specific data point, but taken from database according to the specific timestamp specification and keys associated values</returns>
        double GetParticularDataSimple(int equip, int group, int number, DateTime timeStamp,
            DbParticularDataSpecification particularDataSpecification, double unknownResultValue,
            string[] keysValues, string[] keysPresence);

        /// <summary>
        /// Writes to the journal - it has nothing to do with database, despite the name of the method
        /// </summary>
        /// <param name="topic1">First event description string</param>
        /// <param name="topic2">Second event description string</param>
        /// <param name="message1">First event message</param>
        /// <param name="message2">Second event message</param>
        /// <param name="message3">Third event message</param>
        void WriteToLog(string topic1, string topic2, string message1, string message2, string message3);

        /// <summary>
        /// The three arrays run in parallel: entry i of what goes with keysValues[i] and
        /// timeStamps[i].
        /// </summary>
        void SaveToDatabase(object[] what, string dataType, string[][] keysValues, DateTime[] timeStamps);

        /// <summary>
        /// A false return means the value was not stored.
        /// </summary>
        bool SaveAnalogToDatabase(double what, string[] keysValues, DateTime timeStamp);

        bool SaveDigitalToDatabase(int what, string[] keysValues, DateTime timeStamp);

        bool SaveStringToDatabase(string what, string[] keysValues, DateTime timeStamp);
		
	}

    /// <summary>
    /// The values are fixed numbers, so existing ones should not be renumbered.
    /// </summary>
    public enum CommStatus
    {
        LocalComm = 0
    }

}
