/*
 * Queues ticket text as rows of a DataTable and prints them through a PrintDocument, page by page,
 * to a named installed printer. AgregarLinea splits text into fixed-width chunks and stores each
 * with a size and style. ImprimeTicketTermico builds the base font, checks the printer name and
 * starts printing. BeginPrint resets the counters and works out the page size in millimetres; each
 * PrintPage call draws the header image on page 1, consumes queued rows from the front until one
 * no longer fits, then draws the QR image and a closing blank line. Every vertical position comes
 * from Renglon, which combines the line counter, the height of images already drawn and the top
 * margin, so these fields must stay in step across pages.
 */
namespace Ticket_Termico {
    using System;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Runtime.CompilerServices;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;

    public class clsTicket : IDisposable
    {
        /// <summary>
        /// Counts every call to ImprimirLinea, including calls that find no room; it is only ever
        /// incremented.
        /// </summary>
        private int ContadorGlobal;
        /// <summary>
        /// Pending lines, one row each with text, font size and style. PrintPage removes rows from
        /// the front as it draws them, so a finished print leaves the table empty.
        /// </summary>
        private DataTable dtbLineas;
        private bool disposedValue;
        /// <summary>
        /// Printable height and width in millimetres, set by BeginPrint.
        /// </summary>
        private double _HeightPage;
        private double _WidthPage;
        private Image _HeaderImage;
        private Image _QRCode;
        /// <summary>
        /// Millimetres on the current page taken by images already drawn (each image's rounded
        /// height plus 3 mm). It is added to every Y position and zeroed from page 2 on.
        /// </summary>
        private int _ImageHeight;
        /// <summary>
        /// Lines already placed on the current page; Renglon multiplies this by the base font
        /// height to get the next Y.
        /// </summary>
        private int _Contador;
        /// <summary>
        /// Page number within the current job; only page 1 gets the header image and the top
        /// margin.
        /// </summary>
        private int _NoPagina;
        private bool _SeparadorDeTotalesImpreso;
        private int _CaracteresMaximos;
        private int _CaracteresMaximosDescripcion;
        private double _MargenIzquierdo;
        private double _MargenSuperior;
        private string _NombreDeLaFuente;
        private int _TamanoDeLaFuente;
        private Font _FuenteImpresa;
        private SolidBrush _ColorDeLaFuente;
        private PrintDocument _DocumentoAImprimir;

        /// <summary>
        /// Each value is used directly as a font size in points when a row's font is built, so
        /// Gigantesco prints at 11 pt.
        /// </summary>
        public enum TamanoDeLetra
        {
            Gigantesco = 11,
            MuyGrande = 10,
            Grande = 9,
            Predeterminado = 8,
            Mediana = 7,
            Pequena = 6,
            Diminuta = 5
        }

        /// <summary>
        /// Defaults are 35 characters per line (25 for descriptions), no left margin, a 5 mm top
        /// margin, and 8 pt Lucida Console in black. Assigning DocumentoAImprimir through its
        /// property attaches the print handlers. The three columns match what AgregaRenglon writes
        /// and PrintPage reads.
        /// </summary>
        public clsTicket()
        {
            this.disposedValue = false;
            this._HeightPage = 0.0;
            this._WidthPage = 0.0;
            this._ImageHeight = 0;
            this._Contador = 0;
            this._NoPagina = 0;
            this._CaracteresMaximos = 0x23;
            this._CaracteresMaximosDescripcion = 0x19;
            this._MargenIzquierdo = 0.0;
            this._MargenSuperior = 5.0;
            this._NombreDeLaFuente = "Lucida Console";
            this._TamanoDeLaFuente = (int) TamanoDeLetra.Predeterminado;
            this._ColorDeLaFuente = new SolidBrush(Color.Black);
            this.DocumentoAImprimir = new PrintDocument();
            this.dtbLineas = new DataTable();
            this.dtbLineas.Columns.Add("Texto", Type.GetType("System.String"));
            this.dtbLineas.Columns.Add("Tamano", Type.GetType("System.Int32"));
            this.dtbLineas.Columns.Add("Estilo", Type.GetType("System.Int32"));
        }

