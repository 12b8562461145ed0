using System;
using System.Collections.Generic;
using static XSDTraductor.clsObjetos;
using System.IO;
using System.Xml;
using System.Text;
using CFDI_GenCodigo;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Web.Services.Protocols;
namespace CYVEVIK
{
    public partial class GeneraCFDI
    {
        #region Nomina 1.2
        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TotalSueldos">Atributo opcional: Importe total de las percepciones por concepto de Salarios o Sueldos y Conceptos Asimilados a Salarios.</param>
        /// <param name="TotalSeparacionIndemnizacion">Atributo opcional: Importe total de las percepciones que no fueron ingreso para el Empleado.</param>
        /// <param name="TotalJubilacionPensionRetiro">Atributo opcional: Importe total de las percepciones por concepto de Jubilaciones, Pensiones o Haberes de retiro.</param>
        /// <param name="TotalGravado">Tiene una longitud de 15, no requiere decimales.</param>
        /// <param name="TotalExento">Tiene una longitud de 15, no requiere decimales.</param>
        public void agregarNominaPercepciones12(string TotalSueldos, string TotalSeparacionIndemnizacion, string TotalJubilacionPensionRetiro, string TotalGravado, string TotalExento)
        {
            // Once any validation message exists, every later agregar call becomes a no-op. The
            // first error therefore stops the whole payroll build, and later calls report nothing
            // new.
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            Esquema.validarValorAtributo(TotalSueldos, "nomina12:Nomina/nomina12:Percepciones[@TotalSueldos]");
            Esquema.validarValorAtributo(TotalSeparacionIndemnizacion, "nomina12:Nomina/nomina12:Percepciones[@TotalSeparacionIndemnizacion]");
            Esquema.validarValorAtributo(TotalJubilacionPensionRetiro, "nomina12:Nomina/nomina12:Percepciones[@TotalJubilacionPensionRetiro]");
            Esquema.validarValorAtributo(TotalGravado, "nomina12:Nomina/nomina12:Percepciones[@TotalGravado]");
            Esquema.validarValorAtributo(TotalExento, "nomina12:Nomina/nomina12:Percepciones[@TotalExento]");

            // Checked again after validation so no Convert call runs on a value already reported
            // as invalid. Without this check, bad numeric text would throw a FormatException
            // instead of leaving a message.
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Replaces any earlier Percepciones object, so calling this twice discards the totals
            // set before. The list of Percepcion items is held separately and is not cleared.
            Nomina.Percepciones = new NominaPercepciones();
            // An optional total is converted only when present. The matching Specified flag then
            // decides whether the serializer writes the attribute, so an absent total is omitted
            // rather than written as 0.
            if (!string.IsNullOrEmpty(TotalSueldos))
                Nomina.Percepciones.TotalSueldos = string.IsNullOrEmpty(TotalSueldos) ? 0 : Convert.ToDecimal(TotalSueldos);
            Nomina.Percepciones.TotalSueldosSpecified = !string.IsNullOrEmpty(TotalSueldos);
            if (!string.IsNullOrEmpty(TotalSeparacionIndemnizacion))
                Nomina.Percepciones.TotalSeparacionIndemnizacion = string.IsNullOrEmpty(TotalSeparacionIndemnizacion) ? 0 : Convert.ToDecimal(TotalSeparacionIndemnizacion);
            Nomina.Percepciones.TotalSeparacionIndemnizacionSpecified = !string.IsNullOrEmpty(TotalSeparacionIndemnizacion);
            if (!string.IsNullOrEmpty(TotalJubilacionPensionRetiro))
                Nomina.Percepciones.TotalJubilacionPensionRetiro = string.IsNullOrEmpty(TotalJubilacionPensionRetiro) ? 0 : Convert.ToDecimal(TotalJubilacionPensionRetiro);
            Nomina.Percepciones.TotalJubilacionPensionRetiroSpecified = !string.IsNullOrEmpty(TotalJubilacionPensionRetiro);
            // TotalGravado and TotalExento are always converted. Empty or null text becomes 0
            // through Convert.ToDecimal, so both attributes are always present.
            Nomina.Percepciones.TotalGravado = Convert.ToDecimal(TotalGravado);
            Nomina.Percepciones.TotalExento = Convert.ToDecimal(TotalExento);
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones/Percepcion" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TipoPercepcion">Atributo requerido: Clave agrupadora que identifica el concepto para expresar el detalle de percepciones en el caso de pago de nómina. Los valores permitidos se encuentran en el anexo 24.</param>
        /// <param name="Clave">Atributo requerido: Clave utilizada para control interno por parte del patrón o usuario.</param>
        /// <param name="Concepto">Atributo requerido: Concepto utilizado para control interno por parte del patrón o usuario.</param>
        /// <param name="ImporteGravado">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="ImporteExento">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaPercepcionesPercepcion12(string TipoPercepcion, string Clave, string Concepto, string ImporteGravado, string ImporteExento)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            // Percepcion items are only accepted after the Percepciones totals element exists.
            // Calling out of order records a message and blocks every later call.
            if (Nomina.Percepciones == null)
            {
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'Percepcion' primero debe agregar un elemento 'Nomina.Percepciones'.");
                return;
            }
            Esquema.validarValorAtributo(TipoPercepcion, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@TipoPercepcion]");
            Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Clave]");
            Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@Concepto]");
            Esquema.validarValorAtributo(ImporteGravado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteGravado]");
            Esquema.validarValorAtributo(ImporteExento, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion[@ImporteExento]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // The catalogue key is mapped to the enum member named "Item" plus the key, compared
            // case-insensitively. A key with no matching member makes Enum.Parse throw here, after
            // validation has already passed, and the exception is not caught in this method.
            ListaNominaPercepcionesPercepcion.Add(new NominaPercepcionesPercepcion()
            {
                TipoPercepcion = (c_TipoPercepcion)Enum.Parse(typeof(c_TipoPercepcion), "Item" + TipoPercepcion, true),
                Clave = Clave,
                Concepto = Concepto,
                ImporteGravado = Convert.ToDecimal(ImporteGravado),
                ImporteExento = Convert.ToDecimal(ImporteExento)
            });
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones/Percepcion/AccionesOTitulos" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="ValorMercado">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="PrecioAlOtorgarse">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaPercepcionesPercepcionAccionesOTitulos12(string ValorMercado, string PrecioAlOtorgarse)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            // AccionesOTitulos hangs from an existing Percepcion, so at least one must have been
            // added first.
            if (ListaNominaPercepcionesPercepcion.Count == 0)
            {
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'AccionesOTitulos' primero debe agregar un elemento 'NominaPercepcionesPercepcion'.");
                return;
            }
            Esquema.validarValorAtributo(ValorMercado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@ValorMercado]");
            Esquema.validarValorAtributo(PrecioAlOtorgarse, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:AccionesOTitulos[@PrecioAlOtorgarse]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Attaches to the most recently added Percepcion only. Callers must add
            // AccionesOTitulos right after the Percepcion it belongs to, and a second call
            // replaces the first.
            ListaNominaPercepcionesPercepcion[ListaNominaPercepcionesPercepcion.Count - 1].AccionesOTitulos = new NominaPercepcionesPercepcionAccionesOTitulos()
            {
                ValorMercado = Convert.ToDecimal(ValorMercado),
                PrecioAlOtorgarse = Convert.ToDecimal(PrecioAlOtorgarse)
            };
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones/Percepcion/HorasExtra" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="Dias">Se debe representar con números enteros</param>
        /// <param name="TipoHoras">Atributo requerido para precisar el tipo de horas extra pagadas al trabajador. Los valores permitidos se encuentran en el anexo 24.</param>
        /// <param name="HorasExtra">Se debe representar con números enteros</param>
        /// <param name="ImportePagado">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaPercepcionesPercepcionHorasExtra12(string Dias, string TipoHoras, string HorasExtra, string ImportePagado)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            if (ListaNominaPercepcionesPercepcion.Count == 0)
            {
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'HorasExtra' primero debe agregar un elemento 'NominaPercepcionesPercepcion'.");
                return;
            }
            // Captured before validation so the overtime row attaches to the Percepcion that was
            // last at entry. The list is not changed between here and the insert below.
            int i = ListaNominaPercepcionesPercepcion.Count - 1;
            Esquema.validarValorAtributo(Dias, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@Dias]");
            Esquema.validarValorAtributo(TipoHoras, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@TipoHoras]");
            Esquema.validarValorAtributo(HorasExtra, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@HorasExtra]");
            Esquema.validarValorAtributo(ImportePagado, "nomina12:Nomina/nomina12:Percepciones/nomina12:Percepcion/nomina12:HorasExtra[@ImportePagado]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Overtime rows are kept apart from the Percepcion objects, in a dictionary keyed by
            // the index of the Percepcion they belong to. The index is always the last Percepcion
            // added at the time of the call. If items are later removed from or reordered in
            // ListaNominaPercepcionesPercepcion, the keys no longer line up with their Percepcion.
            if (!DiccionarioNominaPercepcionesPercepcionHorasExtra.ContainsKey(i))
                DiccionarioNominaPercepcionesPercepcionHorasExtra.Add(i, new List<NominaPercepcionesPercepcionHorasExtra>());
            DiccionarioNominaPercepcionesPercepcionHorasExtra[i].Add(new NominaPercepcionesPercepcionHorasExtra()
            {
                Dias = Convert.ToInt16(Dias),
                TipoHoras = (c_TipoHoras)Enum.Parse(typeof(c_TipoHoras), "Item" + TipoHoras, true),
                HorasExtra = Convert.ToInt16(HorasExtra),
                ImportePagado = Convert.ToDecimal(ImportePagado)
            });
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones/JubilacionPensionRetiro" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TotalUnaExhibicion">Atributo opcional: Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="TotalParcialidad">Atributo opcional: Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="MontoDiario">Atributo opcional: Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="IngresoAcumulable">Atributo requerido: Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="IngresoNoAcumulable">Atributo requerido: Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaPercepcionesJubilacionPensionRetiro12(string TotalUnaExhibicion, string TotalParcialidad, string MontoDiario, string IngresoAcumulable, string IngresoNoAcumulable)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            if (Nomina.Percepciones == null)
            {
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'JubilacionPensionRetiro' primero debe agregar un elemento 'Nomina.Percepciones'.");
                return;
            }
            Esquema.validarValorAtributo(TotalUnaExhibicion, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@TotalUnaExhibicion]");
            Esquema.validarValorAtributo(TotalParcialidad, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@TotalParcialidad]");
            Esquema.validarValorAtributo(MontoDiario, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@MontoDiario]");
            Esquema.validarValorAtributo(IngresoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@IngresoAcumulable]");
            Esquema.validarValorAtributo(IngresoNoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:JubilacionPensionRetiro[@IngresoNoAcumulable]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Replaces any earlier JubilacionPensionRetiro. The three optional amounts are written
            // only when given, through their Specified flags, while both income amounts are always
            // set.
            Nomina.Percepciones.JubilacionPensionRetiro = new NominaPercepcionesJubilacionPensionRetiro();
            if (!string.IsNullOrEmpty(TotalUnaExhibicion))
                Nomina.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicion = string.IsNullOrEmpty(TotalUnaExhibicion) ? 0 : Convert.ToDecimal(TotalUnaExhibicion);
            Nomina.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicionSpecified = !string.IsNullOrEmpty(TotalUnaExhibicion);
            if (!string.IsNullOrEmpty(TotalParcialidad))
                Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidad = string.IsNullOrEmpty(TotalParcialidad) ? 0 : Convert.ToDecimal(TotalParcialidad);
            Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidadSpecified = !string.IsNullOrEmpty(TotalParcialidad);
            if (!string.IsNullOrEmpty(MontoDiario))
                Nomina.Percepciones.JubilacionPensionRetiro.MontoDiario = string.IsNullOrEmpty(MontoDiario) ? 0 : Convert.ToDecimal(MontoDiario);
            Nomina.Percepciones.JubilacionPensionRetiro.MontoDiarioSpecified = !string.IsNullOrEmpty(MontoDiario);
            Nomina.Percepciones.JubilacionPensionRetiro.IngresoAcumulable = Convert.ToDecimal(IngresoAcumulable);
            Nomina.Percepciones.JubilacionPensionRetiro.IngresoNoAcumulable = Convert.ToDecimal(IngresoNoAcumulable);
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Percepciones/SeparacionIndemnizacion" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TotalPagado">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="NumAñosServicio">Se debe representar con números enteros</param>
        /// <param name="UltimoSueldoMensOrd">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="IngresoAcumulable">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="IngresoNoAcumulable">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaPercepcionesSeparacionIndemnizacion12(string TotalPagado, string NumAñosServicio, string UltimoSueldoMensOrd, string IngresoAcumulable, string IngresoNoAcumulable)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            if (Nomina.Percepciones == null)
            {
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'SeparacionIndemnizacion' primero debe agregar un elemento 'Nomina.Percepciones'.");
                return;
            }
            Esquema.validarValorAtributo(TotalPagado, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@TotalPagado]");
            Esquema.validarValorAtributo(NumAñosServicio, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@NumAñosServicio]");
            Esquema.validarValorAtributo(UltimoSueldoMensOrd, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@UltimoSueldoMensOrd]");
            Esquema.validarValorAtributo(IngresoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@IngresoAcumulable]");
            Esquema.validarValorAtributo(IngresoNoAcumulable, "nomina12:Nomina/nomina12:Percepciones/nomina12:SeparacionIndemnizacion[@IngresoNoAcumulable]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // All five values are converted unconditionally. NumAñosServicio goes through
            // Convert.ToInt16, so text that is not a whole number in the Int16 range throws.
            Nomina.Percepciones.SeparacionIndemnizacion = new NominaPercepcionesSeparacionIndemnizacion();
            Nomina.Percepciones.SeparacionIndemnizacion.TotalPagado = Convert.ToDecimal(TotalPagado);
            Nomina.Percepciones.SeparacionIndemnizacion.NumAñosServicio = Convert.ToInt16(NumAñosServicio);
            Nomina.Percepciones.SeparacionIndemnizacion.UltimoSueldoMensOrd = Convert.ToDecimal(UltimoSueldoMensOrd);
            Nomina.Percepciones.SeparacionIndemnizacion.IngresoAcumulable = Convert.ToDecimal(IngresoAcumulable);
            Nomina.Percepciones.SeparacionIndemnizacion.IngresoNoAcumulable = Convert.ToDecimal(IngresoNoAcumulable);
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Deducciones" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TotalOtrasDeducciones">Atributo opcional: Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="TotalImpuestosRetenidos">Atributo opcional: Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaDeducciones12(string TotalOtrasDeducciones, string TotalImpuestosRetenidos)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(TotalOtrasDeducciones, "nomina12:Nomina/nomina12:Deducciones[@TotalOtrasDeducciones]");
            Esquema.validarValorAtributo(TotalImpuestosRetenidos, "nomina12:Nomina/nomina12:Deducciones[@TotalImpuestosRetenidos]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Replaces any earlier Deducciones object. Both totals are optional and are written
            // only when non-empty.
            Nomina.Deducciones = new NominaDeducciones();
            if (!string.IsNullOrEmpty(TotalOtrasDeducciones))
                Nomina.Deducciones.TotalOtrasDeducciones = string.IsNullOrEmpty(TotalOtrasDeducciones) ? 0 : Convert.ToDecimal(TotalOtrasDeducciones);
            Nomina.Deducciones.TotalOtrasDeduccionesSpecified = !string.IsNullOrEmpty(TotalOtrasDeducciones);
            if (!string.IsNullOrEmpty(TotalImpuestosRetenidos))
                Nomina.Deducciones.TotalImpuestosRetenidos = string.IsNullOrEmpty(TotalImpuestosRetenidos) ? 0 : Convert.ToDecimal(TotalImpuestosRetenidos);
            Nomina.Deducciones.TotalImpuestosRetenidosSpecified = !string.IsNullOrEmpty(TotalImpuestosRetenidos);
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Deducciones/Deduccion" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TipoDeduccion">Atributo requerido: Clave de agrupacion SAT que identifica el concepto para expresar el detalle de las diferentes deducciones en el caso de pago de nómina. Los valores permitidos se encuentran en el anexo 24.</param>
        /// <param name="Clave">Atributo requerido: Clave utilizada para control interno por parte del patrón o usuario.</param>
        /// <param name="Concepto">Atributo requerido: Concepto utilizado para control interno por parte del patrón o usuario.</param>
        /// <param name="Importe">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaDeduccionesDeduccion12(string TipoDeduccion, string Clave, string Concepto, string Importe)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            // A Deduccion needs the Deducciones element first. Unlike Percepcion, OtroPago has no
            // such parent check below.
            if (Nomina.Deducciones == null)
            {
                Esquema.Errores.Mensajes.Add("Antes de agregar un elemento 'Deduccion' primero debe agregar un elemento 'Nomina.Deducciones'.");
                return;
            }
            Esquema.validarValorAtributo(TipoDeduccion, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@TipoDeduccion]");
            Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Clave]");
            Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Concepto]");
            Esquema.validarValorAtributo(Importe, "nomina12:Nomina/nomina12:Deducciones/nomina12:Deduccion[@Importe]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            ListaNominaDeduccionesDeduccion.Add(new NominaDeduccionesDeduccion()
            {
                TipoDeduccion = (c_TipoDeduccion)Enum.Parse(typeof(c_TipoDeduccion), "Item" + TipoDeduccion, true),
                Clave = Clave,
                Concepto = Concepto,
                Importe = Convert.ToDecimal(Importe)
            });
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/OtrosPagos/OtroPago" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="TipoOtroPago">Atributo requerido: Clave y descripción de la clave agrupadora que identifica el concepto para expresar el detalle de otros pagos en el caso de pago de nómina. Los valores permitidos se encuentran en el anexo 24.</param>
        /// <param name="Clave">Atributo requerido: Clave utilizada para control interno por parte del patrón o usuario.</param>
        /// <param name="Concepto">Atributo requerido: Concepto utilizado para control interno por parte del patrón o usuario.</param>
        /// <param name="Importe">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaOtrosPagosOtroPago12(string TipoOtroPago, string Clave, string Concepto, string Importe)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            Esquema.validarValorAtributo(TipoOtroPago, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@TipoOtroPago]");
            Esquema.validarValorAtributo(Clave, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Clave]");
            Esquema.validarValorAtributo(Concepto, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Concepto]");
            Esquema.validarValorAtributo(Importe, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago[@Importe]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            ListaNominaOtroPago.Add(new NominaOtroPago()
            {
                TipoOtroPago = (c_TipoOtroPago)Enum.Parse(typeof(c_TipoOtroPago), "Item" + TipoOtroPago, true),
                Clave = Clave,
                Concepto = Concepto,
                Importe = Convert.ToDecimal(Importe)
            });
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/OtrosPagos/OtroPago/SubsidioAlEmpleo" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="SubsidioCausado">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaOtrosPagosOtroPagoSubsidioAlEmpleo12(string SubsidioCausado)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            if (ListaNominaOtroPago.Count == 0)
            {
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'SubsidioAlEmpleo' primero debe agregar un elemento 'NominaOtroPago'.");
                return;
            }
            Esquema.validarValorAtributo(SubsidioCausado, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:SubsidioAlEmpleo[@SubsidioCausado]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Always attaches to the last OtroPago added, and replaces any SubsidioAlEmpleo
            // already on it. The call must therefore follow the OtroPago it belongs to.
            ListaNominaOtroPago[ListaNominaOtroPago.Count - 1].SubsidioAlEmpleo = new NominaOtroPagoSubsidioAlEmpleo()
            {
                SubsidioCausado = Convert.ToDecimal(SubsidioCausado)
            };
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/OtrosPagos/OtroPago/CompensacionSaldosAFavor" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="SaldoAFavor">Tiene una longitud de 15, no requiere decimales</param>
        /// <param name="Año">Se debe representar con números enteros</param>
        /// <param name="RemanenteSalFav">Tiene una longitud de 15, no requiere decimales</param>
        public void agregarNominaOtrosPagosOtroPagoCompensacionSaldosAFavor12(string SaldoAFavor, string Año, string RemanenteSalFav)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            if (ListaNominaOtroPago.Count == 0)
            {
                Esquema.Errores.Mensajes.Add("Para agregar un elemento 'CompensacionSaldosAFavor' primero debe agregar un elemento 'NominaOtroPago'.");
                return;
            }
            Esquema.validarValorAtributo(SaldoAFavor, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@SaldoAFavor]");
            Esquema.validarValorAtributo(Año, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@Año]");
            Esquema.validarValorAtributo(RemanenteSalFav, "nomina12:Nomina/nomina12:OtrosPagos/nomina12:OtroPago/nomina12:CompensacionSaldosAFavor[@RemanenteSalFav]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // Same rule as SubsidioAlEmpleo: it goes onto the last OtroPago and overwrites an
            // earlier CompensacionSaldosAFavor on that item.
            ListaNominaOtroPago[ListaNominaOtroPago.Count - 1].CompensacionSaldosAFavor = new NominaOtroPagoCompensacionSaldosAFavor()
            {
                SaldoAFavor = Convert.ToDecimal(SaldoAFavor),
                Año = Convert.ToInt16(Año),
                RemanenteSalFav = Convert.ToDecimal(RemanenteSalFav)
            };
        }

        /// <summary>
        /// Función que agrega el elemento "Nomina/Incapacidades/Incapacidad" a la lista de elementos a incluir en el CFDI
        /// </summary>
        /// <param name="DiasIncapacidad">Se debe representar con números enteros</param>
        /// <param name="TipoIncapacidad">Atributo requerido: Clave y descripción de la clave agrupadora que identifica el tipo de incapacidad. Los valores permitidos se encuentran en el anexo 24.</param>
        /// <param name="ImporteMonetario">Atributo opcional: Permite registrar el monto diario que se le paga a un trabajador por concepto de la incapacidad al que tenga derecho conforme a lo dispuesto en la Ley del Seguro Social. Tiene una longitud de 15, no requiere decimales.</param>
        public void agregarNominaIncapacidadesIncapacidad12(string DiasIncapacidad, string TipoIncapacidad, string ImporteMonetario)
        {
            if (Esquema.Errores.Mensajes.Count > 0)
                return;
            Esquema.validarValorAtributo(DiasIncapacidad, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@DiasIncapacidad]");
            Esquema.validarValorAtributo(TipoIncapacidad, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@TipoIncapacidad]");
            Esquema.validarValorAtributo(ImporteMonetario, "nomina12:Nomina/nomina12:Incapacidades/nomina12:Incapacidad[@ImporteMonetario]");

            if (Esquema.Errores.Mensajes.Count > 0)
                return;

            // An empty ImporteMonetario stores 0 with Specified false, so the attribute is left
            // out instead of written as 0.
            ListaNominaIncapacidad.Add(new NominaIncapacidad()
            {
                DiasIncapacidad = Convert.ToInt16(DiasIncapacidad),
                TipoIncapacidad = (c_TipoIncapacidad)Enum.Parse(typeof(c_TipoIncapacidad), "Item" + TipoIncapacidad, true),
                ImporteMonetario = string.IsNullOrEmpty(ImporteMonetario) ? 0 : Convert.ToDecimal(ImporteMonetario),
                ImporteMonetarioSpecified = !string.IsNullOrEmpty(ImporteMonetario)
            });
        }
        /// <summary>
        /// Función que calcula la Antigüedad a partir de la fecha de inicio de relación laboral y la fecha de finalización de pago
        /// </summary>
        /// <param name="FechaInicioRelLab">Fecha de inicio de relación laboral</param>
        /// <param name="FechaFinPago">Fecha de final de pago</param>
        /// <param name="Antiguedad">Semanas: 0.5W | Meses y Días: 1M10D | Años, Meses y Días: 13Y7M15D | Años, Meses, Días y Semanas: 50Y2M1D3W</param>
        /// <returns>Antigüedad en formato ISO8601: P50Y2M1D3W</returns>
        public string CalcularAntiguedad(string FechaInicioRelLab, string FechaFinPago, string Antiguedad)
        {
            // All three arguments must be non-empty. An empty value for any of them returns ""
            // before any date parsing. DateTime.Parse uses the current culture, so the date
            // strings must match it.
            if (string.IsNullOrEmpty(Antiguedad) || string.IsNullOrEmpty(FechaInicioRelLab) || string.IsNullOrEmpty(FechaFinPago))
                return "";
            try
            {
                String result = "P";
                DateTime tempFechaInicioRelLab = DateTime.Parse(FechaInicioRelLab);
                DateTime tempFechaFinPago = DateTime.Parse(FechaFinPago);

                // Any "W" anywhere in the Antiguedad pattern selects the weeks-only form.
                // Otherwise the years/months/days form is produced, and the caller's pattern is
                // used only as a switch, never copied into the result.
                if (Antiguedad.Contains("W"))
                {
                    // The +1 counts both the start and the end day. For example, 2024-01-01 to
                    // 2024-01-14 is a difference of 13 days, which becomes 14, gives Floor(14/7) =
                    // 2 and returns "P2W". Partial weeks are always dropped, so 13 counted days
                    // give "P1W".
                    double totalDias = (tempFechaFinPago - tempFechaInicioRelLab).TotalDays + 1;
                    double semanas = Math.Floor((totalDias / 7));
                    result += semanas.ToString() + "W";
                }
                else
                {
                    // para que incluya el día inicial
                    tempFechaFinPago = tempFechaFinPago.AddDays(1);
                    // Calculamos la diferencia de años
                    int years = tempFechaFinPago.Year - tempFechaInicioRelLab.Year;
                    // Nos aseguramos de que la fecha de inicio es menor que la de finalizacion
                    if (tempFechaInicioRelLab.AddYears(years) > tempFechaFinPago)
                        years--;
                    // Calculamos nueva fecha de inicio
                    tempFechaInicioRelLab = tempFechaInicioRelLab.AddYears(years);
                    // Calculamos la diferencia de meses
                    int months = tempFechaFinPago.Month - tempFechaInicioRelLab.Month;

                    // Si son iguales --> diferencia de meses = 0
                    if (months == 0)
                    {
                        // Si son iguales --> diferencia de meses = 0, llegado este punto se debe a que el empleado ha entrado y salido ese mismo mes,
                        // pero con años distintos
                        if (tempFechaInicioRelLab.Year < tempFechaFinPago.Year)
                        {
                            // Si la fecha de inicio que hemos calculado al sumar los años es posterior a la fecha final...
                            if (tempFechaFinPago <= tempFechaInicioRelLab)
                            {
                                // Entonces se aproximan los meses "de más" a años
                                months = 12;
                                // En caso de tener al menos un año antes de aproximar, se le resta uno, para no generar un año con 12 meses
                                if (years > 0)
                                {
                                    // Takes back the year that the twelve months now stand for,
                                    // moving the start date back with it. Without this the result
                                    // would count that year twice.
                                    years--;
                                    tempFechaInicioRelLab = tempFechaInicioRelLab.AddYears(-1);
                                }
                            }
                            // El empleado lleva al menos un mes trabajando
                            else
                                months--;
                        }
                    }
                    // La diferencia de meses en este caso es negativa 
                    // Esto es así debido a que el empleado esta o ha estado trabajando en distintos años y a menos de un año completo
                    if (months < 0)
                        months += 12;

                    // Nos aseguramos de que la fecha de inicio + el número de meses nos sitúa con una fecha menor que la actual
                    if (tempFechaInicioRelLab.AddMonths(months) > tempFechaFinPago)
                        months--;

                    // se calcula la nueva fecha de inicio con los años y meses
                    tempFechaInicioRelLab = tempFechaInicioRelLab.AddMonths(months);

                    // Si hay años completos y ningún mes, un año se expresa como 12 meses
                    if (years > 0 && months == 0)
                    {
                        // A whole number of years with no leftover months is written as 12 months
                        // of the year before. For example, 2020-03-01 to 2021-02-28 becomes end
                        // 2021-03-01, years 1 and months 0. It is then rewritten as years 0,
                        // months 12, days 0, giving "P12M0D" instead of "P1Y0D".
                        years--;
                        months = 12;
                    }

                    // Ahora para finalizar, así con los días restantes
                    int daysLeft = Convert.ToInt16((tempFechaFinPago - tempFechaInicioRelLab).Days);
                    // Años
                    if (years > 0)
                        result += years.ToString() + "Y";
                    // Meses
                    if (months > 0)
                        result += months.ToString() + "M";
                    // Días restantes
                    result += daysLeft.ToString() + "D";
                }
                // Reached only when both dates parsed. Any exception above (an unparsable date,
                // for instance) is swallowed by the empty catch, so the caller gets its own
                // Antiguedad string back unchanged rather than an error.
                Antiguedad = result;
            }
            catch { }
            // Returns "" only when an input is empty. Otherwise it returns either the computed ISO
            // 8601 duration or, on failure, the unmodified Antiguedad argument. Callers cannot
            // tell success from failure by emptiness alone.
            return Antiguedad;
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Último código de error
        /// </summary>
        public int CodigoError
        {
            get { return _codigoError; }
        }
        /// <summary>
        /// Último mensaje de error
        /// </summary>
        public string MensajeError
        {
            get { return _mensajeError; }
        }
        /// <summary>
        /// Xml generado con la última operación
        /// </summary>
        public string Xml
        {
            get { return _xml; }
        }
        /// <summary>
        /// Xml fiscal obtenido del último timbrado exitoso.
        /// </summary>
        public string XmlTimbrado
        {
            get { return _xmlTimbrado; }
        }
        /// <summary>
        /// Establece el número de decimales a aplicar en el atributo Total del comprobante.
        /// </summary>
        public int Decimales
        {
            set
            {
                // Values outside 2 to 6 are ignored without any error, and the previously set
                // number of decimals stays in force. This setter has no getter, so callers cannot
                // read back which value was kept.
                if (value >= 2 && value <= 6)
                {
                    _decimales = value;
                }
            }
        }
        /// <summary>
        /// Obtiene o establece la cadena original: Cadena de texto, donde el inicio 
        /// será obtenido en el webservice y el final será calculado por el SAT.
        /// </summary>
        public string CadenaOriginal
        {
            get { return _cadenaOriginal; }
            set { _cadenaOriginal = value; }
        }
        /// <summary>
        /// Obtiene la cadena original del comprobante fiscal digital por internet.
        /// </summary> 
        public string CadenaTimbre
        {
            get { return _cadenaTimbre; }
        }
        /// <summary>
        /// Obtiene el sello que diferencia entre los emisores que poseen el mismo certificado.
        /// </summary> 
        public string SelloEmisor
        {
            get { return _sello; }
        }
        /// <summary>
        /// Estructura que contiene la respuesta SOAP del webservice de cancelación.
        /// </summary>
        public WSGeneraCFDI.StructCancel structCancelacion
        {
            get { return _cancelacion; }
        }
        /// <summary>
        /// Obtiene la serie del comprobante.
        /// </summary>
        public string Serie
        {
            get { return _serie; }
        }
        /// <summary>
        /// Obtiene el folio del comprobante.
        /// </summary>
        public string Folio
        {
            get { return _folio; }
        }
        /// <summary>
        /// Obtiene la fecha de emisión del comprobante, en un formato aceptado por la base de datos: yyyy-MM-ddTHH:mm:ss
        /// </summary>
        public string FechaEmision
        {
            get { return _fechaEmision; }
        }
        /// <summary>
        /// Folio de la factura fiscal
        /// </summary>
        public string UUID
        {
            get { return _uuid; }
        }
        /// <summary>
        /// Obtiene la fecha de timbrado del comprobante.
        /// </summary>
        public string FechaTimbrado
        {
            get { return _fechaTimbrado; }
        }
        /// <summary>
        /// Obtiene el número de certificado del PAC.
        /// </summary>
        public string NoCertificadoPac
        {
            get { return _noCertificadoPac; }
        }
        /// <summary>
        /// Número de certificado del CSD (CFDI_Emisor_NoCertificado)
        /// </summary>
        public string NoCertificado
        {
            get { return _noCert; }
        }
        /// <summary>
        /// Certificado en Base64
        /// </summary>
        public string Certificado
        {
            get { return _base64Cert; }
        }
        /// <summary>
        /// Sello de la factura fiscal
        /// </summary>
        public string SelloCfdi
        {
            get { return _sello; }
        }
        /// <summary>
        /// Sello del SAT de la factura fiscal
        /// </summary>
        public string SelloSat
        {
            get { return _selloSat; }
        }
        /// <summary>
        /// Obtiene el Correo en donde se envía la/las factura(s).
        /// </summary>
        public string Correo
        {
            get { return _correo; }
        }
        /// <summary>
        /// Obtiene el tipo de Comprobante que se generó. Verdadero = Nómina ó Falso = CFDI. Si se agregó la nomina al 
        /// comprobante, entonces va ser tipo Nomina, sino será un CFDI.
        /// </summary>
        public bool EsNomina
        {
            get { return _agregadoNomina12; }
        }
        /// <summary>
        /// Obtiene el nombre completo de la persona a la que se le facturó.
        /// </summary>
        public string NombreReceptor
        {
            get { return _nombreReceptor; }
        }
        /// <summary>
        /// Obtiene o establece el usuario de PayPal en donde se envían los datos ZIP del comprobante.
        /// </summary>
        public string UsuarioPayPal
        {
            get { return _usuarioPayPal; }
            set { _usuarioPayPal = value; }
        }
        #endregion

        #region Métodos Públicos
        /// <summary>
        ///  Función que agrega el certificado de llave pública para el comprobante
        /// </summary>
        /// <param name="certificadoBase64">Certificado en formato base 64</param>

        public void agregarCertificadoBase64(string certificadoBase64)
        {
            // Only the exact empty string is rejected here. A null certificate goes on to
            // validaCertificado.
            if (certificadoBase64 == "")
            {
                _codigoError = 110;
                _mensajeError = "Faltan parámetros en el Certificado: No se ha agregado el certificado";
            }
            else
            {
                validaCertificado(certificadoBase64);

                // Any error message left by validaCertificado clears the stored certificate.
                // agregarComprobante33 then refuses to start with code 311.
                if (_mensajeError != "")
                {
                    _base64Cert = "";
                }
            }
        }
        /// <summary>
        /// Función que agrega el certificado de llave pública al comprobante, se usa si los certificados están en disco.
        /// </summary>
        /// <param name="rutaCer">Ruta del archivo .cer a una dirección accesible para utilizar su contenido</param>
        public void agregarCertificado(string rutaCer)
        {
            // A missing file stops here with code 511 before any read is attempted. Read failures
            // are reported separately as 503.
            if (!File.Exists(rutaCer))
            {
                _codigoError = 511;
                _mensajeError = "La ruta del certificado no existe";
                return;
            }

            string b64_cer;
            try
            {
                byte[] cer = File.ReadAllBytes(rutaCer);
                b64_cer = Convert.ToBase64String(cer);

            }
            catch (Exception ex)
            {
                _codigoError = 503;
                _mensajeError = "Error al leer el certificado: " + ex.Message;
                return;
            }

            agregarCertificadoBase64(b64_cer);
        }

        /// <summary>
        /// Inicia nuevo comprobante CFDI 3.3
        /// </summary>
        /// <param name="Serie">Serie del comprobante: Cadena de texto que representa la serie para control interno del contribuyente. Atributo opcional.</param>
        /// <param name="Folio">Folio del comprobante: Cadena de texto que sirve para control interno del contribuyente. Atributo opcional.</param>
        /// <param name="Fecha">Fecha del comprobante: Fecha y de emisión del comprobante fiscal en formato yyyy-MM-ddTHH:mm:ss degún el huso horario de la zona donde se expide.</param>
        /// <param name="FormaDePago">Atributo opcional: Una sola forma de pago y registrar el complemento de pagos, sólo se usa este método cuando las "PUE" pagos en una sola exhibición. Catálogo c_FormaPago</param>
        /// <param name="CondicionesDePago">Descripción de las condiciones de pago, o número de cuenta, no pasa validación por parte del SAT</param>
        /// <param name="SubTotal">Importe de Subtotal del comprobante: Importe total de los conceptos cobrados, sin incluir impuestos, y sin deducir los descuentos aplicables.</param>
        /// <param name="Descuento">El atributo Descuento tendrá un valor mayor a cero cuando existan importes de Descuento expresados en algún Concepto. Cuando sea cero no se deberá mostrar.</param>
        /// <param name="Moneda">Moneda: Clave alfabética de la moneda utilizada para expresar los importes enlos conceptos y totales del comprobante. Catálogo: c_Moneda</param>
        /// <param name="TipoCambio">Atributo condicional: Requerido cuando se registre un valor diferente a MXN en el atributo Moneda. 
        /// Tipo de cambio aplicable: Tipo de cambio correspondiente a la moneda registrada en el campo Moneda.</param>
        /// <param name="Total">Importe de Total del comprobante: Para los CFDI de tipo Ingreso, será el resultado de subtotal menos el total de descuentos más total de impuestos trasladados menos el total de impuestos retenidos. Para los CFDI de tipo Egreso, el resultado de subtotal menos el total de descuentos más total de impuestos trasladados menos el total de impuestos retenidos. Para los CFDI de tipo Traslado en caso de existir este tipo de CFDI, no se debe inlcuir este atributo.</param>
        /// <param name="TipoDeComprobante">TipoDeComprobante: Clave que define el uso del comprobante fiscal: "I" o "E".</param>
        /// <param name="MetodoPago">Atributo condicional: Una sola forma de pago y registrar el complemento de pagos, el método de pago es requerido cuando se registre Tipo de comprobante con valor = "Ingreso" Catálogo c_MetodoPago</param>
        /// <param name="LugarExpedicion">LugarExpedicion: Código postal del lugar de expedición del comprobante (domicilio de la matriz o de la sucursal).</param>
        public void agregarComprobante33(
            string Serie,
            string Folio,
            string Fecha,
            string FormaDePago,
            string CondicionesDePago,
            double SubTotal,
            double Descuento,
            string Moneda,
            string TipoCambio,
            double Total,
            string TipoDeComprobante,
            string MetodoPago,
            string LugarExpedicion,
            string Confirmacion)
        {
            // Any earlier error, including one left from the certificate step, makes this call do
            // nothing. The message is not cleared here, so a new comprobante cannot start until
            // that error state is reset.
            if (_mensajeError != "")
            {
                return;
            }

            if (_base64Cert == "")
            {
                _codigoError = 311;
                _mensajeError = "Debe agregar un certificado válido para continuar: " + _mensajeError;
                return;
            }

            _serie = Serie;
            _folio = Folio;
            _fechaEmision = Fecha;

            // Each call starts a new stream and writer. Anything written by an earlier comprobante
            // on this instance is dropped.
            _memory = new MemoryStream();
            _xmlWrite = new XmlTextWriter(_memory, new UTF8Encoding(false));
            _xmlWrite.Formatting = Formatting.Indented;

            // Written as a processing instruction so the declaration text is fixed: single quotes,
            // with a space after each '='.
            _xmlWrite.WriteProcessingInstruction("xml", "version= '1.0' encoding= 'UTF-8'");
            _xmlWrite.WriteStartElement("cfdi:Comprobante");
            _xmlWrite.WriteAttributeString("xmlns:cfdi", "http://www.sat.gob.mx/cfd/3");
            _xmlWrite.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            _xmlWrite.WriteAttributeString("xsi:schemaLocation", "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd");
            _xmlWrite.WriteAttributeString("Version", "3.3");

            // Atributo opcional
            if (Serie.Trim() != "")
                _xmlWrite.WriteAttributeString("Serie", Serie);

            // Atributo opcional
            if (Folio.Trim() != "")
                _xmlWrite.WriteAttributeString("Folio", Folio);

            _xmlWrite.WriteAttributeString("Fecha", Fecha);
            // Sello is written empty at this stage and NoCertificado comes from the loaded
            // certificate. Attribute order here is the order in the output XML.
            _xmlWrite.WriteAttributeString("Sello", "");

            // Atributo opcional
            if (FormaDePago != "")
                _xmlWrite.WriteAttributeString("FormaPago", FormaDePago);

            _xmlWrite.WriteAttributeString("NoCertificado", _noCert);
            _xmlWrite.WriteAttributeString("Certificado", _base64Cert);

            // Atributo opcional
            if (CondicionesDePago.Trim() != "" && CondicionesDePago != " ")
                _xmlWrite.WriteAttributeString("CondicionesDePago", CondicionesDePago);

            // For TipoDeComprobante "P" the SubTotal and Total are forced to "0" whatever amounts
            // are passed. All other types are formatted with the configured number of decimals.
            if (TipoDeComprobante == "P")
                _xmlWrite.WriteAttributeString("SubTotal", "0");
            else
                _xmlWrite.WriteAttributeString("SubTotal", FormatoNumero(SubTotal, _decimales));

            // Descuento is omitted when it is exactly zero. Any other value, including a negative
            // one, is written.
            if (Descuento != 0)
                _xmlWrite.WriteAttributeString("Descuento", FormatoNumero(Descuento, _decimales));

            _xmlWrite.WriteAttributeString("Moneda", Moneda);

            // Atributo condicional
            if (TipoCambio.Trim() != "")
                _xmlWrite.WriteAttributeString("TipoCambio", TipoCambio);

            if (TipoDeComprobante == "P")
                _xmlWrite.WriteAttributeString("Total", "0");
            else
                _xmlWrite.WriteAttributeString("Total", FormatoNumero(Total, _decimales));

            _xmlWrite.WriteAttributeString("TipoDeComprobante", TipoDeComprobante);

            // Atributo condicional
            if (MetodoPago != "")
                _xmlWrite.WriteAttributeString("MetodoPago", MetodoPago);

            _xmlWrite.WriteAttributeString("LugarExpedicion", LugarExpedicion);

            if (Confirmacion != "")
                _xmlWrite.WriteAttributeString("Confirmacion", Confirmacion);
            // _nodoAnterior drives the sequence checks of the following agregar methods.
            // CfdiRelacionados is accepted only directly after this point.
            _nodoAnterior = "Comprobante";
        }

        /// <summary>
        /// Inicia la sección para agregar el elemento (padre) "CfdiRelacionados"
        /// </summary>
        /// <param name="TipoRelacion">Clave de la relación del CFDI: Catálogo de los tipos de relación entre dos CFDI c_TipoRelacion</param>
        public void agregarCfdiRelacionados(string TipoRelacion)
        {
            if (_mensajeError != "")
                return;
            // CfdiRelacionados must come straight after Comprobante. Any other node in between
            // gives error 512.
            if (_nodoAnterior != "Comprobante")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: Este nodo sólo va debajo de Comprobante";
                return;
            }
            // The CfdiRelacionados element is left open so that CfdiRelacionado children nest
            // inside it. It is not closed in this method.
            _xmlWrite.WriteStartElement("cfdi:CfdiRelacionados");
            _xmlWrite.WriteAttributeString("TipoRelacion", TipoRelacion);
            _nodoAnterior = "CfdiRelacionados";
        }
        /// <summary>
        /// Agrega el elemento (hijo) "CfdiRelacionado"
        /// </summary>
        /// <param name="UUID">UUID del CFDI relacionado al presente comprobante</param>
        public void agregarCfdiRelacionado(string UUID)
        {
            if (_mensajeError != "")
                return;
            // Accepts the first child right after CfdiRelacionados and further children after each
            // other. This allows several related UUIDs in a row.
            if(_nodoAnterior != "CfdiRelacionados" && _nodoAnterior != "CfdiRelacionado")
            {
                _codigoError = 512;
                _mensajeError = "Error de secuencia: Este nodo sólo va debajo del nodo CfdiRelacionados o de otro nodo CfdiRelacionado";
                return;
            }
            if(UUID == "")
            {
                _codigoError = 101;
                _mensajeError = "Faltan Parámetros nodo CfdiRelacionado: El UUID está vacío";
                return;
            }
            // An empty UUID (101) and a malformed one (201) get different codes. Both are checked
            // before anything is written.
            if(!uuidValido(UUID))
            {
                _codigoError = 201;
                _mensajeError = "Parámetros incorrectos nodo CfdiRelacionado: El UUID no es válido";
                return;
            }

            _xmlWrite.WriteStartElement("cfdi:CfdiRelacionado");
            _xmlWrite.WriteAttributeString("UUID", UUID);
            // Each CfdiRelacionado is closed at once, while the parent stays open for more
            // siblings.
            _xmlWrite.WriteEndElement();
            _nodoAnterior = "CfdiRelacionado";
        }
#endregion
    }
}
