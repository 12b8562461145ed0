/*
 * Logs into the SAT CFDI web portal with an account and password inside a WebBrowser control
 * created in code, runs the received or issued invoice query for each requested day or month, and
 * collects each listed XML as Base64 text in a DataTable. RecuperarXML only stores the request and
 * starts the login navigation. Everything after that is driven by wbSAT_DocumentCompleted, which
 * recognises pages by URL and calls the matching GetReceivedDocuments or GetSendedDocuments
 * overload, then ProcessResult and DownloadFile for each row, and finally FinishSession. The query
 * methods fill the portal's form by element id and wait in Application.DoEvents loops, so the
 * whole run has to happen on the thread that owns the browser and keeps pumping messages. Progress
 * goes through Message into the log string and dtLog, UUIDs already in the caller's UUID table are
 * skipped, and ProcesoTerminado becomes true once logout is requested.
 */
namespace DescargaMasivaXML
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Windows.Forms;
    using System.Net;
    using System.IO;

    /// <summary>
    /// Represents main class
    /// </summary>
    public class DescargaMasivaXML
    {
        #region Structures

        /// <summary>
        /// Passed as the flags argument of InternetGetCookieEx so that cookies marked HttpOnly are
        /// included in the string GetCookie returns for DownloadFile's requests.
        /// </summary>
        private const int InternetCookieHttponly = 0x2000;

        #endregion

        #region  Fields 

        /// <summary>
        /// Rows added by Message: ID holds the message type number (1 to 5 in the calls in this
        /// class), Descripcion the text and Fecha a dd/MM/yyyy HH:mm:ss timestamp; read through
        /// TablaLog.
        /// </summary>
        private DataTable dtLog;

        /// <summary>
        /// Browser object to navigate on SAT WEB.
        /// </summary>
        private WebBrowser _wbSat;

        /// <summary>
        /// Receive the current url of sat Page.
        /// </summary>
        private string _currentUrl;

        /// <summary>
        /// Indicates if must to get the suppliers (PersonaMoral or TransferenTerceros).
        /// </summary>
        private bool _supplierStructure;

        /// <summary>
        /// UUIDs the caller already holds, read from column 0 by VerificarExistencia; a listed
        /// document whose UUID matches one of them is not downloaded. While null, nothing is
        /// skipped.
        /// </summary>
        private DataTable dtUUID;
        /// <summary>
        /// One row per downloaded XML: Ruta is the path the file was written to before being
        /// deleted, UUID the lowercased UUID, and XML64 the file text as Base64 of its UTF-8 bytes.
        /// </summary>
        private DataTable dtUUIDLeidos;

        /// <summary>
        /// Trimmed and uppercased before it goes into the login URL and the first log message.
        /// </summary>
        private string cuenta = "";
        private string clave = "";
        /// <summary>
        /// false sends the session to the received-documents query page after login, true to the
        /// issued-documents page.
        /// </summary>
        private bool enviados = false;
        /// <summary>
        /// When true, wbSAT_DocumentCompleted runs one query per day from the initial to the final
        /// day of descargaDiariaMes; when false, one query per month over the descargaMensual
        /// range. RecuperarXML does not change this field.
        /// </summary>
        private bool descargaDiaria = true;
        /// <summary>
        /// The day and month fields are kept as strings and parsed with int.Parse only when the
        /// query page loads, so they must hold whole numbers by then.
        /// </summary>
        private string descargaDiariaMes = "1";
        private string descargaDiariaDiaInicial = "1";
        private string descargaDiariaDiaFinal = "1";
        /// <summary>
        /// Empty by default; a monthly run needs both set to month numbers before the query page
        /// loads, since int.Parse throws FormatException on an empty string.
        /// </summary>
        private string descargaMensualMesInicial = "";
        private string descargaMensualMesFinal = "";
        private string anyo = "2015";
        /// <summary>
        /// Default root for ProcessResult's output folders; if set to an empty string,
        /// ProcessResult writes to a differently named folder under the application directory
        /// instead.
        /// </summary>
        private string rutaDeDescarga = System.IO.Path.Combine(Application.StartupPath, "Descargas_CFDI");
        /// <summary>
        /// Every Message text, one per line, in the order reported; nothing in this class clears
        /// it.
        /// </summary>
        private string log = "";
        /// <summary>
        /// Set only by FinishSession, right after the logout navigation has been started.
        /// </summary>
        private bool procesoTerminado = false;

        #endregion

        /// <summary>
        /// Hooks the page-load handler once for the object's lifetime and builds the two tables
        /// this class owns; dtUUID stays null until the caller assigns UUID or calls RecuperarXML.
        /// The field defaults are assigned again here with the same values.
        /// </summary>
        public DescargaMasivaXML()
        {
            _wbSat = new WebBrowser();
            _wbSat.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(wbSAT_DocumentCompleted);
            _supplierStructure = true;
            cuenta = "";
            clave = "";
            enviados = false;
            descargaDiaria = true;
            descargaDiariaMes = "1";
            descargaDiariaDiaInicial = "1";
            descargaDiariaDiaFinal = "1";
            descargaMensualMesInicial = "";
            descargaMensualMesFinal = "";
            anyo = "2015";
            rutaDeDescarga = System.IO.Path.Combine(Application.StartupPath, "Descargas_CFDI");
            log = "";
            procesoTerminado = false;
            estatus = "";
            dtLog = new DataTable();
            dtLog.Columns.Add("ID");
            dtLog.Columns.Add("Descripcion");
            dtLog.Columns.Add("Fecha");
            dtUUIDLeidos = new DataTable();
            dtUUIDLeidos.Columns.Add("Ruta");
            dtUUIDLeidos.Columns.Add("UUID");
            dtUUIDLeidos.Columns.Add("XML64");
        }

        /// <summary>
        /// Case-insensitive linear search: the argument and each column-0 cell are lowercased
        /// before comparing, so "ABC" matches a stored "abc". With n rows this costs up to n
        /// comparisons for every listed document.
        /// </summary>
        private bool VerificarExistencia(string uuid)
        {
            uuid = uuid.ToLower();

            // Without a caller-supplied table there is nothing to compare against, so every listed
            // document counts as new.
            if (dtUUID == null) return false;

            for (int i = 0; i < dtUUID.Rows.Count; i++)
            {
                string part = dtUUID.Rows[i][0].ToString().ToLower();
                if (part == uuid)
                {
                    return true;
                }
            }

            return false;
        }


        #region Properties

        /// <summary>
        /// The username of the account.
        /// </summary>
        public string Cuenta
        {
            get { return cuenta; }
            set { cuenta = value; }
        }

        /// <summary>
        /// The password of the account.
        /// </summary>
        public string Clave
        {
            get { return clave; }
            set { clave = value; }
        }

        /// <summary>
        /// Indicates if it will find received or sent xml.
        /// </summary>
        public bool Enviados
        {
            get { return enviados; }
            set { enviados = value; }
        }

        /// <summary>
        /// Indicates if the search will be daily or monthly.
        /// </summary>
        public bool DescargaDiaria
        {
            get { return descargaDiaria; }
            set { descargaDiaria = value; }
        }

        /// <summary>
        /// Indicates the month of the daily search.
        /// </summary>
        public string DescargaDiariaMes
        {
            get { return descargaDiariaMes; }
            set { descargaDiariaMes = value; }
        }

        /// <summary>
        /// Indicates the initial day of the month.
        /// </summary>
        public string DescargaDiariaDiaInicial
        {
            get { return descargaDiariaDiaInicial; }
            set { descargaDiariaDiaInicial = value; }
        }

        /// <summary>
        /// Indicates the last day of the month.
        /// </summary>
        public string DescargaDiariaDiaFinal
        {
            get { return descargaDiariaDiaFinal; }
            set { descargaDiariaDiaFinal = value; }
        }

        /// <summary>
        /// Indicates the initial month to find.
        /// </summary>
        public string DescargaMensualMesInicial
        {
            get { return descargaMensualMesInicial; }
            set { descargaMensualMesInicial = value; }
        }

        /// <summary>
        /// Indicates the final month to find.
        /// </summary>
        public string DescargaMensualMesFinal
        {
            get { return descargaMensualMesFinal; }
            set { descargaMensualMesFinal = value; }
        }

        /// <summary>
        /// Indicates the year to search.
        /// </summary>
        public string Anyo
        {
            get { return anyo; }
            set { anyo = value; }
        }

        /// <summary>
        /// The directory to download xml files.
        /// </summary>
        public string RutaDeDescarga
        {
            get { return rutaDeDescarga; }
            set { rutaDeDescarga = value; }
        }

        /// <summary>
        /// The result log of the search.
        /// </summary>
        public string Log
        {
            get { return log; }
        }

        /// <summary>
        /// Indicates if the process finished.
        /// </summary>
        public bool ProcesoTerminado
        {
            get { return procesoTerminado; }
        }

        /// <summary>
        /// Known UUIDs, read by VerificarExistencia from the first column only; RecuperarXML
        /// replaces this table with its uuids argument.
        /// </summary>
        public DataTable UUID
        {
            get { return dtUUID; }
            set { dtUUID = value; }
        }

        /// <summary>
        /// DownloadFile adds rows here by position (Ruta, UUID, XML64), so a replacement table
        /// needs at least three columns in that order.
        /// </summary>
        public DataTable UUIDLeidos
        {
            get { return dtUUIDLeidos; }
            set { dtUUIDLeidos = value; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Realiza la descarga del los XMLs a partir de los parámetros especificados
        /// </summary>
        /// <param name="cuenta"></param>
        /// <param name="clave"></param>
        /// <param name="enviados"></param>
        /// <param name="fechaInicial"></param>
        /// <param name="fechaFinal"></param>
        /// <param name="uuids"></param>
        /// <param name="rutaDescarga"></param>
        /// <param name="carpetasOrganizadas"></param>
        public void RecuperarXML(string cuenta, string clave, bool enviados, DateTime fechaInicial, DateTime fechaFinal, DataTable uuids, string rutaDescarga, bool carpetasOrganizadas)
        {
            // Set before the month check below, so the early return leaves estatus at this value
            // and starts no navigation.
            estatus = "En proceso";

            // Only a range inside one calendar month is accepted, because the daily loop in
            // wbSAT_DocumentCompleted uses a single month and runs from the start day to the end
            // day. Example: the 3rd to the 5th of the same month gives three daily queries.
            if (fechaInicial.Year != fechaFinal.Year || fechaInicial.Month != fechaFinal.Month)
            {
                return;
            }

            // These assignments feed only the daily path; descargaDiaria is left as it is, so a
            // caller that set DescargaDiaria to false gets the monthly path driven by the two
            // month fields instead.
            this.cuenta = cuenta;
            this.clave = clave;
            this.enviados = enviados;
            this.anyo = fechaInicial.Year.ToString();
            this.descargaDiariaMes = fechaInicial.Month.ToString();
            this.descargaDiariaDiaInicial = fechaInicial.Day.ToString();
            this.DescargaDiariaDiaFinal = fechaFinal.Day.ToString();
            this.dtUUID = uuids;
            this.rutaDeDescarga = rutaDescarga;
            this.carpetasOrganizadas = carpetasOrganizadas;
            
            string url;
            Uri uri;

            try
            {
                // The account is trimmed and uppercased, and the password trimmed and escaped,
                // before both are placed in the login query string.
                url = string.Format("https://cfdiau.sat.gob.mx/nidp/app/login?id=SATUPCFDiCon&sid=0&option=credential&sid=0&Ecom_User_ID={0}&Ecom_Password={1}", this.cuenta.Trim().ToUpper(), Uri.EscapeDataString(this.clave.Trim()));
                uri = new Uri(url);
                
                Message(4, string.Format("Iniciando sesion del usuario {0}.", this.cuenta.Trim().ToUpper()));
                // Navigate returns once the request is issued; the login result arrives later in
                // wbSAT_DocumentCompleted, so this method returns before any query or download has
                // happened.
                _wbSat.Navigate(uri);
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                // Rethrown as a plain Exception carrying only the message text, so callers see
                // neither the original exception type nor its stack trace; the other catch blocks
                // in this class do the same.
                throw new Exception(ex.Message);
            }
        }

        #region Private Functions

        /// <summary>
        /// Process all the documents.
        /// </summary>
        private void wbSAT_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

            // Runs on every completed document, including frames, so each block below tests the
            // current URL, and a given load advances only its own stage of the login, query and
            // logout sequence.
            if (_wbSat.Document != null)
            {
                // Reaching this URL after the login request means the credentials were accepted;
                // enviados then picks which query page to open.
                if (_wbSat.Url == new Uri("https://cfdiau.sat.gob.mx/nidp/app?sid=0"))
                {
                    Message(1, string.Format("Usuario {0} Autentificado correctamente.", cuenta));

                    //Navegamos a la seccion de busqueda de Receptor para poder descargar los XMLs
                    if (!enviados)
                    {
                        _wbSat.Navigate("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx");
                    }

                    //Navegamos a la seccion de busqueda de Emisor para poder descargar los XMLs
                    if (enviados)
                    {
                        _wbSat.Navigate("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaEmisor.aspx");
                    }
                }

                // The login URL coming back means authentication failed; a type 3 message is
                // logged and this handler starts no further navigation, so the run goes no
                // further.
                if (_wbSat.Url == new Uri("https://cfdiau.sat.gob.mx/nidp/app/login?sid=0&sid=0"))
                {
                    Message(3, "Clave CIEC incorrecta, favor de verificar RFC y Clave.");
                }

                // Consulta RECIBIDOS
                bool br_recibidos = _wbSat.Url == new Uri("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx") && _wbSat.Url != new Uri(this._currentUrl);
                if (br_recibidos)
                {
                    // Convert.ToInt32 and int.Parse throw on non-numeric text, and those
                    // exceptions leave this handler unhandled.
                    int ejercicio = Convert.ToInt32(anyo);
                    if (!this.descargaDiaria)
                    {
                        int mesInicial = int.Parse(this.descargaMensualMesInicial);
                        int mesFinal = int.Parse(this.descargaMensualMesFinal);
                        // Example: months 1 to 3 call GetReceivedDocuments three times in a row,
                        // each filling the form, waiting for results and downloading them before
                        // the next month starts.
                        for (int periodo = mesInicial; periodo <= mesFinal; periodo++)
                        {
                            Message(5, string.Format("Procesando documentos recibidos del ejercicio {0}, periodo {1} ...", ejercicio, periodo));
                            GetReceivedDocuments(ejercicio, periodo);
                        }
                    }
                    else
                    {
                        int diaInicial = int.Parse(this.descargaDiariaDiaInicial);
                        int diaFinal = int.Parse(this.descargaDiariaDiaFinal);
                        int mesDiario = int.Parse(this.descargaDiariaMes.ToString());
                        // Example: days 3 to 5 give three queries, each logged with the day and
                        // month padded to two digits.
                        for (int dia = diaInicial; dia <= diaFinal; dia++)
                        {
                            Message(5, string.Format("Procesando documentos recibidos de la fecha  {0}/{1}/{2} ...", dia.ToString("00"), mesDiario.ToString("00"), ejercicio));
                            GetReceivedDocuments(ejercicio, mesDiario, dia);
                        }
                    }
                    // Logout is requested right after the last period, so one page load processes
                    // the whole requested range synchronously inside this handler.
                    FinishSession();
                }

                // Consulta EMITIDOS
                bool br_emitidos = _wbSat.Url == new Uri("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaEmisor.aspx") && _wbSat.Url != new Uri(this._currentUrl);
                // Same flow as the received branch, using the issued-documents page and the
                // GetSendedDocuments overloads.
                if (br_emitidos)
                {
                    int ejercicio = Convert.ToInt32(anyo);
                    if (!this.descargaDiaria)
                    {
                        int mesInicial = int.Parse(this.descargaMensualMesInicial);
                        int mesFinal = int.Parse(this.descargaMensualMesFinal);
                        for (int periodo = mesInicial; periodo <= mesFinal; periodo++)
                        {
                            Message(5, string.Format("Procesando documentos emitidos del ejercicio {0}, periodo {1} ...", ejercicio , periodo));
                            GetSendedDocuments(ejercicio, periodo);
                        }
                    }
                    else
                    {
                        int diaInicial = int.Parse(this.descargaDiariaDiaInicial);
                        int diaFinal = int.Parse(this.descargaDiariaDiaFinal);
                        int mesDiario = int.Parse(this.descargaDiariaMes.ToString());
                        for (int dia = diaInicial; dia <= diaFinal; dia++)
                        {
                            Message(5, string.Format("Procesando documentos emitidos de la fecha  {0}/{1}/{2} ...", dia.ToString("00"), mesDiario.ToString("00"), ejercicio));
                            GetSendedDocuments(ejercicio, mesDiario, dia);
                        }
                    }
                    FinishSession();
                }

                // Pumps messages until the browser is idle, with no time limit, so the URL saved
                // below comes from the settled page.
                while (true)
                {
                    //Tiempo de espera
                    Application.DoEvents();

                    if (!_wbSat.IsBusy)
                    {
                        break;
                    }
                }

                // Read by the same-page checks above on the next completed document.
                _currentUrl = _wbSat.Url.ToString();
            }
        }

        /// <summary>
        /// Save a log of the status of the search.
        /// </summary>
        /// <param name="message">status.</param>
        private void Message(int tipo, string message)
        {
            // Type numbers used by callers: 1 for success and finish, 2 for a file already
            // present, 3 for rejected credentials, 4 for the start of an action, and 5 for
            // per-period progress.
            try
            {
                log += message + Environment.NewLine;
                dtLog.Rows.Add(tipo, message, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            }
            catch (Exception ex)
            {
                // A failure while logging is shown in a message box instead of being thrown, so a
                // logging problem does not abort a running query.
                estatus = "Detenido";
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Find the received xml files.
        /// </summary>
        /// <param name="year">Year (FROM format YYYY).</param>
        /// <param name="month">Month (FROM format MM).</param>
        /// <param name="day">Day (FROM format)</param>
        private void GetReceivedDocuments(int year, int month, int day)
        {
            try
            {
                if (_wbSat.Document != null)
                {

                    // Selecting the date-search option enables the date controls; the loop below
                    // waits for the year list to exist and lose its disabled attribute before any
                    // value is set.
                    var radioBtn = _wbSat.Document.GetElementById("ctl00_MainContent_RdoFechas");
                    if (radioBtn != null)
                    {
                        radioBtn.InvokeMember("click");
                    }

                    HtmlElement elemento;

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        elemento = _wbSat.Document.GetElementById("DdlAnio");
                        if (elemento != null &&
                            elemento.GetAttribute("disabled") != "disabled")
                            break;
                    }

                    //Seccion de busqueda de Receptor

                    //Seleccionar un anio de la lista.
                    var selectElement = _wbSat.Document.GetElementById("DdlAnio");
                    if (selectElement != null)
                    {
                        selectElement.SetAttribute("value", year.ToString(CultureInfo.InvariantCulture));
                    }
                    //Seleccionar un mes de la lista
                    var selectElementMes = _wbSat.Document.GetElementById("ctl00_MainContent_CldFecha_DdlMes");
                    if (selectElementMes != null)
                    {
                        // Values are written straight into the select elements; the month is not
                        // padded, so month 3 becomes "3".
                        selectElementMes.SetAttribute("value", month.ToString("0"));
                    }
                    //Seleccionar un día de la lista
                    var selectElementDia = _wbSat.Document.GetElementById("ctl00_MainContent_CldFecha_DdlDia");
                    if (selectElementDia != null)
                    {
                        // The day is padded to two digits, so day 3 becomes "03".
                        selectElementDia.SetAttribute("value", day.ToString("00"));
                    }

                    //Realizamos la busqueda de los acuses.
                    var element = _wbSat.Document.GetElementById("ctl00_MainContent_BtnBusqueda");
                    if (element != null)
                    {
                        element.InvokeMember("click");
                    }

                    // The wait ends only when the progress element's style is exactly "display:
                    // none;" and the counter is above 100000. The counter grows only on iterations
                    // that find the element, so more than 100000 such checks pass even if results
                    // return at once; if the element never appears, the loop never ends.
                    int comprobaciones = 0;
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        var progress = _wbSat.Document.GetElementById("ctl00_MainContent_UpdateProgress1");
                        if (progress != null)
                        {
                            if (progress.Style == "display: none;" && comprobaciones > 100000)
                                break;
                            comprobaciones++;
                        }
                    }
                    //Consulta finalizada

                    //Let's process the results.
                    ProcessResult();
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Find the received xml files.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        private void GetReceivedDocuments(int year, int month)
        {
            try
            {
                if (_wbSat.Document != null)
                {

                    // Same steps as the daily overload except that no day value is written, so the
                    // query rests on the year and month selections alone.
                    var radioBtn = _wbSat.Document.GetElementById("ctl00_MainContent_RdoFechas");
                    if (radioBtn != null)
                    {
                        radioBtn.InvokeMember("click");
                    }

                    HtmlElement elemento;

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        elemento = _wbSat.Document.GetElementById("DdlAnio");
                        if (elemento != null &&
                            elemento.GetAttribute("disabled") != "disabled")
                            break;
                    }

                    //Seleccionar un anio de la lista.
                    var selectElement = _wbSat.Document.GetElementById("DdlAnio");
                    if (selectElement != null)
                    {
                        selectElement.SetAttribute("value", year.ToString(CultureInfo.InvariantCulture));
                    }
                    //Seleccionar un mes de la lista
                    var selectElementMes = _wbSat.Document.GetElementById("ctl00_MainContent_CldFecha_DdlMes");
                    if (selectElementMes != null)
                    {
                        selectElementMes.SetAttribute("value", month.ToString("0"));
                    }

                    //Realizamos la busqueda de los acuses.
                    var element = _wbSat.Document.GetElementById("ctl00_MainContent_BtnBusqueda");
                    if (element != null)
                    {
                        element.InvokeMember("click");
                    }

                    int comprobaciones = 0;
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        var progress = _wbSat.Document.GetElementById("ctl00_MainContent_UpdateProgress1");
                        if (progress != null)
                        {
                            if (progress.Style == "display: none;" && comprobaciones > 100000)
                                break;
                            comprobaciones++;
                        }
                    }
                    //Consulta finalizada

                    if (_wbSat.Document.GetElementById("ctl00_MainContent_PnlLimiteRegistros") != null)
                    {
                        // The limit panel's presence raises a modal warning that blocks until it
                        // is dismissed; the rows that are shown are still processed afterwards.
                        MessageBox.Show("La consulta realizada solo muestra los primeros 500 registros, se recomienda hacer la descarga por día", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    //Let's process the results.
                    ProcessResult();
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Find the sent xml files.
        /// </summary>
        /// <param name="year">Year (FROM format YYYY).</param>
        /// <param name="month">Month (FROM format MM).</param>
        /// <param name="day">Day (FROM format)</param>
        private void GetSendedDocuments(int year, int month, int day)
        {
            try
            {
                if (_wbSat.Document != null)
                {
                    // The issued-documents form is driven through its calendar widgets. For each
                    // end of the range, the date is typed into the text box, the calendar button
                    // opens the picker, the highlighted day cell is clicked, and the code waits
                    // for the picker to close.
                    var radioBtn = _wbSat.Document.GetElementById("ctl00_MainContent_RdoFechas");
                    if (radioBtn != null)
                    {
                        radioBtn.InvokeMember("click");
                    }

                    HtmlElement elemento = null;
                    // Readiness is judged by the receiver RFC text box existing and being enabled,
                    // in the same way the received page waits for DdlAnio.
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("ctl00_MainContent_TxtRfcReceptor");
                        if (elemento != null &&
                            elemento.GetAttribute("disabled") != "disabled")
                            break;
                    }

                    // Throws ArgumentOutOfRangeException for a day the month does not have, such
                    // as 31 in a 30-day month; the catch below rethrows it.
                    var datetime = new DateTime(year, month, day);

                    //Busqueda de Emitidos
                    var calTxtIni = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaInicial2_Calendario_text");
                    if (calTxtIni != null)
                    {
                        calTxtIni.SetAttribute("value", datetime.ToString("dd/MM/yyyy"));
                    }

                    var calIni = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaInicial2_BtnFecha2");
                    if (calIni != null)
                    {
                        calIni.InvokeMember("click");
                    }

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        // Waits until the picker's style reports it visible before looking for the
                        // day cell.
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    var element = ElementsByClass(_wbSat.Document, "dpDayHighlightTD");
                    // ElementsByClass returns a sequence, never null; First clicks the earliest
                    // matching cell in document order and throws InvalidOperationException when no
                    // cell has that class.
                    if (element != null) element.First().InvokeMember("click");

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        // The end-date steps start only after the picker has hidden again.
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            !elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    var calTxtFin = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaFinal2_Calendario_text");
                    if (calTxtFin != null)
                    {
                        // The end date equals the start date, so each daily query covers exactly
                        // one day.
                        calTxtFin.SetAttribute("value", datetime.ToString("dd/MM/yyyy"));
                    }

                    var calFin = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaFinal2_BtnFecha2");
                    if (calFin != null)
                    {
                        calFin.InvokeMember("click");
                    }

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    element = ElementsByClass(_wbSat.Document, "dpDayHighlightTD");
                    if (element != null) element.First().InvokeMember("click");

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            !elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    //Realizar busqueda de documentos.
                    var botonBuscar = _wbSat.Document.GetElementById("ctl00_MainContent_BtnBusqueda");
                    if (botonBuscar != null)
                    {
                        botonBuscar.InvokeMember("click");
                    }

                    int comprobaciones = 0;
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        var progress = _wbSat.Document.GetElementById("ctl00_MainContent_UpdateProgress1");
                        if (progress != null)
                        {
                            if (progress.Style == "display: none;" && comprobaciones > 100000)
                                break;
                            comprobaciones++;
                        }
                    }

                    //Consulta finalizada

                    //Let's process the results.
                    ProcessResult();
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Find the sent xml files.
        /// </summary>
        /// <param name="year">Year.</param>
        /// <param name="month">Month.</param>
        private void GetSendedDocuments(int year, int month)
        {
            try
            {
                if (_wbSat.Document != null)
                {
                    var radioBtn = _wbSat.Document.GetElementById("ctl00_MainContent_RdoFechas");
                    if (radioBtn != null)
                    {
                        radioBtn.InvokeMember("click");
                    }

                    HtmlElement elemento= null;
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("ctl00_MainContent_TxtRfcReceptor");
                        if (elemento != null &&
                            elemento.GetAttribute("disabled") != "disabled")
                            break;
                    }

                    //Busqueda de Emitidos
                    var calTxtIni = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaInicial2_Calendario_text");
                    if (calTxtIni != null)
                    {
                        // The monthly range runs from day 1 to DateTime.DaysInMonth: month 4 ends
                        // on day 30, and month 2 ends on day 28 or 29 depending on the year.
                        var datetime = new DateTime(year, month, 1);
                        calTxtIni.SetAttribute("value", datetime.ToString("dd/MM/yyyy"));
                    }

                    var calIni = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaInicial2_BtnFecha2");
                    if (calIni != null)
                    {
                        calIni.InvokeMember("click");
                    }

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    var element = ElementsByClass(_wbSat.Document, "dpDayHighlightTD");
                    if (element != null) element.First().InvokeMember("click");

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            !elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    var calTxtFin = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaFinal2_Calendario_text");
                    if (calTxtFin != null)
                    {
                        var datetime = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                        calTxtFin.SetAttribute("value", datetime.ToString("dd/MM/yyyy"));
                    }

                    var calFin = _wbSat.Document.GetElementById("ctl00_MainContent_CldFechaFinal2_BtnFecha2");
                    if (calFin != null)
                    {
                        calFin.InvokeMember("click");
                    }

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    element = ElementsByClass(_wbSat.Document, "dpDayHighlightTD");
                    if (element != null) element.First().InvokeMember("click");

                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();
                        elemento = _wbSat.Document.GetElementById("datepicker");
                        if (elemento != null &&
                            !elemento.Style.Contains("visibility: visible"))
                            break;
                    }

                    //Realizar busqueda de documentos.
                    var botonBuscar = _wbSat.Document.GetElementById("ctl00_MainContent_BtnBusqueda");
                    if (botonBuscar != null)
                    {
                        botonBuscar.InvokeMember("click");
                    }

                    int comprobaciones = 0;
                    while (true)
                    {
                        //Tiempo de espera
                        Application.DoEvents();

                        var progress = _wbSat.Document.GetElementById("ctl00_MainContent_UpdateProgress1");
                        if (progress != null)
                        {
                            if (progress.Style == "display: none;" && comprobaciones > 100000)
                                break;
                            comprobaciones++;
                        }
                    }

                    //Consulta finalizada
                    if (_wbSat.Document.GetElementById("ctl00_MainContent_PnlLimiteRegistros") != null)
                    {
                        MessageBox.Show("La consulta realizada solo muestra los primeros 500 registros, se recomienda hacer la descarga por día", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    //Let's process the results.
                    ProcessResult();
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Sign out on SAT WEB.
        /// </summary>
        private void FinishSession()
        {
            // Navigate is asynchronous, so the finish message, procesoTerminado and estatus are
            // all set before the logout page has loaded.
            try
            {
                Message(1, string.Format("Cerrar sesion usuario {0}.", cuenta));
                _wbSat.Navigate(new Uri("https://portalcfdi.facturaelectronica.sat.gob.mx/logout.aspx?salir=y"));
                Message(1, "Proceso terminado.");
                procesoTerminado = true;
                estatus = "Terminado";
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Extract the url for all documents found.
        /// </summary>
        private void ProcessResult()
        {
            try
            {
                // Lazily matches the first single-quoted text in the download image's markup; the
                // quotes are stripped and the remainder is appended to the portal's base URL.
                // Example: markup containing ('p.aspx?x=1') yields the base followed by
                // p.aspx?x=1.
                Regex reg = new Regex("'.*?'");

                //Proceso de extración de XML.
                if (_wbSat.Document != null)
                {
                    // Every table on the page is scanned, and GetElementsByTagName returns all
                    // descendant rows of each table, not only its direct ones.
                    HtmlElementCollection tables = _wbSat.Document.GetElementsByTagName("table");

                    //Recorremos la lista de tablas obtenidas.
                    foreach (HtmlElement table in tables)
                    {
                        //Recorremos cada fila de la tabla.
                        foreach (HtmlElement tr in table.GetElementsByTagName("tr"))
                        {
                            // A row is treated as a document only when it contains exactly one img
                            // named BtnDescarga; rows with none or several are skipped.
                            HtmlElementCollection images = tr.GetElementsByTagName("img").GetElementsByName("BtnDescarga");
                            //Revisamos si alguna imagen de la fila es para descargar XML
                            if (images.Count == 1)
                            {

                                //Formado url descarga.
                                string urlDescarga = string.Format("https://portalcfdi.facturaelectronica.sat.gob.mx/{0}",
                                                                   reg.Match(images[0].OuterHtml).Value.Replace("'", ""));

                                //Extraemos los valores de los tag SPAN
                                var spans = tr.GetElementsByTagName("span").Cast<HtmlElement>();
                                // Empty spans are dropped, so the indices below count non-empty
                                // cells only.
                                var filtered = spans.Where(span => span.InnerText != "");
                                // Joining with a trailing '|' makes Split return one extra empty
                                // element: spans "a" and "b" give "a|b|" and then ["a", "b", ""].
                                // values[0] is used as the UUID, values[3] as the file-name
                                // prefix, and values[5] as the date.
                                var readyvalues = filtered.Aggregate("", (current, span) => current + (span.InnerText + "|"));

                                //Dividimos en un arreglo los valores de span
                                var values = readyvalues.Split('|');
                                DateTime fechaEmision;
                                // values[5] is the sixth non-empty span of the row, parsed as the
                                // invoice date. If TryParse fails, fechaEmision stays
                                // DateTime.MinValue, and the organized path becomes year 0001,
                                // month 01, day 01.
                                DateTime.TryParse(values[5], out fechaEmision);

                                //Obtenemos la ruta donde guardaremos el XML
                                var path = new[] { rutaDeDescarga, fechaEmision.Year.ToString("0000"), fechaEmision.Month.ToString("00"), fechaEmision.Day.ToString("00") };
                                // Organized layout is root\yyyy\MM\dd from the parsed date; for
                                // example, day 5 of month 7 lands in root\<year>\07\05.
                                string folder = Path.Combine(path);

                                // The overrides apply in order: without organized folders the root
                                // itself is used, and an empty root then replaces either choice
                                // with a folder under the application directory.
                                if (!carpetasOrganizadas) folder = rutaDeDescarga;

                                if (rutaDeDescarga == "") folder = Path.Combine(Application.StartupPath, "DescargasCFDI");

                                // CreateDirectory also creates any missing parent folders, such as
                                // the year and month levels.
                                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                                //RFC EMisor + UUId
                                string rutaArchivo = Path.Combine(folder, string.Format("{0}_{1}.xml", values[3], values[0].ToLower()));

                                // Known UUIDs are filtered out here, before any download request
                                // is made.
                                var existe = VerificarExistencia(values[0]);
                                
                                if(!existe)
                                    DownloadFile(urlDescarga, rutaArchivo, values[0].ToLower());
                            }
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Download a file from an internet resource.
        /// </summary>
        /// <param name="address">Internet resource url.</param>
        /// <param name="fileName">Destination path.</param>
        private void DownloadFile(string address, string fileName, string uuid)
        {
            try
            {
                // WebClient keeps no session of its own, so the browser's cookies for the current
                // page URL are copied into the Cookie header below; GetCookie returns null when it
                // cannot read them.
                string cookie = GetCookie(_wbSat.Url.ToString());
                WebClient wc = new WebClient();

                // A file already at the target path is logged as type 2 and left untouched, and no
                // row is added to dtUUIDLeidos for it.
                if (System.IO.File.Exists(fileName))
                {
                    Message(2, string.Format("El archivo {0} ya existe.\n", fileName));
                }
                else
                {
                    Message(4, string.Format("Creando el archivo {0}.\n", fileName));
                    wc.Headers.Add(HttpRequestHeader.Cookie, cookie);
                    // DownloadFile blocks until the response is written to disk and throws
                    // WebException on a failed request, which the catch below rethrows.
                    wc.DownloadFile(address, fileName);
                    Message(1, string.Format("El archivo {0} se creó correctamente.\n", fileName));

                    // Reads the file back as text; StreamReader honours a byte order mark and
                    // otherwise decodes as UTF-8, and the text is then re-encoded as UTF-8 before
                    // the Base64 step.
                    TextReader tr = new StreamReader(fileName);
                    string contenidoXML = tr.ReadToEnd();
                    tr.Close();
                    tr.Dispose();
                    string xmlBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(contenidoXML));
                    dtUUIDLeidos.Rows.Add(fileName, uuid , xmlBase64);
                    // The file is deleted once its contents are stored, so the XML survives only
                    // in dtUUIDLeidos, where Ruta records where it had been written.
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                estatus = "Detenido";
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Get a list of elements with the same class name.
        /// </summary>
        /// <param name="doc">A DOM of a document.</param>
        /// <param name="className">The name of the class.</param>
        /// <returns>A list of elements.</returns>
        private static IEnumerable<HtmlElement> ElementsByClass(HtmlDocument doc, string className)
        {
            // In the WebBrowser control's DOM, GetAttribute reads the class through its property
            // name "className". The query is lazy and walks doc.All again each time the result is
            // enumerated.
            var ret = doc.All.Cast<HtmlElement>().Where(e => e.GetAttribute("className") == className);
            return ret;
        }


        /// <summary>
        /// WinINet function that reads the cookies the browser control has stored for a URL; a null
        /// cookie name asks for all of them as one "name=value; ..." string.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetCookieEx", SetLastError = true)]
        static extern bool InternetGetCookieEx(
            string url,
            string cookieName,
            StringBuilder cookieData,
            ref int size,
            int flags,
            IntPtr pReserved);

        /// <summary>
        /// Gets the cookie stored recently by the thread in the specified URL.
        /// </summary>
        /// <param name="url">The specified URL.</param>
        /// <returns>A cookie.</returns>
        private static string GetCookie(string url)
        {
            // The first call uses a 512-character buffer. If it fails, the API writes the required
            // size into datasize, and the second call uses a buffer of that size; for example, if
            // 900 is needed, the retry runs with a 900-sized buffer.
            int datasize = 512;
            StringBuilder cookieData = new StringBuilder(datasize);
            if (!InternetGetCookieEx(url, null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
            {
                // A negative size is treated as no cookie data, and null is returned.
                if (datasize < 0)
                {
                    return null;
                }
                cookieData = new StringBuilder(datasize);
                if (!InternetGetCookieEx(url, null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
                {

                    return null;
                }
            }
            return cookieData.ToString();
        }

        #endregion

        #endregion

        /// <summary>
        /// true selects the year\month\day folder layout in ProcessResult; RecuperarXML sets it
        /// from its carpetasOrganizadas argument.
        /// </summary>
        private bool carpetasOrganizadas = true;
        /// <summary>
        /// Run state text: "En proceso" while a run is active, "Terminado" after FinishSession, and
        /// "Detenido" after any caught failure.
        /// </summary>
        private string estatus;

        public DataTable TablaLog
        {
            get
            {
                // Pending messages, including browser events, are processed each time the log is
                // read, so a caller polling this property on the browser's thread also moves the
                // download forward.
                Application.DoEvents();
                return dtLog;
            }
        }
    }

}
