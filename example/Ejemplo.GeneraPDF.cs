using System;
using System.Drawing.Printing;
using System.Globalization;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>Reports 004's error message; 0 when there is none.</summary>
        static int Resultado(GeneraPDF.GeneraPDF pdf, string hecho)
        {
            if (!string.IsNullOrEmpty(pdf._MensajeError)) { Console.Error.WriteLine(pdf._MensajeError); return 1; }
            Console.WriteLine(hecho);
            return 0;
        }

        /// <summary>pdf XML CARPETA NOMBRE REPORTE.rpt: the host reads the CFDI, then 004 writes its report as CARPETA/NOMBRE.pdf.</summary>
        static int Pdf(string[] args)
        {
            var pdf = new GeneraPDF.GeneraPDF();
            pdf.Leer_XML(args[0]);
            pdf.genera_PDF(args[0], args[1], args[2], args[3]);
            return Resultado(pdf, args[1] + "/" + args[2] + ".pdf");
        }

        /// <summary>imprimir IMPRESORA XML REPORTE.rpt: the host reads the CFDI, then 004 prints its report.</summary>
        static int Imprimir(string[] args)
        {
            var pdf = new GeneraPDF.GeneraPDF();
            var impresora = new PrinterSettings { PrinterName = args[0] };
            pdf.Leer_XML(args[1]);
            pdf.Imprimiendo_genera_PDF(impresora, impresora.DefaultPageSettings, args[1], args[2]);
            return Resultado(pdf, "impreso en " + args[0]);
        }

        /// <summary>ticket IMPRESORA XML: 004 prints the CFDI as a thermal ticket (through 007).</summary>
        static int Ticket(string[] args)
        {
            var pdf = new GeneraPDF.GeneraPDF();
            pdf.Imprimir_Ticket(args[1], args[0]);
            return Resultado(pdf, "impreso en " + args[0]);
        }

        /// <summary>qr XML PNG: 004 writes the CFDI's verification QR as a PNG.</summary>
        static int Qr(string[] args)
        {
            var pdf = new GeneraPDF.GeneraPDF();
            pdf.AgregarXML(args[0]);
            pdf.QrcodeRuta(args[1]);
            return Resultado(pdf, args[1]);
        }

        /// <summary>letras IMPORTE [MONEDA]: 004 writes the amount in words (1 pesos, 2 dólares, 3 euros; USD in English).</summary>
        static int Letras(string[] args)
        {
            var pdf = new GeneraPDF.GeneraPDF();
            double importe = double.Parse(args[0], CultureInfo.InvariantCulture);
            string moneda = args.Length > 1 ? args[1] : "1";
            Console.WriteLine(moneda.ToUpperInvariant() == "USD" ? pdf.ConversionLetrasUSD(importe) : pdf.Numero_a_Letras(importe, int.Parse(moneda)));
            return 0;
        }
    }
}
