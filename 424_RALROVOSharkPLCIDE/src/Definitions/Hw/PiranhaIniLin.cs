namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum PiranhaIniLin
    {
        /// <summary>
        /// The values are explicit because they are stored in the device settings.
        /// </summary>
        DoNothing = 0,
        Shift = 1,
        SendMessage = 2,
        SendMessageAndShift = 3
    }
}
