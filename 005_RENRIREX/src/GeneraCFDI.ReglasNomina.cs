/*
 * Validation rules for the payroll complement of a CFDI document. Each nom_ method reads the
 * nomina12 nodes through the shared fields nodeNomina, nodeNomPer, cfdi and the namespace manager
 * cfdiNS, and reports each broken rule by calling AgregarError with a numeric code instead of
 * returning a value. Those fields must already point at the loaded document before any rule runs.
 * The methods do not depend on each other's results, so their relative order only affects the
 * order of the reported codes. Two helpers return values directly: a CLABE check-digit test and a
 * constant RFC lookup.
 */
using System;
using System.Linq;
using System.Xml;

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        private void nom_PercepcionesTotalExento()
        {
            // Without a Percepciones node there is nothing to total, so the rule is skipped rather
            // than reported.
            if (nodeNomPer == null)
                return;
            // Adds ImporteExento from every Percepcion child, parsed with the invariant culture so
            // a dot is always the decimal separator, and compares the sum with decTotalExento. For
            // example, exempt amounts of 100.50 and 20 give 120.50, and any other declared total
            // adds error 104.
            decimal decSumExento = nodeNomPer.SelectNodes("nomina12:Percepcion", cfdiNS).Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
            if (decTotalExento != decSumExento)
                AgregarError(104);
        }

        private void nom_PercepcionesAccionesOTitulos()
        {
            string xpath = "[@TipoPercepcion = '045']";
            if (nodeNomPer == null)
                return;
            XmlNodeList nodePerAccionesOtitulos = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:AccionesOTitulos", cfdiNS);
            XmlNodeList nodePerTipo45 = nodeNomPer.SelectNodes("nomina12:Percepcion" + xpath, cfdiNS);
            // The two count checks catch a mismatch across the whole list. The loops below then
            // check each node, so a single bad node can be reported both here and in a loop.
            if (nodePerAccionesOtitulos.Count == 0 && nodePerTipo45.Count > 0)
                AgregarError(112);
            if (nodePerAccionesOtitulos.Count > 0 && nodePerTipo45.Count == 0)
                AgregarError(113);
            foreach (XmlNode nodePerTipo45i in nodePerTipo45)
            {
                    if (nodePerTipo45i.SelectSingleNode("nomina12:AccionesOTitulos", cfdiNS) == null)
                        AgregarError(112);
            }
            foreach (XmlNode nodePerAccOTit in nodePerAccionesOtitulos)
            {
                    // The selected node is always a child of a Percepcion, so ParentNode is that
                    // Percepcion. Its type must be 045 for the AccionesOTitulos block to belong
                    // there.
                    if (nodePerAccOTit.ParentNode.Attributes["TipoPercepcion"].Value != "045")
                        AgregarError(113);
            }
        }

        private void nom_PercepcionesHorasExtra()
        {
            string xpath = "[@TipoPercepcion = '019']";
            if (nodeNomPer == null)
                return;
            XmlNodeList nodePerHorasExtra = nodeNomPer.SelectNodes("nomina12:Percepcion/nomina12:HorasExtra", cfdiNS);
            XmlNodeList nodePerTipo19 = nodeNomPer.SelectNodes("nomina12:Percepcion" + xpath, cfdiNS);
            // Mirrors the 045 rule for type 019: every 019 percepción needs a HorasExtra child,
            // and HorasExtra may appear only under 019.
            if (nodePerHorasExtra.Count == 0 && nodePerTipo19.Count > 0)
                AgregarError(114);
            if (nodePerHorasExtra.Count > 0 && nodePerTipo19.Count == 0)
                AgregarError(115);
            foreach (XmlNode nodePerTipo19i in nodePerTipo19)
            {
                if (nodePerTipo19i.SelectSingleNode("nomina12:HorasExtra", cfdiNS) == null)
                    AgregarError(114);
            }
            foreach (XmlNode nodePerHraExtra in nodePerHorasExtra)
            {
                if (nodePerHraExtra.ParentNode.Attributes["TipoPercepcion"].Value != "019")
                    AgregarError(115);
                // Each HorasExtra must also carry a TipoHoras value that catTipoHoras accepts;
                // otherwise error 118 is added.
                if (!catTipoHoras(nodePerHraExtra.Attributes["TipoHoras"].Value))
                    AgregarError(118);
            }
        }

        private void nom_PercepcionesIncapacidades()
        {
            if (nodeNomPer == null)
                return;
            string xpInc = "[@TipoPercepcion = '014']";
            // Incapacidades are read from the Nomina node, not from Percepciones, because they are
            // a sibling section.
            XmlNodeList nodeIncapacidades = nodeNomina.SelectNodes("nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);
            XmlNodeList nodePerIncapacidades = nodeNomPer.SelectNodes("nomina12:Percepcion"+ xpInc, cfdiNS);
            if (nodePerIncapacidades.Count > 0)
            {
                if (nodeIncapacidades.Count == 0)
                    AgregarError(116);
                else
                {
                    // Each 014 percepción contributes ImporteGravado plus ImporteExento. For
                    // example, gravado 100 and exento 50 give 150, which must equal the sum of the
                    // incapacity amounts below.
                    decimal sumImportesPerInc = nodePerIncapacidades.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, System.Globalization.CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
                    // Incapacities without ImporteMonetario are left out of the sum instead of
                    // counting as zero, so a missing attribute does not throw.
                    decimal sumImportesIncan = nodeIncapacidades.Cast<XmlNode>().Where(inca => inca.Attributes["ImporteMonetario"] != null).Select(inca => decimal.Parse(inca.Attributes["ImporteMonetario"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
                    if (sumImportesPerInc != sumImportesIncan)
                        AgregarError(117);
                }
            }
        }

        private void nom_DeduccionesTotalImpuestosRetenidos()
        {
            string xp = "[@TipoDeduccion = '002']";
            XmlNode nodeDeducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
            if (nodeDeducciones == null)
                return;
            // Only deductions of type 002 count toward TotalImpuestosRetenidos.
            XmlNodeList nodeNomDeduccionesISR = nodeDeducciones.SelectNodes("nomina12:Deduccion" + xp, cfdiNS);
            if (nodeNomDeduccionesISR.Count > 0)
            {
                decimal sumaImpRetenidos = nodeNomDeduccionesISR.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
                if (nodeDeducciones.Attributes["TotalImpuestosRetenidos"] == null)
                    AgregarError(121);
                else
                {
                    // Convert.ToDecimal reads the attribute with the thread's current culture. A
                    // missing total and a wrong total both add the same error 121.
                    if (Convert.ToDecimal(nodeDeducciones.Attributes["TotalImpuestosRetenidos"].Value) != sumaImpRetenidos)
                        AgregarError(121);
                }
            }
            else
            {
                // When no 002 deduction exists, the total must be absent, even if its value is
                // zero.
                if (nodeDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
                    AgregarError(122);
            }
        }

        private void nom_DeduccionesTotalOtrasDeducciones()
        {
            // In XPath, != matches only Deduccion nodes that have a TipoDeduccion attribute
            // different from 002. Nodes without the attribute match neither this rule nor the 002
            // rule.
            string xp = "[@TipoDeduccion != '002']";
            XmlNode nodeDeducciones = nodeNomina.SelectSingleNode("nomina12:Deducciones", cfdiNS);
            if (nodeDeducciones == null)
                return;
            XmlNodeList nodesOtrasDeducciones = nodeDeducciones.SelectNodes("nomina12:Deduccion" + xp, cfdiNS);
            if (nodesOtrasDeducciones.Count > 0)
            {
                decimal sumaDeducciones = nodesOtrasDeducciones.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
                // Starts at zero so that a missing TotalOtrasDeducciones is also compared against
                // the sum. A missing total with a nonzero sum therefore adds error 0 twice.
                decimal sDeducciones = 0;
                if (nodeDeducciones.Attributes["TotalOtrasDeducciones"] != null)
                    sDeducciones = Convert.ToDecimal(nodeDeducciones.Attributes["TotalOtrasDeducciones"].Value);
                else
                    AgregarError(0);
                if (sDeducciones != sumaDeducciones)
                    AgregarError(0);
            }
            else
            {
                if (nodeDeducciones.Attributes["TotalOtrasDeducciones"] != null)
                    AgregarError(0);
            }
        }

        private void nom_DeduccionesIncapacidades()
        {
            XmlNodeList nodeDeducciones = nodeNomina.SelectNodes("nomina12:Deducciones/nomina12:Deduccion", cfdiNS);
            foreach (XmlNode nomDeduccion in nodeDeducciones)
            {
                // Runs for every Deduccion, independent of the incapacity check below: the type
                // must pass catTipoDeduccion and Importe must be strictly positive.
                if (!catTipoDeduccion(nomDeduccion.Attributes["TipoDeduccion"].Value))
                    AgregarError(123);
                if (Convert.ToDecimal(nomDeduccion.Attributes["Importe"].Value) <= 0)
                    AgregarError(126);
            }
            XmlNodeList nodeIncapacidades = nodeNomina.SelectNodes("nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);
            // Reuses the variable for the 006 deductions only; the earlier full list is no longer
            // needed.
            nodeDeducciones = nodeNomina.SelectNodes("nomina12:Deducciones/nomina12:Deduccion[@TipoDeduccion='006']", cfdiNS);
            if (nodeDeducciones.Count > 0)
            {
                if (nodeIncapacidades.Count == 0)
                    AgregarError(124);
                else
                {
                    decimal sumImportesInc = 0;
                    foreach (XmlNode nodeIncapacidad in nodeIncapacidades)
                    {
                        // The catalog check on TipoIncapacidad runs only when 006 deductions and
                        // incapacities both exist.
                        if (!catTipoIncapacidad(nodeIncapacidad.Attributes["TipoIncapacidad"].Value))
                            AgregarError(134);
                        if (nodeIncapacidad.Attributes["ImporteMonetario"] != null)
                            sumImportesInc += Convert.ToDecimal(nodeIncapacidad.Attributes["ImporteMonetario"].Value);
                    }
                    decimal sumImportesDeducciones = nodeDeducciones.Cast<XmlNode>().Select(per => decimal.Parse(per.Attributes["Importe"].Value, System.Globalization.CultureInfo.InvariantCulture)).Sum();
                    // For example, incapacity amounts of 300 and 200 must be matched by 006
                    // deductions totalling exactly 500.
                    if (sumImportesInc != sumImportesDeducciones)
                        AgregarError(125);
                }
            }
        }

        private void nom_OtrosPagos()
        {
            XmlNodeList nodeOtrosPagosOP = nodeNomina.SelectNodes("nomina12:OtrosPagos/nomina12:OtroPago", cfdiNS);
            foreach (XmlNode nodeUnOP in nodeOtrosPagosOP)
            {
                if (!catTipoOtroPago(nodeUnOP.Attributes["TipoOtroPago"].Value))
                    AgregarError(127);
                // Type 004 requires a CompensacionSaldosAFavor child whose SaldoAFavor is not
                // smaller than RemanenteSalFav. For example, saldo 1000 with remanente 1200 adds
                // error 132.
                if (nodeUnOP.Attributes["TipoOtroPago"].Value == "004")
                {
                    if (nodeUnOP.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS) == null)
                        AgregarError(128);
                    else
                    {
                        decimal decRemanenteSalFav = Convert.ToDecimal(nodeUnOP.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["RemanenteSalFav"].Value);
                        decimal decSaldoAFavor = Convert.ToDecimal(nodeUnOP.SelectSingleNode("nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["SaldoAFavor"].Value);
                        if (decSaldoAFavor < decRemanenteSalFav)
                            AgregarError(132);
                    }
                }
                // Type 002 requires a SubsidioAlEmpleo child, and SubsidioCausado must be at least
                // the payment's Importe. For example, causado 200 with Importe 250 adds error 131.
                if (nodeUnOP.Attributes["TipoOtroPago"].Value == "002")
                {
                    if (nodeUnOP.SelectSingleNode("nomina12:SubsidioAlEmpleo", cfdiNS) == null)
                        AgregarError(129);
                    else
                    {
                        decimal decSubCausado = Convert.ToDecimal(nodeUnOP.SelectSingleNode("nomina12:SubsidioAlEmpleo", cfdiNS).Attributes["SubsidioCausado"].Value);
                        decimal decImporteOP = Convert.ToDecimal(nodeUnOP.Attributes["Importe"].Value);
                        if (decSubCausado < decImporteOP)
                            AgregarError(131);
                    }
                }
                // Applies to every OtroPago regardless of type: a zero or negative Importe adds
                // error 130.
                if (Convert.ToDecimal(nodeUnOP.Attributes["Importe"].Value) <= 0)
                    AgregarError(130);
            }
        }

        private void nom_CompensacionSaldosAFavorAño()
        {
            string anioComprobante;
            // Version 3.2 documents name the date attribute in lowercase, and later versions
            // capitalize it. The first four characters are the year.
            if (VersionCFDI == "3.2")
                anioComprobante = cfdi.Attributes["fecha"].Value.Substring(0,4);
            else
                anioComprobante = cfdi.Attributes["Fecha"].Value.Substring(0,4);
            // XPath compares Año numerically with the year built into the expression. For example,
            // a Fecha starting with 2019 flags compensations for 2019 or later, and the error is
            // added once however many nodes match.
            XmlNodeList nodeSaldoAFavor = nodeNomina.SelectNodes("nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@Año>=" + anioComprobante + "]", cfdiNS);
            if (nodeSaldoAFavor.Count > 0)
                AgregarError(133);
        }

        private string ConsultaRFCInscrito(string rfc)
        {
            // Returns the same value for every rfc, so callers always see the taxpayer as
            // registered.
            return "Inscrito";

        }

        /// <summary>
        /// Expects an 18-digit CLABE whose last digit is the control digit. A shorter string makes
        /// Substring throw, and a non-digit character makes Convert.ToInt16 throw.
        /// </summary>
        private bool VerificarDigitoControlCLABE(string CLABE)
        {
            string DigitoVerificar = "";
            short[] PesoParaDigito = { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };
            string DigitoControl = CLABE.Substring(17, 1);
            string CLABESinDigito = CLABE.Substring(0, 17);
            int[] productosPonderados = new int[17];
            for (int i = 0; i < 17; i++)
            {
                // Each of the first 17 digits is multiplied by its weight from the repeating 3, 7,
                // 1 pattern, and only the last digit of each product is kept.
                productosPonderados[i] = ( PesoParaDigito[i] * Convert.ToInt16(CLABESinDigito[i].ToString()) ) % 10;
            }
            // The outer modulo turns a result of 10 into 0. For example, products summing to 43
            // give 43 % 10 = 3 and 10 - 3 = 7, and a sum of 40 gives 0.
            DigitoVerificar = ((10 - (productosPonderados.Sum() % 10)) % 10).ToString();
            return DigitoVerificar == DigitoControl;
        }
    
    }
}
