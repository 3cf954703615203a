namespace NCrontab {
    /// <summary>
    /// One parsed cron field that answers which values it allows.
    /// </summary>
    public interface ICrontabField
    {
        /// <summary>
        /// Gets the minimal value that is allowed for the field.
        /// </summary>
        
        int GetFirst();
        
        /// <summary>
        /// Gets the next value starting at (and including) <paramref name="start"/>.
        /// </summary>
        
        int Next(int start);
        
        /// <summary>
        /// True when the given value is allowed by this field.
        /// </summary>
        bool Contains(int value);
    }

    /// <summary>
    /// A delegate passed to ScanWith which is provided the bounds
    /// and interval of each segment encountered while scanning.
    /// </summary>
    public delegate void CrontabFieldAccumulator(int start, int end, int interval);
}
