/*
 * Declares the data contracts and completion types that a SOAP client for the history database
 * works with. Credentials carries a user name and password, and VariableStatistics is a
 * serializable contract with no members of its own. Each of the nine operations gets a handler
 * delegate and an AsyncCompletedEventArgs subclass. Only this assembly can build those argument
 * objects, because their constructors are internal. One is built for each finished call, carrying
 * the raw result array, any exception, the cancelled flag and the caller's user state. Both
 * contracts use the datacontract namespace of the server's shared assembly, which lets
 * XmlSerializer match their elements to the server's schema.
 */
namespace RALROVO.AlvoTix.Engine.TorsaRix {
    // Pieces of the history database SOAP proxy (HistoryDbAccessService) that did not come with it:
    // the credentials and statistics contracts and the completed-event types of its async calls.

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class Credentials {
        /// <summary>
        /// IsNullable=true means a null Name is written as an element marked xsi:nil rather than
        /// left out, so the element is always present in the message.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name { get; set; }
        /// <summary>
        /// Same nil handling as Name, so a request built without a password still carries an
        /// explicit empty Password element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Password { get; set; }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public partial class VariableStatistics {
    }

    /// <summary>
    /// Every operation below follows the same pair. A delegate takes the sender and its args, and
    /// the args type inherits Error, Cancelled and UserState from AsyncCompletedEventArgs.
    /// </summary>
    public delegate void SaveDataCompletedEventHandler(object sender, SaveDataCompletedEventArgs e);
    public class SaveDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// The base constructor keeps exception, cancelled and user state. This class keeps the
        /// array reference it was handed, as given, not a copy of it.
        /// </summary>
        internal SaveDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    public delegate void GetDataCompletedEventHandler(object sender, GetDataCompletedEventArgs e);
    public class GetDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    public delegate void GetParticularDataCompletedEventHandler(object sender, GetParticularDataCompletedEventArgs e);
    public class GetParticularDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetParticularDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    /// <summary>
    /// Same shape as the other operations. Whether the credential call failed shows in the
    /// inherited Error, and its outcome arrives in the stored results array.
    /// </summary>
    public delegate void CheckCredentialsCompletedEventHandler(object sender, CheckCredentialsCompletedEventArgs e);
    public class CheckCredentialsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal CheckCredentialsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    /// <summary>
    /// ServerAlive completion, built like the others. A caller checking Error before touching
    /// results can tell an unreachable server from a normal reply.
    /// </summary>
    public delegate void ServerAliveCompletedEventHandler(object sender, ServerAliveCompletedEventArgs e);
    public class ServerAliveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ServerAliveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    public delegate void GetAllVariablesCompletedEventHandler(object sender, GetAllVariablesCompletedEventArgs e);
    public class GetAllVariablesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetAllVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    public delegate void GetVariablesCompletedEventHandler(object sender, GetVariablesCompletedEventArgs e);
    public class GetVariablesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    public delegate void GetVariableStatsCompletedEventHandler(object sender, GetVariableStatsCompletedEventArgs e);
    public class GetVariableStatsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetVariableStatsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }

    /// <summary>
    /// The last pair, for the server version call, again stores the array as given beside the
    /// base's exception, cancellation and user state.
    /// </summary>
    public delegate void GetServerVersionCompletedEventHandler(object sender, GetServerVersionCompletedEventArgs e);
    public class GetServerVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GetServerVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
    }
}
