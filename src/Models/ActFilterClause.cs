using Act.Framework;
using System;

namespace act.web.api.Models
{
    /// <summary>
    /// Connector joins every entry of Clauses; an entry can itself be an ActFilterClause, so
    /// clauses nest.
    /// </summary>
    public class ActFilterClause: IFilterCriteria
    {
        public IFilterCriteria[] Clauses { get; set; }
        public Act.Framework.FilterClause.LogicalConnector Connector { get; set; }

        public string GetClause()
        {
            throw new NotImplementedException();
        }
    }
}
