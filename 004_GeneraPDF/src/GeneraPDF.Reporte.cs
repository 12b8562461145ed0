/*
 * Turns a CFDI XML file into a PDF through a Crystal Reports template, with helpers for files, XML
 * attributes, numbers, dates, blank rows and disposal. genera_PDF snapshots the shared dataset
 * dtsCFD, clears it, calls Leer_XML and AgregarXML, then merges back the saved tax, note, freight,
 * constructor and expense tables. configurar_dataset_maestro fills derived fields in dtsCFD
 * itself: amount in words, QR image, stamp row, tax totals, payroll totals and customs lines. It
 * returns a copy that becomes the report's data source before export to disk. Failures are not
 * thrown; they are written to strMensajeDeError.
 */
using System;
using System.Data;
using System.IO;
using Ticket_Termico;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Globalization;

namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {

        #region metodos publicos

        /// <summary>
        /// Returns nothing; success or failure shows only in strMensajeDeError. The order matters:
        /// snapshot and clear dtsCFD, read the XML, merge the saved tables back, load and adjust
        /// the template, bind the data, then export.
        /// </summary>
        public void genera_PDF(string ruta_xml, string destino, string nombre, string FileRPT, bool cancelada)
        {
            try
            {
                // Work goes on only when ruta_xml is not an existing directory; otherwise the "no
                // existe el la ruta" message is set and nothing is written.
                if (System.IO.Directory.Exists(ruta_xml) == false)
                {
                    // Strips .xml or .txt extensions, in either of the two cases handled, so
                    // "F123.XML" becomes "F123".
                    nombre = nombre.Replace(".xml", "").Replace(".XML", "").Replace(".TXT", "").Replace(".txt", "");
                    DataSet auxdts;
                    // The copy is taken before Clear because dtsCFD is shared state; it keeps the
                    // tables filled before this call so they can be merged back once the XML has
                    // been read.
                    auxdts = dtsCFD.Copy();
                    dtsCFD.Clear();

                    if (System.IO.Directory.Exists(destino))
                    {
                        DataSet dts;


                        Leer_XML(ruta_xml);

                        AgregarXML(ruta_xml);

                        // Any Impuestos rows present after reading are dropped, so only the
                        // snapshot's tax rows reach the report.
                        dtsCFD.Tables["Impuestos"].Clear();
                        // If the snapshot lacks one of these named tables, Tables[...] is null,
                        // Copy throws, and the outer catch records the message.
                        dtsCFD.Merge(auxdts.Tables["Impuestos"].Copy());
                        dtsCFD.Merge(auxdts.Tables["Observaciones"].Copy());
                        dtsCFD.Merge(auxdts.Tables["Inmobiliaria"].Copy());


                        dtsCFD.Merge(auxdts.Tables["CartaPorte_Encabezado"].Copy());
                        dtsCFD.Merge(auxdts.Tables["CartaPorte_Detalle"].Copy());
                        dtsCFD.Merge(auxdts.Tables["constructor"].Copy());
                        dtsCFD.Merge(auxdts.Tables["cfdi_gastos"].Copy());

                        // dts is an alias of dtsCFD, not a copy, so writes through dts change the
                        // shared dataset.
                        dts = dtsCFD;
                        CrystalDecisions.CrystalReports.Engine.ReportDocument rptdoc = new CrystalDecisions.CrystalReports.Engine.ReportDocument();
                        rptdoc.Load(FileRPT);

                        quita_Publicidad(ref rptdoc);
                        if (cancelada == true)
                        {

                            // A template without a "SeccionCancelada" section throws here; the
                            // error is ignored and the PDF is exported without the cancelled mark.
                            try
                            {
                                rptdoc.ReportDefinition.Sections["SeccionCancelada"].SectionFormat.EnableSuppress = false;
                            }
                            catch { }
                        }
                        CrystalDecisions.Shared.ExportOptions optionsCD = new CrystalDecisions.Shared.ExportOptions();
                        CrystalDecisions.Shared.DiskFileDestinationOptions diskFileOptionsCD = ExportOptions.CreateDiskFileDestinationOptions();
                        optionsCD.ExportFormatType = ExportFormatType.PortableDocFormat;
                        optionsCD.ExportDestinationType = ExportDestinationType.DiskFile;
                        nombre = nombre.Replace(".pdf", "");
                        // For example, destino "C:\out" and nombre "F123.pdf" give
                        // "C:\out\F123.pdf".
                        diskFileOptionsCD.DiskFileName = destino + "\\" + nombre + ".pdf";
                        optionsCD.ExportDestinationOptions = diskFileOptionsCD;

                        // Fits the logo inside the imagenLogo1 box while keeping its aspect ratio,
                        // shrinking either the box's width or its height.
                        if (System.IO.File.Exists(LogoPdf))
                        {
                            Image imgPrev = System.Drawing.Image.FromFile(LogoPdf);
                            double imgAncho = rptdoc.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Width;
                            double imgAlto = rptdoc.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Height;


                            // Worked case: box 2000×1000, image 400×100. Scaled width is
                            // 400×(1000/100)=4000, which is not below 2000, so the height becomes
                            // 100×(2000/400)=500 and the box ends at 2000×500.
                            if ((imgPrev.Width * (imgAlto / imgPrev.Height)) < imgAncho)
                            {
                                if (imgPrev.Height > 0)
                                {
                                    rptdoc.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Width =
                                        (int)(imgPrev.Width * (imgAlto / imgPrev.Height));
                                }
                            }
                            else
                            {
                                if (imgPrev.Width > 0)
                                {
                                    rptdoc.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Height =
                                        (int)(imgPrev.Height * (imgAncho / imgPrev.Width));
                                }
                            }

                            // configurar_dataset_maestro writes the same column of the same row
                            // again, because dts and dtsCFD are one object.
                            dts.Tables["Comprobante"].Rows[0]["imagenLogo"] = FileToBuffer(LogoPdf);

                        }
                        quita_Publicidad(ref rptdoc);
                        // configurar_dataset_maestro changes dtsCFD in place and adds rows on each
                        // call, so the report receives the copy it returns.
                        rptdoc.SetDataSource(configurar_dataset_maestro());

                        try
                        {
                            // NumDecimales falls back to 2 when intNumDec is 0; a template without
                            // that parameter throws, and the error is ignored.
                            if (intNumDec != 0)
                                rptdoc.SetParameterValue("NumDecimales", intNumDec);
                            else
                                rptdoc.SetParameterValue("NumDecimales", 2);
                        }
                        catch { }
                        // dtsImpresora gets its own copy, which stays usable after dts is disposed
                        // below.
                        dtsImpresora = dts.Copy();
                        dts.Dispose();

                        try
                        {
                            // The file is written only here; on an IOException the stored message
                            // says a file with the same name is in use.
                            rptdoc.Export(optionsCD);
                            rptdoc.Close();

                            rptdoc.Dispose();
                            optionsCD = null;
                            GC.Collect();
                            dts.Clear();
                            dts.Dispose();

                        }
                        catch (Exception e)
                        {

                            // Stores the exception's full type name rather than its message; only
                            // IOException is turned into readable text.
                            strMensajeDeError = e.GetType().ToString();
                            if (strMensajeDeError == "System.IO.IOException")
                            {
                                strMensajeDeError = "No es posible guarda el archivo porque se esta ejecutando uno con el mismo nombre";
                            }
                        }
                    }
                    else
                    {
                        strMensajeDeError = "No existe la ruta del destino del PDF";
                    }
                }
                else
                {
                    strMensajeDeError = "No existe el la ruta del xml a generar";
                }
            }
            catch (System.Exception Ex)
            {
                // Any other failure, such as a missing table or column, ends here with the
                // exception's message.
                strMensajeDeError = Ex.Message;
            }
        }

        /// <summary>
        /// Proceso que agrega a la tabla un campo ID que es la forma de relacinar datos en el reporte
        /// </summary>
        public void Asignar_id_cero(string campo, DataSet dsCFDI)
        {

            if (!this.dtsCFD.Tables[campo].Columns.Contains("ID"))
            {
                this.dtsCFD.Tables[campo].Columns.Add(new System.Data.DataColumn("ID", typeof(string)));
            }


            for (int i = 0; i < dsCFDI.Tables[campo].Rows.Count; i++)
            {
                dsCFDI.Tables[campo].Rows[i]["ID"] = "0";
            }
        }

        /// <summary>
        /// Proceso que agrega a la tabla un campo ID que es la forma de relacinar datos en el reporte
        /// </summary>
        public void Asingar_id(string campo, DataSet dsCFDI)
        {

            if (!this.dtsCFD.Tables[campo].Columns.Contains("ID"))
            {
                this.dtsCFD.Tables[campo].Columns.Add(new System.Data.DataColumn("ID", typeof(string)));
            }


            for (int i = 0; i < dsCFDI.Tables[campo].Rows.Count; i++)
            {
                // This (i + 1) value is overwritten right after; three rows end as "0", "1", "1".
                dsCFDI.Tables[campo].Rows[i]["ID"] = (i + 1).ToString();
                if (i == 0)
                {
                    dsCFDI.Tables[campo].Rows[i]["ID"] = "0";
                }
                else
                {
                    dsCFDI.Tables[campo].Rows[i]["ID"] = "1";
                }
            }
        }

        #endregion

        /// <summary>
        /// Metodo que contiene el CFDI con datos no estructurados
        /// </summary>
        /// <returns></returns>
        public DataSet configurar_dataset_maestro()
        {
            DataSet responsedts;
            responsedts = dtsCFD;

            if (System.IO.File.Exists(LogoPdf))
            {
                responsedts.Tables["Comprobante"].Rows[0]["imagenLogo"] = FileToBuffer(LogoPdf);
            }
            // The QR image is built from issuer RFC, receiver RFC, total and UUID, and stored as
            // bytes in the Comprobante row.
            byte[] qrCode = ConvertirQrCode(_RFCEmisor, _RFCReceptor, _total, _UUID);

            responsedts.Tables["Comprobante"].Rows[0]["imagenQrCode"] = qrCode;

            string aux = responsedts.Tables["Comprobante"].Rows[0].ToString();

            // Currency code for the words: 1 by default, 2 for "USD", "DOLAR", "DLL" or "DÓLAR", 3
            // for "EURO" or "EUR". "USD" is matched only when written in upper case.
            int tipoMoneda = 1;
            if (responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString() == "USD" ||
                responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DOLAR" ||
                responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DLL" ||
                responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "Dólar" ||
                responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DÓLAR")
            {
                tipoMoneda = 2;
            }
            if (responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "EURO" ||
                responsedts.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "EUR")
            {
                tipoMoneda = 3;
            }

            // The total column is unboxed as double, so a column of another type throws;
            // parentheses are removed from the wording.
            responsedts.Tables["Comprobante"].Rows[0]["Letras"] = Numero_a_Letras(
             (double)responsedts.Tables["Comprobante"].Rows[0]["total"], tipoMoneda).Replace(
             "(", "").Replace(")", "");

            // A new stamp row is added on every call; the Rows[0] used below is this row only when
            // TimbreFiscal was empty.
            DataRow dr = responsedts.Tables["TimbreFiscal"].NewRow();
            dr["UUID"] = _UUID;
            dr["cadenaoriginal"] = _genera_co_timbre;
            dr["fechatimbrado"] = _fechaTimbrado;
            dr["sellocfd"] = _selloSAT;
            dr["nocertificadosat"] = _noCertificadoSAT;
            responsedts.Tables["TimbreFiscal"].Rows.Add(dr);

            // Aggregates tax rows into the first stamp row; tipo is compared with the
            // tipo_impuesto value written as an integer string.
            for (int i = 0; i < responsedts.Tables["Impuestos"].Rows.Count; i++)
            {
                DataRow dr1 = responsedts.Tables["Impuestos"].Rows[i];


                if (dr1["tipo"].ToString() == ((int)tipo_impuesto.trasladado).ToString() && dr1["impuesto"].ToString().ToLower() == "iva")
                {
                    if (dr1["importeImpuesto"].ToString() != "")
                    {
                        // Amounts accumulate and the largest rate is kept. Two IVA rows of 16.00
                        // at 0.16 and 8.00 at 0.08 give 24 and a rate of 0.16; an empty starting
                        // cell reads as 0.
                        double sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"].ToString(), out sumaimpuesto);

                        responsedts.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"] = sumaimpuesto + double.Parse(dr1["importeImpuesto"].ToString());

                        sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["tasaIVATrasladado"].ToString(), out sumaimpuesto);
                        if (double.Parse(dr1["tasa"].ToString()) >= sumaimpuesto)
                        {
                            responsedts.Tables["TimbreFiscal"].Rows[0]["tasaIVATrasladado"] = dr1["tasa"].ToString();
                        }

                    }
                }
                // Same accumulation for transferred IEPS, into its own amount and rate columns.
                if (dr1["tipo"].ToString() == ((int)tipo_impuesto.trasladado).ToString() && dr1["impuesto"].ToString().ToLower() == "ieps")
                {
                    if (dr1["importeImpuesto"].ToString() != "")
                    {
                        double sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"].ToString(), out sumaimpuesto);

                        responsedts.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"] = sumaimpuesto + double.Parse(dr1["importeImpuesto"].ToString());


                        sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"].ToString(), out sumaimpuesto);
                        if (double.Parse(dr1["tasa"].ToString()) >= sumaimpuesto)
                        {
                            responsedts.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"] = dr1["tasa"].ToString();
                        }

                    }
                }
                if (dr1["tipo"].ToString() == ((int)tipo_impuesto.retenido).ToString() && dr1["impuesto"].ToString().ToLower() == "iva")
                {
                    if (dr1["importeImpuesto"].ToString() != "")
                    {
                        double sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"].ToString(), out sumaimpuesto);

                        responsedts.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"] = sumaimpuesto + double.Parse(dr1["importeImpuesto"].ToString());


                        sumaimpuesto = 0;
                        double.TryParse(responsedts.Tables["TimbreFiscal"].Rows[0]["IVARetenido"].ToString(), out sumaimpuesto);

                        // If the rate text cannot be parsed, the catch stores it as text anyway.
                        try
                        {
                            if (double.Parse(dr1["tasa"].ToString()) >= sumaimpuesto)
                            {
                                responsedts.Tables["TimbreFiscal"].Rows[0]["IVARetenido"] = dr1["tasa"].ToString();
                            }
                        }
                        catch
                        {
                            responsedts.Tables["TimbreFiscal"].Rows[0]["IVARetenido"] = dr1["tasa"].ToString();
                        }
                    }
                }

                // Withheld ISR is not summed: each matching row overwrites the amount and rate, so
                // the last one wins.
                if (dr1["tipo"].ToString() == ((int)tipo_impuesto.retenido).ToString() && dr1["impuesto"].ToString().ToLower() == "isr")
                {
                    if (dr1["importeImpuesto"].ToString() != "")
                    {
                        responsedts.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"] = dr1["importeImpuesto"].ToString();
                        responsedts.Tables["TimbreFiscal"].Rows[0]["ISRRetenido"] = dr1["tasa"].ToString();
                    }
                }

            }


            // With a constructor row, Sumadeducciones = amortizacion + sum of
            // RetencionesLocales.importe; amortizacion 100 and withholdings 20 and 30 give 150.
            double amortizacion = 0;
            double sumaDeduccion = 0;

            if (responsedts.Tables["constructor"].Rows.Count > 0)
            {
                amortizacion = (double)responsedts.Tables["constructor"].Rows[0]["amortizacion"];

                if (responsedts.Tables["RetencionesLocales"].Rows.Count > 0)
                {
                    sumaDeduccion = (double)responsedts.Tables["RetencionesLocales"].Compute("Sum(importe)", "");
                }
                responsedts.Tables["constructor"].Rows[0]["Sumadeducciones"] = sumaDeduccion + amortizacion;
            }


            // Sumagastos is written only when both cfdi_gastos and constructor have rows.
            if (responsedts.Tables["cfdi_gastos"].Rows.Count > 0)
            {
                sumaDeduccion = 0;
              
                if (responsedts.Tables["constructor"].Rows.Count > 0)
                {
                    sumaDeduccion = (double)responsedts.Tables["cfdi_gastos"].Compute("Sum(gto_monto)", "");
                    responsedts.Tables["constructor"].Rows[0]["Sumagastos"] = sumaDeduccion;
                }
            }

            // Idioma is compared with "True", the text of the boolean true; when it matches, the
            // words are rebuilt by ConversionLetrasUSD.
            if (responsedts.Tables["Observaciones"].Rows.Count > 0)
            {
                if (responsedts.Tables["Observaciones"].Rows[0]["Idioma"].ToString() == true.ToString())
                {
                    responsedts.Tables["Comprobante"].Rows[0]["Letras"] = ConversionLetrasUSD((double)responsedts.Tables["Comprobante"].Rows[0]["total"]);
                }

                // When Propina has a value other than "1", Letras is rebuilt from total plus tip in
                // the same language chosen above, and the parentheses are not removed here.
                if (responsedts.Tables["Observaciones"].Rows[0]["Propina"].ToString() != "1" &&
                    responsedts.Tables["Observaciones"].Rows[0]["Propina"].ToString() != "")
                {
                    double totalPropina = (double)responsedts.Tables["Comprobante"].Rows[0]["total"] + (double)responsedts.Tables["Observaciones"].Rows[0]["Propina"];
                    if (responsedts.Tables["Observaciones"].Rows[0]["Idioma"].ToString() == true.ToString())
                        responsedts.Tables["Comprobante"].Rows[0]["Letras"] = ConversionLetrasUSD(totalPropina);
                    else
                        responsedts.Tables["Comprobante"].Rows[0]["Letras"] = Numero_a_Letras(totalPropina, tipoMoneda);
                }
            }

            // A blank totals row is always added, so row 0 exists for the report even when there
            // are no perceptions; its totals then stay null.
            responsedts.Tables["NominaPercepciones"].Rows.Add();

            if (responsedts.Tables["Percepcion"].Rows.Count > 0)
            {
                // Sums of exempt and taxed amounts over all perception rows, parsed back from
                // Compute's result text.
                responsedts.Tables["NominaPercepciones"].Rows[0]["TotalExento"] = double.Parse(responsedts.Tables["Percepcion"].Compute("Sum(ImporteExento)", "").ToString());
                responsedts.Tables["NominaPercepciones"].Rows[0]["TotalGravado"] = double.Parse(responsedts.Tables["Percepcion"].Compute("Sum(ImporteGravado)", "").ToString());
            }

            // Same blank row and totals for deductions.
            responsedts.Tables["NominaDeducciones"].Rows.Add();
            if (responsedts.Tables["Deduccion"].Rows.Count > 0)
            {
                responsedts.Tables["NominaDeducciones"].Rows[0]["TotalExento"] = double.Parse(responsedts.Tables["Deduccion"].Compute("Sum(ImporteExento)", "").ToString());
                responsedts.Tables["NominaDeducciones"].Rows[0]["TotalGravado"] = double.Parse(responsedts.Tables["Deduccion"].Compute("Sum(ImporteGravado)", "").ToString());
            }
            asignar_regimen(responsedts);

            ///////Acomodar Informacion Aduanera Dentro de los conceptos/////
            for (int i = 0; i < responsedts.Tables["CinfoAduanera"].Rows.Count; i++)
            {
                responsedts.Tables["Conceptos"].Rows.Add();

                // Index of the row just added, the last one in Conceptos.
                int totalconceptos = responsedts.Tables["Conceptos"].Rows.Count - 1;
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["cantidad"] = responsedts.Tables["CinfoAduanera"].Rows[i]["cantidad"];
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["unidad"] = responsedts.Tables["CinfoAduanera"].Rows[i]["unidad"];
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["noIdentificacion"] = responsedts.Tables["CinfoAduanera"].Rows[i]["noIdentificacion"];
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["descripcion"] = responsedts.Tables["CinfoAduanera"].Rows[i]["descripcion"] +
                    " Aduana: " + responsedts.Tables["CinfoAduanera"].Rows[i]["aduana"] +
                    " Fecha: " + responsedts.Tables["CinfoAduanera"].Rows[i]["fecha"] +
                    " Pedimento: " + responsedts.Tables["CinfoAduanera"].Rows[i]["numero"];
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["valorUnitario"] = responsedts.Tables["CinfoAduanera"].Rows[i]["valorUnitario"];
                responsedts.Tables["Conceptos"].Rows[totalconceptos]["importeConcepto"] = responsedts.Tables["CinfoAduanera"].Rows[i]["importe"];


            }

            // A copy is returned, so the report's data source is separate from dtsCFD.
            return responsedts.Copy();
        }



        #region metodos privados

        /// <summary>
        /// Metodo para regresar el valor de un archivo selccionado
        /// </summary>
        /// <param name="strArchivo"></param>
        /// <returns></returns>
        private string leer_archivo(string strArchivo)
        {

            string texto = null;

            if (System.IO.File.Exists(strArchivo))
            {
                string sLine = null;
                System.IO.StreamReader objReader = new System.IO.StreamReader(strArchivo);

                sLine = objReader.ReadToEnd();
                objReader.Close();


                texto = sLine;
                sLine = null;




                objReader.Dispose();
                GC.Collect();
            }
            else
            {
                return string.Empty;
            }
            return texto;
        }

        /// <summary>
        /// Proceso que guarda la ruta del archivo XML
        /// </summary>
        public void AgregarXML(string XML)
        {
            strXML = XML;
        }

        /// <summary>
        /// Metodo para guardar el valor de un texto en un archivo
        /// </summary>
        /// <param name="cadena_XML"></param>
        /// <param name="nombre_de_archivo"></param>
        /// <returns></returns>
        public string guardar_archivo_xml(string cadena_XML, string nombre_de_archivo)
        {
            System.IO.StreamWriter swTxt;

            try
            {
                nombre_de_archivo = nombre_de_archivo.Replace(".xml", "").Replace(".XML", "").Replace(".TXT", "").Replace(".txt", "");
                swTxt = new System.IO.StreamWriter(nombre_de_archivo + ".xml");
                // WriteLine appends a line break after the XML text.
                swTxt.WriteLine(cadena_XML);
                swTxt.Flush();
                swTxt.Close();
                swTxt.Dispose();
                GC.Collect();
                return "";
            }
            catch (Exception e)
            {
                strMensajeDeError = e.Message;
                return strMensajeDeError;
            }
        }

        /// <summary>
        /// Reads an XML file into a dataset with the es-MX locale. On failure it still returns the
        /// dataset, empty or partly filled, and records the message.
        /// </summary>
        public DataSet XMLtoDataset(string XML)
        {
            DataSet dts = new DataSet();
            CultureInfo ci = new CultureInfo("es-MX");

            dts.Locale = ci;
            try
            {
                dts.ReadXml(XML);
                return dts;
            }
            catch (Exception e)
            {
                strMensajeDeError = e.Message;
                return dts;
            }

        }

        /// <summary>
        /// Returns the value of one attribute found by plain text search. Example: node "Emisor"
        /// and attribute "Rfc" find ":Emisor", then the first whitespace-preceded Rfc=" after it,
        /// and return the text up to the next quote. Any error yields "".
        /// </summary>
        private String LeerAtributoXML(string rutaOXml, string strNodo, string strAtributo, string strValorDefault)
        {
            try
            {

                string texto = null;

                // rutaOXml is a path or the XML text itself (LeerString, Carga_xml).
                string cadena = System.IO.File.Exists(rutaOXml) ? System.IO.File.ReadAllText(rutaOXml) : rutaOXml;
                int indice_ini_atributo = 0;
                int indice_fin_atributo = 0;
                int indice_del_nodo = 0;
                string atributo_fin = strAtributo + "=\"";

                if (!String.IsNullOrEmpty(strNodo))
                {
                    // Only the first occurrence of ":" + strNodo is used, so for repeated elements
                    // the first one's attribute is returned; with no node the search starts at
                    // position 0.
                    indice_del_nodo = cadena.IndexOf(":" + strNodo);
                }

                if (indice_del_nodo < 0)
                    return "";

                // Only a whole attribute name preceded by whitespace matches. When the attribute
                // is missing, or lies past the end of the given node's tag, "" is returned. A
                // substring with a negative length throws instead, and the catch also returns "".
                int indice_atributo = cadena.IndexOf(atributo_fin, indice_del_nodo);
                while (indice_atributo > 0 && !char.IsWhiteSpace(cadena[indice_atributo - 1]))
                    indice_atributo = cadena.IndexOf(atributo_fin, indice_atributo + 1);
                // With no node given, the end limit is disabled and the attribute may be found
                // anywhere in the text.
                int indice_fin_nodo = String.IsNullOrEmpty(strNodo) ? -1 : cadena.IndexOf(">", indice_del_nodo);
                if (indice_atributo < 0 || (indice_fin_nodo >= 0 && indice_atributo > indice_fin_nodo))
                    return "";
                indice_ini_atributo = indice_atributo + atributo_fin.Length;
                // The value ends at the next double quote; XML entities such as &amp; are returned
                // as written, not decoded.
                indice_fin_atributo = cadena.IndexOf("\"", indice_ini_atributo);
                texto = cadena.Substring(indice_ini_atributo, indice_fin_atributo - indice_ini_atributo);
                GC.Collect();

                return texto;

            }
            catch (Exception e)
            {
                strMensajeDeError = e.Message;
                return "";
            }
        }


        /// <summary>
        /// Formats with exactly the given number of decimals; digitos 2 builds "{0:0.00}", so
        /// 3.14159 gives "3.14" with the current culture's decimal separator.
        /// </summary>
        private string validaNumero(double numero, int digitos)
        {
            string ceros = "";
            for (int r = 0; r < digitos; r++)
            {
                ceros += "0";
            }
            string result = String.Format("{0:0." + ceros + "}", numero);

            return result;
        }

        /// <summary>
        /// Accepts a date only if it is no later than now and no earlier than four days ago,
        /// returning it in a yyyy-MM-ddTHH:mm:ss style. A date five days old or in the future, or
        /// unparsable text, gives "".
        /// </summary>
        protected string validaFecha(string _fecha)
        {
            try
            {
                // Parsing follows the current culture's date format.
                DateTime timefecha = Convert.ToDateTime(_fecha);
                DateTime fechaMinima = DateTime.Now.AddDays(-4);

                if (timefecha <= DateTime.Now && timefecha >= fechaMinima)
                {
                    string time = timefecha.ToString(string.Format("{0:yyyy-MM-ddTHH:mm:ss}", timefecha));
                    return time;
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Marks as deleted every row in every table whose columns all print as "", which includes
        /// DBNull values.
        /// </summary>
        public void borrar_rows(DataSet dts)
        {

            /* Eliminar Rows que no tenga informacion*/
            for (int i = 0; i < dts.Tables.Count; i++)
            {
                for (int j = 0; j < dts.Tables[i].Rows.Count; j++)
                {
                    int contador = 0;
                    for (int n = 0; n < dts.Tables[i].Columns.Count; n++)
                    {
                        if (dts.Tables[i].Rows[j][n].ToString() != "")
                        {
                            contador++;
                        }
                    }
                    if (contador == 0)
                    {
                        dts.Tables[i].Rows[j].Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes rows whose columns all print as "". After each deletion the scan restarts from
        /// the first row with a fresh count, so a row shifted by the deletion is not skipped.
        /// </summary>
        public void borrarEspacioBlancos(DataTable dts)
        {
            int rows = dts.Rows.Count;
            /* Eliminar Rows que no tenga informacion*/
            for (int i = 0; i < rows; i++)
            {
                int contador = 0;
                for (int n = 0; n < dts.Columns.Count; n++)
                {
                    string aux = dts.Rows[i][n].ToString();
                    if (dts.Rows[i][n].ToString() != "")
                    {
                        contador++;
                    }
                }
                if (contador == 0)
                {
                    dts.Rows[i].Delete();
                    // Set to -1 because the loop's i++ brings it back to 0.
                    i = -1;
                    rows = dts.Rows.Count;
                }
            }
        }


        /// <summary>
        /// Runs the cleanup and tells the garbage collector not to finalize this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only strXML and strMensajeDeError are reset; the disposing branch does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.bolDisposed)
            {
                if (disposing)
                {
                }
                this.bolDisposed = false;
                this.strXML = null;
                this.strMensajeDeError = null;

            }
            // After the first call the flag stays true, so later calls skip the reset.
            this.bolDisposed = true;
        }

        #endregion

    }

}
