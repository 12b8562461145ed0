namespace CYVEVIK
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Security;
    using System.Globalization;
    using System.Linq;
    using static XSDTraductor.clsObjetos;
    using CYVEVIK.WSGeneraCFDI;

    /// <summary>
    /// Class principal del manejo de timbrado y cancelación de Comprobantes Fiscales Digitales
    /// </summary>
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Constructor vacío de la clase.
        /// \brief Constructor vacío de la clase
        /// \~English
        /// \brief Clear function class
        /// \~
        /// Inicializa la cadena generada y carga el esquema de Nómina 1.2. \n
        /// Initializes the generated string and loads the Payroll 1.2 schema. \n
        /// </summary>
        public GeneraCFDI()
        {
            // The schema loaded here backs every validarValorAtributo call in this class.
            this.Esquema = new XSDAdmin();
            this.Esquema.AgregarEsquema("http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd", true, null);
        }

        /// <summary>
        /// Nodes of the parsed CFDI read by the nom_* validators. They are null here and must be
        /// assigned before those methods run.
        /// </summary>
        XmlNode cfdi = null;
        XmlNode nodeEmi = null;
        XmlNode nodeRec = null;
        XmlNode nodeComple = null;
        XmlNode nodeNomina = null;
        XmlNode nodeNomEmi = null;
        XmlNode nodeNomRec = null;
        XmlNode nodeNomPer = null;
        XmlNodeList nodesNomina = null;

        // - Add Nomina12 -

        /// <summary>
        /// Función que agrega el complemento de nomina al CFDI.
        /// \brief AgregarComplementoNomina 
        /// </summary>
        /// <param name="Version">Versión del CFDI al que se le agrega el complemento de Nomina 1.2</param>
        /// <param name="TipoNomina">Indica si la nomina es de tipo 'O' Ordinaria o tipo 'E' Extraordinaria.</param>
        /// <param name="FechaPago">Fecha de pago de la Nómina.</param>
        /// <param name="FechaInicialPago">Fecha inicio periodo de pago.</param>
        /// <param name="FechaFinalPago">Fecha final periodo de pago.</param>
        /// <param name="NumDiasPagados">Número de días pagados de la nómina</param>
        /// <param name="TotalPercepciones">Total de percepciones para la Nómina</param>
        /// <param name="TotalDeducciones">Total de deducciones para la Nómina</param>
        /// <param name="TotalOtrosPagos">Total de otros pagos en la Nómina</param>
        /// \~English
        /// \brief AddComplementNomina function
        /// </param>
        /// <param name="Version">CFDI version to which the payroll complement is added (supplement 1.2)</param>
        /// <param name="TipoNomina">Indicates whether the payroll is type 'O' Ordinary or type 'E' Extraordinary</param>
        /// <param name="FechaPago">Payment date of the Payroll</param>
        /// <param name="FechaInicialPago">Start date payment period</param>
        /// <param name="FechaFinalPago">Payment period end date</param>
        /// <param name="NumDiasPagados">Number of paid days deducted from the payroll</param>
        /// <param name="TotalPercepciones">Accumulative total of the must perceptions for the Payroll</param>
        /// <param name="TotalDeducciones">Accumulated total of payroll deductions</param>
        /// <param name="TotalOtrosPagos">Accumulated total of other payments in the Payroll</param>
        public void agregarNomina12(
                    string Version,
                    string TipoNomina,
                    string FechaPago,
                    string FechaInicialPago,
                    string FechaFinalPago,
                    string NumDiasPagados,
                    string TotalPercepciones,
                    string TotalDeducciones,
                    string TotalOtrosPagos
                )
        {
            // A payroll already stored in this instance is serialized into stringNodes before
            // inicializaNomina12 discards it. Calling agregarNomina12 several times therefore
            // builds one Nomina element per call in the same buffer.
            if (_agregadoNomina12)
            {                
                this.agregarNodeNomina12();
            }

            // The reset runs before the error check, so the previous payroll data is gone even
            // when this call returns early.
            this.inicializaNomina12();

            // Errors accumulate across calls and nothing here clears them. Once any message is
            // recorded, this method and every later agregar* method returns without storing
            // anything.
            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Esquema.validarValorAtributo(Version, @"nomina12:Nomina[@Version]");
            this.Esquema.validarValorAtributo(TipoNomina, @"nomina12:Nomina[@TipoNomina]");
            this.Esquema.validarValorAtributo(FechaPago, @"nomina12:Nomina[@FechaPago]");
            this.Esquema.validarValorAtributo(FechaInicialPago, @"nomina12:Nomina[@FechaInicialPago]");
            this.Esquema.validarValorAtributo(FechaFinalPago, @"nomina12:Nomina[@FechaFinalPago]");
            this.Esquema.validarValorAtributo(NumDiasPagados, @"nomina12:Nomina[@NumDiasPagados]");
            this.Esquema.validarValorAtributo(TotalPercepciones, @"nomina12:Nomina[@TotalPercepciones]");
            this.Esquema.validarValorAtributo(TotalDeducciones, @"nomina12:Nomina[@TotalDeducciones]");
            this.Esquema.validarValorAtributo(TotalOtrosPagos, @"nomina12:Nomina[@TotalOtrosPagos]");

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Nomina.Version = Version;
            // The value is matched to the enum member name ignoring case, so "o" and "O" both
            // parse. An unknown value makes Enum.Parse throw.
            this.Nomina.TipoNomina = (CFDI_GenCodigo.c_TipoNomina)Enum.Parse(typeof(CFDI_GenCodigo.c_TipoNomina), TipoNomina, true);
            this.Nomina.FechaPago = Convert.ToDateTime(FechaPago);
            this.Nomina.FechaInicialPago = Convert.ToDateTime(FechaInicialPago);
            this.Nomina.FechaFinalPago = Convert.ToDateTime(FechaFinalPago);
            this.Nomina.NumDiasPagados = Convert.ToDecimal(NumDiasPagados);

            // An empty total leaves the attribute out of the XML. A decimal cannot be null, so the
            // Specified flag is what tells XmlSerializer whether to write it.
            if (!string.IsNullOrEmpty(TotalPercepciones))
                this.Nomina.TotalPercepciones = string.IsNullOrEmpty(TotalPercepciones) ? 0 : Convert.ToDecimal(TotalPercepciones);
            this.Nomina.TotalPercepcionesSpecified = !string.IsNullOrEmpty(TotalPercepciones);

            if (!string.IsNullOrEmpty(TotalDeducciones))
                this.Nomina.TotalDeducciones = string.IsNullOrEmpty(TotalDeducciones) ? 0 : Convert.ToDecimal(TotalDeducciones);
            this.Nomina.TotalDeduccionesSpecified = !string.IsNullOrEmpty(TotalDeducciones);
            
            if (!string.IsNullOrEmpty(TotalOtrosPagos))
                this.Nomina.TotalOtrosPagos = string.IsNullOrEmpty(TotalOtrosPagos) ? 0 : Convert.ToDecimal(TotalOtrosPagos);
            this.Nomina.TotalOtrosPagosSpecified = !string.IsNullOrEmpty(TotalOtrosPagos);

            // Set only after all values are stored. The next agregarNomina12 call reads it to
            // flush this payroll into stringNodes first.
            _agregadoNomina12 = true;
        }

        /// <summary>
        /// Función que agrega el nodo emisor a la nomina, dentro del complemento de nomina.
        /// \brief AgregarComplementoNominaEmisor
        /// </summary>
        /// <param name="Curp">CURP (Clave Única de Registro de Población) del empleado. Aplica cuando el emisor del recibo es una persona física.</param>
        /// <param name="RegistroPatronal">Registro Patronal. Atributo condicional. Este atributo se debe registrar cuando el emisor del recibo de nómina sea o la persona física o la persona moral que tiene como actividad económica la prestación de servicios de subcontratación laboral de personas físicas referidas por el artículo 15-A de la Ley Federal del Trabajo que establece:<br>
        /// <b>"El contratista debe registrarse como patrón ante las autoridades fiscales anotando en el campo de “Registro Patronal” la misma clave que el contratante y debe presentar al contratante un informe mensual de las personas físicas que envie a prestar sus servicios y el importe de las contribuciones pagadas por estas."</b>. Propiedad condicional al uso de los nodos dentro del complemento de nómina para el Emisor.</param>
        /// <param name="RfcPatronOrigen">RFC del patrón de origen. Atributo condicional. Atributo condicional. Este atributo se debe registrar cuando el emisor del recibo de nómina sea o la persona física o la persona moral que tiene como actividad económica la prestación de servicios de subcontratación laboral de personas físicas referidas por el artículo 15-A de la Ley Federal del Trabajo que establece:<br>
        /// <b>"El contratante es responsable solidario del cumplimiento de las normas de seguridad e higiene y medio ambiente de trabajo al prestar sus servicios el personal contratado. Si el contratista es persona física o moral sin registro patronal o no está inscrito o no está ubicado en una entidad federativa donde el régimen de seguridad e higiene está transferido a una entidad federativa (Artículos 4 y 5 transitorios de la LSAR) o no cuentan con elemento propios, las normas de seguridad e higiene y medio ambiente de trabajo serán aplicadas por el contratante."</b> Propiedad condicional al uso de los nodos dentro del complemento de nómina para el Emisor.</param>
        /// \~English
        /// \brief AddComplementNominaEmission function
        /// </param>
        /// <param name="Curp">Employee's CURP (Unique Code of Population Registry).</param>
        /// <param name="RegistroPatronal">Employer Registration must be filled when the issuer of the payroll is person, physical or moral that has as an economic activity the labor subcontracting services of physical persons referred for article 15-A of the Ley Federal de Trabajo.<br><b>On the first paragraph, article 15-A it is stablished that the subcontractor must registrate as a patron with the Fiscal Authorities writing the same key as the contractor on the field of "Registro Patronal" and must show the contractor a monthly report with the persons that send to this service and the amount of contributions they pay.</b></param>
        /// <param name="RfcPatronOrigen">RFC From Patron Origin. This attribute need to be filled when the issuer of the payroll is a person (physical or moral) that has as an economic activity the labor subcontracting services of physical persons referred by the article 15-A of the Ley Federal del Trabajo.<br>
        /// <b>"El contratante es responsable solidario del cumplimiento de las normas de seguridad e higiene y medio ambiente de trabajo al prestar sus servicios el personal contratado. Si el contratista es persona física o moral sin registro patronal o no está inscrito o no está ubicado en una entidad federativa donde el régimen de seguridad e higiene está transferido a una entidad federativa (Artículos 4 y 5 transitorios de la LSAR) o no cuentan con elemento propios, las normas de seguridad e higiene y medio ambiente de trabajo serán aplicadas por el contratante."</b> Conditional property to the use of the nodes within the payroll complement for Emisor.</param>
        public void agregarNominaEmisor12(string Curp, string RegistroPatronal, string RfcPatronOrigen)
        {
            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Esquema.validarValorAtributo(Curp, @"nomina12:Nomina/nomina12:Emisor[@Curp]");
            this.Esquema.validarValorAtributo(RegistroPatronal, @"nomina12:Nomina/nomina12:Emisor[@RegistroPatronal]");
            this.Esquema.validarValorAtributo(RfcPatronOrigen, @"nomina12:Nomina/nomina12:Emisor[@RfcPatronOrigen]");

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            // A new Emisor replaces any earlier one, including its EntidadSNCF.
            // agregarNominaEmisorEntidadSNCF12 must therefore be called after this method. Empty
            // values stay null, and XmlSerializer omits null attributes.
            this.Nomina.Emisor = new CFDI_GenCodigo.NominaEmisor();

            if (!string.IsNullOrEmpty(Curp))
                this.Nomina.Emisor.Curp = Curp;

            if (!string.IsNullOrEmpty(RegistroPatronal))
                this.Nomina.Emisor.RegistroPatronal = RegistroPatronal;

            if (!string.IsNullOrEmpty(RfcPatronOrigen))
                this.Nomina.Emisor.RfcPatronOrigen = RfcPatronOrigen;
        }

        /// <summary>
        /// Función que agrega el nodo emisorEntidadSNCF a la nomina, dentro del complemento de nomina y nodo emisor.
        /// \brief AgregarComplementoNominaEmisorEntidadSNCF
        /// </summary>
        /// <param name="OrigenRecurso">Fuente de recurso con el que se realiza el pago de nómina.<br>Debe ser IM, IP.</param>
        /// <param name="MontoRecursoPropio">Monto del Pago de Nómina realizado con recurso Distinto al Federal. <br>Sólo si OrigenRecurso=”IP”.</param>
        /// \~English
        /// \brief AddCompleteNominaEmisorEntidadSNCF function
        /// </param>
        /// <param name="OrigenRecurso">Resource source with which the payroll payment is made.<br>Must be IM, IP.</param>
        /// <param name="MontoRecursoPropio">Total amount of the payroll payment made with resources different to Federal.<br>Only if OrigenRecurso = "IP".</param>
        public void agregarNominaEmisorEntidadSNCF12(string OrigenRecurso, string MontoRecursoPropio)
        {
            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            // EntidadSNCF hangs off Emisor. Recording a message here instead of throwing also
            // blocks every later agregar* call for this payroll.
            if (this.Nomina.Emisor == null)
            {
                this.Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'EntidadSNCF' primero debe agregar un elemento 'Nomina.Emisor'.");
                return;
            }

            this.Esquema.validarValorAtributo(OrigenRecurso, @"nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@OrigenRecurso]");
            this.Esquema.validarValorAtributo(MontoRecursoPropio, @"nomina12:Nomina/nomina12:Emisor/nomina12:EntidadSNCF[@MontoRecursoPropio]");

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Nomina.Emisor.EntidadSNCF = new CFDI_GenCodigo.NominaEmisorEntidadSNCF();

            this.Nomina.Emisor.EntidadSNCF.OrigenRecurso = (CFDI_GenCodigo.c_OrigenRecurso)
                Enum.Parse(typeof(CFDI_GenCodigo.c_OrigenRecurso), OrigenRecurso, true);

            if (!string.IsNullOrEmpty(MontoRecursoPropio))
                this.Nomina.Emisor.EntidadSNCF.MontoRecursoPropio = string.IsNullOrEmpty(MontoRecursoPropio) ? 0 : Convert.ToDecimal(MontoRecursoPropio);
            this.Nomina.Emisor.EntidadSNCF.MontoRecursoPropioSpecified = !string.IsNullOrEmpty(MontoRecursoPropio);
        }

        /// <summary>
        /// Función que agrega el nodo receptor a la nómina dentro del complemento de nomina.
        /// \brief AgregarComplementoNominaReceptor12
        /// </summary>
        /// <param name="Curp">CURP (Clave Única de Registro de Población) del Trabajador.</param>
        ///     <param name="NumSeguridadSocial">Número de seguridad social del trabajador.</param>
        ///     <param name="FechaInicioRelLaboral">Fecha inicio de la relación laboral entre el empleado y patron.</param>
        ///     <param name="Antigüedad">Antigüedad del empleado.</param>
        ///     <param name="TipoContrato">Tipo de contrato del trabajador. Debe de ser "01" "02" "03" "04" "05" "06" "07" "08" "09" "10" "99".</param>
        ///     <param name="Sindicalizado">Está o no sindicalizado el trabajador, 'Sí Sindicalizado' o 'No Sindicalizado'. Debe ser Si o No.</param>
        ///     <param name="TipoJornada">Tipo de jornada del trabajador.<br>Debe de ser '01' '02' '03' '04' '05' '06' '07' '08' '99'.</param>
        ///     <param name="TipoRegimen">Régimen del empleado. Debe ser 01, 02.</param>
        ///     <param name="NumEmpleado">Número de empleado que asigna la compañía.</param>
        ///     <param name="Departamento">Departamento al que pertenece el empleado.</param>
        ///     <param name="Puesto">Puesto desempeñado por el empleado.</param>
        ///     <param name="RiesgoPuesto">Grado de riesgo en el puesto. Debe ser '1' '2' '3' '4' '5'.</param>
        ///     <param name="PeriodicidadPago">Frecuencia a la que se realiza el pago. Debe ser "01" "02" "03" "04" "05" "06" "07" "99".</param>
        ///     <param name="Banco">Valor del banco del proveedor.</param>
        ///     <param name="CuentaBancaria">Cuenta bancaria del proveedor.</param>
        ///     <param name="SalarioBaseCotApor">SBC, salario base de cotización de aportaciones.</param>
        ///     <param name="SalarioDiarioIntegrado">SDI, Salario diario integrado.</param>
        ///     <param name="ClaveEntFed">Clave de la entidad federativa que corresponda en la clave de área geográfica del IMSS.</param>
        /// \~English
        /// \brief AddReceiverComplementNomina12 function
        /// </param>
        /// <param name="Curp">CURP (Unique Code of Population Registry) of the Worker.</param>
        ///     <param name="NumSeguridadSocial">Worker's social security number.</param>
        ///     <param name="FechaInicioRelLaboral">Start date of the employment relationship between employee and employer</param>
        ///     <param name="Antigüedad">Employee seniority</param>
        ///     <param name="TipoContrato">Worker's contract type.<br>Must be "01" "02" "03" "04" "05" "06" "07" "08" "09" "10" "99".</param>
        ///     <param name="Sindicalizado">Worker is union or not, 'Yes Union' or 'Not Union'. Must 'Si' or 'No'.</param>
        ///     <param name="TipoJornada">Type of working day.<br>Must be '01' '02' '03' '04' '05' '06' '07' '08' '99'. </param>
        ///     <param name="TipoRegimen">Employee's regimen.<br>Must be '01' '02'. </param>
        ///     <param name="NumEmpleado">Number of employee assigned by the company. </param>
        ///     <param name="Departamento">Department to which the employee belongs. </param>
        ///     <param name="Puesto">Position held by the employee. </param>
        ///     <param name="RiesgoPuesto">Degree of risk in the position.<br>Must be '1' '2' '3' '4' '5'.</param>
        ///     <param name="PeriodicidadPago">Frequency at which the payment is made.<br>Must be '01' '02' '03' '04' '05' '06' '07' '99'.</param>
        ///     <param name="Banco">Bank value of the provider.</param>
        ///     <param name="CuentaBancaria">Provider's bank account.</param>
        ///     <param name="SalarioBaseCotApor">SBC base salary of landings.</param>
        ///     <param name="SalarioDiarioIntegrado">SDI, Integrated daily salary.</param>
        ///     <param name="ClaveEntFed">Key of the federal entity corresponding to the key of the IMSS geographic area.</param>
        public void agregarNominaReceptor12(
                 string Curp,
                 string NumSeguridadSocial,
                 string FechaInicioRelLaboral,
                 string Antigüedad,
                 string TipoContrato,
                 string Sindicalizado,
                 string TipoJornada,
                 string TipoRegimen,
                 string NumEmpleado,
                 string Departamento,
                 string Puesto,
                 string RiesgoPuesto,
                 string PeriodicidadPago,
                 string Banco,
                 string CuentaBancaria,
                 string SalarioBaseCotApor,
                 string SalarioDiarioIntegrado,
                 string ClaveEntFed
                )
        {
            // Antigüedad is derived from the start of the employment relationship and
            // Nomina.FechaFinalPago, so agregarNomina12 must run first to set that date. The end
            // date is passed in yyyy-MM-dd form.
            Antigüedad = CalcularAntiguedad(FechaInicioRelLaboral, Nomina.FechaFinalPago.ToString("yyyy-MM-dd"), Antigüedad);

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Esquema.validarValorAtributo(Curp, @"nomina12:Nomina/nomina12:Receptor[@Curp]");
            this.Esquema.validarValorAtributo(NumSeguridadSocial, @"nomina12:Nomina/nomina12:Receptor[@NumSeguridadSocial]");
            this.Esquema.validarValorAtributo(FechaInicioRelLaboral, @"nomina12:Nomina/nomina12:Receptor[@FechaInicioRelLaboral]");
            this.Esquema.validarValorAtributo(Antigüedad, @"nomina12:Nomina/nomina12:Receptor[@Antigüedad]");
            this.Esquema.validarValorAtributo(TipoContrato, @"nomina12:Nomina/nomina12:Receptor[@TipoContrato]");
            this.Esquema.validarValorAtributo(Sindicalizado, @"nomina12:Nomina/nomina12:Receptor[@Sindicalizado]");
            this.Esquema.validarValorAtributo(TipoJornada, @"nomina12:Nomina/nomina12:Receptor[@TipoJornada]");
            this.Esquema.validarValorAtributo(TipoRegimen, @"nomina12:Nomina/nomina12:Receptor[@TipoRegimen]");
            this.Esquema.validarValorAtributo(NumEmpleado, @"nomina12:Nomina/nomina12:Receptor[@NumEmpleado]");
            this.Esquema.validarValorAtributo(Departamento, @"nomina12:Nomina/nomina12:Receptor[@Departamento]");
            this.Esquema.validarValorAtributo(Puesto, @"nomina12:Nomina/nomina12:Receptor[@Puesto]");
            this.Esquema.validarValorAtributo(RiesgoPuesto, @"nomina12:Nomina/nomina12:Receptor[@RiesgoPuesto]");
            this.Esquema.validarValorAtributo(PeriodicidadPago, @"nomina12:Nomina/nomina12:Receptor[@PeriodicidadPago]");
            this.Esquema.validarValorAtributo(Banco, @"nomina12:Nomina/nomina12:Receptor[@Banco]");
            this.Esquema.validarValorAtributo(SalarioBaseCotApor, @"nomina12:Nomina/nomina12:Receptor[@SalarioBaseCotApor]");
            this.Esquema.validarValorAtributo(SalarioDiarioIntegrado, @"nomina12:Nomina/nomina12:Receptor[@SalarioDiarioIntegrado]");
            this.Esquema.validarValorAtributo(ClaveEntFed, @"nomina12:Nomina/nomina12:Receptor[@ClaveEntFed]");

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            // Receptor is created only by inicializaNomina12, not here. If this method runs twice
            // for the same payroll, any optional value left empty on the second call keeps what
            // the first call stored.
            this.Nomina.Receptor.Curp = Curp;

            if (!string.IsNullOrEmpty(NumSeguridadSocial))
                this.Nomina.Receptor.NumSeguridadSocial = NumSeguridadSocial;

            if (!string.IsNullOrEmpty(FechaInicioRelLaboral))
                this.Nomina.Receptor.FechaInicioRelLaboral = Convert.ToDateTime(FechaInicioRelLaboral);
            // When the start date is empty, the flag keeps XmlSerializer from writing a default
            // date.
            this.Nomina.Receptor.FechaInicioRelLaboralSpecified = !string.IsNullOrEmpty(FechaInicioRelLaboral);
           
            if (!string.IsNullOrEmpty(Antigüedad))
                this.Nomina.Receptor.Antigüedad = Antigüedad;

            // The enum members carry an "Item" prefix in front of the catalog code, so "01" parses
            // as Item01. TipoContrato, TipoRegimen and PeriodicidadPago are always parsed, so an
            // empty or unknown code makes Enum.Parse throw ArgumentException.
            this.Nomina.Receptor.TipoContrato = (CFDI_GenCodigo.c_TipoContrato)
                Enum.Parse(typeof(CFDI_GenCodigo.c_TipoContrato), "Item" + TipoContrato, true);

            if (!string.IsNullOrEmpty(Sindicalizado))
            {
                this.Nomina.Receptor.Sindicalizado = (CFDI_GenCodigo.NominaReceptorSindicalizado)
                    Enum.Parse(typeof(CFDI_GenCodigo.NominaReceptorSindicalizado), Sindicalizado, true);
                this.Nomina.Receptor.SindicalizadoSpecified = true;
            }

            if (!string.IsNullOrEmpty(TipoJornada))
            {
                this.Nomina.Receptor.TipoJornada = (CFDI_GenCodigo.c_TipoJornada)
                Enum.Parse(typeof(CFDI_GenCodigo.c_TipoJornada), "Item" + TipoJornada, true);
                this.Nomina.Receptor.TipoJornadaSpecified = true;
            }

            this.Nomina.Receptor.TipoRegimen = (CFDI_GenCodigo.c_TipoRegimen)
                Enum.Parse(typeof(CFDI_GenCodigo.c_TipoRegimen), "Item" + TipoRegimen, true);

            this.Nomina.Receptor.NumEmpleado = NumEmpleado;

            if (!string.IsNullOrEmpty(Departamento))
                this.Nomina.Receptor.Departamento = Departamento;

            if (!string.IsNullOrEmpty(Puesto))
                this.Nomina.Receptor.Puesto = Puesto;

            if (!string.IsNullOrEmpty(RiesgoPuesto))
            {
                this.Nomina.Receptor.RiesgoPuesto = (CFDI_GenCodigo.c_RiesgoPuesto)
                    Enum.Parse(typeof(CFDI_GenCodigo.c_RiesgoPuesto), "Item" + RiesgoPuesto, true);
                this.Nomina.Receptor.RiesgoPuestoSpecified = true;
            }

            this.Nomina.Receptor.PeriodicidadPago = (CFDI_GenCodigo.c_PeriodicidadPago)
                Enum.Parse(typeof(CFDI_GenCodigo.c_PeriodicidadPago), "Item" + PeriodicidadPago, true);

            if (!string.IsNullOrEmpty(Banco))
            {
                // Unlike the other catalog parses in this method, this one is case-sensitive.
                this.Nomina.Receptor.Banco = (CFDI_GenCodigo.c_Banco)
                    Enum.Parse(typeof(CFDI_GenCodigo.c_Banco), @"Item" + @Banco);
                this.Nomina.Receptor.BancoSpecified = true;
            }

            if (!string.IsNullOrEmpty(CuentaBancaria))
                this.Nomina.Receptor.CuentaBancaria = CuentaBancaria;

            if (!string.IsNullOrEmpty(SalarioBaseCotApor))
                this.Nomina.Receptor.SalarioBaseCotApor = string.IsNullOrEmpty(SalarioBaseCotApor) ? 0 : Convert.ToDecimal(SalarioBaseCotApor);
            this.Nomina.Receptor.SalarioBaseCotAporSpecified = !string.IsNullOrEmpty(SalarioBaseCotApor);

            if (!string.IsNullOrEmpty(SalarioDiarioIntegrado))
                this.Nomina.Receptor.SalarioDiarioIntegrado = string.IsNullOrEmpty(SalarioDiarioIntegrado) ? 0 : Convert.ToDecimal(SalarioDiarioIntegrado);
            this.Nomina.Receptor.SalarioDiarioIntegradoSpecified = !string.IsNullOrEmpty(SalarioDiarioIntegrado);

            Nomina.Receptor.ClaveEntFed = ClaveEntFed;
        }

        /// <summary>
        /// Función que agrega el nodo subContratación a la nómina dentro del complemento de nomina y nodo receptor.
        /// \brief AgregarComplementoNominaReceptorSubContratacion12
        /// </summary>
        /// <param name="RfcLabora">Rfc del trabajador que está subcontratado.</param>
        /// <param name="PorcentajeTiempo">Porcentaje de tiempo que subcontratado.</param>
        /// \~English
        /// \brief AddCompleteNominaReceptorSubContratacion12 function
        /// </param>
        /// <param name="RfcLabora">RFC of the worker who is outsourced.</param>
        /// <param name="PorcentajeTiempo">Percentage of time that outsourced.</param>
        public void agregarNominaReceptorSubContratacion12(string RfcLabora, string PorcentajeTiempo)
        {
            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            this.Esquema.validarValorAtributo(RfcLabora, @"nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@RfcLabora]");
            this.Esquema.validarValorAtributo(PorcentajeTiempo, @"nomina12:Nomina/nomina12:Receptor/nomina12:SubContratacion[@PorcentajeTiempo]");

            if (this.Esquema.Errores.Mensajes.Count > 0)
                return;

            // Each call adds one SubContratacion entry, and duplicates are kept. The list reaches
            // Receptor.SubContratacion only when the payroll is serialized.
            this.ListaNominaReceptorSubContratacion.Add(new CFDI_GenCodigo.NominaReceptorSubContratacion() { RfcLabora = RfcLabora, PorcentajeTiempo = Convert.ToDecimal(PorcentajeTiempo) });
        }

        /// <summary>
        /// Only Receptor is created here. Emisor, Percepciones and Deducciones stay null at this
        /// point.
        /// </summary>
        private void inicializaNomina12()
        {
            this.Nomina = new CFDI_GenCodigo.Nomina();
            this.Nomina.Receptor = new CFDI_GenCodigo.NominaReceptor();
            this.ListaNominaReceptorSubContratacion = new List<CFDI_GenCodigo.NominaReceptorSubContratacion>();
            this.ListaNominaPercepcionesPercepcion = new List<CFDI_GenCodigo.NominaPercepcionesPercepcion>();
            this.ListaNominaDeduccionesDeduccion = new List<CFDI_GenCodigo.NominaDeduccionesDeduccion>();
            this.ListaNominaOtroPago = new List<CFDI_GenCodigo.NominaOtroPago>();
            this.ListaNominaIncapacidad = new List<CFDI_GenCodigo.NominaIncapacidad>();
            // Keys are indexes into ListaNominaPercepcionesPercepcion. At serialization, each list
            // of extra hours is attached to the perception at that index, so a key without a
            // matching perception throws.
            this.DiccionarioNominaPercepcionesPercepcionHorasExtra = new Dictionary<int, List<CFDI_GenCodigo.NominaPercepcionesPercepcionHorasExtra>>();
        }

        /// <summary>
        /// Función que genera el XML del CFDI.
        /// \brief GenerarXML
        /// </summary>
        /// \~English
        /// \brief GenerateXML function
        /// The CFDI XML is generated in the StringBuilder "stringNodes".
        public string GenerarXML()
        {
            // Returns the whole buffer, including payrolls already flushed by earlier
            // agregarNomina12 calls.
            this.agregarNodeNomina12();

            return this.stringNodes.ToString();
        }

        private void agregarNodeNomina12()
        {
            foreach (KeyValuePair<int, List<CFDI_GenCodigo.NominaPercepcionesPercepcionHorasExtra>> item in this.DiccionarioNominaPercepcionesPercepcionHorasExtra)
                this.ListaNominaPercepcionesPercepcion[item.Key].HorasExtra = this.DiccionarioNominaPercepcionesPercepcionHorasExtra[item.Key].ToArray();

            // SubContratacion, OtrosPagos and Incapacidades are always assigned, possibly as empty
            // arrays.
            this.Nomina.Receptor.SubContratacion = ListaNominaReceptorSubContratacion.ToArray();

            // The perception list is attached only when the Percepciones container exists. Items
            // added without that container are not written, and the same holds for deductions
            // below.
            if (this.Nomina.Percepciones != null && ListaNominaPercepcionesPercepcion.Count > 0)
                this.Nomina.Percepciones.Percepcion = ListaNominaPercepcionesPercepcion.ToArray();

            if (this.Nomina.Deducciones != null && ListaNominaDeduccionesDeduccion.Count > 0)
                this.Nomina.Deducciones.Deduccion = ListaNominaDeduccionesDeduccion.ToArray();
            
            this.Nomina.OtrosPagos = ListaNominaOtroPago.ToArray();
            this.Nomina.Incapacidades = ListaNominaIncapacidad.ToArray();

            XmlSerializer serializer = new XmlSerializer(typeof(CFDI_GenCodigo.Nomina));

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("nomina12", "http://www.sat.gob.mx/nomina12");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();
            // Serializing through the navigator writes straight into the XmlDocument, so no XML
            // declaration is produced. The element can then be embedded as a node inside a CFDI
            // complement.
            using (System.Xml.XmlWriter writer = nav.AppendChild())
            {
                serializer.Serialize(writer, this.Nomina, ns);
            }
            // The namespaces above only declare prefixes. xsi:schemaLocation is added to the root
            // element after serialization.
            System.Xml.XmlAttribute schemaLocation = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            schemaLocation.Value = @"http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd";
            doc.DocumentElement.Attributes.Append(schemaLocation);

            // stringNodes is never cleared here, so every call appends another copy. Calling
            // GenerarXML or GenerarXMLNode twice writes the same payroll twice. AppendLine puts
            // each payroll on its own line.
            this.stringNodes.AppendLine(doc.DocumentElement.OuterXml);
        }

        /// <summary>
        /// Función que genera el Nodo sin el encabezado XML.
        /// \brief GenerarXMLNode
        /// </summary>
        /// \~English
        /// \brief GenerateNodeXML
        /// The CFDI XML is generated in the Parameter: "stringNodes"
        public void GenerarXMLNode()
        {
            this.agregarNodeNomina12();
        }

        /// <summary>
        /// Valida el atributo TotalImpuestosRetenidos contra la suma de las deducciones de tipo '002'.
        /// </summary>
        private void nom_DeduccionesTotalImpuestosRetenidos()
        {
            // If any deduction of type 002 exists, TotalImpuestosRetenidos must be present and
            // equal the sum of their Importe values (121). For example, 150.00 and 50.25 require
            // 200.25. If no such deduction exists, the attribute must be absent (122).
            string xmlPatternDeduccion = @"[@TipoDeduccion = '002']";

            // Like the other nom_* validators, this needs nodeNomina and cfdiNS set for a loaded
            // document. A missing Deducciones node leaves nothing to check.
            XmlNode nodeNomDeducciones = this.nodeNomina.SelectSingleNode(@"nomina12:Deducciones", cfdiNS);

            if (nodeNomDeducciones == null)
                return;

            XmlNodeList nodesDeducciones = nodeNomDeducciones.SelectNodes(@"nomina12:Deduccion" + xmlPatternDeduccion, cfdiNS);

            if (nodesDeducciones.Count > 0)
            {
                decimal TotalXML = nodesDeducciones.Cast<XmlNode>().Sum(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture));

                if (nodeNomDeducciones.Attributes["TotalImpuestosRetenidos"] == null)
                    AgregarError(121);
                else
                {
                    if (Convert.ToDecimal(nodeNomDeducciones.Attributes["TotalImpuestosRetenidos"].Value) != TotalXML)
                        AgregarError(121);
                }
            }
            else
            {
                if (nodeNomDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
                    AgregarError(122);
            }
        }

        /// <summary>
        /// Valida el atributo TotalOtrasDeducciones contra la suma de las deducciones distintas de '002'.
        /// </summary>
        private void nom_DeduccionesTotalOtrasDeducciones()
        {
            // A node without a TipoDeduccion attribute never matches != in XPath. Only typed
            // deductions other than 002 are summed, and their total must equal
            // TotalOtrasDeducciones; for example, 100.00 and 20.50 require 120.50. With no such
            // deductions, the attribute must be absent.
            string xmlPatternDeduccion = @"[@TipoDeduccion != '002']";

            XmlNode nodeNomDeducciones = this.nodeNomina.SelectSingleNode(@"nomina12:Deducciones", cfdiNS);

            if (nodeNomDeducciones == null)
                return;

            XmlNodeList nodesDeducciones = nodeNomDeducciones.SelectNodes(@"nomina12:Deduccion" + xmlPatternDeduccion, cfdiNS);

            if (nodesDeducciones.Count > 0)
            {
                decimal TotalXML = nodesDeducciones.Cast<XmlNode>().Sum(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture));
                decimal TotalAtributo = 0;

                if(nodeNomDeducciones.Attributes["TotalOtrasDeducciones"] !=null)
                    TotalAtributo = Convert.ToDecimal(nodeNomDeducciones.Attributes["TotalOtrasDeducciones"].Value);
                else
                    AgregarError(0);

                if (TotalAtributo != TotalXML)
                    AgregarError(0);
            }
            else
            {
                if (nodeNomDeducciones.Attributes["TotalOtrasDeducciones"] != null)
                    AgregarError(0);
            }
        }

        private void nom_PercepcionesIncapacidades()
        {
            // Without a Percepciones node there is nothing to check.
            if (nodeNomPer == null) { return; }

            // Every 014 perception requires at least one Incapacidad (116). The sum of
            // ImporteGravado plus ImporteExento over these perceptions must equal the sum of
            // ImporteMonetario over the incapacities that carry it (117). For example, gravado 300
            // and exento 200 need incapacities totalling 500. Both amounts must be present on each
            // 014 perception.
            string xmlPatternPercepcion = @"[@TipoPercepcion = '014']";
            
            XmlNodeList nodesIncapacidad = this.nodeNomina.SelectNodes(@"nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);
            XmlNodeList nodesPercepciones = nodeNomPer.SelectNodes(@"nomina12:Percepcion" + xmlPatternPercepcion, cfdiNS);

            if (nodesPercepciones.Count > 0)
            {
                if (nodesIncapacidad.Count == 0)
                    AgregarError(116);
                else
                {
                    decimal TotalXML = nodesPercepciones.Cast<XmlNode>().Sum(per => decimal.Parse(per.Attributes["ImporteGravado"].Value, CultureInfo.InvariantCulture) + decimal.Parse(per.Attributes["ImporteExento"].Value, CultureInfo.InvariantCulture));
                    decimal TotalInca = nodesIncapacidad.Cast<XmlNode>().Where(inca => inca.Attributes["ImporteMonetario"] != null).Sum(inca => decimal.Parse(inca.Attributes["ImporteMonetario"].Value, CultureInfo.InvariantCulture));
                    
                    if (TotalXML != TotalInca) 
                        AgregarError(117);
                }
            }            
        }

        private void nom_DeduccionesIncapacidades()
        {
            XmlNodeList nodesDeducciones = this.nodeNomina.SelectNodes(@"nomina12:Deducciones/nomina12:Deduccion", cfdiNS);

            // Every deduction must have a type found in the catalog (123) and an Importe greater
            // than zero (126).
            foreach (XmlNode nodeDeduccion in nodesDeducciones)
            {
                if (!catTipoDeduccion(nodeDeduccion.Attributes["TipoDeduccion"].Value))
                    AgregarError(123);
                if (Convert.ToDecimal(nodeDeduccion.Attributes["Importe"].Value) <= 0)
                    AgregarError(126);
            }

            XmlNodeList nodesIncapacidad = this.nodeNomina.SelectNodes(@"nomina12:Incapacidades/nomina12:Incapacidad", cfdiNS);

            // Only deductions of type 006 are tied to incapacities. They require at least one
            // Incapacidad (124), and their Importe total must equal the summed ImporteMonetario
            // (125). Incapacity types are checked against the catalog (134) only on this path.
            nodesDeducciones = this.nodeNomina.SelectNodes(@"nomina12:Deducciones/nomina12:Deduccion[@TipoDeduccion='006']", cfdiNS);

            if (nodesDeducciones.Count > 0)
            {
                if (nodesIncapacidad.Count == 0)
                    AgregarError(124);
                else
                {
                    decimal TotalMonetario = 0;
                    foreach (XmlNode incapacidad in nodesIncapacidad)
                    {
                        if (!catTipoIncapacidad(incapacidad.Attributes["TipoIncapacidad"].Value))
                            AgregarError(134);
                        if (incapacidad.Attributes["ImporteMonetario"] != null)
                            TotalMonetario = TotalMonetario + Convert.ToDecimal(incapacidad.Attributes["ImporteMonetario"].Value);
                    }
                    decimal TotalDeducciones = nodesDeducciones.Cast<XmlNode>().Sum(per => decimal.Parse(per.Attributes["Importe"].Value, CultureInfo.InvariantCulture));

                    if (TotalMonetario != TotalDeducciones)
                        AgregarError(125);
                }
            }
        }

        private void nom_OtrosPagos()
        {
            XmlNodeList nodesOtroPagos = this.nodeNomina.SelectNodes(@"nomina12:OtrosPagos/nomina12:OtroPago", cfdiNS);

            foreach (XmlNode nodeOtroPago in nodesOtroPagos)
            {
                if (!catTipoOtroPago(nodeOtroPago.Attributes["TipoOtroPago"].Value))
                    AgregarError(127);

                // Type 004 needs a CompensacionSaldosAFavor child (128), and its RemanenteSalFav
                // must not exceed SaldoAFavor (132).
                if (nodeOtroPago.Attributes["TipoOtroPago"].Value == "004")
                {
                    if (nodeOtroPago.SelectSingleNode(@"nomina12:CompensacionSaldosAFavor", cfdiNS) == null)
                        AgregarError(128);
                    else
                    {
                        decimal RemanenteSalFavXML = Convert.ToDecimal(nodeOtroPago.SelectSingleNode(@"nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["RemanenteSalFav"].Value);
                        decimal SaldoFavorXML = Convert.ToDecimal(nodeOtroPago.SelectSingleNode(@"nomina12:CompensacionSaldosAFavor", cfdiNS).Attributes["SaldoAFavor"].Value);
                        if (SaldoFavorXML < RemanenteSalFavXML)
                            AgregarError(132);
                    }
                }

                // Type 002 needs a SubsidioAlEmpleo child (129), and the payment's Importe must
                // not exceed SubsidioCausado (131).
                if (nodeOtroPago.Attributes["TipoOtroPago"].Value == "002")
                {
                    if (nodeOtroPago.SelectSingleNode(@"nomina12:SubsidioAlEmpleo", cfdiNS) == null)
                        AgregarError(129);
                    else
                    {
                        if (Convert.ToDecimal(nodeOtroPago.SelectSingleNode(@"nomina12:SubsidioAlEmpleo", cfdiNS).Attributes["SubsidioCausado"].Value) < Convert.ToDecimal(nodeOtroPago.Attributes["Importe"].Value))
                            AgregarError(131);
                    }
                }

                // Applies to every other payment whatever its type: Importe must be greater than
                // zero (130).
                if (Convert.ToDecimal(nodeOtroPago.Attributes["Importe"].Value) <= 0)
                    AgregarError(130);
            }
        }

        private void nom_CompensacionSaldosAFavorAño()
        {
            string AñoXML;
            // CFDI 3.2 spells the date attribute in lower case, while other versions use Fecha.
            // Only the first four characters, the year, are used.
            if (this.VersionCFDI == "3.2")
                AñoXML = cfdi.Attributes["fecha"].Value.Substring(0, 4);
            else
                AñoXML = cfdi.Attributes["Fecha"].Value.Substring(0, 4);

            // Any CompensacionSaldosAFavor whose Año is equal to or later than the invoice year
            // raises 133, so the compensated balance must come from an earlier year. The year is
            // inserted into the XPath as a number literal.
            XmlNodeList nodesAño = this.nodeNomina.SelectNodes(@"nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@Año>=" + AñoXML + "]", cfdiNS);

            if (nodesAño.Count > 0)
                AgregarError(133);
        }

        string ConsultaRFCInscrito(string rfc)
        {
            return "Inscrito";
        }

        /// <summary>
        /// Checks the 18th character of a CLABE against a check digit computed from the first 17
        /// characters. Each digit is multiplied by the repeating weights 3, 7, 1, and only the last
        /// digit of each product is kept. The check digit is (10 - sum mod 10) mod 10. For example,
        /// 594000000000000008 gives 5*3=15→5, 4*7=28→8 and 9*1=9, so the sum is 22 and the check
        /// digit is 8. The input must have at least 18 characters, and the first 17 must be digits,
        /// otherwise Substring or Convert.ToInt16 throws.
        /// </summary>
        bool VerificarDigitoControlCLABE(string CLABE)
        {
            string DigVer = "";
            short[] ponderaciones = new short[] { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };

            string DigVerATT = CLABE.Substring(17, 1);
            string clabeSinDigito = CLABE.Substring(0, 17);
            int[] valores = new int[17];

            for (int i = 0; i < 17; i++)
            {
                // Multiplication and % have the same precedence and bind left to right, so this is
                // (weight * digit) % 10, which keeps one digit per position.
                valores[i] = ponderaciones[i] * Convert.ToInt16(clabeSinDigito[i].ToString()) % 10;
            }

            // The outer mod 10 turns a sum ending in 0 into check digit 0 rather than 10. For
            // example, a sum of 30 gives (10 - 0) % 10 = 0.
            DigVer = ((10 - (valores.Sum() % 10)) % 10).ToString();

            return DigVer == DigVerATT;
        }

        #region Variables

        // - V3.3 - VARIABLES DE CATALOGOS DE NOMINA

        /// <summary>
        /// \~Spanish Mensajes para los errores emitidos por el control.<br />
        /// \~English Messages for the errors emitted by the control.
        /// </summary>
        private XmlDocument MensajesErrorXml = new XmlDocument();        
        private XmlDocument BancoXml = new XmlDocument();
        private XmlDocument CodigoPostalXml = new XmlDocument();        
        private XmlDocument EstadoXml = new XmlDocument();        
        private XmlDocument OrigenRecursoXml = new XmlDocument();        
        private XmlDocument PaisXml = new XmlDocument();
        private XmlDocument PeriodicidadPagoXml = new XmlDocument();
        private XmlDocument RegimenFiscalXml = new XmlDocument();
        private XmlDocument RiesgoPuestoXml = new XmlDocument();
        private XmlDocument TipoContratoXml = new XmlDocument();
        private XmlDocument TipoDeduccionXml = new XmlDocument();
        private XmlDocument TipoHorasXml = new XmlDocument();
        private XmlDocument TipoIncapacidadXml = new XmlDocument();
        private XmlDocument TipoJornadaXml = new XmlDocument();
        private XmlDocument TipoNominaXml = new XmlDocument();
        private XmlDocument TipoOtroPagoXml = new XmlDocument();
        private XmlDocument TipoPercepcionXml = new XmlDocument();
        private XmlDocument TipoRegimenXml = new XmlDocument();
        
        private Dictionary<string, XmlDocument> ListaCatalogos = new Dictionary<string, XmlDocument>();                

        #endregion

        private int _codigoError = 0;
        private string _mensajeError = "";
        private int _decimales = 2;
        private bool _evitaCierre = false;
        private StructCancel _cancelacion = new StructCancel();
        private string _xml = "";
        private string _xmlTimbrado = "";
        private string _Addenda = "";
        private string _nodoAnterior = "";
        private bool _totalimptras = false;
        private bool _totalimpret = false;
        private char[] _separadores = new [] { '\r', '\n' };
    }
}
