using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;

using Act.Framework;
using Act.Framework.Entities;
using Act.Framework.Extensions;
using Act.Framework.MetaData;
using Act.Framework.Serialization;
using Act.Server.Contracts;
using Act.Server.Contracts.Db;
using Act.SDK.Mapping;

using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
    /// <summary>
    /// Entities are chosen by name at run time, so content arrives as ExpandoObject and results
    /// come back as object. The shape is not known at compile time.
    /// </summary>
    public interface ICustomEntityService
    {
        dynamic Create(string entityName, ExpandoObject content, ActFramework framework, IDictionary<System.Type, Mapper> mappers);
        bool Delete(string entityName, System.Guid id, ActFramework framework);
        /// <summary>
        /// This takes non-generic ODataQueryOptions because no element type exists at compile time.
        /// Its parameter is named entity rather than entityName.
        /// </summary>
        IQueryable Get(string entity, ActFramework framework, IDictionary<System.Type, Mapper> mappers, ODataQueryOptions options, act.web.api.models.Utilities.Pagination pagination = null);
        dynamic Get(string entityName, System.Guid id, ActFramework framework, IDictionary<System.Type, Mapper> mappers);
        /// <summary>
        /// Omitting partial selects the non-partial path.
        /// </summary>
        dynamic Update(string entityName, System.Guid id, ExpandoObject content, ActFramework framework, IDictionary<System.Type, Mapper> mappers, bool partial = false);
    }
}
