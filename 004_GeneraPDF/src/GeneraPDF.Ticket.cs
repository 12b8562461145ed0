/*
 * Builds a thermal-printer ticket for a stamped CFDI from its XML file, and refills the shared
 * dtsCFD DataSet on the way. Rows already in dtsCFD are backed up in dtsRespaldo before the
 * DataSet is cleared and reloaded from the XML. The Inmobiliaria and Observaciones tables are then
 * merged back from that backup. Next, the data is enriched in place: customs lines become
 * concepts, the logo, QR bytes and amount in words are added, and the stamp, tax and payroll
 * totals are filled in. The ticket is then written section by section through Ticket.AgregarLinea
 * and Ticket.AgregarConcepto, in a fixed top-to-bottom order. The class fields for stamp data and
 * for payroll totals are shared with the rest of the partial class.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Gma.QrCodeNet.Encoding;
using Ticket_Termico;
namespace GeneraPDF
{
    public partial class GeneraPDF
    {
        /// <summary>
        /// Función que se encarga de obtener y formatear la información del XML para
        /// poder mostrarla en el documento PDF del ticket.
        /// </summary>
        /// <param name="ruta_xml">String que contiene la ruta en donde se guarda el archivo xml ya sellado</param>
        /// <param name="Ticket">Objeto de la libreria Ticket_Termico</param>
        /// <param name="_MargenIzqLogo">Numero para poder hacer la justificación de la imagen del logotipo </param>
        /// <param name="_MargenIzqQRCode">Numero para poder hacer la justificación de la imagen del QRCode </param>
        private void Inicia_dsCFDI_Ticket(string ruta_xml, Ticket Ticket, int _MargenIzqLogo = 20, int _MargenIzqQRCode = 100)
        {
            // The logo and QR margins are stored on the Ticket before anything is rendered. A
            // caller that omits them gets 20 and 100.
            Ticket.Margen_Izq_Logo = _MargenIzqLogo;
            Ticket.Margen_Izq_QRCode = _MargenIzqQRCode;
            // dtsRespaldo keeps a copy of dtsCFD taken before the clear below, so the Inmobiliaria
            // and Observaciones tables filled earlier survive and can be merged back in after the
            // XML is reloaded.
            dtsRespaldo = dtsCFD.Copy();
            DataSet ds0;
            // DataSet.Clear removes every row from every table but keeps the tables and columns,
            // so the reload below starts from empty tables. After this point the backup taken just
            // above is the only copy of the earlier rows.
            dtsCFD.Clear();
            // XMLtoDataset returns a separate DataSet that is disposed right away; nothing is read
            // from ds0 afterwards.
            ds0 = XMLtoDataset(ruta_xml);
            ds0.Dispose();
            DataSet ds;
            // Both calls take the same ruta_xml path and run before any table is read below. Every
            // later step indexes tables, and their first rows, that it expects to exist by now.
            Leer_XML(ruta_xml);
            AgregarXML(ruta_xml);
            // ds is not a copy: it refers to the same DataSet object as dtsCFD. Every edit made
            // through ds is therefore also seen by the later Compute calls and column additions
            // made through dtsCFD.
            ds = dtsCFD;
            //----------------------------------------------------------------------------------------
            //---------------------------------------------------------------
            Ticket.Margen_Izquierdo = 25;
            // These ticket layout values are set before any line is added, so every line uses a
            // left margin of 25 and 27 letters per line.
            Ticket.Letras_por_Linea = 27;
            // The QR bytes are built once from the emitter RFC, receiver RFC, total and UUID
            // fields. They are used twice: stored in the Comprobante row, and decoded into the
            // ticket's QR bitmap at the very end.
            byte[] codigoQr = ConvertirQrCode(_RFCEmisor, _RFCReceptor, _total, _UUID);
            //----------------------------------------------------------------------------------------
            for (int a = 0; a < ds.Tables["CinfoAduanera"].Rows.Count; a++)
            {
                ds.Tables["Conceptos"].Rows.Add();
                int fila = ds.Tables["Conceptos"].Rows.Count - 1;
                ds.Tables["Conceptos"].Rows[fila]["cantidad"] = ds.Tables["CinfoAduanera"].Rows[a]["cantidad"];
                ds.Tables["Conceptos"].Rows[fila]["unidad"] = ds.Tables["CinfoAduanera"].Rows[a]["unidad"];
                ds.Tables["Conceptos"].Rows[fila]["noIdentificacion"] = ds.Tables["CinfoAduanera"].Rows[a]["noIdentificacion"];
                // The customs data is appended to the description. For example, descripcion
                // "Tornillo", aduana "A1", fecha "F1" and numero "P1" become "Tornillo Aduana: A1
                // Fecha: F1 Pedimento: P1".
                ds.Tables["Conceptos"].Rows[fila]["descripcion"] = ds.Tables["CinfoAduanera"].Rows[a]["descripcion"].ToString() + " Aduana: " + ds.Tables["CinfoAduanera"].Rows[a]["aduana"].ToString() + " Fecha: " + ds.Tables["CinfoAduanera"].Rows[a]["fecha"].ToString() + " Pedimento: " + ds.Tables["CinfoAduanera"].Rows[a]["numero"].ToString();
                ds.Tables["Conceptos"].Rows[fila]["valorUnitario"] = ds.Tables["CinfoAduanera"].Rows[a]["valorUnitario"];
                // The customs table names its amount column importe, while Conceptos names it
                // importeConcepto, so the value is mapped across by hand.
                ds.Tables["Conceptos"].Rows[fila]["importeConcepto"] = ds.Tables["CinfoAduanera"].Rows[a]["importe"];
            }
            //----------------------------------------------------------------------------------------
            //Cargar imagen y agregar al ticket
            if (System.IO.File.Exists(LogoPdf))
            {
                // The logo is only used when the LogoPdf file exists; otherwise the ticket gets no
                // logo and imagenLogo is left untouched.
                var Logo_Archivo = System.Drawing.Image.FromFile(LogoPdf);

                // NuevaMedida starts at a 200x200 box, and only one side is shrunk below so the
                // aspect ratio is kept. A square image keeps 200x200.
                Size NuevaMedida = new Size(200, 200);
                double ImagenWidth = 200, ImagenHeight = 200;
                // Proportionally resize the image to fit in the box.
                if (Logo_Archivo.Width == Logo_Archivo.Height)
                {

                    NuevaMedida.Height = (int)ImagenHeight;
                    NuevaMedida.Width = (int)ImagenWidth;
                }
                else if ((Logo_Archivo.Width * (ImagenHeight / Logo_Archivo.Height)) < ImagenWidth)
                {
                    // The picture is too tall. Shrink it vertically.
                    if (Logo_Archivo.Height > 0)
                    {
                        NuevaMedida.Width = (int)(Logo_Archivo.Width * (ImagenHeight / Logo_Archivo.Height));
                    }
                }
                else
                {
                    // The picture is too wide. Shrink it horizontally.
                    if (Logo_Archivo.Width > 0)
                    {
                        // This branch handles a logo wider than it is tall. For a 400x100 image,
                        // 400 * (200/100) = 800 is not below 200, so the height becomes 100 *
                        // (200/400) = 50, giving 200x50.
                        NuevaMedida.Height = (int)(Logo_Archivo.Height * (ImagenWidth / Logo_Archivo.Width));
                    }
                }

                // The Comprobante row keeps what FileToBuffer returns for the logo path, while the
                // ticket gets a new bitmap scaled to NuevaMedida. Both lines assume Comprobante
                // already has a row 0.
                ds.Tables["Comprobante"].Rows[0]["imagenLogo"] = FileToBuffer(LogoPdf);
                Ticket.Logotipo = new Bitmap(Logo_Archivo, NuevaMedida);
            }
            // The QR bytes are stored even when there is no logo.
            ds.Tables["Comprobante"].Rows[0]["imagenQrCode"] = codigoQr;
            //----------------------------------------------------------------------------------------
            //Agregar Letras y Modificar algunos datos
            string d = ds.Tables["Comprobante"].Rows[0].ToString();
            // formatoNumero stays 1 unless the currency is "USD" (exact case) or "DOLAR" or "DLL"
            // in any case, which select 2 for the amount-in-words conversion.
            int formatoNumero = 1;
            if (ds.Tables["Comprobante"].Rows[0]["Moneda"].ToString() == "USD" || ds.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DOLAR" || ds.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DLL")
            {
                formatoNumero = 2;
            }
            // The (double) cast unboxes the total, so the total column must hold a double.
            // Parentheses are stripped from the returned words. Observaciones.Idioma can replace
            // this text further down.
            ds.Tables["Comprobante"].Rows[0]["Letras"] = Numero_a_Letras((double)ds.Tables["Comprobante"].Rows[0]["total"], formatoNumero).Replace("(", "").Replace(")", "");
            // The document type is overwritten with a display label: "egreso" in any case becomes
            // "NOTA DE CREDITO", and every other value becomes "FACTURA". The original value is
            // not kept.
            if (ds.Tables["Comprobante"].Rows[0]["tipoDeComprobante"].ToString().ToLower() == "egreso")
            {
                ds.Tables["Comprobante"].Rows[0]["tipoDeComprobante"] = "NOTA DE CREDITO";
            }
            else
            {
                ds.Tables["Comprobante"].Rows[0]["tipoDeComprobante"] = "FACTURA";
            }
            //----------------------------------------------------------------------------------------
            //Agregar la informacion del timbrado
            DataRow dr = ds.Tables["TimbreFiscal"].NewRow();
            dr["UUID"] = _UUID;
            dr["cadenaoriginal"] = _genera_co_timbre;
            dr["fechatimbrado"] = _fechaTimbrado;
            dr["sellocfd"] = _selloSAT;
            dr["nocertificadosat"] = _noCertificadoSAT;
            ds.Tables["TimbreFiscal"].Rows.Add(dr);
            // The same values are written to row 0 as well. If the table already had a row, the
            // appended row is not row 0, yet every later read uses Rows[0], so row 0 must carry
            // the stamp data.
            ds.Tables["TimbreFiscal"].Rows[0]["UUID"] = _UUID;
            ds.Tables["TimbreFiscal"].Rows[0]["cadenaoriginal"] = _genera_co_timbre;
            ds.Tables["TimbreFiscal"].Rows[0]["fechatimbrado"] = _fechaTimbrado;
            ds.Tables["TimbreFiscal"].Rows[0]["sellocfd"] = _selloSAT;
            ds.Tables["TimbreFiscal"].Rows[0]["nocertificadosat"] = _noCertificadoSAT;
            //----------------------------------------------------------------------------------------
            //Copiar la informacion de dtsRespaldo a ds si se da el caso
            ds.Merge(dtsRespaldo.Tables["Inmobiliaria"].Copy());
            ds.Merge(dtsRespaldo.Tables["Observaciones"].Copy());
            double amortizacion = 0, dbl_importe_local_retenido = 0;
            // For a constructor document, Sumadeducciones is the amortization plus the sum of
            // local withholdings. For example, an amortization of 100 and withholdings of 30 and
            // 20 give 150; with no withholding rows it is just the 100.
            if (ds.Tables["constructor"].Rows.Count > 0)
            {
                amortizacion = (double)ds.Tables["constructor"].Rows[0]["amortizacion"];
                //Suma de deducciones
                if (ds.Tables["RetencionesLocales"].Rows.Count > 0)
                {
                    // The row-count check matters: Compute's Sum over no rows returns DBNull,
                    // which the (double) cast would reject.
                    dbl_importe_local_retenido = (double)ds.Tables["RetencionesLocales"].Compute("Sum(importe)", "");
                }
                ds.Tables["constructor"].Rows[0]["Sumadeducciones"] = dbl_importe_local_retenido + amortizacion;
            }
            //dinamismo gastos
            if (ds.Tables["cfdi_gastos"].Rows.Count > 0)
            {
                dbl_importe_local_retenido = 0;
                if (ds.Tables["constructor"].Rows.Count > 0)
                {
                    dbl_importe_local_retenido = (double)ds.Tables["cfdi_gastos"].Compute("Sum(gto_monto)", "");
                    ds.Tables["constructor"].Rows[0]["Sumagastos"] = dbl_importe_local_retenido;
                }
                
            }
            //cambio para observaciones
            if (ds.Tables["Observacion"].Rows.Count > 0)
            {
                // A row is appended to Observaciones, but the value is written to row 0. When the
                // merge above already brought in a row, that row's first column is overwritten and
                // the new row stays blank.
                ds.Tables["Observaciones"].Rows.Add();
                ds.Tables["Observaciones"].Rows[0][0] = ds.Tables["Observacion"].Rows[0][0];
            }
            //----------------------------------------------------------------------------------------
            object valorImpuesto;
            //Apartir de la 3.3 agregar los campos al timbrado
            #region
            //Impuestos
            valorImpuesto = dtsCFD.Tables["Impuestos"].Compute("Sum(importeImpuesto)", "tipo = " + (int)tipo_impuesto.trasladado);
            ds.Tables["TimbreFiscal"].Rows[0]["IVATrasladado"] = valorImpuesto;
            //IVA Tasa xml 3.3
            valorImpuesto = ValidarAtributoImpuesto(ruta_xml, "Traslado", "tasa", "IVA");
            if (valorImpuesto.ToString() != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["tasaIVATrasladado"] = valorImpuesto;
            }
            //IVA Importe
            valorImpuesto = ValidarAtributoImpuesto(ruta_xml, "Traslado", "importe", "IVA");
            if (valorImpuesto.ToString() != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"] = valorImpuesto;
            }
            else { ds.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"] = 0; }
            //-----------------------------------------------------------
            valorImpuesto = dtsCFD.Tables["Impuestos"].Compute("Sum(importeImpuesto)", "tipo = " + (int)tipo_impuesto.retenido);
            if (valorImpuesto.ToString() != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["IVARetenido"] = valorImpuesto;
            }
            else { ds.Tables["TimbreFiscal"].Rows[0]["IVARetenido"] = 0; }
            // The retained IVA amount follows the same rule: the XML attribute value, or 0 when it
            // is empty.
            valorImpuesto = ValidarAtributoImpuesto(ruta_xml, "Retencion", "importe", "IVA");
            if (valorImpuesto.ToString() != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"] = valorImpuesto;
            }
            else { ds.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"] = 0; }
            //Impuestos Locales
            string valorImpLocal = ValidarImpuestoLocal(ruta_xml, "TrasladosLocales", "importe", "ISH");
            if (valorImpLocal != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeHotelero"] = valorImpLocal;
            }
            valorImpLocal = ValidarImpuestoLocal(ruta_xml, "TrasladosLocales", "TasadeTraslado", "ISH");
            if (valorImpLocal != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["tasaHotelero"] = valorImpLocal;
            }
            else { ds.Tables["TimbreFiscal"].Rows[0]["tasaHotelero"] = 0; }
            //Impuestos Locales Cedular
            string valorCedular = ValidarImpuestoLocal(ruta_xml, "RetencionesLocales", "importe", "IC");
            if (valorCedular != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeCedular"] = valorCedular;
            }
            valorCedular = ValidarImpuestoLocal(ruta_xml, "RetencionesLocales", "TasadeRetencion", "IC");
            if (valorCedular != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["tasaCedular"] = valorCedular;
            }

            //----------------------------------------------------------------------------
            //IEPS  AGREGAR EN LA FACTURA 2011
            string IEPS_Tipo_Imp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "impuesto", "IEPS");
            if (IEPS_Tipo_Imp != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["IEPSTrasladado"] = IEPS_Tipo_Imp;
            }
            IEPS_Tipo_Imp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "tasa", "IEPS");
            if (IEPS_Tipo_Imp != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"] = IEPS_Tipo_Imp;
            }
            IEPS_Tipo_Imp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "importe", "IEPS");
            if (IEPS_Tipo_Imp != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"] = IEPS_Tipo_Imp;
            }
            //----------------------------------------------------------------------------
            IEPS_Tipo_Imp = ValidarAtributoImpuesto(ruta_xml, "Retencion", "impuesto", "ISR");
            if (IEPS_Tipo_Imp != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["ISRRetenido"] = IEPS_Tipo_Imp;
            }
            IEPS_Tipo_Imp = ValidarAtributoImpuesto(ruta_xml, "Retencion", "importe", "ISR");
            if (IEPS_Tipo_Imp != "")
            {
                ds.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"] = IEPS_Tipo_Imp;
            }
            #endregion
            //----------------------------------------------------------------------------
            if (ds.Tables["Impuestos"].Rows.Count > 1)
            {
                dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Emisor"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Expedido"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Receptor"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Impuestos"].Columns.Add(new DataColumn("ID", typeof(System.String)));
                dtsCFD.Tables["Conceptos"].Columns.Add(new DataColumn("ID", typeof(System.String)));


                // The header tables get ID "0". Emisor, Receptor and Comprobante must each have a
                // row 0, while Expedido is optional and therefore guarded.
                ds.Tables["TimbreFiscal"].Rows[0]["ID"] = "0";
                ds.Tables["Comprobante"].Rows[0]["ID"] = "0";
                ds.Tables["Emisor"].Rows[0]["ID"] = "0";


                if (ds.Tables["Expedido"].Rows.Count > 0)
                {
                    ds.Tables["Expedido"].Rows[0]["ID"] = "0";
                }
                ds.Tables["Receptor"].Rows[0]["ID"] = "0";
                // The first tax row ends with ID "0" and every later row with "1"; the (a + 1)
                // value is always overwritten. For three tax rows the IDs are "0", "1", "1".
                for (int a = 0; a < ds.Tables["Impuestos"].Rows.Count; a++)
                {
                    ds.Tables["Impuestos"].Rows[a]["ID"] = (a + 1).ToString();
                    if (a == 0)
                    {
                        ds.Tables["Impuestos"].Rows[a]["ID"] = "0";
                    }
                    else
                    {
                        ds.Tables["Impuestos"].Rows[a]["ID"] = "1";
                    }
                }
                // Every concept row gets ID "0".
                for (int a = 0; a < ds.Tables["Conceptos"].Rows.Count; a++)
                {
                    ds.Tables["Conceptos"].Rows[a]["ID"] = "0";
                }
                for (int a = 0; a < ds.Tables["Conceptos"].Rows.Count; a++)
                {
                    ds.Tables["Conceptos"].Rows[a]["ID"] = "0";
                }
            }
            //----------------------------------------------------------------------------
            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                if (ds.Tables["Observaciones"].Rows[0]["Idioma"].ToString() == true.ToString())
                {
                    ds.Tables["Comprobante"].Rows[0]["Letras"] = ConversionLetrasUSD((double)ds.Tables["Comprobante"].Rows[0]["total"]);
                }
            }
            // One blank summary row is always added, together with a new Prueba column. The column
            // must not already exist, or Add throws.
            ds.Tables["NominaPercepciones"].Rows.Add();
            ds.Tables["NominaPercepciones"].Columns.Add("Prueba", typeof(System.Double));
            if (ds.Tables["Percepcion"].Rows.Count > 0)
            {
                // The summary gets the sum of exempt amounts as TotalExento, the sum of taxed
                // amounts as TotalGravado, and their sum in Prueba. For example, exempt 100 and
                // taxed 400 give 100, 400 and 500. The "prueba" index finds Prueba because
                // DataColumnCollection falls back to a case-insensitive match.
                TotalPercepcion = double.Parse(ds.Tables["Percepcion"].Compute("Sum(ImporteExento)", "").ToString());
                ds.Tables["NominaPercepciones"].Rows[0]["TotalExento"] = TotalPercepcion;
                TotalPercepcion = TotalPercepcion + double.Parse(ds.Tables["Percepcion"].Compute("Sum(ImporteGravado)", "").ToString());
                ds.Tables["NominaPercepciones"].Rows[0]["TotalGravado"] = double.Parse(ds.Tables["Percepcion"].Compute("Sum(ImporteGravado)", "").ToString());
                ds.Tables["NominaPercepciones"].Rows[0]["prueba"] = TotalPercepcion;
            }
            // Deductions follow the same steps as perceptions: a blank summary row, a Prueba
            // column, and exempt, taxed and combined sums kept in the TotalDeduccion field.
            ds.Tables["NominaDeducciones"].Rows.Add();
            ds.Tables["NominaDeducciones"].Columns.Add("Prueba", typeof(System.Double));
            if (ds.Tables["Deduccion"].Rows.Count > 0)
            {
                TotalDeduccion = double.Parse(ds.Tables["Deduccion"].Compute("Sum(ImporteExento)", "").ToString());
                ds.Tables["NominaDeducciones"].Rows[0]["TotalExento"] = TotalDeduccion;
                TotalDeduccion = TotalDeduccion + double.Parse(ds.Tables["Deduccion"].Compute("Sum(ImporteGravado)", "").ToString());
                ds.Tables["NominaDeducciones"].Rows[0]["TotalGravado"] = double.Parse(ds.Tables["Deduccion"].Compute("Sum(ImporteGravado)", "").ToString());
                ds.Tables["NominaDeducciones"].Rows[0]["prueba"] = TotalDeduccion;
            }
            if (ds.Tables["Nomina"].Rows.Count > 0)
            {
                try
                {
                    // The bank value is extended with the Bancos enum value parsed from the same
                    // text, separated by two spaces. Enum.Parse also accepts numeric text, so
                    // "002" becomes "002  " followed by the text of enum value 2. When parsing
                    // throws, the exception is swallowed and the original value is kept.
                    ds.Tables["Nomina"].Rows[0]["Banco"] = ds.Tables["Nomina"].Rows[0]["Banco"].ToString() + "  " + Enum.Parse(typeof(Bancos), ds.Tables["Nomina"].Rows[0]["Banco"].ToString());
                }
                catch { }


            }
            // The customs rows were already copied into Conceptos above. Clearing them here leaves
            // the items in Conceptos only.
            ds.Tables["CinfoAduanera"].Clear();
            //----------------------------------------------------------------------------

            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                // From here on the ticket is written in a fixed order. Optional Observaciones
                // fields are printed only when that table has a row and the field is non-empty,
                // with a bold label line followed by a value line.
                if (ds.Tables["Observaciones"].Rows[0]["TipoComprobante"].ToString() != "")
                {
                    Ticket.AgregarLinea("Tipo de Comprobante: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["TipoComprobante"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
            }
            // Emitter lines are skipped when their key field is empty. Street, exterior and
            // interior numbers are still joined with spaces even if some of them are blank.
            if (ds.Tables["Emisor"].Rows[0]["nombre"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Emisor"].Rows[0]["nombre"].ToString(), Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Emisor"].Rows[0]["rfc"].ToString() != "")
                Ticket.AgregarLinea("RFC: " + ds.Tables["Emisor"].Rows[0]["rfc"].ToString() + "\n", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            // The DOMICILIO FISCAL heading is printed even when every address line below is
            // skipped.
            Ticket.AgregarLinea("DOMICILIO FISCAL", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            if (ds.Tables["Emisor"].Rows[0]["calle"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Emisor"].Rows[0]["calle"].ToString() + " " + ds.Tables["Emisor"].Rows[0]["noExterior"].ToString() + " " + ds.Tables["Emisor"].Rows[0]["noInterior"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Emisor"].Rows[0]["colonia"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Emisor"].Rows[0]["colonia"].ToString() + " " + ds.Tables["Emisor"].Rows[0]["codigoPostal"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            // The locality line is printed when any one of localidad, municipio or estado is
            // present, and it always joins all three.
            if (ds.Tables["Emisor"].Rows[0]["localidad"].ToString() != "" || ds.Tables["Emisor"].Rows[0]["municipio"].ToString() != "" || ds.Tables["Emisor"].Rows[0]["estado"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Emisor"].Rows[0]["localidad"].ToString() + " " + ds.Tables["Emisor"].Rows[0]["municipio"].ToString() + " " + ds.Tables["Emisor"].Rows[0]["estado"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Emisor"].Rows[0]["pais"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Emisor"].Rows[0]["pais"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Comprobante"].Rows[0]["LugarExpedicion"].ToString() != "")
            {
                Ticket.AgregarLinea("Lugar de Expedición: " + ds.Tables["Comprobante"].Rows[0]["LugarExpedicion"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                if (ds.Tables["Observaciones"].Rows[0]["TelEmpresa"].ToString() != "")
                {
                    Ticket.AgregarLinea("Telefono de la Empresa: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["TelEmpresa"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
                if (ds.Tables["Observaciones"].Rows[0]["EMailEmpresa"].ToString() != "")
                {
                    Ticket.AgregarLinea("Correo de la Empresa: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["EMailEmpresa"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
            }
            // The tax regime heading is printed unconditionally, followed by one line for each
            // non-empty regime row.
            Ticket.AgregarLinea("RÉGIMEN FISCAL", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            for (int a = 0; a < ds.Tables["regimen"].Rows.Count; a++)
            {
                if (ds.Tables["regimen"].Rows[a]["regimen"].ToString() != "")
                    Ticket.AgregarLinea(ds.Tables["regimen"].Rows[a]["regimen"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            // The issuing-place block, heading included, appears only when Expedido has a row.
            if (ds.Tables["Expedido"].Rows.Count > 0)
            {
                Ticket.AgregarLinea("LUGAR DE EXPEDICIÓN", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                if (ds.Tables["Expedido"].Rows[0]["calle"].ToString() != "")
                    Ticket.AgregarLinea(ds.Tables["Expedido"].Rows[0]["calle"].ToString() + " " + ds.Tables["Expedido"].Rows[0]["noExterior"].ToString() + " " + ds.Tables["Expedido"].Rows[0]["noInterior"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

                if (ds.Tables["Expedido"].Rows[0]["colonia"].ToString() != "" || ds.Tables["Expedido"].Rows[0]["codigoPostal"].ToString() != "")
                    Ticket.AgregarLinea(ds.Tables["Expedido"].Rows[0]["colonia"].ToString() + " " + ds.Tables["Expedido"].Rows[0]["codigoPostal"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

                if (ds.Tables["Expedido"].Rows[0]["localidad"].ToString() != "" || ds.Tables["Expedido"].Rows[0]["municipio"].ToString() != "" || ds.Tables["Expedido"].Rows[0]["estado"].ToString() != "")
                    Ticket.AgregarLinea(ds.Tables["Expedido"].Rows[0]["localidad"].ToString() + " " + ds.Tables["Expedido"].Rows[0]["municipio"].ToString() + " " + ds.Tables["Expedido"].Rows[0]["estado"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

                if (ds.Tables["Expedido"].Rows[0]["pais"].ToString() != "")
                    Ticket.AgregarLinea(ds.Tables["Expedido"].Rows[0]["pais"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }

            // The client block reads Receptor row 0, so that row must exist. Each line is skipped
            // when its key field is empty, just like the emitter lines.
            Ticket.AgregarLinea("DATOS DEL CLIENTE", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            if (ds.Tables["Receptor"].Rows[0]["nombre"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["nombre"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Receptor"].Rows[0]["rfc"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["rfc"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Receptor"].Rows[0]["calle"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["calle"].ToString() + " " + ds.Tables["Receptor"].Rows[0]["noExterior"].ToString() + " " + ds.Tables["Receptor"].Rows[0]["noInterior"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Receptor"].Rows[0]["colonia"].ToString() != "" || ds.Tables["Receptor"].Rows[0]["codigoPostal"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["colonia"].ToString() + " " + ds.Tables["Receptor"].Rows[0]["codigoPostal"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Receptor"].Rows[0]["localidad"].ToString() != "" || ds.Tables["Receptor"].Rows[0]["municipio"].ToString() != "" || ds.Tables["Receptor"].Rows[0]["estado"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["localidad"].ToString() + " " + ds.Tables["Receptor"].Rows[0]["municipio"].ToString() + " " + ds.Tables["Receptor"].Rows[0]["estado"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Receptor"].Rows[0]["pais"].ToString() != "")
                Ticket.AgregarLinea(ds.Tables["Receptor"].Rows[0]["pais"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                if (ds.Tables["Observaciones"].Rows[0]["TelCliente"].ToString() != "")
                {
                    Ticket.AgregarLinea("Telefono del Cliente: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["TelCliente"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
                if (ds.Tables["Observaciones"].Rows[0]["EMailCliente"].ToString() != "")
                {
                    Ticket.AgregarLinea("Correo del Cliente: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["EMailCliente"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
            }



            // Series, folio, certificate, date and place of issue follow, each printed only when
            // it has a value.
            Ticket.AgregarLinea("DATOS DEL COMPROBANTE", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            if (ds.Tables["Comprobante"].Rows[0]["serie"].ToString() != "")
                Ticket.AgregarLinea("Serie: " + ds.Tables["Comprobante"].Rows[0]["serie"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);

            if (ds.Tables["Comprobante"].Rows[0]["folio"].ToString() != "")
                Ticket.AgregarLinea("Folio: " + ds.Tables["Comprobante"].Rows[0]["folio"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);


            if (ds.Tables["Comprobante"].Rows[0]["noCertificado"].ToString() != "")
            {
                Ticket.AgregarLinea("Certificado Digital:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["noCertificado"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }

            if (ds.Tables["Comprobante"].Rows[0]["fecha"].ToString() != "")
            {
                Ticket.AgregarLinea("Fecha y Hora de Emisión:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["fecha"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            if (ds.Tables["Comprobante"].Rows[0]["LugarExpedicion"].ToString() != "")
            {
                Ticket.AgregarLinea("Lugar de expedición:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["LugarExpedicion"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }

            // The DATOS DE TIMBRADO heading is printed only together with a non-empty UUID. The
            // SAT certificate and stamp date lines below are tested separately.
            if (ds.Tables["TimbreFiscal"].Rows[0]["UUID"].ToString() != "")
            {
                Ticket.AgregarLinea("DATOS DE TIMBRADO", Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea("Folio Fiscal:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["TimbreFiscal"].Rows[0]["UUID"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }

            if (ds.Tables["TimbreFiscal"].Rows[0]["nocertificadosat"].ToString() != "")
            {
                Ticket.AgregarLinea("Certificado Digital SAT:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["TimbreFiscal"].Rows[0]["nocertificadosat"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }

            if (ds.Tables["TimbreFiscal"].Rows[0]["fechatimbrado"].ToString() != "")
            {
                Ticket.AgregarLinea("Fecha de Timbrado:", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["TimbreFiscal"].Rows[0]["fechatimbrado"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            // The concept table is printed unless the first concept's quantity reads "0".
            // Conceptos must hold at least one row here.
            if (ds.Tables["Conceptos"].Rows[0]["cantidad"].ToString() != "0")
            {
                //Agregar los Encabezados
                Ticket.Alineacion = Ticket.AlineacionLetra.Centro;
                // The header uses the column widths 4, 10, 8 and 8, while the data rows below pass
                // 6, 12, 10 and 10. AgregarConcepto receives the texts and widths as parallel
                // arrays, so each array needs one entry per column.
                int[] encCantidades = { 4, 10, 8, 8 };
                string[] encabezados = { "Cant", "Unidad", "Precio", "Importe" };
                Ticket.AgregarConcepto(encabezados, encCantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                //----------------------------------------------------------------'
                //Agregar la informacion Conceptos  (Coneceptos_ConceptoInfoAduanero)
                //Cantidades en los anchos para cada columna;
                int[] cantidades = { 6, 12, 10, 10 };
                for (int a = 0; a < ds.Tables["Conceptos"].Rows.Count; a++)
                {
                    // Each concept prints as a centered row of quantity, unit, unit price and
                    // amount, followed by its description as a separate line.
                    Ticket.Alineacion = Ticket.AlineacionLetra.Centro;
                    string[] informacionXML = { ds.Tables["Conceptos"].Rows[a]["cantidad"].ToString(), ds.Tables["Conceptos"].Rows[a]["unidad"].ToString(), ds.Tables["Conceptos"].Rows[a]["valorUnitario"].ToString(), ds.Tables["Conceptos"].Rows[a]["importeConcepto"].ToString() };
                    Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
                    //Agregar la Descripcion de la cantidad
                    Ticket.Alineacion = Ticket.AlineacionLetra.Izquierda;
                    // Alineacion is set to Izquierda right before this AgregarLinea overload,
                    // which takes no alignment argument.
                    Ticket.AgregarLinea(ds.Tables["Conceptos"].Rows[a]["descripcion"].ToString(), Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
                }
            }
            //---------------------------------------------------------------
            if (ds.Tables["Comprobante"].Rows[0]["subTotal"].ToString() != "0")
            {
                // Each totals line is a label and amount pair with widths 25 and 10, right
                // aligned. A line is skipped when its text is "0".
                int[] cantidades = { 25, 10 };
                string[] informacionXML = { "Subtotal", ds.Tables["Comprobante"].Rows[0]["subTotal"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["Comprobante"].Rows[0]["descuento"].ToString() != "0")
            {
                int[] cantidades = { 25, 10 };
                string[] informacionXML = { "Descuento", ds.Tables["Comprobante"].Rows[0]["descuento"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                // The net subtotal is computed from the row's text values. For example, a subtotal
                // of 1000 and a discount of 100 print "Subtotal Neto" 900.
                informacionXML = new string[]{"Subtotal Neto", (double.Parse(ds.Tables["Comprobante"].Rows[0]["subTotal"].ToString()) -
                    double.Parse(ds.Tables["Comprobante"].Rows[0]["descuento"].ToString())).ToString()};
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"].ToString() != "0" && ds.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"].ToString() != "")
            {
                int[] cantidades = { 25, 10 };
                // The rate is inserted exactly as stored, so a stored 16 prints "IVA 16%". The
                // line is skipped when the amount is "0" or empty.
                string[] informacionXML = { "IVA " + ds.Tables["TimbreFiscal"].Rows[0]["tasaIVATrasladado"].ToString() + "%", ds.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"].ToString() != "0" && ds.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"].ToString() != "")
            {
                int[] cantidades = { 25, 10 };
                // The IEPS line follows the same rule, using tasaIEPSTraslado in the label.
                // Because the IEPS columns above are only set when present, an unset value reads
                // "" and is skipped.
                string[] informacionXML = { "IEPS " + ds.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"].ToString() + "%", ds.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"].ToString() != "0" && ds.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"].ToString() != "")
            {
                int[] cantidades = { 25, 10 };
                // Withheld IVA and ISR print as fixed labels with the amount only. No rate is
                // shown for them.
                string[] informacionXML = { "IVA Ret. ", ds.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"].ToString() != "0" && ds.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"].ToString() != "")
            {
                int[] cantidades = { 25, 10 };
                string[] informacionXML = { "ISR Ret. ", ds.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["Comprobante"].Rows[0]["total"].ToString() != "0")
            {
                int[] cantidades = { 25, 10 };
                // The grand total line uses the same 25/10 layout.
                string[] informacionXML = { "Total", ds.Tables["Comprobante"].Rows[0]["total"].ToString() };
                Ticket.Alineacion = Ticket.AlineacionLetra.Derecha;
                Ticket.AgregarConcepto(informacionXML, cantidades, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
            }
            if (ds.Tables["Comprobante"].Rows[0]["Letras"].ToString() != "")
            {
                Ticket.AgregarLinea("\n" + ds.Tables["Comprobante"].Rows[0]["Letras"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            if (ds.Tables["Comprobante"].Rows[0]["metodoDePago"].ToString() != "")
            {
                // The payment method and account number are printed only when present on the
                // Comprobante row.
                Ticket.AgregarLinea("Método de Pago: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["metodoDePago"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            if (ds.Tables["Comprobante"].Rows[0]["NumCtaPago"].ToString() != "")
            {
                Ticket.AgregarLinea("Núm Cuenta de Pago: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["NumCtaPago"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                if (ds.Tables["Observaciones"].Rows[0]["BancoPago"].ToString() != "")
                {
                    Ticket.AgregarLinea("Banco del Pago: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["BancoPago"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
                if (ds.Tables["Observaciones"].Rows[0]["LeyendaPagare"].ToString() != "")
                {
                    // The promissory-note text gets its placeholders [EMISOR], [RECEPTOR], [TOTAL
                    // NUMERO] and [TOTAL LETRAS] filled from row 0 of Emisor, Receptor and
                    // Comprobante. String.Replace replaces every occurrence, so each placeholder
                    // may appear any number of times.
                    string comprobantepagare = ds.Tables["Observaciones"].Rows[0]["LeyendaPagare"].ToString();
                    comprobantepagare = comprobantepagare.Replace("[EMISOR]", ds.Tables["Emisor"].Rows[0]["nombre"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[RECEPTOR]", ds.Tables["Receptor"].Rows[0]["nombre"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[TOTAL NUMERO]", ds.Tables["Comprobante"].Rows[0]["total"].ToString());
                    // The lowercase "letras" resolves to the Letras column through
                    // DataColumnCollection's case-insensitive fallback.
                    comprobantepagare = comprobantepagare.Replace("[TOTAL LETRAS]", ds.Tables["Comprobante"].Rows[0]["letras"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[EMISOR]", ds.Tables["Emisor"].Rows[0]["nombre"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[EMISOR]", ds.Tables["Emisor"].Rows[0]["nombre"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[EMISOR]", ds.Tables["Emisor"].Rows[0]["nombre"].ToString());
                    comprobantepagare = comprobantepagare.Replace("[EMISOR]", ds.Tables["Emisor"].Rows[0]["nombre"].ToString());
                    Ticket.AgregarLinea("Leyenda Pagare: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(comprobantepagare, Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
                if (ds.Tables["Observaciones"].Rows[0]["Observacion"].ToString() != "")
                {
                    Ticket.AgregarLinea("\nObservación: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["Observacion"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["cadenaoriginal"].ToString() != "")
            {
                // The SAT original string, the emitter seal and the SAT seal are each printed in a
                // separate block, skipped when empty.
                Ticket.AgregarLinea("\nCadena Original del complemento de certificación digital del SAT", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["TimbreFiscal"].Rows[0]["cadenaoriginal"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
            }
            if (ds.Tables["Comprobante"].Rows[0]["sello"].ToString() != "")
            {
                Ticket.AgregarLinea("Sello digital del Emisor", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["Comprobante"].Rows[0]["sello"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
            }
            if (ds.Tables["TimbreFiscal"].Rows[0]["sellocfd"].ToString() != "")
            {
                Ticket.AgregarLinea("Sello Digital del SAT", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                Ticket.AgregarLinea(ds.Tables["TimbreFiscal"].Rows[0]["sellocfd"].ToString() + "\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
            }

            if (ds.Tables["Observaciones"].Rows.Count > 0)
            {
                // The company web page and the free-form legend are the last optional
                // Observaciones fields. The legend is centered and has no label.
                if (ds.Tables["Observaciones"].Rows[0]["PagWebEmpresa"].ToString() != "")
                {
                    Ticket.AgregarLinea("Pagina Web de la Empresa: ", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Bold);
                    Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["PagWebEmpresa"].ToString(), Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Normal, FontStyle.Regular);
                }
            }
            if (ds.Tables["Observaciones"].Rows.Count > 0 && ds.Tables["Observaciones"].Rows[0]["Leyenda"].ToString() != "")
            {
                Ticket.AgregarLinea(ds.Tables["Observaciones"].Rows[0]["Leyenda"].ToString(), Ticket.AlineacionLetra.Centro, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            }
            // This notice is added to every ticket, after all optional content.
            Ticket.AgregarLinea("*Este documento es una representación impresa de un CFDI\n", Ticket.AlineacionLetra.Izquierda, Ticket.TamanoDeLetra.Pequeño, FontStyle.Regular);
            //---------------------------------------------------------------
            Ticket.QrCode = new Bitmap(Bitmap.FromStream(new MemoryStream(codigoQr)), new Size(150, 150));
        }
    }
}
