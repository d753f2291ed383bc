// Stand-in for the Baltic POS Server and the Worldline card terminal behind it (a Windows service in front of a
// device, not rebuilt here): a WebSocket server that answers each request from the request itself and from a
// journal, kept in memory, of the sales and refunds it answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BalticPosServer
{
    public class BalticPosServer : IDisposable
    {
        public const string DEFAULT_URL = "ws://127.0.0.1:8887/";
        public const string DEFAULT_CARD = "4761739001010119";

        private readonly WebSocketServer _server;
        private readonly List<JournalEntry> _journal = new List<JournalEntry>();
        private int _lastInvoice;

        public BalticPosServer(string url = DEFAULT_URL, string card = DEFAULT_CARD)
        {
            var uri = new Uri(url);
            Card = card;
            _server = new WebSocketServer(uri.GetLeftPart(UriPartial.Authority));
            _server.AddWebSocketService<TerminalSession>(uri.AbsolutePath, x => x.Owner = this);
        }

        public string Card { get; }

        public void Start() => _server.Start();

        public void Dispose() => _server.Stop();

        private JObject Answer(JObject request)
        {
            string operation = (string)request["operation"];
            long crn = (long?)request["CRN"] ?? 0;
            int amount = (int?)request["amount"] ?? 0;
            int width = (int?)request["receiptLineLength"] ?? 40;

            switch (operation)
            {
                case "Sale":
                    // Every sale with a positive amount is approved for the single configured
                    // card; unlike a real card terminal, this stub never declines for card or
                    // issuer reasons.
                    return amount > 0 ? Approve(operation, crn, amount, width) : Decline(operation, crn, amount, "NA", "Operation not allowed");
                case "Refund":
                    int invoice = (int?)request["invoice"] ?? 0;
                    bool paid = _journal.Any(x => x.Operation == "Sale" && x.Approved && x.Invoice == invoice && amount > 0 && amount <= x.Amount);
                    return paid ? Approve(operation, crn, amount, width) : Decline(operation, crn, amount, "NF", "Operation not found in journal");
                case "Void":
                    JournalEntry last = _journal.LastOrDefault();
                    if (last == null || !last.Approved || last.Voided || last.Crn != crn)
                        return Result(operation, false, "NF", "Operation not found in journal");
                    last.Voided = true;
                    JObject voided = Result(operation, true, "000", "Approved");
                    voided["CRN"] = crn;
                    voided["cardholderReceipt"] = Receipt(width, "VOID " + last.Operation.ToUpperInvariant(), Line(width, "AMOUNT", Euros(last.Amount)),
                                                          Line(width, "RRN", last.Rrn.ToString()), Line(width, "INVOICE", last.Invoice.ToString()));
                    return voided;
                case "ReadCard":
                    JObject card = Result(operation, true, "000", "Approved");
                    card["track2"] = Card;
                    return card;
                case "Report":
                case "Settlement":
                    JObject report = Result(operation, true, "000", "Approved");
                    report["merchantReceipt"] = Receipt(width, operation == "Report" ? "X REPORT" : "Z REPORT", Totals(width, "Sale", "SALES"), Totals(width, "Refund", "REFUNDS"));
                    if (operation == "Settlement")
                        _journal.Clear();
                    return report;
                default:
                    return Result(operation, false, "MI", "Message invalid");
            }
        }

        private JObject Approve(string operation, long crn, int amount, int width)
        {
            var entry = new JournalEntry { Operation = operation, Crn = crn, Amount = amount, Approved = true, Invoice = ++_lastInvoice };
            entry.Rrn = long.Parse(DateTime.Now.ToString("yyMMdd")) * 1000000 + entry.Invoice;
            _journal.Add(entry);

            string pan = Card.Substring(0, 6) + new string('*', Card.Length - 10) + Card.Substring(Card.Length - 4);
            string authCode = (entry.Rrn % 1000000).ToString("D6");
            string[] lines = { Line(width, "AMOUNT", Euros(amount)), Line(width, "CARD", pan), Line(width, "RRN", entry.Rrn.ToString()),
                               Line(width, "INVOICE", entry.Invoice.ToString()), Line(width, "AUTH CODE", authCode), "APPROVED" };

            JObject answer = Result(operation, true, "000", "Approved");
            answer["CRN"] = crn;
            answer["amount"] = amount;
            answer["RRN"] = entry.Rrn;
            answer["invoice"] = entry.Invoice;
            answer["PAN"] = pan;
            answer["authCode"] = authCode;
            answer["cardholderReceipt"] = Receipt(width, operation.ToUpperInvariant() + " - CARDHOLDER COPY", lines);
            answer["merchantReceipt"] = Receipt(width, operation.ToUpperInvariant() + " - MERCHANT COPY", lines);
            return answer;
        }

        private JObject Decline(string operation, long crn, int amount, string code, string text)
        {
            _journal.Add(new JournalEntry { Operation = operation, Crn = crn, Amount = amount });
            return Result(operation, false, code, text);
        }

        private static JObject Result(string operation, bool result, string code, string text)
            => new JObject { ["operation"] = operation, ["result"] = result, ["responseCode"] = code, ["responseText"] = text };

        private string Totals(int width, string operation, string name)
        {
            List<JournalEntry> entries = _journal.Where(x => x.Operation == operation && x.Approved && !x.Voided).ToList();
            return Line(width, name, entries.Count.ToString()) + "\n" + Line(width, name + " SUM", Euros(entries.Sum(x => x.Amount)));
        }

        private static string Euros(int cents) => "EUR " + (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);

        private static string Line(int width, string label, string value)
            => Fit(width, label + " " + value.PadLeft(Math.Max(width - label.Length - 1, 0)));

        private static string Receipt(int width, string title, params string[] lines)
            => string.Join("\n", new[] { Fit(width, title) }.Concat(lines));

        private static string Fit(int width, string line) => line.Length > width ? line.Substring(0, width) : line;

        private class JournalEntry
        {
            public string Operation;
            public long Crn;
            public int Amount;
            public bool Approved;
            public bool Voided;
            public int Invoice;
            public long Rrn;
        }

        private class TerminalSession : WebSocketBehavior
        {
            public BalticPosServer Owner;

            protected override void OnMessage(MessageEventArgs e)
            {
                JObject request = JObject.Parse(e.Data);
                int? amount = (int?)request["amount"];

                if (!((bool?)request["dlgDisabled"] ?? false))
                    Send(new JObject { ["title"] = request["operation"], ["text"] = new JArray(amount == null ? new[] { "Please wait" } : new[] { "Present card", Euros(amount.Value) }) }.ToString());

                JObject answer;
                lock (Owner._journal)
                    answer = Owner.Answer(request);

                Console.WriteLine($"{request["operation"]}: {answer["responseCode"]} {answer["responseText"]}");
                Send(answer.ToString());
            }
        }
    }
}
