/*
 * Pairs an alarm history's Guid with a name for data-contract serialization. ToString renders the
 * name followed by the Id in brackets.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.Alarms
{
	[DataContract]
	public struct AlarmHistoryDescriptor
	{
		[DataMember]
		public Guid Id;
		[DataMember]
		public string Name;

		public AlarmHistoryDescriptor(Guid id, string name)
		{
			this.Id = id;
			this.Name = name;
		}

		public override string ToString()
		{
			return string.Format("{0} [Id: {1}]", this.Name, this.Id);
		}
	}
}
