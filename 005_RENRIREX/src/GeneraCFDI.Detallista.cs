/*
 * Writes optional CFDI complement nodes straight into the shared _xmlWrite stream, one public
 * method per node: co-acquirer entries, local tax totals and lines, a used-vehicle node, a
 * fiscal-register folio and the detallista addenda with its party and reference children. Every
 * method first returns if _mensajeError is already set. It then checks its parameters in a fixed
 * order, and the first failure sets _codigoError and _mensajeError and writes nothing, which turns
 * every later call into a no-op. The top-level complements call cerrarNodo and open
 * cfdi:Complemento at most once, guarded by _agregadoComplemento. The _agregado flags encode the
 * required call order, and a call whose prerequisite flag is not set returns silently without an
 * error. ImpuestosLocales, detallista and DatosAdquirientesCopSC are left open so that later calls
 * nest their children inside them.
 */
using System;
using System.IO.Compression;
using System.Xml.Xsl;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates; 
using System.Security.Cryptography;


namespace RENRIREX
{
  public partial class GeneraCFDI
  {

    /// <summary>
    /// Adds one DatosAdquirienteCopSC entry with a name, RFC, optional CURP and percentage. Each
    /// call appends a sibling inside one shared wrapper. It returns silently, with no error code,
    /// unless the _agregadoDatosAdquiriente and _coproSocConyugalE flags were set earlier. Checks
    /// run name, RFC, percentage, then CURP, and the first that fails sets code 251. Callers must
    /// pass empty strings rather than null for the surnames and CURP, because Trim is called on
    /// them.
    /// </summary>
    public void agregarDatosAdquirienteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, double porcentaje)
      {

          // An earlier error stops every later node, so the first message set is the one that is
          // kept.
          if (_mensajeError != "") return;
          if (!(_agregadoDatosAdquiriente)) return;
        if (!(_coproSocConyugalE)) return; //Si no se ha agregado Copropiedad mandar error
        // Only the exact empty string fails; a name made of spaces passes and is written.
        if (nombre == "")
          {
          // Code 251 is shared by every check in this method, so only the message text tells the
          // failures apart.
          _codigoError = 251;
          _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Nombre no puede quedar vacío.";
        }
        else
          if (!rfcValido(rfc))
          {
            _codigoError = 251;
            _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El RFC no es válido.";
          }
          else
            if (porcentaje == 0)
            {
              _codigoError = 251;
              _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Porcentaje no puede ser 0.";
            }
            else
            {
              // The CURP is optional: an empty value skips curpValida entirely, while any other
              // value must pass it.
              if (curp != "")
              {
                if (!curpValida(curp))
                {
                  _codigoError = 251;
                  _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: La CURP no es válida.";
                  return; //Marca error
                }
              }

              // The wrapper is opened but not closed here, so each later call writes its entry
              // inside the same DatosAdquirientesCopSC element.
              if (!(_agregadoAdquirienteCopSC))
              {
                _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirientesCopSC"); //Solo agrega uno aunque ocurran muchos
                _agregadoAdquirienteCopSC = true;
              }

              _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirienteCopSC");
              _xmlWrite.WriteAttributeString("Nombre", nombre);
            // Surnames that are blank or whitespace are left out as attributes, while the name is
            // always written.
            if (apellidoPaterno.Trim() != "")
              _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "")
              _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
              _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "")
              _xmlWrite.WriteAttributeString("CURP", curp);
              // The percentage uses the instance-wide _decimales precision, unlike the fixed two
              // decimals of the local tax nodes.
              _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
              // Only the single entry is closed; the wrapper stays open for the next call.
              _xmlWrite.WriteEndElement();

            }
      }

    /// <summary>
    /// Opens the implocal:ImpuestosLocales complement with its two totals and sets
    /// _agregadoImpuestosLocales, the only flag that lets agregarRetencionesLocales and
    /// agregarTrasladosLocales write. Only the exact string "1.0" is accepted as version, so "1" or
    /// "1.00" set code 237. The element is left open so that the retention and transfer lines nest
    /// inside it.
    /// </summary>
    public void agregarImpuestosLocales(string version, double totalRetenciones, double totalTraslados)
      {
          if (_mensajeError != "") return;


          if (version != "1.0")
          {
            _codigoError = 237;
            _mensajeError = "Parámetros incorrectos Nodo ImpuestosLocales: La versión debe ser 1.0";
          }
          else
          {
            // The closing runs before the complement opens: impuestos is closed only if it was
            // opened, then nodosComplemento is closed, so the new element is not written inside
            // either.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");
            // cfdi:Complemento is opened once per document; later complements reuse the open
            // element because _agregadoComplemento stays true.
            if (!(_agregadoComplemento))
            {
              _xmlWrite.WriteStartElement("cfdi:Complemento");
              _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("implocal:ImpuestosLocales");
            // Declares the implocal prefix on this element itself so that its children can use it.
            _xmlWrite.WriteAttributeString("xmlns:implocal", "http://www.sat.gob.mx/implocal");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/implocal http://www.sat.gob.mx/sitio_internet/cfd/implocal/implocal.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            // Both totals use a fixed two decimals rather than _decimales, and a total of zero is
            // accepted here.
            _xmlWrite.WriteAttributeString("TotaldeRetenciones", FormatoNumero(totalRetenciones, 2));
            _xmlWrite.WriteAttributeString("TotaldeTraslados", FormatoNumero(totalTraslados, 2));
            _agregadoImpuestosLocales = true;
          }
      }

    /// <summary>
    /// Writes one RetencionesLocales line inside the open ImpuestosLocales element and may be
    /// called many times. Without an earlier successful agregarImpuestosLocales it returns without
    /// writing or flagging an error. The tax name must be non-empty and both rate and amount
    /// nonzero, and each failure sets code 238.
    /// </summary>
    public void agregarRetencionesLocales(string impLocalRetenido, double tasaRetencion, double importe)
      {
          if (_mensajeError != "") return;
          if (!(_agregadoImpuestosLocales))
            return;

          if (impLocalRetenido == "")
          {
            _codigoError = 238;
            _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Impuesto Local Retenido no puede quedar vacío.";
          }
          else
            if (tasaRetencion == 0)
            {
              _codigoError = 238;
              _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Tasa De Retención no puede ser 0.";
            }
            else
              if (importe == 0)
              {
                _codigoError = 238;
                _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Importe no puede ser 0.";
              }
              else
              {
                // The line is opened and closed within this call, so ImpuestosLocales stays the
                // current element for the next line.
                _xmlWrite.WriteStartElement("implocal:RetencionesLocales");
                _xmlWrite.WriteAttributeString("ImpLocRetenido", impLocalRetenido);
                _xmlWrite.WriteAttributeString("TasadeRetencion", FormatoNumero(tasaRetencion, 2));
                _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, 2));
                _xmlWrite.WriteEndElement();
              }
      }

    /// <summary>
    /// Mirrors agregarRetencionesLocales for transferred local taxes and writes a TrasladosLocales
    /// element. It uses the same ImpuestosLocales gate, the same non-empty and nonzero rules and
    /// the same two-decimal formatting, with failures reported as code 239.
    /// </summary>
    public void agregarTrasladosLocales(string impLocalTrasladado, double tasaTraslado, double importe)
      {
        if (_mensajeError != "") return;
        if (!(_agregadoImpuestosLocales))
            return;

          if (impLocalTrasladado == "")
          {
            _codigoError = 239;
            _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Impuesto Local Trasladado no puede quedar vacío.";
          }
          else
            if (tasaTraslado == 0)
            {
              _codigoError = 239;
              _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Tasa de Traslado no puede ser 0.";
            }
            else
              if (importe == 0)
              {
                _codigoError = 239;
                _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Importe no puede ser 0.";
              }
              else
              {
                _xmlWrite.WriteStartElement("implocal:TrasladosLocales");
                _xmlWrite.WriteAttributeString("ImpLocTrasladado", impLocalTrasladado);
                _xmlWrite.WriteAttributeString("TasadeTraslado", FormatoNumero(tasaTraslado, 2));
                _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, 2));
                _xmlWrite.WriteEndElement();
              }
      }

    //Agrega nodo vehiculoUsado
    public void agregarVehiculoUsados(string version, double montoAdquisicion, double montoEnajenacion, string claveVehicular, string marca, string tipo, string modelo, string numeroMotor, string numeroSerie, string niv, double valor, string aduanaNumero, string aduanaFecha, string aduana)
      {
          // Writes the vehiculousado:VehiculoUsado complement at most once per document, and a
          // second call after success returns silently. Checks run in order: version "1.0", the
          // two amounts, clave, marca, tipo, modelo, valor, then the customs data. The first
          // failure sets code 241 and nothing is written. Motor, serial and NIV are optional and
          // omitted when blank, so they must not be null.
          if (_mensajeError != "") return;
          if (_agregadoVehiculoUsado) return;


       
        if (version != "1.0")
          {
            _codigoError = 241;
            _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: La versión debe ser 1.0";
          }
          else
            if (montoAdquisicion == 0)
            {
              _codigoError = 241;
              _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Adquisición no puede ser 0";
            }
            else
              if (montoEnajenacion == 0)
              {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Enajenación no puede ser 0";
              }
              else
                if (claveVehicular == "")
                {
                  _codigoError = 241;
                  _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Clave Vehicular no puede quedar vacío.";
                }
                else
                  if (marca == "")
                  {
                    _codigoError = 241;
                    _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Marca no puede quedar vacío.";
                  }
                  else
                    if (tipo == "")
                    {
                      _codigoError = 241;
                      _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Tipo no puede quedar vacío.";
                    }
                    else
                      if (modelo == "")
                      {
                        _codigoError = 241;
                        _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Modelo no puede quedar vacío.";
                      }
                      else
                        if (valor == 0)
                        {
                          _codigoError = 241;
                          _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Valor no puede ser 0.";
                        }
                        else
                        {
                          if (aduanaNumero != "" || aduanaFecha != "") //Si los campos alguno de los dos de aduana tiene contenido hacer la validación
                          {
                            // Both customs fields must be given together. Supplying only the
                            // number or only the date is an error, while leaving both empty skips
                            // the InformacionAduanera child.
                            if (aduanaNumero == "")
                            {
                              _codigoError = 241;
                              _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Numero de Aduana no puede ser nulo.";
                              return;
                            }
                            else
                              if (aduanaFecha == "")
                              {
                                _codigoError = 241;
                                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana no puede ser nulo.";
                                return;
                              }
                              else
                              {
                                //Valida que el formato de la fecha sea correcto
                                DateTime dtFechaAduanaFecha;
                                try
                                {

                                  // Convert.ToDateTime parses with the current culture, and the
                                  // result only proves the text is a date; the original string,
                                  // not a reformatted value, is written to the fecha attribute
                                  // below.
                                  dtFechaAduanaFecha = Convert.ToDateTime(aduanaFecha);
                                }
                                catch
                                {
                                  _codigoError = 241;
                                  _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana tiene un formato incorrecto.";
                                  return;
                                }
                              }
                          }

                          // Same close-then-open sequence as in agregarImpuestosLocales. It runs
                          // only after every check has passed, so a rejected call leaves the
                          // stream untouched.
                          if (_agregadoImpuestos) cerrarNodo("impuestos");
                          cerrarNodo("nodosComplemento");
                          if (!(_agregadoComplemento))
                          {
                            _xmlWrite.WriteStartElement("cfdi:Complemento");
                            _agregadoComplemento = true;
                          }
                          _xmlWrite.WriteStartElement("vehiculousado:VehiculoUsado");
                          _xmlWrite.WriteAttributeString("xmlns:vehiculousado", "http://www.sat.gob.mx/vehiculousado");
                          _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/vehiculousado http://www.sat.gob.mx/sitio_internet/cfd/vehiculousado/vehiculousado.xsd ");
                          _xmlWrite.WriteAttributeString("Version", version);
                          // The two amounts and valor use _decimales precision.
                          _xmlWrite.WriteAttributeString("montoAdquisicion", FormatoNumero(montoAdquisicion, _decimales));
                          _xmlWrite.WriteAttributeString("montoEnajenacion", FormatoNumero(montoEnajenacion, _decimales));
                          _xmlWrite.WriteAttributeString("claveVehicular", claveVehicular);
                          _xmlWrite.WriteAttributeString("marca", marca);
                          _xmlWrite.WriteAttributeString("tipo", tipo);
                          _xmlWrite.WriteAttributeString("modelo", modelo);
                          if (numeroMotor.Trim() != "")
                            _xmlWrite.WriteAttributeString("numeroMotor", numeroMotor);
                          if (numeroSerie.Trim() != "")
                            _xmlWrite.WriteAttributeString("numeroSerie", numeroSerie);
                          if (niv.Trim() != "")
                            _xmlWrite.WriteAttributeString("NIV", niv);
                          _xmlWrite.WriteAttributeString("valor", FormatoNumero(valor, _decimales));
                          // By this point both customs fields are either filled or both empty, so
                          // this test decides whether the customs child exists at all; aduana is
                          // added only when non-empty.
                          if (aduanaNumero != "" && aduanaFecha != "")
                          {
                            _xmlWrite.WriteStartElement("vehiculousado:InformacionAduanera");
                            _xmlWrite.WriteAttributeString("numero", aduanaNumero);
                            _xmlWrite.WriteAttributeString("fecha", aduanaFecha);
                            if (aduana != "")
                              _xmlWrite.WriteAttributeString("aduana", aduana);
                            _xmlWrite.WriteEndElement();
                          }
                          // Closes VehiculoUsado itself, while cfdi:Complemento stays open for
                          // further complements.
                          _xmlWrite.WriteEndElement();
                          // Set only after the element is complete; it is what blocks a second
                          // vehicle node.
                          _agregadoVehiculoUsado = true;
                        }
      }

    //Agrega el nodo registrofiscal
    public void agregarRegistroFiscal(string version, string folio)
      {

          // Writes the registrofiscal:CFDIRegistroFiscal complement with a version and folio.
          // Unlike the vehicle node it has no once-only flag, so each successful call adds another
          // element. Code 252 covers a wrong version, an empty folio and a folio that is not
          // exactly sixteen digits.
          if (_mensajeError != "") return;


          if (version != "1.0")
          {
            _codigoError = 252;
            _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: La Versión debe ser 1.0";
          }
          else
            if (folio == "")
            {
              _codigoError = 252;
              _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio no puede quedar vacío.";
            }
            else
            {
              //Validar el formato del folio
              if (folio != "") //Si trae algo en este campo validar solo con 16 numeros
              {
                // Anchored at both ends, so "1234567890123456" matches, while fifteen or seventeen
                // digits or any letter or space fails.
                String Expresion = @"^[0-9]{16}$"; //Solo 16 números
                System.Text.RegularExpressions.Regex oValidador = new System.Text.RegularExpressions.Regex(Expresion);
                if (!oValidador.IsMatch(folio))
                {
                  _codigoError = 252;
                  _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio tiene un formato no válido";
                  return; //Marca error
                }
              }

              //Si no marca error agrega nodo
              if (_agregadoImpuestos) cerrarNodo("impuestos");
              cerrarNodo("nodosComplemento");
              if (!(_agregadoComplemento))
              {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
              }
              _xmlWrite.WriteStartElement("registrofiscal:CFDIRegistroFiscal");
              _xmlWrite.WriteAttributeString("xmlns:registrofiscal", "http://www.sat.gob.mx/registrofiscal");
              _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/registrofiscal http://www.sat.gob.mx/sitio_internet/cfd/cfdiregistrofiscal/cfdiregistrofiscal.xsd");
              _xmlWrite.WriteAttributeString("Version", version);
              _xmlWrite.WriteAttributeString("Folio", folio);
              // Closed within this call, unlike detallista, because this node has no children.
              _xmlWrite.WriteEndElement();
            }
      }

    //Agregar nodo detallista
    public void agregarDetallista(string type, string contentVersion, string documentStructureVersion, string documentStatus)
      {
          // Opens detallista:detallista and sets _agregadoDetallista, which every other detallista
          // method checks before writing. type and contentVersion are optional: empty skips both
          // the check and the attribute, while any other value must equal "SimpleInvoiceType" or
          // "1.3.1" exactly. documentStructureVersion must be "AMC8.1" and documentStatus one of
          // four fixed words. Each failure sets code 253.
          if (_mensajeError != "") return;
          // An empty type passes, but a whitespace-only type fails because it is neither empty nor
          // the expected value.
          if (type != "")
          {
            if (type != "SimpleInvoiceType")
            {
              _codigoError = 253;
              _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Type debe ser 'SimpleInvoiceType'.";
              return;
            }
          }
          if (contentVersion != "")
          {
            if (contentVersion != "1.3.1")
            {
              _codigoError = 253;
              _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Content Version debe ser '1.3.1'.";
              return;
            }
          }
          // Comparisons are case-sensitive, so "amc8.1" or "original" fail.
          if (documentStructureVersion != "AMC8.1")
          {
            _codigoError = 253;
            _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document Structure Version debe ser 'AMC8.1'.";
          }
          else
            if (documentStatus != "ORIGINAL" && documentStatus != "COPY" && documentStatus != "REEMPLAZA" && documentStatus != "DELETE")
            {
              _codigoError = 253;
              _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document estatus debe ser: 'ORIGINAL', 'COPY', 'REEMPLAZA' o 'DELETE'.";
            }
            else
            {
              //Si no marca error agrega
              if (_agregadoImpuestos) cerrarNodo("impuestos");
              cerrarNodo("nodosComplemento");
              if (!(_agregadoComplemento))
              {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
              }

              // The element is not closed in this method; the following detallista calls write
              // their children inside it, in the order the calls are made.
              _xmlWrite.WriteStartElement("detallista:detallista");
              _xmlWrite.WriteAttributeString("xmlns:detallista", "http://www.sat.gob.mx/detallista");
              _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd");

              if (type.Trim() != "")
                _xmlWrite.WriteAttributeString("type", type);
              if (contentVersion.Trim() != "")
                _xmlWrite.WriteAttributeString("contentVersion", contentVersion);
              _xmlWrite.WriteAttributeString("documentStructureVersion", documentStructureVersion);
              _xmlWrite.WriteAttributeString("documentStatus", documentStatus);
              // This flag is the prerequisite for requestForPaymentIdentification and, through it,
              // for the rest of the detallista children.
              _agregadoDetallista = true;
            }
      }

    //Agrega nodo requestforPaymentId
    public void agregarRequestForPaymentIdentification(string valor)
      {
      // Writes the requestForPaymentIdentification and entityType pair once; it needs an open
      // detallista and ignores a second call. The value must be one of eight fixed upper-case
      // words, otherwise code 254 is set.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (_agregadoRequestForPaymentId) return;

          // Tipos de Comprobantes que se pueden hacer solicitud

          if (valor != "INVOICE" && valor != "DEBIT_NOTE" && valor != "CREDIT_NOTE" && valor != "LEASE_RECEIPT" && valor != "HONORARY_RECEIPT" && valor != "PARTIAL_INVOICE" && valor != "TRANSPORT_DOCUMENT" && valor != "AUTO_INVOICE")
          {
            _codigoError = 254;
            _mensajeError = "Parámetros incorrectos Nodo requestForPaymentIdentification: El valor debe ser: 'INVOICE', 'DEBIT_NOTE', 'CREDIT_NOTE', 'LEASE_RECEIPT', 'HONORARY_RECEIPT', 'PARTIAL_INVOICE', 'TRANSPORT_DOCUMENT' o 'AUTO_INVOICE'";
          }
          else
          {
            _xmlWrite.WriteStartElement("detallista:requestForPaymentIdentification");
            _xmlWrite.WriteStartElement("detallista:entityType");
            // WriteNmToken accepts each allowed word because they hold only letters and
            // underscores.
            _xmlWrite.WriteNmToken(valor);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
            // This flag unlocks specialInstruction, orderIdentification and AdditionalInformation.
            _agregadoRequestForPaymentId = true;
          }
      }

    //Agrega Nodo specialInstruction
    public void agregarSpecialInstruction(string code, string text)
      {
          // Appends a specialInstruction with a code attribute and a text child. It may repeat,
          // but only after requestForPaymentIdentification. The code must be AAB, DUT, PUR or ZZZ
          // and the text non-empty, else code 255 is set.
          if (_mensajeError != "") return;
          if (!(_agregadoDetallista)) return;
          if (!(_agregadoRequestForPaymentId)) return;


          if (code != "AAB" && code != "DUT" && code != "PUR" && code != "ZZZ")
          {
            _codigoError = 255;
            _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Code debe ser 'AAB', 'DUT', 'PUR' o 'ZZZ'.";
          }
          else
            if (text == "")
            {
              _codigoError = 255;
              _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Text no puede quedar vacío.";
            }
            else
            {
              _xmlWrite.WriteStartElement("detallista:specialInstruction");
              _xmlWrite.WriteAttributeString("code", code);
              _xmlWrite.WriteStartElement("detallista:text");
              // WriteString escapes markup characters, so the text may contain spaces, ampersands
              // or angle brackets.
              _xmlWrite.WriteString(text);
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
            }
      }

    //Agrega Nodo orderIdentification
    public void agregarOrderIdentification(string type, string numeroCompra, string referenceDate)
      {
          // Writes orderIdentification once, holding the purchase number and an optional reference
          // date, after requestForPaymentIdentification. The type must be exactly "ON", the number
          // non-empty and a valid name token, and a non-empty date must parse. Each failure sets
          // code 256.
          if (_mensajeError != "") return;
          if (!(_agregadoDetallista)) return;
          if (!(_agregadoRequestForPaymentId)) return;
          if (_agregadoOrderIdentification) return;


          if (type != "ON")
          {
            _codigoError = 256;
            _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Type debe ser 'ON'.";
          }
          else
          {
            // Keeps its default value when no date is given; it is written only when referenceDate
            // is non-empty.
            DateTime dtReferenceDate = new DateTime();
            if (numeroCompra == "")
            {
              _codigoError = 256;
              _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Número de Compra no puede quedar vacío.";
            }
            else
            {
              try
              {
                // Checked in advance so that the writer call further down cannot throw on the same
                // value.
                System.Xml.XmlConvert.VerifyNMTOKEN(numeroCompra);
              }
              catch
              {
                _codigoError = 256;
                _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Número de Compra tiene un formato no válido.";
                return;
              }

              if (referenceDate != "")
              {
                try
                {
                  // DateTime.Parse follows the current culture, so whether a day-month string
                  // parses depends on the machine's settings.
                  dtReferenceDate = DateTime.Parse(referenceDate);
                }
                catch
                {
                  _codigoError = 256;
                  _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Reference Date tiene un formato no válido.";
                  return;
                }
              }

              _xmlWrite.WriteStartElement("detallista:orderIdentification");
              _xmlWrite.WriteStartElement("detallista:referenceIdentification");
              _xmlWrite.WriteAttributeString("type", type);
              // WriteNmToken throws on spaces or characters outside the name-token set, so a
              // purchase number such as "PO 123" is turned into an error code above.
              _xmlWrite.WriteNmToken(numeroCompra);
              _xmlWrite.WriteEndElement();
              // A whitespace-only date already failed parsing above, so only a real parsed date
              // reaches this branch.
              if (referenceDate.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                // The K specifier adds nothing for a parsed date without a zone and the local
                // offset when the text carried an offset, which Parse converts to local time. The
                // result has no spaces, so it is a valid name token.
                _xmlWrite.WriteNmToken(dtReferenceDate.ToString("yyyy-MM-ddK"));
                _xmlWrite.WriteEndElement();
              }
              // Closes orderIdentification after its one or two children.
              _xmlWrite.WriteEndElement();
            }
          }
      }

    //Agrega Nodo additionalInformation
    public void agregarAdditionalInformation(string type, string numeroRef)
      {
      // Writes AdditionalInformation once: a referenceIdentification with a type attribute and the
      // reference number as content. It requires requestForPaymentIdentification, and its success
      // sets the flag that DeliveryNote and buyer depend on. The type must be one of eight fixed
      // codes and the number non-empty, else code 257 is set.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (!(_agregadoRequestForPaymentId)) return;
      if (_agregadoAdditionalInformation) return;

          if (type != "AAE" && type != "CK" && type != "ACE" && type != "ATZ" && type != "DQ" && type != "IV" && type != "ON" && type != "AWR")
          {
            _codigoError = 257;
            _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Type debe ser 'AAE', 'CK', 'ACE', 'ATZ', 'DQ', 'IV', 'ON' o 'AWR'.";
          }
          else
            if (numeroRef == "")
            {
              _codigoError = 257;
              _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Número de Referencia no puede quedar vacío.";
            }
            else
            {
              _xmlWrite.WriteStartElement("detallista:AdditionalInformation");
              _xmlWrite.WriteStartElement("detallista:referenceIdentification");
              _xmlWrite.WriteAttributeString("type", type);
              // The reference number goes through WriteNmToken, which accepts only name-token
              // characters.
              _xmlWrite.WriteNmToken(numeroRef);
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
              // Set only here, so DeliveryNote and buyer stay disabled until an
              // AdditionalInformation node has been written.
              _agregadoAdditionalInformation = true;
            }

      }

    //Agrega Nodo DeliveryNote
    public void agregarDeliveryNote(string folio, string referenceDate)
      {
      // Appends a DeliveryNote with a folio and an optional reference date. It may repeat and
      // needs AdditionalInformation first. An empty folio or an unparseable non-empty date sets
      // code 258.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (!(_agregadoAdditionalInformation)) return;

          DateTime dtReferenceDate = new DateTime();
          if (folio == "")
          {
            _codigoError = 258;
            _mensajeError = "Parámetros incorrectos Nodo DeliveryNote: El campo Número de Folio no puede quedar vacío.";
          }
          else
          {
            if (referenceDate != "")
            {
              try
              {
                dtReferenceDate = DateTime.Parse(referenceDate);
              }
              catch
              {
                _codigoError = 258;
                _mensajeError = "Parámetros incorrectos Nodo DeliveryNote: El campo Reference Date tiene un formato no válido.";
                return;
              }
            }

              _xmlWrite.WriteStartElement("detallista:DeliveryNote");
              _xmlWrite.WriteStartElement("detallista:referenceIdentification");
              // WriteValue escapes the text, so this folio, unlike the orderIdentification number,
              // may contain spaces.
              _xmlWrite.WriteValue(folio);
              _xmlWrite.WriteEndElement();
              if (referenceDate.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                // Same "yyyy-MM-ddK" rendering as in orderIdentification, but written with
                // WriteValue.
                _xmlWrite.WriteValue(dtReferenceDate.ToString("yyyy-MM-ddK"));
                _xmlWrite.WriteEndElement();
              }
              _xmlWrite.WriteEndElement();
          }
      }
    //Agrega Nodo buyer
    public void agregarBuyer(string gln, string personOrDepartment)
      {
        // Writes the buyer once, with a thirteen-character GLN and an optional contact name nested
        // three levels deep. It needs AdditionalInformation, and its flag gates seller, shipTo,
        // InvoiceCreator and Customs. Errors use code 259.
        if (_mensajeError != "") return;
        if (!(_agregadoDetallista)) return;
        if (!(_agregadoAdditionalInformation)) return;
        if (_agregadoBuyer) return;

          if (gln == "")
          {
            _codigoError = 259;
            _mensajeError = "Parámetros incorrectos Nodo  buyer: El campo GLN no puede quedar vacío.";
          }
          else
          {
            if (gln != "")
            {
              // Only the length is counted: any 13 characters pass, while 12 or 14 fail.
              if (gln.Length != 13)
              {
                _codigoError = 259;
                _mensajeError = "Parámetros incorrectos Nodo buyer: El campo GLN debe tener una longitud de 13 caracteres.";
                return;
              }
            }
            _xmlWrite.WriteStartElement("detallista:buyer");
            _xmlWrite.WriteStartElement("detallista:gln");
            _xmlWrite.WriteValue(gln);
            _xmlWrite.WriteEndElement();
            // The contact block is written only for non-blank input; personOrDepartment must not
            // be null because it is trimmed.
            if (personOrDepartment.Trim() != "")
            {
              _xmlWrite.WriteStartElement("detallista:contactInformation");
              _xmlWrite.WriteStartElement("detallista:personOrDepartmentName");
              _xmlWrite.WriteStartElement("detallista:text");
              _xmlWrite.WriteValue(personOrDepartment);
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
              _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();

            // Set after the element closes, so a later call returns at the guard above.
            _agregadoBuyer = true;
          }
      }

    //Agrega Nodo seller
    public void agregarSeller(string gln, string type, string codProveedor)
      {
      // Appends a seller with a thirteen-character GLN and an alternatePartyIdentification
      // carrying a type attribute and the supplier code. It needs buyer and has no once-only flag.
      // The type must be one of two fixed strings and the code non-empty, and failures use code
      // 260.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (!(_agregadoBuyer)) return;


          if (gln == "")
          {
            _codigoError = 260;
            _mensajeError = "Parámetros incorrectos Nodo  seller: El campo GLN no puede quedar vacío.";
          }
          else
          {
            if (gln != "")
            {
              if (gln.Length != 13)
              {
                _codigoError = 260;
                _mensajeError = "Parámetros incorrectos Nodo seller: El campo GLN debe tener una longitud de 13 caracteres.";
                return;
              }
            }

            if (type != "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY" && type != "IEPS_REFERENCE")
            {
              _codigoError = 260;
              _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Type debe ser 'SELLER_ASIGNED_IDENTIFIER_FOR_A_PARTY' o 'IEPS_REFERENCE'.";
            }
            else
              if (codProveedor == "")
              {
                _codigoError = 260;
                _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Código de Proveedor no puede quedar vacío.";
              }
              else
              {
                _xmlWrite.WriteStartElement("detallista:seller");
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
                _xmlWrite.WriteAttributeString("type", type);
                // The supplier code becomes the text content of the element whose type attribute
                // was just written.
                _xmlWrite.WriteValue(codProveedor);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
              }
          }

      }

    //Agrega Nodo shipTo
    public void agregarShipTo(string gln, string name, string streetAddressOne, string city, string postalCode)
      {
      // Appends a shipTo from any mix of GLN, name, street, city and postal code; only an
      // all-empty call is rejected. A GLN, when given, must be thirteen characters. Errors reuse
      // code 253.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (!(_agregadoBuyer)) return;

          // For example, a call with only city set passes and produces a shipTo holding just a
          // nameAndAddress with a city.
          if (gln == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "")
          {
            _codigoError = 253;
            _mensajeError = "Parámetros incorrectos Nodo shipTo: Todos los parámetros están vacíos.";
          }
          else
          {
            if (gln != "")
            {
              if (gln.Length != 13)
              {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo shipTo: El campo GLN debe tener una longitud de 13 caracteres.";
                return;
              }
            }

            _xmlWrite.WriteStartElement("detallista:shipTo");
            // Children keep a fixed order: gln, then nameAndAddress with name, streetAddressOne,
            // city and postalCode. Blank parts are skipped but the order stays the same.
            if (gln.Trim() != "")
            {
              _xmlWrite.WriteStartElement("detallista:gln");
              _xmlWrite.WriteValue(gln);
              _xmlWrite.WriteEndElement();
            }
            //nameAndAddress: Aparece en el nodo siguiente
            if (name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "" || postalCode.Trim() != "")
            {
              // Written only when at least one of the four address fields is non-blank, so a
              // GLN-only call yields a shipTo with just the gln child.
              _xmlWrite.WriteStartElement("detallista:nameAndAddress");
              if (name.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:name");
                _xmlWrite.WriteValue(name);
                _xmlWrite.WriteEndElement();
              }

              if (streetAddressOne.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                _xmlWrite.WriteValue(streetAddressOne);
                _xmlWrite.WriteEndElement();
              }
              if (city.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:city");
                _xmlWrite.WriteValue(city);
                _xmlWrite.WriteEndElement();

              }
              if (postalCode.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:postalCode");
                _xmlWrite.WriteValue(postalCode);
                _xmlWrite.WriteEndElement();
              }
              _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
          }
      }

    //Agrega Nodo InvoiceCreator
    public void agregarInvoiceCreator(string gln, string type, string idSecundariaEmisor, string name, string streetAddressOne, string city, string postalCode)
      {
      // Writes an InvoiceCreator from any mix of GLN, a secondary issuer id with its type, and a
      // name and address; only an all-empty call is rejected. It requires buyer, may repeat, and
      // uses code 253 for errors.
      if (_mensajeError != "") return;
      if (!(_agregadoDetallista)) return;
      if (!(_agregadoBuyer)) return;

          if (gln == ""  && type == "" && idSecundariaEmisor == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "")
          {
            _codigoError = 253;
            _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: Todos los parámetros están vacíos.";
          }
          else
          {
            if (gln != "")
            {
              if (gln.Length != 13)
              {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo GLN debe tener una longitud de 13 caracteres.";
                return;
              }
            }
          // type and idSecundariaEmisor travel as a pair: if either is given, type must be "VA" or
          // "IA" and the id must be non-empty. For example, "VA" with an empty id fails, and an id
          // with an empty type fails the type check.
          if (type != "" || idSecundariaEmisor != "")
          {
            if (type != "VA" && type != "IA")
            {
              _codigoError = 253;
              _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Type debe ser 'VA' o 'IA'.";
              return;
            }
            if (idSecundariaEmisor == "")
              {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo InvoiceCreator: El campo Identificación Secundaria del Emisor no puede quedar vacío.";
                return;
              }
            }
          
            _xmlWrite.WriteStartElement("detallista:InvoiceCreator");
            if (gln.Trim() != "")
            {
              _xmlWrite.WriteStartElement("detallista:gln");
              _xmlWrite.WriteValue(gln);
              _xmlWrite.WriteEndElement();
            }

            // Reached only when the pair was valid, so a non-blank type here always comes with its
            // id.
            if (type.Trim() != "") {
              _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
              _xmlWrite.WriteAttributeString("type", type);
              _xmlWrite.WriteValue(idSecundariaEmisor);
              _xmlWrite.WriteEndElement();
              }
            
            //Nodo nameandAddress
            if (name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "" || postalCode.Trim() != "")
            {
              // Same nameAndAddress layout as in shipTo, written only when some address field is
              // non-blank.
              _xmlWrite.WriteStartElement("detallista:nameAndAddress");
              if (name.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:name");
                _xmlWrite.WriteValue(name);
                _xmlWrite.WriteEndElement();
              }

              if (streetAddressOne.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                _xmlWrite.WriteValue(streetAddressOne);
                _xmlWrite.WriteEndElement();
              }
              if (city.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:city");
                _xmlWrite.WriteValue(city);
                _xmlWrite.WriteEndElement();

              }
              if (postalCode.Trim() != "")
              {
                _xmlWrite.WriteStartElement("detallista:postalCode");
                _xmlWrite.WriteValue(postalCode);
                _xmlWrite.WriteEndElement();
              }

              _xmlWrite.WriteEndElement();
            }


            // Closes InvoiceCreator after its optional children.
            _xmlWrite.WriteEndElement();
      }
    }

      //Agrega Nodo Customs
    public void agregarCustoms(string gln)
      {
         // Writes a Customs element holding a single GLN; it requires buyer and may repeat. An
         // empty GLN is not an error and writes nothing, while a non-empty one must have thirteen
         // characters, else code 253 is set.
         if (_mensajeError != "") return;
          if (!(_agregadoDetallista)) return;
          if (!(_agregadoBuyer)) return;
            
                if (gln != "")
                    {
                        if (gln.Length != 13)
                        {
                            _codigoError = 253;
                            _mensajeError = "Parámetros incorrectos Nodo Customs: El campo GLN debe tener una longitud de 13 caracteres.";
                            return;
                        }
                    }

            // A GLN of thirteen spaces passes the length check above but is skipped here, so
            // nothing is written.
            if (gln.Trim() != "")
                {    
                    _xmlWrite.WriteStartElement("detallista:Customs");
                    _xmlWrite.WriteStartElement("detallista:gln");
                    _xmlWrite.WriteValue(gln);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                    }
     }


 
  }
}
