// Stand-in for the CRM engine's authentication contract type ContactName, which the site names in an alias without using it.
namespace Act.Server.Contracts.Model.Authentication
{
    public partial class ContactName
    {
    }
}
