/*
 * Builds a CFDI XML document step by step through the shared writer _xmlWrite. Each public method
 * validates its arguments, then opens an element, writes its attributes and usually leaves the
 * element open so later calls can nest children under it. The methods share error state: the first
 * failed check stores a code in _codigoError and a message in _mensajeError, and every method here
 * returns at once while a message is set, so one error freezes the output. Boolean _agregado…
 * flags record which sections exist and drive the order: conceptos, then impuestos (retenciones
 * before traslados), then complements such as nomina, aerolineas, turista or divisas under one
 * cfdi:Complemento. Before opening a new section, the methods call cerrarNodo with a section name.
 */
using System;
using System.Text.RegularExpressions;

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Adds one concept line together with its customs data. Checks run in order and only the
        /// first failure is recorded, with code 107, or 207 for an unparsable date. The first
        /// accepted concept calls cerrarNodo("receptor") and opens cfdi:Conceptos. The newest
        /// cfdi:Concepto is left open after return, and the next call closes it through
        /// cerrarNodo("concepto").
        /// </summary>
        public void agregarConceptoIA(double cantidad, string unidad, string noIdentificacion, string descripcion, double valorUnitario, double importe, string numero, string fecha,
            string aduana)
        {
            // A stored error from any earlier call makes this a no-op, so no later call in this
            // class part overwrites the first message.
            if (_mensajeError != "")
                return;

            // Numeric checks use exact equality with 0, so any nonzero value passes, including a
            // negative one.
            if (cantidad == 0)
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto: El campo Cantidad no puede ser 0";
            }
            else if (unidad == "")
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto: El campo Unidad no puede quedar vacío";
            }
            else if (descripcion == "")
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto: El campo Descripción no puede quedar vacío";
            }
            else if (valorUnitario == 0 && !_saltarValidacion)
            {
                // _saltarValidacion relaxes only this check; a zero unit value is then written as
                // is, while quantity and amount must still be nonzero.
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto: El campo Valor Unitario no puede ser 0";
            }
            else if (importe == 0)
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto: El campo Importe no puede ser 0";
            }
            else if (numero == "")
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto con Información Aduanera: El campo número no puede ser 0";
            }
            else if (fecha == "")
            {
                _codigoError = 107;
                _mensajeError = "Faltan parámetros en Nodo Concepto con Información Aduanera: El campo fecha no puede ser 0";
            }
            else
            {


                try
                {
                    // Parsed with DateTime.Parse under the current culture and rewritten as
                    // yyyy-MM-dd, so "2015-01-31 10:00" becomes "2015-01-31" and any time part is
                    // dropped. A failure returns before any XML is written.
                    fecha = DateTime.Parse(fecha).ToString("yyyy-MM-dd");
                }
                catch (Exception)
                {
                    _codigoError = 207;
                    _mensajeError = "Parámetros incorrectos Nodo Concepto: La fecha no es correcta";
                    return;
                }

                // On the first concept only, cerrarNodo("receptor") runs before cfdi:Conceptos
                // opens, and the flag keeps the container from being opened twice.
                if (!_agregadoConceptos)
                {
                    cerrarNodo("receptor");
                    _xmlWrite.WriteStartElement("cfdi:Conceptos");
                    _agregadoConceptos = true;
                }

                // A concept from an earlier call is still open, so it is closed here to make the
                // new concept its sibling rather than its child.
                if (_agregadoConcepto)
                {
                    cerrarNodo("concepto");
                }

                _xmlWrite.WriteStartElement("cfdi:Concepto");

                _xmlWrite.WriteAttributeString("cantidad", FormatoNumero(cantidad, _decimales));
                _xmlWrite.WriteAttributeString("unidad", unidad);

                // A blank or whitespace-only identifier leaves the attribute out; otherwise the
                // value is written untrimmed.
                if (noIdentificacion.Trim() != "")
                {
                    _xmlWrite.WriteAttributeString("noIdentificacion", noIdentificacion);
                }

                _xmlWrite.WriteAttributeString("descripcion", descripcion);
                _xmlWrite.WriteAttributeString("valorUnitario", FormatoNumero(valorUnitario, _decimales));
                _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));

                // The customs data is a child of the concept and is closed at once below, which
                // leaves cfdi:Concepto itself open.
                _xmlWrite.WriteStartElement("cfdi:InformacionAduanera");

                _xmlWrite.WriteAttributeString("numero", numero);
                _xmlWrite.WriteAttributeString("fecha", fecha);
                if (aduana != "")
                    _xmlWrite.WriteAttributeString("aduana", aduana);

                _xmlWrite.WriteEndElement();

                _agregadoConcepto = true;
            }
        }

        /// <summary>
        /// Opens cfdi:Impuestos with optional totals and leaves it open for agregarRetencion and
        /// agregarTraslado. At least one concept must already exist, otherwise code 500 is set.
        /// cerrarNodo("conceptos") runs on every accepted call, including a repeat call that then
        /// returns at the _agregadoImpuestos check without writing anything.
        /// </summary>
        public void agregarImpuestos(double totalImpuestosRetenidos, double totalImpuestosTrasladados)
        {
            if (_mensajeError != "")
                return;

            if (_agregadoConcepto && _agregadoConceptos)
                cerrarNodo("conceptos");
            else
            {
                _mensajeError = "No ha agregado ningún Concepto";
                _codigoError = 500;
                return;
            }

            if (_agregadoImpuestos) return;


            _xmlWrite.WriteStartElement("cfdi:Impuestos");

            // A zero total leaves its attribute out instead of writing 0.
            if (totalImpuestosRetenidos != 0)
            {
                _xmlWrite.WriteAttributeString("totalImpuestosRetenidos",
                    FormatoNumero(totalImpuestosRetenidos, _decimales));
            }

            if (totalImpuestosTrasladados != 0)
            {
                _xmlWrite.WriteAttributeString("totalImpuestosTrasladados",
                    FormatoNumero(totalImpuestosTrasladados, _decimales));
            }

            // agregarRetencion and agregarTraslado do nothing until this is set. Later sections
            // test it to decide whether to call cerrarNodo("impuestos").
            _agregadoImpuestos = true;
        }

        /// <summary>
        /// Adds one self-closed cfdi:Retencion. All retentions must come before any traslado, or
        /// code 500 is set. The first call opens cfdi:Retenciones after
        /// cerrarNodo("nodoImpuestos"), and later calls append siblings inside it.
        /// </summary>
        public void agregarRetencion(string impuesto, double importe)
        {
            if ((_mensajeError != "")) return;

            // Without agregarImpuestos the call is ignored and no error is set.
            if (!_agregadoImpuestos) return;

            if (_agregadoTraslados)
            {
                _codigoError = 500;
                _mensajeError = "Debe ingresar el nodo Retenciones antes que el nodo Traslados";
            }
            else if (impuesto == "")
            {
                _codigoError = 108;
                _mensajeError = "Faltan parámetros en el Nodo Retencion: El campo Impuesto no puede quedar vacío.";
            }
            else
            {
                if ((impuesto != ""))
                {
                    // Only the exact, case-sensitive strings "ISR" and "IVA" pass, so "isr" gets
                    // code 208.
                    if ((impuesto != "ISR" && impuesto != "IVA"))
                    {
                        _codigoError = 208;
                        _mensajeError = "Parámetros incorrectos Nodo Retencion: El campo Impuesto debe ser: 'ISR' o 'IVA'.";
                        return;
                    }
                }

                if ((!_agregadoRetenciones))
                {
                    cerrarNodo("nodoImpuestos");
                    _xmlWrite.WriteStartElement("cfdi:Retenciones");
                }

                _xmlWrite.WriteStartElement("cfdi:Retencion");
                _xmlWrite.WriteAttributeString("impuesto", impuesto);
                _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
                _xmlWrite.WriteEndElement();

                _agregadoRetenciones = true;

                // An ISR retention is what allows deduction type 2 in agregarDeduccion.
                if ((impuesto == "ISR"))
                    _agregadoISR = true;
            }
        }

        /// <summary>
        /// Adds one self-closed cfdi:Traslado, opening cfdi:Traslados after
        /// cerrarNodo("nodosImpuestos") on the first call. There is no ordering check here, but
        /// once this runs, agregarRetencion rejects any further retentions.
        /// </summary>
        public void agregarTraslado(string impuesto, double tasa, double importe)
        {
            if ((_mensajeError != "")) return;

            if (!_agregadoImpuestos) return;

            if (impuesto == "")
            {
                _codigoError = 109;
                _mensajeError = "Faltan parámetros en el Nodo Traslado: El campo Impuesto no puede quedar vacío.";
            }
            else
            {
                if ((impuesto != ""))
                {
                    // Accepted values are exactly "IVA" and "IEPS"; any other value stops with
                    // code 209.
                    if ((impuesto != "IVA" && impuesto != "IEPS"))
                    {
                        _codigoError = 209;
                        _mensajeError = "Parámetros incorrectos Nodo Traslado: el campo Impuesto debe ser 'IVA' o 'IEPS'.";
                        return;
                    }
                }

                if ((!_agregadoTraslados))
                {
                    cerrarNodo("nodosImpuestos");
                    _xmlWrite.WriteStartElement("cfdi:Traslados");
                }

                _xmlWrite.WriteStartElement("cfdi:Traslado");
                _xmlWrite.WriteAttributeString("impuesto", impuesto);
                // The rate goes through the same FormatoNumero and _decimales formatting as the
                // amounts.
                _xmlWrite.WriteAttributeString("tasa", FormatoNumero(tasa, _decimales));
                _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
                _xmlWrite.WriteEndElement();

                _agregadoTraslados = true;
            }
        }

        /// <summary>
        /// Validates and opens the nomina:Nomina 1.1 complement for one employee, creating
        /// cfdi:Complemento if no complement exists yet. All checks and date parses run before the
        /// first write, so a rejected call leaves the XML untouched. The exception is
        /// cerrarNodo("impuestos"), which runs first whenever taxes were added, even when
        /// validation then fails. The element stays open so percepciones, deducciones,
        /// incapacidades and horas extra can nest inside it.
        /// </summary>
        public void agregarNomina(string version, string registroPatronal, string numEmpleado, string curp, int tipoRegimen,
            string numSeguriadSocial, string fechaPago, string fechaInicialPago, string fechaFinalPago, int numDiasPagados, string departamento,
            string clabe, string banco, string fechaInicioRelLaboral, int antiguedad, string puesto, string tipoContrato, string tipoJornada,
            string periodicidadPago, double salarioBaseCotApor, string riesgoPuesto, double salarioDiarioIntegrado)
        {

            if ((_mensajeError != "")) return;

            if (_agregadoImpuestos) cerrarNodo("impuestos");

            DateTime auxFechaPago, auxFechaInicialPago, auxFechaFinalPago;
            // A blank risk is allowed and omitted. Otherwise the value is wrapped in pipes and
            // must match a whole token: "3" finds "|3|", while "12" (searched as "|12|") and " 3"
            // (searched as "| 3|") both fail.
            string valoresRiesgoPuesto = "|1|2|3|4|5|";

            if (version != "1.1")
            {
                _codigoError = 211;
                _mensajeError = "Parámetros incorrectos Nodo Nomina: La versión debe ser 1.1";
            }
            else if (numEmpleado.Length < 1 || numEmpleado.Length > 15)
            {
                // The length must be 1 to 15 inclusive, and whitespace counts toward it.
                _codigoError = 211;
                _mensajeError = "Parámetros incorrectos Nodo Nomina: El número de empleado se debe ser entre 1 y 15 caracteres.";
            }
            else if (!curpValida(curp))
            {
                _codigoError = 211;
                _mensajeError = "Parámetros incorrectos Nodo Nomina: La CURP ingresada no es válida";
            }
            else if (tipoRegimen < 2 || tipoRegimen > 10)
            {
                // Regime types 2 through 10 inclusive pass, so 1 and 11 are rejected.
                _codigoError = 211;
                _mensajeError = "Parámetros incorrectos Nodo Nomina: El tipo de régimen no es válido";
            }
            else
            {
                try
                {
                    // Each of the three payment dates is parsed on its own, so the message names
                    // the one that failed. The parsed values are reused below when the dates are
                    // written.
                    auxFechaPago = DateTime.Parse(fechaPago);
                }
                catch
                {
                    _codigoError = 211;
                    _mensajeError = "Parámetros incorrectos Nodo Nomina: El formato de la Fecha de Pago es incorrecto";
                    return;
                }

                try
                {
                    auxFechaInicialPago = DateTime.Parse(fechaInicialPago);
                }
                catch
                {
                    _codigoError = 211;
                    _mensajeError = "Parámetros incorrectos Nodo Nomina: El formato de la Fecha Inicial Pago es incorrecto";
                    return;
                }

                try
                {
                    auxFechaFinalPago = DateTime.Parse(fechaFinalPago);
                }
                catch
                {
                    _codigoError = 211;
                    _mensajeError = "Parámetros incorrectos Nodo Nomina: El formato de la Fecha Final Pago es incorrecto";
                    return;
                }

                // Only zero is rejected, so a negative day count passes.
                if (numDiasPagados == 0)
                {
                    _codigoError = 111;
                    _mensajeError = "Faltan parámetros en el Nodo Nomina: El campo Numeros de Días Pagados no puede ser 0";
                }
                else if (periodicidadPago.Length < 1 || periodicidadPago.Length > 100)
                {
                    _codigoError = 211;
                    _mensajeError = "Parámetros incorrectos Nodo Nomina: La Periodicidad de Pago debe tener entre 1 y 100 caracteres";
                }
                else if (riesgoPuesto.Trim() != "" && !valoresRiesgoPuesto.Contains("|" + riesgoPuesto + "|"))
                {
                    _codigoError = 211;
                    _mensajeError = "Parámetros incorrectos Nodo Nomina: El riesgo de puesto debe estar entre 1 a 5";
                }
                else
                {
                    // Initialized so the variable is definitely assigned. The attribute further
                    // down is written only under the same nonblank test that assigns the parsed
                    // date here.
                    DateTime fechaInicioRelLaboralAux = DateTime.MinValue;
                    if (fechaInicioRelLaboral.Trim() != "")
                    {
                        try
                        {
                            fechaInicioRelLaboralAux = DateTime.Parse(fechaInicioRelLaboral);
                        }
                        catch
                        {
                            _codigoError = 211;
                            _mensajeError = "Parámetros incorrectos Nodo Nomina: El formato de la Fecha Inicio Relación Laboral es incorrecto";
                            return;
                        }
                    }

                    // Stored on the instance only after every check has passed.
                    _numEmpleado = numEmpleado;

                    // This flag is shared with the other complement methods, so only the first of
                    // them opens cfdi:Complemento.
                    if ((!_agregadoComplemento))
                    {
                        _xmlWrite.WriteStartElement("cfdi:Complemento");
                        _agregadoComplemento = true;
                    }

                    _xmlWrite.WriteStartElement("nomina:Nomina");
                    // The namespace and schema location of the nomina complement are declared on
                    // the element itself.
                    _xmlWrite.WriteAttributeString("xmlns:nomina", "http://www.sat.gob.mx/nomina");
                    _xmlWrite.WriteAttributeString("xsi:schemaLocation",
                        "http://www.sat.gob.mx/nomina http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina11.xsd");
                    _xmlWrite.WriteAttributeString("Version", version);

                    if (registroPatronal.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("RegistroPatronal", registroPatronal);
                    }

                    _xmlWrite.WriteAttributeString("NumEmpleado", numEmpleado);
                    _xmlWrite.WriteAttributeString("CURP", curp);
                    _xmlWrite.WriteAttributeString("TipoRegimen", tipoRegimen.ToString());

                    if (numSeguriadSocial.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("NumSeguridadSocial", numSeguriadSocial);
                    }

                    // The "K" specifier adds zone information only when the parsed DateTime
                    // carries it. "2015-01-31" (Kind Unspecified) is written as "2015-01-31",
                    // while input with an offset parses to local time and gets the local offset
                    // appended.
                    _xmlWrite.WriteAttributeString("FechaPago", auxFechaPago.ToString("yyyy-MM-ddK"));
                    _xmlWrite.WriteAttributeString("FechaInicialPago", auxFechaInicialPago.ToString("yyyy-MM-ddK"));
                    _xmlWrite.WriteAttributeString("FechaFinalPago", auxFechaFinalPago.ToString("yyyy-MM-ddK"));
                    _xmlWrite.WriteAttributeString("NumDiasPagados", numDiasPagados.ToString());

                    if (departamento.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("Departamento", departamento);
                    }

                    if (clabe.Trim() != "")
                    {
                        // The pattern is not anchored, so it matches any value that contains 18
                        // consecutive digits. A value without such a run is left out and no error
                        // is set.
                        Regex reg = new Regex("[0-9]{18}");
                        if (reg.IsMatch(clabe)) _xmlWrite.WriteAttributeString("CLABE", clabe);
                    }

                    if (banco.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("Banco", banco);
                    }

                    if (fechaInicioRelLaboral.Trim() != "")
                    {
                        // This date was parsed above, before any element was written.
                        _xmlWrite.WriteAttributeString("FechaInicioRelLaboral",
                            fechaInicioRelLaboralAux.ToString("yyyy-MM-ddK"));
                    }

                    // Zero seniority is treated as absent and omitted.
                    if (antiguedad != 0)
                    {
                        _xmlWrite.WriteAttributeString("Antiguedad", antiguedad.ToString());
                    }

                    if (puesto.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("Puesto", puesto);
                    }

                    if (tipoContrato.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("TipoContrato", tipoContrato);
                    }

                    if (tipoJornada.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("TipoJornada", tipoJornada);
                    }

                    _xmlWrite.WriteAttributeString("PeriodicidadPago", periodicidadPago);

                    // Both salaries use plain double.ToString(), so their text follows the current
                    // culture and default precision. A zero value leaves the attribute out.
                    if (salarioBaseCotApor != 0)
                    {
                        _xmlWrite.WriteAttributeString("SalarioBaseCotApor", salarioBaseCotApor.ToString());
                    }

                    if (riesgoPuesto.Trim() != "")
                    {
                        _xmlWrite.WriteAttributeString("RiesgoPuesto", riesgoPuesto);
                    }

                    if (salarioDiarioIntegrado != 0)
                    {
                        _xmlWrite.WriteAttributeString("SalarioDiarioIntegrado", salarioDiarioIntegrado.ToString());
                    }

                    // agregarPercepciones, agregarDeducciones, agregarIncapacidad and
                    // agregarHorasExtra are ignored without an error until this is set.
                    _agregadoNomina = true;
                }
            }
        }

        /// <summary>
        /// Opens nomina:Percepciones once, ignoring repeat calls, and leaves it open for
        /// agregarPercepcion children. It must come before agregarDeducciones, or code 500 is set.
        /// cerrarNodo("nodosNomina") runs before the totals check, so it still happens when the
        /// call then fails with code 112.
        /// </summary>
        public void agregarPercepciones(double totalGravado, double totalExento)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoNomina)) return;

            if ((_agregadoPercepciones)) return;

            if ((_agregadoDeducciones))
            {
                _codigoError = 500;
                _mensajeError = "Debe agregar el nodo Percepciones antes que el nodo Deducciones";
            }
            else
            {
                cerrarNodo("nodosNomina");

                // Only both totals being zero is rejected; for example, gravado 0 with exento
                // 150.5 passes.
                if (totalGravado == 0 && totalExento == 0)
                {
                    _codigoError = 112;
                    _mensajeError =
                        "Faltan parámetros en el Nodo Percepciones: Los campos Total Gravado y Total Exento no pueden ser 0 ambos.";
                }
                else
                {
                    _xmlWrite.WriteStartElement("nomina:Percepciones");
                    _xmlWrite.WriteAttributeString("TotalGravado", FormatoNumero(totalGravado, _decimales));
                    _xmlWrite.WriteAttributeString("TotalExento", FormatoNumero(totalExento, _decimales));

                    _agregadoPercepciones = true;
                }
            }
        }

        /// <summary>
        /// Writes one self-closed nomina:Percepcion inside the open Percepciones element. Here a
        /// missing parent is an error (313), not a silent no-op.
        /// </summary>
        public void agregarPercepcion(int tipoPercepcion, string clave, string concepto, double importeGravado,
            double importeExento)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoPercepciones))
            {
                _codigoError = 313;
                _mensajeError = "Debe agregar el nodo Percepciones antes de empezar con Percepcion";
            }
            else if ((tipoPercepcion < 1 || tipoPercepcion > 42))
            {
                _codigoError = 213;
                _mensajeError = "Parámetros incorrectos Nodo Percepcion: El Tipo de Percepción es incorrecto";
            }
            else if (clave == "")
            {
                _codigoError = 113;
                _mensajeError = "Faltan parámetros en el Nodo Percepcion: El campo Clave no puede quedar vacío";
            }
            else if (concepto == "")
            {
                _codigoError = 113;
                _mensajeError = "Faltan parámetros en el Nodo Percepcion: El campo Concepto no puede quedar vacío";
            }
            else
            {
                // Types 40, 41 and 42 may have both amounts zero; every other type needs at least
                // one nonzero amount.
                if ((tipoPercepcion != 42 && tipoPercepcion != 41 && tipoPercepcion != 40))
                {
                    if (importeGravado == 0 && importeExento == 0)
                    {
                        _codigoError = 113;
                        _mensajeError =
                            "Faltan parámetros en el Nodo Percepcion: Los campos Importe Gravado e Importe Exento no pueden ser 0 ambos.";
                        return;
                    }
                }

                _xmlWrite.WriteStartElement("nomina:Percepcion");
                // D3 pads the type to three digits with zeros, so 1 becomes "001" and 42 becomes
                // "042".
                _xmlWrite.WriteAttributeString("TipoPercepcion", tipoPercepcion.ToString("D3"));
                _xmlWrite.WriteAttributeString("Clave", clave);
                _xmlWrite.WriteAttributeString("Concepto", concepto);
                _xmlWrite.WriteAttributeString("ImporteGravado", FormatoNumero(importeGravado, _decimales));
                _xmlWrite.WriteAttributeString("ImporteExento", FormatoNumero(importeExento, _decimales));
                _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Opens nomina:Deducciones once and leaves it open for agregarDeduccion. There is no order
        /// check here, but after it runs, agregarPercepciones fails with 500. As with percepciones,
        /// cerrarNodo("nodosNomina") runs before the totals check, and code 114 is set on failure.
        /// </summary>
        public void agregarDeducciones(double totalGravado, double totalExento)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoNomina)) return;

            if ((_agregadoDeducciones)) return;

            cerrarNodo("nodosNomina");

            if (totalGravado == 0 && totalExento == 0)
            {
                _codigoError = 114;
                _mensajeError = "Faltan parámetros en el Nodo Deducciones: Los campos Total Gravado y Total Exento no pueden ser 0 ambos.";
            }
            else
            {
                _xmlWrite.WriteStartElement("nomina:Deducciones");
                _xmlWrite.WriteAttributeString("TotalGravado", FormatoNumero(totalGravado, _decimales));
                _xmlWrite.WriteAttributeString("TotalExento", FormatoNumero(totalExento, _decimales));

                _agregadoDeducciones = true;
            }
        }

        /// <summary>
        /// Writes one self-closed nomina:Deduccion. It requires the open Deducciones container
        /// (315), a type from 1 to 21, a nonblank clave and concepto, and at least one nonzero
        /// amount.
        /// </summary>
        public void agregarDeduccion(int tipoDeduccion, string clave, string concepto, double importeGravado,
            double importeExento)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoDeducciones))
            {
                _codigoError = 315;
                _mensajeError = "Debe agregar el nodo Deducciones antes de empezar con Deduccion";
            }
            else if ((tipoDeduccion < 1 || tipoDeduccion > 21))
            {
                _codigoError = 215;
                _mensajeError = "Parámetros incorrectos Nodo Deduccion: El Tipo de Percepción es incorrecto";
            }
            else if (clave == "")
            {
                _codigoError = 115;
                _mensajeError = "Faltan parámetros en el Nodo Deduccion: El campo Clave no puede quedar vacío";
            }
            else if (concepto == "")
            {
                _codigoError = 115;
                _mensajeError = "Faltan parámetros en el Nodo Deduccion: El campo Concepto no puede quedar vacío";
            }
            else if (importeGravado == 0 && importeExento == 0)
            {
                _codigoError = 115;
                _mensajeError =
                    "Faltan parámetros en el Nodo Deduccion: Los campos Importe Gravado e Importe Exento no pueden ser 0 ambos.";
            }
            else
            {
                // Deduction type 2 requires an ISR retention added earlier through
                // agregarRetencion, which itself needs agregarImpuestos, so taxes must be built
                // first.
                if (tipoDeduccion == 2)
                {
                    if (!_agregadoISR)
                    {
                        _codigoError = 305;
                        _mensajeError = "Debe agregar el impuesto ISR para agregar dicha deducción del recibo";
                        return;
                    }
                }

                _xmlWrite.WriteStartElement("nomina:Deduccion");
                _xmlWrite.WriteAttributeString("TipoDeduccion", tipoDeduccion.ToString("D3"));
                _xmlWrite.WriteAttributeString("Clave", clave);
                _xmlWrite.WriteAttributeString("Concepto", concepto);
                _xmlWrite.WriteAttributeString("ImporteGravado", FormatoNumero(importeGravado, _decimales));
                _xmlWrite.WriteAttributeString("ImporteExento", FormatoNumero(importeExento, _decimales));
                _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Adds one nomina:Incapacidad, opening the nomina:Incapacidades container after
        /// cerrarNodo("nodosNomina") on the first call. Disabilities must come before overtime:
        /// once agregarHorasExtra has run, this fails with 500. The type must be 1 to 3 and the
        /// days nonzero, while the discount may be zero and is always written.
        /// </summary>
        public void agregarIncapacidad(int diasIncapacidad, int tipoIncapacidad, double descuento)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoNomina)) return;


            if ((_agregadoHorasExtras))
            {
                _codigoError = 500;
                _mensajeError = "Debe agregar el nodo Incapacidades antes que el nodo HorasExtras";
            }
            else if (diasIncapacidad == 0)
            {
                _codigoError = 116;
                _mensajeError = "Faltan parámetros en el Nodo Incapacidad: El campo Días Incapacidad no puede ser 0";
            }
            else if (tipoIncapacidad < 1 || tipoIncapacidad > 3)
            {
                _codigoError = 216;
                _mensajeError = "Parámetros incorrectos Nodo Incapacidad: El Tipo de Incapacidad no es correcto";
            }
            else
            {
                if ((!_agregadoIncapacidades))
                {
                    cerrarNodo("nodosNomina");
                    _xmlWrite.WriteStartElement("nomina:Incapacidades");
                }

                _xmlWrite.WriteStartElement("nomina:Incapacidad");
                _xmlWrite.WriteAttributeString("DiasIncapacidad", diasIncapacidad.ToString());
                _xmlWrite.WriteAttributeString("TipoIncapacidad", tipoIncapacidad.ToString());
                _xmlWrite.WriteAttributeString("Descuento", FormatoNumero(descuento, _decimales));
                _xmlWrite.WriteEndElement();

                _agregadoIncapacidades = true;
            }
        }

        /// <summary>
        /// Adds one nomina:HorasExtra under a nomina:HorasExtras container that the first call
        /// opens after cerrarNodo("nodosNomina"). TipoHoras must be exactly "Dobles" or "Triples",
        /// and days, hours and amount paid must each be nonzero. Once _agregadoHorasExtras is set,
        /// agregarIncapacidad rejects further disabilities.
        /// </summary>
        public void agregarHorasExtra(int dias, string tipoHoras, int horasExtra, double importePagado)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoNomina)) return;

            if (dias == 0)
            {
                _codigoError = 117;
                _mensajeError = "Faltan parámetros en el Nodo HorasExtra: El campo Días no puede ser 0";
            }
            else if ((tipoHoras != "Dobles" && tipoHoras != "Triples"))
            {
                _codigoError = 217;
                _mensajeError = "Parámetros incorrectos Nodo HorasExtra: El campo Tipo Horas debe ser 'Dobles' o 'Triples'.";
            }
            else if (horasExtra == 0)
            {
                _codigoError = 117;
                _mensajeError = "Faltan parámetros en el Nodo HorasExtra: El campo Horas Extra no puede ser 0";
            }
            else if (importePagado == 0)
            {
                _codigoError = 117;
                _mensajeError = "Faltan parámetros en el Nodo HorasExtra: El campo Importe Pagado no puede ser 0";
            }
            else
            {
                if ((!_agregadoHorasExtras))
                {
                    cerrarNodo("nodosNomina");
                    _xmlWrite.WriteStartElement("nomina:HorasExtras");
                }

                _xmlWrite.WriteStartElement("nomina:HorasExtra");
                _xmlWrite.WriteAttributeString("Dias", dias.ToString());
                _xmlWrite.WriteAttributeString("TipoHoras", tipoHoras);
                _xmlWrite.WriteAttributeString("HorasExtra", horasExtra.ToString());
                _xmlWrite.WriteAttributeString("ImportePagado", FormatoNumero(importePagado, _decimales));
                _xmlWrite.WriteEndElement();

                _agregadoHorasExtras = true;
            }
        }

        /// <summary>
        /// Opens the aerolineas 1.0 complement with its TUA amount. It first calls
        /// cerrarNodo("impuestos") if taxes were added and then cerrarNodo("nodosComplemento"), and
        /// creates cfdi:Complemento if none exists. Validation runs before these calls, so a wrong
        /// version or a zero TUA changes nothing. The element stays open for agregarOtrosCargos.
        /// </summary>
        public void agregarAerolineas(string version, double tua)
        {
            if ((_mensajeError != "")) return;

            if ((version != "1.0"))
            {
                _codigoError = 218;
                _mensajeError = "Parámetros incorrectos Nodo Aerolineas: La versión debe ser 1.0";
            }
            else if (tua == 0)
            {
                _codigoError = 218;
                _mensajeError = "Parámetros incorrectos Nodo Aerolineas: El campo TUA no puede ser 0";
            }
            else
            {
                if (_agregadoImpuestos) cerrarNodo("impuestos");

                cerrarNodo("nodosComplemento");

                if ((!_agregadoComplemento))
                {
                    _xmlWrite.WriteStartElement("cfdi:Complemento");
                    _agregadoComplemento = true;
                }

                _xmlWrite.WriteStartElement("aerolineas:Aerolineas");
                _xmlWrite.WriteAttributeString("xmlns:aerolineas", "http://www.sat.gob.mx/aerolineas");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/aerolineas http://www.sat.gob.mx/sitio_internet/cfd/aerolineas/aerolineas.xsd" );
                _xmlWrite.WriteAttributeString("Version", version);
                _xmlWrite.WriteAttributeString("TUA", FormatoNumero(tua, _decimales));

                _agregadoAerolineas = true;
            }
        }

        /// <summary>
        /// Opens aerolineas:OtrosCargos inside the Aerolineas element and leaves it open for
        /// agregarCargo. Without agregarAerolineas the call is ignored.
        /// </summary>
        public void agregarOtrosCargos(double totalCargos)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoAerolineas)) return;

            if (totalCargos == 0)
            {
                _codigoError = 219;
                _mensajeError = "Parámetros incorrectos Nodo OtrosCargos: El campo TotalCargos no puede ser 0";
            }
            else
            {
                _xmlWrite.WriteStartElement("aerolineas:OtrosCargos");
                _xmlWrite.WriteAttributeString("TotalCargos", FormatoNumero(totalCargos, _decimales));

                _agregadoOtrosCargos = true;
            }
        }

        /// <summary>
        /// Writes one self-closed aerolineas:Cargo. It is ignored unless OtrosCargos was opened,
        /// and it needs a nonblank code and a nonzero amount (120).
        /// </summary>
        public void agregarCargo(string codigoCargo, double importe)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoOtrosCargos)) return;

            if (codigoCargo == "")
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Codigo Cargo no puede quedar vacío";
            }
            else if (importe == 0)
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Importe no puede ser 0";
            }
            else
            {
                _xmlWrite.WriteStartElement("aerolineas:Cargo");
                _xmlWrite.WriteAttributeString("CodigoCargo", codigoCargo);
                _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, _decimales));
                _xmlWrite.WriteEndElement();
            }
        }

        /// <summary>
        /// Opens the TuristaPasajeroExtranjero 1.0 complement. The transit date is parsed and the
        /// transit type checked before cerrarNodo or any write, so every failure (all code 221)
        /// leaves the XML as it was. The element stays open for one agregarDatosTransito child.
        /// </summary>
        public void agregarTurista(string version, string fechaTransito, string tipoTransito)
        {
            if ((_mensajeError != "")) return;

            if ((version != "1.0"))
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: La versión debe ser 1.0";
            }
            else
            {
                DateTime fechaTransitoAux;

                try
                {
                    fechaTransitoAux = DateTime.Parse(fechaTransito);
                }
                catch
                {
                    _codigoError = 221;
                    _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El formato de la fecha es incorrecto";
                    return;
                }

                if ((tipoTransito != "Arribo" && tipoTransito != "Salida"))
                {
                    _codigoError = 221;
                    _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El campo Tipo Tránsito debe ser 'Arribo' o 'Salida')";
                }
                else
                {
                    if (_agregadoImpuestos) cerrarNodo("impuestos");

                    cerrarNodo("nodosComplemento");

                    if ((!_agregadoComplemento))
                    {
                        _xmlWrite.WriteStartElement("cfdi:Complemento");
                        _agregadoComplemento = true;
                    }

                    _xmlWrite.WriteStartElement("tpe:TuristaPasajeroExtranjero");
                    _xmlWrite.WriteAttributeString("xmlns:tpe", "http://www.sat.gob.mx/TuristaPasajeroExtranjero");
                    _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/TuristaPasajeroExtranjero http://www.sat.gob.mx/sitio_internet/cfd/TuristaPasajeroExtranjero/TuristaPasajeroExtranjero.xsd");
                    _xmlWrite.WriteAttributeString("version", version);
                    // The "s" format writes a sortable date-time without zone, such as
                    // "2015-01-31T14:05:00"; a date-only input gives T00:00:00.
                    _xmlWrite.WriteAttributeString("fechadeTransito", fechaTransitoAux.ToString("s"));
                    _xmlWrite.WriteAttributeString("tipoTransito", tipoTransito);

                    _agregadoTurista = true;
                }
            }
        }

        /// <summary>
        /// Writes the single self-closed tpe:datosTransito child. The call is ignored unless the
        /// tourist complement was opened, or if the child was already written.
        /// </summary>
        public void agregarDatosTransito(string via, string tipoId, string numeroId, string nacionalidad, string empresaTransporte,
              string idTransporte)
        {
            if ((_mensajeError != "")) return;

            if ((!_agregadoTurista)) return;

            if ((_agregadoDatosTransito)) return;

            // The way must match one of three accented, capitalized values exactly, so "Aerea"
            // without the accent fails with 222.
            if ((via != "Aérea" && via != "Marítima" && via != "Terrestre"))
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Vía ndebe ser: 'Aérea', 'Marítima' o 'Terrestre'. ";
            }
            else if (tipoId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Tipo Id no puede quedar vacío.";
            }
            else if (numeroId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Numero Id no puede quedar vacío.";
            }
            else if (nacionalidad == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Nacionalidad no puede quedar vacío.";
            }
            else if (empresaTransporte == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Empresa Transporte no puede quedar vacío.";
            }
            else
            {
                _xmlWrite.WriteStartElement("tpe:datosTransito");
                _xmlWrite.WriteAttributeString("Via", via);
                _xmlWrite.WriteAttributeString("TipoId", tipoId);
                _xmlWrite.WriteAttributeString("NumeroId", numeroId);
                _xmlWrite.WriteAttributeString("Nacionalidad", nacionalidad);
                _xmlWrite.WriteAttributeString("EmpresaTransporte", empresaTransporte);
                // IdTransporte is the only optional field. The other fields reject only an exact
                // empty string, so whitespace passes their checks.
                if (idTransporte.Trim() != "")
                    _xmlWrite.WriteAttributeString("IdTransporte", idTransporte);

                _xmlWrite.WriteEndElement();
                _agregadoDatosTransito = true;
            }
        }

        /// <summary>
        /// Adds the divisas 1.0 complement with its operation type, following the same
        /// close-then-open steps as the other complements. It has no children, so its element is
        /// closed right away.
        /// </summary>
        public void agregarDivisas(string version, string tipoOperacion)
        {
            if ((_mensajeError != "")) return;

            if ((version != "1.0"))
            {
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: La versión debe ser 1.0.";
            }
            else if ((tipoOperacion != "compra" && tipoOperacion != "venta"))
            {
                // Only lowercase "compra" and "venta" pass, so "Compra" is rejected with 223.
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: El campo Tipo Operación debe ser 'compra' o 'venta'.";
            }
            else
            {
                if (_agregadoImpuestos) cerrarNodo("impuestos");

                cerrarNodo("nodosComplemento");

                if ((!_agregadoComplemento))
                {
                    _xmlWrite.WriteStartElement("cfdi:Complemento");
                    _agregadoComplemento = true;
                }
                
                _xmlWrite.WriteStartElement("divisas:Divisas");
                _xmlWrite.WriteAttributeString("xmlns:divisas", "http://www.sat.gob.mx/divisas");
                _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/divisas http://www.sat.gob.mx/sitio_internet/cfd/divisas/divisas.xsd");
                _xmlWrite.WriteAttributeString("version", version);
                _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
                _xmlWrite.WriteEndElement();
            }
        }
    }
}
