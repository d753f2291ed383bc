/*
 * Logging extensions on ILog that tag each line with [Worldline] and the calling member's name;
 * CallerMemberName supplies the name when the caller leaves it out.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace Resto.Front.Api.Worldline.Extensions
{
    internal static class PluginLog
    {
        public static void DebugInfo(this ILog log, string message, object value = null, [CallerMemberName] string method = "")
            => log.Info(Format(method, message, value));

        public static void DebugWarn(this ILog log, string message, object value = null, [CallerMemberName] string method = "")
            => log.Warn(Format(method, message, value));

        public static void DebugError(this ILog log, string message, object value = null, [CallerMemberName] string method = "")
            => log.Error(Format(method, message, value));

        /// <summary>
        /// ToString puts the exception type, message, stack trace and inner exceptions into one
        /// Error line.
        /// </summary>
        public static void DebugError(this ILog log, Exception exception, [CallerMemberName] string method = "")
            => log.Error(Format(method, exception.ToString(), null));

        public static void StartMethod(this ILog log, [CallerMemberName] string method = "")
            => log.Info(Format(method, "Start", null));

        public static void FinishMethod(this ILog log, string message = "Finished", object value = null, [CallerMemberName] string method = "")
            => log.Info(Format(method, message, value));

        /// <summary>
        /// For example, DebugInfo("Request", new { A = 1 }) called inside GetResponse logs
        /// "[Worldline] GetResponse: Request {"A":1}"; a null value adds nothing, not even a space.
        /// </summary>
        private static string Format(string method, string message, object value)
            => $"[Worldline] {method}: {message}" + (value == null ? string.Empty : " " + JsonConvert.SerializeObject(value));
    }
}