        /// <summary>
        /// Appends one row as given, with no wrapping or length check.
        /// </summary>
        private void AgregaRenglon(string cadena_texto, int tamano_de_letra, FontStyle estilo_texto)
        {
            DataRow row = this.dtbLineas.NewRow();
            row["Texto"] = cadena_texto;
            row["Tamano"] = tamano_de_letra;
            row["Estilo"] = estilo_texto;
            this.dtbLineas.Rows.Add(row);
            row = null;
            GC.Collect();
        }

        /// <summary>
        /// Diminuta allows 64 characters per row and every other size allows 40. For example, a
        /// 90-character string at default size becomes rows of 40, 40 and 10 characters. Text of 40
        /// characters or fewer, including an empty string, yields one row, and a null string throws
        /// at the Length check.
        /// </summary>
        public void AgregarLinea(string cadena_de_texto, TamanoDeLetra tamano_letra = TamanoDeLetra.Predeterminado, FontStyle estilo_texto = FontStyle.Regular)
        {
            string renglon = "";
            int letrasPorRenglon;
            switch (tamano_letra)
            {
                case TamanoDeLetra.Predeterminado:
                    letrasPorRenglon = 40;
                    break;

                case TamanoDeLetra.Diminuta:
                    letrasPorRenglon = 0x40;
                    break;

                default:
                    letrasPorRenglon = 40;
                    break;
            }
            // The final, possibly shorter chunk is added after the loop, so each call queues at
            // least one row.
            while (cadena_de_texto.Length > letrasPorRenglon)
            {
                renglon = cadena_de_texto.Substring(0, letrasPorRenglon);
                this.AgregaRenglon(renglon, (int) tamano_letra, estilo_texto);
                cadena_de_texto = cadena_de_texto.Substring(letrasPorRenglon, cadena_de_texto.Length - letrasPorRenglon);
            }
            this.AgregaRenglon(cadena_de_texto, (int) tamano_letra, estilo_texto);
            renglon = null;
            letrasPorRenglon = 0;
            GC.Collect();
        }

        /// <summary>
        /// Page width minus the text's measured width in the base font, in the Graphics' current
        /// unit. For example, a 72 mm page and 40 mm of text give 32.
        /// </summary>
        private double AlineaTextoaLaDerecha(string texto, ref PrintPageEventArgs gfx)
        {
            return (this._WidthPage - gfx.Graphics.MeasureString(texto, this._FuenteImpresa).Width);
        }

        /// <summary>
        /// Half of the spare width, so a 72 mm page and 40 mm of text give 16.
        /// </summary>
        private double AlineaTextoCentrado(string texto, ref PrintPageEventArgs gfx)
        {
            SizeF tamanoTexto = gfx.Graphics.MeasureString(texto, this._FuenteImpresa);
            return ((this._WidthPage - tamanoTexto.Width) / 2.0);
        }

        /// <summary>
        /// Runs at the start of each print job, before the first PrintPage, so every Print call
        /// restarts the page, line and image counters.
        /// </summary>
        private void DocumentoAImprimir_BeginPrint(object sender, PrintEventArgs e)
        {
            this.DocumentoAImprimir.PrintController = new StandardPrintController();
            this._NoPagina = 0;
            this._Contador = 0;
            this._ImageHeight = 0;
            // Mono reports an empty PrintableArea: the page's own bounds stand in for it then.
            RectangleF area = this.DocumentoAImprimir.DefaultPageSettings.PrintableArea;
            if (area.IsEmpty) { area = this.DocumentoAImprimir.DefaultPageSettings.Bounds; }
            // PrintableArea and Bounds are in hundredths of an inch; multiplying by 25.4 / 100
            // gives millimetres, so 283 becomes 71.88 mm.
            double height = area.Height;
            this._HeightPage = (height * 25.4) / 100.0;
            double width = area.Width;
            this._WidthPage = (width * 25.4) / 100.0;
            this._SeparadorDeTotalesImpreso = false;
            // Pages narrower than 50 mm drop the limit to 25 characters, and through
            // MaximoCaracter the description limit to 16.
            if (this._WidthPage < 50.0)
            {
                this.MaximoCaracter = 0x19;
            }
        }

