namespace RALROVO.EvaluationEngine.FBD.Variables
{
	public enum WritingState
	{
		None,
		/// <summary>
		/// The device value must be read before a new value can be sent.
		/// </summary>
		WaitingForRead,	// Variable has to be read (before a new value can be set to the device) 
		WaitingForWrite,	// Variable has to be written (new value has to be sent to a device)
		// The AlvoTix engine's names: waiting for the write, write done and waiting for the read-back.
		Waiting = WaitingForWrite, WriteDone = WaitingForRead
	}
}
