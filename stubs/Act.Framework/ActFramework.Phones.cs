// Stand-in for the CRM engine's session: its phone manager.
using Act.Framework.Phones;

namespace Act.Framework
{
    public partial class ActFramework
    {
        PhoneManager phoneManager;

        public PhoneManager PhoneManager => phoneManager ?? (phoneManager = new PhoneManager(this));
    }
}