        /// <summary>
        /// Called once per page for as long as HasMorePages stays true. Row, QR and blank-line
        /// drawing each return early when there is no room, leaving HasMorePages true so the next
        /// call resumes with whatever is still queued.
        /// </summary>
        private void DocumentoAImprimir_PrintPage(object sender, PrintPageEventArgs e)
        {
            Point point;
            // Every position here is in millimetres, matching _HeightPage, _WidthPage and the font
            // height that Renglon reads.
            e.Graphics.PageUnit = GraphicsUnit.Millimeter;
            this._NoPagina++;
            if (!Information.IsNothing(this.HeaderImage))
            {
                if ((this.HeaderImage.Width != 0) && (this._NoPagina == 1))
                {
                    try
                    {
                        double margenGuardado = this._MargenIzquierdo;
                        // The left margin is set temporarily to centre the image. For example, a
                        // 200-pixel image at 100 dpi is 50.8 mm wide, so on a 72 mm page the
                        // margin is 10.6, rounded to 11 in the Point.
                        this._MargenIzquierdo = (this._WidthPage - ((this.HeaderImage.Width / this.HeaderImage.VerticalResolution) * 25.4)) / 2.0;
                        Graphics graphics = e.Graphics;
                        Image headerImage = this.HeaderImage;
                        point = new Point((int) Math.Round(this._MargenIzquierdo), (int) Math.Round(this.Renglon(ref e)));
                        // Drawn at its own size (pixels / dpi): given only a point, Mono draws an
                        // image one pixel to a page unit.
                        graphics.DrawImage(headerImage, new RectangleF(point, new SizeF(headerImage.Width / headerImage.HorizontalResolution * 25.4f, headerImage.Height / headerImage.VerticalResolution * 25.4f)));
                        double altoLogo = (this.HeaderImage.Height / this.HeaderImage.HorizontalResolution) * 25.4;
                        // Lines start below the logo's rounded height plus 3 mm; a 100-pixel image
                        // at 100 dpi gives 25.4, rounded to 25, plus 3, for 28.
                        this._ImageHeight = (int) Math.Round(Math.Round(altoLogo) + 3.0);
                        this._MargenIzquierdo = margenGuardado;
                    }
                    catch (Exception exception)
                    {
                        // Drawing errors are swallowed because the project error is set and
                        // cleared at once; rows still print, without the logo.
                        ProjectData.SetProjectError(exception);
                        ProjectData.ClearProjectError();
                    }
                    finally
                    {
                        // This runs whether or not drawing succeeded, so the header is disposed
                        // and cleared after page 1. A later Print call has no header unless a new
                        // image is assigned.
                        this.HeaderImage.Dispose();
                        this.HeaderImage = null;
                    }
                }
            }
            // From page 2 on, no image space sits above the rows.
            if (this._NoPagina > 1)
            {
                this._ImageHeight = 0;
            }
            // The bound is fixed from the row count at entry, and each pass reads row 0 and then
            // removes it, so each row queued at entry is visited once, in order.
            int ultimaFila = this.dtbLineas.Rows.Count - 1;
            int fila = 0;
            while (fila <= ultimaFila)
            {
                DataRow row = this.dtbLineas.Rows[0];
                // When the page height is exactly 285 mm, each row is preceded by an extra
                // ImprimirLinea call at the same Y, since the counter is not advanced between the
                // two calls. If that call finds no room, the page ends there.
                if (this._HeightPage == 285.0)
                {
                    if (!this.ImprimirLinea(@"\n", ref e, (TamanoDeLetra) Conversions.ToInteger(row["Tamano"]), (FontStyle) Conversions.ToInteger(row["Estilo"])))
                    {
                        this._Contador++;
                        return;
                    }
                }
                // When there is no room, ImprimirLinea has already zeroed _Contador and set
                // HasMorePages. The increment here makes the next page's first row start one line
                // down, and the unprinted row stays at the front of the queue.
                if (!this.ImprimirLinea(row["Texto"].ToString(), ref e, (TamanoDeLetra) Conversions.ToInteger(row["Tamano"]), (FontStyle) Conversions.ToInteger(row["Estilo"])))
                {
                    this._Contador++;
                    return;
                }
                row = null;
                // A row leaves the queue only after it has been drawn.
                this.dtbLineas.Rows.RemoveAt(0);
                this._Contador++;
                fila++;
            }
            if (!Information.IsNothing(this._QRCode))
            {
                bool liberarQr = true;
                if (this.QrCode.Width != 0)
                {
                    try
                    {
                        double margenGuardado = this._MargenIzquierdo;
                        this._MargenIzquierdo = (this._WidthPage - ((this.QrCode.Width / this.QrCode.VerticalResolution) * 25.4)) / 2.0;
                        double altoQr = (this.QrCode.Height / this.QrCode.HorizontalResolution) * 25.4;
                        // If the QR does not fit in the rest of the page, a new page is requested.
                        // liberarQr is set to false so the finally block keeps the image for that
                        // page.
                        if ((this.Renglon(ref e) + altoQr) > this._HeightPage)
                        {
                            e.HasMorePages = true;
                            this._MargenIzquierdo = margenGuardado;
                            liberarQr = false;
                            // On the next page, _Contador and _ImageHeight are both 0 and no top
                            // margin applies, so the QR goes at the very top.
                            this._Contador = 0;
                            return;
                        }
                        Graphics graphics = e.Graphics;
                        Image qrCode = this.QrCode;
                        point = new Point((int) Math.Round(this._MargenIzquierdo), (int) Math.Round(this.Renglon(ref e)));
                        graphics.DrawImage(qrCode, new RectangleF(point, new SizeF(qrCode.Width / qrCode.HorizontalResolution * 25.4f, qrCode.Height / qrCode.VerticalResolution * 25.4f)));
                        // Adding rather than assigning puts the closing blank line below the QR.
                        this._ImageHeight += (int) Math.Round(Math.Round(altoQr) + 3.0);
                        this._MargenIzquierdo = margenGuardado;
                    }
                    catch (Exception exception)
                    {
                        ProjectData.SetProjectError(exception);
                        ProjectData.ClearProjectError();
                    }
                    finally
                    {
                        // The QR is disposed after it is drawn or after an error, so it prints
                        // once; only the no-room case keeps it.
                        if (liberarQr)
                        {
                            this.QrCode.Dispose();
                            this.QrCode = null;
                        }
                    }
                }
            }
            // If the closing line does not fit, HasMorePages stays true. On the following page
            // _Contador is 0, so nothing more is drawn and the job ends.
            if (this.DibujaEspacio(ref e))
            {
                e.HasMorePages = false;
            }
        }

