// The host's part: starts the Worldline plug-in as iikoFront does and passes a cashier's commands to it,
// one a line from standard input: client NAME CARD, pay ORDER SUM, refund ORDER SUM, loyalty ORDER, x, z.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Resto.Front.Api.Worldline;

namespace FrontHost
{
    public static class Program
    {
        /// <summary>
        /// PluginContext is filled before the plug-in is created, the same order PluginTestBase
        /// uses. Whatever the plug-in registers is then read back from the operations object: its
        /// single payment system and its menu and order-screen buttons.
        /// </summary>
        public static void Main()
        {
            var operations = new HostOperationService();
            var viewManager = new HostViewManager();
            // There is one Order per number for the whole run, so "pay 3 20" followed by "refund 3
            // 20" passes the same Order and therefore the same Id.
            var orders = new Dictionary<int, Order>();
            PluginContext.Log = new HostLog();
            PluginContext.Operations = operations;
            PluginContext.Integration = new HostIntegrationService();

            using (new WorldlinePlugin())
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    // Empty entries are dropped, so "pay  3   12.50" still gives three words, and
                    // a blank line gives none and is skipped.
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;

                    // An order exists only when the second word is a whole number. "refund 3 20"
                    // gets order 3, made on first use, while "client Anna CARD" gets null.
                    Order order = words.Length > 1 && int.TryParse(words[1], out int number) ? GetOrder(orders, number) : null;
                    // Each command gets a fresh context, so the CustomData printed after pay or
                    // refund is the value this operation set.
                    var context = new PaymentDataContext();
                    Console.WriteLine("> " + line);

                    try
                    {
                        switch (words[0])
                        {
                            case "client":
                                operations.Clients.Add(new Client(words[1], words[2]));
                                break;
                            // The guard sends "pay" with no order number to the usage text.
                            // "refund" has no guard and passes a null order id.
                            case "pay" when order != null:
                                operations.PaymentSystems.Single().Pay(Sum(words[2]), order, new PaymentItem(), Guid.NewGuid(), null, new User(), operations, operations.ReceiptPrinter, viewManager, context);
                                Console.WriteLine(context.CustomData);
                                break;
                            case "refund":
                                operations.PaymentSystems.Single().ReturnPayment(Sum(words[2]), order?.Id, Guid.Empty, Guid.NewGuid(), null, new User(), operations.ReceiptPrinter, viewManager, context);
                                Console.WriteLine(context.CustomData);
                                break;
                            case "loyalty" when order != null:
                                operations.OrderEditScreenButtons.Values.Single()((order, operations, viewManager));
                                break;
                            case "x":
                            case "z":
                                // Picks the menu button whose caption holds the letter as a
                                // separate word: "x" looks for " X " and "z" for " Z ". Single
                                // throws if no caption or more than one caption matches.
                                string caption = operations.PluginsMenuButtons.Keys.Single(x => x.Contains(" " + words[0].ToUpperInvariant() + " "));
                                operations.PluginsMenuButtons[caption]((viewManager, operations.ReceiptPrinter));
                                break;
                            default:
                                Console.WriteLine("Commands: client NAME CARD, pay ORDER SUM, refund ORDER SUM, loyalty ORDER, x, z");
                                break;
                        }
                    }
                    catch (PaymentActionFailedException e)
                    {
                        // Declines arrive as PaymentActionFailedException: the message is printed
                        // and reading goes on with the next line. Any other exception ends the
                        // program.
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        private static Order GetOrder(Dictionary<int, Order> orders, int number)
        {
            if (!orders.TryGetValue(number, out Order order))
                orders[number] = order = new Order(number);

            return order;
        }

        /// <summary>
        /// Invariant culture makes "12.50" read as 12.50 on any machine. Text that is not a number
        /// throws FormatException, which the loop does not catch.
        /// </summary>
        private static decimal Sum(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);
    }
}
