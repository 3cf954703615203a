/*
 * Models the certificates a controller reports. CertificateRecordModel holds one certificate's
 * subject and validity window and derives flags for expired, expiring and not yet valid.
 * CertificateRoleModel adds a role name, a description and a list of further certificates. Updates
 * flow from a freshly read source into the bound instance, record fields first and then the role
 * fields and the list, so views keep their bindings. CertificatesModel only keeps the shared
 * StateModel.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class CertificatesModel
	{
		public StateModel StateModel { get; private set; }
		public CertificatesModel(StateModel stateModel)
		{
			this.StateModel = stateModel;
		}
	}


	public class CertificateRoleModel : CertificateRecordModel, IUpdatable<CertificateRoleModel>
	{
		private bool m_ShowRootCertificate;
		private string m_Name;
		private string m_Description;
		public string Name
		{
			get { return m_Name; }
			set { this.DoPropertyChange(ref m_Name, "Name", value); }
		}
		public string Description
		{
			get { return m_Description; }
			set { this.DoPropertyChange(ref m_Description, "Description", value); }
		}
		public CertificateRoleType Key { get; set; }
		public IObservableList<CertificateRecordModel> AdditionalCertificates { get; set; }

		public bool ShowRootCertificate
		{
			get { return m_ShowRootCertificate; }
			set { this.DoPropertyChange(ref m_ShowRootCertificate, "ShowRootCertificate", value); }
		}

		/// <summary>
		/// With no additional certificates the root certificate stays shown whatever the expand
		/// state, so the only entry is never hidden.
		/// </summary>
		public void OnViewExpandedChanged(bool state)
		{
			ShowRootCertificate = AdditionalCertificates.Count>0 ? state : true;
		}

		public bool Update(CertificateRoleModel source)
		{
			base.Update(source);
			this.Name = source.Name;
			this.Description = source.Description;

			// Syncs the list in three passes: update the shared index range in place, trim surplus
			// items from the end, then append the source's extra items as the source objects
			// themselves. For example, 3 local items and 1 source item give one update and two
			// removals, while 1 local and 3 source give one update and two appends.
			for (int ii = 0; ii < source.AdditionalCertificates.Count; ++ii)
			{
				if (AdditionalCertificates.Count>ii)
				{
					AdditionalCertificates[ii].Update(source.AdditionalCertificates[ii]);
				}
			}

			while (source.AdditionalCertificates.Count < AdditionalCertificates.Count)
			{
				AdditionalCertificates.RemoveAt(AdditionalCertificates.Count - 1);
			}

			for (int ii= AdditionalCertificates.Count; ii < source.AdditionalCertificates.Count; ++ii)
			{
				AdditionalCertificates.Add(source.AdditionalCertificates[ii]);
			}

			if (AdditionalCertificates.Count == 0) ShowRootCertificate = true;

			return true;
		}
	}

	public class CertificateRecordModel : PropertyChangedNotifierBase, IUpdatable<CertificateRecordModel>
	{
		private bool m_IsExpired;
		private bool m_IsExpiring;
		private bool m_IsFromFuture;
		private string m_Subject;
		private DateTime m_ValidFrom;
		private DateTime m_ValidTo;
		public string Subject
		{
			get { return m_Subject; }
			set { this.DoPropertyChange(ref m_Subject, "Subject", value); }
		}
		public DateTime ValidFrom
		{
			get { return m_ValidFrom; }
			set { this.DoPropertyChange(ref m_ValidFrom, "ValidFrom", value); }
		}
		public DateTime ValidTo
		{
			get { return m_ValidTo; }
			set { this.DoPropertyChange(ref m_ValidTo, "ValidTo", value); }
		}

		public bool IsFromFuture
		{
			get { return m_IsFromFuture; }
			set { this.DoPropertyChange(ref m_IsFromFuture, "IsFromFuture", value); }
		}

		public bool IsExpiring
		{
			get { return m_IsExpiring; }
			set { this.DoPropertyChange(ref m_IsExpiring, "IsExpiring", value); }
		}
		public bool IsExpired
		{
			get { return m_IsExpired; }
			set { this.DoPropertyChange(ref m_IsExpired, "IsExpired", value); }
		}

		public bool Update(CertificateRecordModel source)
		{
			this.Subject = source.Subject;
			this.ValidFrom = source.ValidFrom;
			this.ValidTo = source.ValidTo;
			// The three flags are worked out against the clock at update time and stay unchanged
			// until the next Update. A certificate ending 45 days from now is expiring but not
			// expired; one ending 90 days out is neither, since the window is two calendar months.
			this.IsFromFuture = this.ValidFrom > DateTime.UtcNow;
			this.IsExpiring = this.ValidTo > DateTime.UtcNow && DateTime.UtcNow.AddMonths(2) > this.ValidTo;
			this.IsExpired = this.ValidTo < DateTime.UtcNow;
			return true;
		}
	}
}
