namespace MelraNex.ConsultasCFD {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1015")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public partial class Service1 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Consultar_timbres", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MelraNex.SellaVio.datos_cliente_struct Consultar_timbres(string rfc) {
            object[] results = this.Invoke("Consultar_timbres", new object[] {
                        rfc});
            return ((MelraNex.SellaVio.datos_cliente_struct)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Consultar_Acuse_Cancelado_Fecha_Rfcemisor", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public acuse_cancel_struct Consultar_Acuse_Cancelado_Fecha_Rfcemisor(string rfc_emisor, string fecha, string usuario, string contrasena) {
            object[] results = this.Invoke("Consultar_Acuse_Cancelado_Fecha_Rfcemisor", new object[] {
                        rfc_emisor,
                        fecha,
                        usuario,
                        contrasena});
            return ((acuse_cancel_struct)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Consultar_Acuse_cancelado_UUID", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public acuse_cancel_struct Consultar_Acuse_cancelado_UUID(string uuid, string usuario, string contrasena, string rfc_emisor) {
            object[] results = this.Invoke("Consultar_Acuse_cancelado_UUID", new object[] {
                        uuid,
                        usuario,
                        contrasena,
                        rfc_emisor});
            return ((acuse_cancel_struct)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Consultar_cfdi_timbrado_especifico", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Consulta_timbre_struct Consultar_cfdi_timbrado_especifico(string rfc_emisor, string rfc_receptor, string serie, string folio, string fecha, string monto, string usuario, string contrasena) {
            object[] results = this.Invoke("Consultar_cfdi_timbrado_especifico", new object[] {
                        rfc_emisor,
                        rfc_receptor,
                        serie,
                        folio,
                        fecha,
                        monto,
                        usuario,
                        contrasena});
            return ((Consulta_timbre_struct)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Consultar_cfdi_timbrado_UUID", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Consulta_timbre_struct Consultar_cfdi_timbrado_UUID(string uuid, string usuario, string contrasena, string rfc_emisor) {
            object[] results = this.Invoke("Consultar_cfdi_timbrado_UUID", new object[] {
                        uuid,
                        usuario,
                        contrasena,
                        rfc_emisor});
            return ((Consulta_timbre_struct)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1015")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class Consulta_timbre_struct {
        
        private string xmlField;
        
        private string _ERRORField;
        
        /// <remarks/>
        public string xml {
            get {
                return this.xmlField;
            }
            set {
                this.xmlField = value;
            }
        }
        
        /// <remarks/>
        public string _ERROR {
            get {
                return this._ERRORField;
            }
            set {
                this._ERRORField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1015")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class acuse_cancel_struct : Consulta_timbre_struct {
    }
}
