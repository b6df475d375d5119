// Stand-in for the CRM engine's Act.Framework.Serialization namespace, which the site imports without using its types.
namespace Act.Framework.Serialization
{
    internal static class SerializationNamespace
    {
    }
}
