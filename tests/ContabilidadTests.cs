/*
 * Exercises the Contabilidad class end to end. Each test builds a catalogue, a trial balance or a
 * journal-entry document, either by typed calls or from pipe-delimited layout text. It then seals
 * the document with the test certificate and key, generates the XML and checks both the XML and
 * the cadena its seal covers. The order used throughout is the header, then its child lines, then
 * sealing, then generation. Every call returns a RespuestaInterna whose _codigoError is 0 on
 * success and a negative code for each failure, which Ok and the rejection tests rely on. Only the
 * CargarClave test leaves the gate closed; all the others go through Abierto.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using Contabilidad;
using Bancos = GeneraPDF.Bancos;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// Chart of accounts, trial balance and journal entries, sealed with the test CSD
    /// (the seal is checked with the certificate's public key), and the licence gate.
    /// </summary>
    public class ContabilidadTests
    {
        /// <summary>
        /// Both hold the Base64 text of the files' bytes and are read once, when the class is first
        /// used; a missing file makes the type initializer throw and fails every test here.
        /// </summary>
        static readonly string Cer = B64("csd.cer"), Key = B64("csd.key");

        /// <summary>
        /// The licence gate (CargarClave) stays closed for tests: they open it for themselves by
        /// setting the private flag through reflection, since the product's key is not here.
        /// </summary>
        static Contabilidad.Contabilidad Abierto()
        {
            var c = new Contabilidad.Contabilidad();
            // If the property is renamed, GetProperty returns null and SetValue throws, so every
            // test using Abierto fails at this line rather than later at the -200 gate check.
            typeof(Contabilidad.Contabilidad).GetProperty("_complementoCargado", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, true);
            return c;
        }

        /// <summary>
        /// Passing _mensajeInterno as the failure message makes a failing step show the library's
        /// own reason rather than a bare false condition.
        /// </summary>
        static void Ok(RespuestaInterna r) => Assert.True(r._codigoError == 0, r._mensajeInterno);

        /// <summary>The XML carries the certificate number and a seal of the cadena made with the CSD's key.</summary>
        static void VerificaSello(string xml, string cadena)
        {
            // The hash algorithm is passed explicitly as SHA1, and cadena is the exact text
            // expected to have been signed, so any change in field order or number formatting
            // fails here.
            Sello.Verificar(xml, cadena, HashAlgorithmName.SHA1);
        }

        [Fact]
        public void Catalogo_sellado_por_llamadas_y_por_layout_como_texto_y_archivo()
        {
            var c = Abierto();
            Ok(c.Agregar_Catalogo("EKU9003173C9", Mes.Marzo, 2015));
            Ok(c.Agregar_CtasCatalogo("100", "1001", "Caja", "", 1, Natur.D));
            Ok(c.Agregar_CtasCatalogo("100.01", "1001-01", "Caja chica", "1001", 2, Natur.D));
            Ok(c.SellaXmlCatalogos(Cer, Key, "12345678a"));
            var r = c.GenerarXmlCatalogos();
            Ok(r);
            Assert.Contains("<catalogocuentas:Ctas CodAgrup=\"100.01\" NumCta=\"1001-01\" Desc=\"Caja chica\" SubCtaDe=\"1001\" Nivel=\"2\" Natur=\"D\" />", r._xml);
            // The cadena follows the calls: version 1.1, the RFC, Mes.Marzo as the zero-padded 03,
            // the year, then each account as CodAgrup|NumCta|Desc|SubCtaDe|Nivel|Natur. The first
            // account's empty SubCtaDe adds no field at all, so it reads 100|1001|Caja|1|D.
            VerificaSello(r._xml, "||1.1|EKU9003173C9|03|2015|100|1001|Caja|1|D|100.01|1001-01|Caja chica|1001|2|D||");

            // The layout text (Mes "3") gives the same document.
            Ok(c.Agregar_Catalogos(File.ReadAllText(Path.Combine(Datos, "contabilidad", "catalogo.txt"))));
            // Sealing again is needed because the file is compared with the sealed r._xml. The
            // comparison also expects the layout load to rebuild the whole document rather than
            // add its accounts to those from the calls.
            Ok(c.SellaXmlCatalogos(Cer, Key, "12345678a"));
            // GetTempFileName creates an empty file, so the generator must overwrite a path that
            // already exists.
            string archivo = Path.GetTempFileName();
            c.GenerarXmlCatalogos(archivo);
            // The overload that takes a path reports only through MensajeError, which stays empty
            // on success.
            Assert.Equal("", c.MensajeError);
            // The saved file holds the same XML followed by one Environment.NewLine.
            Assert.Equal(r._xml + Environment.NewLine, File.ReadAllText(archivo));
        }

        [Fact]
        public void Balanza_por_llamadas_y_por_archivo_de_layout()
        {
            var c = Abierto();
            Ok(c.Agregar_Balanza("EKU9003173C9", Mes.Marzo, 2015, TipoEnvio.N, ""));
            Ok(c.Agregar_CtasBalanza("1001", 100, 50.5, 20, 130.5));
            Ok(c.SellarBalanza(Cer, Key, "12345678a"));
            var r = c.GenerarXmlBalanza();
            Ok(r);
            // Each amount enters the cadena with two decimals (50.5 becomes 50.50 and 100 becomes
            // 100.00), and the empty FechaModBal adds no field after N.
            VerificaSello(r._xml, "||1.1|EKU9003173C9|03|2015|N|1001|100.00|50.50|20.00|130.50||");

            // The layout (TipoEnvio N without FechaModBal, Mes "3") gives the same document.
            Ok(c.LeerArchivoLayoutBalanza(Path.Combine(Datos, "contabilidad", "balanza.txt")));
            Ok(c.SellarBalanza(Cer, Key, "12345678a"));
            string archivo = Path.GetTempFileName();
            c.GenerarXmlBalanza(archivo);
            Assert.Equal(r._xml + Environment.NewLine, File.ReadAllText(archivo));
        }

        [Fact]
        public void Polizas_con_comprobantes_y_pagos_por_llamadas_y_por_layout()
        {
            var c = Abierto();
            // AF is given a NumOrden and an empty NumTramite, and the cadena later shows only
            // AF|ABC6912345/12 for them.
            Ok(c.Agregar_Polizas("EKU9003173C9", Mes.Marzo, 2015, TipoSolicitud.AF, "ABC6912345/12", ""));
            Ok(c.Agregar_Poliza("P1", "2015-03-10", "Pago a proveedor"));
            Ok(c.Agregar_Transaccion("1001", "Caja", "Pago", 0, 116));
            Ok(c.Agregar_CompNal("6F1C2B3A-1111-2222-3333-444455556666", "XAXX010101000", 116, "MXN", "1"));
            Ok(c.Agregar_CompNalOtr("A", "123", "XAXX010101000", 58, "USD", "17.500"));
            Ok(c.Agregar_CompExt("F-9", "TAX1", 10, "USD", "17.500"));
            Ok(c.Agregar_Cheque("77", Bancos.BANAMEX, (Bancos)1, "1001", "2015-03-10", "Proveedor SA", "XAXX010101000", 116, "MXN", "1"));
            Ok(c.Agregar_Transferencia("1001", Bancos.BBVA_BANCOMER, (Bancos)1, "2002", Bancos.SANTANDER, (Bancos)1, "2015-03-10", "Proveedor SA", "XAXX010101000", 116, "MXN", "1"));
            Ok(c.Agregar_OtrMetodoPago(metodos_de_pago.Efectivo, "2015-03-10", "Proveedor SA", "XAXX010101000", 116, "MXN", "1"));
            Ok(c.SellarXmlPolizas(Cer, Key, "12345678a"));
            var r = c.GenearXmlPolizas();
            Ok(r);
            // MontoTotal is formatted to two decimals while TipCamb is written as given, so 17.500
            // keeps its three decimals.
            Assert.Contains("<PLZ:CompNalOtr CFD_CBB_Serie=\"A\" CFD_CBB_NumFol=\"123\" RFC=\"XAXX010101000\" MontoTotal=\"58.00\" Moneda=\"USD\" TipCamb=\"17.500\" />", r._xml);
            Assert.Contains("<PLZ:Transferencia CtaOri=\"1001\" BancoOriNal=\"012\" CtaDest=\"2002\" BancoDestNal=\"014\" Fecha=", r._xml);
            // In the cadena, CompNal contributes only its UUID, CompNalOtr only A|123 and CompExt
            // only F-9, although their other attributes are in the XML. The cheque shows BANAMEX
            // as 002, the transfer shows BBVA_BANCOMER as 012 and SANTANDER as 014, and Efectivo
            // becomes 01.
            VerificaSello(r._xml, "||1.1|EKU9003173C9|03|2015|AF|ABC6912345/12|P1|2015-03-10|Pago a proveedor|1001|Pago|0.00|116.00|6F1C2B3A-1111-2222-3333-444455556666|A|123|F-9|77|002|1001|2015-03-10|Proveedor SA|XAXX010101000|116.00|MXN|1|1001|012|2002|014|2015-03-10|Proveedor SA|XAXX010101000|116.00|MXN|1|01|2015-03-10|Proveedor SA|XAXX010101000|116.00|MXN|1||");

            // The layout text (AF without NumTramite, every TipCamb given) gives the same document.
            Ok(c.Agregar_Polizas(File.ReadAllText(Path.Combine(Datos, "contabilidad", "polizas.txt"))));
            Ok(c.SellarXmlPolizas(Cer, Key, "12345678a"));
            string archivo = Path.GetTempFileName();
            c.GenearXmlPolizas(archivo);
            Assert.Equal(r._xml + Environment.NewLine, File.ReadAllText(archivo));

            // Typed calls after the layout text go on its last poliza and transaction.
            var l = Abierto();
            // A new instance is used so the typed calls below are checked against the layout's
            // content alone.
            Ok(l.Agregar_Polizas(File.ReadAllText(Path.Combine(Datos, "contabilidad", "polizas.txt"))));
            Ok(l.Agregar_Transaccion("2001", "Bancos", "Deposito", 116, 0));
            Ok(l.Agregar_CompNal("6F1C2B3A-1111-2222-3333-777788889999", "XAXX010101000", 116, "MXN", "1"));
            Ok(l.SellarXmlPolizas(Cer, Key, "12345678a"));
            var x = l.GenearXmlPolizas();
            Ok(x);
            // The appended transaction follows the layout's last one inside the same Poliza, and
            // the CompNal call attaches to this new transaction; its Debe of 116 is written
            // 116.00.
            Assert.EndsWith("</PLZ:Transaccion><PLZ:Transaccion NumCta=\"2001\" DesCta=\"Bancos\" Concepto=\"Deposito\" Debe=\"116.00\" Haber=\"0.00\"><PLZ:CompNal UUID_CFDI=\"6F1C2B3A-1111-2222-3333-777788889999\" RFC=\"XAXX010101000\" MontoTotal=\"116.00\" Moneda=\"MXN\" TipCamb=\"1\" /></PLZ:Transaccion></PLZ:Poliza></PLZ:Polizas>", x._xml);
        }

        [Fact]
        public void CargarClave_rechaza_una_clave_erronea_y_no_se_genera_nada()
        {
            // The instance is built without Abierto, so the gate stays closed for the whole test.
            var c = new Contabilidad.Contabilidad();
            Assert.False(c.CargarClave("clave erronea"));
            Assert.Equal("La clave que se ingreso no es la correcta.", c.MensajeError);

            Ok(c.Agregar_Catalogo("EKU9003173C9", Mes.Enero, 2015));
            Ok(c.Agregar_CtasCatalogo("100", "1001", "Caja", "", 1, Natur.A));
            // Adding data succeeds with the gate closed; only generation is refused, with -200.
            Assert.Equal(-200, c.GenerarXmlCatalogos()._codigoError);
            // Unlike GetTempFileName, this path does not exist yet, so File.Exists below proves
            // that the refused call wrote nothing.
            string archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            c.GenerarXmlCatalogos(archivo);
            Assert.Equal("No se puede guardar el Xml por que no se ha cargado la contraseña.", c.MensajeError);
            Assert.False(File.Exists(archivo));
        }

        [Fact]
        public void Sellar_rechaza_contrasena_erronea_y_llave_de_otro_certificado()
        {
            var c = Abierto();
            Ok(c.Agregar_Catalogo("EKU9003173C9", Mes.Enero, 2015));
            Ok(c.Agregar_CtasCatalogo("100", "1001", "Caja", "", 1, Natur.A));
            // A wrong key password gives -21, and a key that opens but belongs to another
            // certificate gives -22.
            Assert.Equal(-21, c.SellaXmlCatalogos(Cer, Key, "otra")._codigoError);
            var r = c.SellaXmlCatalogos(Cer, B64("otra.key"), "12345678a");
            Assert.Equal(-22, r._codigoError);
            Assert.Equal("La llave privada no corresponde al certificado", r._mensajeInterno);
            // After both failed seals the document is still generated, but with no Sello
            // attribute.
            Assert.DoesNotContain("Sello=", c.GenerarXmlCatalogos()._xml);
        }

        [Fact]
        public void Datos_invalidos_se_rechazan()
        {
            var c = Abierto();
            // The malformed RFC is refused with -1; the account calls then attach to the valid
            // header that follows.
            Assert.Equal(-1, c.Agregar_Catalogo("RFC MALO", Mes.Enero, 2015)._codigoError);
            Ok(c.Agregar_Catalogo("EKU9003173C9", Mes.Enero, 2015));
            // The empty second argument is NumCta, as the attribute order in the catalogue XML
            // shows, and it is refused with -4.
            Assert.Equal(-4, c.Agregar_CtasCatalogo("100", "", "Caja", "", 1, Natur.A)._codigoError);

            Ok(c.Agregar_Polizas("EKU9003173C9", Mes.Enero, 2015, TipoSolicitud.DE, "", "0123456789"));
            Ok(c.Agregar_Poliza("P1", "2015-01-10", "Pago"));
            Ok(c.Agregar_Transaccion("1001", "Caja", "Pago", 0, 116));
            // An empty origin account makes the transfer fail with -50, even though its
            // transaction exists.
            Assert.Equal(-50, c.Agregar_Transferencia("", Bancos.BANAMEX, (Bancos)1, "2002", (Bancos)1, (Bancos)1, "2015-01-10", "Benef", "XAXX010101000", 1, "", "")._codigoError);

            // In a layout a child line needs a transaction of its own entry, not of the first one,
            // and a line short of its last field is refused by its guard.
            string layout = "[POLIZAS]|EKU9003173C9|1|2015|DE||0123456789\n[POLIZA]|P1|2015-01-10|Uno\n[TRANSACCION]|1001|Caja|Pago|0|1\n";
            // The month is written as 1 here. The COMPEXT line sits under P2, which has no
            // transaction line, and this gives -70.
            Assert.Equal(-70, c.Agregar_Polizas(layout + "[POLIZA]|P2|2015-01-11|Dos\n[COMPEXT]|F-9|TAX1|10|USD|17.5")._codigoError);
            // The COMPNALOTR line has five fields where the typed call takes six; it ends at MXN
            // with no TipCamb and yields -32.
            Assert.Equal(-32, c.Agregar_Polizas(layout + "[COMPNALOTR]|A|123|XAXX010101000|58|MXN")._codigoError);
        }
    }
}
