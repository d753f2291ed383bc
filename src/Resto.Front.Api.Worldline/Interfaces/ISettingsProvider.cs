/*
 * Read-only settings; WorldlineWebSocket treats TerminalWaitingTime as milliseconds and ServerUrl
 * as the WebSocket address it connects to.
 */
namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface ISettingsProvider
    {
        int TerminalWaitingTime { get; }
        bool NonBankingCardsAllowed { get; }
        string ECRNameVersion { get; }
        bool DialogsDisabled { get; }
        string LanguageUI { get; }
        string ServerUrl { get; }
    }
}
