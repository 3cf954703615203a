namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    /// <summary>
    /// IEC 60870-5-104 ASDU type identification (the low byte of a packed server variable address).
    /// </summary>
    public enum Iec104ASDUType : byte
    {
        M_ME_NA_1 = 9,
        M_ME_TA_1 = 10,
        M_ME_NB_1 = 11,
        M_ME_TB_1 = 12,
        M_ME_NC_1 = 13,
        M_ME_TC_1 = 14,
        M_ME_TD_1 = 34,
        M_ME_TE_1 = 35,
        M_ME_TF_1 = 36,
        C_SC_NA_1 = 45,
        C_DC_NA_1 = 46,
        C_RC_NA_1 = 47,
        C_SC_TA_1 = 58,
        C_DC_TA_1 = 59,
        C_RC_TA_1 = 60,
    }

    /// <summary>
    /// The interrogation group of a server variable, as the cause of transmission that answers it
    /// (station/group interrogation 20..36, counter interrogation 37..41, read request 5).
    /// </summary>
    public enum Iec104ASDUReason : byte
    {
        None = 0,
        ReadState = 5,
        All = 20,
        Group1, Group2, Group3, Group4, Group5, Group6, Group7, Group8,
        Group9, Group10, Group11, Group12, Group13, Group14, Group15, Group16,
        CounterGeneral = 37,
        CounterGroup1, CounterGroup2, CounterGroup3, CounterGroup4,
    }
}
