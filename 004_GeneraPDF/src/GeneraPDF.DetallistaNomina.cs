/*
 * Builds the table layout of the shared DataSet dtsCFD. Each private method adds one group of
 * named tables with typed columns and touches nothing else: no rows, keys or relations are
 * created. The groups cover a detallista complement, a used-vehicle record, the voucher header,
 * the fiscal stamp with tax amounts, and two payroll layouts, one plain and one whose table names
 * end in 12. dtsCFD must exist before any method runs, and each method may run only once per
 * DataSet, because adding a table name that is already present throws DuplicateNameException. No
 * two methods add the same table name, so any mix of them can share one DataSet.
 */
using System;
using System.Xml.Xsl;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports;
using System.Xml.Schema;
using System.Windows.Forms;
using Gma.QrCodeNet.Encoding;
using CrystalDecisions.CrystalReports.Engine;

namespace GeneraPDF
{
    public partial class GeneraPDF : IDisposable
    {
        /// <summary>
        /// Configura el DS que servira para crear el reporte en Crystal Report
        /// </summary>
        private void Configurardetallista()
        {
            //detallista_type, detallista_documentStructureVersion, detallista_documentStatus, detallista_contentVersion
            dtsCFD.Tables.Add("detallista");
            // Tables["detallista"] is found by name right after the Add above. If that Add is
            // removed or the name here is misspelled, the indexer returns null and this call
            // throws NullReferenceException. Every column line in this file relies on the same
            // pairing of Add and lookup.
            dtsCFD.Tables["detallista"].Columns.Add(new DataColumn("type", typeof(System.String)));
            // All detallista columns are typed as String, so numbers and dates from this group are
            // held as text exactly as written, and any arithmetic or formatting has to happen
            // after they are read back.
            dtsCFD.Tables["detallista"].Columns.Add(new DataColumn("documentStructureVersion", typeof(System.String)));
            dtsCFD.Tables["detallista"].Columns.Add(new DataColumn("documentStatus", typeof(System.String)));
            // Column names must be unique within one table but may repeat across tables. That is
            // why type, gln, text and Amount can each appear in several tables below without
            // clashing.
            dtsCFD.Tables["detallista"].Columns.Add(new DataColumn("contentVersion", typeof(System.String)));
            //masterData_isProductCategoryChecked, masterData_requestForPaymentIdentification_entityType
            dtsCFD.Tables.Add("requestForPaymentIdentification");
            // This table has a single column. A new row starts with entityType as DBNull until a
            // value is assigned.
            dtsCFD.Tables["requestForPaymentIdentification"].Columns.Add(new DataColumn("entityType", typeof(System.String)));
            //masterData_specialInstruction_code masterData_specialInstruction_text
            dtsCFD.Tables.Add("specialInstruction");
            // specialInstruction pairs a code with its text. Both are strings, so a
            // numeric-looking code keeps any leading zeros.
            dtsCFD.Tables["specialInstruction"].Columns.Add(new DataColumn("code", typeof(System.String)));
            dtsCFD.Tables["specialInstruction"].Columns.Add(new DataColumn("text", typeof(System.String)));

            //nadeorderIdentification_type nadeorderIdentification_referenceIdentification_text nadeorderIdentification_ReferenceDate
            dtsCFD.Tables.Add("orderIdentification");
            // ReferenceDate is stored as a string, so whatever date format the writer supplies
            // reaches the reader unchanged.
            dtsCFD.Tables["orderIdentification"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["orderIdentification"].Columns.Add(new DataColumn("referenceIdentification_text", typeof(System.String)));
            dtsCFD.Tables["orderIdentification"].Columns.Add(new DataColumn("ReferenceDate", typeof(System.String)));
            //masterData_additionalInformation_type masterData_additionalInformation_referenceIdentification_text
            dtsCFD.Tables.Add("AdditionalInformation");
            // AdditionalInformation has the same type and referenceIdentification_text pair as
            // orderIdentification but is a separate table. Rows added to one never appear in the
            // other.
            dtsCFD.Tables["AdditionalInformation"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["AdditionalInformation"].Columns.Add(new DataColumn("referenceIdentification_text", typeof(System.String)));
            //nadeDeliveryNote_referenceIdentification nadeDeliveryNote_ReferenceDate
            dtsCFD.Tables.Add("DeliveryNote");
            // DeliveryNote names its column referenceIdentification without the _text suffix used
            // by orderIdentification and AdditionalInformation. Code that fills these tables has
            // to use each table's exact column name.
            dtsCFD.Tables["DeliveryNote"].Columns.Add(new DataColumn("referenceIdentification", typeof(System.String)));
            dtsCFD.Tables["DeliveryNote"].Columns.Add(new DataColumn("ReferenceDate", typeof(System.String)));
            //masterData_buyer_gln masterData_buyer_text
            dtsCFD.Tables.Add("buyer");
            // The gln column of buyer is independent of the gln columns in personOrDepartmentName,
            // seller, shipTo, InvoiceCreator and Customs. Each table keeps its own rows.
            dtsCFD.Tables["buyer"].Columns.Add(new DataColumn("gln", typeof(System.String)));
            dtsCFD.Tables["buyer"].Columns.Add(new DataColumn("text", typeof(System.String)));
            //nadeBuyer_nameAndAddress_1_personOrDepartmentName_text
            dtsCFD.Tables.Add("personOrDepartmentName");
            // The only column of personOrDepartmentName is named gln, so any value for this table
            // is stored and read under gln.
            dtsCFD.Tables["personOrDepartmentName"].Columns.Add(new DataColumn("gln", typeof(System.String)));
            //masterData_seller_gln
            dtsCFD.Tables.Add("seller");
            // seller has its own alternatePartyIdentification_text column, and the
            // alternatePartyIdentification table below has a column with the same name. A value
            // written to one is not copied to the other.
            dtsCFD.Tables["seller"].Columns.Add(new DataColumn("gln", typeof(System.String)));
            dtsCFD.Tables["seller"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["seller"].Columns.Add(new DataColumn("alternatePartyIdentification_text", typeof(System.String)));
            //masterData_seller_alternatePartyIdentification_type
            dtsCFD.Tables.Add("alternatePartyIdentification");
            // This table keeps the identification type and its text side by side in one row.
            dtsCFD.Tables["alternatePartyIdentification"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["alternatePartyIdentification"].Columns.Add(new DataColumn("alternatePartyIdentification_text", typeof(System.String)));
            //masterData_shipTo_gln
            dtsCFD.Tables.Add("shipTo");
            // shipTo holds only a gln.
            dtsCFD.Tables["shipTo"].Columns.Add(new DataColumn("gln", typeof(System.String)));
            //masterData_nameAndAddress_3_name 
            dtsCFD.Tables.Add("nameAndAddress");
            // The address is split into four text columns. Because postalCode is a string, a code
            // such as 01234 keeps its leading zero.
            dtsCFD.Tables["nameAndAddress"].Columns.Add(new DataColumn("name", typeof(System.String)));
            dtsCFD.Tables["nameAndAddress"].Columns.Add(new DataColumn("streetAddressOne", typeof(System.String)));
            dtsCFD.Tables["nameAndAddress"].Columns.Add(new DataColumn("city", typeof(System.String)));
            dtsCFD.Tables["nameAndAddress"].Columns.Add(new DataColumn("postalCode", typeof(System.String)));
            //detallista_sellertemp1_urlPDFinvoice_nadeInvoiceCreator_gln
            dtsCFD.Tables.Add("InvoiceCreator");
            // InvoiceCreator holds only a gln.
            dtsCFD.Tables["InvoiceCreator"].Columns.Add(new DataColumn("gln", typeof(System.String)));
            //gln_677 gln_581
            dtsCFD.Tables.Add("Customs");
            // Customs also holds a single gln column, so one row holds one code.
            dtsCFD.Tables["Customs"].Columns.Add(new DataColumn("gln", typeof(System.String)));


            //masterData_currency_currencyISOCode masterData_currency_currencyFunction masterData_currency_rateOfChange
            dtsCFD.Tables.Add("currency");
            // rateOfChange is text here, like TipoCambio in Comprobante. No numeric conversion
            // happens when a rate is stored in either table.
            dtsCFD.Tables["currency"].Columns.Add(new DataColumn("currencyISOCode", typeof(System.String)));
            dtsCFD.Tables["currency"].Columns.Add(new DataColumn("currencyFunction", typeof(System.String)));
            dtsCFD.Tables["currency"].Columns.Add(new DataColumn("rateOfChange", typeof(System.String)));
            //masterData_paymentTerms_paymentTermsEvent masterData_paymentTerms_PaymentTermsRelationTime
            dtsCFD.Tables.Add("paymentTerms");
            // paymentTerms keeps the event and the relation time as two text values.
            dtsCFD.Tables["paymentTerms"].Columns.Add(new DataColumn("paymentTermsEvent", typeof(System.String)));
            dtsCFD.Tables["paymentTerms"].Columns.Add(new DataColumn("PaymentTermsRelationTime", typeof(System.String)));
            //masterData_netPayment_netPaymentTermsType
            dtsCFD.Tables.Add("netPayment");
            // netPayment holds one text column for the terms type.
            dtsCFD.Tables["netPayment"].Columns.Add(new DataColumn("netPaymentTermsType", typeof(System.String)));
            //masterData_timePeriodDue_timePeriod masterData_timePeriodDue_value 
            dtsCFD.Tables.Add("timePeriodDue");
            // timePeriodDue keeps the period unit and its value apart, both as strings.
            dtsCFD.Tables["timePeriodDue"].Columns.Add(new DataColumn("timePeriod", typeof(System.String)));
            dtsCFD.Tables["timePeriodDue"].Columns.Add(new DataColumn("value", typeof(System.String)));
            //masterData_discountPayment_discountType masterData_discountPayment_percentage
            dtsCFD.Tables.Add("discountPayment");
            // The discount percentage is text, so a value like 2.5 is stored exactly as the
            // characters supplied.
            dtsCFD.Tables["discountPayment"].Columns.Add(new DataColumn("discountType", typeof(System.String)));
            dtsCFD.Tables["discountPayment"].Columns.Add(new DataColumn("percentage", typeof(System.String)));

            //masterData_allowanceCharge_allowanceChargeType masterData_allowanceCharge_settlementType
            // masterData_allowanceCharge_sequenceNumber masterData_allowanceCharge_specialServicesType masterData_allowanceCharge_base masterData_allowanceCharge_percentage
            dtsCFD.Tables.Add("allowanceCharge");
            // allowanceCharge gets six text columns. Its base and percentage names reappear in the
            // rate table added just after it.
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("allowanceChargeType", typeof(System.String)));
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("settlementType", typeof(System.String)));
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("sequenceNumber", typeof(System.String)));
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("specialServicesType", typeof(System.String)));
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("base", typeof(System.String)));
            dtsCFD.Tables["allowanceCharge"].Columns.Add(new DataColumn("percentage", typeof(System.String)));
            // rate holds only base and percentage. Tables.Add(string) creates the empty table, and
            // the next two lines attach its columns.
            dtsCFD.Tables.Add("rate");
            dtsCFD.Tables["rate"].Columns.Add(new DataColumn("base", typeof(System.String)));
            dtsCFD.Tables["rate"].Columns.Add(new DataColumn("percentage", typeof(System.String)));

