/*
 * Types the history service proxy needs for its XML messages and its asynchronous calls. Three
 * classes reuse the engine's TorsaRix data types unchanged and only place them in the service's
 * XML namespace. Seven delegates and argument classes, one per service operation, carry a finished
 * call's results, error, cancellation and user state to the handler.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix.HistoryReference {
    using System;
    using System.Xml.Serialization;

    // The data contracts and completion events of the history service proxy (Reference.cs), which
    // came without them. The data contracts are the Db server's, as 174's proxy declares them.

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public class KeyValuePair : RALROVO.AlvoTix.Engine.TorsaRix.KeyValuePair { }

    /// <summary>
    /// XmlType sets the namespace XmlSerializer uses for the type. The records therefore match the
    /// service's elements, while all their members come from the base class.
    /// </summary>
    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public class ValueRecord : RALROVO.AlvoTix.Engine.TorsaRix.ValueRecord { }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Db.Server.Shared")]
    public class VariableDescription : RALROVO.AlvoTix.Engine.TorsaRix.VariableDescription { }

    /// <summary>
    /// Each operation has its own handler type, so a handler receives the argument class of that
    /// operation.
    /// </summary>
    public delegate void SaveDataCompletedEventHandler(object sender, SaveDataCompletedEventArgs e);
    public delegate void GetVariablesArrayDataCompletedEventHandler(object sender, GetVariablesArrayDataCompletedEventArgs e);
    public delegate void CheckCredentialsCompletedEventHandler(object sender, CheckCredentialsCompletedEventArgs e);
    public delegate void ServerAliveCompletedEventHandler(object sender, ServerAliveCompletedEventArgs e);
    public delegate void GetAllVariablesCompletedEventHandler(object sender, GetAllVariablesCompletedEventArgs e);
    public delegate void ClearDatabaseCompletedEventHandler(object sender, ClearDatabaseCompletedEventArgs e);
    public delegate void ResetServerCompletedEventHandler(object sender, ResetServerCompletedEventArgs e);

    /// <summary>A completed asynchronous call with the results the service returned.</summary>
    public class HistoryCallCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The returned values as an object array, whose entries handlers cast as needed. Error and
        /// Cancelled, kept by the base class, tell whether the call finished normally.
        /// </summary>
        public readonly object[] Results;
        /// <summary>
        /// Internal, so only code in this assembly creates these arguments.
        /// </summary>
        internal HistoryCallCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            Results = results;
        }
    }
    /// <summary>
    /// The subclasses add nothing but their type; all their data lives in
    /// HistoryCallCompletedEventArgs.
    /// </summary>
    public class SaveDataCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal SaveDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class GetVariablesArrayDataCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal GetVariablesArrayDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class CheckCredentialsCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal CheckCredentialsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class ServerAliveCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal ServerAliveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class GetAllVariablesCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal GetAllVariablesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class ClearDatabaseCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal ClearDatabaseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    public class ResetServerCompletedEventArgs : HistoryCallCompletedEventArgs {
        internal ResetServerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
