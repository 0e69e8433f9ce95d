namespace ActualizadorGis.MIROVANWebServiceConfigCli {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    public delegate void SavePCFileCompletedEventHandler(object sender, SavePCFileCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    public delegate void GetComentariosCompletedEventHandler(object sender, GetComentariosCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    public delegate void SaveConfiguracaoCompletedEventHandler(object sender, SaveConfiguracaoCompletedEventArgs e);
}
