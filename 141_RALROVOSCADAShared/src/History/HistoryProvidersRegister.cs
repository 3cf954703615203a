/*
 * Keeps history provider items in descending Priority order, persists them as a "providers" list
 * of "provider" elements, and takes in another register's items through Merge. ReadFrom and Merge
 * both re-sort after changing the list, so the highest priority comes first. A list assigned
 * through the setter is kept as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// Register of history providers ordered by priority.
	/// </summary>
	[SerializationGuid("FC3717C0-FDF6-44E4-8C3D-409F5FB49E58")]
	public class HistoryProvidersRegister: IMergeableAndSerializable
	{
		#region Constants

		public const string HistoryProvidersRegisterXmlNamespace = "http://dev.vendor.example/scada/history-providers";

		#endregion

		#region Member variables

		/// <summary>
		/// Null until read, merged or assigned; WriteTo writes nothing while it is null.
		/// </summary>
		private List<HistoryProviderItem> m_HistoryProvidersPriorityList;

		#endregion

		#region Properties

		public List<HistoryProviderItem> HistoryProvidersPriorityList
		{
			get { return this.m_HistoryProvidersPriorityList; }
			set { this.m_HistoryProvidersPriorityList = value; }
		}

		#endregion

		public void ReadFrom(IReader reader)
		{
			var historyProvidersPriorityList =
				reader.ReadListOfObjects<HistoryProviderItem>(HistoryProvidersRegisterXmlNamespace, "providers", "provider");
			if (historyProvidersPriorityList != null)
			{
				this.m_HistoryProvidersPriorityList = historyProvidersPriorityList.ToList();
				// OrderByDescending is a stable sort, so equal priorities keep their file order:
				// priorities 1, 5a, 5b become 5a, 5b, 1.
				this.m_HistoryProvidersPriorityList = this.m_HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).ToList();
			}
			else
			    this.m_HistoryProvidersPriorityList = null;
		}

		public void WriteTo(IWriter writer)
		{
			if (this.m_HistoryProvidersPriorityList != null)
			{
				writer.WriteListOfAbstractObjects(HistoryProvidersRegisterXmlNamespace, "providers", "provider", this.m_HistoryProvidersPriorityList);
            }
		}

		public string DefaultName
		{
			get { return "historyProvidersRegister"; }
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		/// <summary>
		/// Same Guid as TypeId, but available without an instance.
		/// </summary>
		public static Guid PluginDataTypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(typeof(HistoryProvidersRegister));
			}
		}

		public bool Merge(IMergeable other)
		{
			if (other is HistoryProvidersRegister)
			{
				var register = (HistoryProvidersRegister) other;

				// Created even when the other register adds nothing, so after a successful merge
				// the list is non-null.
				if (m_HistoryProvidersPriorityList == null)
				    m_HistoryProvidersPriorityList = new List<HistoryProviderItem>();

				if (register != null && register.HistoryProvidersPriorityList != null)
				{
					// There is no duplicate check: a provider present in both registers appears
					// twice.
					m_HistoryProvidersPriorityList.AddRange(register.HistoryProvidersPriorityList);
					m_HistoryProvidersPriorityList = m_HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).ToList();
				}
				// True means only that the argument was a register, not that any items were added.
				return true;
			}
			else
				return false;
		}
	}
}
