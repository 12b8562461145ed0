using System;
using System.IO;

namespace Enterprise.Tests
{
    /// <summary>
    /// The test data (tests/data, copied beside the test assembly) and the password of the test
    /// CSD's key (csd.key), for every test class (using static).
    /// </summary>
    public static class DatosPrueba
    {
        public const string Clave = "12345678a";
        public static readonly string Datos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        public static string Archivo(string nombre) { return Path.Combine(Datos, nombre); }
        public static string B64(string nombre) { return Convert.ToBase64String(File.ReadAllBytes(Archivo(nombre))); }
        /// <summary>A CFDI 3.2's date: 005 takes only one of the last 72 hours.</summary>
        public static readonly string Fecha = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-ddTHH:mm:ss");
    }
}
