using RALROVO.SharkPLC.ImageParser;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Represents image generation exception for real-time HW channel setup item.
    /// </summary>
    public class RealTimeChannelSetupImageException : ApplicationException
    {
        ///<exclude />
        private string m_Message;

        ///<exclude />
        private ApplicationModel.Infrastructure.Document.Item[] m_Items = new ApplicationModel.Infrastructure.Document.Item[0];

        /// <summary>
        /// Items affected by exception.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item[] Items { get { return m_Items; } }

        /// <summary>
        /// Initializes new instance of <see cref="RealTimeChannelSetupImageException"/>.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public RealTimeChannelSetupImageException(string message) : this(message, (ApplicationModel.Infrastructure.Document.Item[])null) { }

        /// <summary>
        /// Initializes new instance of <see cref="RealTimeChannelSetupImageException"/>.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="item">Exception-causing item.</param>
        public RealTimeChannelSetupImageException(string message, ApplicationModel.Infrastructure.Document.Item item) : this(message, new ApplicationModel.Infrastructure.Document.Item[] { item }) { }

        /// <summary>
        /// Both shorter constructors end here; the single-item overload always passes a one-element
        /// array, even when that item is null.
        /// </summary>
        public RealTimeChannelSetupImageException(string message, ApplicationModel.Infrastructure.Document.Item[] items) : base(message)
        {
            this.m_Message = message;
            // Assigning here replaces the empty-array default, so the message-only constructor
            // leaves Items null, and callers must handle null as well as empty.
            this.m_Items = items;
        }

        /// <inherit />
        public override string ToString()
        {
            // Returns only the message, without the type name, inner exception or stack trace that
            // ApplicationException.ToString would add.
            return this.m_Message;
        }
    }
}
