/*
 * Runs the Timbrar client end to end against the PacFixture web service and checks what comes
 * back. CFDIs are built from a template, sealed with the test CSD and written to a temporary
 * folder owned by each test instance. They are then stamped, cancelled or queried, and the results
 * are read back. Cfdi builds the XML, Archivo maps names to paths in that folder, and Nuevo points
 * a Timbrar at the fixture's URL and credentials. LeerTimbre checks the stamp and VerificarFirma
 * checks XML signatures. The PFX and certificate are created once per process through Lazy fields
 * and shared by all tests, while Dispose deletes each instance's folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using MelraNex;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// 008 MelraNex against the PAC stand-in: each stamped CFDI is read back (UUID,
    /// TimbreFiscalDigital, SelloCFD equal to the CFDI's Sello, SelloSAT verified with the PAC's
    /// certificate). The CFDIs are sealed here with tests/data/csd.key through a PFX made by
    /// stubs/MIPFX. Timbrar keeps URLs, users and paths in static fields: each test sets its own.
    /// </summary>
    public class MelraNexTests : IClassFixture<PacFixture>, IDisposable
    {
        /// <summary>
        /// Every seal, PFX and cancellation request below uses this RFC and this password, which
        /// must be the one that opens tests/data/csd.key.
        /// </summary>
        const string Rfc = "EKU9003173C9", ClaveCsd = "12345678a";
        static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Resolved four levels up from the test output directory, so the path depends on where the
        /// build puts the test binaries.
        /// </summary>
        static readonly string Mipfx = Path.GetFullPath(Path.Combine(Base, "../../../../stubs/MIPFX/MIPFX"));
        /// <summary>
        /// The PFX is built on first use only, to one fixed file in the temp folder, and every
        /// later test in the process reuses that file.
        /// </summary>
        static readonly Lazy<string> Pfx = new Lazy<string>(() =>
        {
            string pfx = Path.Combine(Path.GetTempPath(), "melranex_csd.pfx");
            new Timbrar().crear_Archivo_PFX_Consola(Mipfx, Path.Combine(Datos, "csd.cer"), Path.Combine(Datos, "csd.key"), ClaveCsd, pfx);
            return pfx;
        });
        /// <summary>
        /// Loaded from the PFX rather than from csd.cer so that it carries the private key; Cfdi
        /// and the cancellation checks both rely on this one instance.
        /// </summary>
        static readonly Lazy<X509Certificate2> Csd = new Lazy<X509Certificate2>(() => new X509Certificate2(Pfx.Value, ClaveCsd));

        readonly PacFixture _pac;
        /// <summary>
        /// The folder name is a fresh GUID per test instance, so the files of different tests never
        /// meet; Dispose removes it with all its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "melranex_" + Guid.NewGuid().ToString("N"));

        public MelraNexTests(PacFixture pac)
        {
            _pac = pac;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>The CFDI 3.3 of tests/data/melranex with this folio, sealed (or not).</summary>
        string Cfdi(string folio, bool sellar = true)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Datos, "melranex", "cfdi33.xml"));
            XmlElement c = doc.DocumentElement;
            c.SetAttribute("Folio", folio);
            c.SetAttribute("Certificado", Convert.ToBase64String(Csd.Value.RawData));
            // The template's attributes stand in the order of the SAT's original string.
            string cadena = "||" + string.Join("|", c.SelectNodes("descendant-or-self::*/@*").Cast<XmlAttribute>()
                .Where(a => a.Prefix != "xmlns" && a.Name != "Sello" && a.Name != "Certificado").Select(a => a.Value)) + "||";
            // The original string is the values of every attribute of the root and its
            // descendants, in document order, without namespace declarations, Sello or
            // Certificado. They are joined by "|" inside "||", so values a and b give "||a|b||".
            // It is signed with RSA SHA-256 PKCS#1 and stored base64 in Sello; with sellar false,
            // Sello stays as the template has it.
            if (sellar)
                c.SetAttribute("Sello", Convert.ToBase64String(((RSA)Csd.Value.PrivateKey).SignData(Encoding.UTF8.GetBytes(cadena), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
            return doc.OuterXml;
        }

        /// <summary>
        /// The xml is written only when given, so the same call returns the path of a destination
        /// that doesn't exist yet and rereads a stamped file.
        /// </summary>
        string Archivo(string nombre, string xml = null)
        {
            string ruta = Path.Combine(_dir, nombre + ".xml");
            if (xml != null)
                File.WriteAllText(ruta, xml);
            return ruta;
        }

        /// <summary>
        /// Stamping and query URLs both point at the fixture; origen and destino default to null,
        /// which the batch, cancellation and in-place stamping tests rely on.
        /// </summary>
        Timbrar Nuevo(TiposDeServicio tipo, string origen = null, string destino = null) => new Timbrar
        {
            TipoDeServicio = tipo, URLServicioDeTimbrado = _pac.Url, URLServicioDeConsulta = _pac.Url, UsuarioServicioWeb = PacFixture.Usuario,
            ContrasenaServicioWeb = PacFixture.Clave, RutaCFDOrigen = origen, RutaCFDDestino = destino, RFCemisor = Rfc,
        };

        /// <summary>Reads the stamp of a stamped CFDI, checks it against the CFDI and the PAC's certificate, returns the UUID.</summary>
        string LeerTimbre(string ruta)
        {
            var doc = new XmlDocument();
            doc.Load(ruta);
            // Only the first TimbreFiscalDigital in the SAT namespace is checked.
            var tfd = (XmlElement)doc.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")[0];
            // SelloCFD must copy the CFDI's Sello, and the next assertion rules out both being
            // empty, so an unsealed CFDI can't pass.
            Assert.Equal(doc.DocumentElement.GetAttribute("Sello"), tfd.GetAttribute("SelloCFD"));
            Assert.NotEqual("", tfd.GetAttribute("SelloCFD"));
            // The stamp's original string is these six attributes in this fixed order. SelloSAT is
            // verified over it with the fixture's certificate, and NoCertificadoSAT must equal
            // that certificate's number.
            string cadena = "||" + string.Join("|", new[] { "Version", "UUID", "FechaTimbrado", "RfcProvCertif", "SelloCFD", "NoCertificadoSAT" }.Select(tfd.GetAttribute)) + "||";
            Assert.Equal(_pac.Pac.NoCertificado, tfd.GetAttribute("NoCertificadoSAT"));
            Assert.True(((RSA)_pac.Pac.Certificado.PublicKey.Key).VerifyData(Encoding.UTF8.GetBytes(cadena),
                Convert.FromBase64String(tfd.GetAttribute("SelloSAT")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.True(Guid.TryParse(tfd.GetAttribute("UUID"), out _));
            return tfd.GetAttribute("UUID");
        }

        /// <summary>
        /// Stamps a new CFDI with this folio by Timbrar_RV into folio_t.xml and returns its checked
        /// UUID; the cancellation and query tests use it as their setup.
        /// </summary>
        string Timbrado(string folio)
        {
            var t = Nuevo(TiposDeServicio.Timbrar_RV, Archivo(folio, Cfdi(folio)), Archivo(folio + "_t"));
            t.consumirServicio();
            return LeerTimbre(Archivo(folio + "_t"));
        }

        static void VerificarFirma(string ruta, X509Certificate2 certificado)
        {
            // XML-DSig digests depend on the exact bytes, so whitespace has to be kept for the
            // check to match the signed document.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(ruta);
            var firma = new SignedXml(doc);
            firma.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // With verifySignatureOnly true, only the signature is checked against the
            // certificate's key, not the certificate's chain.
            Assert.True(firma.CheckSignature(certificado, true));
        }

        [Fact]
        public void Timbra_por_RV_RVL_y_SellaVio_y_recupera_el_timbre_previo()
        {
            string uuidRV = null;
            // Each service type stamps its own CFDI, whose folio is the type's name, into its own
            // destination file.
            foreach (var tipo in new[] { TiposDeServicio.Timbrar_RV, TiposDeServicio.Timbrar_RVL, TiposDeServicio.SellaVio })
            {
                var t = Nuevo(tipo, Archivo(tipo.ToString(), Cfdi(tipo.ToString())), Archivo(tipo + "_t"));
                t.consumirServicio();
                // MensajeDeError is the assertion message, so a failure shows the client's reason.
                Assert.True(EstadosProceso.Terminado == t.EstadoActual, t.MensajeDeError);
                string uuid = LeerTimbre(Archivo(tipo + "_t"));
                if (tipo == TiposDeServicio.Timbrar_RV)
                {
                    uuidRV = uuid;
                    Assert.Equal(0, t.EstructuraTimbradoCFDI.state);
                    Assert.Equal(Rfc, t.EstructuraTimbradoCFDI.RfcEmisor);
                }
            }

            // The same CFDI again: the PAC answers -82 and the CFDI stamped before is fetched by serie/folio.
            var otra = Nuevo(TiposDeServicio.Timbrar_RV, Archivo("Timbrar_RV"), Archivo("recuperado"));
            // Timbrar_RV.xml from the loop is sent again unchanged; this flag turns the PAC's -82
            // answer into a lookup of the earlier stamp.
            otra.AutoConsultarTimbrePrevio = true;
            otra.consumirServicio();
            Assert.Equal(EstadosProceso.Terminado, otra.EstadoActual);
            Assert.Equal(-82, otra.EstructuraTimbradoCFDI.state);
            Assert.Contains("Se recuperó", otra.MensajeDeAdvertencia);
            // The recovered CFDI must carry the UUID of the first Timbrar_RV stamp.
            Assert.Equal(uuidRV, LeerTimbre(Archivo("recuperado")));

            // With no destination each CFDI is stamped in its own file, also the next one on the same instance.
            var enSuLugar = Nuevo(TiposDeServicio.Timbrar_RV, Archivo("A", Cfdi("A")));
            // With no destination, the stamped result replaces the source file A.xml.
            enSuLugar.consumirServicio();
            string uuidA = LeerTimbre(Archivo("A"));
            // Only the origin changes on the same instance; B must get a new UUID while A keeps
            // its earlier one.
            enSuLugar.RutaCFDOrigen = Archivo("B", Cfdi("B"));
            enSuLugar.consumirServicio();
            Assert.NotEqual(uuidA, LeerTimbre(Archivo("B")));
            Assert.Equal(uuidA, LeerTimbre(Archivo("A")));
        }

        [Fact]
        public void Timbrado_masivo_de_una_carpeta()
        {
            // A thread per row, all on the one table: enough rows and runs for a race to show.
            string origen = Path.Combine(_dir, "masivo"), destino = Path.Combine(_dir, "timbrados");
            // The folder holds two valid CFDIs and one truncated XML, so every run expects two
            // stamps and one parse error.
            Directory.CreateDirectory(origen);
            Directory.CreateDirectory(destino);
            File.WriteAllText(Path.Combine(origen, "s1.xml"), Cfdi("M1"));
            File.WriteAllText(Path.Combine(origen, "s2.xml"), Cfdi("M2"));
            File.WriteAllText(Path.Combine(origen, "mal.xml"), "<cfdi:Comprobante");
            // Each of the six runs uses a new instance on the same folders.
            for (int corrida = 0; corrida < 6; corrida++)
            {
                var t = Nuevo(TiposDeServicio.Timbrado_Masivo_RV);
                // The 60 pairs added by hand name files that were never written; with the three
                // folder files the table holds 63 rows.
                for (int n = 0; n < 60; n++)
                    t.agregar_timbre_TimbradoMasivo(Archivo("falta" + n), Archivo("falta" + n + "_t"));
                t.DirCFDsTimbMasivo = origen;
                t.DirDestinoCFDsTimbMasivo = destino;
                t.consumirServicio();

                var filas = t.TablaDeTimbres.Rows.Cast<DataRow>().ToList();
                Assert.Equal(63, filas.Count);
                // Rows are filled in as stamping proceeds: this polls every 10 ms, up to 600 times
                // (about 6 s), until no timbrado cell is DBNull.
                for (int i = 0; i < 600 && filas.Any(f => f["timbrado"] is DBNull); i++)
                    Thread.Sleep(10);
                foreach (DataRow f in filas)
                {
                    // The expected error depends on the file name: none for s1 and s2, "XML mal
                    // formado" for mal.xml, and the missing-file message for the rest. Only the
                    // text before the first ':' is compared.
                    string nombre = Path.GetFileName(f["cfd"].ToString()), esperado = nombre.StartsWith("s") ? ""
                        : nombre == "mal.xml" ? "XML mal formado" : "El archivo no esta disponible o no existe.";
                    Assert.True((esperado == "") == (bool)f["timbrado"], nombre + ": " + f["error"]);
                    Assert.Equal(esperado, f["error"].ToString().Split(':')[0]);
                }
                // Stamped files keep their source names in the destination folder, and the two
                // CFDIs must have different UUIDs.
                Assert.NotEqual(LeerTimbre(Path.Combine(destino, "s1.xml")), LeerTimbre(Path.Combine(destino, "s2.xml")));
            }
        }

        [Fact]
        public void Solicitud_de_cancelacion_firmada_desde_archivo_y_desde_memoria()
        {
            var t = new Timbrar();
            t.agregar_folio_cancelacion("11111111-2222-3333-4444-555555555555");
            t.agregar_folio_cancelacion("66666666-7777-8888-9999-000000000000");
            // The same two UUIDs are signed with the PFX read from its path here and from its
            // bytes on the next line; the third argument is empty in both.
            t.crear_XML_Cancelacion(Pfx.Value, ClaveCsd, "", Rfc, Archivo("solicitud"));
            t.crear_XML_CancelacionBuffer(File.ReadAllBytes(Pfx.Value), ClaveCsd, "", Rfc, Archivo("solicitud_buffer"));

            foreach (string nombre in new[] { "solicitud", "solicitud_buffer" })
            {
                // Each request must carry an XML-DSig signature that the CSD certificate verifies,
                // the RFC as RfcEmisor, and one UUID element per added folio.
                VerificarFirma(Archivo(nombre), Csd.Value);
                var doc = new XmlDocument();
                doc.Load(Archivo(nombre));
                Assert.Equal(Rfc, doc.DocumentElement.GetAttribute("RfcEmisor"));
                Assert.Equal(2, doc.GetElementsByTagName("UUID", "http://cancelacfd.sat.gob.mx").Count);
            }
        }

        [Fact]
        public void PFX_con_la_herramienta_de_consola()
        {
            string pfx = Path.Combine(_dir, "csd.pfx");
            // A second PFX is built in the test folder, apart from the shared one.
            new Timbrar().crear_Archivo_PFX_Consola(Mipfx, Path.Combine(Datos, "csd.cer"), Path.Combine(Datos, "csd.key"), ClaveCsd, pfx);

            var cer = new X509Certificate2(pfx, ClaveCsd);
            // An equal thumbprint shows that the PFX holds the given certificate; the
            // sign-and-verify round trip below shows that its private key pairs with it.
            Assert.Equal(new X509Certificate2(Path.Combine(Datos, "csd.cer")).Thumbprint, cer.Thumbprint);
            var llave = (RSA)cer.PrivateKey;
            byte[] firma = llave.SignData(new byte[] { 1, 2, 3 }, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.True(((RSA)cer.PublicKey.Key).VerifyData(new byte[] { 1, 2, 3 }, firma, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            // A tool that can't be started: its message reaches the host.
            var sinHerramienta = new Timbrar();
            // The empty test folder has no tool to start; the failure is expected in
            // MensajeDeError rather than as an exception.
            sinHerramienta.crear_Archivo_PFX_Consola(Path.Combine(_dir, "MIPFX"), Path.Combine(Datos, "csd.cer"), Path.Combine(Datos, "csd.key"), ClaveCsd, Path.Combine(_dir, "otro.pfx"));
            Assert.NotEqual("", sinHerramienta.MensajeDeError);
        }

        [Fact]
        public void Cancela_por_RV_RVL_y_LFE_y_guarda_el_acuse()
        {
            foreach (var tipo in new[] { TiposDeServicio.Cancelar_RV, TiposDeServicio.Cancelar_RVL, TiposDeServicio.Cancelar_LFE })
            {
                // Each type cancels a CFDI stamped just before, with folio "C" plus the type's
                // name.
                string uuid = Timbrado("C" + tipo);
                var t = Nuevo(tipo);
                // With this flag, the test expects the acuse as the UUID's name plus .xml in the
                // test folder. It must be signed with the fixture's certificate, with status 201
                // right after the UUID.
                t.AutoGuardarAcuseCancelacion = true;
                t.agregar_folio_cancelacion(uuid);
                t.crear_XML_Cancelacion(Pfx.Value, ClaveCsd, "", Rfc, Archivo("cancelar_" + tipo));
                t.consumirServicio();
                Assert.True(EstadosProceso.Terminado == t.EstadoActual, t.MensajeDeError);

                string acuse = Path.Combine(_dir, uuid + ".xml");
                VerificarFirma(acuse, _pac.Pac.Certificado);
                Assert.Matches("<UUID>" + uuid + @"</UUID>\s*<EstatusUUID>201</EstatusUUID>", File.ReadAllText(acuse));
            }
        }

        [Fact]
        public void Consultas_de_CFDI_acuses_y_timbres()
        {
            string uuid = Timbrado("Q1");
            var t = Nuevo(TiposDeServicio.Cancelar_RV);
            t.agregar_folio_cancelacion(uuid);
            t.crear_XML_Cancelacion(Pfx.Value, ClaveCsd, "", Rfc, Archivo("cancelar_q1"));
            // Cancelling first gives the acuse queries below something to find.
            t.consumirServicio();

            // Each query returns "" on success and writes its result to the given path; a random
            // unknown UUID must give a non-empty message.
            Assert.Equal("", t.obtenerCfdiTimbradoUUID(uuid, Rfc, Archivo("por_uuid")));
            Assert.Equal(uuid, LeerTimbre(Archivo("por_uuid")));
            // The receptor XAXX010101000, serie A and folio Q1 are expected to find the CFDI that
            // Timbrado("Q1") stamped.
            Assert.Equal("", t.obtenerCfdiTimbradoEspecifico(Rfc, "XAXX010101000", "A", "Q1", Archivo("por_folio")));
            Assert.Equal(uuid, LeerTimbre(Archivo("por_folio")));
            Assert.Equal("", t.obtenerAcuseCancelacionUUID(uuid, Rfc, Archivo("acuse_uuid")));
            Assert.Contains(uuid, File.ReadAllText(Archivo("acuse_uuid")));
            // Today's date as yyyy-MM-dd, the day of the cancellation above.
            Assert.Equal("", t.obtenerAcuseCancelacionRfcFecha(Rfc, DateTime.Now.ToString("yyyy-MM-dd"), Archivo("acuse_fecha")));
            VerificarFirma(Archivo("acuse_fecha"), _pac.Pac.Certificado);
            Assert.NotEqual("", t.obtenerCfdiTimbradoUUID(Guid.NewGuid().ToString(), Rfc, Archivo("no_existe")));

            t.consultarTimbres(Rfc);
            Assert.Equal(EstadosProceso.Terminado, t.EstadoActual);
            var saldo = t.EstructuraTimbresCliente;
            // At least the stamp and cancellation above must be counted, and disponibles must
            // equal contratados minus emitidos.
            Assert.True(saldo.emitidos >= 1 && saldo.cancelados >= 1 && saldo.disponibles == saldo.contratados - saldo.emitidos);
        }

        [Fact]
        public void El_log_registra_el_resultado_con_todos_los_datos_faltantes()
        {
            // The log is resolved against the current directory and deleted first, so only this
            // run's text is read.
            string log = Path.GetFullPath("logMelraNex.txt");
            File.Delete(log);
            var t = Nuevo(TiposDeServicio.SellaVio);
            // Two required values are missing at once; the log must list both messages, not only
            // the first.
            t.URLServicioDeTimbrado = null;
            t.RFCemisor = "";
            t.CrearLog = true;
            t.consumirServicio();

            Assert.Equal(EstadosProceso.Error, t.EstadoActual);
            string texto = File.ReadAllText(log);
            Assert.Contains("Consumir servicio estado: Error", texto);
            Assert.Contains("No ha definido URL del Servicio Web de Timbrado.", texto);
            Assert.Contains("No ha definido el RFC del emisor.", texto);
        }

        [Fact]
        public void Timbrar_rechaza_credenciales_erroneas_un_archivo_que_no_existe_y_un_CFDI_sin_sello()
        {
            var t = Nuevo(TiposDeServicio.Timbrar_RV, Archivo("E1", Cfdi("E1")), Archivo("E1_t"));
            // Only the password is wrong; the file and the seal are valid.
            t.ContrasenaServicioWeb = "otra";
            t.consumirServicio();
            Assert.Equal(EstadosProceso.Error, t.EstadoActual);
            Assert.Equal("Usuario o contraseña inválidos", t.MensajeDeError);

            t = Nuevo(TiposDeServicio.Timbrar_RVL, Archivo("no_existe"), Archivo("E2_t"));
            t.consumirServicio();
            Assert.Equal("El archivo no esta disponible o no existe.", t.MensajeDeError);

            // An unsealed CFDI reaches the PAC, which rejects its seal.
            t = Nuevo(TiposDeServicio.SellaVio, Archivo("E3", Cfdi("E3", sellar: false)), Archivo("E3_t"));
            t.consumirServicio();
            Assert.Equal(EstadosProceso.Error, t.EstadoActual);
            Assert.Equal("Sello mal formado o inválido", t.MensajeDeError);
            // Neither rejected stamp leaves a destination file behind.
            Assert.False(File.Exists(Archivo("E1_t")) || File.Exists(Archivo("E3_t")));
        }
    }
}
