namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// The underlying values are fixed integer codes, so reordering members changes their meaning.
    /// </summary>
    public enum Units {
        req   = 0,   // number of requests
        ms    = 1,   // value of milisecond
        kB    = 2,	// value of KB amount
        unique= 3	// either zero or grater than zero code errors
    };
}
