/*
 * Permission item whose kind is an AlarmPointPermission value, stored in the base item as the
 * value's name. The static constructor builds one shared denying item per kind, a map from this
 * type's serialization id to the type, and a list of independent clones of those items. ReadFrom
 * turns the stored name back into the kind, and EqualsButOmittingAllowFlag compares kinds only.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.AlarmServer.Shared.Data.Rights
{
    [SerializationGuid("C663B50F-C596-4836-A7E1-9746B41AE5F0")]
    public class AlarmPointPermissionItem : PermissionItem
    {
        /// <summary>
        /// Holds clones rather than the shared static items, so changing a prototype leaves
        /// ViewAlarmItem and the other shared items untouched.
        /// </summary>
        public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;
        public static readonly IDictionary<Guid, Type> AvailablePermissions;

        /// <summary>
        /// All five shared items are created with allow set to false; ServerConfiguration.WriteTo
        /// passes ViewAlarmItem to PermissionGranted as the kind to check.
        /// </summary>
        public static readonly AlarmPointPermissionItem ViewAlarmItem;
        public static readonly AlarmPointPermissionItem ChangeGenericState;
        public static readonly AlarmPointPermissionItem AcknowledgeAlarmItem;
        public static readonly AlarmPointPermissionItem ResetMemoryItem;
        public static readonly AlarmPointPermissionItem ChangeApplicationDependentDataItem;


        private AlarmPointPermission m_AlarmPointPermission;

        public static readonly Guid SerializationTypeId;

        static AlarmPointPermissionItem()
        {
            // Set first in the static constructor because AvailablePermissions is keyed by it.
            SerializationTypeId = SerializationGuidAttribute.GetTypeGuid(typeof(AlarmPointPermissionItem));

            ViewAlarmItem = new AlarmPointPermissionItem(AlarmPointPermission.View, false);
            ChangeGenericState = new AlarmPointPermissionItem(AlarmPointPermission.ChangeGenericState, false);
            AcknowledgeAlarmItem = new AlarmPointPermissionItem(AlarmPointPermission.Acknowledge, false);
            ResetMemoryItem = new AlarmPointPermissionItem(AlarmPointPermission.ResetMemory, false);
            ChangeApplicationDependentDataItem = new AlarmPointPermissionItem(AlarmPointPermission.ChangeApplicationDependentData, false);

            AvailablePermissions = new Dictionary<Guid, Type>();
            AvailablePermissions.Add(SerializationTypeId, typeof(AlarmPointPermissionItem));


            AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
            AllAvailablePermissionItemPrototypes.Add(ViewAlarmItem.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(ChangeGenericState.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(AcknowledgeAlarmItem.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(ResetMemoryItem.DeepClone());
            AllAvailablePermissionItemPrototypes.Add(ChangeApplicationDependentDataItem.DeepClone());
        }

        public AlarmPointPermissionItem()
            : base()
        { }

        /// <summary>
        /// The base name is the enum member's name, which ReadFrom parses back into the kind.
        /// </summary>
        public AlarmPointPermissionItem(AlarmPointPermission alarmPointPermission, bool allow)
            : base(alarmPointPermission.ToString(), allow)
        {
            m_AlarmPointPermission = alarmPointPermission;
        }

        /// <summary>
        /// Two items of the same kind match even when one allows and the other denies; an item of
        /// any other type never matches.
        /// </summary>
        public override bool EqualsButOmittingAllowFlag(PermissionItem anotherItem)
        {
            AlarmPointPermissionItem iirPermissionItem = anotherItem as AlarmPointPermissionItem;
            if (iirPermissionItem == null)
            {
                return false;
            }
            return m_AlarmPointPermission == iirPermissionItem.m_AlarmPointPermission;
        }

        /// <summary>
        /// Keeps both the kind and the Allow flag.
        /// </summary>
        public override PermissionItem DeepClone()
        {
            return new AlarmPointPermissionItem(m_AlarmPointPermission, Allow);
        }


        public override Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public override string DefaultName
        {
            get
            {
                return "alarmPointPermissionItem";
            }
        }

        /// <summary>
        /// Parsing ignores case, so a stored name of acknowledge gives Acknowledge. A null or
        /// unknown name falls back to Nothing instead of failing the read.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            try
            {
                m_AlarmPointPermission = (AlarmPointPermission)Enum.Parse(
                    typeof(AlarmPointPermission),
                    Name, true);
            }
            catch
            {
                m_AlarmPointPermission = AlarmPointPermission.Nothing;
            }
        }
    }


}
