/*
 * Builds the body of a CFDI XML document through a forward-only writer, one public call per node.
 * The nodes are Emisor, Receptor, the Conceptos with their per-concept taxes and CuentaPredial,
 * the comprobante-level Impuestos, and, inside cfdi:Complemento, the ImpuestosLocales, Pagos 1.0
 * and EstadoDeCuentaCombustible 1.1 nodes. The methods share state through _nodoAnterior, a string
 * naming the last node written; each call checks it against the nodes allowed before it, then uses
 * it to decide how many still-open elements to close. An out-of-order call sets _codigoError to
 * 512 and _mensajeError to a message. Once _mensajeError is non-empty almost every method returns
 * at once, so the first error sticks. Container elements such as Conceptos, Concepto, Impuestos
 * and the complement roots are left open for later calls to fill or close.
 */
using System;

namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region Comprobante->Emisor
        //----------------------------------------------------------------------------------
        //--				EMISOR - Nodo Emisor del CFDi								  --
        //----------------------------------------------------------------------------------
        public void agregarEmisor(string Rfc,
                                    string Nombre,
                                    string RegimenFiscal)
        {
            // Any earlier error stops this call before anything is written, so the first error
            // code and message are the ones kept.
            if (_mensajeError != "")
                return;

            // Emisor esta debajo de Comprobante o Relacionado
            if (_nodoAnterior != "Comprobante" && _nodoAnterior != "CfdiRelacionado")
            {
                // Emisor may only follow the Comprobante start or a related-document node; any
                // other prior node is a sequence error, code 512, the code used for every ordering
                // failure in these methods.
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Emisor sólo va debajo del nodo Comprobante ó de un nodo CfdiRelacionado";
                return;
            }

            // Coming from CfdiRelacionado, one element from that step is still open and must be
            // closed so that Emisor becomes its sibling instead of its child.
            if (_nodoAnterior == "CfdiRelacionado")
                _xmlWrite.WriteEndElement();

            // Emisor has only attributes, so it is opened and closed within this one call.
            _xmlWrite.WriteStartElement("cfdi:Emisor");


            //----------------------- atributos --------------------------------
            _xmlWrite.WriteAttributeString("Rfc", Rfc);


            // Nombre is optional: a blank or whitespace-only name leaves the attribute out, while
            // a non-blank one is written untrimmed. Trim is called on it, so a null Nombre throws
            // instead of being skipped.
            if (Nombre.Trim() != "")
                _xmlWrite.WriteAttributeString("Nombre", Nombre);
            _xmlWrite.WriteAttributeString("RegimenFiscal", RegimenFiscal);


            _xmlWrite.WriteEndElement();
            // Recording "Emisor" is what lets agregarReceptor run next; nothing else accepts this
            // state.
            _nodoAnterior = "Emisor";
        }
        #endregion

        #region Comprobante->Receptor

        public void agregarReceptor(string Rfc,
                                    string Nombre,
                                    string ResidenciaFiscal,
                                    string NumRegIdTrib,
                                    string UsoCFDI)
        {
            // A previous error makes this call a no-op.
            if (_mensajeError != "")
                return;
           
            // Receptor esta debajo de Emisor
            if (_nodoAnterior != "Emisor")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Receptor sólo va debajo del nodo Emisor";
                return;
            }
            // The recipient name is kept in _nombreReceptor, even when it is blank and not
            // written.
            _nombreReceptor = Nombre;

            // Like Emisor, Receptor is opened and closed here; Rfc and UsoCFDI are always written,
            // the other three only when non-blank.
            _xmlWrite.WriteStartElement("cfdi:Receptor");

            //----------------------- atributos --------------------------------
            _xmlWrite.WriteAttributeString("Rfc", Rfc);
            if (Nombre.Trim() != "")
                _xmlWrite.WriteAttributeString("Nombre", Nombre);
            if (ResidenciaFiscal.Trim() != "")
                _xmlWrite.WriteAttributeString("ResidenciaFiscal", ResidenciaFiscal);
            if (NumRegIdTrib.Trim() != "")
                _xmlWrite.WriteAttributeString("NumRegIdTrib", NumRegIdTrib);
            _xmlWrite.WriteAttributeString("UsoCFDI", UsoCFDI);

            _xmlWrite.WriteEndElement();
            // "Receptor" is the only state from which the first concept call opens the
            // cfdi:Conceptos wrapper.
            _nodoAnterior = "Receptor";
        }
        #endregion

        #region Comprobante->Conceptos

        /// <summary>
        /// Writes one cfdi:Concepto and leaves it open, so that its taxes, CuentaPredial or nothing
        /// at all can follow. The next concept or agregarImpuestos closes it, using _nodoAnterior
        /// to know how deep the open stack is.
        /// </summary>
        public void agregarConcepto(string ClaveProdServ,
                                    string NoIdentificacion,
                                    double Cantidad,
                                    string ClaveUnidad,
                                    string Unidad,
                                    string Descripcion,
                                    double ValorUnitario,
                                    double Importe,
                                    double Descuento)
        {
            if (_mensajeError != "")
                return;

            // Allowed predecessors are the Receptor, for the first concept, or any node that can
            // end a previous concept: the concept itself, its last tax entry, or its
            // CuentaPredial.
            if (_nodoAnterior != "Receptor" && _nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado" && _nodoAnterior != "ImpuestoConceptoRetencion" && _nodoAnterior != "CuentaPredial")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Concepto sólo va debajo del nodo Receptor o de otro nodo Concepto";
                return;
            }
            // Only the first concept opens cfdi:Conceptos; that wrapper stays open across every
            // concept until agregarImpuestos closes it.
            if (_nodoAnterior == "Receptor")
                _xmlWrite.WriteStartElement("cfdi:Conceptos");
            
            // After a concept tax, the open stack under Conceptos is Concepto > Impuestos >
            // Traslados or Retenciones, so three closes are needed. For example, a concept
            // followed by one traslado leaves Traslados, Impuestos and Concepto open, and these
            // calls close them in that order.
            if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
            // A Concepto with no taxes, or one ending with its CuentaPredial, still has only itself open, so one close is enough.
            if (_nodoAnterior == "Concepto" || _nodoAnterior == "CuentaPredial")
                _xmlWrite.WriteEndElement();
                //----------------------- atributos --------------------------------
                _xmlWrite.WriteStartElement("cfdi:Concepto");
            // The cfdi:Concepto start just above runs on every path, whatever its indentation;
            // only the close before it depends on the condition. ClaveProdServ is always written.
            _xmlWrite.WriteAttributeString("ClaveProdServ", ClaveProdServ);

            if (NoIdentificacion.Trim() != "")
                _xmlWrite.WriteAttributeString("NoIdentificacion", NoIdentificacion);
            // A Descripcion exactly equal to "Pago de nómina" forces Cantidad to the literal "1"
            // and ignores the Cantidad argument. For example, Cantidad 3 with that text still
            // writes "1"; any other text, even one differing only by case or accent, formats
            // Cantidad with _decimales.
            if (Descripcion == "Pago de nómina")
                _xmlWrite.WriteAttributeString("Cantidad", "1");
            else
                _xmlWrite.WriteAttributeString("Cantidad", FormatoNumero(Cantidad, _decimales));

            _xmlWrite.WriteAttributeString("ClaveUnidad", ClaveUnidad);

            if (Unidad.Trim() != "")
                _xmlWrite.WriteAttributeString("Unidad", Unidad);
            
            _xmlWrite.WriteAttributeString("Descripcion", Descripcion);
            _xmlWrite.WriteAttributeString("ValorUnitario", FormatoNumero(ValorUnitario, _decimales));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));

            // Descuento appears only when positive; zero or a negative value leaves the attribute
            // out.
            if (Descuento > 0)
                _xmlWrite.WriteAttributeString("Descuento", FormatoNumero(Descuento, _decimales));

            // Unlike Emisor and Receptor, the concept stays open here, and the state "Concepto"
            // tells the next call that exactly this one element needs closing.
            _nodoAnterior = "Concepto";
            // Both flags are raised on every concept written.
            _agregadoConcepto = true;
            _agregadoConceptos = true;
        }

        /// <summary>
        /// Does what agregarConcepto does and adds one closed cfdi:InformacionAduanera child
        /// carrying NumeroPedimento. That child becomes the first child of the still-open concept,
        /// so any taxes added afterwards follow it.
        /// </summary>
        public void agregarConceptoIA(string ClaveProdServ,
                                    string NoIdentificacion,
                                    double Cantidad,
                                    string ClaveUnidad,
                                    string Unidad,
                                    string Descripcion,
                                    double ValorUnitario,
                                    double Importe,
                                    double Descuento,
                                    string NumeroPedimento)
        {
            if (_mensajeError != "")
                return;

            if (_nodoAnterior != "Receptor" && _nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado" && _nodoAnterior != "ImpuestoConceptoRetencion" && _nodoAnterior != "CuentaPredial")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: Este nodo sólo va debajo del nodo Receptor o de otro nodo Concepto";
                return;
            }
            if (_nodoAnterior == "Receptor")
                _xmlWrite.WriteStartElement("cfdi:Conceptos");
            if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                
            }
            // As in agregarConcepto, only this close depends on the condition; the cfdi:Concepto
            // start below runs on every path.
            if (_nodoAnterior == "Concepto" || _nodoAnterior == "CuentaPredial")
                _xmlWrite.WriteEndElement();
                //----------------------- atributos --------------------------------
                _xmlWrite.WriteStartElement("cfdi:Concepto");
            _xmlWrite.WriteAttributeString("ClaveProdServ", ClaveProdServ);

            if (NoIdentificacion.Trim() != "")
                _xmlWrite.WriteAttributeString("NoIdentificacion", NoIdentificacion);
            // The same exact-text nómina rule fixes Cantidad at "1" here.
            if (Descripcion == "Pago de nómina")
                _xmlWrite.WriteAttributeString("Cantidad", "1");
            else
                _xmlWrite.WriteAttributeString("Cantidad", FormatoNumero(Cantidad, _decimales));

            _xmlWrite.WriteAttributeString("ClaveUnidad", ClaveUnidad);

            if (Unidad.Trim() != "")
                _xmlWrite.WriteAttributeString("Unidad", Unidad);
            
            _xmlWrite.WriteAttributeString("Descripcion", Descripcion);
            _xmlWrite.WriteAttributeString("ValorUnitario", FormatoNumero(ValorUnitario, _decimales));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));

            if (Descuento > 0)
                _xmlWrite.WriteAttributeString("Descuento", FormatoNumero(Descuento, _decimales));

            // NumeroPedimento is written even when empty, and the element is closed at once so the
            // concept itself stays the innermost open element.
            _xmlWrite.WriteStartElement("cfdi:InformacionAduanera");
            _xmlWrite.WriteAttributeString("NumeroPedimento", NumeroPedimento);
            _xmlWrite.WriteEndElement();

            // The state is plain "Concepto", so tax and concept calls that follow treat this
            // exactly like a concept without customs data.
            _nodoAnterior = "Concepto";
            _agregadoConcepto = true;
            _agregadoConceptos = true;
        }
        #endregion

        #region Comprobante->Conceptos->Concepto->Impuestos
        /// <summary>
        /// Agrega el impuesto traslado de concepto. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarImpuestoConceptoTraslado(double Base, string Impuesto, string TipoFactor, double TasaOCuota, double Importe)
        {
            if (_mensajeError != "")
                return;

            // A concept traslado may follow its concept or another traslado but not a retention,
            // so all traslados of a concept must come before its retentions.
            if (_nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo ImpuestoConceptoTraslado sólo va debajo del nodo Concepto o de otro nodo ImpuestoConceptoTraslado";
                return;
            }

            // The first traslado of a concept opens Impuestos and Traslados; later traslados reuse
            // them, which is why the state "ImpuestoConceptoTraslado" skips these two starts.
            if (_nodoAnterior == "Concepto")
            {
                _xmlWrite.WriteStartElement("cfdi:Impuestos");
                _xmlWrite.WriteStartElement("cfdi:Traslados");
            }
            _xmlWrite.WriteStartElement("cfdi:Traslado");

            //----------------------- atributos --------------------------------
            _xmlWrite.WriteAttributeString("Base", FormatoNumero(Base, 2));
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
            _xmlWrite.WriteAttributeString("TipoFactor", TipoFactor);
            // TasaOCuota always gets 6 decimals and Base 2, whatever _decimales holds; only
            // Importe follows _decimales.
            _xmlWrite.WriteAttributeString("TasaOCuota", FormatoNumero(TasaOCuota, 6));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));
            // A zero Importe raises _totalimptras, which makes agregarImpuestos write
            // TotalImpuestosTrasladados even when the total passed to it is 0. Nothing in these
            // methods lowers the flag, so one zero-amount traslado in any concept affects the
            // whole comprobante.
            if (Importe == 0)
                _totalimptras = true;
            // Only the Traslado is closed; Traslados, Impuestos and Concepto remain open for the
            // next call.
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "ImpuestoConceptoTraslado";
        }

        /// <summary>
        /// Agrega el impuesto retenido de concepto. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarImpuestoConceptoRetenido(double Base, string Impuesto, string TipoFactor, double TasaOCuota, double Importe)
        {
            if (_mensajeError != "")
                return;

            // A concept retention accepts the concept itself, a traslado of it, or another
            // retention.
            if (_nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado" && _nodoAnterior != "ImpuestoConceptoRetencion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo ImpuestoConceptoRetenido sólo va debajo del nodo Concepto o de otro nodo ImpuestoConceptoTraslado";
                return;
            }
            // With no traslado before it, the first retention opens Impuestos and Retenciones
            // together.
            if (_nodoAnterior == "Concepto")
            {
                _xmlWrite.WriteStartElement("cfdi:Impuestos");
                _xmlWrite.WriteStartElement("cfdi:Retenciones");

            }
            // After traslados, Traslados is closed and Retenciones opened as its sibling inside
            // the same Impuestos. For example, concept, traslado, traslado, retención yields
            // Impuestos holding Traslados with two entries and Retenciones with one.
            if (_nodoAnterior == "ImpuestoConceptoTraslado")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteStartElement("cfdi:Retenciones");
            }
            _xmlWrite.WriteStartElement("cfdi:Retencion");

            //----------------------- atributos --------------------------------
            _xmlWrite.WriteAttributeString("Base", FormatoNumero(Base, 2));
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
            _xmlWrite.WriteAttributeString("TipoFactor", TipoFactor);
            _xmlWrite.WriteAttributeString("TasaOCuota", FormatoNumero(TasaOCuota, 6));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));
            // As with traslados, a zero Importe raises _totalimpret so that agregarImpuestos
            // writes TotalImpuestosRetenidos even when that total is 0.
            if (Importe == 0)
                _totalimpret = true;
            _xmlWrite.WriteEndElement();
            // This state lets more retentions reuse the open Retenciones;
            // agregarImpuestoConceptoTraslado rejects it.
            _nodoAnterior = "ImpuestoConceptoRetencion";
        }
        #endregion
        #region Comprobante->Conceptos->Concepto->CuentaPredial
        //----------------------------------------------------------------------------------
        //--				CONCEPTO - Nodo CuentaPredial de Concepto del CFDi			  --
        //----------------------------------------------------------------------------------
        /// <summary>
        /// Agrega el nodos opcional Cuenta Predial de concepto. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarCuentaPredial(string CuentaPredial)
        {
            // CuentaPredial belongs to the current concept, so it may follow the concept or that
            // concept's last tax entry.
            if (_nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado" && _nodoAnterior != "ImpuestoConceptoRetencion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Cuenta Predial sólo va debajo del nodo Concepto, ImpuestoConceptoTraslado o ImpuestoConceptoRetencion";
                return;
            }
            // From a tax state, the open Traslados or Retenciones and the concept's Impuestos are
            // closed, leaving only Concepto open, so CuentaPredial lands after the Impuestos
            // inside the concept.
            if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }

            _xmlWrite.WriteStartElement("cfdi:CuentaPredial");

            //----------------------- atributos --------------------------------
            _xmlWrite.WriteAttributeString("Numero", CuentaPredial);

            _xmlWrite.WriteEndElement();
            // With state "CuentaPredial" only the concept is still open, which is why
            // agregarConcepto closes one element and agregarImpuestos two from here.
            _nodoAnterior = "CuentaPredial";
        }
        #endregion

        #region Comprobante->Impuestos<-

        /// <summary>
        /// Agrega el nodo Impuestos del Comprobante. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarImpuestos(double TotalImpuestosRetenidos, double TotalImpuestosTrasladados)
        {
            if (_mensajeError != "")
                return;

            // The comprobante-level Impuestos may only come after the concepts, judged by whatever
            // the last concept ended with.
            if (_nodoAnterior != "Concepto" && _nodoAnterior != "ImpuestoConceptoTraslado" && _nodoAnterior != "ImpuestoConceptoRetencion" && _nodoAnterior != "CuentaPredial")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Impuestos sólo va debajo del nodo Concepto, ImpuestoConceptoTraslado ó ImpuestoConceptoRetencion";
                return;
            }
            // From a concept or its CuentaPredial, closing Concepto and then Conceptos is enough.
            if (_nodoAnterior == "Concepto" || _nodoAnterior == "CuentaPredial")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
            // From a concept tax, four closes are needed: Traslados or Retenciones, the concept's
            // Impuestos, Concepto and Conceptos.
            if (_nodoAnterior == "ImpuestoConceptoTraslado" || _nodoAnterior == "ImpuestoConceptoRetencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }

            // This cfdi:Impuestos is left open for agregarRetencion and agregarTraslado to fill.
            _xmlWrite.WriteStartElement("cfdi:Impuestos");

            // Each total is written when nonzero, or when a concept tax of that kind had Importe
            // 0. For example, TotalImpuestosRetenidos 0 with no zero-amount concept retention
            // omits the attribute, while the same 0 after such a retention writes it formatted
            // with _decimales; negative totals count as nonzero.
            if(TotalImpuestosRetenidos != 0|| _totalimpret == true)
                _xmlWrite.WriteAttributeString("TotalImpuestosRetenidos", FormatoNumero(TotalImpuestosRetenidos, _decimales));
            if (TotalImpuestosTrasladados != 0 || _totalimptras == true)
                _xmlWrite.WriteAttributeString("TotalImpuestosTrasladados", FormatoNumero(TotalImpuestosTrasladados, _decimales));

            _nodoAnterior = "Impuestos";
            _agregadoImpuestos = true;
        }
        #endregion
        #region Comprobante->Impuestos->Retenciones<-
        /// <summary>
        /// Agrega los Nodos Retención del Comprobante. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarRetencion(string Impuesto, double Importe)
        {
            if (_mensajeError != "")
                return;

            // A comprobante retention needs Impuestos or a previous Retencion; after a Traslado it
            // is rejected, so retentions must precede traslados.
            if (_nodoAnterior != "Impuestos" && _nodoAnterior != "Retencion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Retención sólo va debajo del nodo Impuestos o nodo Retencion";
                return;
            }

            // The first retention opens Retenciones, which stays open until agregarTraslado closes
            // it.
            if (_nodoAnterior == "Impuestos")
                _xmlWrite.WriteStartElement("cfdi:Retenciones");
            //-------------------------------- atributos -------------------------------
            _xmlWrite.WriteStartElement("cfdi:Retencion");
            
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
                _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));

                _xmlWrite.WriteEndElement();
            // The flag and the "Retencion" state are set only after the entry has been written and
            // closed.
            _agregadoRetenciones = true;
            _nodoAnterior = "Retencion";
        }
        #endregion

        #region Comprobante->Impuestos->Traslados<-
        /// <summary>
        /// Agrega los Nodos Traslados del Comprobante. Registra un Codigo de error si sucedió alguno
        /// </summary>
        public void agregarTraslado(string Impuesto, string TipoFactor, double TasaOCuota, double Importe)
        {
            if (_mensajeError != "")
                return;

            // A comprobante traslado may follow Impuestos directly, a retention, or another
            // traslado.
            if (_nodoAnterior != "Impuestos" && _nodoAnterior != "Traslado" && _nodoAnterior != "Retencion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Traslado sólo va debajo del nodo Impuestos o nodo Retencion";
                return;
            }

            if (_nodoAnterior == "Impuestos")
                _xmlWrite.WriteStartElement("cfdi:Traslados");
            // Coming from retentions, Retenciones is closed before Traslados is opened, so both
            // wrappers end up as siblings under Impuestos.
            if (_nodoAnterior == "Retencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteStartElement("cfdi:Traslados");
            }

            //-------------------------------- atributos -------------------------------
            if (Impuesto == "")
            {
                _codigoError = 101;
                _mensajeError = "Faltan parámetros en el Nodo Traslado: El campo Impuesto no puede quedar vacío.";
                return;
            }
            // Only "002" and "003" pass; an empty Impuesto already failed above with code 101, and
            // any other value fails here with code 201.
            if (Impuesto != "")
                if (Impuesto != "002" && Impuesto != "003")
                {
                    _codigoError = 201;
                    _mensajeError = "Parámetros incorrectos Nodo Retencion: El campo Impuesto debe ser: IVA = '002' e IEPS = '003'.";
                    return;
                }
                // The Traslado start runs whenever both checks pass, regardless of its
                // indentation.
                _xmlWrite.WriteStartElement("cfdi:Traslado");
            
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
                _xmlWrite.WriteAttributeString("TipoFactor", TipoFactor);
                _xmlWrite.WriteAttributeString("TasaOCuota", FormatoNumero(TasaOCuota, 6));
                _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, _decimales));

                _xmlWrite.WriteEndElement();
                _agregadoTraslados = true;
                // State "Traslado" lets more traslados follow; Traslados and Impuestos are left
                // open.
                _nodoAnterior = "Traslado";
            }
        #endregion

        #region ImpuestosLocales
        /// <summary>
        /// Opens implocal:ImpuestosLocales inside cfdi:Complemento and leaves it open for the local
        /// retention and transfer entries. No _nodoAnterior check is made, so it may be called from
        /// any state once the version is valid.
        /// </summary>
        public void agregarImpuestosLocales(string version, double totalRetenciones, double totalTraslados)
        {
            if (_mensajeError != "")
                return;

            // Only the exact string "1.0" is accepted; otherwise code 237 is set before anything
            // is written.
            if (version != "1.0")
            {
                _codigoError = 237;
                _mensajeError = "Parámetros incorrectos Nodo ImpuestosLocales: La versión debe ser 1.0";
                return;
            }
            // CerrarNodosComplemento runs before anything new is written into the complement.
            // cfdi:Complemento is opened only while _agregadoComplemento is false, so several
            // complements in one document share a single wrapper.
            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            
            _xmlWrite.WriteStartElement("implocal:ImpuestosLocales");

            //-------------------------------- atributos -------------------------------
            _xmlWrite.WriteAttributeString("xmlns:implocal", "http://www.sat.gob.mx/implocal");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/implocal http://www.sat.gob.mx/sitio_internet/cfd/implocal/implocal.xsd");
            _xmlWrite.WriteAttributeString("version", version);
            // Both totals use 2 decimals regardless of _decimales, and zero totals are still
            // written.
            _xmlWrite.WriteAttributeString("TotaldeRetenciones", FormatoNumero(totalRetenciones, 2));
            _xmlWrite.WriteAttributeString("TotaldeTraslados", FormatoNumero(totalTraslados, 2));
            // The root stays open here, since its children come from the two methods below.
            _nodoAnterior = "ImpuestosLocales";
            _agregadoComplemento = true;
        }

        public void agregarRetencionesLocales(string impLocalRetenido, double tasaRetencion, double importe)
        {
            if (_mensajeError != "")
                return;
            // Parameter checks run before the sequence check, so a bad value reports code 238 even
            // when the call is also out of order. An empty name, a zero rate or a zero amount each
            // fail; negative values pass.
            if (impLocalRetenido == "")
            {
                _codigoError = 238;
                _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Impuesto Local Retenido no puede quedar vacío.";
                return;
            }
            if (tasaRetencion == 0)
            {
                _codigoError = 238;
                _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Tasa De Retención no puede ser 0.";
                return;
            }
            if (importe == 0)
            {
                _codigoError = 238;
                _mensajeError = "Parámetros incorrectos Nodo RetencionesLocales: El campo Importe no puede ser 0.";
                return;
            }

            // A local retention may follow the ImpuestosLocales root or another retention, tracked
            // by the state "RentencionLocal" as spelled.
            if (_nodoAnterior != "ImpuestosLocales" && _nodoAnterior != "RentencionLocal")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Retención Local sólo va debajo del nodo Impuestos Locales";
                return;
            }


            _xmlWrite.WriteStartElement("implocal:RetencionesLocales");

            //-------------------------------- atributos -------------------------------
            _xmlWrite.WriteAttributeString("ImpLocRetenido", impLocalRetenido);
            // Rate and amount both use 2 decimals, and each entry is closed at once, leaving
            // ImpuestosLocales as the open parent.
            _xmlWrite.WriteAttributeString("TasadeRetencion", FormatoNumero(tasaRetencion, 2));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, 2));

            _xmlWrite.WriteEndElement();
            _nodoAnterior = "RentencionLocal";
        }

        public void agregarTrasladosLocales(string impLocalTrasladado, double tasaTraslado, double importe)
        {
            if (_mensajeError != "")
                return;

            // Local transfers use code 239 with the same checks and order as local retentions.
            if (impLocalTrasladado == "")
            {
                _codigoError = 239;
                _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Impuesto Local Trasladado no puede quedar vacío.";
                return;
            }
            if (tasaTraslado == 0)
            {
                _codigoError = 239;
                _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Tasa de Traslado no puede ser 0.";
                return;
            }
            if (importe == 0)
            {
                _codigoError = 239;
                _mensajeError = "Parámetros incorrectos Nodo TrasladosLocales: El campo Importe no puede ser 0.";
                return;
            }

            // Transfers accept the root, a retention or another transfer. Retentions reject the
            // "TrasladoLocal" state, so all local retentions must be added before any local
            // transfer.
            if (_nodoAnterior != "ImpuestosLocales" && _nodoAnterior != "RentencionLocal" && _nodoAnterior != "TrasladoLocal")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Traslado Local sólo va debajo del nodo Docto Impuestos";
                return;
            }

            _xmlWrite.WriteStartElement("implocal:TrasladosLocales");


            //-------------------------------- atributos -------------------------------
            _xmlWrite.WriteAttributeString("ImpLocTrasladado", impLocalTrasladado);
            _xmlWrite.WriteAttributeString("TasadeTraslado", FormatoNumero(tasaTraslado, 2));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(importe, 2));

            _xmlWrite.WriteEndElement();

            // Nothing here closes ImpuestosLocales; only each transfer entry is closed.
            _nodoAnterior = "TrasladoLocal";
        }
        #endregion
        #region Complemento Pagos 1.0

        /// <summary>
        /// Starts a Pagos 1.0 complement holding one pago10:Pago and leaves both open for
        /// DoctoRelacionado and tax children. No sequence check is made, and each call goes through
        /// CerrarNodosComplemento and writes its own pago10:Pagos start, so every payment gets its
        /// own Pagos root.
        /// </summary>
        public void agregarPago10(string FechaPago, string FormaDePagoP, string MonedaP, double TipoCambioP, double Monto, string NumOperacion,
                                    string RfcEmisorCtaOrd, string NomBancoOrdExt, string CtaOrdenante, string RfcEmisorCtaBen,
                                    string CtaBeneficiario, string TipoCadPago, string CertPago, string CadPago, string SelloPago)
        {
            if (_mensajeError != "")
                return;

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }

            _xmlWrite.WriteStartElement("pago10:Pagos");


            //-------------------------------  atributos -------------------------------
            _xmlWrite.WriteAttributeString("Version", "1.0");
            _xmlWrite.WriteAttributeString("xmlns:pago10", "http://www.sat.gob.mx/Pagos");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/Pagos http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos10.xsd");

            _xmlWrite.WriteStartElement("pago10:Pago");


            //-------------------------------  atributos -------------------------------
            _xmlWrite.WriteAttributeString("FechaPago", FechaPago);
            _xmlWrite.WriteAttributeString("FormaDePagoP", FormaDePagoP);
            _xmlWrite.WriteAttributeString("MonedaP", MonedaP);
            // TipoCambioP is written only when positive, with 6 decimals; Monto is always written,
            // with 2.
            if (TipoCambioP > 0)
                _xmlWrite.WriteAttributeString("TipoCambioP", FormatoNumero(TipoCambioP, 6));
            _xmlWrite.WriteAttributeString("Monto", FormatoNumero(Monto, 2));
            
            // Each optional bank or chain attribute is left out only when exactly empty; unlike
            // Emisor and Receptor there is no Trim, so a space-only value is written.
            if (NumOperacion != "")
                _xmlWrite.WriteAttributeString("NumOperacion", NumOperacion);
            if (RfcEmisorCtaOrd != "")
                _xmlWrite.WriteAttributeString("RfcEmisorCtaOrd", RfcEmisorCtaOrd);
            if (NomBancoOrdExt != "")
                _xmlWrite.WriteAttributeString("NomBancoOrdExt", NomBancoOrdExt);
            if (CtaOrdenante != "")
                _xmlWrite.WriteAttributeString("CtaOrdenante", CtaOrdenante);
            if (RfcEmisorCtaBen != "")
                _xmlWrite.WriteAttributeString("RfcEmisorCtaBen", RfcEmisorCtaBen);
            if (CtaBeneficiario != "")
                _xmlWrite.WriteAttributeString("CtaBeneficiario", CtaBeneficiario);
            if (TipoCadPago != "")
                _xmlWrite.WriteAttributeString("TipoCadPago", TipoCadPago);
            if (CertPago != "")
                _xmlWrite.WriteAttributeString("CertPago", CertPago);
            if (CadPago != "")
                _xmlWrite.WriteAttributeString("CadPago", CadPago);
            if (SelloPago != "")
                _xmlWrite.WriteAttributeString("SelloPago", SelloPago);

            // Among the Pagos methods, only agregarPago10DoctoRelacionado accepts the "Pagos10"
            // state.
            _nodoAnterior = "Pagos10";
            _agregadoComplemento = true;
        }

        public void agregarPago10DoctoRelacionado(string IdDocumento, string Serie, string Folio, string MonedaDR, double TipoCambioDR,
                                                    string MetodoDePagoDR, int NumParcialidad, double ImpSaldoAnt, double ImpPagado,
                                                    double ImpSaldoInsoluto)
        {
            if (_mensajeError != "")
                return;

            // Each DoctoRelacionado is a closed child of the open Pago, and any number may follow
            // one another.
            if (_nodoAnterior != "Pagos10" && _nodoAnterior != "DoctoRelacionado")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Docto Relacionado de Pagos 10 sólo va debajo del nodo Pagos 10";
                return;
            }

            //--------------------------------------------- atributos ----------------------------------------
            _xmlWrite.WriteStartElement("pago10:DoctoRelacionado");
            _xmlWrite.WriteAttributeString("IdDocumento", IdDocumento);
            if (Serie != "")
                _xmlWrite.WriteAttributeString("Serie", Serie);
            if (Folio != "")
                _xmlWrite.WriteAttributeString("Folio", Folio);
            _xmlWrite.WriteAttributeString("MonedaDR", MonedaDR);
            if (TipoCambioDR > 0)
                _xmlWrite.WriteAttributeString("TipoCambioDR", FormatoNumero(TipoCambioDR, 6));
            _xmlWrite.WriteAttributeString("MetodoDePagoDR", MetodoDePagoDR);
            // NumParcialidad, ImpSaldoAnt and ImpSaldoInsoluto are written when positive, or
            // always when MetodoDePagoDR is exactly "PPD". For example, "PPD" with
            // ImpSaldoInsoluto 0 writes it as zero with 2 decimals, while any other method with 0
            // leaves it out.
            if (NumParcialidad > 0 || MetodoDePagoDR == "PPD")
                _xmlWrite.WriteAttributeString("NumParcialidad", NumParcialidad.ToString());
            if (ImpSaldoAnt > 0 || MetodoDePagoDR == "PPD")
                _xmlWrite.WriteAttributeString("ImpSaldoAnt", FormatoNumero(ImpSaldoAnt, 2));
            // ImpPagado has no PPD rule and appears only when positive.
            if (ImpPagado > 0)
                _xmlWrite.WriteAttributeString("ImpPagado", FormatoNumero(ImpPagado, 2));
            if (ImpSaldoInsoluto > 0 || MetodoDePagoDR == "PPD")
                _xmlWrite.WriteAttributeString("ImpSaldoInsoluto", FormatoNumero(ImpSaldoInsoluto, 2));

            _xmlWrite.WriteEndElement();

            _nodoAnterior = "DoctoRelacionado";
            _agregadoComplemento = true;
        }

        public void agregarPago10Impuestos( double TotalImpuestosRetenidos,double TotalImpuestosTrasladados)
        {
            if (_mensajeError != "")
                return;

            // Payment taxes are accepted only right after a DoctoRelacionado.
            if (_nodoAnterior != "DoctoRelacionado")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Impuestos de Pagos 10 sólo va debajo del nodo Docto Relacioados";
                return;
            }

            //--------------------------------------------- atributos ----------------------------------------
            _xmlWrite.WriteStartElement("pago10:Impuestos");
            // Totals are written only when positive and with 6 decimals, unlike the comprobante
            // Impuestos, which uses _decimales. The element stays open for the retention and
            // transfer entries.
            if (TotalImpuestosRetenidos > 0)
                _xmlWrite.WriteAttributeString("TotalImpuestosRetenidos", FormatoNumero(TotalImpuestosRetenidos, 6));
            if (TotalImpuestosTrasladados > 0)
                _xmlWrite.WriteAttributeString("TotalImpuestosTrasladados", FormatoNumero(TotalImpuestosTrasladados, 6));

            _nodoAnterior = "ImpuestosPagos";
            _agregadoComplemento = true;
        }

        public void agregarPago10Retencion(string Impuesto, double Importe)
        {
            if (_mensajeError != "")
                return;

            // A payment retention may follow the payment Impuestos or another retention; the first
            // one opens pago10:Retenciones.
            if (_nodoAnterior != "ImpuestosPagos" && _nodoAnterior != "PagoRetencion")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Impuestos de Pagos 10 sólo va debajo del nodo Docto Relacioados";
                return;
            }

                if (_nodoAnterior == "ImpuestosPagos")
                _xmlWrite.WriteStartElement("pago10:Retenciones");

            //--------------------------------------------- atributos ----------------------------------------
            _xmlWrite.WriteStartElement("pago10:Retencion");
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
            // Importe uses 6 decimals here, matching the payment totals.
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, 6));

            _xmlWrite.WriteEndElement();
            _nodoAnterior = "PagoRetencion";
            _agregadoComplemento = true;
        }

        public void agregarPago10Traslado(string Impuesto, string TipoFactor, double TasaOCuota, double Importe)
        {
            if (_mensajeError != "")
                return;

            // Payment traslados accept the payment Impuestos, a retention or another traslado,
            // while agregarPago10Retencion rejects the "PagoTraslado" state, so retentions must
            // come first.
            if (_nodoAnterior != "ImpuestosPagos" && _nodoAnterior != "PagoRetencion" && _nodoAnterior != "PagoTraslado")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: El nodo Retenciones de Pagos 10 sólo va debajo del nodo Impuestos";
                return;
            }

            // From a retention, Retenciones is closed and Traslados opened; from Impuestos,
            // Traslados is opened directly; from "PagoTraslado" neither branch runs and the open
            // Traslados is reused.
            if (_nodoAnterior == "PagoRetencion")
            {
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteStartElement("pago10:Traslados");
            }

            if(_nodoAnterior == "ImpuestosPagos")
                _xmlWrite.WriteStartElement("pago10:Traslados");

            //--------------------------------- atributos------------------------------
            _xmlWrite.WriteStartElement("pago10:Traslado");
            _xmlWrite.WriteAttributeString("Impuesto", Impuesto);
            _xmlWrite.WriteAttributeString("TipoFactor", TipoFactor);
            _xmlWrite.WriteAttributeString("TasaOCuota", FormatoNumero(TasaOCuota, 6));
            _xmlWrite.WriteAttributeString("Importe", FormatoNumero(Importe, 6));

            _xmlWrite.WriteEndElement();
            _nodoAnterior = "PagoTraslado";
            _agregadoComplemento = true;
        }
        #endregion

        #region EstadoCuenta Combustible 1.1
        /// <summary>
        /// Validates every fuel-statement parameter first, each failure setting code 269 and
        /// writing nothing. Only then does it open the complement wrapper and leave
        /// ecc11:EstadoDeCuentaCombustible open.
        /// </summary>
        public void agregarEstadoCuentaCombustible11(string tipoOperacion, string numeroCuenta, double subTotal, double total)
        {
            if (_mensajeError != "")
                return;

            // The operation type must be exactly "Tarjeta", case-sensitive.
            if (tipoOperacion != "Tarjeta")
            {
                _codigoError = 269;
                _mensajeError = "Parámetros incorrectos Nodo  EstadoDeCuentaCombustible: El campo Tipo Operación debe ser 'Tarjeta'.";
                return;
            }
            if (numeroCuenta == "")
            {
                _codigoError = 269;
                _mensajeError = "Parámetros incorrectos Nodo  EstadoDeCuentaCombustible: El campo Número de Cuenta no puede quedar vacío.";
                return;
            }
            // Up to 50 characters are accepted; for example, a 51-character account number is
            // rejected.
            if (numeroCuenta.Length > 50)
            {
                _codigoError = 269;
                _mensajeError = "Parámetros incorrectos Nodo  EstadoDeCuentaCombustible: El campo Número de Cuenta debe tener una longitud máxima de 50 caracteres.";
                return;
            }
            // Only zero is rejected for SubTotal and Total; negative values pass.
            if (subTotal == 0)
            {
                _codigoError = 269;
                _mensajeError = "Parámetros incorrectos Nodo  EstadoDeCuentaCombustible: El campo SubTotal no puede ser 0.";
                return;
            }
            if (total == 0)
            {
                _codigoError = 269;
                _mensajeError = "Parámetros incorrectos Nodo  EstadoDeCuentaCombustible: El campo Total no puede ser 0.";
                return;
            }

            CerrarNodosComplemento();
            if (!_agregadoComplemento)
            {
                _xmlWrite.WriteStartElement("cfdi:Complemento");
                _agregadoComplemento = true;
            }
            _xmlWrite.WriteStartElement("ecc11:EstadoDeCuentaCombustible");

            //-------------------------------- atributos -------------------------------
            _xmlWrite.WriteAttributeString("xmlns:ecc11", "http://www.sat.gob.mx/EstadoDeCuentaCombustible");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/EstadoDeCuentaCombustible http://www.sat.gob.mx/sitio_internet/cfd/EstadoDeCuentaCombustible/ecc11.xsd");
            _xmlWrite.WriteAttributeString("Version", "1.1");
            _xmlWrite.WriteAttributeString("TipoOperacion", tipoOperacion);
            _xmlWrite.WriteAttributeString("NumeroDeCuenta", numeroCuenta);
            _xmlWrite.WriteAttributeString("SubTotal", FormatoNumero(subTotal, 2));
            _xmlWrite.WriteAttributeString("Total", FormatoNumero(total, 2));
            // The element stays open, and this state value is all that later calls can see of it.
            _nodoAnterior = "EstadoDeCuentaCombustibles";
        }
        #endregion
    }
}
