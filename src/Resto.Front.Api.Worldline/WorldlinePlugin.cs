/*
 * Wires the Worldline classes together by hand when the host constructs the plug-in. The license
 * and configuration are checked first; if either fails, an error goes to AddErrorMessage and
 * nothing is registered. Otherwise a single storage, WebSocket client, retry wrapper and
 * coordinator are created and shared by the payment processor, the X and Z report menu buttons and
 * the loyalty card button. The registrations are kept so that Dispose can undo them.
 */
using Resto.Front.Api.Worldline.Helper;
using Resto.Front.Api.Worldline.PaymentProcessor;
using Resto.Front.Api.Worldline.Storages;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Worldline
{
    /// <summary>
    /// The plug-in that iikoFront creates: it joins the Worldline classes and registers the payment system and the buttons.
    /// </summary>
    public sealed class WorldlinePlugin : IFrontPlugin
    {
        /// <summary>
        /// Empty when start-up failed, so Dispose then does nothing.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public WorldlinePlugin()
        {
            var pluginContext = new PluginContextWrapper();
            var settingsProvider = new SettingsProvider();
            var validate = new Validate(pluginContext, settingsProvider);
            IOperationService operationService = pluginContext.OperationService;
            // Preset to the check's name: when the license check fails, || skips IsValidConfig and
            // the message names IsLicenseValid; a config failure overwrites it with its own text.
            string error = nameof(Validate.IsLicenseValid);

            if (!validate.IsLicenseValid() || !validate.IsValidConfig(out error))
            {
                operationService.AddErrorMessage(Resource.Resource.FailedTo + " start: " + error, "Worldline");

                return;
            }

            var storage = new Storage(pluginContext);
            var webSocket = new WorldlineWebSocket(pluginContext, settingsProvider);
            var executeWithRetry = new ExecuteWithRetry(pluginContext, new BalticPosServerRestarter(pluginContext));
            var documentGenerator = new DocumentGenerator(pluginContext);
            var transactionCoordinator = new TransactionCoordinator(pluginContext, storage, webSocket, executeWithRetry, documentGenerator);
            var report = new Report(pluginContext, webSocket, settingsProvider, validate, transactionCoordinator, executeWithRetry, documentGenerator);
            var button = new ButtonToOrderEditScreen(new ReadLoyalty(pluginContext, webSocket, executeWithRetry, settingsProvider), validate, pluginContext);

            _subscriptions.Add(operationService.RegisterPaymentSystem(new WorldlinePaymentProcessor(pluginContext, webSocket, storage, settingsProvider, validate, transactionCoordinator, executeWithRetry)));
            _subscriptions.Add(operationService.AddButtonToPluginsMenu(Resource.Resource.PrintXReport, x => report.PrintX(x.vm, x.printer)));
            _subscriptions.Add(operationService.AddButtonToPluginsMenu(Resource.Resource.PrintZReport, x => report.PrintZ(x.vm, x.printer)));
            _subscriptions.Add(operationService.AddButtonToOrderEditScreen(Resource.Resource.ReadLoyaltyCard, x => button.InvokeLoyalty(x.order, x.os, x.vm), ButtonToOrderEditScreen.IconLoyalty));
        }

        /// <summary>
        /// Disposes each kept registration in the order it was added.
        /// </summary>
        public void Dispose() => _subscriptions.ForEach(x => x.Dispose());
    }
}
