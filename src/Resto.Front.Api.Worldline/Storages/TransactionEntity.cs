using Newtonsoft.Json;
using Resto.Front.Api.Worldline.Models;
using System;

namespace Resto.Front.Api.Worldline.Storages
{
    ///<summary>
    ///<para>The TransactionEntity class is the stored record of the last exchange with the terminal for an order.</para>
    ///</summary>
    internal class TransactionEntity
    {
        public Guid Id { get; set; }

        public string RequestJson { get; set; }

        public string ResponseJson { get; set; }

        public bool IsSuccess { get; set; }

        internal static TransactionEntity GetTransactionEntity(Guid id, Request request, Response response)
            => new TransactionEntity
            {
                Id = id,
                RequestJson = JsonConvert.SerializeObject(request),
                ResponseJson = JsonConvert.SerializeObject(response),
                IsSuccess = response?.Result ?? false
            };
    }
}
