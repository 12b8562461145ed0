using System;
using System.Linq;

namespace XSDTraductor
{
    public class clsObjetos
    {
        /// <summary>
        /// Esta clase contiene métodos para la obtención de datos de un archivo XML
        /// </summary>
        public class clsLectorXML
        {
            /// <summary>
            /// Lector de archivos en formato XML
            /// </summary>
            public clsLectorXML()
            {
                //'El constructor de la clase no recibe parámetros
            }

            /// <summary>
            /// Obtiene un XmlDocument a partir de un archivo XML
            /// </summary>
            /// <param name="archivoXml"></param>
            /// <returns></returns>
            public System.Xml.XmlDocument LeerXml(string archivoXml)
            {
                // Crear el nuevo documento XML
                System.Xml.XmlDocument documentoXml = new System.Xml.XmlDocument();
                // On any load failure the message goes to the console and an empty document is
                // returned, never null. Callers check DocumentElement.
                try
                {

                    documentoXml.Load(archivoXml);
                }
                catch (System.Exception ex)
                {

                    System.Console.WriteLine(ex.Message);
                }
                return documentoXml;
            }

            /// <summary>
            /// Devuelve la dirección de un nodo XML
            /// </summary>
            /// <param name="node"></param>
            /// <returns></returns>
            private static string FindXPath(System.Xml.XmlNode node)
            {
                // The path is built from the node upward, each step inserted at the front. An
                // attribute id on the second <a> under root <r> gives '/r/a[2]/@id'. Node types
                // other than elements and attributes throw ArgumentException. A node not attached
                // to a document ends the loop and throws 'Node was not in a document'.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                while (node != null)
                {
                    switch (node.NodeType)
                    {
                        case System.Xml.XmlNodeType.Attribute:
                            // Inserta la colección de nodos y añade @ al principio
                            builder.Insert(0, "/@" + node.Name);
                            node = ((System.Xml.XmlAttribute)node).OwnerElement;
                            break;
                        case System.Xml.XmlNodeType.Element:
                            // Encuentra el índice del nodo y añade a la dirección
                            string index = FindElementIndex((System.Xml.XmlElement)node);
                            builder.Insert(0, "/" + node.Name + index);
                            node = node.ParentNode;
                            break;
                        case System.Xml.XmlNodeType.Document:
                            // Ya se encontró la raíz, entonces retorna
                            return builder.ToString();
                        default:
                            throw new System.ArgumentException("Only elements and attributes are supported");
                    }
                }
                // No debería pasar nunca
                throw new System.ArgumentException("Node was not in a document");
            }

            /// <summary>
            /// Devuelve la dirección de un nodo dentro del contexto de sus padres
            /// </summary>
            /// <param name="element"></param>
            /// <returns></returns>
            private static string FindElementIndex(System.Xml.XmlElement element)
            {
                // The 1-based position counts only sibling elements with the same name. In
                // <r><a/><b/><a/></r> the second a is [2] and b is [1]. The document element gets
                // no index.
                System.Xml.XmlNode parentNode = element.ParentNode;
                // Si la raíz no tiene nodo padre no hay filtro
                if (parentNode is System.Xml.XmlDocument)
                    return "";
                // Trabaja sobre el nodo padre
                System.Xml.XmlElement parent = (System.Xml.XmlElement)parentNode;
                int index = 1;
                foreach (System.Xml.XmlNode child in parent.ChildNodes)
                {
                    // Evalua al tipo de nodo
                    if (child is System.Xml.XmlElement && child.Name == element.Name)
                    {
                        // Ya se encontró el nodo, entonces retorna su dirección
                        if (child == element)
                        {
                            return "[" + index.ToString() + "]";
                        }
                        index++;
                    }
                }
                throw new System.ArgumentException("Couldn't find element within parent");
            }
        }

        /// <summary>
        /// Reads XSD files into TipoNodo and TipoAtributo trees and checks XML documents against
        /// them, collecting messages in Errores. Schemas, lists and nsMan persist between calls, so
        /// everything added stays in effect for later validations.
        /// </summary>
        public class XSDAdmin
        {
            //Listas de vectores con los datos obtenidos del XSD
            public System.Collections.Generic.List<TipoNodo> ListaNodos;
            public System.Collections.Generic.List<TipoAtributo> ListaAtributos;
            public System.Collections.Generic.List<TipoEsquema> EsquemasCompartidos;
            public System.Collections.Generic.List<TipoNamespace> ListaNameSpaces;
            public AdminErrores Errores;

            //Variables Globales para trabajar en recursividad
            private System.Xml.XmlNamespaceManager nsMan;


            /// <summary>
            /// Clase que asimila los fragmentos XSD en un objeto .NET para su análisis
            /// </summary>
            public XSDAdmin()
            {
                EsquemasCompartidos = new System.Collections.Generic.List<TipoEsquema>();
                ListaNodos = new System.Collections.Generic.List<TipoNodo>();
                ListaAtributos = new System.Collections.Generic.List<TipoAtributo>();
                ListaNameSpaces = new System.Collections.Generic.List<TipoNamespace>();
                Errores = new AdminErrores();
            }

            /// <summary>
            /// Agrega al Administrador un esquema XSD para identificar sus Nodos internos
            /// </summary>
            /// <param name="URI"></param>
            /// <param name="esquemaPrincipal"></param>
            /// <param name="prefijoDef"></param>
            public void AgregarEsquema(string URI, bool esquemaPrincipal = true, string prefijoDef = null)
            {
                // Loading order is an existing local path, then a copy cached by file name, then a
                // download. Imports found in the header call back into this method, so imported
                // schemas are registered before the including schema's root element is read.
                System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                TipoEsquema esquema = new TipoEsquema();

                if (prefijoDef != null)
                    //el prefijo que tendrá el esquema en los nodos
                    esquema.Prefijo = prefijoDef;

                esquema.Localizacion = URI;
                //Si el esquema es local en el /bin/Debug lo cargará directamente
                if (System.IO.File.Exists(URI))
                {
                    xDoc.Load(URI);
                    esquema.Localizacion = URI;
                }
                else
                {
                    //En caso de que la URI contenga protocolo http o tenga errores en los espacios en blanco
                    //generados por la transmisión del XSD intentará evitarlos.
                    string[] splittedURI = System.Text.RegularExpressions.Regex.Replace(URI, @"\s+", " ").Trim().Split(' ');
                    // A value of at most two whitespace-separated tokens is accepted, e.g. a
                    // 'namespace location' pair. The first token that has a file extension is
                    // taken as the location. With more tokens nothing is loaded and xDoc stays
                    // empty.
                    if (splittedURI.Length <= 2)
                    {
                        //De la URI obtiene la última referencia a la que le busca una extensión de archivo
                        URI = splittedURI.Cast<string>().Where(ns => !string.IsNullOrEmpty(ns) && System.IO.Path.GetExtension(ns) != "").FirstOrDefault();

                        //Si anteriormente descargó la referencia entonces usará el respaldo local
                        if (System.IO.File.Exists(System.IO.Path.GetFileName(URI)))
                        {
                            xDoc.Load(System.IO.Path.GetFileName(URI));
                            esquema.Localizacion = URI;
                        }
                        else
                        {
                            //Si el archivo no existe entonces prueba descargar el esquema
                            try
                            {
                                // Download and parse errors are swallowed. xDoc then has no
                                // DocumentElement, and the schema is kept only if a prefix was
                                // passed in.
                                System.Net.WebClient Client = new System.Net.WebClient();
                                Client.DownloadFile(URI, System.IO.Path.GetFileName(URI));
                                xDoc.Load(System.IO.Path.GetFileName(URI));
                            }
                            catch (System.Net.WebException)
                            {

                            }
                            catch (System.Exception)
                            {
                                //No hacer nada             
                            }                           
                        }
                    }
                }
                
                //Sólo en caso de obtener un XML válido lo almacenará en el administrador
                if (xDoc.DocumentElement != null)
                {
                    //Obtiene el nombre del archivo XSD
                    esquema.Nombre = System.IO.Path.GetFileName(URI);

                    //Manda a obtener los valores del encabezado del XSD
                    LeerXmlDocumentElement(xDoc.DocumentElement, esquema);
                }
                
                //Si ya se obtuvo el prefijo del esquema entonces lo agrega al admin
                if (esquema.Prefijo != null)
                {
                    // A schema whose prefix is already registered is not added again; this covers
                    // the one LeerXmlDocumentElement has just added. When the file could not be
                    // loaded but a prefix was passed in, an empty schema is registered under that
                    // prefix. Only a main schema feeds its tree into ListaNodos and
                    // ListaAtributos. Imports come in with esquemaPrincipal false and only supply
                    // types.
                    if (BuscarEsquema(esquema.Prefijo) == null && EsquemasCompartidos.Cast<TipoEsquema>().Where(esq => esq.Prefijo == esquema.Prefijo &&
                                      esq.Nombre == esquema.Nombre).FirstOrDefault() == null)
                        EsquemasCompartidos.Add(esquema);
                    
                    //Si es el esquema principal entonces analiza los nodos del XSD
                    if (esquemaPrincipal)
                        cargarNodosYAtributos(esquema.NodoRaiz);
                }
            }

