// Stand-in for the PAC's SOAP servers (stamping, cancellation and queries), which can't be had
// here. It answers each web method that the project's proxies call: MelraNex.Timbrar_RV,
// MelraNex.SellaVio and MelraNex.ConsultasCFD (008), RENRIREX.WSGeneraCFDI (005, and 006 for its
// GetTicket and TestCfd33), WRCfdiServer33 (006). A console program on HttpListener bound
// to 127.0.0.1:  mono PAC.exe PUERTO [USUARIO CLAVE [TIMBRES_CONTRATADOS]]
// It does the work: it checks the credentials and the CFDI's seal (made with the key of the
// certificate the CFDI carries), stamps it with a new UUID and a TimbreFiscalDigital (1.1 for CFDI
// 3.3, 1.0 for 3.2) sealed with its own key (pac.pfx), keeps what it stamped in memory, answers a
// second stamping of the same CFDI with -82 and its data, cancels from the signed request (XML
// signature checked) with a signed receipt, and answers queries from what it keeps.
// generarCFDI/PDFAutofactura take the PAC credentials as the attributes UsuarioPAC and PasswordPAC
// of the root of sXmlConfiguracion; the CFDI's own original string is not made (no SAT XSLT here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace PAC
{
    /// <summary>
    /// Un CFDI timbrado por el PAC y, si se canceló, su acuse.
    /// </summary>
    public class Timbre
    {
        public string Uuid, Xml, Sello, NoCertificado, Emisor, Receptor, Serie, Folio, Fecha, Total;
        public string FechaTimbrado, CadenaTimbre, SelloSAT, Acuse, FechaCancelacion;
    }

    /// <summary>
    /// El servidor SOAP del PAC de prueba.
    /// </summary>
    public sealed class ServidorPac : IDisposable
    {
        /// <summary>
        /// Every TFD 1.1 gets this fixed RfcProvCertif, whereas a real PAC writes its own RFC
        /// there.
        /// </summary>
        const string RfcPac = "AAA010101AAA", NsSoap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string NsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital", NsCancelacion = "http://cancelacfd.sat.gob.mx";
        const string NoAutorizado = "Usuario o contraseña inválidos";

        readonly HttpListener _escucha = new HttpListener();
        readonly string _usuario, _clave;
        readonly int _contratados;
        /// <summary>
        /// Stamps live only in this list for the life of the process. A restart starts with no
        /// stamps, so every later query, duplicate check and cancellation sees none of the earlier
        /// ones.
        /// </summary>
        readonly List<Timbre> _timbres = new List<Timbre>();

        /// <summary>Certificado y llave con que el PAC sella los timbres y los acuses.</summary>
        public readonly X509Certificate2 Certificado;
        /// <summary>Número del certificado del PAC (NoCertificadoSAT).</summary>
        public readonly string NoCertificado;
        /// <summary>http://127.0.0.1:PUERTO/</summary>
        public readonly string Url;

        public ServidorPac(int puerto, string usuario, string clave, int contratados)
        {
            _usuario = usuario;
            _clave = clave;
            _contratados = contratados;
            using (MemoryStream pfx = new MemoryStream())
            {
                typeof(ServidorPac).Assembly.GetManifestResourceStream("PAC.pac.pfx").CopyTo(pfx);
                Certificado = new X509Certificate2(pfx.ToArray(), "pac");
            }
            // Número SAT: el número de serie en hexadecimal guarda los dígitos en ASCII.
            NoCertificado = new string(Certificado.SerialNumber.Where((c, i) => i % 2 == 1).ToArray());
            Url = "http://127.0.0.1:" + puerto + "/";
            _escucha.Prefixes.Add(Url);
            _escucha.Start();
            new Thread(Escuchar) { IsBackground = true }.Start();
        }

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: mono PAC.exe PUERTO [USUARIO CLAVE [TIMBRES_CONTRATADOS]]");
                return 1;
            }
            string usuario = args.Length > 2 ? args[1] : "usuario", clave = args.Length > 2 ? args[2] : "clave";
            using (ServidorPac pac = new ServidorPac(int.Parse(args[0]), usuario, clave, args.Length > 3 ? int.Parse(args[3]) : 1000))
            {
                Console.WriteLine("PAC de prueba en " + pac.Url + " (usuario " + usuario + ")");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        public void Dispose()
        {
            _escucha.Close();
        }

        #region SOAP
        void Escuchar()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = _escucha.GetContext();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Responder(contexto));
            }
        }

        void Responder(HttpListenerContext contexto)
        {
            string metodo = "", ns = "", falla = null;
            string[] campos = null;
            try
            {
                XmlDocument sobre = new XmlDocument();
                sobre.Load(contexto.Request.InputStream);
                XmlElement llamada = sobre.GetElementsByTagName("Body", NsSoap)[0].ChildNodes.OfType<XmlElement>().First();
                metodo = llamada.LocalName;
                ns = llamada.NamespaceURI;
                Dictionary<string, string> p = llamada.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);
                foreach (XmlElement e in sobre.SelectNodes("//*[local-name()='AuthSoapHd']/*"))
                    p[e.LocalName] = e.InnerText;
                campos = Atender(metodo, k => p.TryGetValue(k, out string v) ? v : "");
            }
            catch (Exception e)
            {
                falla = e.Message;
            }

            MemoryStream respuesta = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(respuesta, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", NsSoap);
                w.WriteStartElement("soap", "Body", NsSoap);
                if (falla != null)
                {
                    w.WriteStartElement("soap", "Fault", NsSoap);
                    w.WriteElementString("faultcode", "soap:Server");
                    w.WriteElementString("faultstring", falla);
                }
                else
                {
                    w.WriteStartElement(metodo + "Response", ns);
                    w.WriteStartElement(metodo + "Result", ns);
                    // Un valor nulo no se escribe; una cadena vacía llega como "".
                    for (int i = 0; i < campos.Length; i += 2)
                        if (campos[i + 1] != null)
                            w.WriteElementString(campos[i], ns, campos[i + 1]);
                }
                w.WriteEndDocument();
            }
            contexto.Response.StatusCode = falla == null ? 200 : 500;
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.Close(respuesta.ToArray(), false);
        }

        /// <summary>Pares nombre, valor de la estructura de respuesta.</summary>
        static string[] Pares(params object[] nombresYValores)
        {
            return nombresYValores.Select(x => x == null ? null : x.ToString()).ToArray();
        }

        static string Base64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        static string DeBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
        #endregion

        #region Métodos web
        string[] Atender(string metodo, Func<string, string> campo)
        {
            bool cabecera = campo("strUserName") == _usuario && campo("strPassword") == _clave;
            bool argumentos = campo("usuario") == _usuario && campo("contrasena") == _clave;
            int estado;
            string descripcion;
            switch (metodo)
            {
                case "GetTicket":
                case "GetTicketCSF":
                case "TestCfd33":
                    // El modo de prueba timbra sin guardar el timbre.
                    return StructCfd(cabecera, DeBase64(campo("base64Cfd")), metodo != "TestCfd33", null);
                case "GetTicketAU":
                    // Timbra a cuenta de la cuenta de administrador, que debe ser válida.
                    return StructCfd(cabecera && campo("CuentaAdmin") == _usuario && campo("ClaveAdmin") == _clave, DeBase64(campo("base64Cfd")), true, null);
                case "Get_Ticket":
                    return StructCfd(argumentos, DeBase64(campo("base64Cfd")), true, campo("rfc"));
                case "CancelTicket":
                case "Cancel_Ticket":
                    if (!(metodo == "CancelTicket" ? cabecera : argumentos))
                        return Pares("Descripcion", NoAutorizado, "state", 401);
                    string rfc = CancelarFirmado(DeBase64(campo("base64Cfd")), metodo == "Cancel_Ticket" ? campo("rfc") : null, out estado, out descripcion);
                    return Pares("RfcSolicitante", rfc, "Descripcion", descripcion, "state", estado);
                case "Consultar_timbres":
                    lock (_timbres)
                    {
                        int emitidos = _timbres.Count(t => t.Emisor == campo("rfc"));
                        return Pares("contratados", _contratados, "emitidos", emitidos, "cancelados", _timbres.Count(t => t.Emisor == campo("rfc") && t.Acuse != null),
                            "disponibles", _contratados - emitidos, "rfc", campo("rfc"));
                    }
                case "Consultar_cfdi_timbrado_UUID":
                    return Consulta(argumentos, t => Igual(t.Uuid, campo("uuid")) && t.Emisor == campo("rfc_emisor"), t => t.Xml);
                case "Consultar_cfdi_timbrado_especifico":
                    return Consulta(argumentos, t => t.Emisor == campo("rfc_emisor") && t.Receptor == campo("rfc_receptor") && t.Serie == campo("serie") && t.Folio == campo("folio")
                        && (campo("fecha") == "" || t.Fecha == campo("fecha")) && (campo("monto") == "" || t.Total == campo("monto")), t => t.Xml);
                case "Consultar_Acuse_cancelado_UUID":
                    return Consulta(argumentos, t => Igual(t.Uuid, campo("uuid")) && t.Emisor == campo("rfc_emisor"), t => t.Acuse);
                case "Consultar_Acuse_Cancelado_Fecha_Rfcemisor":
                    return Consulta(argumentos, t => t.Emisor == campo("rfc_emisor") && t.FechaCancelacion != null && t.FechaCancelacion.StartsWith(campo("fecha")), t => t.Acuse);
                case "generarCFDI":
                case "PDFAutofactura":
                    if (!Configuracion(campo("sXmlConfiguracion")))
                        return Pares("codigoError", 401, "mensajeError", NoAutorizado);
                    Timbre timbre = Timbrar(campo("sXmlCFDI"), true, null, out estado, out descripcion);
                    if (timbre == null)
                        return Pares("codigoError", estado, "mensajeError", descripcion);
                    if (metodo == "generarCFDI")
                        return Pares("codigoError", estado, "cfdi", timbre.Xml, "cadenaTimbre", timbre.CadenaTimbre, "selloSAT", timbre.SelloSAT,
                            "noCertEmisor", timbre.NoCertificado, "noCertSAT", NoCertificado, "selloEmisor", timbre.Sello, "uuid", timbre.Uuid,
                            "fechaTimbrado", timbre.FechaTimbrado, "mensajeError", descripcion);
                    return Pares("codigoError", estado, "mensajeError", descripcion, "PDF", Convert.ToBase64String(Pdf(timbre)), "fechaTimbrado", timbre.FechaTimbrado,
                        "UUID", timbre.Uuid, "selloSAT", timbre.SelloSAT, "noCertificadoSAT", NoCertificado);
                case "cancelarUUID":
                    if (campo("UsuarioPAC") != _usuario || campo("PasswordPAC") != _clave)
                        return Pares("codigoError", 401, "mensajeError", NoAutorizado);
                    // El PAC firma la solicitud con el CSD del emisor: el certificado debe ser suyo.
                    X509Certificate2 csd = Certificado64(campo("CerCSD"));
                    // The stub only checks that KeyCSD is non-empty. It never reads the key and
                    // never builds or signs a cancellation request with it. It cancels straight
                    // from its own list through Cancelar, so a wrong or unreadable key still
                    // cancels.
                    if (csd == null || !csd.Subject.Contains(campo("RfcEmisor")) || campo("KeyCSD") == "")
                        return Pares("codigoError", 303, "mensajeError", "El CSD no corresponde al emisor");
                    string acuse = Cancelar(campo("RfcEmisor"), new[] { campo("UUID") }, out estado, out descripcion);
                    return Pares("folios", campo("UUID"), "acuse", acuse, "codigoError", estado, "mensajeError", descripcion);
                default:
                    throw new InvalidOperationException("Método desconocido: " + metodo);
            }
        }

        bool Configuracion(string xml)
        {
            try
            {
                XmlDocument configuracion = new XmlDocument();
                configuracion.LoadXml(xml);
                return configuracion.DocumentElement.GetAttribute("UsuarioPAC") == _usuario && configuracion.DocumentElement.GetAttribute("PasswordPAC") == _clave;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        string[] StructCfd(bool autorizado, string xml, bool guardar, string rfc)
        {
            if (!autorizado)
                return Pares("state", 401, "Descripcion", NoAutorizado);
            Timbre t = Timbrar(xml, guardar, rfc, out int estado, out string descripcion);
            if (t == null)
                return Pares("state", estado, "Descripcion", descripcion);
            return Pares("state", estado, "RfcEmisor", t.Emisor, "RfcReceptor", t.Receptor, "Serie", t.Serie, "Folio", t.Folio,
                "FechaExpedicion", t.Fecha, "MontoOperacion", t.Total, "Cfdi", Base64(t.Xml), "Descripcion", descripcion);
        }

        string[] Consulta(bool autorizado, Func<Timbre, bool> filtro, Func<Timbre, string> dato)
        {
            if (!autorizado)
                return Pares("_ERROR", NoAutorizado);
            lock (_timbres)
            {
                string xml = _timbres.Where(filtro).Select(dato).LastOrDefault(x => x != null);
                return xml == null ? Pares("_ERROR", "No se encontró lo consultado") : Pares("xml", xml, "_ERROR", "");
            }
        }
        #endregion

        #region Timbrado
        static bool Igual(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Atributo de CFDI 3.3 (Rfc) o 3.2 (rfc).</summary>
        static string Atr(XmlElement e, string nombre)
        {
            if (e == null)
                return "";
            return e.HasAttribute(nombre) ? e.GetAttribute(nombre) : e.GetAttribute(char.ToLower(nombre[0]) + nombre.Substring(1));
        }

        static XmlDocument Cargar(string xml, out int estado, out string descripcion)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            estado = 0;
            descripcion = "";
            try
            {
                doc.LoadXml(xml.TrimStart('\uFEFF'));
                return doc;
            }
            catch (XmlException e)
            {
                estado = 301;
                descripcion = "XML mal formado: " + e.Message;
                return null;
            }
        }

        static XmlElement Hijo(XmlElement e, string nombre)
        {
            return e.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == nombre);
        }

        static X509Certificate2 Certificado64(string base64)
        {
            try
            {
                return new X509Certificate2(Convert.FromBase64String(base64));
            }
            catch (Exception)
            {
                return null;
            }
        }

        static BigInteger Numero(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        /// <summary>
        /// El sello es una firma PKCS#1 v1.5 hecha con la llave del certificado: con la llave
        /// pública da 00 01 FF … 00 DigestInfo. (La cadena original no se rehace: no hay XSLT.)
        /// </summary>
        static bool SelladoCon(string sello, string certificado)
        {
            X509Certificate2 cer = Certificado64(certificado);
            if (cer == null || sello == "")
                return false;
            try
            {
                RSAParameters llave = ((RSA)cer.PublicKey.Key).ExportParameters(false);
                byte[] m = BigInteger.ModPow(Numero(Convert.FromBase64String(sello)), Numero(llave.Exponent), Numero(llave.Modulus)).ToByteArray();
                // Only the 00 01 FF lead of the recovered block is checked. Because ToByteArray is
                // little-endian and drops the leading 00, a 256-byte modulus gives 255 bytes
                // ending in 01, FF. The DigestInfo after the padding is never compared with
                // anything, so any signature made with the certificate's key passes whatever
                // content it covers. A real PAC instead checks the digest against the CFDI's
                // original string.
                return m.Length == llave.Modulus.Length - 1 && m[m.Length - 1] == 1 && m[m.Length - 2] == 0xFF;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Timbra el CFDI (o devuelve el timbre previo con estado -82). Null con el estado de error
        /// si el CFDI no es XML, no está sellado con su certificado o no es del RFC dado. El CFDI
        /// timbrado vuelve sin su cfdi:Addenda, que el cliente vuelve a pegar.
        /// </summary>
        Timbre Timbrar(string xml, bool guardar, string rfc, out int estado, out string descripcion)
        {
            XmlDocument doc = Cargar(xml, out estado, out descripcion);
            if (doc == null)
                return null;
            XmlElement comprobante = doc.DocumentElement, emisor = Hijo(comprobante, "Emisor");
            string sello = Atr(comprobante, "Sello");
            if (!SelladoCon(sello, Atr(comprobante, "Certificado")))
            {
                estado = 302;
                descripcion = "Sello mal formado o inválido";
            }
            else if (rfc != null && rfc != Atr(emisor, "Rfc"))
            {
                estado = 303;
                descripcion = "El RFC no corresponde al emisor del CFDI";
            }
            if (estado != 0)
                return null;

            lock (_timbres)
            {
                Timbre t = _timbres.Find(x => x.Sello == sello);
                if (t != null)
                {
                    estado = -82;
                    descripcion = "Comprobante timbrado previamente";
                    return t;
                }
                t = new Timbre
                {
                    Uuid = Guid.NewGuid().ToString().ToUpper(), FechaTimbrado = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    Sello = sello, NoCertificado = Atr(comprobante, "NoCertificado"), Emisor = Atr(emisor, "Rfc"), Receptor = Atr(Hijo(comprobante, "Receptor"), "Rfc"),
                    Serie = Atr(comprobante, "Serie"), Folio = Atr(comprobante, "Folio"), Fecha = Atr(comprobante, "Fecha"), Total = Atr(comprobante, "Total")
                };
                bool v33 = comprobante.HasAttribute("Version");
                string[] tfd = v33
                    ? new[] { "Version", "1.1", "UUID", t.Uuid, "FechaTimbrado", t.FechaTimbrado, "RfcProvCertif", RfcPac, "SelloCFD", sello, "NoCertificadoSAT", NoCertificado }
                    : new[] { "version", "1.0", "UUID", t.Uuid, "FechaTimbrado", t.FechaTimbrado, "selloCFD", sello, "noCertificadoSAT", NoCertificado };
                t.CadenaTimbre = "||" + string.Join("|", tfd.Where((x, i) => i % 2 == 1)) + "||";
                t.SelloSAT = Convert.ToBase64String(((RSA)Certificado.PrivateKey).SignData(Encoding.UTF8.GetBytes(t.CadenaTimbre),
                    v33 ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

                XmlElement timbre = doc.CreateElement("tfd", "TimbreFiscalDigital", NsTfd);
                XmlAttribute esquema = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                esquema.Value = NsTfd + (v33 ? " http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd"
                    : " http://www.sat.gob.mx/sitio_internet/TimbreFiscalDigital/TimbreFiscalDigital.xsd");
                timbre.Attributes.Append(esquema);
                for (int i = 0; i < tfd.Length; i += 2)
                    timbre.SetAttribute(tfd[i], tfd[i + 1]);
                timbre.SetAttribute(v33 ? "SelloSAT" : "selloSAT", t.SelloSAT);
                if (Hijo(comprobante, "Addenda") != null)
                    comprobante.RemoveChild(Hijo(comprobante, "Addenda"));
                XmlElement complemento = Hijo(comprobante, "Complemento");
                if (complemento == null)
                    complemento = (XmlElement)comprobante.AppendChild(doc.CreateElement(comprobante.Prefix, "Complemento", comprobante.NamespaceURI));
                complemento.AppendChild(timbre);
                t.Xml = doc.OuterXml;
                if (guardar)
                    _timbres.Add(t);
                return t;
            }
        }

        /// <summary>Una página PDF con los datos del CFDI timbrado.</summary>
        byte[] Pdf(Timbre t)
        {
            string[] lineas = { "CFDI " + t.Serie + " " + t.Folio, "Emisor: " + t.Emisor, "Receptor: " + t.Receptor, "Fecha: " + t.Fecha,
                "Total: " + t.Total, "UUID: " + t.Uuid, "Fecha de timbrado: " + t.FechaTimbrado, "Certificado SAT: " + NoCertificado };
            string texto = "BT /F1 11 Tf 50 780 Td 16 TL" + string.Concat(lineas.Select(l => " (" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
            string[] objetos = { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>",
                "<</Length " + texto.Length + ">>stream\n" + texto + "\nendstream" };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> posiciones = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int p in posiciones)
                pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<</Size ").Append(objetos.Length + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.GetEncoding(1252).GetBytes(pdf.ToString());
        }
        #endregion

        #region Cancelación
        /// <summary>
        /// Cancela desde la solicitud firmada (Cancelacion del SAT): la firma XML debe verificar
        /// con el certificado que trae, y este ser del RfcEmisor. Devuelve el RFC solicitante.
        /// </summary>
        string CancelarFirmado(string xml, string rfc, out int estado, out string descripcion)
        {
            XmlDocument solicitud = Cargar(xml, out estado, out descripcion);
            if (solicitud == null)
                return null;
            string solicitante = solicitud.DocumentElement.GetAttribute("RfcEmisor");
            XmlElement firma = (XmlElement)solicitud.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            SignedXml firmado = new SignedXml(solicitud);
            X509Certificate2 cer = null;
            if (firma != null)
            {
                firmado.LoadXml(firma);
                cer = firmado.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.OfType<X509Certificate2>()).FirstOrDefault();
            }
            // CheckSignature with true checks only the signature against the certificate's public
            // key. It does not validate the certificate itself or its chain, so any self-made
            // certificate whose Subject contains the RfcEmisor is accepted.
            if (cer == null || !firmado.CheckSignature(cer, true) || !cer.Subject.Contains(solicitante) || (rfc != null && rfc != solicitante))
            {
                estado = 302;
                descripcion = "Firma mal formada o inválida";
                return solicitante;
            }
            Cancelar(solicitante, solicitud.GetElementsByTagName("UUID", NsCancelacion).OfType<XmlElement>().Select(e => e.InnerText), out estado, out descripcion);
            return solicitante;
        }

        /// <summary>
        /// Cancela los UUID del emisor y devuelve el acuse firmado por el PAC (null si alguno no
        /// existe o ya estaba cancelado: entonces no se cancela ninguno).
        /// </summary>
        string Cancelar(string rfc, IEnumerable<string> uuids, out int estado, out string descripcion)
        {
            lock (_timbres)
            {
                List<Timbre> timbres = uuids.Select(u => _timbres.Find(t => Igual(t.Uuid, u) && t.Emisor == rfc)).ToList();
                // One bad or already cancelled UUID rejects the whole request with a single state.
                // The acuse built below then lists 201 for each folio, so a mixed request never
                // gets per-UUID results in this stub.
                estado = timbres.Count == 0 || timbres.Contains(null) ? 205 : timbres.Any(t => t.Acuse != null) ? 202 : 0;
                descripcion = estado == 205 ? "UUID no encontrado" : estado == 202 ? "UUID previamente cancelado" : "";
                if (estado != 0)
                    return null;

                XmlDocument acuse = new XmlDocument();
                XmlElement raiz = (XmlElement)acuse.AppendChild(acuse.CreateElement("Acuse", NsCancelacion));
                raiz.SetAttribute("Fecha", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                raiz.SetAttribute("RfcEmisor", rfc);
                foreach (Timbre t in timbres)
                {
                    XmlNode folios = raiz.AppendChild(acuse.CreateElement("Folios", NsCancelacion));
                    folios.AppendChild(acuse.CreateElement("UUID", NsCancelacion)).InnerText = t.Uuid;
                    folios.AppendChild(acuse.CreateElement("EstatusUUID", NsCancelacion)).InnerText = "201";
                }
                SignedXml firma = new SignedXml(acuse) { SigningKey = Certificado.PrivateKey, KeyInfo = new KeyInfo() };
                Reference referencia = new Reference("");
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                firma.AddReference(referencia);
                firma.KeyInfo.AddClause(new KeyInfoX509Data(Certificado));
                firma.ComputeSignature();
                raiz.AppendChild(acuse.ImportNode(firma.GetXml(), true));
                foreach (Timbre t in timbres)
                {
                    t.Acuse = acuse.OuterXml;
                    t.FechaCancelacion = raiz.GetAttribute("Fecha");
                }
                return acuse.OuterXml;
            }
        }
        #endregion
    }
}
