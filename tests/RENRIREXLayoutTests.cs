/*
 * Tests that GeneraCFDI builds the same CFDI from typed agregar* calls and from text layouts read
 * by leerLayoutArchivo. Every built CFDI is sealed by generaXMLBase64 with the test key, and the
 * seal is checked against CadenaOriginal through Sello.Verificar with SHA-1. The checks compare
 * whole XML, pieces of the original string, and the codes 50, 500 and 504 that broken rules and
 * layouts give. Nomina builds one payroll that several tests reuse, one of them with bad values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using RENRIREX;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// Nómina 1.2 with its catalog rules and the text layout (INE and Comercio Exterior
    /// included) of RENRIREX.GeneraCFDI, sealed with the test CSD.
    /// </summary>
    public class RENRIREXLayoutTests
    {
        /// <summary>
        /// Both are read once per class; Key goes to generaXMLBase64 with the password 12345678a.
        /// </summary>
        static readonly string Cer = B64("csd.cer");
        static readonly string Key = B64("csd.key");

        /// <summary>
        /// The licence gate (saltarValidacion) stays closed for tests: they open it for themselves
        /// by setting the private flag through reflection, since the product's key is not here.
        /// </summary>
        static GeneraCFDI Nuevo()
        {
            var g = new GeneraCFDI();
            // The name must match the private field exactly; after a rename, GetField returns null
            // and SetValue throws.
            typeof(GeneraCFDI).GetField("_saltarValidacion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g, true);
            return g;
        }

        /// <summary>Reads a layout of tests/data/renrirex_layout (with today's date) through leerLayoutArchivo.</summary>
        static GeneraCFDI Layout(string texto)
        {
            string archivo = Path.GetTempFileName();
            // {FECHA} becomes Fecha before reading; the temp file is deleted afterwards, so only g
            // keeps what was read.
            File.WriteAllText(archivo, texto.Replace("{FECHA}", Fecha));
            var g = Nuevo();
            g.leerLayoutArchivo(archivo, Path.Combine(Datos, "csd.cer"));
            File.Delete(archivo);
            return g;
        }

        static string Texto(string archivo) => File.ReadAllText(Path.Combine(Datos, "renrirex_layout", archivo));

        /// <summary>Seals, then checks the seal of the original string with the certificate's public key.</summary>
        static XmlDocument Sellado(GeneraCFDI g)
        {
            g.generaXMLBase64(Key, "12345678a");
            // CodigoError 0 and an empty MensajeError must hold before the seal check, and both
            // show in the failure message; the owner document is returned for XPath queries.
            Assert.True(g.CodigoError == 0 && g.MensajeError == "", g.CodigoError + " " + g.MensajeError);
            return Sello.Verificar(g.Xml, g.CadenaOriginal, HashAlgorithmName.SHA1).OwnerDocument;
        }

        /// <summary>The payroll of nomina12.txt through the typed calls (descuento = deducciones).</summary>
        static GeneraCFDI Nomina(string claveEntFed = "NLE", double total = 7630)
        {
            // With the defaults, total 7630 = 8150 percepciones + 80 otros pagos - 600
            // deducciones; subtotal 8230 = 8150 + 80, and the 600 discount equals the deductions.
            var g = Nuevo();
            g.agregarCertificadoBase64(Cer);
            g.agregarComprobante("3.2", "N", "7", Fecha, "En una sola exhibición", "", 8230, 600, "", "", "MXN", total, "egreso", "NA", "64000", "");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE");
            g.agregarRegimenFiscal("601");
            g.agregarReceptor("XOJI740919U48", "JUAN PEREZ");
            g.agregarConcepto(1, "ACT", "", "Pago de nómina", 8230, 8230);
            g.agregarImpuestos(0, 0);
            // TipoNomina comes from looking up the description "Nómina ordinaria" in c_TipoNomina,
            // and the tests expect "O".
            g.agregarNomina12("1.2", g.buscarClaveCatalogo("c_TipoNomina", "Nómina ordinaria"), "2026-12-15", "2026-12-01", "2026-12-15", "15", "8150", "600", "80");
            g.agregarNominaEmisor12("", "", "EKU9003173C9");
            g.agregarNominaReceptor12("XOJI740919HJCXXX09", "", "", "", "09", "", "01", "09", "120", "", "", "", "04", "", "", "", "", claveEntFed);
            g.agregarNominaReceptorSubContratacion12("EKU9003173C9", "100");
            // 8150 is the sum of the five Percepcion amounts below: 5000 + 100 + 50 + 1000 + 2000.
            g.agregarNominaPercepciones12("5150", "2000", "1000", "8150", "0");
            g.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "5000", "0");
            g.agregarNominaPercepcionesPercepcion12("019", "019", "Horas extra", "100", "0");
            g.agregarNominaPercepcionesPercepcionHorasExtra12("1", "01", "2", "100");
            g.agregarNominaPercepcionesPercepcion12("045", "045", "Acciones", "50", "0");
            g.agregarNominaPercepcionesPercepcionAccionesOTitulos12("10", "5");
            g.agregarNominaPercepcionesPercepcion12("039", "039", "Jubilación", "1000", "0");
            g.agregarNominaPercepcionesJubilacionPensionRetiro12("1000", "", "", "1000", "0");
            g.agregarNominaPercepcionesPercepcion12("022", "022", "Prima de antigüedad", "2000", "0");
            g.agregarNominaPercepcionesSeparacionIndemnizacion12("2000", "5", "10000", "2000", "0");
            // 200 and 400 match the Incapacidad and ISR deductions below.
            g.agregarNominaDeducciones12("200", "400");
            g.agregarNominaDeduccionesDeduccion12("002", "002", "ISR", "400");
            g.agregarNominaDeduccionesDeduccion12("006", "006", "Incapacidad", "200");
            // Each OtroPago is followed by its own detail; 50 + 30 gives the 80 of otros pagos.
            g.agregarNominaOtrosPagosOtroPago12("002", "002", "Subsidio al empleo", "50");
            g.agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12("50");
            g.agregarNominaOtrosPagosOtroPago12("004", "004", "Compensación", "30");
            g.agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12("100", "2025", "70");
            g.agregarNominaIncapacidadesIncapacidad12("1", "02", "200");
            return g;
        }

        [Fact]
        public void Nomina12_con_otro_complemento_en_el_mismo_Complemento()
        {
            var g = Nomina();
            // INE is added after the payroll; the test expects both inside one Complemento, with
            // INE first in the original string.
            g.agregarIne("1.0", "Ordinario", "Ejecutivo Nacional", 10);
            var doc = Sellado(g);

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            ns.AddNamespace("ine", "http://www.sat.gob.mx/ine");
            ns.AddNamespace("n", "http://www.sat.gob.mx/nomina12");
            Assert.Equal(1, doc.SelectNodes("//cfdi:Complemento", ns).Count);
            Assert.NotNull(doc.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/ine:INE[@IdContabilidad='10']", ns));
            var nomina = doc.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/n:Nomina", ns);
            Assert.Equal("O", nomina.Attributes["TipoNomina"].Value);
            Assert.Contains("|1.0|Ordinario|Ejecutivo Nacional|10|1.2|O|2026-12-15|", g.CadenaOriginal);
            Assert.EndsWith("|2|100|045|045|Acciones|50|0|10|5|039|039|Jubilación|1000|0|022|022|Prima de antigüedad|2000|0|1000|1000|0|2000|5|10000|2000|0|200|400|002|002|ISR|400|006|006|Incapacidad|200|002|002|Subsidio al empleo|50|50|004|004|Compensación|30|100|2025|70|1|02|200||", g.CadenaOriginal);
        }

        [Fact]
        public void Layout_da_el_mismo_XML_que_las_llamadas()
        {
            // INE 1.1 with an entity, local taxes, a concept with customs data, the receptor's e-mail.
            var l = Layout(Texto("factura_ine.txt"));
            // The layout invoice is sealed first; the same invoice rebuilt by calls must then give
            // byte-equal Xml.
            Sellado(l);
            Assert.Equal("cliente@example.com", l.Correo);

            var g = Nuevo();
            g.agregarCertificadoBase64(Cer);
            // Total 1070 = 1000 - 100 ISR + 160 IVA - 10 local retention + 20 local transfer.
            g.agregarComprobante("3.2", "A", "101", Fecha, "Pago en una sola exhibición", "", 1000, 0, "", "1", "MXN", 1070, "ingreso", "Transferencia", "Monterrey, Nuevo León", "1234");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE");
            g.agregarDomicilioFiscal("Hidalgo", "10", "", "Centro", "Monterrey", "", "Monterrey", "Nuevo León", "México", "64000");
            g.agregarExpedidoEn("Juárez", "5", "", "Centro", "Monterrey", "", "Monterrey", "Nuevo León", "México", "64000");
            g.agregarRegimenFiscal("601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL");
            g.agregarDomicilioReceptor("Reforma", "1", "", "Juárez", "", "", "Cuauhtémoc", "Ciudad de México", "México", "06600");
            g.agregarConcepto(1, "servicio", "S1", "Asesoría", 600, 600);
            g.agregarConceptoIA(2, "pieza", "P1", "Refacción", 200, 400, "16 24 3420 6001234", "2026-12-01", "Nuevo Laredo");
            g.agregarImpuestos(100, 160);
            g.agregarRetencion("ISR", 100);
            g.agregarTraslado("IVA", 16, 160);
            g.agregarIne11("Ordinario", "Ejecutivo Estatal", 0);
            g.agregarEntidad("NLE", "");
            g.agregarIneContabilidad(123);
            g.agregarImpuestosLocales("1.0", 10, 20);
            g.agregarRetencionesLocales("Cedular", 1, 10);
            g.agregarTrasladosLocales("ISH", 2, 20);
            Sellado(g);
            Assert.Equal(g.Xml, l.Xml);
            Assert.Contains("|1.1|Ordinario|Ejecutivo Estatal|NLE|123|1.0|10|20|Cedular|1|10|ISH|2|20||", l.CadenaOriginal);

            // In place of INE 1.1, each block of complementos.txt: Comercio Exterior 1.0, INE 1.0,
            // INE 1.0 of a campaign in two [INE] rows (two entities), Donatarias 1.1, Nómina 1.1 with
            // its Percepcion, Deduccion, Incapacidad and HoraExtra.
            string factura = Texto("factura_ine.txt"), encabezado = factura.Substring(0, factura.IndexOf("[INE11]"));
            // The blocks are split on blank lines after removing \r. Each block replaces the
            // [INE11] tail of the invoice, and esperado is indexed by block, so the file must hold
            // exactly as many blocks as esperado.
            string[] bloques = Texto("complementos.txt").Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.None);
            string[] esperado = {
                "|1.0|2|A1|0|0|18.5|54.05|123456789|987654321|BUYER INC|Main St|100|TX|USA|78040|P1|84099199|2|06|10|21.62|ACME|X1|SN-1|",
                "|1.0|Ordinario|Ejecutivo Nacional|10|", "|1.0|Campaña|JAL|Local|NLE|Local|",
                "|1.1|0123|2026-01-15|Este comprobante ampara un donativo|",
                "|1.1|B5510768108|120|XOJI740919HJCXXX09|2|" };
            for (int i = 0; i < bloques.Length; i++)
            {
                l = Layout(encabezado + bloques[i]);
                Sellado(l);
                Assert.Contains(esperado[i], l.CadenaOriginal);
            }

            // Nómina 1.2: the layout and the typed calls give the same payroll CFDI.
            l = Layout(Texto("nomina12.txt"));
            Sellado(l);
            g = Nomina();
            Sellado(g);
            Assert.Equal(g.Xml, l.Xml);
        }

        [Fact]
        public void Reglas_de_nomina12_catalogo_y_totales_dan_codigo_50()
        {
            // ClaveEntFed "XXX" is not in c_Estado (rule 47) and total is not P + OP - D (69007).
            var g = Nomina("XXX", 7000);
            g.generaXMLBase64(Key, "12345678a");
            // Both broken rules are reported together under the one code 50.
            Assert.Equal(50, g.CodigoError);
            Assert.Contains("(096, regla 47)", g.MensajeError);
            Assert.Contains("(009)", g.MensajeError);
            // A description that c_TipoNomina has no match for gives an empty key.
            Assert.Equal("", g.buscarClaveCatalogo("c_TipoNomina", "Nómina semanal"));

            // Deductions with no descuento in the Comprobante break rule 69008.
            g = Layout(Texto("nomina12.txt").Replace("|8230|600|||MXN|", "|8230|0|||MXN|"));
            g.generaXMLBase64(Key, "12345678a");
            Assert.Equal(50, g.CodigoError);
            Assert.Contains("(007)", g.MensajeError);

            // A Percepcion with no Percepciones before it stops the payroll builders.
            g = Layout(Texto("nomina12.txt").Replace("[Nomina12_Percepciones]", "[Observacion]"));
            g.generaXMLBase64(Key, "12345678a");
            Assert.Equal(50, g.CodigoError);
            Assert.StartsWith("Antes de agregar un elemento 'Percepcion'", g.MensajeError);
        }

        [Fact]
        public void Layout_con_un_campo_faltante_o_una_seccion_desconocida()
        {
            // The subsidy line becomes an Incapacidad line with a single field, which gives code
            // 504; the message quotes the section name with its closing bracket.
            var g = Layout(Texto("nomina12.txt").Replace("[Nomina12_Subsidio]|50", "[Nomina12_Incapacidad]|1"));
            Assert.Equal(504, g.CodigoError);
            Assert.Contains("'Nomina12_Incapacidad]'", g.MensajeError);

            // An unknown section name gives code 500, and the message quotes it.
            g = Layout(Texto("complementos.txt").Replace("[ComercioExt]|", "[Comercio]|"));
            Assert.Equal(500, g.CodigoError);
            Assert.Equal("Opción de LayOut [Comercio] no válida", g.MensajeError);
        }
    }
}
