/*
 * Creates the empty tables of the shared DataSet dtsCFD that hold the data printed on a CFDI, and
 * turns a CFDI's verification text into QR code images. Each table method adds one named DataTable
 * with fixed column names and types. Rows are later found by those same names, as
 * agregar_cfdi_gastos does. DataTableCollection.Add throws DuplicateNameException for a name
 * already present, so each table method can run only once per DataSet. The QR methods build a
 * "?re=&rr=&tt=&id=" string and render it as a 400-pixel PNG at error correction level H. They
 * report failures through strMensajeDeError rather than by throwing.
 */
using System;
using System.IO;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Data;
using System.Drawing;

using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;
using CrystalDecisions.Shared;
using System.Xml.Serialization;
using CrystalDecisions.CrystalReports.Engine;
using Ticket_Termico;


namespace GeneraPDF
{
    public partial class GeneraPDF : System.IDisposable
    {
        /// <summary>
        /// Configura la tabla de deducciones de nómina 1.2
        /// </summary>
        private void Deduccion12()
        {
            // Only Importe is numeric. TipoDeduccion, Clave and Concepto are text, so codes keep
            // any leading zeros exactly as written.
            dtsCFD.Tables.Add("Deduccion12");
            dtsCFD.Tables["Deduccion12"].Columns.Add("TipoDeduccion", typeof(string));
            dtsCFD.Tables["Deduccion12"].Columns.Add("Clave", typeof(string));
            dtsCFD.Tables["Deduccion12"].Columns.Add("Concepto", typeof(string));
            dtsCFD.Tables["Deduccion12"].Columns.Add("Importe", typeof(Double));
        }
        /// <summary>
        /// DiasIncapacidad is a string, not a number, so any count of days must be parsed by
        /// whoever reads it. ImporteMonetario is a double and accepts only values convertible to
        /// one.
        /// </summary>
        private void NominaIncapacidades12()
        {
            dtsCFD.Tables.Add("NominaIncapacidades12");
            dtsCFD.Tables["NominaIncapacidades12"].Columns.Add("DiasIncapacidad", typeof(string));
            dtsCFD.Tables["NominaIncapacidades12"].Columns.Add("TipoIncapacidad", typeof(string));
            dtsCFD.Tables["NominaIncapacidades12"].Columns.Add("ImporteMonetario", typeof(Double));
        }

        /// <summary>
        /// The first six columns repeat those of Conceptos, except that the amount is named importe
        /// rather than importeConcepto. The student data follows (nombreAlumno, CURP,
        /// nivelEducativo, autRVOE, rfcPago), all as text.
        /// </summary>
        private void ConfiguraConceptoiedu()
        {
            dtsCFD.Tables.Add("Ciedu");
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("importe", typeof(double)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("nombreAlumno", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("CURP", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("nivelEducativo", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("autRVOE", typeof(string)));
            dtsCFD.Tables["Ciedu"].Columns.Add(new DataColumn("rfcPago", typeof(string)));
            
        }

        /// <summary>
        /// Uses the same six concept columns as Ciedu plus the customs fields fecha, aduana and
        /// numero. fecha is stored as text, so no date parsing or checking happens when a row is
        /// filled.
        /// </summary>
        private void ConfiguraConceptoinfoAduanera()
        {
            dtsCFD.Tables.Add("CinfoAduanera");

            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("importe", typeof(double)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("aduana", typeof(string)));
            dtsCFD.Tables["CinfoAduanera"].Columns.Add(new DataColumn("numero", typeof(string)));

        }

        /// <summary>
        /// Uses the same six concept columns as Ciedu plus one text column, numero, so a single row
        /// carries both the item and its account number.
        /// </summary>
        private void ConfiguraConceptoCuentaPredial()
        {
            dtsCFD.Tables.Add("CcuentaPredial");

            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("importe", typeof(double)));
            dtsCFD.Tables["CcuentaPredial"].Columns.Add(new DataColumn("numero", typeof(string)));

        }


        /// <summary>
        /// In this base line-item table the amount column is importeConcepto. Code that fills or
        /// reads rows must use that name here and importe in the complement tables above.
        /// </summary>
        private void ConfiguraConceptos()
        {
            dtsCFD.Tables.Add("Conceptos");

            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("importeConcepto", typeof(double)));


        }
        /// <summary>
        /// Configura la tabla conceptos (parten..)para cfdi 3.2
        /// </summary>
        private void ConfiguraConceptoParte()
        {
            // Unlike the other concept tables, valorUnitario and importe are strings here, so they
            // keep whatever text formatting the caller supplies. cantidad is still a double.
            dtsCFD.Tables.Add("Cparte");

            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("valorUnitario", typeof(string)));
            dtsCFD.Tables["Cparte"].Columns.Add(new DataColumn("importe", typeof(string)));
        }




