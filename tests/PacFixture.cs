using System;
using System.Net;
using System.Net.Sockets;

namespace Enterprise.Tests
{
    /// <summary>
    /// Starts the PAC stand-in (stubs/PAC) on a free loopback port for a test class
    /// (IClassFixture&lt;PacFixture&gt;) and stops it afterwards. Its user is Usuario/Clave.
    /// </summary>
    public sealed class PacFixture : IDisposable
    {
        public const string Usuario = "usuario", Clave = "clave";
        public readonly PAC.ServidorPac Pac;

        public PacFixture()
        {
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Pac = new PAC.ServidorPac(puerto, Usuario, Clave, 100);
        }

        public string Url => Pac.Url;

        public void Dispose() => Pac.Dispose();
    }
}
