// Stand-in for the CRM engine's link tables: rows that each pair the id of one record with the id of another.
using System;
using System.Linq;

namespace Act.Framework.Store
{
    internal sealed class Links
    {
        readonly Database store;
        readonly string table;

        internal Links(Database store, string table)
        {
            this.store = store;
            this.table = table;
        }

        Table Table => store.Table(table);

        /// <summary>The ids in column <paramref name="other"/> of the rows whose column <paramref name="key"/> is id.</summary>
        internal Guid[] Get(string key, Guid id, string other)
        {
            lock (store.Sync)
                return Table.Rows.Where(r => (Guid?)r[key] == id).Select(r => (Guid)r[other]).Distinct().ToArray();
        }

        internal void Add(string keyColumn, Guid key, string otherColumn, Guid other)
        {
            lock (store.Sync)
            {
                if (Table.Rows.Any(r => (Guid?)r[keyColumn] == key && (Guid?)r[otherColumn] == other))
                    return;
                var row = Table.Insert(Guid.NewGuid());
                row[keyColumn] = key;
                row[otherColumn] = other;
            }
        }

        internal void Remove(string keyColumn, Guid key, string otherColumn, Guid? other = null)
        {
            lock (store.Sync)
                foreach (var row in Table.Rows.Where(r => (Guid?)r[keyColumn] == key && (other == null || (Guid?)r[otherColumn] == other)).ToList())
                    Table.Remove(row.ID);
        }

        /// <summary>Drops every link of a record that is deleted.</summary>
        internal void RemoveAll(string column, Guid id) => Remove(column, id, column);
    }
}
