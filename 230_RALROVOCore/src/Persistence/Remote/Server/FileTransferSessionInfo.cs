/*
 * Keeps a copy of a session's properties without holding on to the session itself.
 */
namespace RALROVO.Core.Persistence.Remote.Server
{   
    public class FileTransferSessionInfo
    {        
        FileTransferProperties m_Properties;

        public FileTransferProperties Properties
        {
          get { return m_Properties; }
        }

        public FileTransferSessionInfo (FileTransferSession session)
        {
            m_Properties = session.Properties;            
        }
    }
}