            /// <summary>
            /// Sube de forma recursiva al Administrador la información detallada de los nodos en un XSD
            /// </summary>
            /// <param name="nodo"></param>
            private void cargarNodosYAtributos(TipoNodo nodo)
            {
                // Adds the tree depth first in document order, each node once, so BuscarNodo
                // returns the first match in that order. Leaves are added directly instead of
                // recursing.
                ListaAtributos.AddRange(nodo.Atributos);
                ListaNodos.Add(nodo);

                foreach (TipoNodo chldNodo in nodo.NodosHijo)
                {
                    if (chldNodo.NodosHijo.Count > 0)
                        cargarNodosYAtributos(chldNodo);
                    else
                    {
                        ListaAtributos.AddRange(chldNodo.Atributos);
                        ListaNodos.Add(chldNodo);
                    }
                }
            }

            /// <summary>
            /// Lee valores del XSD desde su inicio en el encabezado
            /// </summary>
            /// <param name="element"></param>
            /// <param name="esquema"></param>
            private void LeerXmlDocumentElement(System.Xml.XmlElement element, TipoEsquema esquema)
            {

                System.Xml.XmlNode rootElemNode = null;
                // Imports are followed as they appear, and each one creates its own schema entry.
                // Named complexType and simpleType entries are stored as templates that
                // AsignarTipoDefinido copies from.
                foreach (System.Xml.XmlNode node in element.ChildNodes)
                {

                    switch (node.LocalName)
                    {
                        //Si es el elemento raíz entonces lo guarda para evaluarlo
                        case "element":
                            // Only the last top-level element is kept; earlier ones are
                            // overwritten.
                            rootElemNode = node;
                            break;
                        //Si el XSD importa otro esquema entonces manda a agregarlo
                        case "import":
                            // An import without schemaLocation is skipped, and its types stay
                            // unknown.
                            if (node.Attributes["schemaLocation"] != null)
                                AgregarEsquema(node.Attributes["schemaLocation"].Value, false, null);
                            break;
                        case "complexType":
                            TipoNodo TipoComplejo = new TipoNodo();
                            LeerXmlComplexType(node, ref TipoComplejo);
                            esquema.TiposComplejos.Add(TipoComplejo);
                            break;
                        case "simpleType":
                            TipoAtributo TipoSimple = new TipoAtributo();
                            LeerXmlSympleType(node, ref TipoSimple);
                            esquema.TiposSimples.Add(TipoSimple);
                            break;
                    }
                }

                //Recopila otros atributos del XSD
                foreach (System.Xml.XmlAttribute nodeAtt in element.Attributes)
                {
                    switch (nodeAtt.Name)
                    {
                        case "elementFormDefault":
                            //No Implementar
                            break;
                        case "attributeFormDefault":
                            //No Implementar
                            break;
                        case "targetNamespace":
                            //Para el XSD obtiene el Namespace así como su TargetNamespace
                            esquema.TargetNamespace = nodeAtt.Value;
                            break;
                    }

                    //Añade otro elemento al Contenedor de Namespaces del Esquema
                    if (nodeAtt.Name.Contains("xmlns:"))
                    {
                        // Only prefixed declarations count. A default xmlns is not recorded, so it
                        // never supplies the schema's prefix.
                        TipoNamespace tipoNS = new TipoNamespace();
                        tipoNS.Namespace = nodeAtt.Value;
                        tipoNS.Prefijo = nodeAtt.Name.Replace("xmlns:", "");
                        esquema.Namespaces.Add(tipoNS);
                        
                        //Agrega el namespace de todo el Administrador
                        if (nsMan == null)
                            nsMan = new System.Xml.XmlNamespaceManager(((System.Xml.XmlDocument)element.ParentNode).NameTable);

                        // nsMan is created from the first schema document's NameTable and shared
                        // by all schemas. The first namespace registered for a prefix wins.
                        if (string.IsNullOrEmpty(nsMan.LookupNamespace(tipoNS.Prefijo)))
                            nsMan.AddNamespace(tipoNS.Prefijo, tipoNS.Namespace);
                    }
                }

                //Para el esquema en caso de que no tenga prefijo lo obtiene del namespace
                if (string.IsNullOrEmpty(esquema.Prefijo))
                    esquema.Prefijo = esquema.Namespaces.Cast<TipoNamespace>()
                                                        .Where(ns => ns.Namespace == esquema.TargetNamespace)
                                                        .Select(ns => ns.Prefijo).FirstOrDefault();

                //Agrega el esquema al administrador para el uso de sus tipos en los nodos
                esquema.EsquemasImportados = EsquemasCompartidos;
                // EsquemasImportados is the same list as EsquemasCompartidos, not a snapshot, so
                // every schema sees those added later. The schema goes in here before
                // AgregarEsquema's own check, which then finds it by prefix and does not add it
                // twice. The prefix resolved just above comes from the xmlns: declaration whose
                // value equals targetNamespace. For example, xmlns:tns='urn:x' with
                // targetNamespace='urn:x' gives 'tns'. Without a match it stays null.
                EsquemasCompartidos.Add(esquema);

                //Manda a obtener los valores de los nodos del XSD
                if (rootElemNode != null)
                {
                    // The root element is read only after the whole header loop. Every
                    // complexType, simpleType and import of this schema is then already registered
                    // when its type attribute is resolved, wherever they appear in the file. This
                    // schema itself was added to EsquemasCompartidos just above, so BuscarEsquema
                    // finds types under its own prefix.
                    TipoNodo nodo = new TipoNodo();
                    nodo.Prefijo = esquema.Prefijo;
                    LeerXmlElement(rootElemNode, ref nodo);

                    esquema.NodoRaiz = nodo;
                }

            }

            /// <summary>
            /// Si Existe un Nodo trae la información detallada del protocolo XSD y lo recopila
            /// </summary>
            /// <param name="node">El nodo en el fragmento de XML</param>
            /// <param name="nodo">El nodo en el administrador</param>
            private void LeerXmlElement(System.Xml.XmlNode node, ref TipoNodo nodo)
            {
                //Si el nodo es de tipo diferente a 'element' aborta el proceso
                if (node.LocalName != "element") return;

                // Xpath is built before the type is resolved, because AsignarTipoDefinido joins
                // the copied children and attributes under it. The root gets 'p:Name' and a child
                // gets 'p:Name/p:Child'. A missing minOccurs or maxOccurs keeps the default '1'.
                string tipo = null;
                //Obtiene los atributos del protocolo XSD
                foreach (System.Xml.XmlAttribute nodeAtt in node.Attributes)
                {
                    switch (nodeAtt.LocalName)
                    {
                        case "name":
                            nodo.Nombre = nodeAtt.Value;
                            break;
                        case "type":
                            tipo = nodeAtt.Value;
                            break;
                        case "minOccurs":
                            nodo.OcurrenciasMin = nodeAtt.Value;
                            break;
                        case "maxOccurs":
                            nodo.OcurrenciasMax = nodeAtt.Value;
                            break;
                    }
                }

                //obtiene la dirección del nodo
                if (nodo.Padre != null)
                    nodo.Xpath = nodo.Padre.Xpath + "/" + nodo.Prefijo + ":" + nodo.Nombre;
                else
                    nodo.Xpath = nodo.Prefijo + ":" + nodo.Nombre;

                //Si se identifica un tipo lo analiza
                if (tipo != null)
                    AsignarTipoDefinido(tipo, ref nodo);

                //Traer atributos, restricciones, hijos y demás propiedades del nodo
                foreach (System.Xml.XmlNode chldNode in node.ChildNodes)
                {
                    if (chldNode.LocalName == "annotation")
                    {
                        // Annotations are stored as InnerText, so markup inside the documentation
                        // is flattened.
                        nodo.Anotaciones.Add(chldNode.InnerText);
                    }

                    // An inline complexType is read after any named type, so its attributes and
                    // children are appended to those copied from the type.
                    if (chldNode.LocalName == "complexType")
                    {
                        LeerXmlComplexType(chldNode, ref nodo);
                    }
                }
            }

