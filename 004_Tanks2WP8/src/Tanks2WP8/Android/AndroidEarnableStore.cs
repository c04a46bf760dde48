/*
 * Keeps earnable transactions on disk as one JSON file per transaction id, in an Earnables folder
 * under the personal folder. Each method runs its disk work on a thread-pool task and catches
 * exceptions inside it, so the returned task completes even when the disk work failed.
 * SaveTransaction writes a transaction's file, GetTransactions reads back every file in the
 * folder, and DeleteTransaction or ReleaseTransaction removes one by id.
 */
using NetworkTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Tanks2Engine.Utilities;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    public class AndroidEarnableStore : IEarnableStore
    {
        public Task<List<EarnableTransaction>> GetTransactions()
        {
            return Task.Run(() =>
                {
                    // A missing folder gives an empty list, since nothing is added before the
                    // return.
                    var result = new List<EarnableTransaction>();

                    try
                    {
                        if (Directory.Exists(EarnableStorePath))
                        {
                            foreach (var file in Directory.EnumerateFiles(EarnableStorePath))
                            {
                                // A file that fails to open or parse is left out, and the loop
                                // goes on to the next file.
                                try
                                {
                                    using (var stream = File.OpenRead(file))
                                    using (var reader = new StreamReader(stream))
                                    {
                                        var serializer = new Newtonsoft.Json.JsonSerializer();
                                        result.Add((EarnableTransaction)serializer.Deserialize(reader, typeof(EarnableTransaction)));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // If enumerating the folder throws, the scan stops and the list still
                        // holds the transactions read before the failure.
                        Logger.Instance.LogUnexpectedException("AndroidEarnableStore.GetTransactions", e);
                    }

                    return result;
                });
        }

        /// <summary>
        /// Because the filename comes only from the id, saving a transaction whose id is already
        /// stored replaces the earlier file.
        /// </summary>
        public Task SaveTransaction(EarnableTransaction transaction)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        // The folder is created on the first save, so reads before any save see no
                        // folder and return nothing.
                        if (!Directory.Exists(EarnableStorePath))
                            Directory.CreateDirectory(EarnableStorePath);

                        var path = Path.Combine(EarnableStorePath, GetFilename(transaction.Id));

                        if (File.Exists(path))
                            File.Delete(path);

                        using (var stream = File.Create(path))
                        using (var writer = new StreamWriter(stream))
                        {
                            var serializer = new Newtonsoft.Json.JsonSerializer();
                            serializer.Serialize(writer, transaction);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.LogUnexpectedException("Saving earnable transaction", e);
                    }
                });
        }

        public Task DeleteTransaction(Guid transactionId)
        {
            return Task.Run(() =>
                {
                    try
                    {
                        // If the folder or file is missing, nothing happens and no error is
                        // logged.
                        var path = Path.Combine(EarnableStorePath, GetFilename(transactionId));
                        if (File.Exists(path))
                            File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.LogUnexpectedException("Deleting earnable transaction", e);
                    }
                });
        }

        public Task ReleaseTransaction(Guid transactionId, Guid syncId)
        {
            // The server now counts the transaction, so its file goes; the sync id is not kept.
            return DeleteTransaction(transactionId);
        }

        /// <summary>
        /// The id is written in its default hyphenated form, e.g.
        /// 0f8fad5b-d9cb-469f-a165-70867728950e.txt, and the file holds JSON despite the .txt
        /// extension.
        /// </summary>
        static string GetFilename(Guid transactionId)
        {
            return transactionId.ToString() + ".txt";
        }

        /// <summary>
        /// The path is built again on each access rather than cached.
        /// </summary>
        static string EarnableStorePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Earnables"); }
        }
    }
}
