/*
 * Defines data point permissions as PermissionItem subclasses keyed by a DataPointPermission
 * value, whose enum name doubles as the item Name. The static constructor builds one shared,
 * denying item per permission, plus a list of deep-cloned prototypes. Construction by name and
 * ReadFrom both parse the name back to the enum, and items compare by that value alone.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	[SerializationGuid("0C2C4339-C93A-4bda-AFD0-B74A4D2D40A8")]
	public class DataPointPermissionItem: PermissionItem, IExternalPermissionItem
	{
		public static readonly System.Collections.Generic.IList<PermissionItem> AllAvailablePermissionItemPrototypes;
		public static readonly DataPointPermissionItem ViewDataPointItem;
		public static readonly DataPointPermissionItem UseActionPropertiesItem;
		public static readonly DataPointPermissionItem ExecuteAlarmActionsItem;
		public static readonly DataPointPermissionItem SetDataPointHistoryItem;
		public static readonly DataPointPermissionItem DeleteHistoryItem;

		/// <summary>
		/// Left at the enum default by the parameterless constructor, whose Name is empty, until
		/// ReadFrom parses the stored name.
		/// </summary>
		private DataPointPermission m_DataPointPermission;

		static DataPointPermissionItem()
		{
			ViewDataPointItem = new DataPointPermissionItem(DataPointPermission.View, false);
			UseActionPropertiesItem = new DataPointPermissionItem(DataPointPermission.UseActionProperties, false);
			ExecuteAlarmActionsItem = new DataPointPermissionItem(DataPointPermission.ExecuteAlarmActions, false);
			SetDataPointHistoryItem = new DataPointPermissionItem(DataPointPermission.SetDataPointHistory, false);
			DeleteHistoryItem = new DataPointPermissionItem(DataPointPermission.DeleteHistory, false);

			AllAvailablePermissionItemPrototypes = new System.Collections.Generic.List<PermissionItem>();
			// The prototypes are clones, so changing list entries leaves the shared static items
			// as they are.
			AllAvailablePermissionItemPrototypes.Add(ViewDataPointItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(UseActionPropertiesItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(ExecuteAlarmActionsItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(SetDataPointHistoryItem.DeepClone());
			AllAvailablePermissionItemPrototypes.Add(DeleteHistoryItem.DeepClone());
		}

		public DataPointPermissionItem()
			: base(string.Empty, false)
		{
		}

		public DataPointPermissionItem(string name, bool allow)
			: base(name, allow)
		{
			SetDataPointPermission(name);
		}

		public DataPointPermissionItem(DataPointPermission dataPointPermission, bool allow)
			: base(dataPointPermission.ToString(), allow)
		{
			this.m_DataPointPermission = dataPointPermission;
		}

		private void SetDataPointPermission(string name)
		{
			try
			{
				// Parsing ignores case, so "view" maps to View; an unknown or null name ends in
				// the Exception below, which replaces the parse error.
				m_DataPointPermission = (DataPointPermission)Enum.Parse(typeof(DataPointPermission), name, true);
			}
			catch
			{
				throw new Exception(string.Format("Unknown DataPointPermission '{0}'.", name));
			}
		}

		public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
		{
			DataPointPermissionItem anotherDataPointPermissionItem = anotherItem as DataPointPermissionItem;
			// Allow is not compared, and items of any other PermissionItem type never match.
			return anotherDataPointPermissionItem != null && (m_DataPointPermission == anotherDataPointPermissionItem.m_DataPointPermission);
		}

		public override PermissionItem DeepClone()
		{
			// The clone carries the enum value and Allow; ExternalPermissionInfo is not copied.
			return new DataPointPermissionItem(m_DataPointPermission, Allow);
		}

		public override Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public override string DefaultName
		{
			get { return "dataPointPermissionItem"; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// Name comes from the base read, so an unknown stored name makes the whole load throw.
			this.SetDataPointPermission(Name);
		}

		public override string ToString()
		{
			// For an allowed View item this gives "View - allowed".
			return string.Format("{0} - {1}", Name, Allow ? "allowed" : "not allowed");
		}

		public ExternalPermissionInfo ExternalPermissionInfo { get; set; }
	}
}
