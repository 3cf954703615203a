/*
 * Holds project details read from a controller as bindable properties: author, compiler,
 * compilation time text, IDE version text and how the controller's project compares with the local
 * one. Update copies a filled instance onto this one. ProjectStatusForView turns the comparison
 * into display text.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
	public class ProjectInfoStateModel : PropertyChangedNotifierBase, IUpdatable<ProjectInfoStateModel>
	{
		private bool m_Valid;
		private string m_Author;
		private string m_CompiledBy;
		private string m_CompilationTimestamp;
		private string m_IdeVersion;
		private RemoteProjectStatus m_RemoteProjectStatus;
		public bool Valid
		{
			get { return m_Valid; }
			set { this.DoPropertyChange(ref m_Valid, "Valid", value); }
		}
		public string Author
		{
			get { return m_Author; }
			set { this.DoPropertyChange(ref m_Author, "Author", value); }
		}
		public string CompiledBy
		{
			get { return m_CompiledBy; }
			set { this.DoPropertyChange(ref m_CompiledBy, "CompiledBy", value); }
		}
		public string CompilationTimestamp
		{
			get { return m_CompilationTimestamp; }
			set { this.DoPropertyChange(ref m_CompilationTimestamp, "CompilationTimestamp", value); }
		}
		public string IdeVersion
		{
			get { return m_IdeVersion; }
			set { this.DoPropertyChange(ref m_IdeVersion, "IdeVersion", value); }
		}

		public RemoteProjectStatus ProjectStatus
		{
			get { return m_RemoteProjectStatus; }
			set
			{
				this.DoPropertyChange(ref m_RemoteProjectStatus, "ProjectStatus", value);
				// ProjectStatusForView has no setter and is derived from ProjectStatus, so its
				// change is announced here; otherwise a bound view would keep the old text.
				this.RaisePropertyChanged("ProjectStatusForView");
			}
		}

		public string ProjectStatusForView {
			get
			{
				switch (ProjectStatus)
				{
					case RemoteProjectStatus.Same: return GT.@_("Same version");
					case RemoteProjectStatus.LocalNewer: return GT.@_("Local newer");
					case RemoteProjectStatus.LocalOlder: return GT.@_("Local older");
					case RemoteProjectStatus.Different: return GT.@_("Different");
					// Any status not named above, including an unset default, shows as not
					// available.
					default: return GT.@_("Not available");
				}
			}
		}
		/// <summary>
		/// Valid is left as it was; source must not be null.
		/// </summary>
		public bool Update(ProjectInfoStateModel source)
		{
			this.Author = source.Author;
			this.CompiledBy = source.CompiledBy;
			this.CompilationTimestamp = source.CompilationTimestamp;
			this.IdeVersion = source.IdeVersion;
			this.ProjectStatus = source.ProjectStatus;
			return true;
		}
	}
}
