namespace RALROVO.SharkPLC.ExecutableImage.History
{
    /// <summary>
    /// This is a byte-sized setting, with synchronous as the zero default.
    /// </summary>
    public enum HistoryType : byte
    {
        Synchronous = 0x00,
        Asynchronous = 0x01,
        // The IDE's third kind (330's history log grid shows the save period for it); the
        // image has no history class for it, so 330's deploy builds none
        StreamToFile = 0x02
    }
}
