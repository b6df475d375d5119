// Stand-in for the CRM engine's user manager, continued: lists, creates, reassigns and removes users.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Features;

namespace Act.Framework.Users
{
    public partial class UserManager
    {
        Store.Table UserTable => framework.Store.Table("USERS");

        /// <summary>Every user of the database.</summary>
        public IEnumerable<User> Users
        {
            get
            {
                lock (framework.Store.Sync)
                    return UserTable.Rows.Select(r => new User(framework, r)).ToList();
            }
        }

        /// <summary>The users whose role holds the feature.</summary>
        public IEnumerable<User> GetUsers(Feature feature) => Users.Where(u => u.Role.Holds(feature.ID)).ToList();

        /// <summary>Makes the contact a user. The user name must be new; the account options past the status are not kept.</summary>
        public User CreateUser(string userName, string password, Role role, Contact contact, Status status, bool syncHandhelds, bool useAccountingLink,
            bool subscriberDatabaseAdministrator, bool allowDelete, bool exportToExcel, bool manageSyncSubscriptionList,
            bool mustChangePassword, bool canChangePassword, DateTime? passwordExpires)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException("A user name is required.", nameof(userName));
            if (role == null)
                throw new ArgumentNullException(nameof(role));
            if (contact == null)
                throw new ArgumentNullException(nameof(contact));

            lock (framework.Store.Sync)
            {
                if (UserTable.Rows.Any(r => string.Equals((string)r["USERNAME"], userName, StringComparison.OrdinalIgnoreCase)))
                    throw new InvalidOperationException(string.Format("The user name '{0}' is already in use.", userName));

                contact.Row["ISUSER"] = true;
                contact.Update();

                var row = UserTable.Insert(Guid.NewGuid());
                row["USERNAME"] = userName;
                row["PASSWORD"] = password ?? string.Empty;
                row["ROLE"] = role.Name;
                row["DISPLAYNAME"] = string.IsNullOrWhiteSpace(contact.FullName) ? userName : contact.FullName;
                row["ISACTIVE"] = status == Status.Active;
                row["CONTACTID"] = contact.ID;
                return new User(framework, row);
            }
        }

        /// <summary>Creates a contact with the name, and makes it a user.</summary>
        public User CreateUser(string userName, string password, Role role, ContactName name, Status status, bool syncHandhelds, bool useAccountingLink,
            bool subscriberDatabaseAdministrator, bool allowDelete, bool exportToExcel, bool manageSyncSubscriptionList,
            bool mustChangePassword, bool canChangePassword, DateTime? passwordExpires)
        {
            var contact = framework.Contacts.CreateContact();
            contact.Row["NAMEPREFIX"] = name.FirstNamePrefix;
            contact.Row["FIRSTNAME"] = name.FirstName;
            contact.Row["MIDDLENAME"] = name.MiddleName;
            contact.Row["LASTNAME"] = name.LastName;
            contact.Row["NAMESUFFIX"] = name.Suffix;
            contact.Row["SALUTATION"] = name.Salutation;
            contact.FullName = name.FullName;
            return CreateUser(userName, password, role, contact, status, syncHandhelds, useAccountingLink, subscriberDatabaseAdministrator,
                allowDelete, exportToExcel, manageSyncSubscriptionList, mustChangePassword, canChangePassword, passwordExpires);
        }

        /// <summary>Makes the first user the record manager of every record the second one manages.</summary>
        public void MassReassign(User to, User from)
        {
            lock (framework.Store.Sync)
            {
                foreach (var row in framework.Store.Tables.SelectMany(t => t.Rows).Where(r => r["MANAGEUSERID"] is Guid id && id == from.ID))
                {
                    row["MANAGEUSERID"] = to.ID;
                    row["RECORDMANAGER"] = to.DisplayName;
                }
            }
        }

        /// <summary>
        /// Removes the user. With removeContact, its contact is no longer marked as a user; the
        /// contact record itself stays.
        /// </summary>
        public bool RemoveUser(User user, bool removeContact)
        {
            lock (framework.Store.Sync)
            {
                var contact = user.Contact;
                if (!UserTable.Remove(user.ID))
                    return false;
                if (removeContact && contact != null)
                {
                    contact.Row["ISUSER"] = false;
                    contact.Update();
                }
                return true;
            }
        }
    }
}
