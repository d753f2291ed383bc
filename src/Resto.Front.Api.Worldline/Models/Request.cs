/*
 * Builds the JSON body of a terminal command, either fresh from payment data or by reloading a
 * stored request and turning it into an automatic void. Properties have private setters, so values
 * come only from the constructor, from the factories in this class, or from Newtonsoft
 * deserialization through the JsonConstructor. Nullable properties left null are dropped from the
 * JSON by NullValueHandling.Ignore. The non-nullable ones, such as ReceiptLineLength, DlgDisabled,
 * Operation and ReversalType, are always written.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Worldline.Enums;
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Storages;
using System;


namespace Resto.Front.Api.Worldline.Models
{
    ///<summary>
    ///<para>The Request class is a subsidiary class for processing requests.</para>
    ///<para>This class stores the parameters for executing a specific command.</para>
    ///</summary>
    internal class Request
    {
        /// <summary>
        /// Every request built by GetTransaction sends this as receiptLineLength. A request
        /// reloaded by GetLastTransaction keeps whatever value was stored.
        /// </summary>
        private const int DEFAULT_RECEIPT_LINE = 40;

        [JsonProperty("ecrNameVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string? EcrNameVersion { get; private set; }

        [JsonProperty("receiptLineLength", NullValueHandling = NullValueHandling.Ignore)]
        public int ReceiptLineLength { get; private set; }

        [JsonProperty("CRN", NullValueHandling = NullValueHandling.Ignore)]
        public long? CRN { get; private set; }

        [JsonProperty("dlgDisabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool DlgDisabled { get; private set; }

        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public OperationsTypes Operation { get; private set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public int? Amount { get; private set; }

        [JsonProperty("reversalType", NullValueHandling = NullValueHandling.Ignore)]
        public ReversalType ReversalType { get; private set; }

        [JsonProperty("datetime", NullValueHandling = NullValueHandling.Ignore)]
        public string? Datetime { get; private set; }

        [JsonProperty("languageUI", NullValueHandling = NullValueHandling.Ignore)]
        public string LanguageUI { get; private set; }

        [JsonProperty("invoice", NullValueHandling = NullValueHandling.Ignore)]
        public int? Invoice { get; private set; }

        [JsonProperty("nonBankingCardsAllowed", NullValueHandling = NullValueHandling.Ignore)]
        public bool NonBankingCardsAllowed { get; private set; }


        /// <summary>
        /// Newtonsoft uses this when stored JSON is parsed back. Keys missing from the JSON arrive
        /// as default values: null for the nullable parameters, 0 or false otherwise.
        /// </summary>
        [JsonConstructor]
        private Request(string dateTime,
                        string languageUI,
                        string ecrNameVersion,
                        int receiptLineLength,
                        long? cRN,
                        bool dlgDisabled,
                        OperationsTypes operationsTypes,
                        int? amount,
                        ReversalType reversalType,
                        int? invoice,
                        bool nonBankingCardsAllowed)
        {
            NonBankingCardsAllowed = nonBankingCardsAllowed;
            ReceiptLineLength = receiptLineLength;
            EcrNameVersion = ecrNameVersion;
            Operation = operationsTypes;
            ReversalType = reversalType;
            DlgDisabled = dlgDisabled;
            LanguageUI = languageUI;
            Datetime = dateTime;
            Invoice = invoice;
            Amount = amount;
            CRN = cRN;
        }

        /// <summary>
        /// The time is written as twelve digits in yyMMddHHmmss form with a 24-hour clock. The
        /// decimal amount is converted by the ToInt extension. Invoice defaults to null and is then
        /// left out of the JSON; only a caller that passes one, such as the refund path, sends it.
        /// </summary>
        internal static Request GetTransaction(DateTime time,
                                               string languageUI,
                                               string ecrNameVersion,
                                               long? cRN,
                                               bool dlgDisabled,
                                               OperationsTypes operationsTypes,
                                               decimal? amount,
                                               ReversalType reversalType,
                                               bool nonBankingCardsAllowed,
                                               int? invoice = null)
            => new Request(time.ToString("yyMMddHHmmss"),
                           languageUI,
                           ecrNameVersion,
                           DEFAULT_RECEIPT_LINE,
                           cRN,
                           dlgDisabled,
                           operationsTypes,
                           amount.ToInt(),
                           reversalType,
                           invoice,
                           nonBankingCardsAllowed);

        /// <summary>
        /// Returns null when the stored RequestJson cannot be parsed, so callers must check the
        /// result before using it.
        /// </summary>
        internal static Request GetLastTransaction(TransactionEntity lastTransaction)
        {
            if (!lastTransaction.RequestJson.TryParseJson(out Request tempRequest, out _))
                return null;

            // Keeps the stored CRN, invoice and settings but turns the request into a Void with
            // AutoVoid reversal. Setting Amount and Datetime to null removes both keys from the
            // serialized JSON.
            tempRequest.ReversalType = ReversalType.AutoVoid;
            tempRequest.Operation = OperationsTypes.Void;
            tempRequest.Amount = null;
            tempRequest.Datetime = null;

            return tempRequest;
        }
    }
}
