namespace CYVEVIK.WSGeneraCFDI {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RCfdiServer33Soap", Namespace="http://servidor.timbrado33.example/")]
    public partial class WRCfdiServer33 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback generarCFDIOperationCompleted;
        
        private System.Threading.SendOrPostCallback cancelarUUIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback PDFAutofacturaOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public WRCfdiServer33() {
            this.Url = global::CYVEVIK.Properties.Settings.Default.CYVEVIK_WSGeneraCFDI_WRCfdiServer33;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event generarCFDICompletedEventHandler generarCFDICompleted;
        
        /// <remarks/>
        public event cancelarUUIDCompletedEventHandler cancelarUUIDCompleted;
        
        /// <remarks/>
        public event PDFAutofacturaCompletedEventHandler PDFAutofacturaCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servidor.timbrado33.example/generarCFDI", RequestNamespace="http://servidor.timbrado33.example/", ResponseNamespace="http://servidor.timbrado33.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StructCFDIResultado generarCFDI(string sXmlCFDI, string sXmlConfiguracion) {
            object[] results = this.Invoke("generarCFDI", new object[] {
                        sXmlCFDI,
                        sXmlConfiguracion});
            return ((StructCFDIResultado)(results[0]));
        }
        
        /// <remarks/>
        public void generarCFDIAsync(string sXmlCFDI, string sXmlConfiguracion) {
            this.generarCFDIAsync(sXmlCFDI, sXmlConfiguracion, null);
        }
        
        /// <remarks/>
        public void generarCFDIAsync(string sXmlCFDI, string sXmlConfiguracion, object userState) {
            if ((this.generarCFDIOperationCompleted == null)) {
                this.generarCFDIOperationCompleted = new System.Threading.SendOrPostCallback(this.OngenerarCFDIOperationCompleted);
            }
            this.InvokeAsync("generarCFDI", new object[] {
                        sXmlCFDI,
                        sXmlConfiguracion}, this.generarCFDIOperationCompleted, userState);
        }
        
