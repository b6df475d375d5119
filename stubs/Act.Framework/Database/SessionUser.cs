// Stand-in for the CRM engine's open session of a database: the user and the computer it runs on.
using System;

namespace Act.Framework.Database
{
    public partial class SessionUser
    {
        public Guid UserId { get; internal set; }

        public string UserName { get; internal set; }

        public string HostName { get; internal set; }
    }
}
