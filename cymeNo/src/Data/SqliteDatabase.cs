/*
 * Stores the app's data in one local SQLite file in the app data directory, through a single async
 * connection that opens on first use. Each data method first awaits Init, which opens the
 * connection and creates the RecordItem, User, UserVideo and Agreement tables. After that, the
 * method reads or writes one table. Agreement and User saves clear their table before inserting,
 * so the table keeps only the latest item. RecordItem and UserVideo saves update by key and insert
 * when no row matches.
 */
using cymeNo.Models;
using SQLite;

namespace cymeNo.Data
{

    public static class SqliteConstants
    {
        public const string DatabaseFilename = "SQLite.db3";

        /// <summary>
        /// ReadWrite with Create opens the file, or creates it when it is missing; SharedCache lets
        /// connections in the process share one page cache.
        /// </summary>
        public const SQLite.SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// Computed on each access by joining the platform's per-app data folder with the file
        /// name.
        /// </summary>
        public static string DatabasePath =>
            Path.Combine(FileSystem.Current.AppDataDirectory, DatabaseFilename);
    }

    public class SqliteDatabase
    {
        /// <summary>
        /// Null until the first Init, so it must only be used after Init has been awaited.
        /// </summary>
        SQLiteAsyncConnection Database;

        public SqliteDatabase()
        {
        
        }

        /// <summary>
        /// Returns at once after the first successful call, so the per-method Init calls add no
        /// cost; CreateTableAsync creates each table only if it does not exist yet.
        /// </summary>
        async Task Init()
        {
            if (Database is not null)
                return;

            Database = new SQLiteAsyncConnection(SqliteConstants.DatabasePath, SqliteConstants.Flags);
            await Database.CreateTableAsync<RecordItem>();
            await Database.CreateTableAsync<User>();
            await Database.CreateTableAsync<UserVideo>();
            await Database.CreateTableAsync<Agreement>();
        }

        public async Task<List<Agreement>> GetAgreementItemAsync()
        {
            await Init();
            return await Database.Table<Agreement>().ToListAsync();
        }

        /// <summary>
        /// DeleteAllAsync runs before the insert, so the table holds only this agreement; the
        /// result is InsertAsync's row count.
        /// </summary>
        public async Task<int> SaveAgreementItemAsync(Agreement item)
        {
            await Init();
            await Database.DeleteAllAsync<Agreement>();
            return await Database.InsertAsync(item);
        }

        public async Task<List<RecordItem>> GetRecordItemsAsync()
        {
            await Init();
            return await Database.Table<RecordItem>().ToListAsync();
        }

        public async Task<List<User>> GetUserItemsAsync()
        {
            await Init();
            return await Database.Table<User>().ToListAsync();
        }

        // The local save and the uploaded mark of one record run at once: one at a time, or both insert it.
        static readonly SemaphoreSlim recordItemLock = new(1, 1);

        /// <summary>
        /// UpdateAsync matches on the primary key and returns 0 when no row has it; only then is
        /// the item inserted. A new record gives update 0, then insert 1, and returns 1. The
        /// finally block releases the lock even when a call throws.
        /// </summary>
        public async Task<int> SaveRecordItemAsync(RecordItem item)
        {
            await Init();
            await recordItemLock.WaitAsync();
            try
            {
           var rowCount =  await Database.UpdateAsync(item);
            if(rowCount == 0)
            {
                rowCount = await Database.InsertAsync(item);
            }
            return rowCount;
            }
            finally { recordItemLock.Release(); }
        }

        /// <summary>
        /// Replaces every stored user with this one, the same as the agreement save.
        /// </summary>
        public async Task<int> SaveUserItemAsync(User item)
        {
            await Init();

            await Database.DeleteAllAsync<User>();
            return await Database.InsertAsync(item);
        }
        public async Task<int> DeleteUserItemAsync(User item)
        {
            await Init();
            return await Database.DeleteAsync(item);
        }
        /// <summary>
        /// Uses the same update-then-insert pattern as records, but does not take recordItemLock.
        /// </summary>
        public async Task<int> SaveUserVideoAsync(UserVideo item)
        {
            await Init();
            var rowCount = await Database.UpdateAsync(item);
            if (rowCount == 0)
            {
                rowCount = await Database.InsertAsync(item);
            }
            return rowCount;
        }

        public async Task<List<UserVideo>> GetUserVideoAsync()
        {
            await Init();
           // Sorted by the database with RecordTime descending, so the newest video comes first.
           return await Database.Table<UserVideo>().OrderByDescending(x=>x.RecordTime).ToListAsync();
        }

        public async Task<int> DeleteUserVideoItemAsync(UserVideo item)
        {
            await Init();
            return await Database.DeleteAsync(item);
        }
    }
}
