// Clases del complemento de Nómina 1.2 (http://www.sat.gob.mx/nomina12), en la forma en que las
// escribe XSDAdmin.GenerarAutoClaseEsquema a partir de nomina12.xsd: sólo los tipos, miembros y
// valores de catálogo que usan RENRIREX y CYVEVIK.
namespace CFDI_GenCodigo
{
    using System.Xml.Serialization;

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    [XmlRoot(Namespace = "http://www.sat.gob.mx/nomina12", IsNullable = false)]
    public partial class Nomina
    {
        /// <summary>
        /// When this property is null, XmlSerializer leaves the Emisor element out. When it is set,
        /// the element is written under Nomina in the nomina12 namespace that the class declares.
        /// Receptor, Percepciones and Deducciones below follow the same rule, so a Nomina can carry
        /// any mix of these sections.
        /// </summary>
        [XmlElement("Emisor")]
        public NominaEmisor Emisor { get; set; }
        [XmlElement("Receptor")]
        public NominaReceptor Receptor { get; set; }
        [XmlElement("Percepciones")]
        public NominaPercepciones Percepciones { get; set; }
        [XmlElement("Deducciones")]
        public NominaDeducciones Deducciones { get; set; }
        /// <summary>
        /// This array has XmlArrayItem but no XmlArray, so it is written inside a wrapper element
        /// named after the property, OtrosPagos, with one OtroPago child per entry. A null array
        /// writes no wrapper at all. An empty array writes an empty OtrosPagos element.
        /// </summary>
        [XmlArrayItem("OtroPago", IsNullable = false)]
        public NominaOtroPago[] OtrosPagos { get; set; }
        /// <summary>
        /// Incapacidades is a wrapper of the same kind, with one Incapacidad child per entry.
        /// Because IsNullable is false, null entries in the array get no nil element.
        /// </summary>
        [XmlArrayItem("Incapacidad", IsNullable = false)]
        public NominaIncapacidad[] Incapacidades { get; set; }
        /// <summary>
        /// Version is a string, so a null value is left out of the output. Nothing in these classes
        /// sets it, so the caller must fill it in.
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }
        /// <summary>
        /// An enum attribute with no matching Specified flag is always written. A Nomina left at
        /// its defaults writes the first member, O, because that member has the value 0.
        /// </summary>
        [XmlAttribute]
        public c_TipoNomina TipoNomina { get; set; }
        /// <summary>
        /// DataType "date" writes only the calendar part in yyyy-MM-dd form, so any time of day in
        /// the DateTime is dropped. The three dates have no Specified flag, so they are always
        /// written; an unset one comes out as 0001-01-01.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        public System.DateTime FechaPago { get; set; }
        [XmlAttribute(DataType = "date")]
        public System.DateTime FechaInicialPago { get; set; }
        [XmlAttribute(DataType = "date")]
        public System.DateTime FechaFinalPago { get; set; }
        /// <summary>
        /// Decimal attributes are written in invariant culture, so the separator is a point
        /// whatever the machine's regional settings. NumDiasPagados has no Specified flag, so it is
        /// always written, even when it is 0.
        /// </summary>
        [XmlAttribute]
        public decimal NumDiasPagados { get; set; }
        [XmlAttribute]
        public decimal TotalPercepciones { get; set; }
        /// <summary>
        /// XmlSerializer writes TotalPercepciones only while this flag is true, so giving the
        /// amount a value is not enough on its own. When XML is read, the flag becomes true
        /// whenever the attribute is present. Every XxxSpecified property in this file pairs with
        /// the property just above it in the same way.
        /// </summary>
        [XmlIgnore]
        public bool TotalPercepcionesSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalDeducciones { get; set; }
        /// <summary>
        /// If this flag stays false, TotalDeducciones is omitted even when it holds a nonzero
        /// amount.
        /// </summary>
        [XmlIgnore]
        public bool TotalDeduccionesSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalOtrosPagos { get; set; }
        /// <summary>
        /// The same applies to TotalOtrosPagos: an amount of 0 with the flag set is still written,
        /// and a nonzero amount with the flag cleared is dropped.
        /// </summary>
        [XmlIgnore]
        public bool TotalOtrosPagosSpecified { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaEmisor
    {
        /// <summary>
        /// EntidadSNCF is a single optional child element, left out when null.
        /// </summary>
        [XmlElement("EntidadSNCF")]
        public NominaEmisorEntidadSNCF EntidadSNCF { get; set; }
        /// <summary>
        /// Curp, RegistroPatronal and RfcPatronOrigen are strings, so each attribute is written
        /// only when its value is not null. None of them needs a Specified flag.
        /// </summary>
        [XmlAttribute]
        public string Curp { get; set; }
        [XmlAttribute]
        public string RegistroPatronal { get; set; }
        [XmlAttribute]
        public string RfcPatronOrigen { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaEmisorEntidadSNCF
    {
        /// <summary>
        /// OrigenRecurso has no Specified flag, so any EntidadSNCF object that is present always
        /// writes it, with IP as the default.
        /// </summary>
        [XmlAttribute]
        public c_OrigenRecurso OrigenRecurso { get; set; }
        [XmlAttribute]
        public decimal MontoRecursoPropio { get; set; }
        /// <summary>
        /// MontoRecursoPropio reaches the XML only when this flag is set; its parent element is
        /// written regardless.
        /// </summary>
        [XmlIgnore]
        public bool MontoRecursoPropioSpecified { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaReceptor
    {
        /// <summary>
        /// XmlElement on an array writes each entry as a repeated SubContratacion element directly
        /// under Receptor, with no wrapper element. A null array writes nothing.
        /// </summary>
        [XmlElement("SubContratacion")]
        public NominaReceptorSubContratacion[] SubContratacion { get; set; }
        [XmlAttribute]
        public string Curp { get; set; }
        [XmlAttribute]
        public string NumSeguridadSocial { get; set; }
        /// <summary>
        /// The start date is written date-only, and only when FechaInicioRelLaboralSpecified is
        /// true.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        public System.DateTime FechaInicioRelLaboral { get; set; }
        [XmlIgnore]
        public bool FechaInicioRelLaboralSpecified { get; set; }
        /// <summary>
        /// The property name, including its ü, is used unchanged as the attribute name. The value
        /// is free text and is not checked here.
        /// </summary>
        [XmlAttribute]
        public string Antigüedad { get; set; }
        /// <summary>
        /// TipoContrato has no Specified flag and is always written. The text written comes from
        /// the member's XmlEnum attribute, not from its C# name, so the default writes 01.
        /// </summary>
        [XmlAttribute]
        public c_TipoContrato TipoContrato { get; set; }
        /// <summary>
        /// Sindicalizado's members carry no XmlEnum attribute, so their names, Sí or No, are the
        /// values written. The attribute appears only when SindicalizadoSpecified is true.
        /// </summary>
        [XmlAttribute]
        public NominaReceptorSindicalizado Sindicalizado { get; set; }
        [XmlIgnore]
        public bool SindicalizadoSpecified { get; set; }
        /// <summary>
        /// TipoJornada is optional through its Specified flag. TipoRegimen below has no flag and is
        /// always written, as 02 by default.
        /// </summary>
        [XmlAttribute]
        public c_TipoJornada TipoJornada { get; set; }
        [XmlIgnore]
        public bool TipoJornadaSpecified { get; set; }
        [XmlAttribute]
        public c_TipoRegimen TipoRegimen { get; set; }
        /// <summary>
        /// NumEmpleado, Departamento and Puesto are plain strings, each left out when null.
        /// </summary>
        [XmlAttribute]
        public string NumEmpleado { get; set; }
        [XmlAttribute]
        public string Departamento { get; set; }
        [XmlAttribute]
        public string Puesto { get; set; }
        /// <summary>
        /// RiesgoPuesto is written only when RiesgoPuestoSpecified is true.
        /// </summary>
        [XmlAttribute]
        public c_RiesgoPuesto RiesgoPuesto { get; set; }
        [XmlIgnore]
        public bool RiesgoPuestoSpecified { get; set; }
        /// <summary>
        /// PeriodicidadPago has no Specified flag, so it is always written, as 01 by default.
        /// </summary>
        [XmlAttribute]
        public c_PeriodicidadPago PeriodicidadPago { get; set; }
        /// <summary>
        /// Banco is written only when BancoSpecified is true. CuentaBancaria is a string, written
        /// whenever it is not null, independently of Banco.
        /// </summary>
        [XmlAttribute]
        public c_Banco Banco { get; set; }
        [XmlIgnore]
        public bool BancoSpecified { get; set; }
        [XmlAttribute]
        public string CuentaBancaria { get; set; }
        /// <summary>
        /// Each of the two salary amounts reaches the XML only when its Specified flag is true.
        /// </summary>
        [XmlAttribute]
        public decimal SalarioBaseCotApor { get; set; }
        [XmlIgnore]
        public bool SalarioBaseCotAporSpecified { get; set; }
        [XmlAttribute]
        public decimal SalarioDiarioIntegrado { get; set; }
        [XmlIgnore]
        public bool SalarioDiarioIntegradoSpecified { get; set; }
        /// <summary>
        /// ClaveEntFed is a plain string with no catalog enum, so any text is accepted.
        /// </summary>
        [XmlAttribute]
        public string ClaveEntFed { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaReceptorSubContratacion
    {
        /// <summary>
        /// Both attributes belong to each SubContratacion entry. PorcentajeTiempo is always
        /// written, as 0 when unset.
        /// </summary>
        [XmlAttribute]
        public string RfcLabora { get; set; }
        [XmlAttribute]
        public decimal PorcentajeTiempo { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepciones
    {
        /// <summary>
        /// Percepcion entries repeat directly under Percepciones with no wrapper.
        /// JubilacionPensionRetiro and SeparacionIndemnizacion are single optional children, left
        /// out when null.
        /// </summary>
        [XmlElement("Percepcion")]
        public NominaPercepcionesPercepcion[] Percepcion { get; set; }
        [XmlElement("JubilacionPensionRetiro")]
        public NominaPercepcionesJubilacionPensionRetiro JubilacionPensionRetiro { get; set; }
        [XmlElement("SeparacionIndemnizacion")]
        public NominaPercepcionesSeparacionIndemnizacion SeparacionIndemnizacion { get; set; }
        /// <summary>
        /// Each of the three section totals needs its Specified flag.
        /// </summary>
        [XmlAttribute]
        public decimal TotalSueldos { get; set; }
        [XmlIgnore]
        public bool TotalSueldosSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalSeparacionIndemnizacion { get; set; }
        [XmlIgnore]
        public bool TotalSeparacionIndemnizacionSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalJubilacionPensionRetiro { get; set; }
        [XmlIgnore]
        public bool TotalJubilacionPensionRetiroSpecified { get; set; }
        /// <summary>
        /// TotalGravado and TotalExento have no Specified flag, so every Percepciones element
        /// carries both, even when they are 0.
        /// </summary>
        [XmlAttribute]
        public decimal TotalGravado { get; set; }
        [XmlAttribute]
        public decimal TotalExento { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepcionesPercepcion
    {
        /// <summary>
        /// AccionesOTitulos is a single optional child. HorasExtra repeats as elements with no
        /// wrapper.
        /// </summary>
        [XmlElement("AccionesOTitulos")]
        public NominaPercepcionesPercepcionAccionesOTitulos AccionesOTitulos { get; set; }
        [XmlElement("HorasExtra")]
        public NominaPercepcionesPercepcionHorasExtra[] HorasExtra { get; set; }
        /// <summary>
        /// TipoPercepcion is always written, as the three-digit XmlEnum text of the chosen
        /// c_TipoPercepcion member.
        /// </summary>
        [XmlAttribute]
        public c_TipoPercepcion TipoPercepcion { get; set; }
        [XmlAttribute]
        public string Clave { get; set; }
        [XmlAttribute]
        public string Concepto { get; set; }
        /// <summary>
        /// ImporteGravado and ImporteExento are always written, 0 included.
        /// </summary>
        [XmlAttribute]
        public decimal ImporteGravado { get; set; }
        [XmlAttribute]
        public decimal ImporteExento { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepcionesPercepcionAccionesOTitulos
    {
        /// <summary>
        /// Once an AccionesOTitulos object is present, both values are always written.
        /// </summary>
        [XmlAttribute]
        public decimal ValorMercado { get; set; }
        [XmlAttribute]
        public decimal PrecioAlOtorgarse { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepcionesPercepcionHorasExtra
    {
        /// <summary>
        /// Dias and the HorasExtra attribute below are ints, written as whole numbers. This
        /// HorasExtra is an attribute, separate from the element array of the same name on
        /// NominaPercepcionesPercepcion.
        /// </summary>
        [XmlAttribute]
        public int Dias { get; set; }
        [XmlAttribute]
        public c_TipoHoras TipoHoras { get; set; }
        [XmlAttribute]
        public int HorasExtra { get; set; }
        [XmlAttribute]
        public decimal ImportePagado { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepcionesJubilacionPensionRetiro
    {
        /// <summary>
        /// Each of the three amounts needs its Specified flag. IngresoAcumulable and
        /// IngresoNoAcumulable have none and are always written.
        /// </summary>
        [XmlAttribute]
        public decimal TotalUnaExhibicion { get; set; }
        [XmlIgnore]
        public bool TotalUnaExhibicionSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalParcialidad { get; set; }
        [XmlIgnore]
        public bool TotalParcialidadSpecified { get; set; }
        [XmlAttribute]
        public decimal MontoDiario { get; set; }
        [XmlIgnore]
        public bool MontoDiarioSpecified { get; set; }
        [XmlAttribute]
        public decimal IngresoAcumulable { get; set; }
        [XmlAttribute]
        public decimal IngresoNoAcumulable { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaPercepcionesSeparacionIndemnizacion
    {
        /// <summary>
        /// Every attribute of SeparacionIndemnizacion is always written whenever the element
        /// exists; none of them has a Specified flag.
        /// </summary>
        [XmlAttribute]
        public decimal TotalPagado { get; set; }
        /// <summary>
        /// NumAñosServicio is an int, and the ñ in its name goes unchanged into the attribute name.
        /// </summary>
        [XmlAttribute]
        public int NumAñosServicio { get; set; }
        [XmlAttribute]
        public decimal UltimoSueldoMensOrd { get; set; }
        [XmlAttribute]
        public decimal IngresoAcumulable { get; set; }
        [XmlAttribute]
        public decimal IngresoNoAcumulable { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaDeducciones
    {
        /// <summary>
        /// Deduccion entries repeat directly under Deducciones, with no wrapper.
        /// </summary>
        [XmlElement("Deduccion")]
        public NominaDeduccionesDeduccion[] Deduccion { get; set; }
        /// <summary>
        /// Both totals are written only when their Specified flags are true, so a Deducciones
        /// element can carry neither, either one, or both.
        /// </summary>
        [XmlAttribute]
        public decimal TotalOtrasDeducciones { get; set; }
        [XmlIgnore]
        public bool TotalOtrasDeduccionesSpecified { get; set; }
        [XmlAttribute]
        public decimal TotalImpuestosRetenidos { get; set; }
        [XmlIgnore]
        public bool TotalImpuestosRetenidosSpecified { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaDeduccionesDeduccion
    {
        /// <summary>
        /// TipoDeduccion is always written, as the three-digit XmlEnum text.
        /// </summary>
        [XmlAttribute]
        public c_TipoDeduccion TipoDeduccion { get; set; }
        [XmlAttribute]
        public string Clave { get; set; }
        [XmlAttribute]
        public string Concepto { get; set; }
        [XmlAttribute]
        public decimal Importe { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaOtroPago
    {
        /// <summary>
        /// SubsidioAlEmpleo and CompensacionSaldosAFavor are each optional single children, left
        /// out when null.
        /// </summary>
        [XmlElement("SubsidioAlEmpleo")]
        public NominaOtroPagoSubsidioAlEmpleo SubsidioAlEmpleo { get; set; }
        [XmlElement("CompensacionSaldosAFavor")]
        public NominaOtroPagoCompensacionSaldosAFavor CompensacionSaldosAFavor { get; set; }
        /// <summary>
        /// TipoOtroPago is always written, 001 by default.
        /// </summary>
        [XmlAttribute]
        public c_TipoOtroPago TipoOtroPago { get; set; }
        [XmlAttribute]
        public string Clave { get; set; }
        [XmlAttribute]
        public string Concepto { get; set; }
        [XmlAttribute]
        public decimal Importe { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaOtroPagoSubsidioAlEmpleo
    {
        /// <summary>
        /// Once a SubsidioAlEmpleo object is present, SubsidioCausado is always written, even at 0.
        /// </summary>
        [XmlAttribute]
        public decimal SubsidioCausado { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaOtroPagoCompensacionSaldosAFavor
    {
        [XmlAttribute]
        public decimal SaldoAFavor { get; set; }
        /// <summary>
        /// Año is a short written as a whole number, with the ñ kept in the attribute name.
        /// </summary>
        [XmlAttribute]
        public short Año { get; set; }
        [XmlAttribute]
        public decimal RemanenteSalFav { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public partial class NominaIncapacidad
    {
        /// <summary>
        /// DiasIncapacidad and TipoIncapacidad are always written. ImporteMonetario is written only
        /// when its Specified flag is true.
        /// </summary>
        [XmlAttribute]
        public int DiasIncapacidad { get; set; }
        [XmlAttribute]
        public c_TipoIncapacidad TipoIncapacidad { get; set; }
        [XmlAttribute]
        public decimal ImporteMonetario { get; set; }
        [XmlIgnore]
        public bool ImporteMonetarioSpecified { get; set; }
    }

    /// <remarks/>
    [XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
    public enum NominaReceptorSindicalizado
    {
        /// <summary>
        /// These member names are the exact attribute texts, accent included. Deserializing any
        /// other text fails.
        /// </summary>
        Sí,
        No,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoNomina
    {
        /// <summary>
        /// With no XmlEnum attribute, the member name itself, O or E, is the text written and read.
        /// </summary>
        O,
        E,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_OrigenRecurso
    {
        /// <summary>
        /// The member names are written as they stand.
        /// </summary>
        IP,
        IF,
        IM,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoContrato
    {
        /// <summary>
        /// XmlEnum sets the text that is written and accepted on reading; the C# name only adds the
        /// Item prefix. Reading an attribute whose text is not in this list throws during
        /// deserialization.
        /// </summary>
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05,
        [XmlEnum("06")] Item06,
        [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08,
        [XmlEnum("09")] Item09,
        [XmlEnum("10")] Item10,
        [XmlEnum("99")] Item99,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoJornada
    {
        /// <summary>
        /// The two-digit texts keep their leading zero, and 99 follows 08 with nothing in between.
        /// </summary>
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05,
        [XmlEnum("06")] Item06,
        [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08,
        [XmlEnum("99")] Item99,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoRegimen
    {
        /// <summary>
        /// This catalog starts at 02, so Item02 has the value 0 and is the default for TipoRegimen.
        /// </summary>
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05,
        [XmlEnum("06")] Item06,
        [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08,
        [XmlEnum("09")] Item09,
        [XmlEnum("10")] Item10,
        [XmlEnum("11")] Item11,
        [XmlEnum("12")] Item12,
        [XmlEnum("13")] Item13,
        [XmlEnum("99")] Item99,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_RiesgoPuesto
    {
        /// <summary>
        /// These texts are single digits with no zero padding, unlike the two-digit catalogs, plus
        /// 99.
        /// </summary>
        [XmlEnum("1")] Item1,
        [XmlEnum("2")] Item2,
        [XmlEnum("3")] Item3,
        [XmlEnum("4")] Item4,
        [XmlEnum("5")] Item5,
        [XmlEnum("99")] Item99,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_PeriodicidadPago
    {
        /// <summary>
        /// PeriodicidadPago uses two-digit texts, and 99 follows 10.
        /// </summary>
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
        [XmlEnum("05")] Item05,
        [XmlEnum("06")] Item06,
        [XmlEnum("07")] Item07,
        [XmlEnum("08")] Item08,
        [XmlEnum("09")] Item09,
        [XmlEnum("10")] Item10,
        [XmlEnum("99")] Item99,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_Banco
    {
        /// <summary>
        /// The keys are three digits with leading zeros, and the sequence has gaps. A key that is
        /// not listed can be neither set nor read. Item002 is the default, but Banco is written
        /// only when BancoSpecified is true.
        /// </summary>
        [XmlEnum("002")] Item002,
        [XmlEnum("006")] Item006,
        [XmlEnum("009")] Item009,
        [XmlEnum("012")] Item012,
        [XmlEnum("014")] Item014,
        [XmlEnum("019")] Item019,
        [XmlEnum("021")] Item021,
        [XmlEnum("030")] Item030,
        [XmlEnum("032")] Item032,
        [XmlEnum("036")] Item036,
        [XmlEnum("037")] Item037,
        [XmlEnum("042")] Item042,
        [XmlEnum("044")] Item044,
        [XmlEnum("058")] Item058,
        [XmlEnum("059")] Item059,
        [XmlEnum("060")] Item060,
        [XmlEnum("062")] Item062,
        [XmlEnum("072")] Item072,
        [XmlEnum("102")] Item102,
        [XmlEnum("103")] Item103,
        [XmlEnum("106")] Item106,
        [XmlEnum("108")] Item108,
        [XmlEnum("110")] Item110,
        [XmlEnum("112")] Item112,
        [XmlEnum("113")] Item113,
        [XmlEnum("116")] Item116,
        [XmlEnum("124")] Item124,
        [XmlEnum("126")] Item126,
        [XmlEnum("127")] Item127,
        [XmlEnum("128")] Item128,
        [XmlEnum("129")] Item129,
        [XmlEnum("130")] Item130,
        [XmlEnum("131")] Item131,
        [XmlEnum("132")] Item132,
        [XmlEnum("133")] Item133,
        [XmlEnum("134")] Item134,
        [XmlEnum("135")] Item135,
        [XmlEnum("136")] Item136,
        [XmlEnum("137")] Item137,
        [XmlEnum("138")] Item138,
        [XmlEnum("139")] Item139,
        [XmlEnum("140")] Item140,
        [XmlEnum("141")] Item141,
        [XmlEnum("143")] Item143,
        [XmlEnum("145")] Item145,
        [XmlEnum("166")] Item166,
        [XmlEnum("168")] Item168,
        [XmlEnum("600")] Item600,
        [XmlEnum("601")] Item601,
        [XmlEnum("602")] Item602,
        [XmlEnum("605")] Item605,
        [XmlEnum("606")] Item606,
        [XmlEnum("607")] Item607,
        [XmlEnum("608")] Item608,
        [XmlEnum("610")] Item610,
        [XmlEnum("614")] Item614,
        [XmlEnum("615")] Item615,
        [XmlEnum("616")] Item616,
        [XmlEnum("617")] Item617,
        [XmlEnum("618")] Item618,
        [XmlEnum("619")] Item619,
        [XmlEnum("620")] Item620,
        [XmlEnum("621")] Item621,
        [XmlEnum("622")] Item622,
        [XmlEnum("623")] Item623,
        [XmlEnum("626")] Item626,
        [XmlEnum("627")] Item627,
        [XmlEnum("628")] Item628,
        [XmlEnum("629")] Item629,
        [XmlEnum("630")] Item630,
        [XmlEnum("631")] Item631,
        [XmlEnum("632")] Item632,
        [XmlEnum("633")] Item633,
        [XmlEnum("634")] Item634,
        [XmlEnum("636")] Item636,
        [XmlEnum("637")] Item637,
        [XmlEnum("638")] Item638,
        [XmlEnum("640")] Item640,
        [XmlEnum("642")] Item642,
        [XmlEnum("646")] Item646,
        [XmlEnum("647")] Item647,
        [XmlEnum("648")] Item648,
        [XmlEnum("649")] Item649,
        [XmlEnum("651")] Item651,
        [XmlEnum("652")] Item652,
        [XmlEnum("653")] Item653,
        [XmlEnum("655")] Item655,
        [XmlEnum("656")] Item656,
        [XmlEnum("659")] Item659,
        [XmlEnum("670")] Item670,
        [XmlEnum("901")] Item901,
        [XmlEnum("902")] Item902,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoPercepcion
    {
        /// <summary>
        /// The three-digit sequence skips several values, for example between 006 and 009. Text for
        /// a skipped value fails to deserialize.
        /// </summary>
        [XmlEnum("001")] Item001,
        [XmlEnum("002")] Item002,
        [XmlEnum("003")] Item003,
        [XmlEnum("004")] Item004,
        [XmlEnum("005")] Item005,
        [XmlEnum("006")] Item006,
        [XmlEnum("009")] Item009,
        [XmlEnum("010")] Item010,
        [XmlEnum("011")] Item011,
        [XmlEnum("012")] Item012,
        [XmlEnum("013")] Item013,
        [XmlEnum("014")] Item014,
        [XmlEnum("015")] Item015,
        [XmlEnum("019")] Item019,
        [XmlEnum("020")] Item020,
        [XmlEnum("021")] Item021,
        [XmlEnum("022")] Item022,
        [XmlEnum("023")] Item023,
        [XmlEnum("024")] Item024,
        [XmlEnum("025")] Item025,
        [XmlEnum("026")] Item026,
        [XmlEnum("027")] Item027,
        [XmlEnum("028")] Item028,
        [XmlEnum("029")] Item029,
        [XmlEnum("030")] Item030,
        [XmlEnum("031")] Item031,
        [XmlEnum("032")] Item032,
        [XmlEnum("033")] Item033,
        [XmlEnum("034")] Item034,
        [XmlEnum("035")] Item035,
        [XmlEnum("036")] Item036,
        [XmlEnum("037")] Item037,
        [XmlEnum("038")] Item038,
        [XmlEnum("039")] Item039,
        [XmlEnum("044")] Item044,
        [XmlEnum("045")] Item045,
        [XmlEnum("046")] Item046,
        [XmlEnum("047")] Item047,
        [XmlEnum("048")] Item048,
        [XmlEnum("049")] Item049,
        [XmlEnum("050")] Item050,
        [XmlEnum("051")] Item051,
        [XmlEnum("052")] Item052,
        [XmlEnum("053")] Item053,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoDeduccion
    {
        /// <summary>
        /// The deduction keys run without gaps from 001 to 023.
        /// </summary>
        [XmlEnum("001")] Item001,
        [XmlEnum("002")] Item002,
        [XmlEnum("003")] Item003,
        [XmlEnum("004")] Item004,
        [XmlEnum("005")] Item005,
        [XmlEnum("006")] Item006,
        [XmlEnum("007")] Item007,
        [XmlEnum("008")] Item008,
        [XmlEnum("009")] Item009,
        [XmlEnum("010")] Item010,
        [XmlEnum("011")] Item011,
        [XmlEnum("012")] Item012,
        [XmlEnum("013")] Item013,
        [XmlEnum("014")] Item014,
        [XmlEnum("015")] Item015,
        [XmlEnum("016")] Item016,
        [XmlEnum("017")] Item017,
        [XmlEnum("018")] Item018,
        [XmlEnum("019")] Item019,
        [XmlEnum("020")] Item020,
        [XmlEnum("021")] Item021,
        [XmlEnum("022")] Item022,
        [XmlEnum("023")] Item023,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoOtroPago
    {
        /// <summary>
        /// The texts are 001 to 005 plus 999.
        /// </summary>
        [XmlEnum("001")] Item001,
        [XmlEnum("002")] Item002,
        [XmlEnum("003")] Item003,
        [XmlEnum("004")] Item004,
        [XmlEnum("005")] Item005,
        [XmlEnum("999")] Item999,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoIncapacidad
    {
        /// <summary>
        /// These are two-digit texts, 01 to 04.
        /// </summary>
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
        [XmlEnum("04")] Item04,
    }

    /// <remarks/>
    [XmlType(Namespace = "http://www.sat.gob.mx/sitio_internet/cfd/catalogos/Nomina")]
    public enum c_TipoHoras
    {
        /// <summary>
        /// These are two-digit texts, 01 to 03.
        /// </summary>
        [XmlEnum("01")] Item01,
        [XmlEnum("02")] Item02,
        [XmlEnum("03")] Item03,
    }
}
