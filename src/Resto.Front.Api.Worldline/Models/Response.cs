/*
 * Holds the terminal's reply to a request. It is deserialized by Newtonsoft through the private
 * JsonConstructor or built directly with the GetResponse factory. Every property has a private
 * setter assigned in the constructor, so a Response is not changed after it is created. The
 * payment processor stores it as JSON with each transaction and parses it back for a refund to
 * reuse RRN and Invoice. It also copies CardholderReceipt into the payment context. Value-type
 * properties cannot be null, so NullValueHandling.Ignore has no effect on them and they are always
 * written when serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace Resto.Front.Api.Worldline.Models
{

    ///<summary>
    ///<para>The Response class is a subordinate class for processing responses to requests</para>
    ///<para>This class processes information received from a POS terminal</para>
    ///</summary>
    internal class Response
    {
        /// <summary>
        /// A non-nullable long, so a reply without a CRN key deserializes to 0 rather than failing.
        /// </summary>
        [JsonProperty("CRN", NullValueHandling = NullValueHandling.Ignore)]
        public long CRN { get; private set; }

        /// <summary>
        /// May be null when the terminal omits it. Nothing in this class checks the format of any
        /// string field.
        /// </summary>
        [JsonProperty("PAN", NullValueHandling = NullValueHandling.Ignore)]
        public string? PAN { get; private set; }

        /// <summary>
        /// ReturnPayment passes this stored value as the CRN of the refund request. A reply that
        /// lacked the RRN key therefore gives a refund CRN of 0.
        /// </summary>
        [JsonProperty("RRN", NullValueHandling = NullValueHandling.Ignore)]
        public long RRN { get; private set; }

        /// <summary>
        /// An int as received. Nothing here converts it back to the decimal sum used by the payment
        /// processor.
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public int Amount { get; private set; }

        [JsonProperty("authCode", NullValueHandling = NullValueHandling.Ignore)]
        public string? AuthCode { get; private set; }

        [JsonProperty("batchId", NullValueHandling = NullValueHandling.Ignore)]
        public string? BatchId { get; private set; }

        /// <summary>
        /// The payment processor copies this into the payment context only when it is neither null
        /// nor empty.
        /// </summary>
        [JsonProperty("cardholderReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public string? CardholderReceipt { get; private set; }

        [JsonProperty("cardholderVerChar", NullValueHandling = NullValueHandling.Ignore)]
        public string? CardholderVerChar { get; private set; }

        /// <summary>
        /// Holds whatever integer the terminal sends; 0 when the key is absent.
        /// </summary>
        [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
        public int Currency { get; private set; }

        [JsonProperty("datetime", NullValueHandling = NullValueHandling.Ignore)]
        public string? Datetime { get; private set; }

        [JsonProperty("dlgDisabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool DlgDisabled { get; private set; }

        /// <summary>
        /// Reused as the invoice of a refund request. It is 0 when the reply lacked the key, and
        /// that 0 is then sent, because 0 is not null and is not omitted.
        /// </summary>
        [JsonProperty("invoice", NullValueHandling = NullValueHandling.Ignore)]
        public int Invoice { get; private set; }

        [JsonProperty("issuer", NullValueHandling = NullValueHandling.Ignore)]
        public string? Issuer { get; private set; }

        [JsonProperty("merchantId", NullValueHandling = NullValueHandling.Ignore)]
        public string? MerchantId { get; private set; }

        /// <summary>
        /// A plain string here, unlike the OperationsTypes enum in Request, so any value the
        /// terminal sends is accepted without mapping.
        /// </summary>
        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public string? Operation { get; private set; }

        [JsonProperty("responseCode", NullValueHandling = NullValueHandling.Ignore)]
        public string? ResponseCode { get; private set; }

        [JsonProperty("responseText", NullValueHandling = NullValueHandling.Ignore)]
        public string? ResponseText { get; private set; }

        /// <summary>
        /// False when the key is missing, so an incomplete reply reads the same as a negative
        /// result.
        /// </summary>
        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public bool Result { get; private set; }

        [JsonProperty("terminalId", NullValueHandling = NullValueHandling.Ignore)]
        public string? TerminalId { get; private set; }

        /// <summary>
        /// Stored like the other fields but not used by the payment processor. Only the cardholder
        /// receipt is passed on.
        /// </summary>
        [JsonProperty("merchantReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public string? MerchantReceipt { get; private set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string? Title { get; private set; }

        [JsonProperty("pinBlock", NullValueHandling = NullValueHandling.Ignore)]
        public string? PinBlock { get; private set; }

        [JsonProperty("expirationDate", NullValueHandling = NullValueHandling.Ignore)]
        public string? ExpirationDate { get; private set; }

        [JsonProperty("track2", NullValueHandling = NullValueHandling.Ignore)]
        public string? Track2 { get; private set; }

        [JsonProperty("hostId", NullValueHandling = NullValueHandling.Ignore)]
        public string? HostId { get; private set; }

        /// <summary>
        /// Null when the reply has no text key, so callers must check before enumerating it.
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<string> Text { get; private set; }


        /// <summary>
        /// Newtonsoft matches these parameters to JSON keys by name and passes defaults for absent
        /// keys. Unknown keys in the reply are ignored. The parameter order, with title before
        /// merchantReceipt, differs from the property order.
        /// </summary>
        [JsonConstructor]
        private Response(long cRN,
                         string? pAN,
                         long rRN,
                         int amount,
                         string? authCode,
                         string? batchId,
                         string? cardholderReceipt,
                         string? cardholderVerChar,
                         int currency,
                         string? datetime,
                         bool dlgDisabled,
                         int invoice,
                         string? issuer,
                         string? merchantId,
                         string? operation,
                         string? responseCode,
                         string? responseText,
                         bool result,
                         string? terminalId,
                         string? title,
                         string? merchantReceipt,
                         string? pinBlock,
                         string? expirationDate,
                         string? track2,
                         string? hostId,
                         IEnumerable<string> text)
        {
            CardholderReceipt = cardholderReceipt;
            CardholderVerChar = cardholderVerChar;
            MerchantReceipt = merchantReceipt;
            ExpirationDate = expirationDate;
            ResponseText = responseText;
            ResponseCode = responseCode;
            DlgDisabled = dlgDisabled;
            MerchantId = merchantId;
            TerminalId = terminalId;
            Operation = operation;
            AuthCode = authCode;
            Datetime = datetime;
            Currency = currency;
            PinBlock = pinBlock;
            BatchId = batchId;
            Invoice = invoice;
            Amount = amount;
            Issuer = issuer;
            Result = result;
            Track2 = track2;
            HostId = hostId;
            Title = title;
            Text = text;
            CRN = cRN;
            PAN = pAN;
            RRN = rRN;
        }

        /// <summary>
        /// Builds a Response in code with the same positional order as the constructor. A caller
        /// using positional arguments must follow that order exactly, because neighbouring string
        /// parameters cannot be told apart by type.
        /// </summary>
        internal static Response GetResponse(long cRN,
                                             string? pAN,
                                             long rRN,
                                             int amount,
                                             string? authCode,
                                             string? batchId,
                                             string? cardholderReceipt,
                                             string? cardholderVerChar,
                                             int currency,
                                             string? datetime,
                                             bool dlgDisabled,
                                             int invoice,
                                             string? issuer,
                                             string? merchantId,
                                             string? operation,
                                             string? responseCode,
                                             string? responseText,
                                             bool result,
                                             string? terminalId,
                                             string? title,
                                             string? merchantReceipt,
                                             string? pinBlock,
                                             string? expirationDate,
                                             string? track2,
                                             string? hostId,
                                             IEnumerable<string> text)
            => new Response(cRN,
                            pAN,
                            rRN,
                            amount,
                            authCode,
                            batchId,
                            cardholderReceipt,
                            cardholderVerChar,
                            currency,
                            datetime,
                            dlgDisabled,
                            invoice,
                            issuer,
                            merchantId,
                            operation,
                            responseCode,
                            responseText,
                            result,
                            terminalId,
                            title,
                            merchantReceipt,
                            pinBlock,
                            expirationDate,
                            track2,
                            hostId,
                            text);
    }
}
