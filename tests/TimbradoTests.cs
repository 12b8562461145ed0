using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// Stamping at the PAC stand-in from 005 RENRIREX (CFDI 3.2) and 006 CYVEVIK (CFDI 3.3,
    /// with its WRCfdiServer33 client): each stamped CFDI is read back (UUID, TimbreFiscalDigital, SelloCFD equal to the
    /// CFDI's seal, the PAC's certificate number; the generator's stamp string and SelloSAT verify
    /// with the PAC's certificate).
    /// </summary>
    public class TimbradoTests : IClassFixture<PacFixture>
    {
        const string Rfc = "EKU9003173C9", U = PacFixture.Usuario, C = PacFixture.Clave;
        // The stored addenda: the element followed by the CFDI's closing tag (AgregarAddenda).
        const string Addenda = "<cfdi:Addenda><Pedido numero=\"77\"/></cfdi:Addenda></cfdi:Comprobante>";

        // One folder per run: other runs of the suite may share the machine.
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "timbrado_" + Guid.NewGuid().ToString("N"))).FullName;
        readonly PacFixture _pac;

        public TimbradoTests(PacFixture pac) { _pac = pac; }

        /// <summary>A sealed CFDI 3.2 with this folio and an addenda, built by 005.</summary>
        static RENRIREX.GeneraCFDI Cfdi32(string folio)
        {
            var g = new RENRIREX.GeneraCFDI();
            g.AgregarAddenda(Addenda);
            g.agregarCertificado(Archivo("csd.cer"));
            g.agregarComprobante("3.2", "T", folio, Fecha, "PAGO EN UNA SOLA EXHIBICION", "", 100, 0, "", "1", "MXN", 100, "ingreso", "01", "64000", "");
            g.agregarEmisor(Rfc, "ESCUELA KEMPER URGATE");
            g.agregarRegimenFiscal("601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL");
            g.agregarConcepto(1, "PIEZA", "ART-1", "Artículo", 100, 100);
            g.agregarImpuestos(0, 0);
            g.generaXML(Archivo("csd.key"), Clave);
            Assert.Equal("", g.MensajeError);
            return g;
        }

        /// <summary>A sealed CFDI 3.3 with this folio, a related CFDI and an addenda, built by 006.</summary>
        static CYVEVIK.GeneraCFDI Cfdi33(string folio)
        {
            var g = new CYVEVIK.GeneraCFDI();
            g.AgregarAddenda(Addenda);
            g.agregarCertificado(Archivo("csd.cer"));
            g.agregarComprobante33("T", folio, "2026-12-13T10:00:00", "01", "", 100, 0, "MXN", "", 100, "I", "PUE", "64000", "");
            g.agregarCfdiRelacionados("04");
            g.agregarCfdiRelacionado("5FB2822E-396D-4725-8521-CDC4BDD20CCF");
            g.agregarEmisor(Rfc, "ESCUELA KEMPER URGATE", "601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
            g.agregarConcepto("01010101", "ART-1", 1, "H87", "Pieza", "Artículo", 100, 100, 0);
            g.GeneraXML(Archivo("csd.key"), Clave);
            Assert.Equal("", g.MensajeError);
            return g;
        }

        /// <summary>
        /// Reads the stamp of a stamped CFDI (3.2 or 3.3) and returns its UUID. The stamp's original
        /// string and SelloSAT, as the generator gives them, must verify with the PAC's certificate.
        /// </summary>
        string Timbre(string xml, string cadenaTimbre = null, string selloSat = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var tfd = (XmlElement)doc.GetElementsByTagName("TimbreFiscalDigital", "http://www.sat.gob.mx/TimbreFiscalDigital")[0];
            string sello = doc.DocumentElement.GetAttribute("Sello") + doc.DocumentElement.GetAttribute("sello");
            Assert.NotEqual("", sello);
            Assert.Equal(sello, tfd.GetAttribute("SelloCFD") + tfd.GetAttribute("selloCFD"));
            Assert.Equal(_pac.Pac.NoCertificado, tfd.GetAttribute("NoCertificadoSAT") + tfd.GetAttribute("noCertificadoSAT"));
            Assert.True(Guid.TryParse(tfd.GetAttribute("UUID"), out _));
            if (cadenaTimbre != null)
                Assert.True(((RSA)_pac.Pac.Certificado.PublicKey.Key).VerifyData(Encoding.UTF8.GetBytes(cadenaTimbre), Convert.FromBase64String(selloSat),
                    tfd.HasAttribute("Version") ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            return tfd.GetAttribute("UUID");
        }

        /// <summary>The SAT cancellation request for one UUID, signed with the test CSD.</summary>
        static string SolicitudCancelacion(string uuid)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Cancelacion xmlns=\"http://cancelacfd.sat.gob.mx\" RfcEmisor=\"" + Rfc + "\" Fecha=\"2026-12-14T10:00:00\"><Folios><UUID>" + uuid + "</UUID></Folios></Cancelacion>");
            var llave = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.DecryptKey(Clave.ToCharArray(), File.ReadAllBytes(Archivo("csd.key")));
            var firma = new SignedXml(doc) { SigningKey = DotNetUtilities.ToRSA(llave), KeyInfo = new KeyInfo() };
            var referencia = new Reference("");
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(referencia);
            firma.KeyInfo.AddClause(new KeyInfoX509Data(new X509Certificate2(Archivo("csd.cer"))));
            firma.ComputeSignature();
            doc.DocumentElement.AppendChild(firma.GetXml());
            return doc.OuterXml;
        }

        [Fact]
        public void Timbra_con_y_sin_candado_por_AU_y_con_timbrar_y_cancela()
        {
            // timbrarCfdi (GetTicket, then GetTicketCSF with Candado) and timbrarCfdiAU.
            for (int i = 0; i < 3; i++)
            {
                var g = Cfdi32("R" + i);
                if (i < 2)
                    g.timbrarCfdi(U, C, _pac.Url, g.Xml, i == 1);
                else
                    g.timbrarCfdiAU(U, C, _pac.Url, g.Xml, Rfc, U, C);
                Assert.Equal("", g.MensajeError);
                Assert.Equal(g.UUID, Timbre(g.Xml, g.CadenaTimbre, g.SelloSat));
                // The addenda that the PAC leaves out is put back once, after the stamp.
                Assert.EndsWith("</cfdi:Complemento>" + Addenda, g.Xml);
                Assert.Equal(_pac.Pac.NoCertificado, g.NoCertificadoPac);
            }

            // timbrar stamps the CFDI just built and saves it; cancelar sends the signed request.
            var t = Cfdi32("R3");
            t.timbrar(U, C, _pac.Url, Dir, "R3.xml");
            Assert.Equal("", t.MensajeError);
            string uuid = Timbre(File.ReadAllText(Path.Combine(Dir, "R3.xml")));
            t.cancelar(SolicitudCancelacion(uuid), U, C, _pac.Url);
            Assert.Equal("", t.MensajeError);
            t.cancelar(SolicitudCancelacion(uuid), U, C, _pac.Url);
            Assert.Equal(601, t.CodigoError);
            Assert.Equal("Se canceló incorrectamente: 202 - UUID previamente cancelado", t.MensajeError);
        }

        [Fact]
        public void Timbra_en_prueba_y_en_produccion_desde_el_xml_la_cadena_y_el_archivo()
        {
            // The test mode stamps without the PAC keeping it: production stamps the CFDI anew.
            var g = Cfdi33("Y1");
            // Re-sealed without its addenda, the CFDI gets the stored one back once.
            string sellado = g.Xml;
            g.ResellarXMLBase64(sellado.Replace(Addenda, "</cfdi:Comprobante>"), B64("csd.cer"), B64("csd.key"), Clave, "");
            Assert.Equal(sellado, g.Xml);
            g.TimbrarCfdi(U, C, _pac.Url, false);
            string prueba = Timbre(g.XmlTimbrado);
            g.TimbrarCfdi(U, C, _pac.Url, true);
            string uuid = Timbre(g.XmlTimbrado, g.CadenaTimbre, g.SelloSat);
            Assert.Equal("", g.MensajeError);
            Assert.EndsWith("</cfdi:Complemento>" + Addenda, g.XmlTimbrado);
            Assert.NotEqual(prueba, uuid);
            Assert.Equal(uuid, g.UUID);

            // The same CFDI again as a string: the PAC's earlier stamp (-82) is taken.
            var c = new CYVEVIK.GeneraCFDI();
            c.TimbrarCfdiCadena(U, C, _pac.Url, g.Xml, true);
            Assert.Equal(uuid, Timbre(c.XmlTimbrado));

            var a = Cfdi33("Y2");
            a.EscribirXML(a.Xml, Dir, "Y2");
            var f = new CYVEVIK.GeneraCFDI();
            f.TimbrarCfdiArchivo(Path.Combine(Dir, "Y2.xml"), U, C, _pac.Url, Dir, "Y2_t", true);
            Assert.Equal("", f.MensajeError);
            Assert.Equal(f.UUID, Timbre(File.ReadAllText(Path.Combine(Dir, "Y2_t.xml"))));
        }

        [Fact]
        public void Cliente_WRCfdiServer33_genera_da_el_PDF_y_cancela()
        {
            var ws = new CYVEVIK.WSGeneraCFDI.WRCfdiServer33 { Url = _pac.Url };
            string configuracion = "<Configuracion UsuarioPAC=\"" + U + "\" PasswordPAC=\"" + C + "\"/>";
            var r = ws.generarCFDI(Cfdi33("W1").Xml, configuracion);
            Assert.Equal(0, r.codigoError);
            Assert.Equal(r.uuid, Timbre(r.cfdi));

            var pdf = ws.PDFAutofactura(Cfdi33("W2").Xml, configuracion);
            Assert.Equal(0, pdf.codigoError);
            string texto = Encoding.ASCII.GetString(Convert.FromBase64String(pdf.PDF));
            Assert.StartsWith("%PDF", texto);
            Assert.Contains("UUID: " + pdf.UUID, texto);

            var c = ws.cancelarUUID(r.uuid, Rfc, C, U, Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.cer"))), Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.key"))));
            Assert.Equal(0, c.codigoError);
            Assert.Contains("<UUID>" + r.uuid + "</UUID>", c.acuse);
        }

        [Fact]
        public void Timbrado_errores_del_administrador_del_PAC_sin_respuesta_y_sin_archivo()
        {
            // GetTicketAU refuses a wrong administrator key: 601 with the PAC's state and text.
            var g = Cfdi32("E1");
            g.timbrarCfdiAU(U, C, _pac.Url, g.Xml, Rfc, U, "otra");
            Assert.Equal(601, g.CodigoError);
            Assert.Equal("Se timbró incorrectamente: 401-Usuario o contraseña inválidos", g.MensajeError);

            // A PAC that does not answer is 500; a missing file 509.
            var y = Cfdi33("E2");
            y.TimbrarCfdiCadena(U, C, "http://127.0.0.1:1/", y.Xml, true);
            Assert.Equal(500, y.CodigoError);
            var f = new CYVEVIK.GeneraCFDI();
            f.TimbrarCfdiArchivo(Path.Combine(Dir, "no_existe.xml"), U, C, _pac.Url, Dir, "x", true);
            Assert.Equal(509, f.CodigoError);
        }
    }
}
