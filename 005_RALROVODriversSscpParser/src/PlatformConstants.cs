namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public enum PlatformId : uint
    {
        /// <summary>
        /// 
        /// </summary>
        Windows         = 0x00010000, // RALROVO Windows* builds
        /// <summary>
        /// 
        /// </summary>
        Linux           = 0x00020000, // RALROVO Linux builds
        /// <summary>
        /// 
        /// </summary>
        uPLC            = 0x00030000, // RALROVO VxWorks builds
        /// <summary>
        /// 
        /// </summary>
        PikeOS          = 0x00040000, // RALROVO PikeOS builds
        /// <summary>
        /// 
        /// </summary>
        Unknown         = 0xffffffff
    }

    /// <summary>
    /// 
    /// </summary>
    public enum DeviceId
    {
        /// <summary>
        /// 
        /// </summary>
        Generic         = 0, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_100        = 1,
        /// <summary>
        /// 
        /// </summary>
        uPLC_HT         = 2, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_M007       = 3, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_150        = 4, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_iMIO100    = 5, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark120    = 6, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark125    = 7, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark150_485s = 8, 
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark150    = 9,
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark150_485 = 10,
        /// <summary>
        /// 
        /// </summary>
        uPLC_Mark100    = 11,
        /// <summary>
        /// 
        /// </summary>
        Linux_iPLC5xx   = 12,
        /// <summary>
        /// 
        /// </summary>
        Linux_Mxio      = 13,
        /// <summary>
        /// 
        /// </summary>
        Linux_iPLC_P100 = 14,
        /// <summary>
        /// 
        /// </summary>
        Linux_iPLC220   = 15,
        /// <summary>
        /// 
        /// </summary>
        Linux_iPLC320   = 16,
        /// <summary>
        /// 
        /// </summary>
        Linux_iPLC520   = 17,
        /// <summary>
        /// 
        /// </summary>
        Linux_RaspberryPi = 18,
        /// <summary>
        /// 
        /// </summary>
        Linux_ralrovo001       = 19,
        /// <summary>
        /// 
        /// </summary>
        Linux_Mark325      = 20,
    }
    }
