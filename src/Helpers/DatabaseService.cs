/*
 * Keeps a local SQLite queue, in AFS.db, of per-job entries whose images and signatures are stored
 * as JSON text alongside sync flags. Each method that touches the database opens its own
 * connection to the same path, takes the shared static lock, creates EntryTable if it is missing,
 * does its work and closes. Pending entries (Synced false) are grouped by SyncedId, the job id.
 * AddToJobEntry merges new items into a job's newest pending entry or starts a new one, and
 * UpdateEntryBySyncedId can flip the Synced flag. Synced entries can be listed, removed singly, or
 * cleared in bulk. Write methods catch exceptions and return DbResponse with Status false, some
 * with the exception text; reads return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using TalvoLin.Context;
using Android.Widget;
using Newtonsoft.Json;
using System.Diagnostics;

namespace TalvoLin.Droid.Helpers
{
    public class DatabaseService
    {
        /// <summary>
        /// Static, so every instance shares one lock. Only the queries inside it are serialized;
        /// each connection is created before the lock is taken.
        /// </summary>
        protected static object databaseLock = new object();
        /// <summary>
        /// Every instance points at the same file in the personal folder.
        /// </summary>
        private string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "AFS.db");

        /// <summary>
        /// Status is true only when the operation finished. Message is filled only by some failure
        /// paths.
        /// </summary>
        public class DbResponse
        {
            public bool Status { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Id is the local auto-increment key. SyncedId is the job id, and several rows can share
        /// it. Images and Signatures hold JSON arrays of Asset and Signature. Synced separates
        /// pending rows from finished ones.
        /// </summary>
        public class EntryTable
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public int SyncedId { get; set; }
            public DateTime CreatedAt { get; set; }
            public string VehicleReg { get; set; }
            public bool Synced { get; set; }
            public bool ImagesSynced { get; set; }
            public bool SignaturesSynced { get; set; }
            public bool Completed { get; set; }
            public string Images { get; set; }
            public string Signatures { get; set; }
            public bool Additional { get; set; }
        }

        /// <summary>
        /// Inserts a new pending row. A null list is stored as a null column. Completed,
        /// ImagesSynced and SignaturesSynced start false, and VehicleReg starts null.
        /// </summary>
        public DbResponse AddEntry(int id, List<Asset> images, List<Signature> signatures, bool additional)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    // The table is created lazily by whichever method runs first, so no separate
                    // setup call is needed.
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    conn.Insert(new EntryTable {
                        SyncedId    = id,
                        Synced     = false,
                        CreatedAt   = DateTimeExtension.GetGmtDateTime(),
                        Additional  = additional,
                        Images      = (images != null) ? JsonConvert.SerializeObject(images):null,
                        Signatures  = (signatures != null) ? JsonConvert.SerializeObject(signatures) : null                    
                    });
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                response.Message = e.ToString();
                return response;
            }
        }

        /// <summary>
        /// Returns only pending rows: an empty list when there are none, null on any error.
        /// </summary>
        public List<EntryTable> GetEntries()
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    var entries = conn.Table<EntryTable>().Where(x => x.Synced == false).ToList();
                    conn.Close();
                    return entries;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the row up by local Id. If no row matches, the null entry throws, and the result
        /// is Status false with the exception text.
        /// </summary>
        public DbResponse UpdateEntry(int id, List<Asset> images, List<Signature> signatures)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    var entry = conn.Table<EntryTable>().Where(x => x.Id == id).FirstOrDefault();
                    // A null list leaves the stored JSON as it is, as in UpdateEntryBySyncedId.
                    entry.Images = (images != null) ? JsonConvert.SerializeObject(images) : entry.Images;
                    entry.Signatures = (signatures != null) ? JsonConvert.SerializeObject(signatures) : entry.Signatures;

                    conn.Update(entry);
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                response.Message = e.ToString();
                return response;
            }
        }


        /// <summary>
        /// Copies the flag values from model onto the stored row found by model.Id. Unlike
        /// UpdateEntry, a null list here clears the column. CreatedAt, SyncedId and VehicleReg are
        /// not copied.
        /// </summary>
        public DbResponse UpdateEntryByModel(EntryTable model, List<Asset> images, List<Signature> signatures)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    var entry = conn.Table<EntryTable>().Where(x => x.Id == model.Id).FirstOrDefault();
                    entry.Images = (images != null) ? JsonConvert.SerializeObject(images) : null;
                    entry.Signatures = (signatures != null) ? JsonConvert.SerializeObject(signatures) : null;

                    entry.Additional    = model.Additional;
                    entry.Completed     = model.Completed;
                    entry.Synced        = model.Synced;
                    entry.ImagesSynced  = model.ImagesSynced;
                    entry.SignaturesSynced = model.SignaturesSynced;

                    conn.Update(entry);
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                response.Message = e.ToString();
                return response;
            }
        }
 
        /// <summary>
        /// Saves the model with the lists it holds itself.
        /// </summary>
        public DbResponse UpdateEntryByModel(EntryTable model)
        {
            // Deserializes the model's own JSON so the overload above can serialize it again. An
            // empty or null string becomes null and therefore clears that column.
            return UpdateEntryByModel(model,
                string.IsNullOrEmpty(model.Images) ? null : JsonConvert.DeserializeObject<List<Asset>>(model.Images),
                string.IsNullOrEmpty(model.Signatures) ? null : JsonConvert.DeserializeObject<List<Signature>>(model.Signatures));
        }

        /// <summary>
        /// Queues images or signatures of a job for the sync: they are added to the job's newest
        /// pending entry, or to a new entry when the job has none.
        /// </summary>
        public DbResponse AddToJobEntry(int jobId, List<Asset> images, List<Signature> signatures, bool additional)
        {
            // The newest pending entry of the job is the one with the highest Id. For example,
            // pending rows with Id 3 and 7 for job 12 give 7.
            var entry = GetEntries().Where(x => x.SyncedId == jobId).OrderByDescending(x => x.Id).FirstOrDefault();
            if (entry == null)
            {
                return AddEntry(jobId, images, signatures, additional);
            }

            // Stored items are placed before the new ones, so the merged list runs oldest first.
            // The caller's list is changed in place. A null argument leaves that column untouched,
            // because UpdateEntryBySyncedId skips null lists.
            if (images != null && !string.IsNullOrEmpty(entry.Images))
                images.InsertRange(0, JsonConvert.DeserializeObject<List<Asset>>(entry.Images));
            if (signatures != null && !string.IsNullOrEmpty(entry.Signatures))
                signatures.InsertRange(0, JsonConvert.DeserializeObject<List<Signature>>(entry.Signatures));
            // Passing false keeps the entry pending. UpdateEntryBySyncedId picks the highest Id
            // for the job without filtering on Synced.
            return UpdateEntryBySyncedId(jobId, images, signatures, false, additional);
        }

        /// <summary>This is the function that is going to update the record with the data from the server. Function takes the staging.Id that was send send by server as
        /// argument and matches is it up with SyncedId value. SyncedId was updated in the local database when starting the service and sending new jobs to asset merchants.
        /// </summary>
        /// <param name="id">Vehicledata.Id</param>
        /// <param name="images">Asset (Image) list</param>
        /// <param name="signatures">Signature (Customer signature) list</param>
        public DbResponse UpdateEntryBySyncedId(int id, List<Asset> images, List<Signature> signatures, bool markAsSynced, bool additional)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    // The newest row for this job, whether synced or not.
                    var entry = conn.Table<EntryTable>().Where(x => x.SyncedId == id).OrderByDescending(x => x.Id).FirstOrDefault();
                    if (images != null)
                    {
                        entry.Images = JsonConvert.SerializeObject(images);
                    }

                    if (signatures != null)
                    {
                        entry.Signatures = JsonConvert.SerializeObject(signatures);
                    }

                    // Always overwritten, so passing false returns an already synced row to
                    // pending.
                    entry.Synced = markAsSynced;

                    // This can only set Additional, never clear it.
                    if (additional)
                        entry.Additional = true;

                    conn.Update(entry);
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                response.Message = e.ToString();
                return response;
            }
        }

        /// <summary>This method returns all entries in table EntryTable that have been checked out (synced = true)</summary>
        public List<EntryTable> GetSyncedEntries()
        {
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    // Rows that have been marked synced.
                    var entries = conn.Table<EntryTable>().Where(x => x.Synced == true).ToList();
                    conn.Close();
                    return entries;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>This method deletes the specified entry from the database which has been synced to the server</summary>
        /// <param name="id">EntryTable.Id</param>
        public DbResponse RemoveSyncedEntries(int id)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    // Deleting an Id that does not exist still reports Status true.
                    conn.Table<EntryTable>().Delete(x => x.Id == id);
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                return response;
            }
        }

        public DbResponse RemoveEntry(int id)
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }
                    conn.Table<EntryTable>().Delete(x => x.Id == id);
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                return response;
            }
        }

        /// <summary>Method that delets Synced entries from the database and is called when tech is logged into the system; the method resides in the HomeActivity</summary>
        /// <returns>Database response, return true if records are deleted</returns>
        public DbResponse ClearSyncedEntries()
        {
            DbResponse response = new DbResponse { Status = false };
            try
            {
                SQLiteConnection conn = new SQLiteConnection(path);
                lock (databaseLock)
                {
                    if (!IsTableExists(conn, "EntryTable"))
                    {
                        conn.CreateTable<EntryTable>();
                    }

                    // Collects the synced rows, then deletes each one by Id. Status is true even
                    // when there were none to delete.
                    var entries = conn.Table<EntryTable>().Where(x=>x.Synced == true).ToList();
                    if (entries.Count() > 0)
                    {
                        foreach (var i in entries)
                        {
                            conn.Table<EntryTable>().Delete(x => x.Id == i.Id);
                        }
                    }
                    conn.Close();
                    response.Status = true;
                    return response;
                }
            }
            catch (Exception e)
            {
                return response;
            }
        }


        /// <summary>
        /// https://stackoverflow.com/questions/8799748/how-to-check-if-table-exists-in-android-sqlite
        /// </summary>
        public bool IsTableExists(SQLiteConnection connection, string tableName)  
        {  
            try  
            {  
                // GetTableInfo lists the table's columns, and the list is empty when the table is
                // absent. Any exception is also treated as absent, which makes callers run
                // CreateTable.
                var tableInfo = connection.GetTableInfo(tableName);
                if (tableInfo.Count > 0)
                    return true;

                return false;  
            }  
            catch  
            {  
                return false;  
            }  
        }         
    }
}
