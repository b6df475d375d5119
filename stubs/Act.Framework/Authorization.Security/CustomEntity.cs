// Stand-in for the CRM engine's custom entity of its security namespace: names a custom entity record, as the API documents its responses.
namespace Act.Framework.Authorization.Security
{
    public partial class CustomEntity
    {
    }
}
