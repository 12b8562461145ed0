using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// 006 CYVEVIK: certificate, CFDI 3.3, PDF, QR and saved XML through CYVEVIK.GeneraCFDI with the test CSD; each seal is
    /// checked (RSA-SHA256) against the original string with the certificate's public key.
    /// </summary>
    public class CYVEVIKTests
    {

        /// <summary>Comprobante, emisor, receptor y un concepto de un CFDI 3.3 de ingreso.</summary>
        static CYVEVIK.GeneraCFDI Cfdi(string certificado = "csd.cer")
        {
            var g = new CYVEVIK.GeneraCFDI();
            if (certificado != null) g.agregarCertificado(Archivo(certificado));
            g.agregarComprobante33("A", "17", "2026-12-13T10:00:00", "01", "Contado", 1000, 0, "MXN", "", 1060, "I", "PUE", "64000", "");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE", "601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
            g.agregarConcepto("01010101", "ART-1", 2, "H87", "Pieza", "Artículo", 500, 1000, 0);
            return g;
        }

        /// <summary>The seal must verify (RSA-SHA256) over the original string with the CSD's public key.</summary>
        static void SelloValido(string xml, string cadena)
        {
            Sello.Verificar(xml, cadena, HashAlgorithmName.SHA256);
        }

        [Fact]
        public void Cfdi33_construido_y_sellado_y_resellado()
        {
            var g = new CYVEVIK.GeneraCFDI();
            g.agregarCertificadoBase64(B64("csd.cer"));
            g.agregarComprobante33("A", "17", "2026-12-13T10:00:00", "01", "Contado", 1000, 0, "MXN", "", 1060, "I", "PUE", "64000", "");
            g.agregarCfdiRelacionados("04");
            g.agregarCfdiRelacionado("5FB2822E-396D-4725-8521-CDC4BDD20CCF");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE", "601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
            g.agregarConcepto("01010101", "ART-1", 2, "H87", "Pieza", "Artículo", 500, 1000, 0);
            g.agregarImpuestoConceptoTraslado(1000, "002", "Tasa", 0.16, 160);
            g.agregarImpuestoConceptoRetenido(1000, "001", "Tasa", 0.10, 100);
            g.agregarCuentaPredial("123456");
            g.agregarImpuestos(100, 160);
            g.agregarRetencion("001", 100);
            g.agregarTraslado("002", "Tasa", 0.16, 160);
            g.GenerarXMLBase64(B64("csd.key"), Clave);
            Assert.Equal("", g.MensajeError);
            // Anexo 20 order: comprobante, related CFDI, emisor, receptor, concept with its transfers,
            // withholdings and CuentaPredial, then the CFDI's withholdings and transfers with their totals.
            Assert.Equal("||3.3|A|17|2026-12-13T10:00:00|01|30001000000500003416|Contado|1000.00|MXN|1060.00|I|PUE|64000|04|5FB2822E-396D-4725-8521-CDC4BDD20CCF" +
                "|EKU9003173C9|ESCUELA KEMPER URGATE|601|XAXX010101000|PUBLICO EN GENERAL|G03|01010101|ART-1|2.00|H87|Pieza|Artículo|500.00|1000.00" +
                "|1000.00|002|Tasa|0.160000|160.00|1000.00|001|Tasa|0.100000|100.00|123456|001|100.00|100.00|002|Tasa|0.160000|160.00|160.00||", g.CadenaOriginal);
            SelloValido(g.Xml, g.CadenaOriginal);

            // File forms (GeneraXML) give the same original string.
            var f = Cfdi();
            f.agregarImpuestoConceptoTraslado(1000, "002", "Tasa", 0.16, 160);
            f.GeneraXML(Archivo("csd.key"), Clave);
            Assert.Equal("", f.MensajeError);
            SelloValido(f.Xml, f.CadenaOriginal);

            // Re-seal: a changed folio gives a new original string and a new valid seal.
            var r = new CYVEVIK.GeneraCFDI();
            r.ResellarXMLBase64(g.Xml.Replace("Folio=\"17\"", "Folio=\"18\""), B64("csd.cer"), B64("csd.key"), Clave, "");
            Assert.Equal("", r.MensajeError);
            Assert.Equal("18", r.Folio);
            Assert.Equal(g.CadenaOriginal.Replace("|A|17|", "|A|18|"), r.CadenaOriginal);
            SelloValido(r.Xml, r.CadenaOriginal);

            // GenerarCO + GenerarSello on the saved XML give the same original string and seal.
            string carpeta = Path.Combine(Path.GetTempPath(), "cyvevik");
            Directory.CreateDirectory(carpeta);
            g.EscribirXML(g.Xml, carpeta, "guardado");
            var s = new CYVEVIK.GeneraCFDI();
            s.agregarCertificado(Archivo("csd.cer"));
            using (var xml = File.OpenRead(Path.Combine(carpeta, "guardado.xml"))) s.GenerarCO(xml);
            s.GenerarSello(B64("csd.key"), Clave);
            Assert.Equal(g.CadenaOriginal, s.CadenaOriginal);
            Assert.Equal(new XmlDocument { InnerXml = g.Xml }.DocumentElement.GetAttribute("Sello"), s.SelloEmisor);
        }

        [Fact]
        public void Errores_certificado_llave_y_secuencia()
        {
            // Without a certificate the comprobante is refused with 311.
            var g = Cfdi(null);
            Assert.Equal(311, g.CodigoError);

            var c = Cfdi("csd_caducado.cer");
            Assert.Equal(503, c.CodigoError);
            Assert.Contains("caducado", c.MensajeError);

            var k = Cfdi();
            k.GeneraXML(Archivo("csd.key"), "otra");
            Assert.Equal(502, k.CodigoError);
            Assert.Equal("", k.Xml);

            // A key that is not the certificate's: 508 and no seal.
            var o = Cfdi();
            o.GeneraXML(Archivo("otra.key"), Clave);
            Assert.Equal(508, o.CodigoError);
            Assert.Equal("Error al validar la correspondencia entre Cert y Key: No hay correspondencia entre la llave privada y el certificado", o.MensajeError);
            Assert.Equal("", o.Xml + o.SelloEmisor);

            // A CFDI tax line straight after the receptor is out of sequence.
            var s = new CYVEVIK.GeneraCFDI();
            s.agregarCertificado(Archivo("csd.cer"));
            s.agregarComprobante33("A", "17", "2026-12-13T10:00:00", "01", "", 1000, 0, "MXN", "", 1000, "I", "PUE", "64000", "");
            s.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE", "601");
            s.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
            s.agregarTraslado("002", "Tasa", 0.16, 160);
            Assert.Equal(512, s.CodigoError);

            // A CuentaPredial as the last node closes the concept and Conceptos.
            var p = Cfdi();
            p.agregarCuentaPredial("123456");
            p.GeneraXML(Archivo("csd.key"), Clave);
            Assert.Equal("", p.MensajeError);
            Assert.EndsWith("|1000.00|123456||", p.CadenaOriginal);
            SelloValido(p.Xml, p.CadenaOriginal);

            // A concept after one that ends with its CuentaPredial closes that concept first.
            var d = Cfdi();
            d.agregarCuentaPredial("123456");
            d.agregarConcepto("01010101", "ART-2", 1, "H87", "Pieza", "Otro", 500, 500, 0);
            d.GeneraXML(Archivo("csd.key"), Clave);
            Assert.Equal("", d.MensajeError);
            Assert.EndsWith("|1000.00|123456|01010101|ART-2|1.00|H87|Pieza|Otro|500.00|500.00||", d.CadenaOriginal);
            SelloValido(d.Xml, d.CadenaOriginal);

            // A Detallista purchase number that is not a name token is refused with 256.
            var n = Cfdi();
            n.agregarDetallista("", "", "AMC8.1", "ORIGINAL");
            n.agregarRequestForPaymentIdentification("INVOICE");
            n.agregarOrderIdentification("ON", "PO 77", "");
            Assert.Equal(256, n.CodigoError);
        }

        [Fact]
        public void Pdf_qr_importe_en_letras_y_valor()
        {
            var g = Cfdi();
            g.GeneraXML(Archivo("csd.key"), Clave);
            string sello = new XmlDocument { InnerXml = g.Xml }.DocumentElement.GetAttribute("Sello");
            // A stamp as a PAC adds it.
            string timbrado = g.Xml.Replace("</cfdi:Comprobante>", "<cfdi:Complemento><tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" " +
                "Version=\"1.1\" UUID=\"AD662D33-6934-459C-A128-BDF0393E0F44\" FechaTimbrado=\"2026-12-13T10:01:00\" RfcProvCertif=\"SPR190613I52\" " +
                "SelloCFD=\"" + sello + "\" NoCertificadoSAT=\"30001000000500003416\" SelloSAT=\"QUJD\" /></cfdi:Complemento></cfdi:Comprobante>");
            string carpeta = Path.Combine(Path.GetTempPath(), "cyvevik");
            Directory.CreateDirectory(carpeta);
            string xml = Path.Combine(carpeta, "timbrado.xml"), reporte = Path.Combine(carpeta, "Factura33.rpt"), pdf = Path.Combine(carpeta, "reporte.pdf");
            File.WriteAllText(xml, timbrado);
            File.WriteAllText(reporte, "");

            var v = new CYVEVIK.GeneraCFDI();
            v.GenerarPdf(xml, "", true, "Pago único", "8181818181", "ventas@example.com", pdf, reporte);
            Assert.Equal("", v.MensajeError);
            // The Crystal Reports stand-in writes the report's DataSet where the PDF goes.
            var datos = new System.Data.DataSet();
            datos.ReadXml(pdf);
            var comprobante = datos.Tables["Comprobante"].Rows[0];
            Assert.Equal("(UN MIL SESENTA PESOS 00/100 M.N.)", comprobante["DineroLetra"]);
            Assert.Equal("8181818181", datos.Tables["Emisor"].Rows[0]["telefono"]);
            Assert.Equal("||1.1|AD662D33-6934-459C-A128-BDF0393E0F44|2026-12-13T10:01:00|SPR190613I52|" + sello + "|30001000000500003416||",
                datos.Tables["TimbreFiscalDigital"].Rows[0]["TimbreFiscal"]);
            byte[] qr = v.ConvertirQrCode("https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?id=AD662D33-6934-459C-A128-BDF0393E0F44&fe="
                + sello.Substring(sello.Length - 8) + "&re=EKU9003173C9&rr=XAXX010101000&tt=0000001060.000000");
            Assert.Equal(Convert.ToBase64String(qr), comprobante["QrCode"]);

            Assert.NotEmpty(v.GenerarPdfCadena(timbrado, new byte[0], true, "", "", "", reporte));
            v.GenerarQrCodeArchivo(Path.Combine(carpeta, "qr.jpg"));
            Assert.Equal(qr, File.ReadAllBytes(Path.Combine(carpeta, "qr.jpg")));
            Assert.Equal("AD662D33-6934-459C-A128-BDF0393E0F44", v.LeerValorXML(timbrado, "UUID", "TimbreFiscalDigital"));
            Assert.Equal("(UN MIL DOSCIENTOS TREINTA Y CUATRO DOLARES AMERICANOS 56/100 USD.)", v.NumeroALetras(1234.56, 2));
        }
    }
}
