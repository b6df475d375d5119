// Stand-in for the CRM engine's user, continued: its contact, its own extra permissions, and equality by id.
using System;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Features;

namespace Act.Framework.Users
{
    public partial class User
    {
        /// <summary>The contact record of the user; null when it has none.</summary>
        public Contact Contact => Row["CONTACTID"] is Guid id ? framework.Contacts.GetContactsByID(null, id).FirstOrDefault() : null;

        /// <summary>The features given to the user beyond those of its role.</summary>
        internal Guid[] ExtraPermissions => Row["PERMISSIONS"] as Guid[] ?? new Guid[0];

        void AddPermission(Feature feature)
        {
            lock (framework.Store.Sync)
                Row["PERMISSIONS"] = ExtraPermissions.Union(new[] { feature.ID }).ToArray();
        }

        public override bool Equals(object obj) => obj is User other && other.ID == ID;

        public override int GetHashCode() => ID.GetHashCode();
    }
}
