using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace RVCertificados
{
    /// <summary>
    /// Llave privada de un CSD del SAT (.key: PKCS#8 DER cifrado con contraseña). Cada llamada deja
    /// MensajeDeError en "" si terminó bien, o con el motivo del error.
    /// </summary>
    public class LlavePrivada
    {
        #region Propiedades
        /// <summary>Mensaje del último error; "" cuando la última llamada terminó bien.</summary>
        public string MensajeDeError { get; private set; } = "";
        /// <summary>La llave RSA descifrada; null mientras no se cargue una.</summary>
        internal RsaPrivateCrtKeyParameters Llave { get; private set; }
        #endregion

        #region Carga
        /// <summary>Carga la llave desde su contenido en base64 y la descifra con la contraseña.</summary>
        public void CargarLlaveBase64(string keyB64, string password)
        {
            try { cargarLlave(Convert.FromBase64String(keyB64), password); }
            catch (Exception ex) { Llave = null; MensajeDeError = "Error al leer la llave privada: " + ex.Message; }
        }

        /// <summary>Igual que CargarLlaveBase64.</summary>
        public void cargarLlaveDeB64(string keyB64, string password) { CargarLlaveBase64(keyB64, password); }

        /// <summary>Carga la llave desde los bytes del archivo .key y la descifra con la contraseña.</summary>
        public void cargarLlave(byte[] der, string password)
        {
            MensajeDeError = "";
            Llave = null;
            try
            {
                Llave = PrivateKeyFactory.DecryptKey((password ?? "").ToCharArray(), der) as RsaPrivateCrtKeyParameters;
                if (Llave == null) MensajeDeError = "Error al leer la llave privada: no es una llave RSA";
            }
            catch (Exception ex) { MensajeDeError = "Error al leer la llave privada (contraseña incorrecta o archivo dañado): " + ex.Message; }
        }
        #endregion

        #region Sellado
        /// <summary>Sello RSA-SHA1 de la cadena (UTF-8), en base64.</summary>
        public string sellarCadenaSha1(string cadena) { return Sellar(cadena, "SHA-1withRSA"); }

        /// <summary>Sello RSA-SHA256 de la cadena (UTF-8), en base64.</summary>
        public string sellarCadenaSha256(string cadena) { return Sellar(cadena, "SHA-256withRSA"); }

        private string Sellar(string cadena, string algoritmo)
        {
            MensajeDeError = "";
            if (Llave == null) { MensajeDeError = "No se ha cargado la llave privada"; return ""; }
            try
            {
                ISigner firmador = SignerUtilities.GetSigner(algoritmo);
                firmador.Init(true, Llave);
                byte[] datos = Encoding.UTF8.GetBytes(cadena ?? "");
                firmador.BlockUpdate(datos, 0, datos.Length);
                return Convert.ToBase64String(firmador.GenerateSignature());
            }
            catch (Exception ex) { MensajeDeError = "Error al sellar la cadena: " + ex.Message; return ""; }
        }
        #endregion
    }
}
