<?xml version="1.0" encoding="UTF-8"?>
<!-- Cadena original del CFDI 3.3 (Anexo 20 del SAT) con los complementos que escribe CYVEVIK.
     Requerido: |valor (aunque falte); opcional: |valor sólo si existe; espacios normalizados.
     Resources.cadenaoriginal_3_3 añade al final las plantillas de la XSLT 3.2 de RENRIREX (la raíz,
     @*, Nómina 1.2, INE y los demás complementos que comparten ambas versiones); las de cfdi:* de
     aquí llevan priority="1" y prevalecen sobre las del 3.2. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:cfdi="http://www.sat.gob.mx/cfd/3" xmlns:nomina="http://www.sat.gob.mx/nomina" xmlns:nomina12="http://www.sat.gob.mx/nomina12" xmlns:aerolineas="http://www.sat.gob.mx/aerolineas" xmlns:tpe="http://www.sat.gob.mx/TuristaPasajeroExtranjero" xmlns:divisas="http://www.sat.gob.mx/divisas" xmlns:consumodecombustibles="http://www.sat.gob.mx/consumodecombustibles" xmlns:donat="http://www.sat.gob.mx/donat" xmlns:leyendasFisc="http://www.sat.gob.mx/leyendasFiscales" xmlns:valesdedespensa="http://www.sat.gob.mx/valesdedespensa" xmlns:notariospublicos="http://www.sat.gob.mx/notariospublicos" xmlns:implocal="http://www.sat.gob.mx/implocal" xmlns:vehiculousado="http://www.sat.gob.mx/vehiculousado" xmlns:registrofiscal="http://www.sat.gob.mx/registrofiscal" xmlns:detallista="http://www.sat.gob.mx/detallista" xmlns:ine="http://www.sat.gob.mx/ine" xmlns:cce="http://www.sat.gob.mx/ComercioExterior"
  xmlns:pago10="http://www.sat.gob.mx/Pagos" xmlns:ecc11="http://www.sat.gob.mx/EstadoDeCuentaCombustible" xmlns:cce11="http://www.sat.gob.mx/ComercioExterior11">
  <xsl:output method="text" version="1.0" encoding="UTF-8" indent="no"/>
  <xsl:template match="cfdi:Comprobante" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:apply-templates select="@Serie"/>
    <xsl:apply-templates select="@Folio"/>
    <xsl:value-of select="concat('|', normalize-space(@Fecha))"/>
    <xsl:apply-templates select="@FormaPago"/>
    <xsl:value-of select="concat('|', normalize-space(@NoCertificado))"/>
    <xsl:apply-templates select="@CondicionesDePago"/>
    <xsl:value-of select="concat('|', normalize-space(@SubTotal))"/>
    <xsl:apply-templates select="@Descuento"/>
    <xsl:value-of select="concat('|', normalize-space(@Moneda))"/>
    <xsl:apply-templates select="@TipoCambio"/>
    <xsl:value-of select="concat('|', normalize-space(@Total))"/>
    <xsl:value-of select="concat('|', normalize-space(@TipoDeComprobante))"/>
    <xsl:apply-templates select="@MetodoPago"/>
    <xsl:value-of select="concat('|', normalize-space(@LugarExpedicion))"/>
    <xsl:apply-templates select="@Confirmacion"/>
    <xsl:apply-templates select="cfdi:CfdiRelacionados"/>
    <xsl:apply-templates select="cfdi:Emisor"/>
    <xsl:apply-templates select="cfdi:Receptor"/>
    <xsl:apply-templates select="cfdi:Conceptos/cfdi:Concepto"/>
    <xsl:apply-templates select="cfdi:Impuestos"/>
    <xsl:apply-templates select="cfdi:Complemento/*"/>
  </xsl:template>
  <xsl:template match="cfdi:CfdiRelacionados">
    <xsl:value-of select="concat('|', normalize-space(@TipoRelacion))"/>
    <xsl:for-each select="cfdi:CfdiRelacionado">
      <xsl:value-of select="concat('|', normalize-space(@UUID))"/>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="cfdi:Emisor" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@Rfc))"/>
    <xsl:apply-templates select="@Nombre"/>
    <xsl:value-of select="concat('|', normalize-space(@RegimenFiscal))"/>
  </xsl:template>
  <xsl:template match="cfdi:Receptor" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@Rfc))"/>
    <xsl:apply-templates select="@Nombre"/>
    <xsl:apply-templates select="@ResidenciaFiscal"/>
    <xsl:apply-templates select="@NumRegIdTrib"/>
    <xsl:value-of select="concat('|', normalize-space(@UsoCFDI))"/>
  </xsl:template>
  <xsl:template match="cfdi:Concepto" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@ClaveProdServ))"/>
    <xsl:apply-templates select="@NoIdentificacion"/>
    <xsl:value-of select="concat('|', normalize-space(@Cantidad))"/>
    <xsl:value-of select="concat('|', normalize-space(@ClaveUnidad))"/>
    <xsl:apply-templates select="@Unidad"/>
    <xsl:value-of select="concat('|', normalize-space(@Descripcion))"/>
    <xsl:value-of select="concat('|', normalize-space(@ValorUnitario))"/>
    <xsl:value-of select="concat('|', normalize-space(@Importe))"/>
    <xsl:apply-templates select="@Descuento"/>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado">
      <xsl:value-of select="concat('|', normalize-space(@Base), '|', normalize-space(@Impuesto), '|', normalize-space(@TipoFactor))"/>
      <xsl:apply-templates select="@TasaOCuota"/>
      <xsl:apply-templates select="@Importe"/>
    </xsl:for-each>
    <xsl:for-each select="cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion">
      <xsl:value-of select="concat('|', normalize-space(@Base), '|', normalize-space(@Impuesto), '|', normalize-space(@TipoFactor), '|', normalize-space(@TasaOCuota), '|', normalize-space(@Importe))"/>
    </xsl:for-each>
    <xsl:apply-templates select="cfdi:InformacionAduanera"/>
    <xsl:apply-templates select="cfdi:CuentaPredial"/>
    <xsl:apply-templates select="cfdi:ComplementoConcepto/*"/>
    <xsl:for-each select="cfdi:Parte">
      <xsl:value-of select="concat('|', normalize-space(@ClaveProdServ))"/>
      <xsl:apply-templates select="@NoIdentificacion"/>
      <xsl:value-of select="concat('|', normalize-space(@Cantidad))"/>
      <xsl:apply-templates select="@Unidad"/>
      <xsl:value-of select="concat('|', normalize-space(@Descripcion))"/>
      <xsl:apply-templates select="@ValorUnitario"/>
      <xsl:apply-templates select="@Importe"/>
      <xsl:apply-templates select="cfdi:InformacionAduanera"/>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="cfdi:InformacionAduanera" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@NumeroPedimento))"/>
  </xsl:template>
  <xsl:template match="cfdi:CuentaPredial" priority="1">
    <xsl:value-of select="concat('|', normalize-space(@Numero))"/>
  </xsl:template>
  <xsl:template match="cfdi:Impuestos" priority="1">
    <xsl:for-each select="cfdi:Retenciones/cfdi:Retencion">
      <xsl:value-of select="concat('|', normalize-space(@Impuesto), '|', normalize-space(@Importe))"/>
    </xsl:for-each>
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:for-each select="cfdi:Traslados/cfdi:Traslado">
      <xsl:value-of select="concat('|', normalize-space(@Impuesto), '|', normalize-space(@TipoFactor), '|', normalize-space(@TasaOCuota), '|', normalize-space(@Importe))"/>
    </xsl:for-each>
    <xsl:apply-templates select="@TotalImpuestosTrasladados"/>
  </xsl:template>
  <xsl:template match="pago10:Pagos">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:apply-templates select="pago10:Pago"/>
  </xsl:template>
  <xsl:template match="pago10:Pago">
    <xsl:value-of select="concat('|', normalize-space(@FechaPago), '|', normalize-space(@FormaDePagoP), '|', normalize-space(@MonedaP))"/>
    <xsl:apply-templates select="@TipoCambioP"/>
    <xsl:value-of select="concat('|', normalize-space(@Monto))"/>
    <xsl:apply-templates select="@NumOperacion"/>
    <xsl:apply-templates select="@RfcEmisorCtaOrd"/>
    <xsl:apply-templates select="@NomBancoOrdExt"/>
    <xsl:apply-templates select="@CtaOrdenante"/>
    <xsl:apply-templates select="@RfcEmisorCtaBen"/>
    <xsl:apply-templates select="@CtaBeneficiario"/>
    <xsl:apply-templates select="@TipoCadPago"/>
    <xsl:apply-templates select="@CertPago"/>
    <xsl:apply-templates select="@CadPago"/>
    <xsl:apply-templates select="@SelloPago"/>
    <xsl:apply-templates select="pago10:DoctoRelacionado"/>
    <xsl:apply-templates select="pago10:Impuestos"/>
  </xsl:template>
  <xsl:template match="pago10:DoctoRelacionado">
    <xsl:value-of select="concat('|', normalize-space(@IdDocumento))"/>
    <xsl:apply-templates select="@Serie"/>
    <xsl:apply-templates select="@Folio"/>
    <xsl:value-of select="concat('|', normalize-space(@MonedaDR))"/>
    <xsl:apply-templates select="@TipoCambioDR"/>
    <xsl:value-of select="concat('|', normalize-space(@MetodoDePagoDR))"/>
    <xsl:apply-templates select="@NumParcialidad"/>
    <xsl:apply-templates select="@ImpSaldoAnt"/>
    <xsl:apply-templates select="@ImpPagado"/>
    <xsl:apply-templates select="@ImpSaldoInsoluto"/>
  </xsl:template>
  <xsl:template match="pago10:Impuestos">
    <xsl:apply-templates select="@TotalImpuestosRetenidos"/>
    <xsl:apply-templates select="@TotalImpuestosTrasladados"/>
    <xsl:for-each select="pago10:Retenciones/pago10:Retencion">
      <xsl:value-of select="concat('|', normalize-space(@Impuesto), '|', normalize-space(@Importe))"/>
    </xsl:for-each>
    <xsl:for-each select="pago10:Traslados/pago10:Traslado">
      <xsl:value-of select="concat('|', normalize-space(@Impuesto), '|', normalize-space(@TipoFactor), '|', normalize-space(@TasaOCuota), '|', normalize-space(@Importe))"/>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="ecc11:EstadoDeCuentaCombustible">
    <xsl:value-of select="concat('|', normalize-space(@Version), '|', normalize-space(@TipoOperacion), '|', normalize-space(@NumeroDeCuenta))"/>
    <xsl:apply-templates select="@SubTotal"/>
    <xsl:value-of select="concat('|', normalize-space(@Total))"/>
    <xsl:for-each select="ecc11:Conceptos/ecc11:ConceptoEstadoDeCuentaCombustible">
      <xsl:value-of select="concat('|', normalize-space(@Identificador), '|', normalize-space(@Fecha), '|', normalize-space(@Rfc), '|', normalize-space(@ClaveEstacion), '|', normalize-space(@Cantidad), '|', normalize-space(@TipoCombustible))"/>
      <xsl:apply-templates select="@Unidad"/>
      <xsl:value-of select="concat('|', normalize-space(@NombreCombustible), '|', normalize-space(@FolioOperacion), '|', normalize-space(@ValorUnitario), '|', normalize-space(@Importe))"/>
      <xsl:for-each select="ecc11:Traslados/ecc11:Traslado">
        <xsl:value-of select="concat('|', normalize-space(@Impuesto), '|', normalize-space(@TasaOCuota), '|', normalize-space(@Importe))"/>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="cce11:ComercioExterior">
    <xsl:value-of select="concat('|', normalize-space(@Version))"/>
    <xsl:apply-templates select="@MotivoTraslado"/>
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
    <xsl:for-each select="cce11:Emisor">
      <xsl:apply-templates select="@Curp"/>
      <xsl:apply-templates select="cce11:Domicilio"/>
    </xsl:for-each>
    <xsl:for-each select="cce11:Propietario">
      <xsl:value-of select="concat('|', normalize-space(@NumRegIdTrib), '|', normalize-space(@ResidenciaFiscal))"/>
    </xsl:for-each>
    <xsl:for-each select="cce11:Receptor">
      <xsl:apply-templates select="@NumRegIdTrib"/>
      <xsl:apply-templates select="cce11:Domicilio"/>
    </xsl:for-each>
    <xsl:for-each select="cce11:Destinatario">
      <xsl:apply-templates select="@NumRegIdTrib"/>
      <xsl:apply-templates select="@Nombre"/>
      <xsl:apply-templates select="cce11:Domicilio"/>
    </xsl:for-each>
    <xsl:for-each select="cce11:Mercancias/cce11:Mercancia">
      <xsl:value-of select="concat('|', normalize-space(@NoIdentificacion))"/>
      <xsl:apply-templates select="@FraccionArancelaria"/>
      <xsl:apply-templates select="@CantidadAduana"/>
      <xsl:apply-templates select="@UnidadAduana"/>
      <xsl:apply-templates select="@ValorUnitarioAduana"/>
      <xsl:value-of select="concat('|', normalize-space(@ValorDolares))"/>
      <xsl:for-each select="cce11:DescripcionesEspecificas">
        <xsl:value-of select="concat('|', normalize-space(@Marca))"/>
        <xsl:apply-templates select="@Modelo"/>
        <xsl:apply-templates select="@SubModelo"/>
        <xsl:apply-templates select="@NumeroSerie"/>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="cce11:Domicilio">
    <xsl:value-of select="concat('|', normalize-space(@Calle))"/>
    <xsl:apply-templates select="@NumeroExterior"/>
    <xsl:apply-templates select="@NumeroInterior"/>
    <xsl:apply-templates select="@Colonia"/>
    <xsl:apply-templates select="@Localidad"/>
    <xsl:apply-templates select="@Referencia"/>
    <xsl:apply-templates select="@Municipio"/>
    <xsl:value-of select="concat('|', normalize-space(@Estado), '|', normalize-space(@Pais), '|', normalize-space(@CodigoPostal))"/>
  </xsl:template>
</xsl:stylesheet>
