/*
 * Does one exchange with the Baltic POS Server, opening a new WebSocket for each call. GetResponse
 * blocks on Exchange, which sends the Request as JSON and reads whole text messages until one
 * carries a ResponseCode; the messages before it are progress text for the view manager. A closed
 * connection, unparsable text, an exception or a timeout becomes an NR response with Result false
 * instead of an exception.
 */
using Newtonsoft.Json;
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.Worldline.Helper
{
    internal class WorldlineWebSocket : IWorldlineWebSocket
    {
        private const string CODE_NO_RESPONSE = "NR";
        private readonly ISettingsProvider _settingsProvider;
        private readonly ILog _log;

        public WorldlineWebSocket(IPluginContextWrapper pluginContext, ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            _log = pluginContext.Log;
        }

        public Response GetResponse(IViewManager viewManager, Request request)
        {
            _log.DebugInfo("Request", request);

            Response response;

            try
            {
                // Task.Run moves Exchange's continuations off the caller's context before this
                // thread blocks; GetResult rethrows the original exception rather than an
                // AggregateException, and the type test below relies on that.
                response = Task.Run(() => Exchange(viewManager, request)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _log.DebugError(e);
                response = NoResponse(e is OperationCanceledException ? $"No answer in {_settingsProvider.TerminalWaitingTime} ms" : e.Message);
            }

            _log.DebugInfo("Response", response);

            return response;
        }

        private async Task<Response> Exchange(IViewManager viewManager, Request request)
        {
            // One deadline, in milliseconds, covers the connect, the send, every read and the
            // close, rather than each message separately.
            using (var cancellation = new CancellationTokenSource(_settingsProvider.TerminalWaitingTime))
            using (var socket = new ClientWebSocket())
            {
                await socket.ConnectAsync(new Uri(_settingsProvider.ServerUrl), cancellation.Token);

                byte[] message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                await socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, cancellation.Token);

                while (true)
                {
                    string text = await Receive(socket, cancellation.Token);

                    if (text == null)
                        return NoResponse("The Baltic POS Server closed the connection");

                    // Text that is not JSON, or is the literal null, ends the exchange as NR with
                    // the parser's message, which is empty in the null case.
                    if (!text.TryParseJson(out Response response, out string error))
                        return NoResponse(error);

                    if (response.ResponseCode != null)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, cancellation.Token);

                        return response;
                    }

                    // For example, Title "Insert card" with Text ["Total", "10.00"] shows three
                    // lines; a null Text shows only the title.
                    viewManager?.ChangeProgressBarMessage(string.Join("\n", new[] { response.Title }.Concat(response.Text ?? Enumerable.Empty<string>())));
                }
            }
        }

        private static async Task<string> Receive(ClientWebSocket socket, CancellationToken token)
        {
            // A longer message arrives over several reads, each appended to the stream until
            // EndOfMessage.
            var buffer = new ArraySegment<byte>(new byte[4096]);

            using (var stream = new MemoryStream())
            {
                WebSocketReceiveResult result;

                do
                {
                    result = await socket.ReceiveAsync(buffer, token);

                    // A close frame gives null even in the middle of a message, dropping whatever
                    // was already read.
                    if (result.MessageType == WebSocketMessageType.Close)
                        return null;

                    stream.Write(buffer.Array, 0, result.Count);
                }
                while (!result.EndOfMessage);

                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Only the three named arguments carry information; every other argument is zero, null or
        /// false.
        /// </summary>
        private static Response NoResponse(string reason)
            => Response.GetResponse(0, null, 0, 0, null, null, null, null, 0, null, false, 0, null, null, null,
                                    responseCode: CODE_NO_RESPONSE, responseText: reason, result: false,
                                    null, null, null, null, null, null, null, null);
    }
}
