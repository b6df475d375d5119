// Stand-in for the CRM engine's stored preferences: PREFERENCES rows, each a name and value of one user or, with an empty user id, of the database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Act.Shared.Config;

namespace Act.Framework.Preferences
{
    public partial class UserPreferencesDB
    {
        readonly ActFramework framework;

        internal UserPreferencesDB(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Table Table => framework.Store.Table("PREFERENCES");

        /// <summary>The logged-on user's values set for this session only; they hide the stored ones.</summary>
        internal Dictionary<string, object> Session { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        Guid CurrentUserId => framework.CurrentUser.ID;

        internal Store.Row Find(Guid userId, string name)
            => Table.Rows.FirstOrDefault(r => (Guid)r["USERID"] == userId && string.Equals((string)r["NAME"], name, StringComparison.OrdinalIgnoreCase));

        internal void Set(Guid userId, string name, object value)
        {
            lock (framework.Store.Sync)
            {
                var row = Find(userId, name) ?? Table.Insert(Guid.NewGuid());
                row["USERID"] = userId;
                row["NAME"] = name;
                row["VALUE"] = value;
            }
        }

        /// <summary>The user's value of a preference, else the database's; null when neither has it.</summary>
        public Value GetUserPreference(string key, Guid userId)
        {
            if (userId == CurrentUserId && Session.TryGetValue(key ?? string.Empty, out var value))
                return new Value(key, value);
            var row = Find(userId, key) ?? Find(Guid.Empty, key);
            return row == null ? null : new Value((string)row["NAME"], row["VALUE"]);
        }

        /// <summary>
        /// A value kept in parts: countKey holds the number of parts, stored under key followed by
        /// 0, 1, ...; without a count, the value stored under key itself. Empty when nothing is stored.
        /// </summary>
        public object GetUserPreferenceExt(string key, string countKey)
        {
            int.TryParse(GetUserPreference(countKey, CurrentUserId)?.Content?.ToString(), out var count);
            if (count <= 0)
                return GetUserPreference(key, CurrentUserId)?.Content ?? string.Empty;
            return string.Concat(Enumerable.Range(0, count).Select(i => GetUserPreference(key + i, CurrentUserId)?.Content));
        }

        /// <summary>The preferences whose names start with key: the database's overlaid with the user's own, then with the session's. Name to value.</summary>
        Hashtable GetUserPreference(string key, Guid userId, DBAccessLevel level)
        {
            var result = new Hashtable(StringComparer.OrdinalIgnoreCase);
            var rows = Table.Rows.Where(r => ((string)r["NAME"]).StartsWith(key ?? string.Empty, StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var row in rows.Where(r => (Guid)r["USERID"] == Guid.Empty))
                result[row["NAME"]] = row["VALUE"];
            foreach (var row in rows.Where(r => (Guid)r["USERID"] == userId && userId != Guid.Empty))
            {
                result.Remove(row["NAME"]);
                result[row["NAME"]] = row["VALUE"];
            }
            if (userId == CurrentUserId)
                foreach (var value in Session.Where(v => v.Key.StartsWith(key ?? string.Empty, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Remove(value.Key);
                    result[value.Key] = value.Value;
                }
            return result;
        }

        void AdminAddDBPreference(string name, object value) => Set(Guid.Empty, name, value);

        /// <summary>Removes the logged-on user's stored value of the preference.</summary>
        void RemoveDBPreference(string name)
        {
            lock (framework.Store.Sync)
            {
                var row = Find(CurrentUserId, name);
                if (row != null)
                    Table.Remove(row.ID);
            }
        }
    }
}
