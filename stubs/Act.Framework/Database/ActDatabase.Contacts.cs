// Stand-in for the CRM engine's database object: the number of contacts it holds and may hold, and its search service address.
using System;
using System.Linq;

namespace Act.Framework
{
    public partial class ActDatabase
    {
        /// <summary>The number of contacts the database is licensed for (seed.json ContactLimit); 0 for no limit.</summary>
        public int ContactLimit => framework.Store.Seed.ContactLimit;

        public int CurrentContactCount
        {
            get
            {
                lock (framework.Store.Sync)
                    return framework.Store.Table("CONTACT").Rows.Count();
            }
        }

        /// <summary>The search service of the database: act-search://machine/database.</summary>
        public string SearchEndpoint => "act-search://" + Uri.EscapeDataString(Environment.MachineName) + "/" + Uri.EscapeDataString(Name);
    }
}
