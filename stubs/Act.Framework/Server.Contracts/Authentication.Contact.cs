// Stand-in for the CRM engine's authentication contract type Contact, which the site names in an alias without using it.
namespace Act.Server.Contracts.Model.Authentication
{
    public partial class Contact
    {
    }
}
