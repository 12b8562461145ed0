/*
 * Checks a payroll CFDI XML (versions 3.2 and 3.3 with a payroll 1.2 supplement) against numbered
 * rules, reporting each failure through AgregarError with a code and then continuing, so one
 * document can collect many codes. Every rule reads shared node fields (cfdi, nodeEmi, nodeRec,
 * nodeNomina, nodeNomEmi, nodeNomRec, nodeNomPer) through the cfdiNS namespace manager. Some rules
 * also fill fields that later rules read, so call order matters. The EmisorRFC rules set RfcEmisor
 * and leyendaRfcEmisor for the regimen, CURP, EntidadSNCF and subcontracting rules.
 * nom_LeerTotalesPercepciones loads the percepción totals that rules 50 to 53 compare against. The
 * Conceptos and MontoRecursoPropio rules compare with decTotalPercepciones, decTotalOtrosPagos and
 * decTotalDeducciones, which no method here assigns, so those must already hold their totals.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using CrystalDecisions.CrystalReports.Engine;

using System.Linq;
using System.Globalization;

namespace RENRIREX
{
	public partial class GeneraCFDI
	{
		#region Validaciones CFDI 3.2
		//Regla 10
		private void cfdi_32_LugarExpedicion()
		{
			// The postal code must pass both the five-digit pattern and the catCodigoPostal
			// lookup; either failure adds code 11, so a bad value can add it twice.
			XmlAttribute atribExp = cfdi.Attributes["LugarExpedicion"];
			if (!RegexValido(atribExp.Value, @"[0-9]{5}"))
				AgregarError(11);
			if (!catCodigoPostal(atribExp.Value))
				AgregarError(11);
		}
		//Regla 11
		private void cfdi_32_AtributosNulos()
		{

			if (cfdi.Attributes["motivoDescuento"] != null)
				AgregarError(12);
			// TipoCambio may be absent or exactly the string "1"; the comparison is on text, so a
			// value such as "1.00" adds code 5.
			if (cfdi.Attributes["TipoCambio"] != null && cfdi.Attributes["TipoCambio"].Value != "1")
				AgregarError(5);
			if (cfdi.Attributes["NumCtaPago"] != null)
				AgregarError(13);
			if (cfdi.Attributes["condicionesDePago"] != null)
				AgregarError(14);
			if (cfdi.Attributes["SerieFolioFiscalOrig"] != null)
				AgregarError(15);
			if (cfdi.Attributes["FechaFolioFiscalOrig"] != null)
				AgregarError(16);
			if (cfdi.Attributes["MontoFolioFiscalOrig"] != null)
				AgregarError(17);

		}
		//Regla 12
		private void cfdi_32_EmisorRFC()
		{
			// RfcEmisor and leyendaRfcEmisor are kept in fields because later rules read them, so
			// this must run before cfdi_32_EmisorRegimen, nom_EmisorCurp, nom_EmisorEntidadSNCF
			// and nom_ReceptorSubContratacion.
			RfcEmisor = nodeEmi.Attributes["rfc"].Value;
			leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);

		}
		//Regla 13
		private void cfdi_32_EmisorDomExpe()
		{
			if (cfdi.SelectSingleNode("cfdi:Emisor/cfdi:DomicilioFiscal", cfdiNS) != null)
				AgregarError(21);
			if (cfdi.SelectSingleNode("cfdi:Emisor/cfdi:ExpedidoEn", cfdiNS) != null)
				AgregarError(22);

		}
		//Regla 14
		private void cfdi_32_EmisorRegimen()
		{
			XmlNodeList nodesRegimen = nodeEmi.SelectNodes("cfdi:RegimenFiscal", cfdiNS);
			// Exactly one RegimenFiscal child is expected; the first one is then checked against
			// the general catalog.
			if (nodesRegimen.Count != 1)
				AgregarError(23);
			if (!catRegimenFiscal(nodesRegimen[0].Attributes["Regimen"].Value))
				AgregarError(24);
			// RFC length picks the catalog: a 12-character RFC must use a regimen from
			// catRegimenFiscalPerMoral, a 13-character one from catRegimenFiscalPerFisica, and
			// other lengths skip both checks.
			if (RfcEmisor.Length == 12 && !catRegimenFiscalPerMoral(nodesRegimen[0].Attributes["Regimen"].Value))
				AgregarError(25);
			if (RfcEmisor.Length == 13 && !catRegimenFiscalPerFisica(nodesRegimen[0].Attributes["Regimen"].Value))
				AgregarError(26);
		}
		//Regla 15
		private void cfdi_32_ReceptorRFC()
		{
			RfcReceptor = nodeRec.Attributes["rfc"].Value;
			// The receptor RFC must have 13 characters; its lookup result is then searched
			// case-sensitively for "Inscrito".
			if (RfcReceptor.Length != 13)
				AgregarError(27);
			leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);
			if (!leyendaRfcReceptor.Contains("Inscrito"))
				AgregarError(28);
		}
		//Regla 16
		private void cfdi_32_ReceptorDom()
		{
			if (nodeRec.SelectSingleNode("cfdi:Domicilio", cfdiNS) != null)
				AgregarError(29);
		}
		//Regla 17
		private void cfdi_32_Conceptos()
		{
			XmlNode nodeConceptos = cfdi.SelectSingleNode("cfdi:Conceptos", cfdiNS);
			// Conceptos must have exactly one child, and that Concepto must itself have no
			// children; both failures share code 30.
			if (nodeConceptos.ChildNodes.Count != 1)
				AgregarError(30);
			XmlNode nodeConc = nodeConceptos.FirstChild;
			if (nodeConc.ChildNodes.Count > 0)
				AgregarError(30);
			if (nodeConc.Attributes["noIdentificacion"] != null)
				AgregarError(31);
			if (nodeConc.Attributes["cantidad"].Value != "1")
				AgregarError(32);
			if (nodeConc.Attributes["unidad"].Value != "ACT")
				AgregarError(33);
			if (nodeConc.Attributes["descripcion"].Value != "Pago de nómina")
				AgregarError(34);
			// Both amounts must equal percepciones plus otros pagos; for example 1500 in
			// percepciones and 200 in otros pagos means valorUnitario and importe must each be
			// 1700.
			if (Convert.ToDecimal(nodeConc.Attributes["valorUnitario"].Value) != (decTotalPercepciones + decTotalOtrosPagos))
				AgregarError(35);
			if (Convert.ToDecimal(nodeConc.Attributes["importe"].Value) != (decTotalPercepciones + decTotalOtrosPagos))
				AgregarError(36);
		}
		//Regla 18
		private void cfdi_32_Impuestos()
		{
			XmlNode nodeImp = cfdi.SelectSingleNode("cfdi:Impuestos", cfdiNS);
			// Under 3.2 an Impuestos node must be present but empty: missing, with children or
			// with any attribute, each case adds code 37.
			if (nodeImp == null)
				AgregarError(37);
			else
			{
				if (nodeImp.ChildNodes.Count > 0)
					AgregarError(37);
			}
			if (nodeImp != null && nodeImp.Attributes.Count > 0)
				AgregarError(37);

		}
		#endregion

		#region Validaciones CFDI 3.3
		//Regla 19
		private void cfdi_33_Moneda()
		{
			// Moneda, FormaPago and TipoDeComprobante are compared as exact, case-sensitive
			// strings.
			if (cfdi.Attributes["Moneda"].Value != "MXN")
				AgregarError(38);
		}
		//Regla 20
		private void cfdi_33_FormaPago()
		{
			if (cfdi.Attributes["FormaPago"].Value != "99")
				AgregarError(39);
		}
		//Regla 21
		private void cfdi_33_TipoDeComprobante()
		{
			if (cfdi.Attributes["TipoDeComprobante"].Value != "N")
				AgregarError(40);
		}
		//Regla 22
		private void cfdi_33_EmisorRFC()
		{
			// Version 3.3 reads the capitalised Rfc attribute; the fields it sets serve the same
			// later rules as in 3.2.
			RfcEmisor = nodeEmi.Attributes["Rfc"].Value;
			leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);
		}
		//Regla 23
		private void cfdi_33_ReceptorRFC()
		{
			RfcReceptor = nodeRec.Attributes["Rfc"].Value;
			if (RfcReceptor.Length != 13)
				AgregarError(43);
			leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);
			if (!leyendaRfcReceptor.Contains("Inscrito"))
				AgregarError(44);
		}
		//Regla 24
		private void cfdi_33_Conceptos()
		{
			XmlNode nodeConceptos = cfdi.SelectSingleNode("cfdi:Conceptos", cfdiNS);
			// Unlike 3.2, only more than one child is reported here.
			if (nodeConceptos.ChildNodes.Count > 1)
				AgregarError(45);
			XmlNode nodeConc = nodeConceptos.FirstChild;
			if (nodeConc.ChildNodes.Count > 0)
				AgregarError(45);
			// ClaveProdServ and ClaveUnidad must both be present with the fixed values, while
			// Unidad and NoIdentificacion must be absent.
			if (nodeConc.Attributes["ClaveProdServ"] == null || nodeConc.Attributes["ClaveProdServ"].Value != "84111505")
				AgregarError(46);
			if (nodeConc.Attributes["NoIdentificacion"] != null)
				AgregarError(47);
			if (nodeConc.Attributes["Cantidad"].Value != "1")
				AgregarError(48);
			if (nodeConc.Attributes["ClaveUnidad"] == null || nodeConc.Attributes["ClaveUnidad"].Value != "ACT")
				AgregarError(49);
			if (nodeConc.Attributes["Unidad"] != null)
				AgregarError(50);
			if (nodeConc.Attributes["Descripcion"].Value != "Pago de nómina")
				AgregarError(51);
			if (Convert.ToDecimal(nodeConc.Attributes["ValorUnitario"].Value) != (decTotalPercepciones + decTotalOtrosPagos))
				AgregarError(52);
			if (Convert.ToDecimal(nodeConc.Attributes["Importe"].Value) != (decTotalPercepciones + decTotalOtrosPagos))
				AgregarError(53);
			// Descuento, when present, must equal decTotalDeducciones; when absent, it is accepted
			// only if decTotalDeducciones is not above zero.
			if (nodeConc.Attributes["Descuento"] != null)
			{
				if (Convert.ToDecimal(nodeConc.Attributes["Descuento"].Value) != decTotalDeducciones)
					AgregarError(54);
			}
			else
			{
				if (decTotalDeducciones > 0)
					AgregarError(54);
			}
		}
		//Regla 25
		private void cfdi_33_Impuestos()
		{

			// Version 3.3 requires the Impuestos node to be absent, the reverse of the 3.2 rule.
			if (cfdi.SelectSingleNode("cfdi:Impuestos", cfdiNS) != null)
				AgregarError(55);
		}
		#endregion

		#region Validaciones Nomina
		//Regla 26
		private void nom_Nomina()
		{
			// A missing Version and a Version other than "1.2" both add code 135.
			if (nodeNomina.Attributes["Version"] != null)
			{
				if (nodeNomina.Attributes["Version"].Value != "1.2")
					AgregarError(135);
			}
			else
				AgregarError(135);
			// At least one of TotalPercepciones and TotalOtrosPagos must be present.
			if (nodeNomina.Attributes["TotalPercepciones"] == null && nodeNomina.Attributes["TotalOtrosPagos"] == null)
				AgregarError(57);

			if (nodesNomina.Count > 1)
			{
				// The counts include every supplement whose date equals nodeNomina's; if
				// nodeNomina is itself in nodesNomina it counts once, so a count above 1 means
				// another supplement repeats the same start or end date.
				int iPagoInicial = nodesNomina.Cast<XmlNode>().Where(nod => (nod != null && nod.Attributes["FechaInicialPago"].Value == nodeNomina.Attributes["FechaInicialPago"].Value)).Count();
				int iPagoFinal = nodesNomina.Cast<XmlNode>().Where(nod => (nod != null && nod.Attributes["FechaFinalPago"].Value == nodeNomina.Attributes["FechaFinalPago"].Value)).Count();

				if (iPagoInicial > 1 || iPagoFinal > 1) { AgregarError(135); }

				int iClaveCurp = nodesNomina.Cast<XmlNode>().Where(nod => (nod != null && nod.SelectSingleNode(@"nomina12:Receptor", cfdiNS).Attributes["Curp"].Value == nodeNomina.SelectSingleNode(@"nomina12:Receptor", cfdiNS).Attributes["Curp"].Value)).Count();

				// Every supplement must match this CURP. Any count short of nodesNomina.Count
				// raises 135.
				if (iClaveCurp != nodesNomina.Count)
				{
					AgregarError(135);
				}
			}
		}
		//Regla 27
		private void nom_TipoNomina()
		{
			// TipoNomina "O" needs a PeriodicidadPago matching 0[1-9], and "E" needs exactly "99";
			// other catalog values skip both checks.
			XmlAttribute nodeTipo = nodeNomina.Attributes["TipoNomina"];
			if (!catTipoNomina(nodeTipo.Value))
				AgregarError(58);
			if (nodeTipo.Value == "O" && !RegexValido(nodeNomRec.Attributes["PeriodicidadPago"].Value, @"0[1-9]"))
				AgregarError(59);
			if (nodeTipo.Value == "E" && nodeNomRec.Attributes["PeriodicidadPago"].Value != "99")
				AgregarError(60);
		}
		//Regla 28
		private void nom_FechaPago()
		{
			// Dates are compared as strings, which follows date order only when both use the same
			// fixed-width format such as yyyy-MM-dd.
			if (string.Compare(nodeNomina.Attributes["FechaInicialPago"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0)
				AgregarError(61);
		}
		//Regla 29
		private void nom_TotalPercepciones()
		{
			XmlNode nodePer = nodeNomina.SelectSingleNode("nomina12:Percepciones", cfdiNS);
			if (nodePer != null)
			{
				// Missing subtotal attributes count as zero; for example TotalSueldos 1000 and
				// TotalSeparacionIndemnizacion 500 with no jubilación total require
				// TotalPercepciones to be 1500.
				decimal decTotSueldos = 0;
				decimal totalSeparacionIndemnizacion = 0;
				decimal totalJubilacionPensionRetiro = 0;
				decimal decTotalPercXML = 0;
				if (nodePer.Attributes["TotalSueldos"] != null)
					decTotSueldos = Convert.ToDecimal(nodePer.Attributes["TotalSueldos"].Value);
				if (nodePer.Attributes["TotalSeparacionIndemnizacion"] != null)
					totalSeparacionIndemnizacion = Convert.ToDecimal(nodePer.Attributes["TotalSeparacionIndemnizacion"].Value);
				if (nodePer.Attributes["TotalJubilacionPensionRetiro"] != null)
					totalJubilacionPensionRetiro = Convert.ToDecimal(nodePer.Attributes["TotalJubilacionPensionRetiro"].Value);
				if (nodeNomina.Attributes["TotalPercepciones"] != null)
					decTotalPercXML = Convert.ToDecimal(nodeNomina.Attributes["TotalPercepciones"].Value);
				else
					AgregarError(63);
				if (decTotalPercXML != (decTotSueldos + totalSeparacionIndemnizacion + totalJubilacionPensionRetiro))
					AgregarError(63);

			}
			else
			{
				// Without a Percepciones node, TotalPercepciones must be absent.
				if (nodeNomina.Attributes["TotalPercepciones"] != null)
					AgregarError(62);
			}

		}
		//Regla 30
		private void nom_TotalDeducciones()
		{
			XmlNode NodeDed = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
			if (NodeDed != null)
			{
				// TotalDeducciones must equal TotalOtrasDeducciones plus TotalImpuestosRetenidos,
				// each missing subtotal counting as zero; without a Deducciones node it must be
				// absent.
				decimal totalOtrasDeducciones = 0;
				decimal totalImpuestosRetenidos = 0;
				decimal decTotalDedXML = 0;
				if (NodeDed.Attributes["TotalOtrasDeducciones"] != null)
					totalOtrasDeducciones = Convert.ToDecimal(NodeDed.Attributes["TotalOtrasDeducciones"].Value);
				if (NodeDed.Attributes["TotalImpuestosRetenidos"] != null)
					totalImpuestosRetenidos = Convert.ToDecimal(NodeDed.Attributes["TotalImpuestosRetenidos"].Value);
				if (nodeNomina.Attributes["TotalDeducciones"] != null)
					decTotalDedXML = Convert.ToDecimal(nodeNomina.Attributes["TotalDeducciones"].Value);
				else
					AgregarError(65);
				if (decTotalDedXML != (totalOtrasDeducciones + totalImpuestosRetenidos))
					AgregarError(65);

			}
			else
			{
				if (nodeNomina.Attributes["TotalDeducciones"] != null)
					AgregarError(64);
			}
		}
		//Regla 31
		private void nom_TotalOtrosPagos()
		{
			XmlNode nodeOtrPag = nodeNomina.SelectSingleNode("nomina12:OtrosPagos", cfdiNS);
			if (nodeOtrPag != null)
			{
				// The Importe values of all OtroPago children are summed; a missing
				// TotalOtrosPagos counts as zero, so it adds code 66 only when that sum is not
				// zero.
				decimal decTotalOP = 0;
				decimal decTotalOtrPagosXML = 0;
				foreach (XmlNode nodeOtroP in nodeOtrPag.SelectNodes("nomina12:OtroPago", cfdiNS))
				{
					decTotalOP += Convert.ToDecimal(nodeOtroP.Attributes["Importe"].Value);
				}
				if (nodeNomina.Attributes["TotalOtrosPagos"] != null)
					decTotalOtrPagosXML = Convert.ToDecimal(nodeNomina.Attributes["TotalOtrosPagos"].Value);
				if (decTotalOtrPagosXML != decTotalOP)
					AgregarError(66);
			}
		}
		//Regla 32
		private void nom_EmisorRFC()
		{
			// RfcPatronOrigen is optional, but when present its lookup result must contain
			// "Inscrito".
			if (nodeNomEmi.Attributes["RfcPatronOrigen"] != null)
			{
				string leyendaRfcPatron = ConsultaRFCInscrito(nodeNomEmi.Attributes["RfcPatronOrigen"].Value);
				if (!leyendaRfcPatron.Contains("Inscrito"))
					AgregarError(67);
			}
		}
		//Regla 33
		private void nom_EmisorCurp()
		{
			// Depends on RfcEmisor from the EmisorRFC rule: a 12-character RFC must not carry Curp
			// and a 13-character one must; only the error codes differ between versions.
			if (VersionCFDI == "3.2")
			{
				if (nodeNomEmi.Attributes["Curp"] != null)
				{
					if (RfcEmisor.Length == 12)
						AgregarError(18);
				}
				else
				{
					if (RfcEmisor.Length == 13)
						AgregarError(19);
				}
			}
			if (VersionCFDI == "3.3")
			{
				if (nodeNomEmi.Attributes["Curp"] != null)
				{
					if (RfcEmisor.Length == 12)
						AgregarError(41);
				}
				else
				{
					if (RfcEmisor.Length == 13)
						AgregarError(42);
				}
			}
		}
		//Regla 34
		private void nom_EmisorRegistroPatronal()
		{
			// A TipoContrato matching 0[1-8] requires RegistroPatronal, and any other TipoContrato
			// forbids it.
			if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, @"0[1-8]"))
			{
				if (nodeNomEmi.Attributes["RegistroPatronal"] == null)
					AgregarError(68);
			}
			else
			{
				if (nodeNomEmi.Attributes["RegistroPatronal"] != null)
					AgregarError(69);
			}
			// Once RegistroPatronal is present, each of the five receptor attributes is required
			// and reported under its own code.
			if (nodeNomEmi.Attributes["RegistroPatronal"] != null)
			{
				if (nodeNomRec.Attributes["NumSeguridadSocial"] == null)
					AgregarError(70);
				if (nodeNomRec.Attributes["FechaInicioRelLaboral"] == null)
					AgregarError(71);
				if (nodeNomRec.Attributes["Antigüedad"] == null)
					AgregarError(72);
				if (nodeNomRec.Attributes["RiesgoPuesto"] == null)
					AgregarError(73);
				if (nodeNomRec.Attributes["SalarioDiarioIntegrado"] == null)
					AgregarError(74);
			}
		}
		//Regla 35
		private void nom_EmisorEntidadSNCF()
		{
			// The text of leyendaRfcEmisor decides whether an EntidadSNCF node is required (code
			// 75) or forbidden (code 76).
			if (leyendaRfcEmisor != null && leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS) == null)
				AgregarError(75);
			if (!leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS) != null)
				AgregarError(76);
		}
		//Regla 36
		private void nom_EmisorOrigenRecurso()
		{
			XmlNode nodeEntSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS);
			if (nodeEntSNCF != null)
			{
				XmlAttribute atribOrigen = nodeEntSNCF.Attributes["OrigenRecurso"];
				if (!catOrigenRecurso(atribOrigen.Value))
					AgregarError(77);
				// OrigenRecurso "IM" requires MontoRecursoPropio, and any other origin forbids it.
				if (atribOrigen.Value == "IM" && nodeEntSNCF.Attributes["MontoRecursoPropio"] == null)
					AgregarError(78);
				if (atribOrigen.Value != "IM" && nodeEntSNCF.Attributes["MontoRecursoPropio"] != null)
					AgregarError(79);
			}
		}
		//Regla 37
		private void nom_EmisorMontoRecursoPropio()
		{
			decimal decMontoRecursoPropio = 0;
			XmlNode nodeEntSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS);
			if (nodeEntSNCF != null)
			{
				XmlAttribute atribMontoRecurso = nodeEntSNCF.Attributes["MontoRecursoPropio"];
				if (atribMontoRecurso != null)
				{
					decMontoRecursoPropio = Convert.ToDecimal(atribMontoRecurso.Value);
					// The own-resource amount must be strictly below percepciones plus otros
					// pagos; for example with totals 1000 and 0, a MontoRecursoPropio of 1000 adds
					// code 80.
					if (decMontoRecursoPropio >= (decTotalOtrosPagos + decTotalPercepciones))
						AgregarError(80);
				}
			}
		}
		//Regla 38
		private void nom_ReceptorTipoContrato()
		{
			if (!catTipoContrato(nodeNomRec.Attributes["TipoContrato"].Value))
				AgregarError(81);
		}
		//Regla 39
		private void nom_ReceptorTipoJornada()
		{
			if (nodeNomRec.Attributes["TipoJornada"] != null)
			{
				if (!catTipoJornada(nodeNomRec.Attributes["TipoJornada"].Value))
					AgregarError(82);
			}
		}
		//Regla 40
		private void nom_ReceptorFechaInicioRelLaboral()
		{
			// The employment start date may not fall after FechaFinalPago, using the same string
			// comparison as rule 28.
			if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null)
				if (string.Compare(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0)
					AgregarError(83);
		}
		//Regla 41
		private void nom_ReceptorAntigüedad()
		{
			if (nodeNomRec.Attributes["Antigüedad"] != null)
			{
				DateTime dtStart;
				if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null)
					dtStart = Convert.ToDateTime(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value);
				else
				{
					// Without FechaInicioRelLaboral the start becomes DateTime.MinValue, so the
					// week check accepts nearly any value and the year/month/day check almost
					// always adds code 85.
					dtStart = DateTime.MinValue;
				}
				DateTime dtEnd = Convert.ToDateTime(nodeNomina.Attributes["FechaFinalPago"].Value);
				// Removing every "P" leaves either a week form such as "3W" or a year/month/day
				// form such as "1Y2M3D".
				string isoAntiguedad = nodeNomRec.Attributes["Antigüedad"].Value.Replace("P", "");
				if (RegexValido(isoAntiguedad, @"[1-9][0-9]{0,3}W"))
				{
					// Both ends count as whole days, so a span of 20 days gives (20 + 1) / 7 = 3
					// full weeks, and "3W" passes while "4W" adds code 84.
					double semanas = ((dtEnd - dtStart).TotalDays + 1) / 7;
					if (Convert.ToDouble(isoAntiguedad.Replace("W", "")) > Math.Floor(semanas))
						AgregarError(84);
				}
				else
				{
					int dias = 0, meses = 0, anios = 0;
					// Each unit is taken from the first match of its pattern; a unit that does not
					// match stays zero.
					String diasString = Regex.Match(isoAntiguedad, @"([1-9]|[12][0-9]|3[01])D").Value.Replace("D", "");
					String mesesString = Regex.Match(isoAntiguedad, @"([1-9]|1[012])M").Value.Replace("M", "");
					String aniosString = Regex.Match(isoAntiguedad, @"[1-9][0-9]?Y").Value.Replace("Y", "");
					if (!string.IsNullOrEmpty(diasString))
						dias = Convert.ToInt16(diasString);
					if (!string.IsNullOrEmpty(mesesString))
						meses = Convert.ToInt16(mesesString);
					if (!string.IsNullOrEmpty(aniosString))
						anios = Convert.ToInt16(aniosString);
					// The duration must land exactly on the period end; for "1Y2M3D" the start
					// plus one year, two months and two days must equal FechaFinalPago, the minus
					// one making the start day count as day one.
					DateTime fechaCalculada = dtStart.AddYears(anios);
					fechaCalculada = fechaCalculada.AddMonths(meses);
					fechaCalculada = fechaCalculada.AddDays(dias - 1);
					if (fechaCalculada != dtEnd)
						AgregarError(85);
				}
			}
		}
		//Regla 42
		private void nom_ReceptorTipoRegimen()
		{
			XmlAttribute atribTipoRegimen = nodeNomRec.Attributes["TipoRegimen"];
			if (!catTipoRegimen(atribTipoRegimen.Value))
				AgregarError(86);
			// The contract and regime codes are paired by their patterns: contracts 01 to 08 need
			// regimes 02 to 04, and contracts 09 and above need regimes 05 and above.
			if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, @"0[1-8]") && !RegexValido(atribTipoRegimen.Value, @"0[2-4]"))
				AgregarError(87);
			if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, @"09|[1-9][0-9]") && !RegexValido(atribTipoRegimen.Value, @"0[5-9]|[1-9][0-9]"))
				AgregarError(88);
		}
		//Regla 43
		private void nom_ReceptorRiesgoPuesto()
		{
			if (nodeNomRec.Attributes["RiesgoPuesto"] != null && !catRiesgoPuesto(nodeNomRec.Attributes["RiesgoPuesto"].Value))
				AgregarError(89);
		}
		//Regla 44
		private void nom_ReceptorPeriodicidadPago()
		{
			if (!catPeriodicidadPago(nodeNomRec.Attributes["PeriodicidadPago"].Value))
				AgregarError(90);
		}
		//Regla 45
		private void nom_ReceptorBanco()
		{
			if (nodeNomRec.Attributes["Banco"] != null)
			{
				if (!catBanco(nodeNomRec.Attributes["Banco"].Value))
					AgregarError(91);
			}
		}
		//Regla 46
		private void nom_ReceptorCuentaBancaria()
		{
			XmlAttribute atribCuenta = nodeNomRec.Attributes["CuentaBancaria"];
			if (atribCuenta != null)
			{
				// Only lengths 10, 11, 16 and 18 are accepted.
				if (!(atribCuenta.Value.Length == 10 || atribCuenta.Value.Length == 11 || atribCuenta.Value.Length == 16 || atribCuenta.Value.Length == 18))
					AgregarError(92);
				else
				{
					// An 18-character value must pass VerificarDigitoControlCLABE and must not
					// carry Banco; the shorter lengths require Banco instead.
					if (atribCuenta.Value.Length == 18)
					{
						if (nodeNomRec.Attributes["Banco"] != null)
							AgregarError(93);
						if (!VerificarDigitoControlCLABE(atribCuenta.Value))
							AgregarError(94);
					}
					else if (nodeNomRec.Attributes["Banco"] == null)
						AgregarError(95);
				}
			}
		}
		//Regla 47
		private void nom_ReceptorClaveEntFed()
		{
			if (!catEstado(nodeNomRec.Attributes["ClaveEntFed"].Value, "MEX"))
				AgregarError(96);
		}
		//Regla 48
		private void nom_ReceptorSubContratacion()
		{
			//Obtenemos los nodes SubContratacion, si los hay
			XmlNodeList nodeSucont = nodeNomRec.SelectNodes("nomina12:SubContratacion", cfdiNS);
			// When leyendaRfcEmisor contains "Subcontratacion", at least one SubContratacion node
			// is required.
			if (leyendaRfcEmisor.Contains("Subcontratacion"))
			{
				if (nodeSucont.Count == 0)
					AgregarError(20);
			}
			if (nodeSucont.Count > 0)
			{
				// Each RfcLabora must be registered, and the PorcentajeTiempo values must add up
				// to exactly 100, for example 60 and 40.
				decimal decPT = 0;
				foreach (XmlNode nodo in nodeSucont)
				{
					if (!ConsultaRFCInscrito(nodo.Attributes["RfcLabora"].Value).Contains("Inscrito"))
						AgregarError(97);
					decPT += Convert.ToDecimal(nodo.Attributes["PorcentajeTiempo"].Value);
				}
				if (decPT != 100)
					AgregarError(98);
			}
		}
		//Regla 49
		private void nom_LeerTotalesPercepciones()
		{
			// Besides validating, this loads decTotalSueldos, decTotalSeparacionIndemnizacion,
			// decTotalJubilacionPensionRetiro, decTotalGravado and decTotalExento for rules 50 to
			// 53, so it must run before them; a missing subtotal attribute leaves its field
			// unchanged.
			if (nodeNomPer != null)
			{
				if (nodeNomPer.Attributes["TotalSueldos"] != null)
					decTotalSueldos = Convert.ToDecimal(nodeNomPer.Attributes["TotalSueldos"].Value);
				if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] != null)
					decTotalSeparacionIndemnizacion = Convert.ToDecimal(nodeNomPer.Attributes["TotalSeparacionIndemnizacion"].Value);
				if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] != null)
					decTotalJubilacionPensionRetiro = Convert.ToDecimal(nodeNomPer.Attributes["TotalJubilacionPensionRetiro"].Value);
				decTotalGravado = Convert.ToDecimal(nodeNomPer.Attributes["TotalGravado"].Value);
				decTotalExento = Convert.ToDecimal(nodeNomPer.Attributes["TotalExento"].Value);
				// The three subtotals must add up to gravado plus exento; for example 900 in
				// sueldos plus 100 in separación must match gravado 700 plus exento 300.
				if ((decTotalSueldos + decTotalSeparacionIndemnizacion + decTotalJubilacionPensionRetiro) != (decTotalGravado + decTotalExento))
					AgregarError(99);
				string strTipoPercep = "";
				decimal decImporteGravado;
				decimal decImporteExento;
				foreach (XmlNode nodePer in nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS))
				{
					strTipoPercep = nodePer.Attributes["TipoPercepcion"].Value;
					decImporteGravado = Convert.ToDecimal(nodePer.Attributes["ImporteGravado"].Value);
					decImporteExento = Convert.ToDecimal(nodePer.Attributes["ImporteExento"].Value);
					// A percepción whose gravado and exento are both zero adds code 105.
					if ((decImporteGravado + decImporteExento) == 0)
						AgregarError(105);
					if (!catTipoPercepcion(strTipoPercep))
						AgregarError(106);
				}
			}

		}
		//Regla 50
		private void nom_PercepcionesTotalSueldos()
		{
			if (nodeNomPer == null) return;
			// Sueldos are every percepción whose type is not one of the five separación or
			// jubilación types handled by rules 51 and 52.
			string filtroSueldos = "[@TipoPercepcion != '022' and @TipoPercepcion != '023' and @TipoPercepcion != '025' and @TipoPercepcion != '039' and  @TipoPercepcion != '044']";
			XmlNodeList nodesSueldos = nodeNomPer.SelectNodes("nomina12:Percepcion" + filtroSueldos, cfdiNS);
			if (nodesSueldos.Count > 0)
			{
				// Each matching node adds ImporteGravado plus ImporteExento; for example nodes of
				// 100 + 0 and 50 + 25 give 175, which decTotalSueldos must equal.
				decimal totalsueldos = nodesSueldos.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture)
				+ decimal.Parse(per.Attributes["ImporteExento"].Value, CultureInfo.InvariantCulture)).Sum();

				if (decTotalSueldos != totalsueldos)
					AgregarError(100);
				// Any sueldo-type percepción also requires the TotalSueldos attribute itself.
				if (nodeNomPer.Attributes["TotalSueldos"] == null)
					AgregarError(107);
			}
		}
		//Regla 51
		private void nom_PercepcionesTotalSeparacionIndemnizacion()
		{
			String strNodosSI;
			if (nodeNomPer == null) return;
			// Types 022, 023 and 025 form the separación total, which needs both the
			// TotalSeparacionIndemnizacion attribute and a SeparacionIndemnizacion node, each
			// missing one adding code 108.
			strNodosSI = "[@TipoPercepcion = '022' or @TipoPercepcion = '023' or @TipoPercepcion = '025']";
			XmlNodeList nodesSI = nodeNomPer.SelectNodes("nomina12:Percepcion" + strNodosSI, cfdiNS);
			XmlNode nodeSeparacionI = nodeNomPer.SelectSingleNode("nomina12:SeparacionIndemnizacion", cfdiNS);
			if (nodesSI.Count > 0)
			{
				decimal totalSI = nodesSI.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture)
				+ decimal.Parse(per.Attributes["ImporteExento"].Value, CultureInfo.InvariantCulture)).Sum();

				if (decTotalSeparacionIndemnizacion != totalSI)
					AgregarError(101);

				if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] == null)
					AgregarError(108);

				if (nodeSeparacionI == null)
					AgregarError(108);
			}
		}
		//Regla 52
		private void nom_PercepcionesTotalJubilacionPensionRetiro()
		{
			// Types 039 and 044 form the jubilación total, checked the same way against
			// decTotalJubilacionPensionRetiro and the JubilacionPensionRetiro node.
			String strNodosJub = "[@TipoPercepcion = '039' or @TipoPercepcion = '044']";
			if (nodeNomPer == null) return;
			XmlNodeList nodesJub = nodeNomPer.SelectNodes("nomina12:Percepcion" + strNodosJub, cfdiNS);
			XmlNode nodeJub = nodeNomPer.SelectSingleNode("nomina12:JubilacionPensionRetiro", cfdiNS);
			if (nodesJub.Count > 0)
			{
				decimal totalJPR = nodesJub.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture)
				+ decimal.Parse(per.Attributes["ImporteExento"].Value, CultureInfo.InvariantCulture)).Sum();


				if (decTotalJubilacionPensionRetiro != totalJPR)
					AgregarError(102);

				if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] == null)
					AgregarError(109);

				if (nodeJub == null)
					AgregarError(109);

				XmlNodeList nodesJubPago = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '039']", cfdiNS);
				XmlNodeList nodesPensRet = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '044']", cfdiNS);
				// Both a 039 and a 044 percepción in one supplement add code 135.
				if (nodesJubPago.Count > 0 && nodesPensRet.Count > 0)
					AgregarError(135);

				if (nodeJub != null)
				{
					if (nodesJubPago.Count > 0)
					{
						// Type 039 requires TotalUnaExhibicion without TotalParcialidad or
						// MontoDiario; any mismatch adds both codes 110 and 119.
						if (nodeJub.Attributes["TotalUnaExhibicion"] == null || nodeJub.Attributes["TotalParcialidad"] != null || nodeJub.Attributes["MontoDiario"] != null)
						{
							AgregarError(110);
							AgregarError(119);
						}
					}
					if (nodesPensRet.Count > 0)
					{
						// Type 044 requires TotalParcialidad and MontoDiario without
						// TotalUnaExhibicion; any mismatch adds both codes 111 and 120.
						if (nodeJub.Attributes["TotalUnaExhibicion"] != null || nodeJub.Attributes["TotalParcialidad"] == null || nodeJub.Attributes["MontoDiario"] == null)
						{
							AgregarError(111);
							AgregarError(120);
						}
					}
				}
			}
		}
		//Regla 53
		private void nom_PercepcionesTotalGravado()
		{
			if (nodeNomPer == null)
				return;

			// Sums ImporteGravado over every Percepcion regardless of type; this total must equal
			// decTotalGravado from nom_LeerTotalesPercepciones.
			decimal sumaGravado = nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS).Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture)).Sum();
			if (decTotalGravado != sumaGravado)
				AgregarError(103);
		}
		#endregion
	}
}