            /// <summary>
            /// Lee el tipo complejo de un nodo para extraer sus atributos y subnodos
            /// </summary>
            /// <param name="node"></param>
            /// <param name="nodo"></param>
            private void LeerXmlComplexType(System.Xml.XmlNode node, ref TipoNodo nodo)
            {
                //Si el nodo no es complexType aborta la ejecución
                if (node.LocalName != "complexType") return;
                // A named complexType takes its own name; an anonymous one keeps the element's
                // name.
                nodo.Nombre = node.Attributes["name"] != null ? node.Attributes["name"].Value : nodo.Nombre;

                //Obtiene nodos hijos del XSD
                foreach (System.Xml.XmlNode chldNode in node.ChildNodes)
                {
                    switch (chldNode.LocalName)
                    {
                        case "annotation":
                            nodo.Anotaciones.Add(chldNode.InnerText);
                            break;

                        case "sequence":
                            LeerXmlSequence(chldNode, ref nodo);
                            break;

                        case "choice":
                            LeerXmlChoice(chldNode, ref nodo);
                            break;

                        //Obtiene atributos del XSD
                        case "attribute":
                            //Variable que almacena el atributo
                            TipoAtributo atrib = new TipoAtributo();

                            foreach (System.Xml.XmlAttribute attrAttrib in chldNode.Attributes)
                            {
                                switch (attrAttrib.Name)
                                {
                                    case "name":
                                        atrib.Nombre = attrAttrib.Value;
                                        break;
                                    case "type":
                                        // Attributes are taken in document order, so a 'default'
                                        // written before 'type' is overwritten by the simple
                                        // type's Valor.
                                        AsignarTipoDefinido(attrAttrib.Value, ref atrib);
                                        break;
                                    case "use":
                                        // Any use other than 'required' leaves the attribute
                                        // optional.
                                        atrib.Requerido = (attrAttrib.Value == "required");
                                        break;
                                    case "fixed":
                                        atrib.ValorFijo = attrAttrib.Value;
                                        break;
                                    case "default":
                                        atrib.Valor = attrAttrib.Value;
                                        break;
                                }
                            }

                            foreach (System.Xml.XmlNode chldAttNode in chldNode.ChildNodes)
                            {
                                if (chldAttNode.LocalName == "annotation")
                                {
                                    atrib.Anotaciones.Add(chldAttNode.InnerText);
                                }

                                if (chldAttNode.LocalName == "simpleType")
                                {
                                    LeerXmlSympleType(chldAttNode, ref atrib);
                                }
                            }

                            atrib.Padre = nodo;
                            // Either way the Xpath is nodo.Xpath followed by '[@name]'. Inside a
                            // named top-level type nodo.Xpath is still null here, leaving
                            // '[@name]' for AsignarTipoDefinido to complete.
                            if (nodo.Padre != null)
                                atrib.Xpath = nodo.Xpath + "[@" + atrib.Nombre + "]";
                            else
                                atrib.Xpath = nodo.Xpath + "[@" + atrib.Nombre + "]";

                            nodo.Atributos.Add(atrib);
                            break;
                    }
                }
            }

            /// <summary>
            /// Manda a Leer las restricciones de los atributos
            /// </summary>
            /// <param name="node"></param>
            /// <param name="atrib"></param>
            private void LeerXmlSympleType(System.Xml.XmlNode node, ref TipoAtributo atrib)
            {
                if (node.LocalName != "simpleType") return;

                if (node.Attributes["name"] != null)
                    atrib.Nombre = node.Attributes["name"].Value;

                foreach (System.Xml.XmlNode chldNode in node.ChildNodes)
                {
                    switch (chldNode.LocalName)
                    {
                        case "annotation":
                            atrib.Anotaciones.Add(chldNode.InnerText);
                            break;
                        case "restriction":
                            LeerXmlRestriction(chldNode, ref atrib);
                            break;
                    }
                }
            }

            /// <summary>
            /// Obtiene las restricciones para los atributos
            /// </summary>
            /// <param name="attNode"></param>
            /// <param name="atrib"></param>
            private void LeerXmlRestriction(System.Xml.XmlNode attNode, ref TipoAtributo atrib)
            {
                // Every facet must carry 'value', otherwise reading it throws
                // NullReferenceException. fractionDigits, minLength and maxLength go through
                // int.Parse, which throws FormatException for non-integers. minInclusive and
                // maxInclusive stay strings and are parsed only during validation, according to
                // Base.
                if (attNode.LocalName != "restriction") return;

                if (attNode.Attributes["base"] != null)
                    atrib.Base = attNode.Attributes["base"].Value;

                string largoMin = "";
                string largoMax = "";

                //canalizar los posibles valores de las restricciones y asignarlos a los atributos en el Administrador
                foreach (System.Xml.XmlNode chldNode in attNode.ChildNodes)
                {
                    switch (chldNode.LocalName)
                    {
                        case "minInclusive":
                            atrib.ValorMin = chldNode.Attributes["value"].Value;
                            break;

                        case "maxInclusive":
                            atrib.ValorMax = chldNode.Attributes["value"].Value;
                            break;

                        case "pattern":
                            atrib.Patrones.Add(chldNode.Attributes["value"].Value);
                            break;

                        case "fractionDigits":
                            atrib.DigitosFracc = int.Parse(chldNode.Attributes["value"].Value);
                            break;

                        case "minLength":
                            atrib.TamañoMin = int.Parse(chldNode.Attributes["value"].Value);
                            break;

                        case "maxLength":
                            atrib.TamañoMax = int.Parse(chldNode.Attributes["value"].Value);
                            break;

                        case "length":
                            largoMin = chldNode.Attributes["value"].Value;
                            largoMax = chldNode.Attributes["value"].Value;
                            break;

                        case "enumeration":
                            atrib.ValoresPermitidos.Add(chldNode.Attributes["value"].Value);
                            break;
                    }
                }

                // With patterns present, an xs:integer base becomes xs:string, so the value is
                // checked by its patterns and skips the typed checks.
                if (atrib.Patrones.Count > 0 && atrib.Base == "xs:integer") atrib.Base = "xs:string";
            }

            /// <summary>
            /// Ejecuta dentro de una secuencia de instrucciones que el nodo obtenga el valor definido en sus restricciones
            /// </summary>
            /// <param name="node"></param>
            /// <param name="nodo"></param>
            private void LeerXmlSequence(System.Xml.XmlNode node, ref TipoNodo nodo)
            {
                if (node.LocalName != "sequence") return;

                foreach (System.Xml.XmlNode chldNode in node.ChildNodes)
                {
                    //Obtiene elemento dentro
                    if (chldNode.LocalName == "element")
                    {
                        TipoNodo nodoHijo = new TipoNodo();
                        // Prefijo and Padre are set before LeerXmlElement because the child's
                        // Xpath is built from them.
                        nodoHijo.Prefijo = nodo.Prefijo;
                        nodoHijo.Padre = nodo;
                        LeerXmlElement(chldNode, ref nodoHijo);
                        nodo.NodosHijo.Add(nodoHijo);
                    }

                    //Obtiene sequencia dentro de una sequencia
                    if (chldNode.LocalName == "sequence")
                    {
                        // Nested sequences add their elements to the same parent, so the nesting
                        // level is not kept.
                        LeerXmlSequence(chldNode, ref nodo);
                    }
                }
            }

            /// <summary>
            ///  Ejecuta dentro de una elección de instrucciones que el nodo obtenga el valor definido en sus restricciones
            /// </summary>
            /// <param name="node"></param>
            /// <param name="nodo"></param>
            private void LeerXmlChoice(System.Xml.XmlNode node, ref TipoNodo nodo)
            {
                if (node.LocalName != "choice") return;

                foreach (System.Xml.XmlNode chldNode in node.ChildNodes)
                {
                    //Obtiene elemento dentro
                    if (chldNode.LocalName == "element")
                    {
                        TipoNodo nodoHijo = new TipoNodo();
                        // Children of a choice are flagged Condicional. Only direct element
                        // children of the choice are read.
                        nodoHijo.Condicional = true;
                        nodoHijo.Prefijo = nodo.Prefijo;
                        nodoHijo.Padre = nodo;
                        LeerXmlElement(chldNode, ref nodoHijo);
                        nodo.NodosHijo.Add(nodoHijo);
                    }
                }

            }

            #region "Métodos para tratar los Nodos y Atributos"

