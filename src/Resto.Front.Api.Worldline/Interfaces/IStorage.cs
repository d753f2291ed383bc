using Resto.Front.Api.Worldline.Storages;
using System;

namespace Resto.Front.Api.Worldline.Interfaces
{
    /// <summary>
    /// Persists TransactionEntity records by order Id; Storage keeps one record per Id, and the
    /// record saved last counts as the latest.
    /// </summary>
    internal interface IStorage
    {
        TransactionEntity GetLastTransaction();
        void SaveOrUpdate(TransactionEntity transactionEntity);
        TransactionEntity GetTransactionByOrderId(Guid orderId);
    }
}
