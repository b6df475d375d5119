// Stand-in for the CRM engine's backup compression kinds.
namespace Act.Framework.Database
{
    public enum CompressionType
    {
        ZipFile
    }
}
