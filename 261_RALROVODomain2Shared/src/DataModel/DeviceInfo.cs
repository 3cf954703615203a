/*
 * Registered device record: identifier, enabled flag, description, registration and last-activity
 * times, application, platform and validity end. Each property has a key of the same name in
 * DeviceInfoKeys.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
	public class DeviceInfo: KVDataBase<DeviceInfo, DeviceInfo.DeviceInfoKeys>
	{
		public enum DeviceInfoKeys
		{
			Guid,
			DeviceIdentifier,
			Enable,
			Description,
			Registered,
			LastActivity,
			Application,
			Platform,
			ValidTill
		}

		public Guid?      Guid             { get; set; }
		public string     DeviceIdentifier { get; set; }
		public bool?      Enable           { get; set; }
		public string     Description      { get; set; }
		public DateTime?  Registered       { get; set; }
		public DateTime?  LastActivity     { get; set; }
		public string     Application      { get; set; }
		public string     Platform         { get; set; }
		public DateTime?  ValidTill        { get; set; }

		public DeviceInfo()
		{
			// ValidTill is the only key this class puts in the base class's read-only set.
			m_ReadOnlyKeys.Add(DeviceInfoKeys.ValidTill);
		}
	}
}
