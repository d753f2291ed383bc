/*
 * Helpers that turn numbers into reference numbers and minor units, and parse JSON without
 * throwing.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.Worldline.Extensions
{
    internal static class ExtensionUtilities
    {
        public static long GenerateCRN(this int number) => long.Parse(DateTime.Today.ToString("yyMMdd") + number);

        /// <summary>
        /// Scales to hundredths and then truncates: 12.345 gives 1234, and null stays null.
        /// </summary>
        public static int? ToInt(this decimal? amount) => (int?)(amount * 100);

        public static bool TryParseJson<T>(this string json, out T result, out string message)
        {
            message = string.Empty;

            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                result = default;
                message = e.Message;
            }

            // If the text deserializes to null, as the literal null does, this also returns false,
            // with message left empty.
            return result != null;
        }
    }
}