        /// <summary>
        /// Only sets the flag, which nothing else in the class reads.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns true when nothing was printed on this page (_Contador is 0) or when the blank
        /// line fitted. Returns false only when ImprimirLinea found no room.
        /// </summary>
        private bool DibujaEspacio(ref PrintPageEventArgs gfx)
        {
            if (this._Contador > 0)
            {
                if (!this.ImprimirLinea(" ", ref gfx, TamanoDeLetra.Predeterminado, FontStyle.Regular))
                {
                    return false;
                }
                this._Contador++;
            }
            return true;
        }

        /// <summary>
        /// Draws one line at Renglon's Y and returns true, or returns false when Y is past the page
        /// height less 15 mm. For example, on a 279.4 mm page a line is refused once Y exceeds
        /// 264.4. This method never advances _Contador; callers do so after a true result.
        /// </summary>
        public bool ImprimirLinea(string CadenaPorEscribir, ref PrintPageEventArgs gfx, TamanoDeLetra Tamano_De_Letra, FontStyle Estilo_Texto)
        {
            double posicionY = this.Renglon(ref gfx);
            this.ContadorGlobal++;
            if (posicionY > (this._HeightPage - 15.0))
            {
                gfx.HasMorePages = true;
                this._Contador = 0;
                return false;
            }
            // Mono's print Graphics places text in points whatever the page unit, so the row is drawn
            // in points (72 to 25.4 mm) on both runtimes, then the unit goes back to millimetres.
            gfx.Graphics.PageUnit = GraphicsUnit.Point;
            // Millimetres are converted to points, so 28 mm × 72 / 25.4 ≈ 79.4 pt.
            float x = (float) (this._MargenIzquierdo * 72.0 / 25.4), y = (float) (posicionY * 72.0 / 25.4);
            // Default size with regular style reuses the base font; any other combination builds a
            // temporary font at the enum's point size. Line spacing still follows the base font's
            // height.
            if ((Tamano_De_Letra != TamanoDeLetra.Predeterminado) || (Estilo_Texto != FontStyle.Regular))
            {
                Font font = new Font(this.NombreLetra, (float) Tamano_De_Letra, Estilo_Texto);
                gfx.Graphics.DrawString(CadenaPorEscribir, font, this._ColorDeLaFuente, x, y, new StringFormat());
                font.Dispose();
                GC.Collect();
            }
            else
            {
                gfx.Graphics.DrawString(CadenaPorEscribir, this._FuenteImpresa, this._ColorDeLaFuente, x, y, new StringFormat());
            }
            gfx.Graphics.PageUnit = GraphicsUnit.Millimeter;
            return true;
        }

