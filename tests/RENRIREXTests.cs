/*
 * Drives the RENRIREX.GeneraCFDI generator with the test certificate and key from DatosPrueba,
 * then checks CodigoError, MensajeError, the original string and the seal. Each test fills a fresh
 * instance through its agregar* calls in one order: certificate, comprobante, emisor, receptor and
 * concepts, then taxes and complements. Only after that does generaXML take the key and seal. Cfdi
 * and Impuestos build the shared 3.2 ingreso document, and Sellar seals it and asserts an empty
 * message and a verifying seal. Other tests cover addenda, 2.2 input, QR and amount-in-words
 * output, XSD validation and error codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// 005 RENRIREX through RENRIREX.GeneraCFDI with the test CSD; each seal is
    /// checked against the original string with the certificate's public key.
    /// </summary>
    public class RENRIREXTests
    {

        /// <summary>Comprobante, emisor y receptor de un CFDI 3.2 de ingreso con un concepto.</summary>
        static RENRIREX.GeneraCFDI Cfdi(string tipo = "ingreso", string certificado = "csd.cer")
        {
            // A new generator on each call keeps the nodes and error state of one test out of the
            // next, and callers add more nodes to the returned instance before sealing.
            var g = new RENRIREX.GeneraCFDI();
            // The certificate goes in first. The caducado test shows that agregarCertificado
            // itself sets 503 for an expired file, so the default name keeps the other tests on a
            // valid CSD.
            g.agregarCertificado(Archivo(certificado));
            // Subtotal 1000 and total 1160 are the single concept (2 × 500) plus the 160 of IVA at
            // 16 % that Impuestos adds. Serie "A" and folio "17" are not in the expected original
            // string, but version, fecha, forma de pago, amounts, "1", MXN, tipo, "01" and "64000"
            // are.
            g.agregarComprobante("3.2", "A", "17", Fecha, "PAGO EN UNA SOLA EXHIBICION", "", 1000, 0, "", "1", "MXN", 1160,
                tipo, "01", "64000", "");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE");
            // Empty address fields are dropped from the original string: only Av. Juárez, 10,
            // Centro, Monterrey, Nuevo León, México and 64000 appear there.
            g.agregarDomicilioFiscal("Av. Juárez", "10", "", "Centro", "", "", "Monterrey", "Nuevo León", "México", "64000");
            g.agregarRegimenFiscal("601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL");
            g.agregarConcepto(2, "PIEZA", "ART-1", "Artículo", 500, 1000);
            return g;
        }

        /// <summary>
        /// Adds the tax node after the concepts: 0 withheld and 160 transferred, with one IVA
        /// transfer at 16 % of 1000. In the original string this gives IVA|16|160|160, where the
        /// last value is the total transferred.
        /// </summary>
        static void Impuestos(RENRIREX.GeneraCFDI g)
        {
            g.agregarImpuestos(0, 160);
            g.agregarTraslado("IVA", 16, 160);
        }

        /// <summary>The seal must verify (RSA-SHA1) over the original string with the CSD's public key.</summary>
        static void SelloValido(string xml, string cadena)
        {
            // Verificar gets both the XML and the expected original string, with SHA-1 as the
            // digest of a 3.2 seal.
            Sello.Verificar(xml, cadena, HashAlgorithmName.SHA1);
        }

        [Fact]
        public void Cfdi32_construido_y_sellado_en_sus_formas()
        {
            var g = Cfdi();
            Impuestos(g);
            // generaXML reads the key file, decrypts it with Clave and seals it, filling the
            // CadenaOriginal and Xml that the next asserts read.
            g.generaXML(Archivo("csd.key"), Clave);
            Assert.Equal("", g.MensajeError);
            // The string starts and ends with a double bar and lists only non-empty values in node
            // order: comprobante, emisor, domicilio, régimen, receptor, concepto, then taxes.
            Assert.Equal("||3.2|" + Fecha + "|ingreso|PAGO EN UNA SOLA EXHIBICION|1000|1|MXN|1160|01|64000|EKU9003173C9|ESCUELA KEMPER URGATE|Av. Juárez|10|Centro|Monterrey|Nuevo León|México|64000|601|XAXX010101000|PUBLICO EN GENERAL|2|PIEZA|ART-1|Artículo|500|1000|IVA|16|160|160||", g.CadenaOriginal);
            SelloValido(g.Xml, g.CadenaOriginal);

            // Base64 forms: certificate and key given as Base64; the same original string comes back.
            var b = new RENRIREX.GeneraCFDI();
            b.agregarCertificadoBase64(Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.cer"))));
            var otro = Cfdi();
            Impuestos(otro);
            // generaXMLBase64 takes the key bytes as Base64 instead of a path, and the original
            // string must match the file-based one exactly.
            otro.generaXMLBase64(Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.key"))), Clave);
            Assert.Equal(g.CadenaOriginal, otro.CadenaOriginal);

            // Re-seal: a changed folio gives a new valid seal over the same original string (SAT's has no serie nor folio).
            var r = new RENRIREX.GeneraCFDI();
            // The sealed XML has its folio changed from 17 to 18 and is sealed again from the
            // Base64 certificate and key.
            r.resellarXMLBase64(g.Xml.Replace("folio=\"17\"", "folio=\"18\""), Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.cer"))),
                Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.key"))), Clave, "");
            Assert.Equal("", r.MensajeError);
            // Folio is read back from the XML that was passed in, so it reports 18.
            Assert.Equal("18", r.Folio);
            // The folio is not part of this original string, so the string stays equal while the
            // new seal still has to verify.
            Assert.Equal(g.CadenaOriginal, r.CadenaOriginal);
            SelloValido(r.Xml, r.CadenaOriginal);

            // GenerarCO from a stream gives the same original string.
            var c = new RENRIREX.GeneraCFDI();
            // GenerarCO only rebuilds the original string from a stream of the XML and does not
            // seal it.
            c.GenerarCO(new MemoryStream(Encoding.UTF8.GetBytes(r.Xml)), "");
            Assert.Equal(r.CadenaOriginal, c.CadenaOriginal);

            // A second receptor is ignored and leaves the document as it was.
            var dos = Cfdi();
            // A second agregarReceptor adds nothing: the original string equals g's, with PUBLICO
            // EN GENERAL and no OTRO.
            dos.agregarReceptor("XAXX010101000", "OTRO");
            Impuestos(dos);
            dos.generaXML(Archivo("csd.key"), Clave);
            Assert.Equal(g.CadenaOriginal, dos.CadenaOriginal);
        }

        /// <summary>Builds, seals and checks; returns the generator.</summary>
        static RENRIREX.GeneraCFDI Sellar(RENRIREX.GeneraCFDI g)
        {
            // Expects g to hold its nodes and taxes already. It returns g so a caller can read a
            // property straight away, as in Sellar(n).EsNomina.
            g.generaXML(Archivo("csd.key"), Clave);
            Assert.Equal("", g.MensajeError);
            SelloValido(g.Xml, g.CadenaOriginal);
            return g;
        }

        [Fact]
        public void Nomina11()
        {
            // The payroll receipt is built on an egreso comprobante, and the Nómina node is added
            // after the taxes.
            var g = Cfdi("egreso");
            Impuestos(g);
            // Empty arguments are dropped from the string: after Ventas it goes straight to
            // 2020-01-01, and after Base straight to quincenal.
            g.agregarNomina("1.1", "B5510768108", "120", "XEXX010101HNEXXXA4", 2, "12345678901", "2026-12-15", "2026-12-01", "2026-12-15", 15,
                "Ventas", "", "", "2020-01-01", 309, "Vendedor", "Base", "", "quincenal", 500, "1", 520);
            g.agregarPercepciones(1000, 0);
            // The integer tipo 1 appears in the string as 001, followed by the clave 001, which
            // gives |001|001|Sueldo|1000|0|.
            g.agregarPercepcion(1, "001", "Sueldo", 1000, 0);
            g.agregarDeducciones(100, 0);
            g.agregarDeduccion(1, "001", "IMSS", 100, 0);
            Sellar(g);
            Assert.EndsWith("|1.1|B5510768108|120|XEXX010101HNEXXXA4|2|12345678901|2026-12-15|2026-12-01|2026-12-15|15|Ventas|2020-01-01|309|Vendedor|Base|quincenal|500|1|520|1000|0|001|001|Sueldo|1000|0|100|0|001|001|IMSS|100|0||", g.CadenaOriginal);

            // A start date that is not a date is refused with 211.
            var f = Cfdi("egreso");
            Impuestos(f);
            f.agregarNomina("1.1", "B5510768108", "120", "XEXX010101HNEXXXA4", 2, "12345678901", "2026-12-15", "2026-12-01", "2026-12-15", 15,
                "Ventas", "", "", "2020-13-45", 309, "Vendedor", "Base", "", "quincenal", 500, "1", 520);
            // Month 13 and day 45 make the start date invalid, and agregarNomina sets 211 at once
            // with no sealing involved.
            Assert.Equal(211, f.CodigoError);

            // A CFDI with Nómina 1.2 (read from its layout) is a payroll one too.
            var n = new RENRIREX.GeneraCFDI();
            // The layout's {FECHA} placeholder is replaced with the shared test date before
            // leerLayout parses it, and the certificate goes in as Base64.
            n.leerLayout(File.ReadAllText(Archivo("renrirex_layout/nomina12.txt")).Replace("{FECHA}", Fecha), B64("csd.cer"));
            // EsNomina is true for a Nómina 1.2 read from a layout, not only for the 1.1 built by
            // agregarNomina.
            Assert.True(Sellar(n).EsNomina);
        }

        [Fact]
        public void Otros_complementos_en_la_cadena_original()
        {
            var g = Cfdi();
            Impuestos(g);
            // Version 1.0, 0 withheld and 20 transferred, then one ISH transfer of 20 at rate 2.
            // These follow the 160 of IVA and come before the legends in the expected tail.
            g.agregarImpuestosLocales("1.0", 0, 20);
            g.agregarTrasladosLocales("ISH", 2, 20);
            g.agregarLeyendasFiscales("1.0");
            // The two empty leading arguments are dropped, so only the legend text follows the 1.0
            // version in the string.
            g.agregarLeyenda("", "", "Bienes que se destinan a permanecer en la región");
            Sellar(g);
            Assert.EndsWith("|160|1.0|0|20|ISH|2|20|1.0|Bienes que se destinan a permanecer en la región||", g.CadenaOriginal);
        }

        [Fact]
        public void Detallista()
        {
            var g = Cfdi();
            Impuestos(g);
            // Only AMC8.1, the order number and date, the buyer and seller codes and PROV-9 reach
            // the original string, and the tail ends with three bars.
            g.agregarDetallista("SimpleInvoiceType", "1.3.1", "AMC8.1", "ORIGINAL");
            g.agregarRequestForPaymentIdentification("INVOICE");
            g.agregarOrderIdentification("ON", "PO-77", "2026-12-01");
            g.agregarAdditionalInformation("ATZ", "REF-1");
            g.agregarBuyer("0007504000003", "Compras");
            g.agregarSeller("0007504000010", "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY", "PROV-9");
            g.agregarLineItem("SimpleInvoiceLineItemType", 1, "7501234567890");
            Sellar(g);
            Assert.EndsWith("|160|AMC8.1|PO-77|2026-12-01|0007504000003|0007504000010|PROV-9|||", g.CadenaOriginal);

            // A discount percentage that is not a name token is refused with 262.
            var p = Cfdi();
            p.agregarDetallista("SimpleInvoiceType", "1.3.1", "AMC8.1", "ORIGINAL");
            p.agregarRequestForPaymentIdentification("INVOICE");
            p.agregarAdditionalInformation("ATZ", "REF-1");
            p.agregarBuyer("0007504000003", "Compras");
            // "5 %" contains a space and a percent sign, so it fails the name-token rule and
            // CodigoError becomes 262 before any seal.
            p.agregarPaymentTerms("DATE_OF_INVOICE", "", "", "", "", "SANCTION", "5 %");
            Assert.Equal(262, p.CodigoError);
        }

        [Fact]
        public void Addenda_fuera_del_sello_y_de_vuelta_tras_el_timbre()
        {
            var g = Cfdi();
            Impuestos(g);
            // The stored addenda is the element followed by the closing tag of the CFDI.
            const string addenda = "<cfdi:Addenda><Pedido numero=\"77\"/></cfdi:Addenda></cfdi:Comprobante>";
            // The stored addenda is left out of the seal and the original string, and it is
            // appended as given right after the closing Impuestos element.
            g.AgregarAddenda(addenda);
            Sellar(g);
            Assert.EndsWith("</cfdi:Impuestos>" + addenda, g.Xml);
            Assert.DoesNotContain("77", g.CadenaOriginal);

            // QuitarAddenda leaves a complete CFDI without the addenda. PegarAddenda takes that
            // XML as Base64 and rebuilds the sealed XML exactly from the addenda g holds.
            string sinAddenda = g.QuitarAddenda(g.Xml);
            Assert.DoesNotContain("Addenda", sinAddenda);
            Assert.Equal(g.Xml, g.PegarAddenda(Convert.ToBase64String(Encoding.UTF8.GetBytes(sinAddenda))));

            // An addenda with unprefixed tags is taken out the same way and put back with the prefix.
            var u = new RENRIREX.GeneraCFDI();
            // A fresh instance removes unprefixed Addenda tags to the same result, then restores
            // them with the cfdi: prefix from what it removed.
            Assert.Equal(sinAddenda, u.QuitarAddenda(g.Xml.Replace("cfdi:Addenda>", "Addenda>")));
            Assert.Equal(g.Xml, u.PegarAddenda(Convert.ToBase64String(Encoding.UTF8.GetBytes(sinAddenda))));

            // Re-sealing the CFDI without its addenda puts the stored one back once.
            var r = new RENRIREX.GeneraCFDI();
            r.AgregarAddenda(addenda);
            // The addenda is stored before re-sealing the XML without it, and equality with g.Xml
            // shows it is appended exactly once.
            r.resellarXMLBase64(sinAddenda, B64("csd.cer"), B64("csd.key"), Clave, "");
            Assert.Equal(g.Xml, r.Xml);
        }

        [Fact]
        public void Cfdi22_reconstruido_como_32_y_guardado()
        {
            string cer = Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.cer")));
            // A CFDI 2.2 with unprefixed elements and the test certificate embedded as Base64.
            // leerCFDI22 rebuilds it as a document that can then be sealed.
            string cfdi22 = "<Comprobante version=\"2.2\" serie=\"B\" folio=\"5\" fecha=\"" + Fecha + "\" formaDePago=\"PAGO EN UNA SOLA EXHIBICION\" certificado=\"" + cer +
                "\" subTotal=\"100\" total=\"116\" tipoDeComprobante=\"ingreso\" metodoDePago=\"01\" LugarExpedicion=\"64000\">" +
                "<Emisor rfc=\"EKU9003173C9\" nombre=\"EMISOR\"><DomicilioFiscal calle=\"Juárez\" municipio=\"Monterrey\" estado=\"NL\" pais=\"México\" codigoPostal=\"64000\"/><ExpedidoEn pais=\"México\"/><RegimenFiscal Regimen=\"601\"/></Emisor>" +
                "<Receptor rfc=\"XAXX010101000\" nombre=\"RECEPTOR\"><Domicilio pais=\"México\"/></Receptor>" +
                "<Conceptos><Concepto cantidad=\"1\" unidad=\"CAJA\" noIdentificacion=\"SKU-9\" descripcion=\"Caja\" valorUnitario=\"100\" importe=\"100\"/></Conceptos>" +
                "<Impuestos totalImpuestosTrasladados=\"16\"><Traslados><Traslado impuesto=\"IVA\" tasa=\"16\" importe=\"16\"/></Traslados></Impuestos></Comprobante>";
            var g = new RENRIREX.GeneraCFDI();
            g.leerCFDI22(cfdi22);
            Sellar(g);
            Assert.Contains("<cfdi:Concepto cantidad=\"1\" unidad=\"CAJA\" noIdentificacion=\"SKU-9\" descripcion=\"Caja\"", g.Xml);
            // The concept 1 × 100 = 100 and IVA 16 on it appear, with 16 twice: once as the
            // transfer and once as the total transferred.
            Assert.Contains("|1|CAJA|SKU-9|Caja|100|100|IVA|16|16|16||", g.CadenaOriginal);

            // CreateDirectory does nothing when the folder exists, so repeated runs overwrite
            // B5.xml.
            string carpeta = Path.Combine(Path.GetTempPath(), "renrirex");
            Directory.CreateDirectory(carpeta);
            g.escribirXML(g.Xml, carpeta, "B5.xml");
            var guardado = new XmlDocument();
            guardado.Load(Path.Combine(carpeta, "B5.xml"));
            // Reloading the file from disk shows that escribirXML wrote an XML whose root still
            // carries folio 5 from the 2.2 input.
            Assert.Equal("5", guardado.DocumentElement.GetAttribute("folio"));
        }

        [Fact]
        public void Qr_e_importe_en_letras()
        {
            var g = new RENRIREX.GeneraCFDI();
            // A PNG starts with the bytes 0x89 P N G, and that is all this checks of the QR image.
            byte[] png = g.GeneraQrCode("EKU9003173C9", "XAXX010101000", 1160, "ad662d33-6934-459c-a128-bdf0393e0f44");
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4).ToArray());
            // The second argument picks the wording: 1 gives PESOS and M.N., 2 gives DOLARES
            // AMERICANOS and USD. Cents of 0.5 show as 50/100, and a whole number as 00/100.
            Assert.Equal("(UN MIL CIENTO SESENTA PESOS 50/100 M.N.)", g.NumeroALetras(1160.5, 1));
            Assert.Equal("(DOS MILLONES TRESCIENTOS UNO DOLARES AMERICANOS 00/100 USD.)", g.NumeroALetras(2000301, 2));
        }

        [Fact]
        public void Xsd_valida_genera_clases_y_lee_xml()
        {
            string xsd = Archivo("renrirex/pedido.xsd");
            var lector = new XSDTraductor.clsObjetos.clsLectorXML();

            // ValidarXml loads the local XSD named by the XML's schemaLocation.
            Func<XmlDocument> pedido = () =>
            {
                var doc = lector.LeerXml(Archivo("renrirex/pedido.xml"));
                // Points schemaLocation at the local xsd path so ValidarXml loads that file.
                doc.DocumentElement.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://ejemplo.mx/pedido " + xsd);
                return doc;
            };
            var admin = new XSDTraductor.clsObjetos.XSDAdmin();
            admin.ValidarXml(pedido());
            Assert.Empty(admin.Errores.Mensajes);

            var malo = pedido();
            // Three faults at once: moneda outside its list, folio removed, and a clave not
            // matching [A-Z]{3}-[0-9]+. The expected messages list the missing attribute first.
            malo.DocumentElement.SetAttribute("moneda", "ZZZ");
            malo.DocumentElement.RemoveAttribute("folio");
            ((XmlElement)malo.DocumentElement.FirstChild).SetAttribute("clave", "abc");
            var otro = new XSDTraductor.clsObjetos.XSDAdmin();
            otro.ValidarXml(malo);
            Assert.Equal(new[] {
                "Falta un atributo requerido. Atributo folio (ped:Pedido[@folio]).",
                "El valor no está entre los permitidos por el esquema. Atributo moneda (ped:Pedido[@moneda]).",
                "El valor no cumple el patrón del esquema. Atributo clave (ped:Pedido/ped:Partida[@clave]): patrón [A-Z]{3}-[0-9]+." }, otro.Errores.Mensajes);

            // AgregarEsquema with the local XSD, then one value checked as the payroll builders do.
            var valores = new XSDTraductor.clsObjetos.XSDAdmin();
            valores.AgregarEsquema(xsd);
            // Checks one value against the attribute named by the path, and EUR, outside the
            // allowed list, gives exactly one message.
            valores.validarValorAtributo("EUR", "ped:Pedido[@moneda]");
            Assert.Single(valores.Errores.Mensajes);

            // ValidarXml after AgregarEsquema keeps the schema's prefixes.
            var cargado = new XSDTraductor.clsObjetos.XSDAdmin();
            cargado.AgregarEsquema(xsd);
            // The document keeps the schemaLocation it was read with, since AgregarEsquema has
            // already loaded the schema.
            cargado.ValidarXml(lector.LeerXml(Archivo("renrirex/pedido.xml")));
            Assert.Empty(cargado.Errores.Mensajes);

            string clase = Path.Combine(Path.GetTempPath(), "Pedido.cs");
            // Generates code from the schema into the temp folder, and only its namespace and a
            // partial Pedido class are checked.
            admin.GenerarAutoClaseEsquema(new[] { xsd }, clase);
            string codigo = File.ReadAllText(clase);
            Assert.Contains("namespace CFDI_GenCodigo", codigo);
            Assert.Contains("public partial class Pedido", codigo);
        }

        [Fact]
        public void Errores_certificado_caducado_llave_y_datos_faltantes()
        {
            // The 503 set by agregarCertificado is still there after Cfdi has added all its other
            // nodes.
            var caducado = Cfdi(certificado: "csd_caducado.cer");
            Assert.Equal(503, caducado.CodigoError);
            Assert.Equal("Error al leer el certificado: El certificado ha caducado", caducado.MensajeError);

            // The licence flag skips the date check; the tests open it through reflection.
            var conClave = new RENRIREX.GeneraCFDI();
            // Sets the private instance field before the certificate goes in, and with it true the
            // same expired file loads with no message.
            typeof(RENRIREX.GeneraCFDI).GetField("_saltarValidacion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(conClave, true);
            conClave.agregarCertificado(Archivo("csd_caducado.cer"));
            Assert.Equal("", conClave.MensajeError);

            var llave = Cfdi();
            Impuestos(llave);
            // A wrong password gives 502 and leaves Xml empty.
            llave.generaXML(Archivo("csd.key"), "otra clave");
            Assert.Equal(502, llave.CodigoError);
            Assert.Equal("", llave.Xml);

            // A key that is not the certificate's: 508 and no seal.
            var otra = Cfdi();
            Impuestos(otra);
            // A key that decrypts with Clave but does not match the certificate gives 508, and
            // both Xml and SelloEmisor stay empty.
            otra.generaXML(Archivo("otra.key"), Clave);
            Assert.Equal(508, otra.CodigoError);
            Assert.Equal("Error al validar la correspondencia entre Cert y Key: No hay correspondencia entre la llave privada y el certificado", otra.MensajeError);
            Assert.Equal("", otra.Xml + otra.SelloEmisor);

            var sinRfc = new RENRIREX.GeneraCFDI();
            sinRfc.agregarCertificado(Archivo("csd.cer"));
            sinRfc.agregarComprobante("3.2", "A", "1", Fecha, "PAGO", "", 10, 0, "", "", "MXN", 10, "ingreso", "01", "64000", "");
            // An empty emisor RFC is refused with 102 as soon as the node is added.
            sinRfc.agregarEmisor("", "EMISOR");
            Assert.Equal(102, sinRfc.CodigoError);

            var moneda = new RENRIREX.GeneraCFDI();
            moneda.agregarCertificado(Archivo("csd.cer"));
            // PESOS is not a catalogue currency code, unlike MXN, and the message names the
            // Comprobante node and the Moneda field.
            moneda.agregarComprobante("3.2", "A", "1", Fecha, "PAGO", "", 10, 0, "", "", "PESOS", 10, "ingreso", "01", "64000", "");
            Assert.Equal("Parámetro incorrecto en el Nodo Comprobante: El campo Moneda no se encuentra en el catálogo del SAT.", moneda.MensajeError);
        }
    }
}
