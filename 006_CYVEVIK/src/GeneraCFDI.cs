/*
 * Checks a CFDI comprobante that carries nomina12 payroll complements against catalog and
 * consistency rules. Each failure is recorded as a numeric error id in Esquema.Errores, and
 * checking continues after it. ValidacionesAdicionales is the entry point. It stores the
 * comprobante element and an XPath namespace manager in fields, reads the version and the payroll
 * totals summed over every Nomina node, and loads the embedded catalog XML documents. It then runs
 * the checks for the comprobante's version and the checks for each Nomina. The check methods share
 * those fields and decimal totals, so they only give meaningful results after
 * ValidacionesAdicionales has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using System.IO;
using CFDI_GenCodigo;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CYVEVIK
{
    [System.Runtime.InteropServices.ProgId("CYVEVIK")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Maps the comprobante's own prefix and the nomina12 prefix to their namespaces for every
        /// SelectSingleNode and SelectNodes call in the checks.
        /// </summary>
        private XmlNamespaceManager cfdiNS;
        /// <summary>
        /// Holds whatever leer_VersionCFDI last read. It decides which comprobante rule set runs
        /// and whether leer_TotalesCFDI reads total and subTotal.
        /// </summary>
        private string VersionCFDI;        
        private string RfcEmisor;
        private string leyendaRfcEmisor;
        private string RfcReceptor;
        private string leyendaRfcReceptor;
        private string MensajesError;
        /// <summary>
        /// Running totals compared by the 3.2 checks. They are zeroed at the start of each
        /// ValidacionesAdicionales call and compared as decimals, so 1500.5 equals 1500.50.
        /// </summary>
        private decimal decTotalPercepciones;
        private decimal decTotalOtrosPagos;
        private decimal decTotalDeducciones;
        private decimal decTotal;
        private decimal decSubTotal;
        private decimal decDescuento;
        private decimal decTotalSueldos;
        private decimal decTotalSeparacionIndemnizacion;
        private decimal decTotalJubilacionPensionRetiro;
        private decimal decTotalGravado;
        private decimal decTotalExento;

        /// <summary>
        /// AgregarError dereferences this. It must be assigned before any validation runs, because
        /// it starts as null.
        /// </summary>
        public XSDTraductor.clsObjetos.XSDAdmin Esquema = null;
        private StringBuilder stringNodes = new StringBuilder();
        
        /*============Complemento Nómina12============*/
        private Nomina Nomina;
        private List<NominaReceptorSubContratacion> ListaNominaReceptorSubContratacion = new List<NominaReceptorSubContratacion>();
        private List<NominaPercepcionesPercepcion> ListaNominaPercepcionesPercepcion = new List<NominaPercepcionesPercepcion>();
        private Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>> DiccionarioNominaPercepcionesPercepcionHorasExtra = new Dictionary<int, List<NominaPercepcionesPercepcionHorasExtra>>();
        private List<NominaDeduccionesDeduccion> ListaNominaDeduccionesDeduccion = new List<NominaDeduccionesDeduccion>();
        private List<NominaOtroPago> ListaNominaOtroPago = new List<NominaOtroPago>();
        private List<NominaIncapacidad> ListaNominaIncapacidad = new List<NominaIncapacidad>();

        private string _rutaLayout;
        private string _serie;
        private string _folio;
        private string _fechaEmision;
        private string _cadenaTimbre;
        private string _uuid;
        private string _fechaTimbrado;
        private string _noCertificadoPac;
        private string _selloSat;
        private string _correo;
        private string _nombreReceptor;
        private string _usuarioPayPal;
        private string _cadenaOriginal;
        private string _sello;
        private string _base64Cert = "";
        private string _noCert;        
        private MemoryStream _memory;
        private XmlTextWriter _xmlWrite;
        private bool _agregadoComplemento;
        private bool _agregadoNomina;
        private bool _agregadoNomina12;
        private bool _agregadoAerolineas;
        private bool _agregadoTurista;
        private bool _agregadoConsumoCombustibles;
        private bool _agregadoLeyendasFiscales;
        private bool _agregadoValesDespensa;
        private bool _agregadoComplementoConcepto;
        private bool _agregadoEducativas;
        private bool _agregadoDetallista;
        private bool _agregadoVehiculoUsado;
        private bool _agregadoNotariosPublicos;
        private bool _agregadoIne;
        private bool _agregadoECC11;
        private bool _agregadoComercioExterior;
        private bool _agregadoConceptos;
        private bool _agregadoConcepto;
        private bool _agregadoImpuestos;
        private bool _agregadoRetenciones;
        private bool _agregadoTraslados;
        private bool _agregadoPercepciones;
        private bool _agregadoDeducciones;
        private bool _agregadoIncapacidades;
        private bool _agregadoHorasExtras;
        private bool _agregadoEmisor12;
        private bool _agregadoEntidadSNCF12;
        private bool _agregadoReceptor12;
        private bool _agregadoSubContratacion12;
        private bool _agregadoPercepciones12;
        private bool _agregadoPercepcion12;
        private bool _agregadoAccionesOTitulos12;
        private bool _agregadoHorasExtra12;
        private bool _agregadoJubilacionPensionRetiro12;
        private bool _agregadoSeparacionIndemnizacion12;
        private bool _agregadoDeducciones12;
        private bool _agregadoOtrosPagos12;
        private bool _agregadoOtroPago12;
        private bool _agregadoSubsidioAlEmpleo12;
        private bool _agregadoCompensacionSaldosAFavor12;
        private bool _agregadoIncapacidades12;
        private bool _agregadoOtrosCargos;
        private bool _agregadoDatosTransito;
        private bool _agregadoConceptosCombustibles;
        private bool _agregadoConceptoC;
        private bool _agregadoDeterminados;
        private bool _agregadoLeyenda;
        private bool _agregadoConceptosVD;
        private bool _agregadoTerceros;
        private bool _agregadoIFT;
        private bool _agregadoImpuestosTerceros;
        private bool _agregadoRetencionesTerceros;
        private bool _agregadoTrasladosTerceros;
        private bool _agregadoDescInmuebles;
        private bool _agregadoDatosEnajenante;
        private bool _agregadoUnEnajenante;
        private bool _agregadoEnajenantesCopSC;
        private bool _agregadoDatosAdquiriente;
        private bool _agregadoUnAdquiriente;
        private bool _agregadoAdquirienteCopSC;
        private bool _coproSocConyugalE;
        private bool _agregadoRequestForPaymentId;
        private bool _agregadoOrderIdentification;
        private bool _agregadoAdditionalInformation;
        private bool _agregadoBuyer;
        private bool _agregadoLineItem;
        private bool _agregadoTradeItemId;
        private bool _agregadoInvoiceQuantity;
        private bool _agregadoTotalLineAmount;
        private bool _agregadoEntidad;
        private string _ineTipoProceso;
        private string _ineTipoComite;
        private bool _agregadoCEDestinatario;
        private bool _agregadoCEMercancias;
        private bool _agregadoCEMercancia;
        private string _moneda;
        private string _tipoCambio;

        /// <summary>
        /// Records a failure by id only, with no extra detail. Every check funnels through here, so
        /// error ids can repeat when several conditions in one check fail.
        /// </summary>
        private void AgregarError(int id)
        {
            Esquema.Errores.Agregar(id, null);
        }

        private bool RegexValido(string valor, string patron)
        {
            // Anchors the pattern at both ends, so the whole value must match and not just a
            // substring. For example, "[0-9]{20}" rejects a 21-digit string.
            return Regex.IsMatch(valor, "^" + patron + "$");
        }

        /// <summary>
        /// Builds an XPath string literal for any text, so catalog lookups can embed user values
        /// without breaking the query. A null value becomes the empty literal.
        /// </summary>
        private static string LiteralXPath(string valor)
        {
            if (valor == null) { valor = ""; }
            // The common case: no apostrophe, so single quotes can wrap the value directly.
            if (!valor.Contains("'")) { return "'" + valor + "'"; }
            // The value has an apostrophe but no double quote, so double quotes wrap it instead.
            if (!valor.Contains("\"")) { return "\"" + valor + "\""; }
            // The value has both quote kinds. It is split at each apostrophe and rejoined with
            // concat. For example, O'Brien "x" becomes concat('O',"'",'Brien "x"').
            return "concat('" + valor.Replace("'", "',\"'\",'") + "')";
        }

        #region " Catalogos "

        /// <summary>
        /// Loads the embedded catalog documents into their fields and registers them in
        /// ListaCatalogos under names such as c_Banco. The cat* helpers read the document fields
        /// directly, so this must run before any of them. MensajesErrorNom12 is loaded but not
        /// registered in the dictionary.
        /// </summary>
        private void CargarCatalogos()
        {
            // A populated dictionary means the documents were already loaded. Returning here also
            // avoids Dictionary.Add throwing on a duplicate key during a second load.
            if (ListaCatalogos.Count > 0) { return; }

            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names are the assembly's simple name plus ".Xmls." plus the file name,
            // taken from FullName before the first comma.
            string ensamblado = _assembly.FullName.Split(',')[0];
            ensamblado += ".Xmls";

            MensajesErrorXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".MensajesErrorNom12.xml"));
            BancoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_Banco.xml"));
            CodigoPostalXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_CodigoPostal.xml"));
            EstadoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_Estado.xml"));
            OrigenRecursoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_OrigenRecurso.xml"));
            PaisXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_Pais.xml"));
            PeriodicidadPagoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_PeriodicidadPago.xml"));
            RegimenFiscalXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_RegimenFiscal.xml"));
            RiesgoPuestoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_RiesgoPuesto.xml"));
            TipoContratoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoContrato.xml"));
            TipoDeduccionXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoDeduccion.xml"));
            TipoHorasXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoHoras.xml"));
            TipoIncapacidadXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoIncapacidad.xml"));
            TipoJornadaXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoJornada.xml"));
            TipoNominaXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoNomina.xml"));
            TipoOtroPagoXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoOtroPago.xml"));
            TipoPercepcionXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoPercepcion.xml"));
            TipoRegimenXml.Load(_assembly.GetManifestResourceStream(ensamblado + ".c_TipoRegimen.xml"));

            /*Llenar diccionario de catalogos*/
            ListaCatalogos.Add("c_Banco", BancoXml);
            ListaCatalogos.Add("c_CodigoPostal", CodigoPostalXml);
            ListaCatalogos.Add("c_Estado", EstadoXml);
            ListaCatalogos.Add("c_OrigenRecurso", OrigenRecursoXml);
            ListaCatalogos.Add("c_Pais", PaisXml);
            ListaCatalogos.Add("c_PeriodicidadPago", PeriodicidadPagoXml);
            ListaCatalogos.Add("c_RegimenFiscal", RegimenFiscalXml);
            ListaCatalogos.Add("c_RiesgoPuesto", RiesgoPuestoXml);
            ListaCatalogos.Add("c_TipoContrato", TipoContratoXml);
            ListaCatalogos.Add("c_TipoDeduccion", TipoDeduccionXml);
            ListaCatalogos.Add("c_TipoHoras", TipoHorasXml);
            ListaCatalogos.Add("c_TipoIncapacidad", TipoIncapacidadXml);
            ListaCatalogos.Add("c_TipoJornada", TipoJornadaXml);
            ListaCatalogos.Add("c_TipoNomina", TipoNominaXml);
            ListaCatalogos.Add("c_TipoOtroPago", TipoOtroPagoXml);
            ListaCatalogos.Add("c_TipoPercepcion", TipoPercepcionXml);
            ListaCatalogos.Add("c_TipoRegimen", TipoRegimenXml);
        }
        
        /// <summary>
        /// Reverse lookup: returns the key of the first item whose value attribute equals the given
        /// description. It returns an empty string when the catalog name is not registered or
        /// nothing matches.
        /// </summary>
        public string buscarClaveCatalogo(string tipoCatologo, string descripcionElemento)
        {
            string key = "";

            // Loads the catalogs on first use, so this public method works even before
            // ValidacionesAdicionales has run.
            if (ListaCatalogos.Count == 0) { CargarCatalogos(); }

            if (ListaCatalogos.ContainsKey(tipoCatologo))
            {
                // Four string arguments bind to the overload without optional parameters. That
                // overload searches by @value and returns @key.
                key = buscarValorXml(ListaCatalogos[tipoCatologo].DocumentElement, "key", "value", descripcionElemento);
            }

            return key;
        }

        /// <summary>
        /// Buscar un nodo y regresar el valor de un atributo
        /// </summary>
        /// <param name="xml">Nodo</param>
        /// <param name="atribRegresar">Atributo que se regresa como valor</param>
        /// <param name="atribBuscarNom">Atributo que se evalúa</param>
        /// <param name="atribBuscarVal">Valor del atributo evaluado</param>
        /// <returns>Valor del atributo buscado</returns>
        private string buscarValorXml(XmlElement xml, string atribRegresar, string atribBuscarNom, string atribBuscarVal)
        {
            // Searches only direct item children of the given element, using an equality predicate
            // on one attribute. When several items match, the first in document order wins.
            XmlNodeList nodos = xml.SelectNodes(string.Format("item[@{0} = {1}]", atribBuscarNom, LiteralXPath(atribBuscarVal)));
            
            if (nodos.Count > 0)
                return nodos[0].Attributes[atribRegresar].Value;
            else 
                return "";
        }

        /// <summary>
        /// Returns the value attribute of the first item whose attribute nombre equals valor,
        /// optionally also requiring nombre2 to equal valor2.
        /// </summary>
        private string buscarValorXml(XmlElement xml, string nombre, string valor, string nombre2 = "", string valor2 = "")
        {
            string campo = "";

            // The second condition is added only when both its name and its value are non-empty.
            // The cat* helpers pass empty strings to search by key alone.
            if (!string.IsNullOrEmpty(nombre2) && !string.IsNullOrEmpty(valor2))
                campo = "and @" + nombre2 + " = " + LiteralXPath(valor2);


            // With the extra condition this yields, for example, item[@key = 'JAL'and @pais =
            // 'MEX'].
            XmlNodeList nodos = xml.SelectNodes(
                string.Format("item[@{0} = {1}{2}]"
                            , nombre
                            , LiteralXPath(valor)
                            , campo));

            // An item that matches but has an empty value attribute returns an empty string as
            // well. The cat* helpers therefore treat it the same as no match.
            if (nodos.Count > 0)
                return nodos[0].Attributes["value"].Value;
            else
                return "";
        }


        /// <summary>
        /// Each cat* helper reports whether the key exists in its catalog, judged by a non-empty
        /// value attribute on the matching item.
        /// </summary>
        private bool catBanco(string valor)
        {
            string banco = buscarValorXml(BancoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(banco)) { return false; } else { return true; }
        }

        /// <summary>
        /// A state key counts only when it is listed under the given country. The same key under
        /// another pais returns false.
        /// </summary>
        private bool catEstado(string valor, string pais)
        {
            string descripcion = buscarValorXml(EstadoXml.DocumentElement, "key", valor, "pais", pais);
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoJornada(string valor)
        {
            string descripcion = buscarValorXml(TipoJornadaXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }
        
        private bool catTipoPercepcion(string valor)
        {
            string descripcion = buscarValorXml(TipoPercepcionXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoDeduccion(string valor)
        {
            string descripcion = buscarValorXml(TipoDeduccionXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catCodigoPostal(string valor)
        {
            string descripcion = buscarValorXml(CodigoPostalXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catOrigenRecurso(string valor)
        {
            string descripcion = buscarValorXml(OrigenRecursoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catPeriodicidadPago(string valor)
        {
            string descripcion = buscarValorXml(PeriodicidadPagoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoRegimen(string valor)
        {
            string descripcion = buscarValorXml(TipoRegimenXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catRegimenFiscal(string valor)
        {
            string descripcion = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        /// <summary>
        /// Accepts a regime only if its catalog item is keyed by the value and also marked
        /// fisica="si". cfdi_32_EmisorRegimen uses this for 13-character RFCs.
        /// </summary>
        private bool catRegimenFiscalPerFisica(string valor)
        {
            string descripcion = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor, "fisica", "si");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        /// <summary>
        /// Like the fisica variant, but requires moral="si". It is used for 12-character RFCs.
        /// </summary>
        private bool catRegimenFiscalPerMoral(string valor)
        {
            string descripcion = buscarValorXml(RegimenFiscalXml.DocumentElement, "key", valor, "moral", "si");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catRiesgoPuesto(string valor)
        {
            string descripcion = buscarValorXml(RiesgoPuestoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoContrato(string valor)
        {
            string descripcion = buscarValorXml(TipoContratoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoHoras(string valor)
        {
            string descripcion = buscarValorXml(TipoHorasXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoIncapacidad(string valor)
        {
            string descripcion = buscarValorXml(TipoIncapacidadXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoNomina(string valor)
        {
            string descripcion = buscarValorXml(TipoNominaXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }

        private bool catTipoOtroPago(string valor)
        {
            string descripcion = buscarValorXml(TipoOtroPagoXml.DocumentElement, "key", valor, "", "");
            if (string.IsNullOrEmpty(descripcion)) { return false; } else { return true; }
        }
        #endregion

        /// <summary>
        /// Returns false only when the comprobante has no Complemento. Otherwise it returns true
        /// however many errors were recorded, so callers must inspect Esquema.Errores for the
        /// outcome.
        /// </summary>
        public bool ValidacionesAdicionales(XmlElement xmlDoc)
        {
            // The passed element is treated as the comprobante root. Every cfdi_* check reads its
            // attributes and children through this field.
            this.cfdi = xmlDoc;
            cfdiNS = new XmlNamespaceManager(xmlDoc.OwnerDocument.NameTable);
            cfdiNS.AddNamespace(cfdi.Prefix, cfdi.NamespaceURI);
            cfdiNS.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");

            decTotalPercepciones = 0;
            decTotalOtrosPagos = 0;
            decTotalDeducciones = 0;
            decTotal = 0;
            decSubTotal = 0;
            decDescuento = 0;
            decTotalSueldos = 0;
            decTotalSeparacionIndemnizacion = 0;
            decTotalJubilacionPensionRetiro = 0;
            decTotalGravado = 0;
            decTotalExento = 0;

            // These nodes are kept in fields for the Emisor and Receptor checks. Any of them is
            // null when its element is absent.
            nodeEmi = xmlDoc.SelectSingleNode("cfdi:Emisor", cfdiNS);
            nodeRec = xmlDoc.SelectSingleNode("cfdi:Receptor", cfdiNS);
            nodeComple = xmlDoc.SelectSingleNode("cfdi:Complemento", cfdiNS);


            if (nodeComple == null)
            {
                AgregarError(56);
                return false;
            }

            // nodesNomina must be set before leer_TotalesCFDI, because the sums iterate it. The
            // version must be read before the totals, because total and subTotal are read only for
            // 3.2. Catalogs must be loaded before the checks below that call the cat* lookups.
            nodesNomina = nodeComple.SelectNodes("nomina12:Nomina", cfdiNS);
            leer_VersionCFDI();
            leer_TotalesCFDI();
            CargarCatalogos();

            #region " Versión 3.2 "

            // A version other than 3.2 or 3.3 runs neither block, but the Nomina checks below
            // still run.
            if (VersionCFDI == "3.2")
            {
                cfdi_32_fecha();
                cfdi_32_metodoDePago();
                cfdi_32_noCertificado();
                cfdi_32_Moneda();
                cfdi_32_subTotal();
                cfdi_32_descuento();
                cfdi_32_total();
                cfdi_32_tipoDeComprobante();
                cfdi_32_AtributosNulos();

                cfdi_32_EmisorRFC();
                cfdi_32_EmisorDomExpe();
                cfdi_32_EmisorRegimen();

                cfdi_32_ReceptorRFC();
                cfdi_32_ReceptorDom();

                cfdi_32_Conceptos();
                cfdi_32_Impuestos();
            }

            #endregion

            #region " Versión 3.3 "

            // The 3.3 set is shorter. total, subTotal and descuento are not read for this version.
            if (VersionCFDI == "3.3")
            {
                cfdi_33_Moneda();
                cfdi_33_FormaPago();
                cfdi_33_TipoDeComprobante();

                cfdi_33_EmisorRFC();

                cfdi_33_ReceptorRFC();
                cfdi_33_Conceptos();
                cfdi_33_Impuestos();
            }

            #endregion
            
            // Each nomina12:Nomina in the Complemento is checked in turn. With zero Nomina nodes
            // the loop body never runs and the method still returns true.
            for (int i = 0; i < nodesNomina.Count; i++)
            {
                // These shared node fields are reassigned on each pass, so they refer to the
                // current Nomina. A missing child leaves its field null for that pass.
                nodeNomina = nodesNomina.Item(i);
                nodeNomEmi = nodeNomina.SelectSingleNode("nomina12:Emisor", cfdiNS);
                nodeNomRec = nodeNomina.SelectSingleNode("nomina12:Receptor", cfdiNS);
                nodeNomPer = nodeNomina.SelectSingleNode("nomina12:Percepciones", cfdiNS);

                #region " Atributos/Nodos principales "
                
                nom_Nomina();
                nom_TipoNomina();
                nom_FechaPago();
                nom_TotalPercepciones();
                nom_TotalDeducciones();
                nom_TotalOtrosPagos();
                
                #endregion

                #region " Emisor "

                // Only the Emisor checks are skipped when nomina12:Emisor is absent. The Receptor,
                // Percepciones, Deducciones and OtrosPagos groups below run for every Nomina.
                if (nodeNomEmi != null)
                {
                    nom_EmisorRFC();
                    nom_EmisorCurp();
                    nom_EmisorRegistroPatronal();
                    nom_EmisorEntidadSNCF();
                    nom_EmisorOrigenRecurso();
                    nom_EmisorMontoRecursoPropio();
                }

                #endregion

                #region " Receptor "

                {
                    // Receptor checks run in a fixed order, with SubContratacion after the main
                    // Receptor attributes.
                    nom_ReceptorTipoContrato();
                    nom_ReceptorTipoJornada();
                    nom_ReceptorFechaInicioRelLaboral();
                    nom_ReceptorAntigüedad();
                    nom_ReceptorTipoRegimen();
                    nom_ReceptorRiesgoPuesto();
                    nom_ReceptorPeriodicidadPago();
                    nom_ReceptorBanco();
                    nom_ReceptorCuentaBancaria();
                    nom_ReceptorClaveEntFed();

                    nom_ReceptorSubContratacion();
                }

                #endregion

                #region " Percepciones "

                {
                    nom_LeerTotalesPercepciones();
                    nom_PercepcionesTotalSueldos();
                    nom_PercepcionesTotalSeparacionIndemnizacion();
                    nom_PercepcionesTotalJubilacionPensionRetiro();
                    nom_PercepcionesTotalGravado();
                    nom_PercepcionesTotalExento();

                    
                    nom_PercepcionesAccionesOTitulos();
                    nom_PercepcionesHorasExtra();
                    nom_PercepcionesIncapacidades();
                }
                #endregion

                #region " Deducciones "

                {                    
                    nom_DeduccionesTotalImpuestosRetenidos();
                    nom_DeduccionesIncapacidades();
                }

                #endregion

                #region " Otros Pagos "

                {
                    nom_OtrosPagos();
                    nom_CompensacionSaldosAFavorAño();
                }

                #endregion
            }

            // Reached after every Nomina is processed. Individual failures were already recorded
            // in the error list.
            return true;
        }

        #region " Versión " 

        /// <summary>
        /// Lowercase version is the 3.2 attribute and capitalized Version is the 3.3 one. Each adds
        /// error 135 when its value does not match its own version. If neither attribute exists,
        /// VersionCFDI keeps the value from any earlier call (null on a new instance).
        /// </summary>
        private void leer_VersionCFDI()
        {
            // For example, version="3.3" sets VersionCFDI to "3.3" and adds error 135, yet the 3.3
            // checks still run.
            if (cfdi.Attributes["version"] != null)
            {
                this.VersionCFDI = cfdi.Attributes["version"].Value;
                if (VersionCFDI != "3.2") { this.AgregarError(135); }
            }

            // Read second, so when both attributes exist the capitalized one decides the version.
            if (cfdi.Attributes["Version"] != null)
            {
                this.VersionCFDI = cfdi.Attributes["Version"].Value;
                if (VersionCFDI != "3.3") { this.AgregarError(135); }
            }

        }
        #endregion


        /// <summary>
        /// Fills the decimal totals that the 3.2 checks compare. nodesNomina and VersionCFDI must
        /// already be set, as ValidacionesAdicionales does.
        /// </summary>
        private void leer_TotalesCFDI()
        {           
            decTotalPercepciones = 0;
            decTotalOtrosPagos = 0;
            decTotalDeducciones = 0;
            decDescuento = 0;
            decTotal = 0;
            decSubTotal = 0;


            // Sums the attribute over all Nomina nodes and skips nodes that lack it. For example,
            // 1000.00 and 500.50 give 1500.50. Convert.ToDecimal parses with the current culture's
            // number format.
            decTotalPercepciones = nodesNomina.Cast<XmlNode>()
                                              .Where(nom => nom.Attributes["TotalPercepciones"] != null)
                                              .Select(nom => Convert.ToDecimal(nom.Attributes["TotalPercepciones"].Value))
                                              .Sum();

            decTotalOtrosPagos = nodesNomina.Cast<XmlNode>()
                                            .Where(nom => nom.Attributes["TotalOtrosPagos"] != null)
                                            .Select(nom => Convert.ToDecimal(nom.Attributes["TotalOtrosPagos"].Value))
                                            .Sum();

            decTotalDeducciones = nodesNomina.Cast<XmlNode>()
                                             .Where(nom => nom.Attributes["TotalDeducciones"] != null)
                                             .Select(nom => Convert.ToDecimal(nom.Attributes["TotalDeducciones"].Value))
                                             .Sum();

            // total and subTotal must exist on a 3.2 comprobante. An absent descuento leaves
            // decDescuento at 0.
            if (VersionCFDI == "3.2")
            {
                decTotal = Convert.ToDecimal(cfdi.Attributes["total"].Value);
                decSubTotal = Convert.ToDecimal(cfdi.Attributes["subTotal"].Value);

                if (cfdi.Attributes["descuento"] != null)
                    decDescuento = Convert.ToDecimal(cfdi.Attributes["descuento"].Value);
            }
        }




        #region " Comprobante [3.2] "

        /// <summary>
        /// Accepts years 2010 to 2099, months 01 to 12, days 01 to 31 and a 24-hour time with
        /// seconds. Day and month are not cross-checked, so 2017-02-31T10:30:00 passes.
        /// </summary>
        private void cfdi_32_fecha()
        {
            if (!this.RegexValido(cfdi.Attributes["fecha"].Value, @"(20[1-9][0-9])-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])"))
                this.AgregarError(1);
        }

        /// <summary>
        /// Requires the exact text NA; any other value, including lowercase, adds error 2.
        /// </summary>
        private void cfdi_32_metodoDePago()
        {
            if (cfdi.Attributes["metodoDePago"].Value != "NA") { this.AgregarError(2); }
        }

        /// <summary>
        /// The certificate number must be exactly twenty digits.
        /// </summary>
        private void cfdi_32_noCertificado()
        {
            if (!this.RegexValido(cfdi.Attributes["noCertificado"].Value, "[0-9]{20}"))
                this.AgregarError(3);
        }

        /// <summary>
        /// A missing Moneda and a non-MXN Moneda both report error 4.
        /// </summary>
        private void cfdi_32_Moneda()
        {
            if (cfdi.Attributes["Moneda"] == null) { this.AgregarError(4); }
            else if (cfdi.Attributes["Moneda"].Value != "MXN") { AgregarError(4); }
        }

        /// <summary>
        /// For example, percepciones 1500.50 and otros pagos 0 require a subTotal of 1500.50.
        /// Decimal comparison accepts 1500.5 as equal.
        /// </summary>
        private void cfdi_32_subTotal()
        {
            if (decSubTotal != (decTotalPercepciones + decTotalOtrosPagos))
                AgregarError(6);
        }

        /// <summary>
        /// Error 7 enforces that descuento equals the summed TotalDeducciones whenever any
        /// Deduccion exists in any Nomina.
        /// </summary>
        private void cfdi_32_descuento()
        {
            XmlNodeList nodes = nodeComple.SelectNodes("nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion", cfdiNS);

            // With deductions present, a missing descuento leaves decDescuento at 0. That usually
            // fails both tests and adds error 7 twice.
            if (nodes.Count > 0)
            {
                if (cfdi.Attributes["descuento"] == null)
                    AgregarError(7);

                if (decDescuento != decTotalDeducciones)
                    AgregarError(7);
            }
            else
            {
                // Without any Deduccion nodes, descuento is optional, but if present it must still
                // equal the summed deductions.
                if (cfdi.Attributes["descuento"] != null && decDescuento != decTotalDeducciones)
                    AgregarError(7);
            }
        }

        /// <summary>
        /// Checks the text format of total (error 8), then that it equals percepciones plus otros
        /// pagos minus deducciones (error 9).
        /// </summary>
        private void cfdi_32_total()
        {
            if (!this.RegexValido(cfdi.Attributes["total"].Value, "[0-9]{1,18}(.[0-9]{1,2})?"))
                AgregarError(8);

            // For example, 1500.50 + 0 − 200.00 requires a total of 1300.50.
            if (decTotal != (decTotalPercepciones + decTotalOtrosPagos) - decTotalDeducciones)
                AgregarError(9);
        }

        /// <summary>
        /// Only the exact value egreso is accepted.
        /// </summary>
        private void cfdi_32_tipoDeComprobante()
        {
            if (cfdi.Attributes["tipoDeComprobante"].Value != "egreso") { AgregarError(10); }
        }

        /// <summary>
        /// The postal code must be five digits and also appear in c_CodigoPostal. Failing both adds
        /// error 11 twice. The attribute must be present.
        /// </summary>
        private void cfdi_32_LugarExpedicion()
        {
            XmlAttribute att = cfdi.Attributes["LugarExpedicion"];

            if (!RegexValido(att.Value, "[0-9]{5}")) { AgregarError(11); }

            if (!catCodigoPostal(att.Value)) { AgregarError(11); }
        }

        /// <summary>
        /// Each listed attribute must be absent. TipoCambio is the one exception and may appear
        /// only with the exact text 1.
        /// </summary>
        private void cfdi_32_AtributosNulos()
        {
            if (cfdi.Attributes["motivoDescuento"] != null) { AgregarError(12); }
            if (cfdi.Attributes["TipoCambio"] != null && cfdi.Attributes["TipoCambio"].Value != "1") { AgregarError(5); }
            if (cfdi.Attributes["NumCtaPago"] != null) { AgregarError(13); }
            if (cfdi.Attributes["condicionesDePago"] != null) { AgregarError(14); }
            if (cfdi.Attributes["SerieFolioFiscalOrig"] != null) { AgregarError(15); }
            if (cfdi.Attributes["FechaFolioFiscalOrig"] != null) { AgregarError(16); }
            if (cfdi.Attributes["MontoFolioFiscalOrig"] != null) { AgregarError(17); }
        }


        #endregion

        #region " Emisor/Receptor [3.2] "

        /// <summary>
        /// Stores the emisor RFC because cfdi_32_EmisorRegimen decides by its length. This method
        /// must therefore run first.
        /// </summary>
        private void cfdi_32_EmisorRFC()
        {
            /*consulta RFC*/
            RfcEmisor = nodeEmi.Attributes["rfc"].Value;
            // The lookup result is kept in a field but not checked here, unlike the receptor's.
            leyendaRfcEmisor = ConsultaRFCInscrito(RfcEmisor);
        }

        private void cfdi_32_EmisorDomExpe()
        {
            if (cfdi.SelectSingleNode("cfdi:Emisor/cfdi:DomicilioFiscal", cfdiNS) != null) { AgregarError(21); }
            if (cfdi.SelectSingleNode("cfdi:Emisor/cfdi:ExpedidoEn", cfdiNS) != null) { AgregarError(22); }
        }

        /// <summary>
        /// Exactly one RegimenFiscal is expected (error 23). Its Regimen must exist in the catalog
        /// (24) and match the RFC type. When more than one exists, only the first is examined.
        /// </summary>
        private void cfdi_32_EmisorRegimen()
        {
            XmlNodeList nodes = nodeEmi.SelectNodes("cfdi:RegimenFiscal", cfdiNS);

            // The checks below still run after this error, using the first node.
            if (nodes.Count != 1) { AgregarError(23); }

            // A 12-character RFC then needs a moral regime (error 25) and a 13-character one needs
            // a fisica regime (error 26). Other lengths skip both tests.
            if (!catRegimenFiscal(nodes[0].Attributes["Regimen"].Value)) { AgregarError(24);}

            // For example, a 12-character RFC with a regime marked fisica="si" but not moral="si"
            // adds error 25.
            if (RfcEmisor.Length == 12)
            {
                if (!catRegimenFiscalPerMoral(nodes[0].Attributes["Regimen"].Value)) { AgregarError(25); }
            }

            if (RfcEmisor.Length == 13)
            {
                if (!catRegimenFiscalPerFisica(nodes[0].Attributes["Regimen"].Value)) { AgregarError(26); }
            }
        }

        /// <summary>
        /// The receptor must have a 13-character RFC (error 27), and its registration lookup text
        /// must contain Inscrito (error 28).
        /// </summary>
        private void cfdi_32_ReceptorRFC()
        {
            RfcReceptor = nodeRec.Attributes["rfc"].Value;

            if (RfcReceptor.Length != 13) { AgregarError(27); }

            /*consulta RFC*/
            leyendaRfcReceptor = ConsultaRFCInscrito(RfcReceptor);

            // The Contains test is case-sensitive; any result that includes that substring passes.
            if (!leyendaRfcReceptor.Contains("Inscrito")) { AgregarError(28); }
        }

        private void cfdi_32_ReceptorDom()
        {
            if (nodeRec.SelectSingleNode("cfdi:Domicilio", cfdiNS) != null) { AgregarError(29); }
        }

        #endregion

        #region " Conceptos [3.2] "

        /// <summary>
        /// Requires a single Conceptos child with no children of its own. Its attributes must match
        /// the fixed payroll values, and its amounts must equal percepciones plus otros pagos.
        /// </summary>
        private void cfdi_32_Conceptos()
        {
            XmlNode nodeConcep = cfdi.SelectSingleNode("cfdi:Conceptos", cfdiNS);

            // ChildNodes counts every node kind, so a comment inside Conceptos also triggers error
            // 30.
            if (nodeConcep.ChildNodes.Count != 1) { AgregarError(30); }

            XmlNode nodeConce = nodeConcep.FirstChild;

            if (nodeConce.ChildNodes.Count > 0) { AgregarError(30); }

            if (nodeConce.Attributes["noIdentificacion"] != null) { AgregarError(31); }

            // cantidad is compared as text, so 1.00 fails, while valorUnitario and importe below
            // are compared numerically.
            if (nodeConce.Attributes["cantidad"].Value != "1") { AgregarError(32); }

            if (nodeConce.Attributes["unidad"].Value != "ACT") { AgregarError(33); }

            if (nodeConce.Attributes["descripcion"].Value != "Pago de nómina") { AgregarError(34); }

            // For example, percepciones 1500.50 plus otros pagos 0 require valorUnitario and
            // importe of 1500.50.
            if (Convert.ToDecimal(nodeConce.Attributes["valorUnitario"].Value) != (decTotalPercepciones + decTotalOtrosPagos)) { AgregarError(35); }

            if (Convert.ToDecimal(nodeConce.Attributes["importe"].Value) != (decTotalPercepciones + decTotalOtrosPagos)) { AgregarError(36); }
        }

        #endregion

        #region " Impuestos [3.2] "

        /// <summary>
        /// The Impuestos element must exist and be empty, with neither children nor attributes. A
        /// node with both adds error 37 twice.
        /// </summary>
        private void cfdi_32_Impuestos()
        {
            XmlNode impu = cfdi.SelectSingleNode("cfdi:Impuestos", cfdiNS);

            if (impu == null) { AgregarError(37); }
            else { if (impu.ChildNodes.Count > 0) { AgregarError(37); } }

            if (impu != null && impu.Attributes.Count > 0) { AgregarError(37); }
        }
        

        #endregion
    }
}