            /// <summary>
            /// Asigna un tipo de dato al atributo
            /// </summary>
            /// <param name="strType"></param>
            /// <param name="atrib"></param>
            private void AsignarTipoDefinido(string strType, ref TipoAtributo atrib)
            {
                //Obtiene el Prefijo y el Nombre del Tipo
                string[] strTypes = strType.Split(':');
                // Only 'prefix:name' is resolved. An unprefixed type, or one with prefix 'xs',
                // leaves the attribute as it is, with Base at its default 'xs:string' unless a
                // restriction set it. Any other prefix is looked up as a schema prefix.
                if (strTypes.Length == 2)
                {
                    string strPrefix = strTypes[0];
                    string strName = strTypes[1];

                    //No implementado para datos generales
                    if (strPrefix == "xs") return;

                    //De existir el esquema intenta buscar el Tipo Simple y usar sus atributos
                    TipoEsquema tipoEsquema = BuscarEsquema(strPrefix);
                    if (tipoEsquema != null)
                    {
                        TipoAtributo tipoSimple = tipoEsquema.TiposSimples.Cast<TipoAtributo>()
                                                                          .Where(att => att != null && att.Nombre == strName)
                                                                          .FirstOrDefault();

                        // Patrones and ValoresPermitidos are assigned by reference and shared with
                        // the simple type. Anotaciones is appended to the attribute's own list.
                        if (tipoSimple != null)
                        {
                            //No es necesario copiar la dirección del Xpath
                            atrib.Patrones = tipoSimple.Patrones;
                            atrib.Tipo = tipoSimple.Nombre;
                            atrib.Base = tipoSimple.Base;
                            atrib.Valor = tipoSimple.Valor;
                            atrib.ValoresPermitidos = tipoSimple.ValoresPermitidos;
                            atrib.ValorMax = tipoSimple.ValorMax;
                            atrib.ValorMin = tipoSimple.ValorMin;
                            atrib.TamañoMin = tipoSimple.TamañoMin;
                            atrib.TamañoMax = tipoSimple.TamañoMax;
                            atrib.DigitosFracc = tipoSimple.DigitosFracc;
                            atrib.Anotaciones.AddRange(tipoSimple.Anotaciones);
                        }
                    }
                }
            }

            /// <summary>
            /// Asigna un tipo de datos al Nodo
            /// </summary>
            /// <param name="strType"></param>
            /// <param name="nodo"></param>
            private void AsignarTipoDefinido(string strType, ref TipoNodo nodo)
            {
                //Obtiene el Prefijo y Nombre del Tipo
                string[] strTypes = strType.Split(':');
                // Same rule as for attributes: only 'prefix:name' with a prefix other than 'xs' is
                // looked up among complex types.
                if (strTypes.Length == 2)
                {
                    string strPrefix = strTypes[0];
                    string strName = strTypes[1];

                    //No implementado para datos generales
                    if (strPrefix == "xs") return;

                    //De existir el esquema intenta buscar el Tipo Complejo y usar sus atributos
                    TipoEsquema tipoEsq = BuscarEsquema(strPrefix);
                    if (tipoEsq != null)
                    {
                        TipoNodo tipoComplejo = tipoEsq.TiposComplejos.Cast<TipoNodo>()
                                                                      .Where(nod => nod != null && nod.Nombre == strName)
                                                                      .FirstOrDefault();

                        if (tipoComplejo != null)
                        {
                            // The template's attributes and children are copied before their Xpath
                            // and Padre are rewritten below. Only these copies change, so the
                            // template stays usable for the next element of the same type.
                            nodo.Anotaciones.AddRange(tipoComplejo.Anotaciones);
                            nodo.TipoBase = tipoComplejo.Nombre;
                            //Copiar información del Xpath a partir de sus padres 
                            foreach (var attribTpl in tipoComplejo.Atributos)
                            {
                                // Attributes of a top-level complex type were read while its Xpath
                                // was still null, so their own Xpath is just '[@name]'. It is
                                // appended below with no separator: 'p:A' and '[@x]' give
                                // 'p:A[@x]'.
                                nodo.Atributos.Add(attribTpl.Copiar());
                            }

                            foreach (var chldTpl in tipoComplejo.NodosHijo)
                            {
                                nodo.NodosHijo.Add(chldTpl.Copiar());
                            }

                            //Por cada atributo obtiene los detalles desde la plantilla
                            foreach (var attrib in nodo.Atributos)
                            {
                                //Asigna el Xpath a partir del Nodo
                                attrib.Xpath = nodo.Xpath + attrib.Xpath;
                                attrib.Padre = nodo;

                            }

                            foreach (var chld in nodo.NodosHijo)
                            {
                                // The copied child's Xpath is treated as relative and joined under
                                // this node with '/'.
                                chld.Xpath = nodo.Xpath + "/" + chld.Xpath;
                                chld.Padre = nodo;
                            }
                        }
                    }
                }
            }

            #endregion

            #region "Métodos de impresión a pantalla para el reporte del admnistrador"
            /// <summary>
            /// Imprime los detalles del XSD para los Nodos y Atributos contenidos en un Tabulador tipo Reporte
            /// </summary>
            /// <returns></returns>
            public string ImprimirDetallesTexto()
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                foreach (TipoEsquema esquema in EsquemasCompartidos)
                {
                    // NodoRaiz is never null because TipoEsquema creates one, but only schemas
                    // read with a top-level element give it a name. Schemas without one print
                    // nothing.
                    if (!string.IsNullOrEmpty(esquema.NodoRaiz.Nombre))
                    {
                        strBuilder.AppendLine("ELEMENTO\tNOMBRE\tPADRE\tUSO\tTIPO BASE\tVALOR FIJO\tPATRON\tTAM MAX\tTAM MIN\tVAL MAX\tVAL MIN\tANOTACIONES");
                        strBuilder.AppendLine(impDetNodoRecursivo(esquema.NodoRaiz));
                    }
                }

                return strBuilder.ToString();
            }

            /// <summary>
            /// Imprime los valores los valores de forma recursiva siguiendo un orden de jerarquía para los Nodos
            /// </summary>
            /// <param name="nodo"></param>
            /// <returns></returns>
            private string impDetNodoRecursivo(TipoNodo nodo)
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder("Nodo\t");
                strBuilder.Append(nodo.Nombre);
                strBuilder.Append("\t");
                strBuilder.Append((nodo.Padre != null) ? nodo.Padre.Nombre : "");
                strBuilder.Append("\t");
                strBuilder.Append(((nodo.OcurrenciasMin == "1") ? "Requerido" : "Opcional"));
                strBuilder.Append("\t");
                strBuilder.Append((nodo.Condicional ? "Condicional" : ""));
                strBuilder.Append("\t");
                strBuilder.Append(" \t");
                strBuilder.Append(" \t");
                strBuilder.Append((nodo.OcurrenciasMax == "Unbounded" ? "Sin límite" : ""));
                strBuilder.Append("\t");
                strBuilder.Append((nodo.OcurrenciasMin));
                strBuilder.Append("\t");
                strBuilder.Append(" \t");
                strBuilder.Append(" \t");
                strBuilder.Append((nodo.Anotaciones.Count > 0 ? nodo.Anotaciones[0] : ""));
                strBuilder.AppendLine();

                foreach (TipoAtributo atribs in nodo.Atributos)
                {
                    strBuilder.Append("Atributo\t");
                    strBuilder.Append(atribs.Nombre);
                    strBuilder.Append("\t");
                    strBuilder.Append(nodo.Nombre);
                    strBuilder.Append("\t");
                    strBuilder.Append((atribs.Requerido ? "Requerido" : "Opcional"));
                    strBuilder.Append("\t");
                    strBuilder.Append(atribs.Base);
                    strBuilder.Append("\t");
                    strBuilder.Append(atribs.ValorFijo != null ? atribs.ValorFijo : "");
                    strBuilder.Append("\t");
                    strBuilder.Append(atribs.Patrones.Count > 0 ? atribs.Patrones[0] : "");
                    strBuilder.Append("\t");
                    strBuilder.Append((atribs.TamañoMax > 0 ? atribs.TamañoMax.ToString() : ""));
                    strBuilder.Append("\t");
                    strBuilder.Append((atribs.TamañoMin > 0 ? atribs.TamañoMin.ToString() : ""));
                    strBuilder.Append("\t");
                    strBuilder.Append(atribs.ValorMax != null ? atribs.ValorMax : "");
                    strBuilder.Append("\t");
                    strBuilder.Append(atribs.ValorMin != null ? atribs.ValorMin : "");
                    strBuilder.Append("\t");
                    strBuilder.Append((atribs.Anotaciones.Count > 0 ? atribs.Anotaciones[0] : ""));
                    strBuilder.AppendLine();
                }

                foreach (TipoNodo chlds in nodo.NodosHijo)
                {
                    strBuilder.AppendLine(impDetNodoRecursivo(chlds));
                }

                return strBuilder.ToString();
            }

            #endregion

            #region "Métodos de Utilería para la Validación de un fragmento XML con los datos del Administrador"

