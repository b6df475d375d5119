using System;

namespace act.web.api.models.Database
{
    /// <summary>A user's open connections to the database from one computer.</summary>
    public class OpenSession
    {
        public Guid UserId { get; set; }

        public string UserName { get; set; }

        public string ComputerName { get; set; }

        public int OpenConnections { get; set; }
    }
}
