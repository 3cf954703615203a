/*
 * Describes the fixed groups that GroupsParametersManager keeps in every project. Each prototype
 * is a read-only record of name, GUID, editability, internal flag and access. The GUID is the
 * identity a group stores as its source GUID. GroupsParametersPrototypes exports instances through
 * MEF [Export], and the manager collects them with ImportMany. Their names are localized through
 * GT._ when the static fields initialize.
 */
using RALROVO.Core.Gettext;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions {
    public class GroupsParametersPrototype {

        /// <summary>
        /// Flags values: Both is 3. The manager tests the Read and Write bits separately when
        /// setting a group's AllowRead and AllowWrite.
        /// </summary>
        [Flags]
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames" )]
        public enum AccessType : byte {
            Read = 1,
            Write = 2,
            Both = Read | Write
        }

        private bool m_IsInternal;
        private bool m_Editable;
        private string m_GroupName;
        private Guid m_Guid;
        private AccessType m_Access;


        public bool IsInternal {
            get { return m_IsInternal; }
        }

        public bool IsEditable {
            get { return m_Editable; }
        }

        public string GroupName {
            get { return m_GroupName; }
        }

        public Guid Guid {
            get { return m_Guid; }
        }

        public AccessType Access {
            get { return m_Access; }
        }

        /// <summary>
        /// Defaults to a public, non-editable prototype with both read and write access.
        /// </summary>
        public GroupsParametersPrototype( string groupName, Guid guid, bool editable = false, bool isInternal = false, AccessType access = AccessType.Both ) {
            m_GroupName = groupName;
            m_IsInternal = isInternal;
            m_Access = access;
            m_Guid = guid;
            m_Editable = editable;
        }
    }

    public static class GroupsParametersPrototypes {

        /// <summary>
        /// All four exports are internal and non-editable, so they receive negative IDs and have
        /// their names restored on every Validate. Only WriteRTC limits access, to Write.
        /// </summary>
        [Export]
        public static readonly GroupsParametersPrototype AlarmsViewPrototype = new GroupsParametersPrototype( GT._( "Alarms" ), new Guid( "512E4044-3D06-4C3F-93F6-CD0D74188014" ), false, true, GroupsParametersPrototype.AccessType.Both );


        [Export]
        public static readonly GroupsParametersPrototype SystemLogPrototype = new GroupsParametersPrototype( GT._( "SystemLog" ), new Guid( "7BFB1F5A-7626-40DD-8DF0-6E7821041FE9" ), false, true, GroupsParametersPrototype.AccessType.Both );


        [Export]
        public static readonly GroupsParametersPrototype SystemConfigurationPrototype = new GroupsParametersPrototype( GT._( "SystemConfiguration" ), new Guid( "A454AEA4-981F-4998-B577-84C0FA06A8EC" ), false, true, GroupsParametersPrototype.AccessType.Both );


        [Export]
        public static readonly GroupsParametersPrototype WriteRTC = new GroupsParametersPrototype( GT._( "WriteRTC" ), new Guid( "0A9E2805-BA25-430F-B881-824D4D306A17" ), false, true, GroupsParametersPrototype.AccessType.Write );
    }
}
