/*
 * Builds the XML of a CFDI 3.2 invoice step by step, through one XmlTextWriter that writes into an
 * in-memory stream. Callers drive it by calling the agregar methods in order: a certificate, then
 * Comprobante, then Emisor with its fiscal address, ExpedidoEn and RegimenFiscal, then Receptor
 * with its address, then each Concepto. Each method checks its arguments. On the first failure it
 * stores a numeric code and a Spanish message. Every node method after the certificate loaders
 * returns at once while that message is non-empty, so the first error is the one that stays.
 * Parent elements are left open so that later calls write into them, and the next stage closes
 * them: Receptor closes Emisor and the first Concepto closes Receptor. Boolean flags record which
 * nodes exist, and they are used to enforce that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.IO;
using System.Security.Cryptography;

using static XSDTraductor.clsObjetos;
using CFDI_GenCodigo;

using System.Runtime.InteropServices;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Drawing.Imaging;
using System.IO.Compression;



namespace RENRIREX
{
    /// <summary>
    /// Este sistema genera el xml de un CFDI versión 3.2
    /// utilizando un certificado *.cer
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("RENRIREX")]
    public partial class GeneraCFDI
    {
        #region Propiedades

        /// <summary>
        /// The only writer the node methods append to. agregarComprobante creates it together with
        /// _memory, so nothing can be written before that call succeeds.
        /// </summary>
        private XmlTextWriter _xmlWrite;
        /// <summary>
        /// Backing buffer for _xmlWrite; the XML accumulates here as each agregar method runs.
        /// </summary>
        private MemoryStream _memory;
        private string _cadenaOriginal;
        private string _noCert;
        private string _base64Cert;
        private string _archivoCertificado;
        /// <summary>
        /// Emitter seal value exposed read-only through SelloEmisor; agregarComprobante writes the
        /// sello attribute empty rather than from this field.
        /// </summary>
        private string _sello;
        /// <summary>
        /// Set only when the certificate loaders finish with an empty error message;
        /// agregarComprobante refuses to start the document (code 311) while it is false.
        /// </summary>
        private bool _agregadoCertificado;
        /// <summary>
        /// These agregado flags record which nodes have been written. Most node methods test their
        /// own flag to ignore a repeat call, and test a predecessor's flag to keep the element
        /// order.
        /// </summary>
        private bool _agregadoComprobante;
        private bool _agregadoComplemento;
        private bool _agregadoNomina;
        private bool _agregadoAerolineas;
        private bool _agregadoTurista;
        private bool _agregadoConsumoCombustibles;
        private bool _agregadoLeyendasFiscales;
        private bool _agregadoValesDespensa;
        private bool _agregadoComplementoConcepto;
        private bool _agregadoEducativas;
        private bool _agregadoImpuestosLocales;
        private bool _agregadoDetallista;
        private bool _agregadoVehiculoUsado;
        private bool _agregadoNotariosPublicos;
        private bool _agregadoIne;
        private bool _agregadoECC11;
        private bool _agregadoComercioExterior;
        private bool _agregadoEmisor;
        private bool _agregadoDomicilioFiscal;
        private bool _agregadoExpedidoEn;
        private bool _agregadoRegimenFiscal;
        private bool _agregadoReceptor;
        private bool _agregadoDomicilioReceptor;
        private bool _agregadoConceptos;
        private bool _agregadoConcepto;
        private bool _agregadoImpuestos;
        private bool _agregadoRetenciones;
        private bool _agregadoTraslados;
        private bool _agregadoPercepciones;
        private bool _agregadoDeducciones;
        private bool _agregadoIncapacidades;
        private bool _agregadoHorasExtras;
        private bool _agregadoEmisor12;
        private bool _agregadoEntidadSNCF12;
        private bool _agregadoReceptor12;
        private bool _agregadoSubContratacion12;
        private bool _agregadoPercepciones12;
        private bool _agregadoPercepcion12;
        private bool _agregadoAccionesOTitulos12;
        private bool _agregadoHorasExtra12;
        private bool _agregadoJubilacionPensionRetiro12;
        private bool _agregadoSeparacionIndemnizacion12;
        private bool _agregadoDeducciones12;
        private bool _agregadoOtrosPagos12;
        private bool _agregadoOtroPago12;
        private bool _agregadoSubsidioAlEmpleo12;
        private bool _agregadoCompensacionSaldosAFavor12;
        private bool _agregadoIncapacidades12;
        private bool _agregadoOtrosCargos;
        private bool _agregadoDatosTransito;
        private bool _agregadoConceptosCombustibles;
        private bool _agregadoConceptoC;
        private bool _agregadoDeterminados;
        private bool _agregadoLeyenda;
        private bool _agregadoConceptosVD;
        private bool _agregadoTerceros;
        private bool _agregadoIFT;
        private bool _agregadoImpuestosTerceros;
        private bool _agregadoRetencionesTerceros;
        private bool _agregadoTrasladosTerceros;
        private bool _agregadoDescInmuebles;
        private bool _agregadoDatosEnajenante;
        private bool _agregadoUnEnajenante;
        private bool _agregadoEnajenantesCopSC;
        private bool _agregadoDatosAdquiriente;
        private bool _agregadoUnAdquiriente;
        private bool _agregadoAdquirienteCopSC;
        private bool _coproSocConyugalE;
        private bool _agregadoRequestForPaymentId;
        private bool _agregadoOrderIdentification;
        private bool _agregadoAdditionalInformation;
        private bool _agregadoBuyer;
        private bool _agregadoLineItem;
        private bool _agregadoTradeItemId;
        private bool _agregadoInvoiceQuantity;
        private bool _agregadoTotalLineAmount;
        /// <summary>
        /// Serie, folio and fecha are stored exactly as passed to agregarComprobante, so
        /// FechaEmision returns the caller's raw string and not the reformatted attribute value.
        /// </summary>
        private String _serie;
        private String _folio;
        private string _fechaEmision;
        private string _cadenaTimbre;
        private string _cfdiB64;
        private String _rutaLayout;
        private String _uuid;
        private string _fechaTimbrado;
        private string _noCertificadoPac;
        private string _selloSat;
        /// <summary>
        /// When true, agregarComprobante lets subTotal or total be exactly 0; every other
        /// Comprobante check still applies.
        /// </summary>
        private bool _saltarValidacion;
        private string _correo;
        private string _numEmpleado;
        /// <summary>
        /// Filled by agregarReceptor before the Receptor element is written, and read back through
        /// NombreReceptor.
        /// </summary>
        private string _nombreReceptor;
        private bool _agregadoISR;
        private string _rutaXslt;
        private string _ineTipoProceso;
        private string _ineTipoComite;
        private bool _agregadoEntidad;
        private bool _agregadoConceptosECC11;
        private bool _agregadoConceptoECC11;
        private bool _agregadoTrasladosECC11;
        private bool _agregadoCEDestinatario;
        private bool _agregadoCEMercancias;
        private bool _agregadoCEMercancia;
        public bool _agregadoNomina12;
        /// <summary>
        /// Moneda and tipo de cambio are assigned only when agregarComprobante gets a non-empty
        /// value, so an empty argument leaves whatever these held before.
        /// </summary>
        private string _moneda;
        private string _tipoCambio;
        #endregion

        #region Propiedades

        public XSDAdmin Esquema;
        private Nomina Nomina;
        private List<NominaReceptorSubContratacion> ListaNominaReceptorSubContratacion;
        private List<NominaPercepcionesPercepcion> ListaNominaPercepcionesPercepcion;
        /// <summary>
        /// Keyed by an int, each key holding its own list of overtime entries, so several groups of
        /// HorasExtra can be kept apart.
        /// </summary>
        private Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>> DiccionarioNominaPercepcionesPercepcionHorasExtra;
        private List<NominaDeduccionesDeduccion> ListaNominaDeduccionesDeduccion;
        private List<NominaOtroPago> ListaNominaOtroPago;
        private List<NominaIncapacidad> ListaNominaIncapacidad;
        //Espacio de Nombres de campos complementaros CFDI 
        private XmlNamespaceManager cfdiNS;
        string VersionCFDI;
        //Rfc del Emisior y su Leyenda 
        string RfcEmisor;
        string leyendaRfcEmisor;
        //Rfc del Receptor y su Leyenda 
        string RfcReceptor;
        string leyendaRfcReceptor;
        //Mensajes de Error Global 
        string MensajesError;
        decimal decTotalPercepciones;
        decimal decTotalOtrosPagos;
        decimal decTotalDeducciones;
        decimal decTotal;
        decimal decSubTotal;
        decimal decDescuento;
        decimal decTotalSueldos;
        decimal decTotalSeparacionIndemnizacion;
        decimal decTotalJubilacionPensionRetiro;
        decimal decTotalGravado;
        decimal decTotalExento;
        #endregion

        #region Metodos

        #region Propiedades

        /// <summary>
        /// The codes seen here fall into groups: 101–107 and 110 mean a missing field, 201–206 an
        /// incorrect value, and 301, 302, 310 and 311 a node called out of order or without its
        /// prerequisite.
        /// </summary>
        public int CodigoError
        {
            get { return this._codigoError; }
        }
        /// <summary>
        /// An empty string means no error so far. Every node method compares against "" before
        /// doing any work.
        /// </summary>
        public string MensajeError
        {
            get { return this._mensajeError; }
        }

        /// <summary>
        /// Returns whatever _xml holds; none of the node methods here assign it.
        /// </summary>
        public string Xml
        {
            get { return this._xml; }
        }

        /// <summary>
        /// Read-only view of the base64 form of the CFDI held in _cfdiB64.
        /// </summary>
        public string CfdiB64
        {
            get { return this._cfdiB64; }
        }

        /// <summary>
        /// Write-only; values from 2 to 6 set the decimal places FormatoNumero uses for amounts.
        /// Anything else, for example 7 or 1, is ignored silently and the previous setting stays.
        /// </summary>
        public int Decimales
        {
            set
            {
                if (value >= 2 && value <= 6)
                    this._decimales = value;
            }
        }
        /// <summary>
        /// The only property with a public setter, so callers can replace the stored cadena
        /// original directly.
        /// </summary>
        public string CadenaOriginal
        {
            get { return _cadenaOriginal; }
            set { _cadenaOriginal = value; }
        }
        public string CadenaTimbre
        {
            get { return _cadenaTimbre; }
        }
        public string SelloEmisor
        {
            get { return this._sello; }
        }

        public String Serie
        {
            get { return this._serie; }
        }

        public String Folio
        {
            get { return this._folio; }
        }

        /// <summary>
        /// Returns the fecha text as the caller passed it to agregarComprobante, not the
        /// yyyy-MM-ddTHH:mm:ssK form written into the XML.
        /// </summary>
        public string FechaEmision
        {
            get { return this._fechaEmision; }
        }

        public String UUID
        {
            get { return this._uuid; }
        }

        public string FechaTimbrado
        {
            get { return this._fechaTimbrado; }
        }

        public string NoCertificadoPac
        {
            get { return this._noCertificadoPac; }
        }

        public string SelloSat
        {
            get { return this._selloSat; }
        }
        public string Correo
        {
            get { return this._correo; }
        }
        /// <summary>
        /// True when either payroll flag is set, whichever payroll version was added.
        /// </summary>
        public Boolean EsNomina
        {
            get { return this._agregadoNomina || this._agregadoNomina12; }
        }
        public String NumEmpleado
        {
            get { return this._numEmpleado; }
        }

        public String NombreReceptor
        {
            get { return this._nombreReceptor; }
        }

        #endregion

        #region Métodos públicos
        /// <summary>
        /// Loads a certificate given as base64 text. The text is stored before validation, so it
        /// stays in _archivoCertificado even when the checks fail.
        /// </summary>
        public void agregarCertificadoBase64(String certificadoBase64)
        {
            this._archivoCertificado = certificadoBase64;

            // Only an exact empty string counts as missing; any other value, including whitespace,
            // goes on to validaCertificado.
            if (certificadoBase64 == "")
            {
                this._codigoError = 110;
                this._mensajeError = "Faltan parámetros en el Certificado: No se ha agregado el certificado";
            }
            else
            {
                // Failure is detected only by _mensajeError becoming non-empty after
                // validaCertificado; nothing else is returned.
                this.validaCertificado(certificadoBase64);
                if (this._mensajeError != "")
                    return;

                // Reached only on a clean validation, and this is the flag agregarComprobante
                // requires.
                this._agregadoCertificado = true;
            }
        }

        /// <summary>
        /// Reads the .cer file bytes and base64-encodes them, then follows the same path as
        /// agregarCertificadoBase64. File.ReadAllBytes throws for a missing or unreadable path
        /// instead of setting an error code.
        /// </summary>
        public void agregarCertificado(String rutaCer)
        {
            Byte[] bytes = File.ReadAllBytes(rutaCer);
            String encoded = Convert.ToBase64String(bytes);
            this._archivoCertificado = encoded;

            // Base64 of the file is empty only when the file has zero bytes.
            if (encoded == "")
            {
                this._codigoError = 110;
                this._mensajeError = "Faltan parámetros en el Certificado: No se ha agregado el certificado";
            }
            else
            {
                this.validaCertificado(encoded);
                if (this._mensajeError != "")
                    return;

                this._agregadoCertificado = true;
            }
        }

        /// <summary>
        /// Validates the header data, then creates the stream and writer and opens cfdi:Comprobante
        /// with its attributes. The element is left open for the Emisor, Receptor and Concepto
        /// calls. On any failed check nothing is written and _agregadoComprobante stays false.
        /// </summary>
        public void agregarComprobante(String version, String serie, String folio, String fecha, String formaDePago,
            String condicionesDePago, double subTotal, double descuento, string motivoDescuento, string tipoCambio, string moneda, double total, String tipoDeComprobante,
            String metodoDePago, String lugarExpedicion, String numCtaPago, String folioFiscalOrig = null, String serieFolioFiscalOrig = null, String fechaFolioFiscalOrig = null, double montoFolioFiscalOrig = 0.0)
        {
            // Checked before the certificate test, so an earlier error is kept unchanged.
            if (this._mensajeError != "")
                return;

            if (!this._agregadoCertificado)
            {
                this._codigoError = 311;
                // Because of the early return above, _mensajeError is empty here, so the stored
                // message is just the fixed text.
                this._mensajeError = "Debe agregar un certificado válido para continuar: " + this._mensajeError;
            }
            else
            {

                // Pipe-delimited so that the Contains check below matches whole values only. For
                // example, "ingreso" becomes "|ingreso|" and is found, while a fragment such as
                // "greso" becomes "|greso|" and is not.
                String tiposComprobante = "|ingreso|egreso|traslado|";
                //----------------- VALIDACIONES
                if (version != "3.2" )
                {
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: La versión debe ser 3.2";
                    return;
                }
                // Parsed with DateTime.Parse under the current culture; the parsed value, not the
                // raw string, is what gets formatted into the fecha attribute.
                DateTime dtTemp;
                try { dtTemp = DateTime.Parse(fecha); }
                catch
                {
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: El formato de la fecha es incorrecto";
                    return;
                }
                // Checked against DateTime.Now at call time. If called at 10:00, a fecha of 11:10
                // the same day fails (70 > 65 minutes), 11:00 passes, and anything older than
                // three days fails. These branches don't return, but the else-if chain skips all
                // writing.
                if (dtTemp < System.DateTime.Now.AddDays(-3))
                {
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: La fecha no puede ser menor a 72 horas";

                }
                else if (dtTemp > System.DateTime.Now.AddMinutes(65))
                {
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: La fecha no puede ser mayor a 65 minutos";
                }
                else if (formaDePago == "")
                {
                    this._codigoError = 101;
                    this._mensajeError = "Faltan parámetros en Nodo Comprobante: La forma de pago no puede quedar vacía";
                }
                else if (subTotal == 0 && !_saltarValidacion)
                {
                    // Triggered only by exactly 0 when _saltarValidacion is false; negative
                    // amounts pass this check.
                    this._codigoError = 101;
                    this._mensajeError = "Faltan parámetros en Nodo Comprobante: El subtotal no puede ser 0";
                }
                else if (total == 0 && !_saltarValidacion)
                {
                    this._codigoError = 101;
                    this._mensajeError = "Faltan parámetros en Nodo Comprobante: El total no puede ser 0";
                }
                else if (tipoDeComprobante != "ingreso" && tipoDeComprobante != "egreso" && tipoDeComprobante != "traslado")
                {
                    this._codigoError = 201;
                    this._mensajeError = "Parámetro incorrecto en el Nodo Comprobante: El campo Tipo de Comprobante debe ser: 'ingreso', 'egreso' o 'traslado'.";
                }
                else if (!tiposComprobante.Contains("|" + tipoDeComprobante + "|"))
                {
                    // Tests the same membership through the pipe list, so with the shown list only
                    // a value already rejected above could reach it.
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: El tipo de comprobante no está permitido";
                }
                else if (metodoDePago == "")
                {
                    this._codigoError = 101;
                    this._mensajeError = "Faltan parámetros en Nodo Comprobante: El método de pago no puede quedar vacío";
                }
                else if (numCtaPago != "" && numCtaPago.Trim().Length < 4)
                {
                    // A non-empty account must trim to at least 4 characters: "123" is rejected
                    // and "1234" accepted. An empty string skips the check and the attribute is
                    // omitted.
                    this._codigoError = 201;
                    this._mensajeError = "Parámetros incorrectos Nodo Comprobante: El Numero de cuenta de pago debe ser mayor a 4 dígitos";
                }
                else if (lugarExpedicion == "")
                {
                    this._codigoError = 101;
                    this._mensajeError = "Faltan parámetros en Nodo Comprobante: El lugar de expedición no puede quedar vacío";
                }
                else
                {
                    //FechaFolioFiscalOrig
                    DateTime fcFolioOrig = new DateTime();
                    // Parsed only when a non-null, non-empty value is given; otherwise fcFolioOrig
                    // keeps the default DateTime and the attribute below isn't written.
                    if (fechaFolioFiscalOrig != "" && fechaFolioFiscalOrig != null)
                    {
                        try { fcFolioOrig = DateTime.Parse(fechaFolioFiscalOrig); }
                        catch
                        {
                            this._codigoError = 201;
                            this._mensajeError = "Parámetro incorrecto en el Nodo Comprobante: La Fecha del Folio Fiscal Original tiene un formato no válido.";
                            return;
                        }
                    }

                    //Moneda
                    if (moneda != "")
                    {
                        // The currency catalog comes from an embedded resource, split on
                        // _separadores with empty entries removed, so blank lines in it never
                        // match.
                        string stringOfMonedas = RENRIREX.Properties.Resources.c_Moneda;
                        string[] stringSeparatorMoneda = stringOfMonedas.Split(this._separadores, System.StringSplitOptions.RemoveEmptyEntries);
                        // LINQ Contains on the array is an exact, case-sensitive match, so the
                        // code must appear in the catalog with the same casing.
                        if (!stringSeparatorMoneda.Contains(moneda))
                        {
                            this._codigoError = 201;
                            this._mensajeError = "Parámetro incorrecto en el Nodo Comprobante: El campo Moneda no se encuentra en el catálogo del SAT.";
                            return;
                        }
                        // Stored only after the catalog check passes.
                        this._moneda = moneda;
                    }

                    //TipoCambio
                    if (tipoCambio != "")
                        this._tipoCambio = tipoCambio;

                    //Asignar valores
                    this._serie = serie;
                    // Saved before any XML is written, so Serie, Folio and FechaEmision reflect
                    // these values once the checks above pass.
                    this._folio = folio;
                    this._fechaEmision = fecha;
                    //--------------------- INICIO DE ARMADO DEL XML ------------------------

                    this._memory = new MemoryStream();
                    // UTF8Encoding(false) suppresses the byte-order mark, so the buffer starts
                    // directly with the XML declaration text.
                    this._xmlWrite = new XmlTextWriter(this._memory, new UTF8Encoding(false));

                    // Indented output adds whitespace between elements but doesn't change
                    // attribute values.
                    this._xmlWrite.Formatting = Formatting.Indented;

                    // The declaration is written as a processing instruction with this literal
                    // text; its encoding name matches the UTF-8 encoder above.
                    this._xmlWrite.WriteProcessingInstruction("xml", "version= '1.0' encoding= 'UTF-8'");

                    // Opened here and not closed by any method shown; each later node becomes a
                    // child of it.
                    this._xmlWrite.WriteStartElement("cfdi:Comprobante");

                    this._xmlWrite.WriteAttributeString("xmlns:cfdi", "http://www.sat.gob.mx/cfd/3");
                    this._xmlWrite.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    this._xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv32.xsd");
                    this._xmlWrite.WriteAttributeString("version", version);
                    if (serie.Trim() != "")
                        this._xmlWrite.WriteAttributeString("serie", serie);
                    if (folio.Trim() != "")
                        this._xmlWrite.WriteAttributeString("folio", folio);
                    // The K specifier adds the offset only when the parsed value carries a kind. A
                    // fecha without a zone, for example a date followed by T10:15:00, is written
                    // with no suffix, while one parsed with an offset gets the local offset.
                    this._xmlWrite.WriteAttributeString("fecha", dtTemp.ToString("yyyy-MM-ddTHH:mm:ssK"));
                    // Written with an empty value; this method puts no seal into the attribute.
                    this._xmlWrite.WriteAttributeString("sello", "");
                    this._xmlWrite.WriteAttributeString("formaDePago", formaDePago);
                    // Certificate number and base64 text come from the fields holding the loaded
                    // certificate's data.
                    this._xmlWrite.WriteAttributeString("noCertificado", _noCert);
                    this._xmlWrite.WriteAttributeString("certificado", _base64Cert);
                    if (condicionesDePago.Trim() != "" && condicionesDePago != " ")
                        this._xmlWrite.WriteAttributeString("condicionesDePago", condicionesDePago);
                    // Amounts go through FormatoNumero with the current Decimales setting, so
                    // subTotal, descuento, total and MontoFolioFiscalOrig share the same
                    // precision.
                    this._xmlWrite.WriteAttributeString("subTotal", FormatoNumero(subTotal, this._decimales));
                    // A descuento of exactly 0 leaves the attribute out entirely.
                    if (descuento != 0)
                        this._xmlWrite.WriteAttributeString("descuento", FormatoNumero(descuento, this._decimales));
                    if (motivoDescuento.Trim() != "")
                        this._xmlWrite.WriteAttributeString("motivoDescuento", motivoDescuento);
                    if (tipoCambio.Trim() != "")
                        this._xmlWrite.WriteAttributeString("TipoCambio", tipoCambio);
                    if (moneda.Trim() != "")
                        this._xmlWrite.WriteAttributeString("Moneda", moneda);
                    this._xmlWrite.WriteAttributeString("total", FormatoNumero(total, this._decimales));
                    this._xmlWrite.WriteAttributeString("tipoDeComprobante", tipoDeComprobante);
                    this._xmlWrite.WriteAttributeString("metodoDePago", metodoDePago);
                    this._xmlWrite.WriteAttributeString("LugarExpedicion", lugarExpedicion);
                    if (numCtaPago.Trim() != "")
                        this._xmlWrite.WriteAttributeString("NumCtaPago", numCtaPago);
                    // The four FolioFiscalOrig attributes are written only when their value is
                    // present and formaDePago is not one of these four exact spellings of a single
                    // payment. A differently cased spelling, such as all capitals, still lets them
                    // through.
                    if (folioFiscalOrig != "" && folioFiscalOrig != null && formaDePago != "Pago en una sola exhibición" && formaDePago != "Pago en una sola exhibicion" && formaDePago != "pago en una sola exhibición" && formaDePago != "pago en una sola exhibicion")
                        this._xmlWrite.WriteAttributeString("FolioFiscalOrig", folioFiscalOrig);
                    if (serieFolioFiscalOrig != "" && serieFolioFiscalOrig != null && formaDePago != "Pago en una sola exhibición" && formaDePago != "Pago en una sola exhibicion" && formaDePago != "pago en una sola exhibición" && formaDePago != "pago en una sola exhibicion")
                        this._xmlWrite.WriteAttributeString("SerieFolioFiscalOrig", serieFolioFiscalOrig);
                    // Reformatted from the parsed fcFolioOrig with the same pattern as fecha, not
                    // copied from the input string.
                    if (fechaFolioFiscalOrig != "" && fechaFolioFiscalOrig != null && formaDePago != "Pago en una sola exhibición" && formaDePago != "Pago en una sola exhibicion" && formaDePago != "pago en una sola exhibición" && formaDePago != "pago en una sola exhibicion")
                        this._xmlWrite.WriteAttributeString("FechaFolioFiscalOrig", fcFolioOrig.ToString("yyyy-MM-ddTHH:mm:ssK"));
                    if (montoFolioFiscalOrig != 0 && formaDePago != "Pago en una sola exhibición" && formaDePago != "Pago en una sola exhibicion" && formaDePago != "pago en una sola exhibición" && formaDePago != "pago en una sola exhibicion")
                        this._xmlWrite.WriteAttributeString("MontoFolioFiscalOrig", FormatoNumero(montoFolioFiscalOrig, this._decimales));
                    // Set only after every attribute is written, so agregarEmisor cannot run on a
                    // half-built header.
                    this._agregadoComprobante = true;
                }
            }
        }



        /// <summary>
        /// Opens cfdi:Emisor after the Comprobante exists and the RFC passes rfcValido. A second
        /// call after success returns with no error and writes nothing.
        /// </summary>
        public void agregarEmisor(String rfc, String nombre)
        {
            if (this._mensajeError != "")
                return;
            // Missing Comprobante is reported as code 310, unlike the address methods below, which
            // skip silently when their parent is absent.
            if (!this._agregadoComprobante)
            {
                this._codigoError = 310;
                this._mensajeError = "Debe agregar el nodo Comprobante antes de empezar con Emisor";
            }
            else if (this._agregadoEmisor)
                return;
            else if (rfc == "")
            {
                this._codigoError = 102;
                this._mensajeError = "Faltan parámetros en Nodo Emisor: El campo RFC no puede quedar vacío";
            }
            else if (!this.rfcValido(rfc))
            {
                this._codigoError = 202;
                this._mensajeError = "Parámetros incorrectos Nodo Emisor: El RFC del Emisor no es válido";
            }
            else
            {
                //--- ESCRIBIMOS
                this._xmlWrite.WriteStartElement("cfdi:Emisor");

                // The attribute holds the RFC exactly as passed; rfcValido only checks it and
                // doesn't change it.
                this._xmlWrite.WriteAttributeString("rfc", rfc);

                if (nombre.Trim() != "")
                    this._xmlWrite.WriteAttributeString("nombre", nombre);
                // Emisor stays open so that DomicilioFiscal, ExpedidoEn and RegimenFiscal are
                // written inside it; agregarReceptor closes it.
                this._agregadoEmisor = true;
            }
        }

        /// <summary>
        /// Writes cfdi:DomicilioFiscal inside the open Emisor. Calle, municipio, estado, país and
        /// código postal are required, and the postal code must also pass CPValido. The other parts
        /// are written only when they trim to non-empty.
        /// </summary>
        public void agregarDomicilioFiscal(String calle, String noExterior, String noInterior, String colonia,
            String localidad, String referencia, String municipio, String estado, String pais, String codigoPostal)
        {

            if (this._mensajeError != "")
                return;
            // No Emisor yet, or an address already written, makes the call a silent no-op: no
            // error code is set.
            if (!this._agregadoEmisor)
                return;
            if (this._agregadoDomicilioFiscal)
                return;

            if (calle == "")
            {
                this._codigoError = 103;
                this._mensajeError = "Faltan parámetros en el Nodo Domicilio Fiscal: El campo calle no puede ir vacío";
            }
            else if (municipio == "")
            {
                this._codigoError = 103;
                this._mensajeError = "Faltan parámetros en el Nodo Domicilio Fiscal: El campo municipio no puede ir vacío";
            }
            else if (estado == "")
            {
                this._codigoError = 103;
                this._mensajeError = "Faltan parámetros en el Nodo Domicilio Fiscal: El campo estado no puede ir vacío";
            }
            else if (pais == "")
            {
                this._codigoError = 103;
                this._mensajeError = "Faltan parámetros en el Nodo Domicilio Fiscal: El campo país no puede ir vacío";
            }
            else if (codigoPostal == "")
            {
                this._codigoError = 103;
                this._mensajeError = "Faltan parámetros en el Nodo Domicilio Fiscal: El campo código postal no puede ir vacío";
            }
            else if (!this.CPValido(codigoPostal))
            {
                // Reached only for a non-empty postal code that CPValido rejects; an empty one
                // fails earlier with code 103.
                this._codigoError = 203;
                this._mensajeError = "Parámetros incorrectos Nodo DomicilioFiscal: El campo Código Postal no es válido";
            }
            else
            {

                //--- ESCRIBIMOS
                this._xmlWrite.WriteStartElement("cfdi:DomicilioFiscal");

                this._xmlWrite.WriteAttributeString("calle", calle);

                if (noExterior.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noExterior", noExterior);

                if (noInterior.Trim() != "" && noInterior != " ")
                    this._xmlWrite.WriteAttributeString("noInterior", noInterior);

                if (colonia.Trim() != "")
                    this._xmlWrite.WriteAttributeString("colonia", colonia);

                if (localidad.Trim() != "")
                    this._xmlWrite.WriteAttributeString("localidad", localidad);

                if (referencia.Trim() != "")
                    this._xmlWrite.WriteAttributeString("referencia", referencia);

                this._xmlWrite.WriteAttributeString("municipio", municipio);
                this._xmlWrite.WriteAttributeString("estado", estado);
                this._xmlWrite.WriteAttributeString("pais", pais);
                this._xmlWrite.WriteAttributeString("codigoPostal", codigoPostal);

                // Closed right away because this element has no children, leaving Emisor as the
                // open element.
                this._xmlWrite.WriteEndElement();

                this._agregadoDomicilioFiscal = true;
            }
        }

        /// <summary>
        /// Writes cfdi:ExpedidoEn inside the open Emisor. Only país is required, and every other
        /// part is written just when it trims to non-empty. Like DomicilioFiscal, it silently skips
        /// without an Emisor or on a repeat call.
        /// </summary>
        public void agregarExpedidoEn(String calleExp, String noExteriorExp, String noInteriorExp, String coloniaExp,
            String localidadExp, String referenciaExp, String municipioExp, String estadoExp, String paisExp, String codigoPostalExp)
        {
            if (this._mensajeError != "")
                return;
            if (!this._agregadoEmisor)
                return;
            if (this._agregadoExpedidoEn)
                return;

            if (paisExp == "")
            {
                this._codigoError = 104;
                this._mensajeError = "Faltan parámetros en el Nodo ExpedidoEn: El campo país no puede quedar vacío";
            }
            else
            {
                //--- ESCRIBIMOS
                this._xmlWrite.WriteStartElement("cfdi:ExpedidoEn");

                if (calleExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("calle", calleExp);

                if (noExteriorExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noExterior", noExteriorExp);

                if (noInteriorExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noInterior", noInteriorExp);

                if (coloniaExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("colonia", coloniaExp);

                if (localidadExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("localidad", localidadExp);

                if (referenciaExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("referencia", referenciaExp);

                if (municipioExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("municipio", municipioExp);

                if (estadoExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("estado", estadoExp);

                // País is always written; the check above guarantees it is non-empty.
                this._xmlWrite.WriteAttributeString("pais", paisExp);

                if (codigoPostalExp.Trim() != "")
                    this._xmlWrite.WriteAttributeString("codigoPostal", codigoPostalExp);

                this._xmlWrite.WriteEndElement();

                this._agregadoExpedidoEn = true;
            }
        }

        /// <summary>
        /// Writes one cfdi:RegimenFiscal inside Emisor. There is no repeat guard, so each
        /// successful call adds another element. It is silently skipped without an Emisor.
        /// </summary>
        public void agregarRegimenFiscal(String regimen)
        {
            if (this._mensajeError != "")
                return;
            if (!this._agregadoEmisor)
                return;

            if (regimen == "")
            {
                this._codigoError = 105;
                this._mensajeError = "Faltan parámetros en Nodo RegimenFiscal: El campo Regimen no puede quedar vacío";
            }
            else
            {
                //--- ESCRIBIMOS
                this._xmlWrite.WriteStartElement("cfdi:RegimenFiscal");
                this._xmlWrite.WriteAttributeString("Regimen", regimen);
                this._xmlWrite.WriteEndElement();

                // agregarReceptor needs this flag to close Emisor; without it, Receptor fails with
                // code 302.
                this._agregadoRegimenFiscal = true;
            }
        }

        /// <summary>
        /// Closes Emisor, then opens cfdi:Receptor once the RFC passes rfcValido. The order of the
        /// checks matters: Emisor is closed before the RFC is validated, so a bad RFC sets an error
        /// after Emisor has already been ended.
        /// </summary>
        public void agregarReceptor(String rfc, string nombre)
        {
            if (this._mensajeError != "")
                return;
            if (this._agregadoReceptor)
                return;

            // Missing Emisor gives code 301 and missing RegimenFiscal gives code 302; in both
            // cases nothing is written.
            if (this._agregadoEmisor)
            {
                if (this._agregadoRegimenFiscal)
                    this._xmlWrite.WriteEndElement();
                else
                {
                    this._codigoError = 302;
                    this._mensajeError = "Debe agregar el nodo de RegimenFiscal  antes de empezar con Receptor";
                    return;
                }
            }
            else
            {
                this._codigoError = 301;
                this._mensajeError = "Debe agregar el nodo de Emisor  antes de empezar con Receptor";
                return;
            }

            if (rfc == "")
            {
                // An empty RFC (code 106) and an invalid one (code 206) both leave
                // _agregadoReceptor false, so agregarDomicilioReceptor will do nothing.
                this._codigoError = 106;
                this._mensajeError = "Faltan parámetros en Nodo Receptor: El campo RFC no puede quedar vacío";
            }
            else if (!this.rfcValido(rfc))
            {
                this._codigoError = 206;
                this._mensajeError = "Parámetros incorrectos Nodo Receptor: El RFC del receptor no es válido";
            }
            else
            {
                // Stored before the element is written and kept even when nombre is blank and the
                // attribute is omitted.
                this._nombreReceptor = nombre;
                this._xmlWrite.WriteStartElement("cfdi:Receptor");

                this._xmlWrite.WriteAttributeString("rfc", rfc);
                if (nombre.Trim() != "")
                    this._xmlWrite.WriteAttributeString("nombre", nombre);
                // Receptor is left open for its Domicilio child; the first agregarConcepto closes
                // it through cerrarNodo.
                this._agregadoReceptor = true;
            }
        }

        /// <summary>
        /// Writes cfdi:Domicilio inside the open Receptor. Only país is required, and every other
        /// part is written when it trims to non-empty. Without a Receptor, or on a repeat call, it
        /// returns silently.
        /// </summary>
        public void agregarDomicilioReceptor(String calle, String noExterior, String noInterior, String colonia,
            String localidad, String referencia, String municipio, String estado, String pais, String codigoPostal)
        {

            if (this._mensajeError != "")
                return;
            if (!this._agregadoReceptor)
                return;
            if (this._agregadoDomicilioReceptor)
                return;

            if (pais == "")
            {
                this._codigoError = 104;
                this._mensajeError = "Faltan parámetros en Nodo Domicilio: El campo país no puede quedar vacío";
            }
            else
            {
                //--- ESCRIBIMOS
                this._xmlWrite.WriteStartElement("cfdi:Domicilio");

                if (calle.Trim() != "")
                    this._xmlWrite.WriteAttributeString("calle", calle);

                if (noExterior.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noExterior", noExterior);

                if (noInterior.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noInterior", noInterior);

                if (colonia.Trim() != "")
                    this._xmlWrite.WriteAttributeString("colonia", colonia);

                if (localidad.Trim() != "")
                    this._xmlWrite.WriteAttributeString("localidad", localidad);

                if (referencia.Trim() != "")
                    this._xmlWrite.WriteAttributeString("referencia", referencia);

                if (municipio.Trim() != "")
                    this._xmlWrite.WriteAttributeString("municipio", municipio);

                if (estado.Trim() != "")
                    this._xmlWrite.WriteAttributeString("estado", estado);

                this._xmlWrite.WriteAttributeString("pais", pais);

                if (codigoPostal.Trim() != "")
                    this._xmlWrite.WriteAttributeString("codigoPostal", codigoPostal);

                this._xmlWrite.WriteEndElement();

                this._agregadoDomicilioReceptor = true;
            }
        }

        /// <summary>
        /// Adds one cfdi:Concepto. The first successful call closes Receptor and opens
        /// cfdi:Conceptos; each later call first closes the previous Concepto. The last Concepto is
        /// still open when this method returns.
        /// </summary>
        public void agregarConcepto(double cantidad, String unidad, String noIdentificacion, String descripcion,
            double valorUnitario, double importe, string CuentaPredial = "")
        {
            if (this._mensajeError != "")
                return;

            // Only an exact 0 is refused; negative quantities pass. Unit and description must be
            // non-empty, while noIdentificacion is optional.
            if (cantidad == 0)
            {
                this._codigoError = 107;
                this._mensajeError = "Faltan parámetros en Nodo Concepto: El campo Cantidad no puede ser 0";
            }
            else if (unidad == "")
            {
                this._codigoError = 107;
                this._mensajeError = "Faltan parámetros en Nodo Concepto: El campo Unidad no puede quedar vacío";
            }
            else if (descripcion == "")
            {
                this._codigoError = 107;
                this._mensajeError = "Faltan parámetros en Nodo Concepto: El campo Descripción no puede quedar vacío";
            }
            else
            {

                //--- ESCRIBIMOS
                if (!this._agregadoConceptos)
                {
                    // Done once, guarded by _agregadoConceptos, so Conceptos wraps every Concepto
                    // that follows.
                    this.cerrarNodo("receptor");
                    this._xmlWrite.WriteStartElement("cfdi:Conceptos");
                    this._agregadoConceptos = true;
                }
                if (this._agregadoConcepto) //Si ya se agregó un concepto cerrarlo
                {
                    // Closing the previous Concepto here keeps each Concepto a sibling instead of
                    // nesting it inside the one before.
                    this.cerrarNodo("concepto");
                }
                this._xmlWrite.WriteStartElement("cfdi:Concepto");

                this._xmlWrite.WriteAttributeString("cantidad", FormatoNumero(cantidad, _decimales));
                this._xmlWrite.WriteAttributeString("unidad", unidad);

                if (noIdentificacion.Trim() != "")
                    this._xmlWrite.WriteAttributeString("noIdentificacion", noIdentificacion);

                this._xmlWrite.WriteAttributeString("descripcion", descripcion);
                this._xmlWrite.WriteAttributeString("valorUnitario", FormatoNumero(valorUnitario, _decimales));
                // Importe is written as given. It isn't computed from cantidad × valorUnitario
                // here: with 2 × 50.00 and an importe of 90, the attribute is 90 in the current
                // precision.
                this._xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));

                if (CuentaPredial != "")
                {
                    // CuentaPredial is a child of the current Concepto and is closed immediately,
                    // so the Concepto stays open for the next call to close.
                    this._xmlWrite.WriteStartElement("cfdi:CuentaPredial");
                    this._xmlWrite.WriteAttributeString("numero", CuentaPredial);
                    this._xmlWrite.WriteEndElement();
                }

                // Tells the next call that a Concepto is open and has to be closed first.
                this._agregadoConcepto = true;
            }
        }





        #endregion


        #endregion

    }
}
