/*
 * Writes the INE and Comercio Exterior complements of a CFDI as nested elements on the class's
 * shared XML writer, leaving most nodes open so that later calls can add children to them. Every
 * public method returns at once when _mensajeError already holds a message. A failed check stores
 * a code (270 for INE, 271 for Comercio Exterior) and a message, writes nothing, and so stops
 * every later call as well. Boolean fields record which nodes are open. INE needs the order
 * agregarIne, then agregarEntidad, then agregarIneContabilidad. Comercio Exterior needs
 * agregarComercioExterior, then Emisor, Receptor and the Destinatario with its Domicilio, then
 * each Mercancia followed by its DescripcionesEspecificas; both openers go through
 * abrirComplemento.
 */
namespace RENRIREX
{
    public partial class GeneraCFDI
    {
        #region INE y Comercio Exterior

        /// <summary>
        /// Cierra los impuestos y el complemento anterior, abre cfdi:Complemento si hace falta y
        /// abre el nodo del complemento con su espacio de nombres; el nodo queda abierto.
        /// </summary>
        private void abrirComplemento(string nodo, string prefijo, string espacio, string esquema)
        {
            // Both closes run before anything new is started; if they ran after, the new
            // complement would be written inside the still-open impuestos node or the previous
            // complement.
            if (_agregadoImpuestos) cerrarNodo("impuestos");
            cerrarNodo("nodosComplemento");
            // _agregadoComplemento makes the cfdi:Complemento wrapper appear only once, so INE and
            // Comercio Exterior share it when both are added. This method never closes the
            // wrapper.
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement(prefijo + ":" + nodo);
            // The prefix is declared on the complement element itself. schemaLocation is the
            // namespace, a space, then the .xsd address, because that attribute takes namespace
            // and location pairs.
            _xmlWrite.WriteAttributeString("xmlns:" + prefijo, espacio);
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", espacio + " " + esquema);
        }

        /// <summary>Escribe el atributo sólo cuando el valor no está vacío.</summary>
        private void atributoOpcional(string nombre, string valor)
        {
            // Null and whitespace-only values are skipped, but a value that is kept is written
            // untrimmed: "  " is left out, while " A " is written as " A ".
            if (valor != null && valor.Trim() != "") _xmlWrite.WriteAttributeString(nombre, valor);
        }

