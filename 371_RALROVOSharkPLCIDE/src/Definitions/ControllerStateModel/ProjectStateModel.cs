/*
 * Notifying model of a project's state on a controller, holding author, compiler, build id,
 * creator software and a comparison status. Two derived string properties, a timestamp form of the
 * build id and a translated status label, have their change notifications raised by the setters
 * they depend on. Update copies fields only from a valid source.
 */
using System;
using RALROVO.Drivers.SscpClient;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class ProjectStateModel : PropertyChangedNotifierBase, IUpdatable<ProjectStateModel>
	{
		private bool m_Valid = false;
		private string m_Author;
		private string m_CompiledBy;
		private uint m_BuildUniqueId;
		private string m_CreatorSw;
		private RemoteProjectStatus m_RemoteProjectStatus;

		public bool Valid { get { return m_Valid; } set { DoPropertyChange(ref m_Valid, "Valid", value); } }
		public string Author { get { return m_Author; } set { DoPropertyChange(ref m_Author, "Author", value); } }
		public string CompiledBy { get { return m_CompiledBy; } set { DoPropertyChange(ref m_CompiledBy, "CompiledBy", value); } }
		public uint BuildUniqueId {
			get { return m_BuildUniqueId; }
			set {
				DoPropertyChange(ref m_BuildUniqueId, "BuildUniqueId", value);
				// BuildUniqueIdAsUnixTimestamp is computed from this field, so its change is
				// raised on every set.
				RaisePropertyChanged("BuildUniqueIdAsUnixTimestamp");
			}
		}
		/// <summary>
		/// Reads the id as seconds since the Unix epoch. For example, 86400 gives one day after the
		/// epoch, formatted in UTC with the current culture.
		/// </summary>
		public string BuildUniqueIdAsUnixTimestamp { get { return DateTimeOffset.FromUnixTimeSeconds(m_BuildUniqueId).UtcDateTime.ToString(); } }
		public string CreatorSw { get { return m_CreatorSw; } set { DoPropertyChange(ref m_CreatorSw, "CreatorSw", value); } }

		public RemoteProjectStatus RemoteProjectStatus
		{
			get { return m_RemoteProjectStatus; }
			set {
				DoPropertyChange(ref m_RemoteProjectStatus, "RemoteProjectStatus", value);
				RaisePropertyChanged("RemoteProjectStatusForView");
			}
		}
		/// <summary>
		/// Maps each known status to a translated label, and any other value falls back to Unknown.
		/// </summary>
		public string RemoteProjectStatusForView
		{
			get
			{
				switch (RemoteProjectStatus)
				{
					case RemoteProjectStatus.Same: return GT._("Same");
					case RemoteProjectStatus.RemoteNewer: return GT._("Remote newer");
					case RemoteProjectStatus.RemoteOlder: return GT._("Remote older");
					case RemoteProjectStatus.Different: return GT._("Different");
					case RemoteProjectStatus.LocalImageIncorrect: return GT._("Local incorrect");
					default: return GT._("Unknown");
				}
			}
		}

		/// <summary>
		/// An invalid source leaves every field unchanged. Valid itself is never copied, and true
		/// is returned either way.
		/// </summary>
		public bool Update(ProjectStateModel source)
		{
			if (source.Valid)
			{
				Author = source.Author;
				CompiledBy = source.CompiledBy;
				BuildUniqueId = source.BuildUniqueId;
				CreatorSw = source.CreatorSw;
				RemoteProjectStatus = source.RemoteProjectStatus;
			}
			return true;
		}
	}
}
