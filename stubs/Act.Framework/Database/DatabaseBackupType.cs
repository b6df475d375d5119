// Stand-in for the CRM engine's backup kinds.
namespace Act.Framework.Database
{
    public enum DatabaseBackupType
    {
        Full
    }
}
