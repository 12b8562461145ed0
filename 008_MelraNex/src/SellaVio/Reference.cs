namespace MelraNex.SellaVio {
    using System;
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1015")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class datos_cliente_struct {
        
        private int contratadosField;
        
        private int emitidosField;
        
        private int canceladosField;
        
        private int disponiblesField;
        
        private string rfcField;
        
        private string _ERRORField;
        
        public int contratados {
            get {
                return this.contratadosField;
            }
            set {
                this.contratadosField = value;
            }
        }
        
        public int emitidos {
            get {
                return this.emitidosField;
            }
            set {
                this.emitidosField = value;
            }
        }
        
        public int cancelados {
            get {
                return this.canceladosField;
            }
            set {
                this.canceladosField = value;
            }
        }
        
        public int disponibles {
            get {
                return this.disponiblesField;
            }
            set {
                this.disponiblesField = value;
            }
        }
        
        public string rfc {
            get {
                return this.rfcField;
            }
            set {
                this.rfcField = value;
            }
        }
        
        public string _ERROR {
            get {
                return this._ERRORField;
            }
            set {
                this._ERRORField = value;
            }
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1015")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class StructCancel {
        
        private string rfcSolicitanteField;
        
        private string fechaField;
        
        private string uUIDsField;
        
        private string noSerieFirmanteField;
        
        private string descripcionField;
        
        private int stateField;
        
        public string RfcSolicitante {
            get {
                return this.rfcSolicitanteField;
            }
            set {
                this.rfcSolicitanteField = value;
            }
        }
        
        public string Fecha {
            get {
                return this.fechaField;
            }
            set {
                this.fechaField = value;
            }
        }
        
        public string UUIDs {
            get {
                return this.uUIDsField;
            }
            set {
                this.uUIDsField = value;
            }
        }
        
        public string NoSerieFirmante {
            get {
                return this.noSerieFirmanteField;
            }
            set {
                this.noSerieFirmanteField = value;
            }
        }
        
        public string Descripcion {
            get {
                return this.descripcionField;
            }
            set {
                this.descripcionField = value;
            }
        }
        
        public int state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1015")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://tempuri.org/")]
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Get_Ticket", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public MelraNex.Timbrar_RV.StructCfd Get_Ticket(string usuario, string contrasena, string rfc, string base64Cfd) {
            object[] results = this.Invoke("Get_Ticket", new object[] {
                        usuario,
                        contrasena,
                        rfc,
                        base64Cfd});
            return ((MelraNex.Timbrar_RV.StructCfd)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Cancel_Ticket", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StructCancel Cancel_Ticket(string usuario, string contrasena, string rfc, string base64Cfd) {
            object[] results = this.Invoke("Cancel_Ticket", new object[] {
                        usuario,
                        contrasena,
                        rfc,
                        base64Cfd});
            return ((StructCancel)(results[0]));
        }
    }
}
