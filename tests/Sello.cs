using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Xunit;
using static Enterprise.Tests.DatosPrueba;

namespace Enterprise.Tests
{
    /// <summary>
    /// The seal every part writes: the XML carries the test CSD (tests/data/csd.cer) and its number,
    /// and its seal verifies over the original string with the certificate's public key.
    /// </summary>
    public static class Sello
    {
        public static XmlElement Verificar(string xml, string cadena, HashAlgorithmName algoritmo)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement raiz = doc.DocumentElement;
            // CFDI 3.2 and the accounting XML write some of these names in lower case, CFDI 3.3 capitalised.
            Assert.Equal("30001000000500003416", raiz.GetAttribute("NoCertificado") + raiz.GetAttribute("noCertificado"));
            string certificado = raiz.GetAttribute("Certificado") + raiz.GetAttribute("certificado");
            Assert.Equal(B64("csd.cer"), certificado);
            var rsa = (RSA)new X509Certificate2(Convert.FromBase64String(certificado)).PublicKey.Key;
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(cadena), Convert.FromBase64String(raiz.GetAttribute("Sello") + raiz.GetAttribute("sello")), algoritmo, RSASignaturePadding.Pkcs1));
            return raiz;
        }
    }
}
