namespace RALROVO.AlvoTix.Engine.AlarmServer
{
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3031")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.Core.Access.Server")]
    public enum PasswordEncoding {
        
        ClearText,
        
        SHA1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3031")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data")]
    [System.FlagsAttribute()]
    public enum AlarmCommand {
        
        NoCommand = 1,
        
        Acknowledge = 2,
        
        Reset = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3031")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data")]
    [System.FlagsAttribute()]
    public enum RecordFlags {
        
        Unknown = 1,
        
        Updated = 2,
        
        AlarmServerRestarted = 4,
        
        ClientReconnected = 8,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3031")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/RALROVO.AlarmServer.Shared.Data")]
    public enum RecordKind {
        
        StateChange,
        
        Command,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetChangedMetadataCompletedEventHandler(object sender, GetChangedMetadataCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetChangedStatesCompletedEventHandler(object sender, GetChangedStatesCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetHistoryOfAlarmPointCompletedEventHandler(object sender, GetHistoryOfAlarmPointCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetHistoryOnPathCompletedEventHandler(object sender, GetHistoryOnPathCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetMetadataOfPersistentDataCompletedEventHandler(object sender, GetMetadataOfPersistentDataCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetServerInfoAndReportActivityCompletedEventHandler(object sender, GetServerInfoAndReportActivityCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetServerInfoCompletedEventHandler(object sender, GetServerInfoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetServerVersionCompletedEventHandler(object sender, GetServerVersionCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void RemoveMetadataCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
