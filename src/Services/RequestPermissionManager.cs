/*
 * Turns a requested role name and a set of permission flags into fixed values for setting up a
 * user. The constructor does all the work. It picks the role from five built-in roles of the
 * framework, falling back to Standard for a blank name and throwing ArgumentException for an
 * unknown one. It then copies each permission flag, reading a null permissions object as a default
 * one. Every property is get-only, so the values cannot change after construction.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Users;
using act.web.api.models.Users;

namespace act.web.api.Services
{
    /// <summary>
    /// The role and permissions asked for a new user. The role is found by name among the roles of
    /// the database (Standard when no name is given); missing permissions are not asked for.
    /// </summary>
    public class RequestPermissionManager
    {
        public RequestPermissionManager(string roleName, UserPermissions permissions, ActFramework framework)
        {
            var roles = new[] { framework.Roles.Role_Administrator, framework.Roles.Role_Manager, framework.Roles.Role_Standard, framework.Roles.Role_Restricted, framework.Roles.Role_Browse };
            // Matching trims the request and ignores case, so " MANAGER " finds a role whose Name
            // reads manager in any casing. Only the five roles above are searched, so any other
            // role name throws below.
            Role = string.IsNullOrWhiteSpace(roleName)
                ? framework.Roles.Role_Standard
                : roles.FirstOrDefault(r => string.Equals(r.Name, roleName.Trim(), StringComparison.OrdinalIgnoreCase));
            // FirstOrDefault gives null when no role name matches, and that ends construction
            // here.
            if (Role == null)
            {
                throw new ArgumentException(string.Format("Unknown role: {0}", roleName));
            }

            // A null permissions object becomes a new UserPermissions, so every flag then takes
            // that type's default.
            permissions = permissions ?? new UserPermissions();
            SyncHandhelds = permissions.SyncHandhelds;
            UseAccountingLink = permissions.UseAccountingLink;
            SubscriberDatabaseAdministrator = permissions.SubscriberDatabaseAdministrator;
            AllowDelete = permissions.AllowDelete;
            ExportToExcel = permissions.ExportToExcel;
            ManageSyncSubscriptionList = permissions.ManageSyncSubscriptionList;
            EmarketingAdministration = permissions.EmarketingAdministration;
            EmarketingWebToLead = permissions.EmarketingWebToLead;
            EmarketingSendCampaign = permissions.EmarketingSendCampaign;
            ActApi = permissions.ActApi;
            AutoAttachEmail = permissions.AutoAttachEmail;
        }

        public Role Role { get; }

        public bool SyncHandhelds { get; }

        public bool UseAccountingLink { get; }

        public bool SubscriberDatabaseAdministrator { get; }

        public bool AllowDelete { get; }

        public bool ExportToExcel { get; }

        public bool ManageSyncSubscriptionList { get; }

        public bool EmarketingAdministration { get; }

        public bool EmarketingWebToLead { get; }

        public bool EmarketingSendCampaign { get; }

        public bool ActApi { get; }

        public bool AutoAttachEmail { get; }
    }
}
