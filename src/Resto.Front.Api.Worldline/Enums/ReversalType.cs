/*
 * Reversal kinds, which StringEnumConverter writes to JSON as names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.Worldline.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ReversalType
    {
        User,
        AutoVoid
    }
}
