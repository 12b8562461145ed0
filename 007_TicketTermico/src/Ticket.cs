/*
 * Queues the lines of a receipt as rows in a DataTable and prints them with
 * System.Drawing.Printing on a narrow page. The AgregarLinea overloads and AgregarConcepto wrap
 * text into rows that fit a character budget, pad each row through Alinear using the current
 * Alineacion, and queue it with its size and style through AgregaRenglon. A print or preview call
 * builds the default font, checks the printer name, and runs the document. BeginPrint then resets
 * the counters and reads the page size, and PrintPage draws the logo, takes rows from the front of
 * the queue, then draws the QR image, asking for more pages when space runs out. _Contador,
 * _ImageHeight and _NoPagina are shared state that Renglon turns into a vertical position, so
 * _FuenteImpresa must exist before printing starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Ticket_Termico
{
    public class Ticket
    {
        /// <summary>
        /// Each value is a point size: ImprimirLinea builds a font from it and cuentaCaracteres
        /// divides by it. Normal and Pequeño are aliases of Predeterminado and Pequena.
        /// </summary>
        public enum TamanoDeLetra
        {
            Gigantesco = 11,
            MuyGrande = 10,
            Grande = 9,
            Predeterminado = 8,
            Normal = Predeterminado,
            Mediana = 7,
            Pequena = 6,
            Pequeño = Pequena,
            Diminuta = 5,
            SuperChica = 4
        }
        /// <summary>
        /// Izquierda is 0, so it is the alignment until one is set. Centro is an alias of Centrada.
        /// </summary>
        public enum AlineacionLetra
        {
            Izquierda,
            Centrada,
            Centro = Centrada,
            Derecha
        }

        private bool disposedValue = false;
        /// <summary>
        /// Page height and width in millimetres, filled by DocumentoAImprimir_BeginPrint for each
        /// job.
        /// </summary>
        private double _HeightPage = 0;
        private double _WidthPage = 0;
        /// <summary>
        /// Characters per row at Gigantesco size. cuentaCaracteres scales it for smaller sizes.
        /// </summary>
        private int _Letras_por_Linea = 25;
        private int _MargenIzqLogo = 20;
        private int _MargenIzqQRCode = 100;
        /// <summary>
        /// Vertical space already used by images on the current page, in hundredths of an inch, and
        /// added to every row position in Renglon.
        /// </summary>
        private int _ImageHeight = 0;
        /// <summary>
        /// Rows placed on the current page. It is reset when a page is full and when a job begins.
        /// </summary>
        private int _Contador = 0;
        private int _NoPagina = 0;
        /// <summary>
        /// In hundredths of an inch, because ImprimirLinea multiplies it by 0.72 to get points.
        /// </summary>
        private double _MargenIzquierdo = 0.0;
        /// <summary>
        /// Added only on the first page of a job.
        /// </summary>
        private double _MargenSuperior = 5;
        private string _NombreDeLaFuente = "Lucida Console";
        private int _TamanoDeLaFuente = (int)Ticket_Termico.Ticket.TamanoDeLetra.Predeterminado; //8
        private SolidBrush _ColorDeLaFuente = new SolidBrush(Color.Black);
        private Image _HeaderImage;
        private Image _QRCode;
        /// <summary>
        /// Read by Alinear while text is being wrapped, so it applies when rows are queued, not
        /// when they are printed.
        /// </summary>
        private Ticket_Termico.Ticket.AlineacionLetra _Alineacion;
        private PrintDocument _DocumentoAImprimir = new PrintDocument();
        /// <summary>
        /// The setter moves both handlers from the old document to the new one, so the new document
        /// drives this ticket and the old one no longer calls back into it.
        /// </summary>
        public PrintDocument DocumentoAImprimir
        {
            get { return this._DocumentoAImprimir; }
            set
            {
                if (this._DocumentoAImprimir != null)
                {
                    this._DocumentoAImprimir.BeginPrint -= new System.Drawing.Printing.PrintEventHandler(this.DocumentoAImprimir_BeginPrint);
                    this._DocumentoAImprimir.PrintPage -= new System.Drawing.Printing.PrintPageEventHandler(this.DocumentoAImprimir_PrintPage);
                }
                this._DocumentoAImprimir = value;
                if (this._DocumentoAImprimir != null)
                {
                    this._DocumentoAImprimir.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.DocumentoAImprimir_BeginPrint);
                    this._DocumentoAImprimir.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.DocumentoAImprimir_PrintPage);
                }
            }
        }
        // Mono leaves an image made in memory at 0 dpi where .NET gives it the screen's 96, and the
        // page layout divides by the resolution: such an image is given 96 dpi.
        public Image Logotipo
        {
            get { return this._HeaderImage; }
            set { this._HeaderImage = value; if (value is Bitmap && value.HorizontalResolution == 0) ((Bitmap)value).SetResolution(96, 96); }
        }
        public int Letras_por_Linea
        {
            get { return this._Letras_por_Linea; }
            set { this._Letras_por_Linea = value; }
        }
        public double Margen_Izquierdo
        {
            get { return this._MargenIzquierdo; }
            set { this._MargenIzquierdo = value; }
        }
        /// <summary>
        /// Gets the same 96 dpi fix as Logotipo, because PrintPage divides by this image's
        /// resolution too.
        /// </summary>
        public Image QrCode
        {
            get { return this._QRCode; }
            set { this._QRCode = value; if (value is Bitmap && value.HorizontalResolution == 0) ((Bitmap)value).SetResolution(96, 96); }
        }
        /// <summary>
        /// The default font is built from this size and Nombre_Letra when printing starts. Rows
        /// queued at Predeterminado size in Regular style use that font.
        /// </summary>
        public int Tamano_Letra
        {
            get { return this._TamanoDeLaFuente; }
            set { if (value != this._TamanoDeLaFuente) { this._TamanoDeLaFuente = value; } }
        }
        public string Nombre_Letra
        {
            get { return this._NombreDeLaFuente; }
            set { if (value != this._NombreDeLaFuente) { this._NombreDeLaFuente = value; } }
        }
        public int Margen_Izq_Logo
        {
            get { return this._MargenIzqLogo; }
            set { this._MargenIzqLogo = value; }
        }
        public int Margen_Izq_QRCode
        {
            get { return this._MargenIzqQRCode; }
            set { this._MargenIzqQRCode = value; }
        }
        public AlineacionLetra Alineacion
        {
            get { return this._Alineacion; }
            set { this._Alineacion = value; }
        }

        /// <summary>
        /// PrintPage reads the three columns by position (0 text, 1 size, 2 style), so their order
        /// must stay as is. The handlers are hooked to the initial document here, and the
        /// DocumentoAImprimir setter moves them if the document is replaced.
        /// </summary>
        public Ticket()
        {
            this.dtbLineas = new DataTable();
            this.dtbLineas.Columns.Add("Texto", System.Type.GetType("System.String"));
            this.dtbLineas.Columns.Add("Tamano", System.Type.GetType("System.Int32"));
            this.dtbLineas.Columns.Add("Estilo", System.Type.GetType("System.Int32"));

            this.DocumentoAImprimir.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.DocumentoAImprimir_BeginPrint);
            this.DocumentoAImprimir.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.DocumentoAImprimir_PrintPage);
        }

        /// <summary>
        /// Incremented on every ImprimirLinea call, including calls that refuse a row because the
        /// page is full.
        /// </summary>
        private int ContadorGlobal;
        /// <summary>
        /// Works as a queue: rows are added at the end and PrintPage removes each row from the
        /// front once it is drawn, so after a completed job the table is empty.
        /// </summary>
        private DataTable dtbLineas;

        /// <summary>
        /// Sets Alineacion for this call and for every later call that does not set it. The text is
        /// split on '\n' into paragraphs and each paragraph is wrapped separately, so "A\nB" gives
        /// at least two rows. A '\r' stays in the text.
        /// </summary>
        public void AgregarLinea(string cadena_texto, Ticket_Termico.Ticket.AlineacionLetra alineacion, Ticket_Termico.Ticket.TamanoDeLetra tamano_letra = TamanoDeLetra.Predeterminado, System.Drawing.FontStyle estilo_fuente = System.Drawing.FontStyle.Regular)        
        {
            String[] parrafos;
            String[] renglones;
            Alineacion = alineacion;
            
            parrafos = cadena_texto.Split('\n');

            for (int i = 0; i < parrafos.Length; i++)
            {
                renglones = cuentaCaracteres(parrafos[i], tamano_letra);
                    
                for (int j = 0; j < renglones.Length; j++) 
                {
                    AgregaRenglon(renglones[j],(int)tamano_letra,estilo_fuente);
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Same as the other overload, but keeps whatever Alineacion was last set, which is
        /// Izquierda if none was.
        /// </summary>
        public void AgregarLinea(string cadena_de_texto, Ticket_Termico.Ticket.TamanoDeLetra tamano_letra = TamanoDeLetra.Predeterminado, System.Drawing.FontStyle estilo_texto = System.Drawing.FontStyle.Regular)
        {
            String[] parrafos;
            String[] renglones;

            parrafos = cadena_de_texto.Split('\n');

            for (int i = 0; i < parrafos.Length; i++)
            {
                renglones = cuentaCaracteres(parrafos[i], tamano_letra);

                for (int j = 0; j < renglones.Length; j++)
                {
                    AgregaRenglon(renglones[j], (int)tamano_letra, estilo_texto);
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Pads texto with spaces to ancho characters, on the side chosen by _Alineacion.
        /// </summary>
        private string Alinear(string texto,int ancho)
        {
            string temp = "";
            string temp_text = "";
            if (_Alineacion == AlineacionLetra.Derecha)
            {
                // Removes the single trailing space that the word wrapping appends, so
                // right-aligned text ends flush. For example, "Total " with ancho 10 becomes five
                // spaces followed by "Total".
                if (texto[texto.Length - 1] == ' ')
                {
                    texto = texto.Remove(texto.Length - 1);
                }
                for (int i = 0; i < ancho - texto.Length; i++)
                {
                    temp = temp + " ";
                }
                temp_text = temp + texto;
            }
            else if (_Alineacion == AlineacionLetra.Centrada)
            {
                // Centring pads only the left side, and the halving rounds down, so (34 - 10) / 2
                // = 12. Text wider than ancho gets no padding.
                for (int i = 0; i < (ancho - texto.Length)/2; i++)
                {
                    temp = temp + " ";
                }
                temp_text = temp + texto;
            }
            else
            {
                // Left alignment pads on the right, so every row is ancho characters long when the
                // text fits.
                for (int i = 0; i < ancho - texto.Length; i++)
                {
                    temp = temp + " ";
                }
                temp_text = texto + temp;
            }
            return temp_text;
        }
        /// <summary>
        /// Wraps one paragraph into rows no longer than a limit that depends on the font size, and
        /// returns the rows already padded by Alinear.
        /// </summary>
        private string[] cuentaCaracteres(string parrafo, Ticket_Termico.Ticket.TamanoDeLetra tamano_letra)        
        {
            String[] palabras;
            List<String> lineas = new List<String>();
            char[] delimitador = { ' ' };
            palabras = parrafo.Split(delimitador);
            int i = 0;
            string temp_text = "";
            // Integer arithmetic: with 25 letters per line, size 8 gives 11 * 25 / 8 = 34, size 11
            // gives 25, and size 4 gives 68. The limit grows as the letters get smaller.
            int CaracterPermitido = (int)TamanoDeLetra.Gigantesco * _Letras_por_Linea / (int)(tamano_letra);
            while (i < palabras.Length)
            {
                temp_text = "";
                if (palabras[i].Length > CaracterPermitido)
                {
                    int j = 0;
                    try
                    {
                        // A word longer than a row is cut into full-width pieces. The Substring
                        // for the last, shorter piece throws, and the catch adds that remainder
                        // padded by Alinear. With a limit of 34, a 40-letter word gives one
                        // 34-letter piece and then a 6-letter tail. A word whose length is an
                        // exact multiple of the limit ends without the exception and gets no tail.
                        while (j < (palabras[i].Length))
                        {
                            temp_text = palabras[i].Substring(j, CaracterPermitido);
                            lineas.Add(temp_text);
                            j = j + CaracterPermitido;
                        }
                    }
                    catch
                    {
                        temp_text = palabras[i].Substring(j, palabras[i].Length - j);
                        lineas.Add(Alinear(temp_text,CaracterPermitido));
                        
                    }
                    i = i + 1;
                }
                else
                {
                    try
                    {
                        // Greedy packing: each word is appended with a trailing space while the
                        // current length plus the next word fits. With a limit of 10 and the words
                        // "ab", "cde", "fghij", the first row is "ab cde " (7 characters), because
                        // 7 + 5 exceeds 10, and "fghij " starts the next row. After the last word
                        // the index runs past the array, and the empty catch ends the row. An
                        // empty paragraph therefore yields one blank row.
                        while (temp_text.Length + palabras[i].Length <= CaracterPermitido)
                        {
                            temp_text = temp_text + palabras[i] + " ";
                            i = i + 1;
                        }
                    }
                    catch { }
                    lineas.Add(Alinear(temp_text, CaracterPermitido));
                }
            }
            return lineas.ToArray();
        }
        /// <summary>
        /// Works like cuentaCaracteres, except that the limit is the column width NoCaracteres as
        /// given, not scaled by font size.
        /// </summary>
        private string[] cuentaCaracteresCol(string parrafo, Ticket_Termico.Ticket.TamanoDeLetra tamano_letra,int NoCaracteres)
        {
            String[] palabras;
            List<String> lineas = new List<String>();
            char[] delimitador = { ' ' };
            palabras = parrafo.Split(delimitador);
            int i = 0;
            string temp_text = "";
            int CaracterPermitido = NoCaracteres;
            while (i < palabras.Length)
            {
                temp_text = "";
                if (palabras[i].Length > CaracterPermitido)
                {
                    int j = 0;
                    try
                    {
                        while (j < (palabras[i].Length))
                        {
                            temp_text = palabras[i].Substring(j, CaracterPermitido);
                            lineas.Add(temp_text);
                            j = j + CaracterPermitido;
                        }
                    }
                    catch
                    {
                        temp_text = palabras[i].Substring(j, palabras[i].Length - j);
                        lineas.Add(Alinear(temp_text, CaracterPermitido));

                    }
                    i = i + 1;
                }
                else
                {
                    try
                    {
                        while (temp_text.Length + palabras[i].Length <= CaracterPermitido)
                        {
                            temp_text = temp_text + palabras[i] + " ";
                            i = i + 1;
                        }
                    }
                    catch { }
                    lineas.Add(Alinear(temp_text, CaracterPermitido));
                }
            }
            return lineas.ToArray();
        }
        /// <summary>
        /// Builds table-like rows: each value is wrapped to its own column width, and the number of
        /// printed rows equals the tallest column. Cells are padded using the current Alineacion.
        /// </summary>
        public void AgregarConcepto(string[] valorcolumna,int[] anchocolumna,Ticket_Termico.Ticket.TamanoDeLetra tamano_letra, System.Drawing.FontStyle estilo_fuente)        
        {
            if (valorcolumna.Length == anchocolumna.Length)
            {
                string[][] celdas = new string[valorcolumna.Length][];
                for (int i = 0; i < valorcolumna.Length; i++)
                {
                    celdas[i] = cuentaCaracteresCol(valorcolumna[i], tamano_letra, anchocolumna[i]);
                }
                // Finds how many rows the tallest column needs. Shorter columns are filled with
                // blanks below.
                int maxRenglones = celdas[0].Length;
                for (int i = 0; i < celdas.Length; i++)
                {
                    if ( celdas[i].Length > maxRenglones)
                        maxRenglones = celdas[i].Length;
                }
                for (int i = 0; i < maxRenglones; i++)
                {
                    string TextoACapturar = "";
                    for (int j = 0; j < valorcolumna.Length; j++)
                    {
                        try
                        {
                            // Each filled cell is followed by one space. For a column that has run
                            // out of rows, indexing past its end throws, and the catch puts in
                            // anchocolumna[j] spaces instead. With widths {20, 8}, if only the
                            // first column wraps to a second row, that row ends with 8 spaces for
                            // the second column.
                            TextoACapturar = TextoACapturar + celdas[j][i] + " ";
                        }
                        catch
                        {
                            for (int k = 0; k < anchocolumna[j]; k++)
                            {
                                TextoACapturar = TextoACapturar + " ";
                            }
                        }
                    }
                    AgregaRenglon(TextoACapturar, (int)tamano_letra, estilo_fuente);
                }
            }
            else
            {
                // When the two arrays differ in length, only the message box appears and nothing
                // is queued.
                MessageBox.Show("No coinciden los valores");
            }
        }
        //--Sí la impresora seleccionada no existe entonces no realizará la impresión.
        public void ImprimeTicketTermico(string impresora)
        {
            // The font is built before the printer check because Renglon and ImprimirLinea read
            // _FuenteImpresa on every row. StandardPrintController prints without showing the
            // progress dialog.
            _FuenteImpresa = new Font(Nombre_Letra, (float)Tamano_Letra, FontStyle.Regular);
            if (!ImpresoraExistente(impresora))return;
            this.DocumentoAImprimir.PrinterSettings.PrinterName = impresora;
            this.DocumentoAImprimir.PrintController = new StandardPrintController();
            this.DocumentoAImprimir.Print();
        }
        //--Sí la impresora seleccionada no existe entonces no realizará la impresión.
        public void VistaPreviaTicketTermico(string impresora)        
        {
            // Generating the preview runs PrintPage, which removes drawn rows from the queue and
            // disposes the logo and QR images. A later print on the same instance therefore has no
            // rows left.
            _FuenteImpresa = new Font(Nombre_Letra, (float)Tamano_Letra, FontStyle.Regular);
            if (!ImpresoraExistente(impresora)) return;
            this.DocumentoAImprimir.PrinterSettings.PrinterName = impresora;
            this.DocumentoAImprimir.PrintController = new StandardPrintController();
            using (PrintPreviewDialog vistaPrevia = new PrintPreviewDialog())
            {
                vistaPrevia.Document = this.DocumentoAImprimir;
                vistaPrevia.ShowDialog();
            }
        }

        /// <summary>
        /// Rows are appended at the end, so they print in the order they were added.
        /// </summary>
        private void AgregaRenglon(string cadena_texto, int tamano_de_letra, System.Drawing.FontStyle estilo_texto)        
        {
            DataRow fila = dtbLineas.NewRow();
            fila["Texto"] = cadena_texto;
            fila["Tamano"] = tamano_de_letra;
            fila["Estilo"] = estilo_texto;
            dtbLineas.Rows.Add(fila);
            GC.Collect();
        }
        private double AlineaTextoaLaDerecha(string texto, System.Drawing.Printing.PrintPageEventArgs gfx)
        {
            SizeF tamanoTexto;
            tamanoTexto = gfx.Graphics.MeasureString(texto, _FuenteImpresa);
            return _WidthPage - tamanoTexto.Width;
        }
        private double AlineaTextoCentrado(string texto, System.Drawing.Printing.PrintPageEventArgs gfx)
        {
            SizeF tamanoTexto;
            tamanoTexto = gfx.Graphics.MeasureString(texto, _FuenteImpresa);
            return (_WidthPage - tamanoTexto.Width) / 2;
        }
        Font _FuenteImpresa;
        /// <summary>
        /// Compares with exact, case-sensitive string equality against each installed printer name.
        /// A null or unknown name gives false.
        /// </summary>
        private bool ImpresoraExistente(string impresora)
        {
            foreach (string instalada in PrinterSettings.InstalledPrinters)
            {
                if (impresora == instalada) 
                {
                    return true;
                }
            }
            return false;
        }
        private void DocumentoAImprimir_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // Mono takes the controller after BeginPrint: the preview's own one must stay.
            if (!this.DocumentoAImprimir.PrintController.IsPreview)
                this.DocumentoAImprimir.PrintController = new StandardPrintController();
            // Each job starts at the top of its first page.
            _NoPagina = 0;
            _Contador = 0;
            _ImageHeight = 0;
            // PrintableArea is in hundredths of an inch, and this converts it to millimetres, so
            // 283 becomes 71.88.
            // Mono reports an empty PrintableArea: the page's own bounds stand in for it then.
            RectangleF area = this.DocumentoAImprimir.DefaultPageSettings.PrintableArea;
            if (area.IsEmpty) area = this.DocumentoAImprimir.DefaultPageSettings.Bounds;
            _HeightPage = area.Height * 25.4 / 100;
            _WidthPage = area.Width * 25.4 / 100;
            // Wrapping happens when rows are queued, so this only affects text added after a job
            // has started, not rows already in the table.
            if (_WidthPage < 50) Letras_por_Linea = 25;
        }

        private void DocumentoAImprimir_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // For a printer, the Display unit is a hundredth of an inch, so row positions, margins
            // and image sizes below are in hundredths of an inch.
            e.Graphics.PageUnit = GraphicsUnit.Display;
            _NoPagina = _NoPagina + 1;

            if (Logotipo != null) 
            {
                // The logo goes only on the first page. The finally block disposes and clears it
                // whether or not drawing succeeded, so a later job on the same instance has no
                // logo.
                if (Logotipo.Width != 0 & _NoPagina == 1)
                {
                    try
                    {
                        // Drawn at its own size (pixels / dpi): given only a point, Mono draws an
                        // image one pixel to a page unit.
                        e.Graphics.DrawImage(Logotipo, new RectangleF(Margen_Izq_Logo, (int)Renglon(e), Logotipo.Width / Logotipo.HorizontalResolution * 100, Logotipo.Height / Logotipo.VerticalResolution * 100));
                        // The stored height is the drawn height plus a 3-unit gap. For example,
                        // 150 px at 96 dpi gives 156.25, which rounds to 156, plus 3, so 159
                        // hundredths.
                        double alto = Logotipo.Height / Logotipo.HorizontalResolution * 100;
                        _ImageHeight = (int)System.Math.Round(alto);
                        _ImageHeight = _ImageHeight + 3;
                    }
                    catch (Exception ex) { }
                    finally
                    {
                        Logotipo.Dispose();
                        Logotipo = null;
                    }
                }
            }
            // Pages after the first start their rows at the top, with no image offset.
            if (_NoPagina > 1)
            {
                _ImageHeight = 0;
            }

            // Each pass draws the front row and removes it only after it is drawn. If it is
            // refused, the row stays queued for the next page. ImprimirLinea has already set
            // _Contador to 0, and the increment here makes it 1, so the next page starts one row
            // height below its top.
            while (dtbLineas.Rows.Count > 0)
            {
                if (_HeightPage == 285)
                {
                    if (!ImprimirLinea(char.ConvertFromUtf32(10) + char.ConvertFromUtf32(13), e, (Ticket.TamanoDeLetra)Convert.ToInt32(this.dtbLineas.Rows[0].ItemArray[1].ToString()), (FontStyle)Convert.ToInt32(this.dtbLineas.Rows[0].ItemArray[2].ToString())))                    
                    {
                        this._Contador = _Contador + 1;
                        return;
                    }
                }
                // Size and style are read back by column position and converted through strings to
                // their enum types.
                if (!ImprimirLinea(this.dtbLineas.Rows[0].ItemArray[0].ToString(), e, (Ticket.TamanoDeLetra)Convert.ToInt32(this.dtbLineas.Rows[0].ItemArray[1].ToString()), (FontStyle)Convert.ToInt32(this.dtbLineas.Rows[0].ItemArray[2].ToString())))
                {
                    this._Contador = _Contador + 1;
                    return;
                }
                this.dtbLineas.Rows.RemoveAt(0);
                this._Contador = _Contador + 1;
            }


            //Image QRCode
            if (QrCode != null)
            {
                bool liberarQr = true;
                if (QrCode.Width != 0)
                {
                    try
                    {
                        double MargenTemp = _MargenIzquierdo;
                        _MargenIzquierdo = (_WidthPage - (QrCode.Width / QrCode.VerticalResolution * 25.4)) / 2;
                        // In hundredths of an inch, as Renglon and the logo's height.
                        double alto = QrCode.Height / QrCode.HorizontalResolution * 100;
                        // A QR image that does not fit is kept undisposed (liberarQr false) and is
                        // drawn at the top of the next page.
                        if ((Renglon(e) + alto) > _HeightPage * 100 / 25.4)
                        {
                            e.HasMorePages = true;
                            _MargenIzquierdo = MargenTemp;
                            liberarQr = false;
                            _Contador = 0;
                            return;
                        }
                        // Placed horizontally at Margen_Izq_QRCode and vertically at the current
                        // row position.
                        e.Graphics.DrawImage(QrCode, new RectangleF(Margen_Izq_QRCode, Convert.ToInt32(Renglon(e)), QrCode.Width / QrCode.HorizontalResolution * 100, QrCode.Height / QrCode.VerticalResolution * 100));


                        // Adds the QR height plus a 3-unit gap, so the trailing blank row from
                        // DibujaEspacio falls below the image.
                        _ImageHeight = _ImageHeight + Convert.ToInt32(System.Math.Round(alto) + 3);
                        _MargenIzquierdo = MargenTemp;
                    }
                    catch (Exception ex) { }
                    finally
                    {
                        if (liberarQr)
                        {
                            QrCode.Dispose();
                            QrCode = null;
                        }
                    }
                }
            }


            // If the trailing blank row does not fit, ImprimirLinea has already set HasMorePages.
            // Otherwise the job ends with this page.
            if (!DibujaEspacio(e)) return; e.HasMorePages = false;
        }
        /// <summary>
        /// Draws one row at the position given by Renglon, or returns false and requests another
        /// page when that position is past the page limit. When it returns false, nothing is drawn.
        /// </summary>
        private bool ImprimirLinea(string CadenaPorEscribir, System.Drawing.Printing.PrintPageEventArgs gfx, Ticket.TamanoDeLetra Tamano_De_Letra, FontStyle Estilo_Texto)
        {
            double Renglon_Y = Renglon(gfx);
            ContadorGlobal = ContadorGlobal + 1;
            if (Renglon_Y > (this._HeightPage + 800))
            {
                gfx.HasMorePages = true;
                _Contador = 0;
                return false;
            }
            // Mono's print Graphics places text in points whatever the page unit, so the row is drawn
            // in points (72 to 100 hundredths of an inch) on both runtimes, then the unit goes back.
            gfx.Graphics.PageUnit = GraphicsUnit.Point;
            // Example: a margin of 10 hundredths becomes 7.2 pt, and a row at position 99 becomes
            // (99 + 1) * 0.72 = 72 pt, one inch down.
            float x = (float)_MargenIzquierdo * 0.72f, y = ((float)Renglon_Y + 1) * 0.72f;
            if (Tamano_De_Letra != TamanoDeLetra.Predeterminado || Estilo_Texto != System.Drawing.FontStyle.Regular)
            {
                // A row with a non-default size or style gets its own font, which is disposed once
                // the row is drawn. Its vertical step still comes from _FuenteImpresa in Renglon.
                Font fuenteTemporal = new Font(this.Nombre_Letra, (float)Tamano_De_Letra, Estilo_Texto);
                gfx.Graphics.DrawString(CadenaPorEscribir, fuenteTemporal, this._ColorDeLaFuente, x, y, new System.Drawing.StringFormat());
                fuenteTemporal.Dispose();
                GC.Collect();
            }
            else
            {
                gfx.Graphics.DrawString(CadenaPorEscribir, _FuenteImpresa, this._ColorDeLaFuente, x, y, new System.Drawing.StringFormat());
            }
            // Font.GetHeight(Graphics) returns the height in the current page unit, so Renglon
            // needs Display restored here. If Point were left in place, the following row steps
            // would use point values instead of hundredths.
            gfx.Graphics.PageUnit = GraphicsUnit.Display;
            return true;
        }

        /// <summary>
        /// The row position is the row count times the default font height, plus the image offset,
        /// plus the top margin on page one only. For example, on page one with _Contador 3, a 159
        /// logo and row height h, the position is 3h + 159 + 5.
        /// </summary>
        private double Renglon(System.Drawing.Printing.PrintPageEventArgs gfx)
        {
            double renglon = _Contador * _FuenteImpresa.GetHeight(gfx.Graphics) + this._ImageHeight;
            if (_NoPagina == 1)
            {
                renglon += _MargenSuperior;
            }
            return renglon;
        }
        /// <summary>
        /// Adds a trailing blank row only when this page already holds rows, and counts it in
        /// _Contador.
        /// </summary>
        private bool DibujaEspacio(System.Drawing.Printing.PrintPageEventArgs gfx)
        {
            if (_Contador > 0)
            {
                if (!ImprimirLinea(" ", gfx, TamanoDeLetra.Predeterminado, FontStyle.Regular))
                {
                    return false;
                }
                _Contador = _Contador + 1;
            }
            return true;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
            }
            disposedValue = true;
        }

        #region " IDisposable Support "

        /// <summary>
        /// Calls Dispose(true) and then GC.SuppressFinalize, which removes the object from the
        /// finalization queue.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
