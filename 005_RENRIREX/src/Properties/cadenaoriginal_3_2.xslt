<?xml version="1.0" encoding="UTF-8"?>
<!-- Cadena original del CFDI 3.2 (Anexo 20 del SAT) con los complementos que escribe RENRIREX.
     Requerido: |valor (aunque falte); opcional: |valor sólo si existe; espacios normalizados. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:cfdi="http://www.sat.gob.mx/cfd/3" xmlns:nomina="http://www.sat.gob.mx/nomina" xmlns:nomina12="http://www.sat.gob.mx/nomina12" xmlns:aerolineas="http://www.sat.gob.mx/aerolineas" xmlns:tpe="http://www.sat.gob.mx/TuristaPasajeroExtranjero" xmlns:divisas="http://www.sat.gob.mx/divisas" xmlns:consumodecombustibles="http://www.sat.gob.mx/consumodecombustibles" xmlns:donat="http://www.sat.gob.mx/donat" xmlns:leyendasFisc="http://www.sat.gob.mx/leyendasFiscales" xmlns:valesdedespensa="http://www.sat.gob.mx/valesdedespensa" xmlns:notariospublicos="http://www.sat.gob.mx/notariospublicos" xmlns:implocal="http://www.sat.gob.mx/implocal" xmlns:vehiculousado="http://www.sat.gob.mx/vehiculousado" xmlns:registrofiscal="http://www.sat.gob.mx/registrofiscal" xmlns:detallista="http://www.sat.gob.mx/detallista" xmlns:ine="http://www.sat.gob.mx/ine" xmlns:cce="http://www.sat.gob.mx/ComercioExterior">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="/">|<xsl:apply-templates select="/cfdi:Comprobante"/>||</xsl:template>
  <xsl:template match="@*">|<xsl:value-of select="normalize-space(.)"/></xsl:template>
  <xsl:template match="cfdi:Comprobante">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@fecha))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipoDeComprobante))"/>
    <xsl:value-of select="concat('|', normalize-space(@formaDePago))"/>
    <xsl:apply-templates select="@condicionesDePago"/>
    <xsl:value-of select="concat('|', normalize-space(@subTotal))"/>
    <xsl:apply-templates select="@descuento"/>
    <xsl:apply-templates select="@TipoCambio"/>
    <xsl:apply-templates select="@Moneda"/>
    <xsl:value-of select="concat('|', normalize-space(@total))"/>
    <xsl:value-of select="concat('|', normalize-space(@metodoDePago))"/>
    <xsl:value-of select="concat('|', normalize-space(@LugarExpedicion))"/>
    <xsl:apply-templates select="@NumCtaPago"/>
    <xsl:apply-templates select="@FolioFiscalOrig"/>
    <xsl:apply-templates select="@SerieFolioFiscalOrig"/>
    <xsl:apply-templates select="@FechaFolioFiscalOrig"/>
    <xsl:apply-templates select="@MontoFolioFiscalOrig"/>
    <xsl:apply-templates select="cfdi:Emisor"/>
    <xsl:apply-templates select="cfdi:Receptor"/>
    <xsl:apply-templates select="cfdi:Conceptos/cfdi:Concepto"/>
    <xsl:apply-templates select="cfdi:Impuestos"/>
    <xsl:apply-templates select="cfdi:Complemento/*"/>
  </xsl:template>
  <xsl:template match="cfdi:Emisor">
    <xsl:value-of select="concat('|', normalize-space(@rfc))"/>
    <xsl:apply-templates select="@nombre"/>
    <xsl:apply-templates select="cfdi:DomicilioFiscal"/>
    <xsl:apply-templates select="cfdi:ExpedidoEn"/>
    <xsl:apply-templates select="cfdi:RegimenFiscal"/>
  </xsl:template>
  <xsl:template match="cfdi:DomicilioFiscal">
    <xsl:value-of select="concat('|', normalize-space(@calle))"/>
    <xsl:apply-templates select="@noExterior"/>
    <xsl:apply-templates select="@noInterior"/>
    <xsl:apply-templates select="@colonia"/>
    <xsl:apply-templates select="@localidad"/>
    <xsl:apply-templates select="@referencia"/>
    <xsl:value-of select="concat('|', normalize-space(@municipio))"/>
    <xsl:value-of select="concat('|', normalize-space(@estado))"/>
    <xsl:value-of select="concat('|', normalize-space(@pais))"/>
    <xsl:value-of select="concat('|', normalize-space(@codigoPostal))"/>
  </xsl:template>
  <xsl:template match="cfdi:ExpedidoEn|cfdi:Domicilio">
    <xsl:apply-templates select="@calle"/>
    <xsl:apply-templates select="@noExterior"/>
    <xsl:apply-templates select="@noInterior"/>
    <xsl:apply-templates select="@colonia"/>
    <xsl:apply-templates select="@localidad"/>
    <xsl:apply-templates select="@referencia"/>
    <xsl:apply-templates select="@municipio"/>
    <xsl:apply-templates select="@estado"/>
    <xsl:value-of select="concat('|', normalize-space(@pais))"/>
    <xsl:apply-templates select="@codigoPostal"/>
  </xsl:template>
  <xsl:template match="cfdi:RegimenFiscal">
    <xsl:value-of select="concat('|', normalize-space(@Regimen))"/>
  </xsl:template>
  <xsl:template match="cfdi:Receptor">
    <xsl:value-of select="concat('|', normalize-space(@rfc))"/>
    <xsl:apply-templates select="@nombre"/>
    <xsl:apply-templates select="cfdi:Domicilio"/>
  </xsl:template>
  <xsl:template match="cfdi:Concepto">
    <xsl:value-of select="concat('|', normalize-space(@cantidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@unidad))"/>
    <xsl:apply-templates select="@noIdentificacion"/>
    <xsl:value-of select="concat('|', normalize-space(@descripcion))"/>
    <xsl:value-of select="concat('|', normalize-space(@valorUnitario))"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
    <xsl:apply-templates select="cfdi:InformacionAduanera"/>
    <xsl:apply-templates select="cfdi:CuentaPredial"/>
    <xsl:apply-templates select="cfdi:ComplementoConcepto/*"/>
  </xsl:template>
  <xsl:template match="cfdi:InformacionAduanera">
    <xsl:value-of select="concat('|', normalize-space(@numero))"/>
    <xsl:value-of select="concat('|', normalize-space(@fecha))"/>
    <xsl:apply-templates select="@aduana"/>
  </xsl:template>
  <xsl:template match="cfdi:CuentaPredial">
    <xsl:value-of select="concat('|', normalize-space(@numero))"/>
  </xsl:template>
  <xsl:template match="cfdi:Impuestos">
    <xsl:apply-templates select="cfdi:Retenciones/cfdi:Retencion"/>
    <xsl:apply-templates select="@totalImpuestosRetenidos"/>
    <xsl:apply-templates select="cfdi:Traslados/cfdi:Traslado"/>
    <xsl:apply-templates select="@totalImpuestosTrasladados"/>
  </xsl:template>
  <xsl:template match="cfdi:Retencion">
    <xsl:value-of select="concat('|', normalize-space(@impuesto))"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
  </xsl:template>
  <xsl:template match="cfdi:Traslado">
    <xsl:value-of select="concat('|', normalize-space(@impuesto))"/>
    <xsl:value-of select="concat('|', normalize-space(@tasa))"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
  </xsl:template>
  <xsl:template match="nomina:Nomina">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:apply-templates select="@RegistroPatronal"/>
    <xsl:value-of select="concat('|', normalize-space(@NumEmpleado))"/>
    <xsl:value-of select="concat('|', normalize-space(@CURP))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoRegimen))"/>
    <xsl:apply-templates select="@NumSeguridadSocial"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaInicialPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaFinalPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumDiasPagados))"/>
    <xsl:apply-templates select="@Departamento"/>
    <xsl:apply-templates select="@CLABE"/>
    <xsl:apply-templates select="@Banco"/>
    <xsl:apply-templates select="@FechaInicioRelLaboral"/>
    <xsl:apply-templates select="@Antiguedad"/>
    <xsl:apply-templates select="@Puesto"/>
    <xsl:apply-templates select="@TipoContrato"/>
    <xsl:apply-templates select="@TipoJornada"/>
    <xsl:value-of select="concat('|', normalize-space(@PeriodicidadPago))"/>
    <xsl:apply-templates select="@SalarioBaseCotApor"/>
    <xsl:apply-templates select="@RiesgoPuesto"/>
    <xsl:apply-templates select="@SalarioDiarioIntegrado"/>
    <xsl:apply-templates select="nomina:Percepciones"/>
    <xsl:apply-templates select="nomina:Deducciones"/>
    <xsl:apply-templates select="nomina:Incapacidades/nomina:Incapacidad"/>
    <xsl:apply-templates select="nomina:HorasExtras/nomina:HorasExtra"/>
  </xsl:template>
  <xsl:template match="nomina:Percepciones|nomina:Deducciones">
    <xsl:value-of select="concat('|', normalize-space(@TotalGravado))"/>
    <xsl:value-of select="concat('|', normalize-space(@TotalExento))"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="nomina:Percepcion">
    <xsl:value-of select="concat('|', normalize-space(@TipoPercepcion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Clave))"/>
    <xsl:value-of select="concat('|', normalize-space(@Concepto))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteGravado))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteExento))"/>
  </xsl:template>
  <xsl:template match="nomina:Deduccion">
    <xsl:value-of select="concat('|', normalize-space(@TipoDeduccion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Clave))"/>
    <xsl:value-of select="concat('|', normalize-space(@Concepto))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteGravado))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteExento))"/>
  </xsl:template>
  <xsl:template match="nomina:Incapacidad">
    <xsl:value-of select="concat('|', normalize-space(@DiasIncapacidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoIncapacidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@Descuento))"/>
  </xsl:template>
  <xsl:template match="nomina:HorasExtra">
    <xsl:value-of select="concat('|', normalize-space(@Dias))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoHoras))"/>
    <xsl:value-of select="concat('|', normalize-space(@HorasExtra))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImportePagado))"/>
  </xsl:template>
  <xsl:template match="nomina12:Nomina">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoNomina))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaInicialPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaFinalPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumDiasPagados))"/>
    <xsl:apply-templates select="@TotalPercepciones"/>
    <xsl:apply-templates select="@TotalDeducciones"/>
    <xsl:apply-templates select="@TotalOtrosPagos"/>
    <xsl:apply-templates select="nomina12:Emisor"/>
    <xsl:apply-templates select="nomina12:Receptor"/>
    <xsl:apply-templates select="nomina12:Percepciones"/>
    <xsl:apply-templates select="nomina12:Deducciones"/>
    <xsl:apply-templates select="nomina12:OtrosPagos/nomina12:OtroPago"/>
    <xsl:apply-templates select="nomina12:Incapacidades/nomina12:Incapacidad"/>
  </xsl:template>
  <xsl:template match="nomina12:Emisor">
    <xsl:apply-templates select="@Curp"/>
    <xsl:apply-templates select="@RegistroPatronal"/>
    <xsl:apply-templates select="@RfcPatronOrigen"/>
    <xsl:apply-templates select="nomina12:EntidadSNCF"/>
  </xsl:template>
  <xsl:template match="nomina12:EntidadSNCF">
    <xsl:value-of select="concat('|', normalize-space(@OrigenRecurso))"/>
    <xsl:apply-templates select="@MontoRecursoPropio"/>
  </xsl:template>
  <xsl:template match="nomina12:Receptor">
    <xsl:value-of select="concat('|', normalize-space(@Curp))"/>
    <xsl:apply-templates select="@NumSeguridadSocial"/>
    <xsl:apply-templates select="@FechaInicioRelLaboral"/>
    <xsl:apply-templates select="@Antigüedad"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoContrato))"/>
    <xsl:apply-templates select="@Sindicalizado"/>
    <xsl:apply-templates select="@TipoJornada"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoRegimen))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumEmpleado))"/>
    <xsl:apply-templates select="@Departamento"/>
    <xsl:apply-templates select="@Puesto"/>
    <xsl:apply-templates select="@RiesgoPuesto"/>
    <xsl:value-of select="concat('|', normalize-space(@PeriodicidadPago))"/>
    <xsl:apply-templates select="@Banco"/>
    <xsl:apply-templates select="@CuentaBancaria"/>
    <xsl:apply-templates select="@SalarioBaseCotApor"/>
    <xsl:apply-templates select="@SalarioDiarioIntegrado"/>
    <xsl:value-of select="concat('|', normalize-space(@ClaveEntFed))"/>
    <xsl:apply-templates select="nomina12:SubContratacion"/>
  </xsl:template>
  <xsl:template match="nomina12:SubContratacion">
    <xsl:value-of select="concat('|', normalize-space(@RfcLabora))"/>
    <xsl:value-of select="concat('|', normalize-space(@PorcentajeTiempo))"/>
  </xsl:template>
  <xsl:template match="nomina12:Percepciones">
    <xsl:apply-templates select="@TotalSueldos"/>
    <xsl:apply-templates select="@TotalSeparacionIndemnizacion"/>
    <xsl:apply-templates select="@TotalJubilacionPensionRetiro"/>
    <xsl:value-of select="concat('|', normalize-space(@TotalGravado))"/>
    <xsl:value-of select="concat('|', normalize-space(@TotalExento))"/>
    <xsl:apply-templates select="nomina12:Percepcion"/>
    <xsl:apply-templates select="nomina12:JubilacionPensionRetiro"/>
    <xsl:apply-templates select="nomina12:SeparacionIndemnizacion"/>
  </xsl:template>
  <xsl:template match="nomina12:Percepcion">
    <xsl:value-of select="concat('|', normalize-space(@TipoPercepcion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Clave))"/>
    <xsl:value-of select="concat('|', normalize-space(@Concepto))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteGravado))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImporteExento))"/>
    <xsl:apply-templates select="nomina12:AccionesOTitulos"/>
    <xsl:apply-templates select="nomina12:HorasExtra"/>
  </xsl:template>
  <xsl:template match="nomina12:AccionesOTitulos">
    <xsl:value-of select="concat('|', normalize-space(@ValorMercado))"/>
    <xsl:value-of select="concat('|', normalize-space(@PrecioAlOtorgarse))"/>
  </xsl:template>
  <xsl:template match="nomina12:HorasExtra">
    <xsl:value-of select="concat('|', normalize-space(@Dias))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoHoras))"/>
    <xsl:value-of select="concat('|', normalize-space(@HorasExtra))"/>
    <xsl:value-of select="concat('|', normalize-space(@ImportePagado))"/>
  </xsl:template>
  <xsl:template match="nomina12:JubilacionPensionRetiro">
    <xsl:apply-templates select="@TotalUnaExhibicion"/>
    <xsl:apply-templates select="@TotalParcialidad"/>
    <xsl:apply-templates select="@MontoDiario"/>
    <xsl:value-of select="concat('|', normalize-space(@IngresoAcumulable))"/>
    <xsl:value-of select="concat('|', normalize-space(@IngresoNoAcumulable))"/>
  </xsl:template>
  <xsl:template match="nomina12:SeparacionIndemnizacion">
    <xsl:value-of select="concat('|', normalize-space(@TotalPagado))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumAñosServicio))"/>
    <xsl:value-of select="concat('|', normalize-space(@UltimoSueldoMensOrd))"/>
    <xsl:value-of select="concat('|', normalize-space(@IngresoAcumulable))"/>
    <xsl:value-of select="concat('|', normalize-space(@IngresoNoAcumulable))"/>
  </xsl:template>
  <xsl:template match="nomina12:Deducciones">
    <xsl:apply-templates select="@TotalOtrasDeducciones"/>
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:apply-templates select="nomina12:Deduccion"/>
  </xsl:template>
  <xsl:template match="nomina12:Deduccion">
    <xsl:value-of select="concat('|', normalize-space(@TipoDeduccion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Clave))"/>
    <xsl:value-of select="concat('|', normalize-space(@Concepto))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
  </xsl:template>
  <xsl:template match="nomina12:OtroPago">
    <xsl:value-of select="concat('|', normalize-space(@TipoOtroPago))"/>
    <xsl:value-of select="concat('|', normalize-space(@Clave))"/>
    <xsl:value-of select="concat('|', normalize-space(@Concepto))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
    <xsl:apply-templates select="nomina12:SubsidioAlEmpleo"/>
    <xsl:apply-templates select="nomina12:CompensacionSaldosAFavor"/>
  </xsl:template>
  <xsl:template match="nomina12:SubsidioAlEmpleo">
    <xsl:value-of select="concat('|', normalize-space(@SubsidioCausado))"/>
  </xsl:template>
  <xsl:template match="nomina12:CompensacionSaldosAFavor">
    <xsl:value-of select="concat('|', normalize-space(@SaldoAFavor))"/>
    <xsl:value-of select="concat('|', normalize-space(@Año))"/>
    <xsl:value-of select="concat('|', normalize-space(@RemanenteSalFav))"/>
  </xsl:template>
  <xsl:template match="nomina12:Incapacidad">
    <xsl:value-of select="concat('|', normalize-space(@DiasIncapacidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoIncapacidad))"/>
    <xsl:apply-templates select="@ImporteMonetario"/>
  </xsl:template>
  <xsl:template match="aerolineas:Aerolineas">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@TUA))"/>
    <xsl:apply-templates select="aerolineas:OtrosCargos"/>
  </xsl:template>
  <xsl:template match="aerolineas:OtrosCargos">
    <xsl:value-of select="concat('|', normalize-space(@TotalCargos))"/>
    <xsl:apply-templates select="aerolineas:Cargo"/>
  </xsl:template>
  <xsl:template match="aerolineas:Cargo">
    <xsl:value-of select="concat('|', normalize-space(@CodigoCargo))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
  </xsl:template>
  <xsl:template match="tpe:TuristaPasajeroExtranjero">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@fechadeTransito))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipoTransito))"/>
    <xsl:apply-templates select="tpe:datosTransito"/>
  </xsl:template>
  <xsl:template match="tpe:datosTransito">
    <xsl:value-of select="concat('|', normalize-space(@Via))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoId))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumeroId))"/>
    <xsl:value-of select="concat('|', normalize-space(@Nacionalidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@EmpresaTransporte))"/>
    <xsl:apply-templates select="@IdTransporte"/>
  </xsl:template>
  <xsl:template match="divisas:Divisas">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipoOperacion))"/>
  </xsl:template>
  <xsl:template match="consumodecombustibles:ConsumoDeCombustibles">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipoOperacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@numeroDeCuenta))"/>
    <xsl:apply-templates select="@subTotal"/>
    <xsl:value-of select="concat('|', normalize-space(@total))"/>
    <xsl:apply-templates select="consumodecombustibles:Conceptos/consumodecombustibles:ConceptoConsumoDeCombustibles"/>
  </xsl:template>
  <xsl:template match="consumodecombustibles:ConceptoConsumoDeCombustibles">
    <xsl:value-of select="concat('|', normalize-space(@identificador))"/>
    <xsl:value-of select="concat('|', normalize-space(@fecha))"/>
    <xsl:value-of select="concat('|', normalize-space(@rfc))"/>
    <xsl:value-of select="concat('|', normalize-space(@claveEstacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@cantidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@nombreCombustible))"/>
    <xsl:value-of select="concat('|', normalize-space(@folioOperacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@valorUnitario))"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
    <xsl:apply-templates select="consumodecombustibles:Determinados/consumodecombustibles:Determinado"/>
  </xsl:template>
  <xsl:template match="consumodecombustibles:Determinado">
    <xsl:value-of select="concat('|', normalize-space(@impuesto))"/>
    <xsl:value-of select="concat('|', normalize-space(@tasa))"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
  </xsl:template>
  <xsl:template match="donat:Donatarias">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@noAutorizacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@fechaAutorizacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@leyenda))"/>
  </xsl:template>
  <xsl:template match="leyendasFisc:LeyendasFiscales">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:apply-templates select="leyendasFisc:Leyenda"/>
  </xsl:template>
  <xsl:template match="leyendasFisc:Leyenda">
    <xsl:apply-templates select="@disposicionFiscal"/>
    <xsl:apply-templates select="@norma"/>
    <xsl:value-of select="concat('|', normalize-space(@textoLeyenda))"/>
  </xsl:template>
  <xsl:template match="valesdedespensa:ValesDeDespensa">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipoOperacion))"/>
    <xsl:apply-templates select="@registroPatronal"/>
    <xsl:value-of select="concat('|', normalize-space(@numeroDeCuenta))"/>
    <xsl:value-of select="concat('|', normalize-space(@total))"/>
    <xsl:apply-templates select="valesdedespensa:Conceptos/valesdedespensa:Concepto"/>
  </xsl:template>
  <xsl:template match="valesdedespensa:Concepto">
    <xsl:value-of select="concat('|', normalize-space(@identificador))"/>
    <xsl:value-of select="concat('|', normalize-space(@fecha))"/>
    <xsl:value-of select="concat('|', normalize-space(@rfc))"/>
    <xsl:value-of select="concat('|', normalize-space(@curp))"/>
    <xsl:value-of select="concat('|', normalize-space(@nombre))"/>
    <xsl:apply-templates select="@numSeguridadSocial"/>
    <xsl:value-of select="concat('|', normalize-space(@importe))"/>
  </xsl:template>
  <xsl:template match="notariospublicos:NotariosPublicos">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:apply-templates select="notariospublicos:DescInmuebles/notariospublicos:DescInmueble"/>
    <xsl:apply-templates select="notariospublicos:DatosOperacion"/>
    <xsl:apply-templates select="notariospublicos:DatosNotario"/>
    <xsl:apply-templates select="notariospublicos:DatosEnajenante"/>
    <xsl:apply-templates select="notariospublicos:DatosAdquiriente"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DescInmueble">
    <xsl:value-of select="concat('|', normalize-space(@TipoInmueble))"/>
    <xsl:value-of select="concat('|', normalize-space(@Calle))"/>
    <xsl:apply-templates select="@NoExterior"/>
    <xsl:apply-templates select="@NoInterior"/>
    <xsl:apply-templates select="@Colonia"/>
    <xsl:apply-templates select="@Localidad"/>
    <xsl:apply-templates select="@Referencia"/>
    <xsl:value-of select="concat('|', normalize-space(@Municipio))"/>
    <xsl:value-of select="concat('|', normalize-space(@Estado))"/>
    <xsl:value-of select="concat('|', normalize-space(@Pais))"/>
    <xsl:value-of select="concat('|', normalize-space(@CodigoPostal))"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosOperacion">
    <xsl:value-of select="concat('|', normalize-space(@NumInstrumentoNotarial))"/>
    <xsl:value-of select="concat('|', normalize-space(@FechaInstNotarial))"/>
    <xsl:value-of select="concat('|', normalize-space(@MontoOperacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Subtotal))"/>
    <xsl:value-of select="concat('|', normalize-space(@IVA))"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosNotario">
    <xsl:value-of select="concat('|', normalize-space(@CURP))"/>
    <xsl:value-of select="concat('|', normalize-space(@NumNotaria))"/>
    <xsl:value-of select="concat('|', normalize-space(@EntidadFederativa))"/>
    <xsl:apply-templates select="@Adscripcion"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosEnajenante|notariospublicos:DatosAdquiriente">
    <xsl:value-of select="concat('|', normalize-space(@CoproSocConyugalE))"/>
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosUnEnajenante">
    <xsl:value-of select="concat('|', normalize-space(@Nombre))"/>
    <xsl:value-of select="concat('|', normalize-space(@ApellidoPaterno))"/>
    <xsl:apply-templates select="@ApellidoMaterno"/>
    <xsl:value-of select="concat('|', normalize-space(@RFC))"/>
    <xsl:value-of select="concat('|', normalize-space(@CURP))"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosUnAdquiriente">
    <xsl:value-of select="concat('|', normalize-space(@Nombre))"/>
    <xsl:apply-templates select="@ApellidoPaterno"/>
    <xsl:apply-templates select="@ApellidoMaterno"/>
    <xsl:value-of select="concat('|', normalize-space(@RFC))"/>
    <xsl:apply-templates select="@CURP"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosEnajenantesCopSC|notariospublicos:DatosAdquirientesCopSC">
    <xsl:apply-templates select="*"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosEnajenanteCopSC">
    <xsl:value-of select="concat('|', normalize-space(@Nombre))"/>
    <xsl:value-of select="concat('|', normalize-space(@ApellidoPaterno))"/>
    <xsl:apply-templates select="@ApellidoMaterno"/>
    <xsl:value-of select="concat('|', normalize-space(@RFC))"/>
    <xsl:value-of select="concat('|', normalize-space(@CURP))"/>
    <xsl:value-of select="concat('|', normalize-space(@Porcentaje))"/>
  </xsl:template>
  <xsl:template match="notariospublicos:DatosAdquirienteCopSC">
    <xsl:value-of select="concat('|', normalize-space(@Nombre))"/>
    <xsl:apply-templates select="@ApellidoPaterno"/>
    <xsl:apply-templates select="@ApellidoMaterno"/>
    <xsl:value-of select="concat('|', normalize-space(@RFC))"/>
    <xsl:apply-templates select="@CURP"/>
    <xsl:value-of select="concat('|', normalize-space(@Porcentaje))"/>
  </xsl:template>
  <xsl:template match="implocal:ImpuestosLocales">
    <xsl:value-of select="concat('|', normalize-space(@version))"/>
    <xsl:value-of select="concat('|', normalize-space(@TotaldeRetenciones))"/>
    <xsl:value-of select="concat('|', normalize-space(@TotaldeTraslados))"/>
    <xsl:apply-templates select="implocal:RetencionesLocales"/>
    <xsl:apply-templates select="implocal:TrasladosLocales"/>
  </xsl:template>
  <xsl:template match="implocal:RetencionesLocales">
    <xsl:value-of select="concat('|', normalize-space(@ImpLocRetenido))"/>
    <xsl:value-of select="concat('|', normalize-space(@TasadeRetencion))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
  </xsl:template>
  <xsl:template match="implocal:TrasladosLocales">
    <xsl:value-of select="concat('|', normalize-space(@ImpLocTrasladado))"/>
    <xsl:value-of select="concat('|', normalize-space(@TasadeTraslado))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
  </xsl:template>
  <xsl:template match="vehiculousado:VehiculoUsado">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@montoAdquisicion))"/>
    <xsl:value-of select="concat('|', normalize-space(@montoEnajenacion))"/>
    <xsl:value-of select="concat('|', normalize-space(@claveVehicular))"/>
    <xsl:value-of select="concat('|', normalize-space(@marca))"/>
    <xsl:value-of select="concat('|', normalize-space(@tipo))"/>
    <xsl:value-of select="concat('|', normalize-space(@modelo))"/>
    <xsl:apply-templates select="@numeroMotor"/>
    <xsl:apply-templates select="@numeroSerie"/>
    <xsl:apply-templates select="@NIV"/>
    <xsl:value-of select="concat('|', normalize-space(@valor))"/>
    <xsl:apply-templates select="vehiculousado:InformacionAduanera"/>
  </xsl:template>
  <xsl:template match="vehiculousado:InformacionAduanera">
    <xsl:value-of select="concat('|', normalize-space(@numero))"/>
    <xsl:value-of select="concat('|', normalize-space(@fecha))"/>
    <xsl:apply-templates select="@aduana"/>
  </xsl:template>
  <xsl:template match="registrofiscal:CFDIRegistroFiscal">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@Folio))"/>
  </xsl:template>
  <xsl:template match="detallista:detallista">
    <xsl:value-of select="concat('|', normalize-space(@documentStructureVersion))"/>
    <xsl:for-each select="detallista:orderIdentification/detallista:referenceIdentification">|<xsl:value-of select="normalize-space(.)"/></xsl:for-each>
    <xsl:for-each select="detallista:orderIdentification/detallista:ReferenceDate">|<xsl:value-of select="normalize-space(.)"/></xsl:for-each>
    <xsl:value-of select="concat('|', normalize-space(detallista:buyer/detallista:gln))"/>
    <xsl:value-of select="concat('|', normalize-space(detallista:seller/detallista:gln))"/>
    <xsl:value-of select="concat('|', normalize-space(detallista:seller/detallista:alternatePartyIdentification))"/>
    <xsl:value-of select="concat('|', normalize-space(detallista:totalAmount/detallista:Amount))"/>
    <xsl:for-each select="detallista:TotalAllowanceCharge/detallista:specialServicesType">|<xsl:value-of select="normalize-space(.)"/></xsl:for-each>
    <xsl:for-each select="detallista:TotalAllowanceCharge/detallista:Amount">|<xsl:value-of select="normalize-space(.)"/></xsl:for-each>
  </xsl:template>
  <xsl:template match="ine:INE">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoProceso))"/>
    <xsl:apply-templates select="@TipoComite"/>
    <xsl:apply-templates select="@IdContabilidad"/>
    <xsl:apply-templates select="ine:Entidad"/>
  </xsl:template>
  <xsl:template match="ine:Entidad">
    <xsl:value-of select="concat('|', normalize-space(@ClaveEntidad))"/>
    <xsl:apply-templates select="@Ambito"/>
    <xsl:apply-templates select="ine:Contabilidad"/>
  </xsl:template>
  <xsl:template match="ine:Contabilidad">
    <xsl:value-of select="concat('|', normalize-space(@IdContabilidad))"/>
  </xsl:template>
  <xsl:template match="cce:ComercioExterior">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoOperacion))"/>
    <xsl:apply-templates select="@ClaveDePedimento"/>
    <xsl:apply-templates select="@CertificadoOrigen"/>
    <xsl:apply-templates select="@NumCertificadoOrigen"/>
    <xsl:apply-templates select="@NumeroExportadorConfiable"/>
    <xsl:apply-templates select="@Incoterm"/>
    <xsl:apply-templates select="@Subdivision"/>
    <xsl:apply-templates select="@Observaciones"/>
    <xsl:apply-templates select="@TipoCambioUSD"/>
    <xsl:apply-templates select="@TotalUSD"/>
    <xsl:apply-templates select="cce:Emisor"/>
    <xsl:apply-templates select="cce:Receptor"/>
    <xsl:apply-templates select="cce:Destinatario"/>
    <xsl:apply-templates select="cce:Mercancias/cce:Mercancia"/>
  </xsl:template>
  <xsl:template match="cce:Emisor">
    <xsl:apply-templates select="@Curp"/>
  </xsl:template>
  <xsl:template match="cce:Receptor">
    <xsl:apply-templates select="@Curp"/>
    <xsl:value-of select="concat('|', normalize-space(@NumRegIdTrib))"/>
  </xsl:template>
  <xsl:template match="cce:Destinatario">
    <xsl:apply-templates select="@NumRegIdTrib"/>
    <xsl:apply-templates select="@Rfc"/>
    <xsl:apply-templates select="@Curp"/>
    <xsl:apply-templates select="@Nombre"/>
    <xsl:apply-templates select="cce:Domicilio"/>
  </xsl:template>
  <xsl:template match="cce:Domicilio">
    <xsl:value-of select="concat('|', normalize-space(@Calle))"/>
    <xsl:apply-templates select="@NumeroExterior"/>
    <xsl:apply-templates select="@NumeroInterior"/>
    <xsl:apply-templates select="@Colonia"/>
    <xsl:apply-templates select="@Localidad"/>
    <xsl:apply-templates select="@Referencia"/>
    <xsl:apply-templates select="@Municipio"/>
    <xsl:value-of select="concat('|', normalize-space(@Estado))"/>
    <xsl:value-of select="concat('|', normalize-space(@Pais))"/>
    <xsl:value-of select="concat('|', normalize-space(@CodigoPostal))"/>
  </xsl:template>
  <xsl:template match="cce:Mercancia">
    <xsl:value-of select="concat('|', normalize-space(@NoIdentificacion))"/>
    <xsl:apply-templates select="@FraccionArancelaria"/>
    <xsl:apply-templates select="@CantidadAduana"/>
    <xsl:apply-templates select="@UnidadAduana"/>
    <xsl:apply-templates select="@ValorUnitarioAduana"/>
    <xsl:value-of select="concat('|', normalize-space(@ValorDolares))"/>
    <xsl:apply-templates select="cce:DescripcionesEspecificas"/>
  </xsl:template>
  <xsl:template match="cce:DescripcionesEspecificas">
    <xsl:value-of select="concat('|', normalize-space(@Marca))"/>
    <xsl:apply-templates select="@Modelo"/>
    <xsl:apply-templates select="@SubModelo"/>
    <xsl:apply-templates select="@NumeroSerie"/>
  </xsl:template>
</xsl:stylesheet>
