/*
 * Sends CFDI XML files to SOAP web services to be stamped or cancelled, signs cancellation
 * requests with a PFX certificate, and downloads stamped CFDIs and cancellation receipts from a
 * query service. The caller sets URLs, credentials and paths through properties, picks a
 * TiposDeServicio, and calls consumirServicio. That method checks the settings in
 * verificarErroresEnDatos and then hands off to one private routine per service. Results come back
 * through MensajeDeError, MensajeDeAdvertencia and EstadoActual rather than as exceptions. URLs,
 * credentials, file paths and the bulk-stamping table are static, so every instance shares them,
 * and bulk stamping runs one background thread per table row.
 */
namespace MelraNex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;
    using MelraNex.ConsultasCFD;
    using MelraNex.SellaVio;
    using MelraNex.Timbrar_RV;

    /// <version>1.1.0 28/08/2013</version>
    public class Timbrar
    {
        //Variables globales
        private static string _urlTimb = null;
        /// <summary>
        /// These settings are static. A URL, user, password or path set through one instance is
        /// seen by every other instance and by the bulk-stamping threads, and Dispose on any
        /// instance clears some of them for all.
        /// </summary>
        private static string _urlCons = null;
        private static string _nombreUsuarioTimb = null;
        private static string _nombreUsuarioCons = null;
        private static string _contrasenaTimb = null;
        private static string _contrasenaCons = null;
        /// <summary>
        /// _dirArchivoCFDorigen is the input file of a single stamping call. _dirArchivoCFDdestino,
        /// when set, is where the stamped result is written; when it is null the stamping routines
        /// write over the input file.
        /// </summary>
        private static string _dirArchivoCFDorigen = null;
        private static string _dirArchivoCFDdestino = null;
        /// <summary>
        /// Hold the last replies from the query service. Each obtener call replaces them, so
        /// EstructuraConsultaAcuseCancel and EstructuraConsultaCFDI return whatever the latest call
        /// stored, from any instance.
        /// </summary>
        private static ConsultasCFD.acuse_cancel_struct _structAcuseCancel = null;
        private static Consulta_timbre_struct _structConsultaTimbre = null;
        private static bool _autoGuardarAcuseCancelacion = false;
        /// <summary>
        /// Each row holds a source path (cfd), a destination path (cfd2), and the result columns
        /// timbrado and error that the worker threads fill in. Threads touch the table only inside
        /// a lock on _candadoTimbres.
        /// </summary>
        private static DataTable _dtbTimbres = null;
        private static readonly object _candadoTimbres = new object();
        /// <summary>
        /// Folders for bulk stamping. When _carpetaOrigenCFD is set, each .xml file in it is queued
        /// as a row. When _carpetaDestinoCFD is empty, a dated subfolder of the source is created
        /// and stored here.
        /// </summary>
        private static string _carpetaOrigenCFD = null;
        private static string _carpetaDestinoCFD = null;

        /// <summary>
        /// _state starts at Terminado, becomes Procesando while a routine runs, and ends at
        /// Terminado or Error. _error and _advertencia hold the messages of the last step; most
        /// steps overwrite them rather than append.
        /// </summary>
        private bool _liberado = false;
        private string _rfcEmisor = "";
        private string _error = null;
        private string _advertencia = null;
        private string _listaErrores = null;
        /// <summary>
        /// _estaCreandoLog backs CrearLog; while it is false, log writes nothing.
        /// </summary>
        private bool _estaCreandoLog;
        private bool _estaAbiertoLog;
        private StreamWriter _escritorLog;
        private EstadosProceso _state;
        private TiposDeServicio _tipoServicio;
        private bool _autoConsultarTimbrePrevio = false;
        //estructuras
        private static SellaVio.datos_cliente_struct _structTimbresCliente;
        /// <summary>
        /// UUIDs queued by agregar_folio_cancelacion. crear_cabecera_XML_cancelacion and
        /// guardarAcusesCancelacion both walk every row of this table.
        /// </summary>
        private DataTable _dtbFolios = null;
        /// <summary>
        /// Each stamping routine keeps the raw service reply in its own field: TimbrarRV in
        /// _structCfdiRV, TimbrarRVL in _structCfdiRVL and SellaVio in _structCfdiLFE. Only
        /// _structCfdiRV is exposed, through EstructuraTimbradoCFDI.
        /// </summary>
        private MelraNex.Timbrar_RV.StructCfd _structCfdiRV;
        private MelraNex.Timbrar_RV.StructCfd _structCfdiRVL;
        private MelraNex.Timbrar_RV.StructCfd _structCfdiLFE;
        /// <summary>
        /// Path of the signed cancellation request. crear_XML_Cancelacion sets it and the
        /// cancellation routines read it. Sign first on the same instance, or set
        /// RutaSolicitudDeCancelacion by hand, before calling a Cancelar service.
        /// </summary>
        private string _archivoXMLCancelacion = null;
        private MelraNex.SellaVio.StructCancel _structCancelacion = null;
        //Hilos
        private IList<Thread> _hilos;
        /// <summary>
        /// _hilos keeps every worker thread that timbradoMasivo starts, across calls;
        /// consumirServicio returns without joining them. _numTimbres is the row count taken when
        /// the threads start.
        /// </summary>
        private int _numTimbres;

        /// <version 1.1.0 28/08/2013>
        public Timbrar()
        {
            // The shared table is rebuilt on each construction. Creating a new Timbrar therefore
            // discards any rows queued through an earlier instance, along with their results.
            Timbrar._dtbTimbres = new DataTable();
            Timbrar._dtbTimbres.Columns.Add("cfd", typeof(string));
            Timbrar._dtbTimbres.Columns.Add("cfd2", typeof(string));
            Timbrar._dtbTimbres.Columns.Add("timbrado", typeof(bool));
            Timbrar._dtbTimbres.Columns.Add("error", typeof(string));
            this._hilos = new List<Thread>();
            //inicializar dtb de folios
            this._dtbFolios = new DataTable();
            // Only a UUID column is needed, because the cancellation XML carries nothing else per
            // folio.
            this._dtbFolios.Columns.Add("UUID", typeof(string));

            // A fresh instance reports Terminado with empty messages, so EstadoActual alone cannot
            // tell whether an operation has run yet.
            this._state = EstadosProceso.Terminado;
            this._error = "";
            this._advertencia = "";
        }

        #region Propiedades

        /// <version 1.1.0.0 28/08/2013>
        public bool AutoConsultarTimbrePrevio
        {
            // When true, a stamping reply whose state is -82 makes the routine try to download the
            // CFDI matching the reply's emisor, receptor, serie and folio, instead of failing.
            // With this flag set, verificarErroresEnDatos also requires the query settings for the
            // Timbrar_RV and Timbrar_RVL services.
            get
            {
                return this._autoConsultarTimbrePrevio;
            }
            set
            {
                this._autoConsultarTimbrePrevio = value;
            }
        }

        /// <version 1.1.0.0 28/08/2013>
        public bool AutoGuardarAcuseCancelacion 
        { 
            // Static like the URLs, so turning it on in one instance turns it on for all. When
            // true, a successful cancellation downloads a receipt for each queued UUID into the
            // folder of the cancellation file.
            get
            {
                return Timbrar._autoGuardarAcuseCancelacion;
            }
            
            set
            {
               Timbrar._autoGuardarAcuseCancelacion = value;
            }
        }

        /// <version 1.1.0.0 28/08/2013>
        public bool CrearLog
        {
            // Appends to logMelraNex.txt in the process's current directory. consumirServicio
            // writes one line per call.
            get
            {
                return this._estaCreandoLog;
            }
            set
            {
                this._estaCreandoLog = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public DataTable TablaDeTimbres
        {
            // Returns the shared table itself. Bulk results appear in its timbrado and error
            // columns as each worker thread finishes.
            get
            {
                return Timbrar._dtbTimbres;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string RFCemisor
        {
            get
            {
                return this._rfcEmisor;
            }
            set
            {
                this._rfcEmisor = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string DirCFDsTimbMasivo
        {
            get
            {
                return Timbrar._carpetaOrigenCFD;
            }
            // Setting a source folder makes timbradoMasivo queue that folder's .xml files in
            // addition to any rows already added.
            set
            {
                Timbrar._carpetaOrigenCFD = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string DirDestinoCFDsTimbMasivo
        {
            get
            {
                return Timbrar._carpetaDestinoCFD;
            }
            // If left null or empty, llenar_dtbTimbres_de_carpeta picks a dated subfolder of the
            // source and stores it here, so later runs reuse that folder.
            set
            {
                Timbrar._carpetaDestinoCFD = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public ConsultasCFD.acuse_cancel_struct EstructuraConsultaAcuseCancel
        {
            get
            {
                // Filled by obtenerAcuseCancelacionRfcFecha and obtenerAcuseCancelacionUUID; null
                // until one of them gets a reply.
                return _structAcuseCancel;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public Consulta_timbre_struct EstructuraConsultaCFDI
        {
            get
            {
                // Filled by obtenerCfdiTimbradoEspecifico and obtenerCfdiTimbradoUUID, including
                // the lookup that stamping makes on a -82 reply.
                return _structConsultaTimbre;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public MelraNex.Timbrar_RV.StructCfd EstructuraTimbradoCFDI
        {
            get
            {
                // Set even when the reply reports a failure, so callers can read its state and
                // Descripcion after an Error outcome of TimbrarRV.
                return this._structCfdiRV;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public MelraNex.SellaVio.StructCancel EstructuraSolicitudCancel
        {
            get
            {
                // Only cancelarTimbreRV stores its reply here. The RVL and LFE cancellation
                // routines leave this value unchanged.
                return this._structCancelacion;
            }
        }
        /// <version 1.0.0.0 07/12/2012>

        public string MensajeDeError
        {
            get
            {
                return this._error;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string MensajeDeAdvertencia
        {
            get
            {
                return this._advertencia;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string MensajeDatosIncompletos
        {
            get
            {
                // Holds one line per missing setting, each ending in a newline, or null when the
                // last settings check passed.
                return this._listaErrores;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public MelraNex.EstadosProceso EstadoActual
        {
            get
            {
                return this._state;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public MelraNex.TiposDeServicio TipoDeServicio
        {
            get
            {
                return _tipoServicio;
            }
            set
            {
                _tipoServicio = value;
            }
        }
        
        /// <version 1.0.0.0 07/12/2012>
        public string URLServicioDeTimbrado
        {
            get
            {
                // Used for every stamping and cancellation call. A null or empty value stops
                // consumirServicio during the settings check.
                return _urlTimb;
            }
            set
            {
                _urlTimb = value;
            }
        }
        
        /// <version 1.0.0.0 07/12/2012>
        public string URLServicioDeConsulta
        {
            get
            {
                // Used by the obtener lookups and consultarTimbres. It is needed for stamping only
                // when AutoConsultarTimbrePrevio is set, and for cancellation only when
                // AutoGuardarAcuseCancelacion is set.
                return _urlCons;
            }
            set
            {
                _urlCons = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string RutaCFDDestino
        {
            get
            {
                // Optional. When null, a single stamping call writes the stamped CFDI over the
                // source file.
                return _dirArchivoCFDdestino;
            }
            set
            {
                _dirArchivoCFDdestino = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string RutaCFDOrigen
        {
            get
            {
                return _dirArchivoCFDorigen;
            }
            set
            {
                _dirArchivoCFDorigen = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string RutaSolicitudDeCancelacion
        {
            get
            {
                return _archivoXMLCancelacion;
            }
            // May be given with or without the .xml suffix. The cancellation routines strip the
            // suffix and add it back before reading the file.
            set
            {
                _archivoXMLCancelacion = value;
            }
        }

        /// <version 1.0.0.0 07/12/2012>
        public string UsuarioServicioWeb
        {
            get
            {
                return _nombreUsuarioTimb;
            }
            set
            {
                // One assignment sets both the stamping and the query user, so after this setter
                // both services use the same user.
                _nombreUsuarioTimb = _nombreUsuarioCons = value;
            }
        } 

        /// <version 1.0.0.0 07/12/2012>
        public string ContrasenaServicioWeb
        {
            get
            {
                return _contrasenaTimb;
            }
            set
            {
                // Sets the stamping and the query password together, in the same way as
                // UsuarioServicioWeb.
                _contrasenaTimb = _contrasenaCons = value;
            }
        }
        #endregion

        #region TIMBRADO
        /// <version 1.1.0.0 28/08/2013>
        public void consumirServicio()
        {
            // The settings check runs first. When it fails, no service is called, and the list of
            // missing items replaces the generic message that the check put in _error.
            if (this.verificarErroresEnDatos())
            {
                
                // Each routine sets _state and the messages itself. This switch only picks the
                // routine that matches TipoDeServicio.
                switch (this._tipoServicio)
                {
                    case TiposDeServicio.Timbrar_RV:
                        this.TimbrarRV();
                        break;

                    case TiposDeServicio.Timbrar_RVL:
                        this.TimbrarRVL();
                        break;

                    case TiposDeServicio.SellaVio:
                        this.SellaVio();
                        break;

                    // --> Cancelaciones
                    case TiposDeServicio.Cancelar_RV:
                        this.cancelarTimbreRV();
                        break;

                    case TiposDeServicio.Cancelar_RVL:
                        this.cancelarTimbreRVL();
                        break;

                    // Cancelar_LFE has no case of its own in verificarErroresEnDatos, so only the
                    // common URL, user and password checks apply to it.
                    case TiposDeServicio.Cancelar_LFE:
                        this.cancelarTimbreLFE();
                        break;

                    // Bulk stamping only starts the worker threads and returns before they finish.
                    // When the threads start, _state is left as it was.
                    case TiposDeServicio.Timbrado_Masivo_RV:
                        this.timbradoMasivo();
                        break;

                    // Reached for any TiposDeServicio value that has no case above; nothing is
                    // sent.
                    default:
                        _error = "Debe seleccionar el Tipo de servicio en la propiedad Tipo = \"Cancelar CFDI\" o \"Timbrar CFDI\"";
                        _state = EstadosProceso.Error;
                        break;
                }
            }
            else
            {
                _error = this._listaErrores;
            }

            // Logged for every outcome, including a failed settings check. Nothing is written
            // unless CrearLog is true.
            this.log("Consumir servicio estado: " + this._state.ToString(), this._error, this._advertencia);
        }

        /// <version 1.1.0.0 28/08/2013>
        private void TimbrarRV()
        {
            // Sends the whole source file, base64 encoded, to GetTicket with credentials in a SOAP
            // header. It then writes the returned stamped CFDI to the destination, or tries the
            // -82 recovery path.
            this._state = EstadosProceso.Procesando;

            // These checks repeat part of verificarErroresEnDatos. They test only for null, so an
            // empty string passes here.
            if(Timbrar._urlTimb == null)
            {
                this._error = "No ha definido la URL del servicio de timbrado";
                this._state = EstadosProceso.Error;
            }
            else if(Timbrar._dirArchivoCFDorigen == null)
            {
                this._error = "No ha definido la ruta del archivo CFDI";
                this._state = EstadosProceso.Error;
            }
            else if(File.Exists(Timbrar._dirArchivoCFDorigen))
            {
                byte[] buf = fileToBuffer(Timbrar._dirArchivoCFDorigen);
                String filebytes = Convert.ToBase64String(buf);

                // AuthSoapHd travels as the SOAP header of the request. It must be assigned to
                // AuthSoapHdValue before GetTicket for the call to carry the user and password.
                MelraNex.Timbrar_RV.AuthSoapHd authentication = new MelraNex.Timbrar_RV.AuthSoapHd();

                authentication.strPassword = Timbrar._contrasenaTimb;
                authentication.strUserName = Timbrar._nombreUsuarioTimb;

                try
                {
                    MelraNex.Timbrar_RV.Service servicioTimbrado = new MelraNex.Timbrar_RV.Service();
                    servicioTimbrado.Url = Timbrar._urlTimb;
                    servicioTimbrado.AuthSoapHdValue = authentication;

                    Timbrar_RV.StructCfd structTimbrado = servicioTimbrado.GetTicket(filebytes);
                    // The reply is stored before it is checked, so EstructuraTimbradoCFDI also
                    // exposes failed replies.
                    this._structCfdiRV = structTimbrado;

                    // Inside this block the destination falls back to the source path, so without
                    // RutaCFDDestino the input file is overwritten, both by a stamped reply and by
                    // a recovered CFDI.
                    if(structTimbrado != null)
                    {
                        //parche para guardar timbre
                        string destino = Timbrar._dirArchivoCFDdestino ?? Timbrar._dirArchivoCFDorigen;

                        //si se quiere recuperar un CFD ya Timbrado previamente
                        if(structTimbrado.state == -82 && this._autoConsultarTimbrePrevio)
                        {
                            // Reached only for a -82 reply while AutoConsultarTimbrePrevio is
                            // true. The reply's emisor, receptor, serie and folio identify the
                            // CFDI to download from the query service.
                            string rfc_emisor, rfc_receptor, serie_cfdi, folio_cfdi, fecha_exp, monto_operacion;
                            rfc_emisor = structTimbrado.RfcEmisor;
                            rfc_receptor = structTimbrado.RfcReceptor;
                            serie_cfdi = structTimbrado.Serie;
                            folio_cfdi = structTimbrado.Folio;
                            fecha_exp = structTimbrado.FechaExpedicion;
                            monto_operacion = structTimbrado.MontoOperacion;

                            string resConsultaTim;
                            //esto se puede hacer por UUID tambien
                            resConsultaTim = this.obtenerCfdiTimbradoEspecifico(rfc_emisor,
                                                                            rfc_receptor,
                                                                            serie_cfdi,
                                                                            folio_cfdi,
                                                                            destino);
                            // obtenerCfdiTimbradoEspecifico returns an empty string on success,
                            // after it has already written the CFDI to destino. Any other text is
                            // its error message, which becomes the warning here.
                            if (resConsultaTim != "")
                            {
                                this._error = "Folio y serie previamente timbrados. Se intento recuperar el CFDI y no se pudo.";
                                this._advertencia = resConsultaTim;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                // _error is cleared so the caller sees success, and the warning
                                // explains that the CFDI came from the query service rather than
                                // from this stamping call.
                                this._error = "";
                                this._advertencia = "Folio y serie previamente timbrados. Se recuperó el CFDI timbrado previamente";
                                this._state = EstadosProceso.Terminado;                                
                            }
                        }
                        else if(structTimbrado.Cfdi != null)
                        {
                            // el archivo ya esta timbrado, solo lo guardamos
                            byte[] codBase64 = Convert.FromBase64String(structTimbrado.Cfdi);
                            // Cfdi arrives base64 encoded. It is decoded and written byte for
                            // byte, replacing any file at destino. bufferToFile returns null on
                            // success or the exception message.
                            string resArch =  bufferToFile(destino, codBase64);
                            if (resArch != null)
                            {
                                this._error = "No se pudo guardar archivo XML.";
                                this._advertencia = resArch;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                this._state = EstadosProceso.Terminado;
                            }                            
                        }
                        else
                        {
                            // A reply with no Cfdi, outside the -82 recovery case, carries the
                            // service's reason in Descripcion.
                            this._error = structTimbrado.Descripcion;
                            this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                            this._state = EstadosProceso.Error;
                        }
                    }
                    else
                    {
                        this._error = structTimbrado.Descripcion;
                        this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                        this._state = EstadosProceso.Error;
                    }
                    // Dispose runs only when nothing threw. An exception skips it and goes to the
                    // catch, which records "Error interno" plus the message.
                    servicioTimbrado.Dispose();
                    structTimbrado = null;
                }
                catch (Exception e)
                {
                    this._error = "Error interno: " + e.Message;
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "El archivo no esta disponible o no existe.";
                this._state = EstadosProceso.Error;
            }

            // A full garbage collection is forced at the end of this and most other routines,
            // whatever the outcome.
            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private void TimbrarRVL()
        {
            // Same steps, endpoint and GetTicket call as TimbrarRV. The reply is kept in
            // _structCfdiRVL, which no property exposes.
            this._state = EstadosProceso.Procesando;
            if (Timbrar._urlTimb == null)
            {
                this._error = "No ha definido la URL del servicio de timbrado";
                this._state = EstadosProceso.Error;
            }
            else if (Timbrar._dirArchivoCFDorigen == null)
            {
                this._error = "No ha definido la ruta del archivo CFDI";
                this._state = EstadosProceso.Error;
            }
            else if (File.Exists(Timbrar._dirArchivoCFDorigen))
            {
                byte[] buf = fileToBuffer(Timbrar._dirArchivoCFDorigen);
                String filebytes = Convert.ToBase64String(buf);

                MelraNex.Timbrar_RV.AuthSoapHd authentication = new MelraNex.Timbrar_RV.AuthSoapHd();

                authentication.strPassword = Timbrar._contrasenaTimb;
                authentication.strUserName = Timbrar._nombreUsuarioTimb;

                try
                {
                    MelraNex.Timbrar_RV.Service servicioTimbrado = new MelraNex.Timbrar_RV.Service();
                    servicioTimbrado.Url = Timbrar._urlTimb;
                    servicioTimbrado.AuthSoapHdValue = authentication;

                    Timbrar_RV.StructCfd structTimbrado = servicioTimbrado.GetTicket(filebytes);
                    // The only line that differs from TimbrarRV: the reply goes to _structCfdiRVL
                    // instead of _structCfdiRV.
                    this._structCfdiRVL = structTimbrado;

                    if(structTimbrado != null)
                    {
                        //parche para guardar timbre
                        string destino = Timbrar._dirArchivoCFDdestino ?? Timbrar._dirArchivoCFDorigen;

                        //si se quiere recuperar un CFD ya Timbrado previamente
                        if(structTimbrado.state == -82 && this._autoConsultarTimbrePrevio)
                        {
                            string rfc_emisor, rfc_receptor, serie_cfdi, folio_cfdi, fecha_exp, monto_operacion;
                            rfc_emisor = structTimbrado.RfcEmisor;
                            rfc_receptor = structTimbrado.RfcReceptor;
                            serie_cfdi = structTimbrado.Serie;
                            folio_cfdi = structTimbrado.Folio;
                            fecha_exp = structTimbrado.FechaExpedicion;
                            monto_operacion = structTimbrado.MontoOperacion;

                            string resConsultaTim;
                            //esto se puede hacer por UUID tambien
                            resConsultaTim = this.obtenerCfdiTimbradoEspecifico(rfc_emisor,
                                                                            rfc_receptor,
                                                                            serie_cfdi,
                                                                            folio_cfdi,
                                                                            destino);
                            if (resConsultaTim != "")
                            {
                                this._error = "Folio y serie previamente timbrados. Se intento recuperar el CFDI y no se pudo.";
                                this._advertencia = resConsultaTim;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                this._error = "";
                                this._advertencia = "Folio y serie previamente timbrados. Se recuperó el CFDI timbrado previamente";
                                this._state = EstadosProceso.Terminado;
                            }
                        }
                        else if(structTimbrado.Cfdi != null)
                        {
                            // el archivo ya esta timbrado, solo lo guardamos
                            byte[] codBase64 = Convert.FromBase64String(structTimbrado.Cfdi);
                            string resArch = bufferToFile(destino, codBase64);
                            if (resArch != null)
                            {
                                this._error = "No se pudo guardar archivo XML.";
                                this._advertencia = resArch;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                this._state = EstadosProceso.Terminado;
                            }
                        }
                        else
                        {
                            this._error = structTimbrado.Descripcion;
                            this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                            this._state = EstadosProceso.Error;
                        }
                    }
                    else
                    {
                        this._error = structTimbrado.Descripcion;
                        this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                        this._state = EstadosProceso.Error;
                    }
                    servicioTimbrado.Dispose();
                    structTimbrado = null;
                }
                catch (Exception e)
                {
                    this._error = "Error interno: " + e.Message;
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "El archivo no esta disponible o no existe.";
                this._state = EstadosProceso.Error;
            }

            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private void SellaVio()
        {
            // Same flow as TimbrarRV, but through the SellaVio proxy. Its Get_Ticket takes user,
            // password and RFC emisor as arguments instead of a SOAP header, which is why
            // verificarErroresEnDatos requires RFCemisor for this service.
            this._state = EstadosProceso.Procesando;
            if (Timbrar._urlTimb == null)
            {
                this._error = "No ha definido la URL del servicio de timbrado";
                this._state = EstadosProceso.Error;
            }
            else if (Timbrar._dirArchivoCFDorigen == null)
            {
                this._error = "No ha definido la ruta del archivo CFDI";
                this._state = EstadosProceso.Error;
            }
            else if (File.Exists(Timbrar._dirArchivoCFDorigen))
            {
                byte[] buf = fileToBuffer(Timbrar._dirArchivoCFDorigen);
                String filebytes = Convert.ToBase64String(buf);

                try
                {
                    SellaVio.Service servicioTimbrado = new MelraNex.SellaVio.Service();
                    servicioTimbrado.Url = Timbrar._urlTimb;

                    Timbrar_RV.StructCfd structTimbrado = servicioTimbrado.Get_Ticket(_nombreUsuarioTimb,
                        _contrasenaTimb,
                        _rfcEmisor,
                        filebytes);

                    // The reply is kept in _structCfdiLFE; EstructuraTimbradoCFDI does not return
                    // it.
                    this._structCfdiLFE = structTimbrado;

                    if (structTimbrado != null)
                    {
                        //parche para guardar timbre
                        string destino = Timbrar._dirArchivoCFDdestino ?? Timbrar._dirArchivoCFDorigen;

                        //si se quiere recuperar un CFD ya Timbrado previamente
                        if(structTimbrado.state == -82 && this._autoConsultarTimbrePrevio)
                        {
                            string rfc_emisor, rfc_receptor, serie_cfdi, folio_cfdi, fecha_exp, monto_operacion;
                            rfc_emisor = structTimbrado.RfcEmisor;
                            rfc_receptor = structTimbrado.RfcReceptor;
                            serie_cfdi = structTimbrado.Serie;
                            folio_cfdi = structTimbrado.Folio;
                            fecha_exp = structTimbrado.FechaExpedicion;
                            monto_operacion = structTimbrado.MontoOperacion;

                            string resConsultaTim;
                            //esto se puede hacer por UUID tambien
                            resConsultaTim = this.obtenerCfdiTimbradoEspecifico(rfc_emisor,
                                                                            rfc_receptor,
                                                                            serie_cfdi,
                                                                            folio_cfdi,
                                                                            destino);
                            if (resConsultaTim != "")                            
                            {
                                this._error = "Folio y serie previamente timbrados. Se intento recuperar el CFDI y no se pudo.";
                                this._advertencia = resConsultaTim;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                this._error = "";
                                this._advertencia = "Folio y serie previamente timbrados. Se recuperó el CFDI timbrado previamente";
                                this._state = EstadosProceso.Terminado;
                            }
                        }
                        else if (structTimbrado.Cfdi != null)
                        {
                            // el archivo ya esta timbrado, solo lo guardamos
                            byte[] codBase64 = Convert.FromBase64String(structTimbrado.Cfdi);
                            string resArch = bufferToFile(destino, codBase64);
                            if (resArch != null)
                            {
                                this._error = "No se pudo guardar archivo XML.";
                                this._advertencia = resArch;
                                this._state = EstadosProceso.Error;
                            }
                            else
                            {
                                this._state = EstadosProceso.Terminado;
                            }
                        }
                        else
                        {
                            this._error = structTimbrado.Descripcion;
                            this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                            this._state = EstadosProceso.Error;
                        }
                    }
                    else
                    {
                        this._error = structTimbrado.Descripcion;
                        this._advertencia = "La estructura del CFDI es nula, no regresó información con el servicio web.";
                        this._state = EstadosProceso.Error;
                    }
                    servicioTimbrado.Dispose();
                    structTimbrado = null;
                }
                catch (Exception e)
                {
                    this._error = "Error interno: " + e.Message;
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "El archivo no esta disponible o no existe.";
                this._state = EstadosProceso.Error;
            }

            GC.Collect();
        }
        #region TimbradoMasivo
        /// <version 1.1.0.0 02/09/2013>
        public void agregar_timbre_TimbradoMasivo(string ruta_CFD_nuevo, String ruta_CFDI_timbrado)
        {
            // Queues one file for bulk stamping. The destination may be empty; the worker then
            // writes the stamped CFDI over the source. Rows added after timbradoMasivo starts are
            // not picked up, because the thread count is fixed at that moment.
            DataRow fila = Timbrar._dtbTimbres.NewRow();
            fila["cfd"] = ruta_CFD_nuevo;
            fila["cfd2"] = ruta_CFDI_timbrado;
            Timbrar._dtbTimbres.Rows.Add(fila);
        }

        /// <version 1.1.0.0 28/08/2013>
        private void timbradoMasivo()
        {
            // A source folder adds its files to whatever rows are already queued, so one run can
            // mix manual rows and folder rows.
            if (Timbrar._carpetaOrigenCFD != null)
            {
                this.llenar_dtbTimbres_de_carpeta();
            }

            if (Timbrar._dtbTimbres == null)
            {
                this._state = EstadosProceso.Error;
                this._error = "Tabla de timbres vacia. No se pudo realizar timbrado masivo.";
                this._advertencia = "Porfavor agregue timbres con agregar_timbre_Timbrado_Masivo. O especifique una CarpetaOrigenCFDs";
            }
            else if (Timbrar._dtbTimbres.Rows.Count == 0)
            {
                this._state = EstadosProceso.Error;
                this._error = "Tabla de timbres vacia. No se pudo realizar timbrado masivo.";
                this._advertencia = "Por favor agregue timbres con agregar_timbre_Timbrado_Masivo. O especifique una CarpetaOrigenCFDs";
            }
            else
            {
                // One thread per row. The row index is passed as the thread argument; the threads
                // read and write the shared table one at a time (_candadoTimbres).
                this._numTimbres = Timbrar._dtbTimbres.Rows.Count;
                // Example: three rows start threads named Hilo0, Hilo1 and Hilo2, and each thread
                // gets its row index, 0, 1 or 2, as the argument.
                for (int f = 0; f < this._numTimbres; f++)
                {
                    Thread hilo = new Thread(timbrarEnParalelo);
                    // Background threads do not keep the process alive. If the host exits first,
                    // unfinished rows keep DBNull in timbrado and error.
                    hilo.IsBackground = true;
                    hilo.Name = String.Format("Hilo{0}", f);

                    this._hilos.Add(hilo);
                    hilo.Start(f);
                }
            }
            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private void llenar_dtbTimbres_de_carpeta()
        {
            // A missing source folder sets the messages but not the state, so timbradoMasivo goes
            // on with any rows already queued.
            if (!Directory.Exists(Timbrar._carpetaOrigenCFD))
            {
                this._error = "No existe la carpeta de origen de CFDs.";
                this._advertencia = Timbrar._carpetaOrigenCFD;
            }
            else
            {
                // With no destination folder set, stamped files go into a subfolder of the source
                // named Timbrados followed by the current date as yyyyMMdd. The folder is created
                // if it is missing and then stored in the static field.
                if (Timbrar._carpetaDestinoCFD == null || Timbrar._carpetaDestinoCFD == "")
                {
                    if (!Directory.Exists(Timbrar._carpetaDestinoCFD))
                    {
                        string carpetaTimbrados = Timbrar._carpetaOrigenCFD + "\\Timbrados" + DateTime.Now.ToString("yyyyMMdd");
                        if (!Directory.Exists(carpetaTimbrados))
                            Directory.CreateDirectory(carpetaTimbrados);

                        Timbrar._carpetaDestinoCFD = carpetaTimbrados;
                    }
                }

                String[] arrayArchivos;
                // GetFiles lists only the top level of the source folder, not its subfolders.
                arrayArchivos = Directory.GetFiles(Timbrar._carpetaOrigenCFD);

                for (int ind = 0; ind < arrayArchivos.Length; ind++)
                {
                    // The extension test is an exact, case-sensitive comparison, so a file ending
                    // in .XML is skipped. Each row's destination is the destination folder joined
                    // with the same file name.
                    if (Path.GetExtension(arrayArchivos[ind]) == ".xml")
                        this.agregar_timbre_TimbradoMasivo(arrayArchivos[ind], Timbrar._carpetaDestinoCFD + "\\"
                            + Path.GetFileName(arrayArchivos[ind]));
                }
            }
        }

        /// <version 1.1.0.0 28/08/2013>
        private void timbrarEnParalelo(Object fila)
        {
            // Each thread handles one row. It copies the two paths out under the lock, calls the
            // service without holding the lock, and takes the lock again only to write the result,
            // so a slow call does not hold up the other threads.
            String rutaDestino, rutaOrigen;
            // A DBNull cell converts to an empty string through ToString, so rutaOrigen is never
            // null here. An empty path fails the File.Exists check instead.
            lock (Timbrar._candadoTimbres)
            {
                rutaOrigen = Timbrar._dtbTimbres.Rows[(int)fila]["cfd"].ToString();
                rutaDestino = Timbrar._dtbTimbres.Rows[(int)fila]["cfd2"].ToString();
            }

            String error = null;
            bool timbrado = false;

            if (rutaOrigen != null)
            {
                // Every thread builds its own proxy and header from the static credentials and
                // URL, so those must not change while bulk stamping runs.
                if (File.Exists(rutaOrigen))
                {
                    byte[] buf = fileToBuffer(rutaOrigen);
                    String filebytes = Convert.ToBase64String(buf);

                    MelraNex.Timbrar_RV.AuthSoapHd authentication = new MelraNex.Timbrar_RV.AuthSoapHd();

                    authentication.strPassword = Timbrar._contrasenaTimb;
                    authentication.strUserName = Timbrar._nombreUsuarioTimb;

                    try
                    {
                        MelraNex.Timbrar_RV.Service servicioTimbrado = new MelraNex.Timbrar_RV.Service();
                        servicioTimbrado.Url = Timbrar._urlTimb;
                        servicioTimbrado.AuthSoapHdValue = authentication;

                        Timbrar_RV.StructCfd structTimbrado = servicioTimbrado.GetTicket(filebytes);
                        // Unlike the single-file routines, a -82 reply gets no recovery here. Any
                        // reply without Cfdi is recorded with its Descripcion as the row's error.
                        if (structTimbrado.Cfdi != null)
                        {
                            // An empty destination cell means the source file itself is
                            // overwritten with the stamped CFDI.
                            if (rutaDestino == null || rutaDestino == "")
                            {
                                rutaDestino = rutaOrigen;
                            }
                            byte[] codBase64 = Convert.FromBase64String(structTimbrado.Cfdi);
                            string resArch = bufferToFile(rutaDestino, codBase64);
                            if (resArch != null)
                            {
                                error = resArch;
                            }
                            else
                            {
                                timbrado = true;
                            }

                            servicioTimbrado.Dispose();
                        }
                        else
                        {
                            servicioTimbrado.Dispose();
                            error = structTimbrado.Descripcion;

                            servicioTimbrado.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        error = "Error interno: " + e.Message;
                    }
                }
                else
                {
                    error = "El archivo no esta disponible o no existe.";
                }
            }
            else
            {
                error = "CFD valor nulo.";
            }

            // timbrado is true only when the file was written. error stays null on success and
            // holds the reason otherwise.
            lock (Timbrar._candadoTimbres)
            {
                Timbrar._dtbTimbres.Rows[(int)fila]["timbrado"] = timbrado;
                Timbrar._dtbTimbres.Rows[(int)fila]["error"] = error;
            }

            GC.Collect();
        }
        #endregion
        #endregion

        #region CANCELACION
        /// <version 1.0.0.0 28/08/2013>
        public void agregar_folio_cancelacion(String uuid_CFDI_a_cancelar)
        {
            // UUIDs stay queued for the life of the instance; nothing here removes rows. Every
            // later request and receipt download on this instance therefore includes all UUIDs
            // added so far.
            DataRow fila = this._dtbFolios.NewRow();
            fila["UUID"] = uuid_CFDI_a_cancelar;
            this._dtbFolios.Rows.Add(fila);
        }

        /// <version 1.1.0.0 28/08/2013>
        private void cancelarTimbreRV()
        {
            // Sends the signed cancellation XML, base64 encoded, to CancelTicket on the stamping
            // URL. Success needs both state 0 and an empty Descripcion; any other reply reports
            // Descripcion as the error.
            this._state = EstadosProceso.Procesando;
            if (this._archivoXMLCancelacion != null)
            {
                // Every .xml in the path is removed and one suffix is added back when the file is
                // used. So 'c:\req\cancel.xml' and 'c:\req\cancel' both read 'c:\req\cancel.xml',
                // and the field keeps the stripped form.
                this._archivoXMLCancelacion = this._archivoXMLCancelacion.Replace(".xml", "");

                if (File.Exists(this._archivoXMLCancelacion + ".xml"))
                {
                    byte[] buf = fileToBuffer(this._archivoXMLCancelacion + ".xml");
                    String filebytes = Convert.ToBase64String(buf);

                    MelraNex.Timbrar_RV.AuthSoapHd authentication = new MelraNex.Timbrar_RV.AuthSoapHd();

                    authentication.strPassword = Timbrar._contrasenaTimb;
                    authentication.strUserName = Timbrar._nombreUsuarioTimb;

                    // The service call is not inside a try. A network or SOAP exception reaches
                    // the caller of consumirServicio, which then writes no log line.
                    MelraNex.Timbrar_RV.Service serv = new MelraNex.Timbrar_RV.Service();
                    serv.AuthSoapHdValue = authentication;
                    serv.Url = this.URLServicioDeTimbrado;
                    SellaVio.StructCancel structCancel = serv.CancelTicket(filebytes);
                    this._structCancelacion = structCancel;
                    // _error is set to Descripcion before the success test, so after a success it
                    // holds the empty description.
                    this._error = structCancel.Descripcion;

                    if (structCancel.state == 0 && structCancel.Descripcion == "")
                    {
                        // An RFC already set, for example by crear_XML_Cancelacion, takes
                        // precedence. Otherwise the requester RFC from the reply is used for the
                        // receipt queries.
                        if (this._rfcEmisor == "")
                            this._rfcEmisor = structCancel.RfcSolicitante;

                        // Receipts go into the folder of the cancellation file, one per UUID.
                        // Their failures do not change the outcome: exceptions are swallowed, and
                        // Terminado is set afterwards, which also replaces the Procesando left by
                        // obtenerAcuseCancelacionUUID.
                        if (Timbrar._autoGuardarAcuseCancelacion)
                        {
                            try
                            {
                                this.guardarAcusesCancelacion(Path.GetDirectoryName(this._archivoXMLCancelacion), this._rfcEmisor);
                            }
                            catch
                            {
                            }
                        }
                        this._state = EstadosProceso.Terminado;
                    }
                    else
                    {
                        this._error = structCancel.Descripcion;
                        this._state = EstadosProceso.Error;
                    }
                    serv.Dispose();
                }
                else
                {
                    // Reached when no file exists at the stripped path plus .xml.
                    this._error = "No se pudo crear el XML de cancelación.";
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "No se ha definido un archivo de cancelación";
                this._state = EstadosProceso.Error;
            }

            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private void cancelarTimbreRVL()
        {
            // Same as cancelarTimbreRV, with the same proxy, URL and CancelTicket call, except
            // that the reply is not stored in _structCancelacion.
            this._state = EstadosProceso.Procesando;
            if (this._archivoXMLCancelacion != null)
            {
                this._archivoXMLCancelacion = this._archivoXMLCancelacion.Replace(".xml", "");

                if (File.Exists(this._archivoXMLCancelacion + ".xml"))
                {
                    byte[] buf = fileToBuffer(this._archivoXMLCancelacion + ".xml");
                    String filebytes = Convert.ToBase64String(buf);

                    MelraNex.Timbrar_RV.AuthSoapHd authentication = new MelraNex.Timbrar_RV.AuthSoapHd();

                    authentication.strPassword = Timbrar._contrasenaTimb;
                    authentication.strUserName = Timbrar._nombreUsuarioTimb;

                    MelraNex.Timbrar_RV.Service serv = new MelraNex.Timbrar_RV.Service();
                    serv.AuthSoapHdValue = authentication;
                    serv.Url = this.URLServicioDeTimbrado;
                    SellaVio.StructCancel structCancel = serv.CancelTicket(filebytes);
                    this._error = structCancel.Descripcion;

                    if (structCancel.state == 0 && structCancel.Descripcion == "")
                    {
                        if (this._rfcEmisor == "")
                            this._rfcEmisor = structCancel.RfcSolicitante;

                        if (Timbrar._autoGuardarAcuseCancelacion)
                        {
                            try
                            {
                                this.guardarAcusesCancelacion(Path.GetDirectoryName(this._archivoXMLCancelacion), this._rfcEmisor);
                            }
                            catch
                            {
                            }
                        }
                        this._state = EstadosProceso.Terminado;
                    }
                    else
                    {
                        this._error = structCancel.Descripcion;
                        this._state = EstadosProceso.Error;
                    }
                    serv.Dispose();
                }
                else
                {
                    this._error = "No se pudo crear el XML de cancelación.";
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "No se ha definido un archivo de cancelación";
                this._state = EstadosProceso.Error;
            }

            GC.Collect();
        }

        /// <version 1.0.0.0 07/12/2012>
        private void cancelarTimbreLFE()
        {
            // Uses the SellaVio proxy's Cancel_Ticket, passing user, password and RFCemisor as
            // arguments. RFCemisor may still be empty here; it is taken from the reply's
            // RfcSolicitante only on success.
            this._state = EstadosProceso.Procesando;
            if (this._archivoXMLCancelacion != null)
            {
                this._archivoXMLCancelacion = this._archivoXMLCancelacion.Replace(".xml", "");

                if (File.Exists(this._archivoXMLCancelacion + ".xml"))
                {
                    byte[] buf = fileToBuffer(this._archivoXMLCancelacion + ".xml");
                    String filebytes = Convert.ToBase64String(buf);

                    SellaVio.Service serv = new MelraNex.SellaVio.Service();
                    serv.Url = this.URLServicioDeTimbrado;
                    SellaVio.StructCancel structCancel = serv.Cancel_Ticket(_nombreUsuarioTimb, _contrasenaTimb, _rfcEmisor, filebytes);
                    this._error = structCancel.Descripcion;

                    if (structCancel.state == 0 && structCancel.Descripcion == "")
                    {
                        if (this._rfcEmisor == "")
                            this._rfcEmisor = structCancel.RfcSolicitante;

                        if (Timbrar._autoGuardarAcuseCancelacion)
                        {
                            try
                            {
                                this.guardarAcusesCancelacion(Path.GetDirectoryName(this._archivoXMLCancelacion), this._rfcEmisor);
                            }
                            catch
                            {
                            }
                        }
                        this._state = EstadosProceso.Terminado;
                    }
                    else
                    {
                        this._error = structCancel.Descripcion;
                        this._state = EstadosProceso.Error;
                    }
                    serv.Dispose();
                }
                else
                {
                    this._error = "No se pudo crear el XML de cancelación.";
                    this._state = EstadosProceso.Error;
                }
            }
            else
            {
                this._error = "No se ha definido un archivo de cancelación";
                this._state = EstadosProceso.Error;
            }


            GC.Collect();
        }

        /// <version 1.0.0.0 07/12/2012>
        public void crear_Archivo_PFX_Consola(string ruta_ejecutable_MIPFX, string ruta_certificado, string ruta_llave_privada, string contrasena_llave_y_PFX, string ruta_y_nombre_PFX)
        {
            // Runs an external program with four quoted arguments: certificate, private key,
            // password and output PFX path. It blocks until the program exits. Example: C:\a.cer,
            // C:\a.key, p and C:\a.pfx become the text  "C:\a.cer" "C:\a.key" "p" "C:\a.pfx" with
            // a leading space.
            string argumentos = "";

            argumentos = argumentos + " \"" + escaparArgumento(ruta_certificado) + "\"";
            argumentos = argumentos + " \"" + escaparArgumento(ruta_llave_privada) + "\"";
            argumentos = argumentos + " \"" + escaparArgumento(contrasena_llave_y_PFX) + "\"";
            argumentos = argumentos + " \"" + escaparArgumento(ruta_y_nombre_PFX) + "\"";

            Process consolaPFX = new Process();
            consolaPFX.StartInfo.FileName = ruta_ejecutable_MIPFX;
            consolaPFX.StartInfo.Arguments = argumentos;
            // UseShellExecute must be false for Process to redirect standard streams.
            // CreateNoWindow keeps a console window from appearing.
            consolaPFX.StartInfo.RedirectStandardInput = consolaPFX.StartInfo.RedirectStandardOutput = true;
            consolaPFX.StartInfo.CreateNoWindow = true;
            consolaPFX.StartInfo.UseShellExecute = false;
            try
            {
                consolaPFX.Start();
            }
            catch (Exception e)
            {
                // Only a failure to start the program sets _error. The exit code is not read.
                this._error = e.Message;
                return;
            }
            consolaPFX.WaitForExit();
            consolaPFX.Dispose();
            consolaPFX.Close();
        }

        /// <summary>
        /// Escapes a value so that, once wrapped in double quotes, the usual Windows command-line
        /// parsing reads it back unchanged. Backslashes are counted rather than copied right away,
        /// because their meaning depends on what follows them.
        /// </summary>
        private static string escaparArgumento(string valor)
        {
            // Null or empty comes back unchanged. The caller's concatenation treats null as empty,
            // so either one becomes an empty quoted argument.
            if (string.IsNullOrEmpty(valor))
                return valor;

            StringBuilder sb = new StringBuilder();
            int barras = 0;
            foreach (char c in valor)
            {
                if (c == '\\')
                {
                    barras++;
                    continue;
                }
                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote. Example: a\"b, one backslash then a quote, becomes a\\\"b. Before any
                // other character the backslashes are copied as they are.
                if (c == '"')
                    sb.Append('\\', barras * 2 + 1);
                else
                    sb.Append('\\', barras);
                sb.Append(c);
                barras = 0;
            }
            // Trailing backslashes are doubled because the caller's closing quote follows them.
            // Example: C:\dir\ ends with one pending backslash and becomes C:\dir\\.
            sb.Append('\\', barras * 2);
            return sb.ToString();
        }

        /// <version 1.1.0.0 28/08/2013>
        public void crear_XML_Cancelacion(
            string ruta_y_nombre_PFX,
            string contrasena_PFX,
            string URI_referencia,
            string rfc_Emisor,
            string nombre_de_archivo)
        {
            // Builds the cancellation request from the queued UUIDs, signs it with the PFX's
            // private key as an enveloped XML signature, and saves it. A Cancelar service called
            // later on this instance sends that file.
            this._rfcEmisor = rfc_Emisor;
            String cancelacionXml = this.crear_cabecera_XML_cancelacion(rfc_Emisor);
            // An empty header means crear_cabecera_XML_cancelacion rejected the RFC or found no
            // UUIDs, so nothing is signed or saved.
            if (cancelacionXml == "") return;
            // A bare & would make LoadXml throw, so each & in the text is turned into &amp; before
            // parsing.
            if (cancelacionXml.Contains("&"))
                cancelacionXml = cancelacionXml.Replace("&", "&amp;");

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(cancelacionXml);

                SignedXml signedXml = new SignedXml(xmlDoc);

                // MachineKeySet imports the private key into the machine key store instead of the
                // current user's store.
                X509Certificate2 x509 = new X509Certificate2(ruta_y_nombre_PFX, contrasena_PFX, X509KeyStorageFlags.MachineKeySet);

                signedXml.SigningKey = x509.PrivateKey;
                signedXml.KeyInfo = new KeyInfo();
                // KeyInfo carries the certificate together with its issuer name and serial number,
                // so the receiver can identify which certificate signed the request.
                KeyInfoX509Data keyInfoData = new KeyInfoX509Data(x509);
                keyInfoData.AddIssuerSerial(x509.Issuer, x509.SerialNumber.ToString());
                signedXml.KeyInfo.AddClause(keyInfoData);
                // The reference URI chooses what is signed. The enveloped-signature transform
                // leaves the Signature element out of the digest so it can sit inside the signed
                // root; the true argument keeps comments in the signed form.
                Reference reference = new Reference();
                reference.Uri = URI_referencia;
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();

                // The Signature is imported into the document and appended as the last child of
                // the root, after the Folios elements.
                XmlNode signature = xmlDoc.ImportNode(signedXml.GetXml(), true);
                xmlDoc.DocumentElement.AppendChild(signature);
                // The path is recorded before saving, so RutaSolicitudDeCancelacion points to it
                // even if the save fails.
                this._archivoXMLCancelacion = nombre_de_archivo;
                this.guardarArchivoXML(nombre_de_archivo, xmlDoc.InnerXml);
            }
            catch (Exception e)
            {
                this._error = e.Message;
                this._state = EstadosProceso.Terminado;
            }
            cancelacionXml = null;;
            GC.Collect();
        }

        /// <version 2.0.0.0 11/11/2014>
        public void crear_XML_CancelacionBuffer(byte[] PFXBuffer, string contrasena_PFX, string URI_referencia, string rfc_Emisor, string nombre_de_archivo)
        {
            // Same steps as crear_XML_Cancelacion, but the PFX is read from a byte array instead
            // of a file path.
            this._rfcEmisor = rfc_Emisor;
            String cancelacionXml = this.crear_cabecera_XML_cancelacion(rfc_Emisor);
            if (cancelacionXml == "") return;
            if (cancelacionXml.Contains("&"))
                cancelacionXml = cancelacionXml.Replace("&", "&amp;");

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(cancelacionXml);

                SignedXml signedXml = new SignedXml(xmlDoc);

                X509Certificate2 x509 = new X509Certificate2(PFXBuffer, contrasena_PFX, X509KeyStorageFlags.MachineKeySet);

                signedXml.SigningKey = x509.PrivateKey;
                signedXml.KeyInfo = new KeyInfo();
                KeyInfoX509Data keyInfoData = new KeyInfoX509Data(x509);
                keyInfoData.AddIssuerSerial(x509.Issuer, x509.SerialNumber.ToString());
                signedXml.KeyInfo.AddClause(keyInfoData);
                Reference reference = new Reference();
                reference.Uri = URI_referencia;
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(true));
                signedXml.AddReference(reference);
                signedXml.ComputeSignature();

                XmlNode signature = xmlDoc.ImportNode(signedXml.GetXml(), true);
                xmlDoc.DocumentElement.AppendChild(signature);

                this._archivoXMLCancelacion = nombre_de_archivo;
                this.guardarArchivoXML(nombre_de_archivo, xmlDoc.InnerXml);
            }
            catch (Exception e)
            {
                this._error = e.Message;
                this._state = EstadosProceso.Terminado;
            }
            cancelacionXml = null;;
            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private void guardarArchivoXML(string NombreDeArchivo, string strXML)
        {
            // The text is parsed before it is written, so malformed XML throws from Load, which is
            // outside the try and reaches the caller. Only Save errors are caught into _error.
            byte[] docByte = System.Text.Encoding.UTF8.GetBytes(strXML);
            MemoryStream memStream = new MemoryStream(docByte);

            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, the parser does not fetch external DTDs or entities while
            // loading.
            xmlDoc.XmlResolver = null;
            // Saved as it was signed: whitespace is part of what an XML signature covers.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(memStream);
            // Every .xml in the name is removed and one suffix is appended, so 'acuse.xml' and
            // 'acuse' both save as 'acuse.xml'.
            NombreDeArchivo = NombreDeArchivo.Replace(".xml", "");
            try
            {
                xmlDoc.Save(NombreDeArchivo + ".xml");
            }
            catch (Exception exc)
            {
                this._error = exc.Message;
            }
            memStream = null;
            xmlDoc = null;
            GC.Collect();
        }

        /// <version 1.1.0.0 28/08/2013>
        private string crear_cabecera_XML_cancelacion(String strRFC)
        {
            // Returns the unsigned Cancelacion element as text, or an empty string when the RFC
            // length is wrong, no UUIDs are queued or building failed.
            String xmlFolios = "";
            String xmlCancelacion = "";

            // Accepts only RFCs 12 or 13 characters long; any other length sets the error and
            // state and returns empty.
            if (strRFC.Length == 12 | strRFC.Length == 13)
            {
                if (this._dtbFolios.Rows.Count > 0)
                {
                    if (this._dtbFolios.Rows[0]["UUID"] != null)
                    {
                        try
                        {
                            // Example: UUIDs A and B give
                            // <Folios><UUID>A</UUID></Folios><Folios><UUID>B</UUID></Folios>.
                            // Values are inserted as they are, without escaping.
                            for (int ind = 0; ind <= this._dtbFolios.Rows.Count - 1; ind++)
                            {
                                xmlFolios = xmlFolios + "<Folios><UUID>" +
                                    this._dtbFolios.Rows[ind]["UUID"] +
                                    "</UUID></Folios>";
                            }
                            // Fecha is local time formatted as yyyy-MM-ddTHH:mm:ss with no offset.
                            // The root declares the xsd and xsi prefixes and the cancellation
                            // namespace as its default namespace.
                            xmlCancelacion = "<Cancelacion xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Fecha=\"" +
                                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                                "\" RfcEmisor=\"" + strRFC +
                                "\" xmlns=\"http://cancelacfd.sat.gob.mx\">" +
                                xmlFolios + "</Cancelacion>";
                        }
                        catch (Exception err)
                        {
                            this._error = err.Message;
                            this._state = EstadosProceso.Error;
                        }
                    }
                    else
                    {
                        this._error = "No ha ingresado ningún folio";
                        this._state = EstadosProceso.Error;
                    }
                }
            }
            else
            {
                this._error = "El tamaño del RFC es incorrecto";
                this._state = EstadosProceso.Error;
            }
            GC.Collect();
            return xmlCancelacion;
        }

        /// <version 1.1.0.0 28/08/2013>
        private string[] leer_datos_CFD(string rutaCFD)
        {
            // Pulls five attribute values out of a CFD by plain text search, not XML parsing: [0]
            // tipoDeComprobante, [1] and [2] the first and second rfc attributes found, [3] fecha
            // and [4] total.
            string[] _datos = new string[5];
            StreamReader sr = File.OpenText(rutaCFD);

            string datos_CFD = sr.ReadToEnd();
            // The numbers added are the lengths of the searched text, so ind lands on the first
            // character of the value. tipoDeComprobante=" is 19 characters, rfc=" is 5, and
            // fecha=" and total=" are 7.
            int ind = datos_CFD.IndexOf("tipoDeComprobante=\"") + 19;
            int fin = datos_CFD.IndexOf("\"", ind);

            _datos[0] = datos_CFD.Substring(ind, fin - ind);
            ind = datos_CFD.IndexOf("rfc=\"") + 5;
            fin = datos_CFD.IndexOf("\"", ind);

            _datos[1] = datos_CFD.Substring(ind, fin - ind);
            // The second rfc search starts at the end of the first value, so it finds the next rfc
            // attribute in document order.
            ind = datos_CFD.IndexOf("rfc=\"", fin) + 5;
            fin = datos_CFD.IndexOf("\"", ind);

            _datos[2] = datos_CFD.Substring(ind, fin - ind);
            ind = datos_CFD.IndexOf("fecha=\"") + 7;
            fin = datos_CFD.IndexOf("\"", ind);

            _datos[3] = datos_CFD.Substring(ind, fin - ind);
            ind = datos_CFD.IndexOf("total=\"", fin - ind) + 7;
            fin = datos_CFD.IndexOf("\"", ind);

            _datos[4] = datos_CFD.Substring(ind, fin - ind);
            sr.Dispose();
            sr.Close();

            GC.Collect();

            return _datos;
        }

        /// <version 1.1.0.0 28/08/2013>
        private int guardarAcusesCancelacion(String rutaAcuseCancel, String RFCEmisor)
        {
            // Downloads one receipt per queued UUID to rutaAcuseCancel\UUID.xml and returns how
            // many were saved.
            string err = "";
            int guardados = 0;
            if (this._dtbFolios.Rows.Count > 0)
            {
                if (this._dtbFolios.Rows[0]["UUID"] != null)
                {
                    try
                    {
                        for (int ind = 0; ind <= this._dtbFolios.Rows.Count - 1; ind++)
                        {
                            string res = this.obtenerAcuseCancelacionUUID(this._dtbFolios.Rows[ind]["UUID"].ToString(), RFCEmisor,
                                rutaAcuseCancel + "\\" + this._dtbFolios.Rows[ind]["UUID"].ToString() + ".xml");

                            // obtenerAcuseCancelacionUUID returns an empty string on success, so
                            // guardados counts the receipts that were saved. Messages from failed
                            // queries are joined, one per line.
                            if (res == "")
                                guardados++;
                            else
                                err = err + res + "\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        this._error = ex.Message;
                    }
                }
                else
                {
                    this._error = "No ha ingresado ningún folio";
                    this._state = EstadosProceso.Error;
                }
            }

            // Example: three UUIDs with one failure return 2, and _error becomes that failure's
            // message plus a newline. When all are saved, _error keeps what the last receipt call
            // set.
            if (guardados < this._dtbFolios.Rows.Count)
                this._error = err;

            GC.Collect();
            return guardados;
        }

        /// <version 1.1.0.0 28/08/2013>
        public string obtenerAcuseCancelacionRfcFecha(String rfc_emisor, String fecha_imp_CFD, String ruta_acuse)
        {
            // Returns an empty string on success or a message otherwise. The settings checks
            // return early without touching _error or _state.
            String err = "";

            if (Timbrar._nombreUsuarioCons == null)
            {
                return "No ha definido un usuario para el servicio de consulta";
            }

            if (Timbrar._contrasenaCons == null)
            {
                return "No ha definido la constraseña del servicio de consulta";
            }

            if (Timbrar._urlCons == null)
            {
                return "No ha definido la URL del servicio de consulta";
            }

            try
            {
                ConsultasCFD.Service1 servicioCons = new ConsultasCFD.Service1();
                servicioCons.Url = Timbrar._urlCons;

                Timbrar._structAcuseCancel = servicioCons.Consultar_Acuse_Cancelado_Fecha_Rfcemisor(rfc_emisor, fecha_imp_CFD,
                    Timbrar._nombreUsuarioCons, Timbrar._contrasenaCons);

                // The service's _ERROR text becomes both the return value and MensajeDeError. Only
                // an empty text leads to saving the receipt.
                err = this._error = Timbrar._structAcuseCancel._ERROR;
                if (this._error == "")
                {
                    // One leading backslash is removed, so '\acuse.xml' is saved as 'acuse.xml',
                    // relative to the current directory.
                    if (ruta_acuse.StartsWith("\\"))
                        ruta_acuse = ruta_acuse.Remove(0, 1);

                    this.guardarArchivoXML(ruta_acuse,
                        Timbrar._structAcuseCancel.xml);
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }

            GC.Collect();
            return err;
        }

        /// <version 1.1.0.0 15/09/2013>
        public string obtenerAcuseCancelacionUUID(String uuid_cancelado, string rfc_emisor, String ruta_acuse)
        {
            // Same contract as obtenerAcuseCancelacionRfcFecha, but the receipt is looked up by
            // UUID and emisor RFC. guardarAcusesCancelacion calls it once per queued UUID.
            String err = "";

            if (Timbrar._nombreUsuarioCons == null)
            {
                return "No ha definido un usuario para el servicio de consulta";
            }

            if (Timbrar._contrasenaCons == null)
            {
                return "No ha definido la constraseña del servicio de consulta";
            }

            // The state becomes Procesando and nothing in this method sets it back. Callers such
            // as the cancellation routines set the final state after it returns.
            this._state = EstadosProceso.Procesando;

            if (Timbrar._urlCons == null)
            {
                return "No ha definido la URL del servicio de consulta";
            }

            try
            {
                ConsultasCFD.Service1 servicioCons = new ConsultasCFD.Service1();
                servicioCons.Url = Timbrar._urlCons;

                Timbrar._structAcuseCancel = servicioCons.Consultar_Acuse_cancelado_UUID(uuid_cancelado,
                    Timbrar._nombreUsuarioCons, Timbrar._contrasenaCons, rfc_emisor);

                err = this._error = Timbrar._structAcuseCancel._ERROR;
                if (this._error == "")
                {
                    if (ruta_acuse.StartsWith("\\"))
                        ruta_acuse = ruta_acuse.Remove(0, 1);

                    this.guardarArchivoXML(ruta_acuse,
                        Timbrar._structAcuseCancel.xml);
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }

            GC.Collect();
            return err;
        }

        /// <version 1.1.0.0 15/09/2013>
        public string obtenerCfdiTimbradoEspecifico(String rfc_emisor, String rfc_receptor,
            String serie_cfdi, String folio_cfdi, String ruta_guardar_cfdi)
        {
            // Looks up one stamped CFDI by emisor, receptor, serie and folio, passing two empty
            // strings for the remaining search arguments, and saves the returned XML at
            // ruta_guardar_cfdi. The stamping routines call it on a -82 reply.
            String err = "";

            if (Timbrar._nombreUsuarioCons == null)
            {
                return "No ha definido un usuario para el servicio de consulta";
            }

            if (Timbrar._contrasenaCons == null)
            {
                return "No ha definido la constraseña del servicio de consulta";
            }

            if (Timbrar._urlCons == null)
            {
                return "No ha definido la URL del servicio de consulta";
            }

            try
            {
                ConsultasCFD.Service1 servicioCons = new ConsultasCFD.Service1();
                servicioCons.Url = Timbrar._urlCons;

                // The inner catch turns a failed call into the returned message. Errors from the
                // save step are swallowed by the outer catch and do not change the returned text.
                try
                {
                    Timbrar._structConsultaTimbre =
                        servicioCons.Consultar_cfdi_timbrado_especifico(rfc_emisor, rfc_receptor, serie_cfdi,
                        folio_cfdi, "", "", Timbrar._nombreUsuarioCons, Timbrar._contrasenaCons);

                    err = Timbrar._structConsultaTimbre._ERROR;
                }
                catch (Exception e)
                {
                    err = e.Message;
                }

                // The file is saved only when the reply has no error and non-empty xml.
                if (err == "" && Timbrar._structConsultaTimbre.xml != "")
                {
                    guardarArchivoXML(ruta_guardar_cfdi, Timbrar._structConsultaTimbre.xml);
                }
            }
            catch
            {
            }
            GC.Collect();
            return err;
        }

        /// <version 1.0.0.0 07/12/2012>
        public string obtenerCfdiTimbradoUUID(String uuid_cfdi, string rfc_emisor, String ruta_guardar_cfdi)
        {
            // Looks up a stamped CFDI by UUID and emisor RFC and saves it like the lookup above.
            // Any exception, from the call or the save, is swallowed, and the method returns
            // whatever err held at that point.
            String err = "";

            if (Timbrar._nombreUsuarioCons == null)
            {
                return "No ha definido un usuario para el servicio de consulta";
            }

            if (Timbrar._contrasenaCons == null)
            {
                return "No ha definido la constraseña del servicio de consulta";
            }

            if (Timbrar._urlCons == null)
            {
                return "No ha definido la URL del servicio de consulta";
            }

            try
            {
                ConsultasCFD.Service1 servicioCons = new ConsultasCFD.Service1();
                servicioCons.Url = Timbrar._urlCons;

                Timbrar._structConsultaTimbre =
                    servicioCons.Consultar_cfdi_timbrado_UUID(uuid_cfdi, Timbrar._nombreUsuarioCons,
                    Timbrar._contrasenaCons, rfc_emisor);

                err = Timbrar._structConsultaTimbre._ERROR;

                if (err == "" && Timbrar._structConsultaTimbre.xml != "")
                {
                    guardarArchivoXML(ruta_guardar_cfdi, Timbrar._structConsultaTimbre.xml);
                }
                servicioCons.Dispose();
            }
            catch
            {
            }
            GC.Collect();
            return err;
        }

        /// <version 1.0.0.0 07/12/2012>
        public void consultarTimbres(String rfc_emisor)
        {
            // Starts at Error so that a failed credential check leaves that state. Unlike the
            // other queries, empty strings also count as unset here.
            this._state = EstadosProceso.Error;
            if (Timbrar._nombreUsuarioCons == "" || Timbrar._nombreUsuarioCons == null)
            {
                this._error = "No ha definido un nombre de Usuario para el servicio de consulta de timbres.";
            }
            else if (Timbrar._contrasenaCons == "" || Timbrar._contrasenaCons == null)
            {
                this._error = "No ha definido una Constraseña para el servicio de consulta de timbres.";
            }
            else
            {
                try
                {
                    ConsultasCFD.Service1 servicioCons = new ConsultasCFD.Service1();
                    // With no query URL set, the proxy keeps the Url it was built with.
                    if (Timbrar._urlCons != null)
                    {
                        servicioCons.Url = Timbrar._urlCons;
                    }

                    // Only rfc_emisor is sent. The reply goes to the static field read by
                    // EstructuraTimbresCliente.
                    Timbrar._structTimbresCliente = servicioCons.Consultar_timbres(rfc_emisor);
                    // A service-side error still ends in Terminado, with the reason in
                    // MensajeDeError, so callers must check that message and not only
                    // EstadoActual.
                    if (Timbrar._structTimbresCliente._ERROR == null)
                    {
                        this._state = EstadosProceso.Terminado;
                    }
                    else
                    {
                        this._state = EstadosProceso.Terminado;
                        this._error = Timbrar._structTimbresCliente._ERROR;
                        this._advertencia = "Error al llamar al servicio de consultar timbres.";
                    }
                }
                catch (Exception exc)
                {
                    // An exception leaves the state at Error, set at the start of the method.
                    this._error = exc.Message;
                    this._advertencia = "Error al consultar timbres.";
                }
                GC.Collect();

            }
        }

        /// <version 1.1.0.0 28/08/2013>
        private String buscar_valor_XML_en_Cadena(string cfd_en_cadena,
            string nombre_atributo, string nodo_atributo)
        {
            // Finds the value of attribute nombre_atributo by text search. When nodo_atributo is
            // given, the search starts at the first ':' followed by that name, so it targets a
            // prefixed element such as cfdi:Receptor.
            string retorno;
            int ind, fin, nodo = 0;
            string atributoConLLave = nombre_atributo + "=\"";

            if (nodo_atributo != "")
                nodo = cfd_en_cadena.IndexOf(":" + nodo_atributo);

            ind = cfd_en_cadena.IndexOf(atributoConLLave, nodo) + atributoConLLave.Length;
            fin = cfd_en_cadena.IndexOf("\"", ind);

            retorno = cfd_en_cadena.Substring(ind, fin - ind);

            GC.Collect();
            // Detects a miss from IndexOf returning -1, which makes ind the attribute text length
            // minus one. Example: for total, total=" is 7 characters, so a miss gives ind 6.
            if (ind == atributoConLLave.Length - 1) return "Valor no encontrado";
            else return retorno;
        }

        /// <version 1.1.0.0 28/08/2013>
        private string buscar_valor_Ruta_CFD(string ruta_CFD,
            string nombre_atributo, string nodo_atributo)
        {
            // Same search as buscar_valor_XML_en_Cadena, run on the whole text of the file at
            // ruta_CFD.
            StreamReader sr = File.OpenText(ruta_CFD);

            string cfd_completo = sr.ReadToEnd();
            string retorno = null;
            int ind = 0, fin = 0, nodo = 0;
            string atributoConLLave = nombre_atributo + "=\"";

            if (nodo_atributo != "")
                nodo = cfd_completo.IndexOf(":" + nodo_atributo);

            ind = cfd_completo.IndexOf(atributoConLLave, nodo) + atributoConLLave.Length;
            fin = cfd_completo.IndexOf("\"", ind);

            retorno = cfd_completo.Substring(ind, fin - ind);

            GC.Collect();
            if (ind == atributoConLLave.Length - 1) return "Valor no encontrado";
            else
            {
                sr.Dispose();
                sr.Close();
                return retorno;
            }
        }

        /// <version 1.1.0.0 28/08/2013>
        private static byte[] fileToBuffer(String fileName)
        {
            // Returns null instead of throwing on any open or read error; the callers check
            // File.Exists before calling it. The whole length is requested in a single Read call.
            byte[] ret = null;
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                ret = new byte[fs.Length];
                fs.Read(ret, 0, (int)fs.Length);

                fs.Dispose();
                fs.Close();
            }
            catch
            {
            }
            return ret;
        }

        /// <version 1.1.0.0 28/08/2013>
        private static string bufferToFile(String fileName, byte[] buffer)
        {
            // Returns null on success or the exception text. FileMode.Create truncates an existing
            // file, so its previous content is replaced.
            try
            {
                FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                fs.Write(buffer, 0, buffer.Length);

                fs.Dispose();
                fs.Close();
                
                return null;
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }
        #endregion

        #region OTHERS
        /// <version 1.1.0.0 28/08/2013>
        private bool verificarErroresEnDatos()
        {
            // Collects one line per missing setting instead of stopping at the first. In C#, += on
            // a null string treats null as empty, so the first added line starts the list.
            this._listaErrores = null;

            //verificar datos comunes            
            if (Timbrar._urlTimb == null || Timbrar._urlTimb == "")
            {
                // This test uses = rather than +=. That is harmless because it is the first test
                // after the reset.
                this._listaErrores = "No ha definido URL del Servicio Web de Timbrado.\n";
            }
            if (Timbrar._nombreUsuarioTimb == null || Timbrar._nombreUsuarioTimb == "")
            {
                this._listaErrores += "No ha definido un Usuario del Servicio Web de Timbrado.\n";
            }
            if (Timbrar._contrasenaTimb == null || Timbrar._contrasenaTimb == "")
            {
                this._listaErrores += "No ha definido una Contraseña del Servicio Web de Timbrado.\n";
            }

            //verificar errores de timbrado
            switch (_tipoServicio)
            {
                // Example: Timbrar_RV with no URL and no source path gives two lines, the URL
                // message and then the CFDI location message, and the method returns false.
                case TiposDeServicio.Timbrar_RV:
                case TiposDeServicio.Timbrar_RVL:
                    if (Timbrar._dirArchivoCFDorigen == null || Timbrar._dirArchivoCFDorigen == "")
                    {
                        this._listaErrores += "No ha definido ubicación de un CFDI.\n";
                    }

                    if (this._autoConsultarTimbrePrevio)
                    {
                        if (Timbrar._urlCons == null || Timbrar._urlCons == "")
                        {
                            this._listaErrores += "No ha definido URL del Servicio Web de Consultas.\n";
                        }
                        if (Timbrar._nombreUsuarioCons == null || Timbrar._nombreUsuarioCons == "")
                        {
                            this._listaErrores += "No ha definido un Usuario del Servicio Web de Consultas.\n";
                        }
                        if (Timbrar._contrasenaCons == null || Timbrar._contrasenaCons == "")
                        {
                            this._listaErrores += "No ha definido una Contraseña del Servicio Web de Consultas.\n";
                        }
                    }
                    break;

                case TiposDeServicio.SellaVio:
                    
                    // SellaVio sends RFCemisor to the service as an argument, so it must be set
                    // beforehand.
                    if (this._rfcEmisor == null || this._rfcEmisor == "")
                    {
                        this._listaErrores += "No ha definido el RFC del emisor.\n";
                    }
                    break;

                // --> Verificacion de cancelaciones
                case TiposDeServicio.Cancelar_RV:
                case TiposDeServicio.Cancelar_RVL:
                    if (this._archivoXMLCancelacion == null || this._archivoXMLCancelacion == "")
                    {
                        this._listaErrores += "No ha definido una ruta del XML de cancelación.\n";
                    }
                    // With AutoGuardarAcuseCancelacion set, cancellation also needs the query
                    // service, because the receipts are downloaded right after a successful
                    // cancel.
                    if (Timbrar._autoGuardarAcuseCancelacion)
                    {
                        if (Timbrar._urlCons == null || Timbrar._urlCons == "")
                        {
                            this._listaErrores += "No ha definido URL del Servicio Web de Consultas.\n";
                        }
                        if (Timbrar._nombreUsuarioCons == null || Timbrar._nombreUsuarioCons == "")
                        {
                            this._listaErrores += "No ha definido un Usuario del Servicio Web de Consultas.\n";
                        }
                        if (Timbrar._contrasenaCons == null || Timbrar._contrasenaCons == "")
                        {
                            this._listaErrores += "No ha definido una Contraseña del Servicio Web de Consultas.\n";
                        }
                    }
                    break;

                case TiposDeServicio.Timbrado_Masivo_RV:
                    // Passes when rows are queued or a source folder is set. The folder's contents
                    // are not looked at until timbradoMasivo runs.
                    if ((Timbrar._dtbTimbres == null || Timbrar._dtbTimbres.Rows.Count == 0) && Timbrar._carpetaOrigenCFD == null)
                    {
                        this._listaErrores += "No ha llenado timbres en la tabla de timbrado masivo.\n";
                    }
                    break;
            }
            // True only when no line was added. On failure _error gets a pointer to
            // MensajeDatosIncompletos, which consumirServicio then replaces with the list itself.
            if (_listaErrores == null)
                return true;
            else
            {
                this._error = "Servicio no iniciado por falta de datos. Consulte MensajeDatosIncompletos para más detalles.";
                this._state = EstadosProceso.Error;
                return false;
            }
        }
        // --> Funcion de Prueba
        public int sumar(int a, int b)
        {
            // Plain int addition. In the default unchecked context it wraps on overflow.
            return a + b;
        }

        /// <version 1.1.0.0 28/08/2013>
        private void log(string evento, string error)
        {
            // Logs with an empty detail field.
            log(evento, error, "");
        }

        /// <version 1.1.0.0 28/08/2013>
        private void log(string evento, string error, string detalle)
        {
            if (this._estaCreandoLog)
            {
                // Opens the file, appends one line and closes it on every call, so no handle is
                // held between calls. The line is the date and time, event, error and detail
                // separated by tabs and ending with ';'. hh is the 12-hour clock with no AM/PM
                // marker.
                using (this._escritorLog = File.AppendText("logMelraNex.txt"))
                {
                    try
                    {
                        DateTime t = DateTime.Now;
                        string fecha = t.ToString("dd/MM/yyyy - hh:mm:ss");
                        string errorLog = fecha + "\t " +
                            evento + "\t " +
                            error + "\t " +
                            detalle + ";";
                        this._escritorLog.WriteLine(errorLog);
                    }
                    catch (Exception e)
                    {
                        // A failure while writing the line turns logging off for this instance and
                        // leaves the reason as a warning.
                        this._advertencia = "Error al crear el log: " + e.Message;
                        this._estaCreandoLog = false;
                    }
                    this._escritorLog.Flush();
                    this._escritorLog.Dispose();
                    this._escritorLog.Close();
                }
            }
        }
        #endregion

        #region FreeMemory
        public void Dispose()
        {
            // The class does not declare IDisposable, so a using block cannot call this method;
            // callers must call it directly.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clears static stamping settings that every instance shares: source and destination
            // paths, stamping user, password and URL. The query user, password and URL keep their
            // values, even though UsuarioServicioWeb and ContrasenaServicioWeb set both.
            if (!this._liberado)
            {
                if (disposing)
                {
                    if (this._estaAbiertoLog)
                        Timbrar._dtbTimbres.Dispose();

                    // _dtbFolios belongs to this instance and is disposed whenever disposing is
                    // true.
                    this._dtbFolios.Dispose();
                }

                if (this._estaAbiertoLog)
                    this._liberado = false;

                Timbrar._dirArchivoCFDorigen = null;
                Timbrar._dirArchivoCFDdestino = null;
                Timbrar._nombreUsuarioTimb = null;
                Timbrar._contrasenaTimb = null;
                Timbrar._urlTimb = null;
                this._liberado = false;
                this._error = null;
            }
            // Marked as released at the end, so a second call skips the clearing.
            this._liberado = true;
        }
        #endregion

        /// <summary>Stamps bought, used, cancelled and available, as the PAC answered consultarTimbres.</summary>
        public MelraNex.SellaVio.datos_cliente_struct EstructuraTimbresCliente
        {
            get
            {
                return Timbrar._structTimbresCliente;
            }
        }
    }
}
