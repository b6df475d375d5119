namespace act.web.api.models.Database
{
    /// <summary>
    /// A database to create: its name, its first user (the administrator) and that user's password,
    /// its currency by display text, and whether it is shared.
    /// </summary>
    public class NewDatabaseRequest
    {
        public string DatabaseName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Currency { get; set; }

        public bool? Shared { get; set; }
    }
}
