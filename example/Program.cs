using System;
using System.Linq;

namespace Ejemplo
{
    /// <summary>
    /// The host's part: the ERP that calls the components late-bound is not here, so this console
    /// program creates each component and runs its jobs on the files and arguments it is given.
    /// Each part's verbs stand in a file of their own (Ejemplo.&lt;parte&gt;.cs).
    /// </summary>
    public static partial class Programa
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: mono Ejemplo.exe VERBO argumentos… (véase README.md)");
                return 1;
            }
            string[] resto = args.Skip(1).ToArray();
            switch (args[0].ToLowerInvariant())
            {
                case "catalogo": return Catalogo(resto);
                case "balanza": return Balanza(resto);
                case "polizas": return Polizas(resto);
                case "descarga": return Descarga(resto);
                case "ticket003": return Ticket003(resto);
                case "ticket007": return Ticket007(resto);
                case "pdf": return Pdf(resto);
                case "imprimir": return Imprimir(resto);
                case "ticket": return Ticket(resto);
                case "qr": return Qr(resto);
                case "letras": return Letras(resto);
                case "cfdi32": return Cfdi32(resto);
                case "cfdi33": return Cfdi33(resto);
                case "timbrar": return TimbrarMelraNex(resto);
                case "cancelar": return CancelarMelraNex(resto);
                default:
                    Console.Error.WriteLine("Verbo desconocido: " + args[0] + " (véase README.md)");
                    return 1;
            }
        }
    }
}
