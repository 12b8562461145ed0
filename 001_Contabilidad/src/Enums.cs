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

    /// <summary>
    /// Bancos del catálogo del SAT; el valor entero es la clave (se escribe "000"). Las llamadas de
    /// pólizas toman el valor 1 como "sin banco".
    /// </summary>
    public enum Bancos {
        BANAMEX = 2,
        BANCOMEXT = 6,
        BANOBRAS = 9,
        BBVA_BANCOMER = 12,
        SANTANDER = 14,
        BANJERCITO = 19,
        HSBC = 21,
        BAJIO = 30,
        IXE = 32,
        INBURSA = 36,
        INTERACCIONES = 37,
        MIFEL = 42,
        SCOTIABANK = 44,
        BANREGIO = 58,
        INVEX = 59,
        BANSI = 60,
        AFIRME = 62,
        BANORTE = 72,
        THE_ROYAL_BANK = 102,
        AMERICAN_EXPRESS = 103,
        BAMSA = 106,
        TOKYO = 108,
        JP_MORGAN = 110,
        BMONEX = 112,
        VE_POR_MAS = 113,
        ING = 116,
        DEUTSCHE = 124,
        CREDIT_SUISSE = 126,
        AZTECA = 127,
        AUTOFIN = 128,
        BARCLAYS = 129,
        COMPARTAMOS = 130,
        BANCO_FAMSA = 131,
        BMULTIVA = 132,
        ACTINVER = 133,
        WALMART = 134,
        NAFIN = 135,
        INTERBANCO = 136,
        BANCOPPEL = 137,
        ABC_CAPITAL = 137,
        UBS_BANK = 139,
        CONSUBANCO = 140,
        VOLKSWAGEN = 141,
        CIBANCO = 143,
        BBASE = 145,
        BANSEFI = 166,
        HIPOTECARIA_FEDERAL = 167,
        MONEXCB = 600,
        GBM = 601,
        MASARI = 602,
        VALUE = 605,
        ESTRUCTURADORES = 606,
        TIBER = 607,
        VECTOR = 608,
        B_B = 610,
        ACCIVAL = 614,
        MERRILL_LYNCH = 58,
        FINAMEX = 616,
        VALMEX = 617,
        UNICA = 618,
        MAPFRE = 619,
        PROFUTURO = 620,
        CB_ACTINVER = 621,
        OACTIN = 65,
        SKANDIA = 623,
        CBDEUTSCHE = 626,
        ZURICH = 627,
        ZURICHVI = 628,
        SU_CASITA = 629,
        CB_INTERCAM = 630,
        CI_BOLSA = 631,
        BULLTICK_CB = 632,
        STERLING = 633,
        FINCOMUN = 634,
        HDI_SEGUROS = 636,
        ORDER = 638,
        AKALA = 78,
        CB_JPMORGAN = 640,
        REFORMA = 642,
        STP = 646,
        TELECOMM = 647,
        EVERCORE = 648,
        SKANDIA_ = 649,
        SEGMTY = 651,
        ASEA = 652,
        KUSPIT = 653,
        SOFIEXPRESS = 655,
        UNAGRA = 656,
        OPCIONES_EMPRESARIALES_DEL_NOROESTE = 659,
        CLS = 901,
        INDEVAL = 902,
        LIBERTAD = 670,
    }
}
