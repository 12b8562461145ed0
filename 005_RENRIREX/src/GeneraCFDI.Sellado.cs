/*
 * Builds, seals and prints CFDI XML for the GeneraCFDI class. generaXMLBase64 closes the XML
 * written through _xmlWrite into _memory and loads it into a DOM, optionally inserting a nómina
 * 1.2 complement. It then produces the cadena original with an XSLT transform and passes it to
 * LlavePrivada.sellarCadenaSha1, writing the result into the sello attribute of the _xml string.
 * resellarXMLBase64 repeats the chain, certificate and seal steps for an XML string that already
 * exists. generaPdfCr loads a stamped XML file into a DataSet, adds logo, QR and amount-in-words
 * columns, and exports a Crystal Reports PDF. The steps share fields such as _mensajeError,
 * _codigoError, _cadenaOriginal, _base64Cert and _sello, and several methods stop as soon as
 * _mensajeError is non-empty.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Drawing;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding;
using RENRIREX.Properties;
using RVCertificados;

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Reports failures only through _codigoError and _mensajeError, never by throwing.
        /// ArchivoXML is used as a file path, read with File.ReadAllText. RutaReporte must name an
        /// existing report file, and NombreArchivoPDF is the export target.
        /// </summary>
        private void generaPdfCr(string ArchivoXML, byte[] LogoTipo, string NombreArchivoPDF, string RutaReporte)
        {
            if (!File.Exists(RutaReporte))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: el archivo reporte no existe";
                return;
            }

            if (string.IsNullOrEmpty(ArchivoXML))
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: La cadena de XMl está vacía";
                return;
            }

            DataSet crDataSet = new DataSet();

            try
            {
                string textoXML = File.ReadAllText(ArchivoXML);

                // Renames the nómina Emisor and Receptor elements so that DataSet.ReadXml builds
                // separate EmisorN and ReceptorN tables instead of sharing the Emisor and Receptor
                // names of the comprobante. The ReceptorN lookups further down rely on this
                // rename.
                textoXML = textoXML.Replace("<nomina12:Emisor", "<nomina12:EmisorN");
                textoXML = textoXML.Replace("<nomina12:Receptor", "<nomina12:ReceptorN");

                byte[] Lectura_XML = UTF8Encoding.UTF8.GetBytes(textoXML);
                MemoryStream CadenaXML_Stream = new MemoryStream(Lectura_XML);
                // The DataSet infers its tables from the XML. A missing Comprobante, Concepto,
                // Emisor, Receptor or ReceptorN table makes a later Tables[...] lookup null, and
                // the resulting exception lands in the catch below with code 505.
                crDataSet.ReadXml(CadenaXML_Stream);

                // Extra columns the report binds to. Only row 0 of Comprobante is ever filled, so
                // one comprobante per XML is assumed.
                crDataSet.Tables["Comprobante"].Columns.Add("Logo", Type.GetType("System.Byte[]"));
                crDataSet.Tables["Comprobante"].Columns.Add("QrCode", Type.GetType("System.Byte[]"));
                crDataSet.Tables["Comprobante"].Columns.Add("DineroLetra", Type.GetType("System.String"));
                crDataSet.Tables["Comprobante"].Columns.Add("estatus", Type.GetType("System.Boolean"));
                crDataSet.Tables["Comprobante"].Columns.Add("publicidad", Type.GetType("System.Boolean"));
                crDataSet.Tables["Comprobante"].Columns.Add("Observacion", Type.GetType("System.String"));

                crDataSet.Tables["Comprobante"].Rows[0]["estatus"] = true;
                crDataSet.Tables["Comprobante"].Rows[0]["publicidad"] = false;

                // Descuento and Moneda are optional in the XML. Adding them with neutral values
                // keeps the report fields and the currency test below from failing when they are
                // absent.
                if (!crDataSet.Tables["Comprobante"].Columns.Contains("descuento"))
                {
                    crDataSet.Tables["Comprobante"].Columns.Add("descuento", Type.GetType("System.Double"));
                    crDataSet.Tables["Comprobante"].Rows[0]["descuento"] = 0;
                }

                if (!crDataSet.Tables["Comprobante"].Columns.Contains("Moneda"))
                {
                    crDataSet.Tables["Comprobante"].Columns.Add("Moneda", Type.GetType("System.String"));
                    crDataSet.Tables["Comprobante"].Rows[0]["Moneda"] = "";
                }

                // Stays an empty array when the XML has no TimbreFiscalDigital table, so an
                // unstamped XML still renders, only without a QR image.
                byte[] Qrcodebyte = new byte[0]; //start empty

                // double.Parse uses the current culture, so the total attribute must match its
                // decimal separator.
                double total = double.Parse(crDataSet.Tables["Comprobante"].Rows[0]["total"].ToString());


                if (crDataSet.Tables.Contains("TimbreFiscalDigital"))
                {
                    crDataSet.Tables["TimbreFiscalDigital"].Columns.Add("TimbreFiscal", Type.GetType("System.String"));

                    // Builds the QR text with the total written to six decimals and padding
                    // trimmed. For example, total 1234.5 gives "&tt=1234.500000". GeneraQrCode
                    // instead zero-pads the same value to 17 characters.
                    string TextoQrCode = "?re=" + crDataSet.Tables["Emisor"].Rows[0]["rfc"].ToString() + "&rr=" + crDataSet.Tables["Receptor"].Rows[0]["rfc"].ToString() + "&tt=" + string.Format("{0,12:F6}", total).Trim() + "&id=" + crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString();

                    Qrcodebyte = ConvertirQrCode(TextoQrCode);

                    // Timbre text in the form
                    // ||1.0|UUID|FechaTimbrado|selloCFD|noCertificadoSAT||, stored in the added
                    // TimbreFiscal column for the report to print.
                    string CadenaTexto = "||1.0|" + crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["UUID"].ToString() + "|" + crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["FechaTimbrado"].ToString() + "|" + crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["selloCFD"].ToString() + "|" + crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["noCertificadoSAT"].ToString() + "||";

                    crDataSet.Tables["TimbreFiscalDigital"].Rows[0]["TimbreFiscal"] = CadenaTexto;
                }


                // Numbers the concepts 1..n when the inferred schema produced no Concepto_Id
                // column. For three Concepto rows the values are 1, 2 and 3.
                if (!crDataSet.Tables["Concepto"].Columns.Contains("Concepto_Id"))
                {
                    crDataSet.Tables["Concepto"].Columns.Add("Concepto_Id", Type.GetType("System.Int32"));
                    for (int i = 0; i < crDataSet.Tables["Concepto"].Rows.Count; i++)
                    {
                        crDataSet.Tables["Concepto"].Rows[i]["Concepto_Id"] = (i + 1);
                    }
                }

                #region Columnas opcionales del receptor de nómina
                // These nómina receptor attributes are optional. Each missing one is added as an
                // empty string so the report finds the column.
                if (!crDataSet.Tables["ReceptorN"].Columns.Contains("TipoJornada"))
                {
                    crDataSet.Tables["ReceptorN"].Columns.Add("TipoJornada", Type.GetType("System.String"));
                    crDataSet.Tables["ReceptorN"].Rows[0]["TipoJornada"] = "";
                }
                if (!crDataSet.Tables["ReceptorN"].Columns.Contains("RiesgoPuesto"))
                {
                    crDataSet.Tables["ReceptorN"].Columns.Add("RiesgoPuesto", Type.GetType("System.String"));
                    crDataSet.Tables["ReceptorN"].Rows[0]["RiesgoPuesto"] = "";
                }
                if (!crDataSet.Tables["ReceptorN"].Columns.Contains("Banco"))
                {
                    crDataSet.Tables["ReceptorN"].Columns.Add("Banco", Type.GetType("System.String"));
                    crDataSet.Tables["ReceptorN"].Rows[0]["Banco"] = "";
                }
                #endregion



                //Si la moneda es dolar, convertimos el numero a letras para dolares
                //Si es peso, convertimos en numero a letras de pesos
                int TipoMoneda = 1;
                // "USD" is matched case-sensitively, while "DOLAR" and "DLL" are compared after
                // ToUpper. Any other value, including the empty Moneda added above, keeps
                // TipoMoneda 1 (pesos). Value 3 (euros) of NumeroALetras is never chosen here.
                if (crDataSet.Tables["Comprobante"].Rows[0]["Moneda"].ToString() == "USD" || crDataSet.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DOLAR" || crDataSet.Tables["Comprobante"].Rows[0]["Moneda"].ToString().ToUpper() == "DLL")
                {
                    TipoMoneda = 2;

                }

                // Fills the added columns. publicidad, set to false earlier, ends up true here,
                // and estatus is true in both places.
                crDataSet.Tables["Comprobante"].Rows[0]["Logo"] = LogoTipo;
                crDataSet.Tables["Comprobante"].Rows[0]["QrCode"] = Qrcodebyte;
                crDataSet.Tables["Comprobante"].Rows[0]["DineroLetra"] = NumeroALetras(total, TipoMoneda);
                crDataSet.Tables["Comprobante"].Rows[0]["Observacion"] = "";
                crDataSet.Tables["Comprobante"].Rows[0]["estatus"] = true;
                crDataSet.Tables["Comprobante"].Rows[0]["publicidad"] = true;

            }
            catch (Exception ex)
            {
                _codigoError = 505;
                _mensajeError = "Ocurrió un error al generar el PDF: error al cargar el Dataset, " + ex.Message;
                return;
            }

            // Second stage, reached only when the DataSet was built. The report is loaded, bound
            // to the DataSet, exported as PDF, then closed and disposed.
            try
            {
                ReportDocument rptDoc = new CrystalDecisions.CrystalReports.Engine.ReportDocument();

                rptDoc.Load(RutaReporte);
                rptDoc.SetDataSource(crDataSet);

                rptDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, NombreArchivoPDF);
                rptDoc.Close();
                rptDoc.Dispose();

                crDataSet.Dispose();
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Export errors share code 505 with the loading errors, but the message prefix
                // differs.
                _mensajeError = "Error al generar el PDF: " + ex.Message;
                _codigoError = 505;
            }

        }

        /// <summary>
        /// Wrapper para el codigo qr
        /// </summary>
        /// <param name="RfcEmisor"></param>
        /// <param name="RfcReceptor"></param>
        /// <param name="total"></param>
        /// <param name="Uudi"></param>
        /// <returns></returns>
        public byte[] GeneraQrCode(string RfcEmisor, string RfcReceptor, double total, string Uudi)
        {
            // validaNumero(total, 6) always yields six decimals. PadLeft then widens it to 17
            // characters: 1234.5 becomes "1234.500000" and then "0000001234.500000".
            string strTotal = validaNumero(total, 6).Trim();
            strTotal = strTotal.Trim().PadLeft(17, '0');

            string TextoQrCode = "?re=" + RfcEmisor + "&rr=" + RfcReceptor + "&tt=" + strTotal + "&id=" + Uudi;

            return ConvertirQrCode(TextoQrCode);
        }

        /// <summary>
        /// Generador de codigo QR
        /// </summary>
        /// <param name="strQrCode"></param>
        /// <returns></returns>
        public byte[] ConvertirQrCode(string strQrCode)
        {
            try
            {
                // Uses error correction level H, a fixed 400-pixel code with no quiet zone, and
                // black modules on white. The result is PNG bytes.
                QrEncoder qrEncoder = new QrEncoder(ErrorCorrectionLevel.H);
                ISizeCalculation sizeCalculation = new FixedCodeSize(400, QuietZoneModules.Zero);
                QrCode qrCode = qrEncoder.Encode(strQrCode);
                var renderer = new GraphicsRenderer(sizeCalculation, Brushes.Black, Brushes.White);
                MemoryStream ms = new MemoryStream();
                renderer.WriteToStream(qrCode.Matrix, System.Drawing.Imaging.ImageFormat.Png, ms);

                return ms.ToArray();
            }
            catch
            {
                // Any encoding or rendering failure returns null instead of an array, and no error
                // field is set.
                return null;
            }
        }

        /// <summary>
        /// Valida que el numero contenga la cantidad de decimales especificados
        /// </summary>
        /// <param name="numero"></param>
        /// <param name="digitos"></param>
        /// <returns></returns>
        private string validaNumero(double numero, int digitos)
        {
            // Builds a custom format such as "0.000000" for digitos 6, so 2 formats as "2.000000".
            // With digitos 0 the format is "0." and the value is rounded to an integer.
            string Numero;
            string Digitos = "";
            for (int i = 0; i < digitos; i++)
            {
                Digitos += "0";
            }
            Numero = string.Format("{0:0." + Digitos + "}", numero);
            return Numero;
        }

        /// <summary>
        /// Convierte un numero en texto
        /// </summary>
        /// <param name="Importe">numero a convertir</param>
        /// <param name="TipoMoneda">Tipo de moneda: 1. Pesos, 2 Dolares</param>
        /// <returns></returns>
        public string NumeroALetras(double Importe, int TipoMoneda)
        {
            // Returns the integer part in Spanish words plus cents as NN/100, wrapped in
            // parentheses with the currency name. TipoMoneda 1, 2 and 3 select pesos, dollars and
            // euros, and any other value returns only the words. A caught exception sets
            // _mensajeError and returns "".
            try
            {
                // UNIDADES is indexed with value + 1, so index 1 is the empty word for 0 and index
                // 2 is "UN" for 1. Values 0..29 are written as single words from this table.
                string[] UNIDADES = new string[] { "", "", "UN", "DOS", "TRES", "CUATRO", "CINCO", "SEIS", "SIETE", "OCHO", "NUEVE", "DIEZ", "ONCE", "DOCE", "TRECE", "CATORCE", "QUINCE", "DIECISEIS", "DIECISIETE", "DIECIOCHO", "DIECINUEVE", "VEINTE", "VEINTIUN", "VEINTIDOS", "VEINTITRES", "VEINTICUATRO", "VEINTICINCO", "VEINTISEIS", "VEINTISIETE", "VEINTIOCHO", "VEINTINUEVE" };
                string[] DECENAS = new string[] { "", "", "", "TREINTA", "CUARENTA", "CINCUENTA", "SESENTA", "SETENTA", "OCHENTA", "NOVENTA" };
                string[] CENTENAS = new string[] { "", "CIEN", "DOSCIENTOS", "TRESCIENTOS", "CUATROCIENTOS", "QUINIENTOS", "SEISCIENTOS", "SETECIENTOS", "OCHOCIENTOS", "NOVECIENTOS" };
                // Suffix for each of the four three-digit groups: index 1 is thousands of
                // millions, 2 is millions, 3 is thousands and 4 is units. The millions suffix gets
                // " " or "ES " appended below.
                string[] MIL = new string[] { "", " MIL ", " MILLON", " MIL ", "" };

                string centavos;
                string strEntero = null;
                double Cen = 0;
                double Ent = 0;
                int C = 0;
                int d = 0;
                int U = 0;
                int Dec = 0;
                int Cn = 0;
                double[] EnterosP = new double[5];

                // Cents come from the rounded two-decimal text, so 1234.567 gives "57". The
                // integer words use the unrounded value.
                centavos = string.Format("{0:0.00}", Importe);
                centavos = centavos.Substring(centavos.IndexOf(".") + 1, 2);
                Cen = System.Convert.ToDouble(centavos);

                strEntero = "";
                Ent = Importe;
                if (Ent == 0)
                {
                    strEntero = "Cero";
                }

                // A zero amount skips the grouping and ends as "CERO", which overrides the "Cero"
                // set just above.
                if (Importe != 0)
                {
                    // Splits the amount into groups of three digits from the right. For 1234.56,
                    // EnterosP[4] = 234.56, then Ent = 1 and EnterosP[3] = 1, with groups 2 and 1
                    // left at 0. Anything above the four groups is not written.
                    Cn = 4;
                    for (int i = Cn; i > 0; i--)
                    {
                        EnterosP[i] = Ent - (int)(Ent / 1000) * 1000;
                        Ent = (Ent - EnterosP[i]) / 1000;
                    }

                    Cn = 1;
                    for (int i = Cn; i <= 4; i++)
                    {
                        if (EnterosP[i] > 0)
                        {
                            // Splits a group into hundreds C, last two digits d, units U and tens
                            // Dec. The (int) casts drop the fractional cents. Group 234.56 gives C
                            // = 2, d = 34, U = 4 and Dec = 3.
                            C = (int)(EnterosP[i] / 100);
                            d = (int)(EnterosP[i] - (C * 100));
                            U = d - (d / 10 * 10);
                            Dec = d / 10;

                            if (C > 0)
                            {
                                strEntero += CENTENAS[C];
                                // CENTENAS[1] is "CIEN", and it becomes "CIENTO" when digits
                                // follow. For example, 101 gives "CIENTO UN".
                                if (C == 1 & d > 0)
                                {
                                    strEntero += "TO";
                                }
                                strEntero += " ";
                            }

                            if (d < 30)
                            {
                                strEntero += UNIDADES[d + 1];
                            }
                            else
                            {
                                // From 30 upward the tens word is used, joined to the units with "
                                // Y ". For d = 34 this gives "TREINTA Y CUATRO".
                                strEntero += DECENAS[Dec];
                                if (U > 0)
                                {
                                    strEntero = strEntero + " Y " + UNIDADES[U + 1];
                                }
                            }
                            // Only the last group turns a final "UN" into "UNO". For example, 21
                            // gives "VEINTIUNO" and 31 gives "TREINTA Y UNO", while 21000 stays
                            // "VEINTIUN MIL".
                            if (i == 4 & U == 1 & Dec != 1)
                            {
                                strEntero += "O";
                            }

                            strEntero += MIL[i];
                            // Exactly one million reads "UN MILLON " and larger counts read
                            // "MILLONES ". Traced in full, 1234.56 with TipoMoneda 1 gives "(UN
                            // MIL DOSCIENTOS TREINTA Y CUATRO PESOS 56/100 M.N.)".
                            if (i == 2)
                            {
                                if (EnterosP[i] == 1)
                                {
                                    strEntero += " ";
                                }
                                else
                                {
                                    strEntero += "ES ";
                                }
                            }
                        }
                    }
                }
                else
                {
                    strEntero = "CERO";
                }

                string xCents = null;
                xCents = string.Format("{0:00}", Cen);
                switch (TipoMoneda.ToString())
                {
                    case "2":
                        return "(" + strEntero + " DOLARES AMERICANOS " + xCents + "/100 USD.)";
                    case "1":
                        return "(" + strEntero + " PESOS " + xCents + "/100 M.N.)";
                    case "3":
                        return "(" + strEntero + " EUROS " + xCents + "/100 EUROS.)";
                    default:
                        return strEntero;
                }
            }
            catch
            {
                _mensajeError = "El importe total tiene una cantidad demasiado largo";
                return "";
            }
        }

        /// <summary>
        /// Obtiene el número de serie del certificado en base 64 y lo asigna a la variable _NoCert, además incializa la variable _base64Cert
        /// </summary>
        /// <param name="certibase64"></param>
        void validaCertificado(string certibase64)
        {
            // Decodes the base64 certificate and, unless _saltarValidacion is set, checks its
            // validity dates against the local clock. On success it stores the serial in _noCert
            // and the re-encoded raw certificate in _base64Cert. Any failure sets code 503 and
            // leaves both fields unchanged.
            X509Certificate2 Certificado;
            byte[] binCert;
            string serial = string.Empty;
            DateTime fechaInicioCert;
            DateTime fechaFinCert;

            try
            {
                binCert = Convert.FromBase64String(certibase64);
                Certificado = new X509Certificate2(binCert);
            }
            catch (Exception ex)
            {
                _codigoError = 503;
                _mensajeError = "Error al leer el certificado: " + ex.Message;
                return;
            }

            if (!_saltarValidacion)
            {
                // The date strings from X509Certificate2 are in local time and are parsed back
                // with the current culture.
                fechaInicioCert = DateTime.Parse(Certificado.GetEffectiveDateString());
                fechaFinCert = DateTime.Parse(Certificado.GetExpirationDateString());

                if (fechaFinCert < System.DateTime.Now)
                {
                    _codigoError = 503;
                    _mensajeError = "Error al leer el certificado: El certificado ha caducado";
                    return;
                }

                if (fechaInicioCert > System.DateTime.Now)
                {
                    _codigoError = 503;
                    _mensajeError = "Error al leer el certificado: El certificado todavía no está vigente";
                    return;
                }
            }

            serial = "";

            // Keeps the characters at odd positions 1, 3, 5 and so on of the hexadecimal serial.
            // Hex "3330303031" becomes "30001". This yields digits when every serial byte is an
            // ASCII digit.
            for (int i = 1; i < Certificado.GetSerialNumberString().Length; i += 2)
            {
                serial += Certificado.GetSerialNumberString().Substring(i, 1);
            }

            _noCert = serial;
            _base64Cert = Convert.ToBase64String(Certificado.GetRawCertData());
            Certificado = null;
            serial = null;
            GC.Collect();
        }

        /// <summary>
        /// Genera el xml base
        /// </summary>
        /// <param name="llaveBase64">Llave privada en base 64</param>
        /// <param name="clave_llave">Clave de la llave privada</param>
        /// <param name="rutaXslt">Ruta del esquema xlst para generar la cadena original</param>
        public void generaXMLBase64(string llaveBase64, string clave_llave, string rutaXslt)
        {
            // Requires the writer to still have the complemento and, when neither
            // _agregadoComplemento nor _evitaCierre is set, the impuestos node open. The order of
            // cerrarNodo calls and WriteEndElement decides which elements are closed. A
            // certificate must already be in _base64Cert, or generaSello reports it as empty.
            if (_mensajeError != "") return;
            cerrarNodo("complemento");

            if (!_agregadoComplemento && !_evitaCierre)
            {
                cerrarNodo("impuestos");
            }

            if (_mensajeError != "") return;

            _xmlWrite.WriteEndElement();

            _xmlWrite.Flush();

            // Rewinds the shared buffer so the DOM reads the document from its start.
            _memory.Seek(0, SeekOrigin.Begin);

            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.Load(_memory);
            }
            catch (Exception ex)
            {
                _mensajeError = "Error al generar el XML:" + ex.Message;
                _codigoError = 507;
                return;
            }

            // Nómina errors gathered before this point abort with code 50. Errors from
            // ValidacionesAdicionales are appended to _mensajeError line by line without
            // returning, so the later _mensajeError checks stop the sealing.
            if (_agregadoNomina12)
            {
                if (Esquema.Errores.Mensajes.Count > 0)
                {
                    _codigoError = 50;
                    _mensajeError = Esquema.Errores.Mensajes[0];
                    return;
                }

                //Extraer nodo recien añadido
                XmlNode nodoNomina12 = xDoc.ImportNode(GenerarXMLNode(), true);

                // Places the nómina node in the existing cfdi:Complemento. Otherwise it creates
                // one right after the first cfdi:Impuestos element. If there is none, InsertAfter
                // gets a null reference node and the complemento goes first among the root's
                // children.
                if (_agregadoComplemento)
                {
                    xDoc.DocumentElement["cfdi:Complemento"].AppendChild(nodoNomina12);
                }
                else
                {
                    XmlNode nodoComplemento = xDoc.CreateNode(XmlNodeType.Element, "cfdi:Complemento", xDoc.DocumentElement.NamespaceURI);
                    nodoComplemento.AppendChild(nodoNomina12);
                    XmlNode nodoImpuestos = xDoc.GetElementsByTagName("cfdi:Impuestos")[0];

                    xDoc.DocumentElement.InsertAfter(nodoComplemento, nodoImpuestos);
                }

                ValidacionesAdicionales(xDoc.DocumentElement);

                if (Esquema.Errores.Mensajes.Count > 0)
                {
                    _codigoError = 50;
                    foreach (string mensaje in Esquema.Errores.Mensajes)
                        _mensajeError += mensaje + Environment.NewLine;
                }
            }

            _xml = xDoc.InnerXml;
            // _Addenda replaces the closing root tag itself, so it must end with its own
            // </cfdi:Comprobante>.
            if (!string.IsNullOrEmpty(_Addenda)) _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda);

            // These empty nómina elements are removed only from the _xml string. The cadena
            // original below is computed from the DOM, which still contains them.
            _xml = _xml.Replace("<nomina12:OtrosPagos />", "");
            _xml = _xml.Replace("<nomina12:Incapacidades />", "");
            _xml = _xml.Replace("<nomina12:Deducciones />", "");
            _xml = _xml.Replace("<nomina12:Percepciones />", "");

            _memory.Seek(0, SeekOrigin.Begin);
            // The chain is generated from the DOM element, not from the edited _xml string. An
            // empty rutaXslt selects the embedded stylesheet.
            GenerarCO((XmlNode)xDoc.DocumentElement, rutaXslt);

            if (_cadenaOriginal == "") return;

            // Collapses every whitespace run to one space, then removes a space next to a tag
            // boundary. For example, "<a>\n  <b/>" becomes "<a> <b/>" and then "<a><b/>".
            // Whitespace inside attribute values is collapsed too.
            _xml = System.Text.RegularExpressions.Regex.Replace(_xml, @"\s+", " ");
            _xml = System.Text.RegularExpressions.Regex.Replace(_xml, @"(>\s)|(\s<)", ">");

            if (_mensajeError != "") return;
            // Generar sello, si todo sale bien el sello se incertará en el xml, sino se manda un error con la propiedad MensajeDeError
            generaSello(llaveBase64, clave_llave);

            // The seal goes into the first ` sello="` attribute found from the start of _xml. On
            // any error the whole _xml is cleared so a partial document cannot be used.
            if (_mensajeError == "")
            {
                _xml = remplazaValorXML(_xml, "sello", "", _sello);
            }
            else
            {
                _xml = "";
            }

        }

        /// <summary>
        /// Genera el xml base
        /// </summary>
        /// <param name="llaveBase64">Llave privada en base64</param>
        /// <param name="clave_llave">Clave de la llave privada</param>
        public void generaXMLBase64(string llaveBase64, string clave_llave)
        {
            // An empty XSLT path makes generarCadenaOriginal use the embedded cadenaoriginal_3_2
            // stylesheet.
            generaXMLBase64(llaveBase64, clave_llave, "");
        }

        /// <summary>
        /// Recibe la ruta física de la llave privada del sello en formato DER, para generar el sello
        /// </summary>
        /// <param name="rutaLlave">ruta física del arhcivo de la llave .key en formato .der</param>
        /// <param name="clave_llave"></param>
        /// <param name="rutaXslt"></param>
        public void generaXML(string rutaLlave, string clave_llave, string rutaXslt)
        {
            if (_mensajeError != "") return;

            // Reads the DER key file and base64-encodes it so the base64 overload does the work.
            // File read errors are not caught here.
            byte[] llaveBin = File.ReadAllBytes(rutaLlave);
            string llave64 = Convert.ToBase64String(llaveBin);
            generaXMLBase64(llave64, clave_llave, rutaXslt);
        }

        /// <summary>
        /// Recibe la ruta física de la llave privada del sello en formato DER, para generar el sello
        /// </summary>
        /// <param name="rutaLlave">ruta física del arhcivo de la llave .key en formato .der</param>
        /// <param name="clave_llave"></param>
        public void generaXML(string rutaLlave, string clave_llave)
        {
            generaXML(rutaLlave, clave_llave, "");
        }

        /// <summary>
        /// Recibe el xml en formato string y el certificado en  base64, para volver a generar el sello con la nueva información, para poder reutilizar un archivo xml
        /// </summary>
        /// <param name="xml">Xml en dormato string</param>
        /// <param name="certificadoBase64">Certificado en base64</param>
        public void resellarXMLBase64(string xml, string certificadoBase64, string llaveBase64, string clave_llave, string rutaXslt)
        {
            //Extraee la información del xml
            if (_mensajeError != "") return;

            // The four-argument leerValorXML returns "" when an attribute is missing instead of
            // setting an error. It starts searching at the first occurrence of "Comprobante".
            _serie = leerValorXML(xml, "serie", "Comprobante", "");
            _folio = leerValorXML(xml, "folio", "Comprobante", "");
            _fechaEmision = leerValorXML(xml, "fecha", "Comprobante", "");

            MemoryStream xmlms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            // The chain is built from the XML as received, before the whitespace collapse and
            // addenda replacement below.
            GenerarCO(xmlms, rutaXslt);

            if (_cadenaOriginal == "") return;



            xml = System.Text.RegularExpressions.Regex.Replace(xml, @"\s+", " ");
            xml = System.Text.RegularExpressions.Regex.Replace(xml, @"(>\s)|(\s<)", ">");
            _xml = xml;
            if (!string.IsNullOrEmpty(_Addenda)) _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda);

            // Se valida el certificado, y se lee el número de serie
            validaCertificado(certificadoBase64);

            if (_mensajeError != "") return;

            // Generar sello, si todo sale bien el sello se incertará en el xml, sino se manda un error con la propiedad MensajeDeError
            generaSello(llaveBase64, clave_llave);

            if (_mensajeError == "")
            {
            _xml = remplazaValorXML(_xml, "sello", "", _sello);
            }
            else
            {
                _xml = "";
            }
        }

        /// <summary>
        /// Genera la cadena original a partir del xml
        /// </summary>
        /// <param name="xml">Stream del documento xml</param>
        /// <param name="rutaEsquema">Ruta del archivo xlst</param>
        public void GenerarCO(Stream xml, string rutaEsquema)
        {
            // Public entry for an XML stream. The node overload below serves generaXMLBase64, and
            // both reduce to an XmlReader for generarCadenaOriginal.
            XmlReader read = XmlReader.Create(xml);
            generarCadenaOriginal(read, rutaEsquema);
        }

        //Wrapper para generar la cadena original
        void GenerarCO(XmlNode xml, string rutaEsquema)
        {
            XmlReader read = new XmlNodeReader(xml);
            generarCadenaOriginal(read, rutaEsquema);
        }

        /// <summary>
        /// Stores the result in _cadenaOriginal, which is left unassigned on failure. Any exception
        /// sets code 501 with the exception message.
        /// </summary>
        void generarCadenaOriginal(XmlReader read, string rutaEsquema)
        {
            if (_mensajeError != "") return;
            _rutaXslt = rutaEsquema;
            if (rutaEsquema != "")
            {
                // The missing-file error does not return. xslt.Load then throws, and the catch
                // overwrites this message with the exception text.
                if (!File.Exists(_rutaXslt))
                {
                    _codigoError = 501;
                    _mensajeError = "Error al generar la cadena original: El archivo del esquema no existe";
                }
            }

            MemoryStream output = new MemoryStream();
            output.Seek(0, SeekOrigin.Begin);
            XslCompiledTransform xslt = new XslCompiledTransform();
            XsltArgumentList args = new XsltArgumentList();

            try
            {
                if (rutaEsquema != "")
                    xslt.Load(_rutaXslt);
                else
                {
                    StringReader lectorTextoXslt = new StringReader(Resources.cadenaoriginal_3_2);
                    XmlReader readSchema = XmlReader.Create(lectorTextoXslt);
                    xslt.Load(readSchema);
                }

                xslt.Transform(read, args, output);
                byte[] bytesSalida = output.ToArray();
                // Drops the first three bytes of the transform output (the size of a UTF-8
                // byte-order mark) before decoding. Output shorter than three bytes makes the
                // array size negative, which throws into the catch.
                byte[] data = new byte[bytesSalida.Length - 3]; //achicamos el arreglo para que no se lleve los primeros 3 bytes de la cadena
                for (int origen = 3, i = 0; origen < bytesSalida.Length; origen++, i++)
                {
                    data[i] = bytesSalida[origen];
                }             
                _cadenaOriginal = Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                _codigoError = 501;
                _mensajeError = "Error al generar la cadena original:" + e.Message;
            }

            output.Dispose();
            read = null;
            xslt = null;
            args = null;
            GC.Collect();
        }

        /// <summary>
        /// Builds ||version|UUID|FechaTimbrado|selloCFD|noCertificadoSAT|| from the stamped XML
        /// text. Only version is searched after "TimbreFiscalDigital", and the other values are the
        /// first match in the whole text. A missing attribute sets code 502 and contributes "".
        /// </summary>
        void generaCadenaTimbre(string xmlTimbrado)
        {

            _cadenaTimbre = "||" + leerValorXML(xmlTimbrado, "version", "TimbreFiscalDigital");
            _cadenaTimbre += "|" + leerValorXML(xmlTimbrado, "UUID", "");
            _cadenaTimbre += "|" + leerValorXML(xmlTimbrado, "FechaTimbrado", "");
            _cadenaTimbre += "|" + leerValorXML(xmlTimbrado, "selloCFD", "");
            _cadenaTimbre += "|" + leerValorXML(xmlTimbrado, "noCertificadoSAT", "") + "||";
        }

        /// <summary>
        /// Genera el sello para el xml en base al literal de la llave privada del sello digital
        /// </summary>
        /// <param name="llave64">Llave del sello base64</param>
        /// <param name="password">Clave de la llave del sello </param>
        public void generaSello(string llave64, string password)
        {
            // The checks run in order: certificate present, key present, key loaded, then
            // validaCertKey. Only when validaCertKey returns true is _cadenaOriginal sealed into
            // _sello. An empty certificate or key sets _mensajeError without changing
            // _codigoError.
            if (_base64Cert == "")
            {
                _mensajeError = "Certificado en base 64 esta vacio.";
            }
            else if (llave64 == "")
            {
                _mensajeError = "La llave en base 64 esta vacio.";
            }
            else
            {
                LlavePrivada key = new LlavePrivada();
                // Invalid base64 throws FormatException from Convert.FromBase64String, which is
                // not caught in this method.
                byte[] bytes = Convert.FromBase64String(llave64);
                key.cargarLlave(bytes, password);
                if (key.MensajeDeError != "")
                {
                    _codigoError = 502;
                    _mensajeError = key.MensajeDeError;
                }
                else if (validaCertKey(_base64Cert, llave64, password))
                {
                    _sello = key.sellarCadenaSha1(_cadenaOriginal); // cadenaOriginal
                    if (key.MensajeDeError != "")
                    {
                        _codigoError = 502;
                        _mensajeError = key.MensajeDeError;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the value of the first matching attribute after the first ":"+nodo, or from the
        /// start when nodo is empty. With nodo set but absent, the text is returned unchanged and
        /// no error is set.
        /// </summary>
        string remplazaValorXML(string xml, string atributo, string nodo, string nuevoValor)
        {
            int inicioValor = 0;
            int finValor = 0;
            int posicionNodo = 0;

            // The leading space and the trailing =" make the match exact. ` sello="` therefore
            // does not match selloCFD or noCertificado.
            atributo = " " + atributo + "=\"";

            //Se buscar el nodo (si aplica)
            if (!string.IsNullOrEmpty(nodo))
            {
                posicionNodo = xml.IndexOf(":" + nodo);
            }
            //Está inalterable
            if (posicionNodo < 0) return xml;

            //Se obtiene la ubicación inicial del atributo
            inicioValor = xml.IndexOf(atributo, posicionNodo) + atributo.Length;

            //Si no existe es un error
            if (inicioValor < atributo.Length)
            {
                _codigoError = 502;
                _mensajeError = "No se encontro el atributo: " + atributo + "\n";
                return xml;
            }

            // Removing before inserting replaces the old value instead of prepending to it. In the
            // example, the end quote is at 10, so zero characters are removed and the seal is
            // inserted at 10.
            finValor = xml.IndexOf("\"", inicioValor);

            // primero se borra el valor anterior y luego se inserta el nuevo, para evitar que se acumulen los valores
            xml = xml.Remove(inicioValor, finValor - inicioValor);
            xml = xml.Insert(inicioValor, nuevoValor);

            return xml;
        }

        /// <summary>
        /// Lee el valor de un atributo de un xml en formato string
        /// </summary>
        /// <param name="xml">XML en formato String</param>
        /// <param name="atributo">Atributo que se desea leer </param>
        /// <param name="nodo">Nodo en el que se encuentra el atributo</param>
        /// <returns></returns>
        string leerValorXML(string xml, string atributo, string nodo)
        {
            string valor;
            int inicioValor = 0;
            int finValor = 0;
            int posicionNodo = 0;

            atributo = " " + atributo + "=\"";

            //Se buscar el nodo (si aplica)
            if (!string.IsNullOrEmpty(nodo))
            {
                posicionNodo = xml.IndexOf(nodo);
            }
            //Está inalterable
            if (posicionNodo < 0) return "";

            //Se obtiene la ubicación inicial del atributo
            inicioValor = xml.IndexOf(atributo, posicionNodo) + atributo.Length;

            //Si no existe es un error
            if (inicioValor < atributo.Length)
            {
                _codigoError = 502;
                _mensajeError = "No se encontro el atributo: " + atributo + "\n";
                return "";
            }

            //Se lee el valor hasta la siguiente markup
            finValor = xml.IndexOf("\"", inicioValor);
            // The value runs to the next double quote. An attribute value containing an escaped
            // quote character is read only up to that quote.
            valor = xml.Substring(inicioValor, finValor - inicioValor);
            return valor;
        }

        /// <summary>
        /// Same search as above, but any miss returns valorPredeterminado and leaves the error
        /// fields untouched.
        /// </summary>
        string leerValorXML(string xml, string atributo, string nodo, string valorPredeterminado)
        {
            string valor;
            int inicioValor = 0;
            int finValor = 0;
            int posicionNodo = 0;

            atributo = " " + atributo + "=\"";

            //Se buscar el nodo (si aplica)
            if (!string.IsNullOrEmpty(nodo))
            {
                posicionNodo = xml.IndexOf(nodo);
            }
            //Está inalterable
            if (posicionNodo < 0) return valorPredeterminado;

            //Se obtiene la ubicación inicial del atributo
            inicioValor = xml.IndexOf(atributo, posicionNodo) + atributo.Length;
            //Si no existe es un error
            if (inicioValor < atributo.Length)
            {
                return valorPredeterminado;
            }

            //Se lee el valor hasta la siguiente markup
            finValor = xml.IndexOf("\"", inicioValor);
            valor = xml.Substring(inicioValor, finValor - inicioValor);
            return valor;
        }

        /// <summary>
        /// LoadXml runs outside the try, so malformed XML throws to the caller. Only save failures
        /// set code 1.
        /// </summary>
        public void escribirXML(string xml, string rutaArchivo, string nombreArchivo)
        {
            XmlDocument objXML = new XmlDocument();
            // A null XmlResolver keeps the document from resolving external DTDs or entities while
            // loading.
            objXML.XmlResolver = null;
            objXML.LoadXml(xml);
            try
            {
                // Strips every ".xml" from the name and adds one back, so "factura" and
                // "factura.xml" both save as "factura.xml" under rutaArchivo.
                objXML.Save(rutaArchivo + "\\" + nombreArchivo.Replace(".xml", "") + ".xml");
            }
            catch (Exception ex)
            {
                _codigoError = 1;
                _mensajeError = ex.Message + "No se especificó el nombre del archivo .xml o la ruta de salida es incorrecta.";
            }
        }

        /// <summary>
        /// Reads the layout text with the system default encoding and the certificate file as
        /// base64, then hands both to leerLayout. A missing layout sets only _mensajeError, and a
        /// missing certificate file throws from File.ReadAllBytes.
        /// </summary>
        public void leerLayoutArchivo(string rutaArchivo, string rutaCertificado)
        {
            if (_mensajeError != "") return;
            _rutaLayout = rutaArchivo;

            if (!File.Exists(_rutaLayout))
            {
                _mensajeError = "La ruta del layout es incorrecta";
            }
            else
            {
                StreamReader reader = new StreamReader(_rutaLayout, System.Text.Encoding.Default, false);
                string layout = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();
                byte[] cer = File.ReadAllBytes(rutaCertificado);
                string strcer64 = Convert.ToBase64String(cer);
                this.leerLayout(layout, strcer64);
            }
        }
    }
}
