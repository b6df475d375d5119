// Stand-in for the CRM engine's database maintenance object: the lock of the database and its API event log, kept in the store.
using System;
using System.Linq;

namespace Act.Framework.Database
{
    public partial class DatabaseManager
    {
        readonly ActFramework framework;

        internal DatabaseManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Table LockTable => framework.Store.Table("DATABASE_LOCK");

        /// <summary>The lock row of the database, created unlocked on first use.</summary>
        internal Store.Row LockRow
        {
            get
            {
                lock (framework.Store.Sync)
                {
                    var row = LockTable.Rows.FirstOrDefault();
                    if (row == null)
                    {
                        row = LockTable.Insert(Guid.NewGuid());
                        row["STATE"] = DatabaseLockState.Unlocked;
                    }
                    return row;
                }
            }
        }

        /// <summary>The lock as it stands now; a pending lock whose time has come counts as locked.</summary>
        internal DatabaseLockInfo LockInfo
        {
            get
            {
                var row = LockRow;
                var info = new DatabaseLockInfo
                {
                    LockState = (DatabaseLockState)row["STATE"],
                    Reason = (DatabaseLockReason?)row["REASON"],
                    Comments = (string)row["COMMENTS"],
                    UserId = row["USERID"] as Guid? ?? Guid.Empty,
                    Effective = (DateTime?)row["EFFECTIVE"]
                };
                if (info.LockState == DatabaseLockState.PendingLock && info.Effective <= DateTime.UtcNow)
                    info.LockState = DatabaseLockState.Locked;
                return info;
            }
        }

        /// <summary>A lock may be set at once when no other user has the database open.</summary>
        public bool CanILockImmediately() => framework.ActDatabase.GetSessionUsers().All(s => s.UserId == framework.CurrentUser.ID);

        public void LockDatabase(DatabaseLockReason reason, string comments) => SetLock(DatabaseLockState.Locked, reason, comments, DateTime.UtcNow);

        /// <summary>Sets a lock that takes effect after the given number of minutes.</summary>
        public void PendingLockDatabase(int delayMinutes, DatabaseLockReason reason, string comments) => SetLock(DatabaseLockState.PendingLock, reason, comments, DateTime.UtcNow.AddMinutes(delayMinutes));

        public void UnlockDatabase()
        {
            lock (framework.Store.Sync)
            {
                var row = LockRow;
                row["STATE"] = DatabaseLockState.Unlocked;
                row["REASON"] = null;
                row["COMMENTS"] = null;
                row["USERID"] = null;
                row["EFFECTIVE"] = null;
            }
        }

        void SetLock(DatabaseLockState state, DatabaseLockReason reason, string comments, DateTime effective)
        {
            lock (framework.Store.Sync)
            {
                var row = LockRow;
                row["STATE"] = state;
                row["REASON"] = reason;
                row["COMMENTS"] = comments;
                row["USERID"] = framework.CurrentUser.ID;
                row["EFFECTIVE"] = effective;
            }
        }

        /// <summary>Writes a header row of the API event log and returns its number.</summary>
        int InsertLogEvent(ApiEventLogEntryType type, string source, Guid userId)
        {
            var table = framework.Store.Table("API_EVENT_LOG");
            lock (framework.Store.Sync)
            {
                var row = table.Insert(Guid.NewGuid());
                var id = table.Rows.Count();
                row["ID"] = id;
                row["TYPE"] = type;
                row["SOURCE"] = source;
                row["USERID"] = userId;
                row["LOGGED"] = DateTime.UtcNow;
                return id;
            }
        }

        /// <summary>Writes a detail row under the header row with the given number.</summary>
        void InsertEventDetail(int eventId, ApiEventLogDetailStatus status, string details, string oldValue, string newValue)
        {
            var row = framework.Store.Table("API_EVENT_LOG_DETAIL").Insert(Guid.NewGuid());
            row["EVENTID"] = eventId;
            row["STATUS"] = status;
            row["DETAILS"] = details;
            row["OLDVALUE"] = oldValue;
            row["NEWVALUE"] = newValue;
            row["LOGGED"] = DateTime.UtcNow;
        }
    }
}
