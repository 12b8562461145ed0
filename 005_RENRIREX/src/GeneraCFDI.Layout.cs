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
		    public void leerLayout(string TextoLayout, string CertificadoBase64)
		    {
			    if (_mensajeError != "") return;
			
			    double totalImpuestosTrasladados = 0;
			    double totalImpuestosRetenidos = 0;
			    double totalImpTrasl = 0;
			    double totalImpRetenidios = 0;
			    double totalPercepciones = 0;
			    double totalPerexen = 0;
			    double totalDeducciones = 0;
			    double totalDedexen = 0;
			    DataTable impuestosTraslado = new DataTable();
			    impuestosTraslado.Columns.Add("Tipo");
			    impuestosTraslado.Columns.Add("Impuesto");
			    impuestosTraslado.Columns.Add("Tasa");
			    impuestosTraslado.Columns.Add("Importe");
			    DataTable impuestosLocales = new DataTable();
			    impuestosLocales.Columns.Add("Tipo");
			    impuestosLocales.Columns.Add("Impuesto");
			    impuestosLocales.Columns.Add("Tasa");
			    impuestosLocales.Columns.Add("Importe");
			    DataTable percepcioness = new DataTable();
			    percepcioness.Columns.Add("Tipo");
			    percepcioness.Columns.Add("Clave");
			    percepcioness.Columns.Add("Concepto");
			    percepcioness.Columns.Add("ImporteGravado");
			    percepcioness.Columns.Add("ImporteExento");
			    DataTable deduccioness = new DataTable();
			    deduccioness.Columns.Add("Tipo");
			    deduccioness.Columns.Add("Clave");
			    deduccioness.Columns.Add("Concepto");
			    deduccioness.Columns.Add("ImporteGravado");
			    deduccioness.Columns.Add("ImporteExento");


			    //AGREGAR EL CERTIFICADO
			    agregarCertificadoBase64(CertificadoBase64);

			    //SE QUITAN LOS ESPACIOS EN BLANCO Y SE QUITAN LOS SIGNOS SEPARADORES
			    TextoLayout = Regex.Replace(TextoLayout, @"[\r\n]", " ");
			    TextoLayout = Regex.Replace(TextoLayout, @"\s+", " ");
			
			
			    //CREA EL XML
			    string buffer = TextoLayout;
			    string[] lineas = buffer.Split('[');

			    //LEE EL TEXTO Y LO RECORRE
			    byte[] data = System.Text.Encoding.UTF8.GetBytes(TextoLayout);
			    MemoryStream memorystream = new MemoryStream(data);
			    StreamReader reader = new StreamReader(memorystream);
			    string numEntidFed = "";
			    string numEntidPMora = "";
			    for(var x=0;x<lineas.Length;x++)
			    {
				    if (_mensajeError != "") return;
				    string linea = lineas[x].Trim();
				    string[] parametros = linea.Split('|');
				    if (parametros[0].Replace("ï»¿", "").Trim() != "")
				    {
					    int lastElementIndex = System.Convert.ToInt32(parametros.Length) - 1;
					    parametros[lastElementIndex] = parametros[lastElementIndex].Replace("\n", string.Empty);
					    parametros[lastElementIndex] = parametros[lastElementIndex].Replace("\r", string.Empty);

					    string nodo = "[" + parametros[0].Trim().TrimEnd();
					    try
					    {
						    switch (nodo)
						    {
                            case  "[Comprobante]":
                    
                                    if (Enumerable.Count(parametros)== 20)
                                    {
                                        agregarComprobante("3.2", parametros[1], parametros[2], parametros[3], parametros[4],
                                            parametros[5], System.Convert.ToDouble(parametros[6]), System.Convert.ToDouble(parametros[7]), parametros[8],
                                            parametros[9], parametros[10], System.Convert.ToDouble(parametros[11]), parametros[12],
                                            parametros[13],parametros[14],parametros[15],parametros[16],
                                            parametros[17],parametros[18], System.Convert.ToDouble(parametros[19]));                                
                                    }
			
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
								    if (Enumerable.Count(parametros)== 2) {
									    agregarEmisor(parametros[1], "");
									    } else {
									    agregarEmisor(parametros[1], parametros[2]);
									    }
								    if (Enumerable.Count(parametros)> 3) {
									    agregarDomicilioFiscal(parametros[3], parametros[4], parametros[5],
                                        parametros[6], parametros[7], parametros[8], parametros[9],
                                        parametros[10], parametros[11], parametros[12].Trim());
									    }
							    break;
                            case "[Lugar de expedicion]":
								    agregarExpedidoEn(parametros[1], parametros[2], parametros[3], parametros[4],
								    parametros[5], parametros[6], parametros[7], parametros[8],
								    parametros[9],parametros[10].Trim());
							    break;
                            case "[Regimen fiscal]":
								    agregarRegimenFiscal(parametros[1].Trim());
							    break;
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
										if(parametros.Length == 14 )
										_correo = parametros[13];
									    }
							
							    break;
                            case "[Concepto]":
							    if(parametros.Length == 7) {
								    string unidad = parametros[4]; 
								    agregarConcepto(System.Convert.ToDouble(parametros[1]), parametros[2],
								    parametros[3], unidad, System.Convert.ToDouble(parametros[5]),
								    System.Convert.ToDouble(parametros[6]),"");
								    }
							    if(parametros.Length == 8) 
							    	agregarConcepto(System.Convert.ToDouble(parametros[1]), parametros[2],
                                    parametros[3], parametros[4], System.Convert.ToDouble(parametros[5]),
                                    System.Convert.ToDouble(parametros[6]), parametros[7].Trim());
                            break;
                            case "[Concepto_Informacion_Aduanera]":
								    agregarConceptoIA(System.Convert.ToDouble(parametros[1]), parametros[2],
								    parametros[3], parametros[4], System.Convert.ToDouble(parametros[5]),
								    System.Convert.ToDouble(parametros[6]), parametros[7],parametros[8],parametros[9]);
                                    break;
            
                            case "[Impuestos]":
								    DataRow rowTraslado = impuestosTraslado.NewRow();
								    if (parametros[1] == "retenido" || parametros[1] == "Retenido") {
									    rowTraslado["Tipo"] = parametros[1];
									    rowTraslado["Impuesto"] = parametros[2];
									    rowTraslado["Importe"] = System.Convert.ToDouble(parametros[4]);
									    totalImpuestosRetenidos = totalImpuestosRetenidos + System.Convert.ToDouble(parametros[4]);
									    impuestosTraslado.Rows.Add(rowTraslado);
								    }
								    else if(parametros[1] == "trasladado" || parametros[1] == "Trasladado" || parametros[1] == "traslado") {
									    rowTraslado["Tipo"] = parametros[1];
									    rowTraslado["Impuesto"] = parametros[2];
									    rowTraslado["Tasa"] = parametros[3];
									    rowTraslado["Importe"] = System.Convert.ToDouble(parametros[4]);
									    totalImpuestosTrasladados = totalImpuestosTrasladados + System.Convert.ToDouble(parametros[4]);
									    impuestosTraslado.Rows.Add(rowTraslado);
								    }
								    else {
									    _codigoError = 506;
									    _mensajeError = "La opción " + parametros[1] + " no es válida";
									    return;
								    }
							    break;
							
                            case "[Traslado local]":
								    DataRow rowTrasladoLocal = impuestosLocales.NewRow();
								    rowTrasladoLocal["Tipo"] = "trasladado";
								    rowTrasladoLocal["Impuesto"] = parametros[1];
								    rowTrasladoLocal["Tasa"] = parametros[2];
								    rowTrasladoLocal["Importe"] = parametros[3];
								    totalImpTrasl = totalImpTrasl + System.Convert.ToDouble(parametros[3]);
								    impuestosLocales.Rows.Add(rowTrasladoLocal);
							    break;
                            case "[Retencion local]":
								    DataRow rowRetencionLocal = impuestosLocales.NewRow();
								    rowRetencionLocal["Tipo"] = "retenido";
								    rowRetencionLocal["Impuesto"] = parametros[1];
								    rowRetencionLocal["Tasa"] = parametros[2];
								    rowRetencionLocal["Importe"] = parametros[3];
								    totalImpRetenidios = totalImpRetenidios + System.Convert.ToDouble(parametros[3]);
								    impuestosLocales.Rows.Add(rowRetencionLocal);
							    break;
	
                            case "[Observacion]":
							    break;
							
							
                            case "[Donatarias11]":
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
									    _xmlWrite.WriteStartElement("cfdi:Impuestos");
									    _xmlWrite.WriteEndElement();
								    }
								    else {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(var y =0;y <impuestosTraslado.Rows.Count;y++) {
									        if (impuestosTraslado.Rows[y]["Tipo"].ToString() == "retenido" || impuestosTraslado.Rows[y]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosTraslado.Rows[y]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y]["Importe"]));
									        }
									        else if (impuestosTraslado.Rows[y]["Tipo"].ToString() == "trasladado" ||
										        impuestosTraslado.Rows[y]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosTraslado.Rows[y]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y]["Tasa"]),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y]["Importe"]));
									        }
								        }
								    }
								    agregarDonatarias("1.1", parametros[1], parametros[2], parametros[3]);
							    break;
                        
                            case "[Nomina11]":		
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
									    _xmlWrite.WriteStartElement("cfdi:Impuestos");
									    _xmlWrite.WriteEndElement();
								    }
							    	else {
								    	agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y =0; y < impuestosTraslado.Rows.Count;y++) {
									        if (impuestosTraslado.Rows[y]["Tipo"].ToString() == "retenido" ||
										    impuestosTraslado.Rows[y]["Tipo"].ToString() == "Retenido") {
										        agregarRetencion(impuestosTraslado.Rows[y]["Impuesto"].ToString(),
										        System.Convert.ToDouble(impuestosTraslado.Rows[y]["Importe"]));
									        }
									        else if (impuestosTraslado.Rows[y]["Tipo"].ToString() == "trasladado" ||
										    impuestosTraslado.Rows[y]["Tipo"].ToString() == "Trasladado") {
										        agregarTraslado(impuestosTraslado.Rows[y]["Impuesto"].ToString(),
										        System.Convert.ToDouble(impuestosTraslado.Rows[y]["Tasa"]),
										        System.Convert.ToDouble(impuestosTraslado.Rows[y]["Importe"]));
									        }
								        }
							        }
								    if(parametros[14].ToString() == "") parametros[14] = "0";
								    if(parametros[19].ToString() == "") parametros[19] = "0";
								    if(parametros[21].ToString() == "") parametros[21] = "0";
								    agregarNomina("1.1", parametros[1], parametros[2], parametros[3],
								    System.Convert.ToInt32(parametros[4]), parametros[5], parametros[6],
                                    parametros[7], parametros[8], System.Convert.ToInt32(parametros[9]),
                                    parametros[10], parametros[11], parametros[12], parametros[13],
                                    System.Convert.ToInt32(parametros[14]), parametros[15], parametros[16],
                                    parametros[17], parametros[18], System.Convert.ToDouble(parametros[19]),
                                    parametros[20], System.Convert.ToDouble(parametros[21]));
							    break;
                            case "[Percepcion]":
									    DataRow percepciones = percepcioness.NewRow();
									    percepciones["Tipo"] = parametros[1];
									    percepciones["Clave"] = parametros[2];
									    percepciones["Concepto"] = parametros[3];
									    percepciones["ImporteGravado"] = parametros[4];
									    percepciones["ImporteExento"] = parametros[5];
									    totalPercepciones = totalPercepciones + System.Convert.ToDouble(parametros[4]);
									    totalPerexen = totalPerexen + System.Convert.ToDouble(parametros[5]);
								    percepcioness.Rows.Add(percepciones);
								    break;
                            case "[Deduccion]":
									    DataRow deducciones = deduccioness.NewRow();
									    deducciones["Tipo"] = parametros[1];
									    deducciones["Clave"] = parametros[2];
									    deducciones["Concepto"] = parametros[3];
									    deducciones["ImporteGravado"] = parametros[4];
									    deducciones["ImporteExento"] = parametros[5];
									    totalDeducciones = totalDeducciones + System.Convert.ToDouble(parametros[4]);
									    totalDedexen = totalDedexen + System.Convert.ToDouble(parametros[5]);
									    deduccioness.Rows.Add(deducciones);
                                    break;
							
                            case "[Nomina_HoraExtra]":
                                if (totalPercepciones != 0 || totalPerexen != 0) {
									    agregarPercepciones(totalPercepciones, totalPerexen);
									    for(int y2 =0; y2 < percepcioness.Rows.Count; y2++) {
										    agregarPercepcion(System.Convert.ToInt32(percepcioness.Rows[y2]["Tipo"]),
										    percepcioness.Rows[y2]["Clave"].ToString(),
										    percepcioness.Rows[y2]["Concepto"].ToString(),
										    System.Convert.ToDouble(percepcioness.Rows[y2]["ImporteGravado"]),
										    System.Convert.ToDouble(percepcioness.Rows[y2]["ImporteExento"]));
									    }
									    totalPercepciones = 0;
									    totalPerexen = 0;
								    }
								    if (totalDeducciones != 0 || totalDedexen != 0) {
									    agregarDeducciones(totalDeducciones, totalDedexen);
									    for(int y3=0;y3 <deduccioness.Rows.Count;y3++) {
										    agregarDeduccion(System.Convert.ToInt32(deduccioness.Rows[y3]["Tipo"]),
											deduccioness.Rows[y3]["Clave"].ToString(),
											deduccioness.Rows[y3]["Concepto"].ToString(),
											System.Convert.ToDouble(deduccioness.Rows[y3]["ImporteGravado"]),
											System.Convert.ToDouble(deduccioness.Rows[y3]["ImporteExento"]));
									    }
									    totalDeducciones = 0;
									    totalDedexen = 0;
                                    }
								    agregarHorasExtra(System.Convert.ToInt32(parametros[1]), parametros[2].ToString(),
                                    System.Convert.ToInt32(parametros[3]), System.Convert.ToDouble(parametros[4]));
							    break;
                            case "[Nomina_Incapacidad]":
								    if (totalPercepciones != 0 || totalPerexen != 0) {
									    agregarPercepciones(totalPercepciones, totalPerexen);
									    for(int y4=0;y4<percepcioness.Rows.Count;y4++) {
										    agregarPercepcion( System.Convert.ToInt32(percepcioness.Rows[y4]["Tipo"]),
                                            percepcioness.Rows[y4]["Clave"].ToString(),
											percepcioness.Rows[y4]["Concepto"].ToString(),
											System.Convert.ToDouble(percepcioness.Rows[y4]["ImporteGravado"]),
											System.Convert.ToDouble(percepcioness.Rows[y4]["ImporteExento"]));
									    }
									    totalPercepciones = 0;
									    totalPerexen = 0;
								    }
								    if (totalDeducciones != 0 || totalDedexen != 0) {
									    agregarDeducciones(totalDeducciones, totalDedexen);
									    for(int y5=0; y5<deduccioness.Rows.Count;y5++) {
										    agregarDeduccion(System.Convert.ToInt32(deduccioness.Rows[y5]["Tipo"]),
											deduccioness.Rows[y5]["Clave"].ToString(),
											deduccioness.Rows[y5]["Concepto"].ToString(),
											System.Convert.ToDouble(deduccioness.Rows[y5]["ImporteGravado"]),
											System.Convert.ToDouble(deduccioness.Rows[y5]["ImporteExento"]));
									    }
									    totalDeducciones = 0;
									    totalDedexen = 0;
								    }
								    agregarIncapacidad(System.Convert.ToInt32(parametros[1]),
                                    System.Convert.ToInt32(parametros[2]), System.Convert.ToDouble(parametros[3]));
							    break;
                            case "[Nomina12]":
								    cerrarNodo("conceptos");
								    _xmlWrite.WriteStartElement("cfdi:Impuestos");
								    _xmlWrite.WriteEndElement();
								    _agregadoImpuestos = true;
								    agregarNomina12("1.2", parametros[1], parametros[2], parametros[3],
									parametros[4], parametros[5], parametros[6], parametros[7], parametros[8]);
								    if (Esquema.Errores.Mensajes.Count > 0) { _codigoError = 50; _mensajeError = Esquema.Errores.Mensajes[0]; }
								    if(_codigoError == 0) {
									    _agregadoNomina12 = true;
									    Esquema.AgregarEsquema("http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
									    _evitaCierre = true;
								    }
							    break;
                            case "[Nomina12_Emisor]":
								    agregarNominaEmisor12(parametros[1], parametros[2], parametros[3].Trim());
							    break;
                            case "[Nomina12_EntidadSNCF]":
								    agregarNominaEmisorEntidadSNCF12(parametros[1], parametros[2].Trim());
							    break;
                            case "[Nomina12_Receptor]":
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
								    if (!_agregadoIne && totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
								    }
								    else if (!_agregadoIne) {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y6 =0; y6 < impuestosTraslado.Rows.Count;y6++) {
										    if (impuestosTraslado.Rows[y6]["Tipo"].ToString() == "retenido" ||
										    impuestosTraslado.Rows[y6]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosTraslado.Rows[y6]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y6]["Importe"]));
										    }
										    else if (impuestosTraslado.Rows[y6]["Tipo"].ToString() == "trasladado" ||
										    impuestosTraslado.Rows[y6]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosTraslado.Rows[y6]["Impuesto"].ToString(),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y6]["Tasa"]),
											    System.Convert.ToDouble(impuestosTraslado.Rows[y6]["Importe"]));
										    }
									    }
									    totalImpuestosTrasladados = 0;
									    totalImpuestosRetenidos = 0;
								    }
								    if (parametros[1].ToString() == "Ordinario" &&
								    parametros[2].ToString() == "Ejecutivo Nacional") {
									    agregarIne("1.0", parametros[1].ToString(), parametros[2].ToString(),
									    System.Convert.ToInt32(parametros[3]));
								    }
								    else if (parametros[1].ToString() == "Ordinario" && 
								    parametros[2].ToString() == "Ejecutivo Estatal") {
									    if (_agregadoIne == false) { agregarIne("1.0", parametros[1].ToString(),
									    parametros[2].ToString(), 0); }
									    if (parametros[4].ToString() != numEntidFed) {
										    agregarEntidad(parametros[4].ToString(), "");
										    numEntidFed = parametros[4].ToString();
									    }
									    if(System.Convert.ToInt32(parametros[3]) != 0) {
										    agregarIneContabilidad(System.Convert.ToInt32(parametros[3]));
									    }
								    }
								    else if (parametros[1].ToString() == "Precampaña" || parametros[1].ToString() == "Campaña") {
									    if(_agregadoIne == false ) { agregarIne("1.0", parametros[1].ToString(), "", 0); }
									    if(parametros[4].ToString() != numEntidFed || parametros[5].ToString() != numEntidPMora) {
										    agregarEntidad(parametros[4].ToString(), parametros[5].ToString());
										    numEntidFed = parametros[4].ToString();
										    numEntidPMora = parametros[5].ToString();
									    }
									    if(System.Convert.ToInt32(parametros[3]) != 0) {
										    agregarIneContabilidad(System.Convert.ToInt32(parametros[3]));
									    }
								    }
							    break;
							
                            case "[INE11]":
								    if (totalImpuestosTrasladados == 0 && totalImpuestosRetenidos == 0) {
									    cerrarNodo("conceptos");
								    }
								    else {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y7 =0; y7 < impuestosTraslado.Rows.Count;y7++) {
										    if (impuestosTraslado.Rows[y7]["Tipo"].ToString() == "retenido" ||
										    impuestosTraslado.Rows[y7]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosTraslado.Rows[y7]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosTraslado.Rows[y7]["Importe"]));
										    }
										    else if (impuestosTraslado.Rows[y7]["Tipo"].ToString() == "trasladado" ||
										    impuestosTraslado.Rows[y7]["Tipo"].ToString() == "Trasladado") {
											    agregarTraslado(impuestosTraslado.Rows[y7]["Impuesto"].ToString(), 
												System.Convert.ToDouble(impuestosTraslado.Rows[y7]["Tasa"]),
												System.Convert.ToDouble(impuestosTraslado.Rows[y7]["Importe"]));
										    }
									    }
									    totalImpuestosTrasladados = 0;
									    totalImpuestosRetenidos = 0;
								    }
								    if (!_agregadoIne) {
							        	agregarIne11(parametros[1].ToString(), parametros[2].ToString(), (int.Parse(parametros[3].ToString())));
							        }
							    break;
                            case "[INE_Entidad]":
                                        agregarEntidad(parametros[1].ToString(), parametros[2].ToString());
                                        if ((int.Parse(parametros[3])) != 0) { agregarIneContabilidad(Convert.ToInt32(parametros[3])); }
                            
                                break;
                            case "[ComercioExt]":
								    if (totalImpuestosTrasladados != 0 || totalImpuestosRetenidos != 0) {
									    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
									    for(int y8 =0; y8 < impuestosTraslado.Rows.Count;y8++) {
										    if (impuestosTraslado.Rows[y8]["Tipo"].ToString() == "retenido" ||
										    impuestosTraslado.Rows[y8]["Tipo"].ToString() == "Retenido") {
											    agregarRetencion(impuestosTraslado.Rows[y8]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosTraslado.Rows[y8]["Importe"]));
										    }
										    else if (impuestosTraslado.Rows[y8]["Tipo"].ToString() == "trasladado" ||
										    impuestosTraslado.Rows[y8]["Tipo"].ToString() == "Trasladado" ||
										    impuestosTraslado.Rows[y8]["Tipo"].ToString() == "traslado") {
											    agregarTraslado(impuestosTraslado.Rows[y8]["Impuesto"].ToString(), 
                                                System.Convert.ToDouble(impuestosTraslado.Rows[y8]["Tasa"]),
                                                System.Convert.ToDouble(impuestosTraslado.Rows[y8]["Importe"]));
										    } else {
											    _codigoError = 500;
											    _mensajeError = "No se identificó la etiqueta: " +
												impuestosTraslado.Rows[y8]["Tipo"].ToString();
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
								    agregarComercioExteriorMercancia(parametros[1],
									parametros[2], double.Parse(parametros[3].ToString()), 
                                    parametros[4], double.Parse(parametros[5].ToString()), 
                                    double.Parse(parametros[6].ToString()));
							    break;
                            case "[ComercioExt_DescripcionesEspcificas]":
								    agregarComercioExteriorMercanciaDescripcionesEspeciales(
									parametros[1], parametros[2],
									parametros[3],parametros[4]);
							    break;
						    default:
								_codigoError = 500;
								_mensajeError = "Opción de LayOut " + nodo + " no válida";
							    break;
						    }
					    }
					    catch(Exception er){
						    _codigoError = 504;
						    _mensajeError = er.Message + ": El número de parámetros en el nodo '" + parametros[0] + "' en el Layout es incorrecto.";
						    return; 
					    }
				    }
			    }
	        
			    //CIERRA EL READER
			    reader.Close();
			
		        if (_agregadoComplemento == false && _agregadoImpuestos == false) {
				    agregarImpuestos(totalImpuestosRetenidos, totalImpuestosTrasladados);
				    for(int x2=0;x2 < impuestosTraslado.Rows.Count;x2++) {
					    if (impuestosTraslado.Rows[x2]["Tipo"].ToString() == "retenido" ||
					    impuestosTraslado.Rows[x2]["Tipo"].ToString() == "Retenido") {
						    agregarRetencion(impuestosTraslado.Rows[x2]["Impuesto"].ToString(),
						    System.Convert.ToDouble(impuestosTraslado.Rows[x2]["Importe"]));
					    }
					    else if (impuestosTraslado.Rows[x2]["Tipo"].ToString() == "trasladado" ||
					    impuestosTraslado.Rows[x2]["Tipo"].ToString() == "Trasladado") {
						    agregarTraslado(impuestosTraslado.Rows[x2]["Impuesto"].ToString(),
						    System.Convert.ToDouble(impuestosTraslado.Rows[x2]["Tasa"]),
						    System.Convert.ToDouble(impuestosTraslado.Rows[x2]["Importe"]));
					    }
				    }
			    }
			    if (totalPercepciones != 0 || totalPerexen != 0) {
				    agregarPercepciones(totalPercepciones, totalPerexen);
				    for(int x3 =0; x3 < percepcioness.Rows.Count; x3++) {
					    agregarPercepcion(System.Convert.ToInt32(percepcioness.Rows[x3]["Tipo"]),
					    percepcioness.Rows[x3]["Clave"].ToString(),
					    percepcioness.Rows[x3]["Concepto"].ToString(),
					    System.Convert.ToDouble(percepcioness.Rows[x3]["ImporteGravado"]),
					    System.Convert.ToDouble(percepcioness.Rows[x3]["ImporteExento"]));
				    }
			    }
        
			    if (totalDeducciones != 0 || totalDedexen != 0) {
				    agregarDeducciones(totalDeducciones, totalDedexen);
				    for(int x4=0;x4<deduccioness.Rows.Count;x4++) {
					    agregarDeduccion(System.Convert.ToInt32(deduccioness.Rows[x4]["Tipo"]),
						deduccioness.Rows[x4]["Clave"].ToString(),
						deduccioness.Rows[x4]["Concepto"].ToString(),
						System.Convert.ToDouble(deduccioness.Rows[x4]["ImporteGravado"]),
						System.Convert.ToDouble(deduccioness.Rows[x4]["ImporteExento"]));
				    }
			    }
			    if (totalImpTrasl != 0 || totalImpRetenidios != 0) {
				    agregarImpuestosLocales("1.0", totalImpRetenidios, totalImpTrasl);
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
		    public void timbrar(string usuario, string password, string urlTimbrar, string rutaGuardarXml, string nombreXml) {
			    if (_mensajeError != "") return;
			    WSGeneraCFDI.Service WSgenerarXML = new WSGeneraCFDI.Service();
			    WSGeneraCFDI.AuthSoapHd Authenticacion = new WSGeneraCFDI.AuthSoapHd();
			    WSGeneraCFDI.StructCfd Recibo = new WSGeneraCFDI.StructCfd();
                var _with1 = WSgenerarXML;

			    _with1.Url = urlTimbrar;
			    Authenticacion.strPassword = password;
			    Authenticacion.strUserName = usuario;
			    WSgenerarXML.AuthSoapHdValue = Authenticacion;
			    Recibo = WSgenerarXML.GetTicket(CodificarABase64(_xml));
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
                    _codigoError = 601;
                    _mensajeError = "Se timbró incorrectamente: " + Recibo.state + "-" +  Recibo.Descripcion;
                    return;
                }
			    WSgenerarXML.Dispose();
			    Recibo = null;
			    Authenticacion = null;
			    System.GC.Collect();
		    }
		    #endregion        
	    }

}
