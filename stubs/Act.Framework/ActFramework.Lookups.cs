// Stand-in for the CRM engine's session: its lookups.
using Act.Framework.Lookups;

namespace Act.Framework
{
    public partial class ActFramework
    {
        LookupManager lookups;

        public LookupManager Lookups => lookups ?? (lookups = new LookupManager(this));
    }
}
