namespace act.web.api.Internal.Extensions.Types
{
    /// <summary>
    /// The site's type helpers. Callers name this class in a using alias, which keeps it apart
    /// from other TypeExtensions classes in their imports; no member is called yet.
    /// </summary>
    public static class TypeExtensions
    {
    }
}
