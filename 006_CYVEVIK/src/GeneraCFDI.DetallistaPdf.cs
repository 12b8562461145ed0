/*
 * Writes the detallista complement nodes of the invoice XML through the shared writer `_xmlWrite`.
 * It also turns a stamped invoice XML into a PDF using a Crystal Reports template, and builds the
 * invoice's QR image. Every method reports failure through `_codigoError` and `_mensajeError`
 * instead of throwing. Once `_mensajeError` is non-empty, the `agregar*` methods return without
 * writing, and `GenerarPdf` skips writing the file. `GenerarPdfCadena` stores the raw XML in
 * `_xmlTimbrado` before calling `GenerarQrCode`, which reads that field and caches the seal in
 * `_sello`. The PDF path flows from the file overload to the byte overload, then to
 * `GenerarPdfCadena`, which loads the XML into a `DataSet`, enriches it, and exports it through
 * the report.
 */
using System;
using CFDI_GenCodigo;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Data;
using System.Data.SqlClient;
using System.Web.Services;
using System.Web;
using System.Linq;
using System.Xml.XPath;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region Complemento InvoiceCreator
        /// <summary>
        /// Emits `detallista:InvoiceCreator` with an optional gln, an optional
        /// alternatePartyIdentification, and an optional nameAndAddress group. An empty string for
        /// a field means that field is not supplied.
        /// </summary>
        public void agregarInvoiceCreator(string gln, string type, string idSecundariaEmisor, string name, string streetAddressOne, string city, string postalCode)
        {
            // These three guards are shared by every `agregar*` method. A previously recorded
            // error, or either of the `_agregadoDetallista` / `_agregadoBuyer` flags being false,
            // makes the call return silently with nothing written. So these calls only take effect
            // after whatever sets both flags has run.
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if(!_agregadoBuyer)
                return;
            // Passing seven empty strings is an error (code 253), not a request to skip the node.
            // At least one value must be supplied.
            if(gln == "" && type == "" && idSecundariaEmisor == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "") {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: Todos los parámetros están vacíos.";
                return;
            }
            //Validacion de tamaño de campos
            if(gln != "") {
                // The GLN length is checked on the untrimmed string, so it must be exactly 13
                // characters. A 12-digit value fails, and so does a 13-digit value with trailing
                // spaces.
                if (gln.Length != 13) {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo GLN debe tener una longitud de 13 caracteres.";
                    return;
                }
            }            
            // Type and secondary id form a pair. If either one is given, type must be exactly "VA"
            // or "IA" (case-sensitive) and the id must be non-empty. For example, type "" with id
            // "X1" is rejected by the type check.
            if(type != "" || idSecundariaEmisor != "") {
                if(type != "VA" && type != "IA") {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Type debe ser 'VA' o 'IA'.";
                    return;
                }
                if(idSecundariaEmisor == "") {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Identificación Secundaria del Emisor no puede quedar vacío.";
                    return;
                }
            }
            //Escritura nodos
           
            _xmlWrite.WriteStartElement("detallista:InvoiceCreator");
            // Validation above compared raw strings, but output decisions use `Trim()`. A value
            // made only of spaces passes the emptiness checks yet produces no element.
            if (gln.Trim() != "") {
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
            }
            if(type.Trim() != "") {
                _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
                _xmlWrite.WriteAttributeString("type", type);
                _xmlWrite.WriteValue(idSecundariaEmisor);
                _xmlWrite.WriteEndElement();
            }
            // The `nameAndAddress` wrapper is opened only when at least one of its four children
            // has non-blank text, so an empty wrapper is never written.
            if(name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "" || postalCode.Trim() != "") {
                _xmlWrite.WriteStartElement("detallista:nameAndAddress");
                if (name.Trim() != "") {
                    _xmlWrite.WriteStartElement("detallista:name");
                    _xmlWrite.WriteValue(name);
                    _xmlWrite.WriteEndElement();
                }
                if (streetAddressOne.Trim() != "") {
                    _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                    _xmlWrite.WriteValue(streetAddressOne);
                    _xmlWrite.WriteEndElement();
                }
                if (city.Trim() != "") {
                    _xmlWrite.WriteStartElement("detallista:city");
                    _xmlWrite.WriteValue(city);
                    _xmlWrite.WriteEndElement();
                }
                if (postalCode.Trim() != "") {
                    _xmlWrite.WriteStartElement("detallista:postalCode");
                    _xmlWrite.WriteValue(postalCode);
                    _xmlWrite.WriteEndElement();
                }
                
                _xmlWrite.WriteEndElement();
            }
            // Closes `InvoiceCreator`. Each `WriteStartElement` above is matched by exactly one
            // `WriteEndElement` on every branch, which keeps the writer's nesting balanced for
            // later callers.
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Emits `detallista:Customs` holding a single gln. An empty gln is not an error here:
        /// nothing is written and no error code is set.
        /// </summary>
        public void agregarCustoms(string gln)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
           
            //Validaciones de tamaño de campos
            if (gln != "")
            {
                if (gln.Length != 13)
                {
                    _codigoError = 253;
                    _mensajeError = "Parámetros incorrectos Nodo Customs: El campo GLN debe tener una longitud de 13 caracteres.";
                    return;
                }
            }

            //Escritura nodos
            if (gln.Trim() != "")
            {
                // Both elements are opened and closed together, so `Customs` is written with its
                // gln child or not at all.
                _xmlWrite.WriteStartElement("detallista:Customs");
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Emits `detallista:currency`, with the ISO code as an attribute, a currencyFunction child
        /// and an optional rateOfChange. Errors use code 261.
        /// </summary>
        public void agregarCurrency(string currencyIsoCode, string funcionDivisa, double tasaCambio)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;

            // The checks are exact and case-sensitive. "mxn" or "EUR" is rejected, and so is an
            // empty string, so both the code and the function are mandatory.
            if (currencyIsoCode != "MXN" && currencyIsoCode != "XEU" && currencyIsoCode != "USD") {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Currency ISO Code debe ser 'MXN', 'XEU' o 'USD'.";
                return;
            }if (funcionDivisa != "BILLING_CURRENCY" && funcionDivisa != "PRICE_CURRENCY" && funcionDivisa != "PAYMENT_CURRENCY") {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Función Divisa debe ser 'BILLING_CURRENCY', 'PRICE_CURRENCY' o 'PAYMENT_CURRENCY'.";
                return;
            }
            _xmlWrite.WriteStartElement("detallista:currency");
            _xmlWrite.WriteAttributeString("currencyISOCode", currencyIsoCode);
            _xmlWrite.WriteStartElement("detallista:currencyFunction");
            // `WriteNmToken` writes the function as an XML name token. The three allowed values
            // contain only letters and underscores, so they satisfy it.
            _xmlWrite.WriteNmToken(funcionDivisa);
            _xmlWrite.WriteEndElement();
            // A rate of exactly 0 is treated as absent and rateOfChange is omitted. Any other
            // value, negative included, is written via `FormatoNumero` with `_decimales` decimals.
            if (tasaCambio != 0) {
                _xmlWrite.WriteStartElement("detallista:rateOfChange");
                _xmlWrite.WriteValue(FormatoNumero(tasaCambio, _decimales));
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Emits `detallista:paymentTerms`. Event and relation time become attributes, `netPayment`
        /// can carry a nested day count, and `discountPayment` carries a percentage. Validation
        /// errors use code 262, and all checks finish before anything is written.
        /// </summary>
        public void agregarPaymentTerms(string paymentTermsEvent, string paymentTermsRelationTime, string netPaymentTermsType, string timePeriod, string numPeriodos, string discountType, string percentage)
        {
            if (_mensajeError != "")
                return;
            if (!_agregadoDetallista)
                return;
            if (!_agregadoBuyer)
                return;
            // As in `InvoiceCreator`, all seven values empty is rejected rather than skipped.
            if (paymentTermsEvent == "" && paymentTermsRelationTime == "" && netPaymentTermsType == "" && timePeriod == "" && numPeriodos == "" && discountType == "" && percentage == "") {
                _codigoError = 262;
                _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: Todos los atributos están vacíos.";
                return;
            }
            if (paymentTermsEvent != "") {
                if (paymentTermsEvent != "DATE_OF_INVOICE" && paymentTermsEvent != "EFFECTIVE_DATE") {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Event debe ser 'DATE_OF_INVOICE' o 'EFFECTIVE_DATE'.";
                    return;
                }
            }
            if (paymentTermsRelationTime != "") {
                if (paymentTermsRelationTime != "REFERENCE_AFTER") {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Relation Time debe ser 'REFERENCE_AFTER'.";
                    return;
                }
            }
            if (netPaymentTermsType != "") {
                if (netPaymentTermsType != "BASIC_NET" && netPaymentTermsType != "END_OF_MONTH" && netPaymentTermsType != "BASIC_DISCOUNT_OFFERED") {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms:El campo Net Payment Terms Type debe ser 'BASIC_NET', 'END_OF_MONTH' o 'BASIC_DISCOUNT_OFFERED'.";
                    return;
                }
            }
            // Time period and count are validated as a pair. For example, timePeriod "" with
            // numPeriodos "30" fails because the period must be "DAYS". Likewise "DAYS" with
            // numPeriodos "" fails the length check.
            if(timePeriod != "" || numPeriodos != "") {
                if (timePeriod != "DAYS") {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Time Period debe ser 'DAYS'.";
                    return;
                }
                // Only the character count is checked (1 to 5), not numeric content. So "30" and
                // "abcde" both pass.
                if(numPeriodos.Length<1 || numPeriodos.Length > 5) {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Número de Periodos (value) debe tener una longitud de entre 1 y 5 caracteres.";
                    return;
                }
            }
            // Discount type and percentage are also a pair. Supplying either requires a valid type
            // (the literal values as listed) and a percentage of 1 to 5 characters.
            if (discountType != "" || percentage != "") {
                if(discountType != "ALLOWNCE_BY_PAYMENT_ON_TIME" && discountType != "SANCTION") {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Discount Type debe ser 'ALLOWNCE_BY_PAYMENT_ON_TIME' o 'SANCTION'.";
                    return;
                }
                if (percentage.Length < 1 || percentage.Length > 5) {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Percentage debe tener una longitud de entre 1 y 5 caracteres.";
                    return;
                }
                // `VerifyNMTOKEN` throws `XmlException` for strings with spaces or other non-name
                // characters. "5.5" passes, while "5 %" is turned into a 262 error instead of
                // failing later in `WriteNmToken`.
                try {
                    System.Xml.XmlConvert.VerifyNMTOKEN(percentage);
                } catch (System.Xml.XmlException) {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Percentage no tiene un formato válido.";
                    return;
                }
            }
            _xmlWrite.WriteStartElement("detallista:paymentTerms");
            if (paymentTermsEvent.Trim() != "") _xmlWrite.WriteAttributeString("paymentTermsEvent", paymentTermsEvent);
            // The attribute is written with the capitalised name "PaymentTermsRelationTime",
            // unlike the other camel-case attribute names.
            if (paymentTermsRelationTime.Trim() != "") _xmlWrite.WriteAttributeString("PaymentTermsRelationTime", paymentTermsRelationTime);
            if(netPaymentTermsType.Trim() != "") {
                _xmlWrite.WriteStartElement("detallista:netPayment");
                _xmlWrite.WriteAttributeString("netPaymentTermsType", netPaymentTermsType);
                // `paymentTimePeriod` is nested inside `netPayment`. A validated
                // timePeriod/numPeriodos pair is therefore written only when `netPaymentTermsType`
                // is also non-blank.
                if(timePeriod.Trim() != "") {
                    _xmlWrite.WriteStartElement("detallista:paymentTimePeriod");
                    _xmlWrite.WriteStartElement("detallista:timePeriodDue");
                    _xmlWrite.WriteAttributeString("timePeriod", timePeriod);
                    _xmlWrite.WriteStartElement("detallista:value");
                    _xmlWrite.WriteValue(numPeriodos);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
                _xmlWrite.WriteEndElement();
            }
            // Output is keyed on `discountType` only. Validation already guarantees that a
            // percentage accompanies it.
            if(discountType.Trim() != "") {
                _xmlWrite.WriteStartElement("detallista:discountPayment");
                _xmlWrite.WriteAttributeString("discountType", discountType);
                _xmlWrite.WriteStartElement("detallista:percentage");
                _xmlWrite.WriteNmToken(percentage);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
        }

        #endregion

        #region PDF

        /// <summary>
        /// Genera pdf a partir de un archivo que debe contener un xml valido
        /// </summary>
        /// <param name="ArchivoXml">Archivo que contiene el texto del xml</param>
        /// <param name="RutaLogotipo">Ruta de la imagen que se desea poner en el encabezado</param>
        /// <param name="Vigencia">Vigencia del comprobante</param>
        /// <param name="Observacion">Texto que sirve para indicar si el comprobante es parcialidad o es liquidación</param>
        /// <param name="Telefono">Teléfono que se mostrará en el pdf</param>
        /// <param name="Correo">Correo que se mostrará en el pdf</param>
        /// <param name="NombreArchivoPDF">Ruta donde se guardará el archivo pdf</param>
        /// <param name="RutaReporte">Ruta en la que se encuentra el reporte del pdf</param>
        public void GenerarPdf(string ArchivoXml, string RutaLogotipo, bool Vigencia, string Observacion, string Telefono, string Correo, string NombreArchivoPDF, string RutaReporte)
        {
            // File-based entry point: it checks that the XML file exists, loads optional logo
            // bytes, then delegates to the byte-array overload with the same XML path.
            if (!File.Exists(ArchivoXml))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: El archivo XML no existe";
                return;
            }

            // Defaults used when no logo file exists. An empty array makes `GenerarPdfCadena` skip
            // logo resizing.
            byte[] arrLogoTipo = new byte[0];
            string strCadenaXML = "";
            try
            {
                // A missing logo path is not an error; the PDF is produced without a logo.
                if (File.Exists(RutaLogotipo))
                    arrLogoTipo = File.ReadAllBytes(RutaLogotipo);
                strCadenaXML = File.ReadAllText(ArchivoXml);
            }
            catch (Exception ex)
            {
                // Execution continues after the catch. Because `_mensajeError` is now set, the
                // overload below may still run the report, but it will not write the PDF file.
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: No se pudo cargar el logotipo: " + ex.Message;
            }
            // The first argument is the XML path, not text. The byte-array overload reads the file
            // itself.
            GenerarPdf(ArchivoXml, arrLogoTipo, Vigencia, Observacion, Telefono, Correo, NombreArchivoPDF, RutaReporte);
        }

        /// <summary>
        /// Genera pdf a partir de un archivo que debe contener un xml valido y además agrega el logotipo
        /// </summary>
        /// <param name="ArchivoXML">Archivo que contiene en texto del xml</param>
        /// <param name="LogoTipo">Logotipo para poner en el reporte</param>
        /// <param name="Vigencia">Vigencia del comprobante</param>
        /// <param name="Observacion">Texto que sirve para indicar si el comprobante es parcialidad o es liquidación</param>
        /// <param name="Telefono">Teléfono que se mostrará en el pdf</param>
        /// <param name="Correo">Correo que se mostrará en el pdf</param>
        /// <param name="NombreArchivoPDF">Ruta donde se guardará el archivo pdf</param>
        /// <param name="RutaReporte">Ruta en la que se encuentra el reporte del pdf</param>
        public void GenerarPdf(string ArchivoXML, byte[] LogoTipo, bool Vigencia, string Observacion, string Telefono, string Correo, string NombreArchivoPDF, string RutaReporte)
        {
            // Checks the report template and the XML path, reads the XML text, renders it with
            // `GenerarPdfCadena`, and writes the bytes to `NombreArchivoPDF`.
            if (!File.Exists(RutaReporte))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: el archivo reporte no existe";
                return;
            }

            if (string.IsNullOrEmpty(ArchivoXML))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: La cadena de XMl está vacía";
                return;
            }
            // `ReadAllText` is not wrapped in try/catch here, so an unreadable file throws to the
            // caller instead of setting an error code.
            string strCadenaXML = System.IO.File.ReadAllText(ArchivoXML);
            byte[] arrPDF = GenerarPdfCadena(strCadenaXML, LogoTipo, Vigencia, Observacion, Telefono, Correo, RutaReporte);

            // The file is written only when no error is recorded. This includes errors recorded
            // before this call, so a stale `_mensajeError` also suppresses the write.
            if (_mensajeError == "")
            {
                File.WriteAllBytes(NombreArchivoPDF, arrPDF);
            }
        }

        /// <summary>
        /// Renders XML text to PDF bytes. It returns an empty array (after setting code 505) when
        /// the report file is missing, the text is empty, the `DataSet` cannot be built, or the
        /// report fails to load.
        /// </summary>
        public byte[] GenerarPdfCadena(string strCadenaXML, byte[] LogoTipo, bool Vigencia, string Observacion, string Telefono, string Correo, string RutaReporte)
        {
            byte[] arrPDF = new byte[0];
            if (!File.Exists(RutaReporte))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: el archivo reporte no existe";
                return arrPDF;
            }

            if (string.IsNullOrEmpty(strCadenaXML))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: La cadena de XML está vacía";
                return arrPDF;
            }
            DataSet dsDatos = new DataSet();
            try
            {
                // `_xmlTimbrado` must hold the original, unmodified text. `GenerarQrCode` reads it
                // below, and the renames that follow apply only to the local copy.
                _xmlTimbrado = strCadenaXML;
                //Los nodos Emisor y Receptor de la nómina se renombran
                strCadenaXML = strCadenaXML.Replace("<nomina12:Emisor", "<nomina12:EmisorN");
                // Only opening tags are rewritten; closing tags such as `</nomina12:Emisor>` keep
                // their old names. Later code relies on the table being named `ReceptorN`.
                strCadenaXML = strCadenaXML.Replace("<nomina12:Receptor", "<nomina12:ReceptorN");

                //Remplazar Concepto con Impuestos en versión 3.3
                if (strCadenaXML.Contains("Version=\"3.3\"")) {
                    // If either Conceptos tag is missing, `IndexOf` returns -1, and `Substring`
                    // throws into the catch below, producing a 505 error.
                    int inicioPartes = strCadenaXML.IndexOf("<cfdi:Conceptos>");
                    // 17 is the length of "</cfdi:Conceptos>", so the slice ends just after the
                    // closing tag.
                    int finPartes = strCadenaXML.IndexOf("</cfdi:Conceptos>") + 17;
                    string partes = strCadenaXML.Substring(inicioPartes, finPartes - inicioPartes);
                    // Inside the items only, tax elements get "Concepto" suffixes. `ReadXml` then
                    // builds separate tables for per-item taxes and document-level
                    // `Impuestos`/`Traslados`/`Retenciones` rather than mixing them under one
                    // name.
                    string sbp = partes.Replace("<cfdi:Traslados>", "<cfdi:TrasladosConcepto>");
                    sbp = sbp.Replace("</cfdi:Traslados>", "</cfdi:TrasladosConcepto>");
                    sbp = sbp.Replace("<cfdi:Traslado ", "<cfdi:TrasladoConcepto ");
                    sbp = sbp.Replace("</cfdi:Traslado>", "</cfdi:TrasladoConcepto>");
                    sbp = sbp.Replace("<cfdi:Retenciones>", "<cfdi:RetencionesConcepto>");
                    sbp = sbp.Replace("</cfdi:Retenciones>", "</cfdi:RetencionesConcepto>");
                    sbp = sbp.Replace("<cfdi:Retencion ", "<cfdi:RetencionConcepto ");
                    sbp = sbp.Replace("</cfdi:Retencion>", "</cfdi:RetencionConcepto>");
                    sbp = sbp.Replace("<cfdi:Impuestos>", "<cfdi:ImpuestosConcepto>");
                    sbp = sbp.Replace("</cfdi:Impuestos>", "</cfdi:ImpuestosConcepto>");
                    // Replaces the original items block with the renamed copy. The block text is
                    // unique within the document, so only that region changes.
                    strCadenaXML = strCadenaXML.Replace(partes, sbp);
                }
                
                
                var byteArray = Encoding.UTF8.GetBytes(strCadenaXML);
                var stream = new MemoryStream(byteArray);
                // `ReadXml` infers one table per repeated or attribute-bearing element, each named
                // by its local name without prefix. It also infers `*_Id` columns linking parents
                // and children, which the later loops use.
                dsDatos.ReadXml(stream);

                //Columans para reporte
                dsDatos.Tables["Comprobante"].Columns.Add("Logo", Type.GetType("System.Byte[]"));
                // These columns have no XML source and are filled later for the report template.
                // `Comprobante` is assumed to have a row 0.
                dsDatos.Tables["Comprobante"].Columns.Add("QrCode", Type.GetType("System.Byte[]"));
                dsDatos.Tables["Comprobante"].Columns.Add("DineroLetra", Type.GetType("System.String"));
                dsDatos.Tables["Comprobante"].Columns.Add("estatus", Type.GetType("System.Boolean"));
                dsDatos.Tables["Comprobante"].Columns.Add("publicidad", Type.GetType("System.Boolean"));
                dsDatos.Tables["Comprobante"].Columns.Add("Observacion", Type.GetType("System.String"));
                dsDatos.Tables["Comprobante"].Columns.Add("Hipervinculo", Type.GetType("System.String"));
                
                // Provisional values: `estatus` is overwritten with `Vigencia` further down, and
                // `publicidad` stays false.
                dsDatos.Tables["Comprobante"].Rows[0]["estatus"] = true;
                dsDatos.Tables["Comprobante"].Rows[0]["publicidad"] = false;

                // Columns the template expects but that may be absent from the XML are added with
                // neutral defaults (0 and ""). The report then finds them whether or not the
                // attribute was present.
                if (!dsDatos.Tables["Comprobante"].Columns.Contains("descuento"))
                {
                    dsDatos.Tables["Comprobante"].Columns.Add("descuento", Type.GetType("System.Double"));
                    dsDatos.Tables["Comprobante"].Rows[0]["descuento"] = 0;
                }

                if(!dsDatos.Tables["Comprobante"].Columns.Contains("Moneda"))
                {
                    dsDatos.Tables["Comprobante"].Columns.Add("Moneda", Type.GetType("System.String"));
                    dsDatos.Tables["Comprobante"].Rows[0]["Moneda"] = "";
                }   

                dsDatos.Tables["Emisor"].Columns.Add("telefono", Type.GetType("System.String"));
                dsDatos.Tables["Emisor"].Columns.Add("correo", Type.GetType("System.String"));

                byte[] arrQRImagen = new byte[0];

                // Reads the lower-case "total" column. `double.Parse` uses the current culture,
                // and a parse failure lands in the catch as a 505 error.
                double importe = double.Parse(dsDatos.Tables["Comprobante"].Rows[0]["total"].ToString());
                
                //Generando Qr
                if (dsDatos.Tables.Contains("TimbreFiscalDigital"))
                {
                    dsDatos.Tables["TimbreFiscalDigital"].Columns.Add("TimbreFiscal", Type.GetType("System.String"));
                    // The QR is built only when the XML carries a `TimbreFiscalDigital`. Otherwise
                    // `arrQRImagen` stays an empty array.
                    arrQRImagen = GenerarQrCode();

                    //Cadena original TimbreFiscalDigital
                    string Leyenda = "";
                    
                    if(dsDatos.Tables["TimbreFiscalDigital"].Columns.Contains("Leyenda"))
                    {
                        if (dsDatos.Tables["TimbreFiscalDigital"].Columns.Contains("Leyenda"))
                            Leyenda = dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["Leyenda"].ToString() + "|";
                    }

                    // Example: UUID U, date D, provider P, no Leyenda, seal S, certificate C gives
                    // "||1.1|U|D|P|S|C||". When a Leyenda column exists, "L|" is inserted after P.
                    string CadenaOriginalTFD = "||1.1|"
                        + dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString() + "|"
                        + dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["FechaTimbrado"].ToString() + "|"
                        + dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["RfcProvCertif"].ToString() + "|"
                        + Leyenda
                        + dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["selloCFD"].ToString() + "|"
                        + dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["noCertificadoSAT"].ToString() + "||";

                    dsDatos.Tables["TimbreFiscalDigital"].Rows[0]["TimbreFiscal"] = CadenaOriginalTFD;
                    


                }

                // When the XML produced no item id column, items are numbered 1..n in row order,
                // giving the matching loop below an id to compare against.
                if (!dsDatos.Tables["Concepto"].Columns.Contains("Concepto_Id"))
                {
                    dsDatos.Tables["Concepto"].Columns.Add("Concepto_Id", Type.GetType("System.Int32"));
                    for (int i = 0; i < dsDatos.Tables["Concepto"].Rows.Count; i++)
                    {
                        dsDatos.Tables["Concepto"].Rows[i]["Concepto_Id"] = i + 1;
                    }
                }

                // The added `Impuesto` column stays null for items that have no matching tax row.
                dsDatos.Tables["Concepto"].Columns.Add("Impuesto", Type.GetType("System.String"));

                // For each item, the Impuesto of its first matching transfer is taken. If there is
                // none, its first matching withholding is used. The match found is written to the
                // Impuesto column.
                for (int i = 0; i < dsDatos.Tables["Concepto"].Rows.Count; i++)
                {
                    // The item's id is compared as text against the tax tables' link ids, so "1"
                    // matches "1". Once `Impuesto` is non-empty, the remaining rows are skipped.
                    string ConceptoID = dsDatos.Tables["Concepto"].Rows[i]["Concepto_Id"].ToString();
                    string Impuesto = "";
                    if (dsDatos.Tables.Contains("TrasladoConcepto"))
                    {
                        for (int j = 0; j < dsDatos.Tables["TrasladoConcepto"].Rows.Count; j++)
                        {
                            //TrasladosConcepto_Id
                            if (Impuesto == "")
                            {
                                if (dsDatos.Tables["TrasladoConcepto"].Rows[j]["TrasladosConcepto_Id"].ToString() == ConceptoID)
                                {
                                    Impuesto = dsDatos.Tables["TrasladoConcepto"].Rows[j]["Impuesto"].ToString();

                                    dsDatos.Tables["Concepto"].Rows[i]["Impuesto"] = Impuesto;
                                }
                            }
                        }
                    }
                    if (Impuesto == "")
                    {
                        if (dsDatos.Tables.Contains("RetencionConcepto"))
                        {
                            for (int j = 0; j < dsDatos.Tables["RetencionConcepto"].Rows.Count; j++)
                            {
                                //RetencionesConcepto_Id
                                if (Impuesto == "")
                                {
                                    if (dsDatos.Tables["RetencionConcepto"].Rows[j]["RetencionesConcepto_Id"].ToString() == ConceptoID)
                                    {
                                        Impuesto = dsDatos.Tables["RetencionConcepto"].Rows[j]["Impuesto"].ToString();

                                        dsDatos.Tables["Concepto"].Rows[i]["Impuesto"] = Impuesto;
                                    }
                                }
                            }
                        }
                    }
                }

                //CfdiRelacionado

                if (dsDatos.Tables.Contains("CfdiRelacionados"))
                {
                    // The related UUIDs are joined into one comma-separated string on the single
                    // `CfdiRelacionados` row. Example: "A, B, C" for three rows.
                    dsDatos.Tables["CfdiRelacionados"].Columns.Add("CfdiRelacionadosTexto");
                    if (dsDatos.Tables.Contains("CfdiRelacionado"))
                    {
                        string CfdiRelacionados = "";
                        for (int i = 0; i < dsDatos.Tables["CfdiRelacionado"].Rows.Count; i++)
                        {
                            if (i == 0)
                                CfdiRelacionados = dsDatos.Tables["CfdiRelacionado"].Rows[i]["UUID"].ToString();
                            else
                                CfdiRelacionados += ", " + dsDatos.Tables["CfdiRelacionado"].Rows[i]["UUID"].ToString();
                        }

                        dsDatos.Tables["CfdiRelacionados"].Rows[0]["CfdiRelacionadosTexto"] = CfdiRelacionados;
                    }
                }

                //nomina
                if (dsDatos.Tables.Contains("Nomina"))
                {
                    // For payroll XML, employee attributes the template expects are added as empty
                    // strings when absent. This requires a `ReceptorN` table, which exists because
                    // of the rename above.
                    if (!dsDatos.Tables["ReceptorN"].Columns.Contains("TipoJornada"))
                    {
                        dsDatos.Tables["ReceptorN"].Columns.Add("TipoJornada", Type.GetType("System.String"));
                        dsDatos.Tables["ReceptorN"].Rows[0]["TipoJornada"] = "";
                    }

                    if (!dsDatos.Tables["ReceptorN"].Columns.Contains("RiesgoPuesto"))
                    {
                        dsDatos.Tables["ReceptorN"].Columns.Add("RiesgoPuesto", Type.GetType("System.String"));
                        dsDatos.Tables["ReceptorN"].Rows[0]["RiesgoPuesto"] = "";
                    }

                    if (!dsDatos.Tables["ReceptorN"].Columns.Contains("Banco"))
                    {
                        dsDatos.Tables["ReceptorN"].Columns.Add("Banco", Type.GetType("System.String"));
                        dsDatos.Tables["ReceptorN"].Rows[0]["Banco"] = "";
                    }
                }

                

                // 2 selects dollars and 1 everything else for `NumeroALetras`. "USD" is compared
                // case-sensitively, while "DOLAR" and "DLL" are compared after `ToUpper`.
                int Moneda = 1;
                if (dsDatos.Tables["Comprobante"].Rows[0]["Moneda"].ToString() == "USD" || dsDatos.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DOLAR" || dsDatos.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DLL")
                {
                    Moneda = 2;
                }

                dsDatos.Tables["Comprobante"].Rows[0]["Logo"] = LogoTipo;
                dsDatos.Tables["Comprobante"].Rows[0]["QrCode"] = arrQRImagen;
                // The amount in words comes from the same total parsed into `importe` above.
                dsDatos.Tables["Comprobante"].Rows[0]["DineroLetra"] = NumeroALetras(importe, Moneda);
                dsDatos.Tables["Comprobante"].Rows[0]["Observacion"] = Observacion;
                dsDatos.Tables["Comprobante"].Rows[0]["estatus"] = Vigencia;
                dsDatos.Tables["Emisor"].Rows[0]["telefono"] = Telefono;
                dsDatos.Tables["Emisor"].Rows[0]["correo"] = Correo;

                // `Hipervinculo` is filled only when `_usuarioPayPal` is set. It joins that user
                // with the total in fixed-point "F" format, for example 1234.5 becomes "1234.50"
                // under a culture with two default decimals.
                if (!String.IsNullOrEmpty(_usuarioPayPal))
                {
                    double totalOperacion = double.Parse(dsDatos.Tables["Comprobante"].Rows[0]["total"].ToString());
                    dsDatos.Tables["Comprobante"].Rows[0]["Hipervinculo"] = "https://www.paypal.me/" + _usuarioPayPal + "/" + totalOperacion.ToString("F");
                }

            }
            catch (Exception e)
            {

                // Any failure while shaping the `DataSet` (missing table, bad number, bad XML)
                // ends here with code 505 and an empty result.
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: error al cargar el Dataset, " + e.Message;
                return arrPDF;
            }

            //Cargando reporte
            ReportDocument myReportDocument = new ReportDocument();
            try
            {
                // `Load` failures return early with 505. The report document is not disposed on
                // this path.
                myReportDocument.Load(RutaReporte);
            }
            catch (Exception e)
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: error al cargar el reporte, " + e.Message;
                return arrPDF;
            }

            //Buscando logotipo y ajustando tamaño
            if (LogoTipo != null && LogoTipo.Length > 0)
            {
                try
                {
                    MemoryStream myMemoryStream = new MemoryStream(LogoTipo);
                    System.Drawing.Image image = System.Drawing.Image.FromStream(myMemoryStream);

                    // The template must contain a `SeccionEncabezado` section with a `Logotipo`
                    // object; otherwise the exception is swallowed by the empty catch and the logo
                    // keeps its template size.
                    double reporteAnchoLogo = myReportDocument.ReportDefinition.Sections["SeccionEncabezado"].ReportObjects["Logotipo"].Width;
                    double reporteAltoLogo = myReportDocument.ReportDefinition.Sections["SeccionEncabezado"].ReportObjects["Logotipo"].Height;

                    // The logo is fitted inside the box, keeping its aspect ratio. Box 2000×1000
                    // with a 400×100 image: 400×(1000/100)=4000 is not less than 2000, so height
                    // becomes 100×(2000/400)=500. With a 100×400 image: 100×(1000/400)=250, so
                    // width becomes 250.
                    if (image.Width * (reporteAltoLogo / image.Height) < reporteAnchoLogo)
                    {
                        if (image.Height > 0)
                        {
                            myReportDocument.ReportDefinition.Sections["SeccionEncabezado"].ReportObjects["Logotipo"].Width = (int)(image.Width * (reporteAltoLogo / image.Height));
                        }
                    }
                    else
                    {
                        if (image.Width > 0)
                        {
                            myReportDocument.ReportDefinition.Sections["SeccionEncabezado"].ReportObjects["Logotipo"].Height = (int)(image.Height * (reporteAnchoLogo / image.Width));
                        }
                    }

                    dsDatos.Tables["Comprobante"].Rows[0]["Logo"] = LogoTipo;

                    myMemoryStream.Close();
                    myMemoryStream.Dispose();
                }
                catch { }
            }

            //Generando datos
            try
            {
                // The `DataSet` table names must match what the template expects; the renames and
                // added columns above exist to produce that shape.
                myReportDocument.SetDataSource(dsDatos);

                Stream myStream = myReportDocument.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);
                // `ExportToStream` returns a stream, which is copied into a byte array before the
                // report and stream are closed.
                arrPDF = ReadFully(myStream);

                myReportDocument.Close();
                myReportDocument.Dispose();
                dsDatos.Dispose();

                myStream.Close();
                myStream.Dispose();

                GC.Collect();
            }
            catch (Exception e)
            {
                // An export failure records 505, and `arrPDF` keeps whatever value it had,
                // normally the empty array.
                _mensajeError = "Error al generar el PDF: " + e.Message;
                _codigoError = 505;
            }

            return arrPDF;
        }

        /// <summary>
        /// Función que obtiene un array de bytes a partir de un stream
        /// </summary>
        /// <param name="input">Stream del que se desea obtener el arreglo de bytes</param>
        /// <returns>Arreglo de bytes</returns>
        private static byte[] ReadFully(Stream input)
        {
            // Copies the stream in 16 KB chunks until `Read` returns 0, then returns everything
            // written. An empty stream yields an empty array.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Función que regresa la imagen del código QR de el xml que está cargado
        /// </summary>
        /// <returns>Imagen QR</returns>
        public byte[] GenerarQrCode()
        {
            // Requires that `_xmlTimbrado` already holds stamped XML. On unstamped text it records
            // code 500 and returns null instead of an image.
            if (_xmlTimbrado.Contains("<tfd:TimbreFiscalDigital"))
            {
                

                // Version 3.3 reads capitalised attributes (Rfc, Total, Sello). Other versions
                // read lower-case ones, and the two branches build their QR text in different
                // layouts.
                if (_xmlTimbrado.Contains("Version=\"3.3\""))
                {
                    string Rfc = LeerValorXML(_xmlTimbrado, "Rfc", "Emisor");
                    string rfcDelReceptor = LeerValorXML(_xmlTimbrado, "Rfc", "Receptor");
                    double Total = double.Parse(LeerValorXML(_xmlTimbrado, "Total","Comprobante"));
                    string UUID = LeerValorXML(_xmlTimbrado, "UUID", "TimbreFiscalDigital");

                    if (_sello == null || _sello == "")
                        _sello = LeerValorXML(_xmlTimbrado, "Sello", "Comprobante");
                    // `fe` is the last 8 characters of the seal. `_sello` is read from the XML
                    // only when empty, so a value cached from an earlier document is reused.
                    string fe = _sello.Substring(_sello.Length - 8, 8);
                    // Example: total 123.4 becomes "123.400000" via `ValidaNumero`, then
                    // `PadLeft(17, '0')` gives "0000000123.400000".
                    string TotalStr = ValidaNumero(Total, 6).Trim();
                    TotalStr = TotalStr.Trim().PadLeft(17, '0');
                    // The 3.3 text is the verification address followed by id, fe, re, rr and tt
                    // query parameters.
                    string textoQr = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=" + UUID + "&fe=" + fe + "&re=" + Rfc + "&rr=" + rfcDelReceptor + "&tt=" + TotalStr;
                    return ConvertirQrCode(textoQr);
                }
                else
                {
                    string Rfc = LeerValorXML(_xmlTimbrado, "rfc", "Emisor");
                    string rfcDelReceptor = LeerValorXML(_xmlTimbrado, "rfc", "Receptor");
                    double Total = double.Parse(LeerValorXML(_xmlTimbrado, "total", "Comprobante"));
                    string UUID = LeerValorXML(_xmlTimbrado, "UUID", "TimbreFiscalDigital");

                    if (_sello == null || _sello == "")
                        _sello = LeerValorXML(_xmlTimbrado, "sello", "Comprobante");
                    string fe = _sello.Substring(_sello.Length - 8, 8);
                    string TotalStr = ValidaNumero(Total, 6).Trim();
                    TotalStr = TotalStr.Trim().PadLeft(17, '0');
                    // For older versions the text is only a query string with re, rr, tt and id,
                    // without an address or the seal fragment.
                    string textoQr = "?re=" + Rfc + "&rr=" + rfcDelReceptor + "&tt=" + TotalStr + "&id=" + UUID;
                    return ConvertirQrCode(textoQr);
                }
                
            }
            else
            {
                _codigoError = 500;
                _mensajeError = "El XML no está timbrado";
                return null;
            }
        }

        /// <summary>
        /// Función que genera la imagen en arreglo de bytes de la cadena de texto pasada por parámetro
        /// </summary>
        /// <param name="strQrCode">Cadena de texto a partir de la cual se creará el qr</param>
        /// <returns>Imagen en arreglo de bytes</returns>
        public byte[] ConvertirQrCode(string strQrCode)
        {
            try
            {
                // Encodes with the highest error-correction level into a fixed 400-pixel image
                // with no quiet-zone margin, rendered black on white as JPEG. Any failure sets
                // code 500 and returns null.
                QrEncoder qrEncoder = new QrEncoder(ErrorCorrectionLevel.H);
                ISizeCalculation myFixedCodeSize = new FixedCodeSize(400, QuietZoneModules .Zero);
                QrCode qrCode = qrEncoder.Encode(strQrCode);
                GraphicsRenderer renderer = new GraphicsRenderer(myFixedCodeSize, System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                MemoryStream ms = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Jpeg, ms);
                return ms.ToArray();
            }
            catch (Exception e)
            {
                _codigoError = 500;
                _mensajeError = "Error al generar el QrCode: " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Función que genera la imagen del código QR con base en la cadena original
        /// </summary>
        /// <param name="ArchivoQrCode">Ruta del archivo donde se guardará la imagen QR</param>
        public void GenerarQrCodeArchivo(string ArchivoQrCode)
        {
            // The image file is written only when encoding succeeded. On failure nothing is
            // written, and the error stays in `_codigoError`/`_mensajeError`.
            byte[] qrNuevo = GenerarQrCode();
            if (qrNuevo != null)
                File.WriteAllBytes(ArchivoQrCode, qrNuevo);
        }

        #endregion

        /// <summary>
        /// Formats a number with exactly `digitos` decimals by building a custom pattern of that
        /// many zeros. The decimal separator follows the current culture.
        /// </summary>
        private string ValidaNumero(double numero, int digitos)
        {
            string cadena;

            string pad = "";
            for (int i = 0; i < digitos; i++)
            {
                pad = pad + "0";
            }

            // Example: `digitos` 6 builds "{0:0.000000}", so 123.4 becomes "123.400000" and 0.5
            // becomes "0.500000". With `digitos` 0 the pattern is "{0:0.}", which rounds to a
            // whole number.
            cadena = String.Format("{0:0." + pad + "}", numero);
            return cadena;
        }

    }
}
