using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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

        /// <summary>The PDF's text, through pdftotext.</summary>
        public static string Texto(string pdf) => Ejecutar("pdftotext", "\"" + pdf + "\" -");

        /// <summary>How many pages and images (drawn at <paramref name="ppp"/> pixels per inch, if given) the PDF holds, through pdfinfo and pdfimages.</summary>
        public static int Paginas(string pdf) => int.Parse(Ejecutar("pdfinfo", "\"" + pdf + "\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());
        public static int Imagenes(string pdf, int ppp = 0) => Ejecutar("pdfimages", "-list \"" + pdf + "\"").Split('\n').Skip(2).Count(l => l.Trim() != "" && (ppp == 0 || l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[12] == ppp.ToString()));

        /// <summary>The printed words, through pdftotext -bbox: page, left edge, top, bottom and the page's height, in points.</summary>
        public static List<(int Pagina, double Izquierda, double Arriba, double Abajo, double AltoPagina, string Texto)> Palabras(string pdf)
        {
            var palabras = new List<(int, double, double, double, double, string)>();
            string[] paginas = Ejecutar("pdftotext", "-bbox \"" + pdf + "\" -").Split(new[] { "<page " }, StringSplitOptions.None);
            for (int pagina = 1; pagina < paginas.Length; pagina++)
            {
                double alto = double.Parse(Regex.Match(paginas[pagina], "height=\"([^\"]+)\"").Groups[1].Value, CultureInfo.InvariantCulture);
                foreach (Match m in Regex.Matches(paginas[pagina], "<word xMin=\"([^\"]+)\" yMin=\"([^\"]+)\" xMax=\"[^\"]+\" yMax=\"([^\"]+)\">([^<]*)"))
                {
                    Func<int, double> n = i => double.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
                    palabras.Add((pagina, n(1), n(2), n(3), alto, WebUtility.HtmlDecode(m.Groups[4].Value)));
                }
            }
            return palabras;
        }

        /// <summary>
        /// The printed rows (words sharing a top), page by page from the top. Each must lie inside its
        /// page and at least <paramref name="puntos"/> below the row before it: rows of text that size
        /// printed one under another.
        /// </summary>
        public static List<string> Renglones(string pdf, double puntos)
        {
            var renglones = Palabras(pdf).GroupBy(p => (p.Pagina, p.Arriba)).OrderBy(r => r.Key).ToList();
            var textos = renglones.Select(r => string.Join(" ", r.OrderBy(p => p.Izquierda).Select(p => p.Texto))).ToList();
            for (int i = 0; i < renglones.Count; i++)
            {
                Assert.True(renglones[i].All(p => p.Abajo <= p.AltoPagina), "fuera de la página: " + textos[i]);
                Assert.True(i == 0 || renglones[i - 1].Key.Pagina < renglones[i].Key.Pagina || renglones[i].Key.Arriba - renglones[i - 1].Key.Arriba >= puntos, "encimado: " + textos[i]);
            }
            return textos;
        }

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
