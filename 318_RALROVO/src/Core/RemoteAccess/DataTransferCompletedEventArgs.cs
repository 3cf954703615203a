/*
 * Event arguments for a finished transfer: the error, cancelled flag and user state of
 * AsyncCompletedEventArgs, plus a transfer ID string.
 */
using System;

namespace RALROVO.Core.RemoteAccess
{
	/// <summary>
	/// Class containing info about download completion 
	/// </summary>
	public class DataTransferCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private string m_TransferId;
		public string TransferId => m_TransferId;

		public DataTransferCompletedEventArgs(Exception error, bool cancelled, object userState, string transferId)
			:
			base(error, cancelled, userState)
		{
			m_TransferId = transferId;
		}
	}
}