        /// <summary>
        /// Configura la tabla emisor para cfdi 3.2
        /// </summary>
        private void ConfiguraEmisor()
        {
            // Holds the issuer identity (rfc, nombre) followed by ten address columns, all
            // strings. Missing address parts can therefore stay DBNull or empty text.
            dtsCFD.Tables.Add("Emisor");

            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("nombre", typeof(string)));

            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("calle", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("noExterior", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("noInterior", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("colonia", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("localidad", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("referencia", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("municipio", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("estado", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("pais", typeof(string)));
            dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("codigoPostal", typeof(string)));

        }

        /// <summary>
        /// Configura la tabla expedido
        /// </summary>
        private void ConfiguraExpedido()
        {
            // Holds the same ten address columns as Emisor in the same order, but without rfc and
            // nombre. An address can therefore be copied from an Emisor row column by column by
            // name.
            dtsCFD.Tables.Add("Expedido");

            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("calle", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("noExterior", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("noInterior", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("colonia", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("localidad", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("referencia", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("municipio", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("estado", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("pais", typeof(string)));
            dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("codigoPostal", typeof(string)));


        }

        /// <summary>
        /// Configura la tabla receptor para cfdi 3.2
        /// </summary>
        private void ConfiguraReceptor()
        {
            // Mirrors Emisor column for column (rfc, nombre and the ten address fields). The same
            // filling code can serve both parties by switching only the table name.
            dtsCFD.Tables.Add("Receptor");

            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("nombre", typeof(string)));

            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("calle", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("noExterior", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("noInterior", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("colonia", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("localidad", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("referencia", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("municipio", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("estado", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("pais", typeof(string)));
            dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("codigoPostal", typeof(string)));

        }

        /// <summary>
        /// Configura la tabla regimen para cfdi 3.2
        /// </summary>
        private void ConfiguraRegimen()
        {
            // The table and its first column share the name regimen. Tables["regimen"] resolves on
            // the DataSet and row["regimen"] on the table, so the two lookups do not interfere.
            // OpcionalA, OpcionalB and Nota are extra free text.
            dtsCFD.Tables.Add("regimen");
            dtsCFD.Tables["regimen"].Columns.Add(new DataColumn("regimen", typeof(string)));
            dtsCFD.Tables["regimen"].Columns.Add(new DataColumn("OpcionalA", typeof(string)));
            dtsCFD.Tables["regimen"].Columns.Add(new DataColumn("OpcionalB", typeof(string)));
            dtsCFD.Tables["regimen"].Columns.Add(new DataColumn("Nota", typeof(string)));
        }

        private void Configura_CartaPorte_Encabezado()
        {
            // Waybill header with thirteen text columns. CuotaTonelada and ValorDesc are strings
            // too, so any arithmetic on them needs parsing first.
            dtsCFD.Tables.Add("CartaPorte_Encabezado");

            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("nombre", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Domicilio", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Telefono", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Servicio", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Frac_Tiempo", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Clase", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("CuotaTonelada", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("ValorDesc", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Operador", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("SICOFI", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Destino", typeof(string)));
            dtsCFD.Tables["CartaPorte_Encabezado"].Columns.Add(new DataColumn("Observacion", typeof(string)));
        }

        private void Configura_CartaPorte_Detalle()
        {
            // In the waybill detail rows, Peso, M3 and Peso_Est are text, while Importe is a
            // double. Only Importe can be summed directly, and a value assigned to it must convert
            // to double or the assignment throws.
            dtsCFD.Tables.Add("CartaPorte_Detalle");

            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Numero", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Embalaje", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Contenido", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Peso", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("M3", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Peso_Est", typeof(string)));
            dtsCFD.Tables["CartaPorte_Detalle"].Columns.Add(new DataColumn("Importe", typeof(double)));
        }

        private void ConfiguraConceptosJalnovex()
        {
            // Adds an ID column before the usual concept columns. cantidad is text here, unlike in
            // Conceptos where it is a double, while valorUnitario and importeConcepto stay
            // numeric.
            dtsCFD.Tables.Add("ConceptosJalnovex");

            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("ID", typeof(string)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("cantidad", typeof(string)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("unidad", typeof(string)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("noIdentificacion", typeof(string)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("descripcion", typeof(string)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("valorUnitario", typeof(Double)));
            dtsCFD.Tables["ConceptosJalnovex"].Columns.Add(new DataColumn("importeConcepto", typeof(Double)));

        }

        private void ConfiguraJalnovex()
        {
            // One flat table in four groups: document and buyer data (Clave through Pais), then
            // item values (Cantidad through IEPS, with Cantidad, Precio, Impuesto and IEPS as
            // doubles), then payment and legend text (Tipo through Leyenda, Descuento being a
            // string), then Aprobacion and Año. No separate header table is added here, so header
            // values and item values share each row.
            dtsCFD.Tables.Add("Jalnovex");
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Clave", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("FechaHora", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Serie", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Folio", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Razon", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Calle", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Interior", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Exterior", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Colonia", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("CP", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Correo", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Municipio", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Estado", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Localidad", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Pais", typeof(string)));

            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Cantidad", typeof(Double)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Unidad", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("NoIdentificacion", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Descripcion", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Precio", typeof(Double)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Impuesto", typeof(Double)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("IEPS", typeof(Double)));

            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Tipo", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("FormaPago", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Metodo", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Vendedor", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Datos", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Descuento", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Leyenda", typeof(string)));

            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Aprobacion", typeof(string)));
            dtsCFD.Tables["Jalnovex"].Columns.Add(new DataColumn("Año", typeof(string)));
        }
        /// <summary>
        /// Configura la tabla Inmobiliaria para cfdi 3.2
        /// </summary>
        private void ConfiguraInmobiliaria()
        {
            // All seven columns are strings, including Personas and Noches. Those counts are
            // therefore stored as text and must be parsed before any calculation.
            dtsCFD.Tables.Add("Inmobiliaria");
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("Folio", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("NombreHuesped", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("Llegada", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("Salida", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("TipoHab", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("Personas", typeof(string)));
            dtsCFD.Tables["Inmobiliaria"].Columns.Add(new DataColumn("Noches", typeof(string)));
        }

        /// <summary>
        /// Configura la tabla Observaciones para cfdi 3.2
        /// </summary>
        private void ConfiguraObservaciones()
        {
            // Has fifteen columns, almost all text. Idioma is a Boolean and Propina a double, so
            // those two accept only values convertible to their types.
            dtsCFD.Tables.Add("Observaciones");
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("Observacion", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("NombreComercial", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("CURP", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("Eslogan", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("TelEmpresa", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("EMailEmpresa", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("TelCliente", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("EMailCliente", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("BancoPago", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("Leyenda", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("PagWebEmpresa", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("TipoComprobante", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("LeyendaPagare", typeof(string)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("Idioma", typeof(Boolean)));
            dtsCFD.Tables["Observaciones"].Columns.Add(new DataColumn("Propina", typeof(Double)));

            // Creates the separate Observacion table as part of this setup. Calling
            // ConfiguraObservacion again afterwards would add a second table with that name and
            // throw DuplicateNameException.
            ConfiguraObservacion();
        }
        private void ConfiguraImp()
        {
            // Holds tax totals as one double column per tax kind: IVA, ISR and IEPS amounts, plus
            // amount-and-rate pairs for ISH and IC. It differs from the Impuestos table, which has
            // one row per tax with its name, rate and amount.
            dtsCFD.Tables.Add("Impuesto");

            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("IVA_Trasladado", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("ISR_Retenido", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("IEPS_Trasladado", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("IVA_Retenido", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("ISH_importe", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("tasa_ISH", typeof(double)));

            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("IC_importe", typeof(double)));
            dtsCFD.Tables["Impuesto"].Columns.Add(new DataColumn("tasa_IC", typeof(double)));




        }

        /// <summary>
        /// Configura la tabla Observacion para cfdi 3.2
        /// </summary>
        private void ConfiguraObservacion()
        {
            // Its single text column Observa lives in its own table. It is distinct from the
            // Observacion column of the Observaciones table, so the two names do not clash.
            dtsCFD.Tables.Add("Observacion");
            dtsCFD.Tables["Observacion"].Columns.Add(new DataColumn("Observa", typeof(string)));

        }

        private void ConfiguraImpuesto()
        {
            // Has one row per tax. tipo is an int and accepts only integer-convertible values,
            // while the tax name goes in impuesto and the rate and amount in tasa and
            // importeImpuesto.
            dtsCFD.Tables.Add("Impuestos");
            dtsCFD.Tables["Impuestos"].Columns.Add(new DataColumn("tipo", typeof(int)));
            dtsCFD.Tables["Impuestos"].Columns.Add(new DataColumn("impuesto", typeof(string)));
            dtsCFD.Tables["Impuestos"].Columns.Add(new DataColumn("tasa", typeof(double)));
            dtsCFD.Tables["Impuestos"].Columns.Add(new DataColumn("importeImpuesto", typeof(double)));
        }

        private void ConfiguraDonataria()
        {
            // All three columns are text, including fechaAutorizacion, so the date is kept exactly
            // as supplied and never parsed here.
            dtsCFD.Tables.Add("Donatarias");
            dtsCFD.Tables["Donatarias"].Columns.Add(new DataColumn("noAutorizacion", typeof(string)));
            dtsCFD.Tables["Donatarias"].Columns.Add(new DataColumn("fechaAutorizacion", typeof(string)));
            dtsCFD.Tables["Donatarias"].Columns.Add(new DataColumn("leyenda", typeof(string)));

        }

        private void ConfiguraRetencionesLocales()
        {
            // Holds one row per local withholding: its name as text, and its rate and amount as
            // doubles. No DataRelation is set up between these rows and ImpuestosLocales.
            dtsCFD.Tables.Add("RetencionesLocales");
            dtsCFD.Tables["RetencionesLocales"].Columns.Add(new DataColumn("ImpLocRetenido", typeof(string)));
            dtsCFD.Tables["RetencionesLocales"].Columns.Add(new DataColumn("TasadeRetencion", typeof(double)));
            dtsCFD.Tables["RetencionesLocales"].Columns.Add(new DataColumn("Importe", typeof(double)));
        }
        private void ConfiguraTrasladosLocales()
        {
            // Has the same shape as RetencionesLocales with its own column names. Both detail
            // tables share the column name Importe, so one expression such as Sum(Importe) works
            // on either.
            dtsCFD.Tables.Add("TrasladosLocales");
            dtsCFD.Tables["TrasladosLocales"].Columns.Add(new DataColumn("ImpLocTrasladado", typeof(string)));
            dtsCFD.Tables["TrasladosLocales"].Columns.Add(new DataColumn("TasadeTraslado", typeof(double)));
            dtsCFD.Tables["TrasladosLocales"].Columns.Add(new DataColumn("Importe", typeof(double)));
        }
        private void ConfiguraImpuestosLocales()
        {
            // The version is text and the two totals are doubles. This code stores the totals as
            // given and does not compute them from RetencionesLocales or TrasladosLocales.
            dtsCFD.Tables.Add("ImpuestosLocales");
            dtsCFD.Tables["ImpuestosLocales"].Columns.Add(new DataColumn("version", typeof(string)));
            dtsCFD.Tables["ImpuestosLocales"].Columns.Add(new DataColumn("TotaldeRetenciones", typeof(double)));
            dtsCFD.Tables["ImpuestosLocales"].Columns.Add(new DataColumn("TotaldeTraslados", typeof(double)));
        }
        /// <summary>
        /// Convierte en un arreglo de bytes el código QR a partir de una captura
        /// </summary>
        /// <param name="strQrCode">Texto para la generación del codigo QR</param>
        /// <returns>Arreglo de bytes con la información del código QR</returns>
        public byte[] ConvertirQrCode(string strQrCode)
        {
            // Encoding and PNG output both sit inside the try. Exceptions from the QR library or
            // GDI+ therefore become a null result instead of reaching the caller.
            try
            {
                // Level H is the highest QR error correction level. It recovers about 30 percent
                // of damaged codewords, at the cost of a denser symbol.
                var qrEncoder = new QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.H);
                ISizeCalculation size;

                // Encode turns the text into a module matrix. A longer text gives a larger matrix,
                // which is then scaled into the fixed image size below.
                var qrCode = qrEncoder.Encode(strQrCode);

                // The image is 400 pixels wide with no quiet zone, so any white margin around the
                // code has to come from the surrounding layout.
                size = new FixedCodeSize(400, QuietZoneModules.Zero);
                var renderer = new GraphicsRenderer(size, System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                MemoryStream stream = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, stream);


                // ToArray copies the whole PNG into a new array regardless of the stream's current
                // position.
                return stream.ToArray();
            }
            catch (Exception ex)
            {
                // A failure is reported only through strMensajeDeError and a null return. Callers,
                // including those of the overloads below, must check for null before using the
                // bytes.
                strMensajeDeError = ex.Message;
                return null;
            }         

        }


        /// <summary>
        /// Convierte a arreglo de bytes la secuencia de caracteres para el Código QR de verificación en el PDF
        /// </summary>
        /// <returns>Arreglo de bytes con la imagen de QR</returns>
        public byte[] ConvertirQrCode()
        {
            // Reads _RFCEmisor, _RFCReceptor, _total and _UUID, which must be set before the call.
            // A null RFC makes Trim throw here, outside the try of the string overload, so that
            // error propagates instead of returning null.
            string sTextoCodigoQr = string.Empty;
            string total = validaNumero(_total, 6).Trim();
           
                // PadLeft adds zeros only until the text is 17 characters long. For example, an
                // 11-character total gets six leading zeros, and a total of 17 or more characters
                // is left unchanged.
                total = total.Trim().PadLeft(17, '0');

                // The UUID is appended without trimming, unlike the two RFCs, so it appears
                // exactly as stored.
                sTextoCodigoQr = "?re=" + _RFCEmisor.Trim() + "&rr=" + _RFCReceptor.Trim() + "&tt=" + total
                            + "&id=" + _UUID;

            // Rendering is left to the string overload, so the result is null on any encoding or
            // rendering error.
            return (ConvertirQrCode(sTextoCodigoQr));
        }


        public void QrcodeRuta(string Ruta)
        {
            // Builds the same verification text as the parameterless ConvertirQrCode from the same
            // fields, but writes the image to the file Ruta instead of returning it.
            string sTextoCodigoQr = string.Empty;
            string total = validaNumero(_total, 6).Trim();
        
                total = total.Trim().PadLeft(17, '0');

                sTextoCodigoQr = "?re=" + _RFCEmisor.Trim() + "&rr=" + _RFCReceptor.Trim() + "&tt=" + total
                            + "&id=" + _UUID;

            try
            {
                var qrEncoder = new QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.H);
                ISizeCalculation size;

                // Repeats the encoding and rendering of ConvertirQrCode(string) so that the PNG
                // stays in a stream that Bitmap can load.
                var qrCode = qrEncoder.Encode(sTextoCodigoQr);

                size = new FixedCodeSize(400, QuietZoneModules.Zero);
                var renderer = new GraphicsRenderer(size, System.Drawing.Brushes.Black, System.Drawing.Brushes.White);
                MemoryStream stream = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, stream);
                // The PNG bytes are loaded back into a Bitmap so that Save can write them to the
                // path in PNG format.
                Bitmap BtmImage = new Bitmap(stream);

                BtmImage.Save(Ruta, System.Drawing.Imaging.ImageFormat.Png);
               

            }
            catch (Exception ex)
            {
                // There is no return value, so the only sign of a failed encode or save, such as a
                // bad path, is this message. The field is written only on failure and is not reset
                // on success here.
                strMensajeDeError = ex.Message;
            }
               
        }


        public byte[] ConvertirQrCode(string RFC_emisor, string RFC_receptor, double total, string uuid)
        {
            string sTextoCodigoQr;
            // Uses the same text layout as the parameterless overload, but built from the
            // arguments instead of the instance fields. Equal RFCs, total and uuid produce the
            // same text.
            string strTotal = validaNumero(total, 6).Trim();
            
                strTotal = strTotal.Trim().PadLeft(17, '0');

                // Null RFC arguments throw at Trim before any rendering is tried. uuid is used
                // exactly as given.
                sTextoCodigoQr = "?re=" + RFC_emisor.Trim() + "&rr=" + RFC_receptor.Trim() + "&tt=" + strTotal + "&id=" + uuid;

            return (ConvertirQrCode(sTextoCodigoQr));

        }
        /// <summary>
        /// This appends one expense row to the cfdi_gastos table. That table, with columns
        /// gto_descripcion and gto_monto, is created in dtsCFD by Configura_CFDIGastos, called from
        /// the constructor.
        /// </summary>
        public void agregar_cfdi_gastos(String descripcion, double monto)
        {
            // If cfdi_gastos is absent, Tables returns null and this line throws before any row
            // exists. Rows.Add with no values appends a row holding column defaults, which is then
            // taken as the last row. For example, with two rows already present, Count becomes 3
            // and index 2 is filled.
            dtsCFD.Tables["cfdi_gastos"].Rows.Add();
            int intUltimoregistro = dtsCFD.Tables["cfdi_gastos"].Rows.Count - 1;
            DataRow drv = dtsCFD.Tables["cfdi_gastos"].Rows[intUltimoregistro];
            drv["gto_descripcion"] = descripcion;
            drv["gto_monto"] = monto;

        }

    }
}
