/*
 * Declares, on the shared DataSet dtsCFD, the empty tables and typed columns for each optional
 * invoice complement, so that other code can fill rows and read them by table and column name.
 * Each Configura method adds one or more tables. The larger complements (fuel statement, SPEI,
 * notaries, airlines) have a parent method that adds its own table and then calls helpers for its
 * child tables. Only schema is built here: no rows, keys, constraints or relations.
 * DataTableCollection.Add throws DuplicateNameException for a name already in the set, so each
 * method can run only once per DataSet instance.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CrystalDecisions.CrystalReports.Engine;
using System.Data.OleDb;


namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {
        /// <summary>
        /// Adds the "Parte" table, one row per item, with the quantity and money columns typed as
        /// double and the text fields as strings.
        /// </summary>
        private void ConfiguraParte_CuentaDeTerceros()
        {
            // The string literal is both the table's name and the key used by every later lookup.
            // It is repeated on each line below, so a rename must change every occurrence or the
            // indexer returns null and Columns.Add fails.
            dtsCFD.Tables.Add("Parte");
            // Values set in double columns are converted to Double on assignment. Text that cannot
            // be parsed throws ArgumentException when written to a row, and DBNull is accepted
            // because AllowDBNull defaults to true.
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("unidad", typeof(String)));
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("noIdentificacion", typeof(String)));
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("descripcion", typeof(String)));
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["Parte"].Columns.Add(new DataColumn("importe", typeof(double)));
        }
        /// <summary>
        /// Adds a one-column table. The "numero" value is stored as text, so leading zeros or
        /// non-digit characters are kept as given.
        /// </summary>
        private void ConfiguraCuentaPredialTerceros()
        {
            dtsCFD.Tables.Add("CuentaPredialTerceros");
            dtsCFD.Tables["CuentaPredialTerceros"].Columns.Add(new DataColumn("numero", typeof(String)));
        }
        /// <summary>
        /// Withheld taxes get one row per tax: the tax name as text and the amount as double, with
        /// no rate column, unlike the "Traslado" table.
        /// </summary>
        private void ConfiguraImpuestoRetenido()
        {
            dtsCFD.Tables.Add("Retencion");
            dtsCFD.Tables["Retencion"].Columns.Add(new DataColumn("impuesto", typeof(string)));
            dtsCFD.Tables["Retencion"].Columns.Add(new DataColumn("importe", typeof(double)));
        }

        /// <summary>
        /// Transferred taxes add a double "tasa" column between name and amount. A rate written as
        /// text such as "0.16" is converted to 0.16 on assignment.
        /// </summary>
        private void ConfiguraImpuestoTrasladado()
        {
            dtsCFD.Tables.Add("Traslado");
            dtsCFD.Tables["Traslado"].Columns.Add(new DataColumn("impuesto", typeof(string)));
            dtsCFD.Tables["Traslado"].Columns.Add(new DataColumn("tasa", typeof(double)));
            dtsCFD.Tables["Traslado"].Columns.Add(new DataColumn("importe", typeof(double)));
        }

        /// <summary>
        /// Builds the fuel statement complement: a header table with account data and totals,
        /// followed by its concept and tax child tables.
        /// </summary>
        private void ConfiguraEstadoDeCuentaCombustible()
        {
            dtsCFD.Tables.Add("EstadoDeCuentaCombustible");
            dtsCFD.Tables["EstadoDeCuentaCombustible"].Columns.Add(new DataColumn("tipoOperacion", typeof(string)));
            dtsCFD.Tables["EstadoDeCuentaCombustible"].Columns.Add(new DataColumn("numeroDeCuenta", typeof(string)));
            dtsCFD.Tables["EstadoDeCuentaCombustible"].Columns.Add(new DataColumn("subTotal", typeof(double)));
            dtsCFD.Tables["EstadoDeCuentaCombustible"].Columns.Add(new DataColumn("total", typeof(double)));
            // The header table is added before the two child tables. With no DataRelation defined,
            // this order only sets the tables' positions in the collection and does not tie their
            // rows together.
            ConceptosEstadoDeCuentaCombustible();
            TrasladosEstadoDeCuentaCombustible();
        }

        /// <summary>
        /// Each concept row holds station, fuel and amount data. The date is a string, so it is
        /// stored exactly as written, with no parsing or culture conversion.
        /// </summary>
        private void ConceptosEstadoDeCuentaCombustible()
        {
            dtsCFD.Tables.Add("ConceptoEstadoDeCuentaCombustible");
            // The int "ID" column is neither unique nor auto-incrementing by default, so the code
            // that fills this table must set it. The tax child table has a matching "ID" column,
            // and rows of the two tables match only by equal values.
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("ID", typeof(int)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("identificador", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("rfc", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("claveEstacion", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("cantidad", typeof(double)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("nombreCombustible", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("folioOperacion", typeof(string)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("valorUnitario", typeof(double)));
            dtsCFD.Tables["ConceptoEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("importe", typeof(double)));
        }

        /// <summary>
        /// Adds the per-concept tax table for the fuel statement, with the same
        /// impuesto/tasa/importe layout as "Traslado" plus the int "ID" described above.
        /// </summary>
        private void TrasladosEstadoDeCuentaCombustible()
        {
            dtsCFD.Tables.Add("TrasladosEstadoDeCuentaCombustible");
            dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("ID", typeof(int)));
            dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("impuesto", typeof(string)));
            dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("tasa", typeof(double)));
            dtsCFD.Tables["TrasladosEstadoDeCuentaCombustible"].Columns.Add(new DataColumn("importe", typeof(double)));
        }

        /// <summary>
        /// Adds the SPEI header table. Every column, including date, time and certificate fields,
        /// is a string, so values pass through unchanged. It then adds the beneficiary and
        /// ordering-party tables.
        /// </summary>
        private void ConfiguraSPEI_Tercero()
        {
            dtsCFD.Tables.Add("SPEI_Tercero");
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("FechaOperacion", typeof(string)));
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("Hora", typeof(string)));
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("ClaveSPEI", typeof(string)));
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("sello", typeof(string)));
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("numeroCertificado", typeof(string)));
            dtsCFD.Tables["SPEI_Tercero"].Columns.Add(new DataColumn("cadenaCDA", typeof(string)));
            // Because these two helpers run here, calling either of them again on the same DataSet
            // after ConfiguraSPEI_Tercero would throw for a duplicate table name.
            ConfiguraSPEI_Beneficiario();
            ConfiguraSPEI_Ordenante();
        }

        /// <summary>
        /// The beneficiary table repeats column names such as "Nombre" and "RFC" from the
        /// ordering-party table. Column names only need to be unique within one table.
        /// </summary>
        private void ConfiguraSPEI_Beneficiario()
        {
            dtsCFD.Tables.Add("SPEI_Beneficiario");
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("BancoReceptor", typeof(string)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("TipoCuenta", typeof(string)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("Cuenta", typeof(string)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("Concepto", typeof(string)));
            // "IVA" and "MontoPago" are the only numeric columns of the SPEI tables. The account
            // and RFC stay text, so leading zeros are kept.
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("IVA", typeof(double)));
            dtsCFD.Tables["SPEI_Beneficiario"].Columns.Add(new DataColumn("MontoPago", typeof(double)));
        }

        /// <summary>
        /// Has the same layout as the beneficiary table minus the concept and money columns, with
        /// "BancoEmisor" in place of "BancoReceptor".
        /// </summary>
        private void ConfiguraSPEI_Ordenante()
        {
            dtsCFD.Tables.Add("SPEI_Ordenante");
            dtsCFD.Tables["SPEI_Ordenante"].Columns.Add(new DataColumn("BancoEmisor", typeof(string)));
            dtsCFD.Tables["SPEI_Ordenante"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["SPEI_Ordenante"].Columns.Add(new DataColumn("TipoCuenta", typeof(string)));
            dtsCFD.Tables["SPEI_Ordenante"].Columns.Add(new DataColumn("Cuenta", typeof(string)));
            dtsCFD.Tables["SPEI_Ordenante"].Columns.Add(new DataColumn("RFC", typeof(string)));
        }
        /// <summary>
        /// Adds a single table of seven string columns. Even "Version" is text, so nothing about
        /// these values is checked on assignment.
        /// </summary>
        private void Configura_PagoEnEspecie()
        {
            dtsCFD.Tables.Add("PagoEnEspecie");
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("Version", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("CvePIC", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("FolioSolDon", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("PzaArtNombre", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("PzaArtTecn", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("PzaArtAProd", typeof(string)));
            dtsCFD.Tables["PagoEnEspecie"].Columns.Add(new DataColumn("PzaArtDim", typeof(string)));
        }
        /// <summary>
        /// Two string columns; "Folio" is text, so a value like "000123" keeps its leading zeros.
        /// </summary>
        private void ConfiguraCFDIRegistro()
        {
            dtsCFD.Tables.Add("CFDIRegistro");
            dtsCFD.Tables["CFDIRegistro"].Columns.Add(new DataColumn("Version", typeof(string)));
            dtsCFD.Tables["CFDIRegistro"].Columns.Add(new DataColumn("Folio", typeof(string)));
        }

        /// <summary>
        /// Adds one wide table for the "constructor" complement. Contract and estimate dates and
        /// the names and posts of the signers are strings, and only the last five amount columns
        /// are double.
        /// </summary>
        private void ConfiguraConstructor()
        {
            dtsCFD.Tables.Add("constructor");
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("numerocontrato", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("numeroobra", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("ubicacionobra", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("obranombre", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("iniciocontrato", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("terminocontrato", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("inicioestimacion", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("terminoestimacion", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("contratistanombre", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("contratistapuesto", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("sriodesarrollonombre", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("sriodesarrollopuesto", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("srioplaneacionnombre", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("srioplaneacionpuesto", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("sriofinanzasnombre", typeof(string)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("sriofinanzaspuesto", typeof(string)));
            // From here on the columns are double, so a value like "1,234.50" is read according to
            // the current culture on conversion and can fail or change under a different locale.
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("amortizacion", typeof(double)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("totalcontrato", typeof(double)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("anticipo", typeof(double)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("Sumadeducciones", typeof(double)));
            dtsCFD.Tables["constructor"].Columns.Add(new DataColumn("Sumagastos", typeof(double)));
        }
        /// <summary>
        /// Builds the notary complement as ten separate tables, one per helper, all flat and with
        /// no relations between them.
        /// </summary>
        private void ConfiguraNotariosPublicos()
        {
            // Each helper adds exactly one table, so this sequence must run only once. Calling any
            // helper on its own afterwards would raise DuplicateNameException.
            NotariosPublicos();
            NotariosPublicosDescInmuebles();
            NotariosPublicosDatosOperacion();
            NotariosPublicosDatosNotario();
            NotariosPublicosDatosEnajenante();
            NotariosPublicosDatosUnEnajenante();
            NotariosPublicosDatosEnajenanteCopSC();
            NotariosPublicosDatosAdquiriente();
            NotariosPublicosDatosUnAdquiriente();
            NotariosPublicosDatosAdquirientesCopSC();
        }
        /// <summary>
        /// Header table holding only the complement version, as text.
        /// </summary>
        private void NotariosPublicos()
        {
            dtsCFD.Tables.Add("NotariosPublicos");
            dtsCFD.Tables["NotariosPublicos"].Columns.Add(new DataColumn("Version", typeof(string)));
        }
        /// <summary>
        /// Property address table with eleven string columns. Numbers and the postal code are text,
        /// so values like "05120" keep their leading zero.
        /// </summary>
        private void NotariosPublicosDescInmuebles()
        {
            dtsCFD.Tables.Add("NotariosPublicosDescInmuebles");
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("TipoInmueble", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Calle", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("NoExterior", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("NoInterior", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Colonia", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Localidad", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Referencia", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Municipio", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Estado", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("Pais", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDescInmuebles"].Columns.Add(new DataColumn("CodigoPostal", typeof(string)));
        }
        /// <summary>
        /// Operation data: the instrument number is int, the date is text, and the three amounts
        /// are double.
        /// </summary>
        private void NotariosPublicosDatosOperacion()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosOperacion");
            // Values written here must convert to Int32. Text such as "12.5", or a number above
            // 2,147,483,647, is rejected when assigned to a row.
            dtsCFD.Tables["NotariosPublicosDatosOperacion"].Columns.Add(new DataColumn("NumInstrumentoNotarial", typeof(int)));
            dtsCFD.Tables["NotariosPublicosDatosOperacion"].Columns.Add(new DataColumn("FechaInstNotarial", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosOperacion"].Columns.Add(new DataColumn("MontoOperacion", typeof(double)));
            dtsCFD.Tables["NotariosPublicosDatosOperacion"].Columns.Add(new DataColumn("Subtotal", typeof(double)));
            dtsCFD.Tables["NotariosPublicosDatosOperacion"].Columns.Add(new DataColumn("IVA", typeof(double)));
        }
        /// <summary>
        /// Notary data, where the notary number is int and the CURP, state and adscription are
        /// strings.
        /// </summary>
        private void NotariosPublicosDatosNotario()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosNotario");
            dtsCFD.Tables["NotariosPublicosDatosNotario"].Columns.Add(new DataColumn("CURP", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosNotario"].Columns.Add(new DataColumn("NumNotaria", typeof(int)));
            dtsCFD.Tables["NotariosPublicosDatosNotario"].Columns.Add(new DataColumn("EntidadFederativa", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosNotario"].Columns.Add(new DataColumn("Adscripcion", typeof(string)));
        }
        /// <summary>
        /// A one-column table holding "CoproSocConyugalE" as text. Seller person details go to the
        /// two tables declared by the next helpers.
        /// </summary>
        private void NotariosPublicosDatosEnajenante()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosEnajenante");
            dtsCFD.Tables["NotariosPublicosDatosEnajenante"].Columns.Add(new DataColumn("CoproSocConyugalE", typeof(string)));
        }
        /// <summary>
        /// Single-seller table with the seller's name parts, RFC and CURP, all strings.
        /// </summary>
        private void NotariosPublicosDatosUnEnajenante()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosUnEnajenante");
            dtsCFD.Tables["NotariosPublicosDatosUnEnajenante"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnEnajenante"].Columns.Add(new DataColumn("ApellidoPaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnEnajenante"].Columns.Add(new DataColumn("ApellidoMaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnEnajenante"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnEnajenante"].Columns.Add(new DataColumn("CURP", typeof(string)));
        }
        /// <summary>
        /// Seller table with the same columns as the single-seller table plus a "Porcentaje"
        /// column, declared here as string.
        /// </summary>
        private void NotariosPublicosDatosEnajenanteCopSC()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosEnajenanteCopSC");
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("ApellidoPaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("ApellidoMaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("CURP", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosEnajenanteCopSC"].Columns.Add(new DataColumn("Porcentaje", typeof(string)));
        }
        /// <summary>
        /// The buyer-side table reuses the exact column name "CoproSocConyugalE" from the
        /// seller-side table, so readers must use that name here too.
        /// </summary>
        private void NotariosPublicosDatosAdquiriente()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosAdquiriente");
            dtsCFD.Tables["NotariosPublicosDatosAdquiriente"].Columns.Add(new DataColumn("CoproSocConyugalE", typeof(string)));
        }
        /// <summary>
        /// Single-buyer table with the same five string columns as the single-seller table.
        /// </summary>
        private void NotariosPublicosDatosUnAdquiriente()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosUnAdquiriente");
            dtsCFD.Tables["NotariosPublicosDatosUnAdquiriente"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnAdquiriente"].Columns.Add(new DataColumn("ApellidoPaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnAdquiriente"].Columns.Add(new DataColumn("ApellidoMaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnAdquiriente"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosUnAdquiriente"].Columns.Add(new DataColumn("CURP", typeof(string)));
        }
        /// <summary>
        /// Buyer table with the same name, RFC and CURP columns as the seller version, but its
        /// "Porcentaje" is declared as double, so written values are converted to Double.
        /// </summary>
        private void NotariosPublicosDatosAdquirientesCopSC()
        {
            dtsCFD.Tables.Add("NotariosPublicosDatosAdquirientesCopSC");
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("Nombre", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("ApellidoPaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("ApellidoMaterno", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("RFC", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("CURP", typeof(string)));
            dtsCFD.Tables["NotariosPublicosDatosAdquirientesCopSC"].Columns.Add(new DataColumn("Porcentaje", typeof(double)));
        }

        /// <summary>
        /// Adds the airline header table with the version as text and "TUA" as a double amount,
        /// then adds the table for its other charges.
        /// </summary>
        private void ConfiguraAerolineas()
        {
            dtsCFD.Tables.Add("Aerolineas");
            dtsCFD.Tables["Aerolineas"].Columns.Add(new DataColumn("Version",typeof(string)));
            dtsCFD.Tables["Aerolineas"].Columns.Add(new DataColumn("TUA", typeof(double)));
            // The charges table is created only through this call, so ConfiguraOtrosCargos must
            // not also be called on its own for the same DataSet.
            ConfiguraOtrosCargos();
        }
        /// <summary>
        /// Each row of "OtrosCargos" pairs a charge code kept as text with a double amount.
        /// </summary>
        private void ConfiguraOtrosCargos()
        {
            dtsCFD.Tables.Add("OtrosCargos");
            dtsCFD.Tables["OtrosCargos"].Columns.Add(new DataColumn("CodigoCargo", typeof(string)));
            dtsCFD.Tables["OtrosCargos"].Columns.Add(new DataColumn("Importe", typeof(double)));

        }

    }
}
