/*
 * Checks used at start-up and around terminal calls; WorldlinePlugin refuses to start when the
 * license or config check fails.
 */
using Resto.Front.Api.Worldline.Models;
using Resto.Front.Api.Worldline.Storages;
using System;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IValidate
    {
        bool IsValidateResponse(Response response, out string error);
        /// <summary>
        /// Besides the result, VerifyUrl also returns the parsed Uri.
        /// </summary>
        bool VerifyUrl(string serverURL, out Uri uri);
        bool IsValidConfig(out string error);
        bool HasTransactionEntity(TransactionEntity transactionEntity, out string error);
        bool IsLicenseValid();
    }
}
