/*
 * Runs a caller-supplied request repeatedly until it succeeds or its failure code runs out of
 * retries, then returns the last response obtained. Three failure codes are retried, each with its
 * own attempt counter and wait. Progress is reported to the optional view manager and to the
 * plugin log. Once the no-response code has used all its retries, the injected server restarter is
 * called and the request is sent one final time.
 */
namespace Resto.Front.Api.Worldline.Helper
{
    using Resto.Front.Api.Worldline.Extensions;
    using Resto.Front.Api.Worldline.Models;
    using System;
    using System.Threading;
    using UI;
    using Interfaces;

    internal class ExecuteWithRetry : IExecuteWithRetry
    {
        private readonly ILog _log;
        private readonly IServerRestarter _serverRestarter;

        private const string CODE_TERMINAL_IS_BUSY = "BS";
        private const string CODE_NO_POS = "NP";
        private const string CODE_NO_RESPONSE = "NR";

        /// <summary>
        /// Limits count retries after the first call, so a busy terminal allows at most four calls
        /// and no-POS at most seven before the branch stops retrying.
        /// </summary>
        private const int MAX_COUNTER_BUSY = 3;
        private const int MAX_COUNTER_NO_POS = 6;
        private const int MAX_COUNTER_NO_RESPONSE = 6;

        private const int MILISECOND_AWAIT_BUSY = 1000;
        private const int MILISECOND_AWAIT_NO_POS = 5000;
        private const int MILISECOND_AWAIT_NO_RESPONSE = 3000;
        private const int MILISECOND_AWAIT_AFTER_RESTART = 5000;

        public ExecuteWithRetry(IPluginContextWrapper pluginContextWrapper, IServerRestarter serverRestarter)
        {
            _log = pluginContextWrapper.Log;
            _serverRestarter = serverRestarter;
        }

        public Response Execute(Func<Response> func, IViewManager viewManager)
        {
            Response response = null;
            int counterBusy = 0;
            int counterNoPos = 0;
            int counterNoResponse = 0;
            bool shouldRetry;

            do
            {
                // shouldRetry is reset on each pass, so only a matching branch below can keep the
                // loop going.
                response = func.Invoke();
                shouldRetry = false;

                if (response.Result)
                {
                    return response;
                }

                // Each code has its own counter, so mixed failures (for example busy, then no-POS)
                // can together exceed any single limit. Codes are matched ignoring case. A null or
                // unlisted code ends the loop and returns the failed response unchanged.
                if ((response.ResponseCode?.Equals(CODE_TERMINAL_IS_BUSY, StringComparison.OrdinalIgnoreCase) ?? false)
                     && counterBusy < MAX_COUNTER_BUSY)
                {
                    counterBusy++;
                    shouldRetry = true;
                    viewManager?.ChangeProgressBarMessage(string.Format(Resource.Resource.TerminalIsBusyPleaseWaitMoment, counterBusy));
                    _log.DebugInfo($"Attempt {counterBusy}/{MAX_COUNTER_BUSY}: The terminal is busy. We are reattempting your operation. Please wait a moment.");
                    // Back-off grows linearly: waits of 1, 2 and 3 seconds, six seconds in all,
                    // before the fourth busy response is returned as is.
                    Thread.Sleep(MILISECOND_AWAIT_BUSY * counterBusy);
                }
                else if ((response.ResponseCode?.Equals(CODE_NO_POS, StringComparison.OrdinalIgnoreCase) ?? false)
                         && counterNoPos < MAX_COUNTER_NO_POS)
                {
                    counterNoPos++;
                    shouldRetry = true;
                    viewManager?.ChangeProgressBarMessage(string.Format(Resource.Resource.NoPosWaitingForTerminal, counterNoPos, MAX_COUNTER_NO_POS));
                    _log.DebugInfo($"Attempt {counterNoPos}/{MAX_COUNTER_NO_POS}: POS terminal is not connected. Waiting for reconnection...");
                    Thread.Sleep(MILISECOND_AWAIT_NO_POS);
                }
                else if ((response.ResponseCode?.Equals(CODE_NO_RESPONSE, StringComparison.OrdinalIgnoreCase) ?? false)
                         && counterNoResponse < MAX_COUNTER_NO_RESPONSE)
                {
                    counterNoResponse++;
                    shouldRetry = true;
                    viewManager?.ChangeProgressBarMessage(string.Format(Resource.Resource.NoResponseWaitingForTerminal, counterNoResponse, MAX_COUNTER_NO_RESPONSE));
                    _log.DebugInfo($"Attempt {counterNoResponse}/{MAX_COUNTER_NO_RESPONSE}: No response from POS. Waiting before retry...");
                    Thread.Sleep(MILISECOND_AWAIT_NO_RESPONSE);
                }
                else if ((response.ResponseCode?.Equals(CODE_NO_RESPONSE, StringComparison.OrdinalIgnoreCase) ?? false)
                         && counterNoResponse >= MAX_COUNTER_NO_RESPONSE)
                {
                    // Reached on the seventh no-response reply. shouldRetry stays false here, so
                    // the response from the single call after the restart is returned whatever its
                    // result.
                    viewManager?.ChangeProgressBarMessage(string.Format(Resource.Resource.RestartingPosServer, counterNoResponse));
                    _log.DebugInfo($"No response after {counterNoResponse} attempts. Restarting Baltic POS Server...");
                    _serverRestarter.Restart();
                    Thread.Sleep(MILISECOND_AWAIT_AFTER_RESTART);
                    response = func.Invoke();
                    _log.DebugInfo("Final attempt after restart. Result", response);
                }
            }
            while (shouldRetry);

            return response;
        }
    }
}
