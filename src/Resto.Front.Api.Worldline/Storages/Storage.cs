/*
 * Each call rereads the whole file and SaveOrUpdate rewrites it in full, so nothing is cached and
 * every call sees what the last write left.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Worldline.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.Worldline.Storages
{
    ///<summary>
    ///<para>The Storage class keeps the transaction records as JSON in the plug-in's data folder, so that they outlive a restart.</para>
    ///</summary>
    internal class Storage : IStorage
    {
        private const string FILE_NAME = "WorldlineTransactions.json";
        private readonly IPluginContextWrapper _pluginContext;

        public Storage(IPluginContextWrapper pluginContext)
        {
            _pluginContext = pluginContext;
        }

        /// <summary>
        /// Last means last saved, because SaveOrUpdate moves a re-saved record to the end; with no
        /// file this gives null.
        /// </summary>
        public TransactionEntity GetLastTransaction() => Read(FilePath).LastOrDefault();

        public TransactionEntity GetTransactionByOrderId(Guid orderId) => Read(FilePath).FirstOrDefault(x => x.Id == orderId);

        public void SaveOrUpdate(TransactionEntity transactionEntity)
        {
            string path = FilePath;
            List<TransactionEntity> transactions = Read(path);
            // Keeps one record per order Id: saving A, then B, then A again leaves [B, A].
            transactions.RemoveAll(x => x.Id == transactionEntity.Id);
            transactions.Add(transactionEntity);
            File.WriteAllText(path, JsonConvert.SerializeObject(transactions, Formatting.Indented));
        }

        private string FilePath => Path.Combine(_pluginContext.PluginIntegrationService.GetDataStorageDirectoryPath(), FILE_NAME);

        /// <summary>
        /// A missing file reads as an empty list, so the first save creates the file.
        /// </summary>
        private static List<TransactionEntity> Read(string path)
            => File.Exists(path) ? JsonConvert.DeserializeObject<List<TransactionEntity>>(File.ReadAllText(path)) : new List<TransactionEntity>();
    }
}
