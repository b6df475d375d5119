// Stand-in for the CRM engine's editable records: an entity is one row of its manager's table; Update writes it back.
using System;
using System.Linq;
using Act.Framework.Database;

namespace Act.Framework.MutableEntities
{
    public abstract partial class MutableEntity
    {
        private protected MutableEntity(MutableEntityManager manager, Store.Row row)
        {
            Manager = manager;
            Row = row;
        }

        internal Store.Row Row { get; }
        internal MutableEntityManager Manager { get; }

        public Guid ID => Row.ID;

        internal bool IsNew => Manager.Table.Get(Row.ID) != Row;

        public object this[string columnName]
        {
            get => Row[columnName];
            set => Manager.GetField(columnName).SetValue(this, value);
        }

        public virtual void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                Row["EDITDATE"] = DateTime.UtcNow;
                if (Row["CREATEDATE"] == null) Row["CREATEDATE"] = DateTime.UtcNow;
                Manager.Table.Put(Row);
            }
        }
    }

    public partial class MutableEntityFieldDescriptor : FieldDescriptor
    {
        public MutableEntityFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }
    }

    /// <summary>The records of one table of the logged-on database.</summary>
    public abstract partial class MutableEntityManager
    {
        protected MutableEntityManager(ActFramework framework, RecordType recordType, string tableName)
        {
            Framework = framework;
            RecordType = recordType;
            TableName = tableName;
        }

        internal ActFramework Framework { get; }
        internal RecordType RecordType { get; }
        internal string TableName { get; }
        internal Store.Table Table => Framework.Store.Table(TableName);

        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors()
            => FieldDescriptorCollection.GetFields<MutableEntityFieldDescriptor>(Framework.Store, RecordType);

        internal MutableEntityFieldDescriptor GetField(string columnName)
            => GetMutableEntityFieldDescriptors().FirstOrDefault(f => string.Equals(f.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
               ?? new MutableEntityFieldDescriptor(TableName, columnName, columnName, FieldDataType.String);
    }
}

namespace Act.Framework.Entities
{
    public abstract partial class EntityManager : MutableEntities.MutableEntityManager
    {
        protected EntityManager(ActFramework framework, RecordType recordType, string tableName) : base(framework, recordType, tableName) { }

        public MutableEntities.MutableEntityFieldDescriptor[] GetFieldDescriptors() => GetMutableEntityFieldDescriptors();
    }
}
