using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RVCertificados;
using GeneraPDF;
using System.Security.Cryptography;

namespace Contabilidad
{
    /// <summary>
    /// These two attributes expose the class to COM under this ProgId, with an AutoDual class
    /// interface generated from its public members. Renaming, reordering or changing the signature
    /// of a public method or property therefore changes the interface that COM clients were built
    /// against. Overloaded public methods, such as the two GenerarXmlCatalogos methods, are also
    /// surfaced to COM, which gives the later ones a numeric suffix, so adding or removing an
    /// overload can change the names those clients call.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("ContabilidadCFD.1.0.0.0")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class Contabilidad : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool). It guards the clean-up, so a second call to Dispose, or the
        /// finalizer running after an explicit Dispose, skips the clearing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Gate for every XML generator. It becomes true only after CargarClave matches the digest,
        /// and false again after a failed CargarClave or after Dispose. None of the Agregar methods
        /// or sealing methods read it, so data can be added and sealed before the key is loaded.
        /// </summary>
        private bool _complementoCargado { get; set; }
        /// <summary>
        /// The trial balance being built. Agregar_Balanza and Agregar_CtasBalanza change it in
        /// place. Agregar_Balanzas_layout swaps in a new object only after its whole text has
        /// passed, so a failed layout leaves the previous balanza, with its accounts and seal,
        /// untouched.
        /// </summary>
        private Balanza _balanzas;
        /// <summary>
        /// The chart of accounts being built. Agregar_Catalogo and Agregar_CtasCatalogo change it
        /// in place. Agregar_Catalogos replaces the whole object only after its layout passes,
        /// which also discards any seal stored on the old object.
        /// </summary>
        private Catalogo _catalogos;
        /// <summary>
        /// The journal entries being built. Agregar_Polizas with an RFC rewrites the header in
        /// place, and Agregar_Poliza plus the transaction and child adders append under the two
        /// cursors. Agregar_Polizas with a layout replaces the object whole and resets the cursors
        /// to match it.
        /// </summary>
        private Polizas _polizas;
        /// <summary>
        /// _intpoliza is the 1-based position of the current poliza, and _intTransaccion is that of
        /// the current transaction inside it; the child adders index [_intpoliza - 1] and
        /// [_intTransaccion - 1]. When only the per-call adders fill the document, _intpoliza
        /// equals the number of polizas and _intTransaccion the number of transactions in the last
        /// one. Example: after two Agregar_Poliza calls and three Agregar_Transaccion calls they
        /// are 2 and 3, and a following CompNal lands in the third transaction of the second
        /// poliza.
        /// </summary>
        private int _intpoliza, _intTransaccion;
        /// <summary>
        /// Carries the exception text from GenerarCadenaOriginalPolizas to SellarXmlPolizas, which
        /// copies it into its -62 response. No other method in this class reads it.
        /// </summary>
        private string _mensajeInterno;
        /// <summary>
        /// Error channel for the void file-writing overloads and for CargarClave. It is assigned on
        /// failure and never cleared on success, so a message from an earlier call remains until
        /// the caller resets it to "" before the next call.
        /// </summary>
        public string MensajeError { get; set; }
        /// <summary>
        /// The expected digest. CargarClave compares it with the lowercase hex SHA-256 of its
        /// argument. As a private auto-property it is set only in the constructor and cleared by
        /// Dispose.
        /// </summary>
        private string _clave { get; set; }
        /// <summary>
        /// Creates the three empty document holders and zeroes the cursors. The generators stay
        /// locked until CargarClave succeeds on this instance.
        /// </summary>
        public Contabilidad()
        {
            // Each Contabilidad instance owns exactly one document of each kind. To build a second
            // catalogo, balanza or set of polizas, use a new instance or load a layout, since
            // loading replaces the old object.
            _balanzas = new Balanza();
            _catalogos = new Catalogo();
            _polizas = new Polizas();
            _intpoliza = 0;
            _intTransaccion = 0;
            _mensajeInterno = "";

            // Sixty-four lowercase hex characters, the same shape CargarClave produces from a
            // 32-byte SHA-256 digest. The comparison there is exact string equality, which is
            // case-sensitive, so this text must stay lowercase to be matched.
            _clave = "44f1b7b1d9ee708533565454e584fd1eb8ac8e9252deeb814101cb4056216ab9";
            _complementoCargado = false;
            MensajeError = "";
        }

        /// <summary>
        /// Agrega los atributos del elemento catalogo
        /// </summary>
        /// <param name="RFC">RFC del contribuyente</param>
        /// <param name="mes">Mes del que corresponde la presente balanza</param>
        /// <param name="Anio">Año del que corresponde la balanza</param>
        public RespuestaInterna Agregar_Catalogo(string RFC, Mes mes, int Anio)
        {
            // The response is returned exactly as constructed when every check passes; this method
            // never sets a success code itself. Callers therefore depend on RespuestaInterna's own
            // initial values for the success case, and on the negative codes below for each
            // failure.
            RespuestaInterna respuesta = new RespuestaInterna();

            //Validar RFC
            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -1;
                respuesta._mensajeInterno = "El RFC no tiene un padrón valido en el nodo de Catalogos.";
                respuesta._xml = "";
                return respuesta;
            }
            // validaCadena removes pipes, tabs and line breaks and collapses runs of spaces. A
            // value that matched the anchored RFC pattern contains none of these, so it is stored
            // unchanged.
            _catalogos._RFC = validaCadena(RFC);

            // The numeric value of the Mes enum is written with two digits, so a member valued 7
            // becomes "07". No range check is made here, whereas the layout loader requires 1 to
            // 12.
            int valor = ((int)mes);
            _catalogos._Mes = valor.ToString("00");

