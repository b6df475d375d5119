// Stand-in for the CRM engine's editable activity: what an activity and a new activity's template share.
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Opportunities;

namespace Act.Framework.Activities
{
    public interface IActivity
    {
        ActivityType Type { get; set; }

        ActivityPriority Priority { get; set; }

        ActivityContactList ActivityContacts { get; }

        void SetCompanies(CompanyList companies);

        void SetGroups(GroupList groups);

        void SetOpportunities(OpportunityList opportunities);
    }
}
