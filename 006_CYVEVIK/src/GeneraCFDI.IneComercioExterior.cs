/*
 * Writes the INE 1.1 and Comercio Exterior 1.1 complements into the CFDI XML through the shared
 * writer _xmlWrite, with one public call per node. Every method first returns if _mensajeError is
 * not empty, so the first failed check (code 270 for INE, 271 for Comercio Exterior) stops all
 * later writing. Flags such as _agregadoIne, _agregadoEntidad, _agregadoComercioExterior and
 * _agregadoCEMercancia record which parent element is still open and gate the child methods. The
 * caller must therefore add the complement first and then its children in document order. Leaf
 * nodes are closed at once, while parents stay open for their children.
 */
namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region INE 1.1 y Comercio Exterior 1.1

        /// <summary>
        /// Cierra lo abierto antes (CerrarNodosComplemento), abre cfdi:Complemento si hace falta y
        /// abre el nodo del complemento con su espacio de nombres; el nodo queda abierto.
        /// </summary>
        private void abrirComplemento(string nodo, string espacio, string esquema)
        {
            CerrarNodosComplemento();
            // _agregadoComplemento keeps a single cfdi:Complemento wrapper per writer, so INE
            // followed by Comercio Exterior both end up inside the same element.
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement(nodo);
            // The prefix is the text before the colon of nodo; for example,
            // "cce11:ComercioExterior" gives xmlns:cce11. schemaLocation joins the namespace and
            // the XSD with one space, the pair form that xsi:schemaLocation expects.
            _xmlWrite.WriteAttributeString("xmlns:" + nodo.Split(':')[0], espacio);
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", espacio + " " + esquema);
        }

        /// <summary>Escribe el atributo sólo cuando el valor no está vacío.</summary>
        private void atributoOpcional(string nombre, string valor)
        {
            // Null, empty and all-whitespace values are skipped, but a value with surrounding
            // spaces is written untrimmed, exactly as given.
            if (valor != null && valor.Trim() != "") _xmlWrite.WriteAttributeString(nombre, valor);
        }

        /// <summary>
        /// Agrega el complemento INE 1.1; queda abierto para sus nodos Entidad. Un idContabilidad de 0
        /// no se escribe. Registra el código 270 si sucedió algún error.
        /// </summary>
        public void agregarIne11(string tipoProceso, string tipoComite, int idContabilidad)
        {
            if (_mensajeError != "") return;
            // This is an exact, case-sensitive match, so "ordinario" or "Campaña " fails with code
            // 270 and nothing is written.
            if (tipoProceso != "Ordinario" && tipoProceso != "Precampaña" && tipoProceso != "Campaña")
            {
                _codigoError = 270;
                _mensajeError = "Parámetros incorrectos Nodo INE: El campo TipoProceso debe ser 'Ordinario', 'Precampaña' o 'Campaña'.";
                return;
            }
            abrirComplemento("ine:INE", "http://www.sat.gob.mx/ine", "http://www.sat.gob.mx/sitio_internet/cfd/ine/ine11.xsd");
            _xmlWrite.WriteAttributeString("Version", "1.1");
            _xmlWrite.WriteAttributeString("TipoProceso", tipoProceso);
            atributoOpcional("TipoComite", tipoComite);
            // Zero means "not given", so this method can never emit an IdContabilidad of 0.
            if (idContabilidad != 0) _xmlWrite.WriteAttributeString("IdContabilidad", idContabilidad.ToString());
            _ineTipoComite = tipoComite;
            // The flag is set last, so Entidad calls work only after every INE attribute above has
            // been written.
            _agregadoIne = true;
        }

        /// <summary>
        /// Agrega una Entidad al complemento INE; cierra la anterior y queda abierta para sus nodos
        /// Contabilidad.
        /// </summary>
        public void agregarEntidad(string claveEntidad, string ambito)
        {
            // Without a successful agregarIne11 first, this call does nothing and sets no error
            // code.
            if (_mensajeError != "" || !_agregadoIne) return;
            if (claveEntidad == "")
            {
                _codigoError = 270;
                _mensajeError = "Faltan parámetros en el Nodo Entidad: El campo ClaveEntidad no puede quedar vacío.";
                return;
            }
            // Called before each new Entidad so that an Entidad from an earlier call does not
            // become the parent of this one.
            cerrarNodo("nodosIne");
            _xmlWrite.WriteStartElement("ine:Entidad");
            _xmlWrite.WriteAttributeString("ClaveEntidad", claveEntidad);
            atributoOpcional("Ambito", ambito);
            _agregadoEntidad = true;
        }

        /// <summary>Agrega un nodo Contabilidad a la Entidad abierta.</summary>
        public void agregarIneContabilidad(int idContabilidad)
        {
            // Writes a self-closed child of the open Entidad; unlike agregarIne11, an
            // idContabilidad of 0 is written here.
            if (_mensajeError != "" || !_agregadoEntidad) return;
            _xmlWrite.WriteStartElement("ine:Contabilidad");
            _xmlWrite.WriteAttributeString("IdContabilidad", idContabilidad.ToString());
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Agrega el complemento de Comercio Exterior 1.1; queda abierto para Emisor, Receptor,
        /// Destinatario y Mercancias. Los importes en 0 no se escriben. Registra el código 271 si
        /// sucedió algún error.
        /// </summary>
        public void agregarComercioExterior11(string motivoTraslado, string tipoOperacion, string claveDePedimento, string certificadoOrigen,
            string numCertificadoOrigen, string numeroExportadorConfiable, string incoterm, string subdivision, string observaciones,
            double tipoCambioUSD, double totalUSD)
        {
            if (_mensajeError != "") return;
            // TipoOperacion is the only required text attribute; every other text value goes
            // through atributoOpcional.
            if (tipoOperacion == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo ComercioExterior: El campo TipoOperacion no puede quedar vacío.";
                return;
            }
            abrirComplemento("cce11:ComercioExterior", "http://www.sat.gob.mx/ComercioExterior11",
                "http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior11/ComercioExterior11.xsd");
            _xmlWrite.WriteAttributeString("Version", "1.1");
            atributoOpcional("MotivoTraslado", motivoTraslado);
            _xmlWrite.WriteAttributeString("TipoOperacion", tipoOperacion);
            atributoOpcional("ClaveDePedimento", claveDePedimento);
            atributoOpcional("CertificadoOrigen", certificadoOrigen);
            atributoOpcional("NumCertificadoOrigen", numCertificadoOrigen);
            atributoOpcional("NumeroExportadorConfiable", numeroExportadorConfiable);
            atributoOpcional("Incoterm", incoterm);
            atributoOpcional("Subdivision", subdivision);
            atributoOpcional("Observaciones", observaciones);
            // Zero amounts are omitted. Nonzero ones go through FormatoNumero with 6 decimals for
            // the exchange rate and 2 for the total, for example FormatoNumero(18.5, 6).
            if (tipoCambioUSD != 0) _xmlWrite.WriteAttributeString("TipoCambioUSD", FormatoNumero(tipoCambioUSD, 6));
            if (totalUSD != 0) _xmlWrite.WriteAttributeString("TotalUSD", FormatoNumero(totalUSD, 2));
            _agregadoComercioExterior = true;
        }

        /// <summary>
        /// Writes a closed cce11:Emisor wherever the writer currently is. Call it right after
        /// agregarComercioExterior11, before any Destinatario or Mercancia is left open, or it
        /// nests inside that element.
        /// </summary>
        public void agregarComercioExterior11Emisor(string curp)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            _xmlWrite.WriteStartElement("cce11:Emisor");
            atributoOpcional("Curp", curp);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Has the same placement rule as Emisor: a still-open Destinatario or Mercancia would
        /// become this Receptor's parent.
        /// </summary>
        public void agregarComercioExterior11Receptor(string numRegIdTrib)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            _xmlWrite.WriteStartElement("cce11:Receptor");
            atributoOpcional("NumRegIdTrib", numRegIdTrib);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Agrega un Destinatario con su Domicilio; queda abierto hasta el siguiente Destinatario,
        /// la primera Mercancia o el cierre del complemento.
        /// </summary>
        public void agregarComercioExterior11Destinatario(string numRegIdTrib, string nombre, string calle, string numeroExterior,
            string numeroInterior, string colonia, string localidad, string referencia, string municipio, string estado,
            string pais, string codigoPostal)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            // These four fields are written with WriteAttributeString directly, so only they are
            // checked for being empty; the rest of the address is optional.
            if (calle == "" || estado == "" || pais == "" || codigoPostal == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo Domicilio del Destinatario: Calle, Estado, Pais y CodigoPostal no pueden quedar vacíos.";
                return;
            }
            // Runs before the new Destinatario so that a Destinatario from an earlier call does
            // not contain it.
            cerrarNodo("nodosCE");
            _xmlWrite.WriteStartElement("cce11:Destinatario");
            atributoOpcional("NumRegIdTrib", numRegIdTrib);
            atributoOpcional("Nombre", nombre);
            _xmlWrite.WriteStartElement("cce11:Domicilio");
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
            // This closes only Domicilio; Destinatario stays open, as _agregadoCEDestinatario
            // records.
            _xmlWrite.WriteEndElement();
            _agregadoCEDestinatario = true;
        }

        /// <summary>
        /// Agrega una Mercancia; abre cce11:Mercancias la primera vez y cierra la Mercancia anterior.
        /// La Mercancia queda abierta para sus DescripcionesEspecificas.
        /// </summary>
        public void agregarComercioExterior11Mercancia(string noIdentificacion, string fraccionArancelaria, double cantidadAduana,
            string unidadAduana, double valorUnitarioAduana, double valorDolares)
        {
            if (_mensajeError != "" || !_agregadoComercioExterior) return;
            if (noIdentificacion == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo Mercancia: El campo NoIdentificacion no puede quedar vacío.";
                return;
            }
            // A single WriteEndElement is enough to close the previous Mercancia, because its
            // DescripcionesEspecificas children close as soon as they are written.
            if (_agregadoCEMercancia)
            {
                _xmlWrite.WriteEndElement();
                _agregadoCEMercancia = false;
            }
            // cce11:Mercancias opens only on the first Mercancia. cerrarNodo("nodosCE") runs just
            // before it so that an open Destinatario does not contain it. Later Mercancia nodes
            // become siblings inside this one group.
            if (!_agregadoCEMercancias)
            {
                cerrarNodo("nodosCE");
                _xmlWrite.WriteStartElement("cce11:Mercancias");
                _agregadoCEMercancias = true;
            }
            _xmlWrite.WriteStartElement("cce11:Mercancia");
            _xmlWrite.WriteAttributeString("NoIdentificacion", noIdentificacion);
            atributoOpcional("FraccionArancelaria", fraccionArancelaria);
            // CantidadAduana uses 3 decimals and is omitted at 0, while ValorDolares below is
            // written every time, even when it is 0, with 2 decimals.
            if (cantidadAduana != 0) _xmlWrite.WriteAttributeString("CantidadAduana", FormatoNumero(cantidadAduana, 3));
            atributoOpcional("UnidadAduana", unidadAduana);
            if (valorUnitarioAduana != 0) _xmlWrite.WriteAttributeString("ValorUnitarioAduana", FormatoNumero(valorUnitarioAduana, 2));
            _xmlWrite.WriteAttributeString("ValorDolares", FormatoNumero(valorDolares, 2));
            // Leaves this Mercancia open; the next Mercancia call or the closing of the complement
            // ends it.
            _agregadoCEMercancia = true;
        }

        public void agregarComercioExterior11MercanciaDescripcionesEspeciales(string marca, string modelo, string subModelo, string numeroSerie)
        {
            // Requires an open Mercancia; without one, nothing is written and no error is set.
            if (_mensajeError != "" || !_agregadoCEMercancia) return;
            if (marca == "")
            {
                _codigoError = 271;
                _mensajeError = "Faltan parámetros en el Nodo DescripcionesEspecificas: El campo Marca no puede quedar vacío.";
                return;
            }
            _xmlWrite.WriteStartElement("cce11:DescripcionesEspecificas");
            _xmlWrite.WriteAttributeString("Marca", marca);
            atributoOpcional("Modelo", modelo);
            atributoOpcional("SubModelo", subModelo);
            atributoOpcional("NumeroSerie", numeroSerie);
            _xmlWrite.WriteEndElement();
        }

        #endregion
    }
}
