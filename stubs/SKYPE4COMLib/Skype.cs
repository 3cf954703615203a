// Plain stand-in for the Skype desktop client's COM automation (SKYPE4COM), which exists only
// with that client on Windows: the client never runs here, so 347's SkypeChannel sends nothing.
using System;

namespace SKYPE4COMLib
{
    public enum TConnectionStatus { conUnknown = -1, conOffline = 0, conConnecting = 1, conPausing = 2, conOnline = 3 }

    public class Client
    {
        public bool IsRunning => false;
    }

    public class ChatMessage
    {
        public int Id { get; set; }
    }

    public class Skype
    {
        public Client Client { get; } = new Client();

        public TConnectionStatus ConnectionStatus => TConnectionStatus.conOffline;

        public ChatMessage SendMessage(string userHandle, string text)
            => throw new InvalidOperationException("The Skype client is not running.");
    }
}
