using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Reads back what a job printed on the printer's stand-in: the cups-pdf queue "PDF", which
    /// writes each job as a PDF under ~/PDF/. Print jobs are taken one at a time.
    /// </summary>
    public static class ImpresoraPDF
    {
        public const string Nombre = "PDF";
        static readonly object turno = new object();
        static readonly string carpeta = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");

        /// <summary>Runs the print job (it must end within a minute) and returns the new PDF's path.</summary>
        public static string Imprimir(Action imprimir)
        {
            lock (turno)
            {
                Directory.CreateDirectory(carpeta);
                var antes = Directory.GetFiles(carpeta, "*.pdf").ToList();
                Assert.True(Task.Run(imprimir).Wait(TimeSpan.FromSeconds(60)), "el trabajo de impresión no terminó");
                for (int intento = 0; intento < 120; intento++)
                {
                    string nuevo = Directory.GetFiles(carpeta, "*.pdf").FirstOrDefault(f => !antes.Contains(f));
                    if (nuevo != null && Ejecutar("lpstat", "-o " + Nombre).Trim() == "")
                    {
                        return nuevo;
                    }
                    Thread.Sleep(500);
                }
                throw new TimeoutException("cups-pdf no escribió el PDF");
            }
        }

        /// <summary>The PDF's text, through pdftotext (keeping the columns with <paramref name="columnas"/>).</summary>
        public static string Texto(string pdf, bool columnas = false) => Ejecutar("pdftotext", (columnas ? "-layout \"" : "\"") + pdf + "\" -");

        /// <summary>How many pages and images the PDF holds, through pdfinfo and pdfimages.</summary>
        public static int Paginas(string pdf) => int.Parse(Ejecutar("pdfinfo", "\"" + pdf + "\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());
        public static int Imagenes(string pdf) => Ejecutar("pdfimages", "-list \"" + pdf + "\"").Split('\n').Skip(2).Count(l => l.Trim() != "");

        public static string Ejecutar(string programa, string argumentos)
        {
            var info = new ProcessStartInfo(programa, argumentos) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var proceso = Process.Start(info))
            {
                string salida = proceso.StandardOutput.ReadToEnd();
                proceso.WaitForExit();
                return salida;
            }
        }
    }
}
