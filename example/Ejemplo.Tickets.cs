using System;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Ejemplo
{
    public static partial class Programa
    {
        /// <summary>descarga RFC CLAVE AAAA-MM-DD AAAA-MM-DD CARPETA [SEGUNDOS]: 002 starts a mass download, pumps the
        /// WinForms messages its browser's events run in until ProcesoTerminado or SEGUNDOS (30) pass, and prints its log.</summary>
        static int Descarga(string[] args)
        {
            var descarga = new DescargaMasivaXML.DescargaMasivaXML();
            descarga.RecuperarXML(args[0], args[1], false, DateTime.Parse(args[2], CultureInfo.InvariantCulture), DateTime.Parse(args[3], CultureInfo.InvariantCulture), new DataTable(), args[4], true);
            DateTime limite = DateTime.Now.AddSeconds(args.Length > 5 ? int.Parse(args[5]) : 30);
            while (!descarga.ProcesoTerminado && DateTime.Now < limite)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            foreach (DataRow fila in descarga.TablaLog.Rows)
            {
                Console.WriteLine("{0} {1} {2}", fila["Fecha"], fila["ID"], fila["Descripcion"]);
            }
            if (!descarga.ProcesoTerminado) Console.Error.WriteLine("Sin terminar al cabo del límite.");
            return descarga.ProcesoTerminado ? 0 : 1;
        }

        /// <summary>ticket003 IMPRESORA LINEA…: 003's clsTicket prints the lines.</summary>
        static int Ticket003(string[] args)
        {
            using (var ticket = new Ticket_Termico.clsTicket())
            {
                foreach (string linea in args.Skip(1)) { ticket.AgregarLinea(linea); }
                ticket.ImprimeTicketTermico(args[0]);
            }
            return 0;
        }

        /// <summary>ticket007 IMPRESORA LINEA…: 007's Ticket prints the lines, centred.</summary>
        static int Ticket007(string[] args)
        {
            var ticket = new Ticket_Termico.Ticket();
            foreach (string linea in args.Skip(1)) { ticket.AgregarLinea(linea, Ticket_Termico.Ticket.AlineacionLetra.Centrada); }
            ticket.ImprimeTicketTermico(args[0]);
            return 0;
        }
    }
}
