// Stand-in for the CRM engine's managed records (companies, contacts, groups, opportunities): their record manager, creator and editor.
using System;

namespace Act.Framework.MutableEntities
{
    public abstract class RecordEntity : MutableEntity
    {
        private protected RecordEntity(MutableEntityManager manager, Store.Row row) : base(manager, row) { }

        public string RecordManager => (string)Row["RECORDMANAGER"];

        public Guid RecordManagerID => (Guid?)Row["MANAGEUSERID"] ?? Guid.Empty;

        public void SetRecordManager(Users.User user)
        {
            Row["MANAGEUSERID"] = user.ID;
            Row["RECORDMANAGER"] = user.DisplayName;
        }

        /// <summary>A new record gets the current user as its creator and, when it has none, as its record manager; every update records the current user as its editor.</summary>
        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                if (IsNew && Row["CREATEUSERID"] == null)
                {
                    Row["CREATEUSERID"] = Manager.Framework.CurrentUser.ID;
                    if (Row["MANAGEUSERID"] == null)
                        SetRecordManager(Manager.Framework.CurrentUser);
                }
                Row["EDITUSERID"] = Manager.Framework.CurrentUser.ID;
                base.Update();
            }
        }
    }
}
