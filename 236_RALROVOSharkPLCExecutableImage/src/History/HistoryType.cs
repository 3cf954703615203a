namespace RALROVO.SharkPLC.ExecutableImage.History
{
    /// <summary>
    /// This is a byte-sized setting, with synchronous as the zero default.
    /// </summary>
    public enum HistoryType : byte
    {
        Synchronous = 0x00,
        Asynchronous = 0x01
    }
}
