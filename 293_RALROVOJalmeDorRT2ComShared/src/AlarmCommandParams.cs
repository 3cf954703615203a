using RALROVO.Core.License;
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared {
#if false // older AlarmCommandAction; GeneralClasses.cs holds the one 272's SSCP driver uses (Ack, Rst)
	/// <summary>
	/// Nop is the first member, so it is the value of a default-initialized Action.
	/// </summary>
	public enum AlarmCommandAction {
		Nop,
		Acknowledge,
		Reset,
		DisableNotifications,
		AutoAcknowledgementWhenInvalid,
		AutoAcknowledgementWhenCancelled,
		AutoAcknowledgementWhenAll,
		SetPeriodicNotification,
		DisableAutoAcknowledgements,
	}
#endif

	public struct AlarmCommandParams {
		/// <summary>
		/// A default struct, so its Action is Nop.
		/// </summary>
		public static readonly AlarmCommandParams Empty = new AlarmCommandParams();


		private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

		public AlarmCommandAction Action;
	}
}
