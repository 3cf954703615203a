using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;


namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Data point filter definition in serializable form.
	/// </summary>
	[SerializationGuidAttribute("FF5D4F1C-2E4E-46B7-B59C-9C20DDA4EC9E")]
	public struct FilterDefinitionItem : IRalrovoSerializable
	{
		/// <summary>
		/// GUID of filter to apply.
		/// </summary>
		public Guid FilterId;

		/// <summary>
		/// Parameter detail set for the filter to use.
		/// </summary>
		public Data.DataFilterParameter Parameter;

        /// <summary>
        /// Default name of this object.
        /// </summary>

        public string DefaultName => "fdi";

        /// <summary>
        /// Unique ID of this type.
        /// </summary>

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void ReadFrom(IReader reader)
		{
			FilterId = reader.ReadValueAsAttribute<Guid>(DataPoint.RequestXmlNamespaceString, 
                "filterId", Guid.Empty);

			// A parameter of another type reads as null through the as cast.
			Parameter = reader.ReadAbstractObject(DataPoint.RequestXmlNamespaceString, 
                "parameter") as DataFilterParameter;
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(DataPoint.RequestXmlNamespaceString, "filterId", FilterId);

			// A null parameter writes no element, and reading a missing element gives null again.
			if (Parameter != null)
				writer.WriteAbstractObject(DataPoint.RequestXmlNamespaceString, "parameter", Parameter);
		}
	}


	/// <summary>
	/// Offset/count extended data point filter command.
	/// </summary>
	[SerializationGuidAttribute("7D7ACA58-E062-48DD-A076-84BD682B47EA")]
	public class GetDataPointsFilterByRequest : OffsetAndCountRequest
	{
		/// <summary>
		/// The filter items defined in this command.
		/// </summary>
		public FilterDefinitionItem[] FilterItems;

		/// <summary>
		/// Default name of this object.
		/// </summary>

		public override string DefaultName => "getDpFilterByRequest";

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public override void ReadFrom(IReader reader)
		{
			// Base offset and count are read first to keep the same order as WriteTo.
			base.ReadFrom(reader);

			// Reset first so a missing or empty list reads as null, never as an empty array.
			FilterItems = null;
			IList<FilterDefinitionItem> filterItemsAsList = reader.ReadListOfObjects<FilterDefinitionItem>(RequestXmlNamespace, "filterItems", "i");
			if ((filterItemsAsList != null) && (filterItemsAsList.Count > 0))
			{
				FilterItems = filterItemsAsList.ToArray();
			}
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// Null and empty arrays both write nothing, which the reader turns back into null.
			if ((FilterItems != null) && (FilterItems.Length != 0))
			{
				writer.WriteListOfObjects(RequestXmlNamespace, "filterItems", "i",
					FilterItems);
			}
		}
	}


    /// <summary>
    /// Helper serializable class for <see cref="FilteredDataPoints"/> knowledge of project ids and data
    /// point ids. Not for use elsewhere.
    /// </summary>
    [SerializationGuidAttribute("40B54605-3EF1-467B-9BA0-A82F2E9771A7")]
	internal struct FilteredDataPointsPersistentItem : IRalrovoSerializable
    {
		public Guid ProjectId;
		public System.Collections.Generic.IEnumerable<Guid> DpIds;

        /// <summary>
		/// Default name of this object.
		/// </summary>

		public string DefaultName => "fdps";

        /// <summary>
        /// Unique ID of this type.
        /// </summary>

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void ReadFrom(IReader reader)
		{
			ProjectId = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString,
                DataPoint.XmlAttributeStr_ProjectId, Guid.Empty);

			// This becomes the source for the List copy in FilteredDataPoints.ReadFrom.
			DpIds = reader.ReadListOfValues<Guid>(DataPoint.DataXmlNamespaceString,
                DataPoint.XmlElementStr_DPsCollection, DataPoint.XmlElementStr_DpId);
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                DataPoint.XmlAttributeStr_ProjectId, ProjectId);

			// With no ids, only the project id is written.
			if(DpIds != null)
			{
				writer.WriteListOfValues(DataPoint.DataXmlNamespaceString, 
                    DataPoint.XmlElementStr_DPsCollection, DataPoint.XmlElementStr_DpId, DpIds);
			}
		}
	}


	/// <summary>
	/// Class encapsulating collection of data point identifiers (project id and dp id) along
	/// with offset and server state definition that is necessary to work with offset and
	/// getFilterBy commands.
	/// </summary>
	[SerializationGuidAttribute("7E187E42-4B77-43D3-8AE3-946009F8B4D9")]
	public class FilteredDataPoints : IRalrovoSerializable, INextOffsetResponse
	{
		/// <summary>
		/// Constructs empty object.
		/// </summary>
		public FilteredDataPoints()
		{
			m_DataPoints = new Dictionary<Guid, List<Guid>>();
		}

		/// <summary>
		/// Adds single DP to collection.
		/// </summary>
		/// <param name="projectId">Project id.</param>
		/// <param name="dpId">Data point id.</param>
		public void Add(Guid projectId, Guid dpId)
		{
			if (!m_DataPoints.TryGetValue(projectId, out List<Guid> dataPointList))
			{
				// Each project gets its own list; duplicate dp ids are kept.
				dataPointList = new List<Guid>(20);
				m_DataPoints.Add(projectId, dataPointList);
			}

			dataPointList.Add(dpId);
		}

		/// <summary>
		/// Adds data points from another object to this object.
		/// </summary>
		/// <param name="otherDataPoints">Other data points to add to this object.</param>
		public void Add(FilteredDataPoints otherDataPoints)
		{
			foreach (KeyValuePair<Guid, List<Guid>> projectDpPair in otherDataPoints.m_DataPoints)
			{
				if (m_DataPoints.TryGetValue(projectDpPair.Key, out List<Guid> dataPointList))
				{
					dataPointList.AddRange(projectDpPair.Value);
				}
				else 
				{
					// The other object's list is stored by reference, so later adds to this
					// project change both objects.
					m_DataPoints.Add(projectDpPair.Key, projectDpPair.Value);
				}
			}
		}

		/// <summary>
		/// Gets number of tuples (project id + dp id) in this object.
		/// </summary>
		public int Count
		{
			get {
				// Counts every project and dp id pair, duplicates included; for lists of 3 and 2
				// ids it returns 5.
				int result = 0;
				foreach (KeyValuePair<Guid, List<Guid>> projectDPsPair in m_DataPoints)
				{
					result += projectDPsPair.Value.Count;
				}
				return result;
			}
		}

		#region Public properties (serializable)

		private Dictionary<Guid, List<Guid>> m_DataPoints;

		/// <summary>
		/// Data point ids grouped under project id.
		/// </summary>
		public Dictionary<Guid, List<Guid>> DataPoints => m_DataPoints;

		private int m_NextOffset;

		/// <summary>
		/// Specifies where the next command result will be valid after (filtering, etc).
		/// </summary>
		public int NextOffset
		{
			get => m_NextOffset; 
			set => m_NextOffset = value;
		}


		private string m_ServerState;

		/// <summary>
		/// Value server's internal state.
		/// </summary>
		public string ServerState
		{
			get => m_ServerState; 
			set => m_ServerState = value;
		}
		#endregion

		#region IRalrovoSerializable Members

        /// <summary>
		/// Default name of this object.
		/// </summary>

		public string DefaultName => "filteredDps";

        /// <summary>
		/// Unique ID of this type.
		/// </summary>

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		/// <summary>
		/// Reads content of this object from given reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void ReadFrom(IReader reader)
		{
			m_NextOffset = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString,
                DataPoint.XmlAttributeStr_NextOffset, default(int));

			m_ServerState = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                DataPoint.XmlAttributeStr_ServerState, (string)null);

			// Read Project ids and DP ids.
			//
			IList<FilteredDataPointsPersistentItem> projectDpIdsToRead = 
                reader.ReadListOfObjects<FilteredDataPointsPersistentItem>(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPsFiltered, "fdp");

			// Read replaces the whole content, unlike Add, which merges.
			m_DataPoints.Clear();
			// The list from the reader is enumerated without a null check.
			foreach (FilteredDataPointsPersistentItem item in projectDpIdsToRead)
			{
				// Add throws on a project id repeated in the stream; the dp ids are copied into a
				// new list.
				m_DataPoints.Add(item.ProjectId, new List<Guid>(item.DpIds));
			}
		}



		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                DataPoint.XmlAttributeStr_NextOffset, m_NextOffset);

			if (m_ServerState != null)
			{
				writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                    DataPoint.XmlAttributeStr_ServerState, m_ServerState);
			}


			// Project ids and DP ids.
			//
			List<FilteredDataPointsPersistentItem> projectTypeIdItems = 
                new List<FilteredDataPointsPersistentItem>(m_DataPoints.Count);

			foreach (KeyValuePair<Guid, List<Guid>> item in m_DataPoints)	
			{
				// The lists are handed over by reference, not copied.
				projectTypeIdItems.Add(new FilteredDataPointsPersistentItem
				{
					ProjectId = item.Key,
					DpIds = item.Value,
				});
			}

			writer.WriteListOfObjects(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPsFiltered, "fdp",
				projectTypeIdItems);
		}
		#endregion

		/// <summary>
		/// Gets list of Data point ID's for required project ID.
		/// </summary>
		/// <param name="projectId">Project ID.</param>
		/// <returns>List of Data point ID's or null.</returns>
		public List<Guid> GetDpsByProjectId (Guid projectId)
		{
            m_DataPoints.TryGetValue(projectId, out List<Guid> dpReturn);
			// Null when the project is unknown.
			return dpReturn;
		}
	}


	/// <summary>
	/// Object to refactor the actions done on DataPoint instances.
	/// </summary>
	public class ActionRegister : IActionsRegister
	{
	    /// <summary>
	    /// Default number of actions the register holds at most.
	    /// </summary>
	    private const int m_MaximumWaitingActions = 10;

	    /// <summary>
		/// List collector for all the actions which need to be done after sending our DataPointsFilter instance to TcpSendingWorker.
		/// </summary>
	    public List<Tuple<DataPoint, Action>> m_WaitingPendingActions_ReqLock
	    {
	        get;
	        set;
	    }

		/// <summary>
		/// The register holds at most this many actions.
		/// </summary>
		private readonly int m_MaximumWaitingActionsLimit;

		public ActionRegister(int maximumWaitingActions = m_MaximumWaitingActions)
		{
			// The constructor argument sets the limit of the register.
			m_MaximumWaitingActionsLimit = maximumWaitingActions;
			m_WaitingPendingActions_ReqLock = new List<Tuple<DataPoint, Action>>();
		}

        /// <summary>
		/// Adds the action to register. Called inside DataPointsFilter.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="dp">The dp containing changed properties.</param>
		/// <returns>True if the action was registered.</returns>
		public bool AddAction(Action action, DataPoint dp)
        {
            try
            {
                // The list serves as its own lock, so other code touching it must lock the same
                // instance.
                lock (m_WaitingPendingActions_ReqLock)
                {
                    // A full register rejects the action and returns false; nothing is evicted.
                    if (m_WaitingPendingActions_ReqLock.Count < m_MaximumWaitingActionsLimit)
                    {
                        m_WaitingPendingActions_ReqLock.Add(Tuple.Create(dp, action));
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and reported as a rejected action instead of being thrown to
                // the caller.
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Add actions error " + ex.Message);
                return false;
            }
            return true;
        }
	}
}
