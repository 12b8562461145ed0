using System;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>
        /// cfdi33 CER KEY CLAVE CARPETA: 006 builds a CFDI 3.3 with one concept and IVA, seals it with
        /// the CSD and writes CARPETA/A1.xml; prints the original string. With a fifth argument, a layout
        /// file, the CFDI is read from it instead (LeerLayoutArchivo).
        /// </summary>
        static int Cfdi33(string[] args)
        {
            var cfdi = new CYVEVIK.GeneraCFDI();
            if (args.Length > 4) cfdi.LeerLayoutArchivo(args[4], args[0]);
            else
            {
                cfdi.agregarCertificado(args[0]);
                cfdi.agregarComprobante33("A", "1", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), "01", "", 100, 0, "MXN", "", 116, "I", "PUE", "64000", "");
                cfdi.agregarEmisor("EKU9003173C9", "EMPRESA DE PRUEBA", "601");
                cfdi.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL", "", "", "G03");
                cfdi.agregarConcepto("01010101", "ART-1", 1, "H87", "Pieza", "Artículo", 100, 100, 0);
                cfdi.agregarImpuestoConceptoTraslado(100, "002", "Tasa", 0.16, 16);
                cfdi.agregarImpuestos(0, 16);
                cfdi.agregarTraslado("002", "Tasa", 0.16, 16);
            }
            cfdi.GeneraXML(args[1], args[2]);
            if (cfdi.MensajeError == "") cfdi.EscribirXML(cfdi.Xml, args[3], "A1");
            if (cfdi.MensajeError != "") { Console.Error.WriteLine(cfdi.CodigoError + " " + cfdi.MensajeError); return 1; }
            Console.WriteLine(cfdi.CadenaOriginal);
            return 0;
        }
    }
}
