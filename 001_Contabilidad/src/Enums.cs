namespace Contabilidad
{
    /// <summary>Mes del periodo; el valor entero es el número del mes (se escribe "00").</summary>
    public enum Mes { Enero = 1, Febrero, Marzo, Abril, Mayo, Junio, Julio, Agosto, Septiembre, Octubre, Noviembre, Diciembre }

    /// <summary>Naturaleza de la cuenta; el nombre se escribe en el XML: A = Acreedora, D = Deudora.</summary>
    public enum Natur { A, D }

    /// <summary>Tipo de envío de la balanza; el nombre se escribe en el XML: N = Normal, C = Complementaria.</summary>
    public enum TipoEnvio { N, C }

    /// <summary>Tipo de solicitud de las pólizas; el nombre se escribe en el XML: AF = Acto de Fiscalización,
    /// FC = Fiscalización Compulsa, DE = Devolución, CO = Compensación.</summary>
    public enum TipoSolicitud { AF, FC, DE, CO }

    /// <summary>Métodos de pago del catálogo del SAT; el valor entero es la clave (se escribe "00").</summary>
    public enum metodos_de_pago
    {
        Efectivo = 1, Cheque_nominativo = 2, Transferencia_electronica_de_fondos = 3, Tarjeta_de_credito = 4,
        Monedero_electronico = 5, Dinero_electronico = 6, Tarjetas_digitales = 7, Vales_de_despensa = 8,
        Bienes = 9, Servicio = 10, Por_cuenta_de_tercero = 11, Dacion_en_pago = 12, Pago_por_subrogacion = 13,
        Pago_por_consignacion = 14, Condonacion = 15, Cancelacion = 16, Compensacion = 17, NA = 98, Otros = 99,
    }
}
