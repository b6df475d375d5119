// Stand-in for the CRM engine's attachment owners: the kinds of record a file can be attached to.
namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate
    {
        Activity,
        Document,
        Note
    }
}
