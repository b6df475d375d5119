// Stand-in for the CRM engine's workgroup file: the list of the database's users, kept under the database's data root.
using System;
using System.IO;
using System.Linq;
using Act.Framework.Users;

namespace Act.Framework.SupplementalFiles
{
    public partial class Workgroup
    {
        readonly ActFramework framework;

        internal Workgroup(ActFramework framework)
        {
            this.framework = framework;
        }

        string FileName => Path.Combine(framework.ActDatabase.GetDataRootPath(), "workgroup.mdw");

        /// <summary>Writes the workgroup file anew: one line per user of the database.</summary>
        public void Build()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllLines(FileName, framework.Store.Table("USERS").Rows.Select(r => string.Format("{0}\t{1}", r.ID, r["USERNAME"])));
        }

        /// <summary>Records whether the database is shared and the user who may reach the workgroup file first.</summary>
        public void UpdateLocation(bool shared, User user)
        {
            var row = framework.Store.Table("WORKGROUP").Rows.FirstOrDefault() ?? framework.Store.Table("WORKGROUP").Insert(Guid.NewGuid());
            row["FILE"] = FileName;
            row["SHARED"] = shared;
            row["USERID"] = user.ID;
        }
    }
}
