namespace RALROVO.AlvoTix.IDE.Projects
{
	// 	The Global Debugging State. Internally, there is a limited number of possible
	// debugging states which can be in effect. This enumeration also comprises
	// the states which should never be in effect at the same time.

		public enum DebugMode
		{
			/// <summary>
			/// Stop and Run affect the whole controller; the two Run parts can be started one at a
			/// time.
			/// </summary>
			Stop				= 0x00,		// Stop debugging:  stop everything in  the controller
			Run					= 0x01,		// Run  debugging:  run  everything in the controller

			RunCommunication	= 0x02,		// Run the management component of the controller
			// allowing for the client-server operation

			RunEvaluation		= 0x03,		// Run the evaluation system thread components
			// of the controller
		}

	// It is similar to DebugMode, but is manipulated by the user in the GUI.

		public enum DebugTarget
		{
			/// <summary>
			/// Chosen by the user, unlike DebugMode which is the state in effect.
			/// </summary>
			Local				= 0x00,		// The engine will run on the local machine
			Remote				= 0x01		// The engine will run on the remote machine

		}
}
