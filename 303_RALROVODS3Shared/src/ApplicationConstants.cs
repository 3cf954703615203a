namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Static constants of application
    /// </summary>
    public static class ApplicationConstants
    {
        /// <summary>
        /// Constants for alarm server
        /// </summary>
        public static class AlarmServer
        {
            /// <summary>
            /// Name of product
            /// </summary>
            public const string Name = "AS";

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Condition
            {
                /// <summary>
                /// "Domain.Guid"
                /// </summary>
                public const string DomainGuid = "Domain.Guid";
                /// <summary>
                /// "Domain.Name"
                /// </summary>
                public const string DomainName = "Domain.Name";
            }

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Permission
            {
                /// <summary>
                /// "Manage"
                /// </summary>
                public const string Manage = "Manage";
            }
        }

        /// <summary>
        /// Constants for project storage
        /// </summary>
        public static class ProjectStorage
        {
            /// <summary>
            /// Name of product
            /// </summary>
            public const string Name = "PS";

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Condition
            {
                /// <summary>
                /// "Domain.Guid"
                /// </summary>
                public const string DomainGuid = "Domain.Guid";
                /// <summary>
                /// "Domain.Name"
                /// </summary>
                public const string DomainName = "Domain.Name";
            }

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Permission
            {
                /// <summary>
                /// "View"
                /// </summary>
                public const string View = "View";

                /// <summary>
                /// "Manage"
                /// </summary>
                public const string Manage = "Manage";
            }
        }

        /// <summary>
        /// Constants for SCADA
        /// </summary>
        public static class SCADA
        {
            /// <summary>
            /// Name of product
            /// </summary>
            public const string Name = "SCADA";

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Condition
            {
                /// <summary>
                /// "Domain.Guid"
                /// </summary>
                public const string DomainGuid = "Domain.Guid";
                /// <summary>
                /// "Domain.Name"
                /// </summary>
                public const string DomainName = "Domain.Name";
            }

            /// <summary>
            /// Constants for threshold scheduling permissions
            /// Permission names must be in the same order like in PermissionLabels_en.resx !!
            /// </summary>
            public static class Permission
            {
                /// <summary>
                /// "Project_View"
                /// </summary>
                public const string Project_View = "Project_View";
                /// <summary>
                /// "Project_ViewInGenericTextView"
                /// </summary>
                public const string Project_ViewInGenericTextView = "Project_ViewInGenericTextView";
                /// <summary>
                /// "Project_ViewInChartView"
                /// </summary>
                public const string Project_ViewInChartView = "Project_ViewInChartView";
                /// <summary>
                /// "Project_Create"
                /// </summary>
                public const string Project_Create = "Project_Create";
                /// <summary>
                /// "Project_Edit"
                /// </summary>
                public const string Project_Edit = "Project_Edit";
                /// <summary>
                /// "Project_Delete"
                /// </summary>
                public const string Project_Delete = "Project_Delete";
                /// <summary>
                /// "Project_Control"
                /// </summary>
                public const string Project_Control = "Project_Control";
                /// <summary>
                /// "Project_AlarmSettings"
                /// </summary>
                public const string Project_AlarmSettings = "Project_AlarmSettings";
                /// <summary>
                /// "Datapoint_View"
                /// </summary>
                public const string Datapoint_View = "Datapoint_View";
                /// <summary>
                /// "Datapoint_UseActionProperties"
                /// </summary>
                public const string Datapoint_UseActionProperties = "Datapoint_UseActionProperties";
                /// <summary>
                /// "Datapoint_ExecuteAlarmActions"
                /// </summary>
                public const string Datapoint_ExecuteAlarmActions = "Datapoint_ExecuteAlarmActions";
                /// <summary>
                /// "Datapoint_SetDataPointHistory"
                /// </summary>
                public const string Datapoint_SetDataPointHistory = "Datapoint_SetDataPointHistory";
                /// <summary>
                /// "Datapoint_DeleteHistory"
                /// </summary>
                public const string Datapoint_DeleteHistory = "Datapoint_DeleteHistory";
                /// <summary>
                /// "Chart_View"
                /// </summary>
                public const string Chart_View = "Chart_View";
                /// <summary>
                /// "Chart_Edit"
                /// </summary>
                public const string Chart_Edit = "Chart_Edit";
                /// <summary>
                /// "Chart_Delete"
                /// </summary>
                public const string Chart_Delete = "Chart_Delete";
                /// <summary>
                /// "Schema_View"
                /// </summary>
                public const string Schema_View = "Schema_View";
                /// <summary>
                /// "Schema_Edit"
                /// </summary>
                public const string Schema_Edit = "Schema_Edit";
                /// <summary>
                /// "Schema_Delete"
                /// </summary>
                public const string Schema_Delete = "Schema_Delete";
                /// <summary>
                /// "Licence_View"
                /// </summary>
                public const string Licence_View = "Licence_View";
                /// <summary>
                /// "Audit_ViewProjectEvents"
                /// </summary>
                public const string Audit_ViewProjectEvents = "Audit_ViewProjectEvents";
                /// <summary>
                /// "Audit_ViewSCADAEvents"
                /// </summary>
                public const string Audit_ViewSCADAEvents = "Audit_ViewSCADAEvents";
            }
        }

        /// <summary>
        /// Constants for Subscriptions
        /// </summary>
        public static class Subscriptions
        {
            /// <summary>
            /// Name of product
            /// </summary>
            public const string Name = "Subscriptions";

            /// <summary>
            /// Constants for routes
            /// </summary>
            public static class Permission
            {
                /// <summary>
                /// "Send_Email"
                /// </summary>
                public const string Send_Email = "Send_Email";
                /// <summary>
                /// "Send_SMS"
                /// </summary>
                public const string Send_SMS = "Send_SMS";
                /// <summary>
                /// "Send_Push"
                /// </summary>
                public const string Send_Push = "Send_Push";
            }
        }

        /// <summary>
        /// Constants for Shared
        /// </summary>
        public static class Shared
        {
            /// <summary>
            /// Constants for conditions
            /// </summary>
            public static class Condition
            {
                /// <summary>
                /// "Domain.Guid"
                /// </summary>
                public const string DomainGuid = "Domain.Guid";
                /// <summary>
                /// "Domain.Name"
                /// </summary>
                public const string DomainName = "Domain.Name";
            }

        }
    }
}
