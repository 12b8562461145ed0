/*
 * Builds detallista-prefixed XML nodes on the shared _xmlWrite writer: currency, payment terms,
 * global allowance/charge, and a line item with its child nodes. Each public method first checks
 * the _mensajeError latch, then its prerequisite flags. It then checks its arguments against fixed
 * value lists and length limits. On the first failure it stores a code in _codigoError and a
 * message in _mensajeError and returns without writing, so every later call is skipped.
 * agregarLineItem opens a lineItem element, leaves it open and sets _agregadoLineItem;
 * agregarLineItemInvoicedQuantity sets _agregadoInvoiceQuantity, which the remaining line-item
 * methods require.
 */
using System;
using System.Linq;
using System.Xml.Xsl;
using System.Security;
using System.Net.Mail;
using System.Web;

namespace RENRIREX
{
#region Generador de XML y PDF
    public partial class GeneraCFDI
    {
        /// <summary>
        /// Writes one currency node with its function and an optional exchange rate. Errors here
        /// use code 261.
        /// </summary>
        public void agregarCurrency(string currencyIsoCode, string funcionDivisa, double tasaCambio)
        {
            // Error latch: once any method has stored a message, every method in this file returns
            // at once, so the first failure is the one reported.
            if (this._mensajeError != "") return;

            // These guards return silently and leave no error code, so a call made before both
            // flags are true is dropped without any sign.
            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;

            // The ISO code must match one of three literals exactly and with the same case; for
            // example "usd" or "USD " is rejected with code 261.
            if (currencyIsoCode != "MXN" && currencyIsoCode != "XEU" && currencyIsoCode != "USD")
            {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Currency ISO Code debe ser 'MXN', 'XEU' o 'USD'.";
                return;
            }

            if (funcionDivisa != "BILLING_CURRENCY" && funcionDivisa != "PRICE_CURRENCY" && funcionDivisa != "PAYMENT_CURRENCY")
            {
                _codigoError = 261;
                _mensajeError = "Parámetros incorrectos Nodo  currency: El campo Función Divisa debe ser 'BILLING_CURRENCY', 'PRICE_CURRENCY' o 'PAYMENT_CURRENCY'.";
                return;
            }
            
            _xmlWrite.WriteStartElement("detallista:currency");
            _xmlWrite.WriteAttributeString("currencyISOCode", currencyIsoCode);
            // WriteNmToken only receives a value that passed the check above, so the name-token
            // rule is already met by all three allowed literals.
            _xmlWrite.WriteStartElement("detallista:currencyFunction");
            _xmlWrite.WriteNmToken(funcionDivisa);
            _xmlWrite.WriteEndElement();
            // A rate of exactly 0 means no rate, so rateOfChange is left out. Any other value,
            // negative ones included, is written through FormatoNumero using the shared _decimales
            // setting.
            if (tasaCambio != 0)
            {
                _xmlWrite.WriteStartElement("detallista:rateOfChange");
                _xmlWrite.WriteValue(FormatoNumero(tasaCambio, _decimales));
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes one paymentTerms node. Every argument is optional, but at least one must be
        /// non-empty, and some arguments only count together as pairs. Errors here use code 262.
        /// </summary>
        public void agregarPaymentTerms(string paymentTermsEvent, string paymentTermsRelationTime, string netPaymentTermsType, string timePeriod, string numPeriodos, string discountType, string percentage)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;

            // The all-empty test compares with "" only, so an argument made of spaces counts as
            // present here.
            if (paymentTermsEvent == "" && paymentTermsRelationTime == "" && netPaymentTermsType == "" && timePeriod == "" && numPeriodos == "" && discountType == "" && percentage == "")
            {
                _codigoError = 262;
                _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: Todos los atributos están vacíos.";
                return;
            }

            if (paymentTermsEvent != "")
            {
                if (paymentTermsEvent != "DATE_OF_INVOICE" && paymentTermsEvent != "EFFECTIVE_DATE")
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Event debe ser 'DATE_OF_INVOICE' o 'EFFECTIVE_DATE'.";
                    return;
                }
            }

            if (paymentTermsRelationTime != "")
            {
                if (paymentTermsRelationTime != "REFERENCE_AFTER")
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Payment Terms Relation Time debe ser 'REFERENCE_AFTER'.";
                    return;
                }
            }

