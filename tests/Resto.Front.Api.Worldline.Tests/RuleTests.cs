/*
 * Unit tests of the plug-in's helpers, built directly rather than through the payment flow:
 * response check, config check, retry loop and receipt layout. Answer makes a Response by
 * serializing an anonymous object, so the fields come in under the JSON names the server uses. The
 * base class still prepares PluginContext, the server and the plug-in for every case.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Worldline.Helper;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using System.Linq;
using Xunit;

namespace Resto.Front.Api.Worldline.Tests
{
    public class RuleTests : PluginTestBase
    {
        /// <summary>
        /// Approval follows the code, not the result flag: Answer sets result true only for "000",
        /// yet "050" counts as approved. A declined code returns its response text as the error,
        /// and an approved one returns "". A null response gives "Empty response received".
        /// </summary>
        [Theory]
        [InlineData("000", true)]
        [InlineData("050", true)]
        [InlineData("NA", false)]
        [InlineData("105", false)]
        [InlineData("XY", false)]
        [InlineData(null, false)]
        public void IsValidateResponse_TellsApprovedFromDeclined(string code, bool approved)
        {
            var validate = new Validate(new PluginContextWrapper(), new SettingsProvider());

            Assert.Equal(approved, validate.IsValidateResponse(code == null ? null : Answer(code), out string error));
            Assert.Equal(approved ? "" : code == null ? "Empty response received" : "text " + code, error);
        }

        /// <summary>
        /// The error names the failing setting. A wait of 5000 with a valid URL is refused for the
        /// wait, and 10000 with a bad URL is refused only for the URL.
        /// </summary>
        [Theory]
        [InlineData(5000, "ws://127.0.0.1:8887/", "TerminalWaitingTime")]
        [InlineData(10000, "no url", "ServerUrl")]
        public void IsValidConfig_RefusesShortWaitAndBadUrl(int terminalWaitingTime, string serverUrl, string expected)
        {
            var settings = new TestSettings { TerminalWaitingTime = terminalWaitingTime, ServerUrl = serverUrl };

            Assert.False(new Validate(new PluginContextWrapper(), settings).IsValidConfig(out string error));
            Assert.Equal(expected, error);
        }

        /// <summary>
        /// Answer returns the given code until the call count reaches attempts, then "000". "BS"
        /// succeeds on the third call with no restart. "NR" succeeds on the eighth call with one
        /// server restart before it.
        /// </summary>
        [Theory]
        [InlineData("BS", 3, 0)]
        [InlineData("NR", 8, 1)]
        public void ExecuteWithRetry_RetriesBusyOrSilentTerminal_RestartingServerBeforeFinalAttempt(string code, int attempts, int restarts)
        {
            var restarter = new CountingRestarter();
            int calls = 0;

            Response response = new ExecuteWithRetry(new PluginContextWrapper(), restarter).Execute(() => Answer(++calls < attempts ? code : "000"), ViewManager);

            Assert.Equal(("000", attempts, restarts), (response.ResponseCode, calls, restarter.Restarts));
        }

        [Fact]
        public void DocumentGenerator_FoldsSpacesOfLongLinesOnly()
        {
            // The first line is trimmed but keeps its inner spaces. The second line is 48
            // characters long, and its run of spaces folds to one.
            var document = new DocumentGenerator(new PluginContextWrapper()).GetDocument(" SHORT   LINE \nLONG" + new string(' ', 40) + "LINE");

            Assert.Equal(new[] { "SHORT   LINE", "LONG LINE" }, document.Markup.Elements().Select(x => x.Value));
        }

        private static Response Answer(string code)
            => JsonConvert.DeserializeObject<Response>(JsonConvert.SerializeObject(new { responseCode = code, responseText = "text " + code, result = code == "000" }));

        /// <summary>
        /// Counts Restart calls instead of restarting anything, so the retry test can check how
        /// many restarts took place.
        /// </summary>
        private class CountingRestarter : IServerRestarter
        {
            public int Restarts { get; private set; }

            public void Restart() => Restarts++;
        }

        /// <summary>
        /// Fixed settings in which only the waiting time and the URL vary between cases.
        /// </summary>
        private class TestSettings : ISettingsProvider
        {
            public int TerminalWaitingTime { get; set; }
            public bool NonBankingCardsAllowed => false;
            public string ECRNameVersion => "test";
            public bool DialogsDisabled => true;
            public string LanguageUI => "en";
            public string ServerUrl { get; set; }
        }
    }
}
