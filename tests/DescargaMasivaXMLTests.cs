using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The mass download runs here only up to the browser (the SAT portal is not reachable and
    /// Mono's WebBrowser has no engine): the session is started and logged, a range across two
    /// months is refused before any navigation.
    /// </summary>
    public class DescargaMasivaXMLTests
    {
        [Fact]
        public void RecuperarXML_inicia_la_sesion_y_la_registra_en_el_log()
        {
            var descarga = new DescargaMasivaXML.DescargaMasivaXML();
            descarga.RecuperarXML(" aaa010101aaa ", "clave", false, new DateTime(2016, 3, 1), new DateTime(2016, 3, 5), new DataTable(), System.IO.Path.GetTempPath(), true);

            var filas = descarga.TablaLog.Rows.Cast<DataRow>().ToList();
            Assert.Single(filas);
            Assert.Equal("4", filas[0]["ID"]);
            Assert.Equal("Iniciando sesion del usuario AAA010101AAA.", filas[0]["Descripcion"]);
            Assert.Equal("3", descarga.DescargaDiariaMes);
            Assert.Equal("5", descarga.DescargaDiariaDiaFinal);
        }

        [Fact]
        public void RecuperarXML_rechaza_un_rango_de_dos_meses()
        {
            var descarga = new DescargaMasivaXML.DescargaMasivaXML();
            descarga.RecuperarXML("AAA010101AAA", "clave", true, new DateTime(2016, 3, 28), new DateTime(2016, 4, 2), new DataTable(), System.IO.Path.GetTempPath(), true);

            Assert.Empty(descarga.TablaLog.Rows);
            Assert.Equal("1", descarga.DescargaDiariaMes);
            Assert.False(descarga.Enviados);
        }
    }
}
