/*
 * Decides whether a new terminal operation may start by looking at the last stored transaction. A
 * missing or successful record lets the caller proceed. Otherwise a request derived from that
 * record is sent through the retry wrapper, the outcome is written back under the same record id,
 * and the terminal's answer decides the result. When that request succeeds, the cardholder receipt
 * is printed. Report calls this check before building its own request.
 */
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using Resto.Front.Api.Worldline.Resource;
using Resto.Front.Api.Worldline.Storages;
using System.Threading;

namespace Resto.Front.Api.Worldline.Helper
{
    internal class TransactionCoordinator : ITransactionCoordinator
    {
        #region Fields

        private IPluginContextWrapper _pluginContext;
        /// <summary>
        /// This code passes the check: the validator's table describes it as the operation not
        /// being found in the terminal journal.
        /// </summary>
        private const string SUCCESS_CODE_TO_VERIFY_PREVIOUS_TRANSACTION = "NF";
        /// <summary>
        /// The delay in milliseconds, 2000, before the cardholder receipt of a successful recovery
        /// request is printed.
        /// </summary>
        private const int TimePrintAutoVoid = 2 * 1000; // 2s
        private readonly IWorldlineWebSocket _worldlineWebSocket;
        private readonly IExecuteWithRetry _executeWithRetry;
        private readonly IDocumentGenerator _documentGenerator;
        private readonly ILog _log;
        private readonly IStorage _storage;

        #endregion Fields

        #region Methods

        public TransactionCoordinator(IPluginContextWrapper pluginContext, IStorage storage, IWorldlineWebSocket worldlineWebSocket, IExecuteWithRetry executeWithRetry, IDocumentGenerator documentGenerator)
        {
            _pluginContext = pluginContext;
            _documentGenerator = documentGenerator;
            _worldlineWebSocket = worldlineWebSocket;
            _executeWithRetry = executeWithRetry;
            _log = _pluginContext.Log;
            _storage = storage;
        }

        public bool ValidatePreviousTransaction(IViewManager viewManager, out string error)
        {
            _log.DebugInfo("Start");

            error = string.Empty;

            TransactionEntity lastTransaction = _storage.GetLastTransaction();

            if (lastTransaction == null)
            {
                _log.DebugWarn("Finished: lastTransaction == null result is", true);

                return true;
            }

            if (lastTransaction.IsSuccess)
            {
                _log.DebugInfo("Finished: lastTransaction.IsSuccess", true);

                return true;
            }

            // If no request can be built from the record, the check passes without contacting the
            // terminal.
            Request request = Request.GetLastTransaction(lastTransaction);

            if (request == null)
            {
                _log.DebugInfo("Finished: request == null, result is", true);

                return true;
            }

            Response response = _executeWithRetry.Execute(() => _worldlineWebSocket.GetResponse(viewManager, request), viewManager);

            // The record is saved before the response is inspected, so even a null response is
            // persisted under the original id.
            TransactionEntity transactionToSave = TransactionEntity.GetTransactionEntity(lastTransaction.Id, request, response);

            _storage.SaveOrUpdate(transactionToSave);

            if (response == null)
            {
                _log.DebugError("Finished: response is null result is", false);

                return false;
            }

            if (response.Result)
            {
                _log.DebugInfo("Finished response.Result is", response.Result);

                // This blocks the calling thread for two seconds before printing.
                Thread.Sleep(TimePrintAutoVoid);

                // A missing cardholder receipt produces a document built from an empty string. The
                // receipt goes to the printer returned by TryGetReceiptChequePrinter.
                Document document = _documentGenerator.GetDocument(response.CardholderReceipt ?? string.Empty);
                var printerQueueRef = _pluginContext.OperationService.TryGetReceiptChequePrinter(false);
                _pluginContext.OperationService.Print(printerQueueRef, document, false);

                return true;
            }

            if (response.ResponseCode == SUCCESS_CODE_TO_VERIFY_PREVIOUS_TRANSACTION)
            {
                _log.DebugWarn("Finished: Auto-Void not executed: Original transaction not found. Proceeding with new operation. result is", true);

                return true;
            }

            // Any other code fails the check. The error is the ErrorCode label, a colon, the code,
            // a newline and the terminal's response text.
            _log.DebugError($"Finished:{response.ResponseCode}\n{response.ResponseText} result is", false);

            error = $"{Resource.Resource.ErrorCode}: {response.ResponseCode}\n{response.ResponseText}";

            return false;
        }

        #endregion Methods
    }
}
