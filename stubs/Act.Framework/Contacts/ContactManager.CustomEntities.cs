// Stand-in for the CRM engine's contact manager: the fields it resolves by name, the custom entities' parent-id columns among them.
using System;
using System.Linq;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Contacts
{
    public partial class ContactManager
    {
        /// <summary>
        /// A field by its "TABLE.COLUMN" (or column) name: a custom entity's parent-id column when the
        /// table is the link table of a custom entity and that parent, else the contact field of the
        /// column. Throws InvalidColumnException when there is none.
        /// </summary>
        public MutableEntityFieldDescriptor GetFieldDescriptor(string name, bool byColumn)
        {
            var dot = name.LastIndexOf('.');
            var table = dot < 0 ? null : name.Substring(0, dot);
            var column = name.Substring(dot + 1);
            if (table != null)
            {
                var link = Framework.CustomEntities.GetLinkColumn(table, column);
                if (link != null)
                    return link;
            }
            return GetMutableEntityFieldDescriptors().FirstOrDefault(f => string.Equals(f.ColumnName, column, StringComparison.OrdinalIgnoreCase))
                ?? throw new Lookups.InvalidColumnException(string.Format("{0} field does not exists.", name));
        }
    }
}
