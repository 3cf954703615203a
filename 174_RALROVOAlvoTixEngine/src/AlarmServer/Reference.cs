namespace RALROVO.AlvoTix.Engine.AlarmServer {
    using System.Web.Services;
    using System.ComponentModel;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SaveHistoryCompletedEventHandler(object sender, SaveHistoryCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetAlarmChangeCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetAlarmChangeAsCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetAlarmChangesCompletedEventHandler(object sender, SetAlarmChangesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetMetadataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3031")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data")]
    [System.FlagsAttribute()]
    public enum State
    {
        
        /// <remarks/>
        Unknown = 1,
        
        /// <remarks/>
        Ok = 2,
        
        /// <remarks/>
        Active = 4,
        
        /// <remarks/>
        Acknowledged = 8,
        
        /// <remarks/>
        Memory = 16,
    }
}
