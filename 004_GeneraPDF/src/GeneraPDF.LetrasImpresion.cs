/*
 * Turns invoice amounts into Spanish or English words, pulls tax details from an invoice XML file,
 * and prepares and prints a Crystal Reports invoice. configuraDatasetMaestro and
 * Imprimiendo_genera_PDF both copy the shared dtsCFD, clear it, call Leer_XML and AgregarXML with
 * the XML path, and merge saved tables back before working on the result. configuraDatasetMaestro
 * fills the words line through Numero_a_Letras or ConversionLetrasUSD, and fills tax fields
 * through ValidarImpuestoLocal and ValidarAtributoImpuesto, which parse the XML file again on each
 * call. Many failures are reported by setting strMensajeDeError rather than by throwing.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Printing;
using System.Drawing;
using System.Drawing.Drawing2D;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {
        /// <summary>
        /// Returns the Spanish words for Importe. TipoMoneda 1 (pesos), 2 (US dollars) or 3 (euros)
        /// wraps them as "(WORDS CURRENCY cc/100 SUFFIX)", and any other TipoMoneda returns the
        /// bare words with no cents. Any exception inside yields an empty string and sets
        /// strMensajeDeError.
        /// </summary>
        public String Numero_a_Letras(Double Importe, int TipoMoneda)
        {
            // Rounding first keeps the cents taken from the formatted string in step with the
            // whole part. For example, 10.999 becomes 11 and reads ONCE with cents 00.
            Importe = Math.Round(Importe, 2);

            try
            {

                // Every table is indexed one past the value it names. Unidad[n + 1] holds the word
                // for n from 0 to 29, so Unidad[1] is empty for zero and Unidad[22] is VEINTIUN
                // for 21.
                String[] Unidad = new String[31];
                String[] Decena = new String[10];
                String[] Centena = new String[10];
                String[] Mil = new String[10];

                Unidad[1] = "";
                Unidad[2] = "UN";
                Unidad[3] = "DOS";
                Unidad[4] = "TRES";
                Unidad[5] = "CUATRO";
                Unidad[6] = "CINCO";
                Unidad[7] = "SEIS";
                Unidad[8] = "SIETE";
                Unidad[9] = "OCHO";
                Unidad[10] = "NUEVE";
                Unidad[11] = "DIEZ";
                Unidad[12] = "ONCE";
                Unidad[13] = "DOCE";
                Unidad[14] = "TRECE";
                Unidad[15] = "CATORCE";
                Unidad[16] = "QUINCE";
                Unidad[17] = "DIECISEIS";
                Unidad[18] = "DIECISIETE";
                Unidad[19] = "DIECIOCHO";
                Unidad[20] = "DIECINUEVE";
                Unidad[21] = "VEINTE";
                Unidad[22] = "VEINTIUN";
                Unidad[23] = "VEINTIDOS";
                Unidad[24] = "VEINTITRES";
                Unidad[25] = "VEINTICUATRO";
                Unidad[26] = "VEINTICINCO";
                Unidad[27] = "VEINTISEIS";
                Unidad[28] = "VEINTISIETE";
                Unidad[29] = "VEINTIOCHO";
                Unidad[30] = "VEINTINUEVE";

                // Tens below 30 come from Unidad, so Decena[1] and Decena[2] are only
                // placeholders. From 30 up, the tens word is joined to the units with " Y ".
                Decena[1] = " ";
                Decena[2] = " ";
                Decena[3] = "TREINTA";
                Decena[4] = "CUARENTA";
                Decena[5] = "CINCUENTA";
                Decena[6] = "SESENTA";
                Decena[7] = "SETENTA";
                Decena[8] = "OCHENTA";
                Decena[9] = "NOVENTA";

                // CIEN becomes CIENTO further down when more digits follow the hundred, so 100
                // reads CIEN and 101 reads CIENTO UN.
                Centena[1] = "CIEN";
                Centena[2] = "DOSCIENTOS";
                Centena[3] = "TRESCIENTOS";
                Centena[4] = "CUATROCIENTOS";
                Centena[5] = "QUINIENTOS";
                Centena[6] = "SEISCIENTOS";
                Centena[7] = "SETECIENTOS";
                Centena[8] = "OCHOCIENTOS";
                Centena[9] = "NOVECIENTOS";

                // Mil is indexed by group position: 1 is the thousands-of-millions group, 2
                // millions, 3 thousands and 4 units. For group 2 the code later adds " " after
                // MILLON when the group is exactly 1, otherwise "ES " to form MILLONES.
                Mil[1] = " MIL ";
                Mil[2] = " MILLON";
                Mil[3] = " MIL ";
                Mil[4] = "";


                String lcCentavos;
                string lcADevolver;
                double lnCentavos;
                double lnValMiles;

                int lnUnidades;
                int lnDosDigitos;
                int lnCent;
                int lnFila;
                int lnDecenas;

                double[] laGrupos = { 0, 0, 0, 0, 0 };

                // The cents are the two digits after the decimal point of the rounded amount. For
                // example, 1234.5 formats as "1234.500000" and gives 50, which is printed back as
                // "50".
                lcCentavos = string.Format("{0:0.000000}", Importe);
                lcCentavos = lcCentavos.Substring(lcCentavos.IndexOf(".") + 1, 2);
                lnCentavos = double.Parse(lcCentavos);

                lcADevolver = "";
                lnValMiles = Importe;

                // A zero amount is answered by the else branch below, which overwrites this value
                // with CERO.
                if (lnValMiles == 0)
                {
                    lcADevolver = "Cero";
                }

                if (Importe != 0)
                {
                    // The amount is split into groups of three digits, filled from the right. For
                    // example, 1234567.89 gives laGrupos[4] = 567.89, [3] = 234, [2] = 1 and [1] =
                    // 0. The fraction stays in the units group and is dropped by the int casts
                    // below.
                    for (lnFila = 4; lnFila > 0; lnFila--)
                    {
                        laGrupos[lnFila] = lnValMiles - ((int)(lnValMiles / 1000) * 1000);
                        lnValMiles = (lnValMiles - laGrupos[lnFila]) / 1000;
                    }

                    for (lnFila = 1; lnFila <= 4; lnFila++)
                    {

                        // Only groups above zero are spoken, so 1000005 skips the empty thousands
                        // group and reads UN MILLON CINCO.
                        if (laGrupos[lnFila] > 0)
                        {
                            // Each group is broken into hundreds (lnCent), the last two digits
                            // (lnDosDigitos), the units digit (lnUnidades) and the tens digit
                            // (lnDecenas). For example, 567 gives 5, 67, 7 and 6, which reads
                            // "QUINIENTOS SESENTA Y SIETE".
                            lnCent = (int)(laGrupos[lnFila] / 100);
                            lnDosDigitos = (int)(laGrupos[lnFila]) - lnCent * 100;
                            lnUnidades = lnDosDigitos - (lnDosDigitos / 10) * 10;
                            lnDecenas = lnDosDigitos / 10;

                            if (lnCent > 0)
                            {
                                lcADevolver += Centena[lnCent];

                                if (lnCent == 1 & lnDosDigitos > 0)
                                {
                                    lcADevolver += "TO";
                                }

                                lcADevolver += " ";
                            }

                            // Values 0 to 29 have their own word, so 21 reads Unidad[22] =
                            // VEINTIUN. A value such as 45 goes through the tens branch and reads
                            // CUARENTA Y CINCO.
                            if (lnDosDigitos < 30)
                            {
                                lcADevolver += Unidad[lnDosDigitos + 1];
                            }
                            else
                            {
                                lcADevolver += Decena[lnDecenas];
                                if (lnUnidades > 0)
                                    lcADevolver = lcADevolver + " Y " + Unidad[lnUnidades + 1];
                            }

                            // Thousands groups add " MIL " with spaces on both sides so the next
                            // group's words follow directly; the units group adds nothing.
                            lcADevolver += Mil[lnFila];
                            // For example, 2000000 gives group 2 = 2, so DOS + MILLON + ES reads
                            // DOS MILLONES.
                            if (lnFila == 2)
                            {
                                if (laGrupos[lnFila] == 1) //Comparo si es MILLON
                                {
                                    lcADevolver += " ";
                                }
                                else
                                {
                                    lcADevolver += "ES ";
                                }
                            }
                        }
                    }
                }
                else
                {
                    lcADevolver = "CERO";
                }


                string lcCentavosTexto;
                lcCentavosTexto = string.Format("{0:00}", lnCentavos);

                // For example, 1234567.89 with TipoMoneda 1 returns "(UN MILLON DOSCIENTOS TREINTA
                // Y CUATRO MIL QUINIENTOS SESENTA Y SIETE PESOS 89/100 M.N.)".
                switch (TipoMoneda)
                {
                    case 2:
                        return "(" + lcADevolver + " DOLARES AMERICANOS " + lcCentavosTexto + "/100 USD.)";

                    case 1:
                        return "(" + lcADevolver + " PESOS " + lcCentavosTexto + "/100 M.N.)";

                    case 3:
                        return "(" + lcADevolver + " EUROS " + lcCentavosTexto + "/100 EUROS.)";

                    default:
                        return lcADevolver;

                }

            }
            catch
            {
                // The caller gets an empty string and must read strMensajeDeError to learn why;
                // the message is the same for every kind of failure.
                strMensajeDeError = "El total tiene un importe demasiado largo";
                return "";
            }
        }

        /// <summary>
        /// This is the English form of Numero_a_Letras and uses the same group splitting. It always
        /// names US dollars and has no rounding and no try/catch.
        /// </summary>
        public string ConversionLetrasUSD(Double Importe)
        {
            String[] Unidad = new String[31];
            String[] Decena = new String[10];
            String[] Centena = new String[10];
            String[] Mil = new String[10];

            // These tables use the same one-past indexing as the Spanish ones: Unidad[n + 1] names
            // n, so Unidad[1] is empty for zero and Unidad[22] is TWENTY ONE.
            Unidad[1] = "";
            Unidad[2] = "ONE";
            Unidad[3] = "TWO";
            Unidad[4] = "THREE";
            Unidad[5] = "FOUR";
            Unidad[6] = "FIVE";
            Unidad[7] = "SIX";
            Unidad[8] = "SEVEN";
            Unidad[9] = "EIGHT";
            Unidad[10] = "NINE";
            Unidad[11] = "TEN";
            Unidad[12] = "ELEVEN";
            Unidad[13] = "TWELVE";
            Unidad[14] = "THIRTEEN";
            Unidad[15] = "FOURTEEN";
            Unidad[16] = "FIFTEEN";
            Unidad[17] = "SIXTEEN";
            Unidad[18] = "SEVENTEEN";
            Unidad[19] = "EIGHTEEN";
            Unidad[20] = "NINETEEN";
            Unidad[21] = "TWENTY";
            Unidad[22] = "TWENTY ONE";
            Unidad[23] = "TWENTY TWO";
            Unidad[24] = "TWENTY THREE";
            Unidad[25] = "TWENTY FOUR";
            Unidad[26] = "TWENTY FIVE";
            Unidad[27] = "TWENTY SIX";
            Unidad[28] = "TWENTY SEVEN";
            Unidad[29] = "TWENTY EIGHT";
            Unidad[30] = "TWENTY NINE";

            Decena[1] = " ";
            Decena[2] = " ";
            Decena[3] = "THIRTY";
            Decena[4] = "FORTY";
            Decena[5] = "FIFTY";
            Decena[6] = "SIXTY";
            Decena[7] = "SEVENTY";
            Decena[8] = "EIGHTY";
            Decena[9] = "NINETY";

            // Unlike the Spanish version, hundreds need no CIEN/CIENTO switch, so nothing is
            // appended after them except a space.
            Centena[1] = "ONE HUNDRED";
            Centena[2] = "TWO HUNDRED";
            Centena[3] = "THREE HUNDRED";
            Centena[4] = "FOUR HUNDRED";
            Centena[5] = "FIVE HUNDRED";
            Centena[6] = "SIX HUNDRED";
            Centena[7] = "SEVEN HUNDRED";
            Centena[8] = "EIGHT HUNDRED";
            Centena[9] = "NINE HUNDRED";

            Mil[1] = " THOUSAND ";
            Mil[2] = " MILLION";
            Mil[3] = " THOUSAND ";
            Mil[4] = "";

            String lcCentavos;
            string lcADevolver;
            double lnCentavos;
            double lnValMiles;

            int lnUnidades;
            int lnDosDigitos;
            int lnCent;
            int lnFila;
            int lnDecenas;

            double[] laGrupos = { 0, 0, 0, 0, 0 };

            // Cents come from a two-decimal format of the amount as passed in. For example, 45.5
            // formats as "45.50" and gives 50.
            lcCentavos = string.Format("{0:0.00}", Importe);
            lcCentavos = lcCentavos.Substring(lcCentavos.IndexOf(".") + 1, 2);
            lnCentavos = double.Parse(lcCentavos);

            lcADevolver = "";
            lnValMiles = Importe;

            if (lnValMiles == 0)
            {
                // A zero amount is overwritten with ZERO by the else branch below.
                lcADevolver = "Zero";
            }

            if (Importe != 0)
            {
                for (lnFila = 4; lnFila > 0; lnFila--)
                {
                    laGrupos[lnFila] = lnValMiles - ((int)(lnValMiles / 1000) * 1000);
                    lnValMiles = (lnValMiles - laGrupos[lnFila]) / 1000;
                }

                for (lnFila = 1; lnFila <= 4; lnFila++)
                {

                    if (laGrupos[lnFila] > 0)
                    {
                        lnCent = (int)(laGrupos[lnFila] / 100);
                        lnDosDigitos = (int)(laGrupos[lnFila]) - lnCent * 100;
                        lnUnidades = lnDosDigitos - (lnDosDigitos / 10) * 10;
                        lnDecenas = lnDosDigitos / 10;

                        if (lnCent > 0)
                        {
                            lcADevolver += Centena[lnCent];

                            lcADevolver += " ";
                        }

                        if (lnDosDigitos < 30)
                        {
                            lcADevolver += Unidad[lnDosDigitos + 1];
                        }
                        else
                        {
                            // Tens and units are joined with a plain space, so 45 reads FORTY
                            // FIVE.
                            lcADevolver += Decena[lnDecenas];
                            if (lnUnidades > 0)
                                lcADevolver = lcADevolver + " " + Unidad[lnUnidades + 1];
                        }

                        lcADevolver += Mil[lnFila];
                        // Both branches add one space, so millions always read MILLION with no
                        // plural, and 2000000 reads TWO MILLION.
                        if (lnFila == 2)
                        {
                            if (laGrupos[lnFila] == 1) //Comparo si es MILLON
                            {
                                lcADevolver += " ";
                            }
                            else
                            {
                                lcADevolver += " ";
                            }
                        }
                    }
                }
            }
            else
            {
                lcADevolver = "ZERO";
            }

            string lcCentavosTexto;
            lcCentavosTexto = string.Format("{0:00}", lnCentavos);

            // For example, 45.5 returns "(FORTY FIVE AMERICAN DOLLARS 50/100 U.S.DOLLARS.)".
            return "(" + lcADevolver + " AMERICAN DOLLARS " + lcCentavosTexto + "/100 U.S.DOLLARS.)";
        }


        /// <summary>
        /// Reads the file at fileXML into a new DataSet and returns the atributo value of the row
        /// in table nodo whose impuesto column equals impuesto exactly; when several rows match,
        /// the last one wins. It returns an empty string when the table or either column is
        /// missing, when the table has no rows, or when no row matches. The whole file is read
        /// again on each call.
        /// </summary>
        public string ValidarAtributoImpuesto( string fileXML, string nodo, string atributo, string impuesto )
        {
            DataSet dtsTmp = new DataSet();
            // The locale is set before ReadXml, so the tables created from the file take it for
            // their string comparisons.
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("es-MX");
            dtsTmp.Locale = culture;
            dtsTmp.ReadXml(fileXML);

            if ( dtsTmp.Tables.Contains(nodo) == true ) 
            {
                if (dtsTmp.Tables[nodo].Columns.Contains(atributo) == true && dtsTmp.Tables[nodo].Columns.Contains("impuesto") == true)
                {
                    if (dtsTmp.Tables[nodo].Rows.Count > 0)
                    {
                        string sTmp = "";
                        for (int i = 0; i < dtsTmp.Tables[nodo].Rows.Count; i++)
                        {
                            if (dtsTmp.Tables[nodo].Rows[i]["impuesto"].ToString() == impuesto)
                            {
                                sTmp = dtsTmp.Tables[nodo].Rows[i][atributo].ToString();
                            }
                        }
                        return sTmp;
                    }
                    return "";
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// Works like ValidarAtributoImpuesto but matches by substring against ImpLocTrasladado, or
        /// against ImpLocRetenido only when nodo lacks the atributo/ImpLocTrasladado pair; the last
        /// matching row wins. Because Contains is a substring test, passing "IC" matches any value
        /// holding those two letters.
        /// </summary>
        public string ValidarImpuestoLocal(string fileXML, string nodo, string atributo, string impuesto)
        {
            DataSet dtsTmp = new DataSet();
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("es-MX");
            dtsTmp.Locale = culture;

            dtsTmp.ReadXml(fileXML);
            if (dtsTmp.Tables.Contains(nodo) == true)
            {
                if (dtsTmp.Tables[nodo].Columns.Contains(atributo) == true && dtsTmp.Tables[nodo].Columns.Contains("ImpLocTrasladado") == true)
                {
                    if (dtsTmp.Tables[nodo].Rows.Count > 0)
                    {
                        string sTmp = "";
                        for (int i = 0; i < dtsTmp.Tables[nodo].Rows.Count; i++)
                        {
                            if (dtsTmp.Tables[nodo].Rows[i]["ImpLocTrasladado"].ToString().Contains(impuesto))
                            {
                                sTmp = dtsTmp.Tables[nodo].Rows[i][atributo].ToString();
                            }
                        }
                        return sTmp;
                    }
                    return "";
                }
                // This is reached only when the ImpLocTrasladado pair is missing. If that pair
                // exists, the method has already returned, even with an empty result.
                if (dtsTmp.Tables[nodo].Columns.Contains(atributo) == true && dtsTmp.Tables[nodo].Columns.Contains("ImpLocRetenido") == true)
                {
                    if (dtsTmp.Tables[nodo].Rows.Count > 0)
                    {
                        string sTmp = "";
                        for (int i = 0; i < dtsTmp.Tables[nodo].Rows.Count; i++)
                        {
                            if (dtsTmp.Tables[nodo].Rows[i]["ImpLocRetenido"].ToString().Contains(impuesto))
                            {
                                sTmp = dtsTmp.Tables[nodo].Rows[i][atributo].ToString();
                            }
                        }
                        return sTmp;
                    }
                    return "";
                }
            }
            return "";
        }        

        /// <summary>
        /// Prints with cancelada false, so the SeccionCancelada section keeps whatever suppression
        /// the report file sets.
        /// </summary>
        public void Imprimiendo_genera_PDF( PrinterSettings Impresora, PageSettings PaginaConfiguracion, string ruta_xml, string FileRPT)
        {
            Imprimiendo_genera_PDF(Impresora, PaginaConfiguracion, ruta_xml, FileRPT, false);
        }

        /// <summary>
        /// Prints only when dtsCFD already has a TimbreFiscal table; otherwise it sets
        /// strMensajeDeError and returns. It keeps a copy of dtsCFD, clears it, calls Leer_XML and
        /// AgregarXML with ruta_xml, and merges saved tables back. It then loads FileRPT, adjusts
        /// its sections and logo, and sends it to Impresora with PaginaConfiguracion.
        /// </summary>
        public void Imprimiendo_genera_PDF(PrinterSettings Impresora, PageSettings PaginaConfiguracion, string ruta_xml, string FileRPT, bool cancelada)
        {
            bool VDatos_completos = false;
            if (dtsCFD.Tables.Contains("TimbreFiscal"))
            {
                VDatos_completos = true;
            }
            if (VDatos_completos)
            {
                // The copy is needed because dtsCFD.Clear removes every row, and six saved tables
                // are merged back after the XML calls.
                DataSet dtsTmp = dtsCFD.Copy();
                dtsCFD.Clear();
                DataSet dtsTmpRPT;

                Leer_XML(ruta_xml);
                AgregarXML(ruta_xml);

                // Impuestos is emptied first so only the saved tax rows remain after the merge;
                // the other five tables are merged onto what the XML calls left. Each of the six
                // tables must exist in the copy, or Copy on the null lookup throws out of the
                // method.
                dtsCFD.Tables["Impuestos"].Clear();
                dtsCFD.Merge(dtsTmp.Tables["Impuestos"].Copy());
                dtsCFD.Merge(dtsTmp.Tables["Observaciones"].Copy());
                dtsCFD.Merge(dtsTmp.Tables["Inmobiliaria"].Copy());
                dtsCFD.Merge(dtsTmp.Tables["CartaPorte_Encabezado"].Copy());
                dtsCFD.Merge(dtsTmp.Tables["CartaPorte_Detalle"].Copy());
                dtsCFD.Merge(dtsTmp.Tables["constructor"].Copy());
                // dtsTmpRPT is the same object as dtsCFD, not a copy, so the writes and Dispose
                // calls below act on dtsCFD itself.
                dtsTmpRPT = dtsCFD;

                ReportDocument myReport = new ReportDocument();
                myReport.Load(FileRPT);

                quita_Publicidad(ref myReport);
                // Un-suppressing SeccionCancelada makes that section print; any error here is
                // ignored.
                if (cancelada)
                {
                    try
                    {
                        myReport.ReportDefinition.Sections["SeccionCancelada"].SectionFormat.EnableSuppress = false;
                    }
                    catch { }
                }

                // The logo object is resized to the image's aspect ratio inside its original box.
                // With a 2000 by 1000 box and a 400 by 100 image, 400 × 10 = 4000 is not below
                // 2000, so the height becomes 100 × 2000 / 400 = 500. A 100 by 200 image instead
                // gives a width of 100 × 1000 / 200 = 500.
                if (System.IO.File.Exists(LogoPdf))
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(LogoPdf);
                    double newWidth;
                    double newHeight;
                    newWidth = myReport.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Width;
                    newHeight = myReport.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Height;

                    if (image.Width * (newHeight / image.Height) < newWidth)
                    {
                        if (image.Height > 0)
                        {
                            myReport.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Width = (int)(image.Width * (newHeight / image.Height));
                        }
                    }
                    else if (image.Width > 0)
                    {
                        myReport.ReportDefinition.Sections["Section2"].ReportObjects["imagenLogo1"].Height = (int)(image.Height * (newWidth / image.Width));
                    }

                    // The image bytes reach the report through the imagenLogo column of the first
                    // Comprobante row, so that row must exist.
                    dtsTmpRPT.Tables["Comprobante"].Rows[0]["imagenLogo"] = FileToBuffer(LogoPdf);
                }

                byte[] imagen_qr = ConvertirQrCode(_RFCEmisor, _RFCReceptor, _total, _UUID);                

                // The report is bound to the result of configurar_dataset_maestro, not to
                // dtsTmpRPT.
                myReport.SetDataSource(configurar_dataset_maestro());
                try
                {
                    // NumDecimales gets intNumDec, or 2 when intNumDec is zero; any failure while
                    // setting the parameter is ignored, and printing goes on.
                    if (intNumDec != 0) 
                        myReport.SetParameterValue("NumDecimales", intNumDec);
                    else 
                        myReport.SetParameterValue("NumDecimales", 2);
                }
                catch
                {

                }
                // dtsImpresora keeps its own copy of the data, taken before printing and disposal.
                dtsImpresora = dtsTmpRPT.Copy();
                dtsTmpRPT.Dispose();

                try
                {

                    // Close, Dispose and the collection run only when printing succeeds. On
                    // failure, strMensajeDeError gets only the exception's type name, not its
                    // message.
                    myReport.PrintToPrinter(Impresora, PaginaConfiguracion, false);

                    myReport.Close();
                    myReport.Dispose();
                    GC.Collect();
                    dtsTmpRPT.Clear();
                    dtsTmpRPT.Dispose();                    
                }
                catch (Exception ex)
                {
                    strMensajeDeError = ex.GetType().ToString();
                }
            }
            else
            {
                strMensajeDeError = "El CFD leido no esta timbrado";
            }
        }

        /// <summary>
        /// Builds the DataSet the report binds to when ruta_xml is not an existing directory; for a
        /// directory it returns an empty DataSet. The result is dtsCFD itself, refilled by Leer_XML
        /// and AgregarXML and then extended with the words line, stamp, tax, construction, payroll
        /// and regime data. Any exception stops the work, puts its message in strMensajeDeError and
        /// returns whatever aux holds at that point.
        /// </summary>
        public DataSet configuraDatasetMaestro( string ruta_xml)
        {
            DataSet aux=new DataSet();
            try
            {
            if (!System.IO.Directory.Exists(ruta_xml))
            {
                // All three copies hold dtsCFD as it was on entry, so the tables merged back later
                // keep their pre-call rows. dtsRespaldo is a field and stays available after the
                // call.
                dtsRespaldo = dtsCFD.Copy();
                DataSet _dtsRespaldo = dtsCFD.Copy();
                DataSet _dtsCFD = dtsCFD.Copy();

                DataSet dts;
                dtsCFD.Clear();

                dts = XMLtoDataset(ruta_xml);
                dts.Dispose();

                Leer_XML(ruta_xml);
                AgregarXML(ruta_xml);
                // aux refers to dtsCFD, so every change below is made to the shared DataSet.
                aux = dtsCFD;

                byte[] imagen_qr = ConvertirQrCode( _RFCEmisor, _RFCReceptor, _total, _UUID);

                // Each CinfoAduanera row becomes an extra Conceptos row whose description carries
                // the aduana, fecha and numero values. CinfoAduanera is emptied near the end, so
                // this data then lives only in Conceptos.
                for (int i = 0; i < aux.Tables["CinfoAduanera"].Rows.Count; i++)
                {
                    aux.Tables["Conceptos"].Rows.Add();
                    int rw = aux.Tables["Conceptos"].Rows.Count - 1;
                    aux.Tables["Conceptos"].Rows[rw]["cantidad"] = aux.Tables["CinfoAduanera"].Rows[i]["cantidad"];
                    aux.Tables["Conceptos"].Rows[rw]["unidad"] = aux.Tables["CinfoAduanera"].Rows[i]["unidad"];
                    aux.Tables["Conceptos"].Rows[rw]["noIdentificacion"] = aux.Tables["CinfoAduanera"].Rows[i]["noIdentificacion"];
                    aux.Tables["Conceptos"].Rows[rw]["descripcion"] = aux.Tables["CinfoAduanera"].Rows[i]["descripcion"] + " Aduana: " + aux.Tables["CinfoAduanera"].Rows[i]["aduana"] + " Fecha: " + aux.Tables["CinfoAduanera"].Rows[i]["fecha"] + " Pedimento: " + aux.Tables["CinfoAduanera"].Rows[i]["numero"];
                    aux.Tables["Conceptos"].Rows[rw]["valorUnitario"] = aux.Tables["CinfoAduanera"].Rows[i]["valorUnitario"];
                    aux.Tables["Conceptos"].Rows[rw]["importeConcepto"] = aux.Tables["CinfoAduanera"].Rows[i]["importe"];
                }

                // The QR bytes, built from _RFCEmisor, _RFCReceptor, _total and _UUID, go into the
                // first Comprobante row.
                aux.Tables["Comprobante"].Rows[0]["imagenQrCode"] = imagen_qr;

                string sTmp = aux.Tables["Comprobante"].Rows[0].ToString();
                // The currency defaults to 1 (pesos). USD is compared as written, while DOLAR,
                // DLL, DÓLAR, EURO and EUR are compared after upper-casing; a dollar match sets 2
                // and a euro match sets 3.
                int intMoneda = 1;
                if (aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString() == "USD" || aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DOLAR" || aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DLL" || aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "Dólar" || aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DÓLAR")
                {
                    intMoneda = 2;
                }
                if (aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "EURO" || aux.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "EUR")
                {
                    intMoneda = 3;
                }
                // total must hold a double, or the unboxing cast throws and the outer catch ends
                // the method. The parentheses are stripped from the returned text, so "(DIEZ PESOS
                // 00/100 M.N.)" becomes "DIEZ PESOS 00/100 M.N.".
                aux.Tables["Comprobante"].Rows[0]["Letras"] = Numero_a_Letras((Double)aux.Tables["Comprobante"].Rows[0]["total"], intMoneda).Replace("(", "").Replace(")", "");

                // Only egreso, in any letter case, is shown as NOTA DE CREDITO; every other type,
                // including an empty one, is shown as FACTURA.
                if (aux.Tables["Comprobante"].Rows[0]["tipoDeComprobante"].ToString().ToLower() == "egreso")
                {
                    aux.Tables["Comprobante"].Rows[0]["tipoDeComprobante"] = "NOTA DE CREDITO";
                }
                else
                {
                    aux.Tables["Comprobante"].Rows[0]["tipoDeComprobante"] = "FACTURA";
                }

                // A new stamp row is appended and the same values are then written into row 0. If
                // the table already had a row, that first row receives them as well.
                System.Data.DataRow rSel = aux.Tables["TimbreFiscal"].NewRow();
                rSel["UUID"] = _UUID;
                rSel["cadenaoriginal"] = _genera_co_timbre;
                rSel["fechatimbrado"] = _fechaTimbrado;
                rSel["sellocfd"] = _selloSAT;
                rSel["nocertificadosat"] = _noCertificadoSAT;
                aux.Tables["TimbreFiscal"].Rows.Add(rSel);
                aux.Tables["TimbreFiscal"].Rows[0]["UUID"] = _UUID;
                aux.Tables["TimbreFiscal"].Rows[0]["cadenaoriginal"] = _genera_co_timbre;
                aux.Tables["TimbreFiscal"].Rows[0]["fechatimbrado"] = _fechaTimbrado;
                aux.Tables["TimbreFiscal"].Rows[0]["sellocfd"] = _selloSAT;
                aux.Tables["TimbreFiscal"].Rows[0]["nocertificadosat"] = _noCertificadoSAT;

                // These merges bring back tables from the entry-time copies: Inmobiliaria and
                // Observaciones from the field copy, the rest from the local copies, all with the
                // same content.
                aux.Merge(dtsRespaldo.Tables["Inmobiliaria"].Copy());
                aux.Merge(dtsRespaldo.Tables["Observaciones"].Copy());
                aux.Merge(_dtsCFD.Tables["CartaPorte_Encabezado"].Copy());
                aux.Merge(_dtsCFD.Tables["CartaPorte_Detalle"].Copy());
                aux.Merge(_dtsRespaldo.Tables["constructor"].Copy());
                // After a row is added, the first Observacion value goes into the first column of
                // Observaciones row 0. An existing first row is therefore overwritten, not the
                // added one.
                if (aux.Tables["Observacion"].Rows.Count > 0)
                {
                    aux.Tables["Observaciones"].Rows.Add();
                    aux.Tables["Observaciones"].Rows[0][0] = aux.Tables["Observacion"].Rows[0][0];
                }

                aux.Merge(_dtsRespaldo.Tables["cfdi_gastos"].Copy());

                //Sumando para constructoras
                double amortizacion = 0;
                // Sumadeducciones is amortizacion plus the sum of RetencionesLocales importe; for
                // example, 1000 with retentions of 50 and 25 gives 1075. Both values must be
                // doubles, because the casts unbox them directly.
                double constructora_gastos = 0;
                if (aux.Tables["constructor"].Rows.Count > 0)
                {
                    amortizacion = (double)aux.Tables["constructor"].Rows[0]["amortizacion"];
                    if (aux.Tables["RetencionesLocales"].Rows.Count > 0)
                    {
                        constructora_gastos = (double)aux.Tables["RetencionesLocales"].Compute("Sum(importe)", "");
                    }
                    aux.Tables["constructor"].Rows[0]["Sumadeducciones"] = constructora_gastos + amortizacion;
                }


                // Sumagastos is the sum of gto_monto and is written only when both cfdi_gastos and
                // constructor have rows.
                if (aux.Tables["cfdi_gastos"].Rows.Count > 0)
                {
                    constructora_gastos = 0;
                    if (aux.Tables["constructor"].Rows.Count > 0)
                    {
                        constructora_gastos = (double)aux.Tables["cfdi_gastos"].Compute("Sum(gto_monto)", "");
                        aux.Tables["constructor"].Rows[0]["Sumagastos"] = constructora_gastos;
                    }
                }

                //Termina para los gastos de la constructora
                for (int i = 0; i < aux.Tables["Impuestos"].Rows.Count; i++)
                {
                    // Each tax row is matched on tipo, which is the numeric value of tipo_impuesto
                    // as text, and on the lower-cased impuesto name. Rows with an empty
                    // importeImpuesto are skipped, and when several rows match, the last one wins.
                    // TimbreFiscal is sure to have a row 0 here because of the insert above.
                    DataRow rw = aux.Tables["Impuestos"].Rows[i];
                    if (rw["tipo"].ToString() == ((int)tipo_impuesto.trasladado).ToString() && rw["impuesto"].ToString().ToLower() == "iva")
                    {
                        if (rw["importeImpuesto"].ToString() != "")
                        {
                            aux.Tables["TimbreFiscal"].Rows[0]["importeIVATrasladado"] = rw["importeImpuesto"].ToString();
                            aux.Tables["TimbreFiscal"].Rows[0]["tasaIVATrasladado"] = rw["tasa"].ToString();
                        }
                    }
                    if (rw["tipo"].ToString() == ((int)tipo_impuesto.trasladado).ToString() && rw["impuesto"].ToString().ToLower() == "ieps")
                    {
                        if (rw["importeImpuesto"].ToString() != "")
                        {
                            aux.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"] = rw["importeImpuesto"].ToString();
                            aux.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"] = rw["tasa"].ToString();
                        }
                    }
                    if (rw["tipo"].ToString() == ((int)tipo_impuesto.retenido).ToString() && rw["impuesto"].ToString().ToLower() == "iva")
                    {
                        if (rw["importeImpuesto"].ToString() != "")
                        {
                            aux.Tables["TimbreFiscal"].Rows[0]["importeIVARetenido"] = rw["importeImpuesto"].ToString();
                            aux.Tables["TimbreFiscal"].Rows[0]["IVARetenido"] = rw["tasa"].ToString();
                        }
                    }
                    if (rw["tipo"].ToString() == ((int)tipo_impuesto.retenido).ToString() && rw["impuesto"].ToString().ToLower() == "isr")
                    {
                        if (rw["importeImpuesto"].ToString() != "")
                        {
                            aux.Tables["TimbreFiscal"].Rows[0]["importeISRRetenido"] = rw["importeImpuesto"].ToString();
                            aux.Tables["TimbreFiscal"].Rows[0]["ISRRetenido"] = rw["tasa"].ToString();
                        }
                    }
                }

                // These values are read straight from the XML file, which is parsed again on each
                // call. ISH in TrasladosLocales sets importeHotelero and tasaHotelero, with the
                // rate falling back to 0; IC in RetencionesLocales sets importeCedular and
                // tasaCedular.
                sTmp = ValidarImpuestoLocal(ruta_xml, "TrasladosLocales", "importe", "ISH");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["importeHotelero"] = sTmp;
                }
                sTmp = ValidarImpuestoLocal(ruta_xml, "TrasladosLocales", "TasadeTraslado", "ISH");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["tasaHotelero"] = sTmp;
                }
                else
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["tasaHotelero"] = 0;
                }

                sTmp = ValidarImpuestoLocal(ruta_xml, "RetencionesLocales", "importe", "IC");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["importeCedular"] = sTmp;
                }
                sTmp = ValidarImpuestoLocal(ruta_xml, "RetencionesLocales", "TasadeRetencion", "IC");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["tasaCedular"] = sTmp;
                }

                // Asking for the impuesto attribute itself returns the matched name, so
                // IEPSTrasladado becomes "IEPS" whenever a Traslado row for IEPS exists.
                sTmp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "impuesto", "IEPS");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["IEPSTrasladado"] = sTmp;
                }

                // The IEPS rate and amount read here from the XML replace any values set by the
                // Impuestos loop above.
                sTmp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "tasa", "IEPS");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["tasaIEPSTraslado"] = sTmp;
                }

                sTmp = ValidarAtributoImpuesto(ruta_xml, "Traslado", "importe", "IEPS");
                if (sTmp != "")
                {
                    aux.Tables["TimbreFiscal"].Rows[0]["importeIEPSTraslado"] = sTmp;
                }

                // Later assignments win. The English text is written first, and a Propina value
                // other than "1" then replaces it with words for total plus tip in the same language.
                if (aux.Tables["Observaciones"].Rows.Count > 0)
                {
                    // Idioma is compared with "True", the text form of the boolean true.
                    if (aux.Tables["Observaciones"].Rows[0]["Idioma"].ToString() == true.ToString())
                    {
                        aux.Tables["Comprobante"].Rows[0]["Letras"] = ConversionLetrasUSD((Double)aux.Tables["Comprobante"].Rows[0]["total"]);
                    }

                    if (aux.Tables["Observaciones"].Rows[0]["Propina"].ToString() != "1" &&
                        aux.Tables["Observaciones"].Rows[0]["Propina"].ToString() != "")
                    {
                        // Propina must hold a double for the cast; for example, a total of 100
                        // with a Propina of 15 gives the words for 115.
                        double totalPropina = (Double)aux.Tables["Comprobante"].Rows[0]["total"] + (double)aux.Tables["Observaciones"].Rows[0]["Propina"];
                        if (aux.Tables["Observaciones"].Rows[0]["Idioma"].ToString() == true.ToString())
                            aux.Tables["Comprobante"].Rows[0]["Letras"] = ConversionLetrasUSD(totalPropina);
                        else
                            aux.Tables["Comprobante"].Rows[0]["Letras"] = Numero_a_Letras(totalPropina, intMoneda);
                    }
                }


                // One empty totals row is added and a double column Prueba is created, and both
                // steps run even when there are no Percepcion rows. The "prueba" lookup below
                // works because DataColumnCollection falls back to a case-insensitive name match.
                aux.Tables["NominaPercepciones"].Rows.Add();
                aux.Tables["NominaPercepciones"].Columns.Add("Prueba", typeof(double));

                // For example, ImporteExento sums of 500 and ImporteGravado sums of 1500 store 500
                // in TotalExento, 1500 in TotalGravado and 2000 in Prueba; TotalPercepcion ends at
                // 2000.
                if (aux.Tables["Percepcion"].Rows.Count > 0)
                {
                    TotalPercepcion = double.Parse(aux.Tables["Percepcion"].Compute("Sum(ImporteExento)", "").ToString());
                    aux.Tables["NominaPercepciones"].Rows[0]["TotalExento"] = TotalPercepcion;
                    TotalPercepcion = TotalPercepcion + double.Parse(aux.Tables["Percepcion"].Compute("Sum(ImporteGravado)", "").ToString());
                    aux.Tables["NominaPercepciones"].Rows[0]["TotalGravado"] = double.Parse(aux.Tables["Percepcion"].Compute("Sum(ImporteGravado)", "").ToString());
                    aux.Tables["NominaPercepciones"].Rows[0]["prueba"] = TotalPercepcion;
                }


                // Deductions follow the same steps as perceptions, leaving TotalDeduccion as the
                // exempt total plus the taxed total.
                aux.Tables["NominaDeducciones"].Rows.Add();
                aux.Tables["NominaDeducciones"].Columns.Add("Prueba", typeof(double));

                if (aux.Tables["Deduccion"].Rows.Count > 0)
                {
                    TotalDeduccion = double.Parse(aux.Tables["Deduccion"].Compute("Sum(ImporteExento)", "").ToString());
                    aux.Tables["NominaDeducciones"].Rows[0]["TotalExento"] = TotalDeduccion;
                    TotalDeduccion = TotalDeduccion + double.Parse(aux.Tables["Deduccion"].Compute("Sum(ImporteGravado)", "").ToString());
                    aux.Tables["NominaDeducciones"].Rows[0]["TotalGravado"] = double.Parse(aux.Tables["Deduccion"].Compute("Sum(ImporteGravado)", "").ToString());
                    aux.Tables["NominaDeducciones"].Rows[0]["prueba"] = TotalDeduccion;
                }
                if (aux.Tables["Nomina"].Rows.Count > 0)
                {
                    try
                    {
                        // When the Banco text parses as a Bancos member or number, the parsed enum
                        // value is appended after two spaces; a failed parse leaves Banco
                        // unchanged.
                        aux.Tables["Nomina"].Rows[0]["Banco"] = aux.Tables["Nomina"].Rows[0]["Banco"].ToString() + "  " + Enum.Parse(typeof(Bancos), aux.Tables["Nomina"].Rows[0]["Banco"].ToString());
                    }
                    catch
                    {
                    }
                }
                aux.Tables["CinfoAduanera"].Clear();
                Asingar_id("Impuestos", aux);
                Asingar_id("regimen", aux);
                Asingar_id("Comprobante", aux);
                Asignar_id_cero("Comprobante", aux);
                Asignar_id_cero("Receptor", aux);
                Asignar_id_cero("Emisor", aux);
                Asignar_id_cero("Expedido", aux);
                Asignar_id_cero("Conceptos", aux);
                // asignar_regimen collapses several regime rows into one comma-separated row.
                asignar_regimen(aux);
            }
        }
            catch (Exception e) 
            { strMensajeDeError = e.Message; }
            // For a directory path, this is the empty DataSet created at the start.
            return aux;
        }

        /// <summary>
        /// The PUBLICIDAD section is shown when _esGratuito is true and suppressed otherwise; any
        /// exception here is swallowed.
        /// </summary>
        public void quita_Publicidad(ref ReportDocument rpt)
        {
            try
            {
                if (rpt.ReportDefinition.Sections["PUBLICIDAD"].Name != null)
                {
                    rpt.ReportDefinition.Sections["PUBLICIDAD"].SectionFormat.EnableSuppress = !_esGratuito;
                }
            }
            catch { }
        }

        /// <summary>
        /// With more than one regimen row, the first-column values are joined with ", " into a
        /// single row, so A, B and C become "A, B, C". With zero or one row, the table is left as
        /// is. The regimen table must exist.
        /// </summary>
        public void asignar_regimen(DataSet dts)
        {
            if (dts.Tables["regimen"].Rows.Count > 1)
            {
                DataRowCollection collection = dts.Tables["regimen"].Rows;
                string s = "";
                for (int i = 0; dts.Tables["regimen"].Rows.Count > i; i++)
                {
                    if (i == 0)
                    {
                        s = collection[i][0].ToString();
                    }
                    else
                    {
                        s = s + ", " + collection[i][0].ToString();
                    }

                }
                dts.Tables["regimen"].Rows.Clear();
                // Rows.Add with a single value fills the first column, which is where the joined
                // text goes.
                dts.Tables["regimen"].Rows.Add(s);
            }
        }

        /// <summary>
        /// Forwards to the five-argument genera_PDF with false as the last argument.
        /// </summary>
        public void genera_PDF(string ruta_xml, string destino, string nombre, string FileRPT)
        {
            genera_PDF(ruta_xml, destino, nombre, FileRPT, false);
        }// genera_PDF()

    }
}
