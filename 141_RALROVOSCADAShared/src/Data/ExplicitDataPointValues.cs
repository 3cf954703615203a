using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;


namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Result of GetExplicitDataPointValues command.
	/// </summary>
	[SerializationGuidAttribute("59F624AE-274D-409B-AD2D-EBDFA071CBA2")]
	public class ExplicitDataPointValues : IRalrovoSerializable, INextOffsetResponse
	{
		private int m_NextOffset;
		private string m_ServerState;
		private DateTime m_ServerTime;
		private List<DataPointValues> m_Values;

		/// <summary>
		/// Specifies where the next command result will be valid after (filtering, etc).
		/// -1 means last offset.
		/// </summary>
		public int NextOffset
		{
			get => m_NextOffset; 
			set => m_NextOffset = value;
		}

		/// <summary>
		/// Value server's internal state.
		/// </summary>
		public string ServerState
		{
			get => m_ServerState; 
			set => m_ServerState = value;
		}

		/// <summary>
		/// Server time the values where issued at in UTC format.
		/// </summary>
		public DateTime ServerTime
		{
			get => m_ServerTime; 
			set => m_ServerTime = value;
		}

		/// <summary>
		/// The result items of request.
		/// </summary>
		public List<DataPointValues> Values => m_Values;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ExplicitDataPointValues()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="serverTime">Server time.</param>
		public ExplicitDataPointValues(DateTime serverTime)
		{
			// Starts at -1 so a new result is the last page unless a caller moves the offset.
			m_NextOffset = -1;
			m_ServerTime = serverTime;
			m_Values = new List<DataPointValues>();
		}


        /// <summary>
        /// Default name of this object.
        /// </summary>

        public string DefaultName => "explicitDataPointValues";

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
			// A missing offset reads as 0, not the -1 the constructor uses.
			m_NextOffset = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString,
                DataPoint.XmlAttributeStr_NextOffset, default(int));
			m_ServerState = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                DataPoint.XmlAttributeStr_ServerState, (string)null);
			m_ServerTime = reader.ReadValueAsAttribute(DataPoint.DataXmlNamespaceString, 
                DataPoint.XmlAttributeStr_ServerTime, (DateTime)DateTime.MinValue);

			IList<DataPointValues> readNodes = reader.ReadListOfObjects<DataPointValues>(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPsValuesCollection, DataPoint.XmlElementStr_DPValuesCollection);

			// After a read, Values is always a list, empty if nothing was read; the parameterless
			// constructor alone leaves it null.
			m_Values = new List<DataPointValues>();
            
			if (readNodes != null)
			{
				m_Values.AddRange(readNodes);
			}
		}

		/// <summary>
		/// Writes content of this object to given writer.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_NextOffset, m_NextOffset);
			if (m_ServerState != null)
				writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_ServerState, m_ServerState);
			// MinValue counts as no time and is not written, so reading returns MinValue again.
			if (m_ServerTime != DateTime.MinValue)
				writer.WriteValueAsAttribute(DataPoint.DataXmlNamespaceString, DataPoint.XmlAttributeStr_ServerTime, m_ServerTime, DateTime.MinValue);

			// Values is written without a null check; an object from the parameterless constructor
			// that was never read reaches this call with a null list.
			writer.WriteListOfObjects(
				DataPoint.DataXmlNamespaceString, DataPoint.XmlElementStr_DPsValuesCollection, DataPoint.XmlElementStr_DPValuesCollection,
				m_Values);
		}
	}

}
