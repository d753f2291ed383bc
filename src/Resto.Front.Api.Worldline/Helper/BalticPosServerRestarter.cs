/*
 * Restarts a local Windows service through ServiceController, which is named by SERVICE_NAME. If
 * the service is not already stopped, it is stopped first. It is then started, the code waits
 * until the service reports Running, and the calling thread blocks for a further fixed delay
 * before returning. Exceptions from the service calls are logged and swallowed, so the caller gets
 * no signal of whether the restart worked.
 */
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using System;
using System.ServiceProcess;
using System.Threading;

namespace Resto.Front.Api.Worldline.Helper
{
    /// <summary>
    /// All work happens synchronously on the calling thread, so a full restart can block it for
    /// about 65 seconds (30 + 30 + 5).
    /// </summary>
    internal class BalticPosServerRestarter : IServerRestarter
    {
        private readonly ILog _log;

        private const string SERVICE_NAME = "baltic-pos-server";
        private const int STOP_TIMEOUT_SECONDS = 30;
        private const int START_TIMEOUT_SECONDS = 30;
        private const int MILISECOND_AWAIT_AFTER_START = 5000;

        public BalticPosServerRestarter(IPluginContextWrapper pluginContextWrapper)
        {
            _log = pluginContextWrapper.Log;
        }

        public void Restart()
        {
            _log.DebugInfo("Restarting Baltic POS Server service...");

            try
            {
                using (var serviceController = new ServiceController(SERVICE_NAME))
                {
                    if (serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        _log.DebugInfo($"Service status is '{serviceController.Status}'. Stopping...");

                        // WaitForStatus throws a timeout exception if Stopped is not reached
                        // within 30 seconds. The catch below handles it, and Start is never
                        // attempted in that case.
                        serviceController.Stop();

                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(STOP_TIMEOUT_SECONDS));

                        _log.DebugInfo("Service stopped successfully.");
                    }
                    else
                    {
                        _log.DebugInfo("Service is already stopped.");
                    }

                    serviceController.Start();

                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(START_TIMEOUT_SECONDS));

                    _log.DebugInfo("Service started successfully.");

                    _log.DebugInfo($"Waiting {MILISECOND_AWAIT_AFTER_START} ms for WebSocket to become ready...");

                    // Running only means the service process is up. This fixed pause gives it time
                    // to accept connections before the caller continues.
                    Thread.Sleep(MILISECOND_AWAIT_AFTER_START);

                    _log.DebugInfo("Baltic POS Server restart completed.");
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so a missing service, a denied stop or start, or a timeout only
                // leaves a log entry.
                _log.DebugError($"Failed to restart Baltic POS Server", ex);
            }
        }
    }
}
