using System.Configuration;

namespace CYVEVIK.Properties
{
    /// <summary>
    /// Configuración del ensamblado: la URL del servicio WRCfdiServer33, leída del appSettings del
    /// programa anfitrión (clave CYVEVIK_WSGeneraCFDI_WRCfdiServer33).
    /// </summary>
    internal sealed class Settings
    {
        internal static Settings Default { get; } = new Settings();

        internal string CYVEVIK_WSGeneraCFDI_WRCfdiServer33
        {
            get { return ConfigurationManager.AppSettings["CYVEVIK_WSGeneraCFDI_WRCfdiServer33"] ?? "http://localhost/RCfdiServer33.asmx"; }
        }
    }
}
