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
        // The other type identifications 332's IEC 104 server editor, import and export name, with their
        // protocol codes (IEC 60870-5-101/104); 0 is no type (Undefined/Unspecified: not set)
        Undefined = 0,
        Unspecified = Undefined,
        M_SP_NA_1 = 1,
        M_SP_TA_1 = 2,
        M_DP_NA_1 = 3,
        M_DP_TA_1 = 4,
        M_ST_NA_1 = 5,
        M_ST_TA_1 = 6,
        M_BO_NA_1 = 7,
        M_BO_TA_1 = 8,
        M_IT_NA_1 = 15,
        M_IT_TA_1 = 16,
        M_EP_TA_1 = 17,
        M_EP_TB_1 = 18,
        M_EP_TC_1 = 19,
        M_PS_NA_1 = 20,
        M_ME_ND_1 = 21,
        M_SP_TB_1 = 30,
        M_DP_TB_1 = 31,
        M_ST_TB_1 = 32,
        M_BO_TB_1 = 33,
        M_IT_TB_1 = 37,
        M_EP_TD_1 = 38,
        M_EP_TE_1 = 39,
        M_EP_TF_1 = 40,
        C_SE_NA_1 = 48,
        C_SE_NB_1 = 49,
        C_SE_NC_1 = 50,
        C_BO_NA_1 = 51,
        C_SE_TA_1 = 61,
        C_SE_TB_1 = 62,
        C_SE_TC_1 = 63,
        C_BO_TA_1 = 64,
        C_IC_NA_1 = 100,
        C_CI_NA_1 = 101,
        C_RD_NA_1 = 102,
        C_CS_NA_1 = 103,
        P_ME_NA_1 = 110,
        P_ME_NB_1 = 111,
        P_ME_NC_1 = 112,
        P_AC_NA_1 = 113,
        // the names 332's type tables (Iec104Helpers) use: the same codes without the "_1"; a "_CP56" or "TD" name is
        // the type's CP56Time2a form (the TB codes, for measured values TD..TF)
        M_SP_NA = M_SP_NA_1, M_SP_TA = M_SP_TA_1, M_SP_TB = M_SP_TB_1, M_SP_TA_CP56 = M_SP_TB_1,
        M_DP_NA = M_DP_NA_1, M_DP_TA = M_DP_TA_1, M_DP_TB = M_DP_TB_1, M_DP_TA_CP56 = M_DP_TB_1,
        M_ST_NA = M_ST_NA_1, M_ST_TA = M_ST_TA_1, M_ST_TB = M_ST_TB_1,
        M_BO_NA = M_BO_NA_1, M_BO_TA = M_BO_TA_1, M_BO_TB = M_BO_TB_1, M_BO_TD = M_BO_TB_1,
        M_IT_NA = M_IT_NA_1, M_IT_TA = M_IT_TA_1, M_IT_TB = M_IT_TB_1, M_IT_TD = M_IT_TB_1, M_IT_TA_CP56 = M_IT_TB_1,
        M_ME_NA = M_ME_NA_1, M_ME_NB = M_ME_NB_1, M_ME_NC = M_ME_NC_1, M_ME_ND = M_ME_ND_1,
        M_ME_TA = M_ME_TA_1, M_ME_TB = M_ME_TB_1, M_ME_TC = M_ME_TC_1, M_ME_TD = M_ME_TD_1, M_ME_TE = M_ME_TE_1, M_ME_TF = M_ME_TF_1,
        M_ME_TA_CP56 = M_ME_TD_1, M_ME_TD_CP56 = M_ME_TD_1, M_ME_TE_CP56 = M_ME_TE_1, M_ME_TF_CP56 = M_ME_TF_1,
        M_EP_TA = M_EP_TA_1, M_EP_TB = M_EP_TB_1, M_EP_TC = M_EP_TC_1, M_EP_TD = M_EP_TD_1, M_EP_TE = M_EP_TE_1, M_EP_TF = M_EP_TF_1,
        M_PS_NA = M_PS_NA_1,
        C_SC_NA = C_SC_NA_1, C_DC_NA = C_DC_NA_1, C_RC_NA = C_RC_NA_1, C_SE_NA = C_SE_NA_1, C_SE_NB = C_SE_NB_1, C_SE_NC = C_SE_NC_1, C_BO_NA = C_BO_NA_1,
        C_SC_TA = C_SC_TA_1, C_DC_TA = C_DC_TA_1, C_RC_TA = C_RC_TA_1, C_SE_TA = C_SE_TA_1, C_SE_TB = C_SE_TB_1, C_SE_TC = C_SE_TC_1, C_BO_TA = C_BO_TA_1,
        C_IC_NA = C_IC_NA_1, C_CI_NA = C_CI_NA_1, C_RD_NA = C_RD_NA_1, C_CS_NA = C_CS_NA_1,
        P_ME_NA = P_ME_NA_1, P_ME_NB = P_ME_NB_1, P_ME_NC = P_ME_NC_1, P_AC_NA = P_AC_NA_1,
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
