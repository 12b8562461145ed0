/*
 * Writes the complement nodes of a CFDI invoice (fuel consumption, donee, tax legends, food
 * vouchers and notaries) through the shared _xmlWrite writer, and checks each call's arguments
 * before anything is written. Each public method returns at once when _mensajeError is already
 * set. A rejected argument sets _codigoError and _mensajeError, so the first failure stops every
 * later write. Opening methods start cfdi:Complemento once and leave their own element open, and
 * set an _agregado flag that their child methods check first. Callers must therefore call an
 * opening method before its children, in the order the elements should appear.
 */
using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CrystalDecisions.CrystalReports.Engine;
using System.Web;
using System.Windows.Forms;
using System.Net.Security;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet.Encoding.Windows.Forms;
using Gma.QrCodeNet.Encoding.Windows.Desktop;
using CrystalDecisions.Shared;
using System.Drawing.Imaging;  

namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// A este método por cada factura que haya vendido gasolina
        /// </summary>
        /// <param name="version">Versión del nodo = 1.0</param>
        /// <param name="tipoOperacion">Tipo de operación = monedero electrónico</param>
        /// <param name="numeroCuenta">Número de cuenta</param>
        /// <param name="subTotal">SubTotal</param>
        /// <param name="total">Total</param>
        public void agregarConsumoCombustibles(string version, string tipoOperacion, string numeroCuenta, double subTotal, double total)
       {
            // Once an earlier call has stored an error message, nothing more is written, and the
            // stored code and message stay as they are for the caller to read.
            if (_mensajeError != "") return;

            // Every check runs before any output, so a rejected call leaves the writer untouched;
            // each failure here sets code 224 and returns. The version must be exactly the string
            // "1.0", so "1" or " 1.0" are rejected.
            if (version != "1.0")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: La versión debe ser 1.0";
                return;
            }
            // This is an exact, case-sensitive comparison with the accented text, so "monedero
            // electronico" without the accent or in capitals fails.
            if (tipoOperacion != "monedero electrónico")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Tipo Operación de ser 'monedero electrónico'.";
                return;
            }
            // Only the empty string is rejected; whitespace-only text passes and is written
            // unchanged.
            if (numeroCuenta == "")
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Número de Cuenta no puede quedar vacío";
                return;
            }
            // Only exact zero fails, so a negative total passes. subTotal is not checked, because
            // a zero subTotal only leaves that attribute out below.
            if (total == 0)
            {
                _codigoError = 224;
                _mensajeError = "Parámetros incorrectos Nodo ConsumoDeCombustibles: El campo Total no puede ser 0.";
                return;
            }

            // Before anything new is written, cerrarNodo runs with "impuestos" (only once taxes
            // were added) and then with "nodosComplemento". Whatever those calls write therefore
            // comes ahead of the complement element.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");

            // cfdi:Complemento is opened on the first complement only. Every opening method checks
            // this flag, so later complements go inside the same wrapper instead of starting
            // another one.
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            // This element is left open so that the Conceptos group and its
            // ConceptoConsumoDeCombustibles children from later calls are written inside it.
            _xmlWrite.WriteStartElement("consumodecombustibles:ConsumoDeCombustibles");
            _xmlWrite.WriteAttributeString("xmlns:consumodecombustibles", "http://www.sat.gob.mx/consumodecombustibles");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/consumodecombustibles http://www.sat.gob.mx/sitio_internet/cfd/consumodecombustibles/consumodecombustibles.xsd ");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
            _xmlWrite.WriteAttributeString("numeroDeCuenta", numeroCuenta);
            // A subTotal of 0 leaves this optional attribute out, while total is always written.
            // Both pass 2 as FormatoNumero's second argument.
            if (subTotal != 0) _xmlWrite.WriteAttributeString("subTotal", FormatoNumero(subTotal, 2));
            _xmlWrite.WriteAttributeString("total", FormatoNumero(total, 2));
            // agregarConceptoConsumoCombustibles does nothing until this flag is set.
            _agregadoConsumoCombustibles = true;
        }
        /// <summary>
        /// método agrega los datos del nodo conceptos combustibles
        /// </summary>
        /// <param name="identificador">Identificador</param>
        /// <param name="fecha">Fecha</param>
        /// <param name="rfc">RFC</param>
        /// <param name="claveEstacion">claveEstacion</param>
        /// <param name="cantidad">Cantidad</param>
        /// <param name="nombreCombustible">Nombre combustible</param>
        /// <param name="folioOperacion">Folio operación</param>
        /// <param name="valorUnitario">Valor unitario</param>
        /// <param name="importe">Importe</param>
        public void agregarConceptoConsumoCombustibles(string identificador, string fecha, string rfc, string claveEstacion, double cantidad, string nombreCombustible,
        string folioOperacion, double valorUnitario, double importe)
       {
            if (_mensajeError != "") return;
            // Without an open ConsumoDeCombustibles element, the call returns without setting any
            // error. A wrong call order therefore leaves nothing in _codigoError.
            if (!_agregadoConsumoCombustibles) return;

            // Every failure in this method uses code 245.
            if (identificador == "")
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Identificador no puede quedar vacío.";
                return;
            }

            // DateTime.Parse follows the current culture. Any exception, including the one for a
            // null string, is caught and reported as a bad date. The parsed value is written below
            // in the sortable "s" form yyyy-MM-ddTHH:mm:ss, so the input may be in any format
            // Parse accepts.
            DateTime fechaOperacion;
            try
            {
                fechaOperacion = DateTime.Parse(fecha);
            }
            catch
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El formato de la fecha es incorrecto.";
                return;
            }
            // rfcValido alone decides whether the RFC is accepted.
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
            // After the empty check, only the upper limit can trigger here: a 10-character key
            // passes and an 11-character key fails.
            if (claveEstacion.Length < 1 || claveEstacion.Length > 10)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo ConceptoConsumoDeCombustibles: El campo Clave Estación debe tener de 1 a 10 caracteres.";
                return;
            }
            // cantidad, valorUnitario and importe reject only exact zero; negative values pass.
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

            // cerrarNodo runs with "nodosCombustible" before the concept is written, so whatever
            // it ends comes out ahead of the new concept.
            cerrarNodo("nodosCombustible");

            // The Conceptos group is opened with the first concept only, and it stays open for the
            // concepts that follow.
            if (!_agregadoConceptosCombustibles)
            {
                _xmlWrite.WriteStartElement("consumodecombustibles:Conceptos");
                _agregadoConceptosCombustibles = true;
            }
            // The concept element is left open so that agregarDeterminado can write its
            // Determinados group inside it.
            _xmlWrite.WriteStartElement("consumodecombustibles:ConceptoConsumoDeCombustibles");
            _xmlWrite.WriteAttributeString("identificador", identificador);
            _xmlWrite.WriteAttributeString("fecha", fechaOperacion.ToString("s"));
            _xmlWrite.WriteAttributeString("rfc", rfc);
            _xmlWrite.WriteAttributeString("claveEstacion", claveEstacion);
            // cantidad is formatted with the _decimales setting, while valorUnitario and importe
            // use 2.
            _xmlWrite.WriteAttributeString("cantidad", FormatoNumero(cantidad, _decimales));
            _xmlWrite.WriteAttributeString("nombreCombustible", nombreCombustible);
            _xmlWrite.WriteAttributeString("folioOperacion", folioOperacion);
            _xmlWrite.WriteAttributeString("valorUnitario", FormatoNumero(valorUnitario, 2));
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, 2));

            // This flag enables agregarDeterminado and stays set after later concepts are added.
            _agregadoConceptoC = true;
        }

        
        /// <summary>
        /// Método que agrega el nodo determinado
        /// </summary>
        /// <param name="impuesto">Sólo IVA ó IEPS</param>
        /// <param name="tasa">Tasa</param>
        /// <param name="importe">Importe</param>
        public void agregarDeterminado(string impuesto, double tasa, double importe)
       {
            if (_mensajeError != "") return;
            // The method returns without an error unless a fuel concept has already been written.
            if (!_agregadoConceptoC) return;

            // The match is exact and case-sensitive: "iva" or "ISR" fail with code 246.
            if (impuesto != "IVA" && impuesto != "IEPS")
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

            // Determinados is opened on the first tax and left open. Each Determinado leaf is
            // closed as soon as its three attributes are written.
            if (!_agregadoDeterminados)
            {
                _xmlWrite.WriteStartElement("consumodecombustibles:Determinados");
                _agregadoDeterminados = true;
            }
            _xmlWrite.WriteStartElement("consumodecombustibles:Determinado");
            _xmlWrite.WriteAttributeString("impuesto", impuesto);
            // Here both tasa and importe use _decimales, unlike the concept's importe, which uses
            // 2.
            _xmlWrite.WriteAttributeString("tasa", FormatoNumero(tasa, _decimales));
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, _decimales));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Método que agrega el nodo de donatarias
        /// </summary>
        /// <param name="version">1.1</param>
        /// <param name="noAutorizacion">No. Autorización</param>
        /// <param name="fechaAutorizacion">Fecha Autorización</param>
        /// <param name="leyenda">Leyenda, Máx: 450</param>
        public void agregarDonatarias(string version, string noAutorizacion, string fechaAutorizacion, string leyenda)
       {
            if (_mensajeError != "") return;

            // The version must be exactly "1.1", and every failure here sets code 227.
            if (version != "1.1") 
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: La versión debe ser 1.1";
                return;
            }
            // noAutorizacion is required, but leyenda is written without any check, even when it
            // is empty.
            if (noAutorizacion == "")
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El campo Numero de Autorización no puede quedar vacío.";
                return;
            }
            // The date is parsed with the current culture and written as yyyy-MM-dd, so any time
            // of day in the input is dropped.
            DateTime fecha;
            try
            {
                fecha = DateTime.Parse(fechaAutorizacion);
            }
            catch
            {
                _codigoError = 227;
                _mensajeError = "Parámetros incorrectos Nodo Donatarias: El formato de la fecha es incorrecto";
                return;
            }
            // This follows the same order as the other complements: cerrarNodo for taxes (when
            // added) and for "nodosComplemento" runs before the wrapper is touched.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            // Donatarias has no children, so it is opened and closed in this one call and sets no
            // _agregado flag.
            _xmlWrite.WriteStartElement("donat:Donatarias");
            _xmlWrite.WriteAttributeString("xmlns:donat", "http://www.sat.gob.mx/donat");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/donat http://www.sat.gob.mx/sitio_internet/cfd/donat/donat.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("noAutorizacion", noAutorizacion);
            _xmlWrite.WriteAttributeString("fechaAutorizacion", fecha.ToString("yyyy-MM-dd"));
            _xmlWrite.WriteAttributeString("leyenda", leyenda);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Método que agrega el nodo leyendas fiscales
        /// </summary>
        /// <param name="version">Versión de los nodos de Leyendas fiscales</param>
        public void agregarLeyendasFiscales(string version)
        {
            if (_mensajeError != "") return;

            // Only "1.0" is accepted, and a failure sets code 228.
            if (version != "1.0")
            {
                _codigoError = 228;
                _mensajeError = "Parámetros incorrectos Nodo LeyendasFiscales: La versión debe ser 1.0";
                return;
            }
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            // LeyendasFiscales is left open so that agregarLeyenda can add Leyenda children inside
            // it.
            _xmlWrite.WriteStartElement("leyendasFisc:LeyendasFiscales");
            _xmlWrite.WriteAttributeString("xmlns:leyendasFisc", "http://www.sat.gob.mx/leyendasFiscales");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/leyendasFiscales http://www.sat.gob.mx/sitio_internet/cfd/leyendasFiscales/leyendasFisc.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            // agregarLeyenda reads this flag before it writes anything.
            _agregadoLeyendasFiscales = true;
        }
        /// <summary>
        /// Método que agrega las leyendas fiscales
        /// </summary>
        /// <param name="disposicionFiscal">Disposición fiscal</param>
        /// <param name="norma">Norma</param>
        /// <param name="textoLeyenda">Texto leyenda</param>
        public void agregarLeyenda(string disposicionFiscal, string norma, string textoLeyenda)
        {
            if (_mensajeError != "") return;
            // The call is ignored without an error unless LeyendasFiscales was opened first.
            if (!_agregadoLeyendasFiscales) return;
            // Only textoLeyenda is required; disposicionFiscal and norma are optional and checked
            // only below.
            if (textoLeyenda == "")
            {
                _codigoError = 229;
                _mensajeError = "Parámetros incorrectos Nodo Leyenda: El campo Texto Leyenda no puede quedar vacío.";
                return;
            }
            _xmlWrite.WriteStartElement("leyendasFisc:Leyenda");
            // Optional attributes are left out when they are blank after Trim, but the untrimmed
            // value is what gets written. Trim needs a non-null string, so callers pass "" for
            // absent values.
            if (disposicionFiscal.Trim() != "") _xmlWrite.WriteAttributeString("disposicionFiscal", disposicionFiscal);
            if (norma.Trim() != "") _xmlWrite.WriteAttributeString("norma", norma);
            _xmlWrite.WriteAttributeString("textoLeyenda", textoLeyenda);
            _xmlWrite.WriteEndElement();
            _agregadoLeyenda = true;
        }
        /// <summary>
        /// Método que agrega el nodo Vales Despensa
        /// </summary>
        /// <param name="version">1.0</param>
        /// <param name="tipoOperacion">monedero electrónico</param>
        /// <param name="registroPatronal">Registro patronal</param>
        /// <param name="numeroCuenta">Número de cuenta</param>
        /// <param name="total">Total</param>
        public void agregarValesDespensa(string version, string tipoOperacion, string registroPatronal, string numeroCuenta, double total)
        {
            if (_mensajeError != "") return;

            // Every failure in this method sets code 230.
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

            // registroPatronal is optional. An empty value skips the length check; otherwise
            // anything over 20 characters fails.
            if (registroPatronal != "") 
            {
                if (registroPatronal.Length < 1 || registroPatronal.Length > 20)
                {
                    _codigoError = 230;
                    _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Registro Patronal  debe tener de 1 a 20 caracteres.";
                    return;
                }
            }
            // numeroCuenta is required and limited to 20 characters, so a 21-character account
            // fails.
            if (numeroCuenta == "")
            {
                _codigoError = 230;
                _mensajeError = "Parámetros incorrectos Nodo ValesDeDespensa: El campo Número de Cuenta no puede quedar vacío.";
                return;
            }
            if (numeroCuenta.Length < 1 || numeroCuenta.Length > 20)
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

            // cerrarNodo runs for taxes (when added) and for "nodosComplemento" before the
            // wrapper, in the same order as the other complements.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            // ValesDeDespensa is left open for the Conceptos children that
            // agregarConceptoValesDespensa adds.
            _xmlWrite.WriteStartElement("valesdedespensa:ValesDeDespensa");
            _xmlWrite.WriteAttributeString("xmlns:valesdedespensa", "http://www.sat.gob.mx/valesdedespensa");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/valesdedespensa http://www.sat.gob.mx/sitio_internet/cfd/valesdedespensa/valesdedespensa.xsd ");
            _xmlWrite.WriteAttributeString("version", version);
            _xmlWrite.WriteAttributeString("tipoOperacion", tipoOperacion);
            // The check above compared against "", but this line uses Trim. A whitespace-only
            // registroPatronal therefore passes validation and is then left out.
            if (registroPatronal.Trim() != "") _xmlWrite.WriteAttributeString("registroPatronal", registroPatronal);
            _xmlWrite.WriteAttributeString("numeroDeCuenta", numeroCuenta);
            _xmlWrite.WriteAttributeString("total", FormatoNumero(total, 2));
            // agregarConceptoValesDespensa does nothing until this flag is set.
            _agregadoValesDespensa = true;
        }
        /// <summary>
        /// Método que agrega el nodo Concepto de Vales de Despensa
        /// </summary>
        /// <param name="identificador">Identificador</param>
        /// <param name="fecha">Fecha</param>
        /// <param name="rfc">RFC</param>
        /// <param name="curp">CURP</param>
        /// <param name="nombre">Nombre</param>
        /// <param name="numSeguridadSocial">Núm. Seguridad Social</param>
        /// <param name="importe">Importe</param>
        public void agregarConceptoValesDespensa(string identificador, string fecha, string rfc, string curp, string nombre, string numSeguridadSocial, double importe)
       {
            if (_mensajeError != "") return;
            // The call is ignored without an error unless ValesDeDespensa was opened first.
            if (!_agregadoValesDespensa) return;

            // Every failure here sets code 231, and identificador must be 1 to 20 characters long.
            if (identificador == "")
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Identificador no puede quedar vacío.";
                return;
            }
            if (identificador.Length < 1 || identificador.Length > 20)
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Identificador debe tener de 1 a 20 caracteres.";
                return;
            }
            // The date is parsed with the current culture, and any exception becomes a date error.
            // The value is written back in the "s" form yyyy-MM-ddTHH:mm:ss.
            DateTime fechaOperacion;
            try
            {
                fechaOperacion = DateTime.Parse(fecha);
            }
            catch
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: La fecha tiene un formato incorrecto.";
                return;
            }
            // Both rfcValido and curpValida must accept their values. The CURP is required here,
            // unlike in the notary party nodes, where it is optional.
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
            // nombre must be 1 to 100 characters long, so a 101-character name fails.
            if (nombre == "")
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Nombre no puede quedar vacío.";
                return;
            }
            if (nombre.Length < 1 || nombre.Length > 100)
            {
                _codigoError = 231;
                _mensajeError = "Parámetros incorrectos Nodo valesdedespensa:Concepto: El campo Nombre debe tener de 1 a 100 caracteres.";
                return;
            }
            // numSeguridadSocial is optional. Empty skips the check; otherwise more than 15
            // characters fails.
            if (numSeguridadSocial != "" && numSeguridadSocial.Length > 15)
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

            // The Conceptos group is opened on the first voucher concept and left open. Each
            // Concepto is closed straight after its attributes.
            if (!_agregadoConceptosVD)
            {
                _xmlWrite.WriteStartElement("valesdedespensa:Conceptos");
                _agregadoConceptosVD = true;
            }
            _xmlWrite.WriteStartElement("valesdedespensa:Concepto");
            _xmlWrite.WriteAttributeString("identificador", identificador);
            _xmlWrite.WriteAttributeString("fecha", fechaOperacion.ToString("s"));
            _xmlWrite.WriteAttributeString("rfc", rfc);
            _xmlWrite.WriteAttributeString("curp", curp);
            _xmlWrite.WriteAttributeString("nombre", nombre);
            if (numSeguridadSocial.Trim() != "") _xmlWrite.WriteAttributeString("numSeguridadSocial", numSeguridadSocial);
            _xmlWrite.WriteAttributeString("importe", FormatoNumero(importe, 2));
            _xmlWrite.WriteEndElement();
        }
        /// <summary>
        /// Método que agrega el nodo Notarios Publicos
        /// </summary>
        /// <param name="version">Versión = 1.0</param>
        public void agregarNotariosPublicos(string version)
        {
            if (_mensajeError != "") return;
            // A second call returns without an error, so each document gets only one
            // NotariosPublicos element.
            if (_agregadoNotariosPublicos) return;

            // Only "1.0" is accepted, and a failure sets code 242.
            if (version != "1.0")
            {
                _codigoError = 242;
                _mensajeError = "242 Parámetros incorrectos Nodo NotariosPublicos: La versión debe ser 1.0";
                return;
            }
            // cerrarNodo runs for taxes (when added) and for "nodosComplemento" before the
            // complement wrapper is opened or reused.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            // NotariosPublicos is left open for the DescInmuebles, DatosOperacion, DatosNotario,
            // enajenante and adquiriente nodes from later calls. Its attribute is written as
            // "Version", capitalised.
            _xmlWrite.WriteStartElement("notariospublicos:NotariosPublicos");
            _xmlWrite.WriteAttributeString("xmlns:notariospublicos", "http://www.sat.gob.mx/notariospublicos");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/notariospublicos http://www.sat.gob.mx/sitio_internet/cfd/notariospublicos/notariospublicos.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _agregadoNotariosPublicos = true;
        }

        /// <summary>
        /// Método que agrega el nodo Descripción Inmueble
        /// </summary>
        /// <param name="tipoInmueble">Tipo de Inmueble: 01 Urbano, 02 - Semi-urbano, 03 Rústico, 04 Mixto, 05 Inexistente</param>
        /// <param name="calle">Calle</param>
        /// <param name="noExterior">Número Exterior</param>
        /// <param name="noInterior">Número Interior</param>
        /// <param name="colonia">Colonia</param>
        /// <param name="localidad">Localidad</param>
        /// <param name="referencia">Referencia</param>
        /// <param name="municipio">Municipio</param>
        /// <param name="estado">Estado</param>
        /// <param name="pais">País</param>
        /// <param name="codigoPostal">Código Postal</param>
        public void agregarDescInmueble(string tipoInmueble, string calle, string noExterior, string noInterior, string colonia, string localidad, string referencia, string municipio, int estado, string pais, string codigoPostal)
        {
            if (_mensajeError != "") return;
            // Every notary child method returns without an error until agregarNotariosPublicos has
            // run.
            if (!_agregadoNotariosPublicos) return;

            //01	Urbano, 02 - Semi-urbano, 03 Rústico, 04 Mixto, 05 Inexistente
            string tiposInmuebles = "|01|02|03|04|05|";
            // This is a delimited membership test. "03" becomes "|03|" and is found, while "3"
            // becomes "|3|" and "" becomes "||", so both are rejected with code 243.
            if (!tiposInmuebles.Contains("|" + tipoInmueble + "|"))
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Tipo de Inmueble no es válido.";
                return;
            }
            // Calle, Municipio and Pais are required; the other address parts are optional.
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
            // estado must be a number from 1 to 32, and it is written below as two digits.
            if (estado < 1 || estado > 32)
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
            // CPValido alone decides whether the postal code is accepted.
            if (!CPValido(codigoPostal)) 
            {
                _codigoError = 243;
                _mensajeError = "Parámetros incorrectos Nodo DescInmueble: El campo Código Postal es incorrecto.";
                return;
            }

            // DescInmuebles is opened on the first property and stays open, and no cerrarNodo call
            // runs in this method.
            if (!_agregadoDescInmuebles)
            {
                _xmlWrite.WriteStartElement("notariospublicos:DescInmuebles");
                _agregadoDescInmuebles = true;
            }
            _xmlWrite.WriteStartElement("notariospublicos:DescInmueble");
            _xmlWrite.WriteAttributeString("TipoInmueble", tipoInmueble);
            _xmlWrite.WriteAttributeString("Calle", calle);
            // Optional address parts are left out when they are blank after Trim. Each one must be
            // a string, not null.
            if (noExterior.Trim() != "") _xmlWrite.WriteAttributeString("NoExterior", noExterior);
            if (noInterior.Trim() != "") _xmlWrite.WriteAttributeString("NoInterior", noInterior);
            if (colonia.Trim() != "") _xmlWrite.WriteAttributeString("Colonia", colonia);
            if (localidad.Trim() != "") _xmlWrite.WriteAttributeString("Localidad", localidad);
            if (referencia.Trim() != "") _xmlWrite.WriteAttributeString("Referencia", referencia);
            _xmlWrite.WriteAttributeString("Municipio", municipio);
            // "D2" pads the number to two digits, so 7 becomes "07" and 15 stays "15".
            _xmlWrite.WriteAttributeString("Estado", estado.ToString("D2"));
            _xmlWrite.WriteAttributeString("Pais", pais);
            _xmlWrite.WriteAttributeString("CodigoPostal", codigoPostal);
            _xmlWrite.WriteEndElement();
        }
        /// <summary>
        /// Método que agrega el nodo Datos Operación
        /// </summary>
        public void agregarDatosOperacion(int numInstrumentoNotarial, string fechaInstNotarial, double montoOperacion, double subTotal, double iva)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // The range is 1 to 999999, so 0 or 1000000 fails with code 244.
            if (numInstrumentoNotarial < 1 || numInstrumentoNotarial > 999999)
            {
                _codigoError = 244;
                _mensajeError = "Parámetros incorrectos Nodo DatosOperacion: El campo Número Instrumento Notarial no es válido.";
                return;
            }
            // The date is written with "yyyy-MM-ddK". K adds nothing when the input had no zone
            // (Kind Unspecified). When the input carried a zone or Z, Parse returns local time and
            // K appends the machine's local offset.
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
            // montoOperacion, subTotal and iva reject only exact zero, and all three are formatted
            // with _decimales.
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

            // cerrarNodo with "nodosNotarios" runs first, so whatever it ends comes before this
            // element. DatosNotario, DatosEnajenante and DatosAdquiriente make the same call.
            cerrarNodo("nodosNotarios");

            _xmlWrite.WriteStartElement("notariospublicos:DatosOperacion");
            _xmlWrite.WriteAttributeString("NumInstrumentoNotarial", numInstrumentoNotarial.ToString());
            _xmlWrite.WriteAttributeString("FechaInstNotarial", fecha.ToString("yyyy-MM-ddK"));
            _xmlWrite.WriteAttributeString("MontoOperacion", FormatoNumero(montoOperacion, _decimales));
            _xmlWrite.WriteAttributeString("Subtotal", FormatoNumero(subTotal, _decimales));
            _xmlWrite.WriteAttributeString("IVA", FormatoNumero(iva, _decimales));
            _xmlWrite.WriteEndElement();
        }
        /// <summary>
        /// Método que agrega el nodo Datos Notario
        /// </summary>
        public void agregarDatosNotario(string curp, int numNotaria, int entidadFederativa, string adscripcion)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // The CURP is required here, and every failure sets code 245.
            if (!curpValida(curp))
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: La CURP no es válida.";
                return;
            }
            // numNotaria must be 1 to 999 and is written as plain digits. entidadFederativa must
            // be 1 to 32 and is written with "D2", so 9 becomes "09".
            if (numNotaria < 1 || numNotaria > 999)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: El Número de Notaría no es válido.";
                return;
            }
            if (entidadFederativa < 1 || entidadFederativa > 32)
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: El Número de Entidad Federativa no es válido.";
                return;
            }
            cerrarNodo("nodosNotarios");

            _xmlWrite.WriteStartElement("notariospublicos:DatosNotario");
            _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("NumNotaria", numNotaria.ToString());
            _xmlWrite.WriteAttributeString("EntidadFederativa", entidadFederativa.ToString("D2"));
            // Adscripcion is left out when it is blank after Trim, so it must be "" rather than
            // null.
            if (adscripcion.Trim() != "") _xmlWrite.WriteAttributeString("Adscripcion", adscripcion);
            _xmlWrite.WriteEndElement();
        }
        /// <summary>
        /// Método que agrega el nodo Datos Enajenante
        /// </summary>
        public void agregarDatosEnajenante(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // Only the exact strings "Si" and "No" pass; "si" or "Sí" fail with code 246.
            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenante: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }
            // _coproSocConyugalE is shared with agregarDatosAdquiriente, so it holds the answer
            // from whichever of the two ran last. "No" enables agregarDatosUnEnajenante, and "Si"
            // enables agregarDatosEnajenanteCopSC.
            if (coproSocConyugalE == "Si") _coproSocConyugalE = true; else if (coproSocConyugalE == "No") _coproSocConyugalE = false;

            cerrarNodo("nodosNotarios");

            // DatosEnajenante is left open so that one DatosUnEnajenante, or a
            // DatosEnajenantesCopSC group, can be written inside it.
            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenante");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            // Both enajenante child methods read this flag before writing.
            _agregadoDatosEnajenante = true;
        }
        /// <summary>
        /// Método que agrega el nodo Datos Un Enajenante
        /// </summary>
        public void agregarDatosUnEnajenante(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            // The method returns without an error when DatosEnajenante is missing, when
            // _agregadoUnEnajenante is set, or when the shared flag holds "Si". Only the "No" path
            // writes this single seller.
            if (_mensajeError != "") return;
            if (!_agregadoDatosEnajenante) return;
            if (_agregadoUnEnajenante) return;
            if (_coproSocConyugalE) return;

            // Nombre and RFC are required, and every failure sets code 247.
            if (nombre == "")
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El campo Nombre no puede quedar vacío.";
                return;
            }
            if (!rfcValido(rfc))
            {
                _codigoError = 247;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: El RFC tiene un formato no válido.";
                return;
            }
            // The CURP is optional. Empty skips curpValida, and the attribute is left out below.
            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 247;
                    _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: La CURP no es válida.";
                    return;
                }
            }

            // The element is closed right away. The surnames and CURP are written only when they
            // are non-blank after Trim.
            _xmlWrite.WriteStartElement("notariospublicos:DatosUnEnajenante");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteEndElement();

        }

        /// <summary>
        /// Método que agrega el nodo Datos Enajenante Copro Soc C
        /// </summary>
        public void agregarDatosEnajenanteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, double porcentaje)
        {
            // This method runs only after DatosEnajenante and while the shared flag holds "Si".
            // Repeated calls add more co-owners to the same group.
            if (_mensajeError != "") return;
            if (!_agregadoDatosEnajenante) return;
            if (!_coproSocConyugalE) return;

            // Nombre and RFC are required, and every failure here sets code 248.
            if (nombre == "")
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El campo Nombre no puede quedar vacío.";
                return;
            }
            if (!rfcValido(rfc))
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El RFC no es válido.";
                return;
            }
            // Only exact zero is rejected, and the value is written with _decimales.
            if (porcentaje == 0)
            {
                _codigoError = 248;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: El campo Porcentaje no puede ser 0.";
                return;
            }
            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 248;
                    _mensajeError = "Parámetros incorrectos Nodo DatosEnajenanteCopSC: La CURP no es válida.";
                    return;
                }
            }
            // DatosEnajenantesCopSC is opened with the first co-owner and left open. Each co-owner
            // element is closed straight after its attributes.
            if (!_agregadoEnajenantesCopSC)
            {
                _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenantesCopSC");
                _agregadoEnajenantesCopSC = true;
            }
            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenanteCopSC");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
            _xmlWrite.WriteEndElement();
        }
        /// <summary>
        /// Método que agrega el nodo Datos Adquiriente
        /// </summary>
        public void agregarDatosAdquiriente(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // Only the exact "Si" or "No" passes, and a failure sets code 249.
            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 249;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquiriente: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }
            // This overwrites the same _coproSocConyugalE the enajenante methods read. After this
            // call it holds the acquirer's answer.
            if (coproSocConyugalE == "Si") _coproSocConyugalE = true; else if (coproSocConyugalE == "No") _coproSocConyugalE = false;

            cerrarNodo("nodosNotarios");

            // DatosAdquiriente is left open for DatosUnAdquiriente, which checks
            // _agregadoDatosAdquiriente first.
            _xmlWrite.WriteStartElement("notariospublicos:DatosAdquiriente");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            _agregadoDatosAdquiriente = true;
        }
        /// <summary>
        /// Método que agrega el nodo Datos Un Adquiriente
        /// </summary>
        public void agregarDatosUnAdquiriente(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            // The method returns without an error unless DatosAdquiriente was written,
            // _agregadoUnAdquiriente is unset and the shared flag holds "No".
            if (_mensajeError != "") return;
            if (!_agregadoDatosAdquiriente) return;
            if (_agregadoUnAdquiriente) return;
            if (_coproSocConyugalE) return;

            // Nombre and RFC are required, the CURP is checked only when given, and every failure
            // sets code 250.
            if (nombre == "")
            {
                _codigoError = 250;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: El campo Nombre no puede quedar vacío.";
                return;
            }
            if (!rfcValido(rfc))
            {
                _codigoError = 250;
                _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: El RFC tiene un formato no válido.";
                return;
            }
            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 250;
                    _mensajeError = "Parámetros incorrectos Nodo DatosUnAdquiriente: La CURP no es válida.";
                    return;
                }
            }

            // The element is closed at once. The optional surnames and CURP are written only when
            // they are non-blank after Trim.
            _xmlWrite.WriteStartElement("notariospublicos:DatosUnAdquiriente");
            _xmlWrite.WriteAttributeString("Nombre", nombre);
            if (apellidoPaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);
            if (apellidoMaterno.Trim() != "") _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);
            _xmlWrite.WriteAttributeString("RFC", rfc);
            if (curp.Trim() != "") _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteEndElement();
        }
    }
}
