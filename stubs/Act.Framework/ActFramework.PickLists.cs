// Stand-in for the CRM engine's drop-down lists of the session: created on first use.
using Act.Framework.PickLists;

namespace Act.Framework
{
    public partial class ActFramework
    {
        PickListManager pickLists;

        public PickListManager PickLists => pickLists ?? (pickLists = new PickListManager(this));
    }
}
