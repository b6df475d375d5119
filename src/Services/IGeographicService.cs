using System.Collections.Generic;
using System.Linq;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Context;
using Act.Framework.Extensions;
using Act.Framework.Identity;
using Act.Framework.Serialization;
using act.web.api.models.Geographics;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;

using DomainMask = Act.Framework.Phones.Mask;
using Mask = act.web.api.models.Geographics.Mask;
using Act.Server.Contracts;
using Act.Framework.Entities;

namespace act.web.api.Services
{
    public interface IGeographicService
    {
        /// <summary>
        /// The nullable result gives callers three outcomes to handle: true, false and null.
        /// </summary>
        bool? DeleteMask(System.Guid id, ActFramework framework);
        IQueryable GetCountries(ActFramework framework, IDictionary<System.Type, Mapper> mappers, ODataQueryOptions<Country> options);
        Mask GetDefaultMask(string country, ActFramework framework, IDictionary<System.Type, Mapper> mappers);
        /// <summary>
        /// refresh defaults to false, so callers that omit it take the non-refresh path.
        /// </summary>
        IQueryable GetMasks(ActFramework framework, IDictionary<System.Type, Mapper> mappers, ODataQueryOptions<Mask> options, bool refresh = false);
        /// <summary>
        /// The mask is chosen by id and returned as the mapped model.
        /// </summary>
        Mask SetDefaultMask(System.Guid id, ActFramework framework, IDictionary<System.Type, Mapper> mappers);
    }
}