            /// <summary>
            /// Ejecuta el inicio de la inspección del XML de forma recursiva hacia sus nodos hijo
            /// </summary>
            /// <param name="xmlDoc"></param>
            public void ValidarXml(System.Xml.XmlDocument xmlDoc)
            {
                if (xmlDoc == null) return;

                //Define el administrador de nodos del nuevo XML
                System.Xml.XmlNamespaceManager nsAnterior = nsMan;
                // The manager is rebuilt on the validated document's NameTable and refilled with
                // the prefixes gathered from the schemas. Empty, 'xml' and 'xmlns' are skipped
                // because the manager already defines them and AddNamespace rejects 'xml' and
                // 'xmlns'. nsMan stays replaced after the call, so the next validation copies from
                // this one.
                nsMan = new System.Xml.XmlNamespaceManager(xmlDoc.NameTable);
                //Conserva los prefijos obtenidos de los esquemas
                if (nsAnterior != null)
                    foreach (string prefijo in nsAnterior)
                        if (!string.IsNullOrEmpty(prefijo) && prefijo != "xml" && prefijo != "xmlns")
                            nsMan.AddNamespace(prefijo, nsAnterior.LookupNamespace(prefijo));

                //Inicia por el nodo raíz la validación
                ValidarNodoDescendente(xmlDoc);
            }

            /// <summary>
            /// Ejecuta la validación en orden descendente recursivo
            /// </summary>
            /// <param name="parentNode"></param>
            private void ValidarNodoDescendente(System.Xml.XmlNode parentNode)
            {
                // The walk starts with the XmlDocument itself, whose Prefix is empty, so attribute
                // checks run only for prefixed elements. Nodes are matched by prefix and local
                // name alone. Two schema elements with the same name in different places therefore
                // share the first one in ListaNodos.
                TipoNodo nodo = BuscarNodo(parentNode.Prefix, parentNode.LocalName);
                if (nodo != null && !string.IsNullOrEmpty(parentNode.Prefix))
                {
                    validarNodo(parentNode, nodo);
                }
                
                foreach (System.Xml.XmlNode node in parentNode.ChildNodes)
                {
                    // BuscarNodo already requires the same prefix, so the branch below is taken
                    // exactly when no schema node matches.
                    nodo = BuscarNodo(node.Prefix, node.LocalName);
                    //Si no localiza el esquema al que pertenece el Nodo entonces
                    if (nodo == null || node.Prefix != nodo.Prefijo)
                    {
                        TipoEsquema tipoEsq = BuscarEsquema(node.Prefix);

                        //Busca entre los atributos del nodo la ruta del esquema al que pertenece
                        string schemaLocation = null;
                        if (node.Attributes != null)
                        {
                            // xsi:schemaLocation is matched by its qualified name, so it is found
                            // only when written with the xsi prefix.
                            schemaLocation = node.Attributes.Cast<System.Xml.XmlAttribute>().Where(att => att != null && att.Value != null && att.Name == "xsi:schemaLocation")
                                                                                      .Select(att => att.Value)
                                                                                      .FirstOrDefault();
                        }

                        if (tipoEsq == null && !string.IsNullOrEmpty(schemaLocation))
                        {
                            // The schemas go in with esquemaPrincipal true, so their nodes join
                            // ListaNodos and the recursion below can match the children of this
                            // node.
                            importarEsquemasDeSchemaLocation(node, schemaLocation);
                        }
                        //Si no hay esquema y el nodo no es de comentarios ni de texto entonces envía el error en el que no se identificó un esquema
                        else if (tipoEsq == null && node.NodeType != System.Xml.XmlNodeType.Text && node.Name != "xml" && node.Name != "#comment")
                        {
                            // Text nodes, the XML declaration (Name 'xml') and comments never
                            // report a missing schema.
                            Errores.Mensajes.Add("No se encontró un esquema para el nodo " + node.Name);
                        }

                        // Unmatched nodes are still descended into, so known elements nested under
                        // them are validated.
                        ValidarNodoDescendente(node);
                        continue;
                    }

                    //Busca el nodo dentro del XML sin importar el espacio de nombre
                    int NodeOccurs = parentNode.SelectNodes(node.Name, nsMan).Count;

                    //Si el nodo en el XML no existe
                    if (NodeOccurs == 0)
                    {
                        //Si el nodo es requerido en el XSD y no se localiza en el XML
                        //envía el error de nodo requerido faltante
                        if (nodo.OcurrenciasMin != "0")
                        {
                            Errores.Agregar(1, nodo);
                        }
                    }
                    else
                    {

                        // NodeOccurs counts the siblings with this qualified name through nsMan,
                        // so the prefix must be registered there. Every sibling repeats the count,
                        // so three p:Item siblings with maxOccurs '1' add error 2 three times. The
                        // root, whose Padre is null, is never checked for repetition.
                        if (NodeOccurs > 1 && nodo.OcurrenciasMax == "1" && nodo.Padre != null)
                        {
                            Errores.Agregar(2, nodo);
                        }

                        //Inicia la validación de los nodos hijos
                        ValidarNodoDescendente(node);
                    }
                }
            }

            /// <summary>
            /// Agrega a la lista de Namespaces los que trata de obtener mediante los Valores xsi:schemaLocation contenidos
            /// en la información del XML
            /// </summary>
            /// <param name="node"></param>
            /// <param name="schemaLocation"></param>
            private void importarEsquemasDeSchemaLocation(System.Xml.XmlNode node, string schemaLocation)
            {
                System.Collections.Generic.IEnumerable<System.Xml.XmlAttribute> atributosXmlns;
                string[] partesSchemaLocation;
                //Si no es posible obtener el esquema por el Namespace entonces realiza una manipulación de los datos
                atributosXmlns = node.Attributes.Cast<System.Xml.XmlAttribute>().Where(att => att.Name.StartsWith("xmlns:"));

                //Obtiene los datos del esquema ya sea del URL externo o local
                partesSchemaLocation = System.Text.RegularExpressions.Regex.Replace(schemaLocation, @"\s+", " ").Trim().Split(' ');

                string espacioNombres = "";
                string rutaEsquema = "";
                string prefix = "";

                // Tokens are read as namespace/location pairs, so 'urn:a a.xsd urn:b b.xsd' gives
                // two calls to AgregarEsquema. An odd token count makes partesSchemaLocation[i +
                // 1] throw IndexOutOfRangeException.
                for (int i = 0; i < partesSchemaLocation.Length; i += 2)
                {
                    espacioNombres = partesSchemaLocation[i];
                    rutaEsquema = partesSchemaLocation[i + 1];
                    //Busca el esquema por la referencia para obtener el prefijo del nodo (Si aún no existe)
                    prefix = atributosXmlns.Cast<System.Xml.XmlAttribute>()
                                    .Where(att => att.Value == espacioNombres)
                                    .Select(att => att.Name.Replace("xmlns:", ""))
                                    .FirstOrDefault();

                    // The prefix comes only from xmlns: declarations on this same node. When none
                    // matches, prefix is null and AgregarEsquema takes it from the schema's
                    // targetNamespace.
                    AgregarEsquema(rutaEsquema, true, prefix);
                }

            }

            /// <summary>
            /// Intenta Validar Nodos del XML con los definidos en la información del Esquema
            /// </summary>
            /// <param name="node"></param>
            /// <param name="nodo"></param>
            private void validarNodo(System.Xml.XmlNode node, TipoNodo nodo)
            {
                //Valida los atributos del nodo
                //Por cada atributo intenta validar su valor en el XML
                foreach (TipoAtributo atrib in nodo.Atributos)
                {
                    validarNodoAtributo(node, atrib);
                }
            }

            /// <summary>
            /// Recorre todos los Nodos de un mismo nombre para validarlo con los definidos en la información del Esquema
            /// </summary>
            /// <param name="nodeList"></param>
            /// <param name="nodo"></param>
            private void validarNodos(System.Xml.XmlNodeList nodeList, TipoNodo nodo)
            {

                //Obtiene la ocurrencia True del Nodo en el XML
                int NodeOccurs = nodeList.Count;

                //Si el nodo no está contenido en el XML
                if (NodeOccurs == 0)
                {
                    //Si el nodo contiene ocurrencias obligatorias y el tipo base no posee ocurrencia 0 (Nodo Opcional)
                    if (nodo.OcurrenciasMin != "0")
                    {
                        // nodo.Padre must not be null here. A missing child of an optional parent
                        // (minOccurs '0') is not reported.
                        if (nodo.Padre.OcurrenciasMin != "0")
                            Errores.Agregar(1, nodo);
                    }
                }
                else
                {
                    //Si el nodo está contenido más de una vez y no acepta múltiples apariciones
                    if (NodeOccurs > 1 && nodo.OcurrenciasMax == "1")
                    {
                        Errores.Agregar(2, nodo);
                    }

                    //Por cada ocurrencia del nodo en el XML
                    foreach (System.Xml.XmlNode Node in nodeList)
                    {
                        //Valida los atributos del nodo
                        //Por cada atributo intenta validar su valor en el XML
                        foreach (TipoAtributo atrib in nodo.Atributos)
                        {
                            validarNodoAtributo(Node, atrib);
                        }
                    }
                }

            }

