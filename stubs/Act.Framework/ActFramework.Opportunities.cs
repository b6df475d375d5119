// Stand-in for the CRM engine's session: its opportunity manager.
using Act.Framework.Opportunities;

namespace Act.Framework
{
    public partial class ActFramework
    {
        OpportunityManager opportunities;

        public OpportunityManager Opportunities => opportunities ?? (opportunities = new OpportunityManager(this));
    }
}
