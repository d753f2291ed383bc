/*
 * Adds card payments and refunds to the front-end API by sending each request through the injected
 * IWorldlineWebSocket. Pay and ReturnPayment follow the same path. The coordinator checks the
 * previous transaction, a Request is built from settings and order data, the call runs through the
 * retry wrapper, and the request and response are saved as a TransactionEntity. Only after saving
 * is the response validated, so replies that fail validation are stored too. A refund depends on
 * the stored sale: it finds the entity by order id and parses its saved response. Failures reach
 * the host as PaymentActionFailedException, and the other interface members do nothing.
 */
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using Resto.Front.Api.Worldline.Storages;

namespace Resto.Front.Api.Worldline.PaymentProcessor
{
    /// <summary>
    /// Worldline payment processor.
    /// </summary>
    internal sealed class WorldlinePaymentProcessor : IPaymentProcessor
    {
        private readonly ITransactionCoordinator _transactionCoordinator;
        private readonly IExecuteWithRetry _executeWithRetry;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IWorldlineWebSocket _worldlineWebSocket;
        private readonly IValidate _validate;
        private readonly ILog _log;
        private readonly IStorage _storage;

        /// <summary>
        /// Key and name are the same fixed string and do not depend on settings.
        /// </summary>
        public string PaymentSystemKey => "Worldline";

        public string PaymentSystemName => "Worldline";

        public WorldlinePaymentProcessor(
            IPluginContextWrapper pluginContext,
            IWorldlineWebSocket webSocket,
            IStorage storage,
            ISettingsProvider settingsProvider,
            IValidate validate,
            ITransactionCoordinator transactionCoordinator,
            IExecuteWithRetry executeWithRetry)
        {
            _transactionCoordinator = transactionCoordinator;
            _executeWithRetry = executeWithRetry;
            _settingsProvider = settingsProvider;
            _worldlineWebSocket = webSocket;
            _validate = validate;
            _log = pluginContext.Log;
            _storage = storage;
        }

        /// <inheritdoc />
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;

        /// <inheritdoc />
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        /// <inheritdoc />
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        /// <inheritdoc />
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }

        /// <inheritdoc />
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        /// <inheritdoc />
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }

        /// <inheritdoc />
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) => false;

        /// <inheritdoc />
        public void Pay(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            _log.DebugInfo("\n" + new string('=', 60) + "\nStart Data",
                           $"Sum is{sum}, orderId is:{order.Id}, paymentTypeId is{paymentItem.Id}, transactionId is {transactionId}");

            // Runs before any request is built, so a failed check stops the payment without
            // contacting the terminal.
            if (!_transactionCoordinator.ValidatePreviousTransaction(viewManager, out string validationMessage))
                throw new PaymentActionFailedException(validationMessage);

            // The datetime field comes from the order's open time rather than the current time.
            // The CRN comes from the order number through GenerateCRN.
            Request request = Models.Request.GetTransaction(order.OpenTime,
                                                            _settingsProvider.LanguageUI,
                                                            _settingsProvider.ECRNameVersion,
                                                            order.Number.GenerateCRN(),
                                                            _settingsProvider.DialogsDisabled,
                                                            Enums.OperationsTypes.Sale,
                                                            sum,
                                                            Enums.ReversalType.User,
                                                            _settingsProvider.NonBankingCardsAllowed);

            // The lambda captures one request object, so every retry sends identical data.
            Response response = _executeWithRetry.Execute(() => _worldlineWebSocket.GetResponse(viewManager, request), viewManager);

            // Keyed by order.Id, which is the key ReturnPayment later uses to find this sale.
            TransactionEntity transactionEntity = TransactionEntity.GetTransactionEntity(order.Id, request, response);
            _log.DebugInfo("transactionEntity", transactionEntity);
            // Saved before validation, so a failed or declined reply is persisted as well as a
            // successful one.
            _storage.SaveOrUpdate(transactionEntity);

            if (!_validate.IsValidateResponse(response,
                                              out string message))
            {
                throw new PaymentActionFailedException(message);
            }

            // Reached only when validation passed, so the receipt is attached only to successful
            // payments.
            SetCustomData(context, response);

            _log.DebugInfo("Finished");
        }
        /// <inheritdoc />
        public void ReturnPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            _log.DebugInfo("\n" + new string('=', 60) + "\nStart Data",
                           $"Sum is{sum}, orderId is:{orderId}, paymentTypeId is{paymentTypeId}, transactionId is {transactionId}");

            if (!_transactionCoordinator.ValidatePreviousTransaction(viewManager, out string validationMessage))
                throw new PaymentActionFailedException(validationMessage);

            // A null orderId becomes Guid.Empty, and the lookup is then made with that value.
            TransactionEntity transactionEntity = _storage.GetTransactionByOrderId(orderId.GetValueOrDefault());

            _log.DebugInfo("transactionEntity", transactionEntity);

            // Stops the refund when no sale was stored for the order.
            if (!_validate.HasTransactionEntity(transactionEntity, out string getPreviousTransactionMessage))
            {
                throw new PaymentActionFailedException(getPreviousTransactionMessage);
            }

            // The stored sale response is the only source of the RRN and Invoice the refund needs.
            if (!transactionEntity.ResponseJson.TryParseJson(out Response oldResponse, out string parceMessage))
            {
                throw new PaymentActionFailedException(parceMessage);
            }

            // The current time is used here, unlike Pay. The earlier sale's RRN is passed in the
            // CRN slot, and its Invoice is sent as the invoice.
            Request returnRequest = Models.Request.GetTransaction(DateTime.Now,
                                                                  _settingsProvider.LanguageUI,
                                                                  _settingsProvider.ECRNameVersion,
                                                                  oldResponse.RRN,
                                                                  _settingsProvider.DialogsDisabled,
                                                                  Enums.OperationsTypes.Refund,
                                                                  sum,
                                                                  Enums.ReversalType.User,
                                                                  _settingsProvider.NonBankingCardsAllowed,
                                                                  oldResponse.Invoice);

            Response response = _executeWithRetry.Execute(() => _worldlineWebSocket.GetResponse(viewManager, returnRequest), viewManager);
            // Built from the Id of the stored sale entity instead of from orderId.
            TransactionEntity returnTransactionEntity = TransactionEntity.GetTransactionEntity(transactionEntity.Id,
                                                                                               returnRequest,
                                                                                               response);

            // As in Pay, saved before validation, so failed refund replies are also kept.
            _storage.SaveOrUpdate(returnTransactionEntity);

            if (!_validate.IsValidateResponse(response,
                                              out string message))
            {
                throw new PaymentActionFailedException(message);
            }

            SetCustomData(context, response);

            _log.DebugInfo("Finished");
        }

        /// <summary>
        /// Does nothing when the response is null, when its cardholder receipt is null or empty, or
        /// when no context was given.
        /// </summary>
        private void SetCustomData(IPaymentDataContext context, Response response)
        {
            if (!string.IsNullOrEmpty(response?.CardholderReceipt) && context != null)
                context.SetCustomData(response.CardholderReceipt);
        }
    }
}
