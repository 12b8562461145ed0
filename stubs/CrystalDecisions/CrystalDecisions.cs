// Stand-in for the Crystal Reports engine (CrystalDecisions.*), which runs on Windows only: only
// the members the project calls. It does not read the .rpt file nor draw a report: an export
// writes the DataSet it was given (DataSet.WriteXml) where the PDF would go, and PrintToPrinter
// prints those lines through System.Drawing.Printing on the printer it is given.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    /// <summary>Formato de exportación.</summary>
    public enum ExportFormatType { NoFormat, PortableDocFormat }

    /// <summary>Destino de exportación.</summary>
    public enum ExportDestinationType { NoDestination, DiskFile }

    /// <summary>Archivo destino de una exportación.</summary>
    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    /// <summary>Opciones de una exportación.</summary>
    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object ExportDestinationOptions { get; set; }

        public static DiskFileDestinationOptions CreateDiskFileDestinationOptions()
        {
            return new DiskFileDestinationOptions();
        }
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>Reporte: recuerda los datos, y los exporta o imprime.</summary>
    public class ReportDocument : IDisposable
    {
        private DataSet datos;

        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();

        /// <summary>El stand-in no lee el .rpt: el nombre no se usa.</summary>
        public void Load(string filename) { }
        public void SetDataSource(DataSet dataSet) { datos = dataSet; }
        /// <summary>El stand-in no dibuja el reporte: el valor no se usa.</summary>
        public void SetParameterValue(string name, object val) { }

        public void Export(ExportOptions options)
        {
            ExportToDisk(options.ExportFormatType, ((DiskFileDestinationOptions)options.ExportDestinationOptions).DiskFileName);
        }

        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            datos.WriteXml(fileName);
        }

        public Stream ExportToStream(ExportFormatType formatType)
        {
            var flujo = new MemoryStream();
            datos.WriteXml(flujo);
            flujo.Position = 0;
            return flujo;
        }

        /// <summary>Imprime las líneas de los datos en la impresora dada.</summary>
        public void PrintToPrinter(PrinterSettings printerSettings, PageSettings pageSettings, bool reformatReportPageSettings)
        {
            var texto = new StringWriter();
            datos.WriteXml(texto);
            string[] lineas = texto.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            int siguiente = 0;
            using (var fuente = new Font(FontFamily.GenericMonospace, 8))
            using (var documento = new PrintDocument())
            {
                documento.PrinterSettings = printerSettings;
                documento.DefaultPageSettings = pageSettings;
                documento.PrintPage += (s, e) =>
                {
                    // Mono's print Graphics places text in points whatever the page unit: the lines
                    // are laid out in points, the margins (hundredths of an inch) turned into them.
                    e.Graphics.PageUnit = GraphicsUnit.Point;
                    float alto = fuente.GetHeight(e.Graphics), y = e.MarginBounds.Top * 0.72f;
                    do
                    {
                        e.Graphics.DrawString(lineas[siguiente++], fuente, Brushes.Black, e.MarginBounds.Left * 0.72f, y);
                        y += alto;
                    } while (siguiente < lineas.Length && y + alto <= e.MarginBounds.Bottom * 0.72f);
                    e.HasMorePages = siguiente < lineas.Length;
                };
                documento.Print();
            }
        }

        public void Close() { }
        public void Dispose() { }
    }

    /// <summary>Definición del reporte: sus secciones.</summary>
    public class ReportDefinition
    {
        public Sections Sections { get; } = new Sections();
    }

    /// <summary>Elementos por nombre; se crean al pedirlos, pues no se lee el .rpt.</summary>
    public abstract class Coleccion<T>
    {
        private readonly Dictionary<string, T> elementos = new Dictionary<string, T>();
        private readonly Func<string, T> crear;
        protected Coleccion(Func<string, T> crear) { this.crear = crear; }
        public T this[string name]
        {
            get
            {
                T elemento;
                if (!elementos.TryGetValue(name, out elemento))
                    elementos[name] = elemento = crear(name);
                return elemento;
            }
        }
    }

    public class Sections : Coleccion<Section> { public Sections() : base(n => new Section { Name = n }) { } }
    public class ReportObjects : Coleccion<ReportObject> { public ReportObjects() : base(n => new ReportObject()) { } }

    /// <summary>Sección del reporte.</summary>
    public class Section
    {
        public string Name { get; internal set; }
        public SectionFormat SectionFormat { get; } = new SectionFormat();
        public ReportObjects ReportObjects { get; } = new ReportObjects();
    }

    /// <summary>Formato de una sección.</summary>
    public class SectionFormat
    {
        public bool EnableSuppress { get; set; }
    }

    /// <summary>Objeto del reporte (p. ej. una imagen): su tamaño.</summary>
    public class ReportObject
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

// Espacio de nombres que el código importa sin usar ninguno de sus miembros.
namespace CrystalDecisions.Windows.Forms { internal class Vacio { } }
