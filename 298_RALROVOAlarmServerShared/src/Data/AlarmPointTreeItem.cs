/*
 * Item of a permission tree that is either a named folder or a leaf carrying an AlarmPoint. The
 * base PermissionTreeItem reaches the point through ObjectWithPermissions. Reading and writing are
 * handed to the base common-property helpers, with the point stored as an a element in the alarm
 * server namespace.
 */
using System;
using RALROVO.Core.Access.Tree;
using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Connections;

namespace RALROVO.AlarmServer.Shared.Data
{
    [SerializationGuid("52BC220E-AFCD-4a2f-980A-6FC228BB5A53")]
    public class AlarmPointTreeItem
        : PermissionTreeItem
    {

        private AlarmPoint m_AlarmPoint;

        public AlarmPoint AlarmPoint
        {
            get
            {
                return m_AlarmPoint;
            }
            set
            {
                m_AlarmPoint = value;
            }
        }

        /// <summary>
        /// The setter stores null when given anything other than an AlarmPoint.
        /// </summary>
        protected override Core.Access.Control.IObjectWithPermissions ObjectWithPermissions
        {
            get
            {
                return m_AlarmPoint;
            }
            set
            {
                m_AlarmPoint = value as AlarmPoint;
            }
        }


        /// <summary>
        /// Leaves the point null until ReadFrom or the setter fills it.
        /// </summary>
        public AlarmPointTreeItem()
        {
            m_AlarmPoint = null;
        }

        public AlarmPointTreeItem(AlarmPoint alarmPoint)
        {
            m_AlarmPoint = alarmPoint;
        }

        /// <summary>
        /// Folder items hold no alarm point.
        /// </summary>
        public AlarmPointTreeItem(string folderName)
            : base(folderName)
        { }

        public override string ToString()
        {
            if (IsFolder)
            {
                return "Folder " + Path;
            }
            else
            {
                return "Alarm " + Path;
            }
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
                return "alarmPointTreeItem";
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadCommonProperties<AlarmPoint>(ServerConfiguration.AlarmServerFileXmlNamespace, "a", reader);
        }

        /// <summary>
        /// The admin flag from the parameters, true when absent, is passed to the base writer; it
        /// is the same flag ServerConfiguration.WriteTo uses.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            bool isAlarmServerAdmin = true;
            if (writer.SerializationParameters != null)
            {
                isAlarmServerAdmin = writer.SerializationParameters.GetData<bool>(ServerConfiguration.Specific_IsAlarmServerAdmin, true);
            }
            base.WriteCommonProperties(ServerConfiguration.AlarmServerFileXmlNamespace, "a", m_AlarmPoint, writer, isAlarmServerAdmin);
        }
    }
}
