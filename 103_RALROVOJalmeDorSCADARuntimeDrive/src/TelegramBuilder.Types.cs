using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    public enum APDU_Format {I=0, U=1, S=2,
        // Names the server (125) uses for the same formats.
        FormatI = I, FormatU = U, I_Format = I, U_Format = U, S_Format = S};
    /// <summary>
    /// The flags are tested one by one and mapped to the U-frame bits. The numeric values are not
    /// the wire bits.
    /// </summary>
    [Flags]
    public enum FormatU
    {
        EMPTY = 0x0001,
        TESTFR = 0x0002,
        STOPDT = 0x0004,
        STARTDT = 0x0008,
        con = 0x0010,
        act = 0x0020,
        // Names the server (125) uses.
        ACT = act, CON = con,
        // Names the client (123) uses: it ORs a function with act, checks a confirmation as function plus con.
        START_DT_Act = STARTDT | act, START_DT_Con = STARTDT, TEST_FR_Act = act, TEST_FR_Con = TESTFR, VALIDITY = con
    }
    /// <summary>
    /// These are quality bits in the high nibble of the quality descriptor, so they can be ORed
    /// together with single- and double-point state bits.
    /// </summary>
    [Flags]
    public enum  IEC104ValueQuality : byte
    {
        IV = 0x80,
        NT = 0x40,
        SB = 0x20,
        BL = 0x10
        
    }
    /// <summary>
    /// The numeric values are the type identifiers written as is into byte 6. UNKNOWN_TYPE does not
    /// fit in a byte.
    /// </summary>
    public enum ASDU_Types
    {
        //Monitor Direction
        C_IC_NA_1 = 100,
        M_SP_NA_1 = 1,
        M_DP_NA_1 = 3,
        M_ME_NC_1 = 13,
        M_SP_TB_1 = 30,
        //Control Direction
        C_DC_NA_1 = 46,
        C_TS_TA_1 = 107,
        C_SE_NC_1 = 50,
        C_BO_NA_1 = 51,

        //Unknown type
        UNKNOWN_TYPE = 256,
        // Names the server (125) uses.
        C_IC = C_IC_NA_1, C_DC_NA = C_DC_NA_1, Invalid = UNKNOWN_TYPE
    }

    /// <summary>
    /// The values are written into the cause byte as is, and only the low 6 bits are used for the
    /// cause.
    /// </summary>
    public enum ASDU_Transmission_Causes 
    {
        ACT = 6,
        DEACT = 8,
        ACT_ACK = 7,
        DEACT_ACK = 9,
        ACT_TERM = 10,
        //Error's
        WRONG_ASDU_ADDRESS = 47,
        UNKNOWN_TYPE = 44,
        SPONTANEOUS = 3,
        ACQUISITION_GROUP_0 = 20,
        // Names the server (125) uses.
        Activation = ACT, Activation_Con = ACT_ACK, Activation_Conf = ACT_TERM, Spontaneous = SPONTANEOUS, UnknownInformationObjAddr = WRONG_ASDU_ADDRESS,
        // Names the client (123) uses.
        ACTIVATION = ACT, ACTIVATION_CON = ACT_ACK, ACTIVATION_TERMINATION = ACT_TERM, DEACTIVATION = DEACT, DEACTIVATION_CON = DEACT_ACK, INTERROGATED_BY_STATION = ACQUISITION_GROUP_0,
    }
}
