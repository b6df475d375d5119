// Stand-in for the CRM engine's authentication contract type Accessor, which the site names in an alias without using it.
namespace Act.Server.Contracts.Model.Authentication
{
    public partial class Accessor
    {
    }
}
