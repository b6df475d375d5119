// Stand-in for the CRM engine's Act.Controls.Searching namespace, which the site imports without using its types.
namespace Act.Controls.Searching
{
    internal static class SearchingNamespace
    {
    }
}
