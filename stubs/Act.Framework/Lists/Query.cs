// Stand-in for the CRM engine's list query, which the site names (in an alias) but never uses.
namespace Act.Framework.Lists
{
    public partial class Query
    {
    }
}
