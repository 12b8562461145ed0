/*
 * Builds several CFDI complement nodes (notary, used vehicle, fiscal registry and detallista) by
 * writing elements directly into the shared _xmlWrite writer, so calls must come in the order the
 * document is written. Every public method first returns without effect when _mensajeError already
 * holds text. It then checks its inputs, and on the first bad one sets _codigoError and
 * _mensajeError and returns before writing anything, so one failure stops all later calls. Parent
 * elements such as DatosEnajenante, DatosAdquiriente, the CopSC wrappers and detallista are opened
 * and left open. Boolean flags record which parents exist, and child methods run only after them.
 * Top-level complements call CerrarNodosComplemento and open cfdi:Complemento only once, guarded
 * by _agregadoComplemento, while the notary nodes call cerrarNodo("nodosNotarios") before opening
 * a sibling.
 */
using System;
using System.Text.RegularExpressions;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        /// <summary>
        /// AGREGAR NODO NOTARIOS-PÚBLICOS
        /// </summary>
        public void agregarDatosNotario(string curp, int numNotaria, int entidadFederativa, string adscripcion)
        {
            // A non-empty _mensajeError means an earlier call already failed. Returning here keeps
            // that first error and writes nothing more, and every method below starts with the
            // same check.
            if (_mensajeError != "")
                return;

            // Without the notary parent node there is nowhere to place DatosNotario, so the call
            // is silently ignored and no error code is set.
            if (!_agregadoNotariosPublicos)
                return;

            if (!curpValida(curp))
            {
                _codigoError = 245;
                _mensajeError = "Parámetros incorrectos Nodo DatosNotario: La CURP no es válida.";
                return;
            }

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

            cerrarNodo("nodosNotarios"); //Cierra los nodos que estan abiertos dentro de nodosNotarios

            _xmlWrite.WriteStartElement("notariospublicos:DatosNotario");
            _xmlWrite.WriteAttributeString("CURP", curp);
            _xmlWrite.WriteAttributeString("NumNotaria", numNotaria.ToString());
            // The D2 format pads the state number to two digits: 5 becomes "05" and 32 stays "32".
            _xmlWrite.WriteAttributeString("EntidadFederativa",entidadFederativa.ToString("D2"));

            // The attribute is left out when the text is blank after trimming, but when it is
            // written it keeps its original untrimmed value. The same pattern is used for every
            // optional attribute in this file.
            if (adscripcion.Trim() != "")
                _xmlWrite.WriteAttributeString("Adscripcion", adscripcion);

            // DatosNotario has no children, so it is closed immediately, unlike DatosEnajenante
            // and DatosAdquiriente, which stay open.
            _xmlWrite.WriteEndElement(); //Cierra DatosNotario
        }

        /// <summary>
        /// Opens DatosEnajenante and leaves it open so that agregarDatosUnEnajenante or
        /// agregarDatosEnajenanteCopSC can write inside it. The "Si"/"No" answer given here decides
        /// which of those two may run.
        /// </summary>
        public void agregarDatosEnajenante(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            // The comparison is exact and case-sensitive, so "si" or "SI" fails with code 246.
            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 246;
                _mensajeError = "Parámetros incorrectos Nodo DatosEnajenante: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }

            // _coproSocConyugalE is shared with agregarDatosAdquiriente, which overwrites it. Any
            // enajenante child call made after agregarDatosAdquiriente therefore sees the buyer's
            // answer instead of the seller's.
            if (coproSocConyugalE == "Si")
                _coproSocConyugalE = true;
            else if (coproSocConyugalE == "No")
                _coproSocConyugalE = false;


            cerrarNodo("nodosNotarios"); //Cierra los nodos que estan abiertos dentro de nodosNotarios

            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenante");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            // The flag lets the child methods run. The DatosEnajenante element itself is not ended
            // here.
            _agregadoDatosEnajenante = true;
        }

        /// <summary>
        /// Writes the single-seller entry used when the answer was "No". The call is skipped
        /// without an error when DatosEnajenante is not open, when _agregadoUnEnajenante is set, or
        /// when the answer was "Si", in which case agregarDatosEnajenanteCopSC is the method that
        /// writes owners.
        /// </summary>
        public void agregarDatosUnEnajenante(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDatosEnajenante) return;
            if (_agregadoUnEnajenante) return;
            if (_coproSocConyugalE) return;

            // Only the exact empty string is rejected, so a name made of spaces passes. The RFC
            // must pass rfcValido, and all failures here use code 247.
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

            // The CURP is optional: an empty value skips validation here and omits the attribute
            // below.
            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 247;
                    _mensajeError = "Parámetros incorrectos Nodo DatosUnEnajenante: La CURP no es válida.";
                    return;
                }
            }

            // Nombre and RFC are written whenever this point is reached, while the surnames and
            // CURP appear only when non-blank.
            _xmlWrite.WriteStartElement("notariospublicos:DatosUnEnajenante");
            _xmlWrite.WriteAttributeString("Nombre", nombre);

            if (apellidoPaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);

            if (apellidoMaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);

            _xmlWrite.WriteAttributeString("RFC", rfc);

            if (curp.Trim() != "")
                _xmlWrite.WriteAttributeString("CURP", curp);

            // The entry is closed at once, so it becomes a leaf inside the still-open
            // DatosEnajenante.
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Adds one co-owner and has no once-only flag, so each call adds another owner. It runs
        /// only when DatosEnajenante is open and was given "Si", and all failures use code 248.
        /// </summary>
        public void agregarDatosEnajenanteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, Double porcentaje)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDatosEnajenante) return;
            if (!_coproSocConyugalE) return;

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

            // Only exactly zero is rejected; negative or fractional percentages pass unchanged.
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

            // The first co-owner opens the DatosEnajenantesCopSC wrapper and leaves it open. Later
            // calls find _agregadoEnajenantesCopSC set and write their owner next to the earlier
            // ones inside the same wrapper.
            if (!_agregadoEnajenantesCopSC)
            {
                _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenantesCopSC");
                _agregadoEnajenantesCopSC = true;
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosEnajenanteCopSC");
            _xmlWrite.WriteAttributeString("Nombre", nombre);

            if (apellidoPaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);

            if (apellidoMaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);

            _xmlWrite.WriteAttributeString("RFC", rfc);

            if (curp.Trim() != "")
                _xmlWrite.WriteAttributeString("CURP", curp);

            // Porcentaje goes through FormatoNumero with _decimales, the same call the vehicle
            // amounts use.
            _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Buyer-side mirror of agregarDatosEnajenante: failures use code 249, DatosAdquiriente is
        /// opened and left open, and the shared _coproSocConyugalE is overwritten with the buyer's
        /// answer.
        /// </summary>
        public void agregarDatosAdquiriente(string coproSocConyugalE)
        {
            if (_mensajeError != "") return;
            if (!_agregadoNotariosPublicos) return;

            if (coproSocConyugalE != "Si" && coproSocConyugalE != "No")
            {
                _codigoError = 249;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquiriente: El campo Sociedad Conyugal debe ser 'Si' o 'No'.";
                return;
            }

            if (coproSocConyugalE == "Si")
                _coproSocConyugalE = true;
            else if (coproSocConyugalE == "No")
                _coproSocConyugalE = false;


            cerrarNodo("nodosNotarios"); //Cierra los nodos que estan abiertos dentro de nodosNotarios

            _xmlWrite.WriteStartElement("notariospublicos:DatosAdquiriente");
            _xmlWrite.WriteAttributeString("CoproSocConyugalE", coproSocConyugalE);
            _agregadoDatosAdquiriente = true;
        }

        /// <summary>
        /// Buyer counterpart of agregarDatosUnEnajenante, using code 250. It is skipped under the
        /// same conditions, checked against _agregadoDatosAdquiriente, _agregadoUnAdquiriente and a
        /// "Si" answer.
        /// </summary>
        public void agregarDatosUnAdquiriente(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDatosAdquiriente) return;
            if (_agregadoUnAdquiriente) return;
            if (_coproSocConyugalE) return;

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

            _xmlWrite.WriteStartElement("notariospublicos:DatosUnAdquiriente");
            _xmlWrite.WriteAttributeString("Nombre", nombre);

            if (apellidoPaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);

            if (apellidoMaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);

            _xmlWrite.WriteAttributeString("RFC", rfc);

            if (curp.Trim() != "")
                _xmlWrite.WriteAttributeString("CURP", curp);

            _xmlWrite.WriteEndElement();

        }

        /// <summary>
        /// Buyer counterpart of agregarDatosEnajenanteCopSC, using code 251. The first call opens
        /// the DatosAdquirientesCopSC wrapper, tracked by _agregadoAdquirienteCopSC, and each call
        /// appends one co-owner inside it.
        /// </summary>
        public void agregarDatosAdquirienteCopSC(string nombre, string apellidoPaterno, string apellidoMaterno, string rfc, string curp, double porcentaje)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDatosAdquiriente) return;
            if (!_coproSocConyugalE) return;

            if (nombre == "")
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Nombre no puede quedar vacío.";
                return;
            }

            if (!rfcValido(rfc))
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El RFC no es válido.";
                return;
            }

            // As on the seller side, only a percentage of exactly zero is rejected.
            if (porcentaje == 0)
            {
                _codigoError = 251;
                _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: El campo Porcentaje no puede ser 0.";
                return;
            }

            if (curp != "")
            {
                if (!curpValida(curp))
                {
                    _codigoError = 251;
                    _mensajeError = "Parámetros incorrectos Nodo DatosAdquirienteCopSC: La CURP no es válida.";
                    return;
                }
            }

            if (!_agregadoAdquirienteCopSC)
            {
                _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirientesCopSC");
                _agregadoAdquirienteCopSC = true;
            }

            _xmlWrite.WriteStartElement("notariospublicos:DatosAdquirienteCopSC");
            _xmlWrite.WriteAttributeString("Nombre", nombre);

            if (apellidoPaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoPaterno", apellidoPaterno);

            if (apellidoMaterno.Trim() != "")
                _xmlWrite.WriteAttributeString("ApellidoMaterno", apellidoMaterno);

            _xmlWrite.WriteAttributeString("RFC", rfc);

            if (curp.Trim() != "")
                _xmlWrite.WriteAttributeString("CURP", curp);

            _xmlWrite.WriteAttributeString("Porcentaje", FormatoNumero(porcentaje, _decimales));
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// AGREGAR EL NODO VEHICULO USADO
        /// </summary>
        public void agregarVehiculoUsados(string version, double montoAdquisicion, double montoEnajenacion, string claveVehicular, string marca, string tipo, string modelo, string numeroMotor, string numeroSerie, string niv, double valor, string aduanaNumero, string aduanaFecha, string aduana)
        {
            // Writes the whole VehiculoUsado complement in one call and then sets
            // _agregadoVehiculoUsado, so a second call returns without doing anything. All
            // failures use code 241, and the checks run in roughly parameter order.
            if (_mensajeError != "")
                return;

            if (_agregadoVehiculoUsado)
                return;

            if (version != "1.0")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: La versión debe ser 1.0";
                return;
            }

            // The two amounts and valor reject only exactly zero; negative values pass.
            if (montoAdquisicion == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Adquisición no puede ser 0";
                return;
            }

            if (montoEnajenacion == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Monto de Enajenación no puede ser 0";
                return;
            }

            if (claveVehicular == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Clave Vehicular no puede quedar vacío.";
                return;
            }

            if (marca == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Marca no puede quedar vacío.";
                return;
            }

            if (tipo == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Tipo no puede quedar vacío.";
                return;
            }

            if (modelo == "")
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Modelo no puede quedar vacío.";
                return;
            }

            if (valor == 0)
            {
                _codigoError = 241;
                _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado: El campo Valor no puede ser 0.";
                return;
            }

            // Customs data is all or nothing: giving either the number or the date requires both.
            // The date must convert with Convert.ToDateTime, which follows the current culture,
            // but the parsed value only serves as a check and the original string is what gets
            // written.
            if (aduanaNumero != "" || aduanaFecha != "")
            {
                if (aduanaNumero == "")
                {
                    _codigoError = 241;
                    _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Numero de Aduana no puede ser nulo.";
                    return;
                }
                if (aduanaFecha == "")
                {
                    _codigoError = 241;
                    _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana no puede ser nulo.";
                    return;
                }

                DateTime f_Fecha;
                try
                {
                    f_Fecha = Convert.ToDateTime(aduanaFecha);
                }
                catch
                {
                    _codigoError = 241;
                    _mensajeError = "Parámetros incorrectos Nodo VehiculoUsado:Aduana: El campo Fecha de Aduana tiene un formato incorrecto.";
                    return;
                }
            }

            // Ends any complement that is still open before starting this one. cfdi:Complemento is
            // opened only by the first complement written, and later complements are placed inside
            // the same element.
            CerrarNodosComplemento();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }

            _xmlWrite.WriteStartElement("vehiculousado:VehiculoUsado"); // comienza el complemento y el documento VehiculoUsado
            _xmlWrite.WriteAttributeString("xmlns:vehiculousado", "http://www.sat.gob.mx/vehiculousado");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/vehiculousado http://www.sat.gob.mx/sitio_internet/cfd/vehiculousado/vehiculousado.xsd ");
            _xmlWrite.WriteAttributeString("Version", version);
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

            // Thanks to the check above, the number and date are either both present or both
            // absent here. The aduana name stays optional inside the block and is left out only
            // when it is exactly empty.
            if (aduanaNumero != "" && aduanaFecha != "")
            {
                _xmlWrite.WriteStartElement("vehiculousado:InformacionAduanera");

                _xmlWrite.WriteAttributeString("numero", aduanaNumero);
                _xmlWrite.WriteAttributeString("fecha", aduanaFecha);

                if (aduana != "")
                    _xmlWrite.WriteAttributeString("aduana", aduana);

                _xmlWrite.WriteEndElement();
            }

            _xmlWrite.WriteEndElement(); // cierra VehiculoUsado
            _agregadoVehiculoUsado = true;
        }

        /// <summary>
        /// Writes CFDIRegistroFiscal as a closed element under cfdi:Complemento. No flag guards
        /// this method, so each successful call writes another element, and all failures use code
        /// 252.
        /// </summary>
        public void agregarRegistroFiscal(string version, string folio)
        {
            if (_mensajeError != "")
                return;

            if (version != "1.0")
            {
                _codigoError = 252;
                _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: La Versión debe ser 1.0";
                return;
            }

            if (folio == "")
            {
                _codigoError = 252;
                _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio no puede quedar vacío.";
                return;
            }

            if (folio != "")
            {
                // The pattern is not anchored, so IsMatch succeeds whenever 16 consecutive digits
                // appear anywhere in the folio. "1234567890123456" passes, and so do a 17-digit
                // string and that same value surrounded by letters, while a 15-digit folio fails.
                string patronRegFol = "[0-9]{16}";
                Regex regexFolio = new Regex(patronRegFol);

                if (!regexFolio.IsMatch(folio))
                {
                    _codigoError = 252;
                    _mensajeError = "Parámetros incorrectos Nodo CFDIRegistroFiscal: El campo Folio tiene un formato no válido";
                    return;
                }

            }

            CerrarNodosComplemento();

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }

            _xmlWrite.WriteStartElement("registrofiscal:CFDIRegistroFiscal"); // comienza el complemento y el documento CFDIRegistroFiscal
            _xmlWrite.WriteAttributeString("xmlns:registrofiscal", "http://www.sat.gob.mx/registrofiscal");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/registrofiscal http://www.sat.gob.mx/sitio_internet/cfd/cfdiregistrofiscal/cfdiregistrofiscal.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _xmlWrite.WriteAttributeString("Folio", folio);
            _xmlWrite.WriteEndElement(); // cierra CFDIRegistroFiscal

        }

        /// <summary>
        /// AGREGA EL NODO DETALLISTA
        /// </summary>
        public void agregarDetallista(string type, string contentVersion, string documentStructureVersion, string documentStatus)
        {
            // Opens the detallista complement and leaves it open, then sets _agregadoDetallista so
            // the detallista child methods below can write inside it.
            if (_mensajeError != "")
                return;

            // type and contentVersion may be empty, in which case they are omitted, but when given
            // each must equal its one allowed value. documentStructureVersion and documentStatus
            // are required, and all failures use code 253.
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

            if (documentStructureVersion != "AMC8.1")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document Structure Version debe ser 'AMC8.1'.";
                return;
            }

            if (documentStatus != "ORIGINAL" && documentStatus != "COPY" && documentStatus != "REEMPLAZA" && documentStatus != "DELETE")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo detallista: El campo Document estatus debe ser: 'ORIGINAL', 'COPY', 'REEMPLAZA' o 'DELETE'.";
                return;
            }

            CerrarNodosComplemento(); //cierra los demas complementos, sobre este complemento no puede haber otro

            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }

            _xmlWrite.WriteStartElement("detallista:detallista"); // comienza el complemento y el documento detallista
            _xmlWrite.WriteAttributeString("xmlns:detallista", "http://www.sat.gob.mx/detallista");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/detallista http://www.sat.gob.mx/sitio_internet/cfd/detallista/detallista.xsd");

            if (type.Trim() != "")
                _xmlWrite.WriteAttributeString("type", type);

            if (contentVersion.Trim() != "")
                _xmlWrite.WriteAttributeString("contentVersion", contentVersion);

            _xmlWrite.WriteAttributeString("documentStructureVersion", documentStructureVersion);
            _xmlWrite.WriteAttributeString("documentStatus", documentStatus);
            // The detallista:detallista element is not ended here; requestForPaymentIdentification
            // and the other child elements are written inside it.
            _agregadoDetallista = true;
        }

        /// <summary>
        /// Writes requestForPaymentIdentification only once. Its flag is what specialInstruction,
        /// orderIdentification and AdditionalInformation require before they run.
        /// </summary>
        public void agregarRequestForPaymentIdentification(string valor)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (_agregadoRequestForPaymentId) return;

            // valor must be one of eight fixed, case-sensitive tokens, and anything else fails
            // with code 254.
            if (valor != "INVOICE" && valor != "DEBIT_NOTE" && valor != "CREDIT_NOTE" && valor != "LEASE_RECEIPT" && valor != "HONORARY_RECEIPT" && valor != "PARTIAL_INVOICE" && valor != "TRANSPORT_DOCUMENT" && valor != "AUTO_INVOICE")
            {
                _codigoError = 254;
                _mensajeError = "Parámetros incorrectos Nodo requestForPaymentIdentification: El valor debe ser: 'INVOICE', 'DEBIT_NOTE', 'CREDIT_NOTE', 'LEASE_RECEIPT', 'HONORARY_RECEIPT', 'PARTIAL_INVOICE', 'TRANSPORT_DOCUMENT' o 'AUTO_INVOICE'";
                return;
            }


            _xmlWrite.WriteStartElement("detallista:requestForPaymentIdentification");
            _xmlWrite.WriteStartElement("detallista:entityType");
            // All eight allowed values are valid NMTOKENs, so any value that passed the check
            // above is accepted by WriteNmToken.
            _xmlWrite.WriteNmToken(valor);
            _xmlWrite.WriteEndElement(); // cierra entityType
            _xmlWrite.WriteEndElement(); //Cierra requestForPaymentIdentification

            _agregadoRequestForPaymentId = true;
        }

        /// <summary>
        /// Each call adds another specialInstruction once requestForPaymentIdentification exists.
        /// code must be one of four values and text must not be empty, otherwise the call fails
        /// with code 255.
        /// </summary>
        public void agregarSpecialInstruction(string code, string text)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoRequestForPaymentId) return;

            if (code != "AAB" && code != "DUT" && code != "PUR" && code != "ZZZ")
            {
                _codigoError = 255;
                _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Code debe ser 'AAB', 'DUT', 'PUR' o 'ZZZ'.";
                return;
            }

            if (text == "")
            {
                _codigoError = 255;
                _mensajeError = "Parámetros incorrectos Nodo specialInstruction: El campo Text no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:specialInstruction");
            _xmlWrite.WriteAttributeString("code", code);
            _xmlWrite.WriteStartElement("detallista:text");
            // WriteString escapes markup characters, so the free text needs no NMTOKEN check.
            _xmlWrite.WriteString(text);
            _xmlWrite.WriteEndElement(); // cierra text
            _xmlWrite.WriteEndElement(); // cierra specialInstruction
        }

        /// <summary>
        /// Runs only after requestForPaymentIdentification and treats _agregadoOrderIdentification
        /// as a once-only guard. Every failure uses code 256.
        /// </summary>
        public void agregarOrderIdentification(string type, string numeroCompra, string referenceDate)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoRequestForPaymentId) return;
            if (_agregadoOrderIdentification) return;

            if (type != "ON")
            {
                _codigoError = 256;
                _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Type debe ser 'ON'.";
                return;
            }

            // This default value is never written when referenceDate is empty, because the date
            // element is then omitted.
            DateTime f_Fecha = new DateTime();

            if (numeroCompra == "")
            {
                _codigoError = 256;
                _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Número de Compra no puede quedar vacío.";
                return;
            }

            try
            {
                System.Xml.XmlConvert.VerifyNMTOKEN(numeroCompra);
            }
            catch
            {
                _codigoError = 256;
                _mensajeError = "Parámetros incorrectos Nodo orderIdentification: El campo Número de Compra tiene un formato no válido.";
                return;
            }

            // DateTime.Parse uses the current culture. The parsed value, not the input text, is
            // what gets written below.
            if (referenceDate != "")
            {
                try
                {
                    f_Fecha = DateTime.Parse(referenceDate);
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
            // WriteNmToken throws ArgumentException when numeroCompra holds characters outside
            // NMTOKEN, such as a space. Such values are turned into an error code above.
            _xmlWrite.WriteNmToken(numeroCompra);
            _xmlWrite.WriteEndElement(); // cierra referenceIdentification

            if (referenceDate.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                // The format keeps only the date part, and "K" appends the DateTime kind: nothing
                // for a plain date, which parses as Unspecified, and the local offset for input
                // that carried an offset, which Parse converts to local time. A plain
                // year-month-day input therefore comes out as that same date in yyyy-MM-dd form.
                _xmlWrite.WriteNmToken(f_Fecha.ToString("yyyy-MM-ddK"));
                _xmlWrite.WriteEndElement(); // cierra referenceDate
            }
            _xmlWrite.WriteEndElement(); // cierra orderIdentification
        }

        /// <summary>
        /// Writes AdditionalInformation once, after requestForPaymentIdentification, and sets the
        /// flag that DeliveryNote and buyer require. All failures use code 257.
        /// </summary>
        public void agregarAdditionalInformation(string type, string numeroRef)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoRequestForPaymentId) return;
            if (_agregadoAdditionalInformation) return;

            // type must be one of eight case-sensitive codes.
            if (type != "AAE" && type != "CK" && type != "ACE" && type != "ATZ" && type != "DQ" && type != "IV" && type != "ON" && type != "AWR")
            {
                _codigoError = 257;
                _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Type debe ser 'AAE', 'CK', 'ACE', 'ATZ', 'DQ', 'IV', 'ON' o 'AWR'.";
                return;
            }

            if (numeroRef == "")
            {
                _codigoError = 257;
                _mensajeError = "Parámetros incorrectos Nodo AdditionalInformation: El campo Número de Referencia no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:AdditionalInformation");
            _xmlWrite.WriteStartElement("detallista:referenceIdentification");
            _xmlWrite.WriteAttributeString("type", type);
            _xmlWrite.WriteNmToken(numeroRef);
            _xmlWrite.WriteEndElement(); // cierra referenceIdentification
            _xmlWrite.WriteEndElement(); // cierra AdditionalInformation

            _agregadoAdditionalInformation = true;
        }

        /// <summary>
        /// Can be called repeatedly once AdditionalInformation exists, and failures use code 258.
        /// Unlike orderIdentification, the folio and date go through WriteValue, so they are
        /// written as escaped text with no NMTOKEN restriction.
        /// </summary>
        public void agregarDeliveryNote(string folio, string referenceDate)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoAdditionalInformation) return;

            DateTime f_Fecha = new DateTime();

            if (folio == "")
            {
                _codigoError = 258;
                _mensajeError = "Parámetros incorrectos Nodo DeliveryNote: El campo Número de Folio no puede quedar vacío.";
                return;
            }

            if (referenceDate != "")
            {
                try
                {
                    f_Fecha = DateTime.Parse(referenceDate);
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
            _xmlWrite.WriteValue(folio);
            _xmlWrite.WriteEndElement(); // cierra referenceIdentification

            if (referenceDate.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:ReferenceDate");
                // The date uses the same yyyy-MM-ddK format as in agregarOrderIdentification.
                _xmlWrite.WriteValue(f_Fecha.ToString("yyyy-MM-ddK"));
                _xmlWrite.WriteEndElement(); // cierra referenceDate
            }
            _xmlWrite.WriteEndElement(); // cierra DeliveryNote
        }

        /// <summary>
        /// Writes buyer once, after AdditionalInformation, and sets _agregadoBuyer, which seller
        /// and shipTo require. All failures use code 259.
        /// </summary>
        public void agregarBuyer(string gln, string personOrDepartment)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoAdditionalInformation) return;
            if (_agregadoBuyer) return;

            if (gln == "")
            {
                _codigoError = 259;
                _mensajeError = "Parámetros incorrectos Nodo  buyer: El campo GLN no puede quedar vacío.";
                return;
            }

            // Only the length is checked, so any 13 characters pass, even 13 letters, while 12 or
            // 14 digits fail.
            if (gln != "")
            {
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
            _xmlWrite.WriteEndElement(); // cierra gln

            // A blank contact name leaves out the whole contactInformation chain. Otherwise the
            // three nested elements are opened, and after the text is written they are closed in
            // reverse order.
            if (personOrDepartment.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:contactInformation");
                _xmlWrite.WriteStartElement("detallista:personOrDepartmentName");
                _xmlWrite.WriteStartElement("detallista:text");
                _xmlWrite.WriteValue(personOrDepartment);
                _xmlWrite.WriteEndElement(); // cierra text
                _xmlWrite.WriteEndElement(); // cierra personOrDepartmentName
                _xmlWrite.WriteEndElement(); // cierra contactInformation
            }

            _xmlWrite.WriteEndElement(); // cierra buyer
            _agregadoBuyer=true;
        }

        /// <summary>
        /// Writes one seller element per call after buyer, with no once-only flag. All failures use
        /// code 260.
        /// </summary>
        public void agregarSeller(string gln, string type, string codProveedor)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;            

            if (gln == "")
            {
                _codigoError = 260;
                _mensajeError = "Parámetros incorrectos Nodo  seller: El campo GLN no puede quedar vacío.";
                return;
            }

            if (gln != "")
            {
                if (gln.Length != 13)
                {
                    _codigoError = 260;
                    _mensajeError = "Parámetros incorrectos Nodo seller: El campo GLN debe tener una longitud de 13 caracteres.";
                    return;
                }
            }

            // The GLN has already passed the same 13-character rule as buyer. type must equal one
            // of two tokens exactly.
            if (type != "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY" && type != "IEPS_REFERENCE")
            {
                _codigoError = 260;
                _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Type debe ser 'SELLER_ASIGNED_IDENTIFIER_FOR_A_PARTY' o 'IEPS_REFERENCE'.";
                return;
            }

            if (codProveedor == "")
            {
                _codigoError = 260;

                _mensajeError = "Parámetros incorrectos Nodo  seller: El campo Código de Proveedor no puede quedar vacío.";

                return;
			}
						
			_xmlWrite.WriteStartElement("detallista:seller");
			_xmlWrite.WriteStartElement("detallista:gln");
			_xmlWrite.WriteValue(gln);
			_xmlWrite.WriteEndElement(); // cierra gln
			// The supplier code becomes the text content of alternatePartyIdentification, and type
			// becomes its attribute.
			_xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
			_xmlWrite.WriteAttributeString("type", type);
			_xmlWrite.WriteValue(codProveedor);
			_xmlWrite.WriteEndElement(); // cierra alternatePartyIdentification
            _xmlWrite.WriteEndElement(); // cierra seller
        }

        /// <summary>
        /// Writes shipTo after buyer. Every field is optional but at least one must be non-empty,
        /// and failures reuse code 253, the same code as the detallista node.
        /// </summary>
        public void agregarShipTo(string gln, string name, string streetAddressOne, string city, string postalCode)
        {
            if (_mensajeError != "") return;
            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;
            

            if (gln == "" && name == "" && streetAddressOne == "" && city == "" && postalCode == "")
            {
                _codigoError = 253;
                _mensajeError = "Parámetros incorrectos Nodo shipTo: Todos los parámetros están vacíos.";
                return;
            }

            // A GLN, when given, must be exactly 13 characters, using the same length-only rule as
            // buyer and seller.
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

            if (gln.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement(); // cierra gln
            }

            // nameAndAddress is written only when at least one of its four parts has non-blank
            // text, and each part appears only when non-blank. For example, giving only city
            // produces shipTo, then nameAndAddress, then city.
            if (name.Trim() != "" || streetAddressOne.Trim() != "" || city.Trim() != "" || postalCode.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:nameAndAddress");

                if (name.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:name");
                    _xmlWrite.WriteValue(name);
                    _xmlWrite.WriteEndElement(); // cierra name
                }

                if (streetAddressOne.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:streetAddressOne");
                    _xmlWrite.WriteValue(streetAddressOne);
                    _xmlWrite.WriteEndElement(); // cierra streetAddressOne
                }

                if (city.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:city");
                    _xmlWrite.WriteValue(city);
                    _xmlWrite.WriteEndElement(); // cierra city
                }

                if (postalCode.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:postalCode");
                    _xmlWrite.WriteValue(postalCode);
                    _xmlWrite.WriteEndElement(); // cierra postalCode
                }
                _xmlWrite.WriteEndElement(); // cierra nameAndAddress
            }
            _xmlWrite.WriteEndElement(); // cierra shipTo
        }

    }
}
