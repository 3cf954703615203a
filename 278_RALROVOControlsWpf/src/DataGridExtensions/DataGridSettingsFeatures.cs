/*
 * Bit flags that choose which data grid column settings are handled. Members combine with bitwise
 * OR.
 */
using System;

namespace RALROVO.Controls.Wpf.DataGridExtensions
{
    [Flags]
    public enum DataGridSettingsFeatures
    {
        None                = 0,

        ColumnSort          = 1 << 0,
        ColumnFilter        = 1 << 1,
        ColumnVisibility    = 1 << 2,
        ColumnOrder         = 1 << 3,
        ColumnWidth         = 1 << 4,

        /// <summary>
        /// Default leaves out sort and filter; All sets every one of the five bits, value 31.
        /// </summary>
        Default             = ColumnVisibility | ColumnOrder | ColumnWidth,
        All                 = ColumnSort | ColumnFilter | ColumnVisibility | ColumnOrder | ColumnWidth,

        // other names the IDE modules (419, 312…) use for the same features
        NoFeatures          = None,
        /// <summary>
        /// These aliases share values with the primary names, so ToString on such a value may
        /// return either name.
        /// </summary>
        ColumnsSort         = ColumnSort,
        ColumnsFilter       = ColumnFilter,
        ColumnsVisibility   = ColumnVisibility,
        ColumnsPosition     = ColumnOrder,
        ColumnsWidth        = ColumnWidth,
        ModifyColumnVisibility = ColumnVisibility,
        ModifyColumnOrder   = ColumnOrder,
        ModifyColumnWidth   = ColumnWidth
    }
}
