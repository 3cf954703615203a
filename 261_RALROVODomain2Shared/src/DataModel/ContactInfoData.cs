/*
 * One contact value stored as text in Value, with Type saying whether it is a phone number, a mail
 * address or a web entry.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class ContactInfoData : KVDataBase<ContactInfoData, ContactInfoData.ContactInfoDataKeys>
	{
		public enum ContactInfoDataKeys
		{
			Guid,
			Type,
			Value
		};
		public enum ContactInfoDataKeys_Type : uint
		{
			PHONE,
			MAIL,
			WEB
		};
		
		public Guid? Guid { get; set; }
		public ContactInfoDataKeys_Type? Type { get; set; }
		public string Value { get; set; }
	}
}
