// Stand-in for the CRM engine's supplemental file manager: the workgroup file of the database.
namespace Act.Framework.SupplementalFiles
{
    public partial class SupplementalFileManager
    {
        public Workgroup Workgroup => new Workgroup(framework);
    }
}
