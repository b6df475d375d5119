// Stand-in for the CRM engine's field values of a custom record, named by SQL alias.
using System;
using System.Linq;
using Act.Framework.MutableEntities;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityFields
    {
        readonly CustomSubEntity entity;

        internal CustomEntityFields(CustomSubEntity entity)
        {
            this.entity = entity;
        }

        public object this[string name, FieldNameType nameType]
        {
            get => entity.Row[Field(name, nameType).ColumnName];
            set
            {
                var field = Field(name, nameType);
                entity.Row[field.ColumnName] = field.Convert(value);
            }
        }

        CustomEntityFieldDescriptor Field(string name, FieldNameType nameType)
        {
            var field = ((ICustomEntityManager)entity.Manager).GetCustomEntityFieldDescriptors()
                                                               .FirstOrDefault(f => string.Equals(f.Alias ?? f.ColumnName, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new Lookups.InvalidColumnException(string.Format("{0} field does not exists.", name));
            return field;
        }
    }
}
