/*
 * Prints tickets from clsTicket and Ticket to a PDF printer through ImpresoraPDF.Imprimir, then
 * reads the PDF back for text rows, word positions, pages and images. Each test fills a ticket
 * inside the Imprimir callback and calls ImprimeTicketTermico with ImpresoraPDF.Nombre. A second
 * print on the same instance checks that the next ticket starts again at the top of a page with
 * only its new lines. The preview test opens VistaPreviaTicketTermico instead and closes the
 * dialog from a timer.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Ticket_Termico;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>003 clsTicket and 007 Ticket on the cups-pdf printer "PDF".</summary>
    public class TicketTests
    {
        /// <summary>
        /// A square black bitmap used as logo or QR, filled so the PDF has a visible image to
        /// count.
        /// </summary>
        static Bitmap Imagen(int lado)
        {
            var imagen = new Bitmap(lado, lado);
            imagen.SetResolution(96, 96); // Mono leaves a new Bitmap at 0 dpi; a scanned logo or a QR PNG has one
            using (var g = Graphics.FromImage(imagen)) { g.Clear(Color.Black); }
            return imagen;
        }

        [Fact]
        public void ClsTicket_imprime_lineas_logo_y_qr_en_una_pagina()
        {
            var ticket = new clsTicket();
            string pdf = ImpresoraPDF.Imprimir(() =>
            {
                ticket.HeaderImage = Imagen(60);
                ticket.AgregarLinea("TIENDA DE PRUEBA");
                ticket.AgregarLinea("Total: 123.45", clsTicket.TamanoDeLetra.Grande, FontStyle.Bold);
                ticket.QrCode = Imagen(80);
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });

            // The logo and QR add no text rows, so only the two lines are read back.
            Assert.Equal(new[] { "TIENDA DE PRUEBA", "Total: 123.45" }, ImpresoraPDF.Renglones(pdf, 8));
            Assert.Equal(1, ImpresoraPDF.Paginas(pdf));
            Assert.Equal(2, ImpresoraPDF.Imagenes(pdf, 96)); // each at its own size

            // The same instance prints its next ticket from the top of the page (5 mm, 14 points).
            string otro = ImpresoraPDF.Imprimir(() =>
            {
                ticket.AgregarLinea("SEGUNDO");
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });
            // Single fails if earlier lines were printed again, so this also shows the lines were
            // cleared after the first ticket.
            var palabra = ImpresoraPDF.Palabras(otro).Single();
            Assert.Equal(("SEGUNDO", 1), (palabra.Texto, palabra.Pagina));
            // The window of 10 to 25 points around that margin allows for font metrics.
            Assert.InRange(palabra.Arriba, 10, 25);
        }

        [Fact]
        public void Ticket_imprime_alineado_y_en_columnas_con_celdas_cortas()
        {
            var ticket = new Ticket();
            string pdf = ImpresoraPDF.Imprimir(() =>
            {
                ticket.Logotipo = Imagen(60);
                ticket.QrCode = Imagen(80);
                ticket.Margen_Izquierdo = 2;
                ticket.Letras_por_Linea = 30;
                ticket.AgregarLinea("TIENDA DE PRUEBA", Ticket.AlineacionLetra.Centrada);
                ticket.AgregarLinea("Gracias por su compra", Ticket.TamanoDeLetra.Pequena);
                ticket.Alineacion = Ticket.AlineacionLetra.Izquierda;
                // The last cell is shorter than its column's index: it must not be dropped.
                ticket.AgregarConcepto(new[] { "Cafe americano", "7", "35.00", "A" }, new[] { 10, 1, 6, 1 }, Ticket.TamanoDeLetra.Predeterminado, FontStyle.Regular);
                ticket.AgregarConcepto(new[] { "Te", "1", "8.50", "B" }, new[] { 10, 1, 6, 1 }, Ticket.TamanoDeLetra.Predeterminado, FontStyle.Regular);
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });

            Assert.Equal(new[] { "TIENDA DE PRUEBA", "Gracias por su compra", "Cafe 7 35.00 A", "americano", "Te 1 8.50 B" }, ImpresoraPDF.Renglones(pdf, 8));
            var palabras = ImpresoraPDF.Palabras(pdf);
            // Precision 1 compares the two left edges rounded to one decimal place.
            Assert.Equal(palabras.Single(p => p.Texto == "7").Izquierda, palabras.Single(p => p.Texto == "1").Izquierda, 1); // a monospace font lines the columns up
            Assert.Equal(1, ImpresoraPDF.Paginas(pdf));
            Assert.Equal(2, ImpresoraPDF.Imagenes(pdf, 96));

            // The same instance prints its next ticket from the top of the page.
            string otro = ImpresoraPDF.Imprimir(() =>
            {
                ticket.AgregarLinea("SEGUNDO", Ticket.AlineacionLetra.Izquierda);
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });
            // This class allows 0 to 25 points for its first row.
            Assert.InRange(ImpresoraPDF.Palabras(otro).Single().Arriba, 0, 25);
        }

        [Fact]
        public void Ticket_largo_sigue_en_la_pagina_siguiente()
        {
            string pdf = ImpresoraPDF.Imprimir(() =>
            {
                var ticket = new Ticket();
                // 100 rows overflow one page, and reading them back in order across pages shows
                // none is lost or repeated at the break.
                for (int i = 1; i <= 100; i++) { ticket.AgregarLinea("Renglon " + i, Ticket.AlineacionLetra.Izquierda); }
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });

            Assert.Equal(Enumerable.Range(1, 100).Select(i => "Renglon " + i), ImpresoraPDF.Renglones(pdf, 8));

            // A QR that fits under some inches of text stays on their page.
            string conQr = ImpresoraPDF.Imprimir(() =>
            {
                var ticket = new Ticket();
                for (int i = 1; i <= 20; i++) { ticket.AgregarLinea("Renglon " + i, Ticket.AlineacionLetra.Izquierda); }
                ticket.QrCode = Imagen(80);
                ticket.ImprimeTicketTermico(ImpresoraPDF.Nombre);
            });
            // 20 rows plus an 80-pixel QR fit together, so the text and the single image stay on
            // one page.
            Assert.Equal((1, 1), (ImpresoraPDF.Paginas(conQr), ImpresoraPDF.Imagenes(conQr, 96)));
        }

        [Fact]
        public void Ticket_muestra_la_vista_previa_del_documento()
        {
            var ticket = new Ticket();
            ticket.AgregarLinea("VISTA PREVIA", Ticket.AlineacionLetra.Centrada);
            int paginas = 0;
            PrintController controlador = null;
            // Counts pages and captures the controller in use while drawing, so the test can tell
            // a preview from real printing.
            ticket.DocumentoAImprimir.PrintPage += (s, e) => { paginas++; controlador = ticket.DocumentoAImprimir.PrintController; };
            PrintPreviewDialog vista = null;
            // Every 200 ms it looks for an open PrintPreviewDialog and closes it once a page has
            // been drawn. It leaves the dialog it found in vista for the asserts.
            var cerrar = new Timer { Interval = 200 };
            cerrar.Tick += (s, e) =>
            {
                vista = Application.OpenForms.OfType<PrintPreviewDialog>().FirstOrDefault();
                if (vista != null && paginas > 0) { cerrar.Stop(); vista.Close(); }
            };
            cerrar.Start();

            ticket.VistaPreviaTicketTermico(ImpresoraPDF.Nombre);

            Assert.NotNull(vista);
            // The dialog shows the ticket's own PrintDocument instance.
            Assert.Same(ticket.DocumentoAImprimir, vista.Document);
            Assert.Equal(1, paginas);
            Assert.True(controlador.IsPreview); // drawn into the preview, not sent to the printer
        }
    }
}
