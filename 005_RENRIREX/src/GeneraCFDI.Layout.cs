/*
 * Turns a text layout of bracketed records with pipe-separated fields into CFDI XML by passing
 * each record to the class's agregar* writers, and sends the resulting XML to a stamping web
 * service. leerLayout writes most records as soon as it reads them. It holds back federal taxes,
 * local taxes and nómina 1.1 perceptions and deductions in DataTables with running totals, and
 * writes them when a complement record closes the concepts or after the last record. Failures are
 * stored in _codigoError and _mensajeError rather than thrown, and both methods return at once if
 * a message is already set. timbrar sends _xml, so it depends on XML this class has already built.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using static XSDTraductor.clsObjetos;



namespace RENRIREX
{
    public partial class GeneraCFDI
    {
		    /// <summary>
		    /// Parses the layout and writes the document through the class's XML writer; the result
		    /// is left in shared state rather than returned, and problems are reported by setting
		    /// _codigoError and _mensajeError and returning.
		    /// </summary>
		    public void leerLayout(string TextoLayout, string CertificadoBase64)
		    {
			    // A message left by an earlier step stops the whole parse before anything is
			    // written, so errors carry through a chain of calls without exceptions.
			    if (_mensajeError != "") return;
			
			    // Running sums of the held-back amounts; each agregar* totals call receives them,
			    // and a zero check on them decides whether a section is written at all.
			    double totalImpuestosTrasladados = 0;
			    double totalImpuestosRetenidos = 0;
			    double totalTrasladosLocales = 0;
			    double totalRetencionesLocales = 0;
			    double totalPercepcionesGravado = 0;
			    double totalPercepcionesExento = 0;
			    double totalDeduccionesGravado = 0;
			    double totalDeduccionesExento = 0;
			    DataTable impuestosFederales = new DataTable();
			    impuestosFederales.Columns.Add("Tipo");
			    impuestosFederales.Columns.Add("Impuesto");
			    impuestosFederales.Columns.Add("Tasa");
			    impuestosFederales.Columns.Add("Importe");
			    // Local taxes are written only after the loop ends, in the local-taxes section.
			    DataTable impuestosLocales = new DataTable();
			    impuestosLocales.Columns.Add("Tipo");
			    impuestosLocales.Columns.Add("Impuesto");
			    impuestosLocales.Columns.Add("Tasa");
			    impuestosLocales.Columns.Add("Importe");
			    // Nómina 1.1 perceptions and deductions are held here until a Nomina_HoraExtra or
			    // Nomina_Incapacidad record or the end of the layout writes them.
			    DataTable tablaPercepciones = new DataTable();
			    tablaPercepciones.Columns.Add("Tipo");
			    tablaPercepciones.Columns.Add("Clave");
			    tablaPercepciones.Columns.Add("Concepto");
			    tablaPercepciones.Columns.Add("ImporteGravado");
			    tablaPercepciones.Columns.Add("ImporteExento");
			    DataTable tablaDeducciones = new DataTable();
			    tablaDeducciones.Columns.Add("Tipo");
			    tablaDeducciones.Columns.Add("Clave");
			    tablaDeducciones.Columns.Add("Concepto");
			    tablaDeducciones.Columns.Add("ImporteGravado");
			    tablaDeducciones.Columns.Add("ImporteExento");


			    //AGREGAR EL CERTIFICADO
			    agregarCertificadoBase64(CertificadoBase64);

			    //SE QUITAN LOS ESPACIOS EN BLANCO Y SE QUITAN LOS SIGNOS SEPARADORES
			    TextoLayout = Regex.Replace(TextoLayout, @"[\r\n]", " ");
			    // Line breaks become spaces and every run of whitespace becomes one space, so a
			    // record may run over several lines; this also reduces repeated spaces inside
			    // field values to one.
			    TextoLayout = Regex.Replace(TextoLayout, @"\s+", " ");
			
			
			    //CREA EL XML
			    string buffer = TextoLayout;
			    // Records are split on '['. The text before the first '[' becomes an empty first
			    // element that the check below skips, and a '[' inside a field value would start a
			    // new record.
			    string[] lineas = buffer.Split('[');

			    //LEE EL TEXTO Y LO RECORRE
			    string ultimaClaveEntidad = "";
			    string ultimoAmbito = "";
			    for(var x=0;x<lineas.Length;x++)
			    {
				    // Checked on every record, so an error set by a writer or by the default case
				    // on one record stops the loop at the next.
				    if (_mensajeError != "") return;
				    string linea = lineas[x].Trim();
				    // Splitting "Emisor]|RFC|Name" gives parametros[0] = "Emisor]" and the field
				    // values at indexes 1 and up, so each field index in the cases below is its
				    // position after the record name.
				    string[] parametros = linea.Split('|');
				    // Records that are blank once a fixed character sequence is removed from the
				    // name are skipped with no error.
				    if (parametros[0].Replace("ï»¿", "").Trim() != "")
				    {
					    int lastElementIndex = parametros.Length - 1;
					    parametros[lastElementIndex] = parametros[lastElementIndex].Replace("\n", string.Empty);
					    parametros[lastElementIndex] = parametros[lastElementIndex].Replace("\r", string.Empty);

					    // Puts back the '[' lost in the split, so "Emisor]" becomes the case label
					    // "[Emisor]"; the name must match a label exactly, including case and
					    // inner spaces.
					    string nodo = "[" + parametros[0].Trim().TrimEnd();
					    // Any exception inside a case, such as an index beyond the fields given or
					    // a number that cannot be parsed, ends up in the catch below.
					    try
					    {
						    switch (nodo)
						    {
                            case  "[Comprobante]":
                    
                                    // Only exact counts of 20 or 16 elements, the name included,
                                    // write the voucher; any other count writes nothing and sets
                                    // no error. Both use version "3.2".
                                    if (Enumerable.Count(parametros)== 20)
                                    {
                                        agregarComprobante("3.2", parametros[1], parametros[2], parametros[3], parametros[4],
                                            parametros[5], System.Convert.ToDouble(parametros[6]), System.Convert.ToDouble(parametros[7]), parametros[8],
                                            parametros[9], parametros[10], System.Convert.ToDouble(parametros[11]), parametros[12],
                                            parametros[13],parametros[14],parametros[15],parametros[16],
                                            parametros[17],parametros[18], System.Convert.ToDouble(parametros[19]));                                
                                    }
			
								    // The 16-element form passes null for the three text arguments
								    // after the fifteenth field and 0 for the last number.
								    if (Enumerable.Count(parametros)== 16)
                                    {
                                        agregarComprobante("3.2", parametros[1], parametros[2], parametros[3], parametros[4],
                                            parametros[5], System.Convert.ToDouble(parametros[6]), System.Convert.ToDouble(parametros[7]), parametros[8],
                                            parametros[9], parametros[10], System.Convert.ToDouble(parametros[11]), parametros[12],
                                            parametros[13], parametros[14], parametros[15].Trim(),
                                            null, null, null, 0);
								    }
			
							    break;
                            case "[Emisor]":
								    // With only the RFC given, the name is passed as empty.
								    if (Enumerable.Count(parametros)== 2) {
									    agregarEmisor(parametros[1], "");
									    } else {
									    agregarEmisor(parametros[1], parametros[2]);
									    }
								    // The fiscal address reads fields up to index 12, so it needs
								    // 13 elements; a count from 4 to 12 throws and is reported by
								    // the catch.
								    if (Enumerable.Count(parametros)> 3) {
									    agregarDomicilioFiscal(parametros[3], parametros[4], parametros[5],
                                        parametros[6], parametros[7], parametros[8], parametros[9],
                                        parametros[10], parametros[11], parametros[12].Trim());
									    }
							    break;
                            // Needs at least 11 elements; fewer throws into the catch.
                            case "[Lugar de expedicion]":
								    agregarExpedidoEn(parametros[1], parametros[2], parametros[3], parametros[4],
								    parametros[5], parametros[6], parametros[7], parametros[8],
								    parametros[9],parametros[10].Trim());
							    break;
                            case "[Regimen fiscal]":
								    agregarRegimenFiscal(parametros[1].Trim());
							    break;
                            // Same field layout as the issuer: key, optional name, then an address
                            // at indexes 3 to 12.
                            case "[Receptor]":
								    if (Enumerable.Count(parametros)== 2) {
									    agregarReceptor(parametros[1], "");
									    } else {
									    agregarReceptor(parametros[1], parametros[2].Trim());
									    }
								    if (Enumerable.Count(parametros)> 3) {
									    agregarDomicilioReceptor(parametros[3], parametros[4], parametros[5],
										parametros[6], parametros[7], parametros[8], parametros[9],
                                        parametros[10], parametros[11], parametros[12].Trim());
										// Only a record with exactly 14 elements sets _correo,
										// from the field after the address.
										if(parametros.Length == 14 )
										_correo = parametros[13];
									    }
							
							    break;
                            case "[Concepto]":
							    // Seven elements give a concept with an empty last argument and
							    // eight pass the eighth field; any other count is ignored without
							    // an error.
							    if(parametros.Length == 7) {
								    string descripcion = parametros[4]; 
								    agregarConcepto(System.Convert.ToDouble(parametros[1]), parametros[2],
								    parametros[3], descripcion, System.Convert.ToDouble(parametros[5]),
								    System.Convert.ToDouble(parametros[6]),"");
								    }
							    if(parametros.Length == 8) 
							    	agregarConcepto(System.Convert.ToDouble(parametros[1]), parametros[2],
                                    parametros[3], parametros[4], System.Convert.ToDouble(parametros[5]),
                                    System.Convert.ToDouble(parametros[6]), parametros[7].Trim());
                            break;
                            case "[Concepto_Informacion_Aduanera]":
								    // Needs ten elements; the numbers at indexes 1, 5 and 6 are
								    // parsed with the current culture.
								    agregarConceptoIA(System.Convert.ToDouble(parametros[1]), parametros[2],
								    parametros[3], parametros[4], System.Convert.ToDouble(parametros[5]),
								    System.Convert.ToDouble(parametros[6]), parametros[7],parametros[8],parametros[9]);
                                    break;
            
                            case "[Impuestos]":
								    // Federal tax records are only stored here; nothing is written
								    // until a complement record or the end of the layout.
								    DataRow filaImpuesto = impuestosFederales.NewRow();
								    // Withheld taxes record no rate. Their amount goes to the
								    // withheld total and the row is stored.
								    if (parametros[1] == "retenido" || parametros[1] == "Retenido") {
									    filaImpuesto["Tipo"] = parametros[1];
									    filaImpuesto["Impuesto"] = parametros[2];
									    filaImpuesto["Importe"] = System.Convert.ToDouble(parametros[4]);
									    totalImpuestosRetenidos = totalImpuestosRetenidos + System.Convert.ToDouble(parametros[4]);
									    impuestosFederales.Rows.Add(filaImpuesto);
								    }
								    else if(parametros[1] == "trasladado" || parametros[1] == "Trasladado" || parametros[1] == "traslado") {
									    filaImpuesto["Tipo"] = parametros[1];
									    filaImpuesto["Impuesto"] = parametros[2];
									    filaImpuesto["Tasa"] = parametros[3];
									    filaImpuesto["Importe"] = System.Convert.ToDouble(parametros[4]);
									    totalImpuestosTrasladados = totalImpuestosTrasladados + System.Convert.ToDouble(parametros[4]);
									    impuestosFederales.Rows.Add(filaImpuesto);
								    }
								    else {
									    // Any other tax type stops the parse right away, without
									    // going through the catch.
									    _codigoError = 506;
									    _mensajeError = "La opción " + parametros[1] + " no es válida";
									    return;
								    }
							    break;
							
                            case "[Traslado local]":
								    DataRow rowTrasladoLocal = impuestosLocales.NewRow();
								    // The type is fixed in lower case here, which is the exact
								    // spelling the local-tax loop after the main loop compares
								    // against.
								    rowTrasladoLocal["Tipo"] = "trasladado";
								    rowTrasladoLocal["Impuesto"] = parametros[1];
								    rowTrasladoLocal["Tasa"] = parametros[2];
								    // The amount is stored as text as given; it is also parsed
								    // here for the total, so a value that is not a number throws
								    // into the catch.
								    rowTrasladoLocal["Importe"] = parametros[3];
								    totalTrasladosLocales = totalTrasladosLocales + System.Convert.ToDouble(parametros[3]);
								    impuestosLocales.Rows.Add(rowTrasladoLocal);
							    break;
                            case "[Retencion local]":
								    DataRow rowRetencionLocal = impuestosLocales.NewRow();
								    rowRetencionLocal["Tipo"] = "retenido";
								    rowRetencionLocal["Impuesto"] = parametros[1];
								    rowRetencionLocal["Tasa"] = parametros[2];
								    rowRetencionLocal["Importe"] = parametros[3];
								    totalRetencionesLocales = totalRetencionesLocales + System.Convert.ToDouble(parametros[3]);
								    impuestosLocales.Rows.Add(rowRetencionLocal);
							    break;
	
                            // Observation records are accepted and ignored.
                            case "[Observacion]":
							    break;
							
							
                            case "[Donatarias11]":
								    // With no federal totals, the concepts node is closed and an
								    // empty cfdi:Impuestos element is written; otherwise the
								    // totals element and each stored row are written, leaving the
								    // donation complement to follow.
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
									    _xmlWrite.WriteStartElement("cfdi:Impuestos");
									    _xmlWrite.WriteEndElement();
								    }
								    else {
									    // Rows are written in the order they were read; a row
									    // whose Tipo matches neither the withheld nor the
									    // transferred spellings in this loop is not written.
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(var y =0;y <impuestosFederales.Rows.Count;y++) {
									        if (impuestosFederales.Rows[y]["Tipo"].ToString() == "retenido" || impuestosFederales.Rows[y]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosFederales.Rows[y]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosFederales.Rows[y]["Importe"]));
									        }
									        else if (impuestosFederales.Rows[y]["Tipo"].ToString() == "trasladado" ||
										        impuestosFederales.Rows[y]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosFederales.Rows[y]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosFederales.Rows[y]["Tasa"]),
											    System.Convert.ToDouble(impuestosFederales.Rows[y]["Importe"]));
									        }
								        }
								    }
								    // The donation complement is written after the tax section,
								    // from the first three fields.
								    agregarDonatarias("1.1", parametros[1], parametros[2], parametros[3]);
							    break;
                        
                            case "[Nomina11]":		
								    // Same tax handling as for donations, before the nómina 1.1
								    // complement.
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
									    _xmlWrite.WriteStartElement("cfdi:Impuestos");
									    _xmlWrite.WriteEndElement();
								    }
							    	else {
								    	agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y =0; y < impuestosFederales.Rows.Count;y++) {
									        if (impuestosFederales.Rows[y]["Tipo"].ToString() == "retenido" ||
										    impuestosFederales.Rows[y]["Tipo"].ToString() == "Retenido") {
										        agregarRetencion(impuestosFederales.Rows[y]["Impuesto"].ToString(),
										        System.Convert.ToDouble(impuestosFederales.Rows[y]["Importe"]));
									        }
									        else if (impuestosFederales.Rows[y]["Tipo"].ToString() == "trasladado" ||
										    impuestosFederales.Rows[y]["Tipo"].ToString() == "Trasladado") {
										        agregarTraslado(impuestosFederales.Rows[y]["Impuesto"].ToString(),
										        System.Convert.ToDouble(impuestosFederales.Rows[y]["Tasa"]),
										        System.Convert.ToDouble(impuestosFederales.Rows[y]["Importe"]));
									        }
								        }
							        }
								    // Empty values in the three fields parsed as numbers below
								    // become "0" so that Convert does not throw on them; the other
								    // numeric fields have no such default. The record needs 22
								    // elements.
								    if(parametros[14] == "") parametros[14] = "0";
								    if(parametros[19] == "") parametros[19] = "0";
								    if(parametros[21] == "") parametros[21] = "0";
								    agregarNomina("1.1", parametros[1], parametros[2], parametros[3],
								    System.Convert.ToInt32(parametros[4]), parametros[5], parametros[6],
                                    parametros[7], parametros[8], System.Convert.ToInt32(parametros[9]),
                                    parametros[10], parametros[11], parametros[12], parametros[13],
                                    System.Convert.ToInt32(parametros[14]), parametros[15], parametros[16],
                                    parametros[17], parametros[18], System.Convert.ToDouble(parametros[19]),
                                    parametros[20], System.Convert.ToDouble(parametros[21]));
							    break;
                            // The Tipo field is stored as text here and converted to an int only
                            // when it is written, so a value that is not an integer fails later,
                            // at that point.
                            case "[Percepcion]":
									    DataRow percepciones = tablaPercepciones.NewRow();
									    percepciones["Tipo"] = parametros[1];
									    percepciones["Clave"] = parametros[2];
									    percepciones["Concepto"] = parametros[3];
									    percepciones["ImporteGravado"] = parametros[4];
									    percepciones["ImporteExento"] = parametros[5];
									    // Adds the taxed and exempt amounts to the totals that
									    // decide whether a perceptions section is written.
									    totalPercepcionesGravado = totalPercepcionesGravado + System.Convert.ToDouble(parametros[4]);
									    totalPercepcionesExento = totalPercepcionesExento + System.Convert.ToDouble(parametros[5]);
								    tablaPercepciones.Rows.Add(percepciones);
								    break;
                            case "[Deduccion]":
									    // Built the same way as perceptions, with its own table
									    // and totals.
									    DataRow deducciones = tablaDeducciones.NewRow();
									    deducciones["Tipo"] = parametros[1];
									    deducciones["Clave"] = parametros[2];
									    deducciones["Concepto"] = parametros[3];
									    deducciones["ImporteGravado"] = parametros[4];
									    deducciones["ImporteExento"] = parametros[5];
									    totalDeduccionesGravado = totalDeduccionesGravado + System.Convert.ToDouble(parametros[4]);
									    totalDeduccionesExento = totalDeduccionesExento + System.Convert.ToDouble(parametros[5]);
									    tablaDeducciones.Rows.Add(deducciones);
                                    break;
							
                            case "[Nomina_HoraExtra]":
                                // Any held perceptions are written before the overtime entry so
                                // that they come ahead of it in the output.
                                if (totalPercepcionesGravado != 0 || totalPercepcionesExento != 0) {
									    agregarPercepciones(totalPercepcionesGravado, totalPercepcionesExento);
									    for(int y2 =0; y2 < tablaPercepciones.Rows.Count; y2++) {
										    agregarPercepcion(System.Convert.ToInt32(tablaPercepciones.Rows[y2]["Tipo"]),
										    tablaPercepciones.Rows[y2]["Clave"].ToString(),
										    tablaPercepciones.Rows[y2]["Concepto"].ToString(),
										    System.Convert.ToDouble(tablaPercepciones.Rows[y2]["ImporteGravado"]),
										    System.Convert.ToDouble(tablaPercepciones.Rows[y2]["ImporteExento"]));
									    }
									    // Setting the totals to zero keeps the section from being
									    // written again after the loop, which checks the totals
									    // and not the table; the table rows themselves are kept.
									    totalPercepcionesGravado = 0;
									    totalPercepcionesExento = 0;
								    }
								    // Held deductions are written in the same way, after the
								    // perceptions and before the overtime element.
								    if (totalDeduccionesGravado != 0 || totalDeduccionesExento != 0) {
									    agregarDeducciones(totalDeduccionesGravado, totalDeduccionesExento);
									    for(int y3=0;y3 <tablaDeducciones.Rows.Count;y3++) {
										    agregarDeduccion(System.Convert.ToInt32(tablaDeducciones.Rows[y3]["Tipo"]),
											tablaDeducciones.Rows[y3]["Clave"].ToString(),
											tablaDeducciones.Rows[y3]["Concepto"].ToString(),
											System.Convert.ToDouble(tablaDeducciones.Rows[y3]["ImporteGravado"]),
											System.Convert.ToDouble(tablaDeducciones.Rows[y3]["ImporteExento"]));
									    }
									    totalDeduccionesGravado = 0;
									    totalDeduccionesExento = 0;
                                    }
								    // Fields are days, type, hours and amount paid, with days and
								    // hours parsed as integers.
								    agregarHorasExtra(System.Convert.ToInt32(parametros[1]), parametros[2],
                                    System.Convert.ToInt32(parametros[3]), System.Convert.ToDouble(parametros[4]));
							    break;
                            case "[Nomina_Incapacidad]":
								    // Same write-and-zero order as for overtime, ahead of the
								    // disability entry.
								    if (totalPercepcionesGravado != 0 || totalPercepcionesExento != 0) {
									    agregarPercepciones(totalPercepcionesGravado, totalPercepcionesExento);
									    for(int y4=0;y4<tablaPercepciones.Rows.Count;y4++) {
										    agregarPercepcion( System.Convert.ToInt32(tablaPercepciones.Rows[y4]["Tipo"]),
                                            tablaPercepciones.Rows[y4]["Clave"].ToString(),
											tablaPercepciones.Rows[y4]["Concepto"].ToString(),
											System.Convert.ToDouble(tablaPercepciones.Rows[y4]["ImporteGravado"]),
											System.Convert.ToDouble(tablaPercepciones.Rows[y4]["ImporteExento"]));
									    }
									    totalPercepcionesGravado = 0;
									    totalPercepcionesExento = 0;
								    }
								    if (totalDeduccionesGravado != 0 || totalDeduccionesExento != 0) {
									    agregarDeducciones(totalDeduccionesGravado, totalDeduccionesExento);
									    for(int y5=0; y5<tablaDeducciones.Rows.Count;y5++) {
										    agregarDeduccion(System.Convert.ToInt32(tablaDeducciones.Rows[y5]["Tipo"]),
											tablaDeducciones.Rows[y5]["Clave"].ToString(),
											tablaDeducciones.Rows[y5]["Concepto"].ToString(),
											System.Convert.ToDouble(tablaDeducciones.Rows[y5]["ImporteGravado"]),
											System.Convert.ToDouble(tablaDeducciones.Rows[y5]["ImporteExento"]));
									    }
									    totalDeduccionesGravado = 0;
									    totalDeduccionesExento = 0;
								    }
								    // Parsed as two integers and one amount.
								    agregarIncapacidad(System.Convert.ToInt32(parametros[1]),
                                    System.Convert.ToInt32(parametros[2]), System.Convert.ToDouble(parametros[3]));
							    break;
                            case "[Nomina12]":
								    // Nómina 1.2 always closes the concepts and writes an empty
								    // cfdi:Impuestos, whatever federal taxes were stored. The flag
								    // then stops the block after the loop from writing a second
								    // tax section.
								    cerrarNodo("conceptos");
								    _xmlWrite.WriteStartElement("cfdi:Impuestos");
								    _xmlWrite.WriteEndElement();
								    _agregadoImpuestos = true;
								    agregarNomina12("1.2", parametros[1], parametros[2], parametros[3],
									parametros[4], parametros[5], parametros[6], parametros[7], parametros[8]);
								    // The first schema error message, if any, becomes error 50,
								    // which the loop check then acts on at the next record.
								    if (Esquema.Errores.Mensajes.Count > 0) { _codigoError = 50; _mensajeError = Esquema.Errores.Mensajes[0]; }
								    // The nómina 1.2 schema location pair is registered and the
								    // flags are set only when no error code has been set.
								    if(_codigoError == 0) {
									    _agregadoNomina12 = true;
									    Esquema.AgregarEsquema("http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
									    _evitaCierre = true;
								    }
							    break;
                            // Nómina 1.2 sub-records pass their fields as strings, with no
                            // conversion here, and are written in the order they appear in the
                            // layout.
                            case "[Nomina12_Emisor]":
								    agregarNominaEmisor12(parametros[1], parametros[2], parametros[3].Trim());
							    break;
                            case "[Nomina12_EntidadSNCF]":
								    agregarNominaEmisorEntidadSNCF12(parametros[1], parametros[2].Trim());
							    break;
                            case "[Nomina12_Receptor]":
								    // Needs 19 elements, the receiver's fields at indexes 1 to 18.
								    agregarNominaReceptor12(parametros[1], parametros[2], parametros[3], parametros[4],
									parametros[5], parametros[6], parametros[7], parametros[8], parametros[9],
                                    parametros[10], parametros[11], parametros[12], parametros[13], parametros[14],
                                    parametros[15], parametros[16], parametros[17], parametros[18].Trim());
							    break;
                            case "[Nomina12_Subcontratacion]":
								    agregarNominaReceptorSubContratacion12(parametros[1], parametros[2].Trim());
							    break;
                            case "[Nomina12_Percepciones]":
								    agregarNominaPercepciones12(parametros[1], parametros[2], parametros[3],
								    parametros[4], parametros[5].Trim());
							    break;
                            case "[Nomina12_Percepcion]":
								    agregarNominaPercepcionesPercepcion12(parametros[1], parametros[2],
									parametros[3], parametros[4], parametros[5].Trim());
							    break;
                            case "[Nomina12_AccionesOTitulos]":
								    agregarNominaPercepcionesPercepcionAccionesOTitulos12(parametros[1],
								    parametros[2].Trim());
							    break;
                            case "[Nomina12_HorasExtra]":
								    agregarNominaPercepcionesPercepcionHorasExtra12(parametros[1], parametros[2],
									parametros[3], parametros[4].Trim());
							    break;
                            case "[Nomina12_Jubilacion]":
								    agregarNominaPercepcionesJubilacionPensionRetiro12(parametros[1], parametros[2],
									parametros[3], parametros[4], parametros[5].Trim());
							    break;
                            case "[Nomina12_Indemnizacion]":
								    agregarNominaPercepcionesSeparacionIndemnizacion12(parametros[1], parametros[2],
									parametros[3], parametros[4], parametros[5].Trim());
							    break;
                            case "[Nomina12_Deducciones]":
								    agregarNominaDeducciones12(parametros[1], parametros[2].Trim());
							    break;
                            case "[Nomina12_Deduccion]":
								    agregarNominaDeduccionesDeduccion12(parametros[1], parametros[2], parametros[3], parametros[4]);
							    break;
                            case "[Nomina12_OtroPago]":
								    agregarNominaOtrosPagosOtroPago12(parametros[1], parametros[2], parametros[3], parametros[4].Trim());
							    break;
                            case "[Nomina12_Subsidio]":
								    agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12(parametros[1]);
							    break;
                            case "[Nomina12_Compensacion]":
								    agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12(parametros[1], parametros[2], parametros[3]);
							    break;
                            case "[Nomina12_Incapacidad]":
								    agregarNominaIncapacidadesIncapacidad12(parametros[1], parametros[2], parametros[3]);
							    break;
							
                            case "[INE]":
								    // Only while _agregadoIne is false is the tax section written;
								    // with no totals just the concepts node is closed, with no
								    // empty cfdi:Impuestos element as other complements write.
								    if (!_agregadoIne && totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
								    }
								    else if (!_agregadoIne) {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y6 =0; y6 < impuestosFederales.Rows.Count;y6++) {
										    if (impuestosFederales.Rows[y6]["Tipo"].ToString() == "retenido" ||
										    impuestosFederales.Rows[y6]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosFederales.Rows[y6]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosFederales.Rows[y6]["Importe"]));
										    }
										    else if (impuestosFederales.Rows[y6]["Tipo"].ToString() == "trasladado" ||
										    impuestosFederales.Rows[y6]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosFederales.Rows[y6]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosFederales.Rows[y6]["Tasa"]),
											    System.Convert.ToDouble(impuestosFederales.Rows[y6]["Importe"]));
										    }
									    }
									    // Zeroing the totals keeps a later INE record or the block
									    // after the loop from seeing amounts left to write.
									    totalImpuestosTrasladados = 0;
									    totalImpuestosRetenidos = 0;
								    }
								    // The first two fields choose the form. National executive
								    // writes the complement with its accounting id; state
								    // executive and campaign records group accounting ids under
								    // entities; other combinations write nothing.
								    if (parametros[1] == "Ordinario" &&
								    parametros[2] == "Ejecutivo Nacional") {
									    agregarIne("1.0", parametros[1], parametros[2],
									    System.Convert.ToInt32(parametros[3]));
								    }
								    else if (parametros[1] == "Ordinario" && 
								    parametros[2] == "Ejecutivo Estatal") {
									    // The complement element is started once with accounting
									    // id 0, and each record then adds an entity and an
									    // accounting id.
									    if (_agregadoIne == false) { agregarIne("1.0", parametros[1],
									    parametros[2], 0); }
									    // A new entity is started only when the key changes. For
									    // example, entity A with ids 10 and 20 followed by B with
									    // id 0 gives A holding 10 and 20 and B holding none.
									    if (parametros[4] != ultimaClaveEntidad) {
										    agregarEntidad(parametros[4], "");
										    ultimaClaveEntidad = parametros[4];
									    }
									    // An accounting id of 0 means none is added.
									    if(System.Convert.ToInt32(parametros[3]) != 0) {
										    agregarIneContabilidad(System.Convert.ToInt32(parametros[3]));
									    }
								    }
								    else if (parametros[1] == "Precampaña" || parametros[1] == "Campaña") {
									    // Campaign records also compare the scope at index 5, so
									    // the same entity key with a different scope starts a new
									    // entity.
									    if(_agregadoIne == false ) { agregarIne("1.0", parametros[1], "", 0); }
									    if(parametros[4] != ultimaClaveEntidad || parametros[5] != ultimoAmbito) {
										    agregarEntidad(parametros[4], parametros[5]);
										    ultimaClaveEntidad = parametros[4];
										    ultimoAmbito = parametros[5];
									    }
									    if(System.Convert.ToInt32(parametros[3]) != 0) {
										    agregarIneContabilidad(System.Convert.ToInt32(parametros[3]));
									    }
								    }
							    break;
							
                            case "[INE11]":
								    // Unlike [INE], the tax section here is not guarded by
								    // _agregadoIne and runs for each INE11 record; zeroing the
								    // totals afterwards leaves nothing to write on later records.
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
								    }
								    else {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y7 =0; y7 < impuestosFederales.Rows.Count;y7++) {
										    if (impuestosFederales.Rows[y7]["Tipo"].ToString() == "retenido" ||
										    impuestosFederales.Rows[y7]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosFederales.Rows[y7]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosFederales.Rows[y7]["Importe"]));
										    }
										    else if (impuestosFederales.Rows[y7]["Tipo"].ToString() == "trasladado" ||
										    impuestosFederales.Rows[y7]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosFederales.Rows[y7]["Impuesto"].ToString(), 
												System.Convert.ToDouble(impuestosFederales.Rows[y7]["Tasa"]),
												System.Convert.ToDouble(impuestosFederales.Rows[y7]["Importe"]));
										    }
									    }
									    totalImpuestosTrasladados = 0;
									    totalImpuestosRetenidos = 0;
								    }
								    if (!_agregadoIne) {
							        	// int.Parse throws on an empty or non-numeric third field,
							        	// which the catch reports.
							        	agregarIne11(parametros[1], parametros[2], (int.Parse(parametros[3])));
							        }
							    break;
                            case "[INE_Entidad]":
                                        // Each entity record always adds a new entity, with no
                                        // grouping by key, and adds its accounting id when it is
                                        // not 0.
                                        agregarEntidad(parametros[1], parametros[2]);
                                        if ((int.Parse(parametros[3])) != 0) { agregarIneContabilidad(Convert.ToInt32(parametros[3])); }
                            
                                break;
                            case "[ComercioExt]":
								    // Unlike the other complements, this loop also accepts
								    // "traslado", matching the spellings the [Impuestos] case
								    // stores.
								    if (totalImpuestosTrasladados != 0 || totalImpuestosRetenidos != 0) {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y8 =0; y8 < impuestosFederales.Rows.Count;y8++) {
										    if (impuestosFederales.Rows[y8]["Tipo"].ToString() == "retenido" ||
										    impuestosFederales.Rows[y8]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosFederales.Rows[y8]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosFederales.Rows[y8]["Importe"]));
										    }
										    else if (impuestosFederales.Rows[y8]["Tipo"].ToString() == "trasladado" ||
										    impuestosFederales.Rows[y8]["Tipo"].ToString() == "Trasladado" ||
										    impuestosFederales.Rows[y8]["Tipo"].ToString() == "traslado") {
											    agregarTraslado(impuestosFederales.Rows[y8]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosFederales.Rows[y8]["Tasa"]),
                                                System.Convert.ToDouble(impuestosFederales.Rows[y8]["Importe"]));
										    } else {
											    // An unrecognized tax type sets error 500 but the
											    // loop goes on. The complement below is still
											    // written, and the loop check stops the parse at the
											    // next record.
											    _codigoError = 500;
											    _mensajeError = "No se identificó la etiqueta: " +
												impuestosFederales.Rows[y8]["Tipo"].ToString();
										    }
									    }
									    totalImpuestosTrasladados = 0;
									    totalImpuestosRetenidos = 0;
								    }
								    else {
									    cerrarNodo("conceptos");
									    _xmlWrite.WriteStartElement("cfdi:Impuestos");
									    _xmlWrite.WriteEndElement();
								    }
								    // The two amounts are parsed with double.Parse using the
								    // current culture, so the decimal separator must match that
								    // culture.
								    agregarComercioExterior("1.0", parametros[1],parametros[2], 
                                    parametros[3], parametros[4], parametros[5],parametros[6], 
                                    parametros[7],parametros[8],double.Parse(parametros[9]), 
                                    double.Parse(parametros[10]));
							    break;
                            case "[ComercioExt_Emisor]":
								    agregarComercioExteriorEmisor(parametros[1]);
							    break;
                            case "[ComercioExt_Receptor]":
								    agregarComercioExteriorReceptor(parametros[1],parametros[2]);
							    break;
                            case "[ComercioExt_Destinatario]":
								    agregarComercioExteriorDestinatario(parametros[1],parametros[2],
									parametros[3], parametros[4]);
							    break;
                            case "[ComercioExt_DomicilioDest]":
								    agregarComercioExteriorDomicilioDestinatario(parametros[1],parametros[2],
									parametros[3], parametros[4],parametros[5], parametros[6],
									parametros[7], parametros[8],parametros[9],parametros[10]);
							    break;
                            case "[ComercioExt_Mercancia]":
								    // Quantity, unit value and dollar value are parsed as doubles;
								    // the other fields are passed as given.
								    agregarComercioExteriorMercancia(parametros[1],
									parametros[2], double.Parse(parametros[3]), 
                                    parametros[4], double.Parse(parametros[5]), 
                                    double.Parse(parametros[6]));
							    break;
                            case "[ComercioExt_DescripcionesEspcificas]":
								    agregarComercioExteriorMercanciaDescripcionesEspeciales(
									parametros[1], parametros[2],
									parametros[3],parametros[4]);
							    break;
						    default:
								// An unknown record name sets the error without returning, so the
								// parse stops when the loop check runs for the next record.
								_codigoError = 500;
								_mensajeError = "Opción de LayOut " + nodo + " no válida";
							    break;
						    }
					    }
					    catch(Exception er){
						    // The exception message is kept and a field-count hint naming the
						    // record is added, since too few fields is the usual way a case
						    // throws.
						    _codigoError = 504;
						    _mensajeError = er.Message + ": El número de parámetros en el nodo '" + parametros[0] + "' en el Layout es incorrecto.";
						    return; 
					    }
				    }
			    }
	        
			
		        // When neither a complement nor a tax section was written, federal taxes are
		        // written here even if both totals are zero, so a plain invoice always gets a tax
		        // section.
		        if (_agregadoComplemento == false && _agregadoImpuestos == false) {
				    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
				    for(int x2=0;x2 < impuestosFederales.Rows.Count;x2++) {
					    if (impuestosFederales.Rows[x2]["Tipo"].ToString() == "retenido" ||
					    impuestosFederales.Rows[x2]["Tipo"].ToString() == "Retenido") {
						    agregarRetencion(impuestosFederales.Rows[x2]["Impuesto"].ToString(),
						    System.Convert.ToDouble(impuestosFederales.Rows[x2]["Importe"]));
					    }
					    else if (impuestosFederales.Rows[x2]["Tipo"].ToString() == "trasladado" ||
					    impuestosFederales.Rows[x2]["Tipo"].ToString() == "Trasladado") {
						    agregarTraslado(impuestosFederales.Rows[x2]["Impuesto"].ToString(),
						    System.Convert.ToDouble(impuestosFederales.Rows[x2]["Tasa"]),
						    System.Convert.ToDouble(impuestosFederales.Rows[x2]["Importe"]));
					    }
				    }
			    }
			    // Perceptions still held, and not already written and zeroed by an overtime or
			    // disability record, are written after the federal taxes.
			    if (totalPercepcionesGravado != 0 || totalPercepcionesExento != 0) {
				    agregarPercepciones(totalPercepcionesGravado, totalPercepcionesExento);
				    for(int x3 =0; x3 < tablaPercepciones.Rows.Count; x3++) {
					    agregarPercepcion(System.Convert.ToInt32(tablaPercepciones.Rows[x3]["Tipo"]),
					    tablaPercepciones.Rows[x3]["Clave"].ToString(),
					    tablaPercepciones.Rows[x3]["Concepto"].ToString(),
					    System.Convert.ToDouble(tablaPercepciones.Rows[x3]["ImporteGravado"]),
					    System.Convert.ToDouble(tablaPercepciones.Rows[x3]["ImporteExento"]));
				    }
			    }
        
			    // Deductions that were not already written and zeroed are written here, after the
			    // perceptions.
			    if (totalDeduccionesGravado != 0 || totalDeduccionesExento != 0) {
				    agregarDeducciones(totalDeduccionesGravado, totalDeduccionesExento);
				    for(int x4=0;x4<tablaDeducciones.Rows.Count;x4++) {
					    agregarDeduccion(System.Convert.ToInt32(tablaDeducciones.Rows[x4]["Tipo"]),
						tablaDeducciones.Rows[x4]["Clave"].ToString(),
						tablaDeducciones.Rows[x4]["Concepto"].ToString(),
						System.Convert.ToDouble(tablaDeducciones.Rows[x4]["ImporteGravado"]),
						System.Convert.ToDouble(tablaDeducciones.Rows[x4]["ImporteExento"]));
				    }
			    }
			    // Local taxes are written only when one of their totals is not zero, as version
			    // "1.0", with each row written as withheld or transferred from the fixed
			    // lower-case type.
			    if (totalTrasladosLocales != 0 || totalRetencionesLocales != 0) {
				    agregarImpuestosLocales("1.0", totalRetencionesLocales, totalTrasladosLocales);
			        for(int x5=0;x5<impuestosLocales.Rows.Count;x5++) {
				        if(impuestosLocales.Rows[x5]["Tipo"].ToString() == "retenido") {
					        agregarRetencionesLocales(impuestosLocales.Rows[x5]["Impuesto"].ToString(),
					        System.Convert.ToDouble(impuestosLocales.Rows[x5]["Tasa"]),
					        System.Convert.ToDouble(impuestosLocales.Rows[x5]["Importe"]));
				        }
				        else if(impuestosLocales.Rows[x5]["Tipo"].ToString() == "trasladado") {
					        agregarTrasladosLocales(impuestosLocales.Rows[x5]["Impuesto"].ToString(),
					        System.Convert.ToDouble(impuestosLocales.Rows[x5]["Tasa"]),
					        System.Convert.ToDouble(impuestosLocales.Rows[x5]["Importe"]));
				        }
			        }
			    }
		    }
		    #region "PAC"
		    /// <summary>
		    /// Sends the built XML to the stamping service given by urlTimbrar and, on success,
		    /// replaces _xml with the stamped document, reads selloSAT, builds the stamp string and
		    /// saves the file under the given folder and name.
		    /// </summary>
		    public void timbrar(string usuario, string password, string urlTimbrar, string rutaGuardarXml, string nombreXml) {
			    if (_mensajeError != "") return;
			    WSGeneraCFDI.Service servicio = new WSGeneraCFDI.Service();
			    WSGeneraCFDI.AuthSoapHd Authenticacion = new WSGeneraCFDI.AuthSoapHd();
			    WSGeneraCFDI.StructCfd Recibo;
                // _with1 is the same service object under another name; setting its Url points the
                // client at the given endpoint.
                var _with1 = servicio;

			    _with1.Url = urlTimbrar;
			    Authenticacion.strPassword = password;
			    Authenticacion.strUserName = usuario;
			    // The user name and password travel in the SOAP authentication header that is set
			    // on the service before the call.
			    servicio.AuthSoapHdValue = Authenticacion;
			    // The XML is sent Base64 encoded, and the stamped CFDI comes back Base64 encoded
			    // in Recibo.Cfdi.
			    Recibo = servicio.GetTicket(CodificarABase64(_xml));
			    if (Recibo.state == 0) {
				    _xml = DecodificarBase64ACadena(Recibo.Cfdi);
				    _selloSat = leerValorXML(_xml, "selloSAT", "");
				    generaCadenaTimbre(_xml);
				    escribirXML(_xml, rutaGuardarXml, nombreXml);
			    } else if(Recibo.state==-82) {
				    _xml = DecodificarBase64ACadena(Recibo.Cfdi);
				    _selloSat = leerValorXML(_xml, "selloSAT", "");
				    generaCadenaTimbre(_xml);
				    escribirXML(_xml, rutaGuardarXml, nombreXml);
                } else {
                    // Any other state stores the service's state and description as error 601 and
                    // returns before the dispose and cleanup below.
                    _codigoError = 601;
                    _mensajeError = "Se timbró incorrectamente: " + Recibo.state + "-" +  Recibo.Descripcion;
                    return;
                }
			    // The service is disposed and the references are cleared only after a stamped
			    // document was saved, and then a collection is forced.
			    servicio.Dispose();
			    Recibo = null;
			    Authenticacion = null;
			    System.GC.Collect();
		    }
		    #endregion        
	    }

}
