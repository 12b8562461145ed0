using CFDI_GenCodigo;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.XPath;

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        #region Variables
        // VARIABLES PARA CODIGO DE ERROR
        private int _codigoError = 0;
        private String _mensajeError = "";
        private int _decimales = 2;
        private bool _evitaCierre = false;
        private string _xml = "";
        private string _Addenda = "";
        private char[] _separadores = new char[] { '\r', '\n' };

        //VARIABLES PARA CREAR XML PARA NOMINA
        System.Xml.XmlNode cfdi = null;
        System.Xml.XmlNode nodeEmi = null;
        System.Xml.XmlNode nodeRec = null;
        System.Xml.XmlNode nodeComple = null;
        System.Xml.XmlNode nodeNomina = null;
        System.Xml.XmlNode nodeNomEmi = null;
        System.Xml.XmlNode nodeNomRec = null;
        System.Xml.XmlNode nodeNomPer = null;

        System.Xml.XmlNodeList nodesNomina = null;
        private System.Xml.XmlDocument MensajesErrorXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument BancoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument CodigoPostalXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument EstadoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument OrigenRecursoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument PaisXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument PeriodicidadPagoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument RegimenFiscalXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument RiesgoPuestoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoContratoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoDeduccionXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoHorasXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoIncapacidadXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoJornadaXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoNominaXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoOtroPagoXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoPercepcionXml = new System.Xml.XmlDocument();
        private System.Xml.XmlDocument TipoRegimenXml = new System.Xml.XmlDocument();
        private Dictionary<string, System.Xml.XmlDocument> ListaCatalogos = new Dictionary<string, System.Xml.XmlDocument>();
        #endregion

        #region Constructor
        public GeneraCFDI()
        {
            // The payroll 1.2 schema is loaded when the object is built, so every later
            // validarValorAtributo call has attribute rules to check against.
            Esquema = new XSDTraductor.clsObjetos.XSDAdmin();
            Esquema.AgregarEsquema("http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
            Nomina = new CFDI_GenCodigo.Nomina();
            Nomina.Receptor = new CFDI_GenCodigo.NominaReceptor();
            // The collections start empty rather than null. GenerarXMLNode can call ToArray on
            // them without null checks, even when nothing was added.
            ListaNominaReceptorSubContratacion = new List<NominaReceptorSubContratacion>();
            ListaNominaPercepcionesPercepcion = new List<NominaPercepcionesPercepcion>();
            ListaNominaDeduccionesDeduccion = new List<NominaDeduccionesDeduccion>();
            ListaNominaOtroPago = new List<NominaOtroPago>();
            ListaNominaIncapacidad = new List<NominaIncapacidad>();
            // The key is the index of a Percepcion in ListaNominaPercepcionesPercepcion, and the
            // value holds that Percepcion's overtime rows.
            DiccionarioNominaPercepcionesPercepcionHorasExtra = new Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>>();
        }
        #endregion

        #region Metodos para Nomina
        /// <summary>
        /// Genera el xml para cualquier complemento.
        /// </summary>
        /// <returns>Retorna el xml generado tipo string.</returns>
        public string GenerarXML()
        {
            // The returned string is the root element's outer XML with no XML declaration, ready
            // to embed as a complement.
            return this.GenerarXMLNode().OuterXml;
        }
        /// <summary>
        /// Genera el nodo xml del complemento de Nomina 1.2.
        /// </summary>
        /// <returns>Retorna el elemento raiz del xml generado.</returns>
        public System.Xml.XmlNode GenerarXMLNode()
        {
            //AGREGAN LISTAS A SUS NODOSPADRE CORRESPONDIENTES
            foreach (KeyValuePair<int, List<NominaPercepcionesPercepcionHorasExtra>> NomPer in DiccionarioNominaPercepcionesPercepcionHorasExtra)
                ListaNominaPercepcionesPercepcion[NomPer.Key].HorasExtra = DiccionarioNominaPercepcionesPercepcionHorasExtra[NomPer.Key].ToArray();

            // The collected lists are copied into arrays on every call, so GenerarXMLNode can run
            // more than once. Each run reflects everything added so far. An empty list becomes an
            // empty array, not null.
            Nomina.Receptor.SubContratacion = ListaNominaReceptorSubContratacion.ToArray();

            // Percepcion rows are copied only when a Percepciones element exists. If
            // agregarNominaPercepciones12 was never called, or its validation failed, any
            // collected rows are left out of the output.
            if (Nomina.Percepciones != null && ListaNominaPercepcionesPercepcion.Count > 0)
                Nomina.Percepciones.Percepcion = ListaNominaPercepcionesPercepcion.ToArray();
            // Deducciones follows the same rule as Percepciones. When Nomina.Deducciones is null,
            // the collected Deduccion rows are not serialized.
            if (Nomina.Deducciones != null && ListaNominaDeduccionesDeduccion.Count > 0)
                Nomina.Deducciones.Deduccion = ListaNominaDeduccionesDeduccion.ToArray();

            // OtrosPagos and Incapacidades are always replaced by the current lists, even when
            // those lists are empty.
            Nomina.OtrosPagos = ListaNominaOtroPago.ToArray();
            Nomina.Incapacidades = ListaNominaIncapacidad.ToArray();

            // The namespace list fixes the prefixes written to the output. Elements come out as
            // nomina12: and the schemaLocation attribute as xsi:, instead of prefixes chosen by
            // the serializer.
            System.Xml.Serialization.XmlSerializer serializador = new System.Xml.Serialization.XmlSerializer(typeof(CFDI_GenCodigo.Nomina));
            System.Xml.Serialization.XmlSerializerNamespaces prefijos = new System.Xml.Serialization.XmlSerializerNamespaces();
            prefijos.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            prefijos.Add("nomina12", "http://www.sat.gob.mx/nomina12");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // Serializing through a navigator on an empty XmlDocument writes the complement
            // straight into a DOM. That lets schemaLocation be added below and the root node be
            // returned for insertion into another document.
            System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();

            // The writer has to be closed before the document is used. Until it is disposed, the
            // appended content may not yet be in the DOM, and DocumentElement could still be null.
            using (System.Xml.XmlWriter writer = nav.AppendChild())
                serializador.Serialize(writer, Nomina, prefijos);

            // schemaLocation holds namespace–location pairs separated by a space. It is added
            // after serialization because the serialized object carries no such attribute.
            System.Xml.XmlAttribute atributoSchemaLocation = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            atributoSchemaLocation.Value = "http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd";
            doc.DocumentElement.Attributes.Append(atributoSchemaLocation);

            return doc.DocumentElement;
        }
        /// <summary>
        /// Agrega un elemento Nomina a un XML.
        /// </summary>
        /// <param name="Version">Se refiere la atributo Version del elemento Nomina.</param>
        /// <param name="TipoNomina">Se refiere la atributo TipoNomina del elemento Nomina.</param>
        /// <param name="FechaPago">Se refiere la atributo FechaPago del elemento Nomina.</param>
        /// <param name="FechaInicialPago">Se refiere la atributo FechaInicialPago del elemento Nomina.</param>
        /// <param name="FechaFinalPago">Se refiere la atributo FechaFinalPago del elemento Nomina.</param>
        /// <param name="NumDiasPagados">Se refiere la atributo NumDiasPagados del elemento Nomina.</param>
        /// <param name="TotalPercepciones">Se refiere la atributo TotalPercepciones del elemento Nomina.</param>
        /// <param name="TotalDeducciones">Se refiere la atributo TotalDeducciones del elemento Nomina.</param>
        /// <param name="TotalOtrosPagos">Se refiere la atributo TotalOtrosPagos del elemento Nomina.</param>
        public void agregarNomina12(string Version, string TipoNomina, string FechaPago, string FechaInicialPago, string FechaFinalPago,
                                    string NumDiasPagados, string TotalPercepciones, string TotalDeducciones, string TotalOtrosPagos)
        {
            // An earlier validation error makes this call a no-op. The same pattern runs through
            // every agregar method: once any message is collected, later calls change nothing, so
            // the first error stops the whole build.
            Esquema.AgregarEsquema("http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Each value is checked against its attribute in the schema, with failures gathered in
            // Esquema.Errores.Mensajes. All attributes are checked before any conversion, so one
            // call can report several problems at once.
            Esquema.validarValorAtributo(Version, "nomina12:Nomina[@Version]");
            Esquema.validarValorAtributo(TipoNomina, "nomina12:Nomina[@TipoNomina]");
            Esquema.validarValorAtributo(FechaPago, "nomina12:Nomina[@FechaPago]");
            Esquema.validarValorAtributo(FechaInicialPago, "nomina12:Nomina[@FechaInicialPago]");
            Esquema.validarValorAtributo(FechaFinalPago, "nomina12:Nomina[@FechaFinalPago]");
            Esquema.validarValorAtributo(NumDiasPagados, "nomina12:Nomina[@NumDiasPagados]");
            Esquema.validarValorAtributo(TotalPercepciones, "nomina12:Nomina[@TotalPercepciones]");
            Esquema.validarValorAtributo(TotalDeducciones, "nomina12:Nomina[@TotalDeducciones]");
            Esquema.validarValorAtributo(TotalOtrosPagos, "nomina12:Nomina[@TotalOtrosPagos]");
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Nomina.Version = Version;
            // Enum.Parse ignores case here and uses the code as given. Other catalogs in this file
            // put "Item" in front, because their codes are numeric and an enum member name cannot
            // start with a digit.
            Nomina.TipoNomina = (CFDI_GenCodigo.c_TipoNomina)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoNomina), TipoNomina, true);
            // Convert.ToDateTime parses with the current culture. The schema check above is what
            // limits the accepted formats.
            Nomina.FechaPago = Convert.ToDateTime(FechaPago);
            Nomina.FechaInicialPago = Convert.ToDateTime(FechaInicialPago);
            Nomina.FechaFinalPago = Convert.ToDateTime(FechaFinalPago);
            Nomina.NumDiasPagados = Convert.ToDecimal(NumDiasPagados);
            // An optional total is written only when a value was given. The Specified flag tells
            // XmlSerializer whether to emit the attribute, so an empty string drops the attribute
            // rather than writing 0.
            if (!string.IsNullOrEmpty(TotalPercepciones))
                Nomina.TotalPercepciones = string.IsNullOrEmpty(TotalPercepciones) ? 0 : Convert.ToDecimal(TotalPercepciones);
            Nomina.TotalPercepcionesSpecified = !string.IsNullOrEmpty(TotalPercepciones);

            if (!string.IsNullOrEmpty(TotalDeducciones))
                Nomina.TotalDeducciones = string.IsNullOrEmpty(TotalDeducciones) ? 0 : Convert.ToDecimal(TotalDeducciones);
            Nomina.TotalDeduccionesSpecified = !string.IsNullOrEmpty(TotalDeducciones);

            if (!string.IsNullOrEmpty(TotalOtrosPagos))
                Nomina.TotalOtrosPagos = string.IsNullOrEmpty(TotalOtrosPagos) ? 0 : Convert.ToDecimal(TotalOtrosPagos);
            Nomina.TotalOtrosPagosSpecified = !string.IsNullOrEmpty(TotalOtrosPagos);

            // This flag records that the Nomina element was filled in. It is set only when every
            // attribute passed validation.
            _agregadoNomina12 = true;
        }
        /// <summary>
        /// Agrega un elemento Emisor a un XML.
        /// </summary>
        /// <param name="Curp">Se refiere la atributo Curp del elemento Emisor.</param>
        /// <param name="RegistroPatronal">Se refiere la atributo RegistroPatronal del elemento Emisor.</param>
        /// <param name="RfcPatronOrigen">Se refiere la atributo RfcPatronOrigen del elemento Emisor.</param>
        public void agregarNominaEmisor12(string Curp, string RegistroPatronal, string RfcPatronOrigen)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(Curp, "nomina12:Nomina/nomina12:Emisor[@Curp]");
            Esquema.validarValorAtributo(RegistroPatronal, "nomina12:Nomina/nomina12:Emisor[@RegistroPatronal]");
            Esquema.validarValorAtributo(RfcPatronOrigen, "nomina12:Nomina/nomina12:Emisor[@RfcPatronOrigen]");
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Each call builds a fresh Emisor, which replaces any earlier one together with its
            // EntidadSNCF. agregarNominaEmisorEntidadSNCF12 must therefore come after this method.
            Nomina.Emisor = new CFDI_GenCodigo.NominaEmisor();
            if (!string.IsNullOrEmpty(Curp))
                Nomina.Emisor.Curp = Curp;
            if (!string.IsNullOrEmpty(RegistroPatronal))
                Nomina.Emisor.RegistroPatronal = RegistroPatronal;
            if (!string.IsNullOrEmpty(RfcPatronOrigen))
                Nomina.Emisor.RfcPatronOrigen = RfcPatronOrigen;
        }
        /// <summary>
        /// Agrega un elemento EntidadSNCF a un XML.
        /// </summary>
        /// <param name="OrigenRecurso">Se refiere la atributo OrigenRecurso del elemento EntidadSNCF.</param>
        /// <param name="MontoRecursoPropio">Se refiere la atributo MontoRecursoPropio del elemento EntidadSNCF.</param>
        public void agregarNominaEmisorEntidadSNCF12(string OrigenRecurso, string MontoRecursoPropio)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // EntidadSNCF needs an existing Emisor. A missing one is reported as a collected
            // message, not an exception, and that message blocks every later call.
            if (Nomina.Emisor == null)
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'EntidadSNCF' primero debe agregar un elemento 'Nomina.Emisor'.");
            else
            {
                Esquema.validarValorAtributo(OrigenRecurso, "nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@OrigenRecurso]");
                Esquema.validarValorAtributo(MontoRecursoPropio, "nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@MontoRecursoPropio]");
                if (Esquema.Errores.Mensajes.Count > 0)
                    return;

                Nomina.Emisor.EntidadSNCF = new CFDI_GenCodigo.NominaEmisorEntidadSNCF();
                // OrigenRecurso is parsed directly, with case ignored and no "Item" prefix.
                Nomina.Emisor.EntidadSNCF.OrigenRecurso = (CFDI_GenCodigo.c_OrigenRecurso)Enum.Parse(typeof(CFDI_GenCodigo.c_OrigenRecurso), OrigenRecurso, true);
                if (!string.IsNullOrEmpty(MontoRecursoPropio))
                    Nomina.Emisor.EntidadSNCF.MontoRecursoPropio = string.IsNullOrEmpty(MontoRecursoPropio) ? 0 : Convert.ToDecimal(MontoRecursoPropio);
                Nomina.Emisor.EntidadSNCF.MontoRecursoPropioSpecified = !string.IsNullOrEmpty(MontoRecursoPropio);
            }
        }
        /// <summary>
        /// Agrega un elemento Receptor a un XML.
        /// </summary>
        /// <param name="Curp">Se refiere la atributo Curp del elemento Receptor.</param>
        /// <param name="NumSeguridadSocial">Se refiere la atributo NumSeguridadSocial del elemento Receptor.</param>
        /// <param name="FechaInicioRelLaboral">Se refiere la atributo FechaInicioRelLaboral del elemento Receptor.</param>
        /// <param name="Antigüedad">Se refiere la atributo Antigüedad del elemento Receptor.</param>
        /// <param name="TipoContrato">Se refiere la atributo TipoContrato del elemento Receptor.</param>
        /// <param name="Sindicalizado">Se refiere la atributo Sindicalizado del elemento Receptor.</param>
        /// <param name="TipoJornada">Se refiere la atributo TipoJornada del elemento Receptor.</param>
        /// <param name="TipoRegimen">Se refiere la atributo TipoRegimen del elemento Receptor.</param>
        /// <param name="NumEmpleado">Se refiere la atributo NumEmpleado del elemento Receptor.</param>
        /// <param name="Departamento">Se refiere la atributo Departamento del elemento Receptor.</param>
        /// <param name="Puesto">Se refiere la atributo Puesto del elemento Receptor.</param>
        /// <param name="RiesgoPuesto">Se refiere la atributo RiesgoPuesto del elemento Receptor.</param>
        /// <param name="PeriodicidadPago">Se refiere la atributo PeriodicidadPago del elemento Receptor.</param>
        /// <param name="Banco">Se refiere la atributo Banco del elemento Receptor.</param>
        /// <param name="CuentaBancaria">Se refiere la atributo CuentaBancaria del elemento Receptor.</param>
        /// <param name="SalarioBaseCotApor">Se refiere la atributo SalarioBaseCotApor del elemento Receptor.</param>
        /// <param name="SalarioDiarioIntegrado">Se refiere la atributo SalarioDiarioIntegrado del elemento Receptor.</param>
        /// <param name="ClaveEntFed">Se refiere la atributo ClaveEntFed del elemento Receptor.</param>
        public void agregarNominaReceptor12(string Curp, string NumSeguridadSocial, string FechaInicioRelLaboral, string Antigüedad,
                                            string TipoContrato, string Sindicalizado, string TipoJornada, string TipoRegimen, string NumEmpleado,
                                            string Departamento, string Puesto, string RiesgoPuesto, string PeriodicidadPago,
                                            string Banco, string CuentaBancaria, string SalarioBaseCotApor, string SalarioDiarioIntegrado, string ClaveEntFed)
        {
            // Antigüedad is computed from the start of the employment relationship up to
            // FechaFinalPago. agregarNomina12 must therefore run first; otherwise FechaFinalPago
            // is DateTime's default value. The result replaces the value passed in before that
            // value is validated.
            Antigüedad = CalcularAntiguedad(FechaInicioRelLaboral, Nomina.FechaFinalPago.ToString("yyyy-MM-dd"), Antigüedad);
            // This check runs after CalcularAntiguedad, so any message that calculation adds also
            // stops the method here.
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(Curp, "nomina12:Nomina/nomina12:Receptor[@Curp]");
            Esquema.validarValorAtributo(NumSeguridadSocial, "nomina12:Nomina/nomina12:Receptor[@NumSeguridadSocial]");
            Esquema.validarValorAtributo(FechaInicioRelLaboral, "nomina12:Nomina/nomina12:Receptor[@FechaInicioRelLaboral]");
            Esquema.validarValorAtributo(Antigüedad, "nomina12:Nomina/nomina12:Receptor[@Antigüedad]");
            Esquema.validarValorAtributo(TipoContrato, "nomina12:Nomina/nomina12:Receptor[@TipoContrato]");
            Esquema.validarValorAtributo(Sindicalizado, "nomina12:Nomina/nomina12:Receptor[@Sindicalizado]");
            Esquema.validarValorAtributo(TipoJornada, "nomina12:Nomina/nomina12:Receptor[@TipoJornada]");
            Esquema.validarValorAtributo(TipoRegimen, "nomina12:Nomina/nomina12:Receptor[@TipoRegimen]");
            Esquema.validarValorAtributo(NumEmpleado, "nomina12:Nomina/nomina12:Receptor[@NumEmpleado]");
            Esquema.validarValorAtributo(Departamento, "nomina12:Nomina/nomina12:Receptor[@Departamento]");
            Esquema.validarValorAtributo(Puesto, "nomina12:Nomina/nomina12:Receptor[@Puesto]");
            Esquema.validarValorAtributo(RiesgoPuesto, "nomina12:Nomina/nomina12:Receptor[@RiesgoPuesto]");
            Esquema.validarValorAtributo(PeriodicidadPago, "nomina12:Nomina/nomina12:Receptor[@PeriodicidadPago]");
            Esquema.validarValorAtributo(Banco, "nomina12:Nomina/nomina12:Receptor[@Banco]");
            Esquema.validarValorAtributo(CuentaBancaria, "nomina12:Nomina/nomina12:Receptor[@CuentaBancaria]");
            Esquema.validarValorAtributo(SalarioBaseCotApor, "nomina12:Nomina/nomina12:Receptor[@SalarioBaseCotApor]");
            Esquema.validarValorAtributo(SalarioDiarioIntegrado, "nomina12:Nomina/nomina12:Receptor[@SalarioDiarioIntegrado]");
            Esquema.validarValorAtributo(ClaveEntFed, "nomina12:Nomina/nomina12:Receptor[@ClaveEntFed]");
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Curp, NumEmpleado and ClaveEntFed are assigned even when empty, unlike the optional
            // fields. The schema treats them as required, and the validation above is expected to
            // have rejected empty values.
            Nomina.Receptor.Curp = Curp;
            if (!string.IsNullOrEmpty(NumSeguridadSocial)) Nomina.Receptor.NumSeguridadSocial = NumSeguridadSocial;
            if (!string.IsNullOrEmpty(FechaInicioRelLaboral)) Nomina.Receptor.FechaInicioRelLaboral = Convert.ToDateTime(FechaInicioRelLaboral);
            Nomina.Receptor.FechaInicioRelLaboralSpecified = !string.IsNullOrEmpty(FechaInicioRelLaboral);
            if (!string.IsNullOrEmpty(Antigüedad)) Nomina.Receptor.Antigüedad = Antigüedad;
            // TipoContrato, TipoRegimen and PeriodicidadPago are parsed without an emptiness
            // guard. If one is empty, "Item" alone fails to parse and throws.
            Nomina.Receptor.TipoContrato = (CFDI_GenCodigo.c_TipoContrato)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoContrato), "Item" + TipoContrato, true);
            if (!string.IsNullOrEmpty(Sindicalizado))
            {
                // Sindicalizado is parsed by name with case ignored. Its Specified flag is set
                // only when a value was supplied.
                Nomina.Receptor.Sindicalizado = (CFDI_GenCodigo.NominaReceptorSindicalizado)Enum.Parse(typeof(CFDI_GenCodigo.NominaReceptorSindicalizado), Sindicalizado, true);
                Nomina.Receptor.SindicalizadoSpecified = true;
            }

            if (!string.IsNullOrEmpty(TipoJornada))
            {
                Nomina.Receptor.TipoJornada = (CFDI_GenCodigo.c_TipoJornada)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoJornada), "Item" + TipoJornada, true);
                Nomina.Receptor.TipoJornadaSpecified = true;
            }

            Nomina.Receptor.TipoRegimen = (CFDI_GenCodigo.c_TipoRegimen)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoRegimen), "Item" + TipoRegimen, true);
            Nomina.Receptor.NumEmpleado = NumEmpleado;
            if (!string.IsNullOrEmpty(Departamento)) Nomina.Receptor.Departamento = Departamento;
            if (!string.IsNullOrEmpty(Puesto)) Nomina.Receptor.Puesto = Puesto;
            if (!string.IsNullOrEmpty(RiesgoPuesto))
            {
                Nomina.Receptor.RiesgoPuesto = (CFDI_GenCodigo.c_RiesgoPuesto)Enum.Parse(typeof(CFDI_GenCodigo.c_RiesgoPuesto), "Item" + RiesgoPuesto, true);
                Nomina.Receptor.RiesgoPuestoSpecified = true;
            }

            Nomina.Receptor.PeriodicidadPago = (CFDI_GenCodigo.c_PeriodicidadPago)Enum.Parse(typeof(CFDI_GenCodigo.c_PeriodicidadPago), "Item" + PeriodicidadPago, true);
            if (!string.IsNullOrEmpty(Banco))
            {
                // Banco is the only catalog here parsed case-sensitively, because this Enum.Parse
                // call has no ignoreCase argument.
                Nomina.Receptor.Banco = (CFDI_GenCodigo.c_Banco)Enum.Parse(typeof(CFDI_GenCodigo.c_Banco), "Item" + Banco);
                Nomina.Receptor.BancoSpecified = true;
            }
            if (!string.IsNullOrEmpty(CuentaBancaria)) Nomina.Receptor.CuentaBancaria = CuentaBancaria;
            // The Receptor fields keep their earlier values, because Receptor is created once in
            // the constructor and reused. Only SubContratacion is rebuilt at generation time.
            if (!string.IsNullOrEmpty(SalarioBaseCotApor)) Nomina.Receptor.SalarioBaseCotApor = string.IsNullOrEmpty(SalarioBaseCotApor) ? 0 : Convert.ToDecimal(SalarioBaseCotApor);
            Nomina.Receptor.SalarioBaseCotAporSpecified = !string.IsNullOrEmpty(SalarioBaseCotApor);
            if (!string.IsNullOrEmpty(SalarioDiarioIntegrado)) Nomina.Receptor.SalarioDiarioIntegrado = string.IsNullOrEmpty(SalarioDiarioIntegrado) ? 0 : Convert.ToDecimal(SalarioDiarioIntegrado);
            Nomina.Receptor.SalarioDiarioIntegradoSpecified = !string.IsNullOrEmpty(SalarioDiarioIntegrado);
            Nomina.Receptor.ClaveEntFed = ClaveEntFed;
        }
        /// <summary>
        /// Agrega un elemento SubContratacion a un XML.
        /// </summary>
        /// <param name="RfcLabora">Se refiere la atributo RfcLabora del elemento SubContratacion.</param>
        /// <param name="PorcentajeTiempo">Se refiere la atributo PorcentajeTiempo del elemento SubContratacion.</param>
        public void agregarNominaReceptorSubContratacion12(string RfcLabora, string PorcentajeTiempo)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(RfcLabora, "nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@RfcLabora]");
            Esquema.validarValorAtributo(PorcentajeTiempo, "nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@PorcentajeTiempo]");
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // SubContratacion rows accumulate in call order, and each one is added separately.
            // Duplicates are not merged.
            ListaNominaReceptorSubContratacion.Add(new NominaReceptorSubContratacion
            {
                RfcLabora = RfcLabora,
                PorcentajeTiempo = Convert.ToDecimal(PorcentajeTiempo)
            });
        }
        /// <summary>
        /// Agrega un elemento Percepciones a un XML.
        /// </summary>
        /// <param name="TotalSueldos">Se refiere la atributo TotalSueldos del elemento Percepciones.</param>
        /// <param name="TotalSeparacionIndemnizacion">Se refiere la atributo TotalSeparacionIndemnizacion del elemento Percepciones.</param>
        /// <param name="TotalJubilacionPensionRetiro">Se refiere la atributo TotalJubilacionPensionRetiro del elemento Percepciones.</param>
        /// <param name="TotalGravado">Se refiere la atributo TotalGravado del elemento Percepciones.</param>
        /// <param name="TotalExento">Se refiere la atributo TotalExento del elemento Percepciones.</param>
        public void agregarNominaPercepciones12(string TotalSueldos, string TotalSeparacionIndemnizacion, string TotalJubilacionPensionRetiro, string TotalGravado, string TotalExento)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(TotalSueldos, "nomina12:Nomina/nomina12:Percepciones[@TotalSueldos]");
            Esquema.validarValorAtributo(TotalSeparacionIndemnizacion, "nomina12:Nomina/nomina12:Percepciones[@TotalSeparacionIndemnizacion]");
            Esquema.validarValorAtributo(TotalJubilacionPensionRetiro, "nomina12:Nomina/nomina12:Percepciones[@TotalJubilacionPensionRetiro]");
            Esquema.validarValorAtributo(TotalGravado, "nomina12:Nomina/nomina12:Percepciones[@TotalGravado]");
            Esquema.validarValorAtributo(TotalExento, "nomina12:Nomina/nomina12:Percepciones[@TotalExento]");
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // This replaces any earlier Percepciones, including a JubilacionPensionRetiro set on
            // it. Percepcion rows live in their own list and survive the replacement.
            Nomina.Percepciones = new CFDI_GenCodigo.NominaPercepciones();
            if (!string.IsNullOrEmpty(TotalSueldos))
                Nomina.Percepciones.TotalSueldos = string.IsNullOrEmpty(TotalSueldos) ? 0 : Convert.ToDecimal(TotalSueldos);
            Nomina.Percepciones.TotalSueldosSpecified = !string.IsNullOrEmpty(TotalSueldos);

            if (!string.IsNullOrEmpty(TotalSeparacionIndemnizacion))
                Nomina.Percepciones.TotalSeparacionIndemnizacion = string.IsNullOrEmpty(TotalSeparacionIndemnizacion) ? 0 : Convert.ToDecimal(TotalSeparacionIndemnizacion);
            Nomina.Percepciones.TotalSeparacionIndemnizacionSpecified = !string.IsNullOrEmpty(TotalSeparacionIndemnizacion);

            if (!string.IsNullOrEmpty(TotalJubilacionPensionRetiro))
                Nomina.Percepciones.TotalJubilacionPensionRetiro = string.IsNullOrEmpty(TotalJubilacionPensionRetiro) ? 0 : Convert.ToDecimal(TotalJubilacionPensionRetiro);
            Nomina.Percepciones.TotalJubilacionPensionRetiroSpecified = !string.IsNullOrEmpty(TotalJubilacionPensionRetiro);

            // TotalGravado and TotalExento are always emitted, with no Specified flag. An empty
            // string would make Convert.ToDecimal throw once validation has passed.
            Nomina.Percepciones.TotalGravado = Convert.ToDecimal(TotalGravado);
            Nomina.Percepciones.TotalExento = Convert.ToDecimal(TotalExento);
        }
        /// <summary>
        /// Agrega un elemento Percepcion a un XML.
        /// </summary>
        /// <param name="TipoPercepcion">Se refiere la atributo TipoPercepcion del elemento Percepcion.</param>
        /// <param name="Clave">Se refiere la atributo Clave del elemento Percepcion.</param>
        /// <param name="Concepto">Se refiere la atributo Concepto del elemento Percepcion.</param>
        /// <param name="ImporteGravado">Se refiere la atributo ImporteGravado del elemento Percepcion.</param>
        /// <param name="ImporteExento">Se refiere la atributo ImporteExento del elemento Percepcion.</param>
        public void agregarNominaPercepcionesPercepcion12(string TipoPercepcion, string Clave, string Concepto, string ImporteGravado, string ImporteExento)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Percepcion rows may only be added after the Percepciones element exists. That is
            // also the condition GenerarXMLNode uses to emit them.
            if (Nomina.Percepciones == null)
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'Percepcion' primero debe agregar un elemento 'Nomina.Percepciones'.");
            else
            {
                Esquema.validarValorAtributo(TipoPercepcion, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@TipoPercepcion]");
                Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Clave]");
                Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Concepto]");
                Esquema.validarValorAtributo(ImporteGravado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteGravado]");
                Esquema.validarValorAtributo(ImporteExento, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteExento]");
                if (Esquema.Errores.Mensajes.Count > 0)
                    return;

                // ImporteGravado and ImporteExento are both required here. The Clave and Concepto
                // text is kept exactly as given.
                ListaNominaPercepcionesPercepcion.Add(new NominaPercepcionesPercepcion
                {
                    TipoPercepcion = (CFDI_GenCodigo.c_TipoPercepcion)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoPercepcion), "Item" + TipoPercepcion, true),
                    Clave = Clave,
                    Concepto = Concepto,
                    ImporteGravado = Convert.ToDecimal(ImporteGravado),
                    ImporteExento = Convert.ToDecimal(ImporteExento)
                });
            }
        }
        /// <summary>
        /// Agrega un elemento AccionesOTitulos a un XML.
        /// </summary>
        /// <param name="ValorMercado">Se refiere la atributo ValorMercado del elemento AccionesOTitulos.</param>
        /// <param name="PrecioAlOtorgarse">Se refiere la atributo PrecioAlOtorgarse del elemento AccionesOTitulos.</param>
        public void agregarNominaPercepcionesPercepcionAccionesOTitulos12(string ValorMercado, string PrecioAlOtorgarse)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Both AccionesOTitulos and HorasExtra need at least one Percepcion to attach to. A
            // missing one is reported as a collected message.
            if (ListaNominaPercepcionesPercepcion.Count == 0)
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'AccionesOTitulos' primero debe agregar un elemento 'NominaPercepcionesPercepcion'.");
            else
            {
                Esquema.validarValorAtributo(ValorMercado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@ValorMercado]");
                Esquema.validarValorAtributo(PrecioAlOtorgarse, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@PrecioAlOtorgarse]");
                if (Esquema.Errores.Mensajes.Count > 0)
                    return;

                // AccionesOTitulos likewise attaches to the last Percepcion added. A second call
                // for the same Percepcion replaces the earlier value rather than adding another
                // one.
                ListaNominaPercepcionesPercepcion[ListaNominaPercepcionesPercepcion.Count - 1].AccionesOTitulos = new NominaPercepcionesPercepcionAccionesOTitulos
                {
                    ValorMercado = Convert.ToDecimal(ValorMercado),
                    PrecioAlOtorgarse = Convert.ToDecimal(PrecioAlOtorgarse)
                };
            }
        }
        /// <summary>
        /// Agrega un elemento HorasExtra a un XML.
        /// </summary>
        /// <param name="Dias">Se refiere la atributo Dias del elemento HorasExtra.</param>
        /// <param name="TipoHoras">Se refiere la atributo TipoHoras del elemento HorasExtra.</param>
        /// <param name="HorasExtra">Se refiere la atributo HorasExtra del elemento HorasExtra.</param>
        /// <param name="ImportePagado">Se refiere la atributo ImportePagado del elemento HorasExtra.</param>
        public void agregarNominaPercepcionesPercepcionHorasExtra12(string Dias, string TipoHoras, string HorasExtra, string ImportePagado)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            if (ListaNominaPercepcionesPercepcion.Count == 0)
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'HorasExtra' primero debe agregar un elemento 'NominaPercepcionesPercepcion'.");
            else
            {
                // The overtime row goes to the most recently added Percepcion, so callers must add
                // each Percepcion and then its HorasExtra before adding the next one. For example,
                // after three Percepcion calls the id is 2, and the rows land on the third entry.
                int id = ListaNominaPercepcionesPercepcion.Count - 1;
                Esquema.validarValorAtributo(Dias, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@Dias]");
                Esquema.validarValorAtributo(TipoHoras, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@TipoHoras]");
                Esquema.validarValorAtributo(HorasExtra, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@HorasExtra]");
                Esquema.validarValorAtributo(ImportePagado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@ImportePagado]");
                if (Esquema.Errores.Mensajes.Count > 0)
                    return;

                // Several HorasExtra rows may be added for the same Percepcion. The first one
                // creates that Percepcion's list, and the rest append to it in call order.
                if (!DiccionarioNominaPercepcionesPercepcionHorasExtra.ContainsKey(id))
                    DiccionarioNominaPercepcionesPercepcionHorasExtra.Add(id, new List<NominaPercepcionesPercepcionHorasExtra>());
                DiccionarioNominaPercepcionesPercepcionHorasExtra[id].Add(new NominaPercepcionesPercepcionHorasExtra
                {
                    Dias = Convert.ToInt16(Dias),
                    TipoHoras = (CFDI_GenCodigo.c_TipoHoras)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoHoras), "Item" + TipoHoras, true),
                    HorasExtra = Convert.ToInt16(HorasExtra),
                    ImportePagado = Convert.ToDecimal(ImportePagado)
                });
            }
        }
        /// <summary>
        /// Agrega un elemento JubilacionPensionRetiro a un XML.
        /// </summary>
        /// <param name="TotalUnaExhibicion">Se refiere la atributo TotalUnaExhibicion del elemento JubilacionPensionRetiro.</param>
        /// <param name="TotalParcialidad">Se refiere la atributo TotalParcialidad del elemento JubilacionPensionRetiro.</param>
        /// <param name="MontoDiario">Se refiere la atributo MontoDiario del elemento JubilacionPensionRetiro.</param>
        /// <param name="IngresoAcumulable">Se refiere la atributo IngresoAcumulable del elemento JubilacionPensionRetiro.</param>
        /// <param name="IngresoNoAcumulable">Se refiere la atributo IngresoNoAcumulable del elemento JubilacionPensionRetiro.</param>
        public void agregarNominaPercepcionesJubilacionPensionRetiro12(string TotalUnaExhibicion, string TotalParcialidad, string MontoDiario, string IngresoAcumulable, string IngresoNoAcumulable)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // JubilacionPensionRetiro hangs off Percepciones, so agregarNominaPercepciones12 must
            // be called first. A later call to that method discards this element.
            if (Nomina.Percepciones == null)
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'JubilacionPensionRetiro' primero debe agregar un elemento 'Nomina.Percepciones'.");
            else
            {
                Esquema.validarValorAtributo(TotalUnaExhibicion, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@TotalUnaExhibicion]");
                Esquema.validarValorAtributo(TotalParcialidad, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@TotalParcialidad]");
                Esquema.validarValorAtributo(MontoDiario, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@MontoDiario]");
                Esquema.validarValorAtributo(IngresoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@IngresoAcumulable]");
                Esquema.validarValorAtributo(IngresoNoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@IngresoNoAcumulable]");
                if (Esquema.Errores.Mensajes.Count > 0)
                    return;

                Nomina.Percepciones.JubilacionPensionRetiro = new CFDI_GenCodigo.NominaPercepcionesJubilacionPensionRetiro();
                // The three optional amounts follow the same Specified pattern as the other
                // totals, so an empty input means the attribute is omitted.
                if (!string.IsNullOrEmpty(TotalUnaExhibicion))
                    Nomina.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicion = string.IsNullOrEmpty(TotalUnaExhibicion) ? 0 : Convert.ToDecimal(TotalUnaExhibicion);
                Nomina.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicionSpecified = !string.IsNullOrEmpty(TotalUnaExhibicion);
                if (!string.IsNullOrEmpty(TotalParcialidad))
                    Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidad = string.IsNullOrEmpty(TotalParcialidad) ? 0 : Convert.ToDecimal(TotalParcialidad);
                Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidadSpecified = !string.IsNullOrEmpty(TotalParcialidad);
                if (!string.IsNullOrEmpty(MontoDiario))
                    Nomina.Percepciones.JubilacionPensionRetiro.MontoDiario = string.IsNullOrEmpty(MontoDiario) ? 0 : Convert.ToDecimal(MontoDiario);
                Nomina.Percepciones.JubilacionPensionRetiro.MontoDiarioSpecified = !string.IsNullOrEmpty(MontoDiario);
                // IngresoAcumulable and IngresoNoAcumulable are always written.
                Nomina.Percepciones.JubilacionPensionRetiro.IngresoAcumulable = Convert.ToDecimal(IngresoAcumulable);
                Nomina.Percepciones.JubilacionPensionRetiro.IngresoNoAcumulable = Convert.ToDecimal(IngresoNoAcumulable);
            }
        }
        #endregion
    }
}
