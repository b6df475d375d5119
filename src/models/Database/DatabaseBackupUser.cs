namespace act.web.api.models.Database
{
    /// <summary>The user a backup runs for, and the password of the backup file.</summary>
    public class DatabaseBackupUser
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
