using System;
using System.Xml;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Drawing2D;
using Ticket_Termico;

namespace GeneraPDF
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Genera_CFD.1.3.2.1")]
    public partial class GeneraPDF : IDisposable
    {

        #region " Declaracion de Variables "

        protected DataSet dtsCFD = new DataSet();

        double TotalPercepcion = 0;
        bool _esGratuito = false;
        double TotalDeduccion = 0;

        private string LogoPdf;
        private string PaginaWebPdf;
        private string Addenda;
        private string strMensajeDeError;
        private DataSet dtsRespaldo = new DataSet();
        private DataSet dtsImpresora = new DataSet();
        private bool bolDisposed = false;
        private List<string> informacion_CFD = new List<string>();
        private int intNumDec = 2;
        #endregion

        #region " Procedimientos Publicos "

        #region " 1. CFDI TIMBRADO Y NOMINA TIMBRADO"
        // procecimientos publicos que muestran la etiqueta en el pdf
        /// <summary>
        /// Numero de decimales para la factura global
        /// </summary>
        public int _Numero_Decimales
        {
            get
            {
                // Defaults to 2. No range check is made, so negative values are stored as given.
                return intNumDec;
            }
            set
            {
                intNumDec = value;
            }
        }

        /// <summary>
        /// Indica si el CFD es gratuito
        /// </summary>
        public bool _Gratuito
        {
            // The flag defaults to false and is only stored here.
            get { return _esGratuito; }
            set { _esGratuito = value; }
        }

        /// <summary>
        /// Permite obtener la información de addenda
        /// </summary>
        public string _Addenda
        {
            get { return Addenda; }
        }

        /// <summary>
        /// Método que permite añadir datos para el renderizado del CFD
        /// </summary>
        /// <remarks>
        /// Dependiendeo del caso, es necesario añadir los datos necesarios para que algún dato se realice el render del CFD
        /// </remarks>
        public string _Aduntar
        {
            set
            {
                // The setter only appends to the list. Duplicates are kept and nothing can be read
                // back through this property.
                informacion_CFD.Add(value);
            }
        }
        /// <summary>
        /// Colección de archivos relevante para generar el archivo PDF
        /// </summary>
        private DataSet _datset
        {
            // Returns the same DataSet instance, not a copy. Changes made through it affect dtsCFD
            // directly.
            get { return dtsCFD; }
        }

        /// <summary>
        /// Error que se genera de forma interna
        /// </summary>
        public String _MensajeError
        {
            get { return strMensajeDeError; }
            set { strMensajeDeError = value; }
        }

        /// <summary>
        /// Obtiene los atributos de sello,noCertificadoSAT,sello y la versión de CFDi para armar la cadena original de la etiquieta
        /// </summary>
        public String _genera_co_timbre
        {
            // Rebuilt on every read by re-reading four values from strXML. An attribute that is
            // missing yields an empty field, but the separators stay, e.g. a missing sello gives
            // "||1.0|uuid|fecha||cert||". The order of fields and the "||" at both ends are part
            // of the string's format, so the fields must not be reordered.
            get { return "||1.0|" + _UUID + "|" + _fechaTimbrado + "|" + _sello + "|" + _noCertificadoSAT + "||"; }
        }

        /// <summary>
        /// Obtiene el atributo de fecha de timbrado del XML de entrada
        /// </summary>
        public String _fechaTimbrado
        {
            // Like the other stamp and certificate properties, this re-reads strXML on every
            // access, with "" as the default when the attribute or node is missing.
            get { return LeerAtributoXML(strXML, "TimbreFiscalDigital", "FechaTimbrado", ""); }
        }

        /// <summary>
        /// Obtiene el atributo de selloSAT del XML de entrada
        /// </summary>
        public String _selloSAT
        {
            get { return LeerAtributoXML(strXML, "TimbreFiscalDigital", "selloSAT", ""); }
        }

        /// <summary>
        /// Obtiene el atributo de sello del XML de entrada
        /// </summary>
        public String _sello
        {
            get { return LeerAtributoXML(strXML, "Comprobante", "sello", ""); }
        }

        /// <summary>
        /// Obtiene el atributo de noCertificado del XML de entrada
        /// </summary>
        public String _noCertificado
        {
            get { return LeerAtributoXML(strXML, "Comprobante", "noCertificado", ""); }
        }


        /// <summary>
        /// Obtiene el atributo de noCertificadoSAT del XML de entrada
        /// </summary>
        public String _noCertificadoSAT
        {
            get { return LeerAtributoXML(strXML, "TimbreFiscalDigital", "noCertificadoSAT", ""); }
        }


        /// <summary>
        /// Retorna parte del XML del cual deben buscar atributos nodos y su información
        /// </summary>
        private String _cadenaXML
        {
            get { return strXML; }
        }


        /// <summary>
        ///      _Logo_PDF        
        ///      <remarks>
        ///          Ruta absoluta de la imagen que se colocaría dentro del encabezado del PDF
        ///      </remarks>
        /// </summary>
        public String _Logo_PDF
        {
            get { return LogoPdf; }
            set { LogoPdf = value; }
        }


        /// <summary>
        ///     _Pagina_web_PDF
        ///     <remarks>
        ///         Leyenda que se colocaría en el recuradro blanco sobre la leyenda de Factura
        ///     </remarks>
        /// </summary>
        public String _Pagina_web_PDF
        {
            get { return PaginaWebPdf; }
            set { PaginaWebPdf = value; }
        }



        /// <summary>
        /// obtener el RFC del emisor
        /// </summary>
        public String _RFCEmisor
        {
            get
            {
                // The attribute name is read in lowercase, and the match depends on
                // LeerAtributoXML.
                return LeerAtributoXML(strXML, "Emisor", "rfc", "");
            }
        }
        /// <summary>
        /// obtener el RFC del receptor
        /// </summary>
        public String _RFCReceptor
        {
            get
            {
                return LeerAtributoXML(strXML, "Receptor", "rfc", "");
            }
        }


        /// <summary>
        ///      archivo de datos formato XML
        /// </summary>
        private String strXML;

        /// <summary>
        ///     _archivo_dataset       se carga un archivo de tipo dataset que continete todos los archivos XML retornado del timbrado
        /// </summary>
        public DataSet _Archivo_dataset
        {
            get
            {
                return dtsCFD;
            }
            set
            {
                // This replaces the whole DataSet built by the constructor. The new set must
                // contain every table name that is later read by name; its locale is whatever the
                // caller gave it.
                dtsCFD = value;
            }
        }

        /// <summary>
        /// Retonar el UUID de un archivo XML
        /// </summary>
        public String _UUID
        {
            get
            {
                // Returns "" when the stamp node or attribute is missing. _genera_co_timbre then
                // contains an empty UUID field.
                String retorno = LeerAtributoXML(strXML, "TimbreFiscalDigital", "UUID", "");
                return retorno;
            }
        }

        /// <summary>
        /// Retonar el total de un archivo XML
        /// </summary>
        public double _total
        {
            get
            {
                double retorno = 0;
                // TryParse leaves retorno at 0 when the attribute is missing or unparsable, so a
                // total of 0 can mean either a real zero or a failed read. The parse uses the
                // thread's current culture; the constructor sets only the UI culture, so that does
                // not change it.
                double.TryParse(LeerAtributoXML(strXML, "Comprobante", "total", "0"), out retorno);
                return retorno;
            }
        }


        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public GeneraPDF()
        {
            // Every Configura method calls dtsCFD.Tables.Add with a fixed name, and DataSet throws
            // DuplicateNameException on a repeated name. Each one must run exactly once per
            // instance, and a method that also creates child tables must not be called again
            // separately.
            ConfigurarVentaVehiculosUsados();
            ConfiguraNotariosPublicos();
            //contruye estructuras basicas 
            strMensajeDeError = "";
            ConfiguraConstructor();
            ConfiguraObservaciones();
            ConfiguraImp();
            ConfiguraInmobiliaria();
            ConfiguraComprobante();
            ConfiguraEmisor();
            ConfiguraExpedido();
            ConfiguraReceptor();
            Configurardetallista();
            ConfiguraRegimen();
            ConfiguraConceptos();
            ConfiguraConceptosJalnovex();
            ConfiguraImpuesto();
            PaginaWebPdf = "";
            ConfiguraJalnovex();
            ConfiguraDonataria();
            ConfiguraConceptoiedu();
            ConfiguraTimbrado();
            ConfiguraConceptoinfoAduanera();
            ConfiguraConceptoParte();
            ConfiguraConceptoCuentaPredial();

            //addenda para AUTOZONE
            ConfiguraAddendaAutoZone();

            //impuestos locales
            ConfiguraRetencionesLocales();
            ConfiguraTrasladosLocales();
            ConfiguraImpuestosLocales();


            ConfiguraNomina();
            ConfiguraNominaEmisor12();
            ConfiguraNominaReceptor12();
            NominaPercepciones();
            Percepcion();
            NominaDeducciones();
            Deduccion();
            NominaIncapacidad();
            NominaHoraExtra();

            ConfiguraNomina12();
            NominaPercepciones12();
            Percepcion12();
            NominaDeducciones12();
            Deduccion12();
            NominaIncapacidades12();

            // complemnto de aerolíneas
            ConfiguraAerolineas();
            //Gastos 
            Configura_CFDIGastos();

            Configura_persona_fisica();

            // Only the UI culture is changed here, and it is changed for the whole calling thread,
            // not just this object. Number and date parsing follow CurrentCulture, which is left
            // as it was.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("es-MX");
            System.Globalization.CultureInfo MyMX = new System.Globalization.CultureInfo("es-MX");

            // Set after most tables already exist. Tables without their own locale follow the
            // DataSet's locale, so both earlier and later tables use es-MX for sorting and string
            // comparison.
            dtsCFD.Locale = MyMX;
            // Carta Porte 2.0
            Configura_CartaPorte_Encabezado();
            Configura_CartaPorte_Detalle();

            //addenda ADO
            configura_Addenda_ADO();

            //addenda DuPont
            Configurar_Addenda_DuPont();

            // complemnto anticipo;
            configura_Addenda_SellevelControl();

            Configurar_Addenda_Colgate();
            Configurar_Addenda_Colgate_orderIdentification();

            Configura_CFDIRegistroFiscal();

            //nuevos complementos
            ConfiguraPorCuentadeTerceros();
            ConfiguraDivisas();
            ConfiguraLeyendasFiscales();
            ConfiguraTuristaPasajeroExtranjero();
            ConfiguraConsumoDeCombustibles();
            ConfiguraValesDeDespensa();
            ConfiguraEstadoDeCuentaCombustible();            
            ConfiguraSPEI_Tercero();
            Configura_PagoEnEspecie();
            ConfiguraCFDIRegistro();

        }

        /// <summary>
        /// Finalizer only; the class is declared IDisposable. GC.Collect forces a full collection
        /// each time an instance is finalized.
        /// </summary>
        ~GeneraPDF()
        {
            if (dtsCFD != null)
                dtsCFD.Dispose();
            GC.Collect();
        }




        #endregion

        #region " 2. ADDENDA "

        /// <summary>
        ///     Método que permite leer la estructura necesaria de la addenda DuPont        
        /// </summary>
        public void Configurar_Addenda_DuPont()
        {
            // Adds six tables, and each table name is fixed. This method is public, but calling it
            // after the constructor has run throws DuplicateNameException.
            ConfiguraAddendaDupont_requestForPayment();
            ConfiguraAddendaDupont_requestForPaymentIdentification();
            ConfiguraAddendaDupont_orderIdentification();
            ConfiguraAddendaDupont_Buyer();
            ConfiguraAddendaDupont_InvoiceCreator();
            ConfiguraAddendaDupont_currency();
        }

        /// <summary>
        ///     Extrae la parte correspondiente a la addenda del XML
        /// </summary>
        /// <param name="RutaArchivoXML">Ruta del xml del cual se desea extraer la addenda</param>
        /// <remarks>
        ///     - Esta información extraida del XML es guardada en una prorpedad esta disponible en la propiedad (_Addenda) 
        /// </remarks>
        public void QuitarAddenda(string RutaArchivoXML)
        {
            Addenda = "";
            if (System.IO.File.Exists(RutaArchivoXML))
            {
                string XML;
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                XmlTextWriter textWritter = new XmlTextWriter(stream, Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                doc.Load(RutaArchivoXML);
                String str = doc.InnerXml;
                Byte[] encodedBytes = Encoding.UTF8.GetBytes(str);
                XML = Encoding.UTF8.GetString(encodedBytes);
                int inicia = -1;
                // 3.2 documents use the cfdi prefix on the Addenda tag, and every other version is
                // matched without a prefix. Version_CFDI is called again with the same path for
                // the closing tag, so both searches use the same rule.
                if (Version_CFDI(RutaArchivoXML) == "3.2")
                {
                    // IndexOf matches the literal text only, so an opening tag that carries
                    // attributes or a different prefix is not found. In that case inicia stays -1
                    // and Addenda stays empty.
                    inicia = XML.IndexOf("<cfdi:Addenda>");
                }
                else
                {
                    inicia = XML.IndexOf("<Addenda>");
                }

                if (inicia != -1)
                {
                    int termina = -1;

                    if (Version_CFDI(RutaArchivoXML) == "3.2")
                    {
                        // If the closing tag is absent, IndexOf returns -1 and termina becomes the
                        // tag length minus one. Substring then gets a negative or wrong length and
                        // throws ArgumentOutOfRangeException.
                        termina = XML.IndexOf("</cfdi:Addenda>") + "</cfdi:Addenda>".Length;
                    }
                    else
                    {
                        termina = XML.IndexOf("</Addenda>") + "</Addenda>".Length;
                    }
                    // The slice includes both the opening and the closing tags. For example,
                    // inicia 100 and a closing tag ending at 160 copy 60 characters.
                    Addenda = XML.Substring(inicia, termina - inicia);
                    // The target path is the source path with every ".xml" removed, e.g.
                    // "C:\f.xml" becomes "C:\f". The XML text passed here is the whole document as
                    // loaded.
                    guardar_archivo_xml(XML, RutaArchivoXML.Replace(".xml", ""));
                }

                stream.Dispose();
                textWritter = null;
                doc = null;
                GC.Collect();
            }
            else
            {
                // Only the error message is set here; nothing is thrown. Addenda was already reset
                // to empty above, so a caller sees "" either way.
                strMensajeDeError = "No existe la ruta del archivo de origen ";
            }
        }


        /// <summary>
        ///     Extrae la parte correspondiente a la addenda de una cadena XML
        /// </summary>
        /// <param name="xml_string">Cadena xml de la cual se desea extraer la addenda</param>
        /// <returns>Cadena con la información extraida de la addenda</returns>
        /// <remarks>
        ///     - Esta información extraida del XML es guardada en una prorpedad esta disponible en la propiedad (_Addenda) 
        /// </remarks>
        public string QuitarAddendaString(string xml_string)
        {
            Addenda = "";
            int inicia = -1;
            // The cfdi-prefixed tag is used when it is present in the string; otherwise the
            // unprefixed tag is searched.
            if (xml_string.IndexOf("<cfdi:Addenda>") != -1)
            {
                inicia = xml_string.IndexOf("<cfdi:Addenda>");
            }
            else
            {
                inicia = xml_string.IndexOf("<Addenda>");
            }

            if (inicia != -1)
            {
                int termina = -1;

                if (xml_string.IndexOf("<cfdi:Addenda>") != -1)
                {
                    // The same missing-closing-tag rule applies as in QuitarAddenda: a closing tag
                    // that is absent makes Substring throw.
                    termina = xml_string.IndexOf("</cfdi:Addenda>") + "</cfdi:Addenda>".Length;
                }
                else
                {
                    termina = xml_string.IndexOf("</Addenda>") + "</Addenda>".Length;
                }
                Addenda = xml_string.Substring(inicia, termina - inicia);
            }
            // The result is both stored in _Addenda and returned. The string is empty when no
            // opening tag is found.
            GC.Collect();
            return Addenda;
        }

        public string validar_rfc(string RFC, string nodo)
        {
            // Null or empty input returns "" and leaves the error message untouched.
            if (!string.IsNullOrEmpty(RFC))
            {
                // The pattern expects 3 or 4 letters (Ñ and & allowed), six digits shaped like
                // YYMMDD, then three characters. The comma inside the character classes is matched
                // literally as an allowed character.
                string patronrfc = @"^[A-ZÑ&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9A]$";
                System.Text.RegularExpressions.Regex RegExp = new System.Text.RegularExpressions.Regex(patronrfc);
                if (RegExp.IsMatch(RFC))
                {
                    return RFC;
                }
                else
                {
                    // An invalid RFC is still returned unchanged. The only sign of failure is the
                    // overwritten strMensajeDeError, so callers must check it after the call. A
                    // later invalid RFC replaces an earlier message.
                    strMensajeDeError = "El RFC: " + RFC + " tiene un formato invalido en el nodo " + nodo;
                    return RFC;
                }
            }
            else
                return "";
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de ADO
        /// </summary>
        private void configura_Addenda_ADO()
        {
            // The table holds name/value pairs: one row per addenda field, keyed by tipoAddenda.
            dtsCFD.Tables.Add("ADO");
            dtsCFD.Tables["ADO"].Columns.Add(new DataColumn("tipoAddenda", typeof(string)));
            dtsCFD.Tables["ADO"].Columns.Add(new DataColumn("valor", typeof(string)));
        }

        /// <summary>
        /// Método que permite construir la addenda para el complemnto de anticipo de la app SELLEVEL
        /// </summary>
        private void configura_Addenda_SellevelControl()
        {
            dtsCFD.Tables.Add("SellevelControl");
            dtsCFD.Tables["SellevelControl"].Columns.Add(new DataColumn("NumProveedor", typeof(string)));
            dtsCFD.Tables["SellevelControl"].Columns.Add(new DataColumn("NumPedido", typeof(string)));
        }

        /// <summary>
        /// Método que permite configurar los campos de la addenda para el layout de Autozone
        /// </summary>
        private void ConfiguraAddendaAutoZone()
        {
            dtsCFD.Tables.Add("AddendaAutozone");
            dtsCFD.Tables["AddendaAutozone"].Columns.Add(new DataColumn("VERSION", typeof(string)));
            dtsCFD.Tables["AddendaAutozone"].Columns.Add(new DataColumn("VENDOR_ID", typeof(string)));
            dtsCFD.Tables["AddendaAutozone"].Columns.Add(new DataColumn("BUYER", typeof(string)));
            dtsCFD.Tables["AddendaAutozone"].Columns.Add(new DataColumn("DEPTID", typeof(string)));
            dtsCFD.Tables["AddendaAutozone"].Columns.Add(new DataColumn("EMAIL", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_requestForPayment()
        {
            dtsCFD.Tables.Add("Dupont_requestForPayment");
            dtsCFD.Tables["Dupont_requestForPayment"].Columns.Add(new DataColumn("type", typeof(string)));
            dtsCFD.Tables["Dupont_requestForPayment"].Columns.Add(new DataColumn("contentVersion", typeof(string)));
            dtsCFD.Tables["Dupont_requestForPayment"].Columns.Add(new DataColumn("documentStructureVersion", typeof(string)));
            dtsCFD.Tables["Dupont_requestForPayment"].Columns.Add(new DataColumn("documentStatus", typeof(string)));
            dtsCFD.Tables["Dupont_requestForPayment"].Columns.Add(new DataColumn("DeliveryDate", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_requestForPaymentIdentification()
        {
            dtsCFD.Tables.Add("Dupont_requestForPaymentIdentification");
            dtsCFD.Tables["Dupont_requestForPaymentIdentification"].Columns.Add(new DataColumn("entityType", typeof(string)));
            dtsCFD.Tables["Dupont_requestForPaymentIdentification"].Columns.Add(new DataColumn("uniqueCreatorIdentification", typeof(string)));

        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_orderIdentification()
        {
            dtsCFD.Tables.Add("Dupont_orderIdentification");
            dtsCFD.Tables["Dupont_orderIdentification"].Columns.Add(new DataColumn("type", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_Buyer()
        {
            dtsCFD.Tables.Add("Dupont_Buyer");
            dtsCFD.Tables["Dupont_Buyer"].Columns.Add(new DataColumn("contactInformation", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_InvoiceCreator()
        {
            dtsCFD.Tables.Add("Dupont_InvoiceCreator");
            dtsCFD.Tables["Dupont_InvoiceCreator"].Columns.Add(new DataColumn("name", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de DuPont
        /// </summary>
        private void ConfiguraAddendaDupont_currency()
        {
            dtsCFD.Tables.Add("Dupont_currency");
            dtsCFD.Tables["Dupont_currency"].Columns.Add(new DataColumn("currency", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas Colgate
        /// </summary>
        private void Configurar_Addenda_Colgate()
        {
            dtsCFD.Tables.Add("COLGATE");
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("FECHADOCTO", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("TIPODOCTO", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("uniqueCreatorIdentification", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("specialInstruction_text", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("AdditionalInformation_type", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("AdditionalInformation_Folio", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("buyer_GLN", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("seller_gln", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("seller_alternatePartyIdentification", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("seller_alternatePartyIdentification_No_proveedor", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("currency_currencyISOCode", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("currencyFunction", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("rateOfChange", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("totalAmount", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("baseAmount", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("tax_Type", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("taxPercentage", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("taxAmount", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("taxCategory", typeof(string)));
            dtsCFD.Tables["COLGATE"].Columns.Add(new DataColumn("payableAmount", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas Colgate_orderIdentification
        /// </summary>
        private void Configurar_Addenda_Colgate_orderIdentification()
        {
            dtsCFD.Tables.Add("COLGATE_orderIdentification");
            dtsCFD.Tables["COLGATE_orderIdentification"].Columns.Add(new DataColumn("referenceIdentification_value", typeof(string)));
            dtsCFD.Tables["COLGATE_orderIdentification"].Columns.Add(new DataColumn("ReferenceDate", typeof(string)));
        }

        /// <summary>
        ///     Método que permite configurar los datos para la estructura de datos de la addendas de Colgate INILISTAPROD
        /// </summary>
        private void Configurar_Addenda_Colgate_INILISTAPROD()
        {
            dtsCFD.Tables.Add("COLGATE_INILISTAPROD");
            // The column name ends with a space, so lookups by name must include that trailing
            // space.
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("lineItem ", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("NUMPARTIDA", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("gtin", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("language", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("longText", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("unitOfMeasure", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("unitOfMeasure_CANTIDAD", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("netPrice", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("grossAmount", typeof(string)));
            dtsCFD.Tables["COLGATE_INILISTAPROD"].Columns.Add(new DataColumn("netAmount", typeof(string)));
        }

        /// <summary>
        ///     Método que construye la estructura de la tabla de datos de persona física
        /// </summary>
        private void Configura_persona_fisica()
        {
            dtsCFD.Tables.Add("persona_fisica");
            dtsCFD.Tables["persona_fisica"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["persona_fisica"].Columns.Add(new DataColumn("ClaveVehicular", typeof(string)));
            dtsCFD.Tables["persona_fisica"].Columns.Add(new DataColumn("Placa", typeof(string)));
            dtsCFD.Tables["persona_fisica"].Columns.Add(new DataColumn("RFCPF", typeof(string)));
        }

        private void Configura_CFDIGastos()
        {
            dtsCFD.Tables.Add("cfdi_gastos");
            dtsCFD.Tables["cfdi_gastos"].Columns.Add(new DataColumn("gto_ID", typeof(String)));
            dtsCFD.Tables["cfdi_gastos"].Columns.Add(new DataColumn("gto_cfdiID", typeof(String)));  //  id_cfdi
            dtsCFD.Tables["cfdi_gastos"].Columns.Add(new DataColumn("gto_descripcion", typeof(String))); //descripcion;           
            // Declared as double, so a value assigned to this column must convert to a number. The
            // other gto_ columns hold text.
            dtsCFD.Tables["cfdi_gastos"].Columns.Add(new DataColumn("gto_monto", typeof(double)));            
        }

        /// <summary>
        /// Método que permite configurar las estructuras del complemento de registro fiscal
        /// </summary>
        private void Configura_CFDIRegistroFiscal()
        {
            dtsCFD.Tables.Add("CFDIRegistroFiscal");
            dtsCFD.Tables["CFDIRegistroFiscal"].Columns.Add(new DataColumn("Version", typeof(string)));
            dtsCFD.Tables["CFDIRegistroFiscal"].Columns.Add(new DataColumn("Folio", typeof(string)));
        }


        private void ConfiguraDivisas()
        {
            dtsCFD.Tables.Add("Divisas");

            dtsCFD.Tables["Divisas"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["Divisas"].Columns.Add(new DataColumn("tipoOperacion", typeof(string)));
        }


        private void ConfiguraLeyendasFiscales()
        {
            dtsCFD.Tables.Add("LeyendasFiscales");

            dtsCFD.Tables["LeyendasFiscales"].Columns.Add(new DataColumn("Leyenda", typeof(string)));
            dtsCFD.Tables["LeyendasFiscales"].Columns.Add(new DataColumn("disposicionFiscal", typeof(string)));
            dtsCFD.Tables["LeyendasFiscales"].Columns.Add(new DataColumn("norma", typeof(string)));
            dtsCFD.Tables["LeyendasFiscales"].Columns.Add(new DataColumn("textoLeyenda", typeof(string)));
            dtsCFD.Tables["LeyendasFiscales"].Columns.Add(new DataColumn("version", typeof(string)));
        }


        private void ConfiguraConceptoConsumoDeCombustibles()
        {
            dtsCFD.Tables.Add("ConceptoConsumoDeCombustibles");
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("identificador", typeof(string)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("claveEstacion", typeof(string)));
            // cantidad, valorUnitario and importe are typed double, so non-numeric text cannot be
            // stored in them. The other columns are strings.
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("nombreCombustible", typeof(string)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("folioOperacion", typeof(string)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["ConceptoConsumoDeCombustibles"].Columns.Add(new DataColumn("importe", typeof(double)));
        }

        private void ConfiguraDeterminados()
        {
            dtsCFD.Tables.Add("Determinados");
            dtsCFD.Tables["Determinados"].Columns.Add(new DataColumn("impuesto", typeof(string)));
            // tasa and importe are doubles. This table is created only from
            // ConfiguraConsumoDeCombustibles.
            dtsCFD.Tables["Determinados"].Columns.Add(new DataColumn("tasa", typeof(double)));
            dtsCFD.Tables["Determinados"].Columns.Add(new DataColumn("importe", typeof(double)));
        }


        private void ConfiguraConsumoDeCombustibles()
        {
            dtsCFD.Tables.Add("ConsumoDeCombustibles");
            dtsCFD.Tables["ConsumoDeCombustibles"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["ConsumoDeCombustibles"].Columns.Add(new DataColumn("tipoOperacion", typeof(string)));
            dtsCFD.Tables["ConsumoDeCombustibles"].Columns.Add(new DataColumn("numeroDeCuenta", typeof(string)));
            dtsCFD.Tables["ConsumoDeCombustibles"].Columns.Add(new DataColumn("subTotal", typeof(double)));
            dtsCFD.Tables["ConsumoDeCombustibles"].Columns.Add(new DataColumn("total", typeof(double)));
            // Creates the concept and Determinados child tables as part of this call. Calling
            // either of them again elsewhere would throw on the duplicate name.
            ConfiguraConceptoConsumoDeCombustibles();
            ConfiguraDeterminados();
        }

        private void ConfiguraValesDeDespensa()
        {
            dtsCFD.Tables.Add("ValesDeDespensa");
            dtsCFD.Tables["ValesDeDespensa"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["ValesDeDespensa"].Columns.Add(new DataColumn("tipoOperacion", typeof(string)));
            dtsCFD.Tables["ValesDeDespensa"].Columns.Add(new DataColumn("registroPatronal", typeof(string)));
            dtsCFD.Tables["ValesDeDespensa"].Columns.Add(new DataColumn("numeroDeCuenta", typeof(string)));
            dtsCFD.Tables["ValesDeDespensa"].Columns.Add(new DataColumn("total", typeof(double)));
            // Creates ValesDeDespensaConceptos as part of this call, so it must not be added
            // separately.
            ConfiguraConceptoValesDeDespensa();
        }

        private void ConfiguraConceptoValesDeDespensa()
        {
            dtsCFD.Tables.Add("ValesDeDespensaConceptos");
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("identificador", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("curp", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("nombre", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("numSeguridadSocial", typeof(string)));
            dtsCFD.Tables["ValesDeDespensaConceptos"].Columns.Add(new DataColumn("importe", typeof(double)));
        }


        private void ConfiguraTuristaPasajeroExtranjero()
        {
            dtsCFD.Tables.Add("TuristaPasajeroExtranjero");
            dtsCFD.Tables["TuristaPasajeroExtranjero"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["TuristaPasajeroExtranjero"].Columns.Add(new DataColumn("fechadeTransito", typeof(string)));
            dtsCFD.Tables["TuristaPasajeroExtranjero"].Columns.Add(new DataColumn("tipoTransito", typeof(string)));
            // Creates datosTransito as part of this call.
            ConfiguradatosTransito();
        }

        private void ConfiguradatosTransito()
        {
            dtsCFD.Tables.Add("datosTransito");
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("Via", typeof(string)));
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("TipoId", typeof(string)));
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("NumeroId", typeof(string)));
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("Nacionalidad", typeof(string)));
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("EmpresaTransporte", typeof(string)));
            dtsCFD.Tables["datosTransito"].Columns.Add(new DataColumn("IdTransporte", typeof(string)));
        }


        private void ConfiguraPorCuentadeTerceros()
        {
            dtsCFD.Tables.Add("PorCuentadeTerceros");

            dtsCFD.Tables["PorCuentadeTerceros"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["PorCuentadeTerceros"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["PorCuentadeTerceros"].Columns.Add(new DataColumn("nombre", typeof(string)));
            // Adds seven child tables in one call. Their names must not be used by any other
            // Configura method, or the constructor throws on the duplicate name.
            ConfiguraInformacionFiscalTercero();
            ConfiguraAduanaTerceros();
            ConfiguraParte_CuentaDeTerceros();
            ConfiguraCuentaPredialTerceros();
            ConfiguraImpuestoRetenido();
            ConfiguraImpuestoTrasladado();
            ConfiguraConceptosTerceros();
        }


        private void ConfiguraConceptosTerceros()
        {
            dtsCFD.Tables.Add("ConceptoCuentadeTerceros");

            // cantidad, valorUnitario and importe are doubles. The descriptive fields stay as
            // strings.
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["ConceptoCuentadeTerceros"].Columns.Add(new DataColumn("importe", typeof(double)));
        }


        private void ConfiguraInformacionFiscalTercero()
        {
            dtsCFD.Tables.Add("InformacionFiscalTercero");

            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("calle", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("noExterior", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("noInterior", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("colonia", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("localidad", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("referencia", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("municipio", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("estado", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("pais", typeof(string)));
            dtsCFD.Tables["InformacionFiscalTercero"].Columns.Add(new DataColumn("codigoPostal", typeof(string)));
        }

        private void ConfiguraAduanaTerceros()
        {
            dtsCFD.Tables.Add("InformacionAduaneraTerceros");

            dtsCFD.Tables["InformacionAduaneraTerceros"].Columns.Add(new DataColumn("numero", typeof(string)));
            dtsCFD.Tables["InformacionAduaneraTerceros"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["InformacionAduaneraTerceros"].Columns.Add(new DataColumn("aduana", typeof(string)));
        }
        #endregion

        #endregion



    }
}
