using System;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>
        /// cfdi32 CER KEY CLAVE CARPETA: 005 builds a CFDI 3.2 with one concept and IVA, seals it with
        /// the CSD and writes CARPETA/A1.xml; prints the original string. With a fifth argument, a layout
        /// file, the CFDI is read from it instead (leerLayoutArchivo).
        /// </summary>
        static int Cfdi32(string[] args)
        {
            var cfdi = new RENRIREX.GeneraCFDI();
            if (args.Length > 4) cfdi.leerLayoutArchivo(args[4], args[0]);
            else
            {
                cfdi.agregarCertificado(args[0]);
                cfdi.agregarComprobante("3.2", "A", "1", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), "PAGO EN UNA SOLA EXHIBICION", "", 100, 0, "", "1", "MXN", 116,
                    "ingreso", "01", "64000", "");
                cfdi.agregarEmisor("EKU9003173C9", "EMPRESA DE PRUEBA");
                cfdi.agregarDomicilioFiscal("Av. Juárez", "10", "", "Centro", "", "", "Monterrey", "Nuevo León", "México", "64000");
                cfdi.agregarRegimenFiscal("601");
                cfdi.agregarReceptor("XAXX010101000", "PUBLICO EN GENERAL");
                cfdi.agregarConcepto(1, "PIEZA", "ART-1", "Artículo", 100, 100);
                cfdi.agregarImpuestos(0, 16);
                cfdi.agregarTraslado("IVA", 16, 16);
            }
            cfdi.generaXML(args[1], args[2]);
            if (cfdi.MensajeError == "") cfdi.escribirXML(cfdi.Xml, args[3], "A1");
            if (cfdi.MensajeError != "") { Console.Error.WriteLine(cfdi.CodigoError + " " + cfdi.MensajeError); return 1; }
            Console.WriteLine(cfdi.CadenaOriginal);
            return 0;
        }
    }
}
