using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	/// <summary>
	/// Settings passed to InitDriver; ReplyTimeOut is a double whose unit is set by each driver.
	/// </summary>
	public interface IDriverInitializationData
	{
		double ReplyTimeOut{get;set;}
		bool PollOnlyVariablesWithReadConnections{get;set;}
		bool UseBlockAccess{get;set;}
		bool BlockAccessFailsWithRegister{get;set;}

		bool IsExternallyControlled{get;set;}
		bool IsDevelopmentMode{get;set;}
	}

	/// <summary>
	/// The only relation GetRelatedItems is currently asked for.
	/// </summary>
	public enum ItemRelation
	{
		SameDevice,
		SameTopic = SameDevice // the client updater's (026) name
	}

	public interface IDataUpdatingDriver : IRalrovoSerializable
	{
		Guid DriverGuid{get;}
		string DriverDescription{get;}

		bool SupportsChannel(Guid channel_type_guid);
		
		IDataUpdateChannel AssociatedChannel{get; set;}
		IDriverParameters DriverParameters {get; set;}
		event CommunicationErrorDelegate OnCommunicationError;

		void InitDriver(IDriverInitializationData init_data);
		void StopDriver();

		/// <summary>
		/// Sets the communication variables to be served by the data updating driver
		/// </summary>
		void RegisterData(UpdaterItemsList items_list);

		/// <summary>
		/// Gets items that are related to the original item either in a way of data dependency
		/// or in a way that they use the same device (to be served in one access cycle
		/// </summary>
		UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation);
		
		/// <summary>
		/// Driver-specific operation whose parameter types are set by each driver.
		/// </summary>
		void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params);

		/// <summary>
		/// Creates communication parameters instance (for non-GUI specification)
		/// </summary>
		void CreateCommunicationParameters(CommunicationVariable variable);

		/// <summary>
		/// Loads the communication parameters from XML reader
		/// </summary>
		/// <param name="comm_params_reader">XML reader to read the comm. params from</param>
		void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader);


		/// <summary>
		/// Makes an empty parameter object for the DriverParameters property to hold.
		/// </summary>
		IDriverParameters CreateDriverParameters(); 
		
		/// <summary>
		/// Loads driver configuration parameters from an XML reader
		/// </summary>
		/// <param name="reader">XML reader to read the driver parameters from</param>
		void LoadFromXML(XmlReader reader);
		
		/// <summary>
		/// Saves driver configuration parameters to an XML writer
		/// </summary>
		/// <param name="writer">XML writer to write the driver parameters to</param>
		void SaveToXML(XmlWriter writer);
	}

	public interface IDriverParameters: IRalrovoSerializable
	{
		/// <summary>
		/// Loads driver configuration parameters from an XML reader
		/// </summary>
		/// <param name="reader">XML reader to read the driver parameters from</param>
		void LoadFromXML(XmlReader reader);
		
		/// <summary>
		/// Saves driver configuration parameters to an XML writer
		/// </summary>
		/// <param name="writer">XML writer to write the driver parameters to</param>
		void SaveToXML(XmlWriter writer);
	}
}
