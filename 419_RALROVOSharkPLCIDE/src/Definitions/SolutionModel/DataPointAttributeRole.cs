namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Role of an attribute data point; the DriverSpecific slots are left for drivers to give
    /// meaning to.
    /// </summary>
    public enum DataPointAttributeRole
    {
        Error,
        Timestamp,
        CommunicationBlock,
        PriorityRefresh,
		ForceComm,
		/// <summary>
		/// Ten reserved driver slots; inserting members above them renumbers the later values.
		/// </summary>
		DriverSpecific01,
		DriverSpecific02,
		DriverSpecific03,
		DriverSpecific04,
		DriverSpecific05,
		DriverSpecific06,
		DriverSpecific07,
		DriverSpecific08,
		DriverSpecific09,
		DriverSpecific10,
		// The read-only and write-only attribute roles 340's deploy check tests a group's mappings against
		// (read: Readable, Passive; write: Writable, WritablePassive); new values, after the driver slots
		Readable,
		Passive,
		Writable,
		WritablePassive,
		// The attribute points 424's deploy reads by role (the SSCP channel's error LED, the Modbus
		// channels' active/passive telegram timeouts, the Piranha groups' forward/feedback/status points and the
		// root device's output attribute); new values, after the others
		ErrLed,
		PrimaryDataTimeout,
		PassiveDataTimeout,
		ForwardValue,
		FeedbackValue,
		CommunicationStatus,
		OutputAttribute,
		// Simple mode's (240) plain (no attribute) and regular attribute roles of an output point; new
		// values, after the others
		None,
		Regular,
		// The UPLC internal bus channels' attribute points: the one whose full name names the client driver
		// (417) and the Modbus channel's receive/transmit points (269); new values, after the others
		Common,
		RX,
		TX
	}
}
