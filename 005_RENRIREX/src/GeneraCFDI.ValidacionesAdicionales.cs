/*
 * Builds Nomina 1.2 elements from string inputs and runs checks on a CFDI XML document that go
 * beyond its schema. The agregar methods validate each value through Esquema, stop once any error
 * message exists, and then add items to shared lists or to the Nomina object. Child elements
 * attach to a parent that an earlier call must already have created. Catalog lookups load embedded
 * XML resources into ListaCatalogos a single time and query them with XPath.
 * ValidacionesAdicionales keeps the document root, the namespace manager and running totals in
 * fields, then calls version-specific and per-Nomina checks that record failures through
 * AgregarError rather than returning them.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;
using System.Text.RegularExpressions;

using System.Security.Cryptography.X509Certificates;

using static XSDTraductor.clsObjetos;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Gma.QrCodeNet.Encoding;
using System.Drawing;         // For Bitmap
using System.Drawing.Imaging; // For ImageFormat

using CFDI_GenCodigo;

namespace RENRIREX
{
    public partial class GeneraCFDI 
    {

	#region "Agregar elementos"
	
	#region "NOMINA 1.2"

    /// <summary>
    /// Fills the single SeparacionIndemnizacion of the current Percepciones, so calling it again
    /// replaces the earlier object instead of adding a second one. Unlike the optional attributes
    /// elsewhere in this file, none of these five values has an empty-string fallback before
    /// conversion.
    /// </summary>
    public void agregarNominaPercepcionesSeparacionIndemnizacion12 (string TotalPagado 
																		, string NumAñosServicio
																		, string UltimoSueldoMensOrd 
																		, string IngresoAcumulable 
																		, string IngresoNoAcumulable 
																	)
    {
      // Each agregar method begins with this guard, so after any message is logged every later
      // call adds nothing. Callers therefore have to inspect Esquema.Errores after the whole
      // sequence of calls, not after each one.
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
        if (Nomina.Percepciones == null) 
		{	
			Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'SeparacionIndemnizacion' primero debe agregar un elemento 'Nomina.Percepciones'.");
		} else {
			//Validar Tipos
			Esquema.validarValorAtributo(TotalPagado, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@TotalPagado]");
			Esquema.validarValorAtributo(NumAñosServicio, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@NumAñosServicio]");
			Esquema.validarValorAtributo(UltimoSueldoMensOrd, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@UltimoSueldoMensOrd]");
			Esquema.validarValorAtributo(IngresoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@IngresoAcumulable]");
			Esquema.validarValorAtributo(IngresoNoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@IngresoNoAcumulable]");
			
			// Validation only appends messages, so the count is checked again here to keep a
			// partly valid element out of Nomina when any of the five values failed.
			if (Esquema.Errores.Mensajes.Count > 0) return;

			Nomina.Percepciones.SeparacionIndemnizacion = new NominaPercepcionesSeparacionIndemnizacion();
			Nomina.Percepciones.SeparacionIndemnizacion.TotalPagado = Convert.ToDecimal(TotalPagado);
			// The number of years is stored as a 16-bit integer, so the text must be a whole
			// number within Int16 range.
			Nomina.Percepciones.SeparacionIndemnizacion.NumAñosServicio = Convert.ToInt16(NumAñosServicio);
			Nomina.Percepciones.SeparacionIndemnizacion.UltimoSueldoMensOrd = Convert.ToDecimal(UltimoSueldoMensOrd);
			Nomina.Percepciones.SeparacionIndemnizacion.IngresoAcumulable = Convert.ToDecimal(IngresoAcumulable);
			Nomina.Percepciones.SeparacionIndemnizacion.IngresoNoAcumulable = Convert.ToDecimal(IngresoNoAcumulable);
			
		}
    }

    /// <summary>
    /// Creates a new Deducciones container on every call, replacing any earlier one. Both totals
    /// are optional.
    /// </summary>
    public void agregarNominaDeducciones12 (string TotalOtrasDeducciones 
																		, string TotalImpuestosRetenidos 
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
		//Validar Tipos
		Esquema.validarValorAtributo(TotalOtrasDeducciones, "nomina12:Nomina/nomina12:Deducciones[@TotalOtrasDeducciones]");
		Esquema.validarValorAtributo(TotalImpuestosRetenidos, "nomina12:Nomina/nomina12:Deducciones[@TotalImpuestosRetenidos]");
		
		if (Esquema.Errores.Mensajes.Count > 0) return;

		Nomina.Deducciones = new NominaDeducciones();
		if (!string.IsNullOrEmpty(TotalOtrasDeducciones)) Nomina.Deducciones.TotalOtrasDeducciones = string.IsNullOrEmpty(TotalOtrasDeducciones)?0:Convert.ToDecimal(TotalOtrasDeducciones);
        // The Specified flag tells XmlSerializer whether to write the attribute. An empty input
        // leaves the flag false, so the attribute is left out of the output instead of being
        // written as 0.
        Nomina.Deducciones.TotalOtrasDeduccionesSpecified = !string.IsNullOrEmpty(TotalOtrasDeducciones);
		if (!string.IsNullOrEmpty(TotalImpuestosRetenidos)) Nomina.Deducciones.TotalImpuestosRetenidos = string.IsNullOrEmpty(TotalImpuestosRetenidos)?0:Convert.ToDecimal(TotalImpuestosRetenidos);
        Nomina.Deducciones.TotalImpuestosRetenidosSpecified = !string.IsNullOrEmpty(TotalImpuestosRetenidos);
    }

    /// <summary>
    /// A Deduccion can only be added after agregarNominaDeducciones12 has created the container.
    /// The item itself goes into ListaNominaDeduccionesDeduccion, not into Nomina.Deducciones.
    /// </summary>
    public void agregarNominaDeduccionesDeduccion12 (string TipoDeduccion 
																		, string Clave 
																		, string Concepto 
																		, string Importe 
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
        if (Nomina.Deducciones == null) 
		{	
			Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'Deduccion' primero debe agregar un elemento 'Nomina.Deducciones'.");
		} else {
			//Validar Tipos
			Esquema.validarValorAtributo(TipoDeduccion, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@TipoDeduccion]");
			Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Clave]");
			Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Concepto]");
			Esquema.validarValorAtributo(Importe, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Importe]");
			
			if (Esquema.Errores.Mensajes.Count > 0) return;

			// Enum members carry an "Item" prefix and are parsed ignoring case. For example, a
			// TipoDeduccion of "004" looks up the member "Item004".
			ListaNominaDeduccionesDeduccion.Add (new NominaDeduccionesDeduccion
			{
				TipoDeduccion = (c_TipoDeduccion)Enum.Parse(typeof(c_TipoDeduccion), "Item" + TipoDeduccion, true), 
				Clave = Clave, 
				Concepto = Concepto, 
				Importe = Convert.ToDecimal(Importe) 
			});
		}
    }

    /// <summary>
    /// Unlike Deduccion, an OtroPago needs no container created beforehand. Each call appends one
    /// more item to ListaNominaOtroPago.
    /// </summary>
    public void agregarNominaOtrosPagosOtroPago12 (string TipoOtroPago 
																		, string Clave 
																		, string Concepto 
																		, string Importe 
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
		//Validar Tipos
		Esquema.validarValorAtributo(TipoOtroPago, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@TipoOtroPago]");
		Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Clave]");
		Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Concepto]");
		Esquema.validarValorAtributo(Importe, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Importe]");
		
		if (Esquema.Errores.Mensajes.Count > 0) return;

		ListaNominaOtroPago.Add (new NominaOtroPago
		{
			TipoOtroPago = (c_TipoOtroPago)Enum.Parse(typeof(c_TipoOtroPago), "Item" + TipoOtroPago, true), 
			Clave = Clave, 
			Concepto = Concepto, 
			Importe = Convert.ToDecimal(Importe) 
		});
    }

    /// <summary>
    /// Call this right after the matching agregarNominaOtrosPagosOtroPago12. The subsidy attaches
    /// to whichever OtroPago was added last.
    /// </summary>
    public void agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12 (string SubsidioCausado
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
		if (ListaNominaOtroPago.Count == 0) {	
			Esquema.Errores.Mensajes.Add("Para agregar un elemento 'SubsidioAlEmpleo' primero debe agregar un elemento 'NominaOtroPago'.");
		} else {
			//Validar Tipos
			Esquema.validarValorAtributo(SubsidioCausado, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:SubsidioAlEmpleo[@SubsidioCausado]");
			
			if (Esquema.Errores.Mensajes.Count > 0) return;

			// Targets the last list entry and assigns rather than adds, so a second call for the
			// same OtroPago overwrites the earlier SubsidioAlEmpleo.
			ListaNominaOtroPago[ListaNominaOtroPago.Count - 1].SubsidioAlEmpleo = new NominaOtroPagoSubsidioAlEmpleo
			{
				SubsidioCausado = Convert.ToDecimal(SubsidioCausado) 
			};

		}
    }

    /// <summary>
    /// Like the subsidy method, this attaches to the most recently added OtroPago and overwrites
    /// any earlier compensation on it. Año is converted to Int16.
    /// </summary>
    public void agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12 (string SaldoAFavor
																		, string Año
																		, string RemanenteSalFav
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
		if (ListaNominaOtroPago.Count == 0) {	
			Esquema.Errores.Mensajes.Add("Para agregar un elemento 'CompensacionSaldosAFavor' primero debe agregar un elemento 'NominaOtroPago'.");
		} else {
			//Validar Tipos
			Esquema.validarValorAtributo(SaldoAFavor, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@SaldoAFavor]");
			Esquema.validarValorAtributo(Año, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@Año]");
			Esquema.validarValorAtributo(RemanenteSalFav, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@RemanenteSalFav]");
			
			if (Esquema.Errores.Mensajes.Count > 0) return;

			ListaNominaOtroPago[ListaNominaOtroPago.Count - 1].CompensacionSaldosAFavor = new NominaOtroPagoCompensacionSaldosAFavor
			{
				SaldoAFavor = Convert.ToDecimal(SaldoAFavor), 
				Año = Convert.ToInt16(Año), 
				RemanenteSalFav = Convert.ToDecimal(RemanenteSalFav) 
			};

		}
    }

    /// <summary>
    /// Appends one Incapacidad. ImporteMonetario is the only optional value here, and an empty
    /// value leaves ImporteMonetarioSpecified false.
    /// </summary>
    public void agregarNominaIncapacidadesIncapacidad12 (string DiasIncapacidad 
																		, string TipoIncapacidad 
																		, string ImporteMonetario 
																	)
    {
      if (Esquema.Errores.Mensajes.Count > 0) return;
      
		//Validar Tipos
		Esquema.validarValorAtributo(DiasIncapacidad, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@DiasIncapacidad]");
		Esquema.validarValorAtributo(TipoIncapacidad, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@TipoIncapacidad]");
		Esquema.validarValorAtributo(ImporteMonetario, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@ImporteMonetario]");
		
		if (Esquema.Errores.Mensajes.Count > 0) return;

		ListaNominaIncapacidad.Add (new NominaIncapacidad	
		{
			DiasIncapacidad = Convert.ToInt16(DiasIncapacidad), 
			TipoIncapacidad = (c_TipoIncapacidad)Enum.Parse(typeof(c_TipoIncapacidad), "Item" + TipoIncapacidad, true), 
			ImporteMonetario = string.IsNullOrEmpty(ImporteMonetario)?0:Convert.ToDecimal(ImporteMonetario), 
			ImporteMonetarioSpecified = !string.IsNullOrEmpty(ImporteMonetario) 
		});
    }
	
	
    /// <summary>
    /// Computes seniority as a duration string that starts with "P". When the incoming Antiguedad
    /// contains "W" the result is in weeks; otherwise it is in years, months and days. The
    /// Antiguedad argument acts both as the format selector and as the value returned when parsing
    /// fails.
    /// </summary>
    public string CalcularAntiguedad(string FechaInicioRelLab, string FechaFinPago, string Antiguedad)
    {
		// An empty value in any of the three inputs returns an empty string without parsing
		// anything.
		if (string.IsNullOrEmpty(Antiguedad) || string.IsNullOrEmpty(FechaInicioRelLab) || string.IsNullOrEmpty(FechaFinPago)) return "";
		
		try {
			
			var res = "P";
			DateTime fechaInicial = DateTime.Parse(FechaInicioRelLab);
			DateTime fechaFinal = DateTime.Parse(FechaFinPago);
			// Week form counts both ends of the range. For example, 2020-01-01 to 2020-01-14 gives
			// 13 + 1 = 14 days, which is 2 weeks, so the result is "P2W".
			if (Antiguedad.Contains("W"))
			{
				var dias = (fechaFinal - fechaInicial).TotalDays + 1;
				var semanas = Math.Floor(dias / 7);
				res += semanas + "W";
			} else {
				// Moving the end forward one day makes the final day count as served, matching the
				// +1 in the week branch.
				fechaFinal = fechaFinal.AddDays(1);
				int anios = fechaFinal.Year - fechaInicial.Year;
				// Backs off one year when the anniversary in the end year falls after the end
				// date. For example, a start of 2020-01-15 and an adjusted end of 2021-01-11 give
				// 0 years, not 1.
				if (fechaInicial.AddYears(anios) > fechaFinal) anios--;
				fechaInicial = fechaInicial.AddYears(anios);
				int meses = fechaFinal.Month - fechaInicial.Month;
				// A zero month difference across different years means the anniversary month has
				// not fully passed. The else branch then sets meses to -1, which the wrap below
				// turns into 11. Tracing 2020-01-15 to 2021-01-10 gives "P11M27D".
				if (meses == 0)
				{
					if (fechaInicial.Year < fechaFinal.Year) 
					{
						if (fechaFinal <= fechaInicial) {
							meses = 12;
							if (anios > 0) {
								anios--;
								fechaInicial = fechaInicial.AddYears(-1);
							}
						} else meses--;

					}
				}
				// Wraps a negative month difference into the range 0 to 11, then removes one month
				// if adding that many overshoots the end date.
				if (meses < 0) meses+=12;
				if (fechaInicial.AddMonths(meses) > fechaFinal) meses--;
				fechaInicial = fechaInicial.AddMonths(meses);
				// A whole number of years with zero extra months is shown as one year fewer plus
				// 12 months. For example, 2020-01-15 to 2021-01-20 yields "P12M6D" rather than
				// "P1Y6D".
				if (anios > 0 && meses == 0) { anios --; meses = 12; }
				// The remaining days are always written, even when zero. Years and months are
				// written only when they are positive, so 2020-01-15 to 2021-03-14 gives
				// "P1Y2M0D".
				int dias = Convert.ToInt16((fechaFinal - fechaInicial).Days);
				if (anios > 0) res += anios + "Y";
				if (meses > 0) res += meses + "M";
				res += dias + "D";
			}
			// Any exception, such as an unparseable date, skips this assignment, and the method
			// returns the caller's original Antiguedad unchanged.
			Antiguedad = res;
			
		} catch {
		}
		
		return Antiguedad;
    }
	

    #endregion
	
	#endregion "Agregar elementos"
	
	#region "Errores"

		/// <summary>
		/// Logs a numbered error with no extra detail. The ids used below are indexes whose texts
		/// live in Esquema.Errores, not in this file.
		/// </summary>
		private void AgregarError(int id)
		{
			Esquema.Errores.Agregar(id, null);
		}
		
		/// <summary>
		/// Anchors the pattern at both ends so that the whole value has to match, not just a
		/// substring of it.
		/// </summary>
		private bool RegexValido(string valor, string patron)
		{
			return Regex.IsMatch(valor, "^" + patron + "$");
		}
	#endregion "Errores"
	
	
        #region 'Catalogos

        /// <summary>
        /// Loads every catalog resource only when ListaCatalogos is empty, so repeated calls do no
        /// work. Dictionary.Add would throw on a second load, and this early return prevents that.
        /// </summary>
        private void CargarCatalogos()
        {
            if (ListaCatalogos.Count > 0) return;
            var assembly = Assembly.GetExecutingAssembly();
            // FullName has the form "Name, Version=..., ...", so the prefix is the simple assembly
            // name followed by ".Xmls". Resource names are then built as prefix + ".c_Banco.xml"
            // and so on.
            var prefijoRecurso = assembly.FullName.Split(',')[0] + ".Xmls";

            // The error-message document is loaded together with the catalogs but is not
            // registered in ListaCatalogos below, so buscarClaveCatalogo cannot reach it.
            MensajesErrorXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".MensajesErrorNom12.xml"));
            BancoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_Banco.xml"));
            CodigoPostalXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_CodigoPostal.xml"));
            EstadoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_Estado.xml"));
            OrigenRecursoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_OrigenRecurso.xml"));
            PaisXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_Pais.xml"));
            PeriodicidadPagoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_PeriodicidadPago.xml"));
            RegimenFiscalXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_RegimenFiscal.xml"));
            RiesgoPuestoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_RiesgoPuesto.xml"));
            TipoContratoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoContrato.xml"));
            TipoDeduccionXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoDeduccion.xml"));
            TipoHorasXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoHoras.xml"));
            TipoIncapacidadXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoIncapacidad.xml"));
            TipoJornadaXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoJornada.xml"));
            TipoNominaXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoNomina.xml"));
            TipoOtroPagoXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoOtroPago.xml"));
            TipoPercepcionXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoPercepcion.xml"));
            TipoRegimenXml.Load(assembly.GetManifestResourceStream(prefijoRecurso + ".c_TipoRegimen.xml"));
            
            // The keys here are the names that callers of buscarClaveCatalogo must pass exactly.
            ListaCatalogos.Add("c_Banco", BancoXml);
            ListaCatalogos.Add("c_CodigoPostal", CodigoPostalXml);
            ListaCatalogos.Add("c_Estado", EstadoXml);
            ListaCatalogos.Add("c_OrigenRecurso", OrigenRecursoXml);
            ListaCatalogos.Add("c_Pais", PaisXml);
            ListaCatalogos.Add("c_PeriodicidadPago", PeriodicidadPagoXml);
            ListaCatalogos.Add("c_RegimenFiscal", RegimenFiscalXml);
            ListaCatalogos.Add("c_RiesgoPuesto", RiesgoPuestoXml);
            ListaCatalogos.Add("c_TipoContrato", TipoContratoXml);
            ListaCatalogos.Add("c_TipoDeduccion", TipoDeduccionXml);
            ListaCatalogos.Add("c_TipoHoras", TipoHorasXml);
            ListaCatalogos.Add("c_TipoIncapacidad", TipoIncapacidadXml);
            ListaCatalogos.Add("c_TipoJornada", TipoJornadaXml);
            ListaCatalogos.Add("c_TipoNomina", TipoNominaXml);
            ListaCatalogos.Add("c_TipoOtroPago", TipoOtroPagoXml);
            ListaCatalogos.Add("c_TipoPercepcion", TipoPercepcionXml);
            ListaCatalogos.Add("c_TipoRegimen", TipoRegimenXml);
        }

        /// <summary>
        /// Reverse lookup: given a description, it returns the key of the catalog item whose
        /// "value" attribute matches it. Catalogs are loaded on demand, and an unknown catalog name
        /// or no match yields an empty string.
        /// </summary>
        public string buscarClaveCatalogo(string tipoCatologo, string descripcionElemento)
        {
            string ret = "";
            if (ListaCatalogos.Count == 0) CargarCatalogos();
            // With four arguments and no optional ones, overload resolution picks the first
            // buscarValorXml. This call therefore searches on "value" and returns "key".
            if (ListaCatalogos.ContainsKey(tipoCatologo)) ret = buscarValorXml(ListaCatalogos[tipoCatologo].DocumentElement, "key", "value", descripcionElemento);
            return ret;
        }

        /// <summary>
        /// XPath 1.0 has no escape character, so the quote style is chosen to match the content.
        /// For example, O'Brien becomes "O'Brien" in double quotes.
        /// </summary>
        private static string LiteralXPath(string valor)
        {
            if (valor == null) return "''";
            if (!valor.Contains("'")) return "'" + valor + "'";
            if (!valor.Contains("\"")) return "\"" + valor + "\"";
            // When both quote kinds appear, each single quote is split out through concat. For
            // example, a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + valor.Replace("'", "',\"'\",'") + "')";
        }

		/// <summary>
		/// Returns the atribRegresar attribute of the first item child whose atribBuscarNom
		/// attribute equals the search value, or an empty string when no item matches. Only direct
		/// item children of the element are searched.
		/// </summary>
		private string buscarValorXml(XmlElement xml, string atribRegresar, string atribBuscarNom, string atribBuscarVal)
		{
			var items = xml.SelectNodes(string.Format("item[@{0} = {1}]", atribBuscarNom, LiteralXPath(atribBuscarVal)));
			if (items.Count > 0) return items[0].Attributes[atribRegresar].Value;
			return "";
		}
        /// <summary>
        /// Busca un valor en el archivo XML buscalo.
        /// </summary>
        private string buscarValorXml(XmlElement xml, string nombre, string valor, string nombre2 = "", string valor2 = "")
        {
            // The optional second condition is added only when both its name and its value are
            // non-empty, so an empty pais or flag turns this into a single-attribute search.
            string segundoAtributo = "";
            if (!string.IsNullOrEmpty(nombre2) && !string.IsNullOrEmpty(valor2))
                segundoAtributo = "and @" + nombre2 + " = " + LiteralXPath(valor2);
            var items = xml.SelectNodes(string.Format("item[@{0} = {1}{2}]", nombre, LiteralXPath(valor), segundoAtributo));
            // This overload always returns the "value" attribute, so every matching item must
            // carry one. A matching item whose value is empty is treated as not found by the cat
            // methods.
            if (items.Count > 0) return items[0].Attributes["value"].Value;
            return "";
        }
        /// <summary>
        /// Valida que el valor del atributo de un elemento este en el catálogo
        /// </summary>
        private bool catBanco(string valor)
        {
            // The three-argument call binds to the optional-parameter overload, meaning the lookup
            // is by key. Each cat method below follows this same pattern and reports membership as
            // true or false.
            var clave = buscarValorXml(BancoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }



        private bool catEstado(string valor, string pais) {
            // A state counts as valid only when an item has both this key and the given pais, so
            // the same key under another country is rejected.
            var clave = buscarValorXml(EstadoXml.DocumentElement, "key", valor, "pais", pais);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoJornada(string valor) {
            var clave = buscarValorXml(TipoJornadaXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoPercepcion(string valor) {
            var clave = buscarValorXml(TipoPercepcionXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoDeduccion(string valor) {
            var clave = buscarValorXml(TipoDeduccionXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catCodigoPostal(string valor) {
            var clave = buscarValorXml(CodigoPostalXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catOrigenRecurso(string valor) {
            var clave = buscarValorXml(OrigenRecursoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catPeriodicidadPago(string valor) {
            var clave = buscarValorXml(PeriodicidadPagoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoRegimen(string valor) {
            var clave = buscarValorXml(TipoRegimenXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catRegimenFiscal(string valor) {
            var clave = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catRegimenFiscalPerFisica(string valor) {
            // Restricts the lookup to regimes whose item has fisica="si"; catRegimenFiscalPerMoral
            // does the same with moral="si".
            var clave = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor, "fisica", "si");
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catRegimenFiscalPerMoral(string valor) {
            var clave = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor, "moral", "si");
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catRiesgoPuesto(string valor) {
            var clave = buscarValorXml(RiesgoPuestoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoContrato(string valor) {
            var clave = buscarValorXml(TipoContratoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoHoras(string valor) {
            var clave = buscarValorXml(TipoHorasXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoIncapacidad(string valor) {
            var clave = buscarValorXml(TipoIncapacidadXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoNomina(string valor) {
            var clave = buscarValorXml(TipoNominaXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }

        private bool catTipoOtroPago(string valor) {
            var clave = buscarValorXml(TipoOtroPagoXml.DocumentElement, "key", valor);
            if (string.IsNullOrEmpty(clave)) return false;
            return true;
        }


        #endregion


	#region "Validaciones Adicionales"
	
        /// <summary>
        /// Genera validaciones adicionales que no están en el XSD, sólo para el Complemento de Nomina1.2
        /// </summary>
        public bool ValidacionesAdicionales(XmlElement xmlDoc)
        {

			#region "Detalles generales"
			// The root element and namespace manager are stored in fields because every cfdi_ and
			// nom_ check reads them instead of taking parameters.
			cfdi = xmlDoc;
			cfdiNS = new System.Xml.XmlNamespaceManager(xmlDoc.OwnerDocument.NameTable);
			// The queries below use the "cfdi:" prefix, which resolves only through this
			// registration of the root element's own prefix and namespace.
			cfdiNS.AddNamespace(cfdi.Prefix, cfdi.NamespaceURI);
			cfdiNS.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");

			// Totals are fields shared across checks, so they are cleared before each document to
			// keep sums from a previous call from carrying over.
			decTotalPercepciones = 0;
			decTotalOtrosPagos = 0;
			decTotalDeducciones = 0;
			decTotal = 0;
			decSubTotal = 0;
			decDescuento = 0;

			decTotalSueldos = 0;
			decTotalSeparacionIndemnizacion = 0;
			decTotalJubilacionPensionRetiro = 0;
			decTotalGravado = 0;
			decTotalExento = 0;


			//Subnodos generales
			nodeEmi = xmlDoc.SelectSingleNode("cfdi:Emisor", cfdiNS);
			nodeRec = xmlDoc.SelectSingleNode("cfdi:Receptor", cfdiNS);
			nodeComple = xmlDoc.SelectSingleNode("cfdi:Complemento", cfdiNS);
			// Without a Complemento there is nothing to check, so this is the only path that
			// returns false. Error 56 is logged before returning.
			if (nodeComple == null){
				var ComplementoNomina = 56;
				AgregarError(ComplementoNomina );
				return false;
			}
			
			
			// The Nomina nodes have to be selected before leer_TotalesCFDI runs, because that
			// method sums over them.
			nodesNomina = nodeComple.SelectNodes("nomina12:Nomina", cfdiNS);
			// Order matters here: the version must be known before totals are read, because only
			// the 3.2 branch loads total, subTotal and descuento. Catalogs must be loaded before
			// the nom_ checks that use them.
			leer_VersionCFDI();
			leer_TotalesCFDI();
			CargarCatalogos();

			#endregion
			#region "Versionamiento" 		
			
			// Only the checks for the version found are run. Any other version value skips both
			// blocks, leaving only error 135 from leer_VersionCFDI.
			if (VersionCFDI == "3.2"){
				cfdi_32_fecha();
				cfdi_32_metodoDePago();
				cfdi_32_noCertificado();
				cfdi_32_Moneda();
				cfdi_32_subTotal();
				cfdi_32_descuento();
				cfdi_32_total();
				cfdi_32_tipoDeComprobante();
				cfdi_32_AtributosNulos();
				cfdi_32_EmisorRFC();
				cfdi_32_EmisorDomExpe();
				cfdi_32_EmisorRegimen();
				cfdi_32_ReceptorRFC();
				cfdi_32_ReceptorDom();
				cfdi_32_Conceptos();
			cfdi_32_Impuestos();
			}
			if (VersionCFDI == "3.3"){
			
				cfdi_33_Moneda();
				cfdi_33_FormaPago();
				cfdi_33_TipoDeComprobante();
				cfdi_33_EmisorRFC();
				cfdi_33_ReceptorRFC();
				cfdi_33_Conceptos();
				cfdi_33_Impuestos();
			}
			#endregion
			#region "Subcomplementos"
			// Each pass repoints the shared node fields at one Nomina, and the nom_ methods read
			// those fields, so they have to run inside this loop after the fields are set.
			for (var indiceNomina = 0; indiceNomina < nodesNomina.Count; indiceNomina ++) 
			{
				//Subnodos Complemento
				nodeNomina = nodesNomina.Item(indiceNomina);
				nodeNomEmi = nodeNomina.SelectSingleNode("nomina12:Emisor", cfdiNS);
				nodeNomRec = nodeNomina.SelectSingleNode("nomina12:Receptor", cfdiNS);
				nodeNomPer = nodeNomina.SelectSingleNode("nomina12:Percepciones", cfdiNS);

				nom_Nomina();
				nom_TipoNomina();
				nom_FechaPago();
				nom_TotalPercepciones();
				nom_TotalDeducciones();
				nom_TotalOtrosPagos();

				//Subnodos Nomina
				if (nodeNomEmi != null)
				{
					// The issuer checks run only when this Nomina has its own Emisor element.
					nom_EmisorRFC();
					nom_EmisorCurp();
					nom_EmisorRegistroPatronal();
					nom_EmisorEntidadSNCF();
					nom_EmisorOrigenRecurso();
					nom_EmisorMontoRecursoPropio();
				}

				nom_ReceptorTipoContrato();
				nom_ReceptorTipoJornada();
				nom_ReceptorFechaInicioRelLaboral();
				nom_ReceptorAntigüedad();
				nom_ReceptorTipoRegimen();
				nom_ReceptorRiesgoPuesto();
				nom_ReceptorPeriodicidadPago();
				nom_ReceptorBanco();
				nom_ReceptorCuentaBancaria();
				nom_ReceptorClaveEntFed();
				nom_ReceptorSubContratacion();


				// Percepciones totals are read before the checks that compare sums against them.
				nom_LeerTotalesPercepciones();
				nom_PercepcionesTotalSueldos();
				nom_PercepcionesTotalSeparacionIndemnizacion();
				nom_PercepcionesTotalJubilacionPensionRetiro();
				nom_PercepcionesTotalGravado();
				nom_PercepcionesTotalExento();

				nom_PercepcionesAccionesOTitulos();
				nom_PercepcionesHorasExtra();
				nom_PercepcionesIncapacidades();

				nom_DeduccionesTotalImpuestosRetenidos();

				nom_DeduccionesIncapacidades();


				nom_OtrosPagos();
				nom_CompensacionSaldosAFavorAño();

			
			}
			#endregion
			
			// Returns true even when rule checks failed. Callers learn about failures from
			// Esquema.Errores, not from this value.
			return true;
        }
		
		#region "Detalles generales"
			/// <summary>
			/// A lowercase "version" must equal "3.2", and a capitalized "Version" must equal
			/// "3.3", otherwise error 135 is logged. If both exist, the capitalized one is read
			/// last and wins. With neither, VersionCFDI keeps whatever value it already held.
			/// </summary>
			private void leer_VersionCFDI()
			{
				
				if (cfdi.Attributes["version"] != null){
					VersionCFDI = cfdi.Attributes["version"].Value;
					if (VersionCFDI != "3.2") {
						var errorVersionNoValida = 135;
						AgregarError(errorVersionNoValida);
					}
				}
				
				if (cfdi.Attributes["Version"] != null) {
					VersionCFDI = cfdi.Attributes["Version"].Value;
					if (VersionCFDI != "3.3") {
						var errorVersionNoValida = 135;
						AgregarError(errorVersionNoValida);
					}
				}
			}
			
			/// <summary>
			/// Sums the Nomina totals across every Nomina node in the document. For example, two
			/// Nomina nodes with TotalPercepciones of 1000 and 500 give 1500.
			/// </summary>
			private void leer_TotalesCFDI()
			{
				#region "Totales CFDI"
				
				decTotalPercepciones = 0;
				decTotalOtrosPagos = 0;
				decTotalDeducciones = 0;
				decDescuento = 0;
				decTotal = 0;
				decSubTotal = 0;
				
				// Nomina nodes that lack an attribute are skipped instead of counting as 0.
				// Convert.ToDecimal uses the current culture when parsing.
				decTotalPercepciones = nodesNomina.Cast<XmlNode>().Where(nom => nom.Attributes["TotalPercepciones"] != null ).Select(nom => Convert.ToDecimal(nom.Attributes["TotalPercepciones"].Value)).Sum();
				decTotalOtrosPagos = nodesNomina.Cast<XmlNode>().Where(nom => nom.Attributes["TotalOtrosPagos"] != null ).Select(nom => Convert.ToDecimal(nom.Attributes["TotalOtrosPagos"].Value)).Sum();
				decTotalDeducciones = nodesNomina.Cast<XmlNode>().Where(nom => nom.Attributes["TotalDeducciones"] != null ).Select(nom => Convert.ToDecimal(nom.Attributes["TotalDeducciones"].Value)).Sum();
				// For 3.3 documents total, subTotal and descuento stay at 0, because only the 3.2
				// checks compare against them.
				if (VersionCFDI == "3.2") {
					decTotal = Convert.ToDecimal(cfdi.Attributes["total"].Value);
					decSubTotal = Convert.ToDecimal(cfdi.Attributes["subTotal"].Value);
					if (cfdi.Attributes["descuento"] != null) decDescuento = Convert.ToDecimal(cfdi.Attributes["descuento"].Value);
				}
				#endregion
			}

						
		#endregion

        #region "Versionamiento"

					#region "CFDI 3.2"
						
			private void cfdi_32_fecha()
			{
				var ErrorAtributoFechaInvalido = 1; //'        Error 13302, Validación 13302 'Valor inválido en el campo fecha.,  Revisar el atributo 'fecha' de la Factura.
				// The pattern accepts years 2010 to 2099 and no time zone suffix. It does not
				// check the day against the month, so 2017-02-31T10:00:00 passes.
				if (!RegexValido(cfdi.Attributes["fecha"].Value, "(20[1-9][0-9])-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])")) AgregarError(ErrorAtributoFechaInvalido);
			}
			
			private void cfdi_32_metodoDePago()
			{
				var ErrorMetodoDePagoInvalido= 2; //'        Error 13311, Validación 13311 'El valor del campo metodoDePago no corresponde con el valor registrado en el certificado del emisor., Revisar el atributo metodoDePago de comprobante'
				// The comparison is exact, so the value has to be the literal "NA".
				if(cfdi.Attributes["metodoDePago"].Value != "NA") AgregarError(ErrorMetodoDePagoInvalido);
			}
			
			private void cfdi_32_noCertificado()
			{
				var ErrorAtributoNoCertificadoInvalido= 3; //'        Error 13326 Validación 13326 'El valor del atributo noCertificado no cumple con las especificaciones., Revisar el atributo noCertificado del cfdi:Comprobante.'
				// Anchored by RegexValido, so the certificate number has to be exactly 20 digits.
				if (!RegexValido(cfdi.Attributes["noCertificado"].Value, "[0-9]{20}")) AgregarError(ErrorAtributoNoCertificadoInvalido);
			}

			private void cfdi_32_Moneda()
			{
				var ErrorMonedaInvalidaNomina = 4; //'Error 69003,Validación 69003 'El atributo Moneda no es el esperado',Revisar el atributo Moneda del cfdi".Este atributo debe ser MXN
				// A missing attribute and any value other than "MXN" log the same error.
				if (cfdi.Attributes["Moneda"] == null) AgregarError(ErrorMonedaInvalidaNomina);
				else if (cfdi.Attributes["Moneda"].Value != "MXN") AgregarError(ErrorMonedaInvalidaNomina);
			}

			private void cfdi_32_subTotal()
			{
				var ErrorSubTotalInvalidoNomina= 6; //'        Error 69006, Validación 69006 'El atributo subTotal del CFDI no es igual a la suma de las percepciones y otras percepciones',Revisar los atributos relacionados con el subTotal"
				// For example, TotalPercepciones 1500 plus TotalOtrosPagos 200 requires a subTotal
				// of exactly 1700.
				if (decSubTotal != decTotalPercepciones + decTotalOtrosPagos) AgregarError(ErrorSubTotalInvalidoNomina);
			}

			private void cfdi_32_descuento()
			{
				var ErrorAtributoDescuentoInvalidoNomina = 7; //'        Error 69008,Validación 69008 'El atributo descuento no tiene el valor esperado', Revisar los descuentos. Puede que exista un descuento sin expresarse en el atributo del cfdi:Comprobante, o que el monto asentado del descuento no sea el correcto"
				// The path is relative to Complemento and goes through each Nomina, so it finds
				// Deducciones in every Nomina complement.
				var deducciones = nodeComple.SelectNodes("nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion",cfdiNS);
				// When any Deduccion exists, descuento is required and must equal the summed
				// TotalDeducciones. If the attribute is missing and the deductions are nonzero,
				// both tests fail and the error is logged twice.
				if (deducciones.Count > 0) {
					if (cfdi.Attributes["descuento"] == null) AgregarError(ErrorAtributoDescuentoInvalidoNomina);
					if (decDescuento != decTotalDeducciones) AgregarError(ErrorAtributoDescuentoInvalidoNomina);
				} else {
					// With no Deduccion elements, descuento is optional, but when present it must
					// still equal TotalDeducciones, which is normally 0.
					if (cfdi.Attributes["descuento"] != null && decDescuento != decTotalDeducciones) AgregarError(ErrorAtributoDescuentoInvalidoNomina);
				}
			}

			private void cfdi_32_total()
			{
				var ErrorAtributoTotalInvalido = 8; //'        Error 13329 Validacion 13329'El campo total no cumple con el patrón: [0-9]{1,18}(.[0-9]{1,2})?', Corregir el campo total.
				if (!RegexValido(cfdi.Attributes["total"].Value, "[0-9]{1,18}(.[0-9]{1,2})?")) AgregarError(ErrorAtributoTotalInvalido);
				   
				var ErrorTotalNoCorrespondeNomina = 9; //'        Error 69007, Validación 69007  'El atributo total no es igual a la suma de percepciones, otras percepciones y el descuento del cfdi:Comprobante'
				// For example, percepciones 1500 plus otros pagos 200 minus deducciones 300
				// requires a total of 1400.
				if (decTotal != decTotalPercepciones + decTotalOtrosPagos - decTotalDeducciones) AgregarError(ErrorTotalNoCorrespondeNomina);
			}

			private void cfdi_32_tipoDeComprobante()
			{
				var ErrorTipoDeComprobanteIncorrecto = 10; //'        Error 69002: Validación 69002 'El atributo tipoDeComprobante no es el esperado',  Revisar el atributo tipoDeComprobante del cfdi. Este atributo debe ser egreso'
				// The comparison is case-sensitive, so only the lowercase literal "egreso" is
				// accepted.
				if (cfdi.Attributes["tipoDeComprobante"].Value != "egreso") AgregarError(ErrorTipoDeComprobanteIncorrecto);
			}
			#endregion
			
        #endregion

		#endregion 'Validaciones Adicionales
    }
}
