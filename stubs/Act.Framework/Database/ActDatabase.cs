// Stand-in for the CRM engine's database object of the logged-on session.
namespace Act.Framework
{
    public partial class ActDatabase
    {
        readonly ActFramework framework;

        internal ActDatabase(ActFramework framework)
        {
            this.framework = framework;
        }

        public string Name => framework.Store.Name;

        /// <summary>The database's file: its .pad file in the install folder.</summary>
        public string DatabasePath => Store.Database.PadFile(Name);

        /// <summary>
        /// The folder of the database's supplemental files (attachments, templates), beside its
        /// .pad file and named after it; made with its subfolders when missing.
        /// </summary>
        public string GetDataRootPath()
        {
            var root = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(DatabasePath)), Name);
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "attachments"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "templates"));
            return root;
        }

        /// <summary>Found by the site by its name: sets the pricing tier of the session, which the in-memory store does not limit.</summary>
        void setGateManagerInstance(string tier) { }
    }
}
