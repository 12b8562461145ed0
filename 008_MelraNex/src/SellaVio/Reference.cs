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
}
