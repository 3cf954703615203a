using System;
using System.ServiceModel;

namespace RALROVO.AlarmServer.Shared
{
    /// <summary>
    /// Interface that allows trasnfering messages 
    /// from a server to client 
    /// </summary>
    [Obsolete("Vyhodit - zatim vse bude jednosmerne (v budoucnu to mozna rozsirime)")]
    public interface IClient
    {
        [OperationContract]
        void AlarmsChanged();
    }
}
