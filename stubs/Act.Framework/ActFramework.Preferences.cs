// Stand-in for the CRM engine's preferences of the session: created on first use.
using Act.Framework.Preferences;

namespace Act.Framework
{
    public partial class ActFramework
    {
        PreferenceManager preferences;

        public PreferenceManager Preferences => preferences ?? (preferences = new PreferenceManager(this));
    }
}
