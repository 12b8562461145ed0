// Stand-in for Gma.QrCodeNet (QrCode.Net), which is not served here: only the members the project
// calls. The symbol is encoded by the NuGet package QRCoder; its modules are drawn with System.Drawing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>Nivel de corrección de errores (mismo orden que el de QRCoder).</summary>
    public enum ErrorCorrectionLevel { L, M, Q, H }

    /// <summary>Matriz de módulos del símbolo, sin zona de silencio; true = módulo oscuro.</summary>
    public class BitMatrix
    {
        private readonly bool[,] modulos;
        internal BitMatrix(bool[,] modulos) { this.modulos = modulos; }
        public bool this[int x, int y] { get { return modulos[x, y]; } }
        public int Width { get { return modulos.GetLength(0); } }
    }

    /// <summary>Código QR codificado.</summary>
    public class QrCode
    {
        public BitMatrix Matrix { get; internal set; }
    }

    /// <summary>Codifica un texto como código QR con el nivel de corrección dado.</summary>
    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel nivel;
        public QrEncoder(ErrorCorrectionLevel nivel) { this.nivel = nivel; }

        public QrCode Encode(string texto)
        {
            using (var generador = new QRCodeGenerator())
            using (var datos = generador.CreateQrCode(texto, (QRCodeGenerator.ECCLevel)nivel))
            {
                // QRCoder entrega la matriz con 4 módulos de zona de silencio por lado: se quitan.
                int n = datos.ModuleMatrix.Count - 8;
                var modulos = new bool[n, n];
                for (int y = 0; y < n; y++)
                    for (int x = 0; x < n; x++)
                        modulos[x, y] = datos.ModuleMatrix[y + 4][x + 4];
                return new QrCode { Matrix = new BitMatrix(modulos) };
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    using Gma.QrCodeNet.Encoding;

    /// <summary>Zona de silencio, en módulos por lado.</summary>
    public enum QuietZoneModules { Zero = 0, Two = 2, Four = 4 }

    /// <summary>Cálculo del tamaño de la imagen.</summary>
    public interface ISizeCalculation
    {
        /// <summary>Ancho de la imagen en pixeles.</summary>
        int Ancho { get; }
        /// <summary>Zona de silencio en módulos por lado.</summary>
        int Margen { get; }
    }

    /// <summary>Imagen de ancho fijo en pixeles con la zona de silencio dada.</summary>
    public class FixedCodeSize : ISizeCalculation
    {
        public FixedCodeSize(int qrCodeWidth, QuietZoneModules quietZoneModules)
        {
            Ancho = qrCodeWidth;
            Margen = (int)quietZoneModules;
        }
        public int Ancho { get; private set; }
        public int Margen { get; private set; }
    }

    /// <summary>Dibuja la matriz con System.Drawing.</summary>
    public class GraphicsRenderer
    {
        private readonly ISizeCalculation tamano;
        private readonly Brush oscuro, claro;

        public GraphicsRenderer(ISizeCalculation sizeCalculation, Brush darkBrush, Brush lightBrush)
        {
            tamano = sizeCalculation;
            oscuro = darkBrush;
            claro = lightBrush;
        }

        /// <summary>Escribe la imagen de la matriz en el formato dado.</summary>
        public void WriteToStream(BitMatrix matrix, ImageFormat imageFormat, Stream stream)
        {
            int total = matrix.Width + 2 * tamano.Margen;
            float modulo = (float)tamano.Ancho / total;
            using (var imagen = new Bitmap(tamano.Ancho, tamano.Ancho))
            using (var g = Graphics.FromImage(imagen))
            {
                g.FillRectangle(claro, 0, 0, tamano.Ancho, tamano.Ancho);
                for (int y = 0; y < matrix.Width; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        if (matrix[x, y])
                            g.FillRectangle(oscuro, (x + tamano.Margen) * modulo, (y + tamano.Margen) * modulo, modulo, modulo);
                imagen.Save(stream, imageFormat);
            }
        }
    }
}

// Espacios de nombres que el código importa sin usar ninguno de sus miembros.
namespace Gma.QrCodeNet.Encoding.Windows.Forms { internal class Vacio { } }
namespace Gma.QrCodeNet.Encoding.Windows.Desktop { internal class Vacio { } }
