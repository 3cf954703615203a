/*
 * Named contact whose ContactDetail list holds ContactInfoData entries, each one a typed phone,
 * mail or web value.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class ContactInfo: KVDataBase<ContactInfo, ContactInfo.ContactInfoKeys>
	{
		public enum ContactInfoKeys
		{
			Guid,
			Name,
			ContactDetail
		};

		public Guid? Guid { get; set; }
		public string Name { get; set; }
		public List<ContactInfoData> ContactDetail { get; set; }
	}
}
