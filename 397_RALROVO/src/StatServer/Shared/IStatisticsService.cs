namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Alows sending message via statistics message.
    /// </summary>
    public interface IStatisticsService
    {
        /// <summary>
        /// Gives a single consistent view of the client and identity; Enabled in the result mirrors
        /// the Enabled property.
        /// </summary>
        StatisticsClientInfo GetCurrentClientInfo();

        /// <summary>
        /// Flag, if statistics are enabled.
        /// Allows bypassing heavy code if no statistics message is to be sent,
        /// so that the caller can shorteм the
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// StatServer client.
        /// Allows sending any type of statistics messages.
        /// </summary>
        [System.Obsolete("Nahradit primym volanim na IStatisticsService.SendMessage()")]
        IStatServerClient StatServerClient { get; }

        /// <summary>
        /// Returns instance of new or cached message based whether underlaying object pooling is enabled.
        /// </summary>
        /// <param name="tryToUsePool">Determines, whether object pooling should have been used.</param>
        /// <returns>New/Cached message instance.</returns>
        Message CreateNewMessage(bool tryToUsePool);

        /// <summary>
        /// Gets instence of new or cached MessageData.
        /// </summary>
        /// <param name="tryToUsePool">Determines, whether object pooling should have been used.</param>
        /// <param name="id">Id (Key) to be used.</param>
        /// <param name="value1">Value type 1.</param>
        /// <param name="value2">Value type 2.</param>
        /// <param name="operation">Type of operation.</param>
        /// <param name="unit">Unit of value.</param>
        /// <returns>New/cached instance of message data.</returns>
        MessageData CreateNewMessageData(bool tryToUsePool, string id, object value1, double value2, MessageOperation operation, string unit);

        /// <summary>
        /// When the flag is true, the message and its data are returned to the pool after sending
        /// and must not be used again.
        /// </summary>
        void SendMessage(Message msg, bool returnEverythingToPool);
        void SendServiceValue(string key, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL);

        /// <summary>
        ///     Sends given values directly as a statistics message. The message will not contain IN/OUT size and duration.
        /// </summary>
        /// <param name="values"></param>
        void SendServiceValues(params StatisticsValue[] values);
    }
}
