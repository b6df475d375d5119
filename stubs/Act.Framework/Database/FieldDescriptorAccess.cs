// Stand-in for the CRM engine's field access: whether fields are listed for reading or for writing.
namespace Act.Framework.Database
{
    public enum FieldDescriptorAccess
    {
        Read,
        Write
    }
}
