// Stand-in for the CRM engine's list condition, which the site names (in an alias) but never uses.
namespace Act.Framework.Lists
{
    public partial class Condition
    {
    }
}
