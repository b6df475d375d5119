// Stand-in for the CRM engine's ActFramework: a session over one in-memory database, its managers added by the other parts of the class.
using System;
using System.Linq;
using Act.Framework.Database;
using Act.Framework.Histories;
using Act.Framework.Notes;
using Act.Framework.Products;
using Act.Framework.Users;

namespace Act.Framework
{
    public partial class ActFramework : IDisposable
    {
        internal Store.Database Store { get; private set; }

        public bool IsLoggedOn { get; private set; }

        public User CurrentUser { get; private set; }

        public Users.Roles Roles { get; private set; }

        public Users.Features Features { get; private set; }

        public LicenseManager LicenseManager { get; } = new LicenseManager();

        public SynchronizationManager SynchronizationManager { get; } = new SynchronizationManager();

        public ActDatabase ActDatabase { get; private set; }

        public FieldDescriptorCollection Fields { get; private set; }

        public HistoryManager Histories { get; private set; }

        public NoteManager Notes { get; private set; }

        public ProductManager Products { get; private set; }

        public void LogOn(string userName, string password, string serverName, string databaseName)
        {
            LogOn(userName, password, serverName, databaseName, false);
        }

        /// <summary>
        /// A trusted logon (the last argument true) takes no password: the caller has already
        /// proved the user's identity with a token.
        /// </summary>
        public void LogOn(string userName, string password, string serverName, string databaseName, bool? trusted)
        {
            var store = Act.Framework.Store.Database.Open(serverName, databaseName);
            var row = store.Table("USERS").Rows.FirstOrDefault(r => string.Equals((string)r["USERNAME"], userName, StringComparison.OrdinalIgnoreCase));
            if (row == null || (trusted != true && (string)row["PASSWORD"] != (password ?? string.Empty)))
                throw new InvalidLogonException();
            if (!(bool)row["ISACTIVE"])
                throw new InactiveUserException();

            Store = store;
            Roles = new Users.Roles(store);
            Features = new Users.Features(this);
            CurrentUser = new User(this, row);
            ActDatabase = new ActDatabase(this);
            Fields = new FieldDescriptorCollection(this);
            Histories = new HistoryManager(this);
            Notes = new NoteManager(this);
            Products = new ProductManager(this);
            OnLogOn();
            IsLoggedOn = true;
        }

        partial void OnLogOn();

        public void LogOff()
        {
            IsLoggedOn = false;
        }

        /// <summary>Found by the site by its name: lets a service host open sessions; the in-memory store has nothing to change for that.</summary>
        void AllowService() { }

        /// <summary>
        /// Checks a user's credentials without logging on. Returns true with the user's id, or
        /// null with the reason in message.
        /// </summary>
        public object PreAuthenticateUserCredentials(string serverName, string databaseName, string userName, string password, out Guid userId, out string message)
        {
            userId = Guid.Empty;
            message = null;
            try
            {
                var store = Act.Framework.Store.Database.Open(serverName, databaseName);
                var row = store.Table("USERS").Rows.FirstOrDefault(r => string.Equals((string)r["USERNAME"], userName, StringComparison.OrdinalIgnoreCase));
                if (row != null && (string)row["PASSWORD"] == (password ?? string.Empty))
                {
                    userId = row.ID;
                    return true;
                }
                message = "Invalid user name or password.";
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return null;
        }

        public void Dispose()
        {
            LogOff();
        }
    }
}
