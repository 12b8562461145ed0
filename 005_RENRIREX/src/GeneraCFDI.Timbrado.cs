/*
 * Sends a CFDI to a SOAP stamping service and takes back the stamped XML, rebuilds an invoice from
 * version 3.2 XML through the class's agregar methods, cancels a stamped document, and closes open
 * XmlWriter elements. The stamping methods Base64-encode the input, call the service, decode the
 * reply with PegarAddenda, and copy the TimbreFiscalDigital attributes into fields. Failures are
 * reported through the shared _codigoError and _mensajeError fields, not by exceptions. _Addenda
 * links the steps: QuitarAddenda or AgregarAddenda fills it before stamping, and PegarAddenda puts
 * it back into the stamped reply. cerrarNodo uses the _agregado flags to decide which end tags
 * _xmlWrite still has to write.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
using RENRIREX.WSGeneraCFDI;

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Stamps Cfdi through the service at UrlServicio and signs in with Usuario and Clave in
        /// the SOAP header. The result is reported through fields: on success _xml and the stamp
        /// fields are set; on failure _codigoError becomes 500 or 601 and _mensajeError holds the
        /// reason.
        /// </summary>
        public void timbrarCfdi(string Usuario, string Clave, string UrlServicio, string Cfdi, bool Candado=false)
        {
            Service servicio = new Service();
            AuthSoapHd Auth = new AuthSoapHd();
            StructCfd structCfd;

            // The URL and the authentication header must both be set on the proxy before any
            // service call, because every request sends AuthSoapHdValue.
            servicio.Url = UrlServicio;
            Auth.strPassword = Clave;
            Auth.strUserName = Usuario;
            servicio.AuthSoapHdValue = Auth;
            
            // The service takes the XML as Base64 of its UTF-8 bytes; EncodeBase64 returns ""
            // instead of throwing if the conversion fails.
            string cfdBase64 = EncodeBase64(Cfdi);

            try
            {
                // Candado only chooses the service operation, GetTicketCSF when true and GetTicket
                // when false; the request and the handling of the reply are the same for both.
                if (Candado)
                    structCfd = servicio.GetTicketCSF(cfdBase64);
                else
                    structCfd = servicio.GetTicket(cfdBase64);
            }
            catch (Exception ex)
            {
                // Error 500 means the call itself failed, for example a network or SOAP fault; the
                // method disposes the proxy and returns before looking at any reply.
                _codigoError = 500;
                _mensajeError = "Error al consumir el servicio web:" + ex.Message; 
                servicio.Dispose();
                return;
            }
            
            
            // Only states 0 and -82 are taken as a stamped document; any other state goes to the
            // 601 branch together with the service's Descripcion.
            if (structCfd.state == 0 || structCfd.state == -82)
            {
                // structCfd.Cfdi is Base64, and PegarAddenda decodes it and puts back any stored
                // addenda. _xml must be set first, because generaCadenaTimbre and each read below
                // work on that text.
                _xml = PegarAddenda(structCfd.Cfdi);
                generaCadenaTimbre(_xml);
                // These four values come from attributes of the tfd:TimbreFiscalDigital node that
                // the service added to the returned XML.
                _selloSat = leerValorXML(_xml, "selloSAT", "tfd:TimbreFiscalDigital");
                _uuid = leerValorXML(_xml, "UUID", "tfd:TimbreFiscalDigital");
                _fechaTimbrado = leerValorXML(_xml, "FechaTimbrado", "tfd:TimbreFiscalDigital");
                _noCertificadoPac = leerValorXML(_xml, "noCertificadoSAT", "tfd:TimbreFiscalDigital");
            }
            else
            {
                // Example: a reply with state 5 and Descripcion "X" leaves _mensajeError as "Se
                // timbró incorrectamente: 5-X".
                _codigoError = 601;
                _mensajeError = "Se timbró incorrectamente: " + structCfd.state + "-" + structCfd.Descripcion; 
            }
            
            // The proxy is disposed on both the success and the 601 path; the exception path
            // disposes it separately before its early return.
            servicio.Dispose();
            structCfd = null;
            Auth = null;   
            GC.Collect();
        }

        /// <summary>
        /// Same flow as timbrarCfdi, but it calls GetTicketAU. The same state rule and the same 500
        /// and 601 error codes apply.
        /// </summary>
        public void timbrarCfdiAU(string Usuario, string Clave, string UrlServicio, string Cfdi, string RfcAdmin, string CuentaAdmin, string ClaveAdmin)
        {
            Service servicio = new Service();
            AuthSoapHd Auth = new AuthSoapHd();
            StructCfd structCfd;

            servicio.Url = UrlServicio;
            Auth.strPassword = Clave;
            Auth.strUserName = Usuario;
            servicio.AuthSoapHdValue = Auth;

            string cfdBase64 = EncodeBase64(Cfdi);

            try
            {
                // RfcAdmin, CuentaAdmin and ClaveAdmin go to the service unchanged; the SOAP
                // header still carries Usuario and Clave.
                structCfd = servicio.GetTicketAU(cfdBase64, RfcAdmin, CuentaAdmin, ClaveAdmin);
            }
            catch (Exception ex)
            {
                _codigoError = 500;
                _mensajeError = "Error al consumir el servicio web:" + ex.Message;
                servicio.Dispose();
                return;
            }

            // The same acceptance rule as timbrarCfdi: state 0 or -82 counts as stamped, and
            // everything else is reported with code 601.
            if (structCfd.state == 0 || structCfd.state == -82)
            {
               
                _xml = PegarAddenda(structCfd.Cfdi);
                generaCadenaTimbre(_xml);
                _selloSat = leerValorXML(_xml, "selloSAT", "tfd:TimbreFiscalDigital");
                _uuid = leerValorXML(_xml, "UUID", "tfd:TimbreFiscalDigital");
                _fechaTimbrado = leerValorXML(_xml, "FechaTimbrado", "tfd:TimbreFiscalDigital");
                _noCertificadoPac = leerValorXML(_xml, "noCertificadoSAT", "tfd:TimbreFiscalDigital");
            }
            else
            {
                _codigoError = 601;
                _mensajeError = "Se timbró incorrectamente: " + structCfd.state + "-" + structCfd.Descripcion;
            }

            servicio.Dispose();
            structCfd = null;
            Auth = null;
            GC.Collect();
        }

        ////Registrar metodo para Leer desde XML
        public void leerCFDI22(string Cfdi_22)

        {
            // Rebuilds the invoice by reading a 3.2 CFDI and replaying it through the agregar
            // methods in document order: comprobante, emisor, addresses, regime, receptor,
            // concepts, then taxes. QuitarAddenda is called here to store the addenda in _Addenda
            // for PegarAddenda; the reads below still use Cfdi_22 as it was passed in.
            QuitarAddenda(Cfdi_22);
            //Comprobante
            //'El formato de cfd es el siguiente:
            //'"Cfdi22|serie|folio|fecha|sello|formaDePago|certificado|condicionesDePago|subTotal|descuento|motivoDescuento|TipoCambio|Moneda|
            //'total|tipoDeComprobante|metodoDePago|LugarExpedicion|NumCtaPago|"
            string certificado = leerValorXML(Cfdi_22, "certificado", "Comprobante", "");
            //Agregar certificado desde el CFDI
            agregarCertificadoBase64(certificado);
            // Optional attributes are read with a fourth argument of ""; required ones such as
            // fecha and tipoDeComprobante are read without it.
            string serie = leerValorXML(Cfdi_22, "serie", "Comprobante", "");
            string folio = leerValorXML(Cfdi_22, "folio", "Comprobante", "");
            string fecha = leerValorXML(Cfdi_22, "fecha", "Comprobante");
            string formaDePago = leerValorXML(Cfdi_22, "formaDePago", "Comprobante", "");
            string condicionesDePago = leerValorXML(Cfdi_22, "condicionesDePago", "Comprobante", "");
            // subTotal and total are parsed with Double.Parse, which throws FormatException if the
            // text read is not numeric. descuento passes "0" as its fourth argument.
            double subTotal = Double.Parse(leerValorXML(Cfdi_22, "subTotal", "Comprobante"));
            double descuento = Double.Parse(leerValorXML(Cfdi_22, "descuento", "Comprobante", "0"));
            string motivoDescuento = leerValorXML(Cfdi_22, "motivoDescuento", "Comprobante", "");
            string TipoCambio = leerValorXML(Cfdi_22, "TipoCambio", "Comprobante", "");
            string Moneda = leerValorXML(Cfdi_22, "Moneda", "Comprobante", "");
            double total = Double.Parse(leerValorXML(Cfdi_22, "total", "Comprobante"));
            string tipoDeComprobante = leerValorXML(Cfdi_22, "tipoDeComprobante", "Comprobante");
            string metodoDePago = leerValorXML(Cfdi_22, "metodoDePago", "Comprobante", "");
            string LugarExpedicion = leerValorXML(Cfdi_22, "LugarExpedicion", "Comprobante", "");
            string NumCtaPago = leerValorXML(Cfdi_22, "NumCtaPago", "Comprobante", "");
            // The version is the fixed text "3.2" whatever the input says; the last four arguments
            // are passed as three nulls and zero.
            agregarComprobante(
                "3.2",
                serie,
                folio,
                fecha,
                formaDePago,
                condicionesDePago,
                subTotal,
                descuento,
                motivoDescuento,
                TipoCambio,
                Moneda,
                total,
                tipoDeComprobante,
                metodoDePago,
                LugarExpedicion,
                NumCtaPago,
                null,
                null,
                null,
                0d
            );

            //Emisor
            //'El formato de Emisor es el siguiente:
            //'"Emisor|rfc|nombre|"
            string emisorRfc = leerValorXML(Cfdi_22, "rfc", "Emisor");
            // The emitter's rfc has no fourth argument, while its nombre falls back to "".
            string emisorNombre = leerValorXML(Cfdi_22, "nombre", "Emisor", "");
            agregarEmisor(emisorRfc, emisorNombre);

            //DomicilioFiscal
            //'El formato de DomicilioFiscal es el siguiente:
            //'"Domicilio|calle|noExterior|noInterior|colonia|localidad|referencia|municipio|estado|pais|codigoPostal|"
            string DomicilioFiscalCalle = leerValorXML(Cfdi_22, "calle", "Emisor", "");
            string DomicilioFiscalNoExterior = leerValorXML(Cfdi_22, "noExterior", "Emisor", "");
            string DomicilioFiscalNoInterior = leerValorXML(Cfdi_22, "noInterior", "Emisor", "");
            string DomicilioFiscalColonia = leerValorXML(Cfdi_22, "colonia", "Emisor", "");
            string DomicilioFiscalLocalidad = leerValorXML(Cfdi_22, "localidad", "Emisor", "");
            string DomicilioFiscalReferencia = leerValorXML(Cfdi_22, "referencia", "Emisor", "");
            string DomicilioFiscalMunicipio = leerValorXML(Cfdi_22, "municipio", "Emisor", "");
            string DomicilioFiscalEstado = leerValorXML(Cfdi_22, "estado", "Emisor", "");
            string DomicilioFiscalPais = leerValorXML(Cfdi_22, "pais", "Emisor", "");
            string DomicilioFiscalCodigoPostal = leerValorXML(Cfdi_22, "codigoPostal", "Emisor", "");   

            // The ten fiscal address values are read with "Emisor" as the node name, each falling
            // back to "", and are passed in this fixed order.
            agregarDomicilioFiscal(
                DomicilioFiscalCalle,
                DomicilioFiscalNoExterior,
                DomicilioFiscalNoInterior,
                DomicilioFiscalColonia,
                DomicilioFiscalLocalidad,
                DomicilioFiscalReferencia,
                DomicilioFiscalMunicipio,
                DomicilioFiscalEstado,
                DomicilioFiscalPais,
                DomicilioFiscalCodigoPostal
            );

            //ExpedidoEn
            //'El formato de ExpedidoEn es el siguiente:
            //'"ExpedidoEn|calle|noExterior|noInterior|colonia|localidad|referencia|municipio|estado|pais|codigoPostal|"
            string ExpedidoEnCalle = leerValorXML(Cfdi_22, "calle", "ExpedidoEn", "");
            // The issue address is read the same way as the fiscal address, with "ExpedidoEn" as
            // the node name.
            string ExpedidoEnNoExterior = leerValorXML(Cfdi_22, "noExterior", "ExpedidoEn", "");
            string ExpedidoEnNoInterior = leerValorXML(Cfdi_22, "noInterior", "ExpedidoEn", "");
            string ExpedidoEnColonia = leerValorXML(Cfdi_22, "colonia", "ExpedidoEn", "");
            string ExpedidoEnLocalidad = leerValorXML(Cfdi_22, "localidad", "ExpedidoEn", "");
            string ExpedidoEnReferencia = leerValorXML(Cfdi_22, "referencia", "ExpedidoEn", "");
            string ExpedidoEnMunicipio = leerValorXML(Cfdi_22, "municipio", "ExpedidoEn", "");
            string ExpedidoEnEstado = leerValorXML(Cfdi_22, "estado", "ExpedidoEn", "");
            string ExpedidoEnPais = leerValorXML(Cfdi_22, "pais", "ExpedidoEn", "");
            string ExpedidoEnCodigoPostal = leerValorXML(Cfdi_22, "codigoPostal", "ExpedidoEn", "");   

            agregarExpedidoEn(
                ExpedidoEnCalle,
                ExpedidoEnNoExterior,
                ExpedidoEnNoInterior,
                ExpedidoEnColonia,
                ExpedidoEnLocalidad,
                ExpedidoEnReferencia,
                ExpedidoEnMunicipio,
                ExpedidoEnEstado,
                ExpedidoEnPais,
                ExpedidoEnCodigoPostal
            );

            //RegimenFiscal
            //'El formato de RegimenFiscal es el siguiente:
            //'"RegimenFiscal|Regimen|"
            string Regimen = leerValorXML(Cfdi_22, "Regimen", "RegimenFiscal");

            // Regimen is read without a fallback argument, just like the RFCs.
            agregarRegimenFiscal(Regimen);

            //Receptor
            //'El formato de Receptor es el siguiente:
            //'"Receptor|rfc|nombre|"
            string receptorRfc = leerValorXML(Cfdi_22, "rfc", "Receptor");
            // The receptor follows the same pattern as the emitter: rfc has no fallback and nombre
            // falls back to "".
            string receptorNombre = leerValorXML(Cfdi_22, "nombre", "Receptor", "");
            agregarReceptor(receptorRfc, receptorNombre);

            //DomicilioReceptor
            //'El formato de DomicilioReceptor es el siguiente:
            //'"DomicilioReceptor|calle|noExterior|noInterior|colonia|localidad|referencia|municipio|estado|pais|codigoPostal|"
            string DomicilioReceptorCalle = leerValorXML(Cfdi_22, "calle", "Receptor", "");
            string DomicilioReceptorNoExterior = leerValorXML(Cfdi_22, "noExterior", "Receptor", "");
            string DomicilioReceptorNoInterior = leerValorXML(Cfdi_22, "noInterior", "Receptor", "");
            string DomicilioReceptorColonia = leerValorXML(Cfdi_22, "colonia", "Receptor", "");
            string DomicilioReceptorLocalidad = leerValorXML(Cfdi_22, "localidad", "Receptor", "");
            string DomicilioReceptorReferencia = leerValorXML(Cfdi_22, "referencia", "Receptor", "");
            string DomicilioReceptorMunicipio = leerValorXML(Cfdi_22, "municipio", "Receptor", "");
            string DomicilioReceptorEstado = leerValorXML(Cfdi_22, "estado", "Receptor", "");
            string DomicilioReceptorPais = leerValorXML(Cfdi_22, "pais", "Receptor", "");
            string DomicilioReceptorCodigoPostal = leerValorXML(Cfdi_22, "codigoPostal", "Receptor", "");
            // The receptor address values are read with "Receptor" as the node name and are passed
            // in the same order as the emitter's address.
            agregarDomicilioReceptor(
                DomicilioReceptorCalle,
                DomicilioReceptorNoExterior,
                DomicilioReceptorNoInterior,
                DomicilioReceptorColonia,
                DomicilioReceptorLocalidad,
                DomicilioReceptorReferencia,
                DomicilioReceptorMunicipio,
                DomicilioReceptorEstado,
                DomicilioReceptorPais,
                DomicilioReceptorCodigoPostal
           );

           //Conceptos
           //"<Conceptos>" concatenado con Concepto, concatenado con "</Conceptos>"
           int ini = Cfdi_22.IndexOf("<Conceptos>");
           // "</Conceptos>" is 12 characters long, so adding 12 moves fin past the closing tag.
           // Example: with the opening tag at index 100 and the closing tag at 500, fin is 512 and
           // the substring is 412 characters, both tags included. If either tag is missing,
           // IndexOf gives -1 and Substring throws.
           int fin = Cfdi_22.IndexOf("</Conceptos>") + 12;
           string ConceptosStr = Cfdi_22.Substring(ini, fin - ini);
            // The fragment is turned back into UTF-8 bytes so that an XmlReader can read it from a
            // MemoryStream.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ConceptosStr);
           DataSet conceptosDataSet = new DataSet();
           MemoryStream mStream = new MemoryStream(bytes);
           // DTD processing is prohibited and no resolver is set, so the fragment is parsed
           // without loading external entities; the same settings are reused for the taxes block.
           XmlReaderSettings lecturaSegura = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
           // DataSet.ReadXml turns each Concepto element into a row of a table named "Concepto",
           // with its attributes as columns.
           conceptosDataSet.ReadXml(XmlReader.Create(mStream, lecturaSegura));
           int indice = 0;
           // Counts from 0 to Rows.Count - 1, so every concept is visited once; a block with no
           // Concepto element gives no "Concepto" table, and the lookup returns null.
           while(indice <= conceptosDataSet.Tables["Concepto"].Rows.Count - 1)
           {
            //Concepto
            //"Concepto|cantidad|unidad|noIdentificacion|descripcion|valorUnitario|importe|InformacionAduanera|"
                double cantidad = Double.Parse(conceptosDataSet.Tables["Concepto"].Rows[indice]["cantidad"].ToString());
                // A column exists only if at least one concept has the attribute, so
                // Columns.Contains guards the indexer; a row that lacks the attribute gives
                // DBNull, and its ToString is "".
                string noIdentificacion = "";

                if (conceptosDataSet.Tables["Concepto"].Columns.Contains("noIdentificacion"))
                    noIdentificacion = conceptosDataSet.Tables["Concepto"].Rows[indice]["noIdentificacion"].ToString();
                //unidad
                string unidad = conceptosDataSet.Tables["Concepto"].Rows[indice]["unidad"].ToString();
                // unidad and descripcion are read without a column check, so every Conceptos block
                // must have them on at least one concept.
                string descripcion = conceptosDataSet.Tables["Concepto"].Rows[indice]["descripcion"].ToString();
                // A concept without valorUnitario or importe gives "" here, and Double.Parse
                // throws on it.
                double valorUnitario = Double.Parse(conceptosDataSet.Tables["Concepto"].Rows[indice]["valorUnitario"].ToString());
                double importe = Double.Parse(conceptosDataSet.Tables["Concepto"].Rows[indice]["importe"].ToString());

                // Customs information is always passed as "", so a Concepto's InformacionAduanera
                // is not carried over.
                agregarConcepto(
                    cantidad,
                    unidad,
                    noIdentificacion,
                    descripcion,
                    valorUnitario,
                    importe,
                    "" //Informacion Aduanera
                );
                indice += 1;
           }

            //Aqui se pone el Agregar Impuesto
            //Impuestos
            //"Impuestos|TotalImpuestosRetenidos|totalImpuestosTrasladados|"
            double totalImpuestosTrasladados = Double.Parse(leerValorXML(Cfdi_22, "totalImpuestosTrasladados", "Impuestos","0"));
            // Both tax totals fall back to "0", so an Impuestos node without them still parses to
            // 0.
            double totalImpuestosRetenidos = Double.Parse(leerValorXML(Cfdi_22, "totalImpuestosRetenidos", "Impuestos","0"));
            // agregarImpuestos takes the withheld total first and the transferred total second,
            // the reverse of the order they are read in.
            agregarImpuestos(
                totalImpuestosRetenidos,
                totalImpuestosTrasladados
            );
            
           // The pattern has no closing ">", so an opening tag with attributes, such as the totals
           // read above, still matches; "</Impuestos>" is also 12 characters long.
           ini = Cfdi_22.IndexOf("<Impuestos");
           fin = Cfdi_22.IndexOf("</Impuestos>") + 12;
           string ImpuestosStr = Cfdi_22.Substring(ini, fin - ini);
            bytes = System.Text.Encoding.UTF8.GetBytes(ImpuestosStr);
           DataSet impuestosDataSet = new DataSet();
           mStream = new MemoryStream(bytes);
           // The taxes fragment is read the same way as the concepts, and its Traslado elements
           // become the "Traslado" table.
           impuestosDataSet.ReadXml(XmlReader.Create(mStream, lecturaSegura));
           indice = 0;
           // Each Traslado row needs impuesto, tasa and importe; tasa and importe go through
           // Double.Parse. Retention rows are not read here.
           while(indice <= impuestosDataSet.Tables["Traslado"].Rows.Count - 1)
           {
            //Traslado
            //"Traslado|impuesto|tasa|importe"
                agregarTraslado(
                    impuestosDataSet.Tables["Traslado"].Rows[indice]["impuesto"].ToString(),
                    Double.Parse(impuestosDataSet.Tables["Traslado"].Rows[indice]["tasa"].ToString()),
                    Double.Parse(impuestosDataSet.Tables["Traslado"].Rows[indice]["importe"].ToString())
                );
                indice += 1;
           }
        }      

        /// <summary>
        /// Cancels a stamped document by sending xmlCancelacion, encoded as Base64, to
        /// CancelTicket. A failure is reported as code 601 with the service's state and
        /// Descripcion.
        /// </summary>
        public void cancelar(string xmlCancelacion, string usuario, string password, string urlServicio)
        {
            // An error already recorded by an earlier step stops the cancellation before any
            // service call is made.
            if (_mensajeError != "")
                return;

            string xml64;
            // CodificarABase64 has no try block, so a null xmlCancelacion throws here instead of
            // giving "".
            xml64 = CodificarABase64(xmlCancelacion);

            Service servicio = new Service();
            AuthSoapHd Auth = new AuthSoapHd();
            StructCancel Cancelacion;
            
            servicio.Url = urlServicio;

            Auth.strUserName = usuario;
            Auth.strPassword = password;
            servicio.AuthSoapHdValue = Auth;

            // This call is not wrapped in try/catch, so SOAP or network exceptions go straight to
            // the caller instead of becoming code 500.
            Cancelacion = servicio.CancelTicket(xml64);

            // Only state 0 counts as a successful cancellation; unlike stamping, -82 is not
            // accepted here.
            if ((Cancelacion.state != 0))
            {
                _codigoError = 601;
                _mensajeError = "Se canceló incorrectamente: " + Cancelacion.state + " - " + Cancelacion.Descripcion;
            }
            else
            {
                // The proxy is disposed and the collector is run only on this success branch.
                servicio.Dispose();
                Auth = null;
                GC.Collect();   
            }
        }

        /// <summary>
        /// Returns Base64 of the UTF-8 bytes of strXML; for example, "ab" gives "YWI=".
        /// </summary>
        private string CodificarABase64(string strXML)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(strXML);
            return Convert.ToBase64String(bytes);
        }

        private string DecodificarBase64ACadena(string strXMLCodificado)
        {
            try
            {
                // Invalid Base64 or null input makes the catch return "", so callers cannot tell
                // an error from an empty decoded text.
                byte[] bytes = Convert.FromBase64String(strXMLCodificado);
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Sets _saltarValidacion to true only when clave equals the fixed text exactly; any other
        /// value, null included, sets it to false.
        /// </summary>
        public void saltarValidacion(string clave)
        {
            if (clave == "<SALTAR_VALIDACION_CLAVE>")
                _saltarValidacion = true;
            else
                _saltarValidacion = false;
        }

        private bool rfcValido(string RFC)
        {
            // The pattern takes 3 or 4 letters from A-Z, Ñ or &, then six date digits with the
            // month starting 0-1 and the day starting 0-3, two letters or digits, and a final
            // digit or A. Example: "ABC800101XY1" matches and has 12 characters; a 4-letter prefix
            // gives 13.
            string expresion = "^[A-ZÑ&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9A]$";
            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(expresion);
            if (rx.IsMatch(RFC))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the length is checked: "12345" and "ABCDE" both pass, and "1234" fails. A null CP
        /// throws NullReferenceException.
        /// </summary>
        private bool CPValido(string CP)
        {
            if (CP.Length == 5)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool curpValida(string CURP)
        {
            // The pattern has 18 positions but is anchored only with ^, so text after the 18th
            // character does not change the result. The positions are: a letter, a vowel or X, two
            // letters, six date digits, M or H, two letters, three consonants, a letter or digit,
            // and a final digit.
            string expresion = "^[A-ZÑ&][A,E,I,O,U,X][A-ZÑ&]{2}[0-9]{2}[0-1][0-9][0-3][0-9][M,H][A-Z]{2}[B,C,D,F,G,H,J,K,L,M,N,Ñ,P,Q,R,S,T,V,W,X,Y,Z]{3}[0-9,A-Z][0-9]";
            System.Text.RegularExpressions.Regex objRegEx = new System.Text.RegularExpressions.Regex(expresion);
            if (objRegEx.IsMatch(CURP))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks that the certificate and key files exist and that the password is not empty, then
        /// reads both files as Base64 and delegates to validaCertKey. Every failure sets code 508
        /// with its own message and returns false.
        /// </summary>
        private bool validaCertKeyArchivo(string rutaCertificado, string rutaLlave, string claveLlave)
        {
            if (! File.Exists(rutaCertificado))
            {
                _codigoError = 508;
                _mensajeError = "Error al validar la correspondencia entre Cert y Key: No existe el archivo certificado";
                return false;
            }
            else if (! File.Exists(rutaLlave))
            {
                _codigoError = 508;
                _mensajeError = "Error al validar la correspondencia entre Cert y Key: No existe el archivo llave";
                return false;
            }
            else if (claveLlave == "")
            {
                _codigoError = 508;
                _mensajeError = "Error al validar la correspondencia entre Cert y Key: La clave no puede ser vacía";
                return false;
            }
            else
            {
                string CertB64, KeyB64;

                try
                {
                    // The existence checks above do not stop read errors, such as a denied or
                    // locked file, so these are caught here and reported as 508.
                    byte[] Data = File.ReadAllBytes(rutaCertificado);
                    CertB64 = System.Convert.ToBase64String(Data);

                    Data = File.ReadAllBytes(rutaLlave);
                    KeyB64 = System.Convert.ToBase64String(Data);
                }
                catch (Exception ex)
                {
                    _codigoError = 508;
                    _mensajeError = "Error al validar la correspondencia entre Cert y Key: " + ex.Message;
                    return false;
                }

                // The certificate and key match check itself happens in validaCertKey, working on
                // Base64 text.
                return validaCertKey(CertB64, KeyB64, claveLlave);
            }
        }

        /// <summary>
        /// Loads the certificate and the password-protected key with the RVCertificados classes.
        /// Errors are found by checking their MensajeDeError properties, not by exceptions.
        /// </summary>
        private bool validaCertKey(string CertB64 , string KeyB64 , string ClaveLlave)
        {
            RVCertificados.Certificado certificado = new RVCertificados.Certificado();
            RVCertificados.LlavePrivada llave = new RVCertificados.LlavePrivada();

            certificado.cargarCertificadoDeB64(CertB64);
            
            llave.cargarLlaveDeB64(KeyB64, ClaveLlave);
            // A non-empty MensajeDeError after loading the key is reported as a wrong password,
            // whatever the underlying cause.
            if (llave.MensajeDeError != "")
            {
                _codigoError = 508;
                _mensajeError = "Error al validar la correspondencia entre Cert y Key: La clave de la llave privada es inválida";
                return false;
            }

            certificado.cargarLlavePrivada(llave);
            // This check must come after the key loads, because cargarLlavePrivada needs a loaded
            // key; an error here is reported as a certificate and key mismatch.
            if (certificado.MensajeDeError != "")
            {
                _codigoError = 508;
                _mensajeError = "Error al validar la correspondencia entre Cert y Key: No hay correspondencia entre la llave privada y el certificado";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a custom format with Decimales optional "#" digits and one required integer
        /// digit. Example with Decimales 2: "{0:0.##}" turns 12.5 into "12.5", 3.456 into "3.46"
        /// and 3 into "3". The decimal separator follows the current culture.
        /// </summary>
        private string FormatoNumero(double numero, int Decimales)
        {
            string FormatoDecimales = "";
            FormatoDecimales = FormatoDecimales.PadRight(Decimales, '#');
            return String.Format("{0:0." + FormatoDecimales + "}", numero);
        }

        /// <summary>
        /// Writes the end tags still open on _xmlWrite for the named node and its children,
        /// clearing each _agregado flag as it closes. Some cases set an error code and return when
        /// a required child was never added.
        /// </summary>
        private void cerrarNodo(string nodo)
        {
            // WriteEndElement always closes the innermost open element, so the flags only decide
            // how many end tags are written; which element closes depends on the writer's stack,
            // so children are closed before parents.
            switch (nodo)
            {
                // The receptor can only be closed if it was added; otherwise error 303 is set and
                // nothing is written.
                case "receptor":
                    if (_agregadoReceptor)
                    {
                        _xmlWrite.WriteEndElement();
                    }
                    else
                    {
                        _codigoError = 303;
                        _mensajeError = "Debe agregar el nodo de Receptor antes de empezar con Conceptos";
                        return;
                    }
                    return;
                // An open concept is closed first, so that the Conceptos end tag closes the
                // container and not the last Concepto.
                case "conceptos":
                    if (_agregadoConceptos)
                    {
                        if (_agregadoConcepto)
                            cerrarNodo("concepto");

                        _xmlWrite.WriteEndElement();
                    }
                    else
                    {
                        _codigoError = 304;
                        _mensajeError = "Debe agregar el nodo de Conceptos antes de empezar con Impuestos";
                        return;
                    }
                    return;
                // A concept's complement is closed innermost first: terceros, then the complement
                // element, then the concept itself.
                case "concepto":
                    if (_agregadoConcepto)
                    {
                        if (_agregadoComplementoConcepto)
                        {
                            cerrarNodo("terceros");
                            _xmlWrite.WriteEndElement();
                            _agregadoComplementoConcepto = false;
                        }
                        _xmlWrite.WriteEndElement();
                        _agregadoConcepto = false;
                    }
                    return;
                // Closes the terceros tax elements first, then the terceros element itself.
                case "terceros":
                    if (_agregadoTerceros)
                    {
                        cerrarNodo("impuestosTerceros");
                        _xmlWrite.WriteEndElement();
                        _agregadoTerceros = false;
                    }
                    return;
                case "impuestosTerceros":
                    if (_agregadoImpuestosTerceros)
                    {
                        cerrarNodo("nodosImpuestosTerceros");
                        _xmlWrite.WriteEndElement();
                        _agregadoImpuestosTerceros = false;
                    }
                    return;
                // Retenciones and Traslados are siblings, so each one open gets one end tag.
                case "nodosImpuestosTerceros":
                    if (_agregadoRetencionesTerceros)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoRetencionesTerceros = false;
                    }
                    if (_agregadoTrasladosTerceros)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoTrasladosTerceros = false;
                    }
                    return;
                // Error 306 is set when Impuestos is closed without ever having been added;
                // otherwise its retention and transfer children are closed first.
                case "impuestos":
                    if (_agregadoImpuestos)
                    {
                        cerrarNodo("nodosImpuestos");
                        _xmlWrite.WriteEndElement();
                        _agregadoImpuestos = false;
                    }
                    else
                    {
                        _codigoError = 306;
                        _mensajeError = "Debe agregar el nodo de Impuestos antes de continuar";
                        return;
                    }
                    return;
                case "nodosImpuestos":
                    if (_agregadoRetenciones)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoRetenciones = false;
                    }
                    if (_agregadoTraslados)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoTraslados = false;
                    }
                    return;
                // The complement's own end tag is written after all its child complements are
                // closed by "nodosComplemento".
                case "complemento":
                    if (_agregadoComplemento)
                    {
                        cerrarNodo("nodosComplemento");
                        _xmlWrite.WriteEndElement();
                    }
                    return;
                // Closes each added complement in turn. An error return, such as 318, 325, 329,
                // 331 or 300, stops the whole case, so the complements after it stay open and
                // their flags stay set.
                case "nodosComplemento":                
                    //Nomina
                    cerrarNodo("nomina");
                    cerrarNodo("nomina12");
                    //Fin Nomina               
                    if (_agregadoAerolineas)
                    {
                        if (_agregadoOtrosCargos)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoOtrosCargos = false;
                        }

                        _xmlWrite.WriteEndElement();
                        _agregadoAerolineas = false;
                    }
                    // The tourist complement is closed only if datosTransito was added; otherwise
                    // error 318 is set.
                    if (_agregadoTurista)
                    {
                        if (_agregadoDatosTransito)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoTurista = false;
                        }
                        else
                        {
                            _codigoError = 318;
                            _mensajeError = "Debe agregar el nodo datosTransito antes de continuar.";
                            return;
                        }

                    }
                    // Fuel consumption needs its concepts element. It writes the nested fuel
                    // items, then two end tags: the concepts element, then the complement.
                    if (_agregadoConsumoCombustibles)
                    {
                        if (_agregadoConceptosCombustibles)
                        {
                            cerrarNodo("nodosCombustible");
                            _xmlWrite.WriteEndElement();
                            _agregadoConceptosCombustibles = false;
                            _xmlWrite.WriteEndElement();
                            _agregadoConsumoCombustibles = false;
                        }
                        else
                        {
                            _codigoError = 325;
                            _mensajeError = "Debe agregar el nodo ConceptoConsumoDeCombustibles antes de continuar.";
                            return;
                        }
                    }
                    // Tax legends are closed only if at least one Leyenda was added; otherwise
                    // error 329 is set.
                    if (_agregadoLeyendasFiscales)
                    {
                        if (_agregadoLeyenda)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoLeyendasFiscales = false;
                        }
                        else
                        {
                            _codigoError = 329;
                            _mensajeError = "Debe agregar el nodo Leyenda antes de continuar.";
                            return;
                        }
                    }
                    // Meal vouchers need their Conceptos child; when present, it writes two end
                    // tags, the child and then the complement.
                    if (_agregadoValesDespensa)
                    {
                        if (_agregadoConceptosVD)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoConceptosVD = false;
                            _xmlWrite.WriteEndElement();
                            _agregadoValesDespensa = false;
                        }
                        else
                        {
                            _codigoError = 331;
                            _mensajeError = "Debe agregar el nodo valesdedespensa:Conceptos antes de continuar.";
                            return;
                        }
                    }
                    // Local taxes are closed with a single end tag and no child check.
                    if (_agregadoImpuestosLocales)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoImpuestosLocales = false;
                    }
                    if (_agregadoNotariosPublicos)
                    {
                        cerrarNodo("nodosNotarios");
                        _xmlWrite.WriteEndElement();
                        _agregadoNotariosPublicos = false;
                    }
                    if (_agregadoDetallista)
                    {
                        cerrarNodo("nodosDetallista");
                        _xmlWrite.WriteEndElement();
                        _agregadoDetallista = false;
                    }
                    // When the committee type is exactly "Ejecutivo Estatal", an entity must have
                    // been added before the INE complement can close.
                    if (_agregadoIne)
                    {
                        if (_ineTipoComite == "Ejecutivo Estatal")
                        {
                            if (!_agregadoEntidad)
                            {
                                _codigoError = 300;
                                _mensajeError = "Si el tipo de comite es 'Ejecutivo Estatal' debe agregar una entidad.";
                                return;
                            }
                        }
                        cerrarNodo("nodosIne");
                        _xmlWrite.WriteEndElement();
                        _agregadoIne = false;
                    }
                    // The fuel account statement complement must have its concepts element;
                    // otherwise error 300 is set and the complement is left open.
                    if (_agregadoECC11)
                    {
                        if (!_agregadoConceptosECC11)
                        {
                            _codigoError = 300;
                            _mensajeError = "Debe agregar el nodo ConceptoEstadoDeCuentaCombustible antes de continuar.";
                            return;
                        }
                        cerrarNodo("nodosECC11");
                        _xmlWrite.WriteEndElement();
                        _agregadoECC11 = false;
                    }
                    if (_agregadoComercioExterior)
                    {
                        cerrarNodo("nodosCE");
                        _xmlWrite.WriteEndElement();
                        _agregadoComercioExterior = false;
                    }
                    return;
                // Destinatario is closed first, then an open Mercancia inside Mercancias, then
                // Mercancias.
                case "nodosCE":
                    if (_agregadoCEDestinatario)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoCEDestinatario = false;
                    }

                    if (_agregadoCEMercancias)
                    {
                        if (_agregadoCEMercancia)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoCEMercancia = false;
                        }
                        
                        _xmlWrite.WriteEndElement();
                        _agregadoCEMercancias = false;
                    }

                    return;
                case "nodosECC11":
                    if (_agregadoConceptosECC11)
                    {
                        cerrarNodo("nodosConECC11");
                        _xmlWrite.WriteEndElement();
                        _agregadoConceptosECC11 = false;
                    }
                    return;
                // Inside each concept, the Traslados element is required and is closed before the
                // concept; without it, error 300 is set.
                case "nodosConECC11":
                    if (_agregadoConceptoECC11)
                    {
                        if (_agregadoTrasladosECC11)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoTrasladosECC11 = false;
                        }
                        else
                        {
                            _codigoError = 300;
                            _mensajeError = "Debe agregar el nodo ecc11:Traslado antes de continuar";
                            return;
                        }
                        _xmlWrite.WriteEndElement();
                        _agregadoConceptoECC11 = false;
                    }
                    return;
                case "nodosDetallista":
                    if (_agregadoLineItem)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoLineItem = false;
                    }
                    return;
                case "nodosIne":
                    if (_agregadoEntidad)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoEntidad = false;
                    }
                    return;
                // DescInmuebles is closed first. Then each of the enajenante and adquiriente
                // blocks closes its optional copropietario child before itself.
                case "nodosNotarios":
                    if (_agregadoDescInmuebles)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoDescInmuebles = false;
                    }

                    if (_agregadoDatosEnajenante)
                    {
                        if (_agregadoEnajenantesCopSC)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoEnajenantesCopSC = false;
                        }

                        _xmlWrite.WriteEndElement();
                        _agregadoDatosEnajenante = false;
                    }

                    if (_agregadoDatosAdquiriente)
                    {
                        if (_agregadoAdquirienteCopSC)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoAdquirienteCopSC = false;
                        }

                        _xmlWrite.WriteEndElement();
                        _agregadoDatosAdquiriente = false;
                    }
                    return;
                // An open fuel concept needs its Determinados child, and two end tags close the
                // child and then the concept; without the child, error 326 is set.
                case "nodosCombustible":
                    if (_agregadoConceptoC)
                    {
                        if (_agregadoDeterminados)
                        {
                            _xmlWrite.WriteEndElement();
                            _agregadoDeterminados = false;

                            _xmlWrite.WriteEndElement();
                            _agregadoConceptoC = false;
                        }
                        else
                        {
                            _codigoError = 326;
                            _mensajeError = "Debe agregar el nodo Determinado antes de continuar.";
                            return;
                        }
                    }
                    return;
                // Closes the payroll children through "nodosNomina", then the payroll element
                // itself.
                case "nomina":
                    if (_agregadoNomina)
                    {
                        cerrarNodo("nodosNomina");
                        _xmlWrite.WriteEndElement();
                        _agregadoNomina = false;
                    }
                    return;
                case "nodosNomina":
                    if (_agregadoPercepciones)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoPercepciones = false;
                    }

                    if (_agregadoDeducciones)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoDeducciones = false;
                    }

                    if (_agregadoIncapacidades)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoIncapacidades = false;
                    }

                    if (_agregadoHorasExtras)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoHorasExtras = false;
                    }
                    return;
                 
                // Each open version 1.2 payroll section adds one end tag. Because of how
                // WriteEndElement works, the order of these checks does not change which element
                // each tag closes.
                case "nodosNomina12":
                    if (_agregadoEmisor12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoEmisor12 = false;
                    }

                    if (_agregadoReceptor12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoReceptor12 = false;
                    }

                    if (_agregadoPercepciones12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoPercepciones12 = false;
                    }

                    if (_agregadoPercepcion12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoPercepcion12 = false;
                    }

                    if (_agregadoDeducciones12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoDeducciones12 = false;
                    }

                    if (_agregadoOtrosPagos12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoOtrosPagos12 = false;
                    }

                    if (_agregadoOtroPago12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoOtroPago12 = false;
                    }
                    if (_agregadoIncapacidades12)
                    {
                        _xmlWrite.WriteEndElement();
                        _agregadoIncapacidades12 = false;
                    }
                    return;
            }
        }

        /// <summary>
        /// Does the same conversion as CodificarABase64, but any exception, such as on null input,
        /// gives "".
        /// </summary>
        private string EncodeBase64(string cadena_xml)
        {
            try
            {
                byte[] buffer = Encoding.UTF8.GetBytes(cadena_xml);
                return Convert.ToBase64String(buffer);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Cuts the addenda out of cadena_xml and stores it in _Addenda together with the root
        /// closing tag, ready for PegarAddenda.
        /// </summary>
        public string QuitarAddenda (string cadena_xml)
        {
            try
            {
                // The greedy pattern spans from the first Addenda opening tag to a closing tag
                // that is followed only by whitespace and "</cfdi:Comprobante>". The match ignores
                // case and accepts the tag with or without the cfdi prefix.
                string encontrada = System.Text.RegularExpressions.Regex.Match(cadena_xml, @"<(cfdi:)?Addenda>(.|\s)*</(cfdi:)?Addenda>\s*</cfdi:Comprobante>", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
                // Unprefixed Addenda tags are rewritten with the cfdi prefix so the stored text
                // matches what PegarAddenda re-inserts. The text removed below is the one found.
                _Addenda = encontrada.Replace("<Addenda>", "<cfdi:Addenda>");
                _Addenda = _Addenda.Replace("</Addenda>", "</cfdi:Addenda>");
                // The matched text includes the root closing tag, so that tag is appended again
                // after the removal. With no match, the text is empty, String.Replace throws on an
                // empty old value, and the catch returns the input unchanged. This way a document
                // without an addenda never gets a second closing tag.
                return cadena_xml.Replace(encontrada, "") + "</cfdi:Comprobante>";
            }
            catch
            {
                // Any exception, including the empty-match case, leaves the input unchanged.
                return cadena_xml;
            }
        }

        /// <summary>
        /// Decodes the stamped reply from Base64 and UTF-8 and puts the stored addenda back.
        /// Invalid Base64 throws FormatException, and in the stamping methods this call is outside
        /// their try block.
        /// </summary>
        public string PegarAddenda(string b64)
        {
            byte[] bytes = Convert.FromBase64String(b64);
            string xml = System.Text.Encoding.UTF8.GetString(bytes);

            // The stored text replaces the root closing tag itself, so it must end with
            // "</cfdi:Comprobante>". QuitarAddenda's stored text does; text set through
            // AgregarAddenda needs the same ending, or the result has no root closing tag.
            if (string.IsNullOrEmpty(_Addenda))
                return xml;
            else
                return xml.Replace("</cfdi:Comprobante>", _Addenda);
        }

        /// <summary>
        /// Replaces whatever QuitarAddenda stored. The value is used the next time PegarAddenda
        /// runs, as the replacement for the root closing tag.
        /// </summary>
        public void AgregarAddenda(string addenda)
        {
            _Addenda = addenda;
        }
        
    }
}