            // nadelineItem_type nadelineItem_number nadelineItem_tradeItemIdentification_gtin nadelineItem_tradeItemIdentification_gtin
            // nadelineItem_alternateTradeItemIdentification_type nadelineItem_alternateTradeItemIdentification_text nadelineItem_language nadelineItem_longText
            // nadelineItem_tradeItemDescriptionInformation_unitOfMeasure nadelineItem_invoicedQuantity_text nadelineItem_grossPrice_Amount nadelineItem_netPrice_Amount
            // nadelineItem_grossAmount_Amount nadelineItem_netAmount_Amount
            dtsCFD.Tables.Add("lineItem");
            // lineItem flattens into one row several fields that also get their own tables further
            // down: gtin, language, longText, unitOfMeasure, invoicedQuantity_text and the four
            // price and amount columns. Nothing in this schema links the flat columns to those
            // tables.
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("lineItem_type", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("number", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("gtin", typeof(System.String)));
            // Column names must be unique per table, so this type and lineItem_type must keep
            // distinct names. Renaming either to match the other throws DuplicateNameException.
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("alternateTradeItemIdentification_text", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("language", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("longText", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("unitOfMeasure", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("invoicedQuantity_text", typeof(System.String)));
            // grossPrice, netPrice, grossAmount and netAmount are column names here. Tables with
            // the same names, each holding one Amount column, are added below. A table name and a
            // column name never collide.
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("grossPrice", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("netPrice", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("grossAmount", typeof(System.String)));
            dtsCFD.Tables["lineItem"].Columns.Add(new DataColumn("netAmount", typeof(System.String)));
           // detallista_invoice_lineItem_tradeItemIdentification_gtin 
            dtsCFD.Tables.Add("tradeItemIdentification");
            // tradeItemIdentification holds just the gtin.
            dtsCFD.Tables["tradeItemIdentification"].Columns.Add(new DataColumn("gtin", typeof(System.String)));

            // This table repeats the type and alternateTradeItemIdentification_text pair that
            // lineItem also carries.
            dtsCFD.Tables.Add("alternateTradeItemIdentification");
            dtsCFD.Tables["alternateTradeItemIdentification"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["alternateTradeItemIdentification"].Columns.Add(new DataColumn("alternateTradeItemIdentification_text", typeof(System.String)));
            //detallista_invoice_lineItem_tradeItemDescriptionInformation_language detallista_invoice_lineItem_tradeItemDescriptionInformation_longText
            // esta es la tabla que tiene la DESCRIPCION
            dtsCFD.Tables.Add("tradeItemDescriptionInformation");
            // language and longText mirror the same-named columns in lineItem but live in their
            // own table.
            dtsCFD.Tables["tradeItemDescriptionInformation"].Columns.Add(new DataColumn("language", typeof(System.String)));
            dtsCFD.Tables["tradeItemDescriptionInformation"].Columns.Add(new DataColumn("longText", typeof(System.String)));
            //detallista_invoice_lineItem_invoicedQuantity_text
            dtsCFD.Tables.Add("invoicedQuantity");// aqui pasa la cantidad
            // The quantity is a string, so values such as 10 and 10.000 stay distinct as written.
            dtsCFD.Tables["invoicedQuantity"].Columns.Add(new DataColumn("unitOfMeasure", typeof(System.String)));
            dtsCFD.Tables["invoicedQuantity"].Columns.Add(new DataColumn("invoicedQuantity_text", typeof(System.String)));

            // Lookups must use this exact table name, aditionalQuantity. It pairs a QuantityType
            // with its text.
            dtsCFD.Tables.Add("aditionalQuantity");
            dtsCFD.Tables["aditionalQuantity"].Columns.Add(new DataColumn("QuantityType", typeof(System.String)));
            dtsCFD.Tables["aditionalQuantity"].Columns.Add(new DataColumn("aditionalQuantity_text", typeof(System.String)));

            // grossPrice and netPrice each get one Amount column, held as text.
            dtsCFD.Tables.Add("grossPrice");
            dtsCFD.Tables["grossPrice"].Columns.Add(new DataColumn("Amount", typeof(System.String)));
            dtsCFD.Tables.Add("netPrice");
            dtsCFD.Tables["netPrice"].Columns.Add(new DataColumn("Amount", typeof(System.String)));

            // serialShippingContainerCode pairs a type with its code text.
            dtsCFD.Tables.Add("serialShippingContainerCode");
            dtsCFD.Tables["serialShippingContainerCode"].Columns.Add(new DataColumn("type", typeof(System.String)));
            dtsCFD.Tables["serialShippingContainerCode"].Columns.Add(new DataColumn("serialShippingContainerCode_text", typeof(System.String)));

            // palletInformation holds only palletQuantity, as a string.
            dtsCFD.Tables.Add("palletInformation");
            dtsCFD.Tables["palletInformation"].Columns.Add(new DataColumn("palletQuantity", typeof(System.String)));

            // The description table has a single column, and that column is named type.
            dtsCFD.Tables.Add("description");
            dtsCFD.Tables["description"].Columns.Add(new DataColumn("type", typeof(System.String)));
            //ESTA ES EL TAG TRANSPORT QUE CONTIENE EL METODO DE PAGO
            dtsCFD.Tables.Add("transport");
            // transport has only methodOfPayment.
            dtsCFD.Tables["transport"].Columns.Add(new DataColumn("methodOfPayment", typeof(System.String)));
            //detallista_invoice_lineItem_transactionalTradeItem_lotNumber_lotNumber_text
            dtsCFD.Tables.Add("lotNumber");
            // productionDate is a string column, so no date parsing happens when a row is filled.
            dtsCFD.Tables["lotNumber"].Columns.Add(new DataColumn("productionDate", typeof(System.String)));
            dtsCFD.Tables["lotNumber"].Columns.Add(new DataColumn("lotNumber_text", typeof(System.String)));

            // detallista_invoice_lineItem_tradeItemTaxInformation_taxTypeDescription detallista_invoice_lineItem_tradeItemTaxInformation_referenceNumber
            // detallista_invoice_lineItem_tradeItemTaxInformation_taxCategory
            dtsCFD.Tables.Add("tradeItemTaxInformation");// impuestos
            // tradeItemTaxInformation holds the tax's description, reference number and category.
            // The rate and amount sit in tradeItemTaxAmount, added next.
            dtsCFD.Tables["tradeItemTaxInformation"].Columns.Add(new DataColumn("taxTypeDescription", typeof(System.String)));
            dtsCFD.Tables["tradeItemTaxInformation"].Columns.Add(new DataColumn("referenceNumber", typeof(System.String)));
            dtsCFD.Tables["tradeItemTaxInformation"].Columns.Add(new DataColumn("taxCategory", typeof(System.String)));
            // detallista_invoice_lineItem_tradeItemTaxInformation_tradeItemTaxAmount_taxPercentage 
            // detallista_invoice_lineItem_tradeItemTaxInformation_tradeItemTaxAmount_taxAmount
            dtsCFD.Tables.Add("tradeItemTaxAmount");// tasa de impuesto
            // taxPercentage and taxAmount are text here, whereas TimbreFiscal types its rate and
            // amount columns as Double.
            dtsCFD.Tables["tradeItemTaxAmount"].Columns.Add(new DataColumn("taxPercentage", typeof(System.String)));
            dtsCFD.Tables["tradeItemTaxAmount"].Columns.Add(new DataColumn("taxAmount", typeof(System.String)));
            // detallista_invoice_lineItem_totalLineAmount_grossAmount_Amount
            dtsCFD.Tables.Add("grossAmount");
            // grossAmount holds one Amount column.
            dtsCFD.Tables["grossAmount"].Columns.Add(new DataColumn("Amount", typeof(System.String)));
            // detallista_invoice_lineItem_totalLineAmount_netAmount_Amount
            dtsCFD.Tables.Add("netAmount");
            // netAmount likewise holds one Amount column.
            dtsCFD.Tables["netAmount"].Columns.Add(new DataColumn("Amount", typeof(System.String)));
            //esta es la tabla que contiene la suma total de la factura (es parecida a un total)
            dtsCFD.Tables.Add("totalAmount");
            // totalAmount has one text Amount column.
            dtsCFD.Tables["totalAmount"].Columns.Add(new DataColumn("Amount", typeof(System.String)));

            // nadeTotalAllowanceCharge_allowanceOrChargeType nadeTotalAllowanceCharge_specialServicesType nadeTotalAllowanceCharge_Amount
            dtsCFD.Tables.Add("TotalAllowanceCharge");
            // This table uses allowanceOrChargeType, while the allowanceCharge table above uses
            // allowanceChargeType. The two names are not interchangeable.
            dtsCFD.Tables["TotalAllowanceCharge"].Columns.Add(new DataColumn("allowanceOrChargeType", typeof(System.String)));
            dtsCFD.Tables["TotalAllowanceCharge"].Columns.Add(new DataColumn("specialServicesType", typeof(System.String)));
            dtsCFD.Tables["TotalAllowanceCharge"].Columns.Add(new DataColumn("Amount", typeof(System.String)));
        }

        /// <summary>
        /// Configura la tabla para la informacion de Vehiculo Usado
        /// </summary>
        private void ConfigurarVentaVehiculosUsados()
        {
            // VehiculoUsado mixes types: montoAdquisicion, montoEnajenacion and valor are Double,
            // and every other column is a string.
            dtsCFD.Tables.Add("VehiculoUsado");
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("Version", typeof(string)));
            // Assigning a value that cannot be converted to Double to this column throws
            // ArgumentException when the row is set. An unassigned cell holds DBNull, not 0.
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("montoAdquisicion", typeof(double)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("montoEnajenacion", typeof(double)));
            // The vehicle key, make, type and model are text, so codes keep their exact
            // characters.
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("claveVehicular", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("marca", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("tipo", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("modelo", typeof(string)));
            // Engine number, serial number and NIV are strings, so long digit sequences are never
            // rounded as a number would be.
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("numeroMotor", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("numeroSerie", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("NIV", typeof(string)));
            // valor is the third and last Double column of this table.
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("valor", typeof(double)));

            // numero, fecha and aduana belong to the same single table. One row therefore carries
            // the vehicle data and these three values together, and fecha is text.
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("numero", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("fecha", typeof(string)));
            dtsCFD.Tables["VehiculoUsado"].Columns.Add(new DataColumn("aduana", typeof(string)));
        }

        /// <summary>
        /// Reporte Comprobante
		/// </summary>
        private void ConfiguraComprobante()
        {
            // Comprobante gets 25 columns: three Double (subTotal, descuento, total), two byte
            // arrays for images, and strings for the rest.
            dtsCFD.Tables.Add("Comprobante");
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("serie", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("folio", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("fecha", typeof(string)));
            // sello and certificado are plain strings, so long encoded values fit without any
            // length limit being set here.
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("sello", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("formaDePago", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("noCertificado", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("certificado", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("condicionesDePago", typeof(string)));
            // subTotal, descuento and total are the only numeric columns of this table. Amounts in
            // TipoCambio and MontoFolioFiscalOrig are stored as text instead.
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("subTotal", typeof(double)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("descuento", typeof(double)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("motivoDescuento", typeof(string)));
            // TipoCambio is a string, so an exchange rate like 1 or 17.25 is stored exactly as the
            // characters supplied.
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("TipoCambio", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("Moneda", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("total", typeof(double)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("tipoDeComprobante", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("metodoDePago", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("LugarExpedicion", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("NumCtaPago", typeof(string)));
            // The four FolioFiscalOrig columns are all strings, including the amount in
            // MontoFolioFiscalOrig.
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("FolioFiscalOrig", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("SerieFolioFiscalOrig", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("FechaFolioFiscalOrig", typeof(string)));
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn("MontoFolioFiscalOrig", typeof(string)));
            // imagenLogo holds raw image bytes. The verbatim @ on the name changes nothing, since
            // the name has no escape characters.
            dtsCFD.Tables["Comprobante"].Columns.Add(new DataColumn(@"imagenLogo", typeof(byte[])));
            // This Columns.Add(name, type) overload builds the DataColumn itself, giving the same
            // result as passing a constructed DataColumn. imagenQrCode stores image bytes as
            // byte[].
            dtsCFD.Tables["Comprobante"].Columns.Add("imagenQrCode", typeof(byte[]));
            // System.String and string name the same type, so Letras is an ordinary text column.
            dtsCFD.Tables["Comprobante"].Columns.Add("Letras", typeof(System.String));
        }

        /// <summary>
        /// Configura Timbre fiscal
        /// </summary>
        private void ConfiguraTimbrado()
        {
            // TimbreFiscal gets 19 columns: five stamp strings, then the tax fields.
            dtsCFD.Tables.Add("TimbreFiscal");
            // Columns.Add returns the new column, but the result is unused because each line looks
            // the table up again by name.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add("UUID", typeof(string));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add("cadenaoriginal", typeof(string));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add("fechatimbrado", typeof(string));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add("sellocfd", typeof(string));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add("nocertificadosat", typeof(string));
            // Taxes are laid out as a text column followed by its numbers. IVATrasladado has a
            // rate and an amount, IVARetenido has only importeIVARetenido, IEPSTrasladado has a
            // rate and an amount, and ISRRetenido has only importeISRRetenido.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("IVATrasladado", typeof(string)));
            // The Double type does not fix a scale, so a rate stored as 0.16 and one stored as 16
            // both fit. The writer and reader must agree on which form is used.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("tasaIVATrasladado", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeIVATrasladado", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("IVARetenido", typeof(string)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeIVARetenido", typeof(System.Double)));
            // The Hotelero and Cedular groups have only amount and rate columns, with no text
            // column like the IVA, IEPS and ISR groups.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeHotelero", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("tasaHotelero", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeCedular", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("tasaCedular", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("IEPSTrasladado", typeof(string)));
            // The IEPS numeric columns are named tasaIEPSTraslado and importeIEPSTraslado, which
            // differ from the text column IEPSTrasladado. Each must be addressed by its own exact
            // name.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("tasaIEPSTraslado", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeIEPSTraslado", typeof(System.Double)));
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("ISRRetenido", typeof(string)));
            // importeISRRetenido is the final Double column. An unassigned cell stays DBNull.
            dtsCFD.Tables["TimbreFiscal"].Columns.Add(new DataColumn("importeISRRetenido", typeof(System.Double)));
        }

        /// <summary>
        /// Configura NOMINA
        /// </summary>
        private void ConfiguraNomina()
        {
            // Nomina gets 22 columns: SalarioBaseCotApor and SalarioDiarioIntegrado are Double,
            // and the rest are strings.
            dtsCFD.Tables.Add("Nomina");
            dtsCFD.Tables["Nomina"].Columns.Add("Version", typeof(string));
            // System.Type.GetType("System.String") resolves at run time to the same Type as
            // typeof(string), so these columns are ordinary string columns.
            dtsCFD.Tables["Nomina"].Columns.Add("RegistroPatronal", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("NumEmpleado", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("CURP", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("TipoRegimen", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("NumSeguridadSocial", System.Type.GetType("System.String"));
            // The three payment dates are strings, so their format is whatever the writer
            // supplies.
            dtsCFD.Tables["Nomina"].Columns.Add("FechaPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("FechaInicialPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("FechaFinalPago", System.Type.GetType("System.String"));
            // NumDiasPagados is text, so a value like 15.5 is stored as written, with no numeric
            // check.
            dtsCFD.Tables["Nomina"].Columns.Add("NumDiasPagados", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("Departamento", System.Type.GetType("System.String"));
            // CLABE is a string, which keeps every digit of a long account number, including
            // leading zeros.
            dtsCFD.Tables["Nomina"].Columns.Add("CLABE", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("Banco", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("FechaInicioRelLaboral", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("Antiguedad", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("Puesto", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("TipoContrato", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("TipoJornada", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina"].Columns.Add("PeriodicidadPago", System.Type.GetType("System.String"));
            // SalarioBaseCotApor is Double here. A value that cannot be converted raises
            // ArgumentException on assignment.
            dtsCFD.Tables["Nomina"].Columns.Add("SalarioBaseCotApor", typeof(double));
            dtsCFD.Tables["Nomina"].Columns.Add("RiesgoPuesto", System.Type.GetType("System.String"));
            // SalarioDiarioIntegrado is Double here, while NominaReceptor12 holds a value under
            // the same name as a string. Code filling either table must supply that table's type.
            dtsCFD.Tables["Nomina"].Columns.Add("SalarioDiarioIntegrado", typeof(double));
        }

        /// <summary>
        /// Configura NominaPercepciones
        /// </summary>
        private void NominaPercepciones()
        {
            // NominaPercepciones holds two Double totals. No key or relation ties it to the
            // Percepcion rows.
            dtsCFD.Tables.Add("NominaPercepciones");
            dtsCFD.Tables["NominaPercepciones"].Columns.Add("TotalGravado", typeof(double));
            // Nothing here enforces that the totals match the detail rows. Percepcion rows with
            // ImporteExento of 200 and 300 give a TotalExento of 500 only if the writer stores
            // 500.
            dtsCFD.Tables["NominaPercepciones"].Columns.Add("TotalExento", typeof(double));
        }

        /// <summary>
        /// Configura Percepcion
        /// </summary>
        private void Percepcion()
        {
            // Percepcion holds one row per item, with its type, key and concept as text and the
            // two amounts as Double.
            dtsCFD.Tables.Add("Percepcion");
            dtsCFD.Tables["Percepcion"].Columns.Add("TipoPercepcion", System.Type.GetType("System.String"));
            dtsCFD.Tables["Percepcion"].Columns.Add("Clave", System.Type.GetType("System.String"));
            dtsCFD.Tables["Percepcion"].Columns.Add("Concepto", System.Type.GetType("System.String"));
            // ImporteGravado and ImporteExento are separate columns, so a row of 1000 taxed and
            // 200 exempt keeps both values apart rather than a sum of 1200.
            dtsCFD.Tables["Percepcion"].Columns.Add("ImporteGravado", typeof(double));
            dtsCFD.Tables["Percepcion"].Columns.Add("ImporteExento", typeof(double));
        }

        /// <summary>
        /// Configura NominaDeducciones
        /// </summary>
        private void NominaDeducciones()
        {
            // NominaDeducciones has the same two Double totals as NominaPercepciones, in a table
            // of its own.
            dtsCFD.Tables.Add("NominaDeducciones");
            dtsCFD.Tables["NominaDeducciones"].Columns.Add("TotalGravado", typeof(double));
            dtsCFD.Tables["NominaDeducciones"].Columns.Add("TotalExento", typeof(double));
        }

        /// <summary>
        /// Configura Deduccion
        /// </summary>
        private void Deduccion()
        {
            // Deduccion mirrors Percepcion's five columns, but rows in one never show up in the
            // other.
            dtsCFD.Tables.Add("Deduccion");
            dtsCFD.Tables["Deduccion"].Columns.Add("TipoDeduccion", System.Type.GetType("System.String"));
            dtsCFD.Tables["Deduccion"].Columns.Add("Clave", System.Type.GetType("System.String"));
            dtsCFD.Tables["Deduccion"].Columns.Add("Concepto", System.Type.GetType("System.String"));
            // Only these two amount columns are numeric. TipoDeduccion, Clave and Concepto stay
            // text.
            dtsCFD.Tables["Deduccion"].Columns.Add("ImporteGravado", typeof(double));
            dtsCFD.Tables["Deduccion"].Columns.Add("ImporteExento", typeof(double));
        }

        /// <summary>
        /// Configura NominaIncapacidad
        /// </summary>
        private void NominaIncapacidad()
        {
            // DiasIncapacidad is text, while Descuento is Double.
            dtsCFD.Tables.Add("NominaIncapacidad");
            dtsCFD.Tables["NominaIncapacidad"].Columns.Add("DiasIncapacidad", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaIncapacidad"].Columns.Add("TipoIncapacidad", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaIncapacidad"].Columns.Add("Descuento", typeof(double));
        }

        /// <summary>
        /// Configura NominaHoraExtra
        /// </summary>
        private void NominaHoraExtra()
        {
            // NominaHoraExtra keeps Dias, TipoHoras and HorasExtra as text, and only ImportePagado
            // is numeric.
            dtsCFD.Tables.Add("NominaHoraExtra");
            dtsCFD.Tables["NominaHoraExtra"].Columns.Add("Dias", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaHoraExtra"].Columns.Add("TipoHoras", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaHoraExtra"].Columns.Add("HorasExtra", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaHoraExtra"].Columns.Add("ImportePagado", typeof(double));
        }

        /// <summary>
        /// Configura Nomina 12
        /// </summary>
        private void ConfiguraNomina12()
        {
            // Nomina12 holds the payroll type, the period and three Double totals. Employer and
            // employee details go into NominaEmisor12 and NominaReceptor12 instead of sharing one
            // table as in Nomina.
            dtsCFD.Tables.Add("Nomina12");
            dtsCFD.Tables["Nomina12"].Columns.Add("Version", typeof(string));
            dtsCFD.Tables["Nomina12"].Columns.Add("TipoNomina", typeof(string));
            dtsCFD.Tables["Nomina12"].Columns.Add("FechaPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina12"].Columns.Add("FechaInicialPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina12"].Columns.Add("FechaFinalPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["Nomina12"].Columns.Add("NumDiasPagados", System.Type.GetType("System.String"));
            // TotalPercepciones, TotalDeducciones and TotalOtrosPagos are Double and are not
            // derived from any other table here.
            dtsCFD.Tables["Nomina12"].Columns.Add("TotalPercepciones", typeof(double));
            dtsCFD.Tables["Nomina12"].Columns.Add("TotalDeducciones", typeof(double));
            dtsCFD.Tables["Nomina12"].Columns.Add("TotalOtrosPagos", typeof(double));
        }

        /// <summary>
        /// Configura NominaEmisor 12
        /// </summary>
        private void ConfiguraNominaEmisor12()
        {
            // NominaEmisor12 holds three text columns for the employer.
            dtsCFD.Tables.Add("NominaEmisor12");
            // This table names the column Curp, while Nomina uses CURP. Each table must be
            // addressed with its own name.
            dtsCFD.Tables["NominaEmisor12"].Columns.Add("Curp", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaEmisor12"].Columns.Add("RegistroPatronal", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaEmisor12"].Columns.Add("RfcPatronOrigen", System.Type.GetType("System.String"));
        }

        /// <summary>
        /// Configura NominaReceptor 12
        /// </summary>
        private void ConfiguraNominaReceptor12()
        {
            // NominaReceptor12 gets 17 columns, all strings.
            dtsCFD.Tables.Add("NominaReceptor12");
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Curp", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("NumSeguridadSocial", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("FechaInicioRelLaboral", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Antiguedad", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("TipoContrato", System.Type.GetType("System.String"));
            // Sindicalizado exists only in this layout. Nomina has no matching column.
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Sindicalizado", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("TipoJornada", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("TipoRegimen", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("NumEmpleado", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Departamento", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Puesto", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("RiesgoPuesto", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("PeriodicidadPago", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("Banco", System.Type.GetType("System.String"));
            // CuentaBancaria holds the account here, where Nomina uses CLABE.
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("CuentaBancaria", System.Type.GetType("System.String"));
            // Both salary columns in this table are strings, so a value like 350.75 is kept as
            // text and not checked as a number when stored.
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("SalarioBaseCotApor", System.Type.GetType("System.String"));
            dtsCFD.Tables["NominaReceptor12"].Columns.Add("SalarioDiarioIntegrado", System.Type.GetType("System.String"));
        }

        /// <summary>
        /// Configura NominaPercepciones 12
        /// </summary>
        private void NominaPercepciones12()
        {
            // NominaPercepciones12 has five Double totals: three by kind of payment plus
            // TotalGravado and TotalExento.
            dtsCFD.Tables.Add("NominaPercepciones12");
            dtsCFD.Tables["NominaPercepciones12"].Columns.Add("TotalSueldos", typeof(double));
            dtsCFD.Tables["NominaPercepciones12"].Columns.Add("TotalSeparacionIndemnizacion", typeof(double));
            dtsCFD.Tables["NominaPercepciones12"].Columns.Add("TotalJubilacionPensionRetiro", typeof(double));
            // As in NominaPercepciones, these totals are stored as given. The schema does not add
            // up the Percepcion12 rows.
            dtsCFD.Tables["NominaPercepciones12"].Columns.Add("TotalGravado", typeof(double));
            dtsCFD.Tables["NominaPercepciones12"].Columns.Add("TotalExento", typeof(double));
        }

        /// <summary>
        /// Configura Percepcion 12
        /// </summary>
        private void Percepcion12()
        {
            // Percepcion12 has the same five columns as Percepcion but is a separate table, so
            // rows for one layout do not mix with the other.
            dtsCFD.Tables.Add("Percepcion12");
            dtsCFD.Tables["Percepcion12"].Columns.Add("TipoPercepcion", System.Type.GetType("System.String"));
            dtsCFD.Tables["Percepcion12"].Columns.Add("Clave", System.Type.GetType("System.String"));
            dtsCFD.Tables["Percepcion12"].Columns.Add("Concepto", System.Type.GetType("System.String"));
            dtsCFD.Tables["Percepcion12"].Columns.Add("ImporteGravado", typeof(double));
            dtsCFD.Tables["Percepcion12"].Columns.Add("ImporteExento", typeof(double));
        }

        /// <summary>
        /// Configura NominaDeducciones 12
        /// </summary>
        private void NominaDeducciones12()
        {
            // NominaDeducciones12 holds TotalOtrasDeducciones and TotalImpuestosRetenidos, both
            // Double. This replaces the TotalGravado and TotalExento pair of NominaDeducciones.
            dtsCFD.Tables.Add("NominaDeducciones12");
            dtsCFD.Tables["NominaDeducciones12"].Columns.Add("TotalOtrasDeducciones", typeof(double));
            // TotalImpuestosRetenidos is the last column added in this file. An unassigned value
            // stays DBNull rather than 0.
            dtsCFD.Tables["NominaDeducciones12"].Columns.Add("TotalImpuestosRetenidos", typeof(double));
        }

    }
}
