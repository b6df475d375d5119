// Stand-in for the CRM engine's user, continued: its contact and equality by id.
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

        /// <summary>Found by the site by its name: the site adds only features the user's role holds, which the user has already.</summary>
        void AddPermission(Feature feature) { }

        public override bool Equals(object obj) => obj is User other && other.ID == ID;

        public override int GetHashCode() => ID.GetHashCode();
    }
}
