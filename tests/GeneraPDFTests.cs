/*
 * Tests GeneraPDF on one stamped CFDI 3.2: reading it from a file or a string into a DataSet,
 * adding extra report data, writing output files, printing, drawing the verification QR code and
 * writing amounts in words. Each test first copies the sample into a fresh temporary folder with
 * Cfdi, because reading rewrites the file. The .pdf outputs hold the report's DataSet as XML, so
 * Leer reads them back and the tests check single table cells. Printing tests hand the call to
 * ImpresoraPDF.Imprimir, which returns what was printed, and then inspect its text, lines and
 * images.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using QRCoder;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// 004 GeneraPDF on a small stamped CFDI 3.2 (data/generapdf/cfdi32.xml, with a
    /// customs entry and an addenda). The report stand-in writes the report's DataSet where the PDF
    /// would go and prints its lines; the ticket goes through 007 to the cups-pdf printer "PDF".
    /// </summary>
    public class GeneraPDFTests
    {
        const string UUID = "6F9E4C2A-1B3D-4E5F-8A7B-9C0D1E2F3A4B";
        /// <summary>
        /// This is the expected cadena of the stamp, its fields joined by | between a leading and a
        /// trailing ||. It must match both the TimbreFiscal table's cadenaoriginal and
        /// _genera_co_timbre.
        /// </summary>
        const string Timbre = "||1.0|" + UUID + "|2017-03-01T10:05:00|c2VsbG8=|20001000000300022323||";

        /// <summary>A fresh folder with a copy of the CFDI (reading it rewrites the file).</summary>
        static string Cfdi(out string carpeta)
        {
            // The N format gives 32 hex digits without hyphens, so each call gets its own folder
            // and tests never see each other's output.
            carpeta = Path.Combine(Path.GetTempPath(), "generapdf" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            string ruta = Path.Combine(carpeta, "cfdi32.xml");
            // File.Copy throws if the target exists; the new folder rules that out.
            File.Copy(Path.Combine(Datos, "generapdf", "cfdi32.xml"), ruta);
            return ruta;
        }

        static DataSet Leer(string archivo)
        {
            var datos = new DataSet();
            // ReadXml infers the tables from element names and stores each value as text, which is
            // why the checks compare with strings such as "1276".
            datos.ReadXml(archivo);
            return datos;
        }

        [Fact]
        public void Genera_PDF_lleva_el_CFDI_la_aduana_y_los_datos_adicionales_al_reporte()
        {
            string ruta = Cfdi(out string carpeta);
            var pdf = new GeneraPDF.GeneraPDF();
            pdf.Leer_XML(ruta); // the host reads the CFDI first; genera_PDF keeps the taxes it read
            // Of the eleven arguments, BANAMEX is the one checked later, in
            // Observaciones.BancoPago.
            pdf.agregar_informacionAdicional("Entrega en almacén", "8180000000", "ventas@kemper.mx", "", "", "BANAMEX", "", "", "FACTURA", "", false);
            // The asserts below show the last argument, 500, reaching Sumagastos, and the first
            // number, 100, reaching Sumadeducciones.
            pdf.agrega_constructor("CT-1", "OB-2", "Monterrey", "Escuela", DateTime.Today, DateTime.Today, DateTime.Today, DateTime.Today, DateTime.Today, 100, "", "", "", "", "", "", "", "", 5000, 500);
            pdf.agregar_CartaPorte_Enc("EKU9003173C9", "Fletes", "", "", "", "", "", "", "", "Juan", "", "Saltillo", "");
            pdf.agregar_CartaPorte_Det("1", "Caja", "Cafe", "20", "1", "18");
            pdf.agregar_cfdi_gastos("Casetas", 150);
            pdf.agregar_cfdi_gastos("Diesel", 350);

            // The output name factura.xml yields factura.pdf, so an extension in the name is
            // replaced by .pdf; cancelada has none and gets .pdf added.
            pdf.genera_PDF(ruta, carpeta, "factura.xml", "Factura.rpt");
            // The second run passes true and must still write its own file.
            pdf.genera_PDF(ruta, carpeta, "cancelada", "Factura.rpt", true);

            Assert.Equal("", pdf._MensajeError);
            Assert.True(File.Exists(Path.Combine(carpeta, "cancelada.pdf")));
            DataSet datos = Leer(Path.Combine(carpeta, "factura.pdf"));
            DataRow comprobante = datos.Tables["Comprobante"].Rows[0];
            Assert.Equal("1276", comprobante["total"]);
            // In Spanish the amount in words has no surrounding parentheses, unlike the result of
            // Numero_a_Letras below.
            Assert.Equal("UN MIL DOSCIENTOS SETENTA Y SEIS PESOS 00/100 M.N.", comprobante["Letras"]);
            Assert.Equal(Timbre, datos.Tables["TimbreFiscal"].Rows[0]["cadenaoriginal"]);
            Assert.Equal("EKU9003173C9", datos.Tables["Emisor"].Rows[0]["rfc"]);
            // A customs concept's description is its own text followed by the labels Aduana:,
            // Fecha: and Pedimento: with the customs values, each set off by spaces.
            Assert.Contains(datos.Tables["Conceptos"].Rows.Cast<DataRow>(), c => (string)c["descripcion"] == "Molino Aduana: Nuevo Laredo Fecha: 2017-02-01 Pedimento: 17 24 3416 7000123");
            Assert.Equal("BANAMEX", datos.Tables["Observaciones"].Rows[0]["BancoPago"]);
            Assert.Equal("500", datos.Tables["constructor"].Rows[0]["Sumagastos"]);
            Assert.Equal("100", datos.Tables["constructor"].Rows[0]["Sumadeducciones"]);
            Assert.Equal("Saltillo", datos.Tables["CartaPorte_Encabezado"].Rows[0]["Destino"]);
            Assert.Equal(("Caja", "18"), ((string)datos.Tables["CartaPorte_Detalle"].Rows[0]["Embalaje"], (string)datos.Tables["CartaPorte_Detalle"].Rows[0]["Peso_Est"]));
            // 176 at a 16 percent rate is the tax on 1100, and 1100 + 176 gives the total of 1276
            // checked above.
            Assert.Equal(new[] { "1|IVA|16|176" }, datos.Tables["Impuestos"].Rows.Cast<DataRow>().Select(i => $"{i["tipo"]}|{i["impuesto"]}|{i["tasa"]}|{i["importeImpuesto"]}"));
            Assert.Equal(2, datos.Tables["cfdi_gastos"].Rows.Count);

            // In English with a tip, the amount in words is the total plus the tip, in English.
            pdf.Leer_XML(ruta);
            // This overload takes fifteen arguments, with the tip of 100 and the English flag true
            // coming last. 1276 + 100 = 1376, which is the amount spelled out below.
            pdf.agregar_informacionAdicional("", "", "", "", "", "", "", "", "", "", "", "FACTURA", "", 100, true);
            pdf.genera_PDF(ruta, carpeta, "ingles", "Factura.rpt");
            Assert.Equal("(ONE THOUSAND THREE HUNDRED SEVENTY SIX AMERICAN DOLLARS 00/100 U.S.DOLLARS.)", Leer(Path.Combine(carpeta, "ingles.pdf")).Tables["Comprobante"].Rows[0]["Letras"]);
        }

        [Fact]
        public void Genera_PDF_informa_si_falta_el_xml_o_la_carpeta_destino()
        {
            string ruta = Cfdi(out string carpeta);
            var pdf = new GeneraPDF.GeneraPDF();

            // Each missing input is reported through _MensajeError; the destination check fires
            // here even though the XML path is valid.
            pdf.genera_PDF(ruta, Path.Combine(carpeta, "no"), "a", "Factura.rpt");
            Assert.Equal("No existe la ruta del destino del PDF", pdf._MensajeError);
            // A folder given as the XML path is refused with its own message.
            pdf.genera_PDF(carpeta, carpeta, "b", "Factura.rpt");
            Assert.Equal("No existe el la ruta del xml a generar", pdf._MensajeError);
            // The message is cleared first, so the check below reflects only the call for a
            // missing file.
            pdf._MensajeError = "";
            pdf.genera_PDF(Path.Combine(carpeta, "no.xml"), carpeta, "c", "Factura.rpt");
            Assert.NotEqual("", pdf._MensajeError);
            // Only the copied CFDI is left, so none of the three failed calls wrote an output
            // file.
            Assert.Equal(new[] { ruta }, Directory.GetFiles(carpeta));
        }

        [Fact]
        public void Imprimiendo_genera_PDF_imprime_los_datos_del_reporte()
        {
            string ruta = Cfdi(out _);
            // The printer is chosen by name, and its own default page settings are passed along
            // with it.
            var impresora = new PrinterSettings { PrinterName = ImpresoraPDF.Nombre };
            var pdf = new GeneraPDF.GeneraPDF();

            string impreso = ImpresoraPDF.Imprimir(() => pdf.Imprimiendo_genera_PDF(impresora, impresora.DefaultPageSettings, ruta, "Factura.rpt"));

            Assert.Equal("", pdf._MensajeError);
            string texto = ImpresoraPDF.Texto(impreso);
            // The printed text contains the DataSet's XML, so the UUID appears as an element.
            Assert.Contains("<UUID>" + UUID + "</UUID>", texto);
            Assert.Contains("Molino Aduana: Nuevo Laredo", texto);
            // The last printed line is the closing tag, so the whole DataSet reached the printer.
            Assert.Equal("</NewDataSet>", ImpresoraPDF.Renglones(impreso, 8).Last());
        }

        [Fact]
        public void Imprimir_Ticket_imprime_el_CFDI_en_la_impresora_termica()
        {
            string ruta = Cfdi(out _);
            var pdf = new GeneraPDF.GeneraPDF();

            string impreso = ImpresoraPDF.Imprimir(() => pdf.Imprimir_Ticket(ruta, ImpresoraPDF.Nombre));

            string texto = ImpresoraPDF.Texto(impreso);
            Assert.Contains("Cafe americano", texto);
            // Newlines are removed first so the UUID is found even when it is split across printed
            // lines.
            Assert.Contains(UUID, texto.Replace("\n", ""));
            Assert.Equal("un CFDI", ImpresoraPDF.Renglones(impreso, 8).Last()); // "*Este documento es una representación impresa de un CFDI"
            Assert.Equal(1, ImpresoraPDF.Imagenes(impreso, 96));
        }

        [Fact]
        public void ConfiguraDatasetMaestro_arma_los_datos_del_reporte()
        {
            string ruta = Cfdi(out _);
            var pdf = new GeneraPDF.GeneraPDF();

            // No Leer_XML call comes first, because configuraDatasetMaestro reads the CFDI from
            // the path itself.
            DataSet datos = pdf.configuraDatasetMaestro(ruta);

            DataRow comprobante = datos.Tables["Comprobante"].Rows[0];
            Assert.Equal("FACTURA", comprobante["tipoDeComprobante"]);
            Assert.Equal("UN MIL DOSCIENTOS SETENTA Y SEIS PESOS 00/100 M.N.", comprobante["Letras"]);
            // The parameterless ConvertirQrCode then draws from the CFDI this call loaded, and the
            // row holds the same bytes.
            Assert.Equal(pdf.ConvertirQrCode(), (byte[])comprobante["imagenQrCode"]);
            Assert.Equal(UUID, datos.Tables["TimbreFiscal"].Rows[0]["UUID"]);
            // The customs concept is moved into Conceptos once, with its customs data.
            Assert.Equal(new[] { "Cafe americano", "Molino Aduana: Nuevo Laredo Fecha: 2017-02-01 Pedimento: 17 24 3416 7000123" },
                datos.Tables["Conceptos"].Rows.Cast<DataRow>().Select(c => (string)c["descripcion"]));
        }

        /// <summary>
        /// Builds a 50.00 rent concept with a CuentaPredial; for example, n = 2 gives the
        /// description Renta 2 and the number P-2.
        /// </summary>
        static string Predial(string n) => "<cfdi:Concepto cantidad=\"1\" unidad=\"mes\" descripcion=\"Renta " + n +
            "\" valorUnitario=\"50.00\" importe=\"50.00\"><cfdi:CuentaPredial numero=\"P-" + n + "\"/></cfdi:Concepto>";

        [Fact]
        public void Leer_XML_LeerString_y_Carga_xml_dejan_el_CFDI_listo()
        {
            string ruta = Cfdi(out _);
            string xml = File.ReadAllText(ruta);
            // There are three ways in: reading the file plus AgregarXML, LeerString on the text,
            // and Carga_xml on the text. Each must leave the same fields and tables.
            var lectores = new Action<GeneraPDF.GeneraPDF>[]
            {
                p => { p.Leer_XML(ruta); p.AgregarXML(ruta); },
                p => p.LeerString(xml),
                p => p.Carga_xml(xml),
            };
            foreach (var leer in lectores)
            {
                var pdf = new GeneraPDF.GeneraPDF();
                leer(pdf);
                Assert.Equal("", pdf._MensajeError);
                Assert.Equal(Timbre, pdf._genera_co_timbre);
                // _total is a double, so it is compared with 1276d.
                Assert.Equal(("EKU9003173C9", "XAXX010101000", 1276d), (pdf._RFCEmisor, pdf._RFCReceptor, pdf._total));
                Assert.Equal("30001000000500003416", pdf._noCertificado);
                Assert.Equal("c2VsbG9TQVQ=", pdf._selloSAT);
                Assert.Equal("Cafe americano", pdf._Archivo_dataset.Tables["Conceptos"].Rows[0]["descripcion"]);
                Assert.Equal("Nuevo Laredo", pdf._Archivo_dataset.Tables["CinfoAduanera"].Rows[0]["aduana"]);
                // Unlike the values read back by Leer, tipo is held as an integer here, so it is
                // compared with 1 rather than "1".
                Assert.Equal(1, pdf._Archivo_dataset.Tables["Impuestos"].Rows[0]["tipo"]); // trasladado
            }

            // Each later concept that carries a cuenta predial moves, with it, out of Conceptos.
            var carga = new GeneraPDF.GeneraPDF();
            // Two extra concepts with a cuenta predial are inserted just before the closing
            // Conceptos tag.
            carga.Carga_xml(xml.Replace("</cfdi:Conceptos>", Predial("1") + Predial("2") + "</cfdi:Conceptos>"));
            DataSet datos = carga._Archivo_dataset;
            // Each row is joined as description and number, so the concepts built with 1 and 2
            // give Renta 1 P-1 and Renta 2 P-2, in document order.
            Assert.Equal(new[] { "Renta 1 P-1", "Renta 2 P-2" }, datos.Tables["CcuentaPredial"].Rows.Cast<DataRow>().Select(f => f["descripcion"] + " " + f["numero"]));
            // The concept without a cuenta predial stays in Conceptos.
            Assert.Contains("Cafe americano", datos.Tables["Conceptos"].Rows.Cast<DataRow>().Select(f => f["descripcion"]));
        }

        [Fact]
        public void QuitarAddenda_toma_la_addenda_de_un_archivo_o_de_un_texto()
        {
            string ruta = Cfdi(out string carpeta);
            var pdf = new GeneraPDF.GeneraPDF();
            const string addenda = "<cfdi:Addenda><Pedido numero=\"PO-99\" /></cfdi:Addenda>";

            // The file overload stores the addenda element's text in _Addenda, while the string
            // overload returns it instead.
            pdf.QuitarAddenda(ruta);
            Assert.Equal(addenda, pdf._Addenda);
            Assert.Equal(addenda, pdf.QuitarAddendaString(File.ReadAllText(ruta)));
            // A document with no addenda yields an empty string.
            Assert.Equal("", pdf.QuitarAddendaString("<cfdi:Comprobante version=\"3.2\" />"));
            // Elements without the cfdi prefix are found as well, and the addenda is returned
            // exactly as written.
            Assert.Equal("<Addenda><Pedido /></Addenda>", pdf.QuitarAddendaString("<Comprobante total=\"13.25\"><Addenda><Pedido /></Addenda></Comprobante>"));

            // A missing file clears the addenda left by the earlier call and sets the message,
            // which ends with a space.
            pdf.QuitarAddenda(Path.Combine(carpeta, "no.xml"));
            Assert.Equal("", pdf._Addenda);
            Assert.Equal("No existe la ruta del archivo de origen ", pdf._MensajeError);
        }

        [Fact]
        public void ConvertirQrCode_dibuja_el_QR_de_verificacion_del_SAT()
        {
            string ruta = Cfdi(out string carpeta);
            var pdf = new GeneraPDF.GeneraPDF();
            // AgregarXML loads the CFDI, so the parameterless ConvertirQrCode and QrcodeRuta both
            // draw from it.
            pdf.AgregarXML(ruta);
            string png = Path.Combine(carpeta, "qr.png");

            byte[] qr = pdf.ConvertirQrCode();
            pdf.QrcodeRuta(png);

            Assert.Equal(qr, pdf.ConvertirQrCode("EKU9003173C9", "XAXX010101000", 1276, UUID));
            // Both overloads must give identical bytes. In the text, tt is the total with ten
            // integer digits and six decimals, so 1276 becomes 0000001276.000000.
            Assert.Equal(qr, pdf.ConvertirQrCode("?re=EKU9003173C9&rr=XAXX010101000&tt=0000001276.000000&id=" + UUID));
            // The modules QRCoder gives for the SAT's text (it adds 4 quiet-zone modules a side).
            var esperado = new QRCodeGenerator().CreateQrCode("?re=EKU9003173C9&rr=XAXX010101000&tt=0000001276.000000&id=" + UUID, QRCodeGenerator.ECCLevel.H).ModuleMatrix;
            // QRCoder's matrix includes 4 quiet-zone modules on each side, so the symbol itself is
            // Count - 8 modules wide and is read starting at offset 4.
            int lado = esperado.Count - 8;
            using (var imagen = new Bitmap(png))
            {
                Assert.Equal(new Size(400, 400), imagen.Size);
                // The PNG has no margin and the symbol fills all 400 pixels, so each module is 400
                // / lado pixels wide and is sampled at its centre, (x + 0.5) * modulo.
                float modulo = 400f / lado;
                for (int y = 0; y < lado; y++)
                    for (int x = 0; x < lado; x++)
                        Assert.Equal(esperado[y + 4][x + 4], imagen.GetPixel((int)((x + 0.5f) * modulo), (int)((y + 0.5f) * modulo)).R < 128);
            }
        }

        [Fact]
        public void Numero_a_Letras_escribe_el_importe_en_cada_moneda()
        {
            var pdf = new GeneraPDF.GeneraPDF();

            // The second argument picks the currency: 1 gives pesos with M.N., 2 gives US dollars
            // worded in Spanish, and 3 gives euros. In each case 0.5 becomes 50/100.
            Assert.Equal("(UN MIL DOSCIENTOS SETENTA Y SEIS PESOS 50/100 M.N.)", pdf.Numero_a_Letras(1276.5, 1));
            Assert.Equal("(UN MIL DOSCIENTOS SETENTA Y SEIS DOLARES AMERICANOS 50/100 USD.)", pdf.Numero_a_Letras(1276.5, 2));
            Assert.Equal("(UN MIL DOSCIENTOS SETENTA Y SEIS EUROS 50/100 EUROS.)", pdf.Numero_a_Letras(1276.5, 3));
            // ConversionLetrasUSD gives the English wording, with the same parentheses and the
            // cents shown as a fraction of 100.
            Assert.Equal("(ONE THOUSAND TWO HUNDRED SEVENTY SIX AMERICAN DOLLARS 50/100 U.S.DOLLARS.)", pdf.ConversionLetrasUSD(1276.5));
            // An amount with no thousands: 115.35 gives ONE HUNDRED FIFTEEN and 35/100.
            Assert.Equal("(ONE HUNDRED FIFTEEN AMERICAN DOLLARS 35/100 U.S.DOLLARS.)", pdf.ConversionLetrasUSD(115.35));
        }
    }
}
