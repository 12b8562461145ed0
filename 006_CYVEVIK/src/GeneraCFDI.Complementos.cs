/*
 * Writes the optional complement sections of a CFDI XML invoice into the shared _xmlWrite writer,
 * with one public method per SAT complement node, and checks the arguments before anything is
 * written. Errors are sticky: the first failed check stores a code in _codigoError and a text in
 * _mensajeError, and every method then returns at once while that text is non-empty. Top-level
 * methods call CerrarNodosComplemento, open cfdi:Complemento only once via _agregadoComplemento,
 * and emit their root element with its namespace and schema location. Child methods write only
 * when their parent's _agregado flag is set, so parent calls must come first and children nest
 * inside elements still open.
 */
using System;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Opens the aerolineas:Aerolineas complement and leaves it open, so agregarOtrosCargos and
        /// agregarCargo nest their elements inside it. Only version "1.0" and a non-zero TUA are
        /// accepted. Only exact zero is refused, so a negative TUA passes, as do the other amounts
        /// checked against 0 in this class.
        /// </summary>
        public void agregarAerolineas(string version, Double tua)
        {
            // Sticky error guard: once any method has set _mensajeError, this call and every later
            // one writes nothing, so one failed step turns the rest of the build sequence into
            // no-ops.
            if (_mensajeError != "") return;
            // The version is compared as an exact string, so "1.00" or " 1.0" fail the same way as
            // "2.0".
            if (version != "1.0")
            {
                _codigoError = 218;
                _mensajeError = "Parámetros incorrectos Nodo Aerolineas: La versión debe ser 1.0";
                return;
            }

            if (tua == 0)
            {
                _codigoError = 218;
                _mensajeError = "Parámetros incorrectos Nodo Aerolineas: El campo TUA no puede ser 0";
                return;
            }

            // XmlWriter makes any still-open element the parent of the next start element, so
            // this call comes before cfdi:Complemento is opened.
            CerrarNodosComplemento();
            // The wrapper is written at most once and gets no end call here. While the flag stays
            // true, each later complement skips this block, so all complement roots written by
            // these methods share one cfdi:Complemento parent.
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }

            _xmlWrite.WriteStartElement("aerolineas:Aerolineas");
            // Declares the prefix used by this element and its children. The schemaLocation value
            // pairs the namespace URI with its XSD address, separated by a space, as XML Schema
            // instance attributes require.
            _xmlWrite.WriteAttributeString("xmlns:aerolineas", "http://www.sat.gob.mx/aerolineas");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/aerolineas http://www.sat.gob.mx/sitio_internet/cfd/aerolineas/aerolineas.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            // _decimales is the invoice-wide precision, so TUA follows it, unlike the fuel and
            // voucher totals further down, which are fixed at 2 decimals.
            _xmlWrite.WriteAttributeString("TUA", FormatoNumero(tua, _decimales));
            // Enables agregarOtrosCargos. Without this flag, charge calls are dropped.
            _agregadoAerolineas = true;
        }


        /// <summary>
        /// Opens aerolineas:OtrosCargos inside the open Aerolineas element and leaves it open for
        /// agregarCargo. If agregarAerolineas has not run, it returns silently with no error code
        /// or message, so the call order matters even though nothing reports it.
        /// </summary>
        public void agregarOtrosCargos(Double totalCargos)
        {
            if (_mensajeError != "") return;
            if (!_agregadoAerolineas) return;
            if (totalCargos == 0)
            {
                _codigoError = 219;
                _mensajeError = "Parámetros incorrectos Nodo OtrosCargos: El campo TotalCargos no puede ser 0";
                return;
            }

            // There is no end element here, so each agregarCargo that follows becomes a child of
            // OtrosCargos.
            _xmlWrite.WriteStartElement("aerolineas:OtrosCargos");
            _xmlWrite.WriteAttributeString("TotalCargos", FormatoNumero(totalCargos, _decimales));
            _agregadoOtrosCargos = true;
        }

        /// <summary>
        /// Writes one self-contained aerolineas:Cargo element. Because it ends its own element,
        /// repeated calls produce sibling Cargo entries under the open OtrosCargos. Without a prior
        /// agregarOtrosCargos, the charge is dropped without an error.
        /// </summary>
        public void agregarCargo(string codigoCargo, Double importe)
        {
            if (_mensajeError != "") return;
            if (!_agregadoOtrosCargos) return;

            // Only the exact empty string is rejected. A code made of spaces passes and is written
            // as given.
            if (codigoCargo == "")
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Codigo Cargo no puede quedar vacío";
                return;
            }

            if (importe == 0)
            {
                _codigoError = 120;
                _mensajeError = "Faltan parámetros en el Nodo Cargo: El campo Importe no puede ser 0";
                return;
            }

            _xmlWrite.WriteStartElement("aerolineas:Cargo");
            _xmlWrite.WriteAttributeString("CodigoCargo", codigoCargo);
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, _decimales));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Opens tpe:TuristaPasajeroExtranjero and leaves it open for its agregarDatosTransito
        /// child. The date string is parsed and written again in a fixed format, so the caller's
        /// own format never reaches the XML.
        /// </summary>
        public void agregarTurista(string version, string fechaTransito, string tipoTransito)
        {
            if (_mensajeError != "") return;
            if (version != "1.0")
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: La versión debe ser 1.0";
                return;
            }

            DateTime fTransito;
            try
            {
                // DateTime.Parse follows the current culture, so an ambiguous day/month string is
                // read in that culture's order. Any exception it raises, including the one for a
                // null string, lands in the bare catch below.
                fTransito = DateTime.Parse(fechaTransito);
            }
            catch
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El formato de la fecha es incorrecto";
                return;
            }

            // The comparison is exact and case-sensitive: "arribo" or "Salida " with a trailing
            // space is rejected.
            if ((tipoTransito != "Arribo") && (tipoTransito != "Salida"))
            {
                _codigoError = 221;
                _mensajeError = "Parámetros incorrectos Nodo TuristaPasajeroExtranjero: El campo Tipo Tránsito debe ser 'Arribo' o 'Salida')";
                return;
            }

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("tpe:TuristaPasajeroExtranjero");
            _xmlWrite.WriteAttributeString("xmlns:tpe", "http://www.sat.gob.mx/TuristaPasajeroExtranjero");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/TuristaPasajeroExtranjero http://www.sat.gob.mx/sitio_internet/cfd/TuristaPasajeroExtranjero/TuristaPasajeroExtranjero.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            // "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss, so a date-only input is written
            // with a time of 00:00:00.
            _xmlWrite.WriteAttributeString("fechadeTransito", fTransito.ToString("s"));
            _xmlWrite.WriteAttributeString("tipoTransito", tipoTransito);
            // Enables agregarDatosTransito. The tourist element stays open, so datosTransito
            // becomes its child.
            _agregadoTurista = true;
        }

        /// <summary>
        /// Writes the single tpe:datosTransito child of the tourist complement. It needs
        /// agregarTurista first and refuses a second entry: while _agregadoDatosTransito is set, a
        /// later call returns without writing or reporting anything. The five leading fields are
        /// required and IdTransporte is optional.
        /// </summary>
        public void agregarDatosTransito(string via, string tipoId, string numeroId, string nacionalidad, string empresaTransporte, string idTransporte)
        {
            if (_mensajeError != "") return;
            if (!_agregadoTurista) return;
            if (_agregadoDatosTransito) return;

            // The values must match exactly, accents and capitals included, so "Aerea" without the
            // accent or "aérea" in lower case fails.
            if ((via != "Aérea") && (via != "Marítima") && (via != "Terrestre"))
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Vía ndebe ser: 'Aérea', 'Marítima' o 'Terrestre'. ";
                return;
            }

            if (tipoId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Tipo Id no puede quedar vacío.";
                return;
            }

            if (numeroId == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Numero Id no puede quedar vacío.";
                return;
            }

            if (nacionalidad == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Nacionalidad no puede quedar vacío.";
                return;
            }

            if (empresaTransporte == "")
            {
                _codigoError = 222;
                _mensajeError = "Parámetros incorrectos Nodo datosTransito: El campo Empresa Transporte no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("tpe:datosTransito");
            _xmlWrite.WriteAttributeString("Via", via);
            _xmlWrite.WriteAttributeString("TipoId", tipoId);
            _xmlWrite.WriteAttributeString("NumeroId", numeroId);
            _xmlWrite.WriteAttributeString("Nacionalidad", nacionalidad);
            _xmlWrite.WriteAttributeString("EmpresaTransporte", empresaTransporte);
            // IdTransporte is optional: blank or whitespace-only text omits the attribute. When it
            // is present, the untrimmed value is written.
            if (idTransporte.Trim() != "") _xmlWrite.WriteAttributeString("IdTransporte", idTransporte);
            _xmlWrite.WriteEndElement();
            _agregadoDatosTransito = true;
        }

        /// <summary>
        /// Writes the complete divisas:Divisas complement in one step. It opens and closes the
        /// element itself and sets no flag, since no child method depends on it.
        /// </summary>
        public void agregarDivisas(string version, string tipoOperacion)
        {
            if (_mensajeError != "") return;
            if (version != "1.0")
            {
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: La versión debe ser 1.0.";
                return;
            }

            // Lower-case "compra" and "venta" are required here, unlike the capitalised choices of
            // other complements in this class.
            if ((tipoOperacion != "compra") && (tipoOperacion != "venta"))
            {
                _codigoError = 223;
                _mensajeError = "Parámetros incorrectos Nodo Divisas: El campo Tipo Operación debe ser 'compra' o 'venta'.";
                return;
            }
            CerrarNodosComplemento();
            if (!_agregadoComplemento)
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

        /// <summary>
        /// Opens consumodecombustibles:ConsumoDeCombustibles and leaves it open for
        /// agregarConceptoConsumoCombustibles. Both totals are written with 2 decimals whatever
        /// _decimales holds.
        /// </summary>
        public void agregarConsumoCombustibles(string version, string tipoOperacion, string numeroCuenta, Double subTotal, Double total)
        {
            if (_mensajeError != "") return;
            if (version != "1.0")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: La versión debe ser 1.0";
                return;
            }
            // This is the only accepted operation type and must be spelled with the accented é.
            // Any other spelling fails.
            if (tipoOperacion != "monedero electrónico")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Tipo Operación de ser 'monedero electrónico'.";
                return;
            }

            if (numeroCuenta == "")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Número de Cuenta no puede quedar vacío";
                return;
            }

            // Only total must be non-zero. subTotal is not checked and is treated as optional
            // below.
            if (total == 0)
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Total no puede ser 0.";
                return;
            }
            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("consumodecombustibles:ConsumoDeCombustibles");
            _xmlWrite.WriteAttributeString("xmlns:consumodecombustibles", "http://www.sat.gob.mx/consumodecombustibles");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/consumodecombustibles http://www.sat.gob.mx/sitio_internet/cfd/consumodecombustibles/consumodecombustibles.xsd ");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
            _xmlWrite.WriteAttributeString("numeroDeCuenta", numeroCuenta);
            // Passing 0 for subTotal omits the attribute. For example, subTotal 0 with total 150.5
            // writes only total="150.50" if FormatoNumero pads to the given decimals.
            if (subTotal != 0) _xmlWrite.WriteAttributeString("subTotal", FormatoNumero(subTotal, 2));
            _xmlWrite.WriteAttributeString("total", FormatoNumero(total, 2));
            _agregadoConsumoCombustibles = true;
        }

        /// <summary>
        /// Adds one fuel concept inside the open fuel complement. The first call opens the shared
        /// consumodecombustibles:Conceptos wrapper, and each concept is left open so
        /// agregarDeterminado can nest its tax details under it. Nothing is written unless
        /// agregarConsumoCombustibles ran first.
        /// </summary>
        public void agregarConceptoConsumoCombustibles(string identificador, string fecha, string rfc, string claveEstacion, Double cantidad, string nombreCombustible, string folioOperacion, Double valorUnitario, Double importe)
        {
            if (_mensajeError != "") return;
            if (!_agregadoConsumoCombustibles) return;
            if (identificador == "")
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Identificador no puede quedar vacío.";
                return;
            }
            DateTime valorfecha;
            try
            {
                // The parsed value, not the caller's string, is written below in the "s" pattern,
                // so any input format the current culture accepts is normalised.
                valorfecha = DateTime.Parse(fecha);
            }
            catch
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El formato de la fecha es incorrecto.";
                return;
            }
            if (!rfcValido(rfc))
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El RFC no tiene un formato válido.";
                return;
            }
            if (claveEstacion == "")
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Clave Estación no puede quedar vacío.";
                return;
            }
            // Only the upper bound can trigger here, because the empty case was caught just above:
            // 10 characters pass and 11 fail.
            if ((claveEstacion.Length < 1) || (claveEstacion.Length > 10))
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Clave Estación debe tener de 1 a 10 caracteres.";
                return;
            }
            if (cantidad == 0)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Cantidad no puede ser 0";
                return;
            }
            if (nombreCombustible == "")
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Nombre Combustible no puede quedar vacío.";
                return;
            }
            if (folioOperacion == "")
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Folio Operación no puede quedar vacío.";
                return;
            }

            if (valorUnitario == 0)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Valor Unitario no puede ser 0.";
                return;
            }

            if (importe == 0)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Importe no puede ser 0.";
                return;
            }
            cerrarNodo("nodosCombustible");
            // The Conceptos wrapper is opened once. Later concepts are written inside the same
            // element because the flag stays set.
            if (!_agregadoConceptosCombustibles)
            {
                _xmlWrite.WriteStartElement("consumodecombustibles:Conceptos");
                _agregadoConceptosCombustibles = true;
            }
            _xmlWrite.WriteStartElement("consumodecombustibles:ConceptoConsumoDeCombustibles");
            _xmlWrite.WriteAttributeString("identificador", identificador);
            _xmlWrite.WriteAttributeString("fecha", valorfecha.ToString("s"));
            _xmlWrite.WriteAttributeString("rfc", rfc);
            _xmlWrite.WriteAttributeString("claveEstacion", claveEstacion);
            // cantidad uses the invoice-wide _decimales, while valorUnitario and importe are fixed
            // at 2 decimals.
            _xmlWrite.WriteAttributeString("cantidad", FormatoNumero(cantidad, _decimales));
            _xmlWrite.WriteAttributeString("nombreCombustible", nombreCombustible);
            _xmlWrite.WriteAttributeString("folioOperacion", folioOperacion);
            _xmlWrite.WriteAttributeString("valorUnitario", FormatoNumero(valorUnitario, 2));
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, 2));
            // Enables agregarDeterminado for the concept just opened. The concept element has no
            // end call here.
            _agregadoConceptoC = true;
        }

        /// <summary>
        /// Adds a consumodecombustibles:Determinado tax line under the open fuel concept. The first
        /// call opens a Determinados wrapper that stays open. Each Determinado closes itself, so
        /// repeated calls produce siblings inside the same wrapper.
        /// </summary>
        public void agregarDeterminado(string impuesto, Double tasa, Double importe)
        {
            if (_mensajeError != "") return;
            if (!_agregadoConceptoC) return;
            // Only the upper-case tax names are accepted, so "iva" fails.
            if ((impuesto != "IVA") && (impuesto != "IEPS"))
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo Determinado: El campo Impuesto debe ser 'IVA' o 'IEPS'.";
                return;
            }

            if (tasa == 0)
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo Determinado: El campo Tasa no puede ser 0.";
                return;
            }

            if (importe == 0)
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo Determinado: El campo Importe no puede ser 0.";
                return;
            }

            if (!_agregadoDeterminados)
            {
                _xmlWrite.WriteStartElement("consumodecombustibles:Determinados");
                _agregadoDeterminados = true;
            }
            _xmlWrite.WriteStartElement("consumodecombustibles:Determinado");
            _xmlWrite.WriteAttributeString("impuesto", impuesto);
            // Both tasa and importe use _decimales here, unlike the concept's 2-decimal amounts.
            _xmlWrite.WriteAttributeString("tasa", FormatoNumero(tasa, _decimales));
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes the complete donat:Donatarias complement in one call. It checks the arguments,
        /// wraps them in cfdi:Complemento if needed, then opens and closes the element. Only
        /// version "1.1" gets past the first check, and the leyenda text is not checked for
        /// emptiness.
        /// </summary>
        public void agregarDonatarias(string version, string noAutorizacion, string fechaAutorizacion, string leyenda)
        {
            if (_mensajeError != "") return;
            if (version != "1.1")
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: La versión debe ser 1.1";
                return;
            }

            if (noAutorizacion == "")
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El campo Numero de Autorización no puede quedar vacío.";
                return;
            }

            DateTime valorfecha;
            try
            {
                valorfecha = DateTime.Parse(fechaAutorizacion);
            }
            catch
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El formato de la fecha es incorrecto";
                return;
            }
            if (version == "1.0")
            {
                leyenda = "Este comprobante ampara un donativo, el cual será destinado por la donataria a los fines propios de su objeto social. En el caso de que los bienes donados hayan sido deducidos previamente para los efectos del impuesto sobre la renta, este donativo no es deducible. La reproducción no autorizada de este comprobante constituye un delito en los términos de las disposiciones fiscales.";
            }

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("donat:Donatarias");
            _xmlWrite.WriteAttributeString("xmlns:donat", "http://www.sat.gob.mx/donat");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/donat http://www.sat.gob.mx/sitio_internet/cfd/donat/donat.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("noAutorizacion", noAutorizacion);
            // Only the date part is kept: "yyyy-MM-dd" drops any time given in fechaAutorizacion.
            _xmlWrite.WriteAttributeString("fechaAutorizacion", valorfecha.ToString("yyyy-MM-dd"));
            _xmlWrite.WriteAttributeString("leyenda", leyenda);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Opens leyendasFisc:LeyendasFiscales and leaves it open for agregarLeyenda children. No
        /// child can be written until this has run.
        /// </summary>
        public void agregarLeyendasFiscales(string version)
        {
            if (_mensajeError != "") return;
            if (version != "1.0")
            {
                _codigoError = 228;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: La versión debe ser 1.0";
                return;
            }

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("leyendasFisc:LeyendasFiscales");
            _xmlWrite.WriteAttributeString("xmlns:leyendasFisc", "http://www.sat.gob.mx/leyendasFiscales");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/leyendasFiscales http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _agregadoLeyendasFiscales = true;
        }

        /// <summary>
        /// Adds one self-closing leyendasFisc:Leyenda under the open LeyendasFiscales element, so
        /// repeated calls give sibling legends. Only the text is required. Without a prior
        /// agregarLeyendasFiscales, the call is dropped silently.
        /// </summary>
        public void agregarLeyenda(string disposicionFiscal, string norma, string textoLeyenda)
        {
            if (_mensajeError != "") return;
            if (!_agregadoLeyendasFiscales) return;
            if (textoLeyenda == "")
            {
                _codigoError = 229;
                _mensajeError = "Parámetros incorrectos Nodo Leyenda: El campo Texto Leyenda no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("leyendasFisc:Leyenda");
            // Optional attributes are skipped when blank or whitespace-only. When they are
            // present, the untrimmed value is written.
            if (disposicionFiscal.Trim() != "") _xmlWrite.WriteAttributeString("disposicionFiscal", disposicionFiscal);
            if (norma.Trim() != "") _xmlWrite.WriteAttributeString("norma", norma);
            _xmlWrite.WriteAttributeString("textoLeyenda", textoLeyenda);
            _xmlWrite.WriteEndElement();
            _agregadoLeyenda = true;
        }

        /// <summary>
        /// Opens valesdedespensa:ValesDeDespensa and leaves it open for
        /// agregarConceptoValesDespensa. registroPatronal is optional. numeroCuenta is required
        /// with 1 to 20 characters, and total must be non-zero and is written with 2 decimals.
        /// </summary>
        public void agregarValesDespensa(string version, string tipoOperacion, string registroPatronal, string numeroCuenta, Double total)
        {
            if (_mensajeError != "") return;
            if (version != "1.0")
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: La versión debe ser 1.0.";
                return;
            }

            if (tipoOperacion != "monedero electrónico")
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Tipo Operación debe ser 'monedero electrónico'.";
                return;
            }

            // An empty registroPatronal skips the length check here and, later, the attribute. A
            // non-empty one must be at most 20 characters, so 21 fails.
            if (registroPatronal != "")
            {
                if ((registroPatronal.Length < 1) || (registroPatronal.Length > 20))
                {
                    _codigoError = 230;
                    _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Registro Patronal  debe tener de 1 a 20 caracteres.";
                    return;
                }
            }
            if (numeroCuenta == "")
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Número de Cuenta no puede quedar vacío.";
                return;
            }
            // Only the 20-character upper limit can trigger here, because the empty case was
            // caught just above: 21 characters fail.
            if ((numeroCuenta.Length < 1) || (numeroCuenta.Length > 20))
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Número de Cuenta debe tener de 1 a 20 caracteres.";
                return;
            }
            if (total == 0)
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Total no puede ser 0";
                return;
            }
            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("valesdedespensa:ValesDeDespensa");
            _xmlWrite.WriteAttributeString("xmlns:valesdedespensa", "http://www.sat.gob.mx/valesdedespensa");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/valesdedespensa http://www.sat.gob.mx/sitio_internet/cfd/valesdedespensa/valesdedespensa.xsd ");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
            // A whitespace-only registroPatronal passes the length check above but is still
            // omitted here.
            if (registroPatronal.Trim() != "") _xmlWrite.WriteAttributeString("registroPatronal", registroPatronal);
            _xmlWrite.WriteAttributeString("numeroDeCuenta", numeroCuenta);
            _xmlWrite.WriteAttributeString("total", FormatoNumero(total, 2));
            _agregadoValesDespensa = true;
        }

        /// <summary>
        /// Adds one valesdedespensa:Concepto employee line under the open vouchers complement. The
        /// first call opens the Conceptos wrapper and leaves it open, so later concepts join it.
        /// Each Concepto closes itself. Nothing is written unless agregarValesDespensa ran first.
        /// </summary>
        public void agregarConceptoValesDespensa(string identificador, string fecha, string rfc, string curp, string nombre, string numSeguridadSocial, Double importe)
        {
            if (_mensajeError != "") return;
            if (!_agregadoValesDespensa) return;
            if (identificador == "")
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Identificador no puede quedar vacío.";
                return;
            }

            // The identifier takes 1 to 20 characters: 20 passes and 21 fails.
            if ((identificador.Length < 1) || (identificador.Length > 20))
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Identificador debe tener de 1 a 20 caracteres.";
                return;
            }

            DateTime valorfecha;
            try
            {
                valorfecha = DateTime.Parse(fecha);
            }
            catch
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: La fecha tiene un formato incorrecto.";
                return;
            }

            // The RFC and CURP are checked by helpers elsewhere in this class. A failure from
            // either one stops the concept with code 231.
            if (!rfcValido(rfc))
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El RFC tiene un formato no válido.";
                return;
            }

            if (!curpValida(curp))
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: La CURP no es válida.";
                return;
            }

            if (nombre == "")
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Nombre no puede quedar vacío.";
                return;
            }

            // For the name, 100 characters pass and 101 fail.
            if ((nombre.Length < 1) || (nombre.Length > 100))
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Nombre debe tener de 1 a 100 caracteres.";
                return;
            }

            // Accepts 1 to 15 characters, so an empty numSeguridadSocial fails here with length 0
            // and 16 characters fail as too long.
            if ((numSeguridadSocial.Length < 1) || (numSeguridadSocial.Length > 15))
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Número de Seguridad Social debe tener de 1 a 15 caracteres.";
                return;
            }

            if (importe == 0)
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Importe no puede ser 0.";
                return;
            }

            // The wrapper is opened once. Later concepts reuse it while the flag stays set.
            if (!_agregadoConceptosVD)
            {
                _xmlWrite.WriteStartElement("valesdedespensa:Conceptos");
                _agregadoConceptosVD = true;
            }
            _xmlWrite.WriteStartElement("valesdedespensa:Concepto");
            _xmlWrite.WriteAttributeString("identificador", identificador);
            // The date is normalised to the sortable yyyy-MM-ddTHH:mm:ss pattern, and the amount
            // is fixed at 2 decimals below.
            _xmlWrite.WriteAttributeString("fecha", valorfecha.ToString("s"));
            _xmlWrite.WriteAttributeString("rfc", rfc);
            _xmlWrite.WriteAttributeString("curp", curp);
            _xmlWrite.WriteAttributeString("nombre", nombre);
            if (numSeguridadSocial.Trim() != "") _xmlWrite.WriteAttributeString("numSeguridadSocial", numSeguridadSocial);
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, 2));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Opens notariospublicos:NotariosPublicos and leaves it open for agregarDescInmueble and
        /// agregarDatosOperacion. A second call returns early while _agregadoNotariosPublicos is
        /// set, so only one such complement is opened.
        /// </summary>
        public void agregarNotariosPublicos(string version)
        {
            if (_mensajeError != "") return;
            if (_agregadoNotariosPublicos) return;
            if (version != "1.0")
            {
                _codigoError = 242;
                _mensajeError = "242 Parámetros incorrectos Nodo NotariosPublicos: La versión debe ser 1.0";
                return;
            }

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("notariospublicos:NotariosPublicos");
            _xmlWrite.WriteAttributeString("xmlns:notariospublicos", "http://www.sat.gob.mx/notariospublicos");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/notariospublicos http://www.sat.gob.mx/sitio_internet/cfd/notariospublicos/notariospublicos.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _agregadoNotariosPublicos = true;
        }

        /// <summary>
        /// Adds one notariospublicos:DescInmueble property description. The first call opens a
        /// DescInmuebles wrapper that is left open for later properties. Calle, Municipio, Estado,
        /// Pais and CodigoPostal are required, and the other address parts are omitted when blank.
        /// </summary>
        public void agregarDescInmueble(string tipoInmueble, string calle, string noExterior, string noInterior, string colonia,
            string localidad, string referencia, string municipio, int estado, string pais, string codigoPostal)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;
            // This is a pipe-delimited catalogue test: "03" matches as "|03|", while "3" or "003"
            // do not, because the delimiters force a whole-code match. An empty code becomes "||",
            // which is absent.
            string textolista = "|01|02|03|04|05|";
            if (!textolista.Contains("|" + tipoInmueble + "|"))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Tipo de Inmueble no es válido.";
                return;
            }
            if (calle == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Calle no puede quedar vacío.";
                return;
            }
            if (municipio == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Municipio no puede quedar vacío.";
                return;
            }
            // The state number must be from 1 to 32, so 0 or 33 fails.
            if ((estado < 1) || (estado > 32))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El número de Estado no es válido.";
                return;
            }
            if (pais == "")
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Pais no puede quedar vacío.";
                return;
            }
            // The postal code rule lives in the class helper CPValido, and a rejection there stops
            // the property with code 243.
            if (!CPValido(codigoPostal))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Código Postal es incorrecto.";
                return;
            }
            // The wrapper is opened once. Each later property becomes a sibling inside it.
            if (!_agregadoDescInmuebles)
            {
                _xmlWrite.WriteStartElement("notariospublicos:DescInmuebles");
                _agregadoDescInmuebles = true;
            }
            _xmlWrite.WriteStartElement("notariospublicos:DescInmueble");
            _xmlWrite.WriteAttributeString("TipoInmueble", tipoInmueble.ToString());
            _xmlWrite.WriteAttributeString("Calle", calle);
            // Each optional part is skipped when blank or whitespace-only and otherwise written
            // untrimmed.
            if (noExterior.Trim() != "") _xmlWrite.WriteAttributeString("NoExterior", noExterior);
            if (noInterior.Trim() != "") _xmlWrite.WriteAttributeString("NoInterior", noInterior);
            if (colonia.Trim() != "") _xmlWrite.WriteAttributeString("Colonia", colonia);
            if (localidad.Trim() != "") _xmlWrite.WriteAttributeString("Localidad", localidad);
            if (referencia.Trim() != "") _xmlWrite.WriteAttributeString("Referencia", referencia);
            _xmlWrite.WriteAttributeString("Municipio", municipio);
            // "D2" pads the state to two digits: 5 becomes "05" and 12 stays "12".
            _xmlWrite.WriteAttributeString("Estado", estado.ToString("D2"));
            _xmlWrite.WriteAttributeString("Pais", pais);
            _xmlWrite.WriteAttributeString("CodigoPostal", codigoPostal);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes the self-closing notariospublicos:DatosOperacion element with the deed number,
        /// its date and the amounts. It needs agregarNotariosPublicos first and returns silently
        /// otherwise. All three amounts must be non-zero.
        /// </summary>
        public void agregarDatosOperacion(int numInstrumentoNotarial, string fechaInstNotarial, Double montoOperacion, Double subTotal, Double iva)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // The deed number must be 1 to 999999 and is written without padding, so 42 becomes
            // "42".
            if ((numInstrumentoNotarial < 1) || (numInstrumentoNotarial > 999999))
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Número Instrumento Notarial no es válido.";
                return;
            }

            DateTime fecha;
            try
            {
                fecha = DateTime.Parse(fechaInstNotarial);
            }
            catch
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El formato de la Fecha del Instrumento Notarial es incorrecto.";
                return;
            }

            if (montoOperacion == 0)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Monto Operación no puede ser 0";
                return;
            }

            if (subTotal == 0)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Subtotal no puede ser 0";
                return;
            }

            if (iva == 0)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo IVA no puede ser 0.";
                return;
            }
            cerrarNodo("nodosNotarios");
            _xmlWrite.WriteStartElement("notariospublicos:DatosOperacion");
            _xmlWrite.WriteAttributeString("NumInstrumentoNotarial", numInstrumentoNotarial.ToString());
            // "K" appends an offset only when the parsed value has a kind. A plain date string
            // parses as Unspecified and gives just yyyy-MM-dd, while one carrying an offset is
            // converted to local time and gets that local offset, such as -06:00.
            _xmlWrite.WriteAttributeString("FechaInstNotarial", fecha.ToString("yyyy-MM-ddK"));
            // The amounts use the invoice-wide _decimales, unlike the fixed 2 decimals of the fuel
            // and voucher complements.
            _xmlWrite.WriteAttributeString("MontoOperacion", FormatoNumero(montoOperacion, _decimales));
            _xmlWrite.WriteAttributeString("Subtotal", FormatoNumero(subTotal, _decimales));
            _xmlWrite.WriteAttributeString("IVA", FormatoNumero(iva, _decimales));
            _xmlWrite.WriteEndElement();
        }
    }
}
