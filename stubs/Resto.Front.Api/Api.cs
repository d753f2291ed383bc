// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only what the Worldline plug-in calls or implements.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        /// <summary>
        /// These setters are public so a host can assign the services, and each property stays null
        /// until it does; in iikoFront the front fills them before the plug-in starts.
        /// </summary>
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IPluginIntegrationService Integration { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface IFrontPlugin : IDisposable { }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public interface IOperationService
    {
        ICredentials GetDefaultCredentials();
        IEnumerable<IClient> SearchClients(string searchText, ICredentials credentials);
        void AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        void AddErrorMessage(string message, string source);
        IPrinterQueueRef GetReportPrinter();
        IPrinterQueueRef TryGetReceiptChequePrinter(bool useDefault);
        void Print(IPrinterQueueRef printer, Document document, bool throwOnError);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry);
    }

    public interface IPluginIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface INotificationService { }
}
