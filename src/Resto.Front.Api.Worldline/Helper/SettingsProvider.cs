/*
 * Exposes the stored plugin settings through ISettingsProvider, reading Settings.Default on every
 * property access so current values are returned, and converts the terminal waiting time from
 * seconds to milliseconds.
 */
using Resto.Front.Api.Worldline.Interfaces;
using Settings = Resto.Front.Api.Worldline.Properties.Settings;

namespace Resto.Front.Api.Worldline.Helper
{
    internal class SettingsProvider : ISettingsProvider
    {
        #region Properties

        public int TerminalWaitingTime => ToMilliseconds(Settings.Default.TerminalWaitingTime);

        public bool NonBankingCardsAllowed => Settings.Default.NonBankingCardsAllowed;

        public string ECRNameVersion => Settings.Default.ECRNameVersion;

        public bool DialogsDisabled => Settings.Default.DialogsDisabled;

        public string LanguageUI => Settings.Default.languageUI;

        public string ServerUrl => Settings.Default.ServerURL;

        #endregion Properties

        #region Methods

        /// <summary>
        /// A stored 30 becomes 30000, and zero stays zero.
        /// </summary>
        private int ToMilliseconds(int seconds)
        {
            if (seconds == 0)
                return 0;

            return seconds * 1000;
        }

        #endregion Methods
    }
}
