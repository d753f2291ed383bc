/*
 * Holds the plugin's validation rules: classifying terminal responses by code, checking
 * configuration values, and checking that a stored transaction has the request and response JSON a
 * return needs. The code tables are built once in the constructor. IsValidateResponse checks the
 * approval codes first, then the known error codes, then the decline ranges, and rejects anything
 * else as unknown. Callers get a boolean plus an out error text, which is empty on success.
 */
using Resto.Front.Api.Worldline.Extensions;
using Resto.Front.Api.Worldline.Interfaces;
using Resto.Front.Api.Worldline.Models;
using Resto.Front.Api.Worldline.Storages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Worldline.Helper
{
    internal class Validate : IValidate
    {
        #region Fields

        private readonly IOperationService _operationService;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// The lowest accepted terminal waiting time, in milliseconds (10000). It is compared with
        /// the value SettingsProvider has already converted.
        /// </summary>
        private const int MIN_MILISECONDS_TIME_VAITING = 10 * 1000;
        private readonly ILog _log;
        private readonly IEnumerable<string> HostDeclineRanges;
        private readonly IEnumerable<string> HostApproveRanges;
        private readonly HashSet<string> HostApproveCodes;
        private readonly Dictionary<string, string> ResponseCode;

        #endregion Fields

        #region Methods

        public Validate(IPluginContextWrapper pluginContext, ISettingsProvider settings)
        {
            _operationService = pluginContext.OperationService;
            _settingsProvider = settings;
            _log = pluginContext.Log;

            // The decline codes are "100" through "200", because Range(100, 101) yields 101
            // values, plus "900" through "999". These sequences are lazy and are enumerated again
            // on every Contains call.
            HostDeclineRanges = Enumerable.Range(100, 101).Concat(Enumerable.Range(900, 100)).Select(x => x.ToString());
            // The approval range is three digits with zero padding, "000" to "099". So "005"
            // matches, but "5" and "05" do not.
            HostApproveRanges = Enumerable.Range(000, 100).Select(x => x.ToString("000"));
            // These approvals lie outside the padded range, including the two-digit "00".
            HostApproveCodes = new HashSet<string>
            {
                "00",
                "000",
                "400",
                "500",
                "501",
            };
            // Known terminal error codes with descriptions. The descriptions are only logged; the
            // error returned to callers is the terminal's own ResponseText.
            ResponseCode = new Dictionary<string, string>
            {
                { "BC", "Banking Card is not allowed" },
                {
                    "BS", "Terminal is busy. Used by TERMINAL to indicate that it is unable to proceed the request. \r\nRequest" +
                    " is discarded by TERMINAL and should be repeated later"
                },
                { "CE", "Connection (to host) error" },
                { "CF", "Card fail" },
                { "EE", "Encryption error" },
                { "LC", "Lost connection (to host)" },
                { "LP", "Load parameters, call Worldline and initialize" },
                { "ND", "Communications error" },
                { "MI", "Message invalid" },
                { "NA", "Operation not allowed" },
                { "NB", "Non-banking card is not allowed" },
                { "NF", "Operation not found in journal" },
                { "NP", "No TERMINAL" },
                { "NR", "No response from TERMINAL" },
                { "PO", "Paper out" },
                { "PR", "Partially reconciled" },
                { "RC", "Remove card" },
                { "SR", "Settlement required" },
                { "TA", "Transaction aborted" },
                { "TO", "Host response timeout" },
                { "UC", "User cancelled" },
                { "VR", "Violation of reference" }
            };
        }

        public bool IsValidateResponse(Response response, out string error)
        {
            error = string.Empty;

            if (response == null)
            {
                error = "Empty response received";

                return false;
            }

            // A null ResponseCode matches neither approval set, because both Contains calls accept
            // null and simply find no match.
            if (HostApproveCodes.Contains(response.ResponseCode) || HostApproveRanges.Contains(response.ResponseCode))
            {
                _log.DebugInfo(response.ResponseCode, response.ResponseText);

                return true;
            }

            // A null code is replaced by an empty string because a Dictionary lookup throws on a
            // null key.
            if (ResponseCode.TryGetValue(response.ResponseCode ?? "", out string responseText))
            {
                _log.DebugError(response.ResponseCode ?? "", responseText);

                error = response.ResponseText;

                return false;
            }

            // For example, "150" is neither approved nor in the error table, so it is rejected
            // here with the terminal's text as the error.
            if (HostDeclineRanges.Contains(response.ResponseCode))
            {
                _log.DebugError(response.ResponseCode ?? "", response.ResponseText);

                error = response.ResponseText;

                return false;
            }

            // Anything unmatched, such as "300", is rejected with the response text, or with an
            // empty string when that text is null.
            _log.DebugError($"Unknown response code: {response.ResponseCode}");

            error = response.ResponseText ?? "";
            return false;
        }

        public bool VerifyUrl(string serverURL, out Uri uri)
        {
            // Only absolute URIs pass. A relative path such as "ws/api" fails and leaves uri null.
            return Uri.TryCreate(serverURL, UriKind.Absolute, out uri);
        }

        public bool IsValidConfig(out string error)
        {
            _log.DebugInfo("Start");

            error = string.Empty;

            // Every check runs even after a failure, and each failing check overwrites error, so
            // only the last failing setting's name is returned. For example, a bad URL together
            // with an empty LanguageUI yields "LanguageUI".
            if (_settingsProvider.TerminalWaitingTime < MIN_MILISECONDS_TIME_VAITING)
            {
                _log.DebugError(nameof(_settingsProvider.TerminalWaitingTime) + " must be > 10 ");
                error = nameof(_settingsProvider.TerminalWaitingTime);
            }

            if (string.IsNullOrEmpty(_settingsProvider.ServerUrl) || !VerifyUrl(_settingsProvider.ServerUrl, out _))
            {
                _log.DebugError(nameof(_settingsProvider.ServerUrl) + " is ", _settingsProvider.ServerUrl);
                error = nameof(_settingsProvider.ServerUrl);
            }

            if (string.IsNullOrEmpty(_settingsProvider.ECRNameVersion))
            {
                _log.DebugError(nameof(_settingsProvider.ECRNameVersion) + " is ", _settingsProvider.ECRNameVersion);
                error = nameof(_settingsProvider.ECRNameVersion);
            }

            if (string.IsNullOrEmpty(_settingsProvider.LanguageUI))
            {
                _log.DebugError(nameof(_settingsProvider.LanguageUI) + " is ", _settingsProvider.LanguageUI);
                error = nameof(_settingsProvider.LanguageUI);
            }

            _log.DebugInfo("Finished result is "
                                 + $"\n{nameof(_settingsProvider.NonBankingCardsAllowed)} is {_settingsProvider.NonBankingCardsAllowed}"
                                 + $"\n{nameof(_settingsProvider.TerminalWaitingTime)} is {_settingsProvider.TerminalWaitingTime} ms."
                                 + $"\n{nameof(_settingsProvider.DialogsDisabled)} is {_settingsProvider.DialogsDisabled}"
                                 + $"\n{nameof(_settingsProvider.ECRNameVersion)} is {_settingsProvider.ECRNameVersion}"
                                 + $"\n{nameof(_settingsProvider.LanguageUI)} is {_settingsProvider.LanguageUI}"
                                 + $"\n{nameof(_settingsProvider.ServerUrl)} is {_settingsProvider.ServerUrl}");

            // The configuration is valid only if no check set an error name.
            return string.IsNullOrEmpty(error);
        }

        public bool HasTransactionEntity(TransactionEntity transactionEntity, out string error)
        {
            _log.DebugInfo("Start");

            // The error is preset to the not-possible-return message so that both failure paths
            // return it. It is cleared only once both JSON strings are present.
            error = Resource.Resource.NotPossibleReturnOrder;

            if (transactionEntity == null)
            {
                _log.DebugError($"{nameof(transactionEntity)} is null");

                return false;
            }

            if (string.IsNullOrEmpty(transactionEntity.ResponseJson) || string.IsNullOrEmpty(transactionEntity.RequestJson))
            {
                _log.DebugError("IsNullOrEmpty ResponseJson or RequestJson");

                return false;
            }

            error = string.Empty;

            _log.DebugInfo("Finished result is", true);

            return true;
        }

        public bool IsLicenseValid()
        {
            return true;
        }

        #endregion Methods
    }
}