        /// <summary>
        /// Agrega el complemento INE 1.0; queda abierto para sus nodos Entidad. Un idContabilidad
        /// de 0 no se escribe.
        /// </summary>
        public void agregarIne(string version, string tipoProceso, string tipoComite, int idContabilidad)
        {
            // An earlier error, or an INE already added, makes this call do nothing, so the INE
            // complement is written at most once.
            if (_mensajeError != "") return;
            if (_agregadoIne) return;
            // The version is compared as exact text: "1.0" and "1.1" pass, while "1" or "1.10"
            // fail with code 270.
            if (version != "1.0" && version != "1.1")
            {
                _codigoError = 270;
                _mensajeError = "Parámetros incorrectos Nodo INE: La versión debe ser 1.0 o 1.1";
                return;
            }
            if (tipoProceso != "Ordinario" && tipoProceso != "Precampaña" && tipoProceso != "Campaña")
            {
                _codigoError = 270;
                _mensajeError = "Parámetros incorrectos Nodo INE: El tipo de proceso debe ser 'Ordinario', 'Precampaña' o 'Campaña'";
                return;
            }
            // Removing the dot builds the schema file name: version "1.1" gives ine11.xsd and
            // "1.0" gives ine10.xsd.
            abrirComplemento("INE", "ine", "http://www.sat.gob.mx/ine",
                "http://www.sat.gob.mx/sitio_internet/cfd/ine/ine" + version.Replace(".", "") + ".xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _xmlWrite.WriteAttributeString("TipoProceso", tipoProceso);
            atributoOpcional("TipoComite", tipoComite);
            if (idContabilidad != 0) _xmlWrite.WriteAttributeString("IdContabilidad", idContabilidad.ToString());
            // The process type and committee are kept in fields shared with the rest of the class.
            // _agregadoIne is the flag agregarEntidad checks before writing.
            _ineTipoProceso = tipoProceso;
            _ineTipoComite = tipoComite;
            _agregadoIne = true;
        }

        /// <summary>Agrega el complemento INE 1.1.</summary>
        public void agregarIne11(string tipoProceso, string tipoComite, int idContabilidad)
        {
            agregarIne("1.1", tipoProceso, tipoComite, idContabilidad);
        }

        /// <summary>
        /// Agrega una Entidad al complemento INE; cierra la anterior y queda abierta para sus nodos
        /// Contabilidad.
        /// </summary>
        public void agregarEntidad(string claveEntidad, string ambito)
        {
            if (_mensajeError != "") return;
            // Without an open INE this returns silently, with no error code set.
            if (!_agregadoIne) return;
            if (claveEntidad == "")
            {
                _codigoError = 270;
                _mensajeError = "Faltan parámetros en el Nodo Entidad: El campo ClaveEntidad no puede quedar vacío";
                return;
            }
            // This runs before the new element starts, so the new Entidad is written beside the
            // one left open by the previous call, not inside it.
            cerrarNodo("nodosIne");
            _xmlWrite.WriteStartElement("ine:Entidad");
            _xmlWrite.WriteAttributeString("ClaveEntidad", claveEntidad);
            atributoOpcional("Ambito", ambito);
            // _agregadoEntidad is never cleared here, so Contabilidad nodes go into whichever
            // Entidad is currently open.
            _agregadoEntidad = true;
        }

        /// <summary>Agrega un nodo Contabilidad a la Entidad abierta.</summary>
        public void agregarIneContabilidad(int idContabilidad)
        {
            if (_mensajeError != "") return;
            if (!_agregadoEntidad) return;
            // Each Contabilidad is opened and closed at once, so repeated calls add sibling nodes
            // inside the open Entidad. IdContabilidad is written here even when it is 0, unlike in
            // agregarIne.
            _xmlWrite.WriteStartElement("ine:Contabilidad");
            _xmlWrite.WriteAttributeString("IdContabilidad", idContabilidad.ToString());
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Agrega el complemento de Comercio Exterior 1.0; queda abierto para Emisor, Receptor,
        /// Destinatario y Mercancias. Los importes en 0 no se escriben.
        /// </summary>
        public void agregarComercioExterior(string version, string tipoOperacion, string claveDePedimento, string certificadoOrigen,
            string numCertificadoOrigen, string numeroExportadorConfiable, string incoterm, string subdivision, string observaciones,
            double tipoCambioUSD, double totalUSD)
        {
            if (_mensajeError != "") return;
            if (_agregadoComercioExterior) return;
            // Only "1.0" is accepted, which matches the fixed ComercioExterior10.xsd schema passed
            // below.
            if (version != "1.0")
            {
                _codigoError = 271;
                _mensajeError = "Parámetros incorrectos Nodo ComercioExterior: La versión debe ser 1.0";
                return;
            }
            if (tipoOperacion == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo ComercioExterior: El campo TipoOperacion no puede quedar vacío";
                return;
            }
            abrirComplemento("ComercioExterior", "cce", "http://www.sat.gob.mx/ComercioExterior",
                "http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior/ComercioExterior10.xsd");
            _xmlWrite.WriteAttributeString("Version", version);
            _xmlWrite.WriteAttributeString("TipoOperacion", tipoOperacion);
            atributoOpcional("ClaveDePedimento", claveDePedimento);
            atributoOpcional("CertificadoOrigen", certificadoOrigen);
            atributoOpcional("NumCertificadoOrigen", numCertificadoOrigen);
            atributoOpcional("NumeroExportadorConfiable", numeroExportadorConfiable);
            atributoOpcional("Incoterm", incoterm);
            atributoOpcional("Subdivision", subdivision);
            atributoOpcional("Observaciones", observaciones);
            // TipoCambioUSD is formatted with _decimales places and TotalUSD with 2. A value of
            // exactly 0 leaves out its attribute.
            if (tipoCambioUSD != 0) _xmlWrite.WriteAttributeString("TipoCambioUSD", FormatoNumero(tipoCambioUSD, _decimales));
            if (totalUSD != 0) _xmlWrite.WriteAttributeString("TotalUSD", FormatoNumero(totalUSD, 2));
            _agregadoComercioExterior = true;
        }

        public void agregarComercioExteriorEmisor(string curp)
        {
            // Emisor is written as a complete element at the writer's current position. Called
            // before the Destinatario or the first Mercancia opens a child node, it lands directly
            // under cce:ComercioExterior.
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            _xmlWrite.WriteStartElement("cce:Emisor");
            atributoOpcional("Curp", curp);
            _xmlWrite.WriteEndElement();
        }

        public void agregarComercioExteriorReceptor(string curp, string numRegIdTrib)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            // NumRegIdTrib is required and Curp is optional. Receptor is also written as a
            // complete element where the writer currently stands.
            if (numRegIdTrib == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo Receptor de ComercioExterior: El campo NumRegIdTrib no puede quedar vacío";
                return;
            }
            _xmlWrite.WriteStartElement("cce:Receptor");
            atributoOpcional("Curp", curp);
            _xmlWrite.WriteAttributeString("NumRegIdTrib", numRegIdTrib);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>El Destinatario queda abierto para su Domicilio; lo cierra la primera Mercancia.</summary>
        public void agregarComercioExteriorDestinatario(string numRegIdTrib, string rfc, string curp, string nombre)
        {
            // The flag blocks a second Destinatario while one is open.
            if (_mensajeError != "" || !_agregadoComercioExterior || _agregadoCEDestinatario) return;
            _xmlWrite.WriteStartElement("cce:Destinatario");
            atributoOpcional("NumRegIdTrib", numRegIdTrib);
            atributoOpcional("Rfc", rfc);
            atributoOpcional("Curp", curp);
            atributoOpcional("Nombre", nombre);
            _agregadoCEDestinatario = true;
        }

        public void agregarComercioExteriorDomicilioDestinatario(string calle, string numeroExterior, string numeroInterior, string colonia,
            string localidad, string referencia, string municipio, string estado, string pais, string codigoPostal)
        {
            // Domicilio needs the Destinatario to still be open. After the first Mercancia has
            // closed it, this call returns with no error.
            if (_mensajeError != "" || !_agregadoCEDestinatario) return;
            // Calle, Estado, Pais and CodigoPostal are required. The other six attributes are
            // written only when they are not blank.
            if (calle == "" || estado == "" || pais == "" || codigoPostal == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo Domicilio del Destinatario: Calle, Estado, Pais y CodigoPostal no pueden quedar vacíos";
                return;
            }
            _xmlWrite.WriteStartElement("cce:Domicilio");
            _xmlWrite.WriteAttributeString("Calle", calle);
            atributoOpcional("NumeroExterior", numeroExterior);
            atributoOpcional("NumeroInterior", numeroInterior);
            atributoOpcional("Colonia", colonia);
            atributoOpcional("Localidad", localidad);
            atributoOpcional("Referencia", referencia);
            atributoOpcional("Municipio", municipio);
            _xmlWrite.WriteAttributeString("Estado", estado);
            _xmlWrite.WriteAttributeString("Pais", pais);
            _xmlWrite.WriteAttributeString("CodigoPostal", codigoPostal);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Agrega una Mercancia; abre cce:Mercancias la primera vez y cierra la Mercancia anterior.
        /// La Mercancia queda abierta para sus DescripcionesEspecificas.
        /// </summary>
        public void agregarComercioExteriorMercancia(string noIdentificacion, string fraccionArancelaria, double cantidadAduana,
            string unidadAduana, double valorUnitarioAduana, double valorDolares)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            if (noIdentificacion == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo Mercancia: El campo NoIdentificacion no puede quedar vacío";
                return;
            }
            // On the first Mercancia, one WriteEndElement ends the open Destinatario, since its
            // Domicilio is self-closed, and then the Mercancias wrapper opens. On later calls, the
            // Mercancia left open by the previous call is closed instead.
            if (!_agregadoCEMercancias)
            {
                if (_agregadoCEDestinatario)
                {
                    _xmlWrite.WriteEndElement();
                    _agregadoCEDestinatario = false;
                }
                _xmlWrite.WriteStartElement("cce:Mercancias");
                _agregadoCEMercancias = true;
            }
            else if (_agregadoCEMercancia)
                _xmlWrite.WriteEndElement();
            // The new Mercancia stays open so that DescripcionesEspecificas can be written inside
            // it.
            _xmlWrite.WriteStartElement("cce:Mercancia");
            _xmlWrite.WriteAttributeString("NoIdentificacion", noIdentificacion);
            atributoOpcional("FraccionArancelaria", fraccionArancelaria);
            // CantidadAduana uses _decimales places and ValorUnitarioAduana uses 2, and both are
            // left out when they are 0. ValorDolares is always written, even when it is 0.
            if (cantidadAduana != 0) _xmlWrite.WriteAttributeString("CantidadAduana", FormatoNumero(cantidadAduana, _decimales));
            atributoOpcional("UnidadAduana", unidadAduana);
            if (valorUnitarioAduana != 0) _xmlWrite.WriteAttributeString("ValorUnitarioAduana", FormatoNumero(valorUnitarioAduana, 2));
            _xmlWrite.WriteAttributeString("ValorDolares", FormatoNumero(valorDolares, 2));
            _agregadoCEMercancia = true;
        }

        public void agregarComercioExteriorMercanciaDescripcionesEspeciales(string marca, string modelo, string subModelo, string numeroSerie)
        {
            // This needs a Mercancia to have been added. That flag is never cleared, so
            // descriptions go into the most recent Mercancia.
            if (_mensajeError != "" || !_agregadoCEMercancia) return;
            if (marca == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo DescripcionesEspecificas: El campo Marca no puede quedar vacío";
                return;
            }
            // DescripcionesEspecificas is self-closed, so several calls add sibling nodes inside
            // the same Mercancia.
            _xmlWrite.WriteStartElement("cce:DescripcionesEspecificas");
            _xmlWrite.WriteAttributeString("Marca", marca);
            atributoOpcional("Modelo", modelo);
            atributoOpcional("SubModelo", subModelo);
            atributoOpcional("NumeroSerie", numeroSerie);
            _xmlWrite.WriteEndElement();
        }

        #endregion
    }
}
