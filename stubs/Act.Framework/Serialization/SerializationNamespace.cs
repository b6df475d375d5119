// Stand-in for the CRM engine's Act.Framework.Serialization namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Serialization
{
    internal static class SerializationNamespace
    {
    }
}
