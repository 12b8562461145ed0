using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MelraNex;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>
        /// timbrar URL USUARIO CLAVE CFDI.xml DESTINO.xml [TIPO [RFC]]: 008 stamps a sealed CFDI at the
        /// PAC (TIPO Timbrar_RV by default, Timbrar_RVL or SellaVio with the issuer's RFC), recovering
        /// an earlier stamp of the same CFDI, and prints the UUID.
        /// </summary>
        static int TimbrarMelraNex(string[] args)
        {
            var timbrar = new Timbrar
            {
                URLServicioDeTimbrado = args[0], URLServicioDeConsulta = args[0], UsuarioServicioWeb = args[1], ContrasenaServicioWeb = args[2],
                RutaCFDOrigen = args[3], RutaCFDDestino = args[4], AutoConsultarTimbrePrevio = true,
                TipoDeServicio = args.Length > 5 ? (TiposDeServicio)Enum.Parse(typeof(TiposDeServicio), args[5]) : TiposDeServicio.Timbrar_RV,
                RFCemisor = args.Length > 6 ? args[6] : "",
            };
            timbrar.consumirServicio();
            return Resultado(timbrar, () => Regex.Match(File.ReadAllText(args[4]), "UUID=\"([^\"]+)\"").Groups[1].Value);
        }

        /// <summary>
        /// cancelar URL USUARIO CLAVE PFX CLAVE_PFX RFC SOLICITUD.xml UUID…: 008 signs the cancellation
        /// request with the PFX, sends it to the PAC and saves each receipt next to the request.
        /// </summary>
        static int CancelarMelraNex(string[] args)
        {
            var timbrar = new Timbrar
            {
                URLServicioDeTimbrado = args[0], URLServicioDeConsulta = args[0], UsuarioServicioWeb = args[1], ContrasenaServicioWeb = args[2],
                TipoDeServicio = TiposDeServicio.Cancelar_RV, AutoGuardarAcuseCancelacion = true,
            };
            foreach (string uuid in args.Skip(7)) { timbrar.agregar_folio_cancelacion(uuid); }
            timbrar.crear_XML_Cancelacion(args[3], args[4], "", args[5], args[6]);
            timbrar.consumirServicio();
            return Resultado(timbrar, () => "Acuses en " + Path.GetDirectoryName(Path.GetFullPath(args[6])));
        }

        static int Resultado(Timbrar timbrar, Func<string> hecho)
        {
            if (timbrar.EstadoActual != EstadosProceso.Terminado)
            {
                Console.Error.WriteLine(timbrar.MensajeDeError + " " + timbrar.MensajeDeAdvertencia);
                return 1;
            }
            Console.WriteLine(hecho() + " " + timbrar.MensajeDeAdvertencia);
            return 0;
        }
    }
}
