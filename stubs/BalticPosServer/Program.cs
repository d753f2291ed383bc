// Stand-in for the Baltic POS Server with its Worldline terminal: starts the WebSocket server on this machine.
// Options: --url URL (default ws://127.0.0.1:8887/), --card NUMBER (the card that the customer presents).
using System;
using System.Threading;

namespace BalticPosServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = BalticPosServer.DEFAULT_URL;
            string card = BalticPosServer.DEFAULT_CARD;

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--url")
                    url = args[i + 1];
                else if (args[i] == "--card")
                    card = args[i + 1];
            }

            var server = new BalticPosServer(url, card);
            server.Start();
            Console.WriteLine($"Baltic POS Server stand-in listening on {url}, card {card}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
