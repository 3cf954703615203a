namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Bawit.eu.bawit.www {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetObjectsCompletedEventHandler(object sender, PPUGetObjectsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetDataPointsCompletedEventHandler(object sender, PPUGetDataPointsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetValuesLastCompletedEventHandler(object sender, PPUGetValuesLastCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetValuesCompletedEventHandler(object sender, PPUGetValuesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetCommandsCompletedEventHandler(object sender, PPUGetCommandsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUSendCommandCompletedEventHandler(object sender, PPUSendCommandCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.7905")]
    public delegate void PPUGetReportsCompletedEventHandler(object sender, PPUGetReportsCompletedEventArgs e);
}
