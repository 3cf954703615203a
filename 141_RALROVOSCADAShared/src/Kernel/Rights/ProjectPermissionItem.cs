/*
 * Defines project permissions as PermissionItem subclasses keyed by a ProjectPermission value,
 * whose enum name is the item Name. Items are built, cloned, compared and read the same way as the
 * data point items. The static helpers ask a GenericEffectiveRightsTable whether edit, view or
 * alarm-settings permission is granted on a project, each by passing the matching shared item. A
 * name that does not parse to the enum throws, both on construction by name and on reading.
 */
using System;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	[SerializationGuid("59422C36-CC07-4b73-8BE0-D8AD4E520596")]
	public class ProjectPermissionItem : PermissionItem, IExternalPermissionItem
	{
		public static readonly System.Collections.Generic.IList<PermissionItem> AllAvailablePermissionItemPrototypes;
		public static readonly ProjectPermissionItem ViewProjectItem;
		public static readonly ProjectPermissionItem EditProjectItem;
		public static readonly ProjectPermissionItem DeleteProjectItem;
		public static readonly ProjectPermissionItem ViewInGenericTextViewProjectItem;
		public static readonly ProjectPermissionItem ViewInChartViewProjectItem;
		public static readonly ProjectPermissionItem AlarmSettingsProjectItem;

		/// <summary>
		/// Left at the enum default by the parameterless constructor, with an empty Name, until
		/// ReadFrom sets it.
		/// </summary>
		private ProjectPermission m_ProjectPermission;


		/// <summary>
		/// The shared item passed here is built with Allow false, and how the table uses it is up
		/// to PermissionGranted; a null table throws NullReferenceException.
		/// </summary>
		public static bool EditProjectDataRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
		{
            return rightsTable.PermissionGranted(project, EditProjectItem);
		}

		public static bool ViewProjectRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
		{
		    return rightsTable.PermissionGranted(project, ViewProjectItem);
		}

		public static bool AlarmSettingsRightsCheck(Project project, GenericEffectiveRightsTable rightsTable)
		{
		    return rightsTable.PermissionGranted(project, AlarmSettingsProjectItem);
		}

		/// <summary>
		/// The shared items are created in this static constructor, which runs before any static
		/// member, the check helpers included, is used.
		/// </summary>
		static ProjectPermissionItem()
		{
			ViewProjectItem = new ProjectPermissionItem(ProjectPermission.View, false);
			EditProjectItem = new ProjectPermissionItem(ProjectPermission.Edit, false);
			DeleteProjectItem = new ProjectPermissionItem(ProjectPermission.Delete, false);
			ViewInGenericTextViewProjectItem = new ProjectPermissionItem(ProjectPermission.ViewInGenericTextView, false);
			ViewInChartViewProjectItem = new ProjectPermissionItem(ProjectPermission.ViewInChartView, false);
			AlarmSettingsProjectItem = new ProjectPermissionItem(ProjectPermission.AlarmSettings, false);

			AllAvailablePermissionItemPrototypes = new System.Collections.Generic.List<PermissionItem>();
			// The prototype list follows the declaration order of the shared items: View, Edit,
			// Delete, the two view kinds, then AlarmSettings.
			AllAvailablePermissionItemPrototypes.Add(ViewProjectItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(EditProjectItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(DeleteProjectItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(ViewInGenericTextViewProjectItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(ViewInChartViewProjectItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(AlarmSettingsProjectItem.DeepClone());
		}

		public ProjectPermissionItem()
			: base(string.Empty, false)
		{
		}

		public ProjectPermissionItem(string name, bool allow)
			: base(name, allow)
		{
			SetProjectPermission(name);
		}

		public ProjectPermissionItem(ProjectPermission projectPermission, bool allow)
			: base(projectPermission.ToString(), allow)
		{
			this.m_ProjectPermission = projectPermission;
		}

		private void SetProjectPermission(string name)
		{
			try
			{
				// The parse ignores case; an unknown or null name becomes a general Exception
				// naming the value.
				m_ProjectPermission = (ProjectPermission)Enum.Parse(typeof(ProjectPermission), name, true);
			}
			catch
			{
				throw new Exception(string.Format("Unknown ProjectPermission '{0}'.", name));
			}
		}

		public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
		{
			ProjectPermissionItem anotherProjectPermissionItem = anotherItem as ProjectPermissionItem;
			// Allow is ignored, and any other PermissionItem type never matches.
			return anotherProjectPermissionItem != null && (m_ProjectPermission == anotherProjectPermissionItem.m_ProjectPermission);
		}

		public override PermissionItem DeepClone()
		{
			// Only the enum value and Allow are carried into the clone.
			return new ProjectPermissionItem(m_ProjectPermission, Allow);
		}

		public override string ToString()
		{
			// Uses the enum value rather than Name: an allowed Edit item gives "Project perm item:
			// Edit - Allow".
			return string.Format("Project perm item: {0} - {1}", m_ProjectPermission, (Allow ? "Allow" : "Deny"));
		}

		public override Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// The name of the serialized type passed to the object serialized to the stream as an XML element.
		/// </summary>
		public override string DefaultName
		{
			get { return "projectPermissionItem"; }
		}

		/// <summary>
		/// Loads data from serialized state by the given reader.
		/// </summary>
		/// <param name="reader">Reader.</param>
		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// Runs after the base read fills Name, so an unknown stored name aborts the load.
			this.SetProjectPermission(this.Name);
		}

		public ExternalPermissionInfo ExternalPermissionInfo { get; set; }
	}
}