            /// <summary>
            /// Valida la integridad de un atributo de un Nodo
            /// </summary>
            /// <param name="node"></param>
            /// <param name="atrib"></param>
            private void validarNodoAtributo(System.Xml.XmlNode node, TipoAtributo atrib)
            {
                //Obtiene el atributo
                System.Xml.XmlAttribute atribXml = node.Attributes[atrib.Nombre];

                //Si no se obtiene el atributo pregunta si es requerido y agrega el error en el Administrador
                if (atribXml == null)
                {
                    // Attributes are looked up by the qualified name in Nombre. Codes raised
                    // below: 3 for a missing required attribute, 4 fixed value, 5 enumeration, 6
                    // type, 7 pattern, 8 fraction digits, 9 below minimum and 10 above maximum.
                    // Codes 9 and 10 serve both value range and length.
                    if (atrib.Requerido)
                    {
                        Errores.Agregar(3, atrib, "");
                    }
                    //En caso contrario no realiza ninguna acción
                }
                else
                {
                    //De lo contrario obtiene el valor y comienza con la validación estricta contra los criterios del Administrador

                    //Obtiene el valor
                    string valor = atribXml.Value;

                    //Si el atributo posee un valor fijo y este no coincide con el valor en el XML
                    //Muestra el error en el Valor Fijo
                    if (atrib.ValorFijo != null && valor != atrib.ValorFijo)
                    {
                        // Checks do not stop at the first failure, so one value can collect
                        // several messages.
                        Errores.Agregar(4, atrib, atrib.ValorFijo);
                    }

                    if (atrib.ValoresPermitidos.Count > 0)
                    {
                        //Busca que el valor que haya venido en el XML coincida al menos con una de las opciones del XSD
                        if (atrib.ValoresPermitidos.Cast<string>().Where(val => val == valor).FirstOrDefault() == null)
                        {
                            Errores.Agregar(5, atrib);
                        }
                    }

                    //Si el Atributo posee un tipo que no sea string (de esta forma se inicia con la comparativa de restricciones)
                    if (atrib.Base != "xs:string")
                    {
                        //Si el tipo Base no es String se asume válido el tipo de valor.
                        Boolean esValido = true;

                        // Only boolean, int, decimal and the date/time bases are checked. Any
                        // other non-string base, such as xs:integer, passes as valid.
                        // Boolean.TryParse accepts 'true' or 'False' in any case but not '1' or
                        // '0'.
                        switch (atrib.Base)
                        {
                            case "xs:boolean":
                                Boolean boolVal;
                                esValido = Boolean.TryParse(valor, out boolVal);
                                break;

                            case "xs:int":
                                int num;
                                esValido = int.TryParse(valor, out num);
                                if (esValido)
                                {
                                    // ValorMin and ValorMax are parsed again on each check. A
                                    // facet value that is not an integer throws FormatException
                                    // here.
                                    if (atrib.ValorMin != null)
                                        if (!(num >= int.Parse(atrib.ValorMin)))
                                            Errores.Agregar(9, atrib);

                                    if (atrib.ValorMax != null)
                                        if (num > int.Parse(atrib.ValorMax))
                                            Errores.Agregar(10, atrib);
                                }
                                break;

                            case "xs:decimal":
                                double dec;
                                // xs:decimal is held as double, and double.TryParse uses the
                                // current culture, so which decimal separator is accepted depends
                                // on it.
                                esValido = double.TryParse(valor, out dec);
                                if (esValido)
                                {
                                    if (atrib.ValorMin != null)
                                        if (!(dec >= double.Parse(atrib.ValorMin)))
                                            Errores.Agregar(9, atrib);

                                    if (atrib.ValorMax != null)
                                        if (dec > double.Parse(atrib.ValorMax))
                                            Errores.Agregar(10, atrib);
                                }
                                break;

                            case "xs:date":
                            case "xs:time":
                            case "xs:dateTime":
                                System.DateTime datetime;
                                // DateTime.TryParse also uses the current culture. The three date
                                // and time bases share one comparison.
                                esValido = System.DateTime.TryParse(valor, out datetime);
                                if (esValido)
                                {
                                    if (atrib.ValorMin != null)
                                        if (!(datetime >= System.DateTime.Parse(atrib.ValorMin)))
                                            Errores.Agregar(9, atrib);

                                    if (atrib.ValorMax != null)
                                        if (datetime > System.DateTime.Parse(atrib.ValorMax))
                                            Errores.Agregar(10, atrib);
                                }
                                break;
                        }

                        //Envía el error para el tipo inválido de dato
                        if (!esValido)
                            Errores.Agregar(6, atrib, atrib.Base);
                    }

                    //Si el atributo posee patrones de comparación
                    foreach (string patron in atrib.Patrones)
                    {
                        //En caso de que el valor no concuerde con una de las posibilidades del Patrón
                        if (!System.Text.RegularExpressions.Regex.IsMatch(valor, patron))
                        {
                            // Regex.IsMatch succeeds when the pattern matches anywhere in the
                            // value, e.g. '[0-9]{3}' matches 'ab1234'. Every pattern must match,
                            // and each failure is reported with its pattern.
                            Errores.Agregar(7, atrib, patron);
                        }
                    }

                    //Validaciones para el taman~o del Dígito y largo del Valor
                    if (atrib.DigitosFracc > 0)
                    {
                        //De la conversión Siguiendo un separador de punto el fragmento al final deberá de ser igual a los 
                        //dígitos fraccionales definidos en el Esquema
                        if (valor.Contains(".") && valor.Split('.').Last().Length > atrib.DigitosFracc)
                        {
                            // For example, '12.345' with DigitosFracc 2 has 3 digits after the
                            // last '.', so error 8 is raised. A value without '.' is not checked
                            // here. DigitosFracc 0 means no limit.
                            Errores.Agregar(8, atrib, atrib.DigitosFracc.ToString());
                        }
                    }

                    //Valida el Tamaño del Caracter de Entrada
                    if (atrib.TamañoMin > 0 && valor.Length < atrib.TamañoMin)
                    {
                        // TamañoMin and TamañoMax of 0 mean unset, so a minLength or maxLength of
                        // 0 is never enforced.
                        Errores.Agregar(9, atrib, atrib.TamañoMin.ToString());
                    }

                    if (atrib.TamañoMax > 0 && valor.Length > atrib.TamañoMax)
                    {
                        Errores.Agregar(10, atrib, atrib.TamañoMax.ToString());
                    }

                }
            }

