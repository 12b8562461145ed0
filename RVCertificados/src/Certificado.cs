using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RVCertificados
{
    /// <summary>Datos del certificado que leen los llamadores.</summary>
    public class PropiedadesCertificado
    {
        /// <summary>Número de certificado del SAT (20 dígitos).</summary>
        public string NoSerie { get; internal set; } = "";
    }

    /// <summary>
    /// Certificado de sello digital (CSD) del SAT y su llave privada. Cada llamada deja
    /// MensajeDeError en "" si terminó bien, o con el motivo del error.
    /// </summary>
    public class Certificado
    {
        #region Propiedades
        private X509Certificate2 _certificado;
        private LlavePrivada _llave;
        /// <summary>Mensaje del último error; "" cuando la última llamada terminó bien.</summary>
        public string MensajeDeError { get; private set; } = "";
        /// <summary>Datos del certificado cargado.</summary>
        public PropiedadesCertificado Propiedades { get; } = new PropiedadesCertificado();
        #endregion

        #region Carga
        /// <summary>Carga el certificado (.cer, DER) desde su contenido en base64.</summary>
        public void CargarCertificadoDeB64(string certB64)
        {
            MensajeDeError = "";
            _certificado = null;
            Propiedades.NoSerie = "";
            try
            {
                _certificado = new X509Certificate2(Convert.FromBase64String(certB64));
                // El número de serie trae dos dígitos hex por byte (códigos ASCII de los dígitos):
                // se queda el segundo de cada par, como hace 006 (GeneraCFDI.10.cs).
                string serie = _certificado.GetSerialNumberString();
                for (int x = 1; x < serie.Length; x += 2) Propiedades.NoSerie += serie.Substring(x, 1);
            }
            catch (Exception ex) { MensajeDeError = "Error al leer el certificado: " + ex.Message; }
        }

        /// <summary>Igual que CargarCertificadoDeB64.</summary>
        public void cargarCertificadoDeB64(string certB64) { CargarCertificadoDeB64(certB64); }

        /// <summary>Asocia la llave privada; falla si no corresponde a la llave pública del certificado.</summary>
        public void CargarLlavePrivada(LlavePrivada llave)
        {
            MensajeDeError = "";
            _llave = null;
            if (_certificado == null) { MensajeDeError = "No se ha cargado el certificado"; return; }
            if (llave == null || llave.Llave == null) { MensajeDeError = "No se ha cargado la llave privada"; return; }
            RSAParameters publica = ((RSA)_certificado.PublicKey.Key).ExportParameters(false);
            if (!new Org.BouncyCastle.Math.BigInteger(1, publica.Modulus).Equals(llave.Llave.Modulus)
                || !new Org.BouncyCastle.Math.BigInteger(1, publica.Exponent).Equals(llave.Llave.PublicExponent))
            {
                MensajeDeError = "La llave privada no corresponde al certificado";
                return;
            }
            _llave = llave;
        }

        /// <summary>Igual que CargarLlavePrivada.</summary>
        public void cargarLlavePrivada(LlavePrivada llave) { CargarLlavePrivada(llave); }
        #endregion

        #region Sellado
        /// <summary>Sello RSA-SHA1 de la cadena con la llave asociada, en base64.</summary>
        public string SellarCadenaSha1(string cadena)
        {
            MensajeDeError = "";
            if (_llave == null) { MensajeDeError = "No se ha asociado la llave privada al certificado"; return ""; }
            string sello = _llave.sellarCadenaSha1(cadena);
            MensajeDeError = _llave.MensajeDeError;
            return sello;
        }
        #endregion
    }
}
