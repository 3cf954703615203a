namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    /// <summary>
    /// enum of all specific SSCP element types - all types supported by PLC supported by protocol SSCP
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// Members are numbered implicitly from BOOL at 0, so inserting or reordering one shifts
        /// every later value.
        /// </summary>
        BOOL, // 0
        #region DINT32
        SINT,
        INT,
        DINT,
        LINT,
        USINT,
        UINT,
        UDINT,
        ULINT,
        BYTE,
        WORD,
        DWORD,
        LWORD,
        #endregion

        #region float
        REAL,
        LREAL,
        #endregion

        #region time
        TIME,
        DATE,
        TOD,
        DT,    // Date_And_Time
        LTIME,
        LDATE,
        LTOD,
        LDT,   // Long_Date_And_Time
        STRING,
        /// <summary>
        /// Obsolete members stay in place because removing them would renumber the members after
        /// them.
        /// </summary>
        [System.Obsolete("ponechano kvuli kompatabilite - TPG bez vyjimek, pouze typ INT")] BASIC_INT_TPG,
        TPG,
        CALENDAR,
        [System.Obsolete("ponechano kvuli kompatabilite - TPG REAL bez vyjimek")] BASIC_REAL_TPG,
        [System.Obsolete("ponechano kvuli kompatabilite - TPG BOOL bez vyjimek")] BASIC_BOOL_TPG,
        //alarm point
        ALARM_POINT = 999
        #endregion
    }
}
