namespace RALROVO.AlvoTix.Engine.AlvoTixProxy {
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetExpiredVariablesCompletedEventHandler(object sender, GetExpiredVariablesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetChangedValuesCompletedEventHandler(object sender, GetChangedValuesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void GetRequestedVariablesCompletedEventHandler(object sender, GetRequestedVariablesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void ExchangeDataCompletedEventHandler(object sender, ExchangeDataCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void ExchangeDataCompressedCompletedEventHandler(object sender, ExchangeDataCompressedCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void ExchangeVariablesDescriptionsAndValuesCompressedCompletedEventHandler(object sender, ExchangeVariablesDescriptionsAndValuesCompressedCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetDataValuesCompletedEventHandler(object sender, SetDataValuesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetDataValuesCompressedCompletedEventHandler(object sender, SetDataValuesCompressedCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetDescriptionsCompletedEventHandler(object sender, SetDescriptionsCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetDescriptionsCompressedCompletedEventHandler(object sender, SetDescriptionsCompressedCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void SetDataValidityCompletedEventHandler(object sender, SetDataValidityCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void ExchangeParametersCompletedEventHandler(object sender, ExchangeParametersCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void CreateRuntimeMirrorCompletedEventHandler(object sender, CreateRuntimeMirrorCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3031")]
    public delegate void DeleteRuntimeMirrorCompletedEventHandler(object sender, DeleteRuntimeMirrorCompletedEventArgs e);
}
