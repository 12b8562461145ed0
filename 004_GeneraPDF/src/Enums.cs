/*
 * Declares the integer codes used by the PDF generator: one enum maps bank names to fixed numeric
 * identifiers, one lists tax kinds, and one marks a tax as trasladado or retenido. Every member
 * has an explicit value, so casting to int, as in the example, yields that exact code.
 */
namespace GeneraPDF {
    ///
    /// <example>
    /// Bancos banco;
    /// banco = Bancos.BANAMEX;
    /// int id_banco_pcs = (int)banco;
    /// </example>
    public enum Bancos {
        /// <summary>
        /// Codes have gaps, and casting an int that matches no member still compiles and gives an
        /// unnamed Bancos value rather than an error, so Enum.IsDefined is needed to validate
        /// incoming codes.
        /// </summary>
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
        ABC_CAPITAL = 138,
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
        MERRILL_LYNCH = 615,
        FINAMEX = 616,
        VALMEX = 617,
        UNICA = 618,
        MAPFRE = 619,
        PROFUTURO = 620,
        CB_ACTINVER = 621,
        OACTIN = 622,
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
        ORDER = 637,
        AKALA = 638,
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
        /// <summary>
        /// This member is declared after larger values, so declaration order is not numeric order;
        /// Enum.GetValues returns members sorted by value, which places this one before the
        /// 900-range codes.
        /// </summary>
        LIBERTAD = 670,
    }

    /// <summary>
    /// Numbering starts at 1, so default(Impuesto), which is 0, matches no member.
    /// </summary>
    public enum Impuesto {
        IVA = 1,
        IEPS = 2,
        ISR = 3,
    }

    /// <summary>
    /// The same holds here: an uninitialized tipo_impuesto is 0, which is neither trasladado nor
    /// retenido.
    /// </summary>
    public enum tipo_impuesto {
        trasladado = 1,
        retenido = 2,
    }
}
