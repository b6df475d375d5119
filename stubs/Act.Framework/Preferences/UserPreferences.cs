// Stand-in for the CRM engine's preferences of the logged-on user and the database-wide ones.
using System;

namespace Act.Framework.Preferences
{
    public partial class UserPreferences
    {
        readonly ActFramework framework;
        readonly UserPreferencesDB db;

        internal UserPreferences(ActFramework framework, UserPreferencesDB db)
        {
            this.framework = framework;
            this.db = db;
        }

        /// <summary>The database-wide value of a preference, or null.</summary>
        public object AdminGetDBPreference(string name) => db.Find(Guid.Empty, name)?["VALUE"];

        public void AdminUpdateDBPreference(string name, object value) => db.Set(Guid.Empty, name, value);

        /// <summary>Sets the user's value; persist stores it, otherwise it is kept for this session only.</summary>
        public void SetStringValue(string name, string value, bool persist)
        {
            if (persist)
            {
                db.Session.Remove(name);
                db.Set(framework.CurrentUser.ID, name, value);
            }
            else
                db.Session[name] = value;
        }
    }
}