            /// <summary>
            /// Valida que el valor contenido en el Atributo posea los requerimientos definidos en el Administrador
            /// </summary>
            /// <param name="valor"></param>
            /// <param name="xPathAtributo"></param>
            public void validarValorAtributo(string valor, string xPathAtributo)
            {
                // The attribute is looked up by exact Xpath in ListaAtributos, in the form built
                // while reading, e.g. 'p:A/p:B[@x]'. An unknown Xpath returns without any error.
                TipoAtributo atrib = BuscarAtributo(xPathAtributo);
                if (atrib == null) return;

                if (string.IsNullOrEmpty(valor))
                {
                    //Si el atributo no contiene valor pregunta primero si es requerido
                    if (atrib.Requerido)
                    {
                        // An empty value for a required attribute records error 3 and still runs
                        // the remaining checks against it.
                        Errores.Agregar(3, atrib);
                    }
                    else return; //De lo contrario termina la ejecución aquí.

                }

                //Si el atributo posee un valor fijo y este no coincide con el valor en el XML
                //Muestra el error en el Valor Fijo
                if (atrib.ValorFijo != null && valor != atrib.ValorFijo)
                {
                    Errores.Agregar(4, atrib, atrib.ValorFijo);
                }

                if (atrib.ValoresPermitidos.Count > 0)
                {
                    //Busca que el valor que haya venido en el XML coincida al menos con una de las opciones del XSD
                    if (atrib.ValoresPermitidos.Cast<string>().Where(val => val == valor).FirstOrDefault() == null)
                    {
                        Errores.Agregar(5, atrib);
                    }
                }

                //Si el Atributo posee un tipo que no sea string (de esta forma se inicia con la comparativa de restricciones)
                if (atrib.Base != "xs:string")
                {
                    //Si el tipo Base no es String se asume válido el tipo de valor.
                    bool esValido = true;

                    switch (atrib.Base)
                    {
                        case "xs:boolean":
                            Boolean boolVal;
                            esValido = Boolean.TryParse(valor, out boolVal);
                            break;

                        case "xs:int":
                            int num;
                            esValido = int.TryParse(valor, out num);
                            if (esValido)
                            {
                                if (atrib.ValorMin != null)
                                    if (!(num >= int.Parse(atrib.ValorMin)))
                                        Errores.Agregar(9, atrib);

                                if (atrib.ValorMax != null)
                                    if (num > int.Parse(atrib.ValorMax))
                                        Errores.Agregar(10, atrib);
                            }
                            break;

                        case "xs:decimal":
                            double dec;
                            esValido = double.TryParse(valor, out dec);
                            if (esValido)
                            {
                                if (atrib.ValorMin != null)
                                    if (!(dec >= double.Parse(atrib.ValorMin)))
                                        Errores.Agregar(9, atrib);

                                if (atrib.ValorMax != null)
                                    if (dec > double.Parse(atrib.ValorMax))
                                        Errores.Agregar(10, atrib);
                            }
                            break;

                        case "xs:date":
                        case "xs:time":
                        case "xs:dateTime":
                            System.DateTime datetime;
                            esValido = System.DateTime.TryParse(valor, out datetime);
                            if (esValido)
                            {
                                if (atrib.ValorMin != null)
                                    if (!(datetime >= System.DateTime.Parse(atrib.ValorMin)))
                                        Errores.Agregar(9, atrib);

                                if (atrib.ValorMax != null)
                                    if (datetime > System.DateTime.Parse(atrib.ValorMax))
                                        Errores.Agregar(10, atrib);
                            }
                            break;
                    }

                    //Envía el error para el tipo inválido de dato
                    if (!esValido)
                        Errores.Agregar(6, atrib, atrib.Base);
                }

                //Si el atributo posee patrones de comparación
                foreach (string patron in atrib.Patrones)
                {
                    //En caso de que el valor no concuerde con una de las posibilidades del Patrón
                    if (!System.Text.RegularExpressions.Regex.IsMatch(valor, patron))
                    {
                        Errores.Agregar(7, atrib, patron);
                    }
                }

                //Validaciones para el taman~o del Dígito y largo del Valor
                if (atrib.DigitosFracc > 0)
                {
                    //De la conversión Siguiendo un separador de punto el fragmento al final deberá de ser igual a los 
                    //dígitos fraccionales definidos en el Esquema
                    if (valor.Split('.').Last().Length > atrib.DigitosFracc)
                    {
                        // Unlike validarNodoAtributo, a value without '.' is measured whole:
                        // '12345' with DigitosFracc 2 has 5 digits and raises error 8.
                        Errores.Agregar(8, atrib, atrib.DigitosFracc.ToString());
                    }
                }

                //Valida el Tamaño del Caracter de Entrada
                if (atrib.TamañoMin > 0 && valor.Length < atrib.TamañoMin)
                {
                    Errores.Agregar(9, atrib, atrib.TamañoMin.ToString());
                }

                if (atrib.TamañoMax > 0 && valor.Length > atrib.TamañoMax)
                {
                    Errores.Agregar(10, atrib, atrib.TamañoMax.ToString());
                }
            }

            #endregion

            #region "Métodos para buscar dentro de la estructura recursiva"

            /// <summary>
            /// Obtiene un esquema dentro del Administrador a partir de su prefijo reservado
            /// </summary>
            /// <param name="prefijo"></param>
            /// <returns></returns>
            public TipoEsquema BuscarEsquema(string prefijo)
            {
                return EsquemasCompartidos.Where(esq => esq != null && esq.Prefijo == prefijo)
                                          .FirstOrDefault();
            }

            /// <summary>
            /// Busca un nodo dentro del Administrador a partir de su xPath
            /// </summary>
            /// <param name="xPath"></param>
            /// <returns></returns>
            public TipoNodo BuscarNodo(string xPath)
            {
                return ListaNodos.Where(nod => nod != null && nod.Xpath == xPath)
                                 .FirstOrDefault();
            }

            /// <summary>
            /// Busca un nodo dentro del administrador a partir de su Prefijo y Nombre en el protocolo XSD
            /// </summary>
            /// <param name="prefijo"></param>
            /// <param name="nombre"></param>
            /// <returns></returns>
            public TipoNodo BuscarNodo(string prefijo, string nombre)
            {
                return ListaNodos.Where(nod => nod != null && nod.Prefijo == prefijo && nod.Nombre == nombre)
                                 .FirstOrDefault();
            }

            /// <summary>
            /// Busca un atributo a partir de su xPath
            /// </summary>
            /// <param name="xPath"></param>
            /// <returns></returns>
            public TipoAtributo BuscarAtributo(string xPath)
            {
                return ListaAtributos.Where(att => att != null && att.Xpath == xPath)
                                     .FirstOrDefault();
            }

            #endregion

            #region "Métodos deprecados"

            /// <summary>
            /// Genera una clase en Lenguaje de C# a partir de un Esquema XSD
            /// </summary>
            /// <param name="archivosEsquema"></param>
            /// <param name="archivoClase"></param>
            public void GenerarAutoClaseEsquema(string[] archivosEsquema, string archivoClase)
            {
                //Create our own namespaces for the output
                System.Xml.Serialization.XmlSchemas xsdSchemas = new System.Xml.Serialization.XmlSchemas();

                System.Xml.Schema.XmlSchemaCollection schemaCollection = new System.Xml.Schema.XmlSchemaCollection();

                //Por cada esquema
                foreach (var esq in archivosEsquema)
                {
                    System.Xml.Schema.XmlSchema schm;
                    //Getting the complete xml schema
                    using (System.Xml.XmlTextReader schemaReader = new System.Xml.XmlTextReader(esq))
                    {
                        // Schema problems are reported through ValidationError, which only prints
                        // them.
                        schm = System.Xml.Schema.XmlSchema.Read(schemaReader, ValidationError);
                        schemaCollection.Add(schm);
                        xsdSchemas.Add(schm);
                    }
                }

                System.Xml.Serialization.XmlSchemaImporter schemaImporter = new System.Xml.Serialization.XmlSchemaImporter(xsdSchemas);

                //create the codenamespace to generate the code
                System.CodeDom.CodeNamespace codeNamespace = new System.CodeDom.CodeNamespace("CFDI_GenCodigo");
                System.Xml.Serialization.XmlCodeExporter codeExporter = new System.Xml.Serialization.XmlCodeExporter(codeNamespace);

                //Iterate through the items in the schema and generate the code for each complex type
                foreach (System.Xml.Schema.XmlSchema schema in xsdSchemas)
                {
                    foreach (System.Xml.Schema.XmlSchemaElement element in schema.Elements.Values)
                    {
                        System.Xml.Serialization.XmlTypeMapping maps = schemaImporter.ImportTypeMapping(element.QualifiedName);
                        codeExporter.ExportTypeMapping(maps);
                    }
                }

                //Write out the generated code to a file
                Microsoft.CSharp.CSharpCodeProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider();
                //Using CodeDOM, generate the actual output code file
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(archivoClase))
                    codeProvider.CreateGenerator().GenerateCodeFromNamespace(codeNamespace, sw, new System.CodeDom.Compiler.CodeGeneratorOptions { VerbatimOrder = true, BracingStyle = "XD" });

                //Corrección para las anotaciones
                string archivoTexto = System.IO.File.ReadAllText(archivoClase, new System.Text.UTF8Encoding());
                // After generation the text is patched. Where an enum body starts with a member
                // carrying the '<comentarios/>' doc comment, a 'Default = 0' member with an empty
                // XmlEnum name is inserted first. The replacement writes '\n' line breaks.
                string textoCambio = "{\n\n[System.Xml.Serialization.XmlEnumAttribute(Name = \"\")]\nDefault = 0,\n\n[System.Xml.Serialization.XmlEnumAttribute";
                archivoTexto = System.Text.RegularExpressions.Regex.Replace(archivoTexto, @"{\s+\/\/\/ <comentarios\/>\s+\[System\.Xml\.Serialization\.XmlEnumAttribute", textoCambio);

