namespace ActualizadorGis.MIROVANWebServiceConfigCli {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceConfigCliSoap", Namespace="WebServiceConfiguracoes")]
    public class WebServiceConfigCli : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private AuthHeader authHeaderValueField;
        
        private System.Threading.SendOrPostCallback SaveConfiguracaoOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetComentariosOperationCompleted;
        
        private System.Threading.SendOrPostCallback SavePCFileOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public WebServiceConfigCli() {
            this.Url = "https://transfer.example/Transfer3G/Servico/WebServiceConfigCli.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public AuthHeader AuthHeaderValue {
            get {
                return this.authHeaderValueField;
            }
            set {
                this.authHeaderValueField = value;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event SaveConfiguracaoCompletedEventHandler SaveConfiguracaoCompleted;
        
        /// <remarks/>
        public event GetComentariosCompletedEventHandler GetComentariosCompleted;
        
        /// <remarks/>
        public event SavePCFileCompletedEventHandler SavePCFileCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("WebServiceConfiguracoes/SaveConfiguracao", RequestNamespace="WebServiceConfiguracoes", ResponseNamespace="WebServiceConfiguracoes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SaveConfiguracao(WebParam config) {
            object[] results = this.Invoke("SaveConfiguracao", new object[] {
                        config});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SaveConfiguracaoAsync(WebParam config) {
            this.SaveConfiguracaoAsync(config, null);
        }
        
        /// <remarks/>
        public void SaveConfiguracaoAsync(WebParam config, object userState) {
            if ((this.SaveConfiguracaoOperationCompleted == null)) {
                this.SaveConfiguracaoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSaveConfiguracaoOperationCompleted);
            }
            this.InvokeAsync("SaveConfiguracao", new object[] {
                        config}, this.SaveConfiguracaoOperationCompleted, userState);
        }
        
        private void OnSaveConfiguracaoOperationCompleted(object arg) {
            if ((this.SaveConfiguracaoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SaveConfiguracaoCompleted(this, new SaveConfiguracaoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("WebServiceConfiguracoes/GetComentarios", RequestNamespace="WebServiceConfiguracoes", ResponseNamespace="WebServiceConfiguracoes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        public string GetComentarios(WebParam config) {
            object[] results = this.Invoke("GetComentarios", new object[] {
                        config});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetComentariosAsync(WebParam config) {
            this.GetComentariosAsync(config, null);
        }
        
        /// <remarks/>
        public void GetComentariosAsync(WebParam config, object userState) {
            if ((this.GetComentariosOperationCompleted == null)) {
                this.GetComentariosOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetComentariosOperationCompleted);
            }
            this.InvokeAsync("GetComentarios", new object[] {
                        config}, this.GetComentariosOperationCompleted, userState);
        }
        
        private void OnGetComentariosOperationCompleted(object arg) {
            if ((this.GetComentariosCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetComentariosCompleted(this, new GetComentariosCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapHeaderAttribute("AuthHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("WebServiceConfiguracoes/SavePCFile", RequestNamespace="WebServiceConfiguracoes", ResponseNamespace="WebServiceConfiguracoes", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SavePCFile(PCWebParam param) {
            object[] results = this.Invoke("SavePCFile", new object[] {
                        param});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void SavePCFileAsync(PCWebParam param) {
            this.SavePCFileAsync(param, null);
        }
        
        /// <remarks/>
        public void SavePCFileAsync(PCWebParam param, object userState) {
            if ((this.SavePCFileOperationCompleted == null)) {
                this.SavePCFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSavePCFileOperationCompleted);
            }
            this.InvokeAsync("SavePCFile", new object[] {
                        param}, this.SavePCFileOperationCompleted, userState);
        }
        
        private void OnSavePCFileOperationCompleted(object arg) {
            if ((this.SavePCFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SavePCFileCompleted(this, new SavePCFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.8784")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="WebServiceConfiguracoes")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="WebServiceConfiguracoes", IsNullable=false)]
    public class AuthHeader : System.Web.Services.Protocols.SoapHeader {
        
        private string sABCField;
        
        private string sXPTOField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <remarks/>
        public string SABC {
            get {
                return this.sABCField;
            }
            set {
                this.sABCField = value;
            }
        }
        
        /// <remarks/>
        public string SXPTO {
            get {
                return this.sXPTOField;
            }
            set {
                this.sXPTOField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.8784")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="WebServiceConfiguracoes")]
    public class PCWebParam {
        
        private string servidorEntradaField;
        
        private string baseDadosEntradaField;
        
        private string fileField;
        
        /// <remarks/>
        public string ServidorEntrada {
            get {
                return this.servidorEntradaField;
            }
            set {
                this.servidorEntradaField = value;
            }
        }
        
        /// <remarks/>
        public string BaseDadosEntrada {
            get {
                return this.baseDadosEntradaField;
            }
            set {
                this.baseDadosEntradaField = value;
            }
        }
        
        /// <remarks/>
        public string File {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.8784")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="WebServiceConfiguracoes")]
    public class QueryXML {
        
        private string sNomeQueryField;
        
        private string sXMLField;
        
        /// <remarks/>
        public string SNomeQuery {
            get {
                return this.sNomeQueryField;
            }
            set {
                this.sNomeQueryField = value;
            }
        }
        
        /// <remarks/>
        public string SXML {
            get {
                return this.sXMLField;
            }
            set {
                this.sXMLField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.8784")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="WebServiceConfiguracoes")]
    public class WebParam {
        
        private string sServidorField;
        
        private string sBaseDadosField;
        
        private QueryXML[] listaQuerysField;
        
        private string sXMLComentariosField;
        
        /// <remarks/>
        public string SServidor {
            get {
                return this.sServidorField;
            }
            set {
                this.sServidorField = value;
            }
        }
        
        /// <remarks/>
        public string SBaseDados {
            get {
                return this.sBaseDadosField;
            }
            set {
                this.sBaseDadosField = value;
            }
        }
        
        /// <remarks/>
        public QueryXML[] ListaQuerys {
            get {
                return this.listaQuerysField;
            }
            set {
                this.listaQuerysField = value;
            }
        }
        
        /// <remarks/>
        public string SXMLComentarios {
            get {
                return this.sXMLComentariosField;
            }
            set {
                this.sXMLComentariosField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SaveConfiguracaoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SaveConfiguracaoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetComentariosCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetComentariosCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.8784")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SavePCFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SavePCFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
}
