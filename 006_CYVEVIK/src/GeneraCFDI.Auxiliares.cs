/*
 * Validates tax identifiers, postal codes and UUIDs with patterns, checks that a certificate and
 * private key belong together, loads certificate data, and closes nested nodes of the CFDI XML
 * document as it is written. Failures are reported through the shared _codigoError and
 * _mensajeError fields, so callers check those, or the returned bool, after each call. The XML
 * helpers rely on the _agregado flags and on _nodoAnterior, which record which elements are still
 * open in _xmlWrite. Each WriteEndElement closes the innermost open element, so nodes must be
 * closed from the inside out. The Base64 and Addenda helpers move the Addenda aside before the XML
 * is processed and put it back afterwards.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace CYVEVIK
{
  public partial class GeneraCFDI
  {
    //==============================================================================================

    // Validaciones

    private bool rfcValido(string RFC)
    {
      // Three or four letters (Ñ and & allowed), a six-digit date with the month's first digit 0-1
      // and the day's 0-3, two alphanumerics, then a digit or 'A'. For example "ABC680524P76"
      // matches: ABC, 68, 05, 24, P, 7, 6.
      String RFCConPatron = "^[A-ZÑ&]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9A]$";
      Regex reRFC = new Regex(RFCConPatron);
      // A null RFC makes IsMatch throw ArgumentNullException rather than return false.
      if (reRFC.IsMatch(RFC))
      { return true; }
      else
      { return false; }
    }
    private bool CPValido(string CP)
    {
      // Only the length is checked, so "06600" and "ABCDE" both pass. A null value throws
      // NullReferenceException.
      if (CP.Length.Equals(5))
      { return true; }
      else { return false; }
    }

    private bool curpValida(string CURP)
    {
      // The pattern has 18 positions: letter, vowel or X, two letters, six date digits, M or H,
      // two letters, three consonants, an alphanumeric and a digit. It is anchored only at the
      // start, so text after the 18th character does not stop a match.
      String CURPConPatron = "^[A-ZÑ&][A,E,I,O,U,X][A-ZÑ&]{2}[0-9]{2}[0-1][0-9][0-3][0-9][M,H][A-Z]{2}[B,C,D,F,G,H,J,K,L,M,N,Ñ,P,Q,R,S,T,V,W,X,Y,Z]{3}[0-9,A-Z][0-9]";
      Regex reCURP = new Regex(CURPConPatron);
      if (reCURP.IsMatch(CURP))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    private bool uuidValido(string uuid)
    {
      // The pattern has no anchors, so any substring in the 8-4-4-4-12 hexadecimal shape is enough
      // for a match, in either letter case.
      String regUUID = "[a-f0-9A-F]{8}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{12}";
      Regex reUUID = new Regex(regUUID);
      if (reUUID.IsMatch(uuid)) return true;
      else return false;

    }

    /// <summary>
    /// Checks run in a fixed order (certificate file, key file, empty password) and the first
    /// failure stops the method. Every failure sets code 508. A null password passes the "" check
    /// and goes on to the key load.
    /// </summary>
    private bool validaCertKeyArchivo(string rutaCertificado, string rutaLlave, string claveLlave)
    {
      if(System.IO.File.Exists(rutaCertificado) == false)
      {
        _codigoError = 508;
        _mensajeError = "Error al validar la correspondencia entre Cert y Key: No existe el archivo certificado";        
        return false;
      }
      else if (System.IO.File.Exists(rutaLlave) == false)
      {
        _codigoError = 508;
        _mensajeError = "Error al validar la correspondencia entre Cert y Key: No existe el archivo llave";
        return false;
      }
      else if(claveLlave == "")
      {
        _codigoError = 508;
        _mensajeError = "Error al validar la correspondencia entre Cert y Key: La clave no puede ser vacía";
        return false;
      }
      else
      {
        string CertB64;
        string KeyB64;
        try
        {
          // Both files are read as raw bytes and re-encoded as Base64 because validaCertKey only
          // accepts Base64 input. A read error, such as a locked file, is caught and also reported
          // as 508.
          byte[] bytesCert = System.IO.File.ReadAllBytes(rutaCertificado);
          CertB64 = Convert.ToBase64String(bytesCert);

          byte[] bytesKey = System.IO.File.ReadAllBytes(rutaLlave);
          KeyB64 = Convert.ToBase64String(bytesKey);
        }
        catch(Exception ex)
        {
          _codigoError = 508;
          _mensajeError = "Error al validar la correspondencia entre Cert y Key: " + ex.Message;
          return false;
        }

        return validaCertKey(CertB64, KeyB64, claveLlave);

      }
    }

    /// <summary>
    /// RVCertificados reports problems through MensajeDeError, where an empty string means success.
    /// The key is loaded first and checked before it is attached to the certificate. A failure
    /// after cargarLlavePrivada is reported as a mismatch between key and certificate.
    /// </summary>
    private bool validaCertKey(string CertB64, string KeyB64, string ClaveLlave)
    {
      RVCertificados.Certificado cert = new RVCertificados.Certificado();
      RVCertificados.LlavePrivada llave = new RVCertificados.LlavePrivada();

      cert.cargarCertificadoDeB64(CertB64);
      llave.cargarLlaveDeB64(KeyB64, ClaveLlave);

      if (llave.MensajeDeError != "")
      {
        _codigoError = 508;
        _mensajeError = "Error al validar la correspondencia entre Cert y Key: La clave de la llave privada es inválida";
        return false;
      }
      else
      {
        cert.cargarLlavePrivada(llave);

        if (cert.MensajeDeError != "")
        {
          _codigoError = 508;
          _mensajeError = "Error al validar la correspondencia entre Cert y Key: No hay correspondencia entre la llave privada y el certificado";
          return false;
        }
        else return true;
      }
    }

    /// <summary>
    /// The method returns nothing. Callers learn the result from _codigoError (503 on failure), or
    /// from _noCert and _base64Cert, which are set only when the certificate is within its validity
    /// period.
    /// </summary>
    private void validaCertificado(string certibase64)
    {
      X509Certificate2 x509;
      byte[] bytesCertificado;
      string noCertificado = string.Empty;
      DateTime dteFechaEmisionCert;
      DateTime dteFechaExpiracionCert;

      try
      {
        // Invalid Base64 or bytes that are not a certificate both end up in this catch, with code
        // 503 and the exception text.
        bytesCertificado = Convert.FromBase64String(certibase64);
        x509 = new X509Certificate2(bytesCertificado);
      }
      catch (Exception ex)
      {
        _codigoError = 503;
        _mensajeError = "Error al leer el certificado: " + ex.Message;
        return;
      }

      // Verifica si el certificado no ha expirado
      dteFechaEmisionCert = DateTime.Parse(x509.GetEffectiveDateString());
      // Both dates come from strings in local time and are parsed with the current culture, then
      // compared with DateTime.Now.
      dteFechaExpiracionCert = DateTime.Parse(x509.GetExpirationDateString());

      if (dteFechaExpiracionCert < DateTime.Now)
      {
        _codigoError = 503;
        _mensajeError = "Error al leer el certificado: El certificado ha caducado";
        return;
      }
      else if (dteFechaEmisionCert > DateTime.Now)
      {
        _codigoError = 503;
        // This branch does not return, but nothing follows the if chain, so the method still ends
        // without setting _noCert.
        _mensajeError = "Error al leer el certificado: El certificado todavía no está vigente";
      }
      else
      {
        noCertificado = "";
        // The serial string is hex, two characters per byte. Taking the character at every odd
        // index keeps the second digit of each pair, so "3230" becomes "20".
        for (int x = 1; x < x509.GetSerialNumberString().Length; x += 2)
        { noCertificado += x509.GetSerialNumberString().Substring(x, 1); }

        _noCert = noCertificado;
        // The certificate is stored again as Base64 of its DER bytes from GetRawCertData. This is
        // not the original input string.
        _base64Cert = Convert.ToBase64String(x509.GetRawCertData());
        x509 = null;
        noCertificado = null;

        // RECOMENDABLE para liberar memoria una vez se ha cargado el cert
        GC.Collect();
      }
    }

    /// <summary>
    /// Decimales 1 through 6 pick a fixed number of places. Any other value, including 0 or a
    /// negative number, falls back to two. For example (1234.5, 4) gives "1234.5000" and (7, 0)
    /// gives "7.00". The decimal separator follows the current culture.
    /// </summary>
    private string FormatoNumero(double numero, int Decimales)
    {
      switch (Decimales)
      {
        case 1:
          return string.Format("{0:0.0}", numero);
        case 2:
          return string.Format("{0:0.00}", numero);
        case 3:
          return string.Format("{0:0.000}", numero);
        case 4:
          return string.Format("{0:0.0000}", numero);
        case 5:
          return string.Format("{0:0.00000}", numero);
        case 6:
          return string.Format("{0:0.000000}", numero);
        default:
          return string.Format("{0:0.00}", numero);
      }
    }




    //==============================================================================================

    // Summary:
    //     Cerrar los nodos menores en caso de que no hayan sido cerrados.
    private void cerrarNodo(String nodo)
    {
      // Each _agregado flag marks an element still open in _xmlWrite. A case closes its children
      // first, often by calling cerrarNodo on a child case, then writes its own end element and
      // clears its flag. Because WriteEndElement closes the innermost element, this inside-out
      // order keeps the tags nested correctly. Names not listed in the switch do nothing.
      switch (nodo)
      {
        // Conceptos
        case "conceptos":
          // _agregadoConceptos is not cleared here, so a second call with "conceptos" writes
          // another end element.
          if (_agregadoConceptos)
          {
            if (_agregadoConcepto)
            {
              cerrarNodo("concepto");
            }
            _xmlWrite.WriteEndElement();
          }
          else
          {
            // Code 304 is set when Conceptos was never opened, and no element is closed.
            _codigoError = 304;
            _mensajeError = "Debe agregar el nodo de Conceptos antes de empezar con Impuestos";
            return;
          }
          break;

        // Concepto
        case "concepto":
          if (_agregadoConcepto)
          {
            // A concept's complement holds the third-party data, so terceros is closed before the
            // complement, and the complement before the concept.
            if (_agregadoComplementoConcepto)
            {
              cerrarNodo("terceros");
              _xmlWrite.WriteEndElement();
              _agregadoComplementoConcepto = false;
            }
            _xmlWrite.WriteEndElement();
            _agregadoConcepto = false;
          }
          break;
        case "terceros":
          if (_agregadoTerceros)
          {
            cerrarNodo("impuestosTerceros");
            _xmlWrite.WriteEndElement();
            _agregadoTerceros = false;
          }
          break;
        case "impuestosTerceros":
          if (_agregadoImpuestosTerceros)
          {
            cerrarNodo("nodosImpuestosTerceros");
            _xmlWrite.WriteEndElement();
            _agregadoImpuestosTerceros = false;
          }
          break;
        case "nodosImpuestosTerceros":
          if (_agregadoRetencionesTerceros)
          {
            _xmlWrite.WriteEndElement();
            _agregadoRetencionesTerceros = false;
          }
          if (_agregadoTrasladosTerceros)
          {
            _xmlWrite.WriteEndElement();
            _agregadoTrasladosTerceros = false;
          }
          break;

        // Impuestos:
        case "impuestos":
          if (_agregadoImpuestos)
          {
            cerrarNodo("nodosImpuestos");

            _xmlWrite.WriteEndElement();
            _agregadoImpuestos = false;
          }
          else
          {
            // When no Impuestos element is open, the depth to close is taken from the last node
            // written instead: two levels after a Concepto, four after a concept tax entry.
            if (_nodoAnterior == "Concepto")
            {
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
            }

            if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
            {
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
            }
          }
          break;
        case "nodosImpuestos":
          // Retenciones and Traslados each count as one open level and are closed in this order.
          // If both flags are set, two end elements are written.
          if (_agregadoRetenciones)
          {
            _xmlWrite.WriteEndElement();
            _agregadoRetenciones = false;
          }

          if (_agregadoTraslados)
          {
            _xmlWrite.WriteEndElement();
            _agregadoTraslados = false;
          }
          break;

        case "complemento":
          if (_agregadoComplemento)
          { cerrarNodo("nodosComplemento"); _xmlWrite.WriteEndElement(); }
          break;

        case "nodosComplemento":
          {
            // Payroll complements are closed first. Each following complement block closes only
            // when its flag is set.
            cerrarNodo("nomina");
            cerrarNodo("nomina12");

            // Aerolineas
            if (_agregadoAerolineas)
            {
              if (_agregadoOtrosCargos)
              {
                _xmlWrite.WriteEndElement();
                _agregadoOtrosCargos = false;
              }
              _xmlWrite.WriteEndElement();
              _agregadoAerolineas = false;
            }

            // Turista pasajero extranjero
            if (_agregadoTurista)
            {
              // Only one end element is written for the Turista block, and _agregadoDatosTransito
              // keeps its value. Without DatosTransito, code 318 is set and the method returns, so
              // every complement after this point stays open with its flag set.
              if (_agregadoDatosTransito)
              {
                _xmlWrite.WriteEndElement();
                _agregadoTurista = false;
              }
              else
              {
                _codigoError = 318;
                _mensajeError = "Debe agregar el nodo datosTransito antes de continuar.";
                return;
              }
            }

            // Consumo de combustibles
            if (_agregadoConsumoCombustibles)
            {
              // Fuel consumption needs its concepts node. Its inner concepts are closed first,
              // then the concepts node, then the complement itself. Without the concepts node,
              // code 325 is set and later complements are left open.
              if (_agregadoConceptosCombustibles)
              {
                cerrarNodo("nodosCombustible");
                _xmlWrite.WriteEndElement();
                _agregadoConceptosCombustibles = false;
                _xmlWrite.WriteEndElement();
                _agregadoConsumoCombustibles = false;
              }
              else
              {
                _codigoError = 325;
                _mensajeError = "Debe agregar el nodo ConceptoConsumoDeCombustibles antes de continuar.";
                return;
              }
            }

            // Leyendas fiscales
            if (_agregadoLeyendasFiscales)
            {
              // A single end element closes LeyendasFiscales. Without a Leyenda, code 329 is set
              // and the method returns early.
              if (_agregadoLeyenda)
              {
                _xmlWrite.WriteEndElement();
                _agregadoLeyendasFiscales = false;
              }
              else
              {
                _codigoError = 329;
                _mensajeError = "Debe agregar el nodo Leyenda antes de continuar.";
                return;
              }
            }

            // Vales de despensa
            if (_agregadoValesDespensa)
            {
              // Two levels are closed here: the Conceptos of the vouchers, then the complement.
              // Without Conceptos, code 331 is set.
              if (_agregadoConceptosVD)
              {
                _xmlWrite.WriteEndElement();
                _agregadoConceptosVD = false;
                _xmlWrite.WriteEndElement();
                _agregadoValesDespensa = false;
              }
              else
              {
                _codigoError = 331;
                _mensajeError = "Debe agregar el nodo valesdedespensa:Conceptos antes de continuar.";
                return;
              }
            }

            // Notarios públicos
            if (_agregadoNotariosPublicos)
            {
              cerrarNodo("nodosNotarios");
              _xmlWrite.WriteEndElement();
              _agregadoNotariosPublicos = false;
            }

            // Detallista
            if (_agregadoDetallista)
            {
              cerrarNodo("nodosDetallista");
              _xmlWrite.WriteEndElement();
              _agregadoDetallista = false;
            }

            // INE
            if (_agregadoIne)
            {
              // For the comite type "Ejecutivo Estatal" an Entidad is required. Without one, code
              // 300 is set and the INE and Comercio Exterior nodes stay open.
              if (_ineTipoComite == "Ejecutivo Estatal")
              {
                if (!_agregadoEntidad)
                {
                  _codigoError = 300;
                  _mensajeError = "Si el tipo de comite es 'Ejecutivo Estatal' debe agregar una entidad.";
                  return;
                }
              }
              cerrarNodo("nodosIne");
              _xmlWrite.WriteEndElement();
              _agregadoIne = false;
            }

            // Comercio Exterior
            if (_agregadoComercioExterior)
            {
              cerrarNodo("nodosCE");
              _xmlWrite.WriteEndElement();
              _agregadoComercioExterior = false;
            }
            break;
          }
        // Nodos complemento:Comercio Exterior
        case "nodosCE":
          // Destinatario and Mercancias are siblings, and each is closed only if open. Inside
          // Mercancias, the last open Mercancia is closed first.
          if (_agregadoCEDestinatario)
          {
            _xmlWrite.WriteEndElement();
            _agregadoCEDestinatario = false;
          }
          if (_agregadoCEMercancias)
          {
            if (_agregadoCEMercancia)
            {
              _xmlWrite.WriteEndElement();
              _agregadoCEMercancia = false;
            }
            _xmlWrite.WriteEndElement();
            _agregadoCEMercancias = false;
          }
          break;
        // Nodos complemento:Detallista
        case "nodosDetallista":
          if (_agregadoLineItem)
          {
            _xmlWrite.WriteEndElement();
            _agregadoLineItem = false;
          }
          break;
        // Nodos complemento:Ine
        case "nodosIne":
          if (_agregadoEntidad)
          {
            _xmlWrite.WriteEndElement();
            _agregadoEntidad = false;
          }
          break;
        // Nodos complemento:NotariosPublicos
        case "nodosNotarios":
          if (_agregadoDescInmuebles)
          {
            _xmlWrite.WriteEndElement();
            _agregadoDescInmuebles = false;
          }

          // The enajenante and adquiriente blocks each close an optional copropiedad or SC child
          // before closing their own element.
          if (_agregadoDatosEnajenante)
          {
            if (_agregadoEnajenantesCopSC)
            {
              _xmlWrite.WriteEndElement();
              _agregadoEnajenantesCopSC = false;
            }
            _xmlWrite.WriteEndElement();
            _agregadoDatosEnajenante = false;
          }

          if (_agregadoDatosAdquiriente)
          {
            if (_agregadoAdquirienteCopSC)
            {
              _xmlWrite.WriteEndElement();
              _agregadoAdquirienteCopSC = false;
            }
            _xmlWrite.WriteEndElement();
            _agregadoDatosAdquiriente = false;
          }
          break;
        // Nodos complemento:ConsumoDeCombustibles
        case "nodosCombustible":
          // A fuel concept can only be closed once Determinados was added. Otherwise code 326 is
          // set, and the "nodosComplemento" caller goes on to close two more levels.
          if (_agregadoConceptoC)
          {
            if (_agregadoDeterminados)
            {
              _xmlWrite.WriteEndElement();
              _agregadoDeterminados = false;
              _xmlWrite.WriteEndElement();
              _agregadoConceptoC = false;
            }
            else
            {
              _codigoError = 326;
              _mensajeError = "Debe agregar el nodo Determinado antes de continuar.";
              return;
            }
          }
          break;
        // Nodos nomina
        case "nomina":
          if (_agregadoNomina)
          { cerrarNodo("nodosNomina"); _xmlWrite.WriteEndElement(); _agregadoNomina = false; }
          break;
        case "nodosNomina":
          if (_agregadoPercepciones)
          { _xmlWrite.WriteEndElement(); _agregadoPercepciones = false; }

          if (_agregadoDeducciones)
          { _xmlWrite.WriteEndElement(); _agregadoDeducciones = false; }

          if (_agregadoIncapacidades)
          { _xmlWrite.WriteEndElement(); _agregadoIncapacidades = false; }

          if (_agregadoHorasExtras)
          { _xmlWrite.WriteEndElement(); _agregadoHorasExtras = false; }
          break;
        // Nodos nomina12
        case "nodosNomina12":
          // Eight nomina12 flags are checked in this fixed order. Each open one writes one end
          // element, closing whatever element is currently innermost.
          if (_agregadoEmisor12)
          { _xmlWrite.WriteEndElement(); _agregadoEmisor12 = false; }

          if (_agregadoReceptor12)
          { _xmlWrite.WriteEndElement(); _agregadoReceptor12 = false; }

          if (_agregadoPercepciones12)
          { _xmlWrite.WriteEndElement(); _agregadoPercepciones12 = false; }

          if (_agregadoPercepcion12)
          { _xmlWrite.WriteEndElement(); _agregadoPercepcion12 = false; }

          if (_agregadoDeducciones12)
          { _xmlWrite.WriteEndElement(); _agregadoDeducciones12 = false; }

          if (_agregadoOtrosPagos12)
          { _xmlWrite.WriteEndElement(); _agregadoOtrosPagos12 = false; }

          if (_agregadoOtroPago12)
          { _xmlWrite.WriteEndElement(); _agregadoOtroPago12 = false; }

          if (_agregadoIncapacidades12)
          { _xmlWrite.WriteEndElement(); _agregadoIncapacidades12 = false; }
          break;
      }

      return;
    }

    private void CerrarNodosComplemento()
    {
      // Once cfdi:Complemento is open, this closes the complement written before: by its last node
      // (CerrarNodosComprobante) and by its flags (nodosComplemento).
      if (_agregadoComplemento) { CerrarNodosComprobante(); cerrarNodo("nodosComplemento"); _nodoAnterior = "Complemento"; return; }
      // Before it, the Conceptos/Impuestos of the CFDI can only be closed when the last node written
      // was a concept, a tax entry or Impuestos. Any other previous node only sets error 512.
      if (_nodoAnterior != "Concepto" &&
          _nodoAnterior != "CuentaPredial" &&
          _nodoAnterior != "ImpuestoConceptoTraslado" &&
          _nodoAnterior != "ImpuestoConceptoRetencion" &&
          _nodoAnterior != "Retencion" &&
          _nodoAnterior != "Traslado" &&
          _nodoAnterior != "Impuestos")
      {
        _codigoError = 512;
        _mensajeError = "Error de secuencia: El nodo Impuestos sólo va debajo del nodo Concepto, ImpuestoConceptoTraslado ó ImpuestoConceptoRetencion";
      }
      else
      {
        // After a Concepto or its CuentaPredial, both the concept and Conceptos are still open.
        if (_nodoAnterior == "Concepto" || _nodoAnterior == "CuentaPredial") { _xmlWrite.WriteEndElement(); _xmlWrite.WriteEndElement(); }

        // After a concept tax entry, four levels are closed, two more than after a plain Concepto,
        // to account for the tax levels opened under the concept.
        if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
        {
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
        }

        // After a Retencion or Traslado, two levels are closed.
        if (_nodoAnterior == "Retencion" || _nodoAnterior == "Traslado")
        {
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
        }

        if (_nodoAnterior == "Impuestos")
        { /*No cerrar nodos*/ }
      }
    }

    /// <summary>
    /// The number of levels to close is set by the last complement node written. For example, after
    /// a PagoTraslado four end elements are written, and after an ImpuestosLocales only one. Any
    /// value not listed closes nothing. The case strings must match the values stored in
    /// _nodoAnterior exactly, including "RentencionLocal".
    /// </summary>
    private void CerrarNodosComprobante()
    {
      switch (_nodoAnterior)
      {
        case "ImpuestosLocales":
          _xmlWrite.WriteEndElement();
          break;
        case "RentencionLocal":
          _xmlWrite.WriteEndElement();
          break;
        case "TrasladoLocal":
          _xmlWrite.WriteEndElement();
          break;
        case "Pagos10":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
        case "DoctoRelacionado":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
        case "ImpuestosPagos":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
        case "PagoRetencion":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
        case "PagoTraslado":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;

        //Consumo de combustibles
        case "EstadoDeCuentaCombustibles":
          _xmlWrite.WriteEndElement();
          break;
        case "ConceptoECC":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
        case "TrasladoECC":
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          _xmlWrite.WriteEndElement();
          break;
          //fin Consumo de combustibles
      }
    }

    // Base 64 Methods

    // Function to do Base64 Encoding.
    private string EncodeBase64(string cadena_xml)
    {
      try
      {
        // A null input makes GetBytes throw, and the catch turns that into an empty string, so
        // callers cannot tell a failure from empty input.
        byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(cadena_xml);
        return Convert.ToBase64String(encData_byte);
      }
      catch
      { return ""; }
    }

    // Function to do Base64 Decoding.
    private string DecodeBase64(string strXMLCodificado)
    {
      try
      {
        // Invalid Base64 throws FormatException, which is caught and returned as "".
        byte[] decbuff = Convert.FromBase64String(strXMLCodificado);
        return System.Text.Encoding.UTF8.GetString(decbuff);
      }
      catch
      { return ""; }
    }

    private string QuitarAddenda(string cadena_xml)
    {
      try
      {
        // The match runs from the first Addenda opening tag to a closing Addenda tag that is
        // followed only by whitespace and the closing Comprobante tag, with or without the cfdi
        // prefix and in any letter case. The matched text therefore includes
        // "</cfdi:Comprobante>".
        string encontrada = System.Text.RegularExpressions.Regex.Match(cadena_xml, @"<(cfdi:)?Addenda>(.|\s)*</(cfdi:)?Addenda>\s*</cfdi:Comprobante>", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
        // Unprefixed Addenda tags are rewritten with the cfdi prefix. Because _Addenda keeps the
        // closing Comprobante tag, PegarAddenda can put it back by replacing that tag.
        _Addenda = encontrada.Replace("<Addenda>", "<cfdi:Addenda>");
        _Addenda = _Addenda.Replace("</Addenda>", "</cfdi:Addenda>");
        // If nothing matched, the text found is empty and Replace throws on an empty search
        // string. The catch then returns the input unchanged, and _Addenda stays empty.
        return cadena_xml.Replace(encontrada,"")+"</cfdi:Comprobante>";
      }
      catch { return cadena_xml; }
    }

    /// <summary>
    /// Reverses QuitarAddenda on the Base64 result. For example, if _Addenda is
    /// "&lt;cfdi:Addenda&gt;&lt;x/&gt;&lt;/cfdi:Addenda&gt;&lt;/cfdi:Comprobante&gt;", the closing
    /// tag of the decoded XML is replaced by that text, which restores both the Addenda and the
    /// closing tag.
    /// </summary>
    private string PegarAddenda(string b64)
    {
      if (b64 != null)
      {
        // Invalid Base64 is not caught here and throws FormatException to the caller. A null input
        // is returned unchanged.
        byte[] decbuff = Convert.FromBase64String(b64);
        string cXMLComprobante = System.Text.Encoding.UTF8.GetString(decbuff);
        if (string.IsNullOrEmpty(_Addenda))
          return cXMLComprobante;
        else
          return cXMLComprobante.Replace("</cfdi:Comprobante>", _Addenda);
      }
      else
        return b64;
    }
    /// <summary>
    /// The text is stored as given and is later swapped in for "&lt;/cfdi:Comprobante&gt;" by
    /// PegarAddenda. For the result to end with a closed Comprobante, the text must itself end with
    /// that closing tag.
    /// </summary>
    public void AgregarAddenda(string addenda)
    {
      _Addenda = addenda;
    }
  }
}
