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
            var sdkAccessors = new List<Accessor>();
            // Reads the private "guid" field through reflection. If the field is absent, every id
            // becomes Guid.Empty.
            var guidField = typeof(Act.Framework.MutableEntities.Accessor).GetField("guid", BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (var acc in accessors)
            {
                var guidObj = guidField?.GetValue(acc);
                if (guidObj == null)
                {
                    guidObj = Guid.Empty;
                }
                // A value that does not parse leaves guid as Guid.Empty.
                Guid.TryParse(guidObj.ToString(), out Guid guid);
                
                sdkAccessors.Add(new Accessor(guid, acc.AccessorType, acc.Name));
            }

            return sdkAccessors;
        }
    }
}
