/*
 * Represents a chart permission as a ChartPermission enum value, plus the allow flag from
 * PermissionItem. The static constructor creates one shared item each for view, edit and delete,
 * all with allow false, and a prototype list of deep clones of them. The enum value lives in
 * m_ChartPermission. It is set directly, or parsed from the item name when the item is constructed
 * by name or read back. That value alone decides equality when the allow flag is ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using RALROVO.Core.Access.Control;
using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SCADA.Shared.History.Chart.Rights
{
    [SerializationGuidAttribute( "85554E8F-BF70-4753-8C06-C7362A0F719C" )]
    public class ChartPermissionItem : PermissionItem, IExternalPermissionItem
    {
        #region Constants
        public static readonly IList<PermissionItem> AllAvailablePermissionItemPrototypes;
        public static readonly ChartPermissionItem ViewChartItem;
        public static readonly ChartPermissionItem EditChartItem;
        public static readonly ChartPermissionItem DeleteChartItem;

        #endregion Constants

        #region Members
        private ChartPermission m_ChartPermission;
        #endregion Members

        #region Construction and Initialization
        #region Static
        static ChartPermissionItem()
        {
            // Chart
            ViewChartItem   = new ChartPermissionItem( ChartPermission.View, false );
            EditChartItem   = new ChartPermissionItem( ChartPermission.Edit, false );
            DeleteChartItem = new ChartPermissionItem( ChartPermission.Delete, false );

            // The list holds clones, so changing an entry's Allow flag does not alter
            // ViewChartItem, EditChartItem or DeleteChartItem.
            AllAvailablePermissionItemPrototypes = new List<PermissionItem>();
            // Chart
            AllAvailablePermissionItemPrototypes.Add( ViewChartItem .DeepClone() );
            AllAvailablePermissionItemPrototypes.Add( EditChartItem   .DeepClone() );
            AllAvailablePermissionItemPrototypes.Add( DeleteChartItem .DeepClone() );
        }
        #endregion
        /// <summary>
        /// Leaves m_ChartPermission at its default value; ReadFrom later parses the name that the
        /// base reads.
        /// </summary>
        public ChartPermissionItem()
            : base( string.Empty, false )
        {
        }

        public ChartPermissionItem( string name, bool allow )
            : base( name, allow )
        {
            SetChartPermission( name );
        }

        public ChartPermissionItem( ChartPermission ChartPermission, bool allow )
            : base( ChartPermission.ToString(), allow )
        {
            m_ChartPermission = ChartPermission;
        }

        private void SetChartPermission( string name )
        {
            try
            {
                // Parsing ignores case, so "edit" and "Edit" map to the same value. An unknown
                // name is only traced as an error, and m_ChartPermission keeps whatever value it
                // had.
                m_ChartPermission = (ChartPermission) Enum.Parse( typeof( ChartPermission ), name, true );
            }
            catch
            {
                ScadaServerTraceSource.Engine.TraceEvent( TraceEventType.Error, 0, string.Format( "Unknown ChartPermission '{0}' ignored.", name ) );
            }
        }

        public override bool EqualsButOmittingAllowFlag( PermissionItem anotherItem )
        {
            ChartPermissionItem pi = anotherItem as ChartPermissionItem;
            // Only the enum value is compared; null, or any other PermissionItem subtype, never
            // counts as equal.
            return pi != null && this.m_ChartPermission == pi.m_ChartPermission;
        }

        public override PermissionItem DeepClone()
        {
            // The clone is rebuilt from the enum, so its name becomes the enum's name. An item
            // created with the name "view" clones as "View", with the same Allow flag.
            return new ChartPermissionItem( m_ChartPermission, Allow );
        }
        #endregion Construction and Initialization

        #region Properties PermissionItem
        public override Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid( GetType() ); } }
        public override string DefaultName { get { return "ChartPermissionItem"; } }
        #endregion Properties PermissionItem

        #region Methods ISerializable Member
        public override void ReadFrom( IReader reader )
        {
            // The base must read Name first so that the permission can then be parsed from it; in
            // the opposite order the parse would use a stale name.
            base.ReadFrom( reader );
            SetChartPermission( Name );
        }
        #endregion Methods ISerializable Member


        #region IExternalPermissionItem Implementation
        public ExternalPermissionInfo ExternalPermissionInfo { get; set; }
        #endregion IExternalPermissionItem Implementation
    }
}
