using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers
{
	/// <summary>
	///		Abstract interface for a driver type that can provide 
	///		GUI for providing its settings.
	/// </summary>
	/// <remarks>
	///     This generic interface declares all the user interface
	///		elements that are essential for participating in the
	///		communication settings.
	/// </remarks>
	public interface IDriverEditor
	{
		/// <summary>
		/// Identifies this editor, so an editor can be matched with the driver it configures.
		/// </summary>
		Guid EditorGUID{get;}
		/// <summary>
		/// The result tells whether the parameters were set.
		/// </summary>
		bool SetCommunicationParameters(CommunicationVariable comm_params, IDataUpdateChannel channel, IDataUpdatingDriver driver);

		bool HasDriverParameters{get;}

		/// <summary>
		/// The value passed in is of a type set by each driver editor.
		/// </summary>
		void SetDriverParameter(IDataUpdatingDriver driver, IDataUpdateChannel channel, object evaluation);
	}
}
