/*
 * Converts framework accessor entities into service Accessor models, copying type and name and
 * reading each identifier by reflection from a non-public instance field named guid.
 */
using act.web.api.models.Users;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace act.web.api.Services
{
    public class AccessorService : IAccessorService
    {
        public IList<Accessor> MapToModel(IList<Act.Framework.MutableEntities.Accessor> accessors)
        {
            List<Accessor> result = new List<Accessor>();
            // Looked up once per call; if the field is absent, guidField is null and every model
            // gets Guid.Empty.
            FieldInfo guidField = typeof(Act.Framework.MutableEntities.Accessor).GetField("guid", BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (Act.Framework.MutableEntities.Accessor accessor in accessors)
            {
                object guid = guidField?.GetValue(accessor);

                if (guid == null)
                {
                    guid = Guid.Empty;
                }

                Guid g;
                // The TryParse result is ignored, so a value that cannot be parsed leaves g as
                // Guid.Empty.
                Guid.TryParse(guid.ToString(), out g);

                result.Add(new Accessor(g, accessor.AccessorType, accessor.Name));
            }

            return result;
        }
    }
}
