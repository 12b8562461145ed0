/*
 * Turns a CFD/CFDI XML document into rows of the dtsCFD DataSet that the rest of the partial class
 * GeneraPDF works from, and also offers two small file-to-bytes helpers. The XML can come as a
 * file path through Leer_XML, or as text. LeerString handles text by writing it to a temporary
 * file and running QuitarAddenda, Leer_XML and AgregarXML on that file; Carga_xml parses the text
 * directly. Both parsers first seed one empty row in each known table with Filas. They then walk
 * the elements with a forward-only XmlTextReader, strip known namespace prefixes and map each
 * element name to a table. Each attribute is copied into the column of the same name in that
 * table's last row, and parsing stops at detallista or Addenda. Failures are reported through the
 * shared strMensajeDeError field, and LeerString runs each next step only while that field is
 * still empty.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Text;

using Gma.QrCodeNet.Encoding;

namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {
        /// <summary>
        /// <strong>static public byte[] FileToBuffer</strong>
        /// <para> ~ Convierte un archivo o contenido de este mismo en un buffer de bytes.</para>
        /// </summary>
        /// <param name="fileName"> Ruta o path del archivo que se desea convertir en buffer.</param>
        /// <returns>Retorna un buffer de bytes o un null en caso de error </returns>
        public static byte[] FileToBuffer(string fileName)
        {
            // buffer stays null when opening the file throws, for example on a missing file or a
            // denied path. Every exception is swallowed, so callers must test the result for null
            // rather than catch.
            byte[] buffer = null; try
            {
                // abre el archivo y lee los bytes
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                // Sized from the stream length, so an empty file yields a zero-length array, not
                // null.
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                // finaliza
                fs.Dispose();
                fs.Close();
            }
            catch (Exception err)
            { // Nothing
            }

            return buffer;

        }

        /// <summary>
        /// <strong>static public string BufferToFile</strong>
        /// <para> ~ Convierte un buffer de bytes en un archivo.</para>
        /// </summary>
        /// <param name="fileName"> Ruta o path donde se escribira y nombre el archivo que se desea generar.</param>
        /// <param name="buffer"> Buffer de bytes para enviar a escribir.</param>
        /// <returns>Devuelve un null en caso de exito, o un string con mensaje de error</returns>
        public static string BufferToFile(string fileName, byte[] buffer)
        {
            // Any exception, including one from a bad path, becomes its message string. A null
            // return therefore means success, and any string means failure.
            try
            {
                // FileMode.Create makes a new file, or truncates an existing file of the same
                // name, before anything is written.
                FileStream newFile = new FileStream(fileName, FileMode.Create, FileAccess.Write);

                // A null buffer throws here after the file has already been created empty, and the
                // message is returned by the catch.
                newFile.Write(buffer, 0, buffer.Length);

                newFile.Dispose();
                newFile.Close();

                return null;
            }
            catch (Exception e) { return e.Message; }
        }
        /// <summary>
        /// Appends one empty row to the table named nodo; the new row becomes the last row, which
        /// is where the parsers write attributes. When no table has that name, Tables[nodo] is null
        /// and the call throws NullReferenceException, which the parsers' catch turns into an error
        /// message.
        /// </summary>
        private void Filas(DataSet ds, string nodo)
        {
            DataRow dr = ds.Tables[nodo].NewRow();
            ds.Tables[nodo].Rows.Add(dr);
        }

        /// <summary>
        /// <strong>public void LeerString</strong>
        /// <para> ~ Lee datos de la cadena xml especificado, guarda la addenda en una variable si la contiene y borra esta del xml
        /// a partir de este guarda los datos en las variables locales del objeto, listas para usarse en GeneraPDF.</para>
        /// </summary>
        /// <param name="cadenaString">Cadena string con la información en forma de xml del CFD/CFDI, string con direccion xml</param>
        /// <remarks> el parámetro debe ser un string durante todo el proceso de lectura, la propiedad Addenda se llena con la addenda almacenada o String.Empty
        /// </remarks>
        public void LeerString(string cadenaString)
        {
            // The temporary file goes to the user's Personal folder, and its name varies only by
            // the clock's millisecond, 0 to 999. A call at millisecond 45 writes
            // strX39273ytmp45.xml.
            string archivo_temporal = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "strX39273ytmp" + System.DateTime.Now.Millisecond + ".xml");
            // Every later step runs only while strMensajeDeError is still empty, so this write
            // must leave it empty on success.
            guardar_archivo_xml(cadenaString, archivo_temporal);


            if (strMensajeDeError == "")
            {
                // The addenda is removed from the temporary file before parsing; Leer_XML calls
                // QuitarAddenda again on the same path.
                QuitarAddenda(archivo_temporal);
                if (strMensajeDeError == "")
                {
                    // Leer_XML parses the temporary file into dtsCFD, and AgregarXML then receives
                    // the original string, not the file.
                    Leer_XML(archivo_temporal);
                    AgregarXML(cadenaString);
                }

                // The temporary file is deleted only when no error was recorded; after a failure
                // it stays in the Personal folder.
                if (strMensajeDeError == "")
                {
                    System.IO.File.Delete(archivo_temporal);
                }
            }


        }

        /// <summary>
        /// <strong>public string ConvertirXMLtoString</strong>
        /// <para> ~ Metodo que convierte el archivo xml a una cadena string para procesar.</para>
        /// </summary>
        /// <param name="Ruta_xml"> </param>
        /// <returns> string con el xml</returns>
        public string ConvertirXMLtoString(string Ruta_xml)
        {
            //leer el archivo a la memoria
            if (System.IO.File.Exists(Ruta_xml))
            {
                string strXML;
                System.IO.MemoryStream oMemoryStream = new System.IO.MemoryStream();
                System.Xml.XmlTextWriter oXMLTextWriter = new System.Xml.XmlTextWriter(oMemoryStream, System.Text.Encoding.UTF8);
                XmlDocument oXMLEnvelope = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch external DTDs or entities
                // referenced by the document.
                oXMLEnvelope.XmlResolver = null;

                // Load throws on malformed XML and nothing here catches it, so the exception
                // reaches the caller.
                oXMLEnvelope.Load(Ruta_xml);


                // PreserveWhitespace keeps its default of false, so insignificant whitespace from
                // the file is dropped. The result is the reserialized markup, not the file's
                // bytes.
                string TextoXML = oXMLEnvelope.InnerXml;
                // Encoding to UTF-8 and decoding again gives back the same text for any
                // well-formed string.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(TextoXML);

                strXML = System.Text.Encoding.UTF8.GetString(buffer);
                oMemoryStream.Dispose();
                oXMLEnvelope = null;
                oMemoryStream = null;
                oXMLTextWriter = null;
                // Forces a full garbage collection on every call, which can pause the process when
                // many files are converted.
                System.GC.Collect();
                return strXML;
            }
            else
            {
                // A missing path is reported through strMensajeDeError with an empty return value
                // rather than an exception.
                strMensajeDeError = "La ruta del XML no existe";
                return "";
            }

        }
        /// <summary>
        /// <strong>public void Leer_XML</strong>
        /// <para> ~ Lee el archivo xml especificado, guarda la addenda en una variable si la contiene y borra esta del xml
        /// a partir de este guarda los datos en las variables locales del objeto, listas para usarse en GeneraPDF.</para>
        /// </summary>
        /// <param name="rutaXML">Ruta del xml a leer, y guardar internamente</param>
        /// <remarks> el parámetro debe ser la ruta durante todo el proceso de LeerXML, la propiedad Addenda se llena con la addenda almacenada o String.Empty
        /// </remarks>
        public void Leer_XML(string rutaXML)
        {
            // Removes all rows from every table but keeps the schemas, so rows from an earlier
            // read never mix with this one.
            dtsCFD.Clear();

            // Runs before the reader opens rutaXML, so the reader sees the file as QuitarAddenda
            // leaves it.
            QuitarAddenda(rutaXML);
            borrar_rows(dtsCFD);
            XmlDocument document = new XmlDocument();
            // The reader is forward-only: each element is handled once as it is reached, and the
            // rows built so far decide where its attributes go.
            XmlTextReader lector = new XmlTextReader(rutaXML);
            lector.XmlResolver = null;

            // Any exception from seeding or from the loop lands in the catch below, which only
            // sets strMensajeDeError. Rows filled before the failure stay in dtsCFD.
            try
            {
                // Seeds one empty row per table so the first element of each kind has a row to
                // write into. Conceptos, CcuentaPredial, Ciedu and Impuestos get no seed here and
                // receive rows only from the branches below. Every name must exist as a table, or
                // the whole read fails.
                Filas(dtsCFD, "Comprobante");
                Filas(dtsCFD, "Donatarias");
                Filas(dtsCFD, "regimen");
                Filas(dtsCFD, "Receptor");
                Filas(dtsCFD, "Expedido");
                Filas(dtsCFD, "Emisor");
                Filas(dtsCFD, "CinfoAduanera");
                Filas(dtsCFD, "Cparte");
                Filas(dtsCFD, "Nomina");
                Filas(dtsCFD, "Percepcion");
                Filas(dtsCFD, "Deduccion");
                Filas(dtsCFD, "NominaIncapacidad");
                Filas(dtsCFD, "NominaHoraExtra");
                Filas(dtsCFD, "Observacion");
                Filas(dtsCFD, "TrasladosLocales");
                Filas(dtsCFD, "RetencionesLocales");
                Filas(dtsCFD, "Aerolineas");
                Filas(dtsCFD, "OtrosCargos");
                Filas(dtsCFD, "ConsumoDeCombustibles");
                Filas(dtsCFD, "ConceptoConsumoDeCombustibles");
                Filas(dtsCFD, "Determinados");
                Filas(dtsCFD, "Divisas");
                Filas(dtsCFD, "EstadoDeCuentaCombustible");
                Filas(dtsCFD, "ConceptoEstadoDeCuentaCombustible");
                Filas(dtsCFD, "TrasladosEstadoDeCuentaCombustible");
                Filas(dtsCFD, "LeyendasFiscales");
                Filas(dtsCFD, "TuristaPasajeroExtranjero");
                Filas(dtsCFD, "datosTransito");
                Filas(dtsCFD, "CFDIRegistro");
                Filas(dtsCFD, "PagoEnEspecie");
                Filas(dtsCFD, "SPEI_Tercero");
                Filas(dtsCFD, "SPEI_Ordenante");
                Filas(dtsCFD, "SPEI_Beneficiario");
                Filas(dtsCFD, "ValesDeDespensa");
                Filas(dtsCFD, "ValesDeDespensaConceptos");
                Filas(dtsCFD, "PorCuentadeTerceros");
                Filas(dtsCFD, "ConceptoCuentadeTerceros");
                Filas(dtsCFD, "InformacionFiscalTercero");
                Filas(dtsCFD, "Parte");
                Filas(dtsCFD, "Retencion");
                Filas(dtsCFD, "Traslado");
                Filas(dtsCFD, "CuentaPredialTerceros");
                Filas(dtsCFD, "InformacionAduaneraTerceros");
                Filas(dtsCFD, "VehiculoUsado");
                string nodo = "";
                // Starts false and is never set back within a read, so it only records whether any
                // repeating element has written a row yet.
                bool filaSemillaUsada = false;
                // traslado and retencion mark which tax container was entered last. They stay set
                // until the other container appears, so each later Impuestos row is typed by the
                // most recent Traslados or Retenciones.
                bool traslado = false;
                bool retencion = false;
                // Turns true at the first VehiculoUsado element and stays true, redirecting every
                // later InformacionAduanera.
                bool vehiculoUsado = false;
                bool finLectura = false;
                // Overwritten before each use: the attribute copy always recomputes it as the last
                // row of the target table.
                int indice = 0;

                // Reads until the end of the document or until finLectura is set. Only element
                // nodes are handled, so text, comments and end tags pass through the switch
                // untouched.
                while (!finLectura && lector.Read())
                {
                    switch (lector.NodeType)
                    {
                        case XmlNodeType.Element: // Nodo de elemento
                            // Drops each listed namespace prefix, so cfdi:Concepto and
                            // valesdedespensa:Concepto both become Concepto. lector.Name keeps the
                            // prefix, and the checks below test it to tell such elements apart. A
                            // prefix not in this chain, such as iedu:, stays in nodo.
                            nodo = lector.Name.Replace("cfdi:", "").Replace("detallista:", "").Replace("donat:", "").Replace("tfd:", "").Replace("implocal:", "").Replace("nomina:", "").Replace("aerolineas:", "").Replace("consumodecombustibles:", "").Replace("divisas:", "").Replace("ecc:", "").Replace("leyendasFisc:", "").Replace("tpe:", "").Replace("registrofiscal:", "").Replace("pagoenespecie:", "").Replace("spei:", "").Replace("valesdedespensa:", "").Replace("terceros:", "").Replace("vehiculousado:", "");
                            DataTable dt = dtsCFD.Tables[nodo];
                            // Retenciones and Traslados only switch the tax flags. continue moves
                            // the while loop to the next node, so these container elements write
                            // no row.
                            if (nodo == "Retenciones")
                            {
                                retencion = true;
                                traslado = false;
                                continue;
                            }
                            if (nodo == "Traslados")
                            {
                                traslado = true;
                                retencion = false;
                                continue;
                            }
                            // Container elements are skipped. A valesdedespensa: Conceptos is not
                            // skipped and goes on through the mapping below under the name
                            // Conceptos.
                            if (nodo == "Complemento" || (nodo == "Conceptos" && !lector.Name.Contains("valesdedespensa:")) || nodo == "ImpuestosLocales" || nodo == "Incapacidades" || nodo == "HorasExtras" || nodo == "Percepciones" || nodo == "Deducciones" || nodo == "OtrosCargos" || nodo == "Traslados")
                                continue;
                            // Parsing stops for good at the first detallista or Addenda element.
                            // break leaves only the switch, and the loop condition then ends the
                            // while.
                            if (nodo == "detallista" || nodo == "Addenda")
                            {
                                finLectura = true;
                                break;
                            }
                            // From here nodo is renamed step by step from the element name to a
                            // table name. Order matters, because later checks test the value
                            // already renamed.
                            if (nodo == "DomicilioFiscal")
                                nodo = "emisor";
                            if (nodo == "RegimenFiscal")
                                nodo = "regimen";
                            if (nodo == "ExpedidoEn")
                                nodo = "Expedido";
                            if (nodo == "Domicilio")
                                nodo = "Receptor";
                            if (nodo == "iedu:instEducativas")
                                nodo = "Ciedu";
                            // ecc:Traslado is renamed here, before the next check could turn it
                            // into Impuestos. Every other Traslado, a terceros: one included, and
                            // every Retencion without terceros: becomes Impuestos.
                            if (nodo == "Traslado" && lector.Name.Contains("ecc:"))
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            if (nodo == "Traslado" || (nodo == "Retencion" && !lector.Name.Contains("terceros:")))
                                nodo = "Impuestos";
                            // CuentaPredial and Parte without the terceros: prefix go to the
                            // concept-level tables CcuentaPredial and Cparte; the terceros: forms
                            // are handled further down.
                            if (nodo == "CuentaPredial" && !lector.Name.Contains("terceros:"))
                                nodo = "CcuentaPredial";
                            if (nodo == "Parte" && !lector.Name.Contains("terceros:"))
                                nodo = "Cparte";
                            if (nodo == "Incapacidad")
                                nodo = "NominaIncapacidad";
                            if (nodo == "Aerolineas")
                                nodo = "Aerolineas";
                            if (nodo == "HorasExtra")
                                nodo = "NominaHoraExtra";
                            // Only Cargo elements reach the OtrosCargos branch, because an element
                            // named OtrosCargos was already skipped as a container.
                            if (nodo == "Cargo")
                                nodo = "OtrosCargos";
                            // filaSemillaUsada is a single flag shared by every repeating
                            // section. Once any of them has filled its seed row, the next element
                            // of any repeating kind appends a new row. For example, the first
                            // Concepto fills the seed Conceptos row from Filas above, and the
                            // second Concepto adds row 1.
                            if (nodo == "OtrosCargos")
                            {
                                // When the flag is already set, a new OtrosCargos row is appended,
                                // and the attribute copy below fills that newest row.
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "OtrosCargos");
                                    indice = dtsCFD.Tables["OtrosCargos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "OtrosCargos";
                            }
                            if (nodo == "Determinado")
                                nodo = "Determinados";
                            // Determinado elements, renamed just above, follow the same
                            // seed-or-append rule in the Determinados table.
                            if (nodo == "Determinados")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Determinados");
                                    indice = dtsCFD.Tables["Determinados"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Determinados";
                            }
                            if (nodo == "Traslado")
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            // ecc:Traslado rows use the same rule in their own table.
                            if (nodo == "TrasladosEstadoDeCuentaCombustible")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "TrasladosEstadoDeCuentaCombustible");
                                    indice = dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            }
                            if (nodo == "Leyenda")
                                nodo = "LeyendasFiscales";
                            if (nodo == "CFDIRegistroFiscal")
                                nodo = "CFDIRegistro";
                            // SPEI data spreads over three tables: the Complemento_SPEI element
                            // itself, then its Ordenante and Beneficiario children.
                            if (nodo == "Complemento_SPEI")
                                nodo = "SPEI_Tercero";
                            if (nodo == "Ordenante")
                                nodo = "SPEI_Ordenante";
                            if (nodo == "Beneficiario")
                                nodo = "SPEI_Beneficiario";
                            if (nodo == "ValesDeDespensa")
                                nodo = "ValesDeDespensa";
                            // Only a valesdedespensa: Concepto goes to ValesDeDespensaConceptos; a
                            // cfdi: Concepto reaches the Concepto branch below. No branch appends
                            // to ValesDeDespensaConceptos, so each such concept writes into that
                            // table's last row, the seed row.
                            if (nodo == "Concepto" && lector.Name.Contains("valesdedespensa:"))
                                nodo = "ValesDeDespensaConceptos";
                            if (nodo == "PorCuentadeTerceros")
                                nodo = "PorCuentadeTerceros";
                            if (nodo == "InformacionFiscalTercero")
                                nodo = "InformacionFiscalTercero";
                            // Sets the flag that makes later InformacionAduanera elements write
                            // into the VehiculoUsado table.
                            if (nodo == "VehiculoUsado")
                            {
                                nodo = "VehiculoUsado";
                                vehiculoUsado = true;
                            }
                            // Checked before the terceros: rule below. Once a VehiculoUsado has
                            // been seen, every later InformacionAduanera, a terceros: one
                            // included, writes into the VehiculoUsado row.
                            if (nodo == "InformacionAduanera" && vehiculoUsado)
                                nodo = "VehiculoUsado";
                            if (nodo == "Parte" && lector.Name.Contains("terceros:"))
                                nodo = "Parte";
                            // Only a terceros: CuentaPredial still has this name here, since the
                            // others were renamed to CcuentaPredial above.
                            if (nodo == "CuentaPredial")
                                nodo = "CuentaPredialTerceros";
                            if (nodo == "InformacionAduanera" && lector.Name.Contains("terceros:"))
                                nodo = "InformacionAduaneraTerceros";
                            // A cfdi: Concepto appends a Conceptos row once the flag is set, and
                            // its attributes then fill that row. The concept-level branches below
                            // move that last row elsewhere when a ComplementoConcepto,
                            // InformacionAduanera or CuentaPredial child follows.
                            if (nodo == "Concepto")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Conceptos");
                                    indice = dtsCFD.Tables["Conceptos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Conceptos";
                            }
                            // RegimenFiscal, already renamed to regimen, takes the seeded regimen
                            // row while the flag is false and appends a row afterwards.
                            if (nodo == "regimen")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "regimen");
                                    indice = dtsCFD.Tables["regimen"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "regimen";
                            }
                            // These nómina and local-tax rows append when the flag is set but
                            // never set it themselves. If no other repeating element has come
                            // first, each one overwrites the seeded row.
                            if (nodo == "Deduccion" || nodo == "Percepcion" || nodo == "NominaIncapacidad" || nodo == "NominaHoraExtra" || nodo == "RetencionesLocales" || nodo == "TrasladosLocales")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, nodo);
                                    indice = dtsCFD.Tables[nodo].Rows.Count - 1; // buscando el ultimo index
                                }
                            }
                            // Each Traslado or Retencion gets its own Impuestos row, typed later
                            // from the traslado and retencion flags.
                            if (nodo == "Impuestos")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Impuestos");
                                    indice = dtsCFD.Tables["Impuestos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Impuestos";
                            }
                            // Moves the last concept into a new Ciedu row. Values are copied by
                            // column position, so Ciedu needs at least as many columns as
                            // Conceptos, in the same order. Delete on a row added since the last
                            // AcceptChanges removes it from the table at once, so
                            // Conceptos.Rows.Count drops by one. The iedu:instEducativas child
                            // then maps to Ciedu and writes its attributes into this same last
                            // row.
                            if (nodo == "ComplementoConcepto")
                            {
                                nodo = "Ciedu";
                                Filas(dtsCFD, nodo);
                                int conceptoindex = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                int ind = dtsCFD.Tables[nodo].Rows.Count - 1;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                    dtsCFD.Tables["Ciedu"].Rows[ind][ix] = dtsCFD.Tables["Conceptos"].Rows[conceptoindex][ix];
                                dtsCFD.Tables["Conceptos"].Rows[conceptoindex].Delete();
                            }
                            // Copies the last concept into the last CinfoAduanera row by column
                            // position and counts empty values; DBNull prints as an empty string.
                            // When exactly six values come out empty, the target row gets 0 in
                            // every column and the concept stays. Otherwise the concept row is
                            // deleted.
                            if (nodo == "InformacionAduanera")
                            {
                                nodo = "CinfoAduanera";
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                int vacios = 0, inds = 0, index = 0;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                {
                                    index = dtsCFD.Tables["CinfoAduanera"].Rows.Count - 1;
                                    indice = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                    dtsCFD.Tables["CinfoAduanera"].Rows[index][ix] = dtsCFD.Tables["Conceptos"].Rows[indice][ix];
                                    if (dtsCFD.Tables["CinfoAduanera"].Rows[index][ix].ToString() == "")
                                        vacios++;
                                    inds = index;
                                }
                                if (vacios == 6)
                                {
                                    for (int ix = 0; ix < dtsCFD.Tables["CinfoAduanera"].Columns.Count; ix++)
                                        dtsCFD.Tables["CinfoAduanera"].Rows[inds][ix] = 0;
                                }
                                else
                                    dtsCFD.Tables["Conceptos"].Rows[indice].Delete();
                            }
                            // Always appends a CcuentaPredial row, copies the last concept into it
                            // by position and deletes the concept. The cuenta predial's own
                            // attributes then land in the same row as the copied concept values.
                            if (nodo == "CcuentaPredial")
                            {
                                Filas(dtsCFD, "CcuentaPredial");
                                nodo = "CcuentaPredial";
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                int inds = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                    dtsCFD.Tables["CcuentaPredial"].Rows[indice][ix] = dtsCFD.Tables["Conceptos"].Rows[inds][ix];
                                dtsCFD.Tables["Conceptos"].Rows[inds].Delete();
                            }
                            //recursión de seccion
                            if (dtsCFD.Tables.Contains(nodo))
                            {
                                // Attributes always go to the last row of the target table,
                                // whatever indice was set to above. An element whose final name
                                // matches no table writes nothing.
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                DataRow fila = dtsCFD.Tables[nodo].Rows[indice];
                                // A fresh CinfoAduanera row is appended after fila is taken, so
                                // fila keeps the row just filled and the next InformacionAduanera
                                // copies into the new empty one. Trace: seed row 0 receives the
                                // concept copy, row 1 is added here, and the attributes go to row
                                // 0.
                                if (nodo == "CinfoAduanera")
                                    Filas(dtsCFD, "CinfoAduanera");

                                // Steps through the element's attributes in document order; the
                                // next Read leaves the attributes and moves on to the following
                                // node.
                                while (lector.MoveToNextAttribute())
                                {
                                    // Namespace declarations and xsi: attributes such as
                                    // schemaLocation are skipped; for a bare xmlns, Split still
                                    // yields xmlns.
                                    if (!(lector.Name.Split(':')[0] == "xmlns" || lector.Name.Split(':')[0] == "xsi"))
                                    {
                                        //En caso de ser TotalImp termina la recursion
                                        if (lector.Name == "totalImpuestosTrasladados" || lector.Name == "totalImpuestosRetenidos")
                                            break;

                                        // These version and approval attributes are skipped,
                                        // because every other attribute is stored and must match a
                                        // column.
                                        if (nodo == "Comprobante" && lector.Name == "version" ||
                                            nodo == "Comprobante" && lector.Name == "noAprobacion" ||
                                            nodo == "Comprobante" && lector.Name == "anoAprobacion" ||
                                            (nodo == "Ciedu" && lector.Name == "version") ||
                                            (nodo == "Donatarias" && lector.Name == "version"))
                                            continue;

                                        // tipo is written again on each data attribute of a tax
                                        // element. When neither flag is set, the column keeps its
                                        // default.
                                        if (nodo == "Impuestos" && traslado) fila["tipo"] = tipo_impuesto.trasladado;
                                        if (nodo == "Impuestos" && retencion) fila["tipo"] = tipo_impuesto.retenido;

                                        string columna = lector.Name;

                                        #region

                                        // Conceptos and Impuestos both carry an importe attribute,
                                        // but their tables store it under the separate columns
                                        // importeConcepto and importeImpuesto.
                                        if (nodo == "Conceptos" && lector.Name == "importe")
                                            columna = "importeConcepto";
                                        if (nodo == "Impuestos" && lector.Name == "importe")
                                            columna = "importeImpuesto";
                                        #endregion

                                        // DataRow's string indexer throws ArgumentException for a
                                        // column the table lacks, and a typed column throws on a
                                        // value it cannot convert. Either way the whole read ends
                                        // through the catch below.
                                        fila[columna] = lector.Value;

                                        // An empty fecha on Comprobante is replaced by the current
                                        // local time minus one hour, passed through validaFecha.
                                        if (columna == "fecha" && lector.Value == "" && nodo == "Comprobante")
                                            fila[columna] = validaFecha(DateTime.Now.AddHours(-1).ToString());

                                    }
                                }
                            }
                            // Resets indice for the next element; break leaves the switch, and the
                            // loop continues.
                            indice = 0;
                            break;
                    }
                }
                
            }
            catch
            {
                // The message names no node, so the caller only learns that parsing stopped early.
                strMensajeDeError = "Error en la lectura para conversion, nodo no reconocible ";
            }

            // The reader is closed after both success and failure, which releases the file handle
            // on rutaXML.
            lector.Close();
            lector = null;
            // borrar_rows runs again, now on the rows the parse has just filled.
            borrar_rows(dtsCFD);

        }

        /// <summary>
        /// <strong>void Carga_xml</strong>
        /// <para> ~ Carga y Lee datos de la cadena xml especificado, guarda la addenda en una variable si la contiene y borra esta del xml
        /// a partir de este guarda los datos en las variables locales del objeto, listas para usarse en GeneraPDF.</para>
        /// </summary>
        /// <param name="rutaXML">Cadena string con la información en forma de xml del CFD/CFDI, string con direccion xml</param>
        /// <remarks> el parámetro debe ser un string durante todo el proceso de lectura, la propiedad .Addenda se llena con la addenda almacenada o String.Empty
        /// </remarks>
        public void Carga_xml(string rutaXML)
        {

            // Same parse as Leer_XML, but rutaXML holds the XML text itself rather than a path.
            dtsCFD.Clear();

            // rutaXML is passed by value, so QuitarAddendaString cannot replace this local string.
            // The reader below parses the text as given, and the Addenda check in the loop is what
            // stops before an addenda.
            QuitarAddendaString(rutaXML);
            // AgregarXML runs here before parsing, whereas LeerString calls it after Leer_XML.
            AgregarXML(rutaXML);
            borrar_rows(dtsCFD);
            // The string is encoded to UTF-8 bytes so the stream-based XmlTextReader can read it
            // from memory.
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(rutaXML);
            MemoryStream stream = new MemoryStream(byteArray);
            XmlDocument document = new XmlDocument();
            XmlTextReader lector = new XmlTextReader(stream);
            // External DTDs and entities are not resolved while reading the text.
            lector.XmlResolver = null;

            try
            {
                // Seeds the same tables as Leer_XML plus Conceptos and CcuentaPredial, but not
                // VehiculoUsado. Here a Concepto can fill the seeded Conceptos row when no other
                // repeating element came before it.
                Filas(dtsCFD, "Comprobante");
                Filas(dtsCFD, "Donatarias");
                Filas(dtsCFD, "regimen");
                Filas(dtsCFD, "Receptor");
                Filas(dtsCFD, "Expedido");
                Filas(dtsCFD, "Emisor");
                Filas(dtsCFD, "Conceptos");
                Filas(dtsCFD, "CinfoAduanera");
                Filas(dtsCFD, "CcuentaPredial");
                Filas(dtsCFD, "Cparte");
                Filas(dtsCFD, "Nomina");
                Filas(dtsCFD, "Percepcion");
                Filas(dtsCFD, "Deduccion");
                Filas(dtsCFD, "NominaIncapacidad");
                Filas(dtsCFD, "NominaHoraExtra");
                Filas(dtsCFD, "Observacion");
                Filas(dtsCFD, "TrasladosLocales");
                Filas(dtsCFD, "RetencionesLocales");
                Filas(dtsCFD, "Aerolineas");
                Filas(dtsCFD, "OtrosCargos");
                Filas(dtsCFD, "ConsumoDeCombustibles");
                Filas(dtsCFD, "ConceptoConsumoDeCombustibles");
                Filas(dtsCFD, "Determinados");
                Filas(dtsCFD, "Divisas");
                Filas(dtsCFD, "EstadoDeCuentaCombustible");
                Filas(dtsCFD, "ConceptoEstadoDeCuentaCombustible");
                Filas(dtsCFD, "TrasladosEstadoDeCuentaCombustible");
                Filas(dtsCFD, "LeyendasFiscales");
                Filas(dtsCFD, "TuristaPasajeroExtranjero");
                Filas(dtsCFD, "datosTransito");
                Filas(dtsCFD, "CFDIRegistro");
                Filas(dtsCFD, "PagoEnEspecie");
                Filas(dtsCFD, "SPEI_Tercero");
                Filas(dtsCFD, "SPEI_Ordenante");
                Filas(dtsCFD, "SPEI_Beneficiario");
                Filas(dtsCFD, "ValesDeDespensa");
                Filas(dtsCFD, "ValesDeDespensaConceptos");
                Filas(dtsCFD, "PorCuentadeTerceros");
                Filas(dtsCFD, "ConceptoCuentadeTerceros");
                Filas(dtsCFD, "InformacionFiscalTercero");
                Filas(dtsCFD, "Parte");
                Filas(dtsCFD, "Retencion");
                Filas(dtsCFD, "Traslado");
                Filas(dtsCFD, "CuentaPredialTerceros");
                Filas(dtsCFD, "InformacionAduaneraTerceros");
                string nodo = "";
                bool filaSemillaUsada = false;
                bool traslado = false;
                bool retencion = false;
                // No VehiculoUsado state in this parser, and the vehiculousado: prefix is not
                // stripped below, so those elements keep their prefixed names.
                bool finLectura = false;
                int indice = 0;

                while (!finLectura && lector.Read())
                {
                    switch (lector.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Same prefix list as Leer_XML, without vehiculousado:.
                            nodo = lector.Name.Replace("cfdi:", "").Replace("detallista:", "").Replace("donat:", "").Replace("tfd:", "").Replace("implocal:", "").Replace("nomina:", "").Replace("aerolineas:", "").Replace("consumodecombustibles:", "").Replace("divisas:", "").Replace("ecc:", "").Replace("leyendasFisc:", "").Replace("tpe:", "").Replace("registrofiscal:", "").Replace("pagoenespecie:", "").Replace("spei:", "").Replace("valesdedespensa:", "").Replace("terceros:", "");
                            DataTable dt = dtsCFD.Tables[nodo];
                            // As in Leer_XML, Retenciones and Traslados set the flags before the
                            // skip list, which also lists Traslados.
                            if (nodo == "Retenciones")
                            {
                                retencion = true;
                                traslado = false;
                                continue;
                            }
                            if (nodo == "Traslados")
                            {
                                traslado = true;
                                retencion = false;
                                continue;
                            }
                            // A cfdi:Conceptos container is skipped, so concepts are known only
                            // from the Concepto children that follow it.
                            if (nodo == "Complemento" || (nodo == "Conceptos" && !lector.Name.Contains("valesdedespensa:")) || nodo == "ImpuestosLocales" || nodo == "Incapacidades" || nodo == "HorasExtras" || nodo == "Percepciones" || nodo == "Deducciones" || nodo == "OtrosCargos" || nodo == "Traslados")
                                continue;

                            // Reading ends here, so nothing from an addenda still present in the
                            // text reaches dtsCFD.
                            if (nodo == "detallista" || nodo == "Addenda")
                            {
                                finLectura = true;
                                break;
                            }

                            // Same renaming chain as Leer_XML, without the VehiculoUsado rules.
                            if (nodo == "DomicilioFiscal")
                                nodo = "emisor";
                            if (nodo == "RegimenFiscal")
                                nodo = "regimen";
                            if (nodo == "ExpedidoEn")
                                nodo = "Expedido";
                            if (nodo == "Domicilio")
                                nodo = "Receptor";
                            if (nodo == "iedu:instEducativas")
                                nodo = "Ciedu";
                            if (nodo == "Traslado" && lector.Name.Contains("ecc:"))
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            if (nodo == "Traslado" || (nodo == "Retencion" && !lector.Name.Contains("terceros:")))
                                nodo = "Impuestos";
                            if (nodo == "CuentaPredial" && !lector.Name.Contains("terceros:"))
                                nodo = "CcuentaPredial";
                            if (nodo == "Parte" && !lector.Name.Contains("terceros:"))
                                nodo = "Cparte";
                            if (nodo == "Incapacidad")
                                nodo = "NominaIncapacidad";
                            if (nodo == "Aerolineas")
                                nodo = "Aerolineas";
                            if (nodo == "HorasExtra")
                                nodo = "NominaHoraExtra";
                            if (nodo == "Cargo")
                                nodo = "OtrosCargos";
                            // Trace with two Cargo elements after a Concepto: the flag is already
                            // true, so the first Cargo appends row 1 after the empty seed row 0,
                            // and the second appends row 2.
                            if (nodo == "OtrosCargos")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "OtrosCargos");
                                    indice = dtsCFD.Tables["OtrosCargos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "OtrosCargos";
                            }
                            if (nodo == "Determinado")
                                nodo = "Determinados";
                            // Determinados rows follow the same seed-or-append rule.
                            if (nodo == "Determinados")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Determinados");
                                    indice = dtsCFD.Tables["Determinados"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Determinados";
                            }
                            if (nodo == "Traslado")
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            // ecc:Traslado rows follow the same rule in their own table.
                            if (nodo == "TrasladosEstadoDeCuentaCombustible")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "TrasladosEstadoDeCuentaCombustible");
                                    indice = dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "TrasladosEstadoDeCuentaCombustible";
                            }
                            if (nodo == "Leyenda")
                                nodo = "LeyendasFiscales";
                            if (nodo == "CFDIRegistroFiscal")
                                nodo = "CFDIRegistro";
                            if (nodo == "Complemento_SPEI")
                                nodo = "SPEI_Tercero";
                            if (nodo == "Ordenante")
                                nodo = "SPEI_Ordenante";
                            if (nodo == "Beneficiario")
                                nodo = "SPEI_Beneficiario";
                            if (nodo == "ValesDeDespensa")
                                nodo = "ValesDeDespensa";
                            // As in Leer_XML, there is no append branch for
                            // ValesDeDespensaConceptos, so each such concept writes into the
                            // seeded row.
                            if (nodo == "Concepto" && lector.Name.Contains("valesdedespensa:"))
                                nodo = "ValesDeDespensaConceptos";
                            if (nodo == "PorCuentadeTerceros")
                                nodo = "PorCuentadeTerceros";
                            if (nodo == "InformacionFiscalTercero")
                                nodo = "InformacionFiscalTercero";
                            if (nodo == "Parte" && lector.Name.Contains("terceros:"))
                                nodo = "Parte";
                            if (nodo == "CuentaPredial")
                                nodo = "CuentaPredialTerceros";
                            if (nodo == "InformacionAduanera" && lector.Name.Contains("terceros:"))
                                nodo = "InformacionAduaneraTerceros";
                            // If a RegimenFiscal came before the first Concepto, the flag is
                            // already true and even the first Concepto appends row 1, leaving
                            // seeded row 0 empty.
                            if (nodo == "Concepto")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Conceptos");
                                    indice = dtsCFD.Tables["Conceptos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Conceptos";
                            }
                            // regimen takes its seed row only while no repeating element has yet
                            // been seen.
                            if (nodo == "regimen")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "regimen");
                                    indice = dtsCFD.Tables["regimen"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "regimen";
                            }
                            // These rows append only once another repeating element has set the
                            // flag, because they never set it themselves.
                            if (nodo == "Deduccion" || nodo == "Percepcion" || nodo == "NominaIncapacidad" || nodo == "NominaHoraExtra" || nodo == "RetencionesLocales" || nodo == "TrasladosLocales")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, nodo);
                                    indice = dtsCFD.Tables[nodo].Rows.Count - 1; // buscando el ultimo index
                                }
                            }
                            // Each tax element appends its own row once the flag is set, and the
                            // flags from the enclosing container give its tipo.
                            if (nodo == "Impuestos")
                            {
                                if (filaSemillaUsada)
                                {
                                    Filas(dtsCFD, "Impuestos");
                                    indice = dtsCFD.Tables["Impuestos"].Rows.Count - 1; // buscando el ultimo index
                                }
                                filaSemillaUsada = true;
                                nodo = "Impuestos";
                            }
                            // As in Leer_XML, the concept row is copied into a new Ciedu row by
                            // position and then deleted, so the concept no longer appears among
                            // the Conceptos.
                            if (nodo == "ComplementoConcepto")
                            {
                                nodo = "Ciedu";
                                Filas(dtsCFD, nodo);
                                int conceptoindex = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                int ind = dtsCFD.Tables[nodo].Rows.Count - 1;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                    dtsCFD.Tables["Ciedu"].Rows[ind][ix] = dtsCFD.Tables["Conceptos"].Rows[conceptoindex][ix];
                                dtsCFD.Tables["Conceptos"].Rows[conceptoindex].Delete();
                            }
                            // The choice between zeroing the customs row and deleting the concept
                            // depends only on how many copied values are empty, not on which ones.
                            if (nodo == "InformacionAduanera")
                            {
                                nodo = "CinfoAduanera";
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                int vacios = 0, inds = 0, index = 0;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                {
                                    index = dtsCFD.Tables["CinfoAduanera"].Rows.Count - 1;
                                    indice = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                    dtsCFD.Tables["CinfoAduanera"].Rows[index][ix] = dtsCFD.Tables["Conceptos"].Rows[indice][ix];
                                    if (dtsCFD.Tables["CinfoAduanera"].Rows[index][ix].ToString() == "")
                                        vacios++;
                                    inds = index;
                                }
                                if (vacios == 6)
                                {
                                    for (int ix = 0; ix < dtsCFD.Tables["CinfoAduanera"].Columns.Count; ix++)
                                        dtsCFD.Tables["CinfoAduanera"].Rows[inds][ix] = 0;
                                }
                                else
                                    dtsCFD.Tables["Conceptos"].Rows[indice].Delete();
                            }
                            // The last concept row moves into CcuentaPredial: into the seeded row
                            // for the first cuenta predial, into a row of its own for each later one.
                            if (nodo == "CcuentaPredial")
                            {
                                nodo = "CcuentaPredial";
                                if (!dtsCFD.Tables[nodo].Rows[0].IsNull("numero"))
                                    Filas(dtsCFD, nodo);
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                // inds is the last concept row, the one the CuentaPredial element
                                // follows, and it is removed once copied.
                                int inds = dtsCFD.Tables["Conceptos"].Rows.Count - 1;
                                for (int ix = 0; ix < dtsCFD.Tables["Conceptos"].Columns.Count; ix++)
                                    dtsCFD.Tables["CcuentaPredial"].Rows[indice][ix] = dtsCFD.Tables["Conceptos"].Rows[inds][ix];
                                dtsCFD.Tables["Conceptos"].Rows[inds].Delete();
                            }
                            //recursión de seccion
                            if (dtsCFD.Tables.Contains(nodo))
                            {
                                // fila is chosen before any CinfoAduanera row is appended, so
                                // attributes go to the row just filled.
                                indice = dtsCFD.Tables[nodo].Rows.Count - 1;
                                DataRow fila = dtsCFD.Tables[nodo].Rows[indice];
                                if (nodo == "CinfoAduanera")
                                    Filas(dtsCFD, "CinfoAduanera");

                                while (lector.MoveToNextAttribute())
                                {
                                    // xmlns and xsi attributes are not data and are passed over.
                                    if (!(lector.Name.Split(':')[0] == "xmlns" || lector.Name.Split(':')[0] == "xsi"))
                                    {
                                        //En caso de ser TotalImp termina la recursion
                                        if (lector.Name == "totalImpuestosTrasladados" || lector.Name == "totalImpuestosRetenidos")
                                            break;

                                        // Skipped attributes here match Leer_XML; every other
                                        // attribute must have a column.
                                        if (nodo == "Comprobante" && lector.Name == "version" ||
                                            nodo == "Comprobante" && lector.Name == "noAprobacion" ||
                                            nodo == "Comprobante" && lector.Name == "anoAprobacion" ||
                                            (nodo == "Ciedu" && lector.Name == "version") ||
                                            (nodo == "Donatarias" && lector.Name == "version"))
                                            continue;

                                        // The tax type follows whichever container, Traslados or
                                        // Retenciones, was entered last.
                                        if (nodo == "Impuestos" && traslado) fila["tipo"] = tipo_impuesto.trasladado;
                                        if (nodo == "Impuestos" && retencion) fila["tipo"] = tipo_impuesto.retenido;

                                        string columna = lector.Name;
                                        #region

                                        // importe is stored under a section-specific column name,
                                        // as in Leer_XML.
                                        if (nodo == "Conceptos" && lector.Name == "importe")
                                            columna = "importeConcepto";
                                        if (nodo == "Impuestos" && lector.Name == "importe")
                                            columna = "importeImpuesto";
                                        // Only this parser calls validar_rfc, with the raw
                                        // Receptor rfc and the section name, before the store
                                        // below.
                                        if (nodo == "Receptor" && lector.Name == "rfc")
                                            validar_rfc(lector.Value, "Receptor");
                                        #endregion

                                        // A missing column or an unconvertible value throws and
                                        // ends the read through the catch.
                                        fila[columna] = lector.Value;

                                        // An empty Comprobante fecha becomes the current local
                                        // time minus one hour, passed through validaFecha.
                                        if (columna == "fecha" && lector.Value == "" && nodo == "Comprobante")
                                            fila[columna] = validaFecha(DateTime.Now.AddHours(-1).ToString());
                                    }
                                }
                            }
                            // Resets indice, and break returns control to the read loop.
                            indice = 0;
                            break;
                    }
                }

            }
            catch
            {
                // Only the message is set; any rows filled before the failure are left in dtsCFD.
                strMensajeDeError = "Error en la lectura para conversion, nodo no reconocible ";
            }

            // Closing the reader also ends reading of the in-memory stream.
            lector.Close();
            lector = null;
            // borrar_rows runs once more on the rows this parse produced.
            borrar_rows(dtsCFD);
        }

        /// <summary>
        /// <strong>public string Version_CFDI</strong>
        /// <para> ~ Te devuelve un string con el valor LeerAtributo.. para ser usado Visual.</para>
        /// </summary>
        /// <param name="RutaXML">Cadena string con la información en forma de xml del CFD/CFDI, string con direccion xml</param>
        /// <remarks>
        /// </remarks>
        public string Version_CFDI(string RutaXML) { return LeerAtributoXML(RutaXML, "Comprobante", "version", ""); }
    }
}
