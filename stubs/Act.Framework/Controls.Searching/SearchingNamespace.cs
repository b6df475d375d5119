// Stand-in for the CRM engine's Act.Controls.Searching namespace, which the site imports without
// using any of its types: it keeps the namespace present.
namespace Act.Controls.Searching
{
    internal static class SearchingNamespace
    {
    }
}
