// Stand-in for the CRM engine's preference manager: the logged-on user's preferences and the database's.
namespace Act.Framework.Preferences
{
    public partial class PreferenceManager
    {
        internal PreferenceManager(ActFramework framework)
        {
            UserPreferencesDB = new UserPreferencesDB(framework);
            UserPreferences = new UserPreferences(framework, UserPreferencesDB);
        }

        public UserPreferences UserPreferences { get; }

        public UserPreferencesDB UserPreferencesDB { get; }

        /// <summary>Stores a preference of the logged-on user by its name.</summary>
        public string this[string name]
        {
            set => UserPreferences.SetStringValue(name, value, true);
        }
    }
}