        /// <summary>
        /// Draws with the base font directly in the Graphics' current unit, with no conversion to
        /// points. ContadorGlobal is counted only when the line fits.
        /// </summary>
        public bool ImprimirLineaAnt(string CadenaPorEscribir, ref PrintPageEventArgs gfx)
        {
            double posicionY = this.Renglon(ref gfx);
            if (posicionY > (this._HeightPage - 15.0))
            {
                gfx.HasMorePages = true;
                this._Contador = 0;
                return false;
            }
            this.ContadorGlobal++;
            gfx.Graphics.DrawString(CadenaPorEscribir, this._FuenteImpresa, this._ColorDeLaFuente, (float) this._MargenIzquierdo, (float) posicionY, new StringFormat());
            return true;
        }

        /// <summary>
        /// Compares the name exactly, case-sensitively, against each installed printer.
        /// </summary>
        private bool ImpresoraExistente(string impresora)
        {
            foreach (object instalada in PrinterSettings.InstalledPrinters)
            {
                if (Operators.CompareString(impresora, Conversions.ToString(instalada), false) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queue lines and set HeaderImage and QrCode before calling this. The base font is built
        /// here because Renglon needs it during printing. If no installed printer matches the name,
        /// nothing prints, no error is raised and the rows stay queued.
        /// </summary>
        public void ImprimeTicketTermico(string impresora)
        {
            this._FuenteImpresa = new Font(this.NombreLetra, (float) this.TamanoLetra, FontStyle.Regular);
            if (this.ImpresoraExistente(impresora))
            {
                this.DocumentoAImprimir.PrinterSettings.PrinterName = impresora;
                this.DocumentoAImprimir.PrintController = new StandardPrintController();
                this.DocumentoAImprimir.Print();
            }
        }

        /// <summary>
        /// The setter moves both handlers from the old document to the new one instead of adding
        /// them twice. Removal works because the new delegates compare equal to the ones added
        /// earlier.
        /// </summary>
        private PrintDocument DocumentoAImprimir
        {
            get
            {
                return this._DocumentoAImprimir;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                PrintPageEventHandler printPageHandler = new PrintPageEventHandler(this.DocumentoAImprimir_PrintPage);
                PrintEventHandler beginPrintHandler = new PrintEventHandler(this.DocumentoAImprimir_BeginPrint);
                if (this._DocumentoAImprimir != null)
                {
                    this._DocumentoAImprimir.PrintPage -= printPageHandler;
                    this._DocumentoAImprimir.BeginPrint -= beginPrintHandler;
                }
                this._DocumentoAImprimir = value;
                if (this._DocumentoAImprimir != null)
                {
                    this._DocumentoAImprimir.PrintPage += printPageHandler;
                    this._DocumentoAImprimir.BeginPrint += beginPrintHandler;
                }
            }
        }

        /// <summary>
        /// Drawn only on page 1 of a print, then disposed and set to null.
        /// </summary>
        public Image HeaderImage
        {
            get
            {
                return this._HeaderImage;
            }
            set
            {
                this._HeaderImage = value;
            }
        }

        /// <summary>
        /// A changed value also sets the description limit to 9 fewer, so 25 gives 16. The checked
        /// subtraction throws OverflowException for values within 9 of int.MinValue.
        /// </summary>
        public int MaximoCaracter
        {
            get
            {
                return this._CaracteresMaximos;
            }
            set
            {
                if (value != this._CaracteresMaximos)
                {
                    this._CaracteresMaximos = value;
                    this._CaracteresMaximosDescripcion = checked(value - 9);
                }
            }
        }

        /// <summary>
        /// A later change to MaximoCaracter overwrites this value.
        /// </summary>
        public int MaximoCaracterDescripcion
        {
            get
            {
                return this._CaracteresMaximosDescripcion;
            }
            set
            {
                if (value != this._CaracteresMaximosDescripcion)
                {
                    this._CaracteresMaximosDescripcion = value;
                }
            }
        }

        /// <summary>
        /// Read whenever a font is built: once for the base font in ImprimeTicketTermico, and again
        /// for each row with a non-default size or style.
        /// </summary>
        public string NombreLetra
        {
            get
            {
                return this._NombreDeLaFuente;
            }
            set
            {
                if (Operators.CompareString(value, this._NombreDeLaFuente, false) != 0)
                {
                    this._NombreDeLaFuente = value;
                }
            }
        }

        /// <summary>
        /// Printed once after the rows, then disposed and set to null by PrintPage unless it had to
        /// move to a new page.
        /// </summary>
        public Image QrCode
        {
            get
            {
                return this._QRCode;
            }
            set
            {
                this._QRCode = value;
            }
        }

        /// <summary>
        /// Y in millimetres is the line count times the base font height, plus image space, plus
        /// the top margin on page 1. For example, 3 lines of a 3.5 mm font below a 28 mm logo on
        /// page 1 give 10.5 + 28 + 5 = 43.5.
        /// </summary>
        private double Renglon(ref PrintPageEventArgs gfx)
        {
            double posicionY = (this._Contador * this._FuenteImpresa.GetHeight(gfx.Graphics)) + this._ImageHeight;
            if (this._NoPagina == 1)
            {
                posicionY += this._MargenSuperior;
            }
            return posicionY;
        }

        /// <summary>
        /// Point size of the base font. It is read only by ImprimeTicketTermico, so it must be set
        /// before that call.
        /// </summary>
        public int TamanoLetra
        {
            get
            {
                return this._TamanoDeLaFuente;
            }
            set
            {
                if (value != this._TamanoDeLaFuente)
                {
                    this._TamanoDeLaFuente = value;
                }
            }
        }
    }
}