            if (netPaymentTermsType != "")
            {
                if (netPaymentTermsType != "BASIC_NET" && netPaymentTermsType != "END_OF_MONTH" && netPaymentTermsType != "BASIC_DISCOUNT_OFFERED")
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms:El campo Net Payment Terms Type debe ser 'BASIC_NET', 'END_OF_MONTH' o 'BASIC_DISCOUNT_OFFERED'.";
                    return;
                }
            }
  
            // The period pair is all-or-nothing: if either value is given, timePeriod must be
            // "DAYS" and numPeriodos must be 1 to 5 characters. For example, numPeriodos "30" with
            // an empty timePeriod fails on timePeriod.
            if (timePeriod != "" || numPeriodos != "")
            {
                if (timePeriod != "DAYS")
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Time Period debe ser 'DAYS'.";
                    return;
                }

                // Only the length is checked, not whether the text is numeric; "abc" passes, and
                // it is later written as text inside the value element.
                if (numPeriodos.Length < 1 || numPeriodos.Length > 5)
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Número de Periodos (value) debe tener una longitud de entre 1 y 5 caracteres.";
                    return;
                }
            }
            // Same all-or-nothing rule for the discount pair: giving only a percentage still
            // requires discountType to be one of the two literals, written exactly as they appear
            // here.
            if (discountType != "" || percentage != "")
            {
                if (discountType != "ALLOWNCE_BY_PAYMENT_ON_TIME" && discountType != "SANCTION")
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Discount Type debe ser 'ALLOWNCE_BY_PAYMENT_ON_TIME' o 'SANCTION'.";
                    return;
                }

                if (percentage.Length < 1 || percentage.Length > 5)
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Percentage debe tener una longitud de entre 1 y 5 caracteres.";
                    return;
                }

                // XmlConvert.VerifyNMTOKEN throws XmlException when the text contains a non-name
                // character. For example, "10.5" passes (digits and a period are name characters),
                // while "10 %" fails because of the space.
                try
                {
                    System.Xml.XmlConvert.VerifyNMTOKEN(percentage);
                }
                catch (System.Xml.XmlException)
                {
                    _codigoError = 262;
                    _mensajeError = "Parámetros incorrectos Nodo  paymentTerms: El campo Percentage no tiene un formato válido.";
                    return;
                }
            }

            _xmlWrite.WriteStartElement("detallista:paymentTerms");
            // Output tests use Trim(), unlike the checks above. Every value that reaches this
            // point either matched a literal or was empty, so the two tests agree.
            if (paymentTermsEvent.Trim() != "") _xmlWrite.WriteAttributeString("paymentTermsEvent", paymentTermsEvent);
            if (paymentTermsRelationTime.Trim() != "") _xmlWrite.WriteAttributeString("PaymentTermsRelationTime", paymentTermsRelationTime);
            // timePeriodDue is written only inside netPayment, so the period pair appears in the
            // output only when netPaymentTermsType is also given. Otherwise it is validated but
            // not written.
            if (netPaymentTermsType.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:netPayment");
                _xmlWrite.WriteAttributeString("netPaymentTermsType", netPaymentTermsType);

                if (timePeriod.Trim() != "")
                {
                    _xmlWrite.WriteStartElement("detallista:paymentTimePeriod");
                    _xmlWrite.WriteStartElement("detallista:timePeriodDue");
                    _xmlWrite.WriteAttributeString("timePeriod", timePeriod);
                    _xmlWrite.WriteStartElement("detallista:value");
                    // numPeriodos is written as plain text, without numeric formatting.
                    _xmlWrite.WriteValue(numPeriodos);
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                    _xmlWrite.WriteEndElement();
                }
                
                _xmlWrite.WriteEndElement();
            }

            // discountPayment needs only discountType here; percentage has already been forced to
            // 1 to 5 characters whenever discountType is non-empty.
            if (discountType.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:discountPayment");
                _xmlWrite.WriteAttributeString("discountType", discountType);
                _xmlWrite.WriteStartElement("detallista:percentage");
                _xmlWrite.WriteNmToken(percentage);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }

            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes a document-level allowanceCharge node. Type and settlement are mandatory;
        /// sequence number, service code and rate base are optional. Errors here use code 263.
        /// </summary>
        public void agregarAllowanceCharge(string allowanceChargeType, string settlementType, string sequenceNumber,
            string specialServicesType, string rateBase, double percentage)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;

            if (allowanceChargeType != "ALLOWANCE_GLOBAL" && allowanceChargeType != "CHARGE_GLOBAL")
            {
                _codigoError = 263;
                _mensajeError = "Parámetros incorrectos Nodo  allowanceCharge: El campo Allowance Charge Type debe ser 'ALLOWANCE_GLOBAL' o 'CHARGE_GLOBAL'.";
                return;
            }

            if (settlementType != "BILL_BACK" && settlementType != "OFF_INVOICE")
            {
                _codigoError = 263;
                _mensajeError = "Parámetros incorrectos Nodo  allowanceCharge: El campo Settlement Type debe ser 'BILL_BACK' u 'OFF_INVOICE'.";
                return;
            }

            // An empty sequence number is allowed and simply omitted. Only a value longer than 15
            // characters is rejected.
            if (sequenceNumber != "")
            {
                if (sequenceNumber.Length > 15)
                {
                    _codigoError = 263;
                    _mensajeError = "Parámetros incorrectos Nodo  allowanceCharge: El campo Sequence Number debe tener una longitud de entre 1 y 15 caracteres.";
                    return;
                }
            }

            if (specialServicesType != "")
            {
                // The list is delimited with pipes, and the input is wrapped in pipes before the
                // search, so only a whole code matches. For example, "A" becomes "|A|", which is
                // not in the list, although "A" alone would be found inside "|AA|".
                string consSpecialServicesType = "|AA|AJ|ADO|ADT|ADS|ABZ|DA|EAA|EAB|PI|TAE|SAB|RAA|PAD|FG|FA|TD|TS|TX|TZ|ZZZ|VAB|UM|DI|CAC|COD|EAB|FC|FI|HD|QD|";
                if (!consSpecialServicesType.Contains("|" + specialServicesType + "|"))
                {
                    _codigoError = 263;
                    _mensajeError = "Parámetros incorrectos Nodo  allowanceCharge: El campo Special Services Type solo acepta los siguientes valores: AA,AJ,ADO,ADT,ADS,ABZ,DA,EAA,EAB,PI,TAE,SAB,RAA,PAD,FG,FA,TD,TS,TX,TZ,ZZZ,VAB,UM,DI,CAC,COD,EAB,FC,FI,HD,QD";
                    return;
                }
            }


            // rateBase controls whether the percentage is written at all: with an empty base, the
            // percentage argument is ignored whatever its value.
            if (rateBase != "")
            {
                if (rateBase != "INVOICE_VALUE")
                {
                    _codigoError = 263;
                    _mensajeError = "Parámetros incorrectos Nodo  allowanceCharge: El campo Base debe ser 'INVOICE_VALUE'.";
                    return;
                }
            }

            _xmlWrite.WriteStartElement("detallista:allowanceCharge");
            _xmlWrite.WriteAttributeString("allowanceChargeType", allowanceChargeType);
            _xmlWrite.WriteAttributeString("settlementType", settlementType);
            if (sequenceNumber.Trim() != "") _xmlWrite.WriteAttributeString("sequenceNumber", sequenceNumber);
            if (specialServicesType.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:specialServicesType");
                _xmlWrite.WriteNmToken(specialServicesType);
                _xmlWrite.WriteEndElement();
            }
            if (rateBase.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:monetaryAmountOrPercentage");
                _xmlWrite.WriteStartElement("detallista:rate");
                _xmlWrite.WriteAttributeString("base", rateBase);
                _xmlWrite.WriteStartElement("detallista:percentage");
                // percentage is written with the writer's own double conversion rather than
                // FormatoNumero, so _decimales does not affect it. A value of 0 is allowed and
                // written.
                _xmlWrite.WriteValue(percentage);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }

            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Starts a line item. It writes the lineItem element and its gtin, then leaves lineItem
        /// open so the agregarLineItem* methods below write their nodes inside it. Errors here use
        /// code 265.
        /// </summary>
        public void agregarLineItem(string type, int number, string ean)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoDetallista) return;
            if (!_agregadoBuyer) return;

            // The EAN length must be 1 to 14 characters; the content is not checked for digits. An
            // empty EAN is rejected with code 265.
            if (ean.Length < 1 || ean.Length > 14)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem: El campo Código EAN debe tener una longitud de entre 1 y 14 caracteres.";
                return;
            }

            // cerrarNodo runs only after the EAN check passes, so a rejected line item does not
            // change which elements are open on the writer.
            this.cerrarNodo("nodosDetallista");

            _xmlWrite.WriteStartElement("detallista:lineItem");
            if (type.Trim() != "") _xmlWrite.WriteAttributeString("type", type);
            // A number of 0 means no number, so the attribute is left out.
            if (number != 0) _xmlWrite.WriteAttributeString("number", number.ToString());
            _xmlWrite.WriteStartElement("detallista:tradeItemIdentification");
            _xmlWrite.WriteStartElement("detallista:gtin");
            _xmlWrite.WriteValue(ean);
            _xmlWrite.WriteEndElement();
            // This closes tradeItemIdentification only; lineItem stays open on purpose for the
            // child nodes that follow.
            _xmlWrite.WriteEndElement();

            // This flag unlocks agregarLineItemAlternateTradeItemIdentification and
            // agregarLineItemTradeItemDescription.
            _agregadoLineItem = true;
        }

        /// <summary>
        /// Adds an alternate identifier to the open line item. Both the identifier and one of four
        /// type literals are required.
        /// </summary>
        public void agregarLineItemAlternateTradeItemIdentification(string numIdentificacion, string type)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoLineItem) return;

            if (numIdentificacion == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:alternateTradeItemIdentification: El campo Número de Identificación no puede ser vacío.";
                return;
            }

            if (type != "BUYER_ASSIGNED" && type != "SUPPLIER_ASSIGNED" && type != "SERIAL_NUMBER" && type != "GLOBAL_TRADE_ITEM_IDENTIFICATION")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:alternateTradeItemIdentification: El campo Type debe ser 'BUYER_ASSIGNED', 'SUPPLIER_ASSIGNED', 'SERIAL_NUMBER' o 'GLOBAL_TRADE_ITEM_IDENTIFICATION'.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:alternateTradeItemIdentification");
            _xmlWrite.WriteAttributeString("type", type);
            _xmlWrite.WriteValue(numIdentificacion);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Adds a description to the open line item. language is optional but limited to "ES" or
        /// "EN"; longText is mandatory and 1 to 35 characters.
        /// </summary>
        public void agregarLineItemTradeItemDescription(string language, string longText)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoLineItem) return;


            if (language != "")
            {
                if (language != "ES" && language != "EN")
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:tradeItemDescription: El campo Language debe ser 'ES' o 'EN'.";
                    return;
                }
            }

            if (longText.Length < 1 || longText.Length > 35)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:tradeItemDescription: El campo Long Text debe tener una longitud de entre 1 y 35 caracteres.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:tradeItemDescriptionInformation");
            if (language.Trim() != "") _xmlWrite.WriteAttributeString("language", language);
            _xmlWrite.WriteStartElement("detallista:longText");
            _xmlWrite.WriteValue(longText);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes the invoiced quantity and sets _agregadoInvoiceQuantity, which every line-item
        /// method below requires. So this call must come before additional quantity, prices,
        /// customs, logistics, pallet, extended attributes and line-level allowance/charge.
        /// </summary>
        public void agregarLineItemInvoicedQuantity(double cantidadFacturada, string unitMeasure)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoLineItem) return;

            // Only exactly 0 is rejected; negative quantities pass and are written.
            if (cantidadFacturada == 0)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:invoicedQuantity: El campo Cantidad Facturada no puede ser 0.";
                return;
            }

            if (unitMeasure == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:invoicedQuantity: El campo Unit Of Measure no puede quedar vacío.";
                return;
            }

            // The unit is written as an attribute, and any space character in it is rejected; for
            // example "PCE" passes and "PC E" fails.
            if (unitMeasure.Contains(" "))
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo lineItem:invoicedQuantity: El campo Unit Of Measure no puede contener espacios en blanco.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:invoicedQuantity");
            _xmlWrite.WriteAttributeString("unitOfMeasure", unitMeasure);
            // Unlike the prices below, the quantity goes through FormatoNumero with _decimales.
            _xmlWrite.WriteValue(FormatoNumero(cantidadFacturada, _decimales));
            _xmlWrite.WriteEndElement();

            _agregadoInvoiceQuantity = true;
        }

        /// <summary>
        /// Adds an extra quantity, either consumer units or free goods, as a whole number other
        /// than 0.
        /// </summary>
        public void agregarLineItemAdditionalQuantity(int cantidadAdicional, string quantityType)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (cantidadAdicional == 0)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:additionalQuantity: El campo Cantidad Adicional no puede ser 0.";
                return;
            }

            if (quantityType != "NUM_CONSUMER_UNITS" && quantityType != "FREE_GOODS")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:additionalQuantity: El campo Quantity Type debe ser 'NUM_CONSUMER_UNITS' o 'FREE_GOODS'.";
                return;
            }

            // The element and attribute names are written exactly as they are spelled here.
            _xmlWrite.WriteStartElement("detallista:aditionalQuantity");
            _xmlWrite.WriteAttributeString("QuantityType", quantityType);
            _xmlWrite.WriteValue(cantidadAdicional);
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes the gross unit price. A value of 0 is rejected; the double is written with the
        /// writer's own conversion, not FormatoNumero.
        /// </summary>
        public void agregarLineItemGrossPrice(double amount)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (amount == 0)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:grossPrice: El campo Amount no puede ser 0";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:grossPrice");
            _xmlWrite.WriteStartElement("detallista:Amount");
            _xmlWrite.WriteValue(amount);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes the net unit price with the same rules as agregarLineItemGrossPrice: 0 is
        /// rejected and no _decimales formatting is applied.
        /// </summary>
        public void agregarLineItemNetPrice(double amount)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (amount == 0)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:netPrice: El campo Amount no puede ser 0";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:netPrice");
            _xmlWrite.WriteStartElement("detallista:Amount");
            _xmlWrite.WriteValue(amount);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes AdditionalInformation. If either argument is given, type must be "ON". If both
        /// are empty, the check is skipped and an empty AdditionalInformation element is still
        /// written.
        /// </summary>
        public void agregarLineItemAdditionalInformation(string referenceIdentification, string type)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (referenceIdentification != "" || type != "")
            {
                if (type != "ON")
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:AdditionalInformation: El campo Type debe ser 'ON'.";
                    return;
                }
            }

            _xmlWrite.WriteStartElement("detallista:AdditionalInformation");
            // The child is written only when referenceIdentification has non-space text. With type
            // "ON" and an empty or all-space reference, the wrapper element is written empty.
            if (referenceIdentification.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:referenceIdentification");
                _xmlWrite.WriteAttributeString("type", type);
                _xmlWrite.WriteValue(referenceIdentification);
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes a customs node. The GLN is optional but must be exactly 13 characters when given.
        /// Identification, type "TN", a parseable date and a name are all required.
        /// </summary>
        public void agregarLineItemCustoms(string gln, string alternatePartyIdentification, string type, string refereneceDate, string name)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (gln != "")
            {
                if (gln.Length != 13)
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:Customs: El campo GLN debe tener una longitud de 13 caracteres.";
                    return;
                }
            }

            if (alternatePartyIdentification == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:Customs: El campo Alternate Party Identification no puede quedar vacío.";
                return;
            }

            if (type != "TN")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:Customs: El campo Type debe ser 'TN'.";
                return;
            }

            DateTime rdate;
            // DateTime.Parse follows the current culture, so the same text can parse differently
            // on different machines. Any parse failure, including null input, is caught here and
            // reported as an invalid format.
            try
            {
                rdate = DateTime.Parse(refereneceDate);
            }
            catch
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:Customs: El campo Reference Date tiene un formato no válido.";
                return;
            }

            if (name == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:Customs: El campo Name no puede quedar vacío.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:Customs");
            if (gln.Trim() != "")
            {
                _xmlWrite.WriteStartElement("detallista:gln");
                _xmlWrite.WriteValue(gln);
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteStartElement("detallista:alternatePartyIdentification");
            _xmlWrite.WriteAttributeString("type", type);
            _xmlWrite.WriteValue(alternatePartyIdentification);
            _xmlWrite.WriteEndElement();

            _xmlWrite.WriteStartElement("detallista:ReferenceDate");
            // The K specifier adds zone information based on the parsed value's Kind. Text without
            // an offset parses as Unspecified, and K then adds nothing; text with an offset is
            // converted to local time, and K then writes the local offset.
            _xmlWrite.WriteValue(rdate.ToString("yyyy-MM-ddK"));
            _xmlWrite.WriteEndElement();
                
            _xmlWrite.WriteStartElement("detallista:nameAndAddress");
            _xmlWrite.WriteStartElement("detallista:name");
            _xmlWrite.WriteValue(name);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes a logistic unit with a required container code and a type of "BJ" or "SRV".
        /// </summary>
        public void agregarLineItemLogisticUnits(string containerCode, string type)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (containerCode == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:LogisticUnits: El campo Container Code no puede quedar vacío.";
                return;
            }

            if (type != "BJ" && type != "SRV")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:LogisticUnits: El campo Type debe ser 'BJ' o 'SRV'.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:LogisticUnits");
            _xmlWrite.WriteStartElement("detallista:serialShippingContainerCode");
            _xmlWrite.WriteAttributeString("type", type);
            _xmlWrite.WriteValue(containerCode);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes pallet information. All four arguments are required: the quantity is free text of
        /// 1 to 15 characters, and type and payment method must match fixed literals.
        /// </summary>
        public void agregarLineItemPalletInformation(string palletQuantity, string description, string type, string transportMethodOfPayment)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            // palletQuantity is checked only for length, so non-numeric text passes and is written
            // as it is.
            if (palletQuantity == "" || palletQuantity.Length > 15)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:palletInformation: El campo Pallet Quantity debe tener una longitud de entre 1 y 15 caracteres.";
                return;
            }

            if (description == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:palletInformation: El campo Description no puede quedar vacío.";
                return;
            }

            if (type != "EXCHANGE_PALLETS" && type != "RETURN_PALLETS" && type != "PALLET_80x100" && type != "CASE" && type != "BOX")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:palletInformation: El campo Type debe ser 'EXCHANGE_PALLETS', 'RETURN_PALLETS', 'PALLET_80x100', 'CASE' o 'BOX'.";
                return;
            }

            if (transportMethodOfPayment != "PREPAID_BY_SELLER" && transportMethodOfPayment != "PAID_BY_BUYER")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:palletInformation: el campo transport: Method Of Payment debe ser 'PREPAID_BY_SELLER' o 'PAID_BY_BUYER'.";
                return;
            }

            _xmlWrite.WriteStartElement("detallista:palletInformation");
            _xmlWrite.WriteStartElement("detallista:palletQuantity");
            _xmlWrite.WriteValue(palletQuantity);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteStartElement("detallista:description");
            _xmlWrite.WriteAttributeString("type", type);
            _xmlWrite.WriteValue(description);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteStartElement("detallista:transport");
            _xmlWrite.WriteStartElement("detallista:methodOfPayment");
            // WriteNmToken receives only one of the two literals checked above, both of which are
            // valid name tokens.
            _xmlWrite.WriteNmToken(transportMethodOfPayment);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }
        
        /// <summary>
        /// Writes extended attributes with a required lot number and an optional production date.
        /// </summary>
        public void agregarLineItemExtendedAttributes(string lotNumber, string productionDate)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (lotNumber == "")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:extendedAttributes: El campo Lot Number no puede quedar vacío.";
                return;
            }

            // pdate keeps its default value unless productionDate is given. The attribute below is
            // written only in that same case, so the default is never output.
            DateTime pdate = new DateTime();
            if (productionDate != "")
            {
                try
                {
                    pdate = DateTime.Parse(productionDate);
                }
                catch
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:lotNumber: El campo Production Date no tiene un formato válido.";
                    return;
                }
            }

            _xmlWrite.WriteStartElement("detallista:extendedAttributes");
            _xmlWrite.WriteStartElement("detallista:lotNumber");
            // Only the date part is written; any time of day in the input is dropped by the
            // yyyy-MM-dd format.
            if (productionDate != "") _xmlWrite.WriteAttributeString("productionDate", pdate.ToString("yyyy-MM-dd"));
            _xmlWrite.WriteValue(lotNumber);
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }

        /// <summary>
        /// Writes an allowanceCharge node inside the open line item. Its rules differ from
        /// agregarAllowanceCharge: settlementType is optional and has its own three literals,
        /// errors use code 265, and a percentage per unit is mandatory.
        /// </summary>
        public void agregarLineItemAllowanceCharge(string allowanceChargeType, string settlementType, string sequenceNumber, string specialServicesType, string percentagePerUnit, string amountPerUnit)
        {
            if (this._mensajeError != "") return;

            if (!_agregadoInvoiceQuantity) return;

            if (allowanceChargeType != "ALLOWANCE_GLOBAL" && allowanceChargeType != "CHARGE_GLOBAL")
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Allowance Charge Type debe ser 'ALLOWANCE_GLOBAL' o 'CHARGE_GLOBAL'.";
                return;
            }

            if (settlementType != "")
            {
                if (settlementType != "OFF_INVOICE" && settlementType != "CHARGE_TO_BE_PAID_BY_VENDOR" && settlementType != "CHARGE_TO_BE_PAID_BY_CUSTOMER")
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Settlement Type debe ser 'OFF_INVOICE', 'CHARGE_TO_BE_PAID_BY_VENDOR' o 'CHARGE_TO_BE_PAID_BY_CUSTOMER'.";
                    return;
                }
            }

            if (sequenceNumber != "")
            {
                if (sequenceNumber.Length > 15)
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Sequence Number debe tener una longitud máxima de 15 caracteres.";
                    return;
                }
            }

            if (specialServicesType != "")
            {
                // This list lacks "TZ", which the document-level list accepts, so "TZ" passes in
                // agregarAllowanceCharge but is rejected here. Whole-code matching uses the same
                // pipe wrapping.
                string consSpecialServicesType = "|AA|ADS|ADO|ABZ|DA|EAA|PI|TAE|SAB|RAA|PAD|FG|FA|TD|TS|TX|ZZZ|VAB|UM|DI|ADT|AJ|CAC|COD|EAB|FC|FI|HD|QD|";
                if (!consSpecialServicesType.Contains("|" + specialServicesType + "|"))
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Special Services Type debe ser uno de los siguientes: AA,ADS,ADO,ABZ,DA,EAA,PI,TAE,SAB,RAA,PAD,FG,FA,TD,TS,TX,ZZZ,VAB,UM,DI,ADT,AJ,CAC,COD,EAB,FC,FI,HD,QD";
                    return;
                }
            }

            // percentagePerUnit is required and limited to 1 to 5 characters of free text; unlike
            // the paymentTerms percentage, it gets no name-token check.
            if (percentagePerUnit.Length < 1 || percentagePerUnit.Length > 5)
            {
                _codigoError = 265;
                _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Percentage Per Unit debe tener una longitud de entre 1 y 5 caracteres.";
                return;
            }

            // The inner length check can only fail for more than 5 characters, because the outer
            // test already excludes the empty string.
            if (amountPerUnit != "")
            {
                if (amountPerUnit.Length < 1 || amountPerUnit.Length > 5)
                {
                    _codigoError = 265;
                    _mensajeError = "Parámetros incorrectos Nodo  lineItem:allowanceCharge: El campo Amount Per Unit debe tener una longitud de entre 1 y 5 caracteres.";
                    return;
                }
            }
            
            _xmlWrite.WriteStartElement("detallista:allowanceCharge");
            _xmlWrite.WriteAttributeString("allowanceChargeType", allowanceChargeType);
            // These tests compare with "" instead of using Trim(), so they match the validation
            // above exactly.
            if (settlementType != "") _xmlWrite.WriteAttributeString("settlementType", settlementType);
            if (sequenceNumber != "") _xmlWrite.WriteAttributeString("sequenceNumber", sequenceNumber);
            if (specialServicesType != "")
            {
                _xmlWrite.WriteStartElement("detallista:specialServicesType");
                _xmlWrite.WriteNmToken(specialServicesType);
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteStartElement("detallista:monetaryAmountOrPercentage");
            _xmlWrite.WriteStartElement("detallista:percentagePerUnit");
            _xmlWrite.WriteValue(percentagePerUnit);
            _xmlWrite.WriteEndElement();
            // ratePerUnit is nested inside monetaryAmountOrPercentage after percentagePerUnit, and
            // it is written only when an amount is given.
            if (amountPerUnit != "")
            {
                _xmlWrite.WriteStartElement("detallista:ratePerUnit");
                _xmlWrite.WriteStartElement("detallista:amountPerUnit");
                _xmlWrite.WriteValue(amountPerUnit);
                _xmlWrite.WriteEndElement();
                _xmlWrite.WriteEndElement();
            }
            _xmlWrite.WriteEndElement();
            _xmlWrite.WriteEndElement();
        }
    }
#endregion
}
