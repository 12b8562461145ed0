/*
 * Fills tables of the shared DataSet dtsCFD with report data: one contract row, waybill header and
 * detail rows, and an additional-information row. Each adder creates a row with NewRow, sets its
 * columns and calls Rows.Add last. Errors from column assignment or Add are caught and their text
 * stored in strMensajeDeError instead of being thrown, so callers must read that field to notice a
 * failure. The remaining methods turn a file into Base64, pull quoted values out of XML text by
 * plain string search, and print a thermal ticket built from an XML file.
 */
using System;
using System.Data;
using System.IO;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using Gma.QrCodeNet.Encoding;
using Ticket_Termico;

namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {
        /// <summary>
        /// Adds the single row of the "constructor" table. While a row already exists, nothing is
        /// added and a message is set instead, so this method never leaves more than one row in
        /// that table. Text and double arguments go into the columns as given, while dates are
        /// turned into text first.
        /// </summary>
        public void agrega_constructor(string numerocontrato, string numeroobra, string ubicacionobra, string obranombre, DateTime iniciocontrato, DateTime terminocontrato, DateTime inicioestimacion, DateTime terminoestimacion, DateTime fecha, double amortizacion, string contratistanombre, string contratistapuesto, string sriodesarrollonombre, string sriodesarrollopuesto, string srioplaneacionnombre, string srioplaneacionpuesto, string sriofinanzasnombre, string sriofinanzaspuesto, double totalcontrato, double anticipo)
        {
            DataRow NewRowConstructor = null;
            if (dtsCFD.Tables["constructor"].Rows.Count == 0)
            {
                // NewRow runs before the try, so a missing "constructor" table or a failure here
                // reaches the caller rather than strMensajeDeError.
                NewRowConstructor = dtsCFD.Tables["constructor"].NewRow();
                // A missing column or a value the column type rejects throws inside this block.
                // Because Rows.Add is the last step, a failure leaves the table without a
                // half-filled row.
                try
                {
                    NewRowConstructor["numerocontrato"] = numerocontrato;
                    NewRowConstructor["numeroobra"] = numeroobra;
                    NewRowConstructor["ubicacionobra"] = ubicacionobra;
                    NewRowConstructor["obranombre"] = obranombre;
                    // DateTime.ToString() uses the current culture's general format, so the same
                    // date can be stored as different text on machines with different regional
                    // settings.
                    NewRowConstructor["iniciocontrato"] = iniciocontrato.ToString();
                    NewRowConstructor["terminocontrato"] = terminocontrato.ToString();
                    NewRowConstructor["inicioestimacion"] = inicioestimacion.ToString();
                    NewRowConstructor["terminoestimacion"] = terminoestimacion.ToString();
                    NewRowConstructor["fecha"] = fecha.ToString();
                    NewRowConstructor["contratistanombre"] = contratistanombre;
                    NewRowConstructor["contratistapuesto"] = contratistapuesto;
                    NewRowConstructor["sriodesarrollonombre"] = sriodesarrollonombre;
                    NewRowConstructor["sriodesarrollopuesto"] = sriodesarrollopuesto;
                    NewRowConstructor["srioplaneacionnombre"] = srioplaneacionnombre;
                    NewRowConstructor["srioplaneacionpuesto"] = srioplaneacionpuesto;
                    NewRowConstructor["sriofinanzasnombre"] = sriofinanzasnombre;
                    NewRowConstructor["sriofinanzaspuesto"] = sriofinanzaspuesto;
                    NewRowConstructor["amortizacion"] = amortizacion;
                    NewRowConstructor["totalcontrato"] = totalcontrato;
                    NewRowConstructor["anticipo"] = anticipo;
                    dtsCFD.Tables["constructor"].Rows.Add(NewRowConstructor);
                }
                catch (Exception f)
                {
                    strMensajeDeError = f.Message;
                }
            }
            else
            {
                // Reached whenever the table already holds a row, including on a repeated call
                // with identical data.
                strMensajeDeError = "Existe mas de una Construccion";
            }
        }

        /// <summary>
        /// Appends one row to "CartaPorte_Encabezado" on every call, with no check on rows already
        /// present. Every value is stored as text, even the amount-like ones. Some parameter names
        /// differ from their columns: Frac_tiempo goes to Frac_Tiempo, Cuota_Tonelada to
        /// CuotaTonelada, and Valor_desc to ValorDesc.
        /// </summary>
        public void agregar_CartaPorte_Enc(string rfc, string nombre, string Domicilio, string Telefono, string Servicio, string Frac_tiempo, string Clase, string Cuota_Tonelada, string Valor_desc, string Operador, string SICOFI, string Destino, string Observacion)
        {
            DataRow filaEncabezado = null;
            // This line is outside the try, so an error while creating the row is not captured in
            // strMensajeDeError.
            filaEncabezado = dtsCFD.Tables["CartaPorte_Encabezado"].NewRow();
            try
            {
                filaEncabezado["rfc"] = rfc;
                filaEncabezado["nombre"] = nombre;
                filaEncabezado["Domicilio"] = Domicilio;
                filaEncabezado["Telefono"] = Telefono;
                filaEncabezado["Servicio"] = Servicio;
                filaEncabezado["Frac_Tiempo"] = Frac_tiempo;
                filaEncabezado["Clase"] = Clase;
                filaEncabezado["CuotaTonelada"] = Cuota_Tonelada;
                filaEncabezado["ValorDesc"] = Valor_desc;
                filaEncabezado["Operador"] = Operador;
                filaEncabezado["SICOFI"] = SICOFI;
                filaEncabezado["Destino"] = Destino;
                filaEncabezado["Observacion"] = Observacion;


                // Add runs only after every column is set. An exception in any assignment above
                // skips it, and the header table stays unchanged.
                dtsCFD.Tables["CartaPorte_Encabezado"].Rows.Add(filaEncabezado);
            }
            catch (Exception f)
            {
                strMensajeDeError = f.Message;
            }

        }

        /// <summary>
        /// Appends one detail row to "CartaPorte_Detalle" per call, so a waybill with three
        /// packages needs three calls. Weight and volume arrive as strings and are stored without
        /// being parsed.
        /// </summary>
        public void agregar_CartaPorte_Det(string Numero, string Embalaje, string Contenido, string Peso,  string M3, string Peso_Est)
        {
            DataRow filaDetalle = null;
            filaDetalle = dtsCFD.Tables["CartaPorte_Detalle"].NewRow();
            try
            {
                filaDetalle["Numero"] = Numero;
                filaDetalle["Embalaje"] = Embalaje;
                filaDetalle["Contenido"] = Contenido;
                filaDetalle["Peso"] = Peso;
                filaDetalle["M3"] = M3;
                filaDetalle["Peso_Est"] = Peso_Est;
            
                dtsCFD.Tables["CartaPorte_Detalle"].Rows.Add(filaDetalle);
            }
            catch (Exception f)
            {
                strMensajeDeError = f.Message;
            }

        }

        /// <summary>
        /// Shorter overload for callers without trade name, CURP or slogan. It forwards to the full
        /// overload with those three set to empty strings and Propina set to 1.
        /// </summary>
        public void agregar_informacionAdicional(string Observacion, 
                                                 string TelEmpresa, 
                                                 string EMailEmpresa,
                                                 string TelCliente,                                                  
                                                 string EMailCliente, 
                                                 string BancoPago, 
                                                 string Leyenda, 
                                                 string PagWebEmpresa,                                                  
                                                 string TipoComprobante, 
                                                 string LeyendaPagare, 
                                                 bool Idioma ) 
        {
            // Argument order must follow the full overload. The three empty strings fill
            // NombreComercial, CURPEmpresa and EsloganEmpresa, and the 1 fills Propina.
            agregar_informacionAdicional(Observacion, "", "", "", TelEmpresa, EMailEmpresa, 
                                          TelCliente, EMailCliente, BancoPago, 
                                          Leyenda, PagWebEmpresa,  TipoComprobante, LeyendaPagare, 
                                          1,  Idioma);

        }

        /// <summary>
        /// Appends one row to "Observaciones" per call. Strings are stored as given, Idioma as a
        /// bool and Propina as a double. As in the other adders, the row is added only after every
        /// column is set.
        /// </summary>
        public void agregar_informacionAdicional(string Observacion,
                                                 string NombreComercial,
                                                 string CURPEmpresa,
                                                 string EsloganEmpresa,
                                                 string TelEmpresa,
                                                 string EMailEmpresa,
                                                 string TelCliente,
                                                 string EMailCliente,
                                                 string BancoPago,
                                                 string Leyenda,
                                                 string PagWebEmpresa,
                                                 string TipoComprobante,
                                                 string LeyendaPagare,
                                                 double Propina,
                                                 bool Idioma)
        {
            // Created outside the try, so a missing "Observaciones" table surfaces as an exception
            // to the caller.
            DataRow filaObservaciones = dtsCFD.Tables["Observaciones"].NewRow();
            try
            {
                filaObservaciones["Observacion"] = Observacion;
                filaObservaciones["NombreComercial"] = NombreComercial;
                filaObservaciones["CURP"] = CURPEmpresa;
                filaObservaciones["Eslogan"] = EsloganEmpresa;
                filaObservaciones["TelEmpresa"] = TelEmpresa;
                filaObservaciones["EMailEmpresa"] = EMailEmpresa;
                filaObservaciones["TelCliente"] = TelCliente;
                filaObservaciones["EMailCliente"] = EMailCliente;
                filaObservaciones["BancoPago"] = BancoPago;
                filaObservaciones["Leyenda"] = Leyenda;
                filaObservaciones["PagWebEmpresa"] = PagWebEmpresa;
                filaObservaciones["TipoComprobante"] = TipoComprobante;
                filaObservaciones["LeyendaPagare"] = LeyendaPagare;
                filaObservaciones["Idioma"] = Idioma;
                filaObservaciones["Propina"] = Propina;
                dtsCFD.Tables["Observaciones"].Rows.Add(filaObservaciones);
            }
            catch (Exception f)
            {
                strMensajeDeError = f.Message;
            }
        }

        /// <summary>
        /// Returns the file's bytes as Base64 text, where every 3 bytes become 4 characters; a
        /// 3-byte file gives 4 characters. A missing path returns an empty string and sets
        /// strMensajeDeError. Read errors after the existence check are not caught here.
        /// </summary>
        public string obtenerB64(string ruta_archivo) {

            // File.Exists also returns false for a null or empty path, so those inputs take the
            // empty-result branch.
            if (System.IO.File.Exists(ruta_archivo))
            {
                byte[] bytes = File.ReadAllBytes(ruta_archivo);    
                return Convert.ToBase64String(bytes);
            }
            else {
                strMensajeDeError = "No existe la ruta del archivo a convertir";
                return "";
            }      

        }

        public string obtener_datoTxt(string dato, string xml) 
        {
            // Finds the first occurrence of dato and skips it plus two characters, so dato is
            // expected to end just before an '="' pair. Example: for dato "Rfc" in 'Rfc="ABC"',
            // index lands on 'A'. If dato is absent, an empty string is returned.
            int posicion = xml.IndexOf(dato);
            // IndexOf finds dato anywhere in the text, including inside a longer attribute name or
            // a value. For that reason dato must be specific enough that its first match is the
            // intended attribute.
            if (posicion < 0)
            {
                return "";
            }
            int index = posicion + dato.Length + 2;
            Boolean TerminarCiclo = true;
            string valor = "";

            // Copies characters one at a time until the next double quote. With no closing quote
            // before the end of xml, indexing past the end throws, because the loop has no length
            // check.
            while (TerminarCiclo) 
            {
                string caracter = xml[index].ToString();
                // Code point 34 gives the double-quote string that ends the value.
                string comillaDoble = char.ConvertFromUtf32(34);

                if (caracter == comillaDoble)
                {
                    TerminarCiclo = false;
                }
                else 
                {
                    valor = valor + xml[index];
                    index = index + 1;
                }
            }

            return valor;

        }

        /// <summary>
        /// Returns the values of the first two occurrences of dato. For example, xml 'Rfc="A" x
        /// Rfc="B"' with dato "Rfc" gives {"A","B"}, and with only one occurrence it gives
        /// {"A",""}.
        /// </summary>
        public string[] obtener_datoTxt(string dato, string xml, bool rfc)
        {
            // Same start rule as the single-value overload: dato must be followed by two
            // characters such as '="' before the value. If dato is absent, both values are empty.
            int posicion = xml.IndexOf(dato);
            if (posicion < 0)
            {
                return new string[] { "", "" };
            }
            // Same two-character skip as the single-value overload. An absent dato was already
            // handled above, so posicion is valid here.
            int index = posicion + dato.Length + 2;
            Boolean TerminarCiclo = true;
            string valor = "";
            string[] Resultado = new string[2];

            while (TerminarCiclo)
            {
                string caracter = xml[index].ToString();
                string comillaDoble = char.ConvertFromUtf32(34);

                if (caracter == comillaDoble)
                {
                    TerminarCiclo = false;
                }
                else
                {
                    valor = valor + xml[index];
                    index = index + 1;
                }
            }
            // index now points at the closing quote of the first value, and the search below
            // starts from there.
            Resultado[0] = valor;


            // The second search starts at the closing quote of the first value, so it returns the
            // next occurrence of dato after it. If no second occurrence exists, the second value
            // is empty.
            int posicionSegunda = xml.IndexOf(dato, index);
            if (posicionSegunda < 0)
            {
                Resultado[1] = "";
                return Resultado;
            }
            // This start offset needs the same '="' layout after the second occurrence.
            int indexSegundo = posicionSegunda + dato.Length + 2;
            TerminarCiclo = true;
            valor = "";
             
            // Same copy loop as before. It also throws if the second value has no closing quote.
            while (TerminarCiclo)
            {
                string caracter = xml[indexSegundo].ToString();
                string comillaDoble = char.ConvertFromUtf32(34);

                if (caracter == comillaDoble)
                {
                    TerminarCiclo = false;
                }
                else
                {
                    valor = valor + xml[indexSegundo];
                    indexSegundo = indexSegundo + 1;
                }
            }
            Resultado[1] = valor;
            return Resultado;

        }

        /// <summary>
        /// Builds a Ticket, fills it from the XML file through Inicia_dsCFDI_Ticket and only then
        /// sends it to the printer named by Impresora. That order matters, because printing an
        /// unfilled Ticket would skip the XML data.
        /// </summary>
        public void Imprimir_Ticket(string ruta_xml, string Impresora) 
        {
            Ticket_Termico.Ticket MiTicket = new Ticket();
            Inicia_dsCFDI_Ticket(ruta_xml, MiTicket, 20, 100);
            MiTicket.ImprimeTicketTermico(Impresora);

        }

    }
}
