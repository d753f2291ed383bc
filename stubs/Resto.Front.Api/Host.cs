// Stand-in for the iikoFront host around the plug-in API: plain classes that the example host and the tests
// set into PluginContext. They keep what the plug-in registers and write what it prints or shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public class HostLog : ILog
    {
        /// <summary>
        /// Writes to standard error in this stub; iikoFront writes these lines to the plug-in's
        /// log.
        /// </summary>
        public void Info(string message) => Console.Error.WriteLine("INFO " + message);
        public void Warn(string message) => Console.Error.WriteLine("WARN " + message);
        public void Error(string message) => Console.Error.WriteLine("ERROR " + message);
    }

    public class HostOperationService : IOperationService
    {
        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();
        public Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> PluginsMenuButtons { get; } = new Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>>();
        public Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>> OrderEditScreenButtons { get; } = new Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>>();
        public List<Client> Clients { get; } = new List<Client>();
        public Printer ReportPrinter { get; } = new Printer("Report printer");
        public Printer ReceiptPrinter { get; } = new Printer("Receipt printer");

        public ICredentials GetDefaultCredentials() => new User();

        public IEnumerable<IClient> SearchClients(string searchText, ICredentials credentials) => Clients.Where(x => x.Name.Contains(searchText));

        public void AddClientToOrder(IOrder order, IClient client, ICredentials credentials)
        {
            var guest = (Client)client;
            ((Order)order).Client = guest;
            Console.WriteLine($"Order {order.Number}: guest {guest.Name}");
        }

        /// <summary>
        /// Prints to the console in this stub; iikoFront shows the message to the user.
        /// </summary>
        public void AddErrorMessage(string message, string source) => Console.WriteLine($"Error from {source}: {message}");

        public IPrinterQueueRef GetReportPrinter() => ReportPrinter;

        public IPrinterQueueRef TryGetReceiptChequePrinter(bool useDefault) => ReceiptPrinter;

        /// <summary>
        /// Prints only each markup element's text to the console and ignores throwOnError;
        /// iikoFront sends the document to the printer.
        /// </summary>
        public void Print(IPrinterQueueRef printer, Document document, bool throwOnError)
        {
            Console.WriteLine(((Printer)printer).Name + ":");
            foreach (string line in document.Markup?.Elements().Select(x => x.Value) ?? Enumerable.Empty<string>())
                Console.WriteLine("  " + line);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            PaymentSystems.Add(paymentProcessor);
            return new Registration(() => PaymentSystems.Remove(paymentProcessor));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            PluginsMenuButtons.Add(caption, callback);
            return new Registration(() => PluginsMenuButtons.Remove(caption));
        }

        /// <summary>
        /// iconGeometry is ignored in this stub; iikoFront draws the button's icon from it.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry)
        {
            OrderEditScreenButtons.Add(caption, callback);
            return new Registration(() => OrderEditScreenButtons.Remove(caption));
        }

        private class Registration : IDisposable
        {
            private readonly Action _remove;

            public Registration(Action remove) => _remove = remove;

            public void Dispose() => _remove();
        }
    }

    public class HostIntegrationService : IPluginIntegrationService
    {
        public const string DATA_FOLDER_VARIABLE = "FRONT_PLUGIN_DATA";

        public string GetDataStorageDirectoryPath()
        {
            string path = Environment.GetEnvironmentVariable(DATA_FOLDER_VARIABLE)
                          ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginData");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public class HostViewManager : IViewManager
    {
        public void ShowErrorPopup(string message) => Console.WriteLine("Popup: " + message);

        public void ChangeProgressBarMessage(string message) => Console.WriteLine("Progress: " + message);
    }

    public class Order : IOrder
    {
        public Order(int number)
        {
            Number = number;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public DateTime OpenTime { get; } = DateTime.Now;
        public int Number { get; }
        public Client Client { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class Client : IClient
    {
        public Client(string name, string cardNumber)
        {
            Name = name;
            CardNumber = cardNumber;
        }

        public string Name { get; }
        public string CardNumber { get; }
    }

    public class User : IUser, ICredentials { }

    public class Printer : IPrinterQueueRef, IReceiptPrinter
    {
        public Printer(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PaymentDataContext : IPaymentDataContext
    {
        public string CustomData { get; private set; }

        public void SetCustomData(string data) => CustomData = data;
    }
}
