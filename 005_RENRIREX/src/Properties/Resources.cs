using System.IO;

namespace RENRIREX.Properties
{
    /// <summary>
    /// Recursos del ensamblado, incrustados desde Properties/: el catálogo c_Moneda del SAT (una
    /// clave por línea) y la XSLT que genera la cadena original del CFDI 3.2.
    /// </summary>
    internal static class Resources
    {
        internal static string c_Moneda
        {
            get { return Leer("c_Moneda.txt"); }
        }

        internal static string cadenaoriginal_3_2
        {
            get { return Leer("cadenaoriginal_3_2.xslt"); }
        }

        private static string Leer(string nombre)
        {
            using (StreamReader lector = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("RENRIREX.Properties." + nombre)))
                return lector.ReadToEnd();
        }
    }
}
