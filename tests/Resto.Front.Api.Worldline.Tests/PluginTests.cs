/*
 * End-to-end tests that drive the plug-in through the host classes against BalticPosServer. Each
 * test checks receipt text, either returned in the payment context or printed to the captured
 * console. Every test starts with an empty server journal and an empty data folder, so invoices
 * and totals begin from nothing.
 */
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Resto.Front.Api.Worldline.Helper;
using Resto.Front.Api.Worldline.Storages;
using System;
using System.Linq;
using Xunit;
using PosServer = BalticPosServer.BalticPosServer;

namespace Resto.Front.Api.Worldline.Tests
{
    public class PluginTests : PluginTestBase
    {
        [Fact]
        public void Start_RegistersPaymentSystemAndButtons()
        {
            Assert.Equal("Worldline", PaymentSystem.PaymentSystemKey);
            // The menu keys come in registration order, X report before Z report.
            Assert.Equal(new[] { Resource.Resource.PrintXReport, Resource.Resource.PrintZReport }, Operations.PluginsMenuButtons.Keys);
            Assert.Equal(new[] { Resource.Resource.ReadLoyaltyCard }, Operations.OrderEditScreenButtons.Keys);
        }

        [Fact]
        public void Pay_SetsCardholderReceiptWithSum()
        {
            // 12.50m reaches the server as 1250 cents, which Euros turns back into "EUR 12.50".
            // The request did not set dlgDisabled, so the server's "Present card" dialog was sent
            // before its answer and was printed as a progress line.
            Assert.Contains("EUR 12.50", Pay(12.50m, new Order(1)));
            Assert.Contains($"Progress: Sale{Environment.NewLine}Present card", Output.ToString());
        }

        [Fact]
        public void ReturnPayment_RefundsPaidOrder_AndRefusesOrderWithoutPayment()
        {
            var order = new Order(2);
            Pay(20m, order);

            // The server approves the refund because its journal holds an approved Sale of 2000
            // cents with the invoice the plug-in sends. The receipt title is "REFUND - CARDHOLDER
            // COPY", hence StartsWith.
            Assert.StartsWith("REFUND", Refund(20m, order));
            var e = Assert.Throws<PaymentActionFailedException>(() => Refund(5m, new Order(3)));
            // The text is the plug-in's own resource, not the server's "Operation not found in
            // journal".
            Assert.Equal(Resource.Resource.NotPossibleReturnOrder, e.Message);
        }

        [Fact]
        public void LostAnswer_IsVoidedBeforeNextOperation()
        {
            Pay(7m, new Order(4));
            var storage = new Storage(new PluginContextWrapper());
            TransactionEntity lost = storage.GetLastTransaction();
            // Marking the stored payment as failed makes it look like a sale whose answer never
            // arrived.
            lost.IsSuccess = false;
            storage.SaveOrUpdate(lost);

            // Before the X report runs, the plug-in voids that sale. The server accepts the void
            // only because it is the last journal entry, approved and not voided, with the same
            // CRN. The voided sale then drops out of the totals, giving 0.00.
            Press(Resource.Resource.PrintXReport);

            Assert.Contains($"Receipt printer:{Environment.NewLine}  VOID SALE", Output.ToString());
            Assert.Contains("SALES SUM EUR 0.00", Output.ToString());
            Assert.True(storage.GetLastTransaction().IsSuccess);
        }

        [Fact]
        public void DeclinedPayment_ThrowsTerminalText_AndNextPaymentGoesOn()
        {
            // A sum of zero reaches the server as 0 cents, and the server declines with code NA.
            // Its response text becomes the exception message unchanged.
            var e = Assert.Throws<PaymentActionFailedException>(() => Pay(0m, new Order(5)));

            Assert.Equal("Operation not allowed", e.Message);
            // Order 6 still pays, so one decline does not block the next operation.
            Assert.Contains("EUR 3.00", Pay(3m, new Order(6)));
        }

        [Fact]
        public void Reports_PrintTotals_AndZStartsAnew()
        {
            Pay(12.50m, new Order(7));

            Press(Resource.Resource.PrintZReport);
            Press(Resource.Resource.PrintXReport);

            string printed = Output.ToString();
            int x = printed.IndexOf($"Report printer:{Environment.NewLine}  X REPORT");
            int z = printed.IndexOf($"Report printer:{Environment.NewLine}  Z REPORT");
            // InRange checks both that the Z report was printed and that it came before the X
            // report.
            Assert.InRange(z, 0, x);
            Assert.Contains("SALES SUM EUR 12.50", printed.Substring(z, x - z));
            // Settlement empties the server journal, so the X report printed after the Z report
            // counts no sales.
            Assert.Contains("SALES SUM EUR 0.00", printed.Substring(x));
        }

        [Fact]
        public void Loyalty_PutsCardHolderOnOrder_OrShowsNoGuestCard()
        {
            var order = new Order(8);
            var button = Operations.OrderEditScreenButtons.Values.Single();

            button((order, Operations, ViewManager));
            // No client has the card number that ReadCard returned, so the message names that
            // number.
            Assert.Contains(string.Format(Resource.Resource.NoGuestCard, PosServer.DEFAULT_CARD), Output.ToString());

            Operations.Clients.Add(new Client("Anna", PosServer.DEFAULT_CARD));
            button((order, Operations, ViewManager));
            // With a matching client added, the same button puts that client on the order.
            Assert.Equal("Anna", order.Client?.Name);
        }
    }
}
