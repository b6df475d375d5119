using act.web.api.models.Users;
using System.Collections.Generic;

namespace act.web.api.Services
{
    /// <summary>
    /// Turns the framework's accessors of a record into the service's Accessor models.
    /// </summary>
    public interface IAccessorService
    {
        IList<Accessor> MapToModel(IList<Act.Framework.MutableEntities.Accessor> accessors);
    }
}
