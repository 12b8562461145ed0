using System;
using System.IO;
using Contabilidad;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>catalogo CLAVE LAYOUT CER KEY PASSWORD SALIDA: 001 loads the chart of accounts layout text, seals it and writes it.</summary>
        static int Catalogo(string[] args)
        {
            return Contabilidad001(args, (c, layout) => c.Agregar_Catalogos(layout), c => c.SellaXmlCatalogos, (c, salida) => c.GenerarXmlCatalogos(salida));
        }

        /// <summary>balanza CLAVE LAYOUT CER KEY PASSWORD SALIDA: 001 reads the trial balance layout file, seals it and writes it.</summary>
        static int Balanza(string[] args)
        {
            return Contabilidad001(args, (c, layout) => c.LeerArchivoLayoutBalanza(args[1]), c => c.SellarBalanza, (c, salida) => c.GenerarXmlBalanza(salida));
        }

        /// <summary>polizas CLAVE LAYOUT CER KEY PASSWORD SALIDA: 001 loads the journal entries layout text, seals it and writes it.</summary>
        static int Polizas(string[] args)
        {
            return Contabilidad001(args, (c, layout) => c.Agregar_Polizas(layout), c => c.SellarXmlPolizas, (c, salida) => c.GenearXmlPolizas(salida));
        }

        /// <summary>
        /// Loads, seals, then asks the licence gate (CargarClave) with the key given and writes the
        /// XML. Without the product's key the gate refuses, and the refusal is what is reported.
        /// </summary>
        static int Contabilidad001(string[] args, Func<Contabilidad.Contabilidad, string, RespuestaInterna> cargar,
            Func<Contabilidad.Contabilidad, Func<string, string, string, RespuestaInterna>> sellar, Action<Contabilidad.Contabilidad, string> generar)
        {
            var c = new Contabilidad.Contabilidad();
            RespuestaInterna r = cargar(c, File.ReadAllText(args[1]));
            if (r._codigoError == 0)
                r = sellar(c)(Convert.ToBase64String(File.ReadAllBytes(args[2])), Convert.ToBase64String(File.ReadAllBytes(args[3])), args[4]);
            if (r._codigoError != 0)
            {
                Console.Error.WriteLine("Error {0}: {1}", r._codigoError, r._mensajeInterno);
                return 1;
            }
            Console.WriteLine("Cargado y sellado.");
            if (!c.CargarClave(args[0]))
            {
                Console.Error.WriteLine("CargarClave: " + c.MensajeError);
                return 2;
            }
            generar(c, args[5]);
            Console.WriteLine(c.MensajeError == "" ? "Escrito " + args[5] : c.MensajeError);
            return c.MensajeError == "" ? 0 : 1;
        }
    }
}
