namespace act.web.api.models.Database
{
    /// <summary>
    /// A backup file of the database. The times are text in the server's local time with its UTC
    /// offset, such as "2024-05-01T10:00:00+02:00".
    /// </summary>
    public class DatabaseBackupInfo
    {
        public string FileName { get; set; }

        public string Created { get; set; }

        public string Submitted { get; set; }

        public string Message { get; set; }

        public bool IsUploaded { get; set; }
    }
}
