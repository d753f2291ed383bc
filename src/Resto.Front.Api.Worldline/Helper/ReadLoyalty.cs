/*
 * Builds a card-read request with no amount and no reference number, taking language, ECR name,
 * dialog and non-banking card options from the settings provider. It sends the request over the
 * web socket through the retry helper, so busy, disconnected or unresponsive terminals are retried
 * before a response comes back.
 */
namespace Resto.Front.Api.Worldline.Helper
{
    using System;
    using Resto.Front.Api.Worldline.Enums;
    using Resto.Front.Api.Worldline.Extensions;
    using Resto.Front.Api.Worldline.Models;
    using Resto.Front.Api.Worldline.Interfaces;
    using Resto.Front.Api.UI;

    internal class ReadLoyalty : IReadLoyalty
    {
        private readonly IWorldlineWebSocket _worldlineWebSocket;
        private readonly IExecuteWithRetry _executeWithRetry;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILog _log;

        public ReadLoyalty(IPluginContextWrapper pluginContext, IWorldlineWebSocket worldlineWebSocket, IExecuteWithRetry executeWithRetry, ISettingsProvider settingsProvider)
        {
            _worldlineWebSocket = worldlineWebSocket;
            _executeWithRetry = executeWithRetry;
            _settingsProvider = settingsProvider;
            _log = pluginContext.Log;
        }
        public Response LoyaltyResponse(IViewManager viewManager)
        {
            _log.DebugInfo("Start");
            // The request is built once, with DateTime.Now taken at this point, so every retry
            // sends this same request object.
            Request request = Request.GetTransaction(DateTime.Now,
                                                     _settingsProvider.LanguageUI,
                                                     _settingsProvider.ECRNameVersion,
                                                     cRN: null,
                                                     dlgDisabled: _settingsProvider.DialogsDisabled,
                                                     operationsTypes: OperationsTypes.ReadCard,
                                                     amount: null,
                                                     reversalType: ReversalType.User,
                                                     nonBankingCardsAllowed: _settingsProvider.NonBankingCardsAllowed);

            // The lambda defers the socket call so the helper can invoke it again on each retry.
            // The view manager goes both to the socket call and to the helper, which uses it for
            // progress messages.
            Response response = _executeWithRetry.Execute(() =>
                {
                    return _worldlineWebSocket.GetResponse(viewManager, request);
                }, viewManager);

            _log.DebugInfo("Finished");
            // This can be a failed response once retries run out, so callers must check Result.
            return response;
        }
    }
}