                System.IO.File.WriteAllText(archivoClase, archivoTexto);

            }

            /// <summary>
            /// Envía a consola los errores de validación de Esquema XSD contra Clase C# generada
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void ValidationError(object sender, System.Xml.Schema.ValidationEventArgs e)
            {
                System.Console.WriteLine(e.Message);
            }
            #endregion
        }


        #region "Tipos de datos que almacenará el Administrador"

        public class TipoAtributo
        {
            public string ID;
            public string Nombre;
            public string Valor;
            public TipoNodo Padre;
            public string Xpath;
            public string Tipo;
            public string Base;
            public bool Requerido;
            public System.Collections.Generic.List<string> Patrones;
            public System.Collections.Generic.List<string> ValoresPermitidos;
            public string ValorMax;
            public string ValorMin;
            public string ValorFijo;
            public int TamañoMin;
            public int TamañoMax;
            public int DigitosFracc;
            public System.Collections.Generic.List<string> Anotaciones;

            //Constructor por defecto que inicializa los valores
            public TipoAtributo()
            {
                // Base defaults to 'xs:string', which skips all typed checks. Padre starts as a
                // placeholder node rather than null.
                this.Base = "xs:string";
                this.Padre = new TipoNodo();
                Requerido = false;
                Patrones = new System.Collections.Generic.List<string>();
                ValoresPermitidos = new System.Collections.Generic.List<string>();
                Anotaciones = new System.Collections.Generic.List<string>();
            }

            /// <summary>
            /// Shallow copy: Anotaciones, Patrones and ValoresPermitidos are shared with the
            /// original, and Padre still points to the original's parent until the caller reassigns
            /// it.
            /// </summary>
            public TipoAtributo Copiar()
            {
                TipoAtributo attTemp = new TipoAtributo
                {
                    Anotaciones = this.Anotaciones,
                    DigitosFracc = this.DigitosFracc,
                    TamañoMin = this.TamañoMin,
                    TamañoMax = this.TamañoMax,
                    ID = this.ID,
                    Nombre = this.Nombre,
                    Padre = this.Padre,
                    Patrones = this.Patrones,
                    Tipo = this.Tipo,
                    Base = this.Base,
                    Requerido = this.Requerido,
                    Valor = this.Valor,
                    ValoresPermitidos = this.ValoresPermitidos,
                    ValorFijo = this.ValorFijo,
                    ValorMax = this.ValorMax,
                    ValorMin = this.ValorMin,
                    Xpath = this.Xpath
                };

                return attTemp;
            }
        }

        public class TipoNodo
        {
            public string ID;
            public System.Collections.Generic.List<TipoAtributo> Atributos;
            public System.Collections.Generic.List<TipoNodo> NodosHijo;
            public string Nombre;
            public string TipoBase;
            public TipoNodo Padre;
            public string Xpath;
            public string Prefijo;
            public string OcurrenciasMax;
            public string OcurrenciasMin;
            public bool Condicional;
            public System.Collections.Generic.List<string> Anotaciones;

            //Constructor que inicializa valores en el Nodo
            public TipoNodo()
            {
                // Occurrences default to '1', the XSD value when minOccurs or maxOccurs is absent.
                // They are kept as strings so that 'unbounded' fits.
                OcurrenciasMax = "1";
                OcurrenciasMin = "1";
                Atributos = new System.Collections.Generic.List<TipoAtributo>();
                NodosHijo = new System.Collections.Generic.List<TipoNodo>();
                Anotaciones = new System.Collections.Generic.List<string>();
            }

            /// <summary>
            /// Shallow copy: Atributos, NodosHijo and Anotaciones are the same lists as in the
            /// original, so adding to them on the copy also changes the template. ID and TipoBase
            /// are not carried over and stay null.
            /// </summary>
            public TipoNodo Copiar()
            {
                TipoNodo nodoTemp = new TipoNodo
                {
                    Anotaciones = this.Anotaciones,
                    Atributos = this.Atributos,
                    Condicional = this.Condicional,
                    OcurrenciasMax = this.OcurrenciasMax,
                    OcurrenciasMin = this.OcurrenciasMin,
                    NodosHijo = this.NodosHijo,
                    Nombre = this.Nombre,
                    Padre = this.Padre,
                    Prefijo = this.Prefijo,
                    Xpath = this.Xpath
                };

                return nodoTemp;
            }
        }

        public class TipoEsquema
        {
            public string Nombre;
            public string Prefijo;
            public string TargetNamespace;
            public string Localizacion;
            public TipoNodo NodoRaiz;
            public System.Collections.Generic.List<TipoNamespace> Namespaces;
            public System.Collections.Generic.List<TipoEsquema> EsquemasImportados;
            public System.Collections.Generic.List<TipoAtributo> TiposSimples;
            public System.Collections.Generic.List<TipoNodo> TiposComplejos;
            public AdminErrores Errores;

            //Constructor que inicializa los valores del Esquema
            public TipoEsquema()
            {
                NodoRaiz = new TipoNodo();
                Namespaces = new System.Collections.Generic.List<TipoNamespace>();
                EsquemasImportados = new System.Collections.Generic.List<TipoEsquema>();
                TiposSimples = new System.Collections.Generic.List<TipoAtributo>();
                TiposComplejos = new System.Collections.Generic.List<TipoNodo>();
                Errores = new AdminErrores();
            }
        }

        public class TipoNamespace
        {
            public string Prefijo;
            public string Namespace;

            public TipoNamespace()
            {
            }
        }

        #endregion

        #region "Administrador de Errores de Identificación traídos del XML"
        public class AdminErrores
        {
            //Contiene los mensajes de error procesados en el Administrador
            public System.Collections.Generic.List<string> Mensajes;
            protected System.Xml.XmlDocument xmlMessages;

            public AdminErrores()
            {
                Mensajes = new System.Collections.Generic.List<string>();
                //Carga los mensajes de error desde un recurso incrustado
                xmlMessages = new System.Xml.XmlDocument();
                // The messages file must be embedded as '<assembly simple
                // name>.Xmls.MensajesError.xml', e.g. 'XSDTraductor.Xmls.MensajesError.xml' for an
                // assembly named XSDTraductor. Every XSDAdmin and every TipoEsquema builds an
                // AdminErrores, so each one loads this resource.
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                //obtiene el Namespace del ensamblado para anexar la ruta de la carpeta en la que está contenido
                string prefijoRecursos = asm.FullName.Split(',')[0];
                prefijoRecursos += ".Xmls";
                //se usa el nombre del ensamblado mas el namespace para poder obtener el xml de los mensajes
                xmlMessages.Load(asm.GetManifestResourceStream(prefijoRecursos + ".MensajesError.xml"));
            }
            /// <summary>
            /// Agrega a la lista de errores un nuevo mensaje
            /// </summary>
            /// <param name="numTipoError"></param>
            /// <param name="objeto"></param>
            public void Agregar(int numTipoError, TipoNodo objeto)
            {
                //Envía a obtener el mensaje desde el XML local por su referencia
                System.Xml.XmlNodeList xmlNodeElement = xmlMessages.SelectNodes(string.Format("/messages/message[@id='{0}']", numTipoError.ToString("000")));
                // This overload pads the id to three digits, so 1 becomes '001'. The attribute
                // overload below uses the plain number, '1'. An id with no matching message adds
                // nothing. det receives {0} Nombre and {1} Xpath; with a null objeto it is
                // appended unformatted.
                if (xmlNodeElement.Count != 0)
                {
                    string Mensaje;

                    //Si se indica el tipo de objeto entonces agrega a la cadena los detalles del error
                    if (objeto != null)
                        Mensaje = xmlNodeElement[0].Attributes["msg"].Value + " " +
                                             string.Format(xmlNodeElement[0].Attributes["det"].Value, objeto.Nombre, objeto.Xpath);
                    else
                        Mensaje = xmlNodeElement[0].Attributes["msg"].Value + " " + xmlNodeElement[0].Attributes["det"].Value;

                    Mensajes.Add(Mensaje);
                }
            }

            //Agrega a la lista de errores un nuevo mensaje
            public void Agregar(int numTipoError, TipoAtributo objeto, string valorIncorrecto = "")
            {
                //Envía a obtener el mensaje desde el XML local por su referencia
                System.Xml.XmlNodeList xmlNodeElement = xmlMessages.SelectNodes(string.Format("/messages/message[@id='{0}']", numTipoError.ToString()));
                // The id is used unpadded, e.g. id='7'. det receives {0} Nombre, {1} Xpath and {2}
                // valorIncorrecto. objeto must not be null.
                if (xmlNodeElement.Count != 0)
                {
                    string Mensaje = xmlNodeElement[0].Attributes["msg"].Value + " " +
                                             string.Format(xmlNodeElement[0].Attributes["det"].Value, objeto.Nombre, objeto.Xpath, valorIncorrecto);
                    Mensajes.Add(Mensaje);
                }
            }
        }
        #endregion
    }
}
