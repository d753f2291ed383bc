/*
 * Runs the terminal X and Z reports. Each public method first has the transaction coordinator
 * resolve any unfinished previous transaction, then builds a Report or Settlement request from the
 * current settings and sends it over the web socket through the retry wrapper. Only when the
 * validator accepts the response is the merchant receipt turned into a document and printed. A
 * rejected response shows the operator an error instead of printing, and a failed
 * previous-transaction check throws before any request is sent.
 */
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Enums;
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using Resto.Front.Api.Worldline.Resource;
using System;

namespace Resto.Front.Api.Worldline.Helper
{
    internal class Report : IReport
    {
        #region Field

        private readonly ITransactionCoordinator _transactionCoordinator;
        private readonly IOperationService _operationService;
        private readonly IDocumentGenerator _documentGenerator;
        private readonly IExecuteWithRetry _executeWithRetry;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IWorldlineWebSocket _worldlineWebSocket;
        private readonly IValidate _validate;
        private readonly ILog _log;

        #endregion Field

        #region Methods

        /// <summary>
        /// The operation service and log are read from the plugin context once, here; the other
        /// collaborators are stored as given.
        /// </summary>
        public Report(IPluginContextWrapper pluginContext, IWorldlineWebSocket webSocket, ISettingsProvider settingsProvider, IValidate validate, ITransactionCoordinator transactionCoordinator, IExecuteWithRetry executeWithRetry, IDocumentGenerator documentGenerator)
        {
            _transactionCoordinator = transactionCoordinator;
            _operationService = pluginContext.OperationService;
            _documentGenerator = documentGenerator;
            _executeWithRetry = executeWithRetry;
            _settingsProvider = settingsProvider;
            _worldlineWebSocket = webSocket;
            _validate = validate;
            _log = pluginContext.Log;
        }

        public void PrintX(IViewManager vm, IReceiptPrinter printer)
        {
            _log.DebugInfo("X-Report Start");

            // The coordinator's error text becomes the exception message, so no report request
            // goes to the terminal.
            if (!_transactionCoordinator.ValidatePreviousTransaction(vm, out string error))
                throw new PaymentActionFailedException(error, false);

            // The X-report uses the Report operation type with no CRN value, and every setting is
            // read at call time.
            Request request = Request.GetTransaction(DateTime.Now, _settingsProvider.LanguageUI, _settingsProvider.ECRNameVersion, null, _settingsProvider.DialogsDisabled, OperationsTypes.Report, null, ReversalType.User, _settingsProvider.NonBankingCardsAllowed);

            // The result may be null, and CheckResult treats that as a rejection.
            Response response = _executeWithRetry.Execute(() => _worldlineWebSocket.GetResponse(vm, request), vm);

            // On rejection the method still logs and returns normally without throwing, because
            // CheckResult has already shown the operator an error.
            if (CheckResult(response, Resource.Resource.PrintXReport))
            {
                Document document = _documentGenerator.GetDocument(response?.MerchantReceipt);

                PrintReport(document);
            }

            _log.DebugInfo("X-Report Finished response is", response);
        }

        public void PrintZ(IViewManager vm, IReceiptPrinter printer)
        {
            _log.StartMethod();

            if (!_transactionCoordinator.ValidatePreviousTransaction(vm, out string error))
            {
                _log.DebugError(error);

                throw new PaymentActionFailedException(error, false);
            }

            // The current hour, from 0 to 23, feeds GenerateCRN, so a Z-report run at 14:05 passes
            // 14.
            int hour = DateTime.Now.Hour;

            Request request = Request.GetTransaction(DateTime.Now, _settingsProvider.LanguageUI, _settingsProvider.ECRNameVersion, hour.GenerateCRN(), _settingsProvider.DialogsDisabled, OperationsTypes.Settlement, null, ReversalType.User, _settingsProvider.NonBankingCardsAllowed);

            Response response = _executeWithRetry.Execute(() => _worldlineWebSocket.GetResponse(vm, request), vm);

            if (CheckResult(response, Resource.Resource.PrintZReport))
            {
                Document document = _documentGenerator.GetDocument(response?.MerchantReceipt);

                PrintReport(document);
            }

            _log.FinishMethod("response is", response);
        }

        /// <summary>
        /// On rejection this adds an operator message made of the FailedTo resource, a space and
        /// the report name, tagged Worldline. The validator's detailed error goes only to the log.
        /// </summary>
        private bool CheckResult(Response response, string reportName)
        {
            if (!_validate.IsValidateResponse(response, out string error))
            {
                _operationService.AddErrorMessage(Resource.Resource.FailedTo + " " + reportName, "Worldline");

                _log.DebugError(error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// The document goes to whichever printer the operation service returns as the report
        /// printer.
        /// </summary>
        private void PrintReport(Document document)
        {
            _log.StartMethod();

            IPrinterQueueRef printerQueueRef = _operationService.GetReportPrinter();

            _operationService.Print(printerQueueRef, document, false);

            _log.FinishMethod();
        }

        #endregion Methods
    }
}
