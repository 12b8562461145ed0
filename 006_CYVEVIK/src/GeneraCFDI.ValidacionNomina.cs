/*
 * Validates a payroll (nómina 1.2) CFDI that is already loaded into XML nodes held by the class
 * (cfdi, nodeEmi, nodeRec, nodeNomina, nodeNomEmi, nodeNomRec, nodeNomPer) and records each broken
 * rule as a numbered code through AgregarError instead of stopping. The cfdi_33_ methods check the
 * invoice header, RFCs and the single concept, and the nom_ methods check the payroll complement's
 * totals, employer, employee and perceptions. The methods share class fields. cfdi_33_EmisorRFC
 * fills RfcEmisor and leyendaRfcEmisor, which the CURP, EntidadSNCF and subcontracting checks
 * read. nom_LeerTotalesPercepciones fills the perception totals, which the nom_Percepciones checks
 * compare against, so it must run before them. RFC registration checks are done by matching
 * "Inscrito" in the text that ConsultaRFCInscrito returns.
 */
using System;
using System.Data;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
 

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// A payroll voucher must be issued in pesos, so any currency attribute other than exactly
        /// "MXN" flags code 38.
        /// </summary>
        private void cfdi_33_Moneda()
        {
            if (cfdi.Attributes["Moneda"].Value != "MXN") AgregarError(38);
        }

        /// <summary>
        /// The payment form must be the literal "99", compared case-sensitively as text, or code 39
        /// is flagged.
        /// </summary>
        private void cfdi_33_FormaPago()
        {
            if (cfdi.Attributes["FormaPago"].Value != "99") AgregarError(39);
        }

        /// <summary>
        /// Only vouchers whose type is "N" pass this check. Any other type code flags 40.
        /// </summary>
        private void cfdi_33_TipoDeComprobante()
        {
            if (cfdi.Attributes["TipoDeComprobante"].Value != "N") AgregarError(40);
        }

        /// <summary>
        /// Stores the issuer RFC and its registry legend in fields because later checks depend on
        /// them: nom_EmisorCurp reads the RFC length, and nom_EmisorEntidadSNCF and
        /// nom_ReceptorSubContratacion search the legend. It must therefore run before those
        /// checks.
        /// </summary>
        private void cfdi_33_EmisorRFC()
        {
            RfcEmisor = nodeEmi.Attributes["Rfc"].Value;
            leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);
        }

        /// <summary>
        /// Checks the receiver's RFC, then keeps it and its legend in fields.
        /// </summary>
        private void cfdi_33_ReceptorRFC()
        {
            RfcReceptor = nodeRec.Attributes["Rfc"].Value;
            // Only a 13-character RFC is accepted for the receiver. A 12-character RFC flags code
            // 43.
            if (RfcReceptor.Length != 13) AgregarError(43);

            // The RFC counts as registered only if the returned legend contains the text
            // "Inscrito". Any other reply, including an empty string, flags code 44.
            leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);
            if (!leyendaRfcReceptor.Contains("Inscrito")) AgregarError(44);
        }

        /// <summary>
        /// Requires exactly one plain concept with fixed payroll values. Its amounts must agree
        /// with the totals held in decTotalPercepciones, decTotalOtrosPagos and
        /// decTotalDeducciones, so those fields must be filled before this runs.
        /// </summary>
        private void cfdi_33_Conceptos()
        {
            XmlNode conceptos = cfdi.SelectSingleNode("cfdi:Conceptos", cfdiNS);
            // More than one child under Conceptos, or a concept that has nested children such as
            // taxes, both flag the same code 45.
            if (conceptos.ChildNodes.Count > 1) AgregarError(45);
            XmlNode concepto = conceptos.FirstChild;
            // Only the first child is inspected, so the attribute checks below always describe
            // that single concept.
            if (concepto.ChildNodes.Count > 0) AgregarError(45);

            // The product key is required and must be exactly "84111505". A missing key and a
            // different key both flag 46.
            if (concepto.Attributes["ClaveProdServ"] == null || concepto.Attributes["ClaveProdServ"].Value != "84111505") AgregarError(46);

            if (concepto.Attributes["NoIdentificacion"] != null) AgregarError(47);

            if (concepto.Attributes["Cantidad"].Value != "1") AgregarError(48);

            if (concepto.Attributes["ClaveUnidad"] == null || concepto.Attributes["ClaveUnidad"].Value != "ACT") AgregarError(49);

            if (concepto.Attributes["Unidad"] != null) AgregarError(50);

            if (concepto.Attributes["Descripcion"].Value != "Pago de nómina") AgregarError(51);

            // Unit value and amount must both equal perceptions plus other payments. For example,
            // 10000.00 in perceptions plus 500.00 in other payments requires 10500 in
            // ValorUnitario and in Importe. The values are compared as decimals, so "10500.00" and
            // "10500" both match.
            if (Convert.ToDecimal(concepto.Attributes["ValorUnitario"].Value) != decTotalPercepciones + decTotalOtrosPagos) AgregarError(52);

            if (Convert.ToDecimal(concepto.Attributes["Importe"].Value) != decTotalPercepciones + decTotalOtrosPagos) AgregarError(53);

            // When a discount is present it must equal total deductions. When it is absent, any
            // deductions above zero flag code 54, because the deduction would otherwise go
            // unreported.
            if (concepto.Attributes["Descuento"] != null)
            {
                if (Convert.ToDecimal(concepto.Attributes["Descuento"].Value) != decTotalDeducciones) AgregarError(54);
            }
            else
            {
                if (decTotalDeducciones > 0) AgregarError(54);
            }
        }

        /// <summary>
        /// A payroll voucher must not carry a Taxes node at the voucher level, so its mere presence
        /// flags code 55.
        /// </summary>
        private void cfdi_33_Impuestos()
        {
            if (cfdi.SelectSingleNode("cfdi:Impuestos", cfdiNS) != null) AgregarError(55);
        }

        /// <summary>
        /// Checks the complement version, that it declares at least one of TotalPercepciones or
        /// TotalOtrosPagos, and, when there are several payroll complements, how they relate to
        /// each other.
        /// </summary>
        private void nom_Nomina()
        {
            // A missing Version attribute and a version other than "1.2" both flag the same code
            // 135.
            if (nodeNomina.Attributes["Version"] != null)
            {
                if (nodeNomina.Attributes["Version"].Value != "1.2") AgregarError(135);
            }
            else AgregarError(135);
            // Code 57 is flagged only when both totals are absent. Either one alone is enough to
            // pass.
            if (nodeNomina.Attributes["TotalPercepciones"] == null && nodeNomina.Attributes["TotalOtrosPagos"] == null) AgregarError(57);

            //Validar que todos nodos nomina tengan atributos similares
            if (nodesNomina.Count > 1)
            {
                // Counts how many complements in nodesNomina share nodeNomina's initial pay date,
                // and likewise its final pay date. A count above one flags 135, so the complements
                // must not repeat those dates.
                int mismaFechaInicial = nodesNomina.Cast<XmlNode>().Where(nod => nod != null && nod.Attributes["FechaInicialPago"].Value == nodeNomina.Attributes["FechaInicialPago"].Value).Count();
                int mismaFechaFinal = nodesNomina.Cast<XmlNode>().Where(nod => nod != null && nod.Attributes["FechaFinalPago"].Value == nodeNomina.Attributes["FechaFinalPago"].Value).Count();

                if (mismaFechaInicial > 1 || mismaFechaFinal > 1 ) AgregarError(135);

                // Every complement must name the same receiver CURP as nodeNomina. If even one
                // differs, the count falls short of nodesNomina.Count and code 135 is flagged.
                int mismaCurp = nodesNomina.Cast<XmlNode>().Where(nod => nod != null && nod.SelectSingleNode("nomina12:Receptor", cfdiNS).Attributes["Curp"].Value == nodeNomina.SelectSingleNode("nomina12:Receptor", cfdiNS).Attributes["Curp"].Value).Count();

                if (mismaCurp != nodesNomina.Count)
                {
                    AgregarError(135);
                }
            }
        }

        /// <summary>
        /// Checks the payroll type against its catalog and ties it to the pay periodicity. Ordinary
        /// payroll ("O") needs a periodicity that matches 0[1-9], and extraordinary payroll ("E")
        /// needs exactly "99".
        /// </summary>
        private void nom_TipoNomina()
        {
            XmlAttribute TipoNomina = nodeNomina.Attributes["TipoNomina"];
            if (!catTipoNomina(TipoNomina.Value)) AgregarError(58);
            if (TipoNomina.Value == "O" && !RegexValido(nodeNomRec.Attributes["PeriodicidadPago"].Value, "0[1-9]")) AgregarError(59);
            if (TipoNomina.Value == "E" && nodeNomRec.Attributes["PeriodicidadPago"].Value != "99") AgregarError(60);
        }

        /// <summary>
        /// Compares the two dates as text, which follows calendar order for fixed-width
        /// year-month-day values. For example, 2021-01-16 against 2021-01-15 is positive and flags
        /// 61, while equal dates pass.
        /// </summary>
        private void nom_FechaPago()
        {
            if (string.Compare(nodeNomina.Attributes["FechaInicialPago"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0) AgregarError(61);
        }

        /// <summary>
        /// Checks that TotalPercepciones in the complement equals the sum of the three subtotals on
        /// the Percepciones node. Missing subtotals count as zero.
        /// </summary>
        private void nom_TotalPercepciones()
        {
            XmlNode percepciones = nodeNomina.SelectSingleNode("nomina12:Percepciones", cfdiNS);
            if (percepciones != null)
            {
                decimal decTotalSueldos = 0;
                decimal decTotalSeparacionIndemnizacion = 0;
                decimal decTotalJubilacionPensionRetiro = 0;
                // These totals are local variables, so the figures computed here do not change the
                // class fields of the same names that other checks read.
                decimal decTotalPercepciones = 0;

                if (percepciones.Attributes["TotalSueldos"] != null) decTotalSueldos = Convert.ToDecimal(percepciones.Attributes["TotalSueldos"].Value);
                if (percepciones.Attributes["TotalSeparacionIndemnizacion"] != null) decTotalSeparacionIndemnizacion = Convert.ToDecimal(percepciones.Attributes["TotalSeparacionIndemnizacion"].Value);
                if (percepciones.Attributes["TotalJubilacionPensionRetiro"] != null) decTotalJubilacionPensionRetiro = Convert.ToDecimal(percepciones.Attributes["TotalJubilacionPensionRetiro"].Value);
                // When the Percepciones node exists but TotalPercepciones is missing, code 63 is
                // flagged here. The total then stays at zero and is compared again on the next
                // line, which can flag 63 a second time.
                if (nodeNomina.Attributes["TotalPercepciones"] != null) decTotalPercepciones = Convert.ToDecimal(nodeNomina.Attributes["TotalPercepciones"].Value);
                else AgregarError(63);
                if (decTotalPercepciones != (decTotalSueldos + decTotalSeparacionIndemnizacion + decTotalJubilacionPensionRetiro)) AgregarError(63);
            }
            else
            {
                // Without a Percepciones node, the complement must not declare TotalPercepciones
                // at all, or code 62 is flagged.
                if (nodeNomina.Attributes["TotalPercepciones"] != null)  AgregarError(62);
            }
        }

        /// <summary>
        /// Mirrors the perception check for deductions: TotalDeducciones must equal other
        /// deductions plus withheld taxes. For example, 800 plus 400 requires 1200.
        /// </summary>
        private void nom_TotalDeducciones()
        {
            XmlNode deducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
            if (deducciones != null)
            {
                decimal decTotalOtrasDeducciones = 0;
                decimal decTotalImpuestosRetenidos = 0;
                // As in nom_TotalPercepciones, these are locals that hide same-named fields, so
                // nothing computed here is shared.
                decimal decTotalDeducciones = 0;

                if (deducciones.Attributes["TotalOtrasDeducciones"] != null) decTotalOtrasDeducciones = Convert.ToDecimal(deducciones.Attributes["TotalOtrasDeducciones"].Value);
                if (deducciones.Attributes["TotalImpuestosRetenidos"] != null) decTotalImpuestosRetenidos = Convert.ToDecimal(deducciones.Attributes["TotalImpuestosRetenidos"].Value);
                if (nodeNomina.Attributes["TotalDeducciones"] != null) decTotalDeducciones = Convert.ToDecimal(nodeNomina.Attributes["TotalDeducciones"].Value);
                else AgregarError(65);
                if (decTotalDeducciones != (decTotalOtrasDeducciones + decTotalImpuestosRetenidos)) AgregarError(65);
            }
            else
            {
                // Declaring TotalDeducciones without a Deducciones node flags code 64.
                if (nodeNomina.Attributes["TotalDeducciones"] != null) AgregarError(64);
            }
        }

        /// <summary>
        /// Adds up the Importe of every OtroPago and compares the sum with TotalOtrosPagos. For
        /// example, 100 and 50.25 require 150.25.
        /// </summary>
        private void nom_TotalOtrosPagos()
        {
            XmlNode otrosPagos = nodeNomina.SelectSingleNode("nomina12:OtrosPagos", cfdiNS);
            if (otrosPagos != null)
            {
                decimal decTotalImporteOtrosPagos = 0;
                decimal decTotalOtrosPagos = 0;

                // An OtrosPagos node with no OtroPago children sums to zero, so it passes only
                // when the declared total is also zero or absent.
                foreach (XmlNode otroPago in otrosPagos.SelectNodes("nomina12:OtroPago", cfdiNS))
                {
                    decTotalImporteOtrosPagos += Convert.ToDecimal(otroPago.Attributes["Importe"].Value);
                }

                // A missing TotalOtrosPagos is treated as zero rather than flagged, so only a
                // non-zero sum of payments raises code 66.
                if (nodeNomina.Attributes["TotalOtrosPagos"] != null) decTotalOtrosPagos = Convert.ToDecimal(nodeNomina.Attributes["TotalOtrosPagos"].Value);
                if (decTotalOtrosPagos != decTotalImporteOtrosPagos) AgregarError(66);
            }
        }

        /// <summary>
        /// When the employer gives RfcPatronOrigen, that RFC must also be reported as registered
        /// ("Inscrito"), or code 67 is flagged. When it is absent, nothing is checked.
        /// </summary>
        private void nom_EmisorRFC()
        {
            // Si comple.Emisor.RfcPatronOrigen != null, validar ese RFC
            if (nodeNomEmi.Attributes["RfcPatronOrigen"] != null)
            {
                string retorno = ConsultaRFCInscrito(nodeNomEmi.Attributes["RfcPatronOrigen"].Value);
                if (!retorno.Contains("Inscrito")) AgregarError(67);
            }
        }

        /// <summary>
        /// Ties the presence of the employer CURP to the length of the issuer RFC taken from
        /// cfdi_33_EmisorRFC: a CURP with a 12-character RFC, or no CURP with a 13-character RFC,
        /// is flagged.
        /// </summary>
        private void nom_EmisorCurp()
        {
            // The same rule raises different codes by CFDI version: 18 and 19 for version 3.2, and
            // 41 and 42 for version 3.3. Any other version string skips the check.
            if (VersionCFDI == "3.2")
            {
                if (nodeNomEmi.Attributes["Curp"] != null)
                {
                    if (RfcEmisor.Length == 12) AgregarError(18);
                }
                else
                {
                    if (RfcEmisor.Length == 13) AgregarError(19);
                }
            }

            // Version 3.3 uses its own codes for the same length rule.
            if (VersionCFDI == "3.3")
            {
                if (nodeNomEmi.Attributes["Curp"] != null)
                {
                    if (RfcEmisor.Length == 12) AgregarError(41);
                }
                else
                {
                    if (RfcEmisor.Length == 13) AgregarError(42);
                }
            }
        }

        /// <summary>
        /// Links the contract type to the employer registration. Contracts matching 0[1-8] require
        /// RegistroPatronal (code 68), and any other contract type forbids it (code 69).
        /// </summary>
        private void nom_EmisorRegistroPatronal()
        {
            // Si existe TipoContrato en rango 01 a 08, RegistroPatronal 	debe existir.
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "0[1-8]"))
            {
                if (nodeNomEmi.Attributes["RegistroPatronal"] == null) AgregarError(68);
            }
            else
            {
                if (nodeNomEmi.Attributes["RegistroPatronal"] != null) AgregarError(69);
            }

            // Si existe RegistroPatronal, validados completos los nodos  NumSeguridadSocial, FechaInicioRelLaboral, Antigüedad, RiesgoPuesto, SalarioDiarioIntegrado
            if (nodeNomEmi.Attributes["RegistroPatronal"] != null)
            {
                // Whenever RegistroPatronal exists, each of the five receiver attributes below is
                // required, and each missing one raises its own code from 70 to 74.
                if (nodeNomRec.Attributes["NumSeguridadSocial"] == null) AgregarError(70);
                if (nodeNomRec.Attributes["FechaInicioRelLaboral"] == null) AgregarError(71);
                if (nodeNomRec.Attributes["Antigüedad"] == null) AgregarError(72);
                if (nodeNomRec.Attributes["RiesgoPuesto"] == null) AgregarError(73);
                if (nodeNomRec.Attributes["SalarioDiarioIntegrado"] == null) AgregarError(74);
            }
        }

        /// <summary>
        /// Matches the issuer legend against the EntidadSNCF child node. Each way the two disagree
        /// raises its own code: 75 when the node is missing and 76 when it is present but not
        /// expected.
        /// </summary>
        private void nom_EmisorEntidadSNCF()
        {
            // Si el emisor es entidad SNCF y no existe el nodo EntidadSNCF se envía el aviso
            if (leyendaRfcEmisor != null && leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS) == null)
                AgregarError(75);

            // Si el emisor no es entidad SNCF y existe el nodo EntidadSNCF se envía el aviso
            if (!leyendaRfcEmisor.Contains("EntidadSCNF") && nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS) != null)
                AgregarError(76);
        }

        /// <summary>
        /// Runs only when an EntidadSNCF node exists. OrigenRecurso must be in the catalog, and
        /// MontoRecursoPropio is required exactly when the origin is "IM" (78 if missing) and
        /// forbidden otherwise (79 if present).
        /// </summary>
        private void nom_EmisorOrigenRecurso()
        {
            // Si comple.Emisor.EntidadSCNF.OrigenRecurso no esta entre el catalogo se envía aviso
            XmlNode entidadSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS);
            if (entidadSNCF!=null)
            {
                XmlAttribute OrigenRecurso = entidadSNCF.Attributes["OrigenRecurso"];
                if (!catOrigenRecurso(OrigenRecurso.Value)) AgregarError(77);

                // Si comple.Emisor.EntidadSCNF.OrigenRecurso es igual a IM y MontoRecursoPropio es nulo, se envía el aviso
                if (OrigenRecurso.Value == "IM" && entidadSNCF.Attributes["MontoRecursoPropio"] == null) AgregarError(78);

                // Si OrigenRecurso no es IM no debe de existir el atributo MontoRecursoPropio
                if (OrigenRecurso.Value != "IM" && entidadSNCF.Attributes["MontoRecursoPropio"] != null) AgregarError(79);
            }
        }

        /// <summary>
        /// The entity's own-resource amount must be strictly below perceptions plus other payments.
        /// For example, with 10000 and 500, an amount of 10500 flags 80 while 10499.99 passes.
        /// Those totals come from class fields, so they must be set beforehand.
        /// </summary>
        private void nom_EmisorMontoRecursoPropio()
        {
            // Validar que MontoRecursoPropio sea menor al TotalPercepciones+TotalOtrosPagos
            decimal MontoRecursoPropio = 0;
            XmlNode entidadSNCF = nodeNomEmi.SelectSingleNode("nomina12:EntidadSNCF", cfdiNS);
            if (entidadSNCF != null) {
                XmlAttribute nomMontoRecursoPropio = entidadSNCF.Attributes["MontoRecursoPropio"];
                if (nomMontoRecursoPropio != null)
                {
                    MontoRecursoPropio = Convert.ToDecimal(nomMontoRecursoPropio.Value);
                    if (MontoRecursoPropio >= (decTotalOtrosPagos + decTotalPercepciones)) AgregarError(80);
                }
            }
        }

        /// <summary>
        /// TipoContrato is read without a null check, so this rule expects the attribute to exist.
        /// Its value must be in the contract catalog or code 81 is flagged.
        /// </summary>
        private void nom_ReceptorTipoContrato()
        {
            if (!catTipoContrato(nodeNomRec.Attributes["TipoContrato"].Value)) AgregarError(81);
        }

        /// <summary>
        /// TipoJornada is optional. It is checked against its catalog only when present.
        /// </summary>
        private void nom_ReceptorTipoJornada()
        {
            if (nodeNomRec.Attributes["TipoJornada"] != null)
            {
                if (!catTipoJornada(nodeNomRec.Attributes["TipoJornada"].Value)) AgregarError(82);
            }
        }

        /// <summary>
        /// The employment start date must not fall after the final pay date. The comparison is done
        /// on the text, as in nom_FechaPago, and equal dates pass.
        /// </summary>
        private void nom_ReceptorFechaInicioRelLaboral()
        {
            if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null)
                if (string.Compare(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value, nodeNomina.Attributes["FechaFinalPago"].Value) > 0) AgregarError(83);
        }

        /// <summary>
        /// Checks the declared seniority against the span from the employment start date to the
        /// final pay date. Seniority is given either in weeks or as years, months and days.
        /// </summary>
        private void nom_ReceptorAntigüedad()
        {
            if (nodeNomRec.Attributes["Antigüedad"] != null)
            {
                DateTime FechaInicioRelLaboral;
                // A missing start date falls back to DateTime.MinValue, so the span becomes very
                // large. The weeks check then almost always passes, while the years-months-days
                // rebuild almost never matches.
                if (nodeNomRec.Attributes["FechaInicioRelLaboral"] != null) FechaInicioRelLaboral = Convert.ToDateTime(nodeNomRec.Attributes["FechaInicioRelLaboral"].Value);
                else FechaInicioRelLaboral = DateTime.MinValue;

                DateTime FechaFinalPago = Convert.ToDateTime(nodeNomina.Attributes["FechaFinalPago"].Value);
                // Removes the "P" prefix so that "P52W" becomes "52W" and "P1Y2M3D" becomes
                // "1Y2M3D" before the patterns are applied.
                string strAntiguedad = nodeNomRec.Attributes["Antigüedad"].Value.Replace("P", "");

                // In the weeks form the declared weeks may not exceed the whole weeks elapsed,
                // counting both ends. For example, from 2020-01-01 to 2020-01-14 is 13 days plus
                // 1, which is 14 days or 2 weeks, so "P2W" passes and "P3W" flags 84.
                if (RegexValido(strAntiguedad, "[1-9][0-9]{0,3}W"))
                {
                    // Agregar 1 al cálculo
                    double diasTranscurridos = (FechaFinalPago - FechaInicioRelLaboral).TotalDays + 1;
                    if (Convert.ToDouble(strAntiguedad.Replace("W", "")) > (Math.Floor(diasTranscurridos / 7))) AgregarError(84);
                }
                else
                {
                    //filtram cada parte del patron

                    int   dias = 0;
                    int   meses = 0;
                    int   anios = 0;
                    // Each part is pulled out separately, and a part that is absent leaves its
                    // count at zero. For example, "1Y2M3D" gives years 1, months 2 and days 3,
                    // while "5M" gives months 5 only.
                    string textoDias = Regex.Match(strAntiguedad, "([1-9]|[12][0-9]|3[01])D").Value.Replace("D", "");
                    string textoMeses = Regex.Match(strAntiguedad, "([1-9]|1[012])M").Value.Replace("M", "");
                    string textoAnios = Regex.Match(strAntiguedad, "[1-9][0-9]?Y").Value.Replace("Y", "");

                    if (!String.IsNullOrEmpty(textoDias))
                        dias = System.Convert.ToInt16(textoDias);

                    if (!String.IsNullOrEmpty(textoMeses))
                        meses = System.Convert.ToInt16(textoMeses);

                    if (!String.IsNullOrEmpty(textoAnios))
                        anios = System.Convert.ToInt16(textoAnios);

                    // Rebuilds the end date by adding the years, then the months, then the days
                    // minus one, and requires the result to equal the final pay date exactly. For
                    // example, from 2019-01-01 with "P1Y2M3D" the steps give 2020-01-01, then
                    // 2020-03-01, then plus 2 days 2020-03-03. The minus one keeps the count
                    // inclusive of both ends. With zero days it moves the date back by one day.
                    DateTime antiguedad = FechaInicioRelLaboral.AddYears(anios);
                    antiguedad = antiguedad.AddMonths(meses);
                    DateTime antiguedadDia = antiguedad.AddDays(dias - 1);

                    if (antiguedadDia != FechaFinalPago) AgregarError(85);
                }
            }
        }

        /// <summary>
        /// The regime must be in its catalog. The contract type then restricts the allowed regime:
        /// contracts matching 0[1-8] need a regime matching 0[2-4] (code 87), and contracts
        /// matching 09 or [1-9][0-9] need a regime matching 0[5-9] or [1-9][0-9] (code 88).
        /// </summary>
        private void nom_ReceptorTipoRegimen()
        {
            //Validar que coincida el valor de Nomina12:Receptor/@TipoContrato con el valor de Nomina12:Receptor/@TipoRegimen
            XmlAttribute TipoRegimen = nodeNomRec.Attributes["TipoRegimen"];
            if (!catTipoRegimen(TipoRegimen.Value)) AgregarError(86);

            //  Si Nomina12:Receptor/@TipoContrato (01-08) Entonces Nomina12:Receptor/@TipoRegimen (02 a 04)
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "0[1-8]") && !RegexValido(TipoRegimen.Value, "0[2-4]"))
                AgregarError(87);

            //  Si Nomina12:Receptor/@TipoContrato (09 o 99) Entonces Nomina12:Receptor/@TipoRegimen (05 a 08)
            if (RegexValido(nodeNomRec.Attributes["TipoContrato"].Value, "09|[1-9][0-9]") && !RegexValido(TipoRegimen.Value, "0[5-9]|[1-9][0-9]"))
                AgregarError(88);
        }

        /// <summary>
        /// RiesgoPuesto is optional. When present, it must be in the risk catalog.
        /// </summary>
        private void nom_ReceptorRiesgoPuesto()
        {
            if (nodeNomRec.Attributes["RiesgoPuesto"] != null && !catRiesgoPuesto(nodeNomRec.Attributes["RiesgoPuesto"].Value)) AgregarError(89);
        }

        /// <summary>
        /// PeriodicidadPago is required here and must be in its catalog. nom_TipoNomina adds
        /// further rules on its value.
        /// </summary>
        private void nom_ReceptorPeriodicidadPago()
        {
            if (!catPeriodicidadPago(nodeNomRec.Attributes["PeriodicidadPago"].Value)) AgregarError(90);
        }

        /// <summary>
        /// Banco is optional. When present, it must be a catalog bank code.
        /// </summary>
        private void nom_ReceptorBanco()
        {
            if (nodeNomRec.Attributes["Banco"] != null)
            {
                if (!catBanco(nodeNomRec.Attributes["Banco"].Value)) AgregarError(91);
            }
        }

        /// <summary>
        /// Decides by the account's length alone. Only lengths 10, 11, 16 and 18 are accepted, and
        /// any other length flags 92 without running the later checks.
        /// </summary>
        private void nom_ReceptorCuentaBancaria()
        {
            XmlAttribute CuentaBancaria = nodeNomRec.Attributes["CuentaBancaria"];
            if (CuentaBancaria != null)
            {
                int lngCuenta = CuentaBancaria.Value.Length;
                if (lngCuenta != 10 && lngCuenta != 11 && lngCuenta != 16 && lngCuenta != 18) AgregarError(92);
                else
                {
                    // An 18-digit account is treated as a CLABE: Banco must then be absent,
                    // because the bank is implied, and the check digit must verify. Each failure
                    // raises its own code.
                    if (lngCuenta == 18)
                    {
                        if (nodeNomRec.Attributes["Banco"] != null) AgregarError(93);
                        // Any accepted length other than 18 needs an explicit Banco attribute, or
                        // code 95 is flagged.
                        if (!VerificarDigitoControlCLABE(CuentaBancaria.Value)) AgregarError(94);
                    }
                    else if (nodeNomRec.Attributes["Banco"] == null) AgregarError(95);

                }
            }
        }

        /// <summary>
        /// ClaveEntFed must be a state in the catalog for country "MEX", or code 96 is flagged.
        /// </summary>
        private void nom_ReceptorClaveEntFed()
        {
            if (!catEstado(nodeNomRec.Attributes["ClaveEntFed"].Value, "MEX")) AgregarError(96);
        }

        /// <summary>
        /// Handles subcontracting. When the issuer legend contains "Subcontratacion", at least one
        /// SubContratacion node is required, or code 20 is flagged.
        /// </summary>
        private void nom_ReceptorSubContratacion()
        {
            XmlNodeList subcontratacion = nodeNomRec.SelectNodes("nomina12:SubContratacion", cfdiNS);
            if (leyendaRfcEmisor.Contains("Subcontratacion"))
            {
                if (subcontratacion.Count == 0) AgregarError(20);
            }

            // For every subcontracting node, the RfcLabora must be registered, and the time
            // percentages across all nodes must add up to exactly 100.
            if (subcontratacion.Count > 0)
            {

                decimal totalSubcontrata = 0;

                foreach (XmlNode subContratacion in subcontratacion)
                {
                    if (!ConsultaRFCInscrito(subContratacion.Attributes["RfcLabora"].Value).Contains("Inscrito")) AgregarError(97);

                    // The percentages are summed as decimals. For example, 60 and 40 pass, while
                    // 60.5 and 40 total 100.5 and flag 98.
                    totalSubcontrata += Convert.ToDecimal(subContratacion.Attributes["PorcentajeTiempo"].Value);
                }

                // validación de la suma de porcentajes de tiempo
                if (totalSubcontrata != 100) AgregarError(98);
            }
        }

        /// <summary>
        /// Loads the perception subtotals and the taxed and exempt totals into class fields that
        /// the later perception checks compare against, so this must run before them. It also
        /// validates each Percepcion line.
        /// </summary>
        private void nom_LeerTotalesPercepciones()
        {
            if (nodeNomPer != null)
            {
                if (nodeNomPer.Attributes["TotalSueldos"] != null) decTotalSueldos = Convert.ToDecimal(nodeNomPer.Attributes["TotalSueldos"].Value);
                if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] != null) decTotalSeparacionIndemnizacion = Convert.ToDecimal(nodeNomPer.Attributes["TotalSeparacionIndemnizacion"].Value);
                if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] != null) decTotalJubilacionPensionRetiro = Convert.ToDecimal(nodeNomPer.Attributes["TotalJubilacionPensionRetiro"].Value);

                // TotalGravado and TotalExento are read without null checks, so both are expected
                // to exist whenever Percepciones does.
                decTotalGravado = Convert.ToDecimal(nodeNomPer.Attributes["TotalGravado"].Value);
                decTotalExento = Convert.ToDecimal(nodeNomPer.Attributes["TotalExento"].Value);
                // The three subtotals must add up to taxed plus exempt. For example, sueldos 9000
                // plus indemnización 1000 needs taxed plus exempt to equal 10000.
                if ((decTotalSueldos + decTotalSeparacionIndemnizacion + decTotalJubilacionPensionRetiro) != (decTotalGravado + decTotalExento)) AgregarError(99);

                string tipoPercepcion = "";
                decimal importeGravado, importeExento;
                // Each perception line must have a non-zero combined amount (code 105) and a
                // catalog type (code 106). The same code can be raised once per failing line.
                foreach (XmlNode percepcion in nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS))
                {
                    tipoPercepcion = percepcion.Attributes["TipoPercepcion"].Value;
                    importeGravado = Convert.ToDecimal(percepcion.Attributes["ImporteGravado"].Value);
                    importeExento = Convert.ToDecimal(percepcion.Attributes["ImporteExento"].Value);
                    if ((importeGravado + importeExento) == 0) AgregarError(105);
                    if (!catTipoPercepcion(tipoPercepcion)) AgregarError(106);
                }
            }
        }

        //TotalSueldos
        private void nom_PercepcionesTotalSueldos()
        {
            // Selects every perception whose type is not one of the separation or retirement
            // codes. Their taxed plus exempt amounts must sum to decTotalSueldos, as set by
            // nom_LeerTotalesPercepciones, and the TotalSueldos attribute must then exist.
            if (nodeNomPer == null) return;
                //Si existe alguna 'Percepcion' distinta de 022, 023, 025, 039 y 044 debe existir 'TotalSueldos'
            string strWhere = "[@TipoPercepcion != '022' and @TipoPercepcion != '023' and @TipoPercepcion != '025' and @TipoPercepcion != '039' and  @TipoPercepcion != '044']";
            XmlNodeList Percepciones = nodeNomPer.SelectNodes("nomina12:Percepcion" + strWhere, cfdiNS);
            if (Percepciones.Count > 0)
            {
                // These amounts are parsed with the invariant culture, so the decimal separator is
                // always a dot, for example "1234.50".
                decimal Total = Percepciones.Cast<XmlNode>().Select(per => Decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + Decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();

                //Si existe "nomina12_NominaPercepcionesPercepcion" Validar suma con Percepciones.ImporteGravado & Percepciones.ImporteExento
                if (decTotalSueldos != Total) AgregarError(100);

                if (nodeNomPer.Attributes["TotalSueldos"] == null) AgregarError(107);
            }
        }

        //comple.Percepciones.TotalSeparacionIndemnizacion
        private void nom_PercepcionesTotalSeparacionIndemnizacion()
        {
            // Selects perceptions 022, 023 and 025. Their combined amounts must equal
            // decTotalSeparacionIndemnizacion, and both the TotalSeparacionIndemnizacion attribute
            // and the SeparacionIndemnizacion node must exist.
            if (nodeNomPer == null) return;
            //Si existe alguna 'Percepcion' 022, 023 o 025 debe existir 'TotalSeparacionIndemnizacion'
            string strWhere = "[@TipoPercepcion = '022' or @TipoPercepcion = '023' or @TipoPercepcion = '025']";
            XmlNodeList Percepciones = nodeNomPer.SelectNodes("nomina12:Percepcion" + strWhere, cfdiNS);
            XmlNode SeparacionIndemnizacion=nodeNomPer.SelectSingleNode("nomina12:SeparacionIndemnizacion", cfdiNS);
            if (Percepciones.Count > 0)
            {
                decimal Total = Percepciones.Cast<XmlNode>().Select(per => Decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + Decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();

                //Si existe "nomina12_NominaPercepcionesPercepcion" Validar suma con Percepciones.ImporteGravado & Percepciones.ImporteExento
                if (decTotalSeparacionIndemnizacion != Total) AgregarError(101);

                //Si existe 'nomina12_NominaPercepcionesPercepcion' deben existir TotalSeparacionIndemnizacion y el nodo "nomina12_NominaPercepcionesSeparacionIndemnizacion"
                if (nodeNomPer.Attributes["TotalSeparacionIndemnizacion"] == null) AgregarError(108);
                // The missing attribute and the missing node both raise the same code 108, so it
                // can be flagged twice.
                if (SeparacionIndemnizacion == null) AgregarError(108);
            }
        }

        //TotalJubilacionPensionRetiro
        private void nom_PercepcionesTotalJubilacionPensionRetiro()
        {
            //Si existe alguna 'Percepcion' 039 o 044 debe existir 'TotalJubilacionPensionRetiro'
            string strWhere = "[@TipoPercepcion = '039' or @TipoPercepcion = '044']";
            // Selects retirement perceptions 039 and 044, which must sum to
            // decTotalJubilacionPensionRetiro. The total attribute and the JubilacionPensionRetiro
            // node are both required (code 109).
            if (nodeNomPer == null) return;
            XmlNodeList Percepciones = nodeNomPer.SelectNodes("nomina12:Percepcion" + strWhere, cfdiNS);
            XmlNode JubilacionPensionRetiro = nodeNomPer.SelectSingleNode("nomina12:JubilacionPensionRetiro", cfdiNS);
            if (Percepciones.Count > 0)
            {
                decimal Total = Percepciones.Cast<XmlNode>().Select(per => Decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + Decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();

                //Si existe 'nomina12_NominaPercepcionesPercepcion' Validar suma con Percepciones.ImporteGravado & Percepciones.ImporteExento
                if (decTotalJubilacionPensionRetiro != Total) AgregarError(102);

                //Si existe 'nomina12_NominaPercepcionesPercepcion' deben existir TotalJubilacionPensionRetiro y el nodo "nomina12_NominaPercepcionesJubilacionPensionRetiro"
                if (nodeNomPer.Attributes["TotalJubilacionPensionRetiro"] == null) AgregarError(109);
                if (JubilacionPensionRetiro == null) AgregarError(109);

                // Type 039 and type 044 must not appear together in the same complement, or code
                // 135 is flagged.
                XmlNodeList itemsJubilacionPensionRetiro = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '039']", cfdiNS);
                XmlNodeList itemsJubilacionPensionRetiroCompleta = nodeNomPer.SelectNodes("nomina12:Percepcion[@TipoPercepcion = '044']", cfdiNS);

                if (itemsJubilacionPensionRetiro.Count > 0 && itemsJubilacionPensionRetiroCompleta.Count > 0) AgregarError(135);

                if (JubilacionPensionRetiro != null)
                {
                    // For 039 the detail node must carry TotalUnaExhibicion and neither
                    // TotalParcialidad nor MontoDiario. Any breach raises both 110 and 119.
                    if (itemsJubilacionPensionRetiro.Count > 0)     //Jubilacion
                    {
                        if (JubilacionPensionRetiro.Attributes["TotalUnaExhibicion"] == null ||
                            JubilacionPensionRetiro.Attributes["TotalParcialidad"] != null ||
                            JubilacionPensionRetiro.Attributes["MontoDiario"] != null)
                        {
                            AgregarError(110);
                            AgregarError(119);
                        }
                    }

                    // For 044 the detail node must carry TotalParcialidad and MontoDiario and no
                    // TotalUnaExhibicion. Any breach raises both 111 and 120.
                    if (itemsJubilacionPensionRetiroCompleta.Count > 0)   //Jubilacion completa
                    {
                        if (JubilacionPensionRetiro.Attributes["TotalUnaExhibicion"] != null ||
                            JubilacionPensionRetiro.Attributes["TotalParcialidad"] == null ||
                            JubilacionPensionRetiro.Attributes["MontoDiario"] == null)
                        {
                            AgregarError(111);
                            AgregarError(120);
                        }
                    }
                }
            }
        }

        //TotalGravado
        private void nom_PercepcionesTotalGravado()
        {
            // The sum of ImporteGravado over every perception line must equal the TotalGravado
            // read earlier, or code 103 is flagged. With no lines the sum is zero.
            if (nodeNomPer == null) return;
            decimal Total= nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS).Cast<XmlNode>().Select(per => Decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
            if(decTotalGravado != Total) AgregarError(103);
        }

        //TotalExento
        private void nom_PercepcionesTotalExento()
        {
            // The same check for exempt amounts: every line's ImporteExento, added up, must equal
            // TotalExento (code 104).
            if(nodeNomPer == null) return;
            decimal Total = nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS).Cast<XmlNode>().Select(per => Decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
            if (decTotalExento != Total) AgregarError(104);
        }

        //comple.Percepciones.TipoPercepcion.045.------> AccionesOTitulos
        private void nom_PercepcionesAccionesOTitulos()
        {
            // Type 045 perceptions and AccionesOTitulos children must go together. Each 045 line
            // needs the child (112), and each child must sit under a 045 line (113).
            string strWhere = "[@TipoPercepcion = '045']";

            if (nodeNomPer == null)
                return;

            XmlNodeList itemsAccionesOTitulos = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:AccionesOTitulos", cfdiNS);
            XmlNodeList itemsPercepcionAccionesOTitulos = nodeNomPer.SelectNodes("nomina12:Percepcion" + strWhere, cfdiNS);

            // The overall checks and the per-item loops can both raise 112 or 113 for the same
            // situation, so one missing child may be recorded more than once.
            if (itemsAccionesOTitulos.Count == 0 && itemsPercepcionAccionesOTitulos.Count > 0)
                AgregarError(112);

            if (itemsAccionesOTitulos.Count > 0 && itemsPercepcionAccionesOTitulos.Count == 0)
                AgregarError(113);

            foreach (XmlNode itemPercepcionAccionesOTitulos in itemsPercepcionAccionesOTitulos)
            {
                if (itemPercepcionAccionesOTitulos.SelectSingleNode("nomina12:AccionesOTitulos", cfdiNS) == null)
                    AgregarError(112);
            }

            foreach (XmlNode itemAccionesOTitulos in itemsAccionesOTitulos)
            {
                if (itemAccionesOTitulos.ParentNode.Attributes["TipoPercepcion"].Value != "045")
                    AgregarError(113);
            }
        }

        //comple.Percepciones.TipoPercepcion.019.------> HorasExtras
        private void nom_PercepcionesHorasExtra()
        {
            // Type 019 perceptions and HorasExtra children must go together in the same way, with
            // codes 114 and 115.
            string strWhere = "[@TipoPercepcion = '019']";

            if (nodeNomPer == null)
                return;

            XmlNodeList itemsHorasExtras = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:HorasExtra", cfdiNS);
            XmlNodeList itemsPercepcionHorasExtras = nodeNomPer.SelectNodes("nomina12:Percepcion" + strWhere, cfdiNS);

            // When no HorasExtra exists under any 019 line, 114 is raised here and again for each
            // 019 line in the loop below.
            if (itemsHorasExtras.Count == 0 && itemsPercepcionHorasExtras.Count > 0)
                AgregarError(114);

            if (itemsHorasExtras.Count > 0 && itemsPercepcionHorasExtras.Count == 0)
                AgregarError(115);

            foreach (XmlNode itemPercepcionHorasExtras in itemsPercepcionHorasExtras)
            {
                if (itemPercepcionHorasExtras.SelectSingleNode("nomina12:HorasExtra", cfdiNS) == null)
                    AgregarError(114);
            }

            // Each HorasExtra must belong to a 019 perception, and its TipoHoras must be in the
            // hours catalog (code 118).
            foreach (XmlNode itemHorasExtras in itemsHorasExtras)
            {
                if (itemHorasExtras.ParentNode.Attributes["TipoPercepcion"].Value != "019")
                    AgregarError(115);
                if (!catTipoHoras(itemHorasExtras.Attributes["TipoHoras"].Value))
                    AgregarError(118);
            }
        }
    }
}
