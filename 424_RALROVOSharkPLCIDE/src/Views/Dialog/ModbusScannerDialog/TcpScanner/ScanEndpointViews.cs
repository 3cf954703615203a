/*
 * Declares the column rules and default sort for the endpoint list, plus ScanEndpointView, the row
 * model. Rules are supplied through an attributed generator tied to ScanEndpointListView, yielding
 * a Status column and an IP address column, each with a sort and a filter. A metadata definition
 * sets the initial order to ascending by address. Rows raise change notification for Status and
 * Address through ChangeProperty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    internal static class ScanEndpointListViewDataGridRules
    {
        /// <summary>
        /// Picked up through its definition attributes and bound to ScanEndpointListView, so the
        /// generator runs with that list as its target.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(ScanEndpointListView))]
        static IDefinitionChunk rules = new EnumeratedSimpleDataGridRulesGenerator()
        {
            Rules = GenerateRules
        };

        private static IEnumerable<SimpleDataGridColumnRules> GenerateRules(object target)
        {
            // Any other target gets no columns, which keeps these rules off unrelated grids.
            if (!(target is ScanEndpointListView))
                return Enumerable.Empty<SimpleDataGridColumnRules>();

            return new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("ScanEndpointListView_ScanStatus")
                {
                    // The status sort compares Status.ToString(), so rows order by the enum
                    // member's name text rather than its numeric value.
                    Priority = 1000,
                    ComparisonKey = "ScanEndpointListView_ScanStatus",
                    Sort = RALROVO.ApplicationModel.View.Sorting.Sort.Create<string>(x => (((ScanEndpointView)x).Status.ToString(), true)),
                    Filter = new EnumEqualFilter<ScanStatus>(view => view is ScanEndpointView item ? (item.Status, true) : (default, false),
                    new EnumeratedFilterValue<ScanStatus>()),
                },
                new ResourceColumnDataGridRules("ScanEndpointListView_IpAddress")
                {
                    Priority = 900,
                    ComparisonKey = "ScanEndpointListView_IpAddress",
                    Sort = RALROVO.ApplicationModel.View.Sorting.Sort.Create<string>(x => (((ScanEndpointView)x).Address, true)),
                    Filter = ContainFilter.Create<string>(x => (((ScanEndpointView)x).Address, true))
                },
            };
        }

        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_ScanEndpointListViewMetadata = MetadataDefinition.Create(typeof(ScanEndpointListView),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.Sort, new SortBase[]
            {
                new Sort<string>(x => (((ScanEndpointView)x).Address, true))
                {
                    SortDirection = System.ComponentModel.ListSortDirection.Ascending,
                    SortOrder = 1
                }
            });
    }

    /// <summary>
    /// One scanned endpoint; ChangeProperty updates the field and notifies bindings, so filter and
    /// sort columns read the current values.
    /// </summary>
    internal sealed class ScanEndpointView : ViewModelBase
    {
        #region Status

        private ScanStatus m_Status;

        public ScanStatus Status
        {
            get => m_Status;
            set => ChangeProperty(ref m_Status, value);
        }

        #endregion

        #region Address

        private string m_Address;

        public string Address
        {
            get => m_Address;
            set => ChangeProperty(ref m_Address, value);
        }

        #endregion
    }
}
