/*
 * Holds one flag per extra permission a new user may be given; each is a plain bool that defaults
 * to false, so any flag the request leaves out asks for nothing more.
 */
namespace act.web.api.models.Users
{
    /// <summary>The permissions asked for a new user, beyond those its role gives.</summary>
    public class UserPermissions
    {
        public bool SyncHandhelds { get; set; }

        public bool UseAccountingLink { get; set; }

        public bool SubscriberDatabaseAdministrator { get; set; }

        public bool AllowDelete { get; set; }

        public bool ExportToExcel { get; set; }

        public bool ManageSyncSubscriptionList { get; set; }

        public bool EmarketingAdministration { get; set; }

        public bool EmarketingWebToLead { get; set; }

        public bool EmarketingSendCampaign { get; set; }

        public bool ActApi { get; set; }

        public bool AutoAttachEmail { get; set; }
    }
}
