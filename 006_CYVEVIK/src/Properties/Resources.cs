using System.IO;
using System.Reflection;

namespace CYVEVIK.Properties
{
    /// <summary>
    /// Recursos del ensamblado, incrustados desde Properties/: la XSLT que genera la cadena original
    /// del CFDI 3.3.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// La XSLT del CFDI 3.3 con las plantillas de la XSLT 3.2 de RENRIREX añadidas al final: así los
        /// complementos que comparten ambas versiones se escriben una sola vez.
        /// </summary>
        internal static string cadenaoriginal_3_3
        {
            get
            {
                string xslt = Leer(typeof(Resources).Assembly, "CYVEVIK.Properties.cadenaoriginal_3_3.xslt");
                string xslt32 = Leer(typeof(RENRIREX.GeneraCFDI).Assembly, "RENRIREX.Properties.cadenaoriginal_3_2.xslt");
                int inicio = xslt32.IndexOf("<xsl:template"), fin = xslt32.LastIndexOf("</xsl:stylesheet>");
                return xslt.Replace("</xsl:stylesheet>", xslt32.Substring(inicio, fin - inicio) + "</xsl:stylesheet>");
            }
        }

        private static string Leer(Assembly ensamblado, string nombre)
        {
            using (StreamReader lector = new StreamReader(ensamblado.GetManifestResourceStream(nombre)))
                return lector.ReadToEnd();
        }
    }
}
