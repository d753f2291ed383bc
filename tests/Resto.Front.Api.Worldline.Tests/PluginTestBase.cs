/*
 * Shared fixture for the plug-in tests. Every test object builds its own data folder,
 * BalticPosServer, host services and plug-in, and Dispose tears them down. Pay and Refund call the
 * single registered payment processor with a new context and return the custom data the plug-in
 * set. Press runs a plugins-menu button by caption. Console output goes to Output, so tests can
 * assert on what the host classes and the server print.
 */
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Resto.Front.Api.Worldline.Properties;
using System;
using System.IO;
using System.Linq;
using Xunit;
using PosServer = BalticPosServer.BalticPosServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Resto.Front.Api.Worldline.Tests
{
    /// <summary>
    /// Sets PluginContext to the host classes with a fresh data folder, starts the Baltic POS Server stand-in
    /// on the default ServerURL and starts the plug-in, as the host does. PluginContext is static: tests run one at a time.
    /// </summary>
    public abstract class PluginTestBase : IDisposable
    {
        /// <summary>
        /// The real console writer is kept so that Dispose can restore it.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        /// <summary>
        /// A field initializer makes a new folder named by a Guid for every test instance, so
        /// stored transactions never carry over between tests.
        /// </summary>
        private readonly string _dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        /// <summary>
        /// The server listens on the same Settings.Default.ServerURL that the plug-in's settings
        /// hold, so the two meet without any configuration.
        /// </summary>
        private readonly PosServer _server = new PosServer(Settings.Default.ServerURL);
        protected readonly StringWriter Output = new StringWriter();
        protected readonly HostOperationService Operations = new HostOperationService();
        protected readonly HostViewManager ViewManager = new HostViewManager();
        private readonly WorldlinePlugin _plugin;

        protected PluginTestBase()
        {
            // The variable is set before the host services and the plug-in are created, so both
            // see this test's folder.
            Environment.SetEnvironmentVariable(HostIntegrationService.DATA_FOLDER_VARIABLE, _dataFolder);
            PluginContext.Log = new HostLog();
            PluginContext.Operations = Operations;
            PluginContext.Integration = new HostIntegrationService();
            // Console output is redirected before the server starts and before the plug-in exists,
            // so their first lines already land in Output.
            Console.SetOut(Output);
            _server.Start();
            _plugin = new WorldlinePlugin();
        }

        protected IPaymentProcessor PaymentSystem => Operations.PaymentSystems.Single();

        protected string Pay(decimal sum, Order order)
        {
            var context = new PaymentDataContext();
            PaymentSystem.Pay(sum, order, new PaymentItem(), Guid.NewGuid(), null, new User(), Operations, Operations.ReceiptPrinter, ViewManager, context);
            return context.CustomData;
        }

        protected string Refund(decimal sum, Order order)
        {
            var context = new PaymentDataContext();
            // Only the order's Id reaches the plug-in. An order that was never paid is refused, as
            // PluginTests shows.
            PaymentSystem.ReturnPayment(sum, order.Id, Guid.Empty, Guid.NewGuid(), null, new User(), Operations.ReceiptPrinter, ViewManager, context);
            return context.CustomData;
        }

        protected void Press(string caption) => Operations.PluginsMenuButtons[caption]((ViewManager, Operations.ReceiptPrinter));

        public void Dispose()
        {
            // The plug-in is disposed before its server is stopped. The folder is deleted last and
            // recursively, with everything the plug-in stored.
            _plugin.Dispose();
            _server.Dispose();
            Console.SetOut(_console);
            Directory.Delete(_dataFolder, true);
        }
    }
}
