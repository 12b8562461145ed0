/*
 * Assembles, seals and stamps electronic invoice XML for the partial GeneraCFDI class. A layout
 * text is parsed record by record into calls that build the document through _xmlWrite.
 * GenerarXMLBase64 then closes and reloads that stream, inserts the payroll complement when
 * present, derives the original chain with an embedded XSLT, signs it with the private key and
 * writes the seal into the Sello attribute of _xml. TimbrarCfdiCadena sends the sealed XML in
 * Base64 to a SOAP service and reads the stamp attributes from the reply with plain string
 * searches. All steps share _mensajeError and _codigoError, and many methods return at once when
 * _mensajeError is not empty, so an early failure stops the later steps.
 */
using System;
using System.Data;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Xml.Xsl;

using RENRIREX.WSGeneraCFDI;
using RVCertificados;
using System.IO;
using System.Text.RegularExpressions;

namespace CYVEVIK
{
	public partial class GeneraCFDI
	{
		#region Metodos del Objeto
		
		/// <summary>
		/// Spells an amount in Spanish capitals by splitting the integer part into four three-digit
		/// groups and appending the two cent digits. TipoMoneda 1, 2 and 3 add peso, dollar and
		/// euro wording in parentheses; any other value returns the bare words. Any exception is
		/// caught, sets _mensajeError and yields an empty string.
		/// </summary>
		public string NumeroALetras(double Importe, int TipoMoneda)
		{
			// Declaración de variables.

			try
			{
				// Each index is the number plus one, so Unidades[D + 1] gives the word for 0 to
				// 29. Slot 1 is empty so a zero remainder adds no unit word, and slot 0 is never
				// read.
				string[] Unidades = new string[31];
				Unidades[1] = "";
				Unidades[2] = "UN";
				Unidades[3] = "DOS";
				Unidades[4] = "TRES";
				Unidades[5] = "CUATRO";
				Unidades[6] = "CINCO";
				Unidades[7] = "SEIS";
				Unidades[8] = "SIETE";
				Unidades[9] = "OCHO";
				Unidades[10] = "NUEVE";
				Unidades[11] = "DIEZ";
				Unidades[12] = "ONCE";
				Unidades[13] = "DOCE";
				Unidades[14] = "TRECE";
				Unidades[15] = "CATORCE";
				Unidades[16] = "QUINCE";
				Unidades[17] = "DIECISEIS";
				Unidades[18] = "DIECISIETE";
				Unidades[19] = "DIECIOCHO";
				Unidades[20] = "DIECINUEVE";
				Unidades[21] = "VEINTE";
				Unidades[22] = "VEINTIUN";
				Unidades[23] = "VEINTIDOS";
				Unidades[24] = "VEINTITRES";
				Unidades[25] = "VEINTICUATRO";
				Unidades[26] = "VEINTICINCO";
				Unidades[27] = "VEINTISEIS";
				Unidades[28] = "VEINTISIETE";
				Unidades[29] = "VEINTIOCHO";
				Unidades[30] = "VEINTINUEVE";
				// Only indexes 3 to 9 are reached, because two-digit values below 30 are taken
				// from Unidades instead.
				string[] Decenas = new string[10];
				Decenas[1] = " ";
				Decenas[2] = " ";
				Decenas[3] = "TREINTA";
				Decenas[4] = "CUARENTA";
				Decenas[5] = "CINCUENTA";
				Decenas[6] = "SESENTA";
				Decenas[7] = "SETENTA";
				Decenas[8] = "OCHENTA";
				Decenas[9] = "NOVENTA";
				// Centenas[1] is the bare form; the group code appends TO when tens or units
				// follow, giving CIENTO.
				string[] Centenas = new string[10];
				Centenas[1] = "CIEN";
				Centenas[2] = "DOSCIENTOS";
				Centenas[3] = "TRESCIENTOS";
				Centenas[4] = "CUATROCIENTOS";
				Centenas[5] = "QUINIENTOS";
				Centenas[6] = "SEISCIENTOS";
				Centenas[7] = "SETECIENTOS";
				Centenas[8] = "OCHOCIENTOS";
				Centenas[9] = "NOVECIENTOS";
				// Suffix per group, from the top group (index 1) down to the units group (index
				// 4), which gets none. Index 2 later gets ES appended unless that group is exactly
				// one.
				string[] Miles = new string[5];
				Miles[1] = " MIL ";
				Miles[2] = " MILLON";
				Miles[3] = " MIL ";
				Miles[4] = "";
				string textoCentavos = null;
				string Resultado = null;
				double CentavosDouble = 0;
				double valor = 0;
				int i = 0;
				int C = 0;
				int D = 0;
				int U = 0;
				int DU = 0;
				double[] ListaConvertir = new double[5];
				textoCentavos = string.Format("{0:0.00}", Importe); //Esto se hace para convertir a cadena de texto.
				// Keeps the two digits after the dot that the 0.00 format produced. Example:
				// 1234.56 gives "56".
				textoCentavos = textoCentavos.Substring(textoCentavos.IndexOf(".") + 1, 2);
				//CODIGO PARA CALCULAR LA CANTIDAD CORRESPONDIENTE A LOS CENTAVOS
				CentavosDouble = double.Parse(textoCentavos);
				Resultado = "";
				valor = Importe;
				if (valor == 0)
					Resultado = "CERO";
				else
				{
					// Fills the groups from the right: each pass keeps the remainder below 1000
					// and divides the rest by 1000. For 1234.56, group 4 becomes 234.56 and group
					// 3 becomes 1, while groups 1 and 2 stay 0. Only four groups exist, so
					// anything left in valor after four passes is not spelled.
					i = 4;
					while (i > 0)
					{
						ListaConvertir[i] = valor - (int)(valor / 1000) * 1000;
						valor = (valor - ListaConvertir[i]) / 1000;
						i--;
					}
					// Walks the groups from highest to lowest; a zero group adds nothing, not even
					// its suffix.
					i = 1;
					while (i <= 4)
					{
						if (ListaConvertir[i] > 0)
						{
							// C is the hundreds digit, D the last two digits with the fraction
							// dropped by the int cast, U the units and DU the tens. For 234.56: C
							// = 2, D = 34, U = 4, DU = 3.
							C = (int)(ListaConvertir[i] / 100);
							D = (int)(ListaConvertir[i]) - (C * 100);
							U = D - ((D / 10) * 10);
							DU = D / 10;
							if (C > 0)
							{
								Resultado += Centenas[C];
								if ((C == 1) & (D > 0))
									Resultado += "TO";
								Resultado += " ";
							}
							// Below 30 one word covers the whole pair; from 30 up the tens and
							// units are joined with Y, so 34 gives TREINTA Y CUATRO.
							if (D < 30)
								Resultado += Unidades[D + 1];
							else
							{
								Resultado += Decenas[DU];
								if (U > 0)
									Resultado = Resultado + " Y " + Unidades[U + 1];
							}
							// In the last group a trailing 1 reads UNO and 21 reads VEINTIUNO; 11
							// is excluded by its tens digit of 1 and stays ONCE.
							if (i == 4 & U == 1 & DU != 1)
								Resultado += "O";
							Resultado += Miles[i];
							// The millions group takes the plural MILLONES unless it equals
							// exactly 1, which gives UN MILLON.
							if (i == 2)
							{
								if (ListaConvertir[i] == 1)
									Resultado += " ";
								else
									Resultado += "ES ";
							}
						}
						i++;
					}
				}
				string Cent = null;
				Cent = string.Format("{0:00}", CentavosDouble);
				// Worked example: 1234.56 with TipoMoneda 1 returns (UN MIL DOSCIENTOS TREINTA Y
				// CUATRO PESOS 56/100 M.N.).
				switch (TipoMoneda)
				{
					case 2: return ("(" + Resultado + " DOLARES AMERICANOS " + Cent + "/100 USD.)");
					case 1: return ("(" + Resultado + " PESOS " + Cent + "/100 M.N.)");
					case 3: return ("(" + Resultado + " EUROS " + Cent + "/100 EUROS.)");
					default: return Resultado;
				}
			}
			catch
			{
				// Any failure ends here, not only a long amount; the caller gets an empty string
				// and the message, and _codigoError is not changed.
				_mensajeError = "El importe total tiene una cantidad demasiado largo";
				return "";
			}
		}
		/// <summary>Genera el XML concatenando strings</summary>
		/// <param name="llaveBase64">El certificado de sello en Base64.</param>
		/// <param name="clave_llave">Contraseña de la llave privada con la que se generará el sello.</param>
		public void GenerarXMLBase64(string llaveBase64, string clave_llave)
		{
			// Closes any open complement nodes; when a complement was added, its wrapper element
			// is closed here too, before the root element is closed below.
			if (_mensajeError != "") return;

			if(_agregadoComplemento)
			{
				CerrarNodosComplemento();
				_xmlWrite.WriteEndElement();
			}
			else
			{
				CerrarNodosComplemento();
			}
			if (_mensajeError != "") return;
			// Closes the root element and flushes, so that _memory holds the whole document before
			// it is rewound and parsed.
			_xmlWrite.WriteEndElement();
			_xmlWrite.Flush();

			#region Validaciones XSD
			// Rewinds the stream the writer filled; without this, Load would start at the end and
			// find no content.
			_memory.Seek(0, SeekOrigin.Begin);

			XmlDocument elDoc = new XmlDocument();

			try
			{
				// Parsing the written bytes reports malformed output as code 507. It also gives a
				// DOM that the payroll complement can be inserted into.
				elDoc.Load(_memory);
			}
			catch (Exception ex)
			{
				_mensajeError = "Error al generar el XML:" + ex.Message;
				_codigoError = 507;
				return;
			}
			// The payroll complement is built apart from the writer. Errors already collected in
			// Esquema stop the process. Otherwise the text from GenerarXML is parsed as a fragment
			// and appended under cfdi:Complemento, and that element is created in the root
			// namespace when no other complement added one.
			if (_agregadoNomina12)
			{
				if (Esquema.Errores.Mensajes.Count > 0)
				{
					_codigoError = 50;
					_mensajeError = Esquema.Errores.Mensajes[0];
					return;
				}
				XmlDocumentFragment xfrag = elDoc.CreateDocumentFragment();
				xfrag.InnerXml = GenerarXML();

				if (_agregadoComplemento)
					elDoc.DocumentElement["cfdi:Complemento"].AppendChild(xfrag);
				else
				{
					XmlNode newElem = elDoc.CreateNode(XmlNodeType.Element,
					"cfdi:Complemento", elDoc.DocumentElement.NamespaceURI);

					newElem.AppendChild(xfrag);

					elDoc.DocumentElement.AppendChild(newElem);
				}

				// Schema messages found after the insertion set code 50 and are appended one per
				// line, but processing goes on to the validator.
				if (Esquema.Errores.Mensajes.Count > 0)
				{
					_codigoError = 50;
					foreach (string error in Esquema.Errores.Mensajes)
					{
						_mensajeError = _mensajeError + error + Environment.NewLine;
					}
				}
			}

			// From here on the work is done on the string copy; the DOM is kept only to build the
			// original chain.
			_xml = elDoc.InnerXml;
			XSDTraductor.clsObjetos.XSDAdmin validador = new XSDTraductor.clsObjetos.XSDAdmin();

			// Any validator messages are appended to the error text and skip the whole sealing
			// branch, leaving _xml unsealed.
			if (validador.Errores.Mensajes.Count > 0)
			{
				foreach (string error in validador.Errores.Mensajes)
				{
					_mensajeError = _mensajeError + error + "\n";
				}
			}
			else
			{
				#endregion

				// The addenda text replaces the closing root tag outright, so it must carry that
				// closing tag itself for the result to stay well-formed.
				if (!string.IsNullOrEmpty(_Addenda)) _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda);
				// Removes payroll elements that were written empty, matching the self-closing form
				// that InnerXml produces.
				_xml = _xml.Replace("<nomina12:OtrosPagos />", "");
				_xml = _xml.Replace("<nomina12:Incapacidades />", "");
				_xml = _xml.Replace("<nomina12:Deducciones />", "");
				_xml = _xml.Replace("<nomina12:Percepciones />", "");

				_memory.Seek(0, SeekOrigin.Begin);

				// The original chain comes from the DOM, so it does not see the addenda or the
				// empty-element removals made on the string above.
				GenerarCO(elDoc.DocumentElement);

				// An empty chain is taken as a failure of GenerarCO, and the error fields are left
				// as it set them.
				if (_cadenaOriginal == "") return;

				// Every run of whitespace, newlines included, becomes one space in the stored XML.
				_xml = System.Text.RegularExpressions.Regex.Replace(_xml, @"\s+", " "); //Solo uno blancos
				_xml = System.Text.RegularExpressions.Regex.Replace(_xml, @"", "");
				if (_mensajeError != "") return;

				// The seal replaces the value of the first Sello attribute in the string, which
				// must already exist. On any seal error _xml is cleared, so no unsigned document
				// is returned.
				GenerarSello(llaveBase64, clave_llave);
				if (_mensajeError == "")
					_xml = remplazaValorXML(_xml, "Sello", "", _sello);
				else
					_xml = "";
			}
		}
		/// <summary>
		/// Reads the private key file at rutaLlave and passes it on in Base64. A read failure sets
		/// code 500 and stops before any XML node is closed.
		/// </summary>
		public void GeneraXML(string rutaLlave, string clave_llave)
		{
			if (_mensajeError != "")
			{ return; }

			byte[] rawCert;
			string llave64;

			try
			{
				rawCert = System.IO.File.ReadAllBytes(rutaLlave);
				llave64 = Convert.ToBase64String(rawCert);
			}
			catch (Exception ex)
			{
				_mensajeError = ex.Message;
				_codigoError = 500;
				return;
			}

			GenerarXMLBase64(llave64, clave_llave);
		}
		/// <summary>Vuelve a timbrar un cfdi con un nuevo certificado.</summary>
		/// <param name="xml">El cfdi que se quiere volver a sellar en string.</param>
		/// <param name="certificadoBase64">El número del certificado en formato Base64.</param>
		/// <param name="llaveBase64">El certificado de sello en Base64.</param>
		/// <param name="clave_llave">Contraseña de la llave privada con la que se generará el sello.</param>
		/// <param name="rutaXslt">La ruta donde se encuentra el XSLT que contiene la cadena original que se utilizará para resellar el cfdi. El XSLT es el propociando por el SAT o el del PAC.</param>
		public void ResellarXMLBase64(string xml, string certificadoBase64, string llaveBase64, string clave_llave, string rutaXslt)
		{
			// Re-signs an XML string. Serie, Folio and Fecha are copied from the Comprobante
			// element, or left empty when absent. The chain is then rebuilt with the embedded
			// XSLT, and the new seal overwrites Sello.
			if (_mensajeError != "") return;

			_serie = leerValorXML(xml, "Serie", "Comprobante", "");
			_folio = leerValorXML(xml, "Folio", "Comprobante", "");
			_fechaEmision = leerValorXML(xml, "Fecha", "Comprobante", "");

			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));

			// The chain is derived from the XML as received, before the whitespace collapse and
			// addenda below change the string.
			GenerarCO(ms);
			if (_cadenaOriginal == "") return;

			xml = System.Text.RegularExpressions.Regex.Replace(xml, @"\s+", " "); //Solo uno blancos
			xml = System.Text.RegularExpressions.Regex.Replace(xml, @"", "");

			_xml = xml;
			if (!string.IsNullOrEmpty(_Addenda)) _xml = _xml.Replace("</cfdi:Comprobante>", _Addenda);

			// validaCertificado runs after the addenda is attached and before signing; any message
			// it sets prevents the seal.
			validaCertificado(certificadoBase64);
			if (_mensajeError != "") return;

			GenerarSello(llaveBase64, clave_llave);

			if (_mensajeError == "")
            {
				_xml = remplazaValorXML(_xml, "Sello", "", _sello);
            }
			else
            {
				_xml = "";
            }
		}
		/// <summary>
		/// Entry point for a stream. The stream is read from its current position, so the caller
		/// must pass one positioned at the start.
		/// </summary>
		public void GenerarCO(Stream xml)
		{
			XmlReader read = XmlReader.Create(xml);
			GenerarCO(read);

		}
		/// <summary>
		/// Wraps a DOM node so that a document already in memory can be transformed without
		/// serializing it.
		/// </summary>
		private void GenerarCO(XmlNode xml)
		{
			XmlReader read = new XmlNodeReader(xml);
			GenerarCO(read);
		}
		/// <summary>
		/// Applies the XSLT stored in the project resources to the reader and stores the text
		/// result in _cadenaOriginal. A failure sets code 501 and leaves _cadenaOriginal as it was.
		/// </summary>
		private void GenerarCO(XmlReader read)
		{
			if (_mensajeError != "") return;

			MemoryStream mem = new MemoryStream();
			mem.Seek(0, SeekOrigin.Begin);

			XslCompiledTransform xslt = new XslCompiledTransform();

			XsltArgumentList param = new XsltArgumentList();

			//Se utiliza un StringReader para trabajar con el XSLT como un string y no depender d un archivo externo
			//Se estandariza en utf-8
			try
			{
				StringReader sr = new StringReader(CYVEVIK.Properties.Resources.cadenaoriginal_3_3); //parece char pero es string
				XmlReader xsltXML = XmlReader.Create(sr); //Contiene el XSLT como strin
				xslt.Load(xsltXML); //Carga el XML que contiene el XSLT
				xslt.Transform(read, param, mem); //Con la transformación se obtiene la cadena original y se almacena como un array de bytes en MemoryStream
				byte[] byteArray = mem.ToArray(); //De MemoryStream hace un Array de Bytes
				// Drops the first three bytes. Output shorter than three bytes makes the length
				// negative, which throws and is reported as error 501.
				byte[] nuevoArray = new byte[byteArray.Length - 3]; //El nuevo Array de bytes sin el BOM

				for (int origen = 3, destino = 0; origen < byteArray.Length; origen++, destino++)
					nuevoArray[destino] = byteArray[origen];

				_cadenaOriginal = Encoding.UTF8.GetString(nuevoArray);
			}
			catch (Exception ex)
			{
				_codigoError = 501;
				_mensajeError = "Error al generar la cadena original:" + ex.Message;
			}
			// The cleanup runs after both success and failure, because the catch does not rethrow.
			mem.Dispose();
			read = null;
			xslt = null;
			param = null;
			GC.Collect();
		}

		/// <summary>
		/// Builds the stamp chain for 3.3 documents: the values are joined by single pipes between
		/// a leading and a trailing double pipe, as in
		/// ||Version|UUID|FechaTimbrado|RfcProvCertif|SelloCFD|NoCertificadoSAT||. Each value is
		/// read through LeerValorXML, so a missing attribute leaves its field empty and sets error
		/// 502.
		/// </summary>
		private void generaCadenaTimbre33(string xmlTimbrado)
		{
			_cadenaTimbre = "||" + LeerValorXML(xmlTimbrado, "Version", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "UUID", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "FechaTimbrado", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "RfcProvCertif", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "SelloCFD", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "NoCertificadoSAT", "TimbreFiscalDigital") + "||";
		}
		/// <summary>
		/// Variant for other versions: it reads lowercase attribute names and omits RfcProvCertif,
		/// giving five fields instead of six.
		/// </summary>
		private void generaCadenaTimbre(string xmlTimbrado)
		{
			_cadenaTimbre = "||" + LeerValorXML(xmlTimbrado, "version", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "UUID", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "FechaTimbrado", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "selloCFD", "TimbreFiscalDigital");
			_cadenaTimbre = _cadenaTimbre + "|" + LeerValorXML(xmlTimbrado, "noCertificadoSAT", "TimbreFiscalDigital") + "||";
		}

		/// <summary>Genera el sello digital de un CFDI o documento que requiera sello del SAT</summary>
		/// <param name="llave64">String que contiene la llave del certificado en Base64</param>
		/// <param name="password">Contraseña de la llave</param>
		public void GenerarSello(string llave64, string password)
		{
			// _base64Cert must be filled beforehand and _cadenaOriginal must hold the chain to
			// sign. These emptiness checks set a message but no _codigoError.
			if (_base64Cert == "")
			{
				_mensajeError = "Certificado en base 64 esta vacio.";
				return;
			}

			if (llave64 == "")
			{
				_mensajeError = "La llave en base 64 esta vacio.";
				return;
			}
			
			RVCertificados.LlavePrivada llave = new RVCertificados.LlavePrivada();

			byte[] rawLlave;
			// A null key passes the empty check and FromBase64String throws, and malformed Base64
			// throws FormatException; neither is caught here.
			rawLlave = System.Convert.FromBase64String(llave64);

			llave.cargarLlave(rawLlave, password);

			if (llave.MensajeDeError != "")
			{
				_codigoError = 502;
				_mensajeError = llave.MensajeDeError;
				return;
			}

			// A false result from validaCertKey stops the method before signing; this method sets
			// no message of its own for that case.
			if (!validaCertKey(_base64Cert, llave64, password)) return;

			// The seal is computed over _cadenaOriginal. Signing problems are read from the same
			// MensajeDeError property as loading problems, and both are reported under code 502.
			_sello = llave.sellarCadenaSha256(_cadenaOriginal);

			if (llave.MensajeDeError != "")
			{
				_codigoError = 502;
				_mensajeError = llave.MensajeDeError;
			}
		}
		/// <summary>Escribe en el disco el CFDI en formato XML</summary>
		/// <param name="xml">Contiene el string del CFDI en formato XML</param>
		/// <param name="rutaArchivo">Ruta del directorio de salida</param>
		/// <param name="nombreArchivo">Nombre del archivo</param>
		/// <remarks></remarks>
		public void EscribirXML(string xml, string rutaArchivo, string nombreArchivo)
		{
			// XmlResolver is null, so no external resources are fetched while loading. LoadXml
			// sits outside the try, so malformed XML throws to the caller instead of setting code
			// 1.
			XmlDocument elDoc = new XmlDocument();
			elDoc.XmlResolver = null;
			elDoc.LoadXml(xml);
			try
			{
				// Any .xml in the name is removed before one is appended, so both factura and
				// factura.xml are saved as factura.xml inside rutaArchivo.
				elDoc.Save(rutaArchivo + "\\" + nombreArchivo.Replace(".xml", "") + ".xml");
			}
			catch (Exception e)
			{
				_codigoError = 1;
				_mensajeError = e.Message + ". No se especificó el nombre del archivo .xml o la ruta de salida es incorrecta.";
			}
		}
		/// <summary>Lee un archivo Layout y llama al método LeerLayout</summary>
		/// <param name="rutaArchivo">Ruta del archivo del Layout.</param>
		/// <param name="rutaCertificado">Ruta del archivo del certificado.</param>
		public void LeerLayoutArchivo(string rutaArchivo, string rutaCertificado)
		{
			// Checks in order that the layout path exists (509) and that the certificate file is
			// readable (503). The layout read itself is unguarded, so its exceptions reach the
			// caller.
			if (_mensajeError != "") return;

			_rutaLayout = rutaArchivo;

			if (File.Exists(_rutaLayout) == false)
			{
				_codigoError = 509;
				_mensajeError = "La ruta del archivo no existe";
				return;
			}
			string base64;
			
			byte[] rawCert;
			try
			{
				rawCert = File.ReadAllBytes(rutaCertificado);
				base64 = Convert.ToBase64String(rawCert);
			}
			catch (Exception ex)
			{
				_codigoError = 503;
				_mensajeError = "Error al leer el certificado:" + ex.Message;
				return;
			}
			
			string Layout = System.IO.File.ReadAllText(_rutaLayout);
			
			LeerLayout(Layout, base64);
		}
		
		/// <summary>
		///     Lee,valida y genera un CFFDI del tipo que se indique a travéz de un arcivo tipo txt de texto plano o en su
		///     defecto del texto acompañado de un delimitador.
		/// </summary>
		/// <param name="TextoLayout">Contiene el texto con las indicaciones de la generación del CFDI.</param>
		/// <param name="CertificadoBase64">Se acompaña de un string con el certificado codificado en Base64.</param>
		public void LeerLayout(string TextoLayout, string CertificadoBase64)
		{
			// The whole text is flattened to one line, so records are told apart only by the [
			// that opens each tag, and fields only by |.
			if (_mensajeError != "") return;
			agregarCertificadoBase64(CertificadoBase64);

			TextoLayout = Regex.Replace(TextoLayout, @"[\r\n]", " ");
			TextoLayout = Regex.Replace(TextoLayout, @"\s+", " ");

			#region Divide en registros por "["
			// Splitting on [ leaves each record as Tag]|field1|field2 and so on. For example,
			// [Emisor]|A|B|C gives campos Emisor], A, B and C, and the switch rebuilds the tag as
			// [Emisor]. A [ inside a field value would start a new record.
			string[] registros = TextoLayout.Split('[');
			for (int conta = 0; conta < registros.Length; conta++) //recorre hasta el número de registros.
			{
				// Stops once any record has set an error, including an unknown tag reported on the
				// previous pass.
				if (_mensajeError != "") return;
				string[] campos = registros[conta].Trim().Split('|');

				// Segments with no tag text, such as the text before the first [, are skipped.
				if (campos[0].Replace("ï»¿", "").Trim() == "") continue;
				int pos = campos.Length - 1;
				campos[pos] = campos[pos].Replace("\n", string.Empty);
				campos[pos] = campos[pos].Replace("\r", string.Empty);

				#endregion

				// Number fields use double.Parse and int.Parse with the current culture. A bad
				// number or a record with too few fields throws, and the catch below reports it as
				// 504.
				try
				{
					switch ("[" + campos[0].Trim().TrimEnd())
					{
						case "[Comprobante_33]":
							agregarComprobante33(
									campos[1], campos[2], campos[3], campos[4], campos[5],
									System.Convert.ToDouble(campos[6]), System.Convert.ToDouble(campos[7]), campos[8], campos[9], System.Convert.ToDouble(campos[10]),
									campos[11], campos[12], campos[13], campos[14]);
							break;

						case "[CfdiRelacionados]":
							agregarCfdiRelacionados(campos[1]);
							break;

						case "[CfdiRelacionado]":
							agregarCfdiRelacionado(campos[1]);
							break;

						case "[Emisor]":
							agregarEmisor(campos[1], campos[2], campos[3]);
							break;

						case "[Receptor]":
							//En la versión web v2 no llega correo.
							agregarReceptor(campos[1], campos[2], campos[3], campos[4], campos[5]);
							// The mail field is optional and is read only when a seventh field
							// exists.
							if (campos.Length > 6) { _correo = campos[6]; }
							break;

						case "[Concepto]":
							agregarConcepto(campos[1], campos[2], double.Parse(campos[3]), campos[4], campos[5]
								, campos[6], double.Parse(campos[7]), double.Parse(campos[8]), double.Parse(campos[9]));
							break;

						case "[Concepto_InformacionAduanera]":
							agregarConceptoIA(campos[1], campos[2], double.Parse(campos[3]), campos[4], campos[5]
								, campos[6], double.Parse(campos[7]), double.Parse(campos[8]), double.Parse(campos[9])
								, campos[10]);
							break;
						case "[Concepto_ImpuestoTraslado]":
							agregarImpuestoConceptoTraslado(double.Parse(campos[1]), campos[2], campos[3], double.Parse(campos[4]), double.Parse(campos[5]));
							break;
						case "[Concepto_ImpuestoRetencion]":
							agregarImpuestoConceptoRetenido(double.Parse(campos[1]), campos[2], campos[3], double.Parse(campos[4]), double.Parse(campos[5]));
							break;
						// Alternate spelling of the customs tag; both spellings call
						// agregarConceptoIA with the same fields.
						case "[Concepto_Informacion_Aduanera]":
							agregarConceptoIA(campos[1], campos[2], double.Parse(campos[3]), campos[4], campos[5]
								, campos[6], double.Parse(campos[7]), double.Parse(campos[8]), double.Parse(campos[9])
								, campos[10]);
							break;

						case "[CuentaPredial]":
							agregarCuentaPredial(campos[1]);
							break;

						case "[Impuestos]":
							agregarImpuestos(double.Parse(campos[1]), double.Parse(campos[2]));
							break;
						case "[Impuestos_Traslado]":
							agregarTraslado(campos[1], campos[2], double.Parse(campos[3]), double.Parse(campos[4]));
							break;
						case "[Impuestos_Retenido]":
							agregarRetencion(campos[1], double.Parse(campos[2]));
							break;

						case "[Impuestos_locales]":
							// The local taxes version is fixed at 1.0, and the layout supplies
							// only the two totals.
							agregarImpuestosLocales("1.0", double.Parse(campos[1]), double.Parse(campos[2]));
							break;
						case "[Traslado_local]":
							agregarTrasladosLocales(campos[1], double.Parse(campos[2]), double.Parse(campos[3]));
							break;
						case "[Retencion_local]":
							agregarRetencionesLocales(campos[1], double.Parse(campos[2]), double.Parse(campos[3]));
							break;

						// Observation records are accepted and ignored.
						case "[Observacion]":
							break;
						case "[Pago10]":
							agregarPago10(campos[1], campos[2], campos[3], double.Parse(campos[4]), double.Parse(campos[5]), campos[6], campos[7], campos[8], campos[9], campos[10], campos[11], campos[12], campos[13], campos[14], campos[15]);
							break;
						case "[Pago10_DoctoRelacionado]":
							agregarPago10DoctoRelacionado(campos[1], campos[2], campos[3], campos[4], double.Parse(campos[5]), campos[6], int.Parse(campos[7]), double.Parse(campos[8]), double.Parse(campos[9]), double.Parse(campos[10]));
							break;
						case "[Pago10_Impuestos]":
							agregarPago10Impuestos(double.Parse(campos[1]), double.Parse(campos[2]));
							break;
						case "[Pago10_Retencion]":
							agregarPago10Retencion(campos[1], double.Parse(campos[2]));
							break;
						case "[Pago10_Traslado]":
							agregarPago10Traslado(campos[1], campos[2], double.Parse(campos[3]), double.Parse(campos[4]));
							break;

						case "[Nomina12]":
							// _agregadoImpuestos is set before the call. The payroll flag, the
							// schema registration and _evitaCierre follow only while _codigoError
							// is still 0. _agregadoNomina12 later makes GenerarXMLBase64 insert
							// the payroll fragment.
							_agregadoImpuestos = true;
							agregarNomina12("1.2", campos[1], campos[2], campos[3], campos[4], campos[5], campos[6], campos[7], campos[8]);
							if (_codigoError == 0)
							{
								_agregadoNomina12 = true;
								Esquema.AgregarEsquema("http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
								_evitaCierre = true;
							}
							break;
						case "[Nomina12_Emisor]":
							agregarNominaEmisor12(campos[1], campos[2], campos[3].Trim());
							break;
						case "[Nomina12_EntidadSNCF]":
							agregarNominaEmisorEntidadSNCF12(campos[1], campos[2].Trim());
							break;
						case "[Nomina12_Receptor]":
							agregarNominaReceptor12(campos[1], campos[2], campos[3], campos[4], campos[5], campos[6],
								campos[7], campos[8], campos[9], campos[10], campos[11], campos[12], campos[13], campos[14], campos[15], campos[16], campos[17], campos[18].Trim());
							break;
						case "[Nomina12_Subcontratacion]":
							agregarNominaReceptorSubContratacion12(campos[1], campos[2].Trim());
							break;
						case "[Nomina12_Percepciones]":
							agregarNominaPercepciones12(campos[1], campos[2], campos[3], campos[4], campos[5].Trim());
							break;
						case "[Nomina12_Percepcion]":
							agregarNominaPercepcionesPercepcion12(campos[1], campos[2], campos[3], campos[4], campos[5].Trim());
							break;
						case "[Nomina12_AccionesOTitulos]":
							agregarNominaPercepcionesPercepcionAccionesOTitulos12(campos[1], campos[2].Trim());
							break;
						case "[Nomina12_HorasExtra]":
							agregarNominaPercepcionesPercepcionHorasExtra12(campos[1], campos[2], campos[3], campos[4].Trim());
							break;
						case "[Nomina12_Jubilacion]":
							agregarNominaPercepcionesJubilacionPensionRetiro12(campos[1], campos[2], campos[3], campos[4], campos[5].Trim());
							break;
						case "[Nomina12_Indemnizacion]":
							agregarNominaPercepcionesSeparacionIndemnizacion12(campos[1], campos[2], campos[3], campos[4], campos[5].Trim());
							break;
						case "[Nomina12_Deducciones]":
							agregarNominaDeducciones12(campos[1], campos[2].Trim());
							break;
						case "[Nomina12_Deduccion]":
							agregarNominaDeduccionesDeduccion12(campos[1], campos[2], campos[3], campos[4]);
							break;
						case "[Nomina12_OtroPago]":
							agregarNominaOtrosPagosOtroPago12(campos[1], campos[2], campos[3], campos[4].Trim());
							break;
						case "[Nomina12_Subsidio]":
							agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12(campos[1]);
							break;
						case "[Nomina12_Compensacion]":
							agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12(campos[1], campos[2], campos[3]);
							break;
						case "[Nomina12_Incapacidad]":
							agregarNominaIncapacidadesIncapacidad12(campos[1], campos[2], campos[3]);
							break;
						case "[INE11]":
							// The INE complement is added only while _agregadoIne is false; later
							// INE records are skipped once the flag is true.
							if (!_agregadoIne)
							{
								agregarIne11(campos[1], campos[2], int.Parse(campos[3]));
							}
							break;
						case "[INE11_Entidad]":
							agregarEntidad(campos[1], campos[2]);
							// Accounting data is added only when the third field is non-zero; a
							// non-numeric value throws and is reported as 504.
							if (int.Parse(campos[3]) != 0)
							{
								agregarIneContabilidad(System.Convert.ToInt32(campos[3]));
							}
							break;

						case "[ComercioExt11]":
							agregarComercioExterior11(campos[1], campos[2], campos[3], campos[4], campos[5], campos[6], campos[7], campos[8], campos[9], double.Parse(campos[10]), double.Parse(campos[11]));
							break;
						case "[ComercioExt11_Emisor]":
							agregarComercioExterior11Emisor(campos[1]);
							break;
						case "[ComercioExt11_Receptor]":
							agregarComercioExterior11Receptor(campos[1]);
							break;
						case "[ComercioExt11_Destinatario]":
							agregarComercioExterior11Destinatario(campos[1], campos[2],campos[3],campos[4],campos[5],campos[6],campos[7],campos[8],campos[9],campos[10],campos[11],campos[12]);
							break;
						case "[ComercioExt11_Mercancia]":
							agregarComercioExterior11Mercancia(campos[1], campos[2], double.Parse(campos[3]), campos[4], double.Parse(campos[5]), double.Parse(campos[6]));
							break;
						case "[ComercioExt11_DescripcionesEspcificas]":
							agregarComercioExterior11MercanciaDescripcionesEspeciales(campos[1], campos[2], campos[3], campos[4]);
							break;
						default:
							// An unknown tag sets code 500 but does not return; the loop stops at
							// the top of the next pass.
							_codigoError = 500;
							_mensajeError = "Opción de LayOut [" + campos[0].Trim() + " no válida";
							break;
					}
				}
				catch (Exception ex)
				{
					// Exceptions raised inside the agregar calls are reported the same way, so the
					// message blames the field count even when the cause differs.
					_codigoError = 504;
					_mensajeError = ex.Message + ": El número de parámetros en el nodo '" + campos[0] + "' en el Layout es incorrecto.";
					return;
				}
			}
		}

		/// <summary>Realiza el timbrado del CFDI a través de los WS.</summary>
		/// <param name="Usuario">Usuario de acceso al PAC.</param>
		/// <param name="Clave">Clave de acceso al PAC.</param>
		/// <param name="UrlServicio">URL del servicio del PAC.</param>
		/// <param name="Produccion">Indica si se timbrará en producción o pruebas.</param>
		public void TimbrarCfdi(string Usuario, string Clave, string UrlServicio, bool Produccion)
		{
			// Stamps the XML held in _xml, as left by GenerarXMLBase64 or ResellarXMLBase64. It
			// does not check _mensajeError first.
			TimbrarCfdiCadena(Usuario, Clave, UrlServicio, _xml, Produccion);
		}

		/// <summary>
		/// Loads a CFDI file as UTF-8, stamps it and saves the stamped result. A missing file gives
		/// 509 and a read failure gives 510.
		/// </summary>
		public void TimbrarCfdiArchivo(string ArchivoXML, string Usuario, string Clave, string UrlServicio, string rutaGuardarXml, string nombreXml, bool Produccion)
		{
			if (_mensajeError != "") return;

			if (File.Exists(ArchivoXML) == false)
			{
				_codigoError = 509;
				_mensajeError = "La ruta del archivo no existe";
				return;
			}

			try
			{
				// The file content replaces _xml, so any document generated earlier is lost.
				_xml = File.ReadAllText(ArchivoXML, UTF8Encoding.UTF8);
			}
			catch (Exception ex)
			{
				_codigoError = 510;
				_mensajeError = "Error al leer el archivo: " + ex.Message;
				return;
			}

			TimbrarCfdiCadena(Usuario, Clave, UrlServicio, _xml, Produccion);

			// The stamped XML is written only when _xmlTimbrado is not empty.
			if (_xmlTimbrado != "")
				EscribirXML(_xmlTimbrado, rutaGuardarXml, nombreXml);
		}
		/// <summary>Realiza el timbrado del CFDI a través de los WS.</summary>
		/// <param name="Usuario">Usuario de acceso al PAC.</param>
		/// <param name="Clave">Clave de acceso al PAC.</param>
		/// <param name="UrlServicio">URL del servicio del PAC.</param>
		/// <param name="Cfdi">La cadena que cotiene el CFDI.</param>
		/// <param name="Produccion">Indica si se timbrará en producción o pruebas.</param>
		public void TimbrarCfdiCadena(string Usuario, string Clave, string UrlServicio, string Cfdi, bool Produccion)
		{

			// Credentials travel in the SOAP authentication header, and the CFDI is sent
			// Base64-encoded through EncodeBase64.
			Service ws = new Service();
			AuthSoapHd Auth = new AuthSoapHd();
			StructCfd result;

			ws.Url = UrlServicio;
			Auth.strPassword = Clave;
			Auth.strUserName = Usuario;
			ws.AuthSoapHdValue = Auth;
			string cfdbase64 = EncodeBase64(Cfdi);

			try
			{
				// Produccion selects GetTicket; otherwise TestCfd33 is called. A transport or SOAP
				// exception sets 500 and returns.
				if (Produccion) result = ws.GetTicket(cfdbase64);
				else result = ws.TestCfd33(cfdbase64);
			}
			catch (Exception ex)
			{

				_codigoError = 500;
				_mensajeError = "Error al consumir el servicio web:" + ex.Message;
				return;
			}
			
			// States 0 and -82 are both handled as a successful stamp. Any other state sets 601
			// with the service's state and description.
			if (result.state == 0 || result.state == -82)
			{ 
				// PegarAddenda is applied to the returned CFDI before the stamp is read. The
				// version is taken from the text that was sent, not from the reply.
				_xmlTimbrado = PegarAddenda(result.Cfdi);
				if (Cfdi.Contains("Version=\"3.3\""))
				{
					generaCadenaTimbre33(_xmlTimbrado);
					// For 3.3 the stamp attributes have capitalized names; the other branch reads
					// selloSAT and noCertificadoSAT in lowercase.
					_selloSat = LeerValorXML(_xmlTimbrado, "SelloSAT", "tfd:TimbreFiscalDigital");
					_uuid = LeerValorXML(_xmlTimbrado, "UUID", "tfd:TimbreFiscalDigital");
					_fechaTimbrado = LeerValorXML(_xmlTimbrado, "FechaTimbrado", "tfd:TimbreFiscalDigital");
					_noCertificadoPac = LeerValorXML(_xmlTimbrado, "NoCertificadoSAT", "tfd:TimbreFiscalDigital");
				}
				else
				{
					generaCadenaTimbre(_xmlTimbrado);
					_selloSat = LeerValorXML(_xmlTimbrado, "selloSAT", "tfd:TimbreFiscalDigital");
					_uuid = LeerValorXML(_xmlTimbrado, "UUID", "tfd:TimbreFiscalDigital");
					_fechaTimbrado = LeerValorXML(_xmlTimbrado, "FechaTimbrado", "tfd:TimbreFiscalDigital");
					_noCertificadoPac = LeerValorXML(_xmlTimbrado, "noCertificadoSAT", "tfd:TimbreFiscalDigital");
				}

			}
			else
			{
				_codigoError = 601;
				_mensajeError = "Se timbró incorrectamente: " + result.state + "-" + result.Descripcion;
			}
			ws.Dispose();
			result = null;
			Auth = null;
			GC.Collect();
		}
		#endregion

		#region Propiedades y metodos privados
		/// <summary>
		/// Replaces the text between the quotes of an attribute. The name is searched as space,
		/// name, equals sign and quote, so Sello does not match SelloCFD. With an empty nodo the
		/// search starts at 0 and takes the first match anywhere. With a nodo it starts at the
		/// first :nodo, and when that is absent the XML comes back unchanged and no error is set.
		/// </summary>
		private string remplazaValorXML(string xml, string atributo, string nodo, string nuevoValor)
		{
			int inicioAtt = 0;
			int finAtt = 0;
			int nodoPos = 0;
			atributo = " " + atributo + "=\"";

			if (!string.IsNullOrEmpty(nodo))
			{
				nodoPos = xml.IndexOf(":" + nodo);
			}
			if (nodoPos < 0)
				return xml;

			// IndexOf returns -1 when the attribute is missing, which makes inicioAtt one less
			// than the pattern length, and the next test catches that. Example: the Sello pattern
			// has 8 characters, so a match at 100 puts the value start at 108.
			inicioAtt = xml.IndexOf(atributo, nodoPos) + atributo.Length;
			if (inicioAtt < atributo.Length)
			{
				_codigoError = 502;
				_mensajeError = "No se encontro el atributo: " + atributo + "\n";
				return xml;
			}

			finAtt = xml.IndexOf("\"", inicioAtt);
			// Removes everything from the value start up to the closing quote and inserts
			// nuevoValor there, so an empty Sello value ends up holding the seal.
			xml = xml.Remove(inicioAtt, (finAtt - inicioAtt));
			xml = xml.Insert(inicioAtt, nuevoValor);

			return xml;
		}
		/// <summary>
		///     Lee el valor de un atributo en un XML
		/// </summary>
		/// <param name="xml">String que contiene el XML en cadena</param>
		/// <param name="atributo">Nombre exacto del atributo que se quiere leer</param>
		/// <param name="nodo">Nombre del nodo donde se ubica el atributo. Sino se busca en todo el XML.</param>
		/// <remarks>
		/// </remarks>
		public string LeerValorXML(string xml, string atributo, string nodo)
		{
			#region Se puede optimizar
			// Uses the same search as remplazaValorXML, but nodo is matched without a colon
			// prefix, so a caller may pass either tfd:TimbreFiscalDigital or TimbreFiscalDigital.
			// A missing attribute returns an empty string and also sets code 502, which stops
			// later methods that check _mensajeError.
			string valor;
			int inicioAtt = 0;
			int finAtt = 0;
			int nodoPos = 0;
			atributo = " " + atributo + "=\"";

			if (!string.IsNullOrEmpty(nodo))
			{
				nodoPos = xml.IndexOf(nodo);
			}
			if (nodoPos < 0) return "";

			inicioAtt = xml.IndexOf(atributo, nodoPos) + atributo.Length;
			if (inicioAtt < atributo.Length)
			{
				_codigoError = 502;
				_mensajeError = "No se encontro el atributo: " + atributo + "\n";
				return "";
			}

			finAtt = xml.IndexOf("\"", inicioAtt);
			// If no closing quote follows, finAtt is -1 and Substring throws.
			valor = xml.Substring(inicioAtt, finAtt - inicioAtt);

			return valor;
			#endregion
		}
		/// <summary>
		///     Lee el valor de un atributo en un XML
		/// </summary>
		/// <param name="xml">String que contiene el XML en cadena</param>
		/// <param name="atributo">Nombre exacto del atributo que se quiere leer</param>
		/// <param name="nodo">Nombre del nodo donde se ubica el atributo. Sino se busca en todo el XML.</param>
		/// <param name="valorPredeterminado">Si al leer el XML obtiene el atributo en blanco se utiliza el valor que se define en este parámetro</param>
		/// <remarks>
		/// </remarks>
		private string leerValorXML(string xml, string atributo, string nodo, string valorPredeterminado)
		{
			#region Se puede optimizar
			// Quiet variant: a missing node or attribute returns valorPredeterminado and leaves
			// the error fields untouched.
			string valor;
			int inicioAtt = 0;
			int finAtt = 0;
			int nodoPos = 0;
			atributo = " " + atributo + "=\"";

			if (!string.IsNullOrEmpty(nodo))
			{
				nodoPos = xml.IndexOf(nodo);
			}
			if (nodoPos < 0) return valorPredeterminado;

			inicioAtt = xml.IndexOf(atributo, nodoPos) + atributo.Length;
			if (inicioAtt < atributo.Length)
			{
				return valorPredeterminado;
			}

			finAtt = xml.IndexOf("\"", inicioAtt);
			valor = xml.Substring(inicioAtt, finAtt - inicioAtt);

			return valor;
			#endregion
		} 
		#endregion
	}

}