            // RFC and Mes are already stored when this year check runs, so a -2 result still
            // leaves them on the catalogo, and that is enough to pass the RFC gate in
            // Agregar_CtasCatalogo. Accounts already in _Ctas are kept across calls; this method
            // rewrites only the header fields.
            if ((Anio < 2015) || (Anio > 2099))
            {
                respuesta._codigoError = -2;
                respuesta._mensajeInterno = "El campo de año no puede ser menor a 2015 o mayor a 2099.";
                respuesta._xml = "";
                return respuesta;
            }
            _catalogos._Anio = Anio.ToString();
            return respuesta;
        }

        /// <summary>
        /// Generar las cuentas de la cuenta de los catalogos
        /// </summary>
        /// <param name="CodAgrup">Código agrupador de la presente cuenta </param>
        /// <param name="NumCta"> Numero de la Cuenta</param>
        /// <param name="Desc">Descripción de la cuenta </param>
        /// <param name="SubCtaDe">S ies unicuenta este valor es vacio </param>
        /// <param name="Nivel">Nivel de la cuenta, se tiene que considerar que nivel de la Cuenta a registrar debe ser igual o mayor en uno al nivel de la Cuenta Superior </param>
        /// <param name="naturaleza">Enum donde A = Acreedora, D = Deudora </param>
        public RespuestaInterna Agregar_CtasCatalogo(string CodAgrup, string NumCta, string Desc, string SubCtaDe, int Nivel, Natur naturaleza)
        {
            // A new Ctas object is filled field by field and added only after every check has
            // passed, so a failed call appends nothing to the catalogo.
            RespuestaInterna respuesta = new RespuestaInterna();
            Catalogo.Ctas cuentas = new Catalogo.Ctas();

            // Agregar_Catalogo and Agregar_Catalogos are the only methods here that set _RFC, so
            // one of them must run first. Otherwise the call fails with -120 before any argument
            // is examined.
            if (_catalogos._RFC == "")
            {
                respuesta._codigoError = -120;
                respuesta._mensajeInterno = "No se pueden agregar Cuentas para el catalogo ya que no se agregado una opcion de catalogo.";
                respuesta._xml = "";
                return respuesta;
            }

            // The three required text fields are each rejected when empty or null, with their own
            // codes -3, -4 and -5 in this order. Only the first failing field is reported.
            if ((CodAgrup == "") || (CodAgrup == null))
            {
                respuesta._codigoError = -3;
                respuesta._mensajeInterno = "El campo de CodAgrup no puede ser vacío o nulo.";
                respuesta._xml = "";
                return respuesta;
            }
            // Each text field passes through validaCadena after its empty test. A value made only
            // of spaces or tabs therefore passes the test and is stored as an empty string, which
            // the chain and the XML then skip.
            cuentas._CodAgrup = validaCadena(CodAgrup);

            if ((NumCta == "") || (NumCta == null))
            {
                respuesta._codigoError = -4;
                respuesta._mensajeInterno = "El campo de NumCta no puede ser vacío o nulo.";
                respuesta._xml = "";
                return respuesta;
            }
            cuentas._NumCta = validaCadena(NumCta);

            if ((Desc == "") || (Desc == null))
            {
                respuesta._codigoError = -5;
                respuesta._mensajeInterno = "El campo de Desc no puede ser vacío o nulo";
                respuesta._xml = "";
                return respuesta;
            }
            cuentas._Desc = validaCadena(Desc);

            // SubCtaDe separates null from empty. Null is an error (-6). An empty string means the
            // account has no parent and leaves _SubCtaDe untouched on the new Ctas object.
            if ((SubCtaDe == null))
            {
                respuesta._codigoError = -6;
                respuesta._mensajeInterno = "El campo de SubCtaDe no puede ser nulo.";
                respuesta._xml = "";
                return respuesta;
            }
            if (SubCtaDe != "")
            {
                cuentas._SubCtaDe = validaCadena(SubCtaDe);
            }

            // Nivel is written as given. The rule in the doc comment about the parent's level is
            // left to the caller: the number is not compared with the SubCtaDe account or
            // range-checked, so 0 or a negative value passes through as text.
            cuentas._Nivel = Nivel.ToString();

            // The name of the enum member is stored, not its number. The layout loader fills the
            // same field from text and accepts only "A" or "D" there.
            cuentas._Natur = naturaleza.ToString();

            // The account goes to the end of the list, so the order of calls becomes the order of
            // Ctas in both the original chain and the XML. A repeated NumCta is appended again;
            // duplicates are not detected.
            _catalogos._Ctas.Add(cuentas);
            cuentas = null;
            GC.Collect();

            return respuesta;
        }

        /// <summary>
        /// Genera la cadena original que construye el nodo de catalogo para efecto de generar un sello digital
        /// </summary>
        private string GenerarCadenaOriginalCatalogos()
        {
            // The chain opens with "|", and every present field adds "|" plus its text, so the
            // chain starts with "||" and the final "||" closes it. Empty fields are skipped
            // entirely rather than leaving an empty slot. Example: RFC ABC010203XY1, Mes 07, Anio
            // 2015 and one account 100, 1101, Caja with no parent, Nivel 1 and Natur D give
            // ||<Version>|ABC010203XY1|07|2015|100|1101|Caja|1|D||.
            string cadenaOriginal = "|";

            // Version is never assigned anywhere in this class, so it is whatever the Catalogo
            // object holds. Header fields go in the same order as the XML attributes, minus Sello,
            // noCertificado and Certificado, which are outputs of sealing and cannot be inputs to
            // it.
            if (_catalogos._Version != "")
            {
                cadenaOriginal += "|" + _catalogos._Version;
            }

            if (_catalogos._RFC != "")
            {
                cadenaOriginal += "|" + _catalogos._RFC;
            }

            if (_catalogos._Mes != "")
            {
                cadenaOriginal += "|" + _catalogos._Mes;
            }

            if (_catalogos._Anio != "")
            {
                cadenaOriginal += "|" + _catalogos._Anio;
            }

            // Accounts follow in list order, six fields each, in the same order as their XML
            // attributes. validaCadena has already removed "|" from every text field, so no value
            // can split into two chain fields and shift the ones after it.
            for (int i = 0; i < _catalogos._Ctas.Count; i++)
            {
                if (_catalogos._Ctas[i]._CodAgrup != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._CodAgrup;
                }
                if (_catalogos._Ctas[i]._NumCta != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._NumCta;
                }
                if (_catalogos._Ctas[i]._Desc != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._Desc;
                }
                if (_catalogos._Ctas[i]._SubCtaDe != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._SubCtaDe;
                }
                if (_catalogos._Ctas[i]._Nivel != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._Nivel;
                }
                if (_catalogos._Ctas[i]._Natur != "")
                {
                    cadenaOriginal += "|" + _catalogos._Ctas[i]._Natur;
                }
            }

            cadenaOriginal += "||";
            return cadenaOriginal;
        }
        /// <summary>
        /// Sellar le XML con las propiedades cargadas, también incorporar el certificado y el NoSerie:
        /// 
        /// </summary>
        /// <param name="certbase64">Certificado en base64</param>
        /// <param name="llavebase64"> Llave privada en base 64</param>
        /// <param name="password">El password con la que fueron generador la llave privada y el certificado</param>
        public RespuestaInterna SellaXmlCatalogos(string certbase64, string llavebase64, string password)
        {
            // Steps run in a fixed order, and each is followed by a check of the library object's
            // MensajeDeError, where any non-empty text counts as failure. The steps are: load the
            // certificate (-20), load the private key with its password (-21), attach the key to
            // the certificate (-22), and sign the chain (-23). The first failure returns at once
            // and leaves the stored Sello, noCertificado and Certificado as they were.
            RespuestaInterna respuesta = new RespuestaInterna();

            RVCertificados.Certificado certificado = new Certificado();
            certificado.CargarCertificadoDeB64(certbase64);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -20;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            LlavePrivada llavePrivada = new LlavePrivada();
            llavePrivada.CargarLlaveBase64(llavebase64, password);
            if (llavePrivada.MensajeDeError != "")
            {
                respuesta._codigoError = -21;
                respuesta._mensajeInterno = llavePrivada.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            // The chain is taken from the catalogo as it stands at this moment. Any account or
            // header change made after this call is not covered by the stored Sello until sealing
            // runs again. CargarClave is not required for sealing.
            string cadena = GenerarCadenaOriginalCatalogos();
            certificado.CargarLlavePrivada(llavePrivada);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -22;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            // The returned seal is stored as text in Sello. Its exact format is whatever
            // SellarCadenaSha1 produces; this class neither checks nor transforms it.
            string sello = certificado.SellarCadenaSha1(cadena);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -23;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            // These three values are only stored here; they appear in the output once
            // GenerarXmlCatalogos runs. Certificado keeps the caller's base64 text exactly as
            // passed in, and noCertificado comes from the certificate's NoSerie property.
            _catalogos._Sello = sello;
            _catalogos._noCertificado = certificado.Propiedades.NoSerie;
            _catalogos._Certificado = certbase64;

            return respuesta;
        }
        /// <summary>
        /// Genera el XML a partir las propiedades cargadas 
        /// </summary>
        public RespuestaInterna GenerarXmlCatalogos()
        {
            // Two gates come first, both answered with -200 and told apart only by the message:
            // CargarClave must have succeeded, and the catalogo needs an RFC plus at least one
            // account.
            RespuestaInterna respuesta = new RespuestaInterna();

            if (_complementoCargado == true)
            {
                if (_catalogos._RFC != "" && _catalogos._Ctas.Count >= 1)
                {
                    try
                    {
                        // The document is written to an in-memory stream as UTF-8 without a
                        // byte-order mark, then read back into an XmlDocument. The reload checks
                        // that the output is well-formed, and any failure while writing or parsing
                        // ends in the catch below as -999 with the exception text.
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));

                        writer.Formatting = System.Xml.Formatting.Indented;
                        // With the name "xml", XmlTextWriter writes this as the XML declaration,
                        // so it has to stay the first thing written to the stream.
                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                        // The prefix is written as literal text in the element names and in the
                        // xmlns:catalogocuentas attribute below, so these names and that attribute
                        // must be changed together.
                        writer.WriteStartElement("catalogocuentas:Catalogo");

                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas/CatalogoCuentas_1_1.xsd");
                        writer.WriteAttributeString("xmlns:catalogocuentas", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas");

                        // Each attribute is written only when its text is non-empty, in the same
                        // order the chain uses. Sello, noCertificado and Certificado come last and
                        // hold whatever the last successful sealing stored.
                        if (_catalogos._Version != "")
                        {
                            writer.WriteAttributeString("Version", _catalogos._Version);
                        }
                        if (_catalogos._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _catalogos._RFC);
                        }
                        if (_catalogos._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _catalogos._Mes);
                        }
                        if (_catalogos._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _catalogos._Anio);
                        }
                        // An unsealed catalogo can still be generated; the sealing attributes then
                        // depend only on what the Catalogo object holds. Sealing is therefore a
                        // separate step the caller must run before generating if the output needs
                        // a seal.
                        if (_catalogos._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _catalogos._Sello);
                        }
                        if (_catalogos._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _catalogos._noCertificado);
                        }
                        if (_catalogos._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _catalogos._Certificado);
                        }


                        // One Ctas child element is written per account, in list order. The
                        // generator and the chain builder walk the same list, so the XML and the
                        // sealed chain keep the same account order.
                        for (int i = 0; i < _catalogos._Ctas.Count; i++)
                        {
                            writer.WriteStartElement("catalogocuentas:Ctas");

                            if (_catalogos._Ctas[i]._CodAgrup != "")
                            {
                                writer.WriteAttributeString("CodAgrup", _catalogos._Ctas[i]._CodAgrup);
                            }
                            if (_catalogos._Ctas[i]._NumCta != "")
                            {
                                writer.WriteAttributeString("NumCta", _catalogos._Ctas[i]._NumCta);
                            }
                            if (_catalogos._Ctas[i]._Desc != "")
                            {
                                writer.WriteAttributeString("Desc", _catalogos._Ctas[i]._Desc);
                            }
                            if (_catalogos._Ctas[i]._SubCtaDe != "")
                            {
                                writer.WriteAttributeString("SubCtaDe", _catalogos._Ctas[i]._SubCtaDe);
                            }
                            if (_catalogos._Ctas[i]._Nivel != "")
                            {
                                writer.WriteAttributeString("Nivel", _catalogos._Ctas[i]._Nivel);
                            }
                            if (_catalogos._Ctas[i]._Natur != "")
                            {
                                writer.WriteAttributeString("Natur", _catalogos._Ctas[i]._Natur);
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        writer.Flush();
                        // Flush pushes the buffered output into the stream, and the rewind to
                        // position 0 is needed because XmlDocument.Load reads from the stream's
                        // current position, which after writing is the end.
                        ms.Seek(0, SeekOrigin.Begin);

                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);
                        // InnerXml serializes the reloaded document. XmlDocument.Load drops the
                        // writer's indentation whitespace by default, so the returned text is
                        // compact rather than indented, although the declaration is kept.
                        string infXML = xdoc.InnerXml;

                        respuesta._xml = infXML;
                        respuesta._mensajeInterno = "";
                        respuesta._codigoError = 0;
                        return respuesta;
                    }
                    catch (Exception ex)
                    {
                        respuesta._codigoError = -999;
                        respuesta._mensajeInterno = "Error interno: " + ex.Message;
                        respuesta._xml = "";
                        return respuesta;
                    }
                }
                else
                {
                    respuesta._codigoError = -200;
                    respuesta._mensajeInterno = "No se puede generar el XML de Catalogos ya que hacen falta datos para generarse";
                    respuesta._xml = "";
                    return respuesta;
                }
            }
            else
            {
                respuesta._codigoError = -200;
                respuesta._mensajeInterno = "No se puede generar el XML de Catalogos ya que no se ha cargado la contraseña";
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Agrega las propiedades del Catalogo de un layOut especificado
        /// </summary>
        /// <param name="layout">El layout cargado en memoria </param>
        public RespuestaInterna Agregar_Catalogos(string layout)
        {
            // Parses a whole layout into a fresh Catalogo and swaps it in only at the end. A
            // failure on any line leaves the previous catalogo, its accounts and its seal
            // untouched. Success drops all of them, seal included, so sealing must run again after
            // a load.
            RespuestaInterna respuesta = new RespuestaInterna();

            try
            {
                // Lines are split on '\n' only and fields on '|'. A line keeps any '\r' it had,
                // and that character stays attached to its last field. Lines whose first field
                // matches neither tag are ignored, blank lines included. Example:
                // [CATALOGO]|ABC010203XY1|7|2015 and [CTAS]|100|1101|Caja||1|D.
                List<string> datos = layout.Split('\n').ToList();
                Catalogo catalogo = new Catalogo();

                for (int i = 0; i < datos.Count; i++)
                {
                    List<string> parametros = datos[i].Split('|').ToList();
                    // The header line needs at least four fields. A shorter line throws an index
                    // error that ends as -999, and Convert.ToInt16 throws on a Mes or Anio that is
                    // not a number, with the same result.
                    if (parametros[0] == "[CATALOGO]")
                    {
                        if (valida_rfc(parametros[1]) == false)
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El RFC " + parametros[1] + " no es un RFC valido";
                            respuesta._codigoError = -10;
                            return respuesta;
                        }
                        catalogo._RFC = validaCadena(parametros[1]);

                        // Mes must be 1 to 12 and is stored with two digits, so "3" becomes "03".
                        // The parse runs twice in the test and once more for storage, each time
                        // giving the same value.
                        if ((Convert.ToInt16(parametros[2]) < 1) || (Convert.ToInt16(parametros[2]) > 12))
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El campo de Mes no puede ser menor a 1 o Mayor a 12";
                            respuesta._codigoError = -11;
                            return respuesta;
                        }
                        catalogo._Mes = Convert.ToInt16(parametros[2]).ToString("00");

                        if ((Convert.ToInt16(parametros[3]) < 2015) || (Convert.ToInt16(parametros[3]) > 2099))
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El campo de Año no puede ser menor a 2015 o Mayor a 2099";
                            respuesta._codigoError = -12;
                            return respuesta;
                        }
                        // Anio is stored as read, without validaCadena, once it parses to a value
                        // from 2015 to 2099.
                        catalogo._Anio = parametros[3];
                    }

                    // [CTAS] lines may come before or after the header line; each is validated and
                    // appended in file order. A line with fewer than seven fields fails with -100.
                    if (parametros[0] == "[CTAS]")
                    {
                        Catalogo.Ctas cuentas = new Catalogo.Ctas();
                        if (parametros.Count >= 7)
                        {
                            if (parametros[1] == "")
                            {
                                respuesta._codigoError = -13;
                                respuesta._mensajeInterno = "El campo de CodAgrup no puede ser vacio";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            cuentas._CodAgrup = validaCadena(parametros[1]);

                            if (parametros[2] == "")
                            {
                                respuesta._codigoError = -14;
                                respuesta._mensajeInterno = "El campo de NumCta no puede ser vacio";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            cuentas._NumCta = validaCadena(parametros[2]);

                            if (parametros[3] == "")
                            {
                                respuesta._codigoError = -15;
                                respuesta._mensajeInterno = "El campo de Desc no puede ser vacio";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            cuentas._Desc = validaCadena(parametros[3]);

                            // An empty SubCtaDe field marks a top-level account and leaves the
                            // property untouched on the new Ctas object.
                            if (parametros[4] != "")
                            {
                                cuentas._SubCtaDe = validaCadena(parametros[4]);
                            }

                            if (parametros[5] == "")
                            {
                                respuesta._codigoError = -16;
                                respuesta._mensajeInterno = "El campo de Nivel no puede ser vacio";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            // Nivel is stored as raw text: it is not parsed as a number and not
                            // passed through validaCadena.
                            cuentas._Nivel = parametros[5];

                            // Natur must be exactly "A" or "D". This check reuses -15, the code
                            // also used for an empty Desc, so only the message tells the two
                            // failures apart.
                            if (parametros[6] != "A" && parametros[6] != "D")
                            {
                                respuesta._codigoError = -15;
                                respuesta._mensajeInterno = "El campo de Natur no puede ser diferente de A = Acreedora o D = Deudora";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            cuentas._Natur = parametros[6];
                            catalogo._Ctas.Add(cuentas);
                        }
                        else
                        {
                            respuesta._codigoError = -100;
                            respuesta._mensajeInterno = "Hancen falta datos para generar las cuetas de Catalago.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }
                }
                // A layout with accounts but no [CATALOGO] line is still accepted here. The
                // generators decide later whether the catalogo has enough data.
                _catalogos = catalogo;
                return respuesta;
            }
            catch (Exception ex)
            {
                respuesta._codigoError = -999;
                respuesta._mensajeInterno = "Error interno: " + ex.Message;
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Genera el Xml de catalogo de cuentas a partir de las propiedades cargadas
        /// </summary>
        public void GenerarXmlCatalogos(string pathGuardado)
        {
            // Overload for callers that take no return value: failures are reported only through
            // MensajeError. It builds the same document as the parameterless overload, behind the
            // same two gates, and writes it to pathGuardado as the balance overload does.
            if (_complementoCargado == true)
            {
                if (_catalogos._RFC != "" && _catalogos._Ctas.Count >= 1)
                {
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));

                        writer.Formatting = System.Xml.Formatting.Indented;
                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                        writer.WriteStartElement("catalogocuentas:Catalogo");

                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas/CatalogoCuentas_1_1.xsd");
                        writer.WriteAttributeString("xmlns:catalogocuentas", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/CatalogoCuentas");

                        if (_catalogos._Version != "")
                        {
                            writer.WriteAttributeString("Version", _catalogos._Version);
                        }
                        if (_catalogos._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _catalogos._RFC);
                        }
                        if (_catalogos._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _catalogos._Mes);
                        }
                        if (_catalogos._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _catalogos._Anio);
                        }
                        if (_catalogos._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _catalogos._Sello);
                        }
                        if (_catalogos._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _catalogos._noCertificado);
                        }
                        if (_catalogos._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _catalogos._Certificado);
                        }


                        for (int i = 0; i < _catalogos._Ctas.Count; i++)
                        {
                            writer.WriteStartElement("catalogocuentas:Ctas");

                            if (_catalogos._Ctas[i]._CodAgrup != "")
                            {
                                writer.WriteAttributeString("CodAgrup", _catalogos._Ctas[i]._CodAgrup);
                            }
                            if (_catalogos._Ctas[i]._NumCta != "")
                            {
                                writer.WriteAttributeString("NumCta", _catalogos._Ctas[i]._NumCta);
                            }
                            if (_catalogos._Ctas[i]._Desc != "")
                            {
                                writer.WriteAttributeString("Desc", _catalogos._Ctas[i]._Desc);
                            }
                            if (_catalogos._Ctas[i]._SubCtaDe != "")
                            {
                                writer.WriteAttributeString("SubCtaDe", _catalogos._Ctas[i]._SubCtaDe);
                            }
                            if (_catalogos._Ctas[i]._Nivel != "")
                            {
                                writer.WriteAttributeString("Nivel", _catalogos._Ctas[i]._Nivel);
                            }
                            if (_catalogos._Ctas[i]._Natur != "")
                            {
                                writer.WriteAttributeString("Natur", _catalogos._Ctas[i]._Natur);
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        writer.Flush();
                        ms.Seek(0, SeekOrigin.Begin);

                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);
                        // File.WriteAllText creates or overwrites the file, encodes it as UTF-8
                        // without a byte-order mark, and appends one Environment.NewLine after the
                        // compact XML.
                        File.WriteAllText(pathGuardado, xdoc.InnerXml + Environment.NewLine, new System.Text.UTF8Encoding(false));
                    }
                    catch (Exception ex)
                    {
                        // Errors from building or parsing the document or writing the file,
                        // including a bad path, land here. Nothing is returned, so the caller must
                        // read MensajeError to learn that the file was not produced.
                        MensajeError = "Error interno: " + ex.Message;
                    }
                }
                else
                {
                    MensajeError = "No se puede generar el XML de Catalogos ya que hacen falta datos para generarse";
                    return;
                }
            }
            else
            {
                MensajeError = "No se puede guardar el Xml por que no se ha cargado la contraseña.";
            }
        }

        //Balanzas
        /// <summary>
        /// Agrega las propiedades del elemento Balanza
        /// </summary>
        /// <param name="RFC">Clave del RFC del Contribuyente</param>
        /// <param name="mes">Mes del que corresponsde la presente balanza</param>
        /// <param name="Anio"> Año del que corrspullde la balanza </param>
        /// <param name="tipoenvio">Tipo de envio de la balanza, donde N = Normal, C = Complementaria</param>
        /// <param name="FechaModBal">Fecha de modificación de la presente balanza. Obligatoria si el tipo de envio es C.</param>
        public RespuestaInterna Agregar_Balanza(string RFC, Mes mes, int Anio, TipoEnvio tipoenvio, string FechaModBal)
        {
            // Rewrites the header fields of the current balanza in place. Accounts already added
            // stay attached, along with any stored seal, which then no longer matches the new
            // header.
            RespuestaInterna respuesta = new RespuestaInterna();
            // An RFC that does not match fails with -24. A null RFC throws from Regex.IsMatch
            // instead, as in Agregar_Catalogo.
            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -24;
                respuesta._mensajeInterno = "El RFC " + RFC + "no tiene un patrón valido.";
                respuesta._xml = "";
                return respuesta;
            }
            _balanzas._RFC = validaCadena(RFC);

            // Mes is written with two digits from the enum's numeric value, and Anio as plain
            // text. This method range-checks neither, while the layout loader requires Mes 1 to 12
            // and Anio 2014 to 2099.
            int valor = ((int)mes);
            _balanzas._Mes = valor.ToString("00");

            _balanzas._Anio = Anio.ToString();

            // TipoEnvio stores the name of the enum member, and the branches below compare that
            // name with "C" and "N". It is stored before the date check, so a -26 failure still
            // leaves the new TipoEnvio in place.
            _balanzas._TipoEnvio = tipoenvio.ToString();

            // For C the date must match ValidaFecha. For N the date is optional but is checked
            // when given, and both failures use -26. When N comes with an empty date, FechaModBal
            // is not touched, so a date stored by an earlier call remains. Example: C with
            // 2015-08-15 stores 2015-08-15, while N with "" keeps whatever was there.
            if (tipoenvio.ToString() == "C")
            {
                if (ValidaFecha(FechaModBal) == false)
                {
                    respuesta._codigoError = -26;
                    respuesta._mensajeInterno = "La fecha " + FechaModBal + " no es valida.";
                    respuesta._xml = "";
                    return respuesta;
                }
                _balanzas._FechaModBal = validaCadena(FechaModBal);
            }
            else if (((tipoenvio.ToString() == "N") && (FechaModBal != "")))
            {
                if (ValidaFecha(FechaModBal) == false)
                {
                    respuesta._codigoError = -26;
                    respuesta._mensajeInterno = "La fecha " + FechaModBal + " no es valida.";
                    respuesta._xml = "";
                    return respuesta;
                }
                _balanzas._FechaModBal = validaCadena(FechaModBal);
            }
            return respuesta;
        }
        /// <summary>
        /// Agrega una cuenta al elemento Balanza
        /// </summary>
        public RespuestaInterna Agregar_CtasBalanza(string NumCta, Double SaldoIni, Double Debe, Double Haber, Double SaldoFin)
        {
            // Appends one account to the trial balance. The Ctas object is added only at the end,
            // so a failed call appends nothing.
            RespuestaInterna respuesta = new RespuestaInterna();
            Balanza.Ctas cuentas = new Balanza.Ctas();

            // Needs a header first: Agregar_Balanza or the layout loader must have set the RFC,
            // otherwise the call fails with -122.
            if (_balanzas._RFC == "")
            {
                respuesta._codigoError = -122;
                respuesta._mensajeInterno = "No puedes agregar cuentas de balanza ya que no has agregado el campo de Balanza.";
                respuesta._xml = "";
                return respuesta;
            }

            if ((NumCta == "") || (NumCta == null))
            {
                respuesta._codigoError = -27;
                respuesta._mensajeInterno = "El campo de NumCta no puede ser vacio o nulo.";
                respuesta._xml = "";
                return respuesta;
            }
            cuentas._NumCta = validaCadena(NumCta);

            // Each amount becomes text with two decimals through AgregaCeros, so 1000 is stored as
            // 1000.00 and 0 as 0.00. No relation among the four amounts is checked, such as
            // SaldoIni plus Debe minus Haber equalling SaldoFin, and negative values pass.
            cuentas._SaldoIni = AgregaCeros(SaldoIni, 2);

            cuentas._Debe = AgregaCeros(Debe, 2);

            cuentas._Haber = AgregaCeros(Haber, 2);

            cuentas._SaldoFin = AgregaCeros(SaldoFin, 2);

            // The order of calls is the order of Ctas in the chain and the XML. A repeated NumCta
            // is added again, not merged with the earlier account.
            _balanzas._ctas.Add(cuentas);
            cuentas = null;
            GC.Collect();

            return respuesta;
        }

        /// <summary>
        /// Genera la cadena orginal con las propiedades cargadas en el elemento balanza para efecto de genera un sello digital
        /// </summary>
        private string GenerarCadenaOriginalBalanza()
        {
            // Same layout as the catalogo chain: an opening "|", each non-empty field as "|" plus
            // its value, and a closing "||". The header adds TipoEnvio and FechaModBal, and each
            // account contributes NumCta and its four amounts. Example: header ABC010203XY1, 07,
            // 2015, N with no date, and one account 1101 with 1000, 500, 200 and 1300, give
            // ||<Version>|ABC010203XY1|07|2015|N|1101|1000.00|500.00|200.00|1300.00||.
            string cadenaOriginal = "|";

            if (_balanzas._Version != "")
            {
                cadenaOriginal += "|" + _balanzas._Version;
            }
            if (_balanzas._RFC != "")
            {
                cadenaOriginal += "|" + _balanzas._RFC;
            }
            if (_balanzas._Mes != "")
            {
                cadenaOriginal += "|" + _balanzas._Mes;
            }
            if (_balanzas._Anio != "")
            {
                cadenaOriginal += "|" + _balanzas._Anio;
            }
            if (_balanzas._TipoEnvio != "")
            {
                cadenaOriginal += "|" + _balanzas._TipoEnvio;
            }
            if (_balanzas._FechaModBal != "")
            {
                cadenaOriginal += "|" + _balanzas._FechaModBal;
            }
            // AgregaCeros always returns text, so all four amounts of every account appear in the
            // chain even when they are zero. Each account therefore adds exactly five fields.
            for (int i = 0; i < _balanzas._ctas.Count; i++)
            {
                if (_balanzas._ctas[i]._NumCta != "")
                {
                    cadenaOriginal += "|" + _balanzas._ctas[i]._NumCta;
                }
                if (_balanzas._ctas[i]._SaldoIni != "")
                {
                    cadenaOriginal += "|" + _balanzas._ctas[i]._SaldoIni;
                }
                if (_balanzas._ctas[i]._Debe != "")
                {
                    cadenaOriginal += "|" + _balanzas._ctas[i]._Debe;
                }
                if (_balanzas._ctas[i]._Haber != "")
                {
                    cadenaOriginal += "|" + _balanzas._ctas[i]._Haber;
                }
                if (_balanzas._ctas[i]._SaldoFin != "")
                {
                    cadenaOriginal += "|" + _balanzas._ctas[i]._SaldoFin;
                }
            }

            cadenaOriginal += "||";
            return cadenaOriginal;
        }
        /// <summary>
        /// Sella el XML con las propiedades cargadas, tambien inombora el certificado y NoSerie del mismo.
        /// </summary>
        /// <param name="certibase64">Certificado en base64</param>
        /// <param name="llavebase64">Llave privada en base 64</param>
        /// <param name="password">La clave con la que fueron generada la llave privada</param>
        public RespuestaInterna SellarBalanza(string certibase64, string llavebase64, string password)
        {
            // Same sequence as the catalogo sealing, with codes -28 to -31: load the certificate,
            // load the key with its password, build the chain, attach the key and sign. Only full
            // success writes Sello, noCertificado and Certificado onto the balanza.
            RespuestaInterna respuesta = new RespuestaInterna();

            RVCertificados.Certificado certificado = new Certificado();
            certificado.CargarCertificadoDeB64(certibase64);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -28;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            LlavePrivada llavePrivada = new LlavePrivada();
            llavePrivada.CargarLlaveBase64(llavebase64, password);
            if (llavePrivada.MensajeDeError != "")
            {
                respuesta._codigoError = -29;
                respuesta._mensajeInterno = llavePrivada.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            // The chain reflects the balanza at this moment. Accounts or header changes made later
            // are not covered by the stored seal until sealing runs again.
            string cadena = GenerarCadenaOriginalBalanza();
            certificado.CargarLlavePrivada(llavePrivada);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -30;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            string sello = certificado.SellarCadenaSha1(cadena);
            if (certificado.MensajeDeError != "")
            {
                respuesta._codigoError = -31;
                respuesta._mensajeInterno = certificado.MensajeDeError;
                respuesta._xml = "";
                return respuesta;
            }

            _balanzas._Sello = sello;
            // noCertificado is taken from the certificate's NoSerie property as read by the
            // library. Certificado is the caller's base64 text, unchanged.
            _balanzas._noCertificado = certificado.Propiedades.NoSerie;
            _balanzas._Certificado = certibase64;
            return respuesta;
        }
        /// <summary>
        /// Genera el archivo XML a partir de las propiedades cargadas
        /// </summary>
        public RespuestaInterna GenerarXmlBalanza()
        {
            // Same two gates as the catalogo generator, both returning -200: CargarClave must have
            // succeeded, and the balanza needs an RFC plus at least one account.
            RespuestaInterna respuesta = new RespuestaInterna();

            if (_complementoCargado == true)
            {
                if (_balanzas._RFC != "" && _balanzas._ctas.Count >= 1)
                {
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));

                        writer.Formatting = System.Xml.Formatting.Indented;
                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                        // The root BCE:Balanza carries the namespace and schema-location
                        // attributes first, then the header attributes in chain order, and finally
                        // the three sealing outputs.
                        writer.WriteStartElement("BCE:Balanza");

                        writer.WriteAttributeString("xmlns:BCE", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion");
                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion/BalanzaComprobacion_1_1.xsd");

                        if (_balanzas._Version != "")
                        {
                            writer.WriteAttributeString("Version", _balanzas._Version);
                        }
                        if (_balanzas._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _balanzas._RFC);
                        }
                        if (_balanzas._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _balanzas._Mes);
                        }
                        if (_balanzas._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _balanzas._Anio);
                        }
                        // TipoEnvio and FechaModBal are the two header attributes this document
                        // has beyond those of the catalogo. Each is written only when non-empty.
                        if (_balanzas._TipoEnvio != "")
                        {
                            writer.WriteAttributeString("TipoEnvio", _balanzas._TipoEnvio);
                        }
                        if (_balanzas._FechaModBal != "")
                        {
                            writer.WriteAttributeString("FechaModBal", _balanzas._FechaModBal);
                        }
                        if (_balanzas._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _balanzas._Sello);
                        }
                        if (_balanzas._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _balanzas._noCertificado);
                        }
                        if (_balanzas._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _balanzas._Certificado);
                        }

                        // One BCE:Ctas element is written per account, with attributes in the same
                        // order as the chain, so the XML and the sealed text list the same values
                        // in the same sequence.
                        for (int i = 0; i < _balanzas._ctas.Count; i++)
                        {
                            writer.WriteStartElement("BCE:Ctas");

                            if (_balanzas._ctas[i]._NumCta != "")
                            {
                                writer.WriteAttributeString("NumCta", _balanzas._ctas[i]._NumCta);
                            }
                            if (_balanzas._ctas[i]._SaldoIni != "")
                            {
                                writer.WriteAttributeString("SaldoIni", _balanzas._ctas[i]._SaldoIni);
                            }
                            if (_balanzas._ctas[i]._Debe != "")
                            {
                                writer.WriteAttributeString("Debe", _balanzas._ctas[i]._Debe);
                            }
                            if (_balanzas._ctas[i]._Haber != "")
                            {
                                writer.WriteAttributeString("Haber", _balanzas._ctas[i]._Haber);
                            }
                            if (_balanzas._ctas[i]._SaldoFin != "")
                            {
                                writer.WriteAttributeString("SaldoFin", _balanzas._ctas[i]._SaldoFin);
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        writer.Flush();
                        ms.Seek(0, SeekOrigin.Begin);

                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);
                        // Compact text, as for the catalogo: the reload into XmlDocument drops the
                        // writer's indentation while keeping the declaration.
                        string infXML = xdoc.InnerXml;

                        respuesta._xml = infXML;
                        respuesta._mensajeInterno = "";
                        respuesta._codigoError = 0;
                        writer = null;
                        ms = null;
                        xdoc = null;
                        infXML = null;
                        GC.Collect();

                        return respuesta;
                    }
                    catch (Exception ex)
                    {
                        respuesta._codigoError = -999;
                        respuesta._mensajeInterno = "Error interno: " + ex.Message;
                        respuesta._xml = "";
                        return respuesta;
                    }
                }
                else
                {
                    respuesta._codigoError = -200;
                    respuesta._mensajeInterno = "No se puede generar el XML de Balanzas ya que hacen falta datos para generarse";
                    respuesta._xml = "";
                    return respuesta;
                }
            }
            else
            {
                respuesta._codigoError = -200;
                respuesta._mensajeInterno = "No se puede generar el XML de Balanzas ya que no se ha cargado la clave";
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Agrega las propiedades del elemento Balanza a partir de un layout especificado
        /// </summary>
        /// <param name="layout"> el layout que contiene los datos pra generar la Balanza</param>
        public RespuestaInterna Agregar_Balanzas_layout(string layout)
        {
            // Builds a new Balanza from layout text and swaps it in only after every line passes.
            // Any failure, including an exception, leaves the previous balanza, with its accounts
            // and seal, as it was.
            RespuestaInterna respuesta = new RespuestaInterna();
            try
            {
                // Lines are split on '\n' and fields on '|', as in the catalogo loader. The tags
                // are [BALANZA] and [Ctas], matched exactly and case-sensitively, and other lines
                // are skipped. Example: [BALANZA]|ABC010203XY1|7|2015|N| followed by
                // [Ctas]|1101|1000|500|200|1300.
                List<string> datos = layout.Split('\n').ToList();
                Balanza balanza = new Balanza();

                for (int i = 0; i < datos.Count; i++)
                {
                    List<string> parametros = datos[i].Split('|').ToList();

                    // The header line reads up to field 5 when the type is C or N, so a shorter
                    // line throws an index error that ends as -999. The catch in this method
                    // returns ex.Message without the "Error interno: " prefix that the other
                    // methods add.
                    if (parametros[0] == "[BALANZA]")
                    {
                        if (valida_rfc(parametros[1]) == false)
                        {
                            respuesta._codigoError = -10;
                            respuesta._mensajeInterno = "El RFC " + parametros[1] + " no es un RFC valido";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        balanza._RFC = validaCadena(parametros[1]);

                        // Mes must be 1 to 12 and is stored with two digits. Convert.ToInt16
                        // throws on text that is not a number, which ends as -999.
                        if ((Convert.ToInt16(parametros[2]) < 1) || (Convert.ToInt16(parametros[2]) > 12))
                        {
                            respuesta._codigoError = -11;
                            respuesta._mensajeInterno = "El de Mes no puede ser menor a 1 o mayor a 12";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        balanza._Mes = Convert.ToInt16(parametros[2]).ToString("00");

                        // Years here run from 2014, one lower than in the catalogo and polizas
                        // loaders, and the code for this range failure is -13.
                        if ((Convert.ToInt16(parametros[3]) < 2014) || (Convert.ToInt16(parametros[3]) > 2099))
                        {
                            respuesta._codigoError = -13;
                            respuesta._mensajeInterno = "El de Año no puede ser menor a 2014 o mayor a 2099";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        balanza._Anio = validaCadena(parametros[3]);

                        // For C, FechaModBal must be non-empty, but its shape is not checked. For
                        // N, the date is optional, as in Agregar_Balanza; a non-empty one must
                        // pass ValidaFecha or fails with -14.
                        // Any other TipoEnvio value is skipped without error and leaves TipoEnvio
                        // and FechaModBal unset.
                        if (parametros[4] == "C")
                        {
                            balanza._TipoEnvio = validaCadena(parametros[4]);

                            if (parametros[5] == "")
                            {
                                respuesta._codigoError = -14;
                                respuesta._mensajeInterno = "Cuando el campo de TipoEnvio contiene C el dato de FechaModBal es obligatorio";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            balanza._FechaModBal = validaCadena(parametros[5]);
                        }
                        else if (parametros[4] == "N")
                        {
                            balanza._TipoEnvio = validaCadena(parametros[4]);
                            if (parametros[5] != "" && ValidaFecha(parametros[5]) == false)
                            {
                                respuesta._codigoError = -14;
                                respuesta._mensajeInterno = "El campo de fecha no es valido en la sección de [BALANZA], campo FechaModBal";
                                respuesta._xml = "";
                                return respuesta;
                            }
                            // validaCadena of an empty field gives "", so for N without a date no
                            // FechaModBal attribute is written.
                            balanza._FechaModBal = validaCadena(parametros[5]);
                        }
                    }

                    if (parametros[0] == "[Ctas]")
                    {
                        Balanza.Ctas cuentas = new Balanza.Ctas();

                        if (parametros[1] == "")
                        {
                            respuesta._codigoError = -15;
                            respuesta._mensajeInterno = "El campo de NumCta es un dato obligatorio";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        cuentas._NumCta = validaCadena(parametros[1]);

                        if (parametros[2] == "")
                        {
                            respuesta._codigoError = -16;
                            respuesta._mensajeInterno = "El campo de SaldoIni es un dato obligatorio";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        cuentas._SaldoIni = AgregaCeros(Convert.ToDouble(parametros[2]), 2);

                        if (parametros[3] == "")
                        {
                            respuesta._codigoError = -17;
                            respuesta._mensajeInterno = "El campo de Debe es un dato obligatorio.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        cuentas._Debe = AgregaCeros(Convert.ToDouble(parametros[3]), 2);

                        if (parametros[4] == "")
                        {
                            respuesta._codigoError = -18;
                            respuesta._mensajeInterno = "El campo de Haber es un dato obligatorio.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        cuentas._Haber = AgregaCeros(Convert.ToDouble(parametros[4]), 2);

                        if (parametros[5] == "")
                        {
                            respuesta._codigoError = -19;
                            respuesta._mensajeInterno = "El campo de SaldoFin es un dato obligatorio.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                        cuentas._SaldoFin = AgregaCeros(Convert.ToDouble(parametros[5]), 2);
                        // Accounts are collected in file order and may appear before the header
                        // line; nothing here ties an account to a particular header.
                        balanza._ctas.Add(cuentas);
                    }
                }
                // The balanza is replaced only after the loop. A layout with no [BALANZA] line is
                // accepted here; LeerArchivoLayoutBalanza is what requires the tag to be present.
                _balanzas = balanza;
                return respuesta;
            }
            catch (Exception ex)
            {
                respuesta._codigoError = -999;
                respuesta._mensajeInterno = ex.Message;
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Genera el archivo XML a partir de las propiedades cargadas
        /// </summary>
        public void GenerarXmlBalanza(string pathGuardado)
        {
            // Builds the same document as the returning overload and reports failures only through
            // MensajeError. The file is created or overwritten, written as UTF-8 without a
            // byte-order mark, and ends with the single line break added by WriteLine.
            if (_complementoCargado == true)
            {
                if (_balanzas._RFC != "" && _balanzas._ctas.Count >= 1)
                {
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));

                        writer.Formatting = System.Xml.Formatting.Indented;
                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                        writer.WriteStartElement("BCE:Balanza");

                        writer.WriteAttributeString("xmlns:BCE", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion");
                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/BalanzaComprobacion/BalanzaComprobacion_1_1.xsd");
                        if (_balanzas._Version != "")
                        {
                            writer.WriteAttributeString("Version", _balanzas._Version);
                        }
                        if (_balanzas._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _balanzas._RFC);
                        }
                        if (_balanzas._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _balanzas._Mes);
                        }
                        if (_balanzas._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _balanzas._Anio);
                        }
                        if (_balanzas._TipoEnvio != "")
                        {
                            writer.WriteAttributeString("TipoEnvio", _balanzas._TipoEnvio);
                        }
                        if (_balanzas._FechaModBal != "")
                        {
                            writer.WriteAttributeString("FechaModBal", _balanzas._FechaModBal);
                        }
                        if (_balanzas._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _balanzas._Sello);
                        }
                        if (_balanzas._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _balanzas._noCertificado);
                        }
                        if (_balanzas._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _balanzas._Certificado);
                        }

                        for (int i = 0; i < _balanzas._ctas.Count; i++)
                        {
                            writer.WriteStartElement("BCE:Ctas");

                            if (_balanzas._ctas[i]._NumCta != "")
                            {
                                writer.WriteAttributeString("NumCta", _balanzas._ctas[i]._NumCta);
                            }
                            if (_balanzas._ctas[i]._SaldoIni != "")
                            {
                                writer.WriteAttributeString("SaldoIni", _balanzas._ctas[i]._SaldoIni);
                            }
                            if (_balanzas._ctas[i]._Debe != "")
                            {
                                writer.WriteAttributeString("Debe", _balanzas._ctas[i]._Debe);
                            }
                            if (_balanzas._ctas[i]._Haber != "")
                            {
                                writer.WriteAttributeString("Haber", _balanzas._ctas[i]._Haber);
                            }
                            if (_balanzas._ctas[i]._SaldoFin != "")
                            {
                                writer.WriteAttributeString("SaldoFin", _balanzas._ctas[i]._SaldoFin);
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();

                        writer.Flush();
                        ms.Seek(0, SeekOrigin.Begin);

                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);
                        string infXML = xdoc.InnerXml;
                        // The using block closes the file even when writing throws, and the
                        // exception then reaches the catch below.
                        using (StreamWriter sw = new StreamWriter(pathGuardado, false, new System.Text.UTF8Encoding(false)))
                        {
                            sw.WriteLine(infXML);
                            sw.Flush();
                            sw.Close();
                        }

                        writer = null;
                        ms = null;
                        xdoc = null;
                        infXML = null;
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        // Errors are only recorded. The method returns normally either way, so
                        // MensajeError is the only sign of failure.
                        MensajeError = "Error interno: " + ex.Message;
                    }
                }
                else
                {
                    MensajeError = "No se puede generar el Xml de balanza ya que hacen falta datos.";
                    return;
                }
            }
            else
            {
                MensajeError = "No se ha cargado la clave para generar el Xml de balanzas";
            }
        }
        /// <summary>
        /// Lee el archivo de un layout el Layout de Balanzas y mandar a llamar la funcion que Auto carga el complemento de Balanzas
        /// </summary>
        public RespuestaInterna LeerArchivoLayoutBalanza(string ArchivoLayout)
        {
            // Reads a file, checks that it looks like a balanza layout and hands the text to
            // Agregar_Balanzas_layout, returning that method's response unchanged.
            RespuestaInterna respuesta = new RespuestaInterna();
            if (File.Exists(ArchivoLayout) == false)
            {
                respuesta._codigoError = -300;
                respuesta._mensajeInterno = "El archivo layout no existe.";
                respuesta._xml = "";
                return respuesta;
            }

            // StreamReader with no encoding argument reads UTF-8 by default and honours a
            // byte-order mark if one is present, so a file saved in another encoding can arrive
            // with altered characters.
            StreamReader reader = new StreamReader(ArchivoLayout);
            string layout = reader.ReadToEnd();

            // The -301 test only looks for the [BALANZA] tag anywhere in the text. Every other
            // check happens in Agregar_Balanzas_layout.
            if (layout.Contains("[BALANZA]") == false)
            {
                respuesta._codigoError = -301;
                respuesta._mensajeInterno = "El Archivo no es un layout para Balanzas.";
                respuesta._xml = "";
                return respuesta;
            }

            // A non-zero code is returned at once; on zero the reader is closed before returning.
            respuesta = Agregar_Balanzas_layout(layout);

            if (respuesta._codigoError != 0)
            {
                return respuesta;
            }

            reader.Close();
            reader.Dispose();
            return respuesta;
        }

        //Polizas
        /// <summary>
        /// Agrega los atributos del elemento Polizas
        /// </summary>
        /// <param name="RFC">RFC del contribuyente</param>
        /// <param name="mes">Mes del que corresponde la balanza que se envía</param>
        /// <param name="Anio">Año al que corresponde la balanza que se envía.</param>
        /// <param name="tipoSolicitud">Tipo de solicitud del envio. AF=Acto de fiscalización ,FC=Fiscalización Compulsa ,DE =Devolución ,CO =Compensación.</param>
        /// <param name="NumOrden">Número de la orden, solo si el TipoSolicitud = AF o FC. En otro caso puede omitirse.</param>
        /// <param name="NumTramite">Se debe ingresar el número de trámite únicamente, sí el valor de ”TipoSolicitud” es DE o CO. Se debe incorpora el número de 10 caracteres del trámite</param>
        public RespuestaInterna Agregar_Polizas(string RFC, Mes mes, int Anio, TipoSolicitud tipoSolicitud, string NumOrden, string NumTramite)
        {
            // Rewrites the header of the current polizas object in place. Polizas, transactions
            // and cursors already present stay as they are.
            RespuestaInterna respuesta = new RespuestaInterna();
            // A failed RFC check returns -32 with an empty message, so the code is the only hint.
            // A null RFC throws from Regex.IsMatch.
            if (!valida_rfc(RFC))
            {
                respuesta._codigoError = -32;
                respuesta._mensajeInterno = "";
                respuesta._xml = "";
                return respuesta;
            }
            _polizas._RFC = validaCadena(RFC);

            int valor = ((int)mes);
            _polizas._Mes = valor.ToString("00");

            _polizas._Anio = Anio.ToString();

            // TipoSolicitud stores the name of the enum member, and the checks below compare that
            // name with AF, FC, DE and CO.
            _polizas._TipoSolicitud = tipoSolicitud.ToString();

            // NumOrden is kept only when it is non-empty and the type is AF or FC, and it must
            // then match ValidaNumOrden, otherwise -33. For other types a given NumOrden is
            // ignored without error. When it is skipped, a NumOrden stored by an earlier call is
            // not cleared. Example: ABC6512345/12 passes.
            if (NumOrden != "")
            {
                if ((tipoSolicitud.ToString() == "AF") || (tipoSolicitud.ToString() == "FC"))
                {
                    if (ValidaNumOrden(NumOrden) == false)
                    {
                        respuesta._codigoError = -33;
                        respuesta._mensajeInterno = "El campo de NumOrden " + NumOrden + " no tiene un patron valido. El patrón es [A-Z]{3}[0-6][0-9][0-9]{5}(/)[0-9]{2}";
                        respuesta._xml = "";
                        return respuesta;
                    }
                    _polizas._NumOrden = validaCadena(NumOrden);
                }
            }

            // NumTramite likewise applies only to DE and CO and must then be exactly 10
            // characters, otherwise -34. The length is measured before validaCadena, so
            // surrounding spaces count toward the 10 and are trimmed only afterwards.
            if (NumTramite != "")
            {
                if ((tipoSolicitud.ToString() == "DE") || (tipoSolicitud.ToString() == "CO"))
                {
                    if (NumTramite.Length != 10)
                    {
                        respuesta._codigoError = -34;
                        respuesta._mensajeInterno = "El campo de NumTramite no puede ser diferente a 10 caracteres.";
                        respuesta._xml = "";
                        return respuesta;
                    }
                    _polizas._NumTramite = validaCadena(NumTramite);
                }
            }

            return respuesta;
        }
        /// <summary>
        /// Agrega los atributos del elemento Poliza
        /// </summary>
        /// <param name="NumUnIdenPol">Número único que identifica lógicamente la póliza en la contabilidad</param>
        /// <param name="Fecha">Fecha de la póliza</param>
        /// <param name="Concepto">Descripción del concepto de la póliza</param>
        public RespuestaInterna Agregar_Poliza(string NumUnIdenPol, string Fecha, string Concepto)
        {
            // Appends a poliza and makes it current: _intpoliza moves to it and _intTransaccion
            // goes back to 0, so the next Agregar_Transaccion fills this poliza.
            RespuestaInterna respuesta = new RespuestaInterna();
            Poliza poliza = new Poliza();

            // Requires the header RFC, set by Agregar_Polizas in either form, otherwise -121.
            if (_polizas._RFC == "")
            {
                respuesta._codigoError = -121;
                respuesta._mensajeInterno = "No se puede agregar una Poliza ya que no se a agregado el Nodo de Polizas";
                respuesta._xml = "";
                return respuesta;
            }

            // NumUnIdenPol must be 1 to 50 characters, measured before validaCadena. A failure
            // returns -35 with an empty message, and a null value throws NullReferenceException
            // from Length.
            if ((NumUnIdenPol.Length > 50) || (NumUnIdenPol.Length < 1))
            {
                respuesta._codigoError = -35;
                respuesta._mensajeInterno = "";
                respuesta._xml = "";
                return respuesta;
            }
            poliza._NumUnIdenPol = validaCadena(NumUnIdenPol);

            // Fecha must contain a date that ValidaFecha accepts, in yyyy-mm-dd or yyyy/mm/dd
            // form. A null Fecha throws from Regex.IsMatch.
            if ((ValidaFecha(Fecha) == false))
            {
                respuesta._codigoError = -36;
                respuesta._mensajeInterno = "El campo de fecha no es valida ";
                respuesta._xml = "";
                return respuesta;
            }

            poliza._Fecha = validaCadena(Fecha);

            if ((Concepto == "") || (Concepto == null))
            {
                respuesta._codigoError = -37;
                respuesta._mensajeInterno = "El campo de Concepto no puede ser vacio o nulo";
                respuesta._xml = "";
                return respuesta;
            }

            poliza._Concepto = validaCadena(Concepto);

            // Only a fully valid poliza moves the cursors. A failed call leaves them pointing at
            // the previous poliza and transaction, so later child adders keep filling those.
            _polizas._poliza.Add(poliza);
            poliza = null;
            _intpoliza++;
            _intTransaccion = 0;
            GC.Collect();

            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del elemento transaccion
        /// </summary>
        /// <param name="NumCta">Número de la cuenta de la transacción, deberá coincidir con el número de la cuenta que se mandó en la Balanza</param>
        /// <param name="DesCta">Nombre o descripción de la cuenta de la transacción, deberá coincidir con el número de la cuenta que se mandó en la Balanza </param>
        /// <param name="Concepto">Descripción del concepto de la transacción</param>
        /// <param name="Debe">Cantidad que se carga a la cuenta</param>
        /// <param name="Haber">Cantidad que se abona a la cuenta</param>
        public RespuestaInterna Agregar_Transaccion(string NumCta, string DesCta, string Concepto, double Debe, double Haber)
        {
            // Appends a transaction to the current poliza, the one at _intpoliza - 1, and makes it
            // current for the comprobante and payment adders.
            RespuestaInterna respuesta = new RespuestaInterna();
            Transaccion transaccion = new Transaccion();

            // The -99 check tests the list, not the cursor. The two agree as long as polizas come
            // from Agregar_Poliza or the layout loader, both of which keep _intpoliza equal to the
            // number of polizas.
            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar CompNal ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if ((NumCta == "") || (NumCta == null))
            {
                respuesta._codigoError = -38;
                respuesta._mensajeInterno = "El campo de NumCta no puede ser nulo o vacio.";
                respuesta._xml = "";
                return respuesta;
            }
            transaccion._NumCta = validaCadena(NumCta);

            if ((DesCta == "") || (DesCta == null))
            {
                respuesta._codigoError = -39;
                respuesta._mensajeInterno = "El campo de DesCta no puede ser nulo o vacio.";
                respuesta._xml = "";
                return respuesta;
            }
            transaccion._DesCta = validaCadena(DesCta);

            if ((Concepto == "") || (Concepto == null))
            {
                respuesta._codigoError = -40;
                respuesta._mensajeInterno = "El campo de Concepto no puede ser nulo o vacio.";
                respuesta._xml = "";
                return respuesta;
            }
            transaccion._Concepto = validaCadena(Concepto);

            // Debe and Haber are stored with two decimals, so 100 and 0 become 100.00 and 0.00.
            // Both are always written, and nothing checks that one of them is zero.
            transaccion._Debe = AgregaCeros(Debe, 2);

            transaccion._Haber = AgregaCeros(Haber, 2);

            // The transaction goes to the current poliza. Advancing _intTransaccion afterwards
            // keeps it equal to that poliza's transaction count, which is the index the child
            // adders use.
            _polizas._poliza[_intpoliza - 1]._transaccion.Add(transaccion);
            _intTransaccion++;
            transaccion = null;
            GC.Collect();

            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del elemento CompNal
        /// </summary>
        /// <param name="UUID_CFDI">Folio del CFDI, si el forma de pago es diferente de Transferencia</param>
        /// <param name="RFC">RFC según el CFDI</param>
        /// <param name="MontoTotal">Monto total de la factura</param>
        /// <param name="Moneda">Tipo de moneda de la factura</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbran expresar con tres decimales.</param>
        public RespuestaInterna Agregar_CompNal(string UUID_CFDI, string RFC, double MontoTotal, string Moneda, string TipCamb)
        {
            // Attaches a CompNal to the current transaction at [_intpoliza - 1][_intTransaccion -
            // 1]. The two guards first make sure that a poliza exists and that a transaction
            // exists in it.
            RespuestaInterna respuesta = new RespuestaInterna();
            CompNal compNal = new CompNal();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar CompNal ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            // -100 is returned when the current poliza has no transaction yet. That is also the
            // state right after Agregar_Poliza, when _intTransaccion is 0 and could not index a
            // transaction.
            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar CompNal ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            // UUID_CFDI is required (-24) and must contain an 8-4-4-4-12 group of hexadecimal
            // digits in either case (-25), for example a1b2c3d4-e5f6-47a8-9b0c-d1e2f3a4b5c6. These
            // code numbers are reused by other methods for other checks, so a code identifies a
            // failure only together with the method that returned it.
            if ((UUID_CFDI == "") || (UUID_CFDI == null))
            {
                respuesta._xml = "";
                respuesta._mensajeInterno = "El campo de UUID_CFDI no puede ir vacío.";
                respuesta._codigoError = -24;
                return respuesta;
            }

            if (ValidaUUID(UUID_CFDI) == false)
            {
                respuesta._xml = "";
                respuesta._mensajeInterno = "El parametro " + UUID_CFDI + " no es un UUID válido";
                respuesta._codigoError = -25;
                return respuesta;
            }
            else
            {
                compNal._UUID_CFDI = validaCadena(UUID_CFDI);
            }

            if (valida_rfc(RFC) == false)
            {
                respuesta._xml = "";
                respuesta._mensajeInterno = "El RFC: " + RFC + " no es válido.";
                respuesta._codigoError = -26;
                return respuesta;
            }
            compNal._RFC = validaCadena(RFC);

            // MontoTotal always gets two decimals. Moneda and TipCamb are optional text; TipCamb
            // is cleaned but neither parsed nor reformatted, so it is written exactly as passed
            // apart from spacing.
            compNal._MontoTotal = AgregaCeros(MontoTotal, 2);

            if (Moneda != "")
            {
                compNal._Moneda = validaCadena(Moneda);
            }
            if (TipCamb != "")
            {
                compNal._TipCamb = validaCadena(TipCamb);
            }

            // In the chain builder, only the UUID of a CompNal enters the sealed chain. RFC,
            // MontoTotal, Moneda and TipCamb appear only in the XML.
            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._compNal.Add(compNal);
            compNal = null;
            GC.Collect();
            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del elemento CompNalOtr
        /// </summary>
        /// <param name="CFD_CBB_Serie">Serie del CFD, RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        /// <param name="CFD_CBB_NumFol">Número de folio del CFD RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        /// <param name="RFC">RFC según el CFD, RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        /// <param name="MontoTotal">Monto total del la factura, RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        /// <param name="Moneda">Tipo de moneda de la factura, RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbran expresar con tres decimales. RTF impreso CBB para comprobantes nacional y no deducible de impuestos federales</param>
        public RespuestaInterna Agregar_CompNalOtr(string CFD_CBB_Serie, string CFD_CBB_NumFol, string RFC, double MontoTotal, string Moneda, string TipCamb)
        {
            // Same placement and guards as Agregar_CompNal, for comprobantes identified by an
            // optional series and a required folio.
            RespuestaInterna respuesta = new RespuestaInterna();
            CompNalOtr compNalOtr = new CompNalOtr();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar CompNalOtr ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar CompNalOtr ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            // An empty series leaves CFD_CBB_Serie untouched. The folio is required (-41), and the
            // RFC must match valida_rfc (-42).
            if (CFD_CBB_Serie != "")
            {
                compNalOtr._CFD_CBB_Serie = validaCadena(CFD_CBB_Serie);
            }

            if ((CFD_CBB_NumFol == "") || (CFD_CBB_NumFol == null))
            {
                respuesta._codigoError = -41;
                respuesta._mensajeInterno = "El campo de CFD_CBB_NumFol es un dato Obligatorio.";
                respuesta._xml = "";
                return respuesta;
            }
            compNalOtr._CFD_CBB_NumFol = validaCadena(CFD_CBB_NumFol);

            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -42;
                respuesta._mensajeInterno = "El RFC " + RFC + " no es válido";
                respuesta._xml = "";
                return respuesta;
            }
            compNalOtr._RFC = validaCadena(RFC);

            compNalOtr._MontoTotal = AgregaCeros(MontoTotal, 2);

            if (Moneda != "")
            {
                compNalOtr._Moneda = validaCadena(Moneda);
            }
            if (TipCamb != "")
            {
                compNalOtr._TipCamb = validaCadena(TipCamb);
            }

            // In the chain, the series and then the folio of each CompNalOtr are included; the
            // remaining fields appear only in the XML.
            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._compNalOtr.Add(compNalOtr);
            compNalOtr = null;
            GC.Collect();
            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del elemento comprobante Externo.
        /// </summary>
        /// <param name="NumFactExt">Número de factura externa</param>
        /// <param name="TaxID">ID fiscal de la factura</param>
        /// <param name="MontoTotal">Monto total de la factura</param>
        /// <param name="Moneda">Tipo de moneda de la factura</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbran expresar con tres decimales.</param>
        public RespuestaInterna Agregar_CompExt(string NumFactExt, string TaxID, double MontoTotal, string Moneda, string TipCamb)
        {
            // Same placement and guards as Agregar_CompNal, for invoices identified by NumFactExt
            // and an optional TaxID.
            RespuestaInterna respuesta = new RespuestaInterna();
            CompExt compExt = new CompExt();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar CompExt ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar CompExt ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            // NumFactExt must be 1 to 36 characters, measured before cleaning; a null value passes
            // the empty test and then throws on Length. TaxID is optional and is not checked.
            if ((NumFactExt == "") || (NumFactExt.Length > 36))
            {
                respuesta._codigoError = -43;
                respuesta._mensajeInterno = "El campo de NumFactExt no puede ser vacío o mayor a 36";
                respuesta._xml = "";
                return respuesta;
            }
            compExt._NumFactExt = validaCadena(NumFactExt);

            if (TaxID != "")
            {
                compExt._TaxID = validaCadena(TaxID);
            }
            compExt._MontoTotal = AgregaCeros(MontoTotal, 2);

            if (Moneda != "")
            {
                compExt._Moneda = validaCadena(Moneda);
            }
            if (TipCamb != "")
            {
                compExt._TipCamb = validaCadena(TipCamb);
            }

            // Only NumFactExt of a CompExt enters the sealed chain; TaxID, MontoTotal, Moneda and
            // TipCamb appear only in the XML.
            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._compExt.Add(compExt);
            compExt = null;
            GC.Collect();
            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del elemento Cheque
        /// </summary>
        /// <param name="Num">Pólizas que ampara el cheque. Indicar el número de la Póliza (ME1.4). Si la póliza es del periodo posterior, el número de póliza debe de concatenarse con punto “.” la fecha de la póliza. Ejemplo P2/25.07.2014 </param>
        /// <param name="BanEmisNal">Si la póliza del cheque es nacional, ingresar la clave del banco emisor del catálogo del SAT de bancos nacionales.</param>
        /// <param name="BanEmisExt">Si la póliza del cheque es extranjera, ingresar el nombre del banco emisor</param>
        /// <param name="CtaOri">Número de cuenta origen, registrada en el catálogo de cuentas.</param>
        /// <param name="Fecha">Fecha en que se giró el cheque, en formato AAAA-MM-DD (ME1.5). Si el cheque no tiene fecha expresarse en la misma forma de la fecha de la póliza</param>
        /// <param name="Benef">Nombre o razón social del beneficiario</param>
        /// <param name="RFC">RFC del bebeficiario según CFDI</param>
        /// <param name="Monto">Monto total del comprobante doméstico y no deducible de impuestos.</param>
        /// <param name="Moneda">Tipo de moneda del comprobante doméstico y no deducible de impuestos</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbran expresar con tres decimales del comprobante doméstico y no deducible de impuestos</param>
        public RespuestaInterna Agregar_Cheque(string Num, Bancos BanEmisNal, Bancos BanEmisExt, string CtaOri, string Fecha, string Benef, string RFC, double Monto, string Moneda, string TipCamb)
        {
            // Attaches a Cheque to the current transaction after the same poliza and transaction
            // guards as the other child adders.
            RespuestaInterna respuesta = new RespuestaInterna();
            Cheque cheque = new Cheque();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar Cheque ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar Cheque ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            if (Num == "")
            {
                respuesta._codigoError = -44;
                respuesta._mensajeInterno = "El campo Num es un dato obligatorio.";
                respuesta._xml = "";
                return respuesta;
            }
            cheque._Num = validaCadena(Num);

            // Bank codes come from the numeric value of the Bancos enum written with three digits,
            // so a member valued 2 becomes "002". For BanEmisExt, the member valued 1 yields an
            // empty string, which keeps the attribute out of the chain and the XML. BanEmisNal has
            // no such case and is always written.
            int valorBancoNacional = ((int)BanEmisNal);
            cheque._BanEmisNal = valorBancoNacional.ToString("000");

            int valorBancoExt = ((int)BanEmisExt);
            if (valorBancoExt == 1)
            {
                cheque._BanEmisExt = "";
            }
            else
            {
                cheque._BanEmisExt = valorBancoExt.ToString("000");
            }
            // CtaOri must be 1 to 50 characters. A null CtaOri throws on Length, because the
            // length test comes first.
            if ((CtaOri.Length > 50) || (CtaOri == ""))
            {
                respuesta._codigoError = -45;
                respuesta._mensajeInterno = "El campo de CtaOri no puede ser vacío o mayor a 50 caracteres.";
                respuesta._xml = "";
                return respuesta;
            }
            cheque._CtaOri = validaCadena(CtaOri);

            // Fecha must contain a date that ValidaFecha accepts (-46), Benef is required (-47),
            // and RFC must match valida_rfc (-48).
            if (ValidaFecha(Fecha) == false)
            {
                respuesta._codigoError = -46;
                respuesta._mensajeInterno = "El campo de fecha " + Fecha + " no es correcta.";
                respuesta._xml = "";
                return respuesta;
            }
            cheque._Fecha = validaCadena(Fecha);

            if (Benef == "")
            {
                respuesta._codigoError = -47;
                respuesta._mensajeInterno = "El campo de Benef es un dato obligatorio no puede ser vacio.";
                respuesta._xml = "";
                return respuesta;
            }
            cheque._Benef = validaCadena(Benef);

            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -48;
                respuesta._mensajeInterno = "El RFC " + RFC + " no es valido.";
                respuesta._xml = "";
                return respuesta;
            }
            cheque._RFC = validaCadena(RFC);

            // Monto gets two decimals. Every Cheque field, Moneda and TipCamb included, goes into
            // the sealed chain in this same order.
            cheque._Monto = AgregaCeros(Monto, 2);

            if (Moneda != "")
            {
                cheque._Moneda = validaCadena(Moneda);
            }

            if (TipCamb != "")
            {
                cheque._TipCamb = validaCadena(TipCamb);
            }

            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._cheque.Add(cheque);
            cheque = null;
            GC.Collect();
            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del nodo Transferencia
        /// </summary>
        /// <param name="CtaOri">En caso de transferencias nacionales ingresar la cuenta origen, que corresponda a la registrada en el catálogo de cuentas</param>
        /// <param name="BancoOriNal">En caso de transferencias nacionales ingresar la clave del banco origen (catálogo bancos) </param>
        /// <param name="BancoOriExt">En caso de transferencias extranjeras ingresar el nombre del banco origen </param>
        /// <param name="CtaDest">Cuenta del beneficiario</param>
        /// <param name="BancoDestNal">En caso de transferencias nacionales ingresar la clave del banco destino (catálogo bancos)</param>
        /// <param name="BancoDestExt">En caso de transferencias extranjeras ingresar el nombre del banco destino</param>
        /// <param name="Fecha">Fecha de aplicación de la transferencia (AAAA-MM-DD), en caso de que la póliza sea de periodo diferente se expresara concatenando con punto “.” El número de póliza a la que se aplica y la fecha de la póliza Ej. P2/25.07.2014</param>
        /// <param name="Benef">Nombre o razón social del beneficiario según documento probatorio</param>
        /// <param name="RFC">RFC del beneficiario según documento probatorio</param>
        /// <param name="Monto">Monto total del comprobante doméstico y no deducible de impuestos</param>
        /// <param name="Moneda">Tipo de moneda del comprobante doméstico y no deducible de impuestos</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbran expresar con tres decimales del comprobante doméstico y no deducible de impuestos</param>
        public RespuestaInterna Agregar_Transferencia(string CtaOri, Bancos BancoOriNal, Bancos BancoOriExt, string CtaDest, Bancos BancoDestNal, Bancos BancoDestExt, string Fecha, string Benef, string RFC, double Monto, string Moneda, string TipCamb)
        {
            // Attaches a Transferencia to the current transaction after the poliza and transaction
            // guards.
            RespuestaInterna respuesta = new RespuestaInterna();
            Transferencia transferencia = new Transferencia();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar trasferencia ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar trasferencia ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            // CtaOri is optional here, unlike in Agregar_Cheque, and when it is empty it is left
            // untouched.
            if (CtaOri != "")
            {
                transferencia._CtaOri = validaCadena(CtaOri);
            }

            // BancoOriNal is always written as three digits from the enum value. The two Ext banks
            // turn the member valued 1 into an empty string and are then omitted, while for
            // BancoDestNal the member valued 1 is rejected with -50.
            int valorBancoOriNal = ((int)BancoOriNal);
            transferencia._BancoOriNal = valorBancoOriNal.ToString("000");

            int valorBancoOriExt = ((int)BancoOriExt);
            if (valorBancoOriExt == 1)
            {
                transferencia._BancoOriExt = "";
            }
            else
            {
                transferencia._BancoOriExt = valorBancoOriExt.ToString("000");
            }

            // CtaDest is required (-49). A null CtaDest passes this test and then throws inside
            // validaCadena.
            if (CtaDest == "")
            {
                respuesta._codigoError = -49;
                respuesta._mensajeInterno = "El Campo de CtaDest es un campo obligatorio no puede ser vacío.";
                respuesta._xml = "";
                return respuesta;
            }
            transferencia._CtaDest = validaCadena(CtaDest);

            int valorBancoDest = ((int)BancoDestNal);
            if (valorBancoDest == 1)
            {
                respuesta._codigoError = -50;
                respuesta._mensajeInterno = "El campo de BancoDestNal es un capo obligatorio, no puede ser vacío.";
                respuesta._xml = "";
                return respuesta;
            }
            transferencia._BancoDestNal = valorBancoDest.ToString("000");

            int valorBancoDestExt = ((int)BancoDestExt);
            if (valorBancoDestExt == 1)
            {
                transferencia._BancoDestExt = "";
            }
            else
            {
                transferencia._BancoDestExt = valorBancoDestExt.ToString("000");
            }

            if (ValidaFecha(Fecha) == false)
            {
                respuesta._codigoError = -51;
                respuesta._mensajeInterno = "La campo de fecha " + Fecha + " es invalida.";
                respuesta._xml = "";
                return respuesta;
            }
            transferencia._Fecha = validaCadena(Fecha);

            if (Benef == "")
            {
                respuesta._codigoError = -52;
                respuesta._mensajeInterno = "El campo de Benef es un dato obligatorio.";
                respuesta._xml = "";
                return respuesta;
            }
            transferencia._Benef = validaCadena(Benef);

            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -53;
                respuesta._mensajeInterno = "El RFC " + RFC + " no es válido";
                respuesta._xml = "";
                return respuesta;
            }
            transferencia._RFC = validaCadena(RFC);

            // As with Cheque, every Transferencia field enters the chain, in the order the fields
            // are stored here.
            transferencia._Monto = AgregaCeros(Monto, 2);

            if (Moneda != "")
            {
                transferencia._Moneda = validaCadena(Moneda);
            }
            if (TipCamb != "")
            {
                transferencia._TipCamb = validaCadena(TipCamb);
            }

            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._transferencia.Add(transferencia);
            transferencia = null;
            GC.Collect();
            return respuesta;
        }
        /// <summary>
        /// Agrega las propiedades del nodo OtrMetodoPago
        /// Para "OtrMetodoPago", se deberán expresar las transacciones en las que se pagaron servicios, con contraprestaciones en especie y/o donativos, relacionados con RFC.
        /// Del “1” al “6” y en donde se requirió expedir comprobante fiscal simplificado, por lo que se generaron varios comprobantes nacionales deducibles, no incluidos en este complemento.
        /// En el campo “MetPagoPol” ingresaran alguna de las opciones del “1” al “6” de acuerdo con lo siguiente:
        /// “3o”	Cheque no negociable (se adiciona la “o” minúscula al cheque)
        /// “4o”	Transferencia electrónica de fondos(se adiciona la “o” minúscula a la transferencia electrónica)
        /// </summary>
        /// <param name="MetPagoPol">Son los mostrados en el párrafo anterior</param>
        /// <param name="Fecha">Fecha de la transacción; en caso de que la póliza sea de periodo diferente se expresará concatenando el número del mes con barra “/” y el número de póliza a la que se aplica Ej. “2/25.7.2017”</param>
        /// <param name="Benef">Nombre o razón social del beneficiario según documento probatorio (factura)</param>
        /// <param name="RFC">RFC del beneficiario según documento probatorio (factura)</param>
        /// <param name="Monto">Monto total del comprobante doméstico y no deducible de impuestos</param>
        /// <param name="Moneda">Tipo de moneda del comprobante doméstico y no deducible de impuestos</param>
        /// <param name="TipCamb">Tipo de cambio de la moneda, en caso de haber una moneda diferente a la nacional, que se acostumbra expresar con tres decimales del comprobante doméstico y no deducible de impuestos</param>
        public RespuestaInterna Agregar_OtrMetodoPago(metodos_de_pago MetPagoPol, string Fecha, string Benef, string RFC, double Monto, string Moneda, string TipCamb)
        {
            // Attaches an OtrMetodoPago to the current transaction after the poliza and
            // transaction guards.
            RespuestaInterna respuesta = new RespuestaInterna();

            OtrMetodoPago metodopago = new OtrMetodoPago();

            if (_polizas._poliza.Count == 0)
            {
                respuesta._codigoError = -99;
                respuesta._mensajeInterno = "No se puede agregar otroMetoPago ya que no hay una Poliza cargada";
                respuesta._xml = "";
                return respuesta;
            }

            if (_polizas._poliza[_intpoliza - 1]._transaccion.Count == 0)
            {
                respuesta._codigoError = -100;
                respuesta._mensajeInterno = "No se puede agregar otroMetoPago ya que no hay una transaccion cargada.";
                respuesta._xml = "";
                return respuesta;
            }

            // MetPagoPol is the enum's numeric value written with two digits, so a member valued 3
            // becomes "03". The layout loader instead accepts any two-character text for this
            // field.
            int valorMetodoPago = ((int)MetPagoPol);
            metodopago._MetPagoPol = valorMetodoPago.ToString("00");

            // Fecha is checked first (-55), then Benef, empty or null (-56), then RFC (-57). Monto
            // gets two decimals, and Moneda and TipCamb are optional.
            if (ValidaFecha(Fecha) == false)
            {
                respuesta._codigoError = -55;
                respuesta._mensajeInterno = "La fecha " + Fecha + " es incorrecta debe tener el formato yyyy-mm-dd";
                respuesta._xml = "";
                return respuesta;
            }
            metodopago._Fecha = validaCadena(Fecha);

            if ((Benef == "") || (Benef == null))
            {
                respuesta._codigoError = -56;
                respuesta._mensajeInterno = "El campo de Benef no puede ser vacío o nulo.";
                respuesta._xml = "";
                return respuesta;
            }
            metodopago._Benef = validaCadena(Benef);

            if (valida_rfc(RFC) == false)
            {
                respuesta._codigoError = -57;
                respuesta._mensajeInterno = "El RFC " + RFC + " no es valido";
                respuesta._xml = "";
                return respuesta;
            }
            metodopago._RFC = validaCadena(RFC);

            metodopago._Monto = AgregaCeros(Monto, 2);

            if (Moneda != "")
            {
                metodopago._Moneda = validaCadena(Moneda);
            }
            if (TipCamb != "")
            {
                metodopago._TipCamb = validaCadena(TipCamb);
            }

            _polizas._poliza[_intpoliza - 1]._transaccion[_intTransaccion - 1]._otrMetodoPago.Add(metodopago);
            metodopago = null;
            GC.Collect();

            return respuesta;
        }
        /// <summary>
        /// Generar la cadena original con las propiedades cargadas en el elemento Polizas
        /// </summary>
        private string GenerarCadenaOriginalPolizas()
        {
            // Walks the document depth-first, in the same order the XML is written: the header,
            // then each poliza with its fields and transactions, then each transaction's
            // comprobantes and payments grouped by kind. Every field enters as "|" plus its value
            // when non-empty. Example: header ABC010203XY1, 07, 2015, AF, ABC6512345/12 and a
            // poliza P1, 2015-07-31, Pago with one transaction 1101, Cobro, 100.00, 0.00 give
            // ||<Version>|ABC010203XY1|07|2015|AF|ABC6512345/12|P1|2015-07-31|Pago|1101|Cobro|100.00|0.00||.
            string cadenaOriginal = "|";
            try
            {
                if (_polizas._Version != "")
                {
                    cadenaOriginal += "|" + _polizas._Version;
                }
                if (_polizas._RFC != "")
                {
                    cadenaOriginal += "|" + _polizas._RFC;
                }
                if (_polizas._Mes != "")
                {
                    cadenaOriginal += "|" + _polizas._Mes;
                }
                if (_polizas._Anio != "")
                {
                    cadenaOriginal += "|" + _polizas._Anio;
                }
                // Each of NumOrden and NumTramite is appended when stored. Agregar_Polizas stores
                // each only for its own request types, but since it never clears them, a header
                // rewritten with another type can carry both.
                if (_polizas._TipoSolicitud != "")
                {
                    cadenaOriginal += "|" + _polizas._TipoSolicitud;
                }
                if (_polizas._NumOrden != "")
                {
                    cadenaOriginal += "|" + _polizas._NumOrden;
                }
                if (_polizas._NumTramite != "")
                {
                    cadenaOriginal += "|" + _polizas._NumTramite;
                }
                if (_polizas._poliza.Count >= 1)
                {
                    for (int i = 0; i < _polizas._poliza.Count; i++)
                    {
                        if (_polizas._poliza[i]._NumUnIdenPol != "")
                        {
                            cadenaOriginal += "|" + _polizas._poliza[i]._NumUnIdenPol;
                        }
                        if (_polizas._poliza[i]._Fecha != "")
                        {
                            cadenaOriginal += "|" + _polizas._poliza[i]._Fecha;
                        }
                        if (_polizas._poliza[i]._Concepto != "")
                        {
                            cadenaOriginal += "|" + _polizas._poliza[i]._Concepto;
                        }
                        if (_polizas._poliza[i]._transaccion.Count >= 1)
                        {
                            for (int t = 0; t < _polizas._poliza[i]._transaccion.Count; t++)
                            {
                                // DesCta is not part of the chain, although it is written to the
                                // XML; a transaction is represented here by NumCta, Concepto, Debe
                                // and Haber.
                                if (_polizas._poliza[i]._transaccion[t]._NumCta != "")
                                {
                                    cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._NumCta;
                                }
                                if (_polizas._poliza[i]._transaccion[t]._Concepto != "")
                                {
                                    cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._Concepto;
                                }
                                if (_polizas._poliza[i]._transaccion[t]._Debe != "")
                                {
                                    cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._Debe;
                                }
                                if (_polizas._poliza[i]._transaccion[t]._Haber != "")
                                {
                                    cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._Haber;
                                }

                                // The child kinds follow in a fixed order: CompNal, CompNalOtr,
                                // CompExt, Cheque, Transferencia, OtrMetodoPago. Calls that
                                // interleave kinds, for example a Cheque and then a CompNal, still
                                // come out with the CompNal first, the same way the XML groups
                                // them.
                                if (_polizas._poliza[i]._transaccion[t]._compNal.Count >= 1)
                                {
                                    for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNal.Count; n++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI;
                                        }
                                    }
                                }

                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr.Count >= 1)
                                {
                                    for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNalOtr.Count; n++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol;
                                        }
                                    }
                                }

                                if (_polizas._poliza[i]._transaccion[t]._compExt.Count >= 1)
                                {
                                    for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compExt.Count; n++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt;
                                        }
                                    }
                                }

                                if (_polizas._poliza[i]._transaccion[t]._cheque.Count >= 1)
                                {
                                    for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._cheque.Count; n++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Num != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._Num;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Benef != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._Benef;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._RFC != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._RFC;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Monto != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._Monto;
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb;
                                        }
                                    }
                                }

                                if (_polizas._poliza[i]._transaccion[t]._transferencia.Count >= 1)
                                {
                                    for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._transferencia.Count; n++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb;
                                        }
                                    }
                                }

                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count >= 1)
                                {
                                    for (int m = 0; m < _polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count; m++)
                                    {
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._MetPagoPol != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._MetPagoPol;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Fecha != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Fecha;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Benef != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Benef;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._RFC != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._RFC;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Monto != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Monto;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Moneda != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._Moneda;
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._TipCamb != "")
                                        {
                                            cadenaOriginal += "|" + _polizas._poliza[i]._transaccion[t]._otrMetodoPago[m]._TipCamb;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                cadenaOriginal += "||";
                return cadenaOriginal;
            }
            catch (Exception ex)
            {
                // Any exception yields "" instead of a chain. A real chain always starts with
                // "||", so the empty string can only mean failure, which SellarXmlPolizas reports
                // as -62 with this message.
                _mensajeInterno = "Error interno: " + ex.Message;

                return "";
            }
        }
        /// <summary>
        /// Sellar le XML con las propiedades cargadas, también incorporar el certificado y el NoSerie:
        /// </summary>
        /// <param name="certbase64">Certificado en base 64</param>
        /// <param name="llavebase64">Llave privada en base 64</param>
        /// <param name="password">La contraseña con la que fueron generadas la llave</param>
        public RespuestaInterna SellarXmlPolizas(string certbase64, string llavebase64, string password)
        {
            // Same sequence as the other sealing methods, with codes -60 to -64, plus one extra
            // step: an empty chain means the chain builder failed and yields -62. The try covers
            // every step after loading the certificate and turns an exception there into -999.
            RespuestaInterna respuesta = new RespuestaInterna();
            RVCertificados.Certificado certificado = new Certificado();
            certificado.CargarCertificadoDeB64(certbase64);
            try
            {
                if (certificado.MensajeDeError != "")
                {
                    respuesta._codigoError = -60;
                    respuesta._mensajeInterno = certificado.MensajeDeError;
                    respuesta._xml = "";
                    return respuesta;
                }

                LlavePrivada llavePrivada = new LlavePrivada();
                llavePrivada.CargarLlaveBase64(llavebase64, password);
                if (llavePrivada.MensajeDeError != "")
                {
                    respuesta._codigoError = -61;
                    respuesta._mensajeInterno = llavePrivada.MensajeDeError;
                    respuesta._xml = "";
                    return respuesta;
                }

                string cadena = GenerarCadenaOriginalPolizas();
                if (cadena == "")
                {
                    respuesta._codigoError = -62;
                    respuesta._mensajeInterno = _mensajeInterno;
                    respuesta._xml = "";
                    return respuesta;
                }
                certificado.CargarLlavePrivada(llavePrivada);
                if (certificado.MensajeDeError != "")
                {
                    respuesta._codigoError = -63;
                    respuesta._mensajeInterno = certificado.MensajeDeError;
                    respuesta._xml = "";
                    return respuesta;
                }

                string sello = certificado.SellarCadenaSha1(cadena);
                if (certificado.MensajeDeError != "")
                {
                    respuesta._codigoError = -64;
                    respuesta._mensajeInterno = certificado.MensajeDeError;
                    respuesta._xml = "";
                    return respuesta;
                }

                // As elsewhere, the seal covers the polizas as they stand at this moment; later
                // additions need a new sealing call.
                _polizas._Sello = sello;
                _polizas._noCertificado = certificado.Propiedades.NoSerie;
                _polizas._Certificado = certbase64;
                return respuesta;
            }
            catch (Exception ex)
            {
                respuesta._codigoError = -999;
                respuesta._mensajeInterno = "Error interno: " + ex.Message;
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Genera el archivo XML a partir de las propiedades cargadas
        /// </summary>
        public RespuestaInterna GenearXmlPolizas()
        {
            // Same two gates as the other generators, both -200. The polizas need a header RFC and
            // at least one poliza, but a poliza without transactions is still written.
            RespuestaInterna respuesta = new RespuestaInterna();
            if (_complementoCargado == true)
            {
                if (_polizas._RFC != "" && _polizas._poliza.Count >= 1)
                {
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));
                        writer.Formatting = System.Xml.Formatting.Indented;

                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                        // The root element is PLZ:Polizas. Here the schema location is written
                        // before the namespace declarations, which changes only the attribute
                        // order in the output.
                        writer.WriteStartElement("PLZ:Polizas");

                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo/PolizasPeriodo_1_1.xsd");
                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xmlns:PLZ", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo");

                        if (_polizas._Version != "")
                        {
                            writer.WriteAttributeString("Version", _polizas._Version);
                        }
                        if (_polizas._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _polizas._RFC);
                        }
                        if (_polizas._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _polizas._Mes);
                        }
                        if (_polizas._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _polizas._Anio);
                        }
                        if (_polizas._TipoSolicitud != "")
                        {
                            writer.WriteAttributeString("TipoSolicitud", _polizas._TipoSolicitud);
                        }
                        if (_polizas._NumOrden != "")
                        {
                            writer.WriteAttributeString("NumOrden", _polizas._NumOrden);
                        }
                        if (_polizas._NumTramite != "")
                        {
                            writer.WriteAttributeString("NumTramite", _polizas._NumTramite);
                        }
                        if (_polizas._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _polizas._Sello);
                        }
                        if (_polizas._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _polizas._noCertificado);
                        }
                        if (_polizas._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _polizas._Certificado);
                        }

                        //foreach elemento poliza
                        if (_polizas._poliza.Count >= 1)
                        {
                            // The nesting mirrors the data: each Poliza element holds its
                            // Transaccion elements, and each of those holds its child elements,
                            // grouped by kind in the chain's order.
                            for (int i = 0; i < _polizas._poliza.Count; i++)
                            {
                                writer.WriteStartElement("PLZ:Poliza");

                                if (_polizas._poliza[i]._NumUnIdenPol != "")
                                {
                                    writer.WriteAttributeString("NumUnIdenPol", _polizas._poliza[i]._NumUnIdenPol);
                                }
                                if (_polizas._poliza[i]._Fecha != "")
                                {
                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._Fecha);
                                }
                                if (_polizas._poliza[i]._Concepto != "")
                                {
                                    writer.WriteAttributeString("Concepto", _polizas._poliza[i]._Concepto);
                                }

                                //foreach nodo transaccion
                                if (_polizas._poliza[i]._transaccion.Count >= 1)
                                {
                                    for (int t = 0; t < _polizas._poliza[i]._transaccion.Count; t++)
                                    {
                                        writer.WriteStartElement("PLZ:Transaccion");

                                        // Unlike the chain, the XML includes DesCta for each
                                        // transaction.
                                        if (_polizas._poliza[i]._transaccion[t]._NumCta != "")
                                        {
                                            writer.WriteAttributeString("NumCta", _polizas._poliza[i]._transaccion[t]._NumCta);
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._DesCta != "")
                                        {
                                            writer.WriteAttributeString("DesCta", _polizas._poliza[i]._transaccion[t]._DesCta);
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._Concepto != "")
                                        {
                                            writer.WriteAttributeString("Concepto", _polizas._poliza[i]._transaccion[t]._Concepto);
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._Debe != "")
                                        {
                                            // Debe, Haber and the other amounts are already
                                            // formatted strings from AgregaCeros. ToString on a
                                            // string returns the same text, so the attribute
                                            // carries the stored two-decimal value.
                                            writer.WriteAttributeString("Debe", _polizas._poliza[i]._transaccion[t]._Debe.ToString());
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._Haber != "")
                                        {
                                            writer.WriteAttributeString("Haber", _polizas._poliza[i]._transaccion[t]._Haber.ToString());
                                        }

                                        // Child kinds are written in the same fixed order as in
                                        // the chain, so the sealed chain and the XML list them
                                        // alike.
                                        if (_polizas._poliza[i]._transaccion[t]._compNal.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNal.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompNal");

                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI != "")
                                                {
                                                    writer.WriteAttributeString("UUID_CFDI", _polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._compNal[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compNal[n]._MontoTotal.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compNal[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compNal[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._compNalOtr.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNalOtr.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompNalOtr");

                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie != "")
                                                {
                                                    writer.WriteAttributeString("CFD_CBB_Serie", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol != "")
                                                {
                                                    writer.WriteAttributeString("CFD_CBB_NumFol", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._MontoTotal.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._compExt.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compExt.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompExt");

                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt != "")
                                                {
                                                    writer.WriteAttributeString("NumFactExt", _polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._TaxID != "")
                                                {
                                                    writer.WriteAttributeString("TaxID", _polizas._poliza[i]._transaccion[t]._compExt[n]._TaxID);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compExt[n]._MontoTotal.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compExt[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compExt[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._cheque.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._cheque.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:Cheque");

                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Num != "")
                                                {
                                                    writer.WriteAttributeString("Num", _polizas._poliza[i]._transaccion[t]._cheque[n]._Num);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal != "")
                                                {
                                                    writer.WriteAttributeString("BanEmisNal", _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt != "")
                                                {
                                                    writer.WriteAttributeString("BanEmisExt", _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri != "")
                                                {
                                                    writer.WriteAttributeString("CtaOri", _polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._cheque[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._cheque[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._cheque[n]._Monto.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._transferencia.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._transferencia.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:Transferencia");

                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri != "")
                                                {
                                                    writer.WriteAttributeString("CtaOri", _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal != "")
                                                {
                                                    writer.WriteAttributeString("BancoOriNal", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt != "")
                                                {
                                                    writer.WriteAttributeString("BancoOriExt", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest != "")
                                                {
                                                    writer.WriteAttributeString("CtaDest", _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal != "")
                                                {
                                                    writer.WriteAttributeString("BancoDestNal", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt != "")
                                                {
                                                    writer.WriteAttributeString("BancoDestExt", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:OtrMetodoPago");

                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._MetPagoPol != "")
                                                {
                                                    writer.WriteAttributeString("MetPagoPol", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._MetPagoPol);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Monto.ToString());
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._TipCamb.ToString());
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }
                                        writer.WriteEndElement();
                                    }
                                }
                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                        // The root is closed, then the output is flushed and rewound as in the
                        // other generators, so XmlDocument.Load reads the whole document from the
                        // start.
                        writer.Flush();

                        ms.Seek(0, SeekOrigin.Begin);

                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);
                        // Returned as compact text, without the writer's indentation, with the
                        // declaration kept.
                        string infXML = xdoc.InnerXml;
                        respuesta._xml = infXML;
                        respuesta._codigoError = 0;
                        respuesta._mensajeInterno = "";
                        writer = null;
                        xdoc = null;
                        infXML = null;
                        ms = null;
                        GC.Collect();
                        return respuesta;
                    }
                    catch (Exception ex)
                    {
                        respuesta._codigoError = -999;
                        respuesta._mensajeInterno = "Error interno: " + ex.Message;
                        respuesta._xml = "";
                        return respuesta;
                    }
                }
                else
                {
                    respuesta._codigoError = -200;
                    respuesta._mensajeInterno = "No se puede generar el XML de Polizas ya que hacen falta datos para generarse";
                    respuesta._xml = "";
                    return respuesta;
                }
            }
            else
            {
                respuesta._codigoError = -200;
                respuesta._mensajeInterno = "No se puede generar el XML de Polizas ya que no se ha cargado la clave";
                respuesta._xml = "";
                return respuesta;
            }
        }
        /// <summary>
        /// Genera el archivo XML a partir de las propiedades cargadas
        /// </summary>
        public void GenearXmlPolizas(string pathGuardado)
        {
            // File-writing twin of the method above: the same gates and the same document, with
            // errors reported through MensajeError. Here the amount fields are passed without
            // ToString, which writes the same text.
            if (_complementoCargado == true)
            {
                if (_polizas._RFC != "" && _polizas._poliza.Count >= 1)
                {
                    try
                    {
                        MemoryStream ms = new MemoryStream();
                        XmlTextWriter writer = new XmlTextWriter(ms, new System.Text.UTF8Encoding(false));
                        writer.Formatting = System.Xml.Formatting.Indented;

                        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                        writer.WriteStartElement("PLZ:Polizas");

                        writer.WriteAttributeString("xsi:schemaLocation", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo http://www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo/PolizasPeriodo_1_1.xsd");
                        writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        writer.WriteAttributeString("xmlns:PLZ", "www.sat.gob.mx/esquemas/ContabilidadE/1_1/PolizasPeriodo");

                        if (_polizas._Version != "")
                        {
                            writer.WriteAttributeString("Version", _polizas._Version);
                        }
                        if (_polizas._RFC != "")
                        {
                            writer.WriteAttributeString("RFC", _polizas._RFC);
                        }
                        if (_polizas._Mes != "")
                        {
                            writer.WriteAttributeString("Mes", _polizas._Mes);
                        }
                        if (_polizas._Anio != "")
                        {
                            writer.WriteAttributeString("Anio", _polizas._Anio);
                        }
                        if (_polizas._TipoSolicitud != "")
                        {
                            writer.WriteAttributeString("TipoSolicitud", _polizas._TipoSolicitud);
                        }
                        if (_polizas._NumOrden != "")
                        {
                            writer.WriteAttributeString("NumOrden", _polizas._NumOrden);
                        }
                        if (_polizas._NumTramite != "")
                        {
                            writer.WriteAttributeString("NumTramite", _polizas._NumTramite);
                        }
                        if (_polizas._Sello != "")
                        {
                            writer.WriteAttributeString("Sello", _polizas._Sello);
                        }
                        if (_polizas._noCertificado != "")
                        {
                            writer.WriteAttributeString("noCertificado", _polizas._noCertificado);
                        }
                        if (_polizas._Certificado != "")
                        {
                            writer.WriteAttributeString("Certificado", _polizas._Certificado);
                        }

                        //foreach elemento poliza
                        if (_polizas._poliza.Count >= 1)
                        {
                            for (int i = 0; i < _polizas._poliza.Count; i++)
                            {
                                writer.WriteStartElement("PLZ:Poliza");

                                if (_polizas._poliza[i]._NumUnIdenPol != "")
                                {
                                    writer.WriteAttributeString("NumUnIdenPol", _polizas._poliza[i]._NumUnIdenPol);
                                }
                                if (_polizas._poliza[i]._Fecha != "")
                                {
                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._Fecha);
                                }
                                if (_polizas._poliza[i]._Concepto != "")
                                {
                                    writer.WriteAttributeString("Concepto", _polizas._poliza[i]._Concepto);
                                }

                                //foreach nodo transaccion
                                if (_polizas._poliza[i]._transaccion.Count >= 1)
                                {
                                    for (int t = 0; t < _polizas._poliza[i]._transaccion.Count; t++)
                                    {
                                        writer.WriteStartElement("PLZ:Transaccion");

                                        if (_polizas._poliza[i]._transaccion[t]._NumCta != "")
                                        {
                                            writer.WriteAttributeString("NumCta", _polizas._poliza[i]._transaccion[t]._NumCta);
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._DesCta != "")
                                        {
                                            writer.WriteAttributeString("DesCta", _polizas._poliza[i]._transaccion[t]._DesCta);
                                        }
                                        if (_polizas._poliza[i]._transaccion[t]._Concepto != "")
                                        {
                                            writer.WriteAttributeString("Concepto", _polizas._poliza[i]._transaccion[t]._Concepto);
                                        }

                                        // Amounts are the preformatted strings from AgregaCeros
                                        // and are written as stored.
                                        if (_polizas._poliza[i]._transaccion[t]._Debe != "")
                                        {
                                            writer.WriteAttributeString("Debe", _polizas._poliza[i]._transaccion[t]._Debe);
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._Haber != "")
                                        {
                                            writer.WriteAttributeString("Haber", _polizas._poliza[i]._transaccion[t]._Haber);
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._compNal.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNal.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompNal");

                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI != "")
                                                {
                                                    writer.WriteAttributeString("UUID_CFDI", _polizas._poliza[i]._transaccion[t]._compNal[n]._UUID_CFDI);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._compNal[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compNal[n]._MontoTotal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compNal[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNal[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compNal[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._compNalOtr.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compNalOtr.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompNalOtr");

                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie != "")
                                                {
                                                    writer.WriteAttributeString("CFD_CBB_Serie", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_Serie);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol != "")
                                                {
                                                    writer.WriteAttributeString("CFD_CBB_NumFol", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._CFD_CBB_NumFol);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._MontoTotal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compNalOtr[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compNalOtr[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._compExt.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._compExt.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:CompExt");

                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt != "")
                                                {
                                                    writer.WriteAttributeString("NumFactExt", _polizas._poliza[i]._transaccion[t]._compExt[n]._NumFactExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._TaxID != "")
                                                {
                                                    writer.WriteAttributeString("TaxID", _polizas._poliza[i]._transaccion[t]._compExt[n]._TaxID);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._MontoTotal != "")
                                                {
                                                    writer.WriteAttributeString("MontoTotal", _polizas._poliza[i]._transaccion[t]._compExt[n]._MontoTotal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._compExt[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._compExt[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._compExt[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._cheque.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._cheque.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:Cheque");

                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Num != "")
                                                {
                                                    writer.WriteAttributeString("Num", _polizas._poliza[i]._transaccion[t]._cheque[n]._Num);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal != "")
                                                {
                                                    writer.WriteAttributeString("BanEmisNal", _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt != "")
                                                {
                                                    writer.WriteAttributeString("BanEmisExt", _polizas._poliza[i]._transaccion[t]._cheque[n]._BanEmisExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri != "")
                                                {
                                                    writer.WriteAttributeString("CtaOri", _polizas._poliza[i]._transaccion[t]._cheque[n]._CtaOri);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._cheque[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._cheque[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._cheque[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._cheque[n]._Monto);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._cheque[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._cheque[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._transferencia.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._transferencia.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:Transferencia");

                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri != "")
                                                {
                                                    writer.WriteAttributeString("CtaOri", _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaOri);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal != "")
                                                {
                                                    writer.WriteAttributeString("BancoOriNal", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt != "")
                                                {
                                                    writer.WriteAttributeString("BancoOriExt", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoOriExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest != "")
                                                {
                                                    writer.WriteAttributeString("CtaDest", _polizas._poliza[i]._transaccion[t]._transferencia[n]._CtaDest);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal != "")
                                                {
                                                    writer.WriteAttributeString("BancoDestNal", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestNal);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt != "")
                                                {
                                                    writer.WriteAttributeString("BancoDestExt", _polizas._poliza[i]._transaccion[t]._transferencia[n]._BancoDestExt);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._transferencia[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Monto);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._transferencia[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._transferencia[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }

                                        if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count >= 1)
                                        {
                                            for (int n = 0; n < _polizas._poliza[i]._transaccion[t]._otrMetodoPago.Count; n++)
                                            {
                                                writer.WriteStartElement("PLZ:OtrMetodoPago");

                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._MetPagoPol != "")
                                                {
                                                    writer.WriteAttributeString("MetPagoPol", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._MetPagoPol);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Fecha != "")
                                                {
                                                    writer.WriteAttributeString("Fecha", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Fecha);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Benef != "")
                                                {
                                                    writer.WriteAttributeString("Benef", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Benef);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._RFC != "")
                                                {
                                                    writer.WriteAttributeString("RFC", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._RFC);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Monto != "")
                                                {
                                                    writer.WriteAttributeString("Monto", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Monto);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Moneda != "")
                                                {
                                                    writer.WriteAttributeString("Moneda", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._Moneda);
                                                }
                                                if (_polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._TipCamb != "")
                                                {
                                                    writer.WriteAttributeString("TipCamb", _polizas._poliza[i]._transaccion[t]._otrMetodoPago[n]._TipCamb);
                                                }
                                                writer.WriteEndElement();
                                            }
                                        }
                                        writer.WriteEndElement();
                                    }
                                }
                                writer.WriteEndElement();
                            }
                        }
                        writer.WriteEndElement();
                        writer.Flush();

                        ms.Seek(0, SeekOrigin.Begin);

                        // Reloading into XmlDocument again checks that the text is well-formed and
                        // compacts it before it is written to the file.
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.Load(ms);

                        string infXML = xdoc.InnerXml;
                        // Overwrites pathGuardado as UTF-8 without a byte-order mark, adding one
                        // line break at the end.
                        using (StreamWriter sw = new StreamWriter(pathGuardado, false, new System.Text.UTF8Encoding(false)))
                        {
                            sw.WriteLine(infXML);
                            sw.Flush();
                            sw.Close();
                        }

                        xdoc = null;
                        writer = null;
                        ms = null;
                        GC.Collect();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Errors are only recorded in MensajeError; the method returns normally.
                        MensajeError = "Error interno: " + ex.Message;
                    }
                }
                else
                {
                    MensajeError = "No se puede generar el XML de ya que hace falta datos de polizas.";
                    return;
                }
            }
            else
            {
                MensajeError = "No se ha cargado la contraseña para generar el Xml.";
            }
        }
        /// <summary>
        /// Agregar las propieddaes del elemento Polizas a partir de un layout
        /// </summary>
        /// <param name="layout">El layout cargado en memoria</param>
        public RespuestaInterna Agregar_Polizas(string layout)
        {
            // Parses a whole journal layout into a fresh Polizas object. The tags are [POLIZAS]
            // for the header, [POLIZA], [TRANSACCION], and six child tags: [COMPNAL],
            // [COMPNALOTR], [COMPEXT], [CHEQUE], [TRANSFERENCIA] and [OTRMETODOPAGO]. Other lines
            // are skipped. Lines are split on '\n' and fields on '|', as in the other loaders, and
            // any exception ends as -999 without touching the current polizas.
            RespuestaInterna respuesta = new RespuestaInterna();
            try
            {
                List<string> datos = layout.Split('\n').ToList();
                Polizas polizas = new Polizas();

                //Distribucion de los array 
                int posPoliza = 0;
                // posPoliza counts the [POLIZA] lines read so far, and posTransaccion counts the
                // [TRANSACCION] lines since the last [POLIZA]. The current transaction is
                // _poliza[posPoliza - 1]._transaccion[posTransaccion - 1]. They become _intpoliza and
                // _intTransaccion once the whole text has passed.
                int posTransaccion = 0;

                // Lines are processed top to bottom in one pass, so a child line always refers to
                // the poliza and transaction read before it. Moving a line in the file changes
                // which node it attaches to.
                for (int i = 0; i < datos.Count; i++)
                {
                    List<string> parametros = datos[i].Split('|').ToList();

                    // The header line needs at least five fields, plus a sixth for AF and FC or a
                    // seventh for DE and CO. A shorter line throws an index error that ends as
                    // -999. Example: [POLIZAS]|ABC010203XY1|7|2015|AF|ABC6512345/12|.
                    if (parametros[0] == "[POLIZAS]")
                    {
                        if (valida_rfc(parametros[1]) == false)
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El  RFC " + parametros[1] + " no es un RFC valido";
                            respuesta._codigoError = -10;
                            return respuesta;
                        }
                        // The header values are stored exactly as read, with no validaCadena; Mes
                        // is stored with two digits, as in Agregar_Polizas, so "3" becomes "03".
                        polizas._RFC = parametros[1];

                        if ((Convert.ToInt16(parametros[2]) < 1) || (Convert.ToInt16(parametros[2]) > 12))
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El Campo de Mes no puede ser menor a 1 o mayor a 12";
                            respuesta._codigoError = -11;
                            return respuesta;
                        }
                        polizas._Mes = Convert.ToInt16(parametros[2]).ToString("00");

                        if ((Convert.ToInt16(parametros[3]) < 2015) || (Convert.ToInt16(parametros[3]) > 2099))
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El campo de Año no puede ser menor a 2015 o mayor a 2099";
                            respuesta._codigoError = -12;
                            return respuesta;
                        }
                        polizas._Anio = parametros[3];

                        // TipoSolicitud must be one of the four codes. Unlike Agregar_Polizas,
                        // which ignores a NumOrden it cannot use, this loader requires a valid
                        // NumOrden for AF and FC, so an empty one fails with -14.
                        if (parametros[4] != "AF" && parametros[4] != "FC" && parametros[4] != "DE" && parametros[4] != "CO")
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "El campo de TipoSolicitud debe ser solicitud de la póliza ( AF - Acto de Fiscalización; FC - Fiscalización Compulsa; DE - Devolución; CO - Compensación )";
                            respuesta._codigoError = -13;
                            return respuesta;
                        }
                        polizas._TipoSolicitud = parametros[4];

                        if ((parametros[4] == "AF") || (parametros[4] == "FC"))
                        {
                            if (ValidaNumOrden(parametros[5]) == false)
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de NumOrden no tiene un patrón valido, el patrón es [A-Z]{3}[0-6][0-9][0-9]{5}(/)[0-9]{2}.";
                                respuesta._codigoError = -14;
                                return respuesta;
                            }
                            polizas._NumOrden = parametros[5];
                        }

                        // NumTramite (field 6) is read only for DE and CO, as in Agregar_Polizas,
                        // and must be exactly 10 characters.
                        if ((parametros[4] == "DE") || (parametros[4] == "CO"))
                        {
                            if (parametros[6].Length != 10)
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de NumTramite no puede ser diferente de una longitud de 10 caracteres.";
                                respuesta._codigoError = -14;
                                return respuesta;
                            }
                            polizas._NumTramite = parametros[6];
                        }
                    }

                    // A poliza line needs at least four fields: NumUnIdenPol of 1 to 50
                    // characters, a date that ValidaFecha accepts, and a non-empty Concepto. The
                    // Concepto error message includes the zero-based line index i. Example:
                    // [POLIZA]|P1|2015-07-31|Pago.
                    if (parametros[0] == "[POLIZA]")
                    {
                        Poliza poliza = new Poliza();

                        if (parametros.Count >= 4)
                        {
                            if ((parametros[1] == "") || (parametros[1].Length < 1) || (parametros[1].Length > 50))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de NumUnIdenPol no puede ser vacio o mayor a 50";
                                respuesta._codigoError = -15;
                                return respuesta;
                            }
                            poliza._NumUnIdenPol = validaCadena(parametros[1]);

                            if ((parametros[2] == "") || (ValidaFecha(parametros[2]) == false))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de fecha no puede ser valida o la fecha no es correcta";
                                respuesta._codigoError = -16;
                                return respuesta;
                            }
                            poliza._Fecha = validaCadena(parametros[2]);

                            if ((parametros[3] == ""))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de Conceptos no puede ser vacío, en el campo de Poliza. Posición: " + i.ToString();
                                respuesta._codigoError = -17;
                                return respuesta;
                            }
                            poliza._Concepto = validaCadena(parametros[3]);

                            polizas._poliza.Add(poliza);
                            posPoliza++;
                            posTransaccion = 0;
                        }
                        else
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "Hacen falta datos en el nodo poliza";
                            respuesta._codigoError = -18;
                            return respuesta;
                        }
                    }

                    // A transaction line needs six fields: NumCta and DesCta of 1 to 100
                    // characters, Concepto of 1 to 200, and Debe and Haber as numbers, parsed
                    // under the current culture and stored with two decimals. Example:
                    // [TRANSACCION]|1101|Caja|Cobro|100|0 gives Debe 100.00 and Haber 0.00.
                    if (parametros[0] == "[TRANSACCION]")
                    {
                        Transaccion transaccion = new Transaccion();
                        if (parametros.Count >= 6)
                        {
                            if ((parametros[1] == "") || (parametros[1].Length < 1) || (parametros[1].Length > 100))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de NumCta no puede ser vacio, o no puede ser menor a 1 o mayor a 100.";
                                respuesta._codigoError = -19;
                                return respuesta;
                            }
                            transaccion._NumCta = validaCadena(parametros[1]);

                            if ((parametros[2].Length < 1) || (parametros[2].Length > 100))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de DesCta la longitud de la cadena no puede ser menor a 1 o mayor a 100.";
                                respuesta._codigoError = -20;
                                return respuesta;
                            }
                            transaccion._DesCta = validaCadena(parametros[2]);

                            if ((parametros[3] == "") || (parametros[3].Length < 1) || (parametros[3].Length > 200))
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de Concepto no puede ser vacío, o el tamaño de la longitud de la cadena menor a 1 o mayor a 200, en el campo de Transaccion.";
                                respuesta._codigoError = -21;
                                return respuesta;
                            }
                            transaccion._Concepto = validaCadena(parametros[3]);

                            if (parametros[4] == "")
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de Debe no puede ser vacío.";
                                respuesta._codigoError = -22;
                                return respuesta;
                            }
                            transaccion._Debe = AgregaCeros(Convert.ToDouble(parametros[4]), 2);

                            if (parametros[5] == "")
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de Haber no puede ser vacío.";
                                respuesta._codigoError = -23;
                                return respuesta;
                            }
                            transaccion._Haber = AgregaCeros(Convert.ToDouble(parametros[5]), 2);
                            // The transaction goes to the poliza read last. A [TRANSACCION] line
                            // that comes before any [POLIZA] throws on index -1 and ends as -999.
                            polizas._poliza[posPoliza - 1]._transaccion.Add(transaccion);
                            posTransaccion++;
                        }
                        else
                        {
                            respuesta._xml = "";
                            respuesta._mensajeInterno = "Hacen falta datos en el nodo de Transaccion";
                            respuesta._codigoError = -24;
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[COMPNAL]")
                    {
                        CompNal compNal = new CompNal();
                        // A child line attaches to the last transaction of the last poliza read. A
                        // child line that comes before any [POLIZA] throws on _poliza[-1] and ends
                        // as -999.
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            // The minimum field counts differ by tag: six for [COMPNAL], seven for
                            // [COMPNALOTR], six for [COMPEXT], eleven for [CHEQUE], thirteen for
                            // [TRANSFERENCIA] and eight for [OTRMETODOPAGO]. A shorter line fails
                            // with that tag's own code.
                            if (parametros.Count >= 6)
                            {
                                if (parametros[1] == "")
                                {
                                    respuesta._xml = "";
                                    respuesta._mensajeInterno = "El campo de UUID_CFDI no puede ir vacío.";
                                    respuesta._codigoError = -24;
                                    return respuesta;
                                }

                                if (ValidaUUID(parametros[1]) == false)
                                {
                                    respuesta._xml = "";
                                    respuesta._mensajeInterno = "El parametro " + parametros[1] + " no es un UUID válido";
                                    respuesta._codigoError = -25;
                                    return respuesta;
                                }
                                // The UUID is checked first for emptiness (-24) and then for shape
                                // (-25), with the same codes as Agregar_CompNal.
                                compNal._UUID_CFDI = validaCadena(parametros[1]);

                                if (valida_rfc(parametros[2]) == false)
                                {
                                    respuesta._xml = "";
                                    respuesta._mensajeInterno = "El RFC: " + parametros[2] + " no es válido.";
                                    respuesta._codigoError = -26;
                                    return respuesta;
                                }
                                compNal._RFC = validaCadena(parametros[2]);

                                if (parametros[3] == "")
                                {
                                    respuesta._xml = "";
                                    respuesta._mensajeInterno = "El campo de MontoTotal no puede ser vacio.";
                                    respuesta._codigoError = -27;
                                    return respuesta;
                                }
                                // MontoTotal is required in the layout, since it arrives as text,
                                // whereas Agregar_CompNal takes it as a double that is always
                                // present. It is parsed under the current culture and stored with
                                // two decimals.
                                compNal._MontoTotal = AgregaCeros(Convert.ToDouble(parametros[3]), 2);

                                if (parametros[4] != "")
                                {
                                    compNal._Moneda = validaCadena(parametros[4]);
                                }
                                if (parametros[5] != "")
                                {
                                    compNal._TipCamb = validaCadena(parametros[5]);
                                }

                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._compNal.Add(compNal);
                            }
                            else
                            {
                                respuesta._xml = "";
                                respuesta._mensajeInterno = "El campo de Haber no puede ser vacío.";
                                respuesta._codigoError = -28;
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[COMPNALOTR]")
                    {
                        CompNalOtr compNalOtr = new CompNalOtr();
                        // Each child tag repeats this guard: the current poliza must already hold
                        // a transaction, otherwise -70.
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            if (parametros.Count >= 7)
                            {
                                if (parametros[1] != "")
                                {
                                    compNalOtr._CFD_CBB_Serie = validaCadena(parametros[1]);
                                }

                                if ((parametros[2] == ""))
                                {
                                    respuesta._codigoError = -29;
                                    respuesta._mensajeInterno = "El campo de CFD_CBB_NumFol es un dato Obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                compNalOtr._CFD_CBB_NumFol = validaCadena(parametros[2]);

                                if (valida_rfc(parametros[3]) == false)
                                {
                                    respuesta._codigoError = -30;
                                    respuesta._mensajeInterno = "El RFC " + parametros[3] + " no es válido";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                compNalOtr._RFC = validaCadena(parametros[3]);

                                if ((parametros[4] == ""))
                                {
                                    respuesta._codigoError = -31;
                                    respuesta._mensajeInterno = "El campo de MontoTotal es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                compNalOtr._MontoTotal = AgregaCeros(Convert.ToDouble(parametros[4]), 2);

                                if (parametros[5] != "")
                                {
                                    compNalOtr._Moneda = validaCadena(parametros[5]);
                                }
                                if (parametros[6] != "")
                                {
                                    compNalOtr._TipCamb = validaCadena(parametros[6]);
                                }
                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._compNalOtr.Add(compNalOtr);
                            }
                            else
                            {
                                respuesta._codigoError = -32;
                                respuesta._mensajeInterno = "Hacen falta datos en espacio de COMNALOTR";
                                respuesta._xml = "";
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[COMPEXT]")
                    {
                        CompExt compExt = new CompExt();
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            if (parametros.Count >= 6)
                            {
                                // NumFactExt must be 1 to 36 characters, as in Agregar_CompExt.
                                // Its failure code -32 is also used for a short [COMPNALOTR] line.
                                if ((parametros[1] == "") || (parametros[1].Length > 36))
                                {
                                    respuesta._codigoError = -32;
                                    respuesta._mensajeInterno = "El campo de NumFactExt no puede ser vacío o mayor a 36";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                compExt._NumFactExt = validaCadena(parametros[1]);

                                if (parametros[2] != "")
                                {
                                    compExt._TaxID = validaCadena(parametros[2]);
                                }

                                if ((parametros[3] == ""))
                                {
                                    respuesta._codigoError = -33;
                                    respuesta._mensajeInterno = "El MontoTotal es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                compExt._MontoTotal = AgregaCeros(Convert.ToDouble(parametros[3]), 2);

                                if (parametros[4] != "")
                                {
                                    compExt._Moneda = validaCadena(parametros[4]);
                                }
                                if (parametros[5] != "")
                                {
                                    compExt._TipCamb = validaCadena(parametros[5]);
                                }
                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._compExt.Add(compExt);
                            }
                            else
                            {
                                respuesta._codigoError = -34;
                                respuesta._mensajeInterno = "Hacen falta datos en el nodo de COMPEXT";
                                respuesta._xml = "";
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[CHEQUE]")
                    {
                        Cheque cheque = new Cheque();
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            if (parametros.Count >= 11)
                            {
                                if ((parametros[1] == ""))
                                {
                                    respuesta._codigoError = -35;
                                    respuesta._mensajeInterno = "El campo Num es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._Num = validaCadena(parametros[1]);

                                // Bank fields in the layout are taken as text and must be exactly
                                // three characters, for example 002. They are not matched against
                                // the Bancos enum that Agregar_Cheque uses. BanEmisExt may be
                                // empty.
                                if ((parametros[2] == "") || (parametros[2].Length != 3))
                                {
                                    respuesta._codigoError = -36;
                                    respuesta._mensajeInterno = "El campo de BanEmisNal es un dato obligatorio o tiene una longitud 3.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._BanEmisNal = validaCadena(parametros[2]);

                                if (parametros[3] != "")
                                {
                                    if (parametros[3].Length != 3)
                                    {
                                        respuesta._codigoError = -37;
                                        respuesta._mensajeInterno = "El campo de BanEmisNal es un dato obligatorio o tiene una longitud 3.";
                                        respuesta._xml = "";
                                        return respuesta;
                                    }
                                    cheque._BanEmisExt = validaCadena(parametros[3]);
                                }

                                // CtaOri is required and limited to 50 characters, as in
                                // Agregar_Cheque.
                                if ((parametros[4].Length > 50) || (parametros[4] == ""))
                                {
                                    respuesta._codigoError = -38;
                                    respuesta._mensajeInterno = "El campo no puede ser vacío o mayor a 50 caracteres.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._CtaOri = validaCadena(parametros[4]);

                                if (ValidaFecha(parametros[5]) == false)
                                {
                                    respuesta._codigoError = -39;
                                    respuesta._mensajeInterno = "El campo de fecha " + parametros[5] + " no es correcta.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._Fecha = validaCadena(parametros[5]);

                                if (parametros[6] == "")
                                {
                                    respuesta._codigoError = -40;
                                    respuesta._mensajeInterno = "El campo de Benef es un dato obligatorio no puede ser vacio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._Benef = validaCadena(parametros[6]);

                                if (valida_rfc(parametros[7]) == false)
                                {
                                    respuesta._codigoError = -41;
                                    respuesta._mensajeInterno = "El RFC " + parametros[7] + " no es valido.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._RFC = validaCadena(parametros[7]);

                                if (parametros[8] == "")
                                {
                                    respuesta._codigoError = -42;
                                    respuesta._mensajeInterno = "El campo de Monto es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                cheque._Monto = AgregaCeros(Convert.ToDouble(parametros[8]), 2);

                                if (parametros[9] != "")
                                {
                                    cheque._Moneda = validaCadena(parametros[9]);
                                }
                                if (parametros[10] != "")
                                {
                                    cheque._TipCamb = validaCadena(parametros[10]);
                                }

                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._cheque.Add(cheque);
                            }
                            else
                            {
                                respuesta._codigoError = -43;
                                respuesta._mensajeInterno = "Hacen falta datos en el campo de cheques";
                                respuesta._xml = "";
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[TRANSFERENCIA]")
                    {
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            Transferencia transferencia = new Transferencia();
                            if (parametros.Count >= 13)
                            {
                                // In [TRANSFERENCIA], CtaOri and the two Ext banks are optional,
                                // while BancoOriNal, CtaDest and BancoDestNal are required, the
                                // banks again as three-character text.
                                if (parametros[1] != "")
                                {
                                    transferencia._CtaOri = validaCadena(parametros[1]);
                                }

                                if ((parametros[2] == "") || (parametros[2].Length != 3))
                                {
                                    respuesta._codigoError = -44;
                                    respuesta._mensajeInterno = "El Campo de BancoOriNal es un campo obligatorio no puede ser vacío.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._BancoOriNal = validaCadena(parametros[2]);

                                if (parametros[3] != "")
                                {
                                    if (parametros[3].Length != 3)
                                    {
                                        respuesta._codigoError = -45;
                                        respuesta._mensajeInterno = "El Campo de BancoOriNal es un campo obligatorio no puede ser vacío.";
                                        respuesta._xml = "";
                                        return respuesta;
                                    }
                                    transferencia._BancoOriExt = validaCadena(parametros[3]);
                                }

                                if (parametros[4] == "")
                                {
                                    respuesta._codigoError = -46;
                                    respuesta._mensajeInterno = "El Campo de BancoOriNal es un campo obligatorio no puede ser vacío.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._CtaDest = validaCadena(parametros[4]);

                                if ((parametros[5] == "") || (parametros[5].Length != 3))
                                {
                                    respuesta._codigoError = -47;
                                    respuesta._mensajeInterno = "El campo de BancoDestNal es un capo obligatorio, no puede ser vacío.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._BancoDestNal = validaCadena(parametros[5]);

                                if (parametros[6] != "")
                                {
                                    if (parametros[6].Length != 3)
                                    {
                                        respuesta._codigoError = -48;
                                        respuesta._mensajeInterno = "El campo de BancoDesExt no puede ser diferente de 3 digitos";
                                        respuesta._xml = "";
                                        return respuesta;
                                    }
                                    transferencia._BancoDestExt = validaCadena(parametros[6]);
                                }

                                // The transfer date is checked with ValidaFecha (-49), Benef is
                                // required (-50), the RFC is checked with valida_rfc (-51), and
                                // Monto is required (-52) and parsed to two decimals.
                                if (ValidaFecha(parametros[7]) == false)
                                {
                                    respuesta._codigoError = -49;
                                    respuesta._mensajeInterno = "La campo de fecha " + parametros[7] + " es invalida.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._Fecha = validaCadena(parametros[7]);

                                if (parametros[8] == "")
                                {
                                    respuesta._codigoError = -50;
                                    respuesta._mensajeInterno = "El campo de Benef es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._Benef = validaCadena(parametros[8]);

                                if (valida_rfc(parametros[9]) == false)
                                {
                                    respuesta._codigoError = -51;
                                    respuesta._mensajeInterno = "El RFC " + parametros[9] + " no es válido";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._RFC = validaCadena(parametros[9]);

                                if (parametros[10] == "")
                                {
                                    respuesta._codigoError = -52;
                                    respuesta._mensajeInterno = "El campo de Monto es un dato obligatorio.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                transferencia._Monto = AgregaCeros(Convert.ToDouble(parametros[10]), 2);

                                if (parametros[11] != "")
                                {
                                    transferencia._Moneda = validaCadena(parametros[11]);
                                }
                                if (parametros[12] != "")
                                {
                                    transferencia._TipCamb = validaCadena(parametros[12]);
                                }

                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._transferencia.Add(transferencia);
                            }
                            else
                            {
                                respuesta._codigoError = -53;
                                respuesta._mensajeInterno = "Hacen faltan datos en el campo transferenncia.";
                                respuesta._xml = "";
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }

                    if (parametros[0] == "[OTRMETODOPAGO]")
                    {
                        if (polizas._poliza[posPoliza - 1]._transaccion.Count >= 1)
                        {
                            OtrMetodoPago otroMetodoPago = new OtrMetodoPago();
                            if (parametros.Count >= 8)
                            {
                                // MetPagoPol must be exactly two characters of text, such as 03,
                                // matching the form Agregar_OtrMetodoPago derives from its enum.
                                if ((parametros[1] == "") || (parametros[1].Length != 2))
                                {
                                    respuesta._codigoError = -54;
                                    respuesta._mensajeInterno = "El campo de MetPagoPol es un dato obligatorio o la logintud diferente a 2.";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                otroMetodoPago._MetPagoPol = validaCadena(parametros[1]);

                                if (ValidaFecha(parametros[2]) == false)
                                {
                                    respuesta._codigoError = -55;
                                    respuesta._mensajeInterno = "La fecha " + parametros[2] + " es incorrecta debe tener el formato yyyy-mm-dd";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                otroMetodoPago._Fecha = validaCadena(parametros[2]);

                                if (parametros[3] == "")
                                {
                                    respuesta._codigoError = -56;
                                    respuesta._mensajeInterno = "El campo de Benef no puede ser vacío ";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                otroMetodoPago._Benef = validaCadena(parametros[3]);

                                if (valida_rfc(parametros[4]) == false)
                                {
                                    respuesta._codigoError = -57;
                                    respuesta._mensajeInterno = "El RFC " + parametros[4] + " no es valido";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                otroMetodoPago._RFC = validaCadena(parametros[4]);

                                if (parametros[5] == "")
                                {
                                    respuesta._codigoError = -58;
                                    respuesta._mensajeInterno = "El campo de Monto es un campo obligatorio";
                                    respuesta._xml = "";
                                    return respuesta;
                                }
                                otroMetodoPago._Monto = AgregaCeros(Convert.ToDouble(parametros[5]), 2);

                                if (parametros[6] != "")
                                {
                                    otroMetodoPago._Moneda = validaCadena(parametros[6]);
                                }
                                if (parametros[7] != "")
                                {
                                    otroMetodoPago._TipCamb = validaCadena(parametros[7]);
                                }

                                polizas._poliza[posPoliza - 1]._transaccion[posTransaccion - 1]._otrMetodoPago.Add(otroMetodoPago);
                            }
                            else
                            {
                                respuesta._codigoError = -59;
                                respuesta._mensajeInterno = "Hacen falta datos en el campo de OtrMetodoPago";
                                respuesta._xml = "";
                                return respuesta;
                            }
                        }
                        else
                        {
                            respuesta._codigoError = -70;
                            respuesta._mensajeInterno = "Hace falta por lo menos una Transaccion.";
                            respuesta._xml = "";
                            return respuesta;
                        }
                    }
                }
                // Replaces the journal entries only after the whole text has passed, and points the
                // counters at its last poliza and transaction.
                _polizas = polizas;
                _intpoliza = posPoliza;
                _intTransaccion = posTransaccion;
                return respuesta;
            }
            catch (Exception ex)
            {
                respuesta._mensajeInterno = "Error interno: " + ex.Message;
                respuesta._xml = "";
                respuesta._codigoError = -999;
                return respuesta;
            }
        }

        #region ValidacionDeDatos
        /// <summary>
        /// Accepts an RFC of 12 or 13 characters: three or four characters from A-Z, Ñ or &amp;,
        /// then six digits whose third and fifth positions are limited to 0-1 and 0-3, then two
        /// characters from the class [A-Z,0-9], then a final digit or A. The pattern is anchored at
        /// both ends, and lowercase letters fail. Example: ABC010203XY1 passes, while abc010203XY1,
        /// or the same RFC with a trailing space, fails.
        /// </summary>
        private bool valida_rfc(string RFC)
        {
            // Empty text is rejected before the regex. Null is not: Regex.IsMatch throws
            // ArgumentNullException for it, which reaches callers that have no catch.
            if (RFC != "")
            {
                string PATRON = "^[A-ZÑ&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9A]$";
                Regex patron = new Regex(PATRON);

                if (patron.IsMatch(RFC))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Formats a number with exactly decimales digits after the separator and at least one
        /// before it, rounding as String.Format does. With 2: 1500 gives "1500.00", 12.5 gives
        /// "12.50", 0.456 gives "0.46", -3.2 gives "-3.20" and 0 gives "0.00". Because zero still
        /// yields text, amount attributes are always written. No thousands separator is added. The
        /// decimal separator comes from the current culture, so under a culture that uses ',' 12.5
        /// gives "12,50".
        /// </summary>
        private string AgregaCeros(double numero, int decimales)
        {
            string ceros = "";

            for (int i = 0; i < decimales; i++)
            {
                ceros += "0";
            }
            string cantidad = String.Format("{0:0." + ceros + "}", numero);
            return cantidad;
        }
        /// <summary>
        /// Cleans a text field for both outputs. It removes '|', carriage returns, tabs and line
        /// feeds, trims, and collapses each run of spaces into one. Removing '|' stops a value from
        /// adding a field to the pipe-separated chain. Example: "  Caja   y  Bancos\t|" becomes
        /// "Caja y Bancos". A null argument throws NullReferenceException on the first Replace.
        /// </summary>
        private string validaCadena(string campo)
        {
            campo = campo.Replace("|", "");
            campo = campo.Replace("\r", "");
            campo = campo.Replace("\t", "");
            campo = campo.Replace("\n", "");
            campo = campo.Replace(Environment.NewLine, "");
            campo = campo.Trim();

            string[] arreglo;
            string cadenaFinal;
            char[] delimitadores = { ' ' };
            // Splitting on single spaces turns each run of n spaces into n - 1 empty entries,
            // which the loop drops. Rejoining with one space and trimming the leading one gives
            // the collapsed text.
            arreglo = campo.Split(delimitadores);
            cadenaFinal = "";

            for (int i = 0; i < arreglo.Length; i++)
            {
                if (arreglo[i] != "")
                {
                    cadenaFinal = cadenaFinal + " " + arreglo[i];
                }
            }

            campo = cadenaFinal.Trim();
            return campo;
        }
        /// <summary>
        /// Not anchored, so IsMatch succeeds if the pattern appears anywhere in the text: three
        /// capital letters, a digit 0-6, six more digits, a slash and two digits. ABC6512345/12
        /// passes, and so does that text with extra characters around it. A null argument throws
        /// from IsMatch.
        /// </summary>
        private bool ValidaNumOrden(string campo)
        {
            string PATRON = "[A-Z]{3}[0-6][0-9][0-9]{5}(\\/)[0-9]{2}";
            Regex patron = new Regex(PATRON);

            if (patron.IsMatch(campo))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks for a date anywhere in the text: a year from 1900 to 2099, a two-digit month 01-12
        /// and a two-digit day 01-31, separated by '-' or '/', where \2 makes the second separator
        /// repeat the first. So 2015-07-31 and 2015/07/31 pass, while 2015-07/31 and 2015-7-31
        /// fail. The day is not compared with the month, so 2015-02-31 passes, and surrounding text
        /// is allowed, as in 2015-07-31T10:00.
        /// </summary>
        private bool ValidaFecha(string fecha)
        {
            string PATRON = @"(19|20)\d{2}(-|\/)(0[1-9]|1[012])\2(0[1-9]|[12][0-9]|3[01])";
            Regex patron = new Regex(PATRON);

            if (patron.IsMatch(fecha) == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Looks for hexadecimal groups of 8, 4, 4, 4 and 12 digits joined by hyphens, in either
        /// case and anywhere in the text, so braces or extra characters around a UUID still pass.
        /// The version and variant digits are not checked.
        /// </summary>
        private bool ValidaUUID(string uuid)
        {
            string PATRON = @"[a-f0-9A-F]{8}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{12}";
            Regex patron = new Regex(PATRON);

            if (patron.IsMatch(uuid))
            {
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Mandar a llamar este método uno de los componentes habilitados del sistema para poder usar el complemento
        /// </summary>
        public bool CargarClave(string componente)
        {

            // Null is refused before hashing and leaves _complementoCargado as it was. Every other
            // input, empty text included, is hashed and compared.
            if (componente == null)
            {
                MensajeError = "El parametro no puede ser nulo";
                return false;
            }

            try
            {
                // The argument's UTF-8 bytes are hashed with SHA-256, and the 32-byte digest
                // becomes 64 lowercase hex characters, two per byte through "x2". That text is
                // then compared with _clave by exact string equality.
                SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                //Se toman los bytes de la cadena
                byte[] bytes = Encoding.UTF8.GetBytes(componente);
                //Se genera el hash de la cadena
                byte[] hash = sha256.ComputeHash(bytes);

                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2").ToLower());
                }

                string languageFromStr = sb.ToString();

                // A match unlocks every generator on this instance. A mismatch locks them again
                // even if an earlier call had unlocked them. After Dispose, _clave is null, so no
                // input can match.
                if (_clave == languageFromStr)
                {
                    _complementoCargado = true;
                    return true;
                }
                else
                {
                    _complementoCargado = false;
                    MensajeError = "La clave que se ingreso no es la correcta.";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception during hashing leaves _complementoCargado unchanged and reports
                // only through MensajeError and the false result.
                MensajeError = "Error interno: " + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Standard dispose pattern: it clears the state, then tells the runtime that the finalizer
        /// no longer needs to run for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, the documents, cursors, key flag, expected digest and messages are
        /// released. The generators then return the -200 response for a missing key instead of
        /// touching the null documents, while methods that read the documents directly throw
        /// NullReferenceException. The disposed flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {

                    this._balanzas = null;
                    this._catalogos = null;
                    this._polizas = null;
                    this._mensajeInterno = null;
                    this._intpoliza = 0;
                    this._intTransaccion = 0;
                    this._complementoCargado = false;
                    this._clave = null;
                    this.MensajeError = null;

                }
                disposed = true;
                GC.Collect();
            }
        }
        /// <summary>
        /// Finalizer path, reached only when Dispose was never called. With disposing false it
        /// skips the field clearing and only marks the object as disposed.
        /// </summary>
        ~Contabilidad()
        {
            Dispose(false);
        }
    }
}
