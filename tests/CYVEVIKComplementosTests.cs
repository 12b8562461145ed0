/*
 * Builds CFDI 3.3 documents through CYVEVIK.GeneraCFDI with complements, the text layout and
 * Nómina 1.2, seals each one with the test key, and checks the seal, the original string and the
 * order of the complement elements. Cfdi lays down the shared comprobante, emisor, receptor and
 * single concept. Ingreso and Nomina add taxes or payroll on top of that. Sellado generates and
 * verifies, and Complementos lists what ended up under cfdi:Complemento. Nodes must be added in
 * document order: a child added before its parent leaves an error code on the generator instead of
 * XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// 006 CYVEVIK: complements, Nómina 1.2, text layout, payroll rule checks, through
    /// CYVEVIK.GeneraCFDI with the test CSD; each seal is checked (SHA-256) against the original string.
    /// </summary>
    public class CYVEVIKComplementosTests
    {

        /// <summary>Comprobante, emisor, receptor and one concept of a CFDI 3.3 of the given type.</summary>
        static CYVEVIK.GeneraCFDI Cfdi(string tipo, double subTotal, double descuento, double total, string uso, string clave, string descripcion)
        {
            // Each call builds a new generator, so no test reuses another test's generator state.
            var g = new CYVEVIK.GeneraCFDI();
            // The certificate goes in before the comprobante; without it, agregarComprobante33 is
            // refused with 311.
            g.agregarCertificado(Archivo("csd.cer"));
            // The type picks the fields: "I" gives forma de pago "01" and "N" gives "99". "P"
            // leaves forma and método de pago empty and uses currency "XXX". Every other type uses
            // "MXN" and "PUE".
            g.agregarComprobante33("A", "7", "2026-12-14T10:00:00", tipo == "I" ? "01" : tipo == "N" ? "99" : "", "", subTotal, descuento, tipo == "P" ? "XXX" : "MXN", "", total,
                tipo, tipo == "P" ? "" : "PUE", "64000", "");
            g.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE", "601");
            g.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", uso);
            // Quantity 1 makes unit value and amount both subTotal, and descuento rides on the
            // concept. In Nomina, 5000 less the 500 discount gives the 4500 total. The unit is
            // "H87" only for ingreso.
            g.agregarConcepto(clave, "", 1, tipo == "I" ? "H87" : "ACT", "", descripcion, subTotal, subTotal, descuento);
            return g;
        }

        static CYVEVIK.GeneraCFDI Ingreso()
        {
            // Worked totals: 1000 at a 16% rate adds 160, so the total is 1160.
            var g = Cfdi("I", 1000, 0, 1160, "G03", "01010101", "Artículo");
            // The concept's transfer (base 1000, 0.16, 160) has to agree with the CFDI-level
            // totals (0 withheld, 160 transferred) and with the single transfer that follows.
            g.agregarImpuestoConceptoTraslado(1000, "002", "Tasa", 0.16, 160);
            g.agregarImpuestos(0, 160);
            g.agregarTraslado("002", "Tasa", 0.16, 160);
            return g;
        }

        /// <summary>Seals, checks the seal with the CSD's public key and returns the parsed CFDI.</summary>
        static XmlElement Sellado(CYVEVIK.GeneraCFDI g)
        {
            // Failures do not throw; they are left in CodigoError and MensajeError, so the next
            // line puts both into the assertion message.
            g.GeneraXML(Archivo("csd.key"), Clave);
            Assert.True(g.MensajeError == "", g.CodigoError + " " + g.MensajeError);
            return Sello.Verificar(g.Xml, g.CadenaOriginal, HashAlgorithmName.SHA256);
        }

        /// <summary>The names of the complements under cfdi:Complemento, in order.</summary>
        static string Complementos(XmlElement raiz)
        {
            // The indexer takes the first cfdi:Complemento. Only element children count, and their
            // Name keeps the prefix, e.g. "pago10:Pagos".
            return string.Join(" ", raiz["cfdi:Complemento"].ChildNodes.OfType<XmlElement>().Select(e => e.Name));
        }

        /// <summary>INE 1.1 with one entity and its accounting id, then Comercio Exterior 1.1 with every node.</summary>
        static void IneYComercioExterior(CYVEVIK.GeneraCFDI g)
        {
            // agregarEntidad and agregarIneContabilidad nest under the INE opened here, so they
            // must follow it in this order.
            g.agregarIne11("Ordinario", "Ejecutivo Estatal", 0);
            g.agregarEntidad("NLE", "Local");
            g.agregarIneContabilidad(12);
            // TipoCambio 20.5 appears as 20.500000 in the original string, and the 48.78 total
            // equals the goods' 2 × 24.39.
            g.agregarComercioExterior11("", "2", "A1", "0", "", "", "CIF", "0", "", 20.5, 48.78);
            g.agregarComercioExterior11Emisor("");
            g.agregarComercioExterior11Receptor("123456789");
            g.agregarComercioExterior11Destinatario("123456789", "Destino", "Main St", "1", "", "", "", "", "", "TX", "USA", "75001");
            g.agregarComercioExterior11Mercancia("ART-1", "8471300100", 2, "06", 24.39, 48.78);
            g.agregarComercioExterior11MercanciaDescripcionesEspeciales("Marca", "M1", "", "S1");
        }

        [Fact]
        public void Cada_complemento_tras_otro_cierra_y_sella()
        {
            // Every complement is added once, in a row. Child calls such as
            // agregarRetencionesLocales or agregarCargo fill the complement most recently opened.
            var g = Ingreso();
            g.agregarImpuestosLocales("1.0", 10, 20);
            g.agregarRetencionesLocales("ISN", 1, 10);
            g.agregarTrasladosLocales("ISH", 2, 20);
            g.agregarDivisas("1.0", "compra");
            g.agregarAerolineas("1.0", 50);
            g.agregarOtrosCargos(30);
            g.agregarCargo("XA", 30);
            g.agregarTurista("1.0", "2026-12-10T08:00:00", "Arribo");
            g.agregarDatosTransito("Aérea", "Pasaporte", "G123", "Canadiense", "Aerolínea", "");
            g.agregarConsumoCombustibles("1.0", "monedero electrónico", "0001", 100, 116);
            g.agregarConceptoConsumoCombustibles("1", "2026-12-09T08:00:00", "EKU9003173C9", "E1", 10, "Magna", "F1", 10, 100);
            g.agregarDeterminado("IVA", 16, 16);
            g.agregarDonatarias("1.1", "123", "2020-01-01", "Donativo");
            g.agregarLeyendasFiscales("1.0");
            g.agregarLeyenda("", "", "Leyenda");
            g.agregarValesDespensa("1.0", "monedero electrónico", "", "0001", 100);
            g.agregarConceptoValesDespensa("1", "2026-12-09T08:00:00", "EKU9003173C9", "PEPJ800101HNLRRN09", "Juan", "12345678901", 100);
            g.agregarNotariosPublicos("1.0");
            g.agregarDescInmueble("01", "Juárez", "10", "", "", "", "", "Monterrey", 19, "MEX", "64000");
            g.agregarDatosOperacion(1, "2026-12-01", 1000, 1000, 160);
            g.agregarDatosNotario("PEPJ800101HNLRRN09", 1, 19, "");
            g.agregarDatosEnajenante("No");
            g.agregarDatosUnEnajenante("Juan", "Pérez", "", "PEPJ800101AB1", "PEPJ800101HNLRRN09");
            g.agregarDatosAdquiriente("No");
            g.agregarDatosUnAdquiriente("Ana", "López", "", "LOAA800101AB1", "");
            g.agregarVehiculoUsados("1.0", 1000, 1000, "0101", "Marca", "Tipo", "2010", "", "", "", 1000, "", "", "");
            g.agregarRegistroFiscal("1.0", "1234567890123456");
            g.agregarDetallista("", "", "AMC8.1", "ORIGINAL");
            g.agregarRequestForPaymentIdentification("INVOICE");
            g.agregarEstadoCuentaCombustible11("Tarjeta", "0001", 100, 116);
            IneYComercioExterior(g);
            var raiz = Sellado(g);

            // The expected order is exactly the order of the agregar calls above, ending with INE
            // and Comercio Exterior from IneYComercioExterior.
            Assert.Equal("implocal:ImpuestosLocales divisas:Divisas aerolineas:Aerolineas tpe:TuristaPasajeroExtranjero consumodecombustibles:ConsumoDeCombustibles "
                + "donat:Donatarias leyendasFisc:LeyendasFiscales valesdedespensa:ValesDeDespensa notariospublicos:NotariosPublicos vehiculousado:VehiculoUsado "
                + "registrofiscal:CFDIRegistroFiscal detallista:detallista ecc11:EstadoDeCuentaCombustible ine:INE cce11:ComercioExterior", Complementos(raiz));
            // Amounts and rates print with two decimals (10 → 10.00, 1 → 1.00). The local taxes
            // are followed directly by Divisas' "1.0|compra", so the two complements sit next to
            // each other in the string.
            Assert.Contains("|1.0|10.00|20.00|ISN|1.00|10.00|ISH|2.00|20.00|1.0|compra|", g.CadenaOriginal);
            // Empty optional arguments leave no field: the blank between "M1" and "S1" is skipped.
            // The closing "||" shows Comercio Exterior ends the string.
            Assert.Contains("|1.1|Ordinario|Ejecutivo Estatal|NLE|Local|12|1.1|2|A1|0|CIF|0|20.500000|48.78|123456789|123456789|Destino|Main St|1|TX|USA|75001|ART-1|8471300100|2.000|06|24.39|48.78|Marca|M1|S1||", g.CadenaOriginal);
        }

        [Fact]
        public void Pagos_solo_y_un_complemento_solo_cierran_y_sellan()
        {
            // A Pagos CFDI carries zero subtotal and total; Cfdi supplies "XXX" and no método de
            // pago for type "P".
            var p = Cfdi("P", 0, 0, 0, "P01", "84111506", "Pago");
            p.agregarPago10("2026-12-14T09:00:00", "03", "MXN", 0, 1160, "", "", "", "", "", "", "", "", "", "");
            // Previous balance 1160, paid 1160 and remaining 0 appear as 1160.00|1160.00|0.00.
            p.agregarPago10DoctoRelacionado("970e4f32-0fe0-11e7-93ae-92361f002671", "A", "6", "MXN", 0, "PPD", 1, 1160, 1160, 0);
            p.agregarPago10Impuestos(0, 160);
            p.agregarPago10Traslado("002", "Tasa", 0.16, 160);
            var raiz = Sellado(p);
            Assert.Equal("pago10:Pagos", Complementos(raiz));
            // The payment's taxes print with six decimals (160.000000, 0.160000), unlike the two
            // decimals of the comprobante's own amounts.
            Assert.EndsWith("|1.0|2026-12-14T09:00:00|03|MXN|1160.00|970e4f32-0fe0-11e7-93ae-92361f002671|A|6|MXN|PPD|1|1160.00|1160.00|0.00|160.000000|002|Tasa|0.160000|160.000000||", p.CadenaOriginal);

            // A complement closed by its flags, alone after a concept without taxes.
            var d = Cfdi("I", 1000, 0, 1000, "G03", "01010101", "Artículo");
            // Neither the concept nor the CFDI gets taxes here, so the total equals the 1000
            // subtotal.
            d.agregarDivisas("1.0", "venta");
            Assert.Equal("divisas:Divisas", Complementos(Sellado(d)));
        }

        [Fact]
        public void Layout_con_cada_seccion_da_el_xml_de_las_llamadas()
        {
            var l = new CYVEVIK.GeneraCFDI();
            // The layout file supplies data the calls cannot, such as Correo, which is checked
            // below.
            l.LeerLayoutArchivo(Archivo("cyvevik_layout/layout.txt"), Archivo("csd.cer"));
            var raiz = Sellado(l);
            // Nómina comes last here just as it is added last in t's calls, and Leyendas precede
            // Nómina in the later test in call order as well.
            Assert.Equal("implocal:ImpuestosLocales pago10:Pagos ine:INE cce11:ComercioExterior nomina12:Nomina", Complementos(raiz));
            Assert.Equal("cliente@example.com", l.Correo);

            // t rebuilds by calls what the layout file holds, and the XML of both must match
            // exactly, so a change to either needs the same change in the other.
            var t = new CYVEVIK.GeneraCFDI();
            t.agregarCertificado(Archivo("csd.cer"));
            // Subtotal 1100 is the three concepts (1000 + 50 + 50). Total 1160 is 1100 + 160
            // transferred − 100 withheld.
            t.agregarComprobante33("A", "8", "2026-12-14T10:00:00", "01", "Contado", 1100, 0, "MXN", "", 1160, "I", "PUE", "64000", "");
            t.agregarCfdiRelacionados("04");
            t.agregarCfdiRelacionado("970e4f32-0fe0-11e7-93ae-92361f002671");
            t.agregarEmisor("EKU9003173C9", "ESCUELA KEMPER URGATE", "601");
            t.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
            t.agregarConcepto("01010101", "ART-1", 1, "H87", "Pieza", "Artículo", 1000, 1000, 0);
            t.agregarImpuestoConceptoTraslado(1000, "002", "Tasa", 0.16, 160);
            t.agregarImpuestoConceptoRetenido(1000, "001", "Tasa", 0.10, 100);
            t.agregarConceptoIA("01010101", "ART-2", 1, "H87", "Pieza", "Importado", 50, 50, 0, "21 47 3807 8003832");
            t.agregarConceptoIA("01010101", "ART-3", 1, "H87", "Pieza", "Importado", 50, 50, 0, "21 47 3807 8003833");
            t.agregarCuentaPredial("12345");
            // 100 is 10% of the first concept's 1000 base and 160 is 16% of it; they match the
            // retención and traslado lines that follow.
            t.agregarImpuestos(100, 160);
            t.agregarRetencion("001", 100);
            t.agregarTraslado("002", "Tasa", 0.16, 160);
            t.agregarImpuestosLocales("1.0", 10, 20);
            t.agregarRetencionesLocales("ISN", 1, 10);
            t.agregarTrasladosLocales("ISH", 2, 20);
            t.agregarPago10("2026-12-14T09:00:00", "03", "MXN", 0, 1160, "OP1", "", "", "", "", "", "", "", "", "");
            t.agregarPago10DoctoRelacionado("970e4f32-0fe0-11e7-93ae-92361f002671", "A", "6", "MXN", 0, "PPD", 1, 1160, 1160, 0);
            t.agregarPago10Impuestos(100, 160);
            t.agregarPago10Retencion("001", 100);
            t.agregarPago10Traslado("002", "Tasa", 0.16, 160);
            IneYComercioExterior(t);
            t.agregarNomina12("1.2", "O", "2026-12-15", "2026-12-01", "2026-12-15", "15", "5000.00", "500.00", "100.00");
            t.agregarNominaEmisor12("", "B5510768108", "");
            t.agregarNominaEmisorEntidadSNCF12("IP", "");
            t.agregarNominaReceptor12("PEPJ800101HNLRRN09", "12345678901", "2020-01-06", "W", "01", "No", "01", "02", "120", "Ventas", "Vendedor", "1",
                "04", "002", "1234567890", "300.00", "320.00", "NLE");
            t.agregarNominaReceptorSubContratacion12("EKU9003173C9", "100");
            t.agregarNominaPercepciones12("3000.00", "1000.00", "1000.00", "4000.00", "1000.00");
            t.agregarNominaPercepcionesPercepcion12("045", "001", "Acciones", "1000.00", "0.00");
            t.agregarNominaPercepcionesPercepcionAccionesOTitulos12("500.00", "400.00");
            t.agregarNominaPercepcionesPercepcion12("019", "002", "Horas extra", "1000.00", "1000.00");
            t.agregarNominaPercepcionesPercepcionHorasExtra12("2", "01", "4", "2000.00");
            t.agregarNominaPercepcionesJubilacionPensionRetiro12("1000.00", "", "", "1000.00", "0.00");
            t.agregarNominaPercepcionesSeparacionIndemnizacion12("1000.00", "5", "300.00", "1000.00", "0.00");
            t.agregarNominaDeducciones12("100.00", "400.00");
            t.agregarNominaDeduccionesDeduccion12("002", "003", "ISR", "400.00");
            t.agregarNominaDeduccionesDeduccion12("006", "004", "Incapacidad", "100.00");
            t.agregarNominaOtrosPagosOtroPago12("002", "005", "Subsidio", "100.00");
            t.agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12("100.00");
            t.agregarNominaOtrosPagosOtroPago12("004", "006", "Compensación", "0.00");
            t.agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12("50.00", "2025", "0.00");
            t.agregarNominaIncapacidadesIncapacidad12("1", "01", "100.00");
            // The returned element is not needed; sealing fills t.Xml for the comparison.
            Sellado(t);
            Assert.Equal(t.Xml, l.Xml);

            // A line with a field missing stops the reading with 504.
            var m = new CYVEVIK.GeneraCFDI();
            // The Emisor line stops after the name, with its remaining fields and closing bar
            // absent. The certificate comes in as base64 text rather than as a path.
            m.LeerLayout("[Comprobante_33]|A|8|2026-12-14T10:00:00|01||1100|0|MXN||1160|I|PUE|64000||\n[Emisor]|EKU9003173C9|ESCUELA KEMPER URGATE",
                Convert.ToBase64String(File.ReadAllBytes(Archivo("csd.cer"))));
            Assert.Equal(504, m.CodigoError);
            // The message quotes the section name, cut after its opening bracket.
            Assert.Contains("'Emisor]", m.MensajeError);
        }

        /// <summary>A payroll CFDI 3.3 with Nómina 1.2 (emisor, receptor, two perceptions, extra hours, a deduction).</summary>
        static CYVEVIK.GeneraCFDI Nomina()
        {
            var g = Cfdi("N", 5000, 500, 4500, "P01", "84111505", "Pago de nómina");
            // The empty last argument leaves out the other-payments total; this receipt has none.
            g.agregarNomina12("1.2", "O", "2026-12-15", "2026-12-01", "2026-12-15", "15", "5000.00", "500.00", "");
            g.agregarNominaEmisor12("", "B5510768108", "");
            g.agregarNominaReceptor12("PEPJ800101HNLRRN09", "12345678901", "2020-01-06", "W", "01", "No", "01", "02", "120", "Ventas", "Vendedor", "1",
                "04", "002", "1234567890", "300.00", "320.00", "NLE");
            // Totals trace from the two lines: taxed 3000 + 1000 = 4000 and exempt 0 + 1000 =
            // 1000, so sueldos is 5000. Reglas_de_nomina_catalogo_y_totales breaks the 4000 on
            // purpose.
            g.agregarNominaPercepciones12("5000.00", "", "", "4000.00", "1000.00");
            g.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "3000.00", "0.00");
            g.agregarNominaPercepcionesPercepcion12("019", "002", "Horas extra", "1000.00", "1000.00");
            g.agregarNominaPercepcionesPercepcionHorasExtra12("2", "01", "4", "2000.00");
            // The 500 in withheld taxes equals the single ISR line and the CFDI's 500 discount.
            g.agregarNominaDeducciones12("", "500.00");
            g.agregarNominaDeduccionesDeduccion12("002", "003", "ISR", "500.00");
            return g;
        }

        [Fact]
        public void Nomina12_con_otro_complemento_sellada_y_validada()
        {
            var g = Nomina();
            g.agregarLeyendasFiscales("1.0");
            g.agregarLeyenda("", "", "Recibo de nómina");
            var raiz = Sellado(g);
            Assert.True(g.EsNomina);
            Assert.Equal("leyendasFisc:LeyendasFiscales nomina12:Nomina", Complementos(raiz));
            Assert.Contains("|1.2|O|2026-12-15|2026-12-01|2026-12-15|15|5000.00|500.00|B5510768108|PEPJ800101HNLRRN09|12345678901|2020-01-06|", g.CadenaOriginal);

            // A separate generator validates the parsed result, so the checks run on the XML alone
            // and not on builder state.
            var v = new CYVEVIK.GeneraCFDI();
            Assert.True(v.ValidacionesAdicionales(raiz));
            Assert.Empty(v.Esquema.Errores.Mensajes);
            // buscarClaveCatalogo maps a catalogue description to its key; an unknown description
            // gives "".
            Assert.Equal("O", v.buscarClaveCatalogo("c_TipoNomina", "Nómina ordinaria"));
        }

        [Fact]
        public void Reglas_de_nomina_catalogo_y_totales()
        {
            // A bank not in c_Banco, and perceptions whose taxed amounts do not add up to TotalGravado.
            var raiz = Sellado(Nomina());
            // XPath only resolves the nomina12 prefix once it is registered with the document's
            // name table.
            var ns = new XmlNamespaceManager(raiz.OwnerDocument.NameTable);
            ns.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            ((XmlElement)raiz.SelectSingleNode("//nomina12:Receptor", ns)).SetAttribute("Banco", "999");
            ((XmlElement)raiz.SelectSingleNode("//nomina12:Percepciones", ns)).SetAttribute("TotalGravado", "3000.00");
            var v = new CYVEVIK.GeneraCFDI();
            // The boolean result is ignored; the messages gathered in Esquema.Errores are what get
            // asserted.
            v.ValidacionesAdicionales(raiz);
            var errores = string.Join("\n", v.Esquema.Errores.Mensajes.Cast<object>());
            Assert.Contains("(091, regla 45): Revisar Nómina: Receptor Banco.", errores);
            Assert.Contains("(103, regla 53): Revisar Nómina: Percepciones Total Gravado.", errores);
            Assert.Equal("", v.buscarClaveCatalogo("c_Banco", "NO EXISTE"));

            // A payroll node out of order stops the CFDI with 50, as the other rule failures.
            var o = Cfdi("N", 5000, 500, 4500, "P01", "84111505", "Pago de nómina");
            o.agregarNomina12("1.2", "O", "2026-12-15", "2026-12-01", "2026-12-15", "15", "5000.00", "500.00", "");
            // A Percepcion is added with no Percepciones before it. The code is read only after
            // GeneraXML, and both the code and the message are checked.
            o.agregarNominaPercepcionesPercepcion12("001", "001", "Sueldo", "3000.00", "0.00");
            o.GeneraXML(Archivo("csd.key"), Clave);
            Assert.Equal(50, o.CodigoError);
            Assert.Equal("Antes de agregar un elemento 'Percepcion' primero debe agregar un elemento 'Nomina.Percepciones'.", o.MensajeError);
        }
    }
}