        private void OngenerarCFDIOperationCompleted(object arg) {
            if ((this.generarCFDICompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.generarCFDICompleted(this, new generarCFDICompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servidor.timbrado33.example/cancelarUUID", RequestNamespace="http://servidor.timbrado33.example/", ResponseNamespace="http://servidor.timbrado33.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StructCancel cancelarUUID(string UUID, string RfcEmisor, string PasswordPAC, string UsuarioPAC, string CerCSD, string KeyCSD) {
            object[] results = this.Invoke("cancelarUUID", new object[] {
                        UUID,
                        RfcEmisor,
                        PasswordPAC,
                        UsuarioPAC,
                        CerCSD,
                        KeyCSD});
            return ((StructCancel)(results[0]));
        }
        
        /// <remarks/>
        public void cancelarUUIDAsync(string UUID, string RfcEmisor, string PasswordPAC, string UsuarioPAC, string CerCSD, string KeyCSD) {
            this.cancelarUUIDAsync(UUID, RfcEmisor, PasswordPAC, UsuarioPAC, CerCSD, KeyCSD, null);
        }
        
        /// <remarks/>
        public void cancelarUUIDAsync(string UUID, string RfcEmisor, string PasswordPAC, string UsuarioPAC, string CerCSD, string KeyCSD, object userState) {
            if ((this.cancelarUUIDOperationCompleted == null)) {
                this.cancelarUUIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OncancelarUUIDOperationCompleted);
            }
            this.InvokeAsync("cancelarUUID", new object[] {
                        UUID,
                        RfcEmisor,
                        PasswordPAC,
                        UsuarioPAC,
                        CerCSD,
                        KeyCSD}, this.cancelarUUIDOperationCompleted, userState);
        }
        
        private void OncancelarUUIDOperationCompleted(object arg) {
            if ((this.cancelarUUIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.cancelarUUIDCompleted(this, new cancelarUUIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://servidor.timbrado33.example/PDFAutofactura", RequestNamespace="http://servidor.timbrado33.example/", ResponseNamespace="http://servidor.timbrado33.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StructCFDIPDF PDFAutofactura(string sXmlCFDI, string sXmlConfiguracion) {
            object[] results = this.Invoke("PDFAutofactura", new object[] {
                        sXmlCFDI,
                        sXmlConfiguracion});
            return ((StructCFDIPDF)(results[0]));
        }
        
        /// <remarks/>
        public void PDFAutofacturaAsync(string sXmlCFDI, string sXmlConfiguracion) {
            this.PDFAutofacturaAsync(sXmlCFDI, sXmlConfiguracion, null);
        }
        
        /// <remarks/>
        public void PDFAutofacturaAsync(string sXmlCFDI, string sXmlConfiguracion, object userState) {
            if ((this.PDFAutofacturaOperationCompleted == null)) {
                this.PDFAutofacturaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPDFAutofacturaOperationCompleted);
            }
            this.InvokeAsync("PDFAutofactura", new object[] {
                        sXmlCFDI,
                        sXmlConfiguracion}, this.PDFAutofacturaOperationCompleted, userState);
        }
        
        private void OnPDFAutofacturaOperationCompleted(object arg) {
            if ((this.PDFAutofacturaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PDFAutofacturaCompleted(this, new PDFAutofacturaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://servidor.timbrado33.example/")]
    public partial class StructCFDIResultado {
        
        private int codigoErrorField;
        
        private string cfdiField;
        
        private string cadenaOriginalField;
        
        private string cadenaTimbreField;
        
        private string selloSATField;
        
        private string noCertEmisorField;
        
        private string noCertSATField;
        
        private string selloEmisorField;
        
        private string uuidField;
        
        private string fechaTimbradoField;
        
        private string mensajeErrorField;
        
        /// <remarks/>
        public int codigoError {
            get {
                return this.codigoErrorField;
            }
            set {
                this.codigoErrorField = value;
            }
        }
        
        /// <remarks/>
        public string cfdi {
            get {
                return this.cfdiField;
            }
            set {
                this.cfdiField = value;
            }
        }
        
        /// <remarks/>
        public string cadenaOriginal {
            get {
                return this.cadenaOriginalField;
            }
            set {
                this.cadenaOriginalField = value;
            }
        }
        
        /// <remarks/>
        public string cadenaTimbre {
            get {
                return this.cadenaTimbreField;
            }
            set {
                this.cadenaTimbreField = value;
            }
        }
        
        /// <remarks/>
        public string selloSAT {
            get {
                return this.selloSATField;
            }
            set {
                this.selloSATField = value;
            }
        }
        
        /// <remarks/>
        public string noCertEmisor {
            get {
                return this.noCertEmisorField;
            }
            set {
                this.noCertEmisorField = value;
            }
        }
        
        /// <remarks/>
        public string noCertSAT {
            get {
                return this.noCertSATField;
            }
            set {
                this.noCertSATField = value;
            }
        }
        
        /// <remarks/>
        public string selloEmisor {
            get {
                return this.selloEmisorField;
            }
            set {
                this.selloEmisorField = value;
            }
        }
        
        /// <remarks/>
        public string uuid {
            get {
                return this.uuidField;
            }
            set {
                this.uuidField = value;
            }
        }
        
        /// <remarks/>
        public string fechaTimbrado {
            get {
                return this.fechaTimbradoField;
            }
            set {
                this.fechaTimbradoField = value;
            }
        }
        
        /// <remarks/>
        public string mensajeError {
            get {
                return this.mensajeErrorField;
            }
            set {
                this.mensajeErrorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://servidor.timbrado33.example/")]
    public partial class StructCancel {
        
        private string foliosField;
        
        private string acuseField;
        
        private int codigoErrorField;
        
        private string mensajeErrorField;
        
        /// <remarks/>
        public string folios {
            get {
                return this.foliosField;
            }
            set {
                this.foliosField = value;
            }
        }
        
        /// <remarks/>
        public string acuse {
            get {
                return this.acuseField;
            }
            set {
                this.acuseField = value;
            }
        }
        
        /// <remarks/>
        public int codigoError {
            get {
                return this.codigoErrorField;
            }
            set {
                this.codigoErrorField = value;
            }
        }
        
        /// <remarks/>
        public string mensajeError {
            get {
                return this.mensajeErrorField;
            }
            set {
                this.mensajeErrorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://servidor.timbrado33.example/")]
    public partial class StructCFDIPDF {
        
        private int codigoErrorField;

        private string mensajeErrorField;

        private string PDFField;

        private System.DateTime fechaTimbradoField;

        private string UUIDField;

        private string selloSATField;

        private string noCertificadoSATField;

        /// <remarks/>
        public int codigoError {
            get {
                return this.codigoErrorField;
            }
            set {
                this.codigoErrorField = value;
            }
        }

        /// <remarks/>
        public string mensajeError {
            get {
                return this.mensajeErrorField;
            }
            set {
                this.mensajeErrorField = value;
            }
        }

        /// <remarks/>
        public string PDF {
            get {
                return this.PDFField;
            }
            set {
                this.PDFField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime fechaTimbrado {
            get {
                return this.fechaTimbradoField;
            }
            set {
                this.fechaTimbradoField = value;
            }
        }

        /// <remarks/>
        public string UUID {
            get {
                return this.UUIDField;
            }
            set {
                this.UUIDField = value;
            }
        }

        /// <remarks/>
        public string selloSAT {
            get {
                return this.selloSATField;
            }
            set {
                this.selloSATField = value;
            }
        }

        /// <remarks/>
        public string noCertificadoSAT {
            get {
                return this.noCertificadoSATField;
            }
            set {
                this.noCertificadoSATField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void generarCFDICompletedEventHandler(object sender, generarCFDICompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class generarCFDICompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal generarCFDICompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public StructCFDIResultado Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((StructCFDIResultado)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void cancelarUUIDCompletedEventHandler(object sender, cancelarUUIDCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class cancelarUUIDCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal cancelarUUIDCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public StructCancel Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((StructCancel)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    public delegate void PDFAutofacturaCompletedEventHandler(object sender, PDFAutofacturaCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PDFAutofacturaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal PDFAutofacturaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public StructCFDIPDF Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((StructCFDIPDF)(this.results[0]));
            }
        }
    }
}
